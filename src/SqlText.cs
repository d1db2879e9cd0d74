/*
 * Doubles single quotes so values can sit inside quoted SQL literals; null becomes an empty
 * string.
 */
namespace DALRAFEN
{
    internal static class SqlText
    {
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string Escape(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }
    }
}

/*
 * Utility functions for a cache table, string clipping, number and date checks, and mail.
 * MakeCacheTable and SaveCacheTable share one column-naming scheme (ca1, ca2, …) with the database
 * table vjcach. SaveCacheTable first widens vjcach if needed, then takes a new number from vjcseq
 * and inserts every live row under it, all on one connection. The other helpers are independent
 * and stateless.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Text;

namespace Tiger.Common
{
    /// <summary>
    /// 公用函数：缓存表、字符串截取、数字/日期判断、发邮件
    /// </summary>
    public static class SystemFunction
    {
        /// <summary>
        /// 建一张 n 列文本列的缓存表（列名 ca1..caN）
        /// </summary>
        public static DataTable MakeCacheTable(int n)
        {
            // The table name and the ca-prefixed column names match those SaveCacheTable writes.
            // For n = 3 the columns are ca1, ca2 and ca3, all strings; n of 0 or less gives a
            // table with no columns.
            DataTable dt = new DataTable("vjcach");
            for (int i = 1; i <= n; i++)
                dt.Columns.Add("ca" + i.ToString(), typeof(string));
            return dt;
        }

        /// <summary>
        /// 把表的行按列顺序存进该数据库的缓存表 vjcach（caindx 取自计数器 vjcseq，每次调用一个新号，行号 carown 从 1 起），
        /// 返回 caindx；存储过程按这个号读取。列数不限，缓存表缺的列自动加上
        /// </summary>
        public static int SaveCacheTable(DataTable table, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                int cols = table.Columns.Count;
                int have;
                // The "where 1=0" query returns only the schema. Subtracting 2 leaves out caindx
                // and carown. Example: if vjcach has caindx, carown and ca1..ca5, FieldCount is 7
                // and have is 5, so a table with 8 columns adds ca6, ca7 and ca8.
                using (SqlCommand cmd = new SqlCommand("select * from vjcach where 1=0", conn))
                using (SqlDataReader reader = cmd.ExecuteReader())
                    have = reader.FieldCount - 2;
                // These ALTER statements run before the transaction starts, so added columns
                // remain even if the inserts later roll back.
                for (int k = have + 1; k <= cols; k++)
                    new SqlCommand("alter table vjcach add ca" + k.ToString() + " nvarchar(4000)", conn).ExecuteNonQuery();

                using (SqlTransaction tran = conn.BeginTransaction())
                {
                    // The counter is incremented before it is read, and both steps use the same
                    // transaction, so the number read is the one this call produced.
                    SqlCommand cmd = new SqlCommand("update vjcseq set csindx = csindx + 1", conn, tran);
                    cmd.ExecuteNonQuery();
                    cmd = new SqlCommand("select csindx from vjcseq", conn, tran);
                    int index = Convert.ToInt32(cmd.ExecuteScalar());

                    StringBuilder names = new StringBuilder("caindx,carown");
                    StringBuilder values = new StringBuilder("@caindx,@carown");
                    for (int k = 1; k <= cols; k++)
                    {
                        names.Append(",ca" + k.ToString());
                        values.Append(",@ca" + k.ToString());
                    }
                    // One parameterized insert is built once and reused for every row, with only
                    // the parameter values changing.
                    cmd = new SqlCommand("insert into vjcach (" + names + ") values (" + values + ")", conn, tran);
                    cmd.Parameters.Add("@caindx", SqlDbType.Int).Value = index;
                    cmd.Parameters.Add("@carown", SqlDbType.Int);
                    for (int k = 1; k <= cols; k++)
                        cmd.Parameters.Add("@ca" + k.ToString(), SqlDbType.NVarChar, 4000);
                    for (int r = 0; r < table.Rows.Count; r++)
                    {
                        DataRow row = table.Rows[r];
                        // A deleted row's values cannot be read, so it is skipped. The row number
                        // still uses its position, which leaves gaps: with row 1 of rows 0..2
                        // deleted, carown is 1 and 3.
                        if (row.RowState == DataRowState.Deleted) continue;
                        cmd.Parameters["@carown"].Value = r + 1;
                        for (int k = 1; k <= cols; k++)
                            cmd.Parameters["@ca" + k.ToString()].Value = row[k - 1] == DBNull.Value ? (object)DBNull.Value : row[k - 1].ToString();
                        cmd.ExecuteNonQuery();
                    }
                    // If any step throws before this commit, disposing the transaction rolls back
                    // the counter increment and the inserts.
                    tran.Commit();
                    return index;
                }
            }
        }

        /// <summary>
        /// 左边 n 个字符，超过长度时返回整串
        /// </summary>
        public static string Left(string str, int n)
        {
            // Null gives an empty string. Example: Left("abcdef", 3) is "abc", and Left("ab", 5)
            // is "ab".
            if (str == null) return string.Empty;
            return str.Length <= n ? str : str.Substring(0, n);
        }

        /// <summary>
        /// 右边 n 个字符，超过长度时返回整串
        /// </summary>
        public static string Right(string str, int n)
        {
            if (str == null) return string.Empty;
            // Takes from the end of the string. Example: Right("abcdef", 2) is "ef".
            return str.Length <= n ? str : str.Substring(str.Length - n);
        }

        public static bool IsNumeric(string str)
        {
            decimal d;
            // Uses invariant culture with NumberStyles.Number. Signs, a decimal point, thousands
            // commas and surrounding spaces are accepted, so "1,234.50" passes. Exponents and
            // currency symbols are not, so "1e3" fails. Null returns false.
            return decimal.TryParse(str, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out d);
        }

        public static bool IsDate(string str)
        {
            DateTime d;
            // Parsing uses the current culture, so the same text can pass on one machine and fail
            // on another.
            return DateTime.TryParse(str, out d);
        }

        /// <summary>
        /// 发 HTML 邮件；收件人、抄送用分号分隔。SMTP 主机和端口取调用程序配置文件的
        /// system.net/mailSettings/smtp
        /// </summary>
        public static void SendMail(string from, string to, string cc, string subject, string body)
        {
            using (MailMessage msg = new MailMessage())
            {
                msg.From = new MailAddress(from);
                foreach (string addr in (to ?? "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    msg.To.Add(addr.Trim());
                foreach (string addr in (cc ?? "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    msg.CC.Add(addr.Trim());
                msg.Subject = subject;
                msg.SubjectEncoding = Encoding.UTF8;
                msg.Body = body;
                msg.BodyEncoding = Encoding.UTF8;
                msg.IsBodyHtml = true;
                // The parameterless SmtpClient takes its host and port from the configuration.
                SmtpClient client = new SmtpClient();
                client.Send(msg);
            }
        }
    }
}

/*
 * Exposes two read-only connection strings for this library through one shared settings instance.
 * The values come through AppConfigSettingsProvider, so they are read from the calling program's
 * configuration even where the default provider would look elsewhere.
 */
namespace Tiger.Common.Properties
{
    /// <summary>
    /// 应用程序设置：Tiger0 的连接字符串和 DBClient 的默认连接（eshop），
    /// 由调用程序配置文件的 applicationSettings/Tiger.Common.Properties.Settings 节给出
    /// </summary>
    [global::System.Configuration.SettingsProvider(typeof(global::Tiger.Common.AppConfigSettingsProvider))]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so that access from several threads is
        /// serialized. Default always returns this same object.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Application-scoped settings have no setter. A missing entry yields the empty default
        /// rather than null.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Tiger0ConnectString
        {
            get { return ((string)(this["Tiger0ConnectString"])); }
        }

        /// <summary>
        /// DBClient uses this value whenever a call omits the connection string.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DefaultConnectString
        {
            get { return ((string)(this["DefaultConnectString"])); }
        }
    }
}

/*
 * Supplies the connection strings for this assembly as read-only, application-scoped settings on
 * one shared instance. Like the library's own settings, they are read through
 * AppConfigSettingsProvider from the calling program's configuration. Each property returns the
 * empty default when its entry is missing. The class is internal, so only code in this assembly
 * reads these values.
 */
namespace DALRAFEN.Properties
{
    /// <summary>
    /// 应用程序设置：各数据库的连接字符串，由调用程序配置文件的
    /// applicationSettings/DALRAFEN.Properties.Settings 节给出
    /// </summary>
    [global::System.Configuration.SettingsProvider(typeof(global::Tiger.Common.AppConfigSettingsProvider))]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized serializes access from several threads. Default always returns this one
        /// instance.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Each property reads by a key string that must match the property name. The provider uses
        /// the property name to find the matching setting element in the section.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Tiger0ConnectString
        {
            get { return ((string)(this["Tiger0ConnectString"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Tiger132ConnectString
        {
            get { return ((string)(this["Tiger132ConnectString"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Tiger4ConnectString
        {
            get { return ((string)(this["Tiger4ConnectString"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Tiger9ConnectString
        {
            get { return ((string)(this["Tiger9ConnectString"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Tiger11ConnectString
        {
            get { return ((string)(this["Tiger11ConnectString"])); }
        }

        /// <summary>
        /// Every TypedTableAdapter opens its connections with this value, so all typed adapters in
        /// this assembly use the same database.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string eshopConnectionString
        {
            get { return ((string)(this["eshopConnectionString"])); }
        }
    }
}

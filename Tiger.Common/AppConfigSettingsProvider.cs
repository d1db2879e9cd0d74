/*
 * Reads application settings straight from the configuration file loaded by the current AppDomain,
 * for settings classes that name this provider. Each requested property gets a value, whether or
 * not the file holds it.
 */
using System.Configuration;

namespace Tiger.Common
{
    /// <summary>
    /// 从本 AppDomain 的配置文件读 applicationSettings。Mono 的 LocalFileSettingsProvider 在没有入口程序集时
    /// （如 xunit 的测试 AppDomain）读的是 System.dll.config，拿不到调用程序的设置。
    /// </summary>
    public class AppConfigSettingsProvider : LocalFileSettingsProvider
    {
        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            ClientSettingsSection section = ConfigurationManager.GetSection("applicationSettings/" + context["GroupName"]) as ClientSettingsSection;
            SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty p in collection)
            {
                SettingsPropertyValue v = new SettingsPropertyValue(p);
                SettingElement e = section == null ? null : section.Settings.Get(p.Name);
                // Only a setting found in the section gets a serialized value, taken from the text
                // of its XML value element. A property missing from the file, or every property
                // when the section is absent, keeps no serialized value and falls back to the
                // property's declared default.
                if (e != null) v.SerializedValue = e.Value.ValueXml.InnerText;
                values.Add(v);
            }
            return values;
        }
    }
}

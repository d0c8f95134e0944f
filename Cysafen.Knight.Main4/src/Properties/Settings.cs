/*
 * Reads the inner web service addresses from the application settings, falling back to the local
 * URLs given in the attributes.
 */
using System.Configuration;

namespace Cysafen.Knight.Main4.Properties
{
    /// <summary>
    /// 窗体库的设置：内部WebService的地址（默认是本机默认端口上的KnightServer）。
    /// 可在主程序配置文件的applicationSettings节中修改。
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so forms on different threads can read it through
        /// Default.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// InService的地址
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://127.0.0.1:52188/InService.asmx")]
        public string InServiceUrl
        {
            // Application-scoped settings have no setter, so the value comes from the
            // configuration file or, when absent there, the default attribute.
            get { return (string)this["InServiceUrl"]; }
        }

        /// <summary>
        /// SecService的地址
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://127.0.0.1:52188/SecService.asmx")]
        public string SecServiceUrl
        {
            get { return (string)this["SecServiceUrl"]; }
        }
    }
}

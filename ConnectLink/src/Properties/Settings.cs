using System.Configuration;

namespace ConnectLink.Properties
{
    /// <summary>
    /// The program's own settings (App.config may override them).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Support address used when a product type names none.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("support@hq.support.example")]
        public string SupportEmail
        {
            get { return (string)this["SupportEmail"]; }
        }

        /// <summary>
        /// The program's log file in Utilities.LoggingPath (written by the trace listener of App.config).
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("SyviVex.log")]
        public string LogFileName
        {
            get { return (string)this["LogFileName"]; }
        }
    }
}

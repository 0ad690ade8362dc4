using System.Configuration;

namespace TaldaVo.Common.Properties
{
    /// <summary>
    /// Settings of TaldaVo.Common; a program's .config may override the defaults below.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings s_default = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return s_default; }
        }

        /// <summary>
        /// Marker key: a ClassAssemblySpecification given this key builds its key from the names.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("DefaultKey")]
        public string DefaultKey
        {
            get { return (string)this["DefaultKey"]; }
        }
    }
}

using System;
using System.Configuration;

namespace TorveZo.Hqx.Notifications.Properties
{
    /// <summary>
    /// User settings of the tray program: when the user last postponed an update, how long a
    /// postponement lasts, and whether update notices are shown at all.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings DefaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return DefaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0001-01-01T00:00:00")]
        public DateTime DeclineUpdateTime
        {
            get { return (DateTime)this["DeclineUpdateTime"]; }
            set { this["DeclineUpdateTime"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1.00:00:00")]
        public TimeSpan DeclineUpdateTimeout
        {
            get { return (TimeSpan)this["DeclineUpdateTimeout"]; }
            set { this["DeclineUpdateTimeout"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool NotifyUpdates
        {
            get { return (bool)this["NotifyUpdates"]; }
            set { this["NotifyUpdates"] = value; }
        }
    }
}

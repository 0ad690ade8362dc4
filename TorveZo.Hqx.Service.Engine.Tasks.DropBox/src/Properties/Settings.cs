using System.Configuration;

namespace TorveZo.Hqx.Service.Engine.Tasks.DropBox.Properties
{
    /// <summary>
    /// Settings of the Dropbox upload: the loopback address that receives the sign-in redirect, and
    /// the token and account id that the sign-in returns (kept per user).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("http://127.0.0.1:52475/")]
        public string LoopbackHost
        {
            get { return (string)this["LoopbackHost"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string AccessToken
        {
            get { return (string)this["AccessToken"]; }
            set { this["AccessToken"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Uid
        {
            get { return (string)this["Uid"]; }
            set { this["Uid"] = value; }
        }
    }
}

using System.Drawing;

namespace TorveZo.Hqx.Notifications.Properties
{
    /// <summary>
    /// Images embedded in the program.
    /// </summary>
    internal static class Resources
    {
        private static Icon _hqToolbar;

        /// <summary>
        /// Icon of the tray and of the program's windows (Resources/HqToolbar.ico, a blank placeholder).
        /// </summary>
        public static Icon HqToolbar
        {
            get
            {
                return _hqToolbar ?? (_hqToolbar = new Icon(typeof(Resources).Assembly.GetManifestResourceStream(
                           "TorveZo.Hqx.Notifications.Resources.HqToolbar.ico")));
            }
        }
    }
}

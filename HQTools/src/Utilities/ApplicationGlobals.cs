using System.IO;

namespace HQTools.Utilities
{
    /// <summary>
    /// The settings the tool works on: created at start (App.Application_Startup), which loads
    /// the program's saved settings, and saved back at exit.
    /// </summary>
    public class ApplicationGlobals
    {
        public static ApplicationGlobals Instance { get; private set; }

        /// <summary>
        /// True when HQ had saved its settings before the tool started (its settings database
        /// was there); the regional settings page then shows them instead of the country's
        /// defaults.
        /// </summary>
        public bool SystemDataExists { get; private set; }

        private ApplicationGlobals()
        {
            // Checked before the settings are loaded, since loading creates the database.
            SystemDataExists = File.Exists(Path.Combine(TaldaVo.ConnectLink.Common.Utilities.GetAppStoragePath(), "Settings.db3"));
            TaldaVo.ConnectLink.Common.Utilities.LoadSystemData();
        }

        public static void CreateApplicationGlobals()
        {
            Instance = new ApplicationGlobals();
        }

        public void SaveApplicationData()
        {
            TaldaVo.ConnectLink.Common.Utilities.SystemData.Save();
        }
    }
}

using System.IO;
using HQTools.Utilities;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Locale;
using Xunit;

namespace HQTools.Tests
{
    using Utilities = TaldaVo.ConnectLink.Common.Utilities;

    public class StartTests : TestBase
    {
        /// <summary>
        /// App.Application_Startup on the program's own App.config: ApplicationGlobals loads the
        /// settings through the SQLite provider the config registers, and the start's log entry
        /// goes to the file of the config's trace listener. Application_Exit saves the settings;
        /// the next start loads them anew and applies the saved language (App.LoadLocaleSettings).
        /// </summary>
        [Fact]
        public void SettingsSavedAtExitAreLoadedAtTheNextStart()
        {
            bool hadSettings = File.Exists(Path.Combine(Utilities.GetAppStoragePath(), "Settings.db3"));
            ApplicationGlobals.CreateApplicationGlobals();
            Assert.Equal(hadSettings, ApplicationGlobals.Instance.SystemDataExists);
            new ClassLogger(LoggingLibrary.HQTools, "Troubleshooter").CreateLogEntry(ErrorSeverity.Debug, "Application_Startup", "Troubleshooter started.", "");
            Assert.Contains("Troubleshooter started.", File.ReadAllText(Path.Combine(Utilities.LoggingPath, "HQTools.log")));

            // The language page (RegionalSettingsDisplay) sets the chosen language's name.
            SystemSettings first = Utilities.SystemData;
            first.Preferences.SelectedLocale = "Deutsch - DE";
            ApplicationGlobals.Instance.SaveApplicationData();

            ApplicationGlobals.CreateApplicationGlobals();
            Assert.True(ApplicationGlobals.Instance.SystemDataExists);
            Assert.NotSame(first, Utilities.SystemData);
            Assert.Equal("Deutsch - DE", Utilities.SystemData.Preferences.SelectedLocale);

            string folder = NewFolder("Locale");
            File.WriteAllText(Path.Combine(folder, "de.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><LocaleDatabase><Locale Language=\"de\" Region=\"de\" FullName=\"Deutsch - DE\" NativeName=\"Deutsch\">" +
                "<Text Name=\"Trouble_Welcome\" Value=\"Willkommen\" /></Locale></LocaleDatabase>");
            LocaleSelector.Instance.LoadDataPath(folder);
            try
            {
                var userPrefs = SqliteDatabaseConnection.Instance.GetApplicationSettings<UserPreferences>();
                LocaleSelector.Instance.Locale = new LocaleItem("", "", userPrefs.SelectedLocale, "", "");
                Assert.Equal("Willkommen", LocaleSelector.Instance.Strings["Trouble_Welcome"]);
            }
            finally
            {
                LocaleSelector.Instance.Locale = LocaleSelector.Instance.DefaultLocale;
            }
        }
    }
}

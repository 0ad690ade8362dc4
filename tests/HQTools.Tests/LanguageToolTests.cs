using System.IO;
using System.Linq;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Locale;
using Xunit;

namespace HQTools.Tests
{
    using Utilities = TaldaVo.ConnectLink.Common.Utilities;

    public class LanguageToolTests : TestBase
    {
        /// <summary>
        /// HqLanguageWizard: the Locale folder is loaded at start (App.SetupLocale), the language
        /// combo switches the texts and Next saves the choice (RegionalSettingsDisplay); the next
        /// start applies the saved language (App.LoadLocaleSettings).
        /// </summary>
        [Fact]
        public void ChosenLanguageIsUsedAtTheNextStart()
        {
            string folder = NewFolder("Locale");
            File.WriteAllText(Path.Combine(folder, "de.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><LocaleDatabase><Locale Language=\"de\" Region=\"de\" FullName=\"Deutsch - DE\" NativeName=\"Deutsch\">" +
                "<Text Name=\"Trouble_Welcome\" Value=\"Willkommen\" /></Locale></LocaleDatabase>");
            LocaleSelector.Instance.LoadDataPath(folder);
            Utilities.LoadSystemData();

            LocaleItem german = LocaleSelector.Instance.Locales.Single(l => l.FullName == "Deutsch - DE");
            LocaleSelector.Instance.Locale = german;
            Assert.Equal("Willkommen", LocaleSelector.Instance.Strings["Trouble_Welcome"]);
            Utilities.SystemData.Preferences.SelectedLocale = german.FullName;
            Utilities.SystemData.Save();

            try
            {
                LocaleSelector.Instance.Locale = LocaleSelector.Instance.DefaultLocale;
                Assert.Equal("Welcome", LocaleSelector.Instance.Strings["Trouble_Welcome"]);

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

using System.IO;
using TorveZo.Hqx.Locale;
using Xunit;

namespace TorveZoHqxLocale.Tests
{
    public class LocaleSelectorTests
    {
        [Fact]
        public void LocaleFileIsLoadedLookedUpAndFormattedWithEnglishFallback()
        {
            string dir = Path.Combine(Path.GetTempPath(), "hqx-locale-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "de.xml"),
                "<Locales><Locale Region=\"de\" Language=\"de\" FullName=\"German\" NativeName=\"Deutsch\">" +
                "<Text Name=\"ProductUpdatedText\" Value=\"{0} wurde auf {1} aktualisiert\" /></Locale></Locales>");

            LocaleSelector selector = LocaleSelector.Instance;
            selector.LoadDataPath(dir);
            Assert.True(selector.SetLocaleByFullName("German"));
            try
            {
                Assert.Equal("HQ wurde auf 2.0 aktualisiert", LocaleSelector.FormatString("ProductUpdatedText", "HQ", "2.0"));
                // A key the file lacks falls back to the built-in English text.
                Assert.Equal("Tasks", LocaleSelector.GetValue("TaskWindowName"));
                // Too few values leave the template as it is.
                Assert.Equal("{0} wurde auf {1} aktualisiert", LocaleSelector.FormatString("ProductUpdatedText", "HQ"));
            }
            finally
            {
                selector.Locale = selector.DefaultLocale;
                Directory.Delete(dir, true);
            }
            Assert.Equal("HQ has been updated to version 2.0", LocaleSelector.FormatString("ProductUpdatedText", "HQ", "2.0"));
        }
    }
}

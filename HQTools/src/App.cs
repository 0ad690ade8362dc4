/*
 * Picks the wizard mode from the command-line arguments, publishes the running instance, creates
 * the application globals and logs the start. It then loads the locale strings from a Locale
 * folder beside the executable, falling back to the current directory, and applies the locale
 * saved in the user's preferences. On exit it saves the application data. LocaleString is the
 * lookup for localized text, and it degrades to the key itself when a string is missing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;

using HQTools.Utilities;

using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Data;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Locale;

namespace HQTools
{
    public partial class App
    {
        public static App Instance;
        public WizardMode Mode = WizardMode.Troubleshooter;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
           

            // Each argument is matched by lowercase prefix, so "configure" also selects
            // ConfigurationTool. Later matches overwrite earlier ones, so "config lang" ends as
            // LanguageTool, and unmatched arguments keep the Troubleshooter default.
            foreach (var arg in e.Args) 
            {
                if (arg.ToLower().StartsWith("config"))
                {
                    Mode = WizardMode.ConfigurationTool;
                }
                else if (arg.ToLower().StartsWith("lang"))
                {
                    Mode = WizardMode.LanguageTool;
                }
                else if (arg.ToLower().StartsWith("dbreset"))
                {
                    Mode = WizardMode.DBTool;
                }
            }

            Instance = this;
            TaldaVo.ConnectLink.Common.Utilities.AddHQToFfdshowWhitelist();
            ApplicationGlobals.CreateApplicationGlobals();

            //Log app start
            string info = string.Format("Troubleshooter started.  CmdLine: {0} Version: {1}", string.Join(" ", e.Args), Assembly.GetExecutingAssembly().GetName().Version);
            new ClassLogger(LoggingLibrary.HQTools, "Troubleshooter").CreateLogEntry(ErrorSeverity.Debug, "Application_Startup", info, "");

            // Locale loading comes last. The wizards index LocaleSelector strings in their
            // constructors, so they must be built after this has run.
            SetupLocale();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            ApplicationGlobals.Instance.SaveApplicationData();
        }

        private void SetupLocale()
        {
            try
            {
                var exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // GetDirectoryName returns null for a root path. In that case nothing is loaded
                // and no exception occurs, so the current-directory fallback below is not tried.
                if (exeDir != null)
                {
                    LocaleSelector.Instance.LoadDataPath(Path.Combine(exeDir, "Locale"));
                }
            }
            catch (Exception ex)
            {
                ClassLogger loggie = new ClassLogger(LoggingLibrary.HQTools, "HQTools");
                loggie.CreateLogEntry(ex, "SetupLocale", "Exception occurred in SetupLocale", "");
                // This is the second attempt, using the process working directory, which can
                // differ from the executable's folder.
                try
                {
                    var currDir = Directory.GetCurrentDirectory();
                    LocaleSelector.Instance.LoadDataPath(Path.Combine(currDir, "Locale"));
                }
                catch (Exception ex2)
                {
                    loggie.CreateLogEntry(ex2, "SetupLocale", "Exception occurred setting up directory in SetupLocale", "");
                }
            }

            // This runs even when both path loads failed, so the saved locale is still applied.
            LoadLocaleSettings();
        }

        public void LoadLocaleSettings()
        {
            var userPrefs = SqliteDatabaseConnection.Instance.GetApplicationSettings<UserPreferences>();
            // Only the locale identifier from the preferences is filled in; the other LocaleItem
            // fields are left empty.
            LocaleSelector.Instance.Locale =
                new LocaleItem("", "", userPrefs.SelectedLocale, "", "");
        }

        public static string LocaleString(string key)
        {
            string retVal;
            if (LocaleSelector.Instance.Strings.TryGetValue(key, out retVal))
            {
                return retVal;
            }

            // A missing key is logged as Critical and the key itself is returned, so
            // LocaleString("Foo") yields "Foo" instead of throwing.
            new ClassLogger(LoggingLibrary.HQTools, "HQTools").CreateLogEntry(ErrorSeverity.Critical, "LocaleString", "No string for key '" + key + "'", "");
            return key;
        }
    }
}

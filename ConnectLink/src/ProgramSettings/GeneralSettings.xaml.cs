/*
 * Lets the user edit general preferences (interface locale, distance display units and precision,
 * and paper format). These controls bind directly to the shared Utilities.SystemData objects, so
 * each edit takes effect as it is made. SaveState reads persisted copies of the preferences,
 * firmware and report-style settings from SqliteDatabaseConnection, and CancelChanges copies
 * selected fields from those copies back into the live objects, so SaveState must run before
 * CancelChanges can restore anything. The locale, units and precision handlers all lead to
 * updateSampleString, which renders a fixed sample distance into tbDistanceDisplay as a live
 * preview. Several handlers check for controls that are still null while the XAML is being built.
 */
using System.Windows;
using System.Windows.Controls;
using ConnectLink.Windows;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Data;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Locale;

namespace ConnectLink.ProgramSettings
{
    /// <summary>
    /// Interaction logic for GeneralSettings.xaml
    /// </summary>
    public partial class GeneralSettings : UserControl
    {

        /// <summary>
        /// Snapshot written by SaveState; while it is null, CancelChanges returns without restoring
        /// anything.
        /// </summary>
        private UserPreferences m_savedPreferences;
        private ReportStyleSettings m_savedReportSettings;
        private FirmwareSettings m_savedFirmware;

        /// <summary>
        /// Re-entrancy guard: rebuilding TempLocale inside its own SelectionChanged handler raises
        /// that event again, and this flag makes those nested calls return early.
        /// </summary>
        private bool m_reloadingLanguageList;

        public GeneralSettings()
        {
            InitializeComponent();
            // At design time, or before the application launcher exists, there is no data to bind,
            // so the panels are left without a DataContext.
            if (Utilities.SystemData == null || AppLauncher.Instance == null)
                return;
            // Binding to the live objects means edits change the shared settings immediately;
            // undoing them relies on the snapshots taken by SaveState.
            spPrefData.DataContext = Utilities.SystemData.Preferences;
            paperFormat.DataContext = Utilities.SystemData.ReportStyles;
        }

        public void SetDefaults()
        {
            // Delegates to the capture settings' own SetDefaults; no field shown on this page is
            // reset here directly.
            Utilities.SystemData.CaptureSettings.SetDefaults();
        }

        public void CancelChanges()
        {
            if (m_savedPreferences == null)
                return;

            // Restores field by field instead of replacing the objects, so the DataContexts set in
            // the constructor keep pointing at the same live instances.
            Utilities.SystemData.Preferences.SelectedLocale = m_savedPreferences.SelectedLocale;
            Utilities.SystemData.Preferences.DisplayUnits = m_savedPreferences.DisplayUnits;
            Utilities.SystemData.Preferences.DecimalPrecision = m_savedPreferences.DecimalPrecision;
            Utilities.SystemData.Preferences.UseFullScreenMode = m_savedPreferences.UseFullScreenMode;
            Utilities.SystemData.FirmwareSettings.PromptForFirmwareOnArrival = m_savedFirmware.PromptForFirmwareOnArrival;
            Utilities.SystemData.Preferences.ShowHotGroundMessage = m_savedPreferences.ShowHotGroundMessage;
            Utilities.SystemData.ReportStyles.SelectedPaperFormat = m_savedReportSettings.SelectedPaperFormat;
        }

        public void SaveState()
        {
            // Reads through the database connection rather than copying the in-memory objects, so
            // the snapshot holds the last persisted values, not unsaved edits.
            m_savedPreferences = SqliteDatabaseConnection.Instance.GetApplicationSettings<UserPreferences>();
            m_savedFirmware = SqliteDatabaseConnection.Instance.GetApplicationSettings<FirmwareSettings>();
            m_savedReportSettings = SqliteDatabaseConnection.Instance.GetApplicationSettings<ReportStyleSettings>();
        }

        private void TempLocale_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TempLocale.SelectedItem == null)
                return;
            if (m_reloadingLanguageList)
                return;
            // Set before touching the locale, because reassigning ItemsSource and SelectedItem
            // below fires this handler again.
            m_reloadingLanguageList = true;
            LocaleSelector.Instance.Locale = TempLocale.SelectedItem as LocaleItem;
            Utilities.SystemData.Preferences.SelectedLocale = ((LocaleItem)TempLocale.SelectedItem).FullName;
            // Clearing and reassigning ItemsSource makes the combo box rebuild its items after the
            // locale switch; the current locale is then selected again.
            TempLocale.ItemsSource = null;
            TempLocale.ItemsSource = LocaleSelector.Instance.Locales;
            TempLocale.SelectedItem = LocaleSelector.Instance.Locale;
            m_reloadingLanguageList = false;
            // The preview is rebuilt after a locale change, but only once both combo boxes have a
            // value and the text block exists.
            if (cbComboUnits != null && cbComboUnits.SelectedValue != null &&
                cbPrecision != null && cbPrecision.SelectedValue != null && tbDistanceDisplay != null)
            {
                updateSampleString((DistanceDisplayUnits) cbComboUnits.SelectedValue,
                    (DecimalPointPrecision) cbPrecision.SelectedValue);
            }
        }

        private void cbComboUnits_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Find out if this is an instantiated page (this function is called as the controls are
            // being instantiated, but before the textblock has been instantiated).
            if (cbPrecision != null && cbPrecision.SelectedValue != null && tbDistanceDisplay != null)
            {
                // Takes the newly chosen unit from the event args, pairing it with the precision
                // currently selected.
                updateSampleString((DistanceDisplayUnits) e.AddedItems[0],
                    (DecimalPointPrecision) cbPrecision.SelectedValue);
            }

            // Find out if this is an instantiated page (this function is called as the controls are
            // being instantiated, but before the other control has been instantiated).
            if (cbPrecision == null)
                return;

            // Reset PrecisionPoint to a valid combination if the DisplayUnits has been changed
            if (((cbComboUnits.SelectedValue is DistanceDisplayUnits) &&
                 ((DistanceDisplayUnits) cbComboUnits.SelectedValue != default(DistanceDisplayUnits))))
            {
                // Any unit other than the enum's default value resets precision to the first
                // entry; if that changes the index, cbPrecision_SelectionChanged runs and
                // refreshes the preview again.
                cbPrecision.SelectedIndex = 0;
            }
        }

        private void cbPrecision_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Find out if this is an instantiated page (this function is called as the controls are
            // being instantiated, but before the textblock has been instantiated).
            if (cbComboUnits != null && cbComboUnits.SelectedValue != null && tbDistanceDisplay != null)
            {
                // Takes the newly chosen precision from the event args, pairing it with the units
                // currently selected.
                updateSampleString((DistanceDisplayUnits) cbComboUnits.SelectedValue,
                    (DecimalPointPrecision) e.AddedItems[0]);
            }
        }

        private void updateSampleString(DistanceDisplayUnits units, DecimalPointPrecision precision)
        {
            // Always formats the same sample value, so the preview changes only with the chosen
            // units and precision.
            tbDistanceDisplay.Text = Utilities.GetDistanceDisplayString(2.408, units, precision, true);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Design time protection.
            if (Utilities.SystemData == null)
                return;

            // The loop below has no break, so if several items share the stored FullName the last
            // one wins; if none match, the selection is left unchanged.
            TempLocale.ItemsSource = LocaleSelector.Instance.Locales;
            LocaleItem selection = null;
            foreach (LocaleItem i in TempLocale.Items)
            {
                if (i.FullName == Utilities.SystemData.Preferences.SelectedLocale)
                {
                    selection = i;
                }
            }
            // Setting SelectedItem raises TempLocale_SelectionChanged, which applies this locale
            // again and refreshes the preview.
            if (selection != null)
                TempLocale.SelectedItem = selection;
            if (cbComboUnits.SelectedValue != null && cbPrecision.SelectedValue != null)
            {
                updateSampleString((DistanceDisplayUnits) cbComboUnits.SelectedValue,
                    (DecimalPointPrecision) cbPrecision.SelectedValue);
            }
        }

        private void LocaleUnitsChanged(object sender, SelectionChangedEventArgs e)
        {
            // The cast yields null both for a cleared selection and for an item that is not a
            // CultureInfo.
            var item = LocaleUnits.SelectedItem as System.Globalization.CultureInfo;
            if (item == null)
            {
                // With no culture chosen an empty name is stored, and unitsExample keeps whatever
                // text it showed before.
                Utilities.SystemData.Preferences.SelectedLocaleUnits = string.Empty;
                return;
            }
            // Choosing the current culture is stored like any other, replacing an earlier choice.
            Utilities.SystemData.Preferences.SelectedLocaleUnits = item.Name;
            // Formatting with the chosen culture shows its conventions; for example 12345.12
            // appears with that culture's group and decimal separators.
            unitsExample.Text = string.Format(item, "Num: {0} Dates: {1}", 12345.12, System.DateTime.Now);
        }
    }
}

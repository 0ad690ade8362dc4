/*
 * A WPF user control that edits four regional preferences: distance units, decimal precision,
 * interface language and TV format. Each is held in a dependency property, and the control is its
 * own data context. The constructor fills the language combo from LocaleSelector. It then seeds
 * the values from stored system data when that exists, and otherwise from the current UI culture's
 * region. Changing units, precision or language rewrites a sample text that shows 2.208 raw and
 * formatted. The Next button writes the values to SystemData, saves, and only then raises Next.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Locale;

using HQTools.Utilities;

namespace HQTools.Displays
{
	/// <summary>
	/// Interaction logic for RegionalSettingsDisplay.xaml
	/// </summary>
	public partial class RegionalSettingsDisplay : UserControl
	{
        /// <summary>
        /// Whether Back and Restart have subscribers decides in UserControl_Loaded if their buttons
        /// stay visible, so handlers must be attached before the control loads.
        /// </summary>
        public event EventHandler<EventArgs> Back;
        public virtual event EventHandler<EventArgs> LoadError;
        public event EventHandler<EventArgs> Next;
        public virtual event EventHandler<EventArgs> Finish;
        public event EventHandler<EventArgs> Restart;
        public event EventHandler<EventArgs> DisplayChanged;

        /// <summary>
        /// Reentrancy guard for TempLocale_SelectionChanged. That handler resets the combo's
        /// ItemsSource and SelectedItem, which raises SelectionChanged again, and the flag makes
        /// that nested call do nothing.
        /// </summary>
        private bool m_refreshingLanguageCombo = false;

        public DecimalPointPrecision DecimalPrecision
        {
            get { return (DecimalPointPrecision)GetValue(DecimalPrecisionProperty); }
            set { SetValue(DecimalPrecisionProperty, value); }
        }

        public static readonly DependencyProperty DecimalPrecisionProperty
            = DependencyProperty.Register("DecimalPrecision", typeof(DecimalPointPrecision), typeof(RegionalSettingsDisplay), new FrameworkPropertyMetadata(DecimalPointPrecision.Two, OnDecimalPrecisionChanged));

        /// <summary>
        /// The cast holds because the property is registered with this type as owner; the callback
        /// only forwards to the overridable instance hook.
        /// </summary>
        private static void OnDecimalPrecisionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RegionalSettingsDisplay)d).OnDecimalPrecisionChanged(e);
        }

        /// <summary>
        /// Empty here; derived types may override it to react when the precision changes.
        /// </summary>
        protected virtual void OnDecimalPrecisionChanged(DependencyPropertyChangedEventArgs e)
        {

        }

        public DistanceDisplayUnits DisplayUnits
        {
            get { return (DistanceDisplayUnits)GetValue(DisplayUnitsProperty); }
            set { SetValue(DisplayUnitsProperty, value); }
        }

        public static readonly DependencyProperty DisplayUnitsProperty
            = DependencyProperty.Register("DisplayUnits", typeof(DistanceDisplayUnits), typeof(RegionalSettingsDisplay),
                new FrameworkPropertyMetadata(DistanceDisplayUnits.Feet, OnDisplayUnitsChanged));

        private static void OnDisplayUnitsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RegionalSettingsDisplay)d).OnDisplayUnitsChanged(e);
        }

        protected virtual void OnDisplayUnitsChanged(DependencyPropertyChangedEventArgs e)
        {
            
        }

        public string SelectedLocale
        {
            get { return (string)GetValue(SelectedLocaleProperty); }
            set { SetValue(SelectedLocaleProperty, value); }
        }

        /// <summary>
        /// Stores a LocaleItem's ToString() text, not its FullName, and starts as an empty string
        /// until a loader finds a matching locale.
        /// </summary>
        public static readonly DependencyProperty SelectedLocaleProperty
            = DependencyProperty.Register("SelectedLocale", typeof(string), typeof(RegionalSettingsDisplay),
                new FrameworkPropertyMetadata(string.Empty, OnSelectedLocaleChanged));

        private static void OnSelectedLocaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RegionalSettingsDisplay)d).OnSelectedLocaleChanged(e);
        }

        protected virtual void OnSelectedLocaleChanged(DependencyPropertyChangedEventArgs e)
        {
            
        }

        public DvdTvFormat DvdTvFormat
        {
            get { return (DvdTvFormat)GetValue(DvdTvFormatProperty); }
            set { SetValue(DvdTvFormatProperty, value); }
        }

        /// <summary>
        /// Starts at the enum's default value; one of the load methods in the constructor replaces
        /// it.
        /// </summary>
        public static readonly DependencyProperty DvdTvFormatProperty
            = DependencyProperty.Register("DvdTvFormat", typeof(DvdTvFormat), typeof(RegionalSettingsDisplay),
                new FrameworkPropertyMetadata(default(DvdTvFormat), OnDvdTvFormatChanged));

        private static void OnDvdTvFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RegionalSettingsDisplay)d).OnDvdTvFormatChanged(e);
        }

        protected virtual void OnDvdTvFormatChanged(DependencyPropertyChangedEventArgs e)
        {
            
        }

        public RegionalSettingsDisplay()
        {
            // Set before InitializeComponent so bindings in the markup resolve against this
            // control's own properties from the start.
            this.DataContext = this;

			this.InitializeComponent();

            // The combo is filled before either loader runs, because LoadHqDefaults scans
            // cmboxLanguage.Items to find the stored locale.
            this.cmboxLanguage.ItemsSource = LocaleSelector.Instance.Locales;

            if (ApplicationGlobals.Instance.SystemDataExists)
            {
                LoadHqDefaults();
            }
            else
            {
                LoadCountryDefaults();
            }
            
        }

        public void Dispose()
        {

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if(Back == null)
                this.btnBack.Visibility = Visibility.Collapsed;

            if (Restart == null)
                this.btnStartOver.Visibility = Visibility.Collapsed;

            // Builds the first sample text from the combos' current selections; the selection
            // handlers skip this until IsLoaded is true.
            UpdateSampleStrings((DistanceDisplayUnits)cbUnits.SelectedItem, (DecimalPointPrecision)cbPrecision.SelectedItem);
        }

        private void onBack() { 
            if(Back != null)
                Back(this, EventArgs.Empty);
        }

        private void onNext() {
            if (Next != null)
                Next(this, EventArgs.Empty);
        }

        private void onRestart() { 
            if(Restart != null)
                Restart(this, EventArgs.Empty);
        }

        private void button_back_Click(object sender, RoutedEventArgs e)
        {
            onBack();
        }

        private void button_startover_Click(object sender, RoutedEventArgs e)
        {
            onRestart();
        }

        private void TempLocale_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_refreshingLanguageCombo == false)
            {
                m_refreshingLanguageCombo = true;
                // Switches the global locale; `as` yields null if the selection is not a
                // LocaleItem.
                LocaleSelector.Instance.Locale = this.cmboxLanguage.SelectedItem as TaldaVo.ConnectLink.Common.Locale.LocaleItem;
                this.UpdateSampleStrings(this.DisplayUnits, this.DecimalPrecision);
                // Clearing and then reassigning the same collection forces the combo to regenerate
                // its items; assigning the identical object again would not be seen as a change.
                this.cmboxLanguage.ItemsSource = null;
                this.cmboxLanguage.ItemsSource = LocaleSelector.Instance.Locales;
                // Restores the selection that was dropped when ItemsSource was cleared.
                this.cmboxLanguage.SelectedItem = LocaleSelector.Instance.Locale;

                if (this.DisplayChanged != null)
                {
                    // Passes null as the event args, so handlers must not read them.
                    this.DisplayChanged(this, null);
                }

                m_refreshingLanguageCombo = false;
            }
        }

        private void combo_precision_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes that fire while the markup is still being set up are ignored;
            // UserControl_Loaded draws the sample once instead.
            if (this.IsLoaded)
            {
                UpdateSampleStrings((DistanceDisplayUnits)cbUnits.SelectedItem, (DecimalPointPrecision)cbPrecision.SelectedItem);
            }
        }

        private void btnLoadCountryDefaults_Click(object sender, RoutedEventArgs e)
        {
            LoadCountryDefaults();
        }

        /// <summary>
        /// Metric regions get meters with two decimals and the rest get feet in feet and inches;
        /// the TV format follows the region's English name.
        /// </summary>
        private void LoadCountryDefaults()
        {
            // RegionInfo built from an LCID throws ArgumentException for a neutral culture such as
            // plain "en", so the current region is used instead.
            RegionInfo ri;
            try
            {
                ri = new RegionInfo(CultureInfo.CurrentUICulture.LCID);
            }
            catch (ArgumentException)
            {
                ri = RegionInfo.CurrentRegion;
            }
            // For example, a metric region gives Meters with Two decimals, while a non-metric one
            // gives Feet with Mixed precision.
            if (ri.IsMetric)
            {
                this.DisplayUnits = DistanceDisplayUnits.Meters;
                this.DecimalPrecision = DecimalPointPrecision.Two;
            }
            else
            {
                this.DisplayUnits = DistanceDisplayUnits.Feet;
                this.DecimalPrecision = DecimalPointPrecision.Mixed;
            }

            this.DvdTvFormat = ConnectLink.Windows.DvdTvFormatHelper.GetDvdTvFormatForCountry(ri.EnglishName);

            // No break, so when several locales share the UI culture's two-letter language the
            // last one wins; with no match SelectedLocale is left unchanged.
            foreach (LocaleItem item in LocaleSelector.Instance.Locales)
            {
                if (item.Language == CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    this.SelectedLocale = item.ToString();
                }
            }
        }

        private void SaveSettings()
        {
            TaldaVo.ConnectLink.Common.Utilities.SystemData.Preferences.DecimalPrecision = this.DecimalPrecision;
            TaldaVo.ConnectLink.Common.Utilities.SystemData.Preferences.DisplayUnits = this.DisplayUnits;
            // With no language selected the stored locale keeps its previous value.
            LocaleItem selectedLanguage = cmboxLanguage.SelectedItem as LocaleItem;
            // Matched back on load by FullName, so this key must stay the same one LoadHqDefaults
            // compares against.
            if (selectedLanguage != null)
                TaldaVo.ConnectLink.Common.Utilities.SystemData.Preferences.SelectedLocale = selectedLanguage.FullName;
            // The chained assignment stores one value in both CaptureSettings.CameraType and
            // Preferences.DvdTvFormat; LoadHqDefaults reads it back from CameraType.
            TaldaVo.ConnectLink.Common.Utilities.SystemData.CaptureSettings.CameraType = TaldaVo.ConnectLink.Common.Utilities.SystemData.Preferences.DvdTvFormat = this.DvdTvFormat;
            TaldaVo.ConnectLink.Common.Utilities.SystemData.Save();
        }

        private void LoadHqDefaults()
        {
            this.DecimalPrecision = TaldaVo.ConnectLink.Common.Utilities.SystemData.Preferences.DecimalPrecision;
            this.DisplayUnits = TaldaVo.ConnectLink.Common.Utilities.SystemData.Preferences.DisplayUnits;
            this.cmboxLanguage.ItemsSource = LocaleSelector.Instance.Locales;
            this.DvdTvFormat = TaldaVo.ConnectLink.Common.Utilities.SystemData.CaptureSettings.CameraType;

            LocaleItem selectedLanguage = null;
            // Last match wins; if none matches, neither the global locale nor SelectedLocale
            // changes.
            foreach (LocaleItem item in this.cmboxLanguage.Items)
            {
                if (item.FullName == TaldaVo.ConnectLink.Common.Utilities.SystemData.Preferences.SelectedLocale)
                {
                    selectedLanguage = item;
                }
            }

            if (selectedLanguage != null)
            {
                // Also switches the application-wide locale, so the stored language takes effect
                // as soon as the control is built.
                LocaleSelector.Instance.Locale = selectedLanguage;
                this.SelectedLocale = selectedLanguage.ToString();
            }
        }

        private void UpdateSampleStrings(DistanceDisplayUnits units, DecimalPointPrecision precision)
        {
            // The first line shows the fixed sample 2.208 with the unit suffix; the second shows
            // the same value passed through the distance formatter with the chosen units and
            // precision.
            string toReturn = LocaleSelector.Instance.Strings["Preferences_Value"] + " 2.208" + TaldaVo.ConnectLink.Common.Utilities.GetUnitsString(units, true);

            toReturn += Environment.NewLine + LocaleSelector.Instance.Strings["Preferences_Display"] + " " + TaldaVo.ConnectLink.Common.Utilities.GetDistanceDisplayString(2.208, units, precision, true);


            this.txtSample.Text = toReturn;
        }

        private void button_next_Click(object sender, RoutedEventArgs e)
        {
            // Saving comes first so whatever handles Next already sees the stored values.
            SaveSettings();
            onNext();
        }

        private void combo_units_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IsLoaded)
            {
                UpdateSampleStrings((DistanceDisplayUnits)cbUnits.SelectedItem, (DecimalPointPrecision)cbPrecision.SelectedItem);
            }
        }

        private void btnWhatIsTvFormatStd_Click(object sender, RoutedEventArgs e)
        {
            // Any exception while opening or reading the dialog leaves DvdTvFormat as it was.
            // Otherwise the dialog's SelectedFormat is taken whatever ShowDialog returned.
            try
            {
                var dialog = new ConnectLink.Windows.DvdTvFormatHelper(ConnectLink.Windows.DvdTvFormatHelper.DialogType.CameraInputSettings, DvdTvFormat) { Owner = Window.GetWindow(this) };
                dialog.ShowDialog();

                this.DvdTvFormat = dialog.SelectedFormat;
            }
            catch { }
        }
	}
}

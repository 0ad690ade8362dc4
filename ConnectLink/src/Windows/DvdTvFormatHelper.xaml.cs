using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using TaldaVo.ConnectLink.Common;
namespace ConnectLink.Windows
{
    /// <summary>
    /// Represents a window used to detect the video format associated with a
    /// country when that country is selected from a combo box.
    /// </summary>
    public partial class DvdTvFormatHelper : Window
    {
        #region Public Fields

        /// <summary>
        /// Determines what type of instructions should be shown when this dialog
        /// is opened.
        /// </summary>
        public DialogType DialogInstructionsType;

        /// <summary>
        /// The format of the video as selected by the user.
        /// </summary>
        public DvdTvFormat SelectedFormat;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Constructs an instance of the DvdTvFormatHelper class.
        /// </summary>
        public DvdTvFormatHelper()
        {
            // This constructor leaves the combo box empty and SelectedFormat at its default value.
            InitializeComponent();
        }

        /// <summary>
        /// Constructs an instance of the DvdTvFormatHelper class with provided
        /// DvdFormat and Dialog Type parameters. This is the standard constructor.
        /// </summary>
        /// <param name="type">
        /// The type of dialog that will be shown, revealing the correct set of
        /// instructions
        /// </param>
        /// <param name="initialFormat">
        /// The initial selected format 
        /// </param>
        public DvdTvFormatHelper(DialogType type, DvdTvFormat initialFormat)
        {
            this.InitializeComponent();

            // Runs before SelectedFormat is assigned, so the SelectionChanged raised when the
            // current region is preselected is later overwritten by initialFormat; the caller's
            // format stands until the user picks a country or presses OK.
            this.InitializeCountries();
            this.SelectedFormat = initialFormat;
            this.DialogInstructionsType = type;

            if (this.DialogInstructionsType == DialogType.DvdOutputSettings)
            {
                this.dvdInstructionsText1.Visibility = Visibility.Visible;
                this.dvdInstructionsText2.Visibility = Visibility.Visible;
                // Hidden, not Collapsed: cameraInstructionsText1 shares row 1 with
                // dvdInstructionsText1, so the row keeps its space and the dialog size does not
                // depend on which text is showing.
                this.cameraInstructionsText1.Visibility = Visibility.Hidden;
            }
            else
            {
                this.dvdInstructionsText1.Visibility = Visibility.Hidden;
                this.dvdInstructionsText2.Visibility = Visibility.Hidden;
                this.cameraInstructionsText1.Visibility = Visibility.Visible;
            }
        }

        #endregion

        #region Public Enums

        /// <summary>
        /// Enumeration used to specify the type of dialog instructions that
        /// should be displayed.
        /// </summary>
        public enum DialogType
        {
            /// <summary>
            /// The dialog will detail how to configure DVD output.
            /// </summary>
            DvdOutputSettings,
            /// <summary>
            /// The dialog will detail how to configure Camera input.
            /// </summary>
            CameraInputSettings,
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Method to retrieve the list of countries
        /// </summary>
        /// <returns></returns>
        public static List<CountryTvFormat> GetCountryList()
        {
            List<CountryTvFormat> countryList = new List<CountryTvFormat>();
            foreach (CultureInfo ci in CultureInfo.GetCultures(CultureTypes.SpecificCultures
                | CultureTypes.InstalledWin32Cultures))
            {
                try
                {
                    // The invariant culture and neutral cultures have no country, so they are
                    // skipped before a RegionInfo is built.
                    if (ci.LCID == 127 || ci.IsNeutralCulture) //LCID of 127 is invariant culture
                        continue;
                    // Building the region from the LCID can throw for some cultures; the catch
                    // below skips those cultures and keeps the rest of the list.
                    RegionInfo ri = new System.Globalization.RegionInfo(ci.LCID);
                    //some cultures like en-AU can't handle the creation of a region info
                    //and will throw an exception, som we filter those out by the try catch
                    CountryTvFormat countryOption = 
                        new CountryTvFormat() { CountryName = ri.DisplayName, EnglishCountryName = ri.EnglishName };
                    // The lookup uses the English name, so the result does not change with the
                    // display language shown in the combo box.
                    countryOption.DvdTvFormat = GetDvdTvFormatForCountry(countryOption.EnglishCountryName);
                    // Several cultures share one region (for example, two languages spoken in one
                    // country), so duplicates are dropped here. This only works if CountryTvFormat
                    // defines equality; otherwise every entry is kept.
                    if (!countryList.Contains(countryOption))
                        countryList.Add(countryOption);
                }
                catch (Exception ex)
                {
                }
            }
            // Sort needs CountryTvFormat to implement IComparable, or it throws
            // InvalidOperationException.
            countryList.Sort();
            return countryList;
        }

        private void InitializeCountries()
        {
            //deal try catch to allow for when regions are not avaialbel for
            //certanin cultures
            RegionInfo currentRegion = null;
            try
            {
                // If the UI culture has no region, this throws ArgumentException, currentRegion
                // stays null and no country is preselected.
                currentRegion = new System.Globalization.RegionInfo(System.Globalization.CultureInfo.CurrentUICulture.LCID);
            }
            catch (ArgumentException)
            {
            }

            //add all the counrty options
            foreach (CountryTvFormat countryOption in GetCountryList())
            {
                cbCountries.Items.Add(countryOption);

                //if this country matches the user's set region culture,
                //set it as the current selected item
                if (currentRegion != null && countryOption.EnglishCountryName == currentRegion.EnglishName)
                {
                    // Setting SelectedItem raises SelectionChanged, which updates SelectedFormat
                    // at once.
                    cbCountries.SelectedItem = countryOption;
                }
            }
        }

        /// <summary>
        /// Get the DVD/TV format based on the specified country (English) name.
        /// </summary>
        /// <param name="countryName">The specified country name in English.</param>
        /// <returns>The DVD/TV format.</returns>
        public static DvdTvFormat GetDvdTvFormatForCountry(string countryName)
        {
            // Matching is exact and case-sensitive against RegionInfo.EnglishName. A country whose
            // name differs in spelling or form falls through to PAL. For example, "Bahamas, The"
            // matches only that comma form.
            switch (countryName)
            {
                case "Antigua and Barbuda":
                case "Aruba":
                case "Bahamas, The":
                case "Barbados":
                case "Belize":
                case "Bermuda":
                case "Bolivia":
                case "Cambodia":
                case "Canada":
                case "Cayman Islands":
                case "Chile":
                case "Colombia":
                case "Costa Rica":
                case "Cuba":
                case "Diego Garcia":
                case "Dominican Republic":
                case "Ecuador":
                case "El Salvador":
                case "Fiji":
                case "Greenland":
                case "Grenada":
                case "Guam":
                case "Guatemala":
                case "Guyana":
                case "Honduras":
                case "Jamaica":
                case "Japan":
                case "Korea":
                case "Mexico":
                case "Micronesia":
                case "Montserrat":
                case "Myanmar":
                case "Nicaragua":
                case "Panama":
                case "Paraguay":
                case "Peru":
                case "Philippines":
                case "Ponape":
                case "Puerto Rico":
                case "Samoa":
                case "Taiwan":
                case "Trinidad and Tobago":
                case "United States":
                case "Venezuela":
                case "Virgin Islands":
                case "Virgin Islands, British":
                    return DvdTvFormat.NTSC;
                // Any country not listed, including an unknown or null name, is treated as PAL.
                default:
                    return DvdTvFormat.PAL;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Callback for the combo box when selection changes.
        /// </summary>
        /// <param name="sender">objects that have raised this event</param>
        /// <param name="e">event parameters</param>
        private void cbCountries_SelectionChanged(object sender,
            System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the selection is cleared, and SelectedFormat is then left
            // unchanged.
            if (e.AddedItems.Count > 0)
            {
                CountryTvFormat countryInfo = (CountryTvFormat)e.AddedItems[0];
                this.SelectedFormat = countryInfo.DvdTvFormat;
            }

        }

        /// <summary>
        /// Cancel only closes; SelectedFormat is not restored, so a country the user picked before
        /// cancelling still shows in it. Callers should check the dialog result instead.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // OK reapplies the selected country's format, so a preselected region replaces
            // initialFormat even if the user never touched the combo box; with no selection, the
            // last SelectedFormat is kept.
            CountryTvFormat countryInfo = cbCountries.SelectedItem as CountryTvFormat;
            if (countryInfo != null)
            {
                this.SelectedFormat = countryInfo.DvdTvFormat;
            }
            this.DialogResult = true;
            this.Close();
        }

        #endregion
    }
}

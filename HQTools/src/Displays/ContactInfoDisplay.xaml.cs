/*
 * A WPF control that edits one contact in one of two modes chosen at construction: the registered
 * user, whose details live in the system user settings, or the default inspector, a stored contact
 * whose id the preferences hold. The constructor fills the text boxes from the settings and the
 * contact database, then shows or hides the required-field markers and the phone panel to suit the
 * mode. Next checks the required boxes in registered-user mode, writes the boxes back to settings
 * and database, and raises Next. Back saves without those checks and raises Back, while Start over
 * only raises Restart. The contact matched at load is kept in a field so the save reuses it.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;
using static TaldaVo.ConnectLink.Common.Utilities;

namespace HQTools.Displays
{
    public partial class ContactInfoDisplay : UserControl
    {
        /// <summary>
        /// Raised after SaveSettings has run, so a handler sees the values already stored.
        /// </summary>
        public event EventHandler<EventArgs> Back;
        /// <summary>
        /// Raised only once the Next button's checks have passed and the save has run.
        /// </summary>
        public event EventHandler<EventArgs> Next;
        /// <summary>
        /// Raised with no save at all.
        /// </summary>
        public event EventHandler<EventArgs> Restart;
        /// <summary>
        /// Picks where the boxes are loaded from and written back to, and which fields are marked
        /// required.
        /// </summary>
        public enum ContactInfoDisplayType
        {
            RegisteredUser, //SystemData.UserDataSettings
            DefaultInspector //SystemData.Preferences
        };
        
        /// <summary>
        /// Contact matched in the database at load, or created on the first save; it stays null
        /// until one of those happens, and later saves write this same object again.
        /// </summary>
        private Contact m_contact;
        /// <summary>
        /// Fixed at construction; loading, saving, layout and the Next checks all branch on it.
        /// </summary>
        private ContactInfoDisplayType m_displayType;

        /// <summary>
        /// Being private, it leaves the mode-taking constructor as the only public way to build the
        /// control.
        /// </summary>
        private ContactInfoDisplay()
        {
        }

        public ContactInfoDisplay(ContactInfoDisplayType type)
        {
            // Must come first, because the named text boxes used by LoadSettings and
            // SetControlsByType exist only once the markup is loaded.
            InitializeComponent();

            m_displayType = type;
            
            LoadSettings();
            SetControlsByType();
        }

        private void LoadSettings()
        {
            // The RegionInfo constructor throws ArgumentException for a culture id that maps to no
            // specific region, such as a neutral culture, so the current region is used in that
            // case.
            RegionInfo regionInfo;
            try
            {
                regionInfo = new RegionInfo(CultureInfo.CurrentUICulture.LCID);
            }
            catch (ArgumentException)
            {
                regionInfo = RegionInfo.CurrentRegion;
            }

            // In registered-user mode the boxes come straight from the user settings, and an empty
            // country falls back to the region's display name, e.g. "United States" for an en-US
            // interface.
            if (m_displayType == ContactInfoDisplayType.RegisteredUser) //default mode
            {
                //Client Information
                txtStreet.Text = SystemData.UserDataSettings.Address.Street;
                txtFirstName.Text = SystemData.UserDataSettings.FirstName;
                txtLastName.Text = SystemData.UserDataSettings.LastName;
                txtCity.Text = SystemData.UserDataSettings.Address.City;
                txtZip.Text = SystemData.UserDataSettings.Address.PostalCode;
                txtState.Text = SystemData.UserDataSettings.Address.State;
                txtEmail.Text = SystemData.UserDataSettings.EmailAddress;
                txtWebsite.Text = SystemData.UserDataSettings.WebAddress;
                txtBusinessPhone.Text = SystemData.UserDataSettings.BusinessNumber;
                txtCellPhone.Text = SystemData.UserDataSettings.MobileNumber;
                txtFax.Text = SystemData.UserDataSettings.FaxNumber;
                txtCompany.Text = SystemData.UserDataSettings.Company;
                txtCountry.Text = String.IsNullOrEmpty(SystemData.UserDataSettings.Address.Country) ? regionInfo.DisplayName : SystemData.UserDataSettings.Address.Country;
            }

            //Inspector information
            ObservableCollection<Contact> contacts = new ObservableCollection<Contact>(SqliteDatabaseConnection.Instance.GetAllContacts());
            // In registered-user mode a stored contact counts as the user when names, address,
            // business, mobile and fax numbers and company all equal the settings; email and
            // website are not compared. Each match overwrites m_contact, so with several matches
            // the last one in the list is kept.
            foreach (Contact c in contacts)
            {
                if (m_displayType == ContactInfoDisplayType.RegisteredUser &&
                    c.FirstName == SystemData.UserDataSettings.FirstName &&
                    c.LastName == SystemData.UserDataSettings.LastName &&
                    c.Address.Equals(SystemData.UserDataSettings.Address) &&
                    c.BusinessNumber == SystemData.UserDataSettings.BusinessNumber &&
                    c.Company == SystemData.UserDataSettings.Company &&
                    c.MobileNumber == SystemData.UserDataSettings.MobileNumber &&
                    c.FaxNumber == SystemData.UserDataSettings.FaxNumber)
                {
                    m_contact = c;
                }
                else if (m_displayType == ContactInfoDisplayType.DefaultInspector &&
                         SystemData.Preferences.DefaultUserGuid == c.UniqueId)
                {
                    // In inspector mode the contact whose UniqueId equals the preferred default id
                    // fills every box; if no contact has that id, m_contact stays null and only
                    // the country fallback below touches the boxes.
                    m_contact = c;

                    txtStreet.Text = m_contact.Address.Street;
                    txtFirstName.Text = m_contact.FirstName;
                    txtLastName.Text = m_contact.LastName;
                    txtCity.Text = m_contact.Address.City;
                    txtZip.Text = m_contact.Address.PostalCode;
                    txtCity.Text = m_contact.Address.City;
                    txtState.Text = m_contact.Address.State;
                    txtEmail.Text = m_contact.EmailAddress;
                    txtWebsite.Text = m_contact.WebAddress;
                    txtBusinessPhone.Text = m_contact.BusinessNumber;
                    txtCellPhone.Text = m_contact.MobileNumber;
                    txtFax.Text = m_contact.FaxNumber;
                    txtCompany.Text = m_contact.Company;
                    txtCountry.Text = m_contact.Address.Country;
                }
                else
                {
                    // Contacts that match neither rule set the country box to the region's display
                    // name when it is still empty.
                    if (String.IsNullOrEmpty(txtCountry.Text))
                        txtCountry.Text = regionInfo.DisplayName;
                }
            }
        }

        /// <summary>
        /// Inspector mode hides every required-field marker and the required-field note and shows
        /// the phone numbers panel, while registered-user mode does the reverse. The title text is
        /// looked up by key in the current locale strings.
        /// </summary>
        private void SetControlsByType()
        {
            switch (m_displayType)
            {
                case (ContactInfoDisplayType.DefaultInspector):
                    txtTitle.Text = LocaleSelector.Instance.Strings["Trouble_ContactInfoDescription_InspectorMode"];
                    reqState.Visibility = Visibility.Hidden;
                    reqLastName.Visibility = Visibility.Hidden;
                    reqFirstName.Visibility = Visibility.Hidden;
                    reqEmail.Visibility = Visibility.Hidden;
                    reqCountry.Visibility = Visibility.Hidden;
                    reqCity.Visibility = Visibility.Hidden;
                    pnlRequiredField.Visibility = Visibility.Hidden;
                    pnlPhoneNumbers.Visibility = Visibility.Visible;
                    break;
                default:
                    txtTitle.Text = LocaleSelector.Instance.Strings["Trouble_ContactInfoDescription_RegistrationMode"];
                    reqState.Visibility = Visibility.Visible;
                    reqLastName.Visibility = Visibility.Visible;
                    reqFirstName.Visibility = Visibility.Visible;
                    reqEmail.Visibility = Visibility.Visible;
                    reqCountry.Visibility = Visibility.Visible;
                    reqCity.Visibility = Visibility.Visible;
                    pnlRequiredField.Visibility = Visibility.Visible;
                    pnlPhoneNumbers.Visibility = Visibility.Hidden;
                    break;
            }
        }

        /// <summary>
        /// Does nothing unless both first and last name are non-empty, so Back with a blank name
        /// stores nothing. In registered-user mode the boxes go into the user settings first and
        /// the contact is then filled from those settings, so both end up with the same values. In
        /// inspector mode the contact is filled from the boxes directly and the user settings are
        /// left alone.
        /// </summary>
        private void SaveSettings()
        {
            if (!String.IsNullOrEmpty(txtFirstName.Text) &&
                !String.IsNullOrEmpty(txtLastName.Text))
            {

                //Client
                if (m_displayType == ContactInfoDisplayType.RegisteredUser) //default mode
                {
                    SystemData.UserDataSettings.Address.Street = txtStreet.Text;
                    SystemData.UserDataSettings.FirstName = txtFirstName.Text;
                    SystemData.UserDataSettings.LastName = txtLastName.Text;
                    SystemData.UserDataSettings.Address.PostalCode = txtZip.Text;
                    SystemData.UserDataSettings.Address.City = txtCity.Text;
                    SystemData.UserDataSettings.Address.State = txtState.Text;
                    SystemData.UserDataSettings.EmailAddress = txtEmail.Text;
                    SystemData.UserDataSettings.WebAddress = txtWebsite.Text;
                    SystemData.UserDataSettings.BusinessNumber = txtBusinessPhone.Text;
                    SystemData.UserDataSettings.MobileNumber = txtCellPhone.Text;
                    SystemData.UserDataSettings.FaxNumber = txtFax.Text;
                    SystemData.UserDataSettings.Company = txtCompany.Text;
                    SystemData.UserDataSettings.Address.Country = txtCountry.Text;
                    SystemData.UserDataSettings.ContactType = ContactType.RegisteredUser;

                    // The email settings take the same address as the user settings.
                    SystemData.EmailSettings.EmailAddress = txtEmail.Text;

                    // Called only in registered-user mode, after the user fields are set and
                    // before anything is stored.
                    TaldaVo.ConnectLink.Common.Utilities.SetRegisteredMACAddress();
                }

                //Inspector
                if (m_contact == null)
                {
                    // When nothing matched at load, the first save creates a contact; keeping it
                    // in the field makes a second save from this control write the same object.
                    m_contact = new Contact();
                }

                if (m_displayType == ContactInfoDisplayType.RegisteredUser) //default mode
                {
                    // Reads the settings address that was updated just above, so the contact gets
                    // the newly typed values.
                    m_contact.Address.CopyValuesFrom(SystemData.UserDataSettings.Address);
                    m_contact.Address.AddressType = AddressType.Home;
                    m_contact.ContactType = ContactType.RegisteredUser;
                    m_contact.BusinessNumber = SystemData.UserDataSettings.BusinessNumber;
                    m_contact.Company = SystemData.UserDataSettings.Company;
                    m_contact.EmailAddress = SystemData.UserDataSettings.EmailAddress;
                    m_contact.FaxNumber = SystemData.UserDataSettings.FaxNumber;
                    m_contact.FirstName = SystemData.UserDataSettings.FirstName;
                    m_contact.LastName = SystemData.UserDataSettings.LastName;
                    m_contact.MobileNumber = SystemData.UserDataSettings.MobileNumber;
                    m_contact.WebAddress = SystemData.UserDataSettings.WebAddress;
                }
                else if (m_displayType == ContactInfoDisplayType.DefaultInspector)
                {
                    m_contact.Address.AddressType = AddressType.Home;
                    m_contact.Address.City = txtCity.Text;
                    m_contact.Address.PostalCode = txtZip.Text;
                    m_contact.Address.State = txtState.Text;
                    m_contact.Address.Street = txtStreet.Text;
                    m_contact.Address.Country = txtCountry.Text;
                    m_contact.ContactType = ContactType.RegisteredUser;
                    m_contact.BusinessNumber = txtBusinessPhone.Text;
                    m_contact.Company = txtCompany.Text;
                    m_contact.EmailAddress = txtEmail.Text;
                    m_contact.FaxNumber = txtFax.Text;
                    m_contact.FirstName = txtFirstName.Text;
                    m_contact.LastName = txtLastName.Text;
                    m_contact.MobileNumber = txtCellPhone.Text;
                    m_contact.WebAddress = txtWebsite.Text;
                }

                // The default id set below is read from this same contact object after the store.
                SqliteDatabaseConnection.Instance.SaveContact(m_contact);

                // A registered user becomes the default inspector only when no default is set
                // yet, while inspector mode always points the default at this contact.
                if ((m_displayType == ContactInfoDisplayType.RegisteredUser && SystemData.Preferences.DefaultUserGuid == Guid.Empty) ||
                    m_displayType == ContactInfoDisplayType.DefaultInspector)
                {
                    SystemData.Preferences.DefaultUserGuid = m_contact.UniqueId;
                }

                // Writes out everything changed above, including the user, email and preference
                // settings.
                SystemData.Save();
            }
        }

        private void onBack()
        {
            // Copying the handler into a local before the null check means a handler removed
            // between the check and the call cannot cause a null invocation.
            var backEvent = Back;

            // Runs with only SaveSettings' own name check, not the required-field checks that Next
            // applies.
            SaveSettings();

            if (backEvent != null)
            {
                backEvent(this, EventArgs.Empty);
            }
        }

        private void onNext()
        {
            var nextEvent = Next;

            if (nextEvent != null)
            {
                nextEvent(this, EventArgs.Empty);
            }
        }

        private void onRestart()
        {
            var restartEvent = Restart;

            if (restartEvent != null)
            {
                restartEvent(this, EventArgs.Empty);
            }
        }

        private void button_next_Click(object sender, RoutedEventArgs e)
        {
            // Inspector mode skips the checks. Registered-user mode requires first name, last
            // name, email, city, state and country, and the && chain stops at the first empty box,
            // so only that box is outlined and focused. For example, with last name and city both
            // blank, only last name turns red.
            if (m_displayType == ContactInfoDisplayType.DefaultInspector ||
                (VerifyControlHasValue(txtFirstName) && VerifyControlHasValue(txtLastName) && VerifyControlHasValue(txtEmail)
                && VerifyControlHasValue(txtCity) && VerifyControlHasValue(txtState) && VerifyControlHasValue(txtCountry)))
            {
                SaveSettings();
                onNext();
            }
        }

        private void button_back_Click(object sender, RoutedEventArgs e)
        {
            onBack();
        }

        private void button_startover_Click(object sender, RoutedEventArgs e)
        {
            onRestart();
        }

        /// <summary>
        /// First resets the border to the company box's brush, used here as the normal look, so a
        /// box filled in since a failed attempt loses its red outline. An empty box is then
        /// outlined in red and focused. Only null or empty text fails, so text made of spaces
        /// counts as a value.
        /// </summary>
        private bool VerifyControlHasValue(TextBox txtBox)
        {
            txtBox.BorderBrush = txtCompany.BorderBrush;

            if (String.IsNullOrEmpty(txtBox.Text))
            {
                txtBox.BorderBrush = Brushes.Red;
                txtBox.Focus();
                return false;
            }
            return true;
        }
    }
}

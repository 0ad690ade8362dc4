/*
 * A modal WPF dialog collects registration details into a bound RegistrationInformation, checks
 * the email, password and terms, then sends a create or update request through a
 * RegistrationConnection. ShowWindow builds the dialog, blocks in ShowDialog, and returns the
 * static mRegInfo. Send_Click runs ValidatePage, which stops at the first failed check and leaves
 * the dialog editable; when every check passes it disables the form, subscribes
 * mConnection_OnResponseComplete, and calls UserCreate or UserUpdate depending on whether the info
 * is logged in. The response handler unsubscribes, records the outcome in mUserActivity, shows
 * alerts through the Dispatcher, and closes the window on success. Cancel_Click and OnClosing
 * clear mRegInfo when the user cancels, so the caller receives null.
 */
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Registration;
using TaldaVo.ConnectLink.Gui.Windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for RegistrationCreate.xaml
    /// </summary>
    public partial class RegistrationCreate : Window, INotifyPropertyChanged
    {

        /// <summary>
        /// Activity states referring to the user interaction with this dialog.
        /// </summary>
        public enum Activity
        {
            None,
            Cancelled,
            SuccessfulTransaction,
            FailedTransaction,
            LogIn,
        }

        /// <summary>
        /// Written only by the response handler and Cancel_Click, and read through UserActivity,
        /// TransactionSuccess and Cancelled.
        /// </summary>
        Activity mUserActivity = Activity.None;
        public Activity UserActivity
        {
            get { return mUserActivity; }
        }

        /// <summary>
        /// Holds the result of VerifyPasswords, which is true only when the confirmation is
        /// non-empty and equals the password.
        /// </summary>
        bool mPasswordsMatch = false;
        public bool PasswordsMatch
        {
            get { return mPasswordsMatch; }
            set
            {
                mPasswordsMatch = value;
                OnPropertyChanged("PasswordsMatch");
            }
        }

        /// <summary>
        /// Holds the result of ValidatePassword's pattern match.
        /// </summary>
        bool mPasswordValid = false;
        public bool PasswordValid
        {
            get { return mPasswordValid; }
            set
            {
                mPasswordValid = value;
                OnPropertyChanged("PasswordValid");
            }
        }

        /// <summary>
        /// VerifyPasswords sets this to true, and it goes back to false when the confirmation box
        /// changes or ValidatePage restarts, so the match result always refers to the current text.
        /// </summary>
        bool mPasswordConfimChecked = false;
        public bool PasswordConfimChecked
        {
            get { return mPasswordConfimChecked; }
            set
            {
                mPasswordConfimChecked = value;
                OnPropertyChanged("PasswordConfimChecked");
            }
        }

        /// <summary>
        /// ValidatePassword sets this to true, and tbPass_PasswordChanged or a new ValidatePage run
        /// resets it, so a pattern result never refers to text that has since been edited.
        /// </summary>
        bool mPasswordChecked = false;
        public bool PasswordChecked
        {
            get { return mPasswordChecked; }
            set
            {
                mPasswordChecked = value;
                OnPropertyChanged("PasswordChecked");
            }
        }

        /// <summary>
        /// ValidatePage clears this at the start and sets it to true only once the email, password
        /// and binding checks have passed; checking cbAgree clears it again.
        /// </summary>
        bool mTermsChecked = false;
        public bool TermsChecked
        {
            get { return mTermsChecked; }
            set
            {
                mTermsChecked = value;
                OnPropertyChanged("TermsChecked");
            }
        }

        /// <summary>
        /// False from the moment a request is sent until the response handler or Cancel_Click sets
        /// it back to true.
        /// </summary>
        bool mGlobalEnable = true;
        public bool GlobalEnable
        {
            get { return mGlobalEnable; }
            set
            {
                mGlobalEnable = value;
                OnPropertyChanged("GlobalEnable");
            }
        }

        public bool TransactionSuccess
        {
            get { return mUserActivity == Activity.SuccessfulTransaction; }
        }

        public bool Cancelled
        {
            get { return mUserActivity == Activity.Cancelled; }
        }

        /// <summary>
        /// This field is static, so every instance shares it, and each constructor call replaces
        /// it; ShowWindow returns it once the dialog has closed.
        /// </summary>
        static RegistrationInformation mRegInfo;
        public RegistrationInformation RegInfo
        {
            get { return mRegInfo; }
        }

        RegistrationConnection mConnection = null;


        /// <summary>
        /// Constructor for this registration dialog.
        /// </summary>
        /// <param name="owner"></param>
        public RegistrationCreate(Window owner, RegistrationInformation regInf)
        {
            InitializeComponent();

            Owner = owner;
            
            // When the caller passes null, a fresh RegistrationInformation is bound and stored, so
            // mRegInfo stays non-null until a cancel clears it.
            gridRoot.DataContext = mRegInfo = regInf ?? new RegistrationInformation();

            mConnection = new RegistrationConnection(Utilities.RegistrationAddress);

            var indItems = new List<string>
            {
                LocaleSelector.GetValue("Not_Specified"),
                LocaleSelector.GetValue("Industry_Plumbing"),
                LocaleSelector.GetValue("Industry_Locating"),
                LocaleSelector.GetValue("Industry_Underground"),
                LocaleSelector.GetValue("Industry_Inspection"),
                LocaleSelector.GetValue("Industry_Commercial"),
                LocaleSelector.GetValue("Industry_Government"),
                LocaleSelector.GetValue("Industry_Other"),
            };

            cbIndustry.ItemsSource = indItems;

            // Prefilling happens only for a supplied object whose contact is missing or has no
            // email address; a null regInf skips it entirely.
            if (regInf != null && (regInf.Contact == null || string.IsNullOrEmpty(regInf.Contact.EmailAddress)))
                PopulateInitialDefaultContact();
        }

        public void PopulateInitialDefaultContact()
        {
            // Each user contact overwrites the previous values. The loop stops at the first
            // contact marked default, even a non-user one, so the last user contact up to that
            // point wins. With no default, the last user contact in the list wins.
            // Without a contact object a new one takes the copied values.
            if (((RegistrationInformation)gridRoot.DataContext).Contact == null)
                ((RegistrationInformation)gridRoot.DataContext).Contact = new Contact();

            // Reads the contacts from the SQLite store again on every call.
            foreach (var contact in SqliteDatabaseConnection.Instance.GetAllContacts())
            {
                // Choose first contact that is user.
                if (contact.ContactType == ContactType.User)
                    ((RegistrationInformation)gridRoot.DataContext).Contact.CopyValuesFrom(contact);

                // Choose the default contact if it exists.
                if (contact.IsDefault)
                    return;
            }
        }

        /// <summary>
        /// Static method to get the modally-displayed Registration Create dialog.
        /// </summary>
        /// <param name="owner">Owner of this dialog.</param>
        /// <param name="regInfo">Current info value to display, can be null.</param>
        /// <returns>RegistrationInformation object currently displayed.</returns>
        public static RegistrationInformation ShowWindow(Window owner, RegistrationInformation regInfo)
        {
            // ShowDialog blocks until the window closes, so the static field already holds its
            // final value: null after a cancel, otherwise the bound info.
            RegistrationCreate r = new RegistrationCreate(owner, regInfo);
            r.ShowDialog();
            return mRegInfo;
        }

        #region internal functions

        /// <summary>
        /// Verifies that passwords match.
        /// </summary>
        private void VerifyPasswords()
        {
            PasswordConfimChecked = true;

            // For example, "abc123" in both boxes gives true, while an empty confirmation gives
            // false even if the password box is empty too.
            if (!String.IsNullOrEmpty(tbPassConfirm.Password) && tbPass.Password == tbPassConfirm.Password)
            {
                PasswordsMatch = true;
            }
            else
            {
                PasswordsMatch = false;
            }
        }

        /// <summary>
        /// Verifies password is valid.
        /// </summary>
        private void ValidatePassword()
        {
            PasswordChecked = true;

            // Accepts 6 to 15 characters, each a letter, a digit or one of @*!$%^&.#; "abc12"
            // fails because it has only five characters, and "pass word" fails because of the
            // space.
            Regex r = new Regex("^([a-zA-Z0-9@*!$%^&.#]{6,15})$");

            PasswordValid = r.IsMatch(tbPass.Password);
        }

        /// <summary>
        /// Setup and display contacts context menu with list of contacts.
        /// </summary>
        private void SetupAndShowContextMenu(FrameworkElement obj)
        {
            // Returns without showing anything if there is no sender or if the resource is not a
            // ContextMenu.
            if (obj == null)
                return;

            ContextMenu menu = FindResource("PersonFinder") as ContextMenu;
            if (menu == null)
                return;

            menu.PlacementTarget = obj;
            // The items are cleared first so every opening rebuilds the list from the current
            // database contents.
            menu.Items.Clear();

            // Lists only user contacts, sorted by last name, with at least one non-empty name
            // part; each header reads "LastName, FirstName", and Tag carries the contact on to
            // ContextMenu_Click.
            foreach (var contact in SqliteDatabaseConnection.Instance.GetAllContacts().OrderBy(i => i.LastName).ToList())
            {
                if ((contact.LastName.Length > 0) || (contact.FirstName.Length > 0))
                {
                    var name = string.Format("{0}, {1}", contact.LastName, contact.FirstName);

                    if (contact.ContactType == ContactType.User)
                    {
                        menu.Items.Add(new MenuItem { Header = name, Tag = contact });
                    }
                }
            }

            // An empty menu is never opened.
            if (menu.Items.Count > 0)
            {
                menu.IsOpen = true;
            }
        }

        private void ValidatePage()
        {
            // A logged-in user skips the password and terms checks and sends UserUpdate instead of
            // UserCreate.
            bool login = ((mRegInfo != null) && mRegInfo.LoggedIn);
            // Clear all validation erros on OK.
            foreach (BindingExpressionBase bindingExpressionBase in gridRoot.BindingGroup.BindingExpressions)
            {
                Validation.ClearInvalid(bindingExpressionBase);
            }

            // These indicators are reset so that only the checks reached in this run report a
            // result.
            TermsChecked = false;
            PasswordChecked = false;
            PasswordConfimChecked = false;

            // The first binding expression is treated as the email address, so a bad email stops
            // validation before any password check runs.
            if (gridRoot.BindingGroup.BindingExpressions.Count > 0)
            {
                // Update Email to check if email syntax is valid.
                gridRoot.BindingGroup.BindingExpressions[0].UpdateSource();
            }

            if (gridRoot.BindingGroup.BindingExpressions[0].HasError)
            {
                return;
            }


            // Only new users must supply a password: first its format is checked, then the
            // confirmation match.
            if (!login)
            {
                // Verify password is valid, and matches.
                ValidatePassword();
                if (!PasswordValid)
                {
                    return;
                }
                VerifyPasswords();
                if (!PasswordsMatch)
                {
                    return;
                }
            }


            // Force binding updates to validate values.
            foreach (BindingExpressionBase bindingExpressionBase in gridRoot.BindingGroup.BindingExpressions)
            {
                // Every binding is pushed to its source, and the first one with an error stops the
                // send.
                bindingExpressionBase.UpdateSource();

                if (bindingExpressionBase.HasError)
                {
                    return;
                }
            }

            // TermsChecked is set before the checkbox is tested, so the terms indicator can report
            // an unchecked box. Only an explicit false blocks the send; a null IsChecked passes.
            TermsChecked = true;
            if (!login)
            {
                if (cbAgree.IsChecked == false)
                {
                    return;
                }
            }


            // Set state so that we provide good feedback, after which we close this window.
            GlobalEnable = false;

            // Copies the password into the info so that the request carries it.
            if (mRegInfo != null)
            {
                mRegInfo.Password = tbPass.Password;
            }

            // The handler removes itself when the response arrives, and Cancel_Click and OnClosing
            // also remove it.
            mConnection.OnResponseComplete += new RegistrationConnection.ResponseHandler(mConnection_OnResponseComplete);

            if (!login)
            {
                mConnection.UserCreate(mRegInfo);
            }
            else
            {
                mConnection.UserUpdate(mRegInfo);
            }
        }

        /// <summary>
        /// Marshals all UI work (alerts and Close) through Dispatcher.Invoke, then re-enables the
        /// form whatever the outcome.
        /// </summary>
        void mConnection_OnResponseComplete(object obj, RegistrationArgs args)
        {
            mConnection.OnResponseComplete -= new RegistrationConnection.ResponseHandler(mConnection_OnResponseComplete);
            RegistrationMessage response = new RegistrationMessage(args.Message);

            // On a new registration the parsed response is stored in Selection, and an alert names
            // the email address to verify before the window closes.
            if (response.Status == RegStatus.USER_REGISTERED)
            {
                mUserActivity = Activity.SuccessfulTransaction;
                // Send this result to main WIndow to show results.
                mRegInfo.Selection = response;
                
                this.Dispatcher.Invoke((Action)(() =>
                {
                    Alert.ShowMessage(GetWindow(this), "Registration_SuccessRegister", string.Format("{0}\r\n\r\n{1}", string.Format(LocaleSelector.GetValue("Registration_Verify"), mRegInfo.Contact.EmailAddress), LocaleSelector.GetValue("Registration_Verify_Spam")));
                }));
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(Close));
            }
            else if (response.Status == RegStatus.USER_UPDATED)
            {
                mUserActivity = Activity.SuccessfulTransaction;
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(Close));
            }
            else
            {
                // On failure the window stays open showing the server message, and the form is
                // re-enabled below so the user can edit and send again.
                mUserActivity = Activity.FailedTransaction;
                this.Dispatcher.Invoke((Action)(() =>
                {
                    Alert.ShowMessage(GetWindow(this), "Registration_Failed", response.Message);
                }));
            }


            GlobalEnable = true;
        }

        #endregion

        #region file events

        /// <summary>
        /// Any edit invalidates the earlier format result.
        /// </summary>
        private void tbPass_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordChecked = false;
        }


        /// <summary>
        /// Any edit invalidates the earlier match result.
        /// </summary>
        private void tbPassConfirm_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordConfimChecked = false;
        }


        /// <summary>
        /// Typing clears the validation errors of the text box's binding group, so old error
        /// markers disappear until the next send.
        /// </summary>
        private void Validation_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox)
            {
                foreach (BindingExpressionBase bindingExpressionBase in ((TextBox)sender).BindingGroup.BindingExpressions)
                {
                    Validation.ClearInvalid(bindingExpressionBase);
                }
            }
        }

        /// <summary>
        /// Checking the box clears TermsChecked, which hides the earlier terms result.
        /// </summary>
        private void cbAgree_Checked(object sender, RoutedEventArgs e)
        {
            TermsChecked = false;
        }

        private void btnContacts_Click(object sender, RoutedEventArgs e)
        {
            SetupAndShowContextMenu(sender as FrameworkElement);
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            ValidatePage();
        }

        /// <summary>
        /// The activity is marked Cancelled first so that OnClosing clears mRegInfo on any later
        /// close. While a request is pending, the requests are cancelled and the window stays open;
        /// otherwise the info is cleared and the window closes.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            mUserActivity = Activity.Cancelled;
            mConnection.OnResponseComplete -= new RegistrationConnection.ResponseHandler(mConnection_OnResponseComplete);
            GlobalEnable = true;

            if (mConnection.IsWaiting)
            {
                mConnection.CancelRequests();
                GlobalEnable = true;

            }
            else
            {
                // If we're still waiting don't close the window, wait for the connection to timeout.
                mRegInfo = null;
                Close();
            }

        }

        /// <summary>
        /// The clicked item comes from e.Source; its Tag contact is copied into the bound contact,
        /// which the form then shows.
        /// </summary>
        private void ContextMenu_Click(object sender, RoutedEventArgs e)
        {
            if (sender is ContextMenu)
            {
                MenuItem item = e.Source as MenuItem;

                if (item == null)
                {
                    return;
                }

                if ((item.Tag is Contact) && (gridRoot.DataContext is RegistrationInformation))
                {
                    ((RegistrationInformation)gridRoot.DataContext).Contact.CopyValuesFrom(item.Tag as Contact);
                }
            }
        }


        /// <summary>
        /// Opens the terms in their own dialog rather than following the hyperlink.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            RegistrationTerms.ShowWindow(GetWindow(this), Utilities.RegistrationTermsAddress);
        }

        /// <summary>
        /// PasswordBox.Password is not a dependency property and cannot be bound, so both boxes are
        /// filled here from the info; the confirmation is filled only when a password exists.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (gridRoot.DataContext == null)
            {
                return;
            }

            tbPass.Password = ((RegistrationInformation)gridRoot.DataContext).Password;
            if (!String.IsNullOrEmpty(tbPass.Password))
            {
                tbPassConfirm.Password = ((RegistrationInformation)gridRoot.DataContext).Password;
            }
        }
        #endregion

        /// <summary>
        /// Unhooking the handler here keeps a late response from acting on a closed window.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            mConnection.OnResponseComplete -= new RegistrationConnection.ResponseHandler(mConnection_OnResponseComplete);
            if (mUserActivity == Activity.Cancelled)
            {
                mRegInfo = null;
            }
            base.OnClosing(e);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the flag properties above whenever they are set, even if the
        /// value is unchanged.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}

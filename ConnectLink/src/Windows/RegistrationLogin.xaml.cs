/*
 * Shows a modal sign-in dialog that works on one static RegistrationInformation shared by the
 * static Login entry point and the window instance. Login stores the caller's data in that field,
 * the constructor binds it to the window, and ShowDialog blocks until the window closes. A
 * successful server response swaps in a new object, so Login returns either that or the caller's
 * own object. The completion handler is attached only when a sign-in request starts and is
 * detached when a request is abandoned or the window closes.
 */
using System.Windows.Navigation;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Registration;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for RegistrationLogin.xaml
    /// </summary>
    public partial class RegistrationLogin
    {
        /// <summary>
        /// Display login modal dialogue. Returns RegistrationInformation object.
        /// </summary>
        /// <param name="owner"></param>
        /// <returns>returns the new registration information</returns>
        public static RegistrationInformation Login(Window owner, RegistrationInformation regInf, bool autoLogin)
        {
            // Must be set before the constructor runs, because the constructor resets Selection on
            // this field and binds it as DataContext.
            mRegData = regInf;
            var win = new RegistrationLogin(owner, autoLogin);
            win.ShowDialog();
            // On success this is the server-supplied object rather than the one passed in;
            // otherwise Selection tells the caller what happened, such as New after the Register
            // button.
            return mRegData;
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="autoLogin"></param>
        private RegistrationLogin(Window owner, bool autoLogin)
        {
            InitializeComponent();
            mConnection = new RegistrationConnection(Utilities.RegistrationAddress);
            mAutoLogin = autoLogin;
            Owner = owner;

            // Clears any status left by an earlier dialog, since the completion handler closes the
            // window based on Selection.Status.
            mRegData.Selection = new RegistrationMessage(RegStatus.None, string.Empty);
            DataContext = mRegData;
        }
        /// <summary>
        /// Static, so its value outlives each window and carries data between the Login call and
        /// the instance.
        /// </summary>
        private static RegistrationInformation mRegData = new RegistrationInformation();
        private RegistrationConnection mConnection = null;
        private bool mAutoLogin = false;
        /// <summary>
        /// Email text captured when the box gains focus, compared on focus loss to detect a changed
        /// address.
        /// </summary>
        private string mLastEmail;

        #region Event Handling

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A remembered login only fills the password box; auto sign-in happens only when it is
            // not remembered, a password exists, and it uses the stored contact email rather than
            // the text box.
            if (mRegData.RememberLogin)
            {
                tbPass.Password = mRegData.Password;
            }
            else if (mAutoLogin && !string.IsNullOrEmpty(mRegData.Password))
            {
                BeginLogin(mRegData.Contact.EmailAddress, mRegData.Password);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            mConnection.OnResponseComplete -= con_OnResponseComplete;
            // Runs on every close, including cancel, so the returned data carries the password as
            // last typed.
            mRegData.Password = tbPass.Password;
            base.OnClosed(e);
        }

        #endregion


        #region Button Events

        private void BeginLogin(string user, string pass)
        {
            btnLogin.IsEnabled = false;
            mRegData.Selection = new RegistrationMessage(RegStatus.Waiting, LocaleSelector.GetValue("Registration_SigningIn"));
            mConnection.OnResponseComplete += con_OnResponseComplete;
            mConnection.UserLogin(user, pass);
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            BeginLogin(tbEmail.Text, tbPass.Password);
        }

        /// <summary>
        /// On success the server's data replaces the shared object but keeps the local password,
        /// remember and auto-login settings.
        /// </summary>
        private void con_OnResponseComplete(object obj, RegistrationArgs args)
        {
            // Update Registration Data Information.
            var status = args.Message;
            if (status == RegStatus.USER_SUCCESS)
            {
                var regBuffer = args.Data as RegistrationInformation;
                if (regBuffer != null)
                {
                    regBuffer.Password = mRegData.Password;
                    regBuffer.RememberLogin = mRegData.RememberLogin;
                    regBuffer.AutoLogin = mRegData.AutoLogin;
                    mRegData = regBuffer;
                }
            }
            else
            {
                mRegData.Selection = new RegistrationMessage(args.Message);
                // The response may arrive off the UI thread, so the button is re-enabled through
                // the dispatcher.
                Dispatcher.Invoke(new Action(() => btnLogin.IsEnabled = true));
            }

            // A successful login (the user's full information read back) closes the window.
            if (mRegData != null && mRegData.Selection.Status == RegStatus.USER_SUCCESS)
            {
                // Closing ends ShowDialog in Login, which then returns the new data.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => Close()));
            }
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            // Detaching and cancelling first stops a late response from overwriting the New status
            // the caller reads.
            mConnection.OnResponseComplete -= con_OnResponseComplete;
            mConnection.CancelRequests();

            // Register User
            mRegData.Selection = new RegistrationMessage(RegStatus.New);
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // While a request is pending, Cancel aborts it and keeps the dialog open; otherwise it
            // closes it.
            if (mConnection != null && mConnection.IsWaiting)
            {
                mConnection.OnResponseComplete -= con_OnResponseComplete;
                mConnection.CancelRequests();
                mRegData.Selection = new RegistrationMessage(RegStatus.None, string.Empty);
                btnLogin.IsEnabled = true;
            }
            else
            {
                Close();
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Utilities.RegistrationBenefitsAddress));
            e.Handled = true;
        }

        private void LinkForgotPwd_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The reset window is prefilled with the application's current registration email, not
            // the text box contents.
            RegistrationResetPassword resetPasswordWindow = new RegistrationResetPassword(AppLauncher.Instance.Registration.Contact.EmailAddress);
            resetPasswordWindow.ShowDialog();
        }

        #endregion

        private void TbEmail_OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
                mLastEmail = tbEmail.Text;
        }

        private void TbEmail_OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Switching from one non-empty address to another, e.g. a@x to b@x, clears the
            // password; clearing the box or filling an empty one leaves it.
            if (!string.IsNullOrEmpty(mLastEmail) && !string.IsNullOrEmpty(tbEmail.Text) && tbEmail.Text != mLastEmail)
            {
                tbPass.Password = string.Empty;
            }
        }
    }
}

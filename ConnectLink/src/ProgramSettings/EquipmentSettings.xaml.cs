/*
 * Backs the equipment and account settings panel: the registration object held by the app launcher
 * is its data context. Its buttons hand off to launcher actions such as logging in, adding
 * equipment, editing user info, resetting the password and authorizing or revoking YouTube access.
 * SaveState reads the registration from its file so that CancelChanges can restore only the
 * AutoLogin and RememberLogin flags, while SetDefaults turns both flags on.
 */
using System.Windows;
using System.Windows.Controls;
using ConnectLink.Windows;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Registration;

namespace ConnectLink.ProgramSettings
{
    /// <summary>
    /// Interaction logic for Equipment Settings User Control
    /// </summary>
    public partial class EquipmentSettings
    {
        /// <summary>
        /// Copy of the registration read from disk by SaveState; CancelChanges does nothing while
        /// it is null.
        /// </summary>
        private RegistrationInformation _savedPreferences;

        public EquipmentSettings()
        {
            InitializeComponent();

            // Without a launcher instance, no data context is set and the panel stays unbound.
            if (AppLauncher.Instance == null)
            {
                return;
            }

            DataContext = AppLauncher.Instance.Registration;
        }

        public void SaveState()
        {
            // Read from the registration file rather than copied from memory, so it holds the last
            // persisted values.
            _savedPreferences = RegistrationInformation.Deserialize(Utilities.RegistrationFullPath);
        }

        public void CancelChanges()
        {
            if (_savedPreferences == null)
            {
                return;
            }

            // Only these two flags are rolled back; all other registration fields are left as they
            // are.
            AppLauncher.Instance.Registration.AutoLogin = _savedPreferences.AutoLogin;
            AppLauncher.Instance.Registration.RememberLogin = _savedPreferences.RememberLogin;
        }
        
        public void SetDefaults()
        {
            AppLauncher.Instance.Registration.RememberLogin = true;
            AppLauncher.Instance.Registration.AutoLogin = true;
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            AppLauncher.Instance.EquipmentLogin(false);
        }

        private void btnEditEquipment_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnEditUser_Click(object sender, RoutedEventArgs e)
        {
            AppLauncher.Instance.JobSelector.EditEquipmentLockerUserInfo();
        }

        private void btnAddEquipment_Click(object sender, RoutedEventArgs e)
        {
            AppLauncher.Instance.AddEquipment();
        }

        private void BtnResetPassword_OnClick(object sender, RoutedEventArgs e)
        {
            // The reset dialog is modal and is prefilled with the registered contact's email
            // address.
            var window = new ConnectLink.Windows.RegistrationResetPassword(AppLauncher.Instance.Registration.Contact.EmailAddress);
            window.ShowDialog();
        }

        private void BtnYouTubeAuthorize_OnClick(object sender, RoutedEventArgs e)
        {
            AppLauncher.Instance.AuthorizeYouTube();
        }

        private void BtnYouTubeRevoke_OnClick(object sender, RoutedEventArgs e)
        {
            AppLauncher.Instance.DeauthorizeYouTube();
        }

        private void BtnYouTubeManage_OnClick(object sender, RoutedEventArgs e)
        {
            
            // Launch failures, such as no handler for the web address, are written to the console
            // instead of being shown to the user.
            try
            {
                System.Diagnostics.Process.Start(@"https://security.google.com/settings/security/permissions");
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Utilities.GoogleHelpAddress));
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
            }

            // Marked handled so the hyperlink click does not bubble further.
            e.Handled = true;
        }
    }
}

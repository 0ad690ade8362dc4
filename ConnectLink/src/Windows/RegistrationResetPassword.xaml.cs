/*
 * Shows a dialog prefilled with an email address and, when the reset button is clicked, passes the
 * text box's current contents to the shared registration code's RequestResetPassword before
 * closing, while cancel only closes.
 */
using System.Net.Mail;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Registration;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for RegistrationResetPassword.xaml
    /// </summary>
    public partial class RegistrationResetPassword : Window
    {
        private string m_Email = string.Empty;
        public RegistrationResetPassword(string email)
        {
            m_Email = email;
            InitializeComponent();
        }

        private void RegistrationResetPassword_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The address is placed in the box on load, so the user can still edit it before
            // asking for the reset.
            tbEmail.Text = m_Email;
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnResetPwd_OnClick(object sender, RoutedEventArgs e)
        {
            // The box text is sent rather than m_Email, so an edited address is the one used, and
            // the window closes once the call returns.
            TaldaVo.ConnectLink.Common.Registration.RegistrationResetPassword.RequestResetPassword(tbEmail.Text);
            Close();
        }
    }
}

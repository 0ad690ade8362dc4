/*
 * Edits SMTP settings (server, port, SSL flag, user name, password and address), sends a test
 * message, and stores the settings in SystemData. While a send runs, Send and Cancel swap places:
 * btnSend_Click hides Send and shows Cancel, and Mail_SendComplete restores them. The current
 * EmailMessage is kept in a field so Cancel can reach the send in progress. Toggling SSL writes
 * 587 or 25 into the port box. On load, saved values are filled in only when the stored type is
 * Smtp.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Email;
using TaldaVo.ConnectLink.Common.Locale;
using static TaldaVo.ConnectLink.Common.Utilities;

namespace ConnectLink.Email
{
    public partial class PopEmail : UserControl
    {
        /// <summary>
        /// Holds the message from the latest send so btnCancel_Click can call CancelSend on it. It
        /// is assigned only in btnSend_Click, and a new send replaces it.
        /// </summary>
        private EmailMessage _mail;
        private EmailSettings _emailSettings = new EmailSettings();
        /// <summary>
        /// Written into the port box when the SSL checkbox changes; a port typed afterwards takes
        /// their place.
        /// </summary>
        private const int SslPort = 587;
        private const int SmtpPort = 25;
        public PopEmail()
        {
            InitializeComponent();
            // Set only here, so later replacements of _emailSettings are not seen by the bindings.
            RootGrid.DataContext = _emailSettings;
        }

        /// <summary>
        /// Saves smtp settings with validation for required fields
        /// </summary>
        public void SaveSmtpMail()
        {
            //required fields
            var hasError = false;
            foreach (var b in RootGrid.BindingGroup.BindingExpressions)
            {
                if (!b.HasError) continue;
                hasError = true;
                break;
            }
            if (hasError)
                return;

            // Convert.ToInt32 throws on a non-numeric port, unlike the TryParse used when sending.
            // A null IsChecked counts as SSL off.
            _emailSettings = new EmailSettings(
                Convert.ToInt32(tbPort.Text),
                tbClient.Text,
                cbSsl.IsChecked != null && cbSsl.IsChecked.Value,
                tbUsername.Text, pwbPassword.Password, tbEmailAddress.Text);
            SystemData.EmailSettings = _emailSettings;
        }

        /// <summary>
        /// Enables the controls.
        /// </summary>
        private void EnableControls()
        {
            btnSend.IsEnabled = true;
            btnCancel.IsEnabled = false;
            btnSend.Visibility = Visibility.Visible;
            btnCancel.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Disables the controls.
        /// </summary>
        private void DisableControls()
        {
            btnSend.IsEnabled = false;
            btnCancel.IsEnabled = true;
            btnSend.Visibility = Visibility.Hidden;
            btnCancel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Sending is not blocked by validation errors, so an empty or non-numeric port
        /// stops the send before it starts.
        /// </summary>
        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            int port;
            if (!int.TryParse(tbPort.Text, out port)) return;
            lblMessage.Text = LocaleSelector.Instance.Strings["Sending"];
            // Send stays hidden and Cancel visible until Mail_SendComplete calls EnableControls.
            DisableControls();

            _emailSettings = new EmailSettings(
                port,
                tbClient.Text,
                cbSsl.IsChecked != null && cbSsl.IsChecked.Value,
                tbUsername.Text,
                pwbPassword.Password,
                tbEmailAddress.Text
                );

            var content = new EmailContent(tbEmailAddress.Text);

            // Stored in the field rather than a local so btnCancel_Click can reach this send.
            _mail = new EmailMessage();
            _mail.SendComplete += Mail_SendComplete;
            _mail.Send(_emailSettings, content, Window.GetWindow(this));
        }

        private void Mail_SendComplete(object sender, EventArgs e)
        {
            EmailMessage.SendCompleteEventArgs args = null;
            if (e is EmailMessage.SendCompleteEventArgs)
                args = (EmailMessage.SendCompleteEventArgs)e;

            // Controls are restored before the args check, so an event with other args still ends
            // the busy state.
            EnableControls();
            if (args == null) return;

            if (args.Success)
            {
                lblMessage.Text = LocaleSelector.GetValue("Email_Success");
                return;
            }

            // A cancelled send arrives as the literal result CANCELLED and is shown as localized
            // text. Any other failure shows the raw result string.
            if (args.Result == "CANCELLED")
            {
                lblMessage.Text = LocaleSelector.GetValue("Cancelled");
                return;
            }

            lblMessage.Text = args.Result;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Acts on the message from the most recent btnSend_Click.
            _mail.CancelSend();
        }


        /// <summary>
        /// Because the checkbox is bound, setting IsChecked on load also fires this, so the load
        /// sets the saved port after it.
        /// </summary>
        private void cbSsl_Checked(object sender, RoutedEventArgs e)
        {
            tbPort.Text = SslPort.ToString();
        }

        private void cbSsl_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking always overwrites the typed port with the plain SMTP port. For example,
            // 465 becomes 25.
            tbPort.Text = SmtpPort.ToString();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Pushing each binding to its source runs validation, so required fields are flagged
            // as soon as the control loads.
            foreach (var b in RootGrid.BindingGroup.BindingExpressions)
            {
                b.UpdateSource();
            }

            //if not correct type then dont update settings
            if (SystemData.EmailSettings.Type != EmailType.Smtp) return;
            // IsChecked is set before the port, so a saved SSL flag that changes the checkbox
            // does not replace the saved port.
            tbClient.Text = SystemData.EmailSettings.Server;
            tbEmailAddress.Text = SystemData.EmailSettings.EmailAddress;
            tbUsername.Text = SystemData.EmailSettings.UserName;
            cbSsl.IsChecked = SystemData.EmailSettings.Ssl;
            tbPort.Text = Convert.ToString(SystemData.EmailSettings.Port);
            pwbPassword.Password = SystemData.EmailSettings.Password;
        }
    }
}

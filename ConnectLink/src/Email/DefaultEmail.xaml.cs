/*
 * Lets the user enter an address for the default mail type, send a test message with EmailMessage,
 * and store the settings in SystemData. On load, each binding pushes its value to the source so
 * validation runs. A saved address is then shown only when the stored type is Default. Saving
 * stops if any binding in the group has an error, while sending does not check validation. The
 * send result arrives through the SendComplete event and is shown via the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Email;
using TaldaVo.ConnectLink.Common.Locale;
using static TaldaVo.ConnectLink.Common.Utilities;
using TaldaVo.ConnectLink.Gui.Windows;

namespace ConnectLink.Email
{
    public partial class DefaultEmail : UserControl
    {
        /// <summary>
        /// This instance is set as the grid's DataContext only in the constructor. Later
        /// assignments replace the field but not the DataContext, so the bindings keep validating
        /// the first instance.
        /// </summary>
        private EmailSettings _emailSettings = new EmailSettings();

        public DefaultEmail()
        {
            InitializeComponent();
            RootGrid.DataContext = _emailSettings;
        }

        /// <summary>
        /// Saves the default e-mail settings with validation of required fields
        /// </summary>
        public void SaveDefaultMail()
        {
            //required fields
            var hasError = false;
            // A single failing binding is enough to block the save.
            foreach (var b in RootGrid.BindingGroup.BindingExpressions)
            {
                if (!b.HasError) continue;
                hasError = true;
                break;
            }
            if (hasError)
                return;

            // Built from the text box rather than the bound object, so SystemData gets a new
            // settings instance.
            _emailSettings = new EmailSettings(tbEmailAddress.Text, false);
            SystemData.EmailSettings = _emailSettings;
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            _emailSettings = new EmailSettings(tbEmailAddress.Text, false);
            var content = new EmailContent(tbEmailAddress.Text);
            lblMessage.Text = LocaleSelector.GetValue("Email_OpeningEmail");
            var mail = new EmailMessage();
            // Each click creates a new EmailMessage with its own handler.
            mail.SendComplete += Mail_SendComplete;
            mail.Send(_emailSettings, content, Window.GetWindow(this));
        }

        private void Mail_SendComplete(object sender, EventArgs e)
        {
            if (!(e is EmailMessage.SendCompleteEventArgs))
                return;

            var args = (EmailMessage.SendCompleteEventArgs)e;

            // Label and alert updates go through Dispatcher.Invoke so they run on the control's
            // thread.
            Dispatcher.Invoke(new Action(() =>
                {
                    lblMessage.Text = args.Success ? LocaleSelector.GetValue("Mapi_Success") : string.Format(LocaleSelector.GetValue("Email_ErrorSending"), args.Result);
                    // The Outlook server error is detected by comparing the result with its
                    // localized text; only that case also opens an alert.
                    if (args.Result == LocaleSelector.GetValue("Outlook_ServerException"))
                    {
                        Alert.ShowMessage(Window.GetWindow(this),
                                          LocaleSelector.GetValue("Email_OutlookErrorTitle"),
                                          args.Result,
                                          new string[] { "Ok" });
                    }
                }
                ));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Pushing every binding to its source runs the validation rules, so empty required
            // fields show errors as soon as the control appears.
            foreach (var b in RootGrid.BindingGroup.BindingExpressions)
            {
                b.UpdateSource();
            }

            //if not default then dont update settings
            if (SystemData.EmailSettings.Type != EmailType.Default)
                return;

            tbEmailAddress.Text = SystemData.EmailSettings.EmailAddress;
        }
    }
}

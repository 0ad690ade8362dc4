using System.Windows;
using TorveZo.Hqx.Locale;
using TorveZo.Hqx.Notifications.ViewModels;

namespace TorveZo.Hqx.Notifications.Views
{
    public partial class ConfirmationBoxView
    {
        public ConfirmationBoxView()
        {
            InitializeComponent();
            Message.Text = LocaleSelector.GetValue("HQxConfirmation_ServiceBusyMessage");
            Confirm.Content = LocaleSelector.GetValue("HQxConfirmation_Confirm");
            Cancel.Content = LocaleSelector.GetValue("HQxConfirmation_Cancel");
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            ((ConfirmationBoxViewModel)DataContext).Confirm();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ((ConfirmationBoxViewModel)DataContext).Cancel();
        }
    }
}

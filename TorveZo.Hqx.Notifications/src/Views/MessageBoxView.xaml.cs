using System.Windows;
using TorveZo.Hqx.Locale;
using TorveZo.Hqx.Notifications.ViewModels;

namespace TorveZo.Hqx.Notifications.Views
{
    public partial class MessageBoxView
    {
        public MessageBoxView()
        {
            InitializeComponent();
            Okay.Content = LocaleSelector.GetValue("HQxMessageBox_Okay");
        }

        private void Okay_Click(object sender, RoutedEventArgs e)
        {
            ((MessageBoxViewModel)DataContext).CloseWindow();
        }
    }
}

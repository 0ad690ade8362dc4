using System.Windows;
using TorveZo.Hqx.Locale;
using TorveZo.Hqx.Notifications.ViewModels;

namespace TorveZo.Hqx.Notifications.Views
{
    public partial class NotifyUpdateWindowView
    {
        public NotifyUpdateWindowView()
        {
            InitializeComponent();
            ChangeListTitle.Text = LocaleSelector.GetValue("HQxNotifyWindow_ChangeListTitle");
            DontNotify.Content = LocaleSelector.GetValue("HQxNotifyWindow_DontNotifyText");
            Install.Content = LocaleSelector.GetValue("HQxNotifyWindow_InstallButtonText");
            Postpone.Content = LocaleSelector.GetValue("HQxNotifyWindow_CloseButtonText");
            DataContextChanged += (s, e) =>
            {
                var model = DataContext as NotifyUpdateWindowViewModel;
                if (model != null)
                    UpdateName.Text = string.Format(LocaleSelector.GetValue("HQxTaskBalloon_UpdateDisplayName"),
                        model.UpdateInfo.ProductName, model.UpdateInfo.LatestVersion);
            };
        }

        private void Install_Click(object sender, RoutedEventArgs e)
        {
            ((NotifyUpdateWindowViewModel)DataContext).Install();
        }

        private void Postpone_Click(object sender, RoutedEventArgs e)
        {
            ((NotifyUpdateWindowViewModel)DataContext).Postpone();
        }
    }
}

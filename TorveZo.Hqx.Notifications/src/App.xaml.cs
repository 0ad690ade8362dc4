using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using Hardcodet.Wpf.TaskbarNotification;
using TorveZo.Hqx.Locale;
using TorveZo.Hqx.Notifications.Properties;
using TorveZo.Hqx.Notifications.ViewModels;
using HqResources = TorveZo.Hqx.Notifications.Properties.Resources;

namespace TorveZo.Hqx.Notifications
{
    /// <summary>
    /// The tray program: the tray icon that shows the toasts, its menu, and the bootstrapper that
    /// starts the task window.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The tray icon; toasts are shown as its balloons.
        /// </summary>
        public static TaskbarIcon NotifyIcon { get; private set; }

        public App()
        {
            new AppBootstrapper();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // The icon exists before the bootstrapper's startup, which may already show a toast.
            NotifyIcon = new TaskbarIcon { Icon = HqResources.HqToolbar, ToolTipText = "TorveZo.Hqx.Notifications" };
            NotifyIcon.ForceCreate(false);
            NotifyIcon.TrayMouseDoubleClick += (s, a) => ShowTaskWindow();

            base.OnStartup(e);

            // The menu is built once the bootstrapper has loaded the locale.
            var notifyUpdates = new MenuItem
            {
                Header = LocaleSelector.GetValue("TaskIcon_NotifyUpdates"),
                IsCheckable = true,
                IsChecked = Settings.Default.NotifyUpdates
            };
            notifyUpdates.Click += (s, a) =>
            {
                Settings.Default.NotifyUpdates = notifyUpdates.IsChecked;
                Settings.Default.Save();
            };
            var checkUpdates = new MenuItem { Header = LocaleSelector.GetValue("TaskIcon_CheckUpdates") };
            checkUpdates.Click += (s, a) => IoC.Get<TaskWindowViewModel>().CheckForUpdate();
            var exit = new MenuItem { Header = LocaleSelector.GetValue("TaskIcon_Exit") };
            exit.Click += (s, a) => Shutdown();

            var menu = new ContextMenu();
            menu.Opened += (s, a) => notifyUpdates.IsChecked = Settings.Default.NotifyUpdates;
            menu.Items.Add(notifyUpdates);
            menu.Items.Add(checkUpdates);
            menu.Items.Add(exit);
            NotifyIcon.ContextMenu = menu;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            NotifyIcon.Dispose();
            base.OnExit(e);
        }

        private void ShowTaskWindow()
        {
            // The bootstrapper's task window is the first window created, so it is MainWindow.
            if (MainWindow == null) return;
            MainWindow.Show();
            MainWindow.Activate();
        }
    }
}

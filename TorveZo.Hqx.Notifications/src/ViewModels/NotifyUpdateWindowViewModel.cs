using System;
using Caliburn.Micro;
using TorveZo.Hqx.Notifications.Properties;
using TorveZo.Hqx.Notifications.ViewModels.Toast;
using TorveZo.Hqx.Service.WebApi.Client;
using TorveZo.Hqx.Service.WebApi.DataModels;

namespace TorveZo.Hqx.Notifications.ViewModels
{
    /// <summary>
    /// Window shown when an update of the product has been downloaded: its change list, Install,
    /// Postpone, and "don't notify me again".
    /// </summary>
    public class NotifyUpdateWindowViewModel : Screen
    {
        private readonly TrayWindowManager _windowManager;
        private readonly Client _webApiClient;
        private readonly string _filePath;

        public NotifyUpdateWindowViewModel(TrayWindowManager windowManager, UpdateInfo updateInfo, string filePath, Client webApiClient)
        {
            _windowManager = windowManager;
            UpdateInfo = updateInfo;
            _filePath = filePath;
            _webApiClient = webApiClient;
        }

        public UpdateInfo UpdateInfo { get; private set; }

        /// <summary>
        /// Checked, no update window is shown any more unless the user asks for an update check.
        /// </summary>
        public bool DontNotify
        {
            get { return !Settings.Default.NotifyUpdates; }
            set
            {
                Settings.Default.NotifyUpdates = !value;
                Settings.Default.Save();
                NotifyOfPropertyChange(() => DontNotify);
            }
        }

        /// <summary>
        /// Runs the downloaded update with the update's command and command line, as the update
        /// balloon's link does, and closes the window.
        /// </summary>
        public void Install()
        {
            new HqxTaskBalloonViewModel
            {
                BalloonCommand = UpdateInfo.Command,
                BalloonArgs = UpdateInfo.CommandLine,
                BalloonUrl = _filePath
            }.HyperlinkNavigate();
            _windowManager.CloseNotifyWindow();
        }

        /// <summary>
        /// Postpones the update: the window is shown again once DeclineUpdateTimeout has passed.
        /// </summary>
        public void Postpone()
        {
            Settings.Default.DeclineUpdateTime = DateTime.Now;
            Settings.Default.Save();
            _windowManager.CloseNotifyWindow();
        }
    }
}

// Stand-in for Hardcodet.Wpf.TaskbarNotification.TaskbarIcon (not served): the members the tray program calls,
// handed on to the served H.NotifyIcon.Wpf TaskbarIcon, which draws the tray icon and the custom balloons.
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        private int? _balloonTimeout;
        private DispatcherTimer _restartTimer;

        /// <summary>The tray icon that shows the given balloon, or null.</summary>
        public new static TaskbarIcon GetParentTaskbarIcon(DependencyObject element)
        {
            return element == null ? null : H.NotifyIcon.TaskbarIcon.GetParentTaskbarIcon(element) as TaskbarIcon;
        }

        public new void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
        {
            StopRestartTimer();
            _balloonTimeout = timeout;
            base.ShowCustomBalloon(balloon, animation, timeout);
        }

        /// <summary>Stops the close countdown of the open balloon.</summary>
        public new void ResetBalloonCloseTimer()
        {
            StopRestartTimer();
            base.ResetBalloonCloseTimer();
        }

        /// <summary>Starts the close countdown of the open balloon again, with the timeout it was shown with.</summary>
        public void RestartBalloonCloseTimer()
        {
            StopRestartTimer();
            if (CustomBalloon == null || _balloonTimeout == null) return;
            base.ResetBalloonCloseTimer();
            _restartTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(_balloonTimeout.Value) };
            _restartTimer.Tick += (s, e) =>
            {
                StopRestartTimer();
                CloseBalloon();
            };
            _restartTimer.Start();
        }

        private void StopRestartTimer()
        {
            if (_restartTimer == null) return;
            _restartTimer.Stop();
            _restartTimer = null;
        }
    }
}

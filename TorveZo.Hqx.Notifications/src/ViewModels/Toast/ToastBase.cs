/*
 * Base for Caliburn.Micro screens shown as taskbar balloons, giving each a default timeout of 8000
 * and a slide-in animation. ShowToast does not display anything itself; it passes the instance to
 * the mediator under the ShowToast key for whichever colleague handles that key. The three
 * protected helpers find the TaskbarIcon that hosts the attached view and ask it to close the
 * balloon, pause its close timer or restart it. Each helper does nothing when no view is attached
 * or the view has no parent taskbar icon.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using Caliburn.Micro;
using Hardcodet.Wpf.TaskbarNotification;
using TorveZo.Core.Pattern;
using TorveZo.Hqx.Notifications.Models;

namespace TorveZo.Hqx.Notifications.ViewModels.Toast
{
    internal abstract class ToastBase : Screen
    {
        private const int DefaultTimeout = 8000;
        private const PopupAnimation DefaultIntroAnimation = PopupAnimation.Slide;

        protected ToastBase()
        {
            Timeout = DefaultTimeout;
            IntroAnimation = DefaultIntroAnimation;
        }
        #region Properties
        /// <summary>
        /// Only derived toasts can change the timeout; callers can read it but not set it.
        /// </summary>
        public int Timeout { get; protected set; }

        public PopupAnimation IntroAnimation { get; set; }
        
        #endregion
        #region Methods
        public void ShowToast()
        {
            // Sends this screen itself as the message payload, so the receiver gets the whole view
            // model to display.
            Mediator<InterfaceMediatorKey>.NotifyColleagues(InterfaceMediatorKey.ShowToast, this);
        }
        // According to: http://stackoverflow.com/questions/7870034/taskbar-balloon-handling-issue
        protected void CloseBalloon()
        {
            var view = GetView();

            if(view == null)
            {
                return;
            }

            // The view is looked up as a DependencyObject; a view that is not one, or has no
            // hosting icon, yields null, and the null-conditional call then does nothing.
            var tempIcon = TaskbarIcon.GetParentTaskbarIcon(view as DependencyObject);
            tempIcon?.CloseBalloon();
        }

        protected void ResetCloseTimer()
        {
          
            var view = GetView();

            if (view == null)
            {
                return;
            }

            var tempIcon = TaskbarIcon.GetParentTaskbarIcon(view as DependencyObject);
            tempIcon?.ResetBalloonCloseTimer();
        }

        protected void RestartCloseTimer()
        {

            var view = GetView();

            if (view == null)
            {
                return;
            }

            var tempIcon = TaskbarIcon.GetParentTaskbarIcon(view as DependencyObject);
            tempIcon?.RestartBalloonCloseTimer();
        }
        #endregion
    }
}

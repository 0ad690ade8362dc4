using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using TorveZo.Hqx.Notifications.Properties;

namespace TorveZo.Hqx.Notifications
{
    /// <summary>
    /// Manages windows for TaskWindow service.
    /// </summary>
    [Export]
    public class TrayWindowManager : WindowManager
    {
        private Window _mainWindow;
        private Window _notifyWindow;

        /// <summary>
        /// Creates the main window for TaskWindow
        /// </summary>
        /// <param name="rootModel"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public Window CreateMainWindow(object rootModel, object context = null)
        {
            var settings = new Dictionary<string, object>();

            // The window is only created, not shown; the caller decides when to show it.
            _mainWindow = CreateWindow(rootModel, false, context, settings);
            return _mainWindow;
        }

        /// <summary>
        /// Create the window and display it. If it exists, bring it to front.
        /// </summary>
        /// <param name="rootModel"></param>
        /// <param name="context"></param>
        /// <param name="settings"></param>
        public void ShowNotificationWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            // Only one notification window exists at a time; a second call brings it to front and
            // ignores the new rootModel and settings.
            if (_notifyWindow != null)
            {
                _notifyWindow.Activate();
                return;
            }
            
            _notifyWindow = CreateWindow(rootModel, false, context, settings);
            // Clearing the reference on Closed lets the next call create a fresh window.
            _notifyWindow.Closed += _notifyWindow_Closed;
            _notifyWindow.Show();
        }

        private void _notifyWindow_Closed(object sender, EventArgs e)
        {
            _notifyWindow = null;
        }

        /// <summary>
        /// Closes the notification window.
        /// </summary>
        public void CloseNotifyWindow()
        {
            if (_notifyWindow != null)
            {
                // Close raises Closed, which resets _notifyWindow to null.
                _notifyWindow.Close();
            }
        }

        /// <summary>
        /// Focuses or shows the existing window for the rootModel.
        /// </summary>
        /// <param name="rootModel"></param>
        /// <param name="context"></param>
        /// <param name="settings"></param>
        public void FocusOrShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            // rootModel must implement both IActivate and IViewAware, otherwise an
            // ArgumentException is thrown.
            var activatedModel = rootModel as IActivate;
            if (rootModel is IActivate == false)
            {
                throw new ArgumentException(string.Format("An instance of type {0} is required", typeof(IActivate)),
                        "rootModel");
            }
            var viewAwareModel = rootModel as IViewAware;
            if (viewAwareModel == null)
            {
                throw new ArgumentException(string.Format("An instance of type {0} is required", typeof(IViewAware)),
                        "rootModel");
            }
            // An inactive model gets a new window through ShowWindow instead of focusing an
            // existing one.
            if (activatedModel.IsActive == false)
            {
                ShowWindow(rootModel, context, settings);
                return;
            }
            var viewObject = viewAwareModel.GetView(context);
            if (viewObject == null)
            {
                throw new InvalidOperationException("View aware that is active must have an attached view.");
            }
            // Focus is looked up by name and invoked with no arguments, so the view needs a
            // parameterless Focus method.
            var method = viewObject.GetType().GetMethod("Focus");
            if (method == null)
            {
                throw new InvalidOperationException("Attached view requires to have a Focus method");
            }

            method.Invoke(viewObject, null);
        }

        /// <summary>
        /// Sets the window icon, centers the window on screen and clears its owner.
        /// </summary>
        /// <param name="model">The view model.</param>
        /// <param name="view">The view object.</param>
        /// <param name="isDialog">Whether or not it's a dialog.</param>
        /// <returns>The window.</returns>
        protected override Window EnsureWindow(object model, object view, bool isDialog)
        {
            var window = base.EnsureWindow(model, view, isDialog);
            window.Icon = GetWindowIcon();
            
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Without an owner, the window does not minimize or close along with another window.
            window.Owner = null;
            return window;
        }

        private ImageSource GetWindowIcon()
        {
            // The icon handle is converted at its own size into an ImageSource that WPF can use.
            return Imaging.CreateBitmapSourceFromHIcon(Resources.HqToolbar.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}

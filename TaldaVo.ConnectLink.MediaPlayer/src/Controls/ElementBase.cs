/*
 * Serves as the base for WPF content controls that must release a media player when the window
 * hosting them closes. On Loaded it walks up the element trees to their root, and if that root is
 * a Window it moves its Closed subscription there. On Unloaded it drops that subscription and,
 * through the dispatcher, re-subscribes to the application's main window when one exists. When the
 * watched window closes, the derived class's disposeMediaPlayer runs. It also sends log entries
 * through one logger and raises PropertyChanged for bindings.
 */
#region

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using TaldaVo.Common;

#endregion

namespace TaldaVo.ConnectLink.MediaPlayer.Controls
{
    public abstract class ElementBase : ContentControl, INotifyPropertyChanged
    {
        private readonly ClassLogger m_logger;

        /// <summary>
        /// Window whose Closed event is subscribed; null until a Window root is found, and reset to
        /// the main window, possibly null, after unloading.
        /// </summary>
        private Window m_windowOwner;


        /// <summary>
        ///   Initializes a new instance of the <see cref="ElementBase" /> class.
        /// </summary>
        protected ElementBase()
        {
            m_logger = new ClassLogger(LoggingLibrary.MediaPlayer, "ElementBase");

            Loaded += onLoaded;
            Unloaded += onUnloaded;
        }

        protected void createLogEntry(ErrorSeverity severity, string methodName, string message)
        {
            // The message is passed for both text arguments the logger takes after the method
            // name.
            m_logger.CreateLogEntry(severity, methodName, message, message);
        }

        protected void createLogEntry(Exception ex, string methodName, string message)
        {
            m_logger.CreateLogEntry(ex, methodName, message, message);
        }

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            object wpfWindow = findVisualTreeRoot(this);

            if (wpfWindow is Window)
            {
                // Unsubscribing from the previous window first keeps a reload from wiring
                // windowOwner_Closed to the same or another window twice.
                unHookWpfWindow();
                m_windowOwner = wpfWindow as Window;
                hookWpfWindow();
            }
        }

        private void onUnloaded(object sender, RoutedEventArgs e)
        {
            unHookWpfWindow();

            if (Application.Current == null)
                return;

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                                                  {
                                                                      // If MainWindow is null the field becomes null, so
                                                                      // nothing is hooked until the next Loaded.
                                                                      m_windowOwner = Application.Current.MainWindow;

                                                                      if (Application.Current.MainWindow == null)
                                                                          return;
                                                                      Dispatcher.BeginInvoke(new Action(hookWpfWindow));
                                                                  }));
        }

        /// <summary>
        /// Follows visual parents for Visual and Visual3D nodes and logical parents otherwise,
        /// returning the last non-null node, which is initial itself when it has no parent.
        /// </summary>
        private static DependencyObject findVisualTreeRoot(DependencyObject initial)
        {
            DependencyObject current = initial;
            DependencyObject result = initial;


            while (current != null)
            {
                result = current;
                if (current is Visual || current is Visual3D)
                {
                    current = VisualTreeHelper.GetParent(current);
                }
                else
                {
                    current = LogicalTreeHelper.GetParent(current);
                }
            }

            return result;
        }

        private void hookWpfWindow()
        {
            if (m_windowOwner == null) return;
            createLogEntry(ErrorSeverity.Debug, "hookWpfWindow", "hooking into window closed event");
            // Subscription is queued asynchronously, whereas unhooking uses the synchronous
            // Invoke, so the handler is removed before the caller continues.
            m_windowOwner.Dispatcher.BeginInvoke(new Action(() => m_windowOwner.Closed += windowOwner_Closed));
        }

        private void unHookWpfWindow()
        {
            if (m_windowOwner == null) return;

            createLogEntry(ErrorSeverity.Debug, "unHookWpfWindow", "unhooking from window closed event");
            m_windowOwner.Dispatcher.Invoke(new Action(() => m_windowOwner.Closed -= windowOwner_Closed));
        }

        private void windowOwner_Closed(object sender, EventArgs e)
        {
            disposeMediaPlayer();
        }

        protected abstract void disposeMediaPlayer();

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void onPropertyChanged(string propertyName)
        {
            // Copying to a local prevents a null call if the last subscriber detaches between the
            // check and the invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}

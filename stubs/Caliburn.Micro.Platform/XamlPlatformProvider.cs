// Stand-in for Caliburn.Micro's WPF platform provider (Caliburn.Micro.Platform, not served): runs the served
// Caliburn.Micro.Core's UI-thread calls on the WPF dispatcher and closes a screen's window or popup.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    public class XamlPlatformProvider : IPlatformProvider
    {
        private readonly Dispatcher _dispatcher = Application.Current != null ? Application.Current.Dispatcher : Dispatcher.CurrentDispatcher;

        public bool InDesignMode { get { return false; } }

        public bool PropertyChangeNotificationsOnUIThread { get { return true; } }

        public void BeginOnUIThread(Action action)
        {
            _dispatcher.BeginInvoke(action);
        }

        public Task OnUIThreadAsync(Func<Task> action)
        {
            return _dispatcher.InvokeAsync(action).Task.Unwrap();
        }

        public void OnUIThread(Action action)
        {
            if (_dispatcher.CheckAccess()) action();
            else _dispatcher.Invoke(action);
        }

        public object GetFirstNonGeneratedView(object view)
        {
            return view;
        }

        public void ExecuteOnFirstLoad(object view, Action<object> handler)
        {
            var element = view as FrameworkElement;
            if (element == null) return;
            if (element.IsLoaded)
            {
                handler(element);
                return;
            }
            RoutedEventHandler loaded = null;
            loaded = (s, e) =>
            {
                element.Loaded -= loaded;
                handler(element);
            };
            element.Loaded += loaded;
        }

        public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
        {
            var element = view as FrameworkElement;
            if (element == null) return;
            EventHandler updated = null;
            updated = (s, e) =>
            {
                element.LayoutUpdated -= updated;
                handler(element);
            };
            element.LayoutUpdated += updated;
        }

        /// <summary>Closes the window (with its dialog result, when shown as a dialog) or popup that holds a view.</summary>
        public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            foreach (var view in views)
            {
                var element = view as DependencyObject;
                var popup = (view as FrameworkElement)?.Parent as Popup ?? view as Popup;
                if (popup != null)
                {
                    return ct => { popup.IsOpen = false; return Task.FromResult(true); };
                }
                var window = element == null ? null : element as Window ?? Window.GetWindow(element);
                if (window != null)
                {
                    return ct =>
                    {
                        try
                        {
                            if (dialogResult != null)
                            {
                                window.DialogResult = dialogResult;
                                return Task.FromResult(true);
                            }
                        }
                        catch (InvalidOperationException)
                        {
                            // not shown as a dialog: closed below
                        }
                        window.Close();
                        return Task.FromResult(true);
                    };
                }
            }
            return ct => Task.FromResult(true);
        }
    }
}

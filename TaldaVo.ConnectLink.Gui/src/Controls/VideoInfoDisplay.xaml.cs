using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;

namespace TaldaVo.ConnectLink.Gui.Controls
{
    /// <summary>
    /// VideoInfoDisplay.xaml 的交互逻辑
    /// </summary>
    public partial class VideoInfoDisplay : UserControl
    {
        public VideoInfoDisplay()
        {
            InitializeComponent();
        }

        // Create a custom routed event by first registering a RoutedEventID
        // This event uses the bubbling routing strategy
        public static readonly RoutedEvent DoneButtonClickedEvent = EventManager.RegisterRoutedEvent(
         "DoneButtonClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(VideoInfoDisplay));

        // Provide CLR accessors for the event
        public event RoutedEventHandler DoneButtonClicked
        {
            add { AddHandler(DoneButtonClickedEvent, value); }
            remove { RemoveHandler(DoneButtonClickedEvent, value); }
        }

        // This method raises the DoneButtonClicked event
        protected RoutedEventArgs RaiseDoneButtonClickedEvent()
        {
            return RaiseDoneButtonClickedEvent(this);
        }

        // For a custom routed event, you provide "helper" implementations to raise the event.
        // This is a static method that raises the DoneButtonClicked event for a target element.
        internal static RoutedEventArgs RaiseDoneButtonClickedEvent(DependencyObject target)
        {
            if (target == null)
            {
                // A null target raises nothing and gives callers null instead of args.
                return null;
            }

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = DoneButtonClickedEvent;
            RoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        private void button_okay_Click(object sender, RoutedEventArgs e)
        {
            RaiseDoneButtonClickedEvent();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Hyperlink link = sender as Hyperlink;
            if (link != null && link.NavigateUri != null)
            {
                try
                {
                    string args = link.NavigateUri.ToString();
                    // TargetName is used only when it names an existing file under the URI's path;
                    // otherwise explorer gets the raw URI string.
                    if (link.TargetName != null && System.IO.File.Exists(System.IO.Path.Combine(link.NavigateUri.AbsolutePath, link.TargetName)))
                    {
                        string file = System.IO.Path.Combine(link.NavigateUri.AbsolutePath, link.TargetName);
                        // Explorer's /select switch expects backslash separators, while
                        // AbsolutePath uses forward slashes.
                        file = file.Replace('/', '\\');
                        // Quotes are stripped so the path cannot close the surrounding quotes
                        // early.
                        args = "/select, \"" + file.Replace("\"", string.Empty) + "\"";
                    }
                    // Launch failures are swallowed, so the link simply does nothing.
                    System.Diagnostics.Process.Start("explorer.exe", args);
                }
                catch (Exception)
                { }
            }
            // Marked handled even when no URI is set, so no enclosing navigation host acts on it.
            e.Handled = true;
        }
    }
}

using System.Windows;
using System.Windows.Controls;

namespace TaldaVo.ConnectLink.Gui.Controls
{
    /// <summary>
    /// Shows and edits the metadata of an image (ImageFileInfo in DataContext); Done and Cancel
    /// are raised for the host to save or close.
    /// </summary>
    public partial class ImageInfoDisplay : UserControl
    {
        public static readonly RoutedEvent DoneButtonClickedEvent = EventManager.RegisterRoutedEvent(
            "DoneButtonClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ImageInfoDisplay));

        public static readonly RoutedEvent CancelButtonClickedEvent = EventManager.RegisterRoutedEvent(
            "CancelButtonClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ImageInfoDisplay));

        public ImageInfoDisplay()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler DoneButtonClicked
        {
            add { AddHandler(DoneButtonClickedEvent, value); }
            remove { RemoveHandler(DoneButtonClickedEvent, value); }
        }

        public event RoutedEventHandler CancelButtonClicked
        {
            add { AddHandler(CancelButtonClickedEvent, value); }
            remove { RemoveHandler(CancelButtonClickedEvent, value); }
        }

        private void button_done_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventHelper.RaiseEvent(this, new RoutedEventArgs(DoneButtonClickedEvent));
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventHelper.RaiseEvent(this, new RoutedEventArgs(CancelButtonClickedEvent));
        }
    }
}

/*
 * Shows a window with a caller-given title and text; the text is kept from the constructor and
 * added to the viewer box once the window has loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for SimpleTextViewer.xaml
    /// </summary>
    public partial class SimpleTextViewer : Window
    {
        private string TextToShow = string.Empty;

        public SimpleTextViewer(string title, string text)
        {
            InitializeComponent();
            Title = title;
            TextToShow = text;
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            // AppendText adds to whatever the box already holds from XAML.
            ViewerBox.AppendText(TextToShow);
        }
    }
}

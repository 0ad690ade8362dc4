using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TaldaVo.ConnectLink.Gui.Controls.SearchBox
{
    /// <summary>
    /// A search field with a search button. Enter or the button raises Search from the inner
    /// TextBox, so handlers read the text from e.OriginalSource.
    /// </summary>
    public class SearchBox : DockPanel
    {
        public static readonly RoutedEvent SearchEvent = EventManager.RegisterRoutedEvent("Search",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchBox));

        private readonly TextBox mTextBox = new TextBox { MinWidth = 150, VerticalContentAlignment = VerticalAlignment.Center };

        public SearchBox()
        {
            var button = new Button { Content = "Search", Margin = new Thickness(2, 0, 0, 0) };
            button.Click += (s, e) => RaiseSearch();
            mTextBox.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    RaiseSearch();
                    e.Handled = true;
                }
            };
            SetDock(button, Dock.Right);
            Children.Add(button);
            Children.Add(mTextBox);
            Focusable = false;
        }

        public event RoutedEventHandler Search
        {
            add { AddHandler(SearchEvent, value); }
            remove { RemoveHandler(SearchEvent, value); }
        }

        public string Text
        {
            get { return mTextBox.Text; }
            set { mTextBox.Text = value; }
        }

        /// <summary>
        /// Puts the keyboard focus into the text field.
        /// </summary>
        public new bool Focus()
        {
            return mTextBox.Focus();
        }

        private void RaiseSearch()
        {
            mTextBox.RaiseEvent(new RoutedEventArgs(SearchEvent));
        }
    }
}

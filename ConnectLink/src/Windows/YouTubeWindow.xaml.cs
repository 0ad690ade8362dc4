/*
 * A window that shows a Bookmark as its data context. Each PropertyChanged from the bookmark makes
 * the command manager re-query CanExecute on the window's dispatcher, so command-bound buttons
 * enable or disable as the bookmark's data changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Gui.Controls;
using TaldaVo.WebServiceInterfaces;


using System.ComponentModel;
using TaldaVo.ConnectLink.Common.Data;


namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for YouTubeWindow.xaml
    /// </summary>
    public partial class YouTubeWindow : Window
    {
        public Bookmark Bookmark { get; private set; }
        public YouTubeWindow(Window owner, Bookmark bookmark)
        {
            Bookmark = bookmark;

            // The DataContext is set before InitializeComponent, so XAML bindings resolve against
            // the bookmark immediately.
            DataContext = Bookmark;
            Bookmark.PropertyChanged += Bookmark_PropertyChanged;


            Owner = owner;
            InitializeComponent();


        }

        private void Bookmark_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Invoke runs the re-query on the window's UI thread, whichever thread raised the
            // event.
            Dispatcher.Invoke(new Action(CommandManager.InvalidateRequerySuggested));
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}

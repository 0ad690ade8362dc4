using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using TaldaVo.ConnectLink.Common.Jobs;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for UnsyncedDisplayWindow.xaml
    /// </summary>
    public partial class UnsyncedDisplayWindow : Window
    {
        //Min and max widths for grid columns
        private const double MINWIDTH = 50;
        private const double MAXWIDTH = 250;

        //Initialize the window and add a thumb drag event handler
        public UnsyncedDisplayWindow()
        {
            // The ListView binds to DataContext, so the job list given in ShowSelection fills it
            // without further code.
            InitializeComponent();

            //Add event handler for thumb drags inside the ListView (column header resizing)
            lvJobs.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Thumb_DragDelta), true);

            //Snap rendering to device pixels and show the window in the taskbar
            SnapsToDevicePixels = true;
            ShowInTaskbar = true;
        }

        //Show the window with a list of jobs to display
        public static void ShowSelection(Window owner, List<Job> jobs)
        {
            // DataContext is the job list itself, so each row shows the Job's ToString text.
            UnsyncedDisplayWindow wndw =
                new UnsyncedDisplayWindow
                    {
                        Owner = owner,
                        DataContext = jobs
                    };

            // ShowDialog blocks until the user closes the window with OK or the title bar.
            wndw.ShowDialog();
        }

        //Event handler for thumb drag on grid column headers
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Other thumbs inside the ListView, such as scrollbar thumbs, also raise DragDelta;
            // only column header gripper thumbs pass both checks.
            Thumb thumb = e.OriginalSource as Thumb;

            if (thumb == null)
                return;

            GridViewColumnHeader header = thumb.TemplatedParent as GridViewColumnHeader;

            if (header == null)
                return;

            //Here we check to make sure the column header widths are between the min and max
            //When you drag the thumbs to resize column headers, the .Column.ActualWidth is the
            //size the width will be once the drag is completed. We can use this to check if the
            // expanded size is out of bounds and adjust the drag event if it is
            if (header.Column.ActualWidth < MINWIDTH)
                header.Column.Width = MINWIDTH;

            // Setting Width back to a bound keeps the column from growing past 250 while the drag
            // continues, e.g. a drag to 300 snaps to 250.
            if (header.Column.ActualWidth > MAXWIDTH)
                header.Column.Width = MAXWIDTH;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void self_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus goes to OK once loaded so Enter closes the window at once.
            Keyboard.Focus(btnOk);
        }
    }
}

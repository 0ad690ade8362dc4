/*
 * Lets the user pick segments of a job and split them either into individual jobs or into one new
 * named job. ShowSelection opens the dialog modally with the job as data context and returns the
 * static m_splitType. The constructor resets that struct, and the split or cancel handler fills
 * it. Clicking a column header sorts the segment list by the property named in that header's Tag,
 * and column widths are held between 50 and 250 while dragging.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;
using System.Windows.Controls.Primitives;
using Thumb = System.Windows.Controls.Primitives.Thumb;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for SplitJobsSelectionWindow.xaml
    /// </summary>
    public partial class SplitJobsSelectionWindow : Window
    {
        /// <summary>
        /// Result of the dialog: JobName is meaningful only for New, and Segments is filled only
        /// when the split button succeeds.
        /// </summary>
        public struct SplitAction
        {
            public SplitType Type;
            public string JobName;
            public List<Segment> Segments;
        }

        private const double MINWIDTH = 50;
        private const double MAXWIDTH = 250;

        private GridViewColumnHeader mSelectedHeader;
        private ListSortDirection mSortDirection;
        /// <summary>
        /// Static and reset by each constructor, so a window closed from its frame returns a
        /// default struct whose JobName and Segments are null.
        /// </summary>
        public static SplitAction m_splitType;

        public SplitJobsSelectionWindow()
        {
            InitializeComponent();
            // The final true also subscribes to drag events already marked handled, which the
            // width clamp needs.
            lvSegments.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Thumb_DragDelta), true);
            this.SnapsToDevicePixels = true;
            ShowInTaskbar = true;
            m_splitType = new SplitAction();
            tbName.Text = LocaleSelector.GetValue("MergedJob");
        }

        public static SplitAction ShowSelection(Window owner, Job job)
        {
            SplitJobsSelectionWindow sj = new SplitJobsSelectionWindow();
            sj.Owner = owner;
            sj.DataContext = job;
            sj.ShowDialog();
            return m_splitType;
        }

        private void SortColumn(string sortProperty, ListSortDirection sortDirection)
        {
            // Sorting goes through the default collection view, so the source collection's own
            // order is left unchanged.
            var dataView = System.Windows.Data.CollectionViewSource.GetDefaultView(lvSegments.ItemsSource);

            dataView.SortDescriptions.Clear();
            var sortDescription = new SortDescription(sortProperty, sortDirection);
            dataView.SortDescriptions.Add(sortDescription);
            dataView.Refresh();
        }

        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            var headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked == null) return;
            // The padding header is the filler area right of the last column, and it has no
            // property to sort by.
            if (headerClicked.Role == GridViewColumnHeaderRole.Padding) return;

            ListSortDirection direction;

            // A first click on a header sorts ascending, a second click on it sorts descending,
            // and clicking another header starts ascending again.
            if (headerClicked != mSelectedHeader)
                direction = ListSortDirection.Ascending;
            else
                direction = mSortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;


            SortColumn(headerClicked.Tag as string, direction);

            if (direction == ListSortDirection.Ascending)
                headerClicked.Column.HeaderTemplate = Resources["HeaderUpArrow"] as DataTemplate;
            else
                headerClicked.Column.HeaderTemplate = Resources["HeaderDownArrow"] as DataTemplate;

            // Clears the arrow from the previously sorted header so that only one header shows a
            // direction.
            if (mSelectedHeader != null && mSelectedHeader != headerClicked)
                mSelectedHeader.Column.HeaderTemplate = null;

            mSelectedHeader = headerClicked;
            mSortDirection = direction;
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Thumb t = e.OriginalSource as Thumb;
            if (t == null) return;
            var header = t.TemplatedParent as GridViewColumnHeader;
            if (header == null) return;

            // Checked after every drag step; dragging a column down to 30 sets it back to 50, and
            // dragging it to 300 sets it back to 250.
            if (header.Column.ActualWidth < MINWIDTH)
                header.Column.Width = MINWIDTH;
            if (header.Column.ActualWidth > MAXWIDTH)
                header.Column.Width = MAXWIDTH;
        }

        private void tbName_LostFocus(object sender, RoutedEventArgs e)
        {
            // A name the user clears is replaced by the default once focus leaves the box.
            if (string.IsNullOrEmpty(tbName.Text))
                tbName.Text = LocaleSelector.GetValue("MergedJob");
        }

        private void tbName_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reacts only when the box becomes enabled, selecting the default name so that typing
            // replaces it.
            if (!(e.NewValue is bool) || !(bool)e.NewValue)
                return;
            tbName.Focus();
            tbName.SelectAll();
        }

        private void btnSplit_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, the click does nothing and the dialog stays open.
            if (lvSegments.SelectedItems == null || lvSegments.SelectedItems.Count < 1)
                return;
            if (rbIndividual.IsChecked == true)
            {
                m_splitType.Type = SplitType.Many;
                m_splitType.JobName = string.Empty;
            }
            else
            {
                m_splitType.Type = SplitType.New;
                m_splitType.JobName = tbName.Text;
            }
            // The selected segments are copied into a new list, so the result stays the same after
            // the list view is gone.
            m_splitType.Segments = new List<Segment>();
            foreach (Segment s in lvSegments.SelectedItems)
            {
                m_splitType.Segments.Add(s);
            }
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Segments stays null here, because the constructor reset the struct.
            m_splitType.Type = SplitType.Cancel;
            m_splitType.JobName = string.Empty;
            Close();
        }

        private void self_Loaded(object sender, RoutedEventArgs e)
        {
            // Keyboard focus starts on the split button rather than on the name box.
            Keyboard.Focus(btnSplit);
        }
    }
}

/*
 * Presents a modal choice about repairing a job's video files, with an integer style deciding
 * which buttons, texts and file list are visible. Each public static Show method builds a window
 * with a fixed style, sets the job as data context, blocks in ShowDialog and returns the static
 * selection field. The button handlers write 0 (repair or import), 1 (skip) or 2 (cancel) into
 * that field and close the window. Because the field is shared, the returned value belongs to the
 * last dialog closed, so it has to be read right after ShowDialog, as the Show methods do.
 */
using System.Windows;
using System.Windows.Controls;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;
using static TaldaVo.ConnectLink.Common.Video.Mp4Recovery;
using System.Collections.Generic;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for RepairSelectionWindow.xaml
    /// </summary>
    public partial class RepairSelectionWindow : Window
    {
        /// <summary>
        /// The result is static and shared by every dialog; it is reset to 2 when a dialog is
        /// created and then set by a button. Closing the window with its frame button returns
        /// 2, which means cancel.
        /// </summary>
        private static int mSelection = 2;

        /// <summary>
        /// This constructor sets no list items; it serves styles 2 and 3, which collapse the list
        /// grid.
        /// </summary>
        public RepairSelectionWindow(int style)
        {
            InitializeComponent();
            SetStyle(style);
        }

        public RepairSelectionWindow(int style, IEnumerable<RepairFile> repairList)
        {
            InitializeComponent();
            SetStyle(style);
            // The files fill the list, while the job reaches the bindings through DataContext set
            // by the caller.
            lvRepair.ItemsSource = repairList;
        }

        /// <summary>
        /// Style 0 hides import and don't-repair, leaving repair (0), skip (1) and cancel (2).
        /// </summary>
        public static int ShowRepairDialog(Window owner, Job job, IEnumerable<RepairFile> repairList)
        {
            RepairSelectionWindow rs = new RepairSelectionWindow(0, repairList);
            rs.Owner = owner;
            rs.DataContext = job;
            rs.ShowDialog();
            return mSelection;
        }

        /// <summary>
        /// Style 4 hides import, skip and cancel and makes don't-repair visible, so repair (0) is
        /// the only shown button with a handler here, and closing from the frame gives 2.
        /// </summary>
        public static int ShowInternalRepairDialog(Window owner, Job job, IEnumerable<RepairFile> repairList)
        {
            RepairSelectionWindow rs = new RepairSelectionWindow(4, repairList);
            rs.Owner = owner;
            rs.DataContext = job;
            rs.ShowDialog();
            return mSelection;
        }

        /// <summary>
        /// Style 1 offers the same buttons as style 0 but shows the sync description text.
        /// </summary>
        public static int ShowSyncDialog(Window owner, Job job, IEnumerable<RepairFile> repairList)
        {
            RepairSelectionWindow rs = new RepairSelectionWindow(1, repairList);
            rs.Owner = owner;
            rs.DataContext = job;
            rs.ShowDialog();
            return mSelection;
        }

        /// <summary>
        /// Style 2 hides repair, cancel, don't-repair and the file list, leaving import (0) and
        /// skip (1).
        /// </summary>
        public static int ShowFailedRepairDialog(Window owner, Job job)
        {
            RepairSelectionWindow rs = new RepairSelectionWindow(2);
            rs.Owner = owner;
            rs.DataContext = job;
            rs.ShowDialog();
            return mSelection;
        }

        /// <summary>
        /// Style 3 shows the same buttons as style 2 with the cannot-write description.
        /// </summary>
        public static int ShowNoWriteDialog(Window owner, Job job)
        {
            RepairSelectionWindow rs = new RepairSelectionWindow(3);
            rs.Owner = owner;
            rs.DataContext = job;
            rs.ShowDialog();
            return mSelection;
        }

        private void SetStyle(int type)
        {
            mSelection = 2;
            // Styles outside 0 to 4 change no control, so the window appears exactly as declared
            // in XAML.
            switch (type)
            {
                case 0:
                    btnImport.Visibility = Visibility.Collapsed;
                    btnDontRepair.Visibility = Visibility.Collapsed;
                    tbRepairTypeDescription.Text =
                    LocaleSelector.GetValue("RepairVideoText");
                    break;
                case 1:
                    btnImport.Visibility = Visibility.Collapsed;
                    btnDontRepair.Visibility = Visibility.Collapsed;
                    tbRepairTypeDescription.Text =
                    LocaleSelector.GetValue("RepairSyncText");
                    break;
                case 2:
                    btnRepair.Visibility = Visibility.Collapsed;
                    btnCancel.Visibility = Visibility.Collapsed;
                    btnDontRepair.Visibility = Visibility.Collapsed;
                    tbRepairTypeDescription.Text =
                    LocaleSelector.GetValue("RepairVideoFailedText");
                    tbInfoBlock.Text = LocaleSelector.GetValue("RepairVideoCantWriteInfo");
                    tbInfoBlockTooltip.Text = LocaleSelector.GetValue("RepairVideoCantWriteTooltip");
                    lvGrid.Visibility = Visibility.Collapsed;
                    break;
                case 3:
                    btnRepair.Visibility = Visibility.Collapsed;
                    btnCancel.Visibility = Visibility.Collapsed;
                    btnDontRepair.Visibility = Visibility.Collapsed;
                    tbRepairTypeDescription.Text =
                    LocaleSelector.GetValue("RepairVideoCantWriteText");
                    tbInfoBlock.Text = LocaleSelector.GetValue("RepairVideoCantWriteInfo");
                    tbInfoBlockTooltip.Text = LocaleSelector.GetValue("RepairVideoCantWriteTooltip");
                    lvGrid.Visibility = Visibility.Collapsed;
                    break;
                case 4:
                    btnImport.Visibility = Visibility.Collapsed;
                    btnSkip.Visibility = Visibility.Collapsed;
                    btnCancel.Visibility = Visibility.Collapsed;
                    btnDontRepair.Visibility = Visibility.Visible;
                    tbRepairTypeDescription.Text =
                    LocaleSelector.GetValue("RepairVideoInternalText");
                    break;
            }
        }

        #region Button Handlers

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            mSelection = 2;
            Close();
        }

        private void BtnSkip_OnClick(object sender, RoutedEventArgs e)
        {
            mSelection = 1;
            Close();
        }

        private void BtnRepair_OnClick(object sender, RoutedEventArgs e)
        {
            mSelection = 0;
            Close();
        }

        private void BtnImport_OnClick(object sender, RoutedEventArgs e)
        {
            // Import returns the same 0 as repair; the two are never visible together, since
            // styles 2 and 3 hide repair and every other style hides import.
            mSelection = 0;
            Close();
        }
        #endregion
    }
}

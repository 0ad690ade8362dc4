/*
 * Lets the user add, edit and delete entries of the shared SystemData job group list, which the
 * list box binds to directly. Closing only hides the window unless ForceClose runs first, so the
 * same instance can be shown again. The Delete button's state is recomputed both when the shared
 * list changes and when the selection changes. A default group cannot be edited or deleted.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.ObjectModel;

using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Gui.Windows;
using TaldaVo.ConnectLink.Common.Jobs;
using static TaldaVo.ConnectLink.Common.Utilities;
using System.ComponentModel;
using System.Collections.Specialized;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for JobGroupManager.xaml
    /// </summary>
    public partial class JobGroupManager : Window
    {

        /// <summary>
        /// Set only by ForceClose; OnClosing lets a close go through only while this is true.
        /// </summary>
        private bool forceClose;

        public JobGroupManager()
        {
            InitializeComponent();
            lbGroups.DataContext = SystemData.JobGroups.List;
            // The handler enables Delete only while more than one group exists, which keeps the
            // last group from being removed.
            SystemData.JobGroups.List.CollectionChanged += new NotifyCollectionChangedEventHandler(List_CollectionChanged);
        }

        public void ForceClose()
        {
            forceClose = true;
            this.Close();
        }

        private void OnHide()
        {
            this.Hide();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!forceClose)
            {
                // Cancelling the close and hiding instead keeps the window and its list
                // subscription alive.
                e.Cancel = true;
                OnHide();
            }
            base.OnClosing(e);
        }

        private void List_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ObservableCollection<JobGroup> list = sender as ObservableCollection<JobGroup>;
            // For example, deleting down to one group gives Count 1 and disables Delete; adding a
            // second group enables it again.
            if (list != null && list.Count > 1)
                btnDelete.IsEnabled = true;
            else
                btnDelete.IsEnabled = false;
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            // The group is added and selected before the editor opens, so the editor receives the
            // item that is already in the shared list.
            JobGroup group = new JobGroup("#FFFFFFFF", LocaleSelector.GetValue("NewGroup"));
            SystemData.JobGroups.List.Add(group);
            lbGroups.SelectedItem = group;
            lbGroups.ScrollIntoView(group);

            JobGroupEditor.ShowWin(this, LocaleSelector.GetValue("JobGroupAdd"), lbGroups.SelectedItem as JobGroup);
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            JobGroupEditor.ShowWin(this, LocaleSelector.GetValue("JobGroupEdit"), lbGroups.SelectedItem as JobGroup);
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (lbGroups != null && lbGroups.SelectedItem != null)
            {
                JobGroup group = lbGroups.SelectedItem as JobGroup;
                if (group != null)
                {
                    // The group is removed only when the alert returns 0, with "Yes" passed as the
                    // first choice.
                    if (Alert.ShowMessage(this, "DeleteJobGroup", "MessageDeleteJobGroup", "Yes", "No") == 0)
                    {
                        SystemData.JobGroups.List.Remove(group);
                        // Selecting the first item raises SelectionChanged, which sets the Edit
                        // and Delete buttons for the new selection.
                        lbGroups.SelectedIndex = 0;
                    }
                }
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void lbGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection or a non-JobGroup selection leaves both buttons as they were.
            if (lbGroups.SelectedItem is JobGroup)
            {
                if (((JobGroup)lbGroups.SelectedItem).IsDefaultGroup)
                {
                    btnEdit.IsEnabled = false;
                    btnDelete.IsEnabled = false;
                }
                else
                {
                    btnEdit.IsEnabled = true;
                    btnDelete.IsEnabled = true;
                }
            }
        }
    }
}

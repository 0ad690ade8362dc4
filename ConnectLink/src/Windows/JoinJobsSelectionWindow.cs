/*
 * Lets the user merge jobs either into one picked from a list or into a new empty job with an
 * editable name, returning the choice through a static field. The constructor resets SelectedJob
 * to null. ShowSelection binds the list, blocks in ShowDialog and returns the field, so cancelling
 * or closing the window yields null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;

using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for JoinJobsSelectionWindow.xaml
    /// </summary>
    public partial class JoinJobsSelectionWindow : Window
    {
        public static Job SelectedJob;

        public JoinJobsSelectionWindow()
        {
            InitializeComponent();

            SnapsToDevicePixels = true;
            ShowInTaskbar =  true;
            SelectedJob = null;

            TbName.Text = LocaleSelector.GetValue("MergedJob");
        }

        public static Job ShowSelection(Window owner, List<Job> jobs)
        {
            var jsw = new JoinJobsSelectionWindow { Owner = owner, LbJobs = { ItemsSource = jobs } };
            jsw.ShowDialog();

            return SelectedJob;
        }

        private void self_Loaded(object sender, RoutedEventArgs e)
        {
            // Preselects the first job when nothing is selected; with an empty list the selection
            // stays null, and a merge in select mode then returns null.
            if(LbJobs.SelectedItem == null)
            {
                LbJobs.SelectedIndex = 0;
            }

            Keyboard.Focus(BtnMerge);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnMerge_Click(object sender, RoutedEventArgs e)
        {
            if(RbSelect.IsChecked == true)
            {
                SelectedJob = (Job)LbJobs.SelectedItem;
            }
            else
            {
                SelectedJob = AppLauncher.Instance.CreateEmptyJob(TbName.Text);
            }

            Close();
        }

        private void tbName_LostFocus(object sender, RoutedEventArgs e)
        {
            // Restores the localized default name when the user leaves the box empty.
            if(string.IsNullOrEmpty(TbName.Text))
            {
                TbName.Text = LocaleSelector.GetValue("MergedJob");
            }
        }

        private void tbName_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Acts only when the box becomes enabled, then focuses it with its text selected so
            // the user can retype it at once.
            if(!(e.NewValue is bool) || !(bool) e.NewValue)
            {
                return;
            }

            TbName.Focus();
            TbName.SelectAll();
        }
    }
}

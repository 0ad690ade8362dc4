/*
 * Handles the main window's routed commands for the job list: opening, importing, restoring,
 * emptying the recycle bin, joining and splitting jobs, plus help, updates and cancelling uploads.
 * Most handlers read JobSelector's selected tab and jobs, and pass either the whole selection or
 * the primary job to JobSelector or to window helpers. The CanExecute handlers set Handled on
 * every path, so the query stops routing, and they leave CanExecute at its default of false unless
 * all their conditions hold. The window also saves and restores its size, position and state as
 * name/value pairs through IDatabaseSerializable, and reports workspace load progress to a
 * progress dialog.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Cache;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Google.Apis.YouTube.v3.Data;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.RecentFileList;
using TaldaVo.ConnectLink.Gui.Windows;
using ConnectLink.Windows;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.JobTabs;
using TaldaVo.ConnectLink.Gui;
using TaldaVo.ConnectLink.Gui.Dialogs;

namespace ConnectLink
{
    public partial class AppLauncher : Window, IDatabaseSerializable, IWorkspaceLoadProgress
    {
        #region Commands

        /// <summary>
        /// Acts only when at least one job is selected and the current tab is a removable drive; in
        /// any other case the command does nothing.
        /// </summary>
        private void RemoveImportedBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (JobSelector.SelectedJobs != null && JobSelector.SelectedJobs.Count > 0 &&
                JobSelector.SelectedTab.Type == TabType.RemovableDrive)
            {
                JobSelector.RemoveImportItems(JobSelector.SelectedJobs);
            }
        }

        private void ExecuteBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // While _renamingWorkspace is set, the command returns at once and leaves the job list
            // untouched.
            if (_renamingWorkspace)
                return;

            // Only the primary SelectedJob is checked for existence, yet every branch below passes
            // the whole SelectedJobs collection.
            if (JobSelector.SelectedJob == null || !JobSelector.SelectedJob.Exists)
            {
                return;
            }

            switch (JobSelector.SelectedTab.Type)
            {
                case TabType.Backup:
                    // The result is compared with 0, the position of "Yes" in the button array, so
                    // only that answer restores the backup.
                    if (Alert.ShowMessage(this, "RestoreJob", "RestoreJobToOriginal", new[] { "Yes", "No" }) == 0)
                    {
                        JobSelector.RestoreJob(JobSelector.SelectedJobs);
                    }

                    break;
                // Removable-drive and shared tabs fall through to the same import call, with both
                // flags false.
                case TabType.RemovableDrive:
                case TabType.Shared:
                    JobSelector.ImportJobs(JobSelector.SelectedJobs, false, false);
                    break;
                default:
                    // Every other tab type opens the selected jobs.
                    JobSelector.OpenJob(JobSelector.SelectedJobs);
                    break;
            }
        }

        /// <summary>
        /// Browsing for a job folder is always available, whatever the current selection.
        /// </summary>
        private void BrowseImportBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void BrowseImportBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SelectJobFolder();
        }

        private void Execute_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Recycling and upload tabs are excluded, so the default action never fires there.
            if (JobSelector.SelectedTab != null && JobSelector.SelectedJob != null &&
                JobSelector.SelectedTab.Type != TabType.RecyclingDirectory && JobSelector.SelectedTab.Type != TabType.Uploads)
            {
                e.CanExecute = true;
            }

            e.Handled = true;
        }

        public void SelectJobFolder()
        {
            // A null or empty path from the folder dialog ends the method, and this is also how
            // the re-prompt loop below stops.
            string path = FolderSelectDialog.ShowFolderSelectDialog(
            new System.Windows.Interop.WindowInteropHelper(this).Handle,
            LocaleSelector.Instance.Strings["SelectJobFolder"]);

            if (string.IsNullOrEmpty(path))
                return;

            DirectoryInfo info = new DirectoryInfo(path);
            // The search pattern for job files comes from the locale string "JobExtensionFilter".
            FileInfo[] files = info.GetFiles(LocaleSelector.GetValue("JobExtensionFilter"));

            if (info.Exists)
            {
                // With no job files, the user is warned and the dialog reopens recursively. When
                // that nested call returns, this call reaches the files.Length check below and
                // exits, so only the innermost successful call imports anything.
                if (files.Length == 0)
                {
                    // GetDirectoryName yields the parent of the chosen folder, so picking
                    // C:\Jobs\A makes the message show C:\Jobs.
                    Alert.ShowMessage(this, "InvalidJobFolderTitle",
                        string.Format(LocaleSelector.GetValue("InvalidJobFolder"), System.IO.Path.GetDirectoryName(path)));
                    SelectJobFolder();
                }
            }
            else
            {
                return;
            }

            if (files.Length == 0)
                return;

            // Determines if we need to re-select the folder.
            bool selectAgain = false;

            // Only the first matching file is tried; any other job files in the folder are
            // ignored. A null result means the job could not be loaded.
            Job job = WorkSpace.TryGetJob(files[0].FullName);
            if (job != null)
            {
                JobSelector.ImportJobs(new List<Job> { job }, false, false);
            }
            else
            {
                Alert.ShowMessage(this, "UnableToImportTitle",
                    string.Format(LocaleSelector.GetValue("UnableToImport"), System.IO.Path.GetDirectoryName(path)));
                selectAgain = true;
            }

            // A failed import reopens the folder dialog; the chain of prompts ends when the user
            // cancels.
            if (selectAgain)
                SelectJobFolder();
        }

        /// <summary>
        /// Plain methods rather than routed handlers; emptying is allowed only while the recycle
        /// list has items.
        /// </summary>
        public bool EmptyRecycleBinding_CanExecute()
        {
            return JobSelector.RecycledItems.Count > 0;
        }

        public void EmptyRecycleBinding_Executed()
        {
            // Every recyclable job is passed to DeleteJob in one call, with the flag set to true.
            JobSelector.DeleteJob(JobSelector.GetAllRecyclableJobs(), true);
        }

        private void Restore_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Restore is offered only on the recycling tab, and only when the primary job still
            // exists.
            if (JobSelector.SelectedTab != null && JobSelector.SelectedTab.Type == TabType.RecyclingDirectory &&
                JobSelector.SelectedJob != null && JobSelector.SelectedJob.Exists)
            {
                e.CanExecute = true;
            }

            e.Handled = true;
        }

        private void RestoreBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The same RestoreJob call is also used for backups from ExecuteBinding_Executed.
            JobSelector.RestoreJob(JobSelector.SelectedJobs);
        }

        private void RefreshTabs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            JobSelector.ResetList();
        }

        private void RestoreColumns_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            JobSelector.RestoreColumns();
        }

        private void RestoreColumns_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Unlike most handlers here, this one also guards against a null JobSelector and only
            // enables once a list view is loaded.
            if (JobSelector != null && JobSelector.LoadedListView != null)
            {
                e.CanExecute = true;
            }
            e.Handled = true;
        }

        private void RecentJobs_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (RecentJobs != null && RecentJobs.Count > 0)
            {
                e.CanExecute = true;
            }
            e.Handled = true;
        }

        private void JoinJobs_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Joining needs at least two selected jobs on a workspace tab that is not shared,
            // removable or backup.
            if (JobSelector.SelectedJobs != null && JobSelector.SelectedTab != null &&
                JobSelector.SelectedJobs.Count > 1 && JobSelector.SelectedTab.Type != TabType.Shared &&
                JobSelector.SelectedTab.Type != TabType.RemovableDrive && JobSelector.SelectedTab.Type != TabType.Backup &&
                JobSelector.SelectedTab.ContentData is WorkSpace)
            {
                // The workspace must be Online or Removable; any other status leaves the command
                // disabled.
                if (((WorkSpace)JobSelector.SelectedTab.ContentData).Status == WorkspaceStatus.Online ||
                    ((WorkSpace)JobSelector.SelectedTab.ContentData).Status == WorkspaceStatus.Removable)
                {
                    // One read-only job in the selection disables joining for the whole selection.
                    if (JobSelector.SelectedJobs.Any(job => !job.HasWriteAccess))
                    {
                        e.Handled = true;
                        return;
                    }

                    bool jobOpenShared = false;

                    // A missing or read-only job stops the scan, so jobs after it are not checked
                    // for open windows.
                    foreach (Job job in JobSelector.SelectedJobs)
                    {
                        if (!job.Exists) break;

                        if (!job.HasWriteAccess) break;

                        // A job counts as open when any job window shows the same
                        // AbsoluteFolderPath.
                        if (Instance.JobWindows.Any(win => job.AbsoluteFolderPath == win.Job.AbsoluteFolderPath))
                        {
                            jobOpenShared = true;
                        }
                    }

                    // Pending uploads are checked only on the primary SelectedJob, not on every
                    // selected job.
                    if (!jobOpenShared && !JobHasUploads(JobSelector.SelectedJob))
                    {
                        e.CanExecute = true;
                    }
                }
            }

            e.Handled = true;
        }

        private void JoinJobs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The list is copied so the selection window works on a fixed snapshot of the
            // selection.
            var jobs = new List<Job>(JobSelector.SelectedJobs);
            if (jobs.Count <= 0)
                return;

            Job newHome = JoinJobsSelectionWindow.ShowSelection(this, jobs);

            if (newHome == null) // Cancelled the panel
                return;

            // A second, fresh copy of SelectedJobs is passed along with the chosen home job.
            JoinJobs(new List<Job>(JobSelector.SelectedJobs), newHome);
        }

        private void SplitSessions_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowSplitSessionWindow();
        }

        private void SplitSessions_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Any missing selection leaves CanExecute false.
            if (JobSelector.SelectedJobs == null || JobSelector.SelectedTab == null || JobSelector.SelectedJob == null)
            {
                e.Handled = true;
                return;
            }

            // The tab and workspace tests do not depend on j. Only the segment count and
            // open-window test vary per job, so a single job with more than one segment that is
            // not open is enough to enable splitting. For example, with two selected jobs where
            // the first has 3 segments and no window shows it, the command becomes enabled.
            foreach (var j in JobSelector.SelectedJobs)
            {
                if (JobSelector.SelectedTab.Type != TabType.Shared &&
                    JobSelector.SelectedTab.Type != TabType.RemovableDrive && JobSelector.SelectedTab.Type != TabType.Backup &&
                    JobSelector.SelectedJob.HasWriteAccess &&
                    JobSelector.SelectedTab.ContentData is WorkSpace)
                {
                    if (((WorkSpace)JobSelector.SelectedTab.ContentData).Status == WorkspaceStatus.Online ||
                        ((WorkSpace)JobSelector.SelectedTab.ContentData).Status == WorkspaceStatus.Removable)
                    {
                        // Hide if:                  (is the same one currently open or not exist) AND not a joined job.
                        if (j.Segments.Count > 1 && !Instance.JobWindows.Any(win => win.Job == null || j.AbsoluteFolderPath == win.Job.AbsoluteFolderPath || !j.Exists))
                        {
                            // Uploads are tested on the primary job, so once this test fails it
                            // fails on every iteration; hence the break with CanExecute false.
                            if (!JobHasUploads(JobSelector.SelectedJob))
                            {
                                e.CanExecute = true;
                            }
                            else
                            {
                                e.CanExecute = false;
                                break;
                            }
                        }
                    }
                }
            }
            e.Handled = true;
        }

        private void Help_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = true;
        }

        private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            LaunchUrl(Utilities.GetApplicationSupportUrl());
        }

        private void GroupEdit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowJobGroupManager();
        }

        private void ManualUpdate_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Connectivity is checked before the update window opens; when offline, only a warning
            // is added to the action history.
            if (Utilities.CheckInternetConnection.IsConnectedToInternet())
                ShowUpdateWindow(null);
            else
                Instance.ActionHistory.CreateWarning(LocaleSelector.GetValue("Internet_NotConnected"));
        }

        private void ManualUpdate_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void CancelUpload_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void CancelUpload_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Parameters that are not a ClientTask are ignored; a matching task is cancelled by
            // its Id.
            if (e.Parameter is TorveZo.Hqx.Service.WebApi.Client.ClientTask)
                CancelVideoUpload(((TorveZo.Hqx.Service.WebApi.Client.ClientTask)e.Parameter).Id);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Constant group name reported for IDatabaseSerializable.
        /// </summary>
        public string GroupName { get { return "ConnectLink.Gui.MainWindow"; } }

        #endregion

        /// <summary>
        /// Applies one saved name/value pair; names it does not recognise change nothing. Numbers
        /// use the invariant culture to match GetPropertyValues. A parse failure is caught and
        /// written to the console, leaving that property unchanged.
        /// </summary>
        public void SetPropertyValue(string propertyName, string propertyValue)
        {

            try
            {

                if (propertyName == "State")
                {
                    // For example, "Maximized" parses and is kept in _delayedState rather than
                    // applied here; a saved "Minimized" is dropped.
                    var state = (WindowState)Enum.Parse(typeof(WindowState), propertyValue);
                            
                    // This property can not be set to maximize or minimized, otherwise the window will be permanently blank
                    //  since the window is shown before being setting the state, it must always have WindowState.Normal as the default state.
                    if (state != WindowState.Minimized)
                        _delayedState = state;
                }

                else if (propertyName == "Height")
                    this.Height = Double.Parse(propertyValue, CultureInfo.InvariantCulture);

                else if (propertyName == "Width")
                    this.Width = Double.Parse(propertyValue, CultureInfo.InvariantCulture);

                else if (propertyName == "Top")
                    Top = Double.Parse(propertyValue, CultureInfo.InvariantCulture);

                else if (propertyName == "Left")
                    Left = Double.Parse(propertyValue, CultureInfo.InvariantCulture);

                // Runs after every pair, so placement is rechecked as each saved value arrives,
                // even before all of them are set.
                VerifyWindowPlacement();
            }

            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
            }
        }
       
        /// <summary>
        /// Keeps the window reachable by clamping its left and top edges and resetting them when
        /// the window lies past its screen's working area.
        /// </summary>
        private void VerifyWindowPlacement()
        {
            if (Left < -4) // -4 left is really left 0
                Left = 0;

            if (Top < -4) // -4 top is really top 0
                Top = 0;

            // Screen.FromRectangle picks the display containing the largest part of the window's
            // bounds.
            var screen = System.Windows.Forms.Screen.FromRectangle
                (new System.Drawing.Rectangle((int)Left, (int)Top, (int)Width, (int)Height));

            //horizontal spacing
            if (screen.WorkingArea.Left + screen.WorkingArea.Width < Left + 100)
                Left = 0;

            else if (screen.WorkingArea.Top + screen.WorkingArea.Height < Top + 100)
                Top = 0;
        }

        public List<KeyValuePair<string, string>> GetPropertyValues()
        {
            // Writes five pairs in the invariant culture so SetPropertyValue can parse them back;
            // a saved Minimized state is ignored on reload.
            return new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("State", WindowState.ToString()),
                new KeyValuePair<string, string>("Height", this.Height.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>("Width", this.Width.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>("Left", Left.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>("Top", Top.ToString(CultureInfo.InvariantCulture)),
            };
        }

        public bool JobLoadProgress(WorkSpace sender, int value, int total)
        {
            // Whenever _frame is set, each progress report sets _showProgress and sets Continue to
            // false on the frame.
            if (_frame != null)
            {
                _showProgress = true;
                _frame.Continue = false;
            }

            // The ratio is scaled to a whole percentage below: value 3 of total 12 gives 0.25,
            // shown as 25.
            double percent = (value/(double)total);

            // Every path returns true, whether or not a progress dialog exists.
            if (_loadingJobsProgress == null)
                return true;

            _loadingJobsProgress.SetPercentDone((int)(percent*100));
            // The text names the workspace being loaded, and the details show the value and total
            // counts.
            _loadingJobsProgress.SetText(string.Format(LocaleSelector.GetValue("LoadingWorkspace"), sender.Name));
            _loadingJobsProgress.SetDetails(string.Format(LocaleSelector.GetValue("LoadingJobsDetails"), value, total));

            return true;
        }
    }
}

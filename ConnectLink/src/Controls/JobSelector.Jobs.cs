using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ConnectLink.Hardware;
using ConnectLink.Windows;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Gui.Windows;
using TaldaVo.DeviceCommunications;
using RepairFile = TaldaVo.ConnectLink.Common.Video.Mp4Recovery.RepairFile;

namespace ConnectLink.Controls
{
    /// <summary>
    /// The job selector's job actions (open, recycle, delete, restore, remove), its lists of
    /// recycled, imported and found jobs, and its reactions to drives and devices.
    /// </summary>
    public partial class JobSelector
    {
        #region Job actions

        public void OpenJob(IList<Job> jobs)
        {
            foreach (var job in jobs.ToList())
            {
                AppLauncher.Instance.OpenJobWindow(job);
            }
        }

        /// <summary>
        /// Moves the jobs into the recycle bin of their workspaces.
        /// </summary>
        public void RecycleJobs(IList<Job> jobs)
        {
            var owner = Window.GetWindow(this);
            string question = LocaleSelector.GetValue(jobs.Count > 1 ? "ConfirmMultipleRecycle" : "ConfirmSingleRecycle");
            if (jobs.Count <= 0 || Alert.ShowMessage(owner, "ConfirmDelete", question, new[] { "Yes", "No" }) != 0)
                return;
            // A job open in a job window is closed first, or left where it is.
            var open = jobs.Where(AppLauncher.Instance.IsJobFolderOpen).ToList();
            foreach (var job in open)
            {
                if (Alert.ShowMessage(owner, "ConfirmDelete", LocaleSelector.GetValue("CannotRecycleOpenJob"), new[] { "CloseRecycle", "DontRecycle" }) != 0
                    || !AppLauncher.Instance.CloseJobWindow(job))
                    jobs = jobs.Where(j => j != job).ToList();
            }
            foreach (var group in jobs.Where(j => j.WorkSpace != null && j.WorkSpace.Recycled != null).GroupBy(j => j.WorkSpace).ToList())
            {
                var recycled = group.Key.Recycled;
                Directory.CreateDirectory(recycled.Location);
                var list = new ObservableCollection<Job>(group);
                if (JobAction.PerformJobAction(list, recycled.Location, ActionType.Recycle, AppLauncher.Instance))
                {
                    AppLauncher.Instance.ActionHistory.CreateRecycle(list, recycled.Location);
                }
            }
            RefreshRecycledItems();
            RefreshWorkspaces();
        }

        /// <summary>
        /// Deletes the jobs and their folders after the user agrees; emptying the recycle bin
        /// asks once for all of them.
        /// </summary>
        public void DeleteJob(IList<Job> jobs, bool emptyRecycleBin)
        {
            if (jobs.Count <= 0)
                return;
            string question = jobs.Count > 1 ? string.Format(LocaleSelector.GetValue("DeleteJobs"), jobs.Count) : LocaleSelector.GetValue("DeleteJob");
            if (Alert.ShowMessage(Window.GetWindow(this), emptyRecycleBin ? "EmptyRecycle" : "ConfirmDelete", question, new[] { "Yes", "No" }) != 0)
                return;

            var list = new ObservableCollection<Job>(jobs);
            JobAction.PerformJobAction(list, null, ActionType.Delete, AppLauncher.Instance);
            foreach (var job in list.Where(j => j.WorkSpace != null))
            {
                job.WorkSpace.RemoveJob(job);
            }
            if (emptyRecycleBin)
                AppLauncher.Instance.ActionHistory.CreateEmptyRecycle(list);
            else
                AppLauncher.Instance.ActionHistory.CreateDeleteJob(list);
            RefreshRecycledItems();
        }

        /// <summary>
        /// Moves recycled or backed-up jobs back to the workspace they came from (RestorePath).
        /// </summary>
        public void RestoreJob(IList<Job> jobs)
        {
            foreach (var group in jobs.Where(j => !string.IsNullOrEmpty(j.RestorePath)).GroupBy(j => j.RestorePath).ToList())
            {
                var list = new ObservableCollection<Job>(group);
                if (JobAction.PerformJobAction(list, group.Key, ActionType.Restore, AppLauncher.Instance))
                {
                    AppLauncher.Instance.ActionHistory.CreateRestore(list, group.Key);
                }
            }
            RefreshRecycledItems();
            RefreshWorkspaces();
        }

        /// <summary>
        /// Takes the jobs out of their workspace lists; their folders stay.
        /// </summary>
        public void RemoveJobs(IList<Job> jobs)
        {
            foreach (var job in jobs.ToList())
            {
                if (job.WorkSpace != null)
                    job.WorkSpace.RemoveJob(job);
                _recycledItems.Remove(job);
                _searchResults.Remove(job);
            }
        }

        /// <summary>
        /// Takes the jobs off the import lists of their drives; their folders stay.
        /// </summary>
        public void RemoveImportItems(IList<Job> jobs)
        {
            RemoveJobs(jobs);
        }

        public List<Job> GetAllRecyclableJobs()
        {
            return _recycledItems.ToList();
        }

        #endregion

        #region Job lists

        /// <summary>
        /// The jobs of every workspace this program holds, external ones included.
        /// </summary>
        public List<Job> GetAllJobs()
        {
            var jobs = AppLauncher.Instance.WorkSpaceHelper.Workspaces.SelectMany(w => w.Jobs).ToList();
            jobs.AddRange(AppLauncher.Instance.ExternalWorkspaceManager.ExternalWorkSpaces.SelectMany(w => w.Jobs));
            return jobs;
        }

        /// <summary>
        /// The existing jobs of every workspace, the space that search looks in.
        /// </summary>
        public ObservableCollection<Job> GetAllValidJobs()
        {
            return new ObservableCollection<Job>(GetAllJobs().Where(j => j.Exists));
        }

        public void RefreshRecycledItems()
        {
            _recycledItems.Clear();
            foreach (var workspace in AppLauncher.Instance.WorkSpaceHelper.Workspaces.ToList())
            {
                if (workspace.Recycled == null || !Directory.Exists(workspace.Recycled.Location))
                    continue;
                // Registering the recycle bin again reads the job folders that it does not hold yet.
                var recycled = WorkSpace.CreateWorkSpace(new DirectoryInfo(workspace.Recycled.Location), workspace.DriveId, workspace.DriveName,
                                                         null, true, WorkspaceType.RecycleBin);
                foreach (var job in recycled.Jobs)
                    _recycledItems.Add(job);
            }
        }

        /// <summary>
        /// Marks again which jobs on the attached drives are new to this program.
        /// </summary>
        public void RefreshImportItems()
        {
            foreach (var workspace in AppLauncher.Instance.ExternalWorkspaceManager.ExternalWorkSpaces.ToList())
            {
                GetNewJobs(workspace);
                RefreshWorkspaceUnopenedCount(workspace);
            }
        }

        /// <summary>
        /// Redraws the job list of the workspace, whose opened and new marks may have changed.
        /// </summary>
        public void RefreshWorkspaceUnopenedCount(WorkSpace workspace)
        {
            if (workspace != null)
                CollectionViewSource.GetDefaultView(workspace.Jobs).Refresh();
        }

        private void RefreshJobCounts()
        {
            foreach (var workspace in AppLauncher.Instance.WorkSpaceHelper.Workspaces.ToList())
                RefreshWorkspaceUnopenedCount(workspace);
        }

        private void MarkOpened(List<Job> jobs, bool opened)
        {
            foreach (var job in jobs.Where(j => j != null && j.Exists && j.HasWriteAccess && j.HasOpened != opened))
            {
                job.HasOpened = opened;
                job.SaveWithoutModify();
            }
        }

        /// <summary>
        /// Compares a job with the jobs of the same id: Duplicate when one has the same history,
        /// ImportNewer when the new one was changed later, InternalNewer when the held one was.
        /// </summary>
        private HistoryCompareType CompareJobHistory(List<Job> existingJobs, Job job, out Job duplicate)
        {
            duplicate = existingJobs.FirstOrDefault(j => j.UniqueId == job.UniqueId);
            if (duplicate == null || duplicate.LastModifiedTime == job.LastModifiedTime)
                return HistoryCompareType.Duplicate;
            return job.LastModifiedTime > duplicate.LastModifiedTime ? HistoryCompareType.ImportNewer : HistoryCompareType.InternalNewer;
        }

        /// <summary>
        /// Jobs to import that are later versions of held jobs are merged into them.
        /// </summary>
        private ObservableCollection<Job> CheckMergeJobs(ObservableCollection<Job> jobs)
        {
            var existing = GetAllJobs();
            foreach (var job in jobs)
            {
                Job duplicate;
                if (CompareJobHistory(existing, job, out duplicate) == HistoryCompareType.ImportNewer)
                {
                    job.NeedsMerge = true;
                    job.MergeDestination = duplicate.AbsoluteFolderPath;
                }
            }
            return jobs;
        }

        /// <summary>
        /// Asks what to do with each job to import that is held already: import a copy or skip it.
        /// </summary>
        public ObservableCollection<Job> CheckExistingJobs(ObservableCollection<Job> jobs)
        {
            var existing = GetAllJobs();
            var result = new ObservableCollection<Job>();
            HistorySelectionType? forAll = null;
            foreach (var job in jobs)
            {
                Job duplicate;
                var type = CompareJobHistory(existing, job, out duplicate);
                if (duplicate == null || job.NeedsMerge)
                {
                    result.Add(job);
                    continue;
                }
                var choice = forAll ?? JobHistorySelectionWindow.ShowSelection(Window.GetWindow(this), duplicate, job, type);
                if (choice == HistorySelectionType.Cancel)
                    return new ObservableCollection<Job>();
                if (choice == HistorySelectionType.CreateCopyAll || choice == HistorySelectionType.SkipAll)
                    forAll = choice;
                if (choice == HistorySelectionType.CreateCopy || choice == HistorySelectionType.CreateCopyAll)
                    result.Add(job);
            }
            return result;
        }

        /// <summary>
        /// The damaged recordings of the jobs that Mp4Recovery can repair.
        /// </summary>
        private IEnumerable<RepairFile> GetRepairFiles(IEnumerable<Job> jobs)
        {
            return jobs.Where(j => j.NeedsRepair).SelectMany(j => GetRecoveryFiles(j.AbsoluteFolderPath)).ToList();
        }

        public IEnumerable<RepairFile> GetRecoveryFiles(string jobFolder)
        {
            return TaldaVo.ConnectLink.Common.Video.Mp4Recovery.GetRepairFiles(jobFolder);
        }

        private void RunTutorialJob(Job tutorialJob)
        {
            AppLauncher.Instance.OpenJobWindow(tutorialJob);
        }

        #endregion

        #region Layout and list view

        private void JobListView_Loaded(object sender, RoutedEventArgs e)
        {
            _loadedListView = sender as JobListView;
        }

        public void RestoreColumns()
        {
            if (_loadedListView != null)
                _loadedListView.RestoreColumns();
        }

        public void StopLoadTimer()
        {
            if (_loadTimer != null)
                _loadTimer.Stop();
        }

        private void HideDetails()
        {
            if (Detailsrow.Height.Value > 0)
                _tempDetailsRowHeight = Detailsrow.Height;
            Detailsrow.MinHeight = 0;
            Detailsrow.Height = new GridLength(0);
            GsRight.Visibility = Visibility.Collapsed;
        }

        private void ShowDetails()
        {
            if (Detailsrow.Height.Value > 0)
                return;
            Detailsrow.Height = _tempDetailsRowHeight.Value > 0 ? _tempDetailsRowHeight : new GridLength(120);
            GsRight.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// A click on the job that is selected already starts renaming it after a pause (the
        /// rename timer); any other selection stops a pending rename.
        /// </summary>
        private void SetRename()
        {
            _renameTimer.Stop();
            var item = _loadedListView == null ? null : _loadedListView.ItemContainerGenerator.ContainerFromItem(_loadedListView.SelectedItem) as ListViewItem;
            if (item != null && item == _renameItem && item.IsMouseOver && _loadedListView.SelectedItems.Count == 1)
                _renameTimer.Start();
            _renameItem = item;
        }

        /// <summary>
        /// Asks for the selected job's new name and renames it.
        /// </summary>
        private void RenameJob()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(RenameJob));
                return;
            }
            var job = SelectedJob;
            if (job == null || !job.Exists || !job.HasWriteAccess)
                return;
            var name = StringEntryWindow.ShowWin(Window.GetWindow(this), LocaleSelector.GetValue("Rename"), LocaleSelector.GetValue("Enter_JobName"));
            if (string.IsNullOrEmpty(name) || name == job.JobName)
                return;
            var oldName = job.JobName;
            job.JobName = name;
            job.SaveWithoutModify();
            AppLauncher.Instance.ActionHistory.CreateRename(job, oldName);
        }

        #endregion

        #region Drives and devices

        private void UnhookDvdDrives()
        {
            if (_hookedDvdDrives == null)
                return;
            foreach (var drive in _hookedDvdDrives)
            {
                drive.DiscInserted -= drive_discInserted;
                drive.DiscRemoved -= drive_discRemoved;
            }
            _hookedDvdDrives.Clear();
        }

        private void drive_discInserted(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => UpdateJobTabItem((CdDvdDrive)sender)));
        }

        private void drive_discRemoved(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => RemoveJobTab(((CdDvdDrive)sender).DriveName, ItemList)));
        }

        private void CdDvdDrives_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(ResetList));
        }

        private void NormalDrives_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                RefreshImportItems();
                RefreshWorkspaces();
            }));
        }

        /// <summary>
        /// A Squid that arrives gets its equipment tab, and after a pause (the load timer) the
        /// live job it starts; one that leaves has its tab marked disconnected.
        /// </summary>
        private void Squids_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (e.NewItems != null)
                {
                    foreach (TaldaVo.Squid.Squid squid in e.NewItems)
                    {
                        UpdateJobTabItem(squid);
                        _squidToLoad = squid;
                    }
                    if (_loadTimer != null)
                        _loadTimer.Start();
                }
                if (e.OldItems != null)
                {
                    foreach (TaldaVo.Squid.Squid squid in e.OldItems)
                    {
                        UpdateJobTabItem(squid);
                        if (_squidToLoad == squid)
                            _squidToLoad = null;
                    }
                }
            }));
        }

        private void QRingsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (HidDevice ring in (e.NewItems ?? new HidDevice[0]).Cast<HidDevice>().Concat((e.OldItems ?? new HidDevice[0]).Cast<HidDevice>()))
                    UpdateJobTabItem(ring);
            }));
        }

        #endregion
    }
}

/*
 * Finds workspaces on external drives and keeps them in an observable collection that other code
 * reads through ExternalWorkSpaces. A full scan of the hardware manager's normal drives runs on a
 * BackgroundWorker and replaces the whole collection. After that, drive arrivals from the hardware
 * manager's drive collections are queued, and a dedicated thread polls the queue every 500 ms,
 * scans the first ready drive and adds its workspace through the dispatcher. Drive removals drop
 * any queued entry that is not yet being scanned and remove that drive's workspaces. The queue and
 * the workspace collection each have their own SyncRoot lock, shared by the dispatcher-side
 * handlers and the worker thread.
 */
namespace ConnectLink.Hardware
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using TaldaVo.Common;
    using TaldaVo.ConnectLink.Common;
    using TaldaVo.ConnectLink.Common.ActionHistory;
    using TaldaVo.ConnectLink.Common.JobLocation;
    using TaldaVo.ConnectLink.Common.Jobs;
    using TaldaVo.ConnectLink.Common.Locale;

    /// <summary>
    ///     Class to handle searching for external device for workspaces
    /// </summary>
    public class ExternalWorkspaceManager
    {
        /// <summary>
        ///     Class to store queue information
        /// </summary>
        public class QueueDrive
        {
            /// <summary>
            ///     Gets or sets the drive.
            /// </summary>
            /// <value>
            ///     The drive.
            /// </value>
            public DriveInfo Drive { get; set; }

            /// <summary>
            ///     Gets or sets a value indicating whether this instance is processing.
            /// </summary>
            /// <value>
            ///     <c>true</c> if this instance is processing; otherwise, <c>false</c>.
            /// </value>
            public bool IsProcessing { get; set; }
        }

        /// <summary>
        ///     Class that extends an observable collection to allow for Range adding and not notifications for each item.
        /// </summary>
        /// <typeparam name="T">The type</typeparam>
        public class RangeObservableCollection<T> : ObservableCollection<T>
        {
            /// <summary>
            /// While this is true, OnCollectionChanged swallows every notification, so AddRange can
            /// add many items and raise a single Add event at the end.
            /// </summary>
            private bool _suppressNotification;

            /// <summary>
            ///     The OnCollectionChanged.
            /// </summary>
            /// <param name="e">The NotifyCollectionChangedEventArgs.</param>
            protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
            {
                if (!_suppressNotification)
                {
                    base.OnCollectionChanged(e);
                }
            }

            /// <summary>
            ///     Function to add a Range to ObservableCollection.
            /// </summary>
            /// <param name="list">List of T Items.</param>
            public void AddRange(IEnumerable<T> list)
            {
                if (list == null)
                {
                    throw new ArgumentNullException(nameof(list));
                }

                // Each Add still changes the list, but its per-item event is swallowed.
                // partialList keeps the added items so the single event carries all of them. An
                // empty input still raises one Add event with an empty item list.
                _suppressNotification = true;
                List<T> partialList = new List<T>();
                foreach (T item in list)
                {
                    Add(item);
                    partialList.Add(item);
                }

                // The flag is cleared before raising so the combined event gets through. Example:
                // adding three workspaces gives one Add notification whose NewItems holds all
                // three, not three separate notifications.
                _suppressNotification = false;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, partialList));
            }
        }

        /// <summary>
        /// This signature matches the USB check used in CreateWorkSpacesFromDrive, so that check
        /// can be run through BeginInvoke and EndInvoke.
        /// </summary>
        private delegate bool DelegateGetDrives(DriveInfo drive);

        /// <summary>
        /// These are the candidate job folders under a drive root, tried in this order, and the
        /// first one that yields an accepted workspace wins. The empty entry makes Path.Combine
        /// return the root itself, so the root is the last fallback.
        /// </summary>
        private static readonly string[] PossibleJobFolders = { @"cs1000\jobs", "drarario\\jobs", "drarario", "" };

        /// <summary>
        /// This is taken from AppLauncher in the constructor and stays null when no AppLauncher
        /// instance exists.
        /// </summary>
        private HardwareManager m_hardwareManager;

        /// <summary>
        /// Holds the workspaces found on external drives. Access is guarded by this collection's
        /// SyncRoot, and it is exposed as ExternalWorkSpaces.
        /// </summary>
        private RangeObservableCollection<WorkSpace> mExternalWorkSpaces = new RangeObservableCollection<WorkSpace>();

        /// <summary>
        /// Holds the drives waiting to be scanned, in arrival order. Drives_CollectionChanged fills
        /// it and Work drains it, and every access takes this list's SyncRoot.
        /// </summary>
        private List<QueueDrive> mDriveQueue = new List<QueueDrive>();

        /// <summary>
        /// StopQueue sets this flag. Work checks it after each pass and exits the loop once it is
        /// set.
        /// </summary>
        private bool mCancel;
        private Thread mThread;

        private ClassLogger mLogger = new ClassLogger(LoggingLibrary.Drarario, "ExternalWorkspaceManager");

        /// <summary>Initializes a new instance of the <see cref="ExternalWorkspaceManager"/> class.</summary>
        public ExternalWorkspaceManager()
        {
            // Without an AppLauncher instance the manager does nothing: it gets no hardware
            // manager, starts no worker thread and subscribes to no drive events.
            if (AppLauncher.Instance == null)
            {
                return;
            }

            m_hardwareManager = AppLauncher.Instance.HardwareManager;
            // The worker thread starts before the drive events are subscribed. Until the first
            // arrival it just polls an empty queue.
            mThread = new Thread(Work);
            mThread.Start();
            m_hardwareManager.CdDvdDrives.CollectionChanged += Drives_CollectionChanged;
            m_hardwareManager.NormalDrives.CollectionChanged += Drives_CollectionChanged;
        }

        /// <summary>
        /// While this is true, Work keeps sleeping in 500 ms steps but takes nothing from the
        /// queue, so queued drives wait until it is cleared.
        /// </summary>
        public bool Suspend { get; set; }

        /// <summary>
        /// Worker function to handle drive queue.
        /// </summary>
        private void Work()
        {
            // Every pass sleeps 500 ms first, so a newly queued drive is picked up within about
            // half a second once it is ready.
            do
            {
                Thread.Sleep(500);
                QueueDrive drive = null;
                if (!Suspend)
                {
                    try
                    {
                        // Only the queue access runs inside this lock. The scan runs outside it,
                        // because it waits on the dispatcher thread, which takes the same lock
                        // when a drive arrives or leaves.
                        lock (((ICollection)mDriveQueue).SyncRoot)
                        {
                            // Only the head of the queue is considered. If the first drive is not
                            // ready yet, it stays at the front, and later drives wait behind it
                            // until it becomes ready or is removed.
                            if (mDriveQueue.Count > 0 && mDriveQueue[0] != null && mDriveQueue[0].Drive != null && mDriveQueue[0].Drive.IsReady)
                            {
                                // Marking the entry as processing keeps RemoveDriveFromQueue from
                                // dropping it while it is being scanned.
                                mDriveQueue[0].IsProcessing = true;
                                drive = mDriveQueue[0];
                            }
                        }

                        if (drive != null)
                        {
                            // The loading tab is shown on the job selector only while the drive is
                            // being scanned.
                            AppLauncher.Instance.JobSelector.AddLoadingTab(LocaleSelector.GetValue("LoadingDrives"));
                            WorkSpace wrk = CreateWorkSpacesFromDrive(drive.Drive);
                            AppLauncher.Instance.JobSelector.RemoveLoadingTab(LocaleSelector.GetValue("LoadingDrives"));
                            if (wrk != null)
                            {
                                // The workspace collection is changed on the dispatcher thread.
                                // AddWorkspace checks the directory again, since the drive may
                                // have gone in the meantime.
                                Application.Current.Dispatcher.Invoke(new Action(() => AddWorkspace(wrk)));
                            }

                            // Removing the entry ends processing for this drive, and the next pass
                            // looks at the new head of the queue.
                            lock (((ICollection)mDriveQueue).SyncRoot)
                            {
                                drive.IsProcessing = false;
                                mDriveQueue.Remove(drive);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure while scanning or adding is logged, the loading tab is hidden
                        // and a warning goes into the action history.
                        mLogger.CreateLogEntry(ErrorSeverity.Error, "WorkspaceWorker", e.ToString(), "Error processing queue");
                        AppLauncher.Instance.JobSelector.RemoveLoadingTab(LocaleSelector.GetValue("LoadingDrives"));
                        // The failing drive is dropped so the loop does not retry it every 500 ms.
                        lock (((ICollection)mDriveQueue).SyncRoot)
                        {
                            // drive is null when the failure happened before a queue entry was
                            // taken, and then nothing is removed.
                            if (drive != null && mDriveQueue.Contains(drive))
                            {
                                mDriveQueue.Remove(drive);
                            }
                        }

                        AppLauncher.Instance.JobSelector.RemoveLoadingTab(LocaleSelector.GetValue("LoadingDrives"));
                        AppLauncher.Instance.ActionHistory.CreateWarning(LocaleSelector.GetValue("LoadingDrive_Error"));
                    }
                }
            }
            while (!mCancel);
        }

        /// <summary>
        ///     Gets the external work spaces.
        /// </summary>
        /// <value>
        ///     The external work spaces.
        /// </value>
        public ObservableCollection<WorkSpace> ExternalWorkSpaces => mExternalWorkSpaces;
        
        /// <summary>
        /// Gets all external jobs.
        /// </summary>
        /// <returns>List of jobs.</returns>
        public List<Job> GetAllExternalJobs()
        {
            // Flattens the jobs of every external workspace into a new list. The list is built
            // under the collection lock so the set of workspaces cannot change during the loop.
            List<Job> ret = new List<Job>();
            lock (((ICollection)mExternalWorkSpaces).SyncRoot)
            {
                foreach (WorkSpace wrk in mExternalWorkSpaces)
                {
                    ret.AddRange(wrk.Jobs);
                }
            }

            return ret;
        }

        /// <summary>
        /// Stops the queue thread.
        /// </summary>
        public void StopQueue()
        {
            // mCancel ends the loop at its next check. The handlers are detached so no more drives
            // get queued, and then the thread is aborted.
            mCancel = true;
            m_hardwareManager.CdDvdDrives.CollectionChanged -= Drives_CollectionChanged;
            m_hardwareManager.NormalDrives.CollectionChanged -= Drives_CollectionChanged;
            mThread.Abort();
        }

        /// <summary>
        ///     Function to search all drives for possible USB workspaces
        /// </summary>
        public void CreateExternalWorkspaces()
        {
            // The stopwatch measures the background scan up to the point where the completion
            // handler has replaced the collection.
            Stopwatch watch = new Stopwatch();
            watch.Start();
            BackgroundWorker w = new BackgroundWorker();
            // GetWorkspaces runs on a worker thread, and its result reaches RunWorkerCompleted
            // through args.Result.
            w.DoWork += (s, args) =>
                        {
                            AppLauncher.Instance.JobSelector.AddLoadingTab(LocaleSelector.GetValue("LoadingDrives"));
                            args.Result = GetWorkspaces();
                            AppLauncher.Instance.JobSelector.RemoveLoadingTab(LocaleSelector.GetValue("LoadingDrives"));
                        };

            // When the worker is started from the UI thread, BackgroundWorker raises this handler
            // on that thread, so SetWorkspaces changes the collection there. A result that is not
            // a workspace collection leaves the current workspaces untouched.
            w.RunWorkerCompleted += (send, res) =>
                                    {
                                        if (res == null || !(res.Result is ObservableCollection<WorkSpace>))
                                        {
                                            watch.Stop();
                                            return;
                                        }

                                        SetWorkspaces((ObservableCollection<WorkSpace>)res.Result);
                                        watch.Stop();
                                        // A scan that takes over 500 ms is logged as a warning.
                                        // Example: 1234 ms gives Seconds 1 and Milliseconds 234,
                                        // and 234 / 10 = 23, so the text reads 00:00:01.23.
                                        if (watch.Elapsed > new TimeSpan(0, 0, 0, 0, 500))
                                        {
                                            TimeSpan elapsed = watch.Elapsed;
                                            mLogger.CreateLogEntry(ErrorSeverity.Warning, nameof(CreateExternalWorkspaces), $"External Workspace loading took {elapsed.Hours:00}:{elapsed.Minutes:00}:{elapsed.Seconds:00}.{elapsed.Milliseconds / 10:00}", string.Empty);
                                        }
                                    };
            w.RunWorkerAsync();
            AppLauncher.Instance.JobSelector.RemoveLoadingTab(LocaleSelector.GetValue("LoadingDrives"));
        }

        /// <summary>
        /// Only the hardware manager's normal drives are scanned here; CD/DVD drives are not part
        /// of the full scan.
        /// </summary>
        private ObservableCollection<WorkSpace> GetWorkspaces()
        {
            ObservableCollection<WorkSpace> ret = new ObservableCollection<WorkSpace>();
            List<DriveInfo> listd = new List<DriveInfo>();
            try
            {
                // The drives are copied first so that the slow per-drive scan does not enumerate
                // the hardware manager's live collection.
                foreach (DriveInfo dif in m_hardwareManager.NormalDrives)
                {
                    listd.Add(dif);
                }

                foreach (DriveInfo dif in listd)
                {
                    WorkSpace wrk = CreateWorkSpacesFromDrive(dif);
                    if (wrk != null)
                    {
                        ret.Add(wrk);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops the scan, but the workspaces found on earlier drives are
                // still returned.
                mLogger.CreateLogEntry(ErrorSeverity.Error, nameof(GetWorkspaces), e.ToString(), "Error getting jobspace from drive");
            }

            return ret;
        }

        /// <summary>
        /// Replaces all external workspaces. Clear raises a Reset notification, and AddRange then
        /// raises one Add for the whole set.
        /// </summary>
        private void SetWorkspaces(IEnumerable<WorkSpace> wrks)
        {
            try
            {
                lock (((ICollection)mExternalWorkSpaces).SyncRoot)
                {
                    mExternalWorkSpaces.Clear();
                    List<WorkSpace> lst = new List<WorkSpace>();
                    foreach (WorkSpace wrk in wrks)
                    {
                        lst.Add(wrk);
                    }

                    mExternalWorkSpaces.AddRange(lst);
                }
            }
            catch (Exception e)
            {
                mLogger.CreateLogEntry(ErrorSeverity.Error, nameof(SetWorkspaces), e.ToString(), string.Empty);
            }
        }

        private void AddWorkspace(WorkSpace wrk)
        {
            try
            {
                lock (((ICollection)mExternalWorkSpaces).SyncRoot)
                {
                    // The directory is checked again because the drive may have been removed
                    // between the scan on the worker thread and this call on the UI thread.
                    if (Directory.Exists(wrk.Location))
                    {
                        mExternalWorkSpaces.Add(wrk);
                    }
                }
            }
            catch (Exception e)
            {
                mLogger.CreateLogEntry(ErrorSeverity.Error, nameof(AddWorkspace), e.ToString(), string.Empty);
            }
        }

        /// <summary>
        ///     Remove the workspaces from a drive.
        /// </summary>
        /// <param name="info">DriveInfo to remove workspaces.</param>
        public void RemoveWorkSpacesFromDrive(DriveInfo info)
        {
            // Roots are compared in lowercase, so E:\ and e:\ match.
            string root = info.RootDirectory.FullName.ToLowerInvariant();
            lock (((ICollection)mExternalWorkSpaces).SyncRoot)
            {
                for (int i = 0; i < mExternalWorkSpaces.Count; i++)
                {
                    WorkSpace wrk = mExternalWorkSpaces[i];
                    // The workspace's drive is taken from the root of its location path, so every
                    // workspace on the removed drive matches, whichever job folder it came from.
                    DirectoryInfo di = new DirectoryInfo(wrk.Location);
                    if (di.Root.FullName.ToLowerInvariant() == root)
                    {
                        // The workspace is also removed from the helper's general workspace list.
                        AppLauncher.Instance.WorkSpaceHelper.Workspaces.Remove(wrk);
                        mExternalWorkSpaces.RemoveAt(i);
                        // Stepping back keeps the loop on the item that moved into index i after
                        // RemoveAt.
                        --i;
                    }
                }
            }
        }

        /// <summary>
        ///     Create workspace from a drive.
        /// </summary>
        /// <param name="di">DriveInfo to create workspaces from.</param>
        /// <returns>Workspace if possible.</returns>
        private WorkSpace CreateWorkSpacesFromDrive(DriveInfo di)
        {
            // Only removable and fixed drives are scanned; every other drive type returns null.
            if (di.DriveType != DriveType.Removable && di.DriveType != DriveType.Fixed)
            {
                return null;
            }

            // A drive whose root directory cannot be reached returns null.
            if (!Directory.Exists(di.Name))
            {
                return null;
            }

            DelegateGetDrives del = TaldaVo.ConnectLink.Common.Utilities.IsUSBInterface;
            // BeginInvoke followed at once by EndInvoke runs the USB check on a thread-pool thread
            // and waits for its result, so the caller is blocked until it ends.
            IAsyncResult res = del.BeginInvoke(di, null, null);
            // Drives that are not on a USB interface are skipped.
            if (del.EndInvoke(res) == false)
            {
                return null;
            }

            // Drive A is skipped whichever of these three name forms it has.
            if (di.Name.ToUpper() == "A:" || di.Name.ToUpper() == @"A:\" || di.Name.ToUpper() == "A")
            {
                return null;
            }

            DirectoryInfo rootJobDir = di.RootDirectory;
            string root = rootJobDir.FullName;

            // Example: for E:\ the candidates are E:\cs1000\jobs, E:\drarario\jobs, E:\drarario
            // and finally E:\ itself.
            foreach (string jobFolder in PossibleJobFolders)
            {
                string temp = Path.Combine(root, jobFolder);
                if (Directory.Exists(temp))
                {
                    WorkSpace wrk = AppLauncher.Instance.WorkSpaceHelper.GetExternalWorkspace(new DirectoryInfo(temp));
                    if (wrk != null)
                    {
                        // A workspace with no jobs is passed over so that a later candidate can be
                        // tried. The exceptions are a location equal to the root's logs folder or
                        // to the root itself, which are returned even when empty.
                        if (wrk.Location != Path.Combine(root, "logs") && wrk.Jobs.Count == 0 && wrk.Location != rootJobDir.FullName)
                        {
                            continue;
                        }

                        // Per-job load errors are recorded as warnings and workspace-level job
                        // errors as normal-priority actions. The workspace is still returned after
                        // they are recorded.
                        foreach (Job job in wrk.Jobs)
                        {
                            foreach (ReportableError rr in job.LoadErrors)
                            {
                                AppLauncher.Instance.ActionHistory.CreateCustomAction(new ActionItem(ActionType.JobLoadExternalException, ActionPriority.Warning, job, rr, wrk, null));
                            }
                        }

                        foreach (Exception error in wrk.JobErrors)
                        {
                            AppLauncher.Instance.ActionHistory.CreateCustomAction(new ActionItem(ActionType.JobExternalLoadException, ActionPriority.Normal, null, null, wrk, error));
                        }

                        return wrk;
                    }
                }
            }

            // This is reached when no candidate folder exists, or when each existing one gave null
            // or an empty workspace that was passed over.
            return null;
        }

        /// <summary>
        /// Removes the drive from queue.
        /// </summary>
        /// <param name="info">Drive info.</param>
        private void RemoveDriveFromQueue(DriveInfo info)
        {
            // An entry that is being scanned is left in place, and Work removes it when the scan
            // ends. The match is by DriveInfo reference, so info must be the object that was
            // queued. Only the first match is removed, and the break leaves the loop right after
            // the removal.
            lock (((ICollection)mDriveQueue).SyncRoot)
            {
                foreach (QueueDrive drive in mDriveQueue)
                {
                    if (drive.Drive == info && drive.IsProcessing == false)
                    {
                        mDriveQueue.Remove(drive);
                        break;
                    }
                }
            }
        }
        #region Events

        /// <summary>
        /// Handles the Action changed event of the Drives control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs" /> instance containing the event data.</param>
        private void Drives_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Arrivals from either drive collection are only queued for the worker thread; nothing
            // is scanned here. Actions other than Add and Remove are ignored.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                lock (((ICollection)mDriveQueue).SyncRoot)
                {
                    foreach (DriveInfo info in e.NewItems)
                    {
                        mDriveQueue.Add(new QueueDrive { Drive = info });
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // For each removed drive, its pending queue entry is dropped and any workspaces on
                // it are removed at once.
                foreach (DriveInfo info in e.OldItems)
                {
                    RemoveDriveFromQueue(info);
                    RemoveWorkSpacesFromDrive(info);
                }
            }
        }
        #endregion
    }
}

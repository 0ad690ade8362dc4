/*
 * Runs the main launcher window and coordinates the rest of the application from it. The
 * constructor loads system data and culture, builds the UI, detects hardware, drops Transfer
 * workspaces, creates the persistent helper windows and starts the background service. Its public
 * methods create, split and merge jobs by copying segment folders before removing the sources.
 * They also open each job window on its own STA thread and track it in a locked list, and queue
 * update checks through the API client. Most of this code reaches collaborators through the static
 * Instance, so it depends on the constructor having run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ConnectLink.Controls;
using ConnectLink.Hardware;
using ConnectLink.Instruction;
using ConnectLink.Windows;
using TorveZo.Hqx.Service.WebApi.Client;
using TorveZo.Hqx.Service.WebApi.DataModels;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.ActionHistory;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.RecentFileList;
using TaldaVo.ConnectLink.Common.Registration;
using TaldaVo.ConnectLink.Gui.Windows;
using static TaldaVo.ConnectLink.Gui.GuiHelpers;

namespace ConnectLink
{
    /// <summary>
    /// Interaction logic for AppLauncher.xaml
    /// </summary>
    public partial class AppLauncher : Window, IDatabaseSerializable, IWorkspaceLoadProgress
    {
        #region Members & Properties
        /// <summary>
        /// Assigned in the constructor and exposed through Instance, which the methods below use
        /// even from inside this class's own members.
        /// </summary>
        private static AppLauncher _instance;
        public List<Job> DragList { get; set; } = new List<Job>();
        /// <summary>
        /// Every job window currently open, one per job folder. Add paths are not shown here, but
        /// removal and iteration lock on this list itself.
        /// </summary>
        private readonly List<JobWindow> _jobWindows = new List<JobWindow>();
        private readonly HardwareManager _hardwareManager;
        private Exception _windowLaunchingException;
        /// <summary>
        /// Created fresh in OpenJobWindow for each launch and shown only after the launching thread
        /// has been started.
        /// </summary>
        private ProgressSpinner _windowLaunchingProgress;
        private ProgressPopup _loadingJobsProgress;
        public HardwareManager HardwareManager { get { return _hardwareManager; } }
        public Client ApiClient { get { return mApiClient; } }
        private RecentFiles _recentFiles;
        private DispatcherFrame _frame;
        public RegistrationConnection RegConnection { get { return _regConnection; } }

        /// <summary>
        /// Returns a read-only view over the same list, not a copy, so the lock covers only
        /// creating the wrapper.
        /// </summary>
        public ReadOnlyCollection<JobWindow> JobWindows
        {
            get
            {
                lock (_jobWindows)
                {
                    return new ReadOnlyCollection<JobWindow>(_jobWindows);
                }
            }
        }

        public ObservableCollection<RecentJobFile> RecentJobs { get { return this._recentFiles.RecentJobs; } }

        public ActionHistory ActionHistory { get { return _actionHistory; } }
        private RegistrationConnection _regConnection;
        private bool _renamingWorkspace;
        private bool _systemClose;
        private bool _showProgress;
        private bool _tryService;
        private string _lastName;
        private string _searchText;
        public static AppLauncher Instance { get { return _instance; } }
        private TaldaVo.ConnectLink.Common.ActionHistory.ActionHistory _actionHistory = new TaldaVo.ConnectLink.Common.ActionHistory.ActionHistory();
        private string _connectLinkPath = "";
        public string ConnectLinkPath { get { return _connectLinkPath; } }
        private string _firmwareDataPath = "";
        public string FirmwareDataPath { get { return _firmwareDataPath; } }
        private TaldaVo.Common.ClassLogger _logger = new TaldaVo.Common.ClassLogger(TaldaVo.Common.LoggingLibrary.GuiApplication, "AppLauncher");
        public WorkSpaceHelper WorkSpaceHelper { get { return _workSpaceHelper; } }
        public ExternalWorkspaceManager ExternalWorkspaceManager { get { return _externalWorkspaceManager; } }
        public WorkSpace DefaultWorkspace { get { return _defaultWorkspace; } }
        private WorkSpaceHelper _workSpaceHelper;
        private WorkSpace _defaultWorkspace;
        private ExternalWorkspaceManager _externalWorkspaceManager;
        public JobSelector JobSelector { get { return MainContent; } }
        public string SearchText { get { return _searchText; } }
        private string _searchField = String.Empty;
        public string SearchField { get { return _searchField; } }
        /// <summary>
        /// OpenJobWindow resets this and _newTop to 0 and then sets them to the position of the
        /// last other open window it walks past. With windows for jobs A and B open, opening C
        /// leaves them at B's position.
        /// </summary>
        private double _newLeft;
        private double _newTop;
        private WindowState _delayedState;
        private SettingsWindow _settingsWindow;
        private ContactManager _contactsWindow;
        private UpdateInstructionWindow _updateWindow;
        private SquidFirmwareUpdater _squidUpdateWindow;
        private JobGroupManager _jobGroupManager;
        private JobspacePropertiesWindow _jobspaceProperties;
        private JobPropertiesWindow _jobProperties;
        private Stopwatch _stopWatch = new Stopwatch();
        /// <summary>
        /// Update checks run only after IsStarted reports the client as running; otherwise
        /// CheckForUpdate records a warning instead.
        /// </summary>
        private Client mApiClient = new Client("http://localhost:6988/");
        private TaldaVo.ConnectLink.Common.Registration.RegistrationInformation _regInformation = new TaldaVo.ConnectLink.Common.Registration.RegistrationInformation();
        public TaldaVo.ConnectLink.Common.Registration.RegistrationInformation Registration { get { return _regInformation; } set { _regInformation = value; } }
        public bool IsUpdating { get; set; }
        public bool StopTimers { get; set; }
        /// <summary>
        /// Stored in a WPF dependency property, so XAML bindings see changes. This works because
        /// DataContext is set to this window in the constructor.
        /// </summary>
        public string SaveFolder
        {
            get { return (string)GetValue(SaveFolderProperty); }
            set { SetValue(SaveFolderProperty, value); }
        }
        public string ArchiveFolder
        {
            get { return (string)GetValue(ArchiveFolderProperty); }
            set { SetValue(ArchiveFolderProperty, value); }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Startup order matters: system data and culture come first, then the UI, registration,
        /// shared dispatchers, database settings, hardware and paths, then workspace cleanup,
        /// helper windows and the service. Any exception stops the rest and shuts the application
        /// down.
        /// </summary>
        public AppLauncher()
        {
            try
            {
                // Started before any startup work, so the elapsed time covers the whole
                // construction.
                this._stopWatch.Start();
                // Hooked before other component assemblies are touched, so a failed assembly load
                // during the rest of startup is handed to LoadComponentAssembly.
                AppDomain.CurrentDomain.AssemblyResolve += LoadComponentAssembly;

                Assembly thisApp = Assembly.GetExecutingAssembly();
                Version version = thisApp.GetName().Version;
                String appName = String.Format("{0} - {1}", thisApp.GetName().Name, version);

                // Loaded first because the culture, codec, locale and serial number used later in
                // this constructor are all read from SystemData.
                Utilities.LoadSystemData();
                if (!String.IsNullOrEmpty(Utilities.SystemData.Preferences.SelectedLocaleUnits))
                {
                    try
                    {
                        // An unknown culture name makes GetCultureInfo throw. The catch then
                        // clears the saved value, so later starts skip this step instead of
                        // failing again.
                        Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(Utilities.SystemData.Preferences.SelectedLocaleUnits);
                    }
                    catch
                    {
                        Utilities.SystemData.Preferences.SelectedLocaleUnits = String.Empty;
                    }
                }
                _logger.CreateLogEntry(TaldaVo.Common.ErrorSeverity.Informational, "AppLauncher", "AppLauncher()");
                _logger.CreateLogEntry(TaldaVo.Common.ErrorSeverity.Informational, "AppLauncher", appName);

                // Set before the rest of startup because the Transfer-workspace loop below goes
                // through Instance to reach ActionHistory, WorkSpaceHelper and JobSelector.
                _instance = this;
                this.DataContext = this; // This is vey important to initialize the load  each time we reinitilize the app.

                // Size, position and state are fixed before InitializeComponent, so each start
                // opens a normal 800 by 550 window at 50,50.
                this.Height = 550;
                this.Width = 800;
                Top = 50;
                Left = 50;
                this.WindowState = WindowState.Normal;
                this.InitializeComponent();
                // Registration is read from its file only after the UI exists; CheckForUpdate
                // later takes the contact email and password from this object.
                this._regInformation = TaldaVo.ConnectLink.Common.Registration.RegistrationInformation.Deserialize(TaldaVo.ConnectLink.Common.Utilities.RegistrationFullPath);
                //Begin the initialization process
                MainContent.Loaded += mainContent_Loaded;

                this.Dispatcher.Thread.Name = "Applauncher Thread";
                // Shared so that workspace and history code running on other threads has the main
                // window's dispatcher to marshal back to.
                WorkSpace.MainDispatcher = this.Dispatcher;
                ActionHistory.MainDispatcher = this.Dispatcher;

                // Passes this window, as an IDatabaseSerializable, to the database connection as
                // its application settings object.
                SqliteDatabaseConnection.Instance.SetApplicationSettings(this);
                Title = "HQ";
                AllowDrop = true;
                _hardwareManager = HardwareManager.Instance;
                // Drives, audio inputs and video capture devices are detected once at startup
                // through the shared HardwareManager.
                _hardwareManager.DetectDrives();
                _hardwareManager.DetectAudioInputDevices();
                _hardwareManager.DetectVideoCaptureDevices();

                ConfigureConnectLinkPaths();
                // Every Transfer workspace is removed on each start. If it is the selected one,
                // the first Default workspace takes its place; with no Default workspace, indexing
                // [0] throws and ends in the generic startup catch.
                foreach (var ws in WorkSpace.FindWorkSpacesOfType(WorkspaceType.Transfer))
                {
                    // If we are removing a Transfer Workspace, choose another new Workspace
                    if (WorkSpaceHelper.SelectedWorkSpace == ws)
                    {
                        WorkSpaceHelper.SelectedWorkSpace = WorkSpace.FindWorkSpacesOfType(WorkspaceType.Default)[0];
                    }
                    // The on-disk reference is removed before the workspace itself, and then the
                    // history, the workspace list and the recycled and import views are updated
                    // for each removal.
                    WorkSpace.RemoveWorkSpaceReference(new DirectoryInfo(ws.Location));
                    ws.RemoveWorkspace();
                    Instance.ActionHistory.CreateRemoveJobSpace(ws);
                    Instance.WorkSpaceHelper.Workspaces.Remove(ws);
                    Instance.JobSelector.RefreshRecycledItems();
                    Instance.JobSelector.RefreshImportItems();
                }
                ClearTempDirectory();

                // These windows are created once here and kept in fields, rather than being built
                // each time they are shown.
                _settingsWindow = new SettingsWindow();
                _contactsWindow = new ContactManager();
                _jobGroupManager = new JobGroupManager();
                _jobspaceProperties = new JobspacePropertiesWindow();
                _jobProperties = new JobPropertiesWindow();

                //Configure both form persistant windows that were not setup through the xml
                _squidUpdateWindow = new SquidFirmwareUpdater(FirmwareDataPath, false);


                // Video encoder settings are applied from the saved capture codec, with the MPEG-2
                // encoder switched off.
                Utilities.AddHQToFfdshowWhitelist();
                Utilities.SelectFfdshowEncoderCodec(Utilities.SystemData.CaptureSettings.Codec);
                Utilities.EnableFfdshowMpeg2Encoder(false);

                // Configure Developer Tools
                FileMenu.menu_videoConfigWizard.Visibility =  Utilities.IsAllowedDeveloperFeatures() ? Visibility.Visible : Visibility.Collapsed;
                // The separator always takes the same visibility as the developer menu item, so it
                // never appears on its own.
                FileMenu.sep_devMode.Visibility = FileMenu.menu_videoConfigWizard.Visibility;

                // Static system events hold these handlers for the rest of the process, so power
                // mode changes and session endings reach this window.
                Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
                Microsoft.Win32.SystemEvents.SessionEnding += SystemEvents_SessionEnding;
                LocaleSelector.Instance.SetLocaleByFullName(Utilities.SystemData.Preferences.SelectedLocale);
                // Registers this machine's product entry, using the serial number, machine name
                // and running assembly version.
                Registration.AddEquipmentToProducts(Utilities.HqProductModel, Utilities.SystemData.SerialNumber.Serial, System.Environment.MachineName, version.ToString());
                SetupHqxService();
            }
            catch (TaldaVo.ConnectLink.Common.Database.DatabaseVersionException dbV)
            {
                var diag = TaldaVo.ConnectLink.Gui.Windows.Alert.ShowMessage(null, "Error", LocaleSelector.Instance.Strings["DatabaseVersionError"], "SLO.CheckForUpdates", "VisitWebsite");
                if (diag == 0)
                {
                    this.CheckForUpdate(null);
                }
                else
                {
                    System.Diagnostics.Process.Start(Utilities.GetApplicationSupportUrl());
                }
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                // Any other startup failure is logged with its innermost exception and shown to
                // the user. Button 0 opens the support page before shutdown.
                string msg = string.Format("Error Starting: {0}\r\n", ex.GetBaseException());

                _logger.CreateLogEntry(ex.GetBaseException(), "AppLauncher", "Error Starting", msg);

                var diag = TaldaVo.ConnectLink.Gui.Windows.Alert.ShowMessage(null, "Error", LocaleSelector.Instance.Strings["AppStartError"] + ex.GetBaseException(), "VisitWebsite", "Close");

                if (diag == 0)
                {
                    System.Diagnostics.Process.Start(Utilities.GetApplicationSupportUrl());
                }

                Application.Current.Shutdown();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Stops the job list's load timer, then chooses the selected workspace or the default one.
        /// It saves a generically titled job and opens it.
        /// </summary>
        public void CreateNewJob()
        {
            JobSelector.StopLoadTimer();

            var ws = GetWorkspace();

            // If no workspaces are available, default to the internal workspace
            if (ws == null)
            {
                // With no workspace selected, the default workspace is used only if it exists and
                // is neither missing nor read-only; otherwise no job is created.
                if (_defaultWorkspace == null || (_defaultWorkspace.Status == WorkspaceStatus.Offline || _defaultWorkspace.Status == WorkspaceStatus.ReadOnly))
                {
                    return; // No default work space available
                }
                else
                {
                    ws = _defaultWorkspace;
                }

            }

            // The job is saved before its window is opened. The history entry is recorded only if
            // OpenJobWindow returns without throwing, and its exceptions are shown as an alert.
            DatabaseJob job = CreateJobFromPath(ws, LocaleSelector.Instance.Strings["GenericJobTitle"], true);
            job.Save();

            try
            {
                AppLauncher.Instance.OpenJobWindow(job);
                AppLauncher.Instance.ActionHistory.CreateNewJob(job, job.WorkSpace);
            }
            catch (Exception e)
            {
                Alert.ShowMessage(Window.GetWindow(this), "Error", e.Message);
            }
        }

        /// <summary>
        /// Splits segments into new jobs in the current workspace. With makeSingleJob false, each
        /// segment gets its own job titled by the segment (or by jobName); with true, all segments
        /// go into one job. Example: three segments with makeSingleJob false give three new jobs,
        /// and with true they give one job holding all three.
        /// </summary>
        public void CreateJobFromSession(List<Segment> sessions, bool makeSingleJob = false, string jobName = null)
        {
            if (sessions.Count < 1)
                return;
            var jobList = new ObservableCollection<Job>();
            var ws = GetWorkspace();

            if (ws == null)
                return;
            DatabaseJob newJob = null;
            // Every segment is looked up in the job of the first session. It is fully loaded and
            // its segments fixed before the ItemId lookup; a segment not found there ends the
            // split with an alert.
            Job oldSourceJob = sessions[0].Job;
            if (!oldSourceJob.FullyLoaded)
                oldSourceJob.LoadForDisplay();

            oldSourceJob.FixSegments();
            List<DirectoryList> list = new List<DirectoryList>();
            List<Segment> removeSegments = new List<Segment>();

            foreach (var session in sessions)
            {
                var s =
                    oldSourceJob.Segments.FirstOrDefault(
                        x => x.ItemId == session.ItemId);

                if (s == null)
                {
                    Alert.ShowMessage(this, "UnableToSplit", "ProblemMovingSegments");
                    return;
                }
                if (newJob == null || !makeSingleJob)
                {
                    newJob = string.IsNullOrEmpty(jobName)?
                        CreateJobFromPath(ws, s.SegmentTitle, false): CreateJobFromPath(ws, jobName, false);
                    // A newly created job starts with one segment, which is removed so that only
                    // the moved segments remain in it.
                    newJob.RemoveSegment(newJob.Segments[0]);
                }
                string source = s.Path;
                // CreateSegment returns the destination folder for the copied segment; the folder
                // is created and the job saved before any data is copied.
                string dest = newJob.CreateSegment(s);

                DirectoryEx.CreateDirectory(dest);
                newJob.Save();

                jobList.Add(newJob);

                DirectoryList value = new DirectoryList()
                {
                    source = source,
                    dest = dest
                };
                list.Add(value);
                removeSegments.Add(s);
            }

            // All segment folders are copied in one batch. If the copy fails, an alert is shown
            // and the original segments are left in place.
            if (!CopyDirectory.Copy(list, true, LocaleSelector.GetValue("SplittingJob"), this))
            {
               Alert.ShowMessage(this, "UnableToSplit", "ProblemMovingSegments");
                return;
            }
            // Originals are removed only after the whole copy succeeded, each from its own job. A
            // failure, such as a file in use, is logged and the loop moves on to the next segment.
            foreach (var segment in removeSegments)
            {
                try
                {
                    var j = segment.Job;
                    j.RemoveSegment(segment);
                    j.Save();
                }
                catch (Exception ex)
                {
                    _logger.CreateLogEntry(ex, "CreateJobFromSession", "Error removing original segment, potentially a file in use", "");
                }
            }

            if (jobList.Count > 0)
            {
                Instance.ActionHistory.CreateSplitJobs(jobList, oldSourceJob);
            }
        }

        /// <summary>
        /// Merges every other job into selectedJob. Each segment gets a new destination segment,
        /// the folders are copied in one batch, and then the source jobs and folders are deleted.
        /// Jobs are matched by folder path, so the selected job, if present in jobs, is skipped.
        /// </summary>
        public void JoinJobs(List<Job> jobs, Job selectedJob)
        {
            List<DirectoryList> sLists = new List<DirectoryList>();

            if (!selectedJob.FullyLoaded)
                selectedJob.LoadForDisplay();

            // Walks the list backwards, which sets the order in which segments are appended to
            // selectedJob.
            for (int i = jobs.Count - 1; i > -1; i--)
            {
                jobs[i].FixSegments();
                if (jobs[i].AbsoluteFolderPath == selectedJob.AbsoluteFolderPath)
                {
                    continue;
                }
                if (!jobs[i].FullyLoaded)
                {
                    jobs[i].LoadForDisplay();
                }
                foreach (Segment t in jobs[i].Segments)
                {
                    string src = t.Path;
                    string dst = selectedJob.CreateSegment(t);

                    DirectoryEx.CreateDirectory(dst);

                    // A destination segment and folder are created even when the source folder is
                    // missing; only existing source folders are queued for copying.
                    if (Directory.Exists(src))
                    {
                        DirectoryList sList = new DirectoryList()
                        {
                            source = src,
                            dest = dst
                        };

                        sLists.Add(sList);
                    }
                }
            }

            if (!CopyDirectory.Copy(sLists, true, LocaleSelector.GetValue("MergingJobs"), this))
            {
                Alert.ShowMessage( this, "UnableToMerge", "ProblemMovingSegments");
                return;
            }

            // Source job records and folders are removed only after every copy succeeds. A locked
            // file is logged and skipped, so leftover folders can remain.
            for (int i = jobs.Count - 1; i > -1; i--)
            {
                try
                {
                    if (jobs[i].AbsoluteFolderPath == selectedJob.AbsoluteFolderPath)
                    {
                        continue;
                    }
                    jobs[i].Delete();
                    Directory.Delete(jobs[i].AbsoluteFolderPath, true);
                }
                catch (Exception ex)
                {
                    _logger.CreateLogEntry(ex, "JoinJobs", "Error removing original segment, potentially a file in use", "");
                }
            }
            // The merged suffix is appended only once. A job named "Interview" gets it after the
            // first merge and keeps the same name after later merges.
            if (!selectedJob.JobName.Contains(LocaleSelector.GetValue("MergedText")))
            {
                selectedJob.JobName += LocaleSelector.GetValue("MergedText");
            }
            selectedJob.Save();
            AppLauncher.Instance.ActionHistory.CreateMergeJobs(selectedJob, jobs);
        }

        /// <summary>
        /// Open a new JobWindow and start the loading of the Job in a separate thread. 
        /// This function is never to startup multiple windows. (This function should be called by the mainDispatcher)
        /// </summary>
        /// <param name="job"></param>
        public void OpenJobWindow(Job job)
        {
            //Safty Checks
            if (!Dispatcher.CheckAccess())
            {
                throw new Exception(LocaleSelector.GetValue("JobOpenThreadError"));
            }

            if (job == null)
            {
                throw new Exception(LocaleSelector.GetValue("InvalidJobError"));
            }

            // The load timer is stopped before opening, as CreateNewJob also does.
            JobSelector.StopLoadTimer();
            this._newLeft = 0;
            this._newTop = 0;
            //Make sure the window is not already opened.  (also calculate where to place the new window)
            lock (((ICollection)JobWindows).SyncRoot)
            {
                foreach (JobWindow win in JobWindows)
                {
                    if (win == null || win.Job == null)
                        continue;
                    if (win.Job.AbsoluteFolderPath != job.AbsoluteFolderPath)
                    {
                        _newLeft = win.WindowLeft();
                        _newTop = win.WindowTop();
                        continue;
                    }
                    var w = win; // avoid access to modified closure error
                    win.Dispatcher.BeginInvoke(new Action(() => w.Activate()));
                    return;
                }

            }

            //Safetey checks
            if (job.IsCurrentlyLoaded)
            {
                throw new Exception(LocaleSelector.GetValue("MissingWindowError"));
            }
            // Prevent the opening of more then 3 jobs because of system limitations.
            if (JobWindows.Count >= 3)
            {
                throw new Exception(LocaleSelector.GetValue("TooManyOpenError"));
            }

            // A job with no segments cannot be opened and throws before any repair, flag changes
            // or thread start.
            if (job.Segments.Count == 0)
                throw new Exception(LocaleSelector.GetValue("NoSegmentError"));

            // Add the job to the recent job list if exist etc
            _recentFiles.AddJobToList(job);
            // Repair runs only for jobs flagged for repair or sync that are also writable and
            // marked NeedsRepairAfter. Any error is logged and the window still opens.
            if ((job.NeedsRepair || job.NeedsSync))
            {
                if (job.HasWriteAccess && job.NeedsRepairAfter)
                {
                    try
                    {
                        var files = Instance.JobSelector.GetRecoveryFiles(job.AbsoluteFolderPath);
                        var damagedFiles = files as TaldaVo.ConnectLink.Common.Video.Mp4Recovery.RepairFile[] ?? files.ToArray();
                        if (damagedFiles.Any())
                        {
                            if (!Instance.JobSelector.RepairDamagedVideos(damagedFiles.ToList()))
                            {
                                Instance.ActionHistory.CreateRepairFailed(job, job.WorkSpace);
                            }

                            // The status files of each damaged file are handled even if repair
                            // failed: recstat and syncstat are renamed with a leading underscore,
                            // and repairstat is deleted.
                            foreach (var df in damagedFiles)
                            {
                                var stat = Path.Combine(df.StatLocation, "recstat");
                                var sync = Path.Combine(df.StatLocation, "syncstat");
                                var repairStat = Path.Combine(df.StatLocation, "repairstat");

                                if (File.Exists(stat))
                                {
                                    File.Move(stat, Path.Combine(df.StatLocation, "_recstat"));
                                }
                                if (File.Exists(sync))
                                {
                                    File.Move(sync, Path.Combine(df.StatLocation, "_syncstat"));
                                }
                                if (File.Exists(repairStat))
                                {
                                    File.Delete(repairStat);
                                }
                            }
                            
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.CreateLogEntry(ex, "OpenJobWindow", "Repair", "Repair process returned an error");
                    }
                }
            }


            _windowLaunchingProgress = new ProgressSpinner(this) { Title = "Loading Job", DialogMessage = "Loading Job" };

            //make sure the job does not get selected for removal
            job.IsCurrentlyLoaded = true;

            job.IsNew = false; //Make sure we dont allow the user to delete an opened job
            job.HasOpened = true; //Let the system know not to treat the job as new any longer

            // Setting HasOpened and IsNew first lets the workspace's unopened count reflect this
            // job.
            JobSelector.RefreshWorkspaceUnopenedCount(job.WorkSpace);

            // Each job window gets its own STA thread, which WPF windows need. The current culture
            // is copied because a new thread does not take it from its creator. The thread is a
            // background thread, so it does not keep the process alive.
            Thread t = new Thread(new ParameterizedThreadStart(LaunchJobWindow)) { CurrentCulture = CultureInfo.CurrentCulture };
            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Name = "JobWindowThread";
            t.Start(job);

            _windowLaunchingProgress.ShowProgressMessage();
        }

        /// <summary>
        /// Must be called on the launcher's dispatcher; the activation itself is queued onto the
        /// job window's own dispatcher.
        /// </summary>
        public void ActivateJobWindow(JobWindow win)
        {
            // safety chesks
            if (!Dispatcher.CheckAccess())
            {
                throw new Exception(LocaleSelector.GetValue("JobOpenThreadError"));
            }

            win.Dispatcher.BeginInvoke(new Action(() => win.Activate()));
        }

        /// <summary>
        /// Calls from other threads are re-queued onto the launcher's dispatcher. A window not in
        /// the list is ignored, so a repeated call does nothing.
        /// </summary>
        public void RemoveJobWindow(JobWindow jobWindow)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => RemoveJobWindow(jobWindow)));
                return;
            }

            lock (_jobWindows)
            {
                if (_jobWindows.Contains(jobWindow))
                {
                    _jobWindows.Remove(jobWindow);
                    var thread = jobWindow.Dispatcher.Thread;
                    // Shuts down the window's dispatcher, waits up to one second for its thread to
                    // end and otherwise aborts it, then forces a collection.
                    jobWindow.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
                    if (!thread.Join(1000))
                        thread.Abort();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
        }

        /// <summary>
        /// Closes windows from last to first, activating each before asking it to close. The first
        /// refusal returns false and leaves the remaining windows open. Example: with three
        /// windows, a refusal from the second one tried leaves one closed and two open.
        /// </summary>
        public bool CloseAllJobWindows()
        {
            lock (_jobWindows)
            {
                for (int i = _jobWindows.Count - 1; i > -1; i--)
                {
                    JobWindow win = _jobWindows[i];
                    if (win != null)
                    {
                        win.Dispatcher.BeginInvoke(new Action(() => win.Activate()));
                    }
                    if (!win.CloseJobWindow())
                    { return false; }
                }
                return true;
            }
        }

        /// <summary>
        /// Iterates the read-only view of the job window list and asks each window to save.
        /// </summary>
        public void SaveAllJobWindows()
        {
            foreach(JobWindow jobWindow in Instance.JobWindows)
            {
               jobWindow.SaveWindow();
            }
        }

        /// <summary>
        /// Only the first window whose job folder matches is asked to close. It returns false only
        /// when that window refuses. An exception is logged and counted as closed, and no match
        /// also returns true.
        /// </summary>
        public bool CloseJobWindow(Job j)
        {
            lock (_jobWindows)
            {
                //Attemt to find the specified job
                foreach (var win in _jobWindows.Where(win => win.Job.AbsoluteFolderPath == j.AbsoluteFolderPath))
                {
                    //we found it -- call close method on the job window
                    try
                    {
                        if (!win.CloseJobWindow())
                        {
                            return false; //allow the user to cancel
                        }
                    }
                    catch(Exception e)
                    {
                        _logger.CreateLogEntry(e, "CloseJobWindow");
                    }
                    return true;
                }
            }
            //This should never happen.
            return true;
        }

        /// <summary>
        /// Starts the notifications app, then registers the main product when none is given. For
        /// the main product it queues an update task on the service client; other products open the
        /// update window directly.
        /// </summary>
        public void CheckForUpdate(TaldaVo.ConnectLink.Common.Products.Product p, bool manual = false)
        {
            TaldaVo.ConnectLink.Common.Utilities.StartGuiApp("TorveZo.Hqx.Notifications", false);

            if (p == null)
            {
                p = Registration.AddEquipmentToProducts(Utilities.HqProductModel, Utilities.SystemData.SerialNumber.Serial, System.Environment.MachineName, Assembly.GetExecutingAssembly().GetName().Version.ToString());
            }
            // Needs both an internet connection and a started client. If the client is not
            // started, the warning names the service even when the internet is also down.
            if (Utilities.CheckInternetConnection.IsConnectedToInternet() && mApiClient.IsStarted)
            {
                if (p.ProductType.Model.ToLowerInvariant() == Utilities.HqProductModel)
                {
                    // The task carries the update address, language, locale, running version,
                    // development settings, serial number, product model and the registration
                    // contact's credentials.
                    var task = new UpdateCheckTask()
                    {
                        StartData = new UpdateCheckTaskStartData()
                        {
                            SourceUrl = Utilities.SoftwareUpdaterDefaultAddress,
                            Language = LocaleSelector.Instance.Locale.Language,
                            Locale = Utilities.SystemData.Preferences.SelectedLocale,
                            Version = Assembly.GetEntryAssembly().GetName().Version.ToString(),
                            Devmode = Utilities.IsAllowedDevelopmentBuilds().ToString(),
                            Devrole = Utilities.GetDevelopmentBuildDeveloperRole(),
                            Sn = Utilities.SystemData.SerialNumber.Serial,
                            Product = p.ProductType.Model.ToLowerInvariant(),
                            User = _regInformation.Contact.EmailAddress,
                            Password = _regInformation.Password
                        },
                    };
                    if (manual)
                    {
                        // Marks user-triggered checks so the task can be told apart from automatic
                        // ones.
                        task.Properties["ManualCheck"] = true;
                    }
                    mApiClient.AddTask(task);
                    return;
                }
                else
                {
                    ShowUpdateWindow(p);
                }
            }
            else
            {
                Instance.ActionHistory.CreateWarning(!mApiClient.IsStarted ? LocaleSelector.GetValue("Service_NotConnected") : LocaleSelector.GetValue("Internet_NotConnected"));
            }
        }
        #endregion
    }
}

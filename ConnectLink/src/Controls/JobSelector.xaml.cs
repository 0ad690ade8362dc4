/*
 * Hosts the job browser: a tree of job tabs (workspaces, recycling, devices, products), an action
 * history list, and handlers that react when a history entry is performed. The constructor loads
 * stored settings, collapses the details and log rows when their stored height is below the
 * minimum, and wires the history list; the Loaded handler starts hardware detection, subscribes to
 * device and workspace collections and builds the tab list. Performed actions are sent by type to
 * handlers that either select a tab, launch a downloaded file or URL, or start an update. Job
 * items to highlight are queued in _preSelectedJobs; they are selected at once only when the
 * target tab is already showing.
 */
using ConnectLink.Controls;
using ConnectLink.Hardware;
using ConnectLink.Toolbars;
using ConnectLink.Windows;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.ActionHistory;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.JobTabs;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Products;
using static TaldaVo.ConnectLink.Common.Utilities;
using TaldaVo.ConnectLink.Gui.Windows;
using TaldaVo.DeviceCommunications;
using TaldaVo.Squid;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using Binding = System.Windows.Data.Binding;
using Timer = System.Timers.Timer;

namespace ConnectLink.Controls
{
    /// <summary>
    /// Interaction logic for JobSelector.xaml
    /// </summary>
    public partial class JobSelector : IDatabaseSerializable
    {
        #region Fields

        #region Tabs

        /// <summary>
        /// Shared log for every handler here; failures in settings loading, process launching and
        /// device selection are recorded as Critical rather than thrown.
        /// </summary>
        private readonly TaldaVo.Common.ClassLogger _logger = new TaldaVo.Common.ClassLogger(TaldaVo.Common.LoggingLibrary.SyviVex, "JobSelector");
        private ObservableCollection<JobTabView> _itemList = new ObservableCollection<JobTabView>();
        private readonly ObservableCollection<Job> _recycledItems = new ObservableCollection<Job>();
        /// <summary>
        /// List view whose Items and SelectedItem are read after SelectJob to find the row to
        /// scroll to.
        /// </summary>
        private JobListView _loadedListView;
        private ObservableCollection<Job> _searchResults = new ObservableCollection<Job>();
        /// <summary>
        /// Items waiting to be highlighted; they are kept when a tab switch is pending and cleared
        /// once SelectJob has been run for them.
        /// </summary>
        private ObservableCollection<DatabaseItem> _preSelectedJobs = new ObservableCollection<DatabaseItem>();
        private ObservableCollection<Job> _selectedJobs = new ObservableCollection<Job>();
        private ObservableCollection<JobGroup> _jobGroups = new ObservableCollection<JobGroup>();

        #endregion Tabs

        #region Events

        /// <summary>
        /// Elapsed fires on a thread-pool thread 750 ms after Start; the handler stops the timer
        /// first so each start gives a single rename.
        /// </summary>
        private Timer _renameTimer = new Timer();
        private ListViewItem _renameItem;
        private ToolBar _appToolbar;
        private ToolBar _recycleToolbar;
        private ToolBar _importToolbar;
        private ToolBar _equipmentToolbar;
        private ToolBar _hqToolbar;
        private ToolBar _backupToolbar;
        private TextBox _renameBox;
        private List<Job> _copySource = new List<Job>();
        private ActionType _copyType = ActionType.Copy;
        private List<CdDvdDrive> _hookedDvdDrives;
        /// <summary>
        /// Created disabled in JobSelector_Loaded with a 2 second interval; its callback stops it,
        /// so each start runs the callback once.
        /// </summary>
        private DispatcherTimer _loadTimer;
        /// <summary>
        /// Device that the delayed load callback acts on; while it is null the callback does
        /// nothing.
        /// </summary>
        private Squid _squidToLoad;
        private bool _selfChanged;
        private bool _isImporting;
        private bool _loadingTabVisible;
        /// <summary>
        /// Row heights kept by the constructor; they are not used elsewhere in this file.
        /// </summary>
        private GridLength _tempDetailsRowHeight;
        private GridLength _tempLogRowHeight;
        private ProgressPopup _flagJobsProgress;
        private ProgressPopup _repairJobsProgress;

        /// <summary>
        /// Brings an already-running process's main window to the front instead of launching a
        /// second copy of it.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        #endregion Events

        #endregion Fields

        #region Constructors

        public JobSelector()
        {
            // In the designer, settings, hardware and the application instance are not touched;
            // the control renders with its XAML defaults.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            // ReSharper disable once UseObjectOrCollectionInitializer
            if (Utilities.SystemData != null)
                _jobGroups = Utilities.SystemData.JobGroups.List;

            // Setting DataContext to itself lets the XAML bind straight to JobGroups, ItemList,
            // SelectedTab and the other properties below.
            DataContext = this;

            InitializeComponent();
            _renameTimer.Elapsed += OnTimedEvent;
            _renameTimer.Interval = 750;

            _appToolbar = new AppToolbar();
            _recycleToolbar = new RecycleToolbar();
            _importToolbar = new ImportToolbar();
            _equipmentToolbar = new EquipmentToolbar();
            _hqToolbar = new HQToolbar();
            _backupToolbar = new BackupToolbar();

            try
            {
                // Passes this control as the settings target; if loading fails the error is logged
                // and construction continues with the XAML row sizes.
                SqliteDatabaseConnection.Instance.SetApplicationSettings(this);
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(TaldaVo.Common.ErrorSeverity.Critical, "JobSelector Constructor",
                    ex.Message, "There was an error opening the application settings file");
            }

            // A stored height below the minimum means the row was collapsed, e.g. height 10 with
            // MinHeight 50 keeps 50, drops MinHeight to 0 and shows a 30 pixel strip; MinHeight is
            // cleared first because otherwise layout would keep the row at 50.
            if (Detailsrow.Height.Value < Detailsrow.MinHeight)
            {
                _tempDetailsRowHeight = new GridLength(Detailsrow.MinHeight);
                Detailsrow.MinHeight = 0;
                Detailsrow.Height = new GridLength(30);
                GsRight.Visibility = Visibility.Collapsed;
            }

            if (Logrow.Height.Value < Logrow.MinHeight)
            {
                _tempLogRowHeight = new GridLength(Logrow.MinHeight);
                Logrow.MinHeight = 0;
                Logrow.Height = new GridLength(30);
                GsLeft.Visibility = Visibility.Collapsed;
            }

            // Both saved heights are set to the rows' current heights here, so a collapsed row
            // records 30.
            _tempDetailsRowHeight = Detailsrow.Height;
            _tempLogRowHeight = Logrow.Height;

            if (AppLauncher.Instance != null)
            {
                // The history list shows the shared history collection, and this control handles
                // every entry that is performed from it.
                LvHistory.ItemsSource = AppLauncher.Instance.ActionHistory.History;
                AppLauncher.Instance.ActionHistory.ActionPerformed += ActionHistory_ActionPerformed;
            }

            // A class handler fires for every TreeViewItem in the application, not only those in
            // this control.
            EventManager.RegisterClassHandler(typeof(TreeViewItem), MouseDownEvent, new MouseButtonEventHandler(OnPreviewMouseRightButtonDown), false);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Shares the SystemData group list when SystemData was available at construction;
        /// otherwise it is the empty collection created with the field.
        /// </summary>
        public ObservableCollection<JobGroup> JobGroups => _jobGroups;

        public ObservableCollection<JobTabView> ItemList
        {
            get => _itemList;
            set => _itemList = value;
        }

        public ObservableCollection<Job> SelectedJobs => _selectedJobs;

        public ObservableCollection<Job> RecycledItems => _recycledItems;

        public ObservableCollection<Job> SearchResults => _searchResults;

        public JobListView LoadedListView => _loadedListView;

        /// <summary>
        /// SelectedTab, SelectedJob and SelectedJobsCount are backed by dependency properties, so
        /// bindings and property callbacks see every change.
        /// </summary>
        public JobTabView SelectedTab
        {
            get => (JobTabView)GetValue(SelectedTabProperty);
            set => SetValue(SelectedTabProperty, value);
        }

        public Job SelectedJob
        {
            get => (Job)GetValue(SelectedJobProperty);
            set => SetValue(SelectedJobProperty, value);
        }

        public int SelectedJobsCount
        {
            get => (int)GetValue(SelectedJobsCountProperty);
            set => SetValue(SelectedJobsCountProperty, value);
        }

        #endregion Properties

        #region Methods

        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            _renameTimer.Stop();
            RenameJob();
        }

        /// <summary>
        /// A right press selects the item under the mouse and marks the event handled; because the
        /// class handler ignores handled events, ancestor TreeViewItems do not also select
        /// themselves as the event bubbles.
        /// </summary>
        public static void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var node = sender as TreeViewItem;
            if (e.RightButton == MouseButtonState.Pressed)
            {
                if (node != null)
                {
                    node.IsSelected = true;
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// A click on a history entry performs it; only actionable entries raise ActionPerformed.
        /// </summary>
        private void LvHistory_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // ContainerFromElement maps the clicked visual up to its ListViewItem; a click on
            // empty space yields null and nothing is performed.
            var item = ItemsControl.ContainerFromElement(LvHistory, (DependencyObject)e.OriginalSource) as ListViewItem;
            (item?.Content as ActionItem)?.PerformAction();
        }

        private void ActionHistory_ActionPerformed(object sender, ActionItem e)
        {
            // Action types not listed below are ignored.
            switch (e.LogType)
            {
                // Job-related actions, including recordings and uploads, all navigate to the
                // workspace tab and highlight the jobs they name.
                case ActionType.Navigation:
                case ActionType.Timeline:
                case ActionType.Open:
                case ActionType.Copy:
                case ActionType.Move:
                case ActionType.AddNote:
                case ActionType.AddTag:
                case ActionType.AddTemplate:
                case ActionType.CreateJob:
                case ActionType.Rename:
                case ActionType.LoadAction:
                case ActionType.Downloaded:
                case ActionType.SendToHq:
                case ActionType.ManualRecord:
                case ActionType.TimerRecord:
                case ActionType.MotionRecord:
                case ActionType.HighlightRecord:
                case ActionType.AutoRecord:
                case ActionType.PhotoJob:
                    HandleJobNavigation(e);
                    break;

                case ActionType.SearchResults:
                case ActionType.SearchAction:
                case ActionType.LandmarkResults:
                case ActionType.Edit:
                    HandleJobSpace(e);
                    break;

                case ActionType.Recycle:
                    HandleJobRecycle(e);
                    break;

                case ActionType.DeleteJob:
                case ActionType.DeleteFile:
                    HandleDelete(e);
                    break;

                case ActionType.Register:
                case ActionType.ArchiveRegister:
                case ActionType.ServiceEvent:
                case ActionType.AssemblyEvent:
                case ActionType.AcceptArchive:
                    HandleProduct(e);
                    break;

                case ActionType.ExceptionReport:
                    HandleErrorReport(e);
                    break;

                case ActionType.FileDownload:
                case ActionType.BackupCompleted:
                    HandleFileDownload(e);
                    break;

                case ActionType.UrlNavigation:
                    HandleUrlNavigation(e);
                    break;

                case ActionType.YouTube:
                    HandleYouTube(e);
                    break;

                // An available HQ download is not navigated to; it starts the application update.
                case ActionType.AvailableHQDownload:
                    AppUpdater.Update();
                    break;
            }
        }

        private void HandleErrorReport(ActionItem action)
        {
            // Only entries whose target is an Exception open the report window; the entry's Source
            // is passed as text when it is a string.
            if (action.Target is Exception ex)
            {
                ExceptionReporter.ShowExceptionReportWindow(Window.GetWindow(this), ex, action.Source as string);
            }
        }

        private void HandleFileDownload(ActionItem action)
        {
            // Only finished file-download tasks are handled; any other task type or action object
            // is ignored.
            if (!(action.ActionObject is TorveZo.Hqx.Service.WebApi.Client.ClientTask)) return;
            var task = (TorveZo.Hqx.Service.WebApi.Client.ClientTask)action.ActionObject;
            if (!(task.Task is TorveZo.Hqx.Service.WebApi.DataModels.FileDownloadTask)) return;

            try
            {
                FileInfo fi = null;
                // OutputData is cast directly, so a download task is expected to carry
                // file-download output with the saved path.
                var filePath = ((TorveZo.Hqx.Service.WebApi.DataModels.FileDownloadTaskOutputData)task.Task.OutputData).FilePath;

                if (!string.IsNullOrEmpty(filePath))
                    fi = new FileInfo(filePath);

                // A task carrying an "UpdateInfo" property is an installer; its value is read as
                // JSON and its Command decides how the file is launched.
                if (task.GetProperty("UpdateInfo") is { } updateProperty)
                {
                    var updateInfo =
                        Newtonsoft.Json.JsonConvert
                            .DeserializeObject<TorveZo.Hqx.Service.WebApi.DataModels.UpdateInfo>(
                                updateProperty.ToString());
                    if (updateInfo != null && !string.IsNullOrEmpty(updateInfo.Command))
                    {
                        string command, commandName, commandLine;
                        // "msiexec" runs msiexec with the file path inserted into CommandLine as
                        // {0}; "unzip" launches nothing; any other command runs the downloaded
                        // file itself, e.g. C:\Dl\Setup.exe gives the process name "Setup".
                        switch (updateInfo.Command.ToLowerInvariant())
                        {
                            case "msiexec":
                                command = updateInfo.Command;
                                commandName = updateInfo.Command;
                                commandLine = string.Format(updateInfo.CommandLine, filePath);
                                break;
                            case "unzip":
                                return;
                            default:
                                command = filePath;
                                commandName = System.IO.Path.GetFileNameWithoutExtension(filePath);
                                commandLine = updateInfo.CommandLine;
                                break;
                        }
                        Process updatePacker = null;
                        var processes = Process.GetProcessesByName(commandName);
                        // When several processes with that name have a window, the last one found
                        // is brought forward.
                        foreach (var p in processes)
                        {
                            if (p.MainWindowHandle != IntPtr.Zero)
                                updatePacker = p;
                        }

                        if (updatePacker != null)
                        {
                            SetForegroundWindow(updatePacker.MainWindowHandle);
                        }
                        else
                        {
                            if (AppLauncher.Instance.ApiClient.IsStarted)
                            {
                                // With tasks still initializing or running, the user is asked
                                // first; a dialog result of 1 cancels, otherwise all API client
                                // tasks are deleted before the installer starts.
                                if (AppLauncher.Instance.ApiClient.Tasks.Any(t =>
                                    t.Task.Status == TorveZo.Hqx.Service.WebApi.DataModels.TaskStatusCode.Initializing ||
                                    t.Task.Status ==
                                    TorveZo.Hqx.Service.WebApi.DataModels.TaskStatusCode.Running))
                                {
                                    if (Alert.ShowMessage(Window.GetWindow(this),
                                            LocaleSelector.GetValue("Product_ServiceBusyTitle"),
                                            LocaleSelector.GetValue("Product_ServiceBusyMessage"),
                                            new[] { "Yes", "No" }) == 1)
                                    {
                                        return;
                                    }

                                    AppLauncher.Instance.ApiClient.DeleteAllTasks();
                                }
                            }
                            Process.Start(command,
                                commandLine);
                        }

                        // Update tasks end here and never fall through to the plain file launch
                        // below.
                        return;
                    }
                }

                // Without update info, an existing process is reused only if its main module is
                // this exact file and it has a window.
                var process = default(Process);

                if (fi != null)
                {
                    process = Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(fi.Name))
                        .FirstOrDefault(p => p.MainModule.FileName.Equals(fi.FullName) && p.MainWindowHandle != IntPtr.Zero);

                }

                if (process != null)
                {
                    SetForegroundWindow(process.MainWindowHandle);
                }
                else
                {
                    // Opens the file through the shell; an empty path leaves fi null and this
                    // start throws into the catch block, which logs it.
                    Process.Start(new ProcessStartInfo(filePath));
                }
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(TaldaVo.Common.ErrorSeverity.Critical, "HandleFileDownload",
                    ex.Message, "There was an error starting the download file");
            }
        }

        private void HandleUrlNavigation(ActionItem action)
        {
            try
            {
                // The target's text is passed to the shell, which opens a URL in its registered
                // handler; failures are logged only.
                Process.Start(action.Target.ToString());
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(TaldaVo.Common.ErrorSeverity.Critical, "HandleUrlNavigation", ex.Message, "Error navigating to URL");
            }
        }

        private void HandleYouTube(ActionItem action)
        {
            if (action.ActionObject is TorveZo.Hqx.Service.WebApi.Client.ClientTask)
            {
                var task = (TorveZo.Hqx.Service.WebApi.Client.ClientTask)action.ActionObject;
                // Successful and pending uploads also navigate to their job; the video URL below
                // is opened whatever the status, when one is present.
                if (task.Task.Status != TorveZo.Hqx.Service.WebApi.DataModels.TaskStatusCode.Failed)
                    HandleJobNavigation(action);

                try
                {
                    if (task.Task.OutputData is TorveZo.Hqx.Service.WebApi.DataModels.YouTubeUploadTaskOutputData)
                    {
                        var data = (TorveZo.Hqx.Service.WebApi.DataModels.YouTubeUploadTaskOutputData)task.Task.OutputData;
                        if (!string.IsNullOrEmpty(data.Url))
                        {
                            Process.Start(data.Url);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.CreateLogEntry(TaldaVo.Common.ErrorSeverity.Critical, "HandleYouTube", ex.Message, "Error navigating to URL");
                }
            }
        }

        private void HandleJobSpace(ActionItem action)
        {
            // Search, landmark and edit actions just select the workspace tab; no jobs are queued
            // for highlighting.
            if(action.Destination is WorkSpace ws)
                SetSelectedTab(ws.Location, ItemList);
        }

        private void HandleProduct(ActionItem action)
        {
            // Products are found by serial, which FindJobTab matches against each tab's
            // InternalTitle.
            if (action.Destination is Product product)
                SetSelectedTab(product.Serial, ItemList);
        }

        private void HandleJobNavigation(ActionItem action)
        {
            if (!(action.Destination is WorkSpace workspace)) return;
            // The target must be a sequence of Job or DatabaseJob; only its DatabaseItem elements
            // are queued.
            if (!(action.Target is IEnumerable<Job> jobs) && !(action.Target is IEnumerable<DatabaseJob> dbJobs)) return;

            foreach (var job in ((IEnumerable)action.Target).OfType<DatabaseItem>())
            {
                _preSelectedJobs.Add(job);
            }

            // A true result means a different tab was selected, so the queued jobs stay in
            // _preSelectedJobs for later; false means the tab is already showing or was not found,
            // and the jobs are selected in the current list at once.
            if (SetSelectedTab(workspace.Location, ItemList))
                return;

            if (!_preSelectedJobs.Any())
                return;

            SelectJob(_preSelectedJobs);
            _preSelectedJobs.Clear();

            var position = _loadedListView.Items.IndexOf(_loadedListView.SelectedItem);

            ScrollToItem(position);
        }

        private void HandleJobRecycle(ActionItem action)
        {
            // Recycle actions apply only when the destination is an existing folder whose path
            // contains "_Recycled", compared case-sensitively.
            if (!(action.Destination is string) || !Directory.Exists((string)action.Destination)) return;
            if (((string)action.Destination).IndexOf("_Recycled", StringComparison.Ordinal) == -1) return;

            // Target is cast directly, so recycle actions must carry an ObservableCollection<Job>.
            foreach (var job in (ObservableCollection<Job>)action.Target)
            {
                _preSelectedJobs.Add(job);
            }

            if (SetSelectedTab("RecyclingDirectory", ItemList))
                return;

            if (!_preSelectedJobs.Any())
                return;

            SelectJob(_preSelectedJobs);
            _preSelectedJobs.Clear();

            var position = _loadedListView.Items.IndexOf(_loadedListView.SelectedItem);

            ScrollToItem(position);
        }

        private void HandleDelete(ActionItem action)
        {
            if (action == null)
                return;

            // Deletions only bring the recycling tab forward; the deleted items are not
            // highlighted.
            SetSelectedTab("RecyclingDirectory", ItemList);
        }

        private void JobSelector_Loaded(object sender, RoutedEventArgs e)
        {
            // Without the application instance or system data there are no workspaces or hardware
            // to show, so the list stays empty.
            if (AppLauncher.Instance == null || Utilities.SystemData == null)
                return;

            RefreshTemplates();
            _loadTimer = new DispatcherTimer(TimeSpan.FromSeconds(2),
                DispatcherPriority.Input,
                LoadTimerCallback,
                Dispatcher)
            {
                IsEnabled = false
            };

            // Detection runs before the collection handlers are attached, so devices found now are
            // added by the loops below rather than by change events.
            HardwareManager.Instance.ConnectCdDvdDrives();
            HardwareManager.Instance.DetectDrives();
            HardwareManager.Instance.DetectSquids();
            HardwareManager.Instance.DetectQRings();
            HardwareManager.Instance.DetectVideoCaptureDevices();
            HardwareManager.Instance.CdDvdDrives.CollectionChanged += CdDvdDrives_CollectionChanged;
            HardwareManager.Instance.NormalDrives.CollectionChanged += NormalDrives_CollectionChanged;
            HardwareManager.Instance.Squids.CollectionChanged += Squids_CollectionChanged;
            HardwareManager.Instance.QRings.CollectionChanged += QRingsOnCollectionChanged;
            AppLauncher.Instance.WorkSpaceHelper.Workspaces.CollectionChanged += Workspaces_CollectionChanged;
            AppLauncher.Instance.ExternalWorkspaceManager.ExternalWorkSpaces.CollectionChanged += ExternalWorkSpaces_CollectionChanged;

            // Tabs are rebuilt before the existing devices are added, so each device gets its tab
            // in the fresh list.
            ResetList();

            foreach (var squid in HardwareManager.Instance.Squids)
            {
                UpdateJobTabItem(squid);
            }

            foreach (var ring in HardwareManager.Instance.QRings)
            {
                UpdateJobTabItem(ring);
            }
        }

        private void LoadTimerCallback(object sender, EventArgs args)
        {
            _loadTimer.Stop();

            try
            {
                if (_squidToLoad == null)
                    return;

                // With exactly one live job window that is not recording, that window takes
                // control of the device instead of a new job being opened.
                if (AppLauncher.Instance.JobWindows.Count == 1 && AppLauncher.Instance.JobWindows[0].Job.IsLiveJob && !AppLauncher.Instance.JobWindows[0].IsRecording())
                    AppLauncher.Instance.JobWindows[0].SelectControlSquid();

                else if (Utilities.SystemData.Preferences.AutostartSquid &&
                         !string.IsNullOrEmpty(TroubleshootingUtilities.GetConexantDriverPath()) &&
                         !TroubleshootingUtilities.IsConexantDriverBroken() &&
                         HardwareManager.Instance.FindSquidVideoDevice())
                {
                    // A new job is created only when autostart is on, the capture driver path
                    // exists and is not reported broken, and a device video source is found.
                    AppLauncher.Instance.CreateNewJob();
                }
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(TaldaVo.Common.ErrorSeverity.Critical, "LoadTimerCallback", ex.Message, "Error setting device");
            }
        }

        /// <summary>
        /// Rebuilds tabs whose workspace state may have changed: external-drive workspaces whose
        /// volume is found again, and other workspaces whose folder no longer exists.
        /// </summary>
        public void RefreshWorkspaces()
        {
            foreach (var wrk in AppLauncher.Instance.WorkSpaceHelper.Workspaces)
            {
                if (wrk.Status == WorkspaceStatus.ExternalDrive)
                {
                    if (Utilities.MatchVolumeId(wrk.DriveId) != null)
                    {
                        var tab = FindJobTab(wrk.Location, ItemList);
                        if (tab != null)
                        {
                            // The tab is removed and its status, and the recycled folder's, reset
                            // before UpdateJobTabItem adds it back, so the new tab reflects the
                            // current status.
                            _itemList.Remove(tab);
                            wrk.ResetStatus();

                            if (wrk.Recycled != null)
                                wrk.Recycled.ResetStatus();

                            UpdateJobTabItem(wrk);
                        }
                    }
                }
                else if (!Directory.Exists(wrk.Location))
                {
                    var tab = FindJobTab(wrk.Location, _itemList);
                    if (tab != null)
                    {
                        _itemList.Remove(tab);
                        wrk.ResetStatus();

                        if (wrk.Recycled != null)
                            wrk.Recycled.ResetStatus();

                        UpdateJobTabItem(wrk);
                    }
                }
            }
        }

        private WorkSpace FindWorkspace(string name)
        {
            // Locations are compared exactly here, case included, unlike FindJobTab; returns null
            // when no workspace matches.
            return AppLauncher.Instance.WorkSpaceHelper.Workspaces.FirstOrDefault(wrk => wrk.Location == name);
        }

        /// <summary>
        /// Returns true only when this call changes the selection; an unknown name or an already
        /// selected tab returns false, which callers use to act on the current list straight away.
        /// </summary>
        public bool SetSelectedTab(string name, IEnumerable<JobTabView> group)
        {
            var tab = FindJobTab(name, group);
            if (tab != null)
            {
                if (SelectedTab == tab) return false;
                tab.IsSelected = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Searches depth first: each tab is checked by InternalTitle and, for workspaces, by
        /// Location, then its children, before the next sibling, e.g. "C:\Jobs" matches a workspace
        /// at "c:\jobs".
        /// </summary>
        private JobTabView FindJobTab(string name, IEnumerable<JobTabView> group)
        {
            foreach (var child in group)
            {
                if (child.InternalTitle.ToLower() == name.ToLower())
                    return child;
                if (child.ContentData is WorkSpace && ((WorkSpace)child.ContentData).Location.ToLower() == name.ToLower())
                    return child;

                var tab = FindJobTab(name, child.Children);
                if (tab != null)
                    return tab;
            }

            return null;
        }
        #endregion Methods
    }
}

// ReSharper disable RedundantUsingDirective
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
namespace TaldaVo.ConnectLink.Common.Jobs
{
    public class Job : DatabaseItem
    {
        #region Overrides
        protected override bool UpdateProperty(ref bool property, bool value, params string[] propertyNames)
        {
            if (base.UpdateProperty(ref property, value, propertyNames))
            {
                HasChanged = true;
                return true;
            }

            return false;
        }

        protected override bool UpdateProperty(ref DateTime property, DateTime value, params string[] propertyNames)
        {
            if (base.UpdateProperty(ref property, value, propertyNames))
            {
                HasChanged = true;
                return true;
            }

            return false;
        }

        protected override bool UpdateProperty(ref String property, String value, params string[] propertyNames)
        {
            if (base.UpdateProperty(ref property, value, propertyNames))
            {
                HasChanged = true;
                return true;
            }

            return false;
        }

        protected override bool UpdateProperty(ref JobGroup group, JobGroup value, params string[] propertyNames)
        {
            if (base.UpdateProperty(ref group, value, propertyNames))
            {
                HasChanged = true;
                return true;
            }

            return false;
        }
        #endregion

        #region Members

        /// <summary>
        /// Names of marker files inside the job folder; NeedsRepair, NeedsSync and NeedsRepairAfter
        /// only test whether a file of that name exists there.
        /// </summary>
        private const string Repairstatusname = "recstat";
        private const string Syncstatusname = "syncstat";
        private const string Repairaftername = "repairstat";

        /// <summary>
        /// Process-wide registry of every Job constructed, held through weak references so it never
        /// keeps a job alive. Dead entries are pruned lazily by the IsCurrentlyLoaded and
        /// AbsoluteFolderPath setters, and every access goes through msLoadedLock.
        /// </summary>
        private static List<WeakReference> msLoadedJobs = new List<WeakReference>();
        private static object msLoadedLock = new object();

        private String _absoluteFolderPath = string.Empty;

        // Job META Info
        private String _jobFileName = string.Empty;
        private String _jobName = string.Empty;
        private String _jobId = string.Empty;
        private String _reasonForCall = string.Empty;
        private String _description = string.Empty;
        private String _privateNote = string.Empty;
        private String _source = string.Empty;
        private String _sourceSerial = string.Empty;
        private String _sourceVersion = string.Empty;

        private DateTime _startTime = DateTime.Now;
        private DateTime _endTime = DateTime.Now;
        private DateTime _lastModifiedTime = DateTime.Now;
        private DateTime _reportDate = DateTime.Now;

        private Contact _customer = new Contact();
        private Contact _inspector = new Contact();
        private Address _location = new Address();
        /// <summary>
        /// Replaced with a fresh MetaData in the constructor; every metadata-backed property
        /// (Group, ViewType, units, precision, status and the rest) reads and writes through this
        /// instance.
        /// </summary>
        private MetaData _metaData = null;

        private BookmarkSortType _sortType = BookmarkSortType.Time;

        private ObservableCollection<Segment> _segments = new ObservableCollection<Segment>();
        private ObservableCollection<Segment> _rapidReports = new ObservableCollection<Segment>();
        /// <summary>
        /// Flattened list of the bookmarks of Segments only, not RapidReports, kept in step by
        /// UpdateAllBookmarkList.
        /// </summary>
        private ObservableCollection<Bookmark> _allBookmarks = new ObservableCollection<Bookmark>();
        /// <summary>
        /// Holds one FaultSubCode per MajorCode among selected bookmarks, maintained by
        /// UpdateUniqueFaults.
        /// </summary>
        private ObservableCollection<FaultCodes.FaultSubCode> _uniqueFaultCodes = new ObservableCollection<FaultCodes.FaultSubCode>();
        private ObservableCollection<ReportableError> _loadErrors = new ObservableCollection<ReportableError>();

        /// <summary>
        /// Replaced wholesale by LoadJobHistory or by the History setter, never merged.
        /// </summary>
        private List<JobHistory> _history = new List<JobHistory>();

        /// <summary>
        /// Weak so the job does not keep its workspace alive; once the workspace is collected the
        /// getter returns null.
        /// </summary>
        private System.WeakReference _workspace;
        #endregion

        #region Properties
        public JobLocation.WorkSpace WorkSpace
        {
            get
            {
                // A dead reference is dropped here so later reads skip the IsAlive test and return
                // null at once.
                if (_workspace != null && _workspace.IsAlive)
                    return _workspace.Target as JobLocation.WorkSpace;
                else
                    _workspace = null;
                return null;
            }
            set { _workspace = value != null ? new WeakReference(value) : null; OnPropertyChanged("WorkSpace"); }
        }

        public bool IsCurrentlyLoaded
        {
            get { return _isCurrentlyLoaded; }
            // Setting the value applies it to every live registered Job whose AbsoluteFolderPath
            // equals this one, this instance included, so separate objects for the same folder
            // agree on loaded state. Only instances whose flag actually changes are collected, and
            // their IsCurrentlyLoaded notifications are raised after the lock is released, so
            // handlers do not run while msLoadedLock is held.
            set
            {
                var changedJobs = new List<Job>();
                lock (msLoadedLock)
                {
                    for (int i = 0; i < msLoadedJobs.Count; i++)
                    {
                        var reference = msLoadedJobs[i];
                        var job = reference.Target as Job;
                        if (job == null)
                        {
                            // Removing at i and stepping back keeps the loop on the entry that
                            // slid into this slot.
                            msLoadedJobs.RemoveAt(i);
                            i--;
                            continue;
                        }

                        if (job.AbsoluteFolderPath == AbsoluteFolderPath && job._isCurrentlyLoaded != value)
                        {
                            job._isCurrentlyLoaded = value;
                            changedJobs.Add(job);
                        }
                    }
                }
                changedJobs.ForEach(job => job.OnPropertyChanged("IsCurrentlyLoaded"));
            }
        }

        public bool IsLiveJob { get; set; }

        // JOB Auto Run Properties
        public bool IsTutorialJob
        {
            // A job counts as a tutorial job while an "autorun.hq" file exists in its folder;
            // RemoveTutorialFile deletes that file.
            get
            {
                return File.Exists(Path.Combine(AbsoluteFolderPath, "autorun.hq"));
            }
        }

        // JOB Custom Metadata properties
        public DistanceDisplayUnits DistanceDisplayUnits
        {
            // Feet is returned when metadata holds no value for this key.
            get
            { return GetValue<DistanceDisplayUnits>(_metaData, Job.Keys.DistanceDisplayUnits, TaldaVo.ConnectLink.Common.DistanceDisplayUnits.Feet); }
            // The value is stored in metadata and copied to each segment in Segments. Mixed
            // precision is kept only with Feet: for example, with precision Mixed, switching units
            // to anything other than Feet rewrites precision to Two, and that setter in turn
            // pushes Two to the segments.
            set
            {
                UpdateDataItemValue(_metaData, Job.Keys.DistanceDisplayUnits, value);

                foreach (var seg in _segments)
                {
                    seg.DistanceDisplayUnits = DistanceDisplayUnits;
                }

                if (DistanceDisplayPrecision == DecimalPointPrecision.Mixed && DistanceDisplayUnits != DistanceDisplayUnits.Feet)
                    DistanceDisplayPrecision = DecimalPointPrecision.Two;
            }
        }

        public DecimalPointPrecision DistanceDisplayPrecision
        {
            // Defaults to Mixed when metadata holds no value for this key.
            get
            { return GetValue<DecimalPointPrecision>(_metaData, Job.Keys.DistanceDisplayPrecision, DecimalPointPrecision.Mixed); }
            // The setter copies the new precision to each segment in Segments; RapidReports are
            // not touched.
            set
            {
                UpdateDataItemValue(_metaData, Job.Keys.DistanceDisplayPrecision, value);

                foreach (var seg in _segments)
                {
                    seg.DistanceDisplayPrecision = DistanceDisplayPrecision;
                }
            }
        }

        public bool UseCustomerAddress
        {
            get { return GetValue<bool>(_metaData, Job.Keys.UseCustomerAddress, false); }
            // When enabled, the location's SyncAddress follows the customer address chosen by
            // DefaultAddress: Business, Billing, Other, or the main Address for any other value.
            // When disabled the link is cleared. This setter raises its own notification and marks
            // the job changed, because metadata writes do not go through UpdateProperty.
            set
            {
                UpdateDataItemValue(_metaData, Job.Keys.UseCustomerAddress, value);

                if (value)
                {
                    switch (_customer.DefaultAddress)
                    {
                        case AddressType.Business:
                            _location.SyncAddress = _customer.BusinessAddress;
                            break;
                        case AddressType.Billing:
                            _location.SyncAddress = _customer.BillingAddress;
                            break;
                        case AddressType.Other:
                            _location.SyncAddress = _customer.OtherAddress;
                            break;
                        default:
                            _location.SyncAddress = _customer.Address;
                            break;
                    }
                }
                else
                    _location.SyncAddress = null;

                OnPropertyChanged("UseCustomerAddress");
                HasChanged = true;
            }

        }

        public String AbsoluteFolderPath
        {
            get { return _absoluteFolderPath; }
            // After a real path change the instance adopts the loaded state of the first live
            // registered job with the same path. Registration happens in the constructor, so the
            // scan can reach this instance itself, which keeps its own flag; an instance
            // constructed earlier for the same folder is found first and wins.
            set
            {
                if (UpdateProperty(ref _absoluteFolderPath, value, "AbsoluteFolderPath"))
                {
                    bool isLoaded = false;
                    lock (msLoadedLock)
                    {
                        for (int i = 0; i < msLoadedJobs.Count; i++)
                        {
                            var reference = msLoadedJobs[i];
                            var job = reference.Target as Job;
                            if (job == null)
                            {
                                msLoadedJobs.RemoveAt(i);
                                i--;
                                continue;
                            }

                            if (job.AbsoluteFolderPath == AbsoluteFolderPath)
                            {
                                isLoaded = job._isCurrentlyLoaded;
                                break;
                            }
                        }
                    }

                    // The notification is raised only when the adopted state differs from the
                    // current one.
                    if (_isCurrentlyLoaded != isLoaded)
                    {
                        _isCurrentlyLoaded = isLoaded;
                        OnPropertyChanged("IsCurrentlyLoaded");
                    }
                }
            }
        }

        public String JobFileName
        {
            get { return _jobFileName; }
            // Unlike most string properties this setter neither compares values nor marks the job
            // changed; it always raises JobFileName.
            set { _jobFileName = value; OnPropertyChanged("JobFileName"); }
        }

        public String RestorePath
        {
            // Returns the grandparent of the job folder, or an empty string when the path is empty
            // or has fewer than two parent levels; for a job folder at C:\Jobs\Work\Job1 the
            // result is C:\Jobs.
            get
            {
                var returnPath = "";
                if (!string.IsNullOrEmpty(AbsoluteFolderPath))
                {
                    System.IO.DirectoryInfo parent = System.IO.Directory.GetParent(AbsoluteFolderPath);
                    if (parent != null)
                    {
                        System.IO.DirectoryInfo grandParent = System.IO.Directory.GetParent(parent.FullName);
                        if (grandParent != null)
                            returnPath = grandParent.FullName;
                    }
                }
                return returnPath;
            }
        }

        public String JobName
        {
            // An empty name falls back to StartTime formatted with the invariant culture, so this
            // getter never returns an empty string.
            get { return string.IsNullOrEmpty(_jobName) ? _startTime.ToString(System.Globalization.CultureInfo.InvariantCulture) : _jobName; }
            set { UpdateProperty(ref _jobName, value, "JobName"); }
        }

        public String JobId
        {
            get { return _jobId; }
            set { UpdateProperty(ref _jobId, value, "JobId"); }
        }

        public String ReasonForCall
        {
            get { return _reasonForCall; }
            set { UpdateProperty(ref _reasonForCall, value, "ReasonForCall"); }
        }

        public String Description
        {
            get { return _description; }
            set { UpdateProperty(ref _description, value, "Description"); }
        }

        public String PrivateNote
        {
            get { return _privateNote; }
            set { UpdateProperty(ref _privateNote, value, "PrivateNote"); }
        }

        public String Source
        {
            get { return _source; }
            set { UpdateProperty(ref _source, value, "Source"); }
        }

        public String Version
        {
            get { return _sourceVersion; }
            set { UpdateProperty(ref _sourceVersion, value, "Version"); }
        }

        public String Serial
        {
            get { return _sourceSerial; }
            set { UpdateProperty(ref _sourceSerial, value, "Serial"); }
        }

        public Boolean DefaultsSaved
        {
            get
            {
                return _defaultsSaved;
            }

            set
            {
                UpdateProperty(ref _defaultsSaved, value, "DefaultsSaved");
            }
        }

        /// <summary>
        /// Stored in metadata; LoadForDisplay recomputes it from the upload paths of AllBookmarks.
        /// </summary>
        public Boolean HasUploads
        {
            get { return GetValue<bool>(_metaData, Job.Keys.HasUploads, false); }
            set { UpdateDataItemValue(_metaData, Job.Keys.HasUploads, value); }
        }

        public Boolean FullyLoaded
        {
            // Set only by LoadForDisplay after a successful load and never reset in this class.
            get { return _fullyLoaded; }
        }

        public DateTime ReportDate
        {
            get { return _reportDate; }
            // No equality check and no HasChanged update; every assignment raises ReportDate.
            set { _reportDate = value; OnPropertyChanged("ReportDate"); }
        }

        public DateTime StartTime
        {
            get { return _startTime; }
            set { UpdateProperty(ref _startTime, value, "StartTime"); }
        }

        public DateTime EndTime
        {
            get { return _endTime; }
            set { UpdateProperty(ref _endTime, value, "EndTime"); }
        }

        public TimeSpan JobLength
        {
            // Negative when EndTime is earlier than StartTime; both fields start at construction
            // time, so a new job has a length close to zero.
            get { return _endTime.Subtract(_startTime); }
        }

        public DateTime LastModifiedTime
        {
            get { return _lastModifiedTime; }
            set { UpdateProperty(ref _lastModifiedTime, value, "LastModifiedTime"); }
        }

        public Contact Customer
        {
            get { return _customer; }
            // Values are copied into the existing contact instead of replacing it, so the
            // PropertyChanged subscription made in the constructor stays attached; Inspector and
            // Location follow the same rule.
            set { _customer.CopyValuesFrom(value); }
        }

        public Contact Inspector
        {
            get { return _inspector; }
            set { _inspector.CopyValuesFrom(value); }
        }

        public Address Location
        {
            get { return _location; }
            set { _location.CopyValuesFrom(value); }
        }

        public JobGroup Group
        {
            // When metadata holds no group, each read returns a new JobGroup instance.
            get
            { return GetValue<JobGroup>(_metaData, Job.Keys.Group, new JobGroup()); }
            set
            {
                // GroupChanged is raised for callers to inspect; Save and SaveBase reset it to
                // false.
                UpdateDataItemValue(_metaData, Job.Keys.Group, value);
                _groupChanged = true;
            }
        }

        public Boolean GroupChanged
        {
            get { return _groupChanged; }
            set { _groupChanged = value; }
        }

        public Boolean HasChanged
        {
            get { return _hasChanged; }
            set
            {
                // Notifies only on a real transition, so repeated marking while already dirty
                // raises no further events.
                if (_hasChanged != value)
                {
                    _hasChanged = value;
                    OnPropertyChanged("HasChanged");
                }
            }
        }

        public Boolean KeepOpenedState { get; set; }

        public long JobSize
        {
            // Defaults to 0 when metadata holds no size.
            get { return GetValue<long>(_metaData, Job.Keys.JobSize, 0); }
            set { UpdateDataItemValue(_metaData, Job.Keys.JobSize, value); }
        }

        public Boolean Exists
        {
            get
            {
                // Both the folder and the job database file named by JobFileName must exist for
                // the job to count as existing.
                if (Directory.Exists(_absoluteFolderPath) && File.Exists(Path.Combine(_absoluteFolderPath, JobFileName)))
                    return true;

                return false;
            }
        }

        public Boolean NeedsRepair
        {
            get
            {
                // The whole combined path, folder included, is lower-cased before the existence
                // test; NeedsSync and NeedsRepairAfter work the same way.
                return File.Exists(Path.Combine(AbsoluteFolderPath, Repairstatusname).ToLowerInvariant());
            }
        }

        public Boolean NeedsSync
        {
            get
            {
                return File.Exists(Path.Combine(AbsoluteFolderPath, Syncstatusname).ToLowerInvariant());
            }
        }
        public Boolean NeedsRepairAfter
        {
            get
            {
                return File.Exists(Path.Combine(AbsoluteFolderPath, Repairaftername).ToLowerInvariant());
            }
        }
        public Boolean RepairLater { get; set; }
        public int UnsyncedFileCount { get; set; }
        public Boolean IgnoreModifiedFlag
        {
            get { return _ignoreModifiedFlag; }
        }
        public Boolean HasWriteAccess
        {
            get
            {
                // Any exception while building the file path or the access checkers leaves
                // fileInfo or the checkers null, and the getter answers false. Otherwise write
                // access requires the job file to exist and not be read-only, and both the folder
                // and the file to report canWrite.
                FileInfo fileInfo = null;
                UserFileAccessRights writeAccess;
                UserFileAccessRights writeAccessFolder;
                try
                {
                    fileInfo = new FileInfo(Path.Combine(_absoluteFolderPath, JobFileName));
                    writeAccessFolder = new UserFileAccessRights(_absoluteFolderPath);
                    writeAccess = new UserFileAccessRights(fileInfo.FullName);
                }
                catch (Exception)
                {
                    writeAccessFolder = null;
                    writeAccess = null;
                }

                if (fileInfo == null)
                    return false;

                if (!fileInfo.Exists || fileInfo.IsReadOnly)
                    return false;

                if (writeAccessFolder == null || !writeAccessFolder.canWrite())
                    return false;

                if (writeAccess == null || !writeAccess.canWrite())
                    return false;

                return true;
            }
        }
        public Boolean HasSpaceAvailable
        {
            get
            {
                // The drive is taken from the root of the job folder path; free space of 2048
                // bytes (1024 * 2) or less counts as no space available.
                var directoryInfo = new DirectoryInfo(_absoluteFolderPath);
                var driveInfo = new DriveInfo(directoryInfo.Root.Name);
                // ReSharper disable once ConvertIfStatementToReturnStatement
                if (driveInfo.AvailableFreeSpace <= (1024 * 2))
                    return false;

                return true;
            }
        }

        public String WorkSpaceLocation
        {
            get
            { return GetValue<String>(_metaData, Job.Keys.WorkSpaceLocation, string.Empty); }
            set
            { UpdateDataItemValue(_metaData, Job.Keys.WorkSpaceLocation, value); }
        }
        #endregion


        #region Methods
        #region auto run
        public void RemoveTutorialFile()
        {
            // Does nothing unless the tutorial file exists and the folder is writable; a failed
            // delete is logged and not rethrown, so callers cannot tell from the call whether the
            // file is gone.
            if (IsTutorialJob)
            {
                if (Utilities.HasWriteAccess(_absoluteFolderPath))
                {
                    string fileName = Path.Combine(_absoluteFolderPath, "autorun.hq");

                    try
                    {
                        // The read-only attribute is cleared first because File.Delete refuses
                        // read-only files.
                        Utilities.RemoveReadOnly(fileName);
                        File.Delete(fileName);
                    }
                    catch (Exception error)
                    {
                        TaldaVo.Common.ClassLogger logger = new TaldaVo.Common.ClassLogger(TaldaVo.Common.LoggingLibrary.TaldaVo, "Job");
                        logger.CreateLogEntry(error, "RemoveTutorialFile", string.Format("Unable to remove tutorial file at {0}", fileName), "There was an error removing the job tutorial file");
                    }
                }
            }
        }
        #endregion
        public String RenameString { get; set; }
        public Boolean RenameMedia { get; set; }
        public Boolean RenameSkipped { get; set; }
        public Boolean NeedsMerge { get; set; }
        public String MergeDestination { get; set; }
        public String NameStyle
        {
            // "field_datetime" is returned when metadata holds no name style.
            get
            { return GetValue<String>(_metaData, Job.Keys.NameStyle, "field_datetime"); }
            set
            { UpdateDataItemValue(_metaData, Job.Keys.NameStyle, value); }
        }
        public JobStatus Status
        {
            // Defaults to JobStatus.Job when metadata has no status.
            get
            { return GetValue<JobStatus>(_metaData, Job.Keys.Status, JobStatus.Job); }
            set
            { UpdateDataItemValue(_metaData, Job.Keys.Status, value); }
        }
        public MetaData MetaData
        {
            // Exposes the live MetaData instance; changes made through it bypass the property
            // setters and do not mark the job changed.
            get { return _metaData; }
        }
        public ObservableCollection<Segment> Segments
        {
            get { return _segments; }
        }

        public ObservableCollection<Segment> RapidReports
        {
            get { return _rapidReports; }
        }

        public ObservableCollection<Bookmark> AllBookmarks
        {
            get { return _allBookmarks; }
        }

        public List<JobHistory> History
        {
            get
            {
                // The setter swaps in the given list as is, with no notification and no HasChanged
                // update.
                return _history;
            }
            set
            {
                _history = value;
            }
        }
        public ObservableCollection<FaultCodes.FaultSubCode> UniqueFaultCodes
        {
            get
            { return _uniqueFaultCodes; }
        }
        public BookmarkSortType SortType
        {
            get { return _sortType; }
            set
            {
                // An unchanged value returns early, so segments are not re-sorted and no
                // notification is raised.
                if (_sortType == value)
                    return;

                _sortType = value;
                // Only Segments are updated here; segments added later to either collection
                // receive the current sort type in segmentData_CollectionChanged.
                foreach (Segment seg in Segments)
                {
                    seg.SetSortType(_sortType);
                }
                OnPropertyChanged("SortType");
            }
        }
        public ViewType ViewType
        {
            get { return GetValue<ViewType>(_metaData, Job.Keys.ViewType, TaldaVo.ConnectLink.Common.ViewType.Medium); }
            set
            {
                // Marks the job changed directly, because metadata writes do not go through
                // UpdateProperty.
                UpdateDataItemValue(_metaData, Job.Keys.ViewType, value);
                HasChanged = true;
            }
        }
        public ObservableCollection<ReportableError> LoadErrors
        {
            get { return _loadErrors; }
        }
        public Boolean ShowExtraSessionInfo
        {
            // True only with two or more sessions; rapid reports are not counted.
            get { return _segments.Count > 1; }
        }

        public Boolean IsNew
        {
            get
            {
                return _isNew;
            }
            set
            {
                // Always notifies, even when the value is unchanged, and does not mark the job
                // changed.
                _isNew = value;
                OnPropertyChanged("IsNew");
            }
        }

        public Boolean HasOpened
        {
            // Defaults to true when metadata has no entry for this key.
            get { return GetValue<bool>(_metaData, Job.Keys.HasOpened, true); }
            set { UpdateDataItemValue(_metaData, Job.Keys.HasOpened, value); }
        }

        public int OpenedCount
        {
            get { return GetValue<int>(_metaData, Job.Keys.OpenedCount, 0); }
            set { UpdateDataItemValue(_metaData, Job.Keys.OpenedCount, value); }
        }
        #endregion

        /// <summary>
        /// Key names under which the metadata-backed properties are stored in MetaData; changing
        /// one makes values stored under the old key invisible to its property, which then returns
        /// its default.
        /// </summary>
        public static class Keys
        {
            public const String Group = "Group";
            public const String ViewType = "ViewType";
            public const String DistanceDisplayUnits = "DistanceDisplayUnits";
            public const String DistanceDisplayPrecision = "DistanceDisplayPrecision";
            public const String UseCustomerAddress = "UseCustomerAddress";
            public const String WorkSpaceLocation = "WorkSpaceLocation";
            public const String HasOpened = "HasOpened";
            public const String HasUploads = "HasUploads";
            public const String OpenedCount = "OpenedCount";
            public const String NameStyle = "NameStyle";
            public const String Status = "Status";
            public const String JobSize = "JobSize";

        }

        #region Constructor

        /// <summary>
        /// Handlers are attached before any data is loaded so later edits to the customer,
        /// inspector, location or either segment collection mark the job changed. The new job gets
        /// InvalidId, a fresh GUID and the workspace's default database file name, and is
        /// registered weakly in msLoadedJobs under the lock.
        /// </summary>
        public Job()
            : base(DatabaseItem.InvalidId, Guid.NewGuid())
        {
            _customer.PropertyChanged += customer_PropertyChanged;
            _inspector.PropertyChanged += inspector_PropertyChanged;
            _location.PropertyChanged += location_PropertyChanged;
            _segments.CollectionChanged += segmentData_CollectionChanged;
            _rapidReports.CollectionChanged += segmentData_CollectionChanged;
            _metaData = new MetaData();
            JobFileName = JobLocation.WorkSpace.JobDbFileName;

            lock (msLoadedLock)
            {
                msLoadedJobs.Add(new WeakReference(this));
            }
        }
        #endregion

        #region Public Methods
        public void LoadForDisplay()
        {
            // Once it has succeeded this runs at most once per instance; if the database has no
            // job with this ItemId nothing changes and _fullyLoaded stays false, so a later call
            // tries again.
            if (_fullyLoaded)
                return;

            // Reads from the shared "jobs.jdb3" file in the application storage folder, not from
            // the job's own folder.
            Database.JobConnector jobConnector = new Database.JobConnector(System.IO.Path.Combine(TaldaVo.ConnectLink.Common.Utilities.GetAppStoragePath(), "jobs.jdb3"), false, true);
            Job fullyLoadedJob = jobConnector.GetJob(ItemId);
            if (fullyLoadedJob == null)
                return;

            CopyContactData(fullyLoadedJob.Customer, Customer, true);
            CopyContactData(fullyLoadedJob.Inspector, Inspector, true);
            CopyAddressData(fullyLoadedJob.Location, Location, true);

            // Clearing and refilling Segments fires CollectionChanged, which rebuilds AllBookmarks
            // and UniqueFaultCodes and marks the job changed.
            Segments.Clear();
            CopySegments(fullyLoadedJob.Segments, Segments, this, true);
            RapidReports.Clear();
            CopySegments(fullyLoadedJob.RapidReports, RapidReports, this, true);
            // Computed from AllBookmarks, which covers Segments only, so upload paths on rapid
            // report bookmarks do not count.
            HasUploads = AllBookmarks.Any(b => !string.IsNullOrEmpty(b.UploadPath));

            _fullyLoaded = true;
        }

        public void LoadJobHistory()
        {
            // History comes from "joblog.jdb3" inside the job folder and replaces the current
            // list.
            Database.JobConnector jobConnector = new Database.JobConnector(System.IO.Path.Combine(AbsoluteFolderPath, "joblog.jdb3"), false, false);
            _history = jobConnector.GetJobHistory();
        }

        public virtual void LoadForJobWindow()
        {
            // An empty job does not stop the load; the error is only recorded. _loadErrors is not
            // cleared here, so repeated calls add the same entries again.
            if (_segments.Count <= 0)
            {
                _loadErrors.Add(new ReportableError(ReportableError.ReportableErrorType.NoSessionsFound)
                {
                    Details = "Job contains no valid sessions",
                    ItemPath = AbsoluteFolderPath
                });
            }

            // Load all hash codes
            Customer.GetHash();
            Inspector.GetHash();
            Location.GetHash();

            foreach (Segment segment in _segments)
            {
                // Sync active-job data down to segments
                segment.DistanceDisplayUnits = DistanceDisplayUnits;
                // Units and precision are copied to each segment because segments carry their own
                // display settings.
                segment.DistanceDisplayPrecision = DistanceDisplayPrecision;

                // Load all hash codes
                segment.Customer.GetHash();
                segment.Inspector.GetHash();
                segment.Location.GetHash();

                foreach (Bookmark bookmark in segment.Bookmarks)
                {

                    // Check for missing bookmarks
                    try
                    {
                        // Each bookmark is checked by kind: video, then map, otherwise image. A
                        // missing file adds a MediaNotFound error and deselects the bookmark, and
                        // for video the relative image path is cleared as well. Any exception adds
                        // MediaInfoFailedToLoad with the image path as the item, whatever the
                        // kind.
                        if (bookmark.IsVideoBookmark)
                        {
                            string videoPath = bookmark.VideoFilePath;
                            if (File.Exists(videoPath))
                            {
                                // Reload the video info when none is cached or the cached info has no video streams.
                                if (!(bookmark.MediaFileInfo is TaldaVo.ConnectLink.Common.Video.VideoFileInfo) || ((TaldaVo.ConnectLink.Common.Video.VideoFileInfo)bookmark.MediaFileInfo).VideoStreams.Count == 0)
                                {
                                    TaldaVo.ConnectLink.Common.Video.VideoFileInfo videoInfo = null;
                                    Utilities.GetVideoMediaInfo(videoPath, ref videoInfo, bookmark.MetaData);
                                    bookmark.MediaFileInfo = videoInfo;
                                }
                            }
                            else
                            {
                                _loadErrors.Add(new ReportableError(ReportableError.ReportableErrorType.MediaNotFound)
                                {
                                    Details = string.Format("Bookmark Video {0} not found", videoPath),
                                    ItemPath = videoPath
                                });

                                bookmark.IsSelected = false;
                                bookmark.RelativeImageFilePath = null;
                            }
                        }
                        else if (bookmark.IsMapBookmark)
                        {
                            if (!File.Exists(bookmark.MapFilePath))
                            {
                                _loadErrors.Add(new ReportableError(ReportableError.ReportableErrorType.MediaNotFound)
                                {
                                    Details = string.Format("Data File {0} not found", bookmark.MapFilePath),
                                    ItemPath = bookmark.MapFilePath
                                });

                                bookmark.IsSelected = false;
                            }
                        }
                        else
                        {
                            string imagePath = bookmark.ImageFilePath;
                            if (File.Exists(imagePath))
                            {
                                // Image info is read only when none is cached; unlike video, an
                                // existing entry is never read again.
                                if (bookmark.MediaFileInfo == null)
                                {
                                    TaldaVo.ConnectLink.Common.Data.MediaFileInfo imageInfo = null;
                                    Utilities.GetImageMediaInfo(imagePath, ref imageInfo);
                                    bookmark.MediaFileInfo = imageInfo;
                                }
                            }
                            else
                            {
                                _loadErrors.Add(new ReportableError(ReportableError.ReportableErrorType.MediaNotFound)
                                {
                                    Details = string.Format("Bookmark Image {0} not found", imagePath),
                                    ItemPath = imagePath
                                });

                                bookmark.IsSelected = false;
                            }
                        }
                    }
                    catch
                    {
                        _loadErrors.Add(new ReportableError(ReportableError.ReportableErrorType.MediaInfoFailedToLoad)
                        {
                            Details = "Failed getting Media File Info",
                            ItemPath = bookmark.ImageFilePath
                        });
                    }
                }
            }

            // Only the first segment is marked active here; the flags of the other segments are
            // left as they are.
            if (Segments.Any())
                Segments[0].IsActiveSession = true;
        }

        public virtual void Close()
        {
            // Close only recycles the files of deleted bookmarks; files of unsaved bookmarks are
            // left for PurgeUnsavedData.
            PurgeDeletedData();
        }

        // Save all changes to job
        public virtual void Save()
        {
            // Clearing UnsavedBookmarks makes the current bookmarks permanent as far as
            // PurgeUnsavedData is concerned, so a purge after Save deletes nothing. Segment, rapid
            // report and job modified times are stamped with the current time unless
            // SaveWithoutModify set _ignoreModifiedFlag. In this class Save writes nothing itself;
            // it resets HasChanged and GroupChanged and asks the workspace, if still alive, to
            // refresh the job.
            foreach (Segment seg in _segments)
            {
                if (!_ignoreModifiedFlag)
                    seg.LastModifiedTime = DateTime.Now;
                seg.UnsavedBookmarks.Clear();

                // Update hash codes
                seg.Customer.GetHash();
                seg.Inspector.GetHash();
                seg.Location.GetHash();
            }
            foreach (Segment seg in _rapidReports)
            {
                if (!_ignoreModifiedFlag)
                    seg.LastModifiedTime = DateTime.Now;
                seg.UnsavedBookmarks.Clear();

                // Update hash codes
                seg.Customer.GetHash();
                seg.Inspector.GetHash();
                seg.Location.GetHash();
            }

            // Update hash codes
            Customer.GetHash();
            Inspector.GetHash();
            Location.GetHash();

            // Reset last modified time
            if (!_ignoreModifiedFlag)
                LastModifiedTime = DateTime.Now;

            // Reset .changed flag
            this.HasChanged = false;
            this.GroupChanged = false;

            JobLocation.WorkSpace workspace = this.WorkSpace;
            if (workspace != null)
                workspace.RefreshJob(this);
        }

        public virtual void SaveBase()
        {
            // Same steps as Save; only the final workspace call differs, using RefreshJobBlocking
            // instead of RefreshJob.
            foreach (Segment seg in _segments)
            {
                if (!_ignoreModifiedFlag)
                    seg.LastModifiedTime = DateTime.Now;
                seg.UnsavedBookmarks.Clear();

                // Update hash codes
                seg.Customer.GetHash();
                seg.Inspector.GetHash();
                seg.Location.GetHash();
            }
            foreach (Segment seg in _rapidReports)
            {
                if (!_ignoreModifiedFlag)
                    seg.LastModifiedTime = DateTime.Now;
                seg.UnsavedBookmarks.Clear();

                // Update hash codes
                seg.Customer.GetHash();
                seg.Inspector.GetHash();
                seg.Location.GetHash();
            }

            // Update hash codes
            Customer.GetHash();
            Inspector.GetHash();
            Location.GetHash();

            // Reset last modified time
            if (!_ignoreModifiedFlag)
                LastModifiedTime = DateTime.Now;

            // Reset .changed flag
            this.HasChanged = false;
            this.GroupChanged = false;

            JobLocation.WorkSpace workspace = this.WorkSpace;
            if (workspace != null)
                workspace.RefreshJobBlocking(this);
        }

        public Job Clone()
        {
            // CreateDerivedJobClass lets a subclass clone into its own type; database ids are kept
            // because copyItemId is true.
            return CloneValues(CreateDerivedJobClass(), true);
        }

        public Job Clone(Job job)
        {
            // Fills the given instance with this job's values, ids included, and returns that same
            // instance.
            return CloneValues(job, true);
        }

        public virtual void Recycle()
        {

        }

        public virtual void Delete()
        {

        }

        public virtual void Move(JobLocation.WorkSpace destination, string jobFolderName)
        {

        }

        public virtual void Copy(JobLocation.WorkSpace destination, string jobFolderName)
        {

        }

        public virtual void CopyFromJob(Job j)
        {

        }

        public virtual void Merge(Job job)
        {
            // Job-level text keeps this job's value first, so "Roof" merged with "Basement" gives
            // "Roof - Basement". Segments and bookmarks are matched by UniqueId, and for matches
            // the incoming text comes first and the current text second. Unmatched bookmarks are
            // added to the matching segment, and unmatched segments are copied in through
            // CreateSegment(Segment), which copies records but no files.
            JobName = MergeStrings(this.JobName, job.JobName, " - ");
            ReasonForCall = MergeStrings(this.ReasonForCall, job.ReasonForCall, " - ");
            Description = MergeStrings(this.Description, job.Description, " - ");
            PrivateNote = MergeStrings(this.PrivateNote, job.PrivateNote, " - ");

            foreach (Segment seg in job.Segments)
            {
                Segment currentSegment = Segments.FirstOrDefault(p => p.UniqueId == seg.UniqueId);
                seg.Job = job;
                if (currentSegment != null)
                {
                    currentSegment.SegmentTitle = MergeStrings(seg.SegmentTitle, currentSegment.SegmentTitle, " - ");
                    currentSegment.SegmentPurpose = MergeStrings(seg.SegmentPurpose, currentSegment.SegmentPurpose, " - ");
                    currentSegment.SegmentRecommendedAction = MergeStrings(seg.SegmentRecommendedAction, currentSegment.SegmentRecommendedAction, " - ");
                    currentSegment.SegmentSummary = MergeStrings(seg.SegmentSummary, currentSegment.SegmentSummary, " - ");
                    currentSegment.SegmentReasonForCall = MergeStrings(seg.SegmentReasonForCall, currentSegment.SegmentReasonForCall, " - ");
                    currentSegment.SegmentDescription = MergeStrings(seg.SegmentDescription, currentSegment.SegmentDescription, " - ");
                    currentSegment.SegmentPrivateNote = MergeStrings(seg.SegmentPrivateNote, currentSegment.SegmentPrivateNote, " - ");

                    foreach (Bookmark bm in seg.Bookmarks)
                    {
                        Bookmark currentBookmark = currentSegment.Bookmarks.FirstOrDefault(p => p.UniqueId == bm.UniqueId);
                        bm.Segment = seg;
                        if (currentBookmark != null)
                        {
                            currentBookmark.Note = MergeStrings(bm.Note, currentBookmark.Note, " - ");
                            currentBookmark.PrivateNote = MergeStrings(bm.PrivateNote, currentBookmark.PrivateNote, " - ");
                        }
                        else
                            currentSegment.AddBookmark(bm, true, false);
                    }
                }
                else
                    CreateSegment(seg);
            }
        }

        string MergeStrings(string stringA, string stringB, string joinString)
        {
            // Null and empty are treated alike. Examples: (null, "") gives "", ("A", "A") gives
            // "A", ("", "B") gives "B", and ("A", "B", " - ") gives "A - B".
            if (string.IsNullOrEmpty(stringA) && string.IsNullOrEmpty(stringB))
                return string.Empty;

            if (stringA == stringB)
                return stringA;

            if (string.IsNullOrEmpty(stringA) && !string.IsNullOrEmpty(stringB))
                return stringB;

            if (string.IsNullOrEmpty(stringB) && !string.IsNullOrEmpty(stringA))
                return stringA;

            return string.Format("{0}{1}{2}", stringA, joinString, stringB);
        }

        // Remove all unsaved data
        public virtual void PurgeUnsavedData()
        {
            // Deletes from disk every file of the bookmarks still listed in UnsavedBookmarks, in
            // both collections, then empties those lists. The video file is removed only for video
            // bookmarks; the other paths are tried for every bookmark, and empty or missing paths
            // are skipped by PurgeFile.
            foreach (Segment seg in _segments)
            {
                foreach (Bookmark bm in seg.UnsavedBookmarks)
                {
                    PurgeFile(bm.ImageFilePath);
                    PurgeFile(bm.ThumbImageFilePath);
                    if (bm.IsVideoBookmark)
                        PurgeFile(bm.VideoFilePath);
                    PurgeFile(bm.AudioFilePath);
                    PurgeFile(bm.StaticReportImagePath);
                    PurgeFile(bm.DataFilePath);
                }

                seg.UnsavedBookmarks.Clear();
            }

            foreach (Segment seg in _rapidReports)
            {
                foreach (Bookmark bm in seg.UnsavedBookmarks)
                {
                    PurgeFile(bm.ImageFilePath);
                    PurgeFile(bm.ThumbImageFilePath);
                    if (bm.IsVideoBookmark)
                        PurgeFile(bm.VideoFilePath);
                    PurgeFile(bm.AudioFilePath);
                    PurgeFile(bm.StaticReportImagePath);
                    PurgeFile(bm.DataFilePath);
                }

                seg.UnsavedBookmarks.Clear();
            }
        }

        // Recycle the files of all deleted bookmarks
        public virtual void PurgeDeletedData()
        {
            // Same walk as PurgeUnsavedData, but over DeletedBookmarks, and the files go to the
            // recycle bin instead of being deleted.
            foreach (Segment seg in _segments)
            {
                foreach (Bookmark bm in seg.DeletedBookmarks)
                {
                    RecycleFile(bm.ImageFilePath);
                    RecycleFile(bm.ThumbImageFilePath);
                    if (bm.IsVideoBookmark)
                        RecycleFile(bm.VideoFilePath);
                    RecycleFile(bm.AudioFilePath);
                    RecycleFile(bm.StaticReportImagePath);
                    RecycleFile(bm.DataFilePath);
                }
                seg.DeletedBookmarks.Clear();
            }
            foreach (Segment seg in _rapidReports)
            {
                foreach (Bookmark bm in seg.DeletedBookmarks)
                {
                    RecycleFile(bm.ImageFilePath);
                    RecycleFile(bm.ThumbImageFilePath);
                    if (bm.IsVideoBookmark)
                        RecycleFile(bm.VideoFilePath);
                    RecycleFile(bm.AudioFilePath);
                    RecycleFile(bm.StaticReportImagePath);
                    RecycleFile(bm.DataFilePath);
                }
                seg.DeletedBookmarks.Clear();
            }
        }

        // Remove segment
        public virtual void RemoveSegment(Segment segment)
        {
            // Ignores null, segments owned by another job and segments in neither collection. The
            // folder is deleted recursively only when it exists and differs from the job folder;
            // that test reads segment.Job, so it must run before Job is cleared at the end.
            // Deletion errors are swallowed, so the segment is detached even when its files
            // remain.
            if (segment == null)
                return;

            if (segment.Job != this)
                return;

            if (!_segments.Contains(segment) && !_rapidReports.Contains(segment))
                return;

            if (_segments.Contains(segment))
                _segments.Remove(segment);
            if (_rapidReports.Contains(segment))
                _rapidReports.Remove(segment);

            if (Directory.Exists(segment.Path) && segment.Path != segment.Job.AbsoluteFolderPath)
            {
                try
                {
                    DirectoryEx.Delete(segment.Path, true, true);
                }
                catch (Exception)
                {
                }
            }

            segment.Job = null;
        }

        public Segment CreateReportSegment(DateTime sentTime, string name, List<string> sentTo, List<string> sentCC, string subject, string content)
        {
            // The folder name joins the localized generic report title and the given name with an
            // underscore, then passes it through CleanupFileName with "-".
            var folderName = Utilities.CleanupFileName(String.Format("{0}_{1}", Locale.LocaleSelector.GetValue("GenericReportTitle"), name), "-");
            // Fall back to a time-based folder name when the cleaned-up name is empty
            if (string.IsNullOrEmpty(folderName))
                folderName = DateTime.Now.ToString("yyyy-MM-dd@hh-mm-ss").Replace('/', '-');

            // GetCopyFolderName receives the full path and "_"; only the last component of its
            // result is kept as the segment's folder name.
            var uniqueFolderName = Utilities.GetCopyFolderName(Path.Combine(AbsoluteFolderPath, folderName), "_");
            var uniqueDirectory = new DirectoryInfo(uniqueFolderName);
            folderName = uniqueDirectory.Name;
            // Recipients are joined with "; ", so ["a", "b"] becomes "a; b". The source
            // "rapidreport" is what CreateSegment(Segment) and AddSegment test when routing a
            // segment into RapidReports.
            Segment rapidReport = new Segment(DatabaseItem.InvalidId, Guid.NewGuid(), this, folderName, name,
                string.Join("; ", sentTo.ToArray()), string.Join("; ", sentCC.ToArray()), subject, content, "",
                "rapidreport", "", "", sentTime, DateTime.Now, DateTime.Now, "");
            _rapidReports.Add(rapidReport);

            // The directory is created only after the segment has been added to RapidReports.
            if (!Directory.Exists(rapidReport.Path))
                Directory.CreateDirectory(rapidReport.Path);

            return rapidReport;
        }

        public Segment CreateSegment(string segmentName)
        {
            // The folder name is the current time in the same pattern CreateReportSegment falls
            // back to.
            string folderName = DateTime.Now.ToString("yyyy-MM-dd@hh-mm-ss").Replace('/', '-');

            var uniqueFolderName = Utilities.GetCopyFolderName(Path.Combine(AbsoluteFolderPath, folderName), "_");
            var uniqueDirectory = new DirectoryInfo(uniqueFolderName);
            folderName = uniqueDirectory.Name;
            Segment segment = new Segment(DatabaseItem.InvalidId, Guid.NewGuid(), this, folderName, segmentName, "", "", "", "", "", "", "", "", DateTime.Now, DateTime.Now, DateTime.Now, "");
            _segments.Add(segment);

            if (!Directory.Exists(segment.Path))
                Directory.CreateDirectory(segment.Path);

            return segment;
        }

        public string CreateSegment(Segment segment)
        {
            // The source segment's relative path is the starting point for the name. The method
            // returns the full path from GetCopyFolderName, while the new segment stores only its
            // last component; no directory is created and no files are copied.
            string folderName = Utilities.GetCopyFolderName(Path.Combine(AbsoluteFolderPath, segment.RelativePath), "_");
            // The copy keeps UniqueId, takes InvalidId and gets the current time as
            // LastModifiedTime.
            Segment newSegment = new Segment(DatabaseItem.InvalidId, segment.UniqueId, this,
                new DirectoryInfo(folderName).Name, segment.SegmentTitle, segment.SegmentPurpose, segment.SegmentQuote, segment.SegmentReasonForCall,
                segment.SegmentDescription, segment.SegmentPrivateNote, segment.SegmentSource,
                segment.SegmentRecommendedAction, segment.SegmentSummary, segment.StartTime, segment.EndTime,
                DateTime.Now, segment.MetaData.ToString());
            CopyContactData(segment.Customer, newSegment.Customer, true);
            CopyContactData(segment.Inspector, newSegment.Inspector, true);
            CopyAddressData(segment.Location, newSegment.Location, true);
            CopyBookmarks(segment.Bookmarks, newSegment.Bookmarks, newSegment, true);
            // Segments whose source is "rapidreport", in any case, go to RapidReports; all others
            // go to Segments.
            if (segment.SegmentSource.ToLowerInvariant() != "rapidreport")
                _segments.Add(newSegment);
            else
                _rapidReports.Add(newSegment);

            return folderName;
        }

        public void AddSegment(Segment segment)
        {
            CopyContactData(segment.Customer, segment.Customer, true);
            CopyContactData(segment.Inspector, segment.Inspector, true);
            CopyAddressData(segment.Location, segment.Location, true);
            CopyBookmarks(segment.Bookmarks, segment.Bookmarks, segment, true);
            // The given instance itself is added, routed by source the same way as in
            // CreateSegment(Segment).
            if (segment.SegmentSource.ToLowerInvariant() != "rapidreport")
                _segments.Add(segment);
            else
                _rapidReports.Add(segment);
        }

        public void FixSegments()
        {
            foreach (var segment in Segments)
            {
                // Only segments with an empty RelativePath are changed. A new folder named by the
                // current 24-hour time is created under segment.Path, and each bookmark file that
                // exists is moved there under its relative name, the thumbnail under its file
                // name. An exception stops the remaining moves, but RelativePath is still set to
                // the new folder name.
                if (string.IsNullOrEmpty(segment.RelativePath))
                {
                    string segmentFolderName = Utilities.GetCopyFolderName(Path.Combine(segment.Path, DateTime.Now.ToString("yyyy-MM-dd@HH-mm-ss")), "_");
                    Directory.CreateDirectory(segmentFolderName);

                    try
                    {
                        foreach (var bookmark in segment.Bookmarks)
                        {
                            if (File.Exists(bookmark.ImageFilePath))
                                File.Move(bookmark.ImageFilePath, Path.Combine(segmentFolderName, bookmark.RelativeImageFilePath));
                            if (File.Exists(bookmark.ThumbImageFilePath) && bookmark.ThumbImageFilePath != null)
                                File.Move(bookmark.ThumbImageFilePath, Path.Combine(segmentFolderName, Path.GetFileName(bookmark.ThumbImageFilePath)));
                            if (File.Exists(bookmark.DataFilePath))
                                File.Move(bookmark.DataFilePath, Path.Combine(segmentFolderName, bookmark.RelativeDataFilePath));
                            if (File.Exists(bookmark.VideoFilePath))
                                File.Move(bookmark.VideoFilePath, Path.Combine(segmentFolderName, bookmark.RelativeVideoFilePath));
                            if (File.Exists(bookmark.AutoLogFilePath))
                                File.Move(bookmark.AutoLogFilePath, Path.Combine(segmentFolderName, bookmark.RelativeAutoLogFilePath));
                            if (File.Exists(bookmark.AudioFilePath))
                                File.Move(bookmark.AudioFilePath, Path.Combine(segmentFolderName, bookmark.RelativeAudioFilePath));
                        }
                    }
                    catch (Exception)
                    {
                    }
                    segment.RelativePath = new DirectoryInfo(segmentFolderName).Name;
                }
            }
        }

        public void SaveWithoutModify()
        {
            // The flag is set only around this call so Save leaves every LastModifiedTime
            // untouched.
            _ignoreModifiedFlag = true;
            Save();
            _ignoreModifiedFlag = false;
        }
        #endregion

        #region Private Methods

        private void PurgeFile(string filePath)
        {
            // Empty paths and missing files are skipped; a failed delete is written to the console
            // and otherwise ignored, so one bad file does not stop a purge.
            try
            {
                if (!string.IsNullOrEmpty(filePath))
                {
                    if (File.Exists(filePath))
                        File.Delete(filePath);
                }
            }
            catch (Exception error)
            {
                System.Console.WriteLine(error.Message);
            }
        }

        private void RecycleFile(string filePath)
        {
            // Same rules as PurgeFile, except that an existing file is moved to the recycle bin
            // instead of being deleted.
            try
            {
                if (!string.IsNullOrEmpty(filePath))
                {
                    if (File.Exists(filePath))
                        FileEx.MoveToRecycleBin(filePath);
                }
            }
            catch (Exception error)
            {
                System.Console.WriteLine(error.Message);
            }
        }

        private void UpdateAllBookmarkList()
        {
            // Rebuilds AllBookmarks in place instead of replacing it, so bound views see only the
            // real removals and additions. Bookmarks no longer present are removed, those still
            // present keep their position, and new ones are appended in segment order. For
            // example, current [A, B, C] with segments holding [B, D] gives [B, D]: A and C
            // removed, B kept, D added.
            var bookmarks = new List<Bookmark>();
            foreach (Segment seg in Segments)
            {
                foreach (Bookmark bm in seg.Bookmarks)
                {
                    bookmarks.Add(bm);
                }
            }

            for (int i = 0; i < _allBookmarks.Count; i++)
            {
                var bookmark = _allBookmarks[i];
                if (!bookmarks.Contains(bookmark))
                {
                    _allBookmarks.RemoveAt(i);
                    // Stepping back after RemoveAt keeps the loop on the element that slid into
                    // this index.
                    i--;
                }
                else
                    bookmarks.Remove(bookmark);
            }

            foreach (var bookmark in bookmarks)
            {
                _allBookmarks.Add(bookmark);
            }
        }

        private void UpdateUniqueFaults()
        {
            // Only selected bookmarks contribute, and the first code seen for each MajorCode wins:
            // selected codes X1, X2, Y1 with majors X, X, Y keep X1 and Y1. The collection is then
            // diffed like AllBookmarks, so an existing entry stays while its MajorCode is still
            // present, even when a different sub code now comes first.
            var allCodes = new Dictionary<string, FaultCodes.FaultSubCode>();
            foreach (Bookmark bookmark in _allBookmarks)
            {
                if (bookmark.IsSelected)
                {
                    foreach (var code in bookmark.FaultCodes)
                    {
                        if (!allCodes.ContainsKey(code.MajorCode))
                            allCodes[code.MajorCode] = code;
                    }
                }
            }

            for (int i = 0; i < _uniqueFaultCodes.Count; i++)
            {
                if (!allCodes.ContainsKey(_uniqueFaultCodes[i].MajorCode))
                {
                    _uniqueFaultCodes.RemoveAt(i);
                    i--;
                }
                else
                    allCodes.Remove(_uniqueFaultCodes[i].MajorCode);
            }

            foreach (var code in allCodes)
            {
                _uniqueFaultCodes.Add(code.Value);
            }
        }
        #endregion

        #region Virutal
        /// <summary>
        /// Subclasses override this so Clone returns their own type.
        /// </summary>
        protected virtual Job CreateDerivedJobClass()
        {
            return new Job();
        }

        internal virtual Job CloneValues(Job clone, Boolean copyItemId)
        {
            // With copyItemId false the clone keeps whatever ItemId it already had. The clone's
            // setters and collection changes mark it dirty during copying, so HasChanged is copied
            // after all of them to end up equal to the source's value. Setting AbsoluteFolderPath
            // also makes the clone adopt the loaded state of a registered job for that folder, and
            // the workspace reference is shared, not copied.
            if (copyItemId)
                clone.ItemId = this.ItemId;
            clone.UniqueId = this.UniqueId;
            clone.AbsoluteFolderPath = this.AbsoluteFolderPath;
            clone.JobId = this.JobId;
            clone.JobName = this.JobName;
            clone.DefaultsSaved = this.DefaultsSaved;
            clone.HasUploads = this.HasUploads;
            clone.Description = this.Description;
            clone.DistanceDisplayPrecision = this.DistanceDisplayPrecision;
            clone.DistanceDisplayUnits = this.DistanceDisplayUnits;
            clone.StartTime = this.StartTime;
            clone.EndTime = this.EndTime;
            clone.LastModifiedTime = this.LastModifiedTime;
            // Copies the whole metadata, which also carries the metadata-backed settings such as
            // Group, ViewType and Status.
            clone.MetaData.CopyValuesFrom(this.MetaData);
            clone.PrivateNote = this.PrivateNote;
            clone.ReasonForCall = this.ReasonForCall;
            clone.SortType = this.SortType;
            clone.ViewType = this.ViewType;
            clone.Status = this.Status;
            clone.Source = this.Source;
            clone.Version = this.Version;
            clone.Serial = this.Serial;
            clone.UseCustomerAddress = this.UseCustomerAddress;
            clone.Group = this.Group;
            clone.WorkSpace = this.WorkSpace;

            CopyContactData(this._customer, clone._customer, copyItemId);
            CopyContactData(this._inspector, clone._inspector, copyItemId);
            CopyAddressData(this._location, clone._location, copyItemId);
            // Cleared first so any segments the clone already held are not kept beside the copies.
            clone._segments.Clear();
            clone._rapidReports.Clear();
            CopySegments(this._segments, clone._segments, clone, copyItemId);
            CopySegments(this._rapidReports, clone.RapidReports, clone, copyItemId);

            clone.HasChanged = this.HasChanged;
            clone.IsLiveJob = this.IsLiveJob;
            clone.JobSize = this.JobSize;
            clone.IsNew = this.IsNew;
            clone.RenameSkipped = this.RenameSkipped;
            clone.NameStyle = this.NameStyle;
            clone.HasOpened = this.HasOpened;
            clone.OpenedCount = this.OpenedCount;
            clone.KeepOpenedState = this.KeepOpenedState;

            return clone;
        }

        #endregion
        /// <summary>
        /// Each segment is rebuilt as a new Segment owned by job, with contacts, location and
        /// bookmarks deep-copied; ItemIds are kept only when copyItemId is true, UniqueIds always.
        /// </summary>
        internal static void CopySegments(ICollection<Segment> src, ICollection<Segment> dst, Job job, bool copyItemId)
        {
            // Add segments
            foreach (var segment in src)
            {
                var cSegment = new Segment(copyItemId ? segment.ItemId : DatabaseItem.InvalidId, segment.UniqueId, job, segment.RelativePath, segment.SegmentTitle, segment.SegmentPurpose, segment.SegmentQuote, segment.SegmentReasonForCall, segment.SegmentDescription, segment.SegmentPrivateNote, segment.SegmentSource, segment.SegmentRecommendedAction, segment.SegmentSummary, segment.StartTime, segment.EndTime, segment.LastModifiedTime, segment.MetaData.ToString());
                // The sort type is applied directly because the copy's owner may not have attached
                // its collection handler yet.
                cSegment.SetSortType(segment.SortType);

                CopyContactData(segment.Customer, cSegment.Customer, copyItemId);
                CopyContactData(segment.Inspector, cSegment.Inspector, copyItemId);
                CopyAddressData(segment.Location, cSegment.Location, copyItemId);
                CopyBookmarks(segment.Bookmarks, cSegment.Bookmarks, cSegment, copyItemId);
                dst.Add(cSegment);
            }
        }

        /// <summary>
        /// Each copy is built with the target segment as owner, filled by CopyBookmark and attached
        /// through AddBookmark(cBookmark, false, false).
        /// </summary>
        internal static void CopyBookmarks(ICollection<Bookmark> src, ICollection<Bookmark> dst, Segment segment, bool copyItemId)
        {
            foreach (var bookmark in src)
            {
                var cBookmark = new Bookmark(copyItemId ? bookmark.ItemId : DatabaseItem.InvalidId, bookmark.UniqueId,
                    bookmark.Type, bookmark.IsSelected, bookmark.Note, bookmark.PrivateNote, bookmark.RelativeVideoFilePath,
                    bookmark.RelativeImageFilePath, bookmark.RelativeAudioFilePath, bookmark.RelativeDataFilePath,
                    bookmark.MetaData.ToString(), bookmark.TimeStamp, bookmark.CountInCentimeters, segment);
                CopyBookmark(bookmark, cBookmark);
                segment.AddBookmark(cBookmark, false, false);
            }
        }

        /// <summary>
        /// Fault code objects are shared, not cloned, and the list is cleared first so repeated
        /// copies do not pile up. The thumbnail source is cleared after the paths change.
        /// MediaFileInfo is taken only when the destination has none, and then the same object is
        /// shared.
        /// </summary>
        internal static void CopyBookmark(Bookmark src, Bookmark dst)
        {
            dst.FaultCodes.Clear();
            foreach (var fault in src.FaultCodes)
            {
                dst.FaultCodes.Add(fault);
            }

            dst.RelativeAutoLogFilePath = src.RelativeAutoLogFilePath;
            dst.RelativeParentVideoFilePath = src.RelativeParentVideoFilePath;
            dst.RelativeParentImageFilePath = src.RelativeParentImageFilePath;
            dst.RelativeThumbImageFilePath = src.RelativeThumbImageFilePath;
            dst.RelativeStaticReportImagePath = src.RelativeStaticReportImagePath;
            dst.RelativeDataFilePath = src.RelativeDataFilePath;
            dst.RelativeImageFilePath = src.RelativeImageFilePath;
            dst.RelativeVideoFilePath = src.RelativeVideoFilePath;
            dst.RelativeAudioFilePath = src.RelativeAudioFilePath;
            dst.AutoLogFrameNumber = src.AutoLogFrameNumber;
            dst.ClearThumbImageFileSource();

            dst.IsVideoClip = src.IsVideoClip;
            dst.Priority = src.Priority;

            dst.VideoFrameNumber = src.VideoFrameNumber;

            dst.Source = src.Source;
            dst.Type = src.Type;
            dst.IsSelected = src.IsSelected;
            dst.Note = src.Note;
            dst.PrivateNote = src.PrivateNote;
            dst.TimeStamp = src.TimeStamp;
            dst.CountInCentimeters = src.CountInCentimeters;
            dst.DistanceDisplayUnits = src.DistanceDisplayUnits;
            dst.DistanceDisplayPrecision = src.DistanceDisplayPrecision;
            dst.PreferredIndex = src.PreferredIndex;
            dst.MetaData.FromString(src.MetaData.ToString());
            if (dst.MediaFileInfo == null && src.MediaFileInfo != null)
            {
                dst.MediaFileInfo = src.MediaFileInfo;
            }
        }

        /// <summary>
        /// CopyValuesFrom handles the contact values; identity fields and all four addresses are
        /// copied here, and ItemId only when copyItemId is true.
        /// </summary>
        internal static void CopyContactData(Contact src, Contact dst, Boolean copyItemId)
        {
            dst.CopyValuesFrom(src);
            if (copyItemId)
                dst.ItemId = src.ItemId;
            dst.UniqueId = src.UniqueId;
            CopyAddressData(src.Address, dst.Address, copyItemId);
            CopyAddressData(src.BusinessAddress, dst.BusinessAddress, copyItemId);
            CopyAddressData(src.BillingAddress, dst.BillingAddress, copyItemId);
            CopyAddressData(src.OtherAddress, dst.OtherAddress, copyItemId);
        }

        /// <summary>
        /// UniqueId and ContactId are always copied; ItemId only when copyItemId is true.
        /// </summary>
        internal static void CopyAddressData(Address src, Address dst, Boolean copyItemId)
        {
            dst.CopyValuesFrom(src);
            if (copyItemId)
                dst.ItemId = src.ItemId;
            dst.UniqueId = src.UniqueId;
            dst.ContactId = src.ContactId;
        }

        #region OnHandlers

        /// <summary>
        /// Any customer property change is reported as a change of Customer and marks the job
        /// changed; the inspector and location handlers below do the same.
        /// </summary>
        void customer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("Customer");
            HasChanged = true;
        }

        private void inspector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("Inspector");
            HasChanged = true;
        }

        private void location_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("Location");
            HasChanged = true;
        }

        void segmentData_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // New segments get the property handler and the job's current sort type; removed ones
            // lose the handler. Both collections share this handler, but the bookmark rebuild
            // reads only Segments.
            if (e.NewItems != null)
                foreach (Segment seg in e.NewItems)
                {
                    seg.PropertyChanged += this.segmentData_PropertyChanged;
                    seg.SetSortType(_sortType);
                }
            if (e.OldItems != null)
                foreach (Segment seg in e.OldItems)
                {
                    seg.PropertyChanged -= this.segmentData_PropertyChanged;
                }

            OnPropertyChanged("Segments");
            OnPropertyChanged("HeadlineImages");
            UpdateAllBookmarkList();
            UpdateUniqueFaults();
            HasChanged = true;
        }

        void segmentData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("Segments");
            OnPropertyChanged("HeadlineImages");

            // While a segment is sorting, its Bookmarks notifications skip the rebuild; Segments
            // and HeadlineImages are still raised and the job is still marked changed.
            if (!((Segment)sender).IsSorting)
            {
                if (e.PropertyName == "Bookmarks")
                {
                    UpdateAllBookmarkList();
                    UpdateUniqueFaults();
                }
            }

            // These two names are forwarded unchanged so listeners on the job see bookmark sort
            // and add events from any segment.
            if (e.PropertyName == "SortedBookmarks")
                OnPropertyChanged("SortedBookmarks");
            else if (e.PropertyName == "BookmarkAdded")
                OnPropertyChanged("BookmarkAdded");

            HasChanged = true;
        }

        private bool _defaultsSaved = false;
        private bool _hasChanged = false;
        private bool _groupChanged = false;
        /// <summary>
        /// Set only by LoadForDisplay after a successful load.
        /// </summary>
        private bool _fullyLoaded = false;
        private bool _isNew = false;
        /// <summary>
        /// True only while SaveWithoutModify is running Save.
        /// </summary>
        private bool _ignoreModifiedFlag = false;
        /// <summary>
        /// Kept equal across every live instance for the same folder by the IsCurrentlyLoaded and
        /// AbsoluteFolderPath setters.
        /// </summary>
        private bool _isCurrentlyLoaded = false;
        #endregion
    }
}
// ReSharper restore RedundantUsingDirective

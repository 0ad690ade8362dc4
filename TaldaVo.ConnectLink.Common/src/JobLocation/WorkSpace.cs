using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Common.JobLocation
{
    /// <summary>
    /// A folder that holds job folders (a "workspace"), on a local or external drive. Every job
    /// of every workspace is indexed in the application's jobs.jdb3; each job also keeps its own
    /// job database in its folder. Live workspaces are registered so a folder can be mapped
    /// back to its workspace.
    /// </summary>
    public class WorkSpace : INotifyPropertyChanged
    {
        public const string JobDbFileName = "joblog.jdb3";
        public const string DataLogWorkspaceName = "DataLogs";
        public const string RecycledFolderName = "_Recycled";
        public const string TutorialFileName = "autorun.hq";

        private static readonly List<WorkSpace> msWorkSpaces = new List<WorkSpace>();
        private static readonly object msLock = new object();

        private readonly ObservableCollection<Job> mJobs = new ObservableCollection<Job>();
        private string mName;
        private WorkspaceType mType;
        private WorkspaceStatus mStatus = WorkspaceStatus.Online;
        private readonly List<Exception> mJobErrors = new List<Exception>();
        private WorkSpace mRecycled;
        private long mSize;

        /// <summary>
        /// Told how far a load of this workspace's jobs has come; may stop it by returning false.
        /// </summary>
        public static IWorkspaceLoadProgress LoaderProgress { get; set; }

        /// <summary>
        /// The window thread's dispatcher; the job lists, which windows show, change on it.
        /// </summary>
        public static Dispatcher MainDispatcher { get; set; }

        private WorkSpace(DirectoryInfo info, string driveId, string driveName, WorkspaceType type)
        {
            Location = info.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            DriveId = driveId ?? string.Empty;
            DriveName = driveName ?? string.Empty;
            mName = info.Name;
            mType = type;
        }

        public WorkSpace(string location, string name, WorkspaceType type)
            : this(new DirectoryInfo(location), null, null, type)
        {
            mName = name;
        }

        #region Properties
        public string Location { get; private set; }
        public string DriveId { get; private set; }
        public string DriveName { get; private set; }

        /// <summary>
        /// The job index that this workspace's jobs are saved to.
        /// </summary>
        public string DatabaseName
        {
            get { return Path.Combine(Utilities.GetAppStoragePath(), "jobs.jdb3"); }
        }

        public string Name
        {
            get { return mName; }
            set { mName = value; OnPropertyChanged("Name"); }
        }

        public WorkspaceType Type
        {
            get { return mType; }
            set { mType = value; OnPropertyChanged("Type"); }
        }

        public WorkspaceStatus Status
        {
            get { return mStatus; }
            set { mStatus = value; OnPropertyChanged("Status"); }
        }

        public ObservableCollection<Job> Jobs
        {
            get { return mJobs; }
        }

        /// <summary>
        /// Job folders of the workspace that could not be read by the last load.
        /// </summary>
        public List<Exception> JobErrors
        {
            get { return mJobErrors; }
        }

        /// <summary>
        /// The recycle bin of the workspace: its "_Recycled" folder, a workspace of its own. A
        /// recycle bin has none.
        /// </summary>
        public WorkSpace Recycled
        {
            get
            {
                if (mRecycled == null && mType != WorkspaceType.RecycleBin)
                {
                    mRecycled = CreateWorkSpace(new DirectoryInfo(Path.Combine(Location, RecycledFolderName)), DriveId, DriveName, null, false, WorkspaceType.RecycleBin);
                    mRecycled.Status = mStatus;
                }
                return mRecycled;
            }
        }

        /// <summary>
        /// The size of the workspace's folder in bytes, as last measured by its properties window.
        /// </summary>
        public long Size
        {
            get { return mSize; }
            set { mSize = value; OnPropertyChanged("Size"); }
        }

        /// <summary>
        /// The pattern that jobs imported into this workspace are renamed by (the preference
        /// RenameImportString).
        /// </summary>
        public string NameStyle { get; set; }

        /// <summary>
        /// True for the drive of a device (a locator's USB storage), which gets no workspace tab.
        /// </summary>
        public bool IsDeviceInterface { get; set; }

        /// <summary>
        /// The auto-run file at the top of the workspace (the same name a tutorial job keeps in
        /// its own folder); it names the folder of the tutorial job to open.
        /// </summary>
        public string TutorialPath
        {
            get { return Path.Combine(Location, TutorialFileName); }
        }

        public bool HasTutorialFile
        {
            get { return File.Exists(TutorialPath); }
        }
        #endregion

        #region Creation and lookup
        public static WorkSpace CreateWorkSpace(DirectoryInfo info, string volumeId, string volumeName)
        {
            return CreateWorkSpace(info, volumeId, volumeName, null, false, WorkspaceType.Default);
        }

        /// <summary>
        /// Returns the registered workspace of the folder, or registers a new one. The jobs of the
        /// given list that live in the folder are attached to it; with loadJobs, the job folders
        /// found on disk that the list lacks are read from their own job database too.
        /// </summary>
        public static WorkSpace CreateWorkSpace(DirectoryInfo info, string volumeId, string volumeName, List<Job> allJobs, bool loadJobs, WorkspaceType type)
        {
            WorkSpace workspace;
            lock (msLock)
            {
                workspace = FindRegistered(info.FullName);
                if (workspace == null)
                {
                    workspace = new WorkSpace(info, volumeId, volumeName, type);
                    msWorkSpaces.Add(workspace);
                }
            }

            if (allJobs != null)
            {
                foreach (Job job in allJobs.Where(j => workspace.Contains(j.AbsoluteFolderPath)))
                    workspace.AddJob(job);
            }

            if (loadJobs && Directory.Exists(workspace.Location))
                workspace.LoadJobsFromDisk();

            return workspace;
        }

        public static WorkSpace CreateExternalWorkspace(DirectoryInfo info, string volumeId, string volumeName)
        {
            WorkSpace workspace = CreateWorkSpace(info, volumeId, volumeName, null, true, WorkspaceType.External);
            workspace.Status = WorkspaceStatus.Removable;
            return workspace;
        }

        /// <summary>
        /// The registered workspace whose folder is the given one, or null.
        /// </summary>
        public static WorkSpace FindWorkSpace(DirectoryInfo info)
        {
            if (info == null)
                return null;
            lock (msLock)
                return FindRegistered(info.FullName);
        }

        public static List<WorkSpace> FindWorkSpacesOfType(WorkspaceType type)
        {
            lock (msLock)
                return msWorkSpaces.Where(w => w.Type == type).ToList();
        }

        /// <summary>
        /// Unregisters the workspace of the folder, so that it is no longer found.
        /// </summary>
        public static void RemoveWorkSpaceReference(DirectoryInfo info)
        {
            lock (msLock)
                msWorkSpaces.RemoveAll(w => SamePath(w.Location, info.FullName));
        }

        /// <summary>
        /// The job loaded in any workspace whose folder holds the given job folder or file; a job
        /// folder outside them is read with its parent folder as an external workspace.
        /// </summary>
        public static Job TryGetJob(string path)
        {
            List<WorkSpace> workspaces;
            lock (msLock)
                workspaces = msWorkSpaces.ToList();
            string folder = File.Exists(path) ? Path.GetDirectoryName(path) : path;
            return workspaces.Select(w => w.TryFindJob(folder)).FirstOrDefault(j => j != null) ?? CreateWorkSpace(new DirectoryInfo(Path.GetDirectoryName(folder)), "", "", null, true, WorkspaceType.External).TryFindJob(folder);
        }

        private static WorkSpace FindRegistered(string location)
        {
            return msWorkSpaces.FirstOrDefault(w => SamePath(w.Location, location));
        }

        private static bool SamePath(string a, string b)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            return string.Equals(Path.GetFullPath(a).TrimEnd(separators), Path.GetFullPath(b).TrimEnd(separators),
                Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }
        #endregion

        #region Jobs
        public Job TryFindJob(string jobFolder)
        {
            return mJobs.FirstOrDefault(j => SamePath(j.AbsoluteFolderPath, jobFolder));
        }

        public void RemoveJob(Job job)
        {
            Job found = TryFindJob(job.AbsoluteFolderPath);
            if (found != null)
                OnMainThread(() => mJobs.Remove(found));
        }

        /// <summary>
        /// Puts the saved job into the list, in place of the instance held for its folder.
        /// </summary>
        public void RefreshJobBlocking(Job job)
        {
            Job found = TryFindJob(job.AbsoluteFolderPath);
            if (found == job)
                return;
            OnMainThread(() =>
            {
                if (found != null)
                    mJobs[mJobs.IndexOf(found)] = job;
                else
                    mJobs.Add(job);
            });
            job.WorkSpace = this;
        }

        public void RefreshJob(Job job)
        {
            RefreshJobBlocking(job);
        }

        /// <summary>
        /// The tutorial job that the auto-run file names (its folder in this workspace); with no
        /// folder named, the job of the workspace that carries its own auto-run file. Null when
        /// there is none.
        /// </summary>
        public Job TryGetTutorialJob(string tutorialContents)
        {
            string folder = (tutorialContents ?? string.Empty).Trim();
            if (folder.Length == 0)
                return mJobs.FirstOrDefault(j => j.IsTutorialJob);
            return TryFindJob(Path.Combine(Location, folder));
        }

        /// <summary>
        /// Deletes the workspace's auto-run file, so the tutorial opens only once. A failed delete
        /// is logged, not thrown.
        /// </summary>
        public void RemoveTutorialFile()
        {
            if (!HasTutorialFile || !Utilities.HasWriteAccess(Location))
                return;
            try
            {
                Utilities.RemoveReadOnly(TutorialPath);
                File.Delete(TutorialPath);
            }
            catch (Exception error)
            {
                new TaldaVo.Common.ClassLogger(TaldaVo.Common.LoggingLibrary.TaldaVo, "WorkSpace").CreateLogEntry(error, "RemoveTutorialFile",
                    string.Format("Unable to remove tutorial file at {0}", TutorialPath), "There was an error removing the workspace tutorial file");
            }
        }

        /// <summary>
        /// Drops the jobs and unregisters this workspace; its folder is left as it is.
        /// </summary>
        public void RemoveWorkspace()
        {
            OnMainThread(() => mJobs.Clear());
            RemoveWorkSpaceReference(new DirectoryInfo(Location));
        }

        /// <summary>
        /// Works the status out again from the folder: missing (an external drive that is not
        /// connected, or offline), read-only, or online.
        /// </summary>
        public void ResetStatus()
        {
            if (!Directory.Exists(Location))
                Status = mType == WorkspaceType.External ? WorkspaceStatus.ExternalDrive : WorkspaceStatus.Offline;
            else if (!Utilities.HasWriteAccess(Location))
                Status = WorkspaceStatus.ReadOnly;
            else
                Status = WorkspaceStatus.Online;
        }

        public bool IsExternalLocation()
        {
            return mType == WorkspaceType.External;
        }

        private bool Contains(string jobFolder)
        {
            if (string.IsNullOrEmpty(jobFolder))
                return false;
            DirectoryInfo parent = Directory.GetParent(jobFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            return parent != null && SamePath(parent.FullName, Location);
        }

        private void AddJob(Job job)
        {
            job.WorkSpace = this;
            if (TryFindJob(job.AbsoluteFolderPath) == null)
                OnMainThread(() => mJobs.Add(job));
        }

        private static void OnMainThread(Action action)
        {
            if (MainDispatcher != null && !MainDispatcher.CheckAccess())
                MainDispatcher.Invoke(DispatcherPriority.Normal, action);
            else
                action();
        }

        private void LoadJobsFromDisk()
        {
            mJobErrors.Clear();
            string[] folders = Directory.GetDirectories(Location)
                .Where(d => File.Exists(Path.Combine(d, JobDbFileName)) && TryFindJob(d) == null).ToArray();
            for (int i = 0; i < folders.Length; i++)
            {
                if (LoaderProgress != null && !LoaderProgress.JobLoadProgress(this, i, folders.Length))
                    return;
                try
                {
                    AddJob(new DatabaseJob(new FileInfo(Path.Combine(folders[i], JobDbFileName))));
                }
                catch (Exception error)
                {
                    mJobErrors.Add(error);
                }
            }
        }
        #endregion

        public override string ToString()
        {
            return Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

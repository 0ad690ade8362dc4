/*
 * Represents a job stored in its own database file, which it keeps alongside the workspace-wide
 * database. The constructors either load the first job from an existing file or build a new job
 * with one segment, deriving the file path from the folder. Saving writes the per-job file when
 * the workspace is writable, has space and is not external, then writes the workspace database,
 * and removes bookmarks the segments have marked as deleted. Move and Copy clone the job into a
 * new instance aimed at the destination workspace and save it with SaveBaseBlocking. Delete and
 * RemoveSegment take records out of the databases.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TaldaVo.ConnectLink.Common.Jobs
{
    public class DatabaseJob : Job
    {
        /// <summary>
        /// Full path of the per-job database file; Save, SaveBase, SaveBaseBlocking and
        /// RemoveSegment throw JobFileNotFoundJobException when it is null or empty.
        /// </summary>
        public string DatabaseFilePath { get; set; }

        /// <summary>
        /// Leaves every value at its default; CreateDerivedJobClass, Move and Copy fill the values
        /// in afterwards.
        /// </summary>
        public DatabaseJob()
        {
        }

        public DatabaseJob(FileInfo databaseFile)
        {
            // A null file and a missing file are rejected the same way, with the same exception.
            if (databaseFile == null || !databaseFile.Exists)
            {
                throw new JobFileNotFoundJobException("Job file not found or does not exist");
            }

            DatabaseFilePath = databaseFile.FullName;
            Database.JobConnector connector = new Database.JobConnector(DatabaseFilePath, true);
            // Only the first job the connector returns is used, and it is cloned into this
            // instance with false as the second CloneValues argument.
            var jobs = connector.GetJobs();
            jobs[0].CloneValues(this, false);
            // Set after cloning, so these override anything CloneValues copied; JobFileName
            // becomes the workspace's standard name even if the opened file has a different name.
            AbsoluteFolderPath = databaseFile.DirectoryName;
            JobFileName = JobLocation.WorkSpace.JobDbFileName;
        }

        /// <summary>
        /// Passes the title as the segment name, so the first segment's folder comes from the
        /// cleaned title, not from the timestamp, unless the title is null or empty.
        /// </summary>
        public DatabaseJob(string folderPath, string jobTitle)
        {
            CreateDatabaseJob(folderPath, jobTitle, jobTitle);
        }

        public DatabaseJob(string folderPath, string jobTitle, string segmentPathName)
        {
            CreateDatabaseJob(folderPath, jobTitle, segmentPathName);
        }

        /// <summary>
        /// Ensures the folder exists, stamps fixed source, version and serial values, starts the
        /// job now and adds one segment whose folder is created on disk. It only sets
        /// DatabaseFilePath; no database file is written here.
        /// </summary>
        private void CreateDatabaseJob(string folderPath, string jobTitle, string segmentPathName)
        {
            if (string.IsNullOrEmpty(folderPath))
            {
                // An empty folderPath is reported as ArgumentNullException, with no parameter
                // name.
                throw new ArgumentNullException();
            }

            if (!Directory.Exists(folderPath))
            {
                DirectoryEx.CreateDirectory(folderPath);
            }

            Source = "syvivex";
            Version = "";
            Serial = "";

            JobName = jobTitle;
            AbsoluteFolderPath = folderPath;
            StartTime = DateTime.Now;

            // By default the segment's folder and display name are both the start time formatted
            // as year-month-day@hour-minute-second.
            var segmentPath = StartTime.ToString("yyyy-MM-dd@hh-mm-ss").Replace('/', '-');
            var segmentName = segmentPath;

            // With a name given, the folder name is segmentPathName passed through
            // Utilities.CleanupFileName with "_", and the display name becomes the job title.
            if (!string.IsNullOrEmpty(segmentPathName))
            {
                segmentPath = Utilities.CleanupFileName(segmentPathName, "_");
                segmentName = jobTitle;
            }

            // The segment has DatabaseItem.InvalidId because it is not yet stored, and it gets a
            // new Guid; StartTime fills both of its first time arguments.
            var segment = new Segment(DatabaseItem.InvalidId, Guid.NewGuid(), this, segmentPath, segmentName, "", "", "", "", "", "", "",
                "", StartTime, StartTime, DateTime.Now, "");
            Segments.Add(segment);

            if (!Directory.Exists(segment.Path))
            {
                Directory.CreateDirectory(segment.Path);
            }

            // The database file always takes the workspace's standard job file name inside
            // folderPath.
            DatabaseFilePath = Path.Combine(folderPath, JobLocation.WorkSpace.JobDbFileName);
        }

        /// <summary>
        /// Changes the caller's videoBookmark to type "Video" before passing it with the new
        /// bookmark to Job.CopyBookmark, then attaches the result to the given segment.
        /// </summary>
        public void AddUserVideoCaptureBookmark(Bookmark videoBookmark, Segment segment, DateTime startTime,
           BookmarkSource source)
        {
            var bookmark = new Bookmark()
            {
                Source = source,
                TimeStamp = startTime
            };

            videoBookmark.Type = "Video";

            Job.CopyBookmark(videoBookmark, bookmark);
            bookmark.Segment = segment;
            // Distances are set from the segment's time range and counts, and the sort order from
            // the job's SortType.
            bookmark.SetDistances(segment.StartTime, segment.EndTime, segment.MinimumCount,
                segment.MaximumCount);
            bookmark.SetSortType(SortType);

            bookmark.Segment.AddBookmark(bookmark, true, true);
        }

        /// <summary>
        /// Same steps as AddUserVideoCaptureBookmark, except that the caller's bookmark is typed
        /// "Autolog".
        /// </summary>
        public void AddAutologVideoCaptureBookmark(Bookmark videoBookmark, Segment segment, DateTime startTime,
            BookmarkSource source)
        {
            var bookmark = new Bookmark()
            {
                Source = source,
                TimeStamp = startTime
            };

            videoBookmark.Type = "Autolog";

            Job.CopyBookmark(videoBookmark, bookmark);
            bookmark.Segment = segment;
            bookmark.SetDistances(segment.StartTime, segment.EndTime, segment.MinimumCount,
                segment.MaximumCount);
            bookmark.SetSortType(SortType);

            bookmark.Segment.AddBookmark(bookmark, true, true);
        }

        /// <summary>
        /// The new instance carries only DatabaseFilePath from this job; all other values are left
        /// to the caller.
        /// </summary>
        protected override Job CreateDerivedJobClass()
        {
            var job = new DatabaseJob
            {
                DatabaseFilePath = DatabaseFilePath
            };

            return job;
        }

        /// <summary>
        /// Removes this job from its current workspace list, clones it with true into a new
        /// instance and saves that instance into the destination.
        /// </summary>
        public override void Move(JobLocation.WorkSpace destination, string jobFolderName)
        {
            if (destination == null)
            {
                throw new ArgumentNullException();
            }

            //Remove from internal list
            WorkSpace.RemoveJob(this);

            var newJob = new DatabaseJob();
            CloneValues(newJob, true);

            newJob.WorkSpace = destination;
            newJob.WorkSpaceLocation = destination.Location;

            if (String.IsNullOrEmpty(jobFolderName))
            {
                // Keeps the source folder's last path part: a job in "D:\Work\JobA" moves to the
                // folder "JobA" under destination.Location.
                string sourceWorkspaceName = Path.GetFileName(this.AbsoluteFolderPath);
                if (sourceWorkspaceName != null)
                    newJob.AbsoluteFolderPath = Path.Combine(newJob.WorkSpace.Location, sourceWorkspaceName);
            }
            else
            {
                newJob.AbsoluteFolderPath = Path.Combine(newJob.WorkSpace.Location, jobFolderName);
            }

            // The database path follows the new folder, so saving writes a file at the
            // destination.
            newJob.DatabaseFilePath = Path.Combine(newJob.AbsoluteFolderPath, JobLocation.WorkSpace.JobDbFileName);

            // KeepOpenedState is set before the blocking save so the save sees it.
            newJob.KeepOpenedState = true;
            newJob.SaveBaseBlocking();
        }

        /// <summary>
        /// First reloads this job by ItemId from the application's "jobs.jdb3" database and, if
        /// found, replaces this job's customer, inspector, location and segments in place. It then
        /// clones with false into a new instance saved at the destination; unlike Move, it leaves
        /// this job in its workspace list.
        /// </summary>
        public override void Copy(JobLocation.WorkSpace destination, string jobFolderName)
        {
            if (destination == null)
            {
                throw new ArgumentNullException();
            }

            var dbpath = Path.Combine(Utilities.GetAppStoragePath(), "jobs.jdb3");
            var jobConnector = new Database.JobConnector(dbpath, false, true);

            var job = jobConnector.GetJob(this.ItemId);

            if (job != null)
            {
                CopyContactData(job.Customer, Customer, true);
                CopyContactData(job.Inspector, Inspector, true);
                CopyAddressData(job.Location, Location, true);
                // Segments are cleared before copying, so the reloaded list replaces the current
                // one instead of adding to it.
                this.Segments.Clear();
                CopySegments(job.Segments, this.Segments, this, true);
            }

            var newJob = new DatabaseJob();
            CloneValues(newJob, false);

            newJob.WorkSpace = destination;
            newJob.WorkSpaceLocation = destination.Location;

            if (String.IsNullOrEmpty(jobFolderName))
            {
                string sourceWorkspaceName = Path.GetFileName(this.AbsoluteFolderPath);
                if (sourceWorkspaceName != null)
                    newJob.AbsoluteFolderPath = Path.Combine(newJob.WorkSpace.Location, sourceWorkspaceName);
            }
            else
            {
                newJob.AbsoluteFolderPath = Path.Combine(newJob.WorkSpace.Location, jobFolderName);
            }

            newJob.DatabaseFilePath = Path.Combine(newJob.AbsoluteFolderPath, JobLocation.WorkSpace.JobDbFileName);

            newJob.KeepOpenedState = true;
            newJob.SaveBaseBlocking();
        }

        /// <summary>
        /// A null job is ignored silently.
        /// </summary>
        public override void CopyFromJob(Job job)
        {
           
            if (job == null)
            {
                return;
            }

            // The path comes from the source job's folder, so this instance writes to the source
            // job's database file.
            DatabaseFilePath = Path.Combine(job.AbsoluteFolderPath, JobLocation.WorkSpace.JobDbFileName);


            //Clone all the data here.
            job.CloneValues(this, true);

            this.AbsoluteFolderPath = job.AbsoluteFolderPath;
            this.JobFileName = JobLocation.WorkSpace.JobDbFileName;

            KeepOpenedState = true;
            var connector = new Database.JobConnector(DatabaseFilePath, false);
            // Writes only the per-job file; the workspace database is not touched here.
            connector.SaveJobsMiniDb(this);
        }

        public override void Save()
        {
            if (string.IsNullOrEmpty(DatabaseFilePath))
            {
                throw new JobFileNotFoundJobException("Job database not found");
            }

            var workspace = WorkSpace;

            if (workspace == null)
            {
                throw new WorkspaceNotFoundJobException("No workspace to save to");
            }

            WorkSpaceLocation = workspace.Location;

            // Deleted bookmarks from every segment are collected once and then removed from both
            // databases.
            List<Bookmark> deletedBookmarks = new List<Bookmark>();

            foreach (var segment in Segments)
            {
                deletedBookmarks.AddRange(segment.DeletedBookmarks);
            }

            //First save Mini to our local job.
            var connector = new Database.JobConnector(DatabaseFilePath);
            connector.RemoveBookmarks(deletedBookmarks);

            // When this test fails, the per-job file is skipped, but the workspace database below
            // is still written.
            if (HasWriteAccess && HasSpaceAvailable && WorkSpace.Type != WorkspaceType.External)
            {
                // IgnoreModifiedFlag selects the blocking save variant.
                if (IgnoreModifiedFlag)
                {
                    connector.SaveJobsMiniDbBlocking(this);
                }
                else
                {
                    connector.SaveJobsMiniDb(this);
                }
            }
            //Then save Base to the workspace.

            connector = new Database.JobConnector(workspace.DatabaseName);
            connector.RemoveBookmarks(deletedBookmarks);
            connector.SaveJobs(new List<Job> { this });

            // The base save runs only after both databases are written.
            base.Save();
        }

        /// <summary>
        /// Same steps as Save, without removing deleted bookmarks, and it also ends with base.Save.
        /// </summary>
        public override void SaveBase()
        {
            if (string.IsNullOrEmpty(DatabaseFilePath))
            {
                throw new JobFileNotFoundJobException("Job database not found");
            }

            var workspace = WorkSpace;

            if (workspace == null)
            {
                throw new WorkspaceNotFoundJobException("No workspace to save to");
            }

            WorkSpaceLocation = workspace.Location;

            var connector = new Database.JobConnector(DatabaseFilePath);

            if (HasWriteAccess && HasSpaceAvailable && WorkSpace.Type != WorkspaceType.External)
            {
                if (IgnoreModifiedFlag)
                {
                    connector.SaveJobsMiniDbBlocking(this);
                }
                else
                {
                    connector.SaveJobsMiniDb(this);
                }
            }

            connector = new Database.JobConnector(workspace.DatabaseName);
            connector.SaveJobs(new List<Job> { this });

            base.Save();
        }

        /// <summary>
        /// Unlike Save, this skips the write-access, space and external-workspace checks and does
        /// not update WorkSpaceLocation. It removes deleted bookmarks only from the workspace
        /// database and ends with base.SaveBase; Move and Copy rely on it.
        /// </summary>
        public void SaveBaseBlocking()
        {
            if (string.IsNullOrEmpty(DatabaseFilePath))
            {
                throw new JobFileNotFoundJobException("Job database not found");
            }

            var workspace = WorkSpace;

            if (workspace == null)
            {
                throw new WorkspaceNotFoundJobException("No workspace to save to");
            }

            List<Bookmark> deletedBookmarks = new List<Bookmark>();

            foreach (var segment in Segments)
            {
                deletedBookmarks.AddRange(segment.DeletedBookmarks);
            }

            var connector = new Database.JobConnector(DatabaseFilePath);
            connector.SaveJobMiniBaseBlocking(this);

            connector = new Database.JobConnector(workspace.DatabaseName);
            connector.RemoveBookmarks(deletedBookmarks);

            connector.SaveJobsBase(new List<Job> { this });

            base.SaveBase();
        }

        /// <summary>
        /// Removes the job from the workspace list and from the workspace database; the per-job
        /// file is left in place.
        /// </summary>
        public override void Delete()
        {
            WorkSpace.RemoveJob(this);

            var connector = new Database.JobConnector(WorkSpace.DatabaseName);
            connector.RemoveJobs(new List<Job> { this });
        }

        /// <summary>
        /// Rejects a segment owned by another job, deletes the segment from the workspace database
        /// and then from the per-job file, and only then removes it from memory.
        /// </summary>
        public override void RemoveSegment(Segment segment)
        {
            if (segment == null || segment.Job != this)
            {
                throw new JobException("Segment is null or does not belong to this job");
            }

            if (string.IsNullOrEmpty(DatabaseFilePath))
            {
                throw new JobFileNotFoundJobException("Job database not found");
            }

            var workspace = WorkSpace;

            if (workspace == null)
            {
                throw new WorkspaceNotFoundJobException("No workspace to save to");
            }

            var connector = new Database.JobConnector(workspace.DatabaseName);
            connector.RemoveUnloadedSegments(new List<Segment> { segment });

            connector = new Database.JobConnector(DatabaseFilePath);
            connector.RemoveUnloadedSegments(new List<Segment> { segment });

            base.RemoveSegment(segment);
        }
    }
}

using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.Jobs;
using Xunit;

namespace TaldaVo.ConnectLink.Common.Tests
{
    public class JobTests : TestBase
    {
        private static DatabaseJob NewJob(WorkSpace ws, string name)
        {
            // As the program creates a job: in a folder of the workspace, saved at once to its
            // job database and to the workspace index, then edited in the job window and saved.
            var job = new DatabaseJob(Path.Combine(ws.Location, name), name) { WorkSpace = ws, WorkSpaceLocation = ws.Location };
            job.Save();
            job.Customer.FirstName = "Ann";
            job.Customer.LastName = "Lee";
            job.Customer.BusinessAddress.City = "Leeds";
            job.Location.Street = "1 Main St";
            Segment segment = job.Segments[0];
            Bookmark first = segment.AddNewImageBookmark("a.jpg", "", 0, 250f, BookmarkSource.UserAdded, job.StartTime.AddMinutes(2));
            first.Note = "root intrusion";
            segment.AddNewImageBookmark("b.jpg", "", 0, 100f, BookmarkSource.UserAdded, job.StartTime.AddMinutes(1));
            job.CreateSegment("Second").AddNewMapBookmark("log.txt", BookmarkSource.File, job.StartTime);
            job.Save();
            return job;
        }

        internal static WorkSpace NewWorkSpace(string name)
        {
            return WorkSpace.CreateWorkSpace(new DirectoryInfo(TestEnvironment.NewFolder(name)), "", "", null, false, WorkspaceType.Jobs);
        }

        private static DatabaseJob Load(string jobFolder)
        {
            return new DatabaseJob(new FileInfo(Path.Combine(jobFolder, WorkSpace.JobDbFileName)));
        }

        private static List<Job> IndexedJobs()
        {
            return new JobConnector(Path.Combine(Utilities.GetAppStoragePath(), "jobs.jdb3"), false, true).GetJobs();
        }

        private static void CopyFolder(string source, string destination)
        {
            Directory.CreateDirectory(destination);
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(destination, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        [Fact]
        public void CreateSaveAndLoadJob()
        {
            WorkSpace ws = NewWorkSpace("ws");
            DatabaseJob job = NewJob(ws, "Job1");

            DatabaseJob loaded = Load(job.AbsoluteFolderPath);

            Assert.Equal("Job1", loaded.JobName);
            Assert.Equal(job.UniqueId, loaded.UniqueId);
            Assert.Equal("Ann Lee", loaded.Customer.FullName);
            Assert.Equal("Leeds", loaded.Customer.BusinessAddress.City);
            Assert.Equal("1 Main St", loaded.Location.Street);
            Assert.Equal(2, loaded.Segments.Count);
            Segment segment = loaded.Segments.First(s => s.UniqueId == job.Segments[0].UniqueId);
            // Bookmarks come back sorted by time, with their notes and counts.
            Assert.Equal(new[] { 100f, 250f }, segment.Bookmarks.Select(b => b.CountInCentimeters));
            Assert.Equal("root intrusion", segment.Bookmarks[1].Note);
            Assert.Equal(Path.Combine(segment.Path, "a.jpg"), segment.Bookmarks[1].ImageFilePath);
            Assert.True(loaded.Segments.Single(s => s.UniqueId != segment.UniqueId).Bookmarks.Single().IsMapBookmark);
        }
    
        [Fact]
        public void MoveCopyCloneAndDeleteJob()
        {
            WorkSpace source = NewWorkSpace("src");
            WorkSpace target = NewWorkSpace("dst");
            DatabaseJob job = NewJob(source, "Job2");

            Job clone = job.Clone();
            Assert.IsType<DatabaseJob>(clone);
            Assert.Equal(job.ItemId, clone.ItemId);
            Assert.Equal(job.AllBookmarks.Count, clone.AllBookmarks.Count);
            Assert.NotSame(job.Segments[0], clone.Segments[0]);

            // Copy: the program copies the folder, then the job records the copy as a new job.
            string copyFolder = Path.Combine(target.Location, "Job2-copy");
            CopyFolder(job.AbsoluteFolderPath, copyFolder);
            job.Copy(target, "Job2-copy");
            Assert.Equal("Job2", Load(copyFolder).JobName);
            Assert.NotNull(target.TryFindJob(copyFolder));
            Assert.Equal(2, IndexedJobs().Count(j => j.UniqueId == job.UniqueId));

            // Move: the folder is moved, then the job's index row follows it to the new workspace.
            string movedFolder = Path.Combine(target.Location, "Job2-moved");
            Directory.Move(job.AbsoluteFolderPath, movedFolder);
            job.Move(target, "Job2-moved");
            Assert.Null(source.TryFindJob(job.AbsoluteFolderPath));
            Job moved = target.TryFindJob(movedFolder);
            Assert.Equal(job.ItemId, moved.ItemId);
            Assert.Equal(movedFolder, IndexedJobs().Single(j => j.ItemId == job.ItemId).AbsoluteFolderPath);

            // Delete drops the job from its workspace and from the index.
            moved.Delete();
            Assert.Null(target.TryFindJob(movedFolder));
            Assert.DoesNotContain(IndexedJobs(), j => j.ItemId == job.ItemId);
        }

        [Fact]
        public void ViewJobsKeepTheLocationAddressType()
        {
            WorkSpace ws = NewWorkSpace("view");
            var job = new DatabaseJob(Path.Combine(ws.Location, "Job3"), "Job3") { WorkSpace = ws, WorkSpaceLocation = ws.Location };
            job.Location.AddressType = AddressType.Business;
            job.Segments[0].Location.AddressType = AddressType.Business;
            job.Save();

            Job view = new JobConnector(Path.Combine(Utilities.GetAppStoragePath(), "jobs.jdb3"), false, true).GetViewJobs().Single(j => j.UniqueId == job.UniqueId);
            Assert.Equal(AddressType.Business, view.Location.AddressType);
            Assert.Equal(AddressType.Business, view.Segments.Single().Location.AddressType);
        }

        [Fact]
        public void JobErrorsAreReported()
        {
            Assert.Throws<JobFileNotFoundJobException>(() => Load(TestEnvironment.NewFolder("nojob")));

            WorkSpace ws = NewWorkSpace("errors");
            var job = new DatabaseJob(Path.Combine(ws.Location, "Loose"), "Loose");
            Assert.Throws<WorkspaceNotFoundJobException>(() => job.Save());

            job.WorkSpace = ws;
            job.Save();
            var other = new DatabaseJob(Path.Combine(ws.Location, "Other"), "Other") { WorkSpace = ws };
            Assert.Throws<JobException>(() => job.RemoveSegment(other.Segments[0]));
            Assert.Single(job.Segments);
        }

        /// <summary>
        /// As an import with merging does it: the job in the destination folder is opened from its
        /// database file, the imported job (here the same job, edited elsewhere) is merged into it
        /// and the result is saved.
        /// </summary>
        [Fact]
        public void MergedSessionAndBookmarkTextIsSaved()
        {
            WorkSpace ws = NewWorkSpace("merge");
            var job = new DatabaseJob(Path.Combine(ws.Location, "Job1"), "Job1") { WorkSpace = ws, WorkSpaceLocation = ws.Location };
            job.Save();
            job.Segments[0].SegmentTitle = "Manhole 1";
            job.Segments[0].AddNewImageBookmark("a.jpg", "", 0, 250f, BookmarkSource.UserAdded, job.StartTime).Note = "root intrusion";
            job.Save();
            var dbFile = new FileInfo(Path.Combine(job.AbsoluteFolderPath, WorkSpace.JobDbFileName));

            var imported = new DatabaseJob(dbFile);
            imported.Segments[0].SegmentTitle = "Manhole 2";
            imported.Segments[0].Bookmarks[0].Note = "crack";
            var merge = new DatabaseJob(dbFile) { WorkSpace = ws };
            merge.Merge(imported);
            merge.Save();

            Segment segment = new DatabaseJob(dbFile).Segments[0];
            Assert.Equal("Manhole 2 - Manhole 1", segment.SegmentTitle);
            Assert.Equal("crack - root intrusion", segment.Bookmarks[0].Note);
        }

        [Fact]
        public void JobHistoryRowsAreDeleted()
        {
            string connectionString = string.Format("data source=\"{0}\"", Path.Combine(TestEnvironment.NewFolder("history"), "joblog.jdb3"));
            using (var connection = System.Data.Common.DbProviderFactories.GetFactory("TaldaVo_System.Data.SQLite").CreateConnection())
            {
                connection.ConnectionString = connectionString;
                connection.Open();
                var create = connection.CreateCommand();
                create.CommandText = "CREATE TABLE History (Id INTEGER PRIMARY KEY AUTOINCREMENT, JobId INTEGER NOT NULL, Revision BLOB, TimeStamp DATETIME, Type INTEGER NOT NULL DEFAULT 0);";
                create.ExecuteNonQuery();
                var entries = Enumerable.Range(1, 3).Select(i => new JobHistory(DatabaseItem.InvalidId, i, DateTime.Now, 0, Guid.NewGuid())).ToList();
                using (var writer = new Database.Writers.JobHistoryWriter(DatabaseType.SqliteClient, connectionString, entries, connection))
                    writer.Execute();

                using (var writer = new Database.Writers.JobHistoryWriter(DatabaseType.SqliteClient, connectionString, entries.Take(1).ToList(), connection))
                    writer.ExecuteDelete();
                using (var writer = new Database.Writers.JobHistoryWriter(DatabaseType.SqliteClient, connectionString, entries, connection))
                    writer.ExecuteDeleteById(new List<string> { entries[1].ItemId.ToString() });

                var left = connection.CreateCommand();
                left.CommandText = "SELECT group_concat(JobId) FROM History;";
                Assert.Equal("3", left.ExecuteScalar().ToString());
            }
        }
    }
}

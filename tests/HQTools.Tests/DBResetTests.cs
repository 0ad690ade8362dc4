using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.Jobs;
using Xunit;

namespace HQTools.Tests
{
    using Utilities = TaldaVo.ConnectLink.Common.Utilities;

    public class DBResetTests : TestBase
    {
        private static string IndexPath
        {
            get { return Path.Combine(Utilities.GetAppStoragePath(), "jobs.jdb3"); }
        }

        /// <summary>
        /// DBResetStep with "sync contacts": each job of the index files (jobs*.*) whose own log
        /// lacks the index's customer gets it, after a .bak copy of the log; then the index is
        /// moved to the next free backup name. HQ then finds the job again from its log.
        /// </summary>
        [Fact]
        public void IndexIsMovedToABackupAfterTheContactsAreSynced()
        {
            WorkSpace ws = WorkSpace.CreateWorkSpace(new DirectoryInfo(NewFolder("ws")), "", "", null, false, WorkspaceType.Jobs);
            var job = new DatabaseJob(Path.Combine(ws.Location, "Job1"), "Job1") { WorkSpace = ws, WorkSpaceLocation = ws.Location };
            job.Save();
            // The index knows the customer, the job's log does not.
            job.Customer.FirstName = "Ann";
            job.Customer.LastName = "Lee";
            new JobConnector(IndexPath, false, true).SaveJobs(new List<Job> { job });

            SyncContacts();
            string firstBackup = ResetDatabase();
            string log = Path.Combine(job.AbsoluteFolderPath, "joblog.jdb3");
            Assert.True(File.Exists(Path.ChangeExtension(log, ".bak")));
            Assert.False(File.Exists(IndexPath));
            Assert.True(File.Exists(firstBackup));

            // HQ's next start: the workspace finds the job from its log, with the recovered
            // customer; a second reset keeps the first backup.
            ws.RemoveWorkspace();
            WorkSpace rebuilt = WorkSpace.CreateWorkSpace(new DirectoryInfo(ws.Location), "", "", new List<Job>(), true, WorkspaceType.Jobs);
            Assert.Equal(job.UniqueId, rebuilt.Jobs.Single().UniqueId);
            Assert.Equal("Ann", rebuilt.Jobs.Single().Customer.FirstName);
            rebuilt.Jobs.Single().Save();
            string secondBackup = ResetDatabase();
            Assert.NotEqual(firstBackup, secondBackup);
            Assert.True(File.Exists(firstBackup));
        }

        /// <summary>
        /// The library calls of DBResetStep.SyncContacts, in its order (customer only).
        /// </summary>
        private static void SyncContacts()
        {
            var storage = new DirectoryInfo(Utilities.GetAppStoragePath());
            int total = storage.GetFiles("jobs*.*").Select(file => new JobConnector(file.FullName, false, true)).Select(c => c.GetJobs().Count).Sum();
            Assert.Equal(1, total);

            foreach (FileInfo file in storage.GetFiles("jobs*.*"))
            {
                foreach (Job job in new JobConnector(file.FullName, false, true).GetJobs())
                {
                    string log = Path.Combine(job.AbsoluteFolderPath, "joblog.jdb3");
                    Assert.True(File.Exists(log));
                    List<Job> dbJobList = new JobConnector(log, false, false).GetJobs();
                    if (dbJobList[0].Customer.EqualsEmpty() && !job.Customer.EqualsEmpty())
                    {
                        dbJobList[0].Customer = job.Customer;
                        dbJobList[0].Customer.UniqueId = Guid.NewGuid();
                        File.Copy(log, Path.ChangeExtension(log, ".bak"));
                        DirectoryInfo jobDirInfo = new DirectoryInfo(job.AbsoluteFolderPath);
                        dbJobList[0].WorkSpace = new WorkSpace(jobDirInfo.Parent.FullName, jobDirInfo.Parent.Name, WorkspaceType.Jobs);
                        dbJobList[0].SaveWithoutModify();
                    }
                }
            }
        }

        /// <summary>
        /// DBResetStep.ResetDatabase: the index is renamed to the next free backup name.
        /// </summary>
        private static string ResetDatabase()
        {
            string baseFileName = Utilities.GetNextFileName(Path.ChangeExtension(IndexPath, ".bak"));
            string backupFile = Path.Combine(Utilities.GetAppStoragePath(), baseFileName);
            File.Move(IndexPath, backupFile);
            return backupFile;
        }
    }
}

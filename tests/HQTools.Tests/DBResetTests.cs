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
        /// <summary>
        /// DBResetStep (WPF) rests on these library calls, made with its arguments: the index
        /// (jobs.jdb3) gives each job at the folder of its own log; the log's job, given a
        /// workspace of the job folder's parent, is saved back into that log, where HQ's next
        /// start finds it with the customer recovered from the index; the moved index gets a
        /// backup name that no earlier backup holds.
        /// </summary>
        [Fact]
        public void CustomerFromTheIndexIsSavedIntoTheJobsOwnLog()
        {
            string indexPath = Path.Combine(Utilities.GetAppStoragePath(), "jobs.jdb3");
            WorkSpace ws = WorkSpace.CreateWorkSpace(new DirectoryInfo(NewFolder("ws")), "", "", null, false, WorkspaceType.Jobs);
            var job = new DatabaseJob(Path.Combine(ws.Location, "Job1"), "Job1") { WorkSpace = ws, WorkSpaceLocation = ws.Location };
            job.Save();
            job.Customer.FirstName = "Ann";
            new JobConnector(indexPath, false, true).SaveJobs(new List<Job> { job });

            Job indexed = new JobConnector(indexPath, false, true).GetJobs().Single();
            string log = Path.Combine(indexed.AbsoluteFolderPath, "joblog.jdb3");
            Job logged = new JobConnector(log, false, false).GetJobs()[0];
            Assert.True(logged.Customer.EqualsEmpty());
            logged.Customer = indexed.Customer;
            DirectoryInfo jobDirInfo = new DirectoryInfo(indexed.AbsoluteFolderPath);
            logged.WorkSpace = new WorkSpace(jobDirInfo.Parent.FullName, jobDirInfo.Parent.Name, WorkspaceType.Jobs);
            logged.SaveWithoutModify();

            ws.RemoveWorkspace();
            WorkSpace rebuilt = WorkSpace.CreateWorkSpace(new DirectoryInfo(ws.Location), "", "", new List<Job>(), true, WorkspaceType.Jobs);
            Assert.Equal(job.UniqueId, rebuilt.Jobs.Single().UniqueId);
            Assert.Equal("Ann", rebuilt.Jobs.Single().Customer.FirstName);

            string backup = Path.ChangeExtension(indexPath, ".bak");
            File.WriteAllText(backup, "");
            string next = Path.Combine(Utilities.GetAppStoragePath(), Utilities.GetNextFileName(backup));
            Assert.Equal(Path.GetDirectoryName(indexPath), Path.GetDirectoryName(next));
            Assert.False(File.Exists(next));
        }
    }
}

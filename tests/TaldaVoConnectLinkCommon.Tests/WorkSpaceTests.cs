using System.IO;
using System.Linq;
using System.Windows.Threading;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.Jobs;
using Xunit;

namespace TaldaVo.ConnectLink.Common.Tests
{
    public class WorkSpaceTests : TestBase
    {
        [Fact]
        public void KeepWorkspaceListAndFindJobs()
        {
            WorkSpace ws = JobTests.NewWorkSpace("list");
            var job = new DatabaseJob(Path.Combine(ws.Location, "Pipe survey"), "Pipe survey") { WorkSpace = ws, WorkSpaceLocation = ws.Location };
            job.Customer.LastName = "Okafor";
            job.Save();

            var helper = new WorkSpaceHelper();
            helper.AddWorkspace(ws, Dispatcher.CurrentDispatcher);
            helper.ImportWorkSpace = ws; // stores the list in the settings

            // At the next start the list is read back and the indexed jobs are attached to it; the
            // workspace registered in memory is dropped first, as a new process starts without it.
            WorkSpace.RemoveWorkSpaceReference(new DirectoryInfo(ws.Location));
            var jobs = new JobConnector(Path.Combine(Utilities.GetAppStoragePath(), "jobs.jdb3"), false, true).GetViewJobs();
            var restored = new WorkSpaceHelper(jobs);
            SqliteDatabaseConnection.Instance.SetApplicationSettings(restored);

            WorkSpace again = restored.Workspaces.Single(w => w.Location == ws.Location);
            Assert.Equal(WorkspaceType.Jobs, again.Type);
            Assert.Same(again, restored.ImportWorkSpace);
            Assert.Contains(again.Jobs, j => j.UniqueId == job.UniqueId);

            Assert.Single(JobSearch.BasicSearch(again.Jobs, "okafor"));
            Assert.Empty(JobSearch.BasicSearch(again.Jobs, "nobody"));
        }

        [Fact]
        public void WorkspaceListWithoutAJobsWorkspaceIsSaved()
        {
            WorkSpace ws = WorkSpace.CreateWorkSpace(new DirectoryInfo(TestEnvironment.NewFolder("nojobs")), "", "", null, false, WorkspaceType.Default);
            var helper = new WorkSpaceHelper();
            helper.AddWorkspace(ws, Dispatcher.CurrentDispatcher);
            helper.SelectedWorkSpace = WorkSpace.CreateWorkSpace(new DirectoryInfo(TestEnvironment.NewFolder("gone")), "", "", null, false, WorkspaceType.Default);

            var values = helper.GetPropertyValues();

            Assert.DoesNotContain(values, v => v.Key == null);
            // The selection not in the list falls back to the first workspace written.
            Assert.Equal(ws.Location, values.Single(v => v.Key == "&last_selected").Value);
        }

        [Fact]
        public void UnreadableJobFolderIsReportedAndSkipped()
        {
            string folder = TestEnvironment.NewFolder("disk");
            var good = new DatabaseJob(Path.Combine(folder, "Good"), "Good") { WorkSpace = JobTests.NewWorkSpace("other") };
            good.Save();
            Directory.CreateDirectory(Path.Combine(folder, "Broken"));
            File.WriteAllText(Path.Combine(folder, "Broken", WorkSpace.JobDbFileName), "not a database");

            WorkSpace ws = WorkSpace.CreateWorkSpace(new DirectoryInfo(folder), "", "", null, true, WorkspaceType.Default);

            Assert.Equal("Good", ws.Jobs.Single().JobName);
            Assert.Single(ws.JobErrors);
        }

        [Fact]
        public void TutorialFileOpensItsJobOnce()
        {
            string folder = TestEnvironment.NewFolder("tutorial");
            new DatabaseJob(Path.Combine(folder, "Welcome"), "Welcome") { WorkSpace = JobTests.NewWorkSpace("tutorial-src") }.Save();
            File.WriteAllText(Path.Combine(folder, WorkSpace.TutorialFileName), "Welcome\r\n");

            WorkSpace ws = WorkSpace.CreateWorkSpace(new DirectoryInfo(folder), "", "", null, true, WorkspaceType.Default);

            Assert.True(ws.HasTutorialFile);
            Assert.Equal("Welcome", ws.TryGetTutorialJob(File.ReadAllText(ws.TutorialPath)).JobName);
            Assert.Null(ws.TryGetTutorialJob("Missing"));
            ws.RemoveTutorialFile();
            Assert.False(ws.HasTutorialFile);
        }
    }
}

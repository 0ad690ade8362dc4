using System;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Tests;
using Xunit;

namespace ConnectLink.Tests
{
    /// <summary>
    /// The library calls under the job list's recycle bin (JobSelector.RecycleJobs, RefreshRecycledItems,
    /// RestoreJob, the recycle entry of the action history), its import from a folder (AppLauncher.SelectJobFolder) and
    /// the checks before a folder is added as a workspace (AppLauncher.AddWorkspace).
    /// Each runs in an AppDomain of its own, which reads this assembly's config (the SQLite provider), since the
    /// upload tests keep xunit from giving the assembly one.
    /// </summary>
    public class JobListTests
    {
        static void InOwnDomain(CrossAppDomainDelegate test)
        {
            string config = typeof(JobListTests).Assembly.Location + ".config";
            AppDomain domain = AppDomain.CreateDomain("JobList", null,
                new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(config), ConfigurationFile = config });
            try
            {
                domain.DoCallBack(test);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void RecycledJobIsListedInTheBinAndRestoredToItsWorkspace()
        {
            InOwnDomain(RecycleAndList);
        }

        [Fact]
        public void AJobFolderOutsideTheWorkspacesIsReadForImport()
        {
            InOwnDomain(ReadOutsideJob);
        }

        [Fact]
        public void AFolderInsideOrAroundAWorkspaceIsFound()
        {
            InOwnDomain(FindNestedWorkspaces);
        }

        static void FindNestedWorkspaces()
        {
            TestEnvironment.Start();
            string root = TestEnvironment.NewFolder("nest");
            string inner = Directory.CreateDirectory(Path.Combine(root, "site", "inner")).FullName;
            var helper = new WorkSpaceHelper();
            helper.AddWorkspace(WorkSpace.CreateWorkSpace(new DirectoryInfo(inner), "", "", null, false, WorkspaceType.Jobs), Dispatcher.CurrentDispatcher);

            // An empty workspace folder two levels down still counts, as does one above the chosen folder.
            Assert.Equal(inner, helper.ChildIsWorkspace(root).Location);
            Assert.Equal(inner, helper.ParentIsWorkspace(Path.Combine(inner, "jobs")).Location);
            Assert.Null(helper.ChildIsWorkspace(TestEnvironment.NewFolder("apart")));
        }

        static void RecycleAndList()
        {
            TestEnvironment.Start();
            var ws = WorkSpace.CreateWorkSpace(new DirectoryInfo(TestEnvironment.NewFolder("jobs")), "", "", null, false, WorkspaceType.Jobs);
            var job = new DatabaseJob(Path.Combine(ws.Location, "Sewer"), "Sewer") { WorkSpace = ws, WorkSpaceLocation = ws.Location };
            job.Save();

            // Recycling as JobAction does it on one drive: the folder moves into the bin, then the job follows it.
            string bin = ws.Recycled.Location;
            Directory.CreateDirectory(bin);
            Directory.Move(job.AbsoluteFolderPath, Path.Combine(bin, "Sewer"));
            job.Move(WorkSpace.FindWorkSpace(new DirectoryInfo(bin)), "Sewer");

            // The history entry of a recycle leads back to the bin only for a "_Recycled" folder.
            Assert.Contains("_Recycled", bin);
            Job listed = WorkSpace.CreateWorkSpace(new DirectoryInfo(bin), "", "", null, true, WorkspaceType.RecycleBin).Jobs.Single();
            Assert.Equal(job.ItemId, listed.ItemId);
            Assert.Equal(ws.Location, listed.RestorePath);
        }

        static void ReadOutsideJob()
        {
            TestEnvironment.Start();
            string folder = TestEnvironment.NewFolder("usb");
            var job = new DatabaseJob(Path.Combine(folder, "Main St"), "Main St")
            {
                WorkSpace = WorkSpace.CreateWorkSpace(new DirectoryInfo(TestEnvironment.NewFolder("home")), "", "", null, false, WorkspaceType.Jobs)
            };
            job.Save();
            job.WorkSpace.RemoveJob(job); // a job folder that no workspace of the program holds

            Job found = WorkSpace.TryGetJob(Path.Combine(folder, "Main St", WorkSpace.JobDbFileName));

            Assert.Equal("Main St", found.JobName);
            Assert.Null(WorkSpace.TryGetJob(Path.Combine(TestEnvironment.NewFolder("empty"), "None", WorkSpace.JobDbFileName)));
        }
    }
}

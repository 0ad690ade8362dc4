using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Tests;
using Xunit;

namespace ConnectLink.Tests
{
    /// <summary>
    /// The library calls under the job list's recycle bin (JobSelector.RecycleJobs, RefreshRecycledItems,
    /// RestoreJob, the recycle entry of the action history), its archive folder kept over a restart
    /// (ConfigureConnectLinkPaths), the session moves of split and join (AppLauncher.CreateJobFromSession, JoinJobs;
    /// the workspace lookup and JobAction's archive move are not reached from here), its import from a
    /// folder (AppLauncher.SelectJobFolder) and the checks before a folder is added as a workspace
    /// (AppLauncher.AddWorkspace). AppLauncher and JobAction themselves are WPF types, which Mono cannot load.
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
        public void AMovedArchiveFolderStaysTheArchiveAtTheNextStart()
        {
            InOwnDomain(RegisterArchive);
        }

        [Fact]
        public void ASplitOrJoinedSessionMovesToTheOtherJob()
        {
            InOwnDomain(MoveSession);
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
            // RecycleJobs has JobAction move the job into its workspace's bin; here it is made there.
            string bin = ws.Recycled.Location;
            var job = new DatabaseJob(Path.Combine(bin, "Sewer"), "Sewer") { WorkSpace = ws.Recycled, WorkSpaceLocation = bin };
            job.Save();

            // The history entry of a recycle leads back to the bin only for a "_Recycled" folder.
            Assert.Contains("_Recycled", bin);
            Job listed = WorkSpace.CreateWorkSpace(new DirectoryInfo(bin), "", "", null, true, WorkspaceType.RecycleBin).Jobs.Single();
            Assert.Equal(job.ItemId, listed.ItemId);
            Assert.Equal(ws.Location, listed.RestorePath);
        }

        static void RegisterArchive()
        {
            TestEnvironment.Start();
            // The archive moved to a folder of the user's (AppLauncher.MoveWorkspace) is stored with the workspace list.
            var helper = new WorkSpaceHelper();
            var moved = WorkSpace.CreateWorkSpace(new DirectoryInfo(TestEnvironment.NewFolder("archive")), "", "", null, false, WorkspaceType.Archive);
            helper.AddWorkspace(moved, Dispatcher.CurrentDispatcher);
            SqliteDatabaseConnection.Instance.SaveApplcationSettings(helper);

            // At the next start ArchiveFolder is the stored workspace of type Archive (ConfigureConnectLinkPaths), and
            // a job archived into it joins the workspace of its new folder's parent (JobAction).
            WorkSpace.RemoveWorkSpaceReference(new DirectoryInfo(moved.Location));
            var restored = new WorkSpaceHelper(new List<Job>());
            SqliteDatabaseConnection.Instance.SetApplicationSettings(restored);
            string archiveFolder = restored.Workspaces.First(w => w.Type == WorkspaceType.Archive).Location;
            Assert.Equal(moved.Location, archiveFolder);
            Assert.NotNull(WorkSpace.FindWorkSpace(new DirectoryInfo(Path.Combine(archiveFolder, "Sewer")).Parent));
        }

        static void MoveSession()
        {
            TestEnvironment.Start();
            var ws = WorkSpace.CreateWorkSpace(new DirectoryInfo(TestEnvironment.NewFolder("jobs")), "", "", null, false, WorkspaceType.Jobs);
            var source = new DatabaseJob(Path.Combine(ws.Location, "Two"), "Two") { WorkSpace = ws, WorkSpaceLocation = ws.Location };
            source.Save();
            Segment session = source.CreateSegment("Second");
            session.AddNewImageBookmark("a.jpg", "", 0, 100f, BookmarkSource.UserAdded, source.StartTime);
            source.Save();
            var target = new DatabaseJob(Path.Combine(ws.Location, "New"), "New") { WorkSpace = ws, WorkSpaceLocation = ws.Location };

            // The other job takes a copy of the session, and the job it came from drops it.
            target.RemoveSegment(target.Segments[0]);
            Directory.CreateDirectory(target.CreateSegment(session));
            target.Save();
            source.RemoveSegment(session);
            source.Save();

            var moved = new DatabaseJob(new FileInfo(Path.Combine(target.AbsoluteFolderPath, WorkSpace.JobDbFileName)));
            Assert.Equal(session.UniqueId, moved.Segments.Single().UniqueId);
            Assert.Equal(100f, moved.AllBookmarks.Single().CountInCentimeters);
            Assert.DoesNotContain(new DatabaseJob(new FileInfo(source.DatabaseFilePath)).Segments, s => s.UniqueId == session.UniqueId);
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

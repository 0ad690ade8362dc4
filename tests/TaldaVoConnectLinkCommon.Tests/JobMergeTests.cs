using System.IO;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.Jobs;
using Xunit;

namespace TaldaVo.ConnectLink.Common.Tests
{
    public class JobMergeTests : TestBase
    {
        /// <summary>
        /// As an import with merging does it: the job in the destination folder is opened from its
        /// database file, the imported job (here the same job, edited elsewhere) is merged into it
        /// and the result is saved.
        /// </summary>
        [Fact]
        public void MergedSessionAndBookmarkTextIsSaved()
        {
            WorkSpace ws = JobTests.NewWorkSpace("merge");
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
    }
}

using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Video;
using TaldaVo.ConnectLink.Common.Video.DvdUtilities;
using Xunit;

namespace TaldaVoConnectLinkCommon.Media.Tests
{
    public class DvdTests
    {
        /// <summary>
        /// BurnCdDetails' order: ProcessJobTitles, then FinalizeJob on TitlesProcessed. The preview
        /// stage (ProcessJob) and AppendUnformattedFeature take WPF images, which Mono lacks, so the
        /// feature that they make for a selected video bookmark is added here directly.
        /// </summary>
        private static DvdReportMaker BuildDvd(string work)
        {
            string video = MediaTools.MakeVideo(work, 2);
            var bookmark = new Bookmark { Type = "Video", IsSelected = true };
            var maker = new DvdReportMaker(new Job(), MediaTools.ToolsFolder(), work, CultureInfo.InvariantCulture);
            var feature = new DvdFeature(video, DvdFeatureType.SegmentVideo, 0, DvdFeatureFormat.Video) { Data = bookmark };
            maker.DvdBuilder.Features.Add(feature);
            feature.Bookmarks.Add(new DvdBookmark("Segment 1 Video", new DvdBookmark.DvdTimeMark(0, 0), new Bitmap(150, 100), null));
            maker.DvdBuilder.CreateMenu();

            var done = new AutoResetEvent(false);
            DvdReportMaker.DvdReportCompleteEventArgs result = default(DvdReportMaker.DvdReportCompleteEventArgs);
            maker.OnDvdReportComplete += (s, e) => { result = e; done.Set(); };
            maker.ProcessJobTitles();
            Assert.True(done.WaitOne(TimeSpan.FromMinutes(2)));
            Assert.Null(result.Error);
            Assert.Equal(DvdReportMaker.DvdReportProgressStatus.TitlesProcessed, result.Status);
            Assert.Empty(maker.FailedFeatures);
            maker.FinalizeJob();
            Assert.True(done.WaitOne(TimeSpan.FromMinutes(2)));
            Assert.Null(result.Error);
            return maker;
        }

        [Fact]
        public void FeaturesThatFailToTranscodeDropOutAndNeedToolsFolder()
        {
            string work = MediaTools.NewTempFolder();
            Assert.Throws<FileNotFoundException>(() => new DvdReportMaker(new Job(), work, work, CultureInfo.InvariantCulture));
            string notAVideo = Path.Combine(work, "note.txt");
            File.WriteAllText(notAVideo, "not a video");
            using (var maker = new DvdReportMaker(new Job(), MediaTools.ToolsFolder(), work, CultureInfo.InvariantCulture))
            {
                Assert.Throws<InvalidOperationException>(() => maker.DvdBuilder.FinalizeContent(true));
                var bad = new DvdFeature(notAVideo, DvdFeatureType.SegmentVideo, 0, DvdFeatureFormat.Video);
                var good = new DvdFeature(MediaTools.MakeVideo(work, 1), DvdFeatureType.SegmentVideo, 1, DvdFeatureFormat.DvdVideo);
                maker.DvdBuilder.Features.AddRange(new[] { bad, good });
                maker.ProcessJobTitlesTask(null);
                Assert.Same(bad, Assert.Single(maker.FailedFeatures));
                Assert.Equal(1, Assert.Single(maker.DvdBuilder.Features).SegmentIndex);
                Assert.Single(maker.DvdBuilder.MenuPages);
            }
        }

        [Fact]
        public void CancelLeavesAnFfmpegThatAnotherProgramRuns()
        {
            string work = MediaTools.NewTempFolder();
            string otherFfmpeg = Path.Combine(work, "ffmpeg");
            File.Copy("/bin/sleep", otherFfmpeg);
            using (Process other = Process.Start(otherFfmpeg, "30"))
            using (var maker = new DvdReportMaker(new Job(), MediaTools.ToolsFolder(), work, CultureInfo.InvariantCulture))
            {
                maker.CancelProcessJob();
                Assert.False(other.WaitForExit(1000));
                other.Kill();
            }
        }

        [Fact]
        public void BuildsADvdVideoFolderAndBurnsIt()
        {
            string work = MediaTools.NewTempFolder();
            using (DvdReportMaker maker = BuildDvd(work))
            {
                Assert.Equal(DvdBuilderStatus.BuildComplete, maker.DvdBuilder.Status);
                string videoTs = Path.Combine(maker.DvdBuilder.DvdImageFolder, "VIDEO_TS");
                Assert.True(File.Exists(Path.Combine(videoTs, "VIDEO_TS.IFO")));
                Assert.True(File.Exists(Path.Combine(videoTs, "VTS_01_1.VOB")));

                var device = Assert.Single(DvdBurner.GetDvdBurnerDeviceInfo());
                Assert.Equal(DvdBurner.DvdBurnerDeviceStatus.ValidMedia, device.Status);
                var burner = new DvdBurner();
                var done = new AutoResetEvent(false);
                var complete = default(DvdBurner.DvdBurnerCompleteEventArgs);
                DvdBurner.DvdBurnerProgressEventAction lastAction = DvdBurner.DvdBurnerProgressEventAction.ValidatingMedia;
                burner.OnDvdBurnerProgress += (s, e) => lastAction = e.CurrentAction;
                burner.OnDvdBurnerComplete += (s, e) => { complete = e; done.Set(); };
                burner.SetToolsFolder(MediaTools.ToolsFolder());
                burner.BurnDvd(device, maker.DvdBuilder);
                Assert.True(done.WaitOne(TimeSpan.FromMinutes(1)));
                Assert.Null(complete.ErrorInfo);
                Assert.Equal(DvdBurner.DvdBurnerCompletionStatus.BurnComplete, complete.Status);
                Assert.Equal(DvdBurner.DvdBurnerProgressEventAction.WriteComplete, lastAction);
            }
        }
    }
}

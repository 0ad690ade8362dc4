using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Video;
using TaldaVo.ConnectLink.Common.Video.DvdUtilities;
using Xunit;

namespace ConnectLink.JobWindow.Tests
{
    public class DvdReportTests
    {
        private static string FrameHeight(string file)
        {
            using (var p = Process.Start(new ProcessStartInfo("ffprobe", "-v error -select_streams v -show_entries stream=height -of default=nw=1:nk=1 \"" + file + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string size = p.StandardOutput.ReadToEnd().Trim();
                p.WaitForExit();
                return size;
            }
        }

        /// <summary>
        /// The library calls of BtnBurn_Click's report (JobWindow is WPF, so they are made here with its arguments):
        /// the DvdBuilder takes the TV format that the DVD settings page stored, and BurnCdDetails' order
        /// (ProcessJobTitles, then FinalizeJob) makes titles and menu in PAL. ProcessJob's preview stage takes WPF
        /// images, which Mono lacks, so the feature and menu that it makes are made here.
        /// </summary>
        [Fact]
        public void TheDvdIsMadeInTheStoredTvFormat()
        {
            if (Utilities.SystemData == null)
            {
                Utilities.LoadSystemData();
            }
            Utilities.SystemData.Preferences.DvdTvFormat = DvdTvFormat.PAL;
            string work = Tools.NewTempFolder();
            string video = Path.Combine(work, "video1.mp4");
            Tools.Run("ffmpeg", "-v error -f lavfi -i testsrc=size=320x240:rate=30 -f lavfi -i sine -t 2 -c:v mpeg4 -c:a aac -y \"" + video + "\"");

            // The program's own tools folder: VideoTools beside SyviVex.exe, which is copied here.
            string tools = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VideoTools");
            using (var maker = new DvdReportMaker(new Job(), tools, work, CultureInfo.InvariantCulture))
            {
                maker.DvdBuilder.DvdTvFormat = Utilities.SystemData.Preferences.DvdTvFormat;
                var feature = new DvdFeature(video, DvdFeatureType.SegmentVideo, 0, DvdFeatureFormat.Video);
                feature.Bookmarks.Add(new DvdBookmark("Segment 1 Video", new DvdBookmark.DvdTimeMark(0, 0), new Bitmap(150, 100), null));
                maker.DvdBuilder.Features.Add(feature);
                maker.DvdBuilder.CreateMenu();

                var done = new AutoResetEvent(false);
                var result = default(DvdReportMaker.DvdReportCompleteEventArgs);
                maker.OnDvdReportComplete += (s, e) => { result = e; done.Set(); };
                maker.ProcessJobTitles();
                Assert.True(done.WaitOne(TimeSpan.FromMinutes(2)));
                Assert.Equal(DvdReportMaker.DvdReportProgressStatus.TitlesProcessed, result.Status);
                maker.FinalizeJob();
                Assert.True(done.WaitOne(TimeSpan.FromMinutes(2)));
                Assert.Null(result.Error);

                string videoTs = Path.Combine(maker.DvdBuilder.DvdImageFolder, "VIDEO_TS");
                Assert.Equal("576", FrameHeight(Path.Combine(videoTs, "VTS_01_1.VOB")));
                Assert.Equal("576", FrameHeight(Path.Combine(videoTs, "VTS_01_0.VOB")));
            }
        }
    }
}

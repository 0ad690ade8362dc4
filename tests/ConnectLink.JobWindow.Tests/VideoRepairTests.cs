using System.Diagnostics;
using System.IO;
using System.Linq;
using TaldaVo.ConnectLink.Common.Video;
using static TaldaVo.ConnectLink.Common.Video.Mp4Recovery;
using Xunit;

namespace ConnectLink.JobWindow.Tests
{
    public class VideoRepairTests
    {
        /// <summary>What ffmpeg reports when it reads the whole file.</summary>
        private static string ProbeErrors(string file)
        {
            using (var p = Process.Start(new ProcessStartInfo("ffmpeg", "-v error -i \"" + file + "\" -f null -") { UseShellExecute = false, RedirectStandardError = true }))
            {
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                return err;
            }
        }

        /// <summary>
        /// Opening a job whose recording broke off: the recording named in recstat is found, the space
        /// check counts its size, and the repair rewrites it whole in place.
        /// </summary>
        [Fact]
        public void RepairsARecordingNamedInRecstat()
        {
            Tools.SetUpTranscoder();
            string job = Tools.NewTempFolder();
            Tools.Run("ffmpeg", "-v error -f lavfi -i testsrc=size=320x240:rate=25 -f lavfi -i sine=frequency=440 -t 4 -c:v mpeg4 -c:a aac -movflags +faststart -y \"" + Path.Combine(job, "whole.mp4") + "\"");
            byte[] whole = File.ReadAllBytes(Path.Combine(job, "whole.mp4"));
            string video = Path.Combine(job, "video1.mp4");
            File.WriteAllBytes(video, whole.Take(whole.Length * 6 / 10).ToArray());
            File.WriteAllLines(Path.Combine(job, "recstat"), new[] { "video1.mp4", "", "gone.mp4" });
            Assert.Contains("partial file", ProbeErrors(video));

            RepairFile file = Assert.Single(Mp4Recovery.GetRepairFiles(job));
            Assert.Equal(video, file.InputFile);
            Assert.Equal(new FileInfo(video).Length, Mp4Recovery.GetSpaceNeeded(file));
            Assert.True(Mp4Recovery.GetSpaceAvailable(file) > Mp4Recovery.GetSpaceNeeded(file));

            Assert.True(Mp4Recovery.RecoverFile(file));
            Assert.DoesNotContain("partial file", ProbeErrors(video));
            Assert.Equal(new[] { "recstat", "video1.mp4", "whole.mp4" }, Directory.GetFiles(job).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void AFileThatIsNoVideoStaysAsItWas()
        {
            Tools.SetUpTranscoder();
            string job = Tools.NewTempFolder();
            string notVideo = Path.Combine(job, "video1.mp4");
            File.WriteAllText(notVideo, "not a video");

            Assert.False(Mp4Recovery.RecoverFile(new RepairFile(notVideo, job)));
            Assert.False(Mp4Recovery.RecoverFile(new RepairFile(Path.Combine(job, "gone.mp4"), job)));
            Assert.Equal("not a video", File.ReadAllText(notVideo));
            Assert.Single(Directory.GetFiles(job));
            Assert.Empty(Mp4Recovery.GetRepairFiles(Tools.NewTempFolder()));
        }
    }
}

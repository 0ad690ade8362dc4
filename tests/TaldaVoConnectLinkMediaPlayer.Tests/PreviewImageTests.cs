using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Video;
using Xunit;

namespace TaldaVoConnectLinkMediaPlayer.Tests
{
    // The player's preview image (DirectShowMediaElement.GetImage): the video's first frame at
    // the player's video size, grabbed with Debian's ffmpeg.
    public class PreviewImageTests
    {
        [Fact]
        public void The_preview_is_the_first_frame_at_the_asked_size_or_its_own_without_one()
        {
            string work = Path.Combine(Path.GetTempPath(), "clpreview-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            string video = Path.Combine(work, "clip.avi");
            using (var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg",
                "-v error -f lavfi -i testsrc=size=320x240:rate=25 -t 1 -c:v mjpeg -y \"" + video + "\"") { UseShellExecute = false }))
            {
                ffmpeg.WaitForExit();
            }
            Transcoder.ToolPath = "/usr/bin/ffmpeg";
            Transcoder.TempDirectoryBase = work;

            string scaled = Path.Combine(work, "scaled.jpg");
            Utilities.CreateImageFromVideo(scaled, video, new Size(160, 120));
            string natural = Path.Combine(work, "natural.jpg");
            Utilities.CreateImageFromVideo(natural, video, Size.Empty);

            using (var image = new Bitmap(scaled))
            {
                Assert.Equal(new Size(160, 120), image.Size);
            }
            using (var image = new Bitmap(natural))
            {
                Assert.Equal(new Size(320, 240), image.Size);
            }
            Directory.Delete(work, true);
        }
    }
}

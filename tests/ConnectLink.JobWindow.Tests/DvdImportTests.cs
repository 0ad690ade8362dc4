using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using TaldaVo.ConnectLink.Common.Video;
using Xunit;

namespace ConnectLink.JobWindow.Tests
{
    public class DvdImportTests
    {
        private static DvdRipper.DvdRipperStatus Rip(DvdRipper ripper, string disc, string output, List<int> percents)
        {
            var done = new ManualResetEvent(false);
            var last = DvdRipper.DvdRipperStatus.Ripping;
            ripper.OnStatusChanged += (s, e) =>
            {
                last = e.Status;
                if (e.Status == DvdRipper.DvdRipperStatus.Ripping) percents.Add(e.PercentDoneCurrentTitle);
                else done.Set();
            };
            ripper.RipDvdContents(disc, output, false);
            Assert.True(done.WaitOne(TimeSpan.FromMinutes(1)));
            return last;
        }

        /// <summary>
        /// ImportDvd's rip of a video DVD (authored here by dvdauthor): the title set's VOBs become one
        /// file, each title one DvdVideoTitle of it, with its later chapters as bookmark times.
        /// </summary>
        [Fact]
        public void RipsTitlesAndChaptersOfADisc()
        {
            string work = Tools.NewTempFolder();
            string a = Path.Combine(work, "a.mpg"), b = Path.Combine(work, "b.mpg");
            Tools.Run("ffmpeg", "-v error -f lavfi -i testsrc=size=720x480:rate=30000/1001 -f lavfi -i sine=sample_rate=48000 -t 3 -target ntsc-dvd -y \"" + a + "\"");
            Tools.Run("ffmpeg", "-v error -f lavfi -i testsrc=size=720x480:rate=30000/1001 -f lavfi -i sine=sample_rate=48000 -t 1 -target ntsc-dvd -y \"" + b + "\"");
            string disc = Path.Combine(work, "disc");
            File.WriteAllText(Path.Combine(work, "d.xml"), "<dvdauthor dest=\"" + disc + "\"><vmgm/><titleset><titles>" +
                "<pgc><vob file=\"" + a + "\" chapters=\"0,0:01,0:02\"/></pgc><pgc><vob file=\"" + b + "\"/></pgc></titles></titleset></dvdauthor>");
            Tools.Run("sh", "-c \"VIDEO_FORMAT=NTSC dvdauthor -x '" + Path.Combine(work, "d.xml") + "'\"");
            string output = Tools.NewTempFolder();

            var ripper = new DvdRipper();
            var percents = new List<int>();
            Assert.Equal(DvdRipper.DvdRipperStatus.Complete, Rip(ripper, disc, output, percents));

            Assert.Null(ripper.Error);
            Assert.Equal(100, percents[percents.Count - 1]);
            string vob = Path.Combine(output, "VTS_01.VOB");
            Assert.Equal(new FileInfo(Path.Combine(disc, "VIDEO_TS", "VTS_01_1.VOB")).Length, new FileInfo(vob).Length);
            Assert.Equal(2, ripper.VideoTitles.Count);
            Assert.All(ripper.VideoTitles, t => Assert.Equal(vob, t.VobFile));
            Assert.Equal(2, ripper.VideoTitles[0].Bookmarks.Count);
            Assert.InRange(ripper.VideoTitles[0].Bookmarks[0].TotalSeconds, 0.5, 1.5);
            Assert.InRange(ripper.VideoTitles[0].Bookmarks[1].TotalSeconds, 1.5, 2.5);
            Assert.Empty(ripper.VideoTitles[1].Bookmarks);
        }

        [Fact]
        public void ADiscWithoutVideoEndsInError()
        {
            var ripper = new DvdRipper();
            Assert.Equal(DvdRipper.DvdRipperStatus.Error, Rip(ripper, Tools.NewTempFolder(), Tools.NewTempFolder(), new List<int>()));
            Assert.IsType<DirectoryNotFoundException>(ripper.Error);
        }
    }
}

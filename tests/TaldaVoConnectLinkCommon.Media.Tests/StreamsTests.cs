using System.Collections.Generic;
using System.IO;
using System.Linq;
using TaldaVo.ConnectLink.Common.Streams;
using Xunit;

namespace TaldaVoConnectLinkCommon.Media.Tests
{
    public class StreamsTests
    {
        private static string MakeFolder(string work)
        {
            string folder = Path.Combine(work, "job");
            Directory.CreateDirectory(Path.Combine(folder, "Session1"));
            File.WriteAllText(Path.Combine(folder, "job.jdb3"), new string('j', 5000));
            File.WriteAllBytes(Path.Combine(folder, "Session1", "clip.mpg"), Enumerable.Range(0, 70000).Select(i => (byte)i).ToArray());
            return folder;
        }

        [Fact]
        public void ZipsAFolderWithProgressAndExtractsIt()
        {
            string work = MediaTools.NewTempFolder();
            string folder = MakeFolder(work);
            string zip = Path.Combine(work, "job.zip");
            var reports = new List<CopyStreamEventArgs>();
            using (var stream = new ZipCompressedStream(zip, FileMode.OpenOrCreate))
            {
                stream.ReplaceWithDirectoryContents(new DirectoryInfo(folder), (s, e) => reports.Add(e), "export", true);
            }
            Assert.NotEmpty(reports);
            Assert.All(reports, e => Assert.Equal("export", e.Tag));
            Assert.InRange(reports.Last().TotalBytesTransferred, 70000, 75000);

            string target = Directory.CreateDirectory(Path.Combine(work, "import")).FullName;
            reports.Clear();
            using (var stream = new ZipCompressedStream(zip, FileMode.Open))
            {
                Assert.Equal(new[] { "Session1/clip.mpg", "job.jdb3" }, stream.GetEntries().OrderBy(n => n, System.StringComparer.Ordinal));
                Assert.Equal(75000, stream.GetExtractedSize());
                Assert.True(stream.ExtractToExistingFolder(new DirectoryInfo(target), false, (s, e) => reports.Add(e), "import"));
            }
            Assert.NotEmpty(reports);
            Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "Session1", "clip.mpg")), File.ReadAllBytes(Path.Combine(target, "Session1", "clip.mpg")));
            Assert.Equal(File.ReadAllText(Path.Combine(folder, "job.jdb3")), File.ReadAllText(Path.Combine(target, "job.jdb3")));
        }

        [Fact]
        public void CancelledOrRefusedExtractionStops()
        {
            string work = MediaTools.NewTempFolder();
            string zip = Path.Combine(work, "job.zip");
            using (var stream = new ZipCompressedStream(zip, FileMode.OpenOrCreate))
            {
                stream.ReplaceWithDirectoryContents(new DirectoryInfo(MakeFolder(work)), null, null, false);
            }
            string target = Directory.CreateDirectory(Path.Combine(work, "import")).FullName;
            using (var stream = new ZipCompressedStream(zip, FileMode.Open))
            {
                Assert.False(stream.ExtractToExistingFolder(new DirectoryInfo(target), false, (s, e) => e.CopyFileAction = CopyFileAction.Cancel, null));
                File.WriteAllText(Path.Combine(target, "job.jdb3"), "newer");
                Assert.Throws<System.FieldAccessException>(() => stream.ExtractToExistingFolder(new DirectoryInfo(target), false));
            }
        }

        [Fact]
        public void TarsAFolderAndExtractsIt()
        {
            string work = MediaTools.NewTempFolder();
            string folder = MakeFolder(work);
            string tar = Path.Combine(work, "job.tar");
            using (var stream = new TarCompressedStream(tar, FileMode.OpenOrCreate))
            {
                stream.ReplaceWithDirectoryContents(new DirectoryInfo(folder));
            }
            string target = Directory.CreateDirectory(Path.Combine(work, "import")).FullName;
            using (var stream = new TarCompressedStream(tar, FileMode.Open))
            {
                Assert.Contains("Session1/clip.mpg", stream.GetEntries());
                var copy = new MemoryStream();
                stream.ExtractEntry("job.jdb3", copy);
                Assert.Equal(5000, copy.Length);
                stream.ExtractToExistingFolder(new DirectoryInfo(target), true);
            }
            Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "Session1", "clip.mpg")), File.ReadAllBytes(Path.Combine(target, "Session1", "clip.mpg")));
        }
    }
}

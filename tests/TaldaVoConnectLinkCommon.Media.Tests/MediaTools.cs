using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The tests start their tools one at a time: Mono's test host has crashed with several starting
// processes at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TaldaVoConnectLinkCommon.Media.Tests
{
    /// <summary>
    /// Temp folders, test media made with Debian's ffmpeg, and the program's video tools folder.
    /// </summary>
    internal static class MediaTools
    {
        public static string NewTempFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "clmedia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// The video tools folder that the build puts beside SyviVex.exe (ConnectLink/bin/&lt;configuration&gt;/net48):
        /// menutemplate.png and the adapters of stubs/VideoTools to Debian's ffmpeg, dvdauthor, spumux and genisoimage.
        /// </summary>
        public static string ToolsFolder()
        {
            string configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../ConnectLink/bin", configuration, "net48/VideoTools"));
        }

        /// <summary>
        /// A short test video (MPEG-4 part 2 in MP4, 320x240 unless another size is given, at 25 fps, with a 44.1 kHz tone).
        /// </summary>
        public static string MakeVideo(string folder, int seconds, string size = "320x240")
        {
            string path = Path.Combine(folder, "source.mp4");
            Run("ffmpeg", string.Format("-v error -f lavfi -i testsrc=size={2}:rate=25 -f lavfi -i sine=frequency=440:sample_rate=44100 -t {0} -c:v mpeg4 -c:a aac -y \"{1}\"", seconds, path, size));
            return path;
        }

        private static void Run(string tool, string args)
        {
            using (var p = Process.Start(new ProcessStartInfo(tool, args) { UseShellExecute = false }))
            {
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }
    }
}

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
    /// The video tools folder that the code is given as its setting: menutemplate.png from the
    /// build output, and links named as the code expects to Debian's ffmpeg and dvdauthor and to
    /// the spumux stand-in in stubs/VideoTools.
    /// </summary>
    internal static class MediaTools
    {
        public static string NewTempFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "clmedia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static string MakeToolsFolder()
        {
            string tools = NewTempFolder();
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VideoTools", "menutemplate.png"), Path.Combine(tools, "menutemplate.png"));
            Run("ln", string.Format("-s /usr/bin/ffmpeg \"{0}/ffmpeg.exe\"", tools));
            Run("ln", string.Format("-s \"{0}/stubs/VideoTools/dvdauthor.exe\" \"{1}/dvdauthor.exe\"", root, tools));
            Run("ln", string.Format("-s \"{0}/stubs/VideoTools/spumux.exe\" \"{1}/spumux.exe\"", root, tools));
            return tools;
        }

        /// <summary>
        /// A short test video (MPEG-4 part 2 in MP4, 320x240 at 25 fps, with a 44.1 kHz tone).
        /// </summary>
        public static string MakeVideo(string folder, int seconds)
        {
            string path = Path.Combine(folder, "source.mp4");
            Run("ffmpeg", string.Format("-v error -f lavfi -i testsrc=size=320x240:rate=25 -f lavfi -i sine=frequency=440:sample_rate=44100 -t {0} -c:v mpeg4 -c:a aac -y \"{1}\"", seconds, path));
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

using System;
using System.Diagnostics;
using System.IO;
using TaldaVo.ConnectLink.Common.Video;
using Xunit;

// The tests start their tools one at a time: Mono's test host has crashed with several starting
// processes at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConnectLink.JobWindow.Tests
{
    /// <summary>Temp folders, test media made with Debian's ffmpeg and dvdauthor, and the program's video tools folder setting.</summary>
    internal static class Tools
    {
        public static string NewTempFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "cljw-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// What AppLauncher sets at start: the video tools folder beside the program (SyviVex.exe, which comes here with
        /// it) and the temp folder.
        /// </summary>
        public static void SetUpTranscoder()
        {
            Transcoder.TempDirectoryBase = NewTempFolder();
            Transcoder.ToolPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VideoTools");
        }

        public static void Run(string tool, string args)
        {
            using (var p = Process.Start(new ProcessStartInfo(tool, args) { UseShellExecute = false, RedirectStandardError = true }))
            {
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, tool + " " + args + ": " + err);
            }
        }
    }
}

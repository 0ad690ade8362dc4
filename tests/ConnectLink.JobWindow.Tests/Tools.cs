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

        /// <summary>What AppLauncher sets at start: the program's video tools folder (ffmpeg.exe) and the temp folder.</summary>
        public static void SetUpTranscoder()
        {
            Transcoder.TempDirectoryBase = NewTempFolder();
            Transcoder.ToolPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../030_ConnectLink/bin/Debug/net48/VideoTools"));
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

using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using TaldaVo.ConnectLink.Common;

namespace ConnectLink.JobWindow.Tests
{
    /// <summary>
    /// The registration and update server stand-in (stubs/HqSupportServer) run as its own program on a folder,
    /// where SyviVex.exe's config looks for it; Dispose stops it. (In the tests' own domain, its first use of
    /// System.Web would make Mono put another configuration in place of SyviVex.exe's.)
    /// </summary>
    internal sealed class SupportServer : IDisposable
    {
        private readonly Process _process;

        public SupportServer(string folder)
        {
            string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HqSupportServer.exe");
            _process = Process.Start(new ProcessStartInfo("mono", "\"" + program + "\" \"" + folder + "\"")
            {
                UseShellExecute = false, RedirectStandardInput = true
            });
            // Up once it answers; the update check allows it two seconds, and its first answer also pays for
            // compiling its code.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    new WebClient().UploadString(Utilities.SoftwareUpdaterDefaultAddress, "product=");
                    return;
                }
                catch (WebException) when (tries < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }
}

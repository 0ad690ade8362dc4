// Stand-in for DraraRio.Updater.exe, the maker's separate updater, which is not in the tree. It lies beside
// SyviVex.exe: the HQ program starts it with "updates" to install a downloaded update (AppUpdater), HQTools
// with "close" to stop a running updater and then with no argument to start it again (IntroStep). This plain
// stand-in has no update to install: "updates" says so and ends, "close" ends the running updaters, and with no
// argument it runs in the background until it is closed or stopped.
using System;
using System.Diagnostics;
using System.Threading;

namespace DraraRio.Updater
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string command = args.Length > 0 ? args[0] : string.Empty;
            if (command == "updates")
            {
                Console.WriteLine("No update to install.");
                return 0;
            }
            if (command == "close")
            {
                int self = Process.GetCurrentProcess().Id;
                foreach (Process running in Process.GetProcessesByName("DraraRio.Updater"))
                {
                    if (running.Id != self)
                        running.Kill();
                }
                return 0;
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}

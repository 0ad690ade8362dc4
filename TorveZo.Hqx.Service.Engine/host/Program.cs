using System;
using System.IO;
using System.Threading;
using TorveZo.Hqx.Service.Engine;

namespace TorveZo.Hqx.Service
{
    /// <summary>
    /// Runs the service engine, with its web API on port 6988, until Ctrl+C; stopping saves the
    /// unfinished tasks for the next start.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            Directory.CreateDirectory(Common.Path.SyviVex.TaskData);
            var engine = new ServiceEngine();
            engine.Start("6988");

            var exit = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                exit.Set();
            };
            Console.WriteLine("TorveZo.Hqx.Service is running on port 6988. Press Ctrl+C to stop.");
            exit.WaitOne();
            engine.Stop();
        }
    }
}

/*
 * Hosts ServiceEntry in a plain process loop without ServiceBase.Run. It starts the entry, polls
 * IsRunning every 500 ms until it is false, then stops it, and writes any exception to Trace.
 */
namespace UploadService
{
    using System.ServiceProcess;
    using System.Threading;
    using System.Diagnostics;

    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            try
            {
                ServiceEntry e = new ServiceEntry();
                e.StartRunning();
                while (e.IsRunning)
                {
                    Thread.Sleep(500);
                }
                e.StopRunning();
            }
            catch (System.Exception ex)
            {
                Trace.TraceError("HQUploadService: Exception occurred.  {0}", ex);
            }
        }
    }
}

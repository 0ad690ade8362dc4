/*
 * Starts an executable that sits beside the running assembly and passes it the argument "updates";
 * any failure is written to Trace and shown in an error message box rather than thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace ConnectLink
{
    public static class AppUpdater
    {
        public static void Update()
        {
            try
            {
                var execLocation = Path.GetDirectoryName(
                    System.Reflection.Assembly.GetExecutingAssembly().Location);

                // GetDirectoryName returns null for a root path, and the update is then skipped
                // silently.
                if (execLocation == null)
                {
                    return;
                }

                var location = Path.Combine(execLocation, "DraraRio.Updater.exe");

                Process.Start(location, @"updates");
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Update: " + ex);
                MessageBox.Show("Update: " + ex, "Error");
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ConnectLink
{
    /// <summary>
    /// The HQ program's WPF application, run by SyviVex.Uploader.SingleInstanceManager: it opens
    /// AppLauncher, which reads the start's arguments (EntryPoint.CommandArgs) once loaded.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            MainWindow = new AppLauncher();
            MainWindow.Show();
        }

        /// <summary>
        /// A second start of the program: brings the window forward and handles its arguments.
        /// </summary>
        public void Activate(IEnumerable<string> args)
        {
            if (AppLauncher.Instance == null)
            {
                return;
            }
            AppLauncher.Instance.Activate();
            AppLauncher.Instance.ParseCommandLineArguments(args.ToList());
        }

        public void WindowReportException(Exception ex, string jobFolderPath)
        {
            ExceptionReporter.ShowExceptionReportWindow(MainWindow, ex, jobFolderPath);
        }
    }
}

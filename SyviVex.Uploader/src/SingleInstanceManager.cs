using System.Linq;
using ConnectLink;
using Microsoft.VisualBasic.ApplicationServices;

namespace SyviVex.Uploader
{
    /// <summary>
    /// Keeps one HQ program running: the first start runs the WPF App; a later start hands its
    /// arguments to the running one and ends.
    /// </summary>
    public class SingleInstanceManager : WindowsFormsApplicationBase
    {
        private App mApp;

        public SingleInstanceManager()
        {
            IsSingleInstance = true;
        }

        protected override bool OnStartup(StartupEventArgs eventArgs)
        {
            mApp = new App();
            mApp.InitializeComponent();
            mApp.Run();
            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            base.OnStartupNextInstance(eventArgs);
            var args = eventArgs.CommandLine.ToList();
            mApp.Dispatcher.Invoke(() => mApp.Activate(args));
        }
    }
}

using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace ConnectLink.Hardware
{
    /// <summary>
    /// Watches for the Windows new-hardware wizard (its driver set-up processes) and reports
    /// when it opens or closes.
    /// </summary>
    public class HardwareWizardWatcher : IDisposable
    {
        private static readonly string[] WizardProcesses = { "newdev", "drvinst" };
        private readonly Timer _timer;
        private bool _isOpen;

        public HardwareWizardWatcher()
        {
            _timer = new Timer(Poll);
        }

        /// <summary>
        /// Raised with true when the wizard opens and false when it closes.
        /// </summary>
        public event EventHandler<bool> HardwareWizardStatusChanged;

        public static bool IsHardwareWizardPresent()
        {
            return WizardProcesses.Any(name => Process.GetProcessesByName(name).Length > 0);
        }

        public void StartWatching()
        {
            _isOpen = IsHardwareWizardPresent();
            _timer.Change(1000, 1000);
        }

        public void StopWatching()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Dispose()
        {
            _timer.Dispose();
        }

        private void Poll(object state)
        {
            bool isOpen = IsHardwareWizardPresent();
            if (isOpen == _isOpen)
                return;
            _isOpen = isOpen;
            var handler = HardwareWizardStatusChanged;
            if (handler != null)
                handler(this, isOpen);
        }
    }
}

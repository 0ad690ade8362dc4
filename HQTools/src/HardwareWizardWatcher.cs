using System;
using System.Runtime.InteropServices;
using System.Threading;

using TaldaVo.ConnectLink.Common.Locale;

namespace HQTools
{
    /// <summary>
    /// Watches for the Windows "Found New Hardware" wizard, which opens while Windows installs the
    /// LT1000's drivers: a top-level window with that title. The check runs once a second while
    /// watching, and HardwareWizardStatusChanged reports each opening and closing (on a pool
    /// thread).
    /// </summary>
    public class HardwareWizardWatcher : IDisposable
    {
        public event EventHandler<bool> HardwareWizardStatusChanged;

        private Timer m_timer;
        private bool m_isOpen;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        public static bool IsHardwareWizardPresent()
        {
            return FindWindow(null, LocaleSelector.GetValue("HardwareWizardWatcher_TitleText")) != IntPtr.Zero;
        }

        public void StartWatching()
        {
            if (m_timer == null)
            {
                m_isOpen = IsHardwareWizardPresent();
                m_timer = new Timer(check, null, 1000, 1000);
            }
        }

        public void StopWatching()
        {
            if (m_timer != null)
            {
                m_timer.Dispose();
                m_timer = null;
            }
        }

        private void check(object state)
        {
            bool isOpen = IsHardwareWizardPresent();
            if (isOpen != m_isOpen)
            {
                m_isOpen = isOpen;
                var handler = HardwareWizardStatusChanged;
                if (handler != null)
                {
                    handler(this, isOpen);
                }
            }
        }

        public void Dispose()
        {
            StopWatching();
        }
    }
}

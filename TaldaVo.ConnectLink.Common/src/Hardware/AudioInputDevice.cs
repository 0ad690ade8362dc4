/*
 * Wraps an audio input device's Windows path, keeping it as given and taking the text after the
 * last backslash as the display Name that ToString returns.
 */
using System;

namespace TaldaVo.ConnectLink.Common.Hardware
{
	public class AudioInputDevice
    {
        public AudioInputDevice(String windowsDevicePath)
        {
            parseDeviceInfo(windowsDevicePath);
        }

        public String DevicePath { get; private set; }

        public String Name { get; set; }

        public override string ToString()
        {
            return Name;
        }

        public static Boolean IsRigidAudioDevice(String windowsDevicePath)
        {
            return true;
        }

        public String ManufacturersName { get; set; }

        private void parseDeviceInfo(String windowsDeviceName)
        {
            try
            {
                DevicePath = windowsDeviceName;
                // For "A\\Mic" this gives "Mic"; with no backslash, -1 + 1 = 0 keeps the whole
                // path; on null the exception is swallowed, leaving Name null.
                Name = windowsDeviceName.Trim().Substring(windowsDeviceName.LastIndexOf('\\') + 1);
            }
            catch (Exception)
            {
            }
        }
    }
}

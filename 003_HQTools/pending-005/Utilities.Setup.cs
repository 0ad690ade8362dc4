using System;
using System.Linq;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using TaldaVo.Common;

namespace TaldaVo.ConnectLink.Common
{
    /// <summary>
    /// Setup of this computer for HQ: the ffdshow codec's whitelist and the registered computer.
    /// </summary>
    public static partial class Utilities
    {
        /// <summary>
        /// The programs of HQ that play and record video through ffdshow.
        /// </summary>
        private static readonly string[] HqFfdshowPrograms = { "SyviVex.exe", "HQTools.exe" };

        /// <summary>
        /// ffdshow's video and audio decoders keep their settings here; "whitelist" lists the
        /// programs (separated by ';') that they serve.
        /// </summary>
        private static readonly string[] FfdshowKeys = { @"SOFTWARE\GNU\ffdshow", @"SOFTWARE\GNU\ffdshow_audio" };

        /// <summary>
        /// Adds HQ's programs to ffdshow's whitelists, keeping the programs already there. Nothing
        /// is done where ffdshow is not installed.
        /// </summary>
        public static void AddHQToFfdshowWhitelist()
        {
            foreach (string keyName in FfdshowKeys)
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName, true))
                {
                    if (key == null)
                        continue;

                    var programs = Convert.ToString(key.GetValue("whitelist", "")).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    var missing = HqFfdshowPrograms.Where(p => !programs.Contains(p, StringComparer.OrdinalIgnoreCase)).ToList();
                    if (missing.Count > 0)
                        key.SetValue("whitelist", string.Join(";", programs.Concat(missing)));
                }
            }
        }

        /// <summary>
        /// Records the network (MAC) address of this computer as the one HQ is registered on, in
        /// the serial number settings (saved with SystemData.Save).
        /// </summary>
        public static void SetRegisteredMACAddress()
        {
            PhysicalAddress address = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress())
                .FirstOrDefault(a => a.GetAddressBytes().Length > 0);
            SystemData.SerialNumber.RegisteredMacAddress = address != null ? address.ToString() : GeneralUtilities.InvalidMacAddress;
        }
    }
}

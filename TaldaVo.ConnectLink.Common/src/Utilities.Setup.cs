using System;
using System.Linq;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using TaldaVo.Common;

namespace TaldaVo.ConnectLink.Common
{
    /// <summary>
    /// Setup of this computer for HQ: the ffdshow codec's whitelist and encoder settings, and the
    /// registered computer.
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
        /// ffdshow's video encoder (the VFW codec that records user video) keeps its settings here.
        /// </summary>
        private const string FfdshowEncoderKey = @"SOFTWARE\GNU\ffdshow_enc";

        // The encoder's value names and numbers below are not in the tree and are unverified: they
        // follow ffdshow's encoder settings as written here (codecId: the MPEG-4 or MJPEG encoder;
        // mode 1 with quant: a constant quantizer; isMPEG2: its MPEG-2 encoder on or off).
        private const int FfdshowCodecMpeg4 = 1;
        private const int FfdshowCodecMjpeg = 8;
        private const int FfdshowModeConstantQuantizer = 1;

        /// <summary>
        /// Sets ffdshow's encoder to the codec that user video is recorded with.
        /// </summary>
        public static void SelectFfdshowEncoderCodec(VideoCodec codec)
        {
            SetFfdshowEncoderValue("codecId", codec == VideoCodec.MJPEG ? FfdshowCodecMjpeg : FfdshowCodecMpeg4);
        }

        /// <summary>
        /// Switches ffdshow's MPEG-2 encoder on or off (HQ records with MPEG-4 or MJPEG; DVD
        /// video is made by the transcoder).
        /// </summary>
        public static void EnableFfdshowMpeg2Encoder(bool enable)
        {
            SetFfdshowEncoderValue("isMPEG2", enable ? 1 : 0);
        }

        /// <summary>
        /// Records at a constant quantizer (1, best, to 31): the user's video quality setting.
        /// </summary>
        public static void AdjustEncodingQuantizationValue(uint quantizer)
        {
            SetFfdshowEncoderValue("mode", FfdshowModeConstantQuantizer);
            SetFfdshowEncoderValue("quant", (int)Math.Max(1, Math.Min(31, quantizer)));
        }

        private static void SetFfdshowEncoderValue(string name, int value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(FfdshowEncoderKey))
            {
                if (key != null)
                    key.SetValue(name, value, RegistryValueKind.DWord);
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

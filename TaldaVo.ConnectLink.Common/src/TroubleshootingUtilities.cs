using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using TaldaVo.Common;

namespace TaldaVo.ConnectLink.Common
{
    /// <summary>
    /// What the troubleshooter (HQTools) and HQ's start ask about this computer: the test video
    /// that ships with the program, and the driver of the LT1000's video camera (USB VID 1C06,
    /// PID 0111; the LT1000 hub itself is PID 0110). The driver package ships in Drivers\LT1000
    /// beside the program; Windows' pnputil installs and removes it.
    /// </summary>
    public static class TroubleshootingUtilities
    {
        public const string TestVideoFileName = "TestVideo.avi";
        private static readonly string[] Lt1000HardwareIds = { @"USB\VID_1C06&PID_0110", @"USB\VID_1C06&PID_0111" };
        private const string Lt1000CameraDeviceId = @"USB\\VID_1C06&PID_0111%";
        private const uint ErrorFileNotFound = 2;
        private const uint ErrorSuccessRebootRequired = 3010;

        private static readonly ClassLogger Logger = new ClassLogger(LoggingLibrary.Hardware, "TroubleshootingUtilities");

        /// <summary>
        /// The video that the playback test plays, beside the program.
        /// </summary>
        public static string GetTestVideoFilePath()
        {
            return Path.Combine(Utilities.InstallPath, TestVideoFileName);
        }

        /// <summary>
        /// The .inf of the LT1000 camera driver package that ships with the program, or an empty
        /// string when the package is not there.
        /// </summary>
        public static string GetConexantDriverPath()
        {
            string folder = Path.Combine(Path.Combine(Utilities.InstallPath, "Drivers"), "LT1000");
            if (!Directory.Exists(folder))
                return string.Empty;
            return Directory.GetFiles(folder, "*.inf").OrderBy(f => f, StringComparer.OrdinalIgnoreCase).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// True when Windows lists the LT1000 camera with a device problem (a driver that did not
        /// load or install). False when the camera is fine or absent, or when Windows can't be
        /// asked.
        /// </summary>
        public static bool IsConexantDriverBroken()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT ConfigManagerErrorCode FROM Win32_PnPEntity WHERE DeviceID LIKE '" + Lt1000CameraDeviceId + "'"))
                {
                    return searcher.Get().Cast<ManagementBaseObject>().Any(device => Convert.ToUInt32(device["ConfigManagerErrorCode"]) != 0);
                }
            }
            catch (Exception ex)
            {
                Logger.CreateLogEntry(ex, "IsConexantDriverBroken", "Could not read the device list", "");
                return false;
            }
        }

        /// <summary>
        /// Removes the installed copies of the driver package (Windows keeps each as an oem*.inf
        /// in its INF folder, byte for byte the shipped .inf) and uninstalls it from the devices
        /// that use it. exitStatus is pnputil's exit code of the first failure, else 0.
        /// </summary>
        public static bool UninstallConexantDrivers(out uint exitStatus)
        {
            exitStatus = 0;
            string driverPath = GetConexantDriverPath();
            if (!File.Exists(driverPath))
            {
                exitStatus = ErrorFileNotFound;
                return false;
            }

            byte[] package = File.ReadAllBytes(driverPath);
            string infFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "INF");
            var installed = Directory.Exists(infFolder) ? Directory.GetFiles(infFolder, "oem*.inf") : new string[0];
            foreach (string inf in installed.Where(f => File.ReadAllBytes(f).SequenceEqual(package)))
            {
                uint status = RunPnpUtil(string.Format("/delete-driver \"{0}\" /uninstall /force", Path.GetFileName(inf)));
                if (!Succeeded(status) && exitStatus == 0)
                    exitStatus = status;
            }
            return exitStatus == 0;
        }

        /// <summary>
        /// Removes every device entry, present or not, that has one of the LT1000's hardware ids,
        /// so that Windows detects the device afresh. Returns how many were removed.
        /// </summary>
        public static int RemoveAllDeviceEntriesWithHardwareIdsMatchingLt1000()
        {
            var deviceIds = new List<string>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT DeviceID, HardwareID FROM Win32_PnPEntity"))
                {
                    foreach (ManagementBaseObject device in searcher.Get())
                    {
                        var hardwareIds = device["HardwareID"] as string[] ?? new string[0];
                        if (hardwareIds.Any(id => Lt1000HardwareIds.Any(lt => id.StartsWith(lt, StringComparison.OrdinalIgnoreCase))))
                            deviceIds.Add(Convert.ToString(device["DeviceID"]));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.CreateLogEntry(ex, "RemoveAllDeviceEntriesWithHardwareIdsMatchingLt1000", "Could not read the device list", "");
            }

            return deviceIds.Count(id => RunPnpUtil(string.Format("/remove-device \"{0}\"", id)) == 0);
        }

        /// <summary>
        /// Installs the shipped driver package and the devices it fits; Windows may prompt the
        /// user. exitStatus is pnputil's exit code (3010: installed, restart needed).
        /// </summary>
        public static bool InstallConexantDrivers(out uint exitStatus)
        {
            string driverPath = GetConexantDriverPath();
            if (!File.Exists(driverPath))
            {
                exitStatus = ErrorFileNotFound;
                return false;
            }

            exitStatus = RunPnpUtil(string.Format("/add-driver \"{0}\" /install", driverPath));
            return Succeeded(exitStatus);
        }

        private static bool Succeeded(uint status)
        {
            return status == 0 || status == ErrorSuccessRebootRequired;
        }

        /// <summary>
        /// Runs Windows' pnputil and returns its exit code; uint.MaxValue when it can't be started.
        /// </summary>
        private static uint RunPnpUtil(string arguments)
        {
            // A 32-bit process on 64-bit Windows reaches the real System32 through Sysnative.
            string system = Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Sysnative")
                : Environment.SystemDirectory;
            try
            {
                using (var process = Process.Start(new ProcessStartInfo(Path.Combine(system, "pnputil.exe"), arguments) { UseShellExecute = false, CreateNoWindow = true }))
                {
                    process.WaitForExit();
                    return unchecked((uint)process.ExitCode);
                }
            }
            catch (Exception ex)
            {
                Logger.CreateLogEntry(ex, "RunPnpUtil", "Could not run pnputil " + arguments, "");
                return uint.MaxValue;
            }
        }
    }
}

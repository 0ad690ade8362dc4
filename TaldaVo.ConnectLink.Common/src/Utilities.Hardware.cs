using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common.Hardware;
using TaldaVo.Data.Hardware;
using TaldaVo.Networking;

namespace TaldaVo.ConnectLink.Common
{
    /// <summary>
    /// Questions about the computer's drives and display adapters, answered by Windows
    /// Management Instrumentation (WMI).
    /// </summary>
    public static partial class Utilities
    {
        /// <summary>
        /// The display adapters with their drivers.
        /// </summary>
        public static ReadOnlyCollection<DriverData> GetVideoDisplayAdapters()
        {
            var adapters = new List<DriverData>();
            using (var searcher = new ManagementObjectSearcher("SELECT Name, DriverDate, DriverVersion, AdapterCompatibility FROM Win32_VideoController"))
            {
                foreach (ManagementBaseObject adapter in searcher.Get())
                {
                    adapters.Add(new DriverData
                    {
                        Name = Convert.ToString(adapter["Name"]),
                        DriverDate = Convert.ToString(adapter["DriverDate"]),
                        DriverVersion = Convert.ToString(adapter["DriverVersion"]),
                        ManufacturerSite = Convert.ToString(adapter["AdapterCompatibility"])
                    });
                }
            }
            return adapters.AsReadOnly();
        }

        public static class VideoDriverInspector
        {
            /// <summary>
            /// The driver of the first display adapter, or an empty entry when none is found.
            /// </summary>
            public static DriverData GetCurrentVideoDriverDetails()
            {
                return GetVideoDisplayAdapters().FirstOrDefault() ?? new DriverData { Name = string.Empty };
            }
        }

        /// <summary>
        /// True when the drive is on a disk attached by USB.
        /// </summary>
        public static bool IsUSBInterface(DriveInfo drive)
        {
            return GetDiskDrives(drive.RootDirectory.FullName).Any(d => string.Equals(Convert.ToString(d["InterfaceType"]), "USB", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// True when the drive root belongs to a disk of the given model (as Windows names it).
        /// </summary>
        public static bool IsDeviceInterface(string driveRoot, string deviceModel)
        {
            return GetDiskDrives(driveRoot).Any(d => string.Equals(Convert.ToString(d["Model"]), deviceModel, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// An id of the video DVD in the drive, the same for every copy of the disc: a hash of the
        /// names and sizes of its VIDEO_TS files and of the content of its .IFO files.
        /// </summary>
        public static string GetDVDUniqueID(DriveInfo drive)
        {
            string videoTs = Path.Combine(drive.RootDirectory.FullName, "VIDEO_TS");
            if (!Directory.Exists(videoTs))
                return string.Empty;

            using (var sha1 = SHA1.Create())
            {
                foreach (FileInfo file in new DirectoryInfo(videoTs).GetFiles().OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase))
                {
                    byte[] entry = Encoding.UTF8.GetBytes(file.Name.ToUpperInvariant() + ":" + file.Length);
                    sha1.TransformBlock(entry, 0, entry.Length, null, 0);
                    if (string.Equals(file.Extension, ".IFO", StringComparison.OrdinalIgnoreCase))
                    {
                        byte[] content = File.ReadAllBytes(file.FullName);
                        sha1.TransformBlock(content, 0, content.Length, null, 0);
                    }
                }
                sha1.TransformFinalBlock(new byte[0], 0, 0);
                return BitConverter.ToString(sha1.Hash, 0, 8).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// The highest firmware version of the device's update package that the data service
        /// offers to everyone (or to this computer's development role); -1 when the service can't
        /// be asked.
        /// </summary>
        public static int CheckFirmwareVersion(FirmwareSettings.DevicePackageId package)
        {
            var client = new TaldaVoDataServices();
            try
            {
                var firmwares = (FirmwareCollection)GeneralUtilities.DeserializeObjectFromByteArray(client.GetSpecificFirmwareInformation(new[] { (int)package }));
                string role = GetDevelopmentBuildDeveloperRole();
                return firmwares.SelectMany(f => f.Versions)
                    .Where(v => v.Visibility.ToLower().Contains("public") || DoesDevelopmentRoleMatch(v.Visibility.ToLower(), role))
                    .Select(v => v.VersionNumber).DefaultIfEmpty(-1).Max();
            }
            catch (Exception)
            {
                return -1;
            }
            finally
            {
                try { client.Close(); } catch { client.Abort(); }
            }
        }

        /// <summary>
        /// The name of the log that a locator (SR-24) keeps at the top of its USB drive. Its name
        /// and layout are not in the tree: lines of name=value.
        /// </summary>
        public const string LocatorLogFileName = "locator.log";

        /// <summary>
        /// Reads the locator's log on the drive of the location: { serial, firmware major, minor,
        /// build, device path (the drive root), firmware revision }. Null when there is no log.
        /// </summary>
        public static string[] ParseLocatorLogFile(string location)
        {
            string root = new DirectoryInfo(location).Root.FullName;
            string logFile = Path.Combine(root, LocatorLogFileName);
            if (!File.Exists(logFile))
                return null;

            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in File.ReadAllLines(logFile))
            {
                int split = line.IndexOf('=');
                if (split > 0)
                    values[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
            }
            Func<string, string> get = name => values.ContainsKey(name) ? values[name] : "0";
            return new[] { values.ContainsKey("Serial") ? values["Serial"].ToLowerInvariant() : string.Empty,
                get("FirmwareMajor"), get("FirmwareMinor"), get("FirmwareBuild"), root, get("FirmwareRevision") };
        }

        // The Win32_DiskDrive entries behind a drive letter (disk -> partition -> logical disk).
        private static IEnumerable<ManagementBaseObject> GetDiskDrives(string driveRoot)
        {
            string letter = driveRoot.TrimEnd('\\', '/');
            var disks = new List<ManagementBaseObject>();
            using (var diskSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive"))
            {
                foreach (ManagementObject disk in diskSearcher.Get())
                {
                    foreach (ManagementObject partition in disk.GetRelated("Win32_DiskPartition"))
                    {
                        foreach (ManagementObject logical in partition.GetRelated("Win32_LogicalDisk"))
                        {
                            if (string.Equals(Convert.ToString(logical["DeviceID"]), letter, StringComparison.OrdinalIgnoreCase))
                                disks.Add(disk);
                        }
                    }
                }
            }
            return disks;
        }
    }
}

// Stand-in for the TaldaVo data services: Ping and the firmware catalogue, read from a folder laid out
// as firmwareId/versionNumber/files. The other operations need the factory database and are refused.
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using TaldaVo.Common;
using TaldaVo.Data.Hardware;
using TaldaVo.WebServiceInterfaces;

namespace TaldaVo.WebServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DataServices : ITaldaVoDataServices
    {
        private readonly string m_firmwareFolder;

        public DataServices(string firmwareFolder)
        {
            m_firmwareFolder = firmwareFolder;
        }

        /// <summary>
        /// int.MinValue is the answer that the clients take for a running service.
        /// </summary>
        public int Ping()
        {
            return int.MinValue;
        }

        public void ReloadLogins()
        {
        }

        public byte[] GetSpecificFirmwareInformation(int[] firmwareIds)
        {
            return GeneralUtilities.SerializeObjectToByteArray(ReadCatalogue(firmwareIds.Contains));
        }

        public byte[] GetAllFirmwareInformation()
        {
            return GeneralUtilities.SerializeObjectToByteArray(ReadCatalogue(id => true));
        }

        /// <summary>
        /// Each version folder holds the firmware file, and optionally a manual (.pdf) and release
        /// notes (.rtf). Every version is public.
        /// </summary>
        private FirmwareCollection ReadCatalogue(Func<int, bool> wanted)
        {
            FirmwareCollection catalogue = new FirmwareCollection();
            foreach (DirectoryInfo firmwareFolder in new DirectoryInfo(m_firmwareFolder).GetDirectories())
            {
                int firmwareId;
                if (!int.TryParse(firmwareFolder.Name, out firmwareId) || !wanted(firmwareId))
                {
                    continue;
                }

                Firmware firmware = new Firmware(firmwareId, firmwareFolder.Name, firmwareFolder.Name);
                foreach (DirectoryInfo versionFolder in firmwareFolder.GetDirectories())
                {
                    int versionNumber;
                    if (!int.TryParse(versionFolder.Name, out versionNumber))
                    {
                        continue;
                    }

                    FileInfo[] files = versionFolder.GetFiles();
                    FileInfo firmwareFile = files.FirstOrDefault(f => !IsDocument(f, ".pdf") && !IsDocument(f, ".rtf"));
                    if (firmwareFile == null)
                    {
                        continue;
                    }

                    FirmwareVersion version = new FirmwareVersion(versionNumber, firmwareFolder.Name + " " + versionNumber, firmwareFile.Name,
                        versionNumber, firmwareFile.Name, versionFolder.FullName);
                    version.Visibility = "public";
                    version.DateTime = firmwareFile.LastWriteTimeUtc;
                    version.UserManualName = files.Where(f => IsDocument(f, ".pdf")).Select(f => f.Name).FirstOrDefault();
                    version.VersionInfoFileRtf = files.Where(f => IsDocument(f, ".rtf")).Select(f => f.Name).FirstOrDefault();
                    firmware.AddVersion(version);
                }
                catalogue.Add(firmware);
            }
            return catalogue;
        }

        private static bool IsDocument(FileInfo file, string extension)
        {
            return string.Equals(file.Extension, extension, StringComparison.OrdinalIgnoreCase);
        }

        private static Exception NotServed()
        {
            return new FaultException("This operation needs the factory database, which the stand-in does not have.");
        }

        public byte[] GetReportingSystemFromSystemSerial(string serialNumber) { throw NotServed(); }
        public byte[] GetCalibrationMatrixData(string serial, int frequency) { throw NotServed(); }
        public byte[] GetHardwareEntries() { throw NotServed(); }
        public int CreateHardwareVersion(int hardwareId, int versionNumber, string name, string description) { throw NotServed(); }
        public int AddKnownHardware(int hardwareVersionId, string serialNumber) { throw NotServed(); }
        public void CreateKnownHardwareVersionFirmwareEntry(int knownHardwareId, int firmwareVersion, long timestamp) { throw NotServed(); }
        public void UpdateFirmwareVersion(byte[] firmwareVersion, int firmwareTypeId) { throw NotServed(); }
        public byte[] GetKnownLocatorFromSerial(string serialNumber) { throw NotServed(); }
        public byte[] GetUnknownLocatorFromSerial(int reportingSystemId, string serialNumber) { throw NotServed(); }
        public void CreateKnownLocator(int reportingSystemId, byte[] knownLocator) { throw NotServed(); }
        public byte[] GetQringSettings(int reportingSystemId, int hardwareVersionId, int testTypeId, int antennaSwitchPosition) { throw NotServed(); }
        public byte[] GetSelfCalRecord(int reportingSystemId, int goldHardwareVersionId, int antennaSwitchPosition) { throw NotServed(); }
        public void AddSelfCalRecord(byte[] selfCalMeritRecord) { throw NotServed(); }
        public void AddCalibrationRecord(byte[] calibrationResultRecord) { throw NotServed(); }
        public byte[] GetCalibrationValidationData(int hardwareVersionId) { throw NotServed(); }
        public byte[] GetLastCalibrationCertificate(string serialNumber) { throw NotServed(); }
    }
}

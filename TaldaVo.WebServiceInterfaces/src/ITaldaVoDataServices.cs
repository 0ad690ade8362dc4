using System;
using System.ServiceModel;

namespace TaldaVo.WebServiceInterfaces
{
    /// <summary>
    /// The main data services, including hardware, firmware, locator
    /// and calibration operations
    /// </summary>
    [ServiceContract]
    public interface ITaldaVoDataServices
        : ITaldaVoWebService
    {
        /// <summary>
        /// Gets a specifc system by serial number 
        /// </summary>
        /// <param name="serialNumber">The system serial number</param>
        /// <returns>The system bytes</returns>
        [OperationContract]
        byte[] GetReportingSystemFromSystemSerial(string serialNumber);

        /// <summary>
        /// Gets calibration data for a reporting system from the serial number
        /// </summary>
        /// <param name="serial">the serial number string</param>
        /// <param name="frequency">The frequency of the calibration results</param>
        /// <returns>The best Calibration Matrix related to the serial number and frequency</returns>
        [OperationContract]
        byte[] GetCalibrationMatrixData(string serial, int frequency);

        /// <summary>
        /// Gets hardware information
        /// </summary>
        /// <returns>Byte[] of the Hardware Manager</returns>
        [OperationContract]
        byte[] GetHardwareEntries();

        /// <summary>
        /// Creates a known hardware version
        /// </summary>
        /// <param name="hardwareId">The type of hardware</param>
        /// <param name="versionNumber">The hardware version number</param>
        /// <param name="name">The name of the hardware version</param>
        /// <param name="description">The description</param>
        /// <returns>Newly Created Hardware Version Id</returns>
        [OperationContract]
        int CreateHardwareVersion(int hardwareId, 
            int versionNumber, string name, string description);

        /// <summary>
        /// Adds known hardware and links it to a specific version number
        /// </summary>
        /// <param name="hardwareVersionId">The Version Type</param>
        /// <param name="serialNumber">The serial number to create</param>
        /// <returns>The (New) Known Hardware Id</returns>
        [OperationContract]
        int AddKnownHardware(int hardwareVersionId, string serialNumber);

        /// <summary>
        /// Creates a known hardware version firmware entry
        /// </summary>
        /// <param name="knownHardwareId">The known hardware id of the system to update</param>
        /// <param name="firmwareVersion">The firmware version number</param>
        /// <param name="timestamp">The timestamp of the update</param>
        [OperationContract]
        void CreateKnownHardwareVersionFirmwareEntry(int knownHardwareId, 
            int firmwareVersion, long timestamp);

        /// <summary>
        /// Gets only necessary firmware information
        /// </summary>
        /// <returns>The byte for the manager</returns>
        [OperationContract]
        byte[] GetAllFirmwareInformation();

        /// <summary>
        /// Gets the firmware information for the specified firmware ids
        /// </summary>
        /// <param name="firmwareIds">The firmware ids requested</param>
        [OperationContract]
        byte[] GetSpecificFirmwareInformation(int[] firmwareIds);


        /// <summary>
        /// Overrwites the settings with new data for a specific version with 
        /// the specified version id.
        /// </summary>
        /// <param name="firmwareVersion">The new version to use</param>
        /// <param name="firmwareTypeId">The specific firmware version to set</param>
        [OperationContract]
        void UpdateFirmwareVersion(byte[] firmwareVersion, int firmwareTypeId);

        /// <summary>
        /// Gets a known locator and associated data through serial
        /// </summary>
        /// <param name="serialNumber">The serial number to match to a locator</param>
        /// <returns>A serializable KnownLocator</returns>
        [OperationContract]
        byte[] GetKnownLocatorFromSerial(string serialNumber);

        /// <summary>
        /// Gets an unknown locator from the serial number, in addition to checking for the last known
        /// locator
        /// </summary>
        /// <param name="reportingSystemId">The system to report new locators against</param>
        /// <param name="serialNumber">The locator serial number</param>
        /// <returns>knownlocator for everything else</returns>
        [OperationContract]
        byte[] GetUnknownLocatorFromSerial(int reportingSystemId, string serialNumber);

        /// <summary>
        /// Creates a known locator that was not online
        /// </summary>
        /// <param name="reportingSystemId">The reporting system</param>
        /// <param name="knownLocator">The known Locator</param>
        [OperationContract]
        void CreateKnownLocator(int reportingSystemId, byte[] knownLocator);

        /// <summary>
        /// Gets QRing function test settings
        /// </summary>
        /// <param name="reportingSystemId">The reporting system</param>
        /// <param name="hardwareVersionId">The type of test requested</param>
        /// <param name="testTypeId">The test type version</param>
        /// <param name="antennaSwitchPosition">The switching position</param>
        /// <returns>Function Test Settings</returns>
        [OperationContract]
        byte[] GetQringSettings(int reportingSystemId, int hardwareVersionId,
            int testTypeId, int antennaSwitchPosition);


        /// <summary>
        /// Gets the self calibration record of the most known hardware
        /// </summary>
        /// <param name="reportingSystemId">the reporting system</param>
        /// <param name="goldHardwareVersionId">The goldlocator version id</param>
        /// <param name="antennaSwitchPosition">The switching position</param>
        /// <returns>Calibration Merit Record with the closest gold locator</returns>
        [OperationContract]
        byte[] GetSelfCalRecord(int reportingSystemId, int goldHardwareVersionId, int antennaSwitchPosition);

        /// <summary>
        /// Adds a self-cal record to the system from the taldavo client
        /// </summary>
        /// <param name="selfCalMeritRecord">Self Calibration CalibrationMeritRecord</param>
        [OperationContract]
        void AddSelfCalRecord(byte[] selfCalMeritRecord);

        /// <summary>
        /// Adds the calibration data from the user to the database
        /// </summary>
        /// <param name="calibrationResultRecord">The Calibration Result Record</param>
        [OperationContract]
        void AddCalibrationRecord(byte[] calibrationResultRecord);

        /// <summary>
        /// Gets the calibration validation data for a hardware version
        /// </summary>
        /// <param name="hardwareVersionId">The Hardware Version Id</param>
        /// <returns>A Compressed CalibrationVersion data object deserialized using a MemoryStream</returns>
        [OperationContract]
        byte[] GetCalibrationValidationData(int hardwareVersionId);


        /// <summary>
        /// Gets the last known calibration certificate of a locator
        /// </summary>
        /// <param name="serialNumber">The locator serial number</param>
        /// <returns>null for no record found, a certificate where found</returns>
        [OperationContract]
        byte[] GetLastCalibrationCertificate(string serialNumber);
    }
}

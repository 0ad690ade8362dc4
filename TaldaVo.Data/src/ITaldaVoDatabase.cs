/*
 * Contract for the central database holding companies, hardware types and versions, locations,
 * reporting systems, firmware, web service logins, known hardware, locator settings, calibration
 * data and QC functional test suites. The Create...Id methods take the fields describing a new
 * entry and return an int identifier. Collections come back as ReadOnlyCollection, so callers
 * cannot add or remove items. Overloads that take an IList of ids or types narrow the result to
 * those entries.
 */
namespace TaldaVo.Data
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using TaldaVo.Data.Hardware;
    using TaldaVo.Data.ReportingSystems;
    using TaldaVo.Data.WebServices;
    using TaldaVo.Data.General;
    using TaldaVo.Data.Tests;
    using TaldaVo.Data.Calibration;


    public interface ITaldaVoDatabase
    {
        #region Company methods

        int CreateCompanyId(string name, string description);

        #endregion Company methods


        #region HardwareType methods

        int CreateHardwareId(TaldaVo.Data.Hardware.HardwareType hardwareType, string name, string description);

        #endregion HardwareType methods


        #region Location methods

        /// <summary>
        /// A location ties an existing company to an address.
        /// </summary>
        int CreateLocationId(TaldaVo.Data.ReportingSystems.Company company, TaldaVo.Data.ReportingSystems.Address address, string description);

        #endregion Location methods


        #region ReportingSystem methods

        /// <summary>
        /// A reporting system is identified by a MAC address string and attached to a location.
        /// </summary>
        int CreateReportingSystemId(string macAddress, string description, TaldaVo.Data.ReportingSystems.Location location);

        #endregion ReportingSystem methods


        #region get headers

        ReadOnlyCollection<TaldaVo.Data.ReportingSystems.Company> GetCompanies();

        ReadOnlyCollection<HardwareType> GetHardwareTypes();

        #endregion get headers


        #region Hardware methods

        ReadOnlyCollection<TaldaVo.Data.Hardware.Hardware> GetHardware();

        /// <summary>
        /// Adds a numbered version under the hardware whose id is given.
        /// </summary>
        int CreateHardwareVersion(int hardwareId, int versionNumber, string name, string description);

        /// <summary>
        /// Same as the parameterless overload, limited to the listed hardware ids.
        /// </summary>
        ReadOnlyCollection<TaldaVo.Data.Hardware.Hardware> GetHardware(IList<int> hardwareIds);

        /// <summary>
        /// Limited to hardware of the listed types.
        /// </summary>
        ReadOnlyCollection<TaldaVo.Data.Hardware.Hardware> GetHardware(IList<HardwareType> hardwareTypes);

        ReadOnlyCollection<KnownHardware> FindKnownHardwareByHardwareVersionId(int hardwareVersionId);

        #endregion Hardware methods


        #region get all entries from Location, ReportingSystem

        ReadOnlyCollection<Location> GetLocations();

        ReadOnlyCollection<Location> GetLocations(IList<int> companyIds);

        ReadOnlyCollection<ReportingSystem> GetReportingSystems();

        ReadOnlyCollection<ReportingSystem> GetReportingSystems(IList<int> locationIds);

        /// <summary>
        /// Looks a reporting system up by serial number string rather than by numeric id.
        /// </summary>
        ReportingSystem GetReportingSystemBySerial(string serialNumber);

        #endregion get all entries from Location, ReportingSystem


        #region firmware methods

        FirmwareCollection GetFirmwareInformation();

        FirmwareCollection GetFirmwareInformation(int[] firmwareIds);

        /// <summary>
        /// The firmware type id is passed separately from the version object it applies to.
        /// </summary>
        void UpdateFirmwareVersion(FirmwareVersion firmwareVersion, int firmwareTypeId);

        #endregion firmware methods


        #region web service login methods

        ReadOnlyCollection<WebServicesLogin> GetWebServiceLogins();

        #endregion web service login methods


        #region known hardware methods

        KnownLocator GetKnownLocator(string serialNumber);

        void AddKnownHardware(TaldaVo.Data.Hardware.KnownHardware hardware);

        /// <summary>
        /// Links a firmware version number to a known hardware id, stamped with a long timestamp.
        /// </summary>
        void CreateKnownHardwareVersionFirmwareEntry(int knownHardwareId, int firmwareVersion, long timestamp);

        /// <summary>
        /// Ties the locator's stored entry to the reporting system whose id is given.
        /// </summary>
        void UpdateKnownLocator(KnownLocator locator, int reportingSystemId);

        #endregion known hardware methods


        #region locator settings methods

        /// <summary>
        /// Settings come back keyed by int and are chosen by four values together: reporting
        /// system, hardware version, test type and antenna switch position.
        /// </summary>
        Dictionary<int, QringSettings> GetQringSettings(int reportingSystemId, int hardwareVersionId,
                                                        int testTypeId, int antennaSwitchPosition);

        #endregion locator settings methods


        #region locator calibration methods

        /// <summary>
        /// Matrices for one device serial at one frequency.
        /// </summary>
        ReadOnlyCollection<CalibrationMatrix> GetCalibrationMatrixData(string serial, int frequency);

        /// <summary>
        /// A self-calibration record is found by reporting system, gold hardware version and
        /// antenna switch position; AddSelfCalRecord stores a new one.
        /// </summary>
        SelfCalMeritRecord GetSelfCalRecord(int reportingSystemId, int goldHardwareVersionId, int antennaSwitchPosition);

        void AddSelfCalRecord(SelfCalMeritRecord record);

        void AddCalibrationRecord(CalibrationResultRecord record);

        CalibrationValidationData GetCalibrationValidationData(int hardwareVersionId);

        /// <summary>
        /// Only the most recent certificate for the serial is returned.
        /// </summary>
        CalibrationCertificate GetLastCalibrationCertificate(string serialNumber);

        #endregion locator calibration methods


        #region locator test suite methods

        /// <summary>
        /// Stores one frequency's results in a suite. The depth range and rotational variance are
        /// in millimetres, as the parameter names show. The signal strength is also stored, and a
        /// separate failed flag is kept for each of the three checks.
        /// </summary>
        void SetQcFunctionalTestData(QcFunctionalTestSuite suite, string frequency,
                                      int depthMin_mm, int depthMax_mm, int rotationalVariance_mm,
                                      int signalStrength, bool depthCheckFailed, bool rotationalVarCheckFailed,
                                      bool signalStrCheckFailed);

        void SetQcFunctionalTestSuiteNotes(QcFunctionalTestSuite suite, string notes);

        QcFunctionalTestSuite GetFunctionalTestSuite(int id);

        /// <summary>
        /// Starts a suite for a known locator serial and an inspector and returns it;
        /// GetFunctionalTestSuite fetches a suite again by id.
        /// </summary>
        QcFunctionalTestSuite CreateFunctionalTestSuite(string knownLocatorSerial, string inspector);

        #endregion locator test suite methods
    }
}

/*
 * A WCF client proxy for the data web service: each operation passes its arguments unchanged to
 * the channel created by ClientBase and returns the channel's result. Every constructor chooses an
 * endpoint, either from configuration or from an explicit binding and address, and then sets
 * user-name credentials on the channel factory. The credentials have to be set before Channel is
 * first used, because the factory's settings cannot be changed once it is open.
 */
using System.Net.Security;

using System.ServiceModel;

using TaldaVo.Common;
using TaldaVo.Data.Base;
using TaldaVo.Data.Hardware;
using TaldaVo.Data.General;
using TaldaVo.Data.Calibration;
using TaldaVo.WebServiceInterfaces;


namespace TaldaVo.Networking
{
	public class TaldaVoDataServices : ClientBase<ITaldaVoDataServices>, ITaldaVoDataServices, ITaldaVoWebService
	{
		/// <summary>
		/// Uses the named endpoint from configuration with the production credentials;
		/// FirmwareManager creates its client this way.
		/// </summary>
		public TaldaVoDataServices()
			: base("BasicHttpBinding_ITaldaVoDataServices")
		{
            Configure(true); 
		}

        /// <summary>
        /// endpointConfigurationName must match an endpoint in the application configuration, or
        /// ClientBase throws.
        /// </summary>
        public TaldaVoDataServices(string endpointConfigurationName, bool production)
			: base(endpointConfigurationName)
		{
            Configure(production); 
		}

        /// <summary>
        /// remoteAddress overrides the address given in the named configuration.
        /// </summary>
        public TaldaVoDataServices(string endpointConfigurationName, string remoteAddress, bool production)
			: base(endpointConfigurationName, remoteAddress)
		{
            Configure(production); 
		}

        public TaldaVoDataServices(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress, bool production)
			: base(endpointConfigurationName, remoteAddress)
		{
            Configure(production); 
		}

        public TaldaVoDataServices(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress, bool production)
			: base(binding, remoteAddress)
		{
            Configure(production); 
		}
        

        #region Private Methods
        /// <summary>
        /// The flag selects between the production and the test user-name/password pair.
        /// </summary>
        private void Configure(bool production)
        {
            if (production)
            {
                this.ChannelFactory.Credentials.UserName.UserName = "<PRODUCTION_USERNAME>";
                this.ChannelFactory.Credentials.UserName.Password = "<PRODUCTION_PASSWORD>";
            }
            else
            {
                this.ChannelFactory.Credentials.UserName.UserName = "<TEST_USERNAME>";
                this.ChannelFactory.Credentials.UserName.Password = "<TEST_PASSWORD>";
            }
        }
        #endregion
        
        #region ITaldaVoDataServices members
        /// <summary>
        /// Communication or service faults surface as exceptions from Channel, here and in every
        /// method below.
        /// </summary>
        public byte[] GetReportingSystemFromSystemSerial(string serialNumber)
		{
			return base.Channel.GetReportingSystemFromSystemSerial(serialNumber);
		}

        public byte[] GetHardwareEntries()
        {
            return base.Channel.GetHardwareEntries();
        }
        public int CreateHardwareVersion(int hardwareId, int versionNumber, string name, string description)
        {
            return base.Channel.CreateHardwareVersion(hardwareId, versionNumber, name, description);
        }
        public int AddKnownHardware(int hardwareVersionId, string serialNumber)
        {
            return base.Channel.AddKnownHardware(hardwareVersionId, serialNumber);
        }
        public void CreateKnownHardwareVersionFirmwareEntry(int knownHardwareId, int firmwareVersion, long timestamp)
        {
            base.Channel.CreateKnownHardwareVersionFirmwareEntry(knownHardwareId, firmwareVersion, timestamp);
        }
        /// <summary>
        /// Returns a serialized FirmwareCollection, which FirmwareManager deserializes with
        /// GeneralUtilities.DeserializeObjectFromByteArray.
        /// </summary>
        public byte[] GetAllFirmwareInformation()
        {
            return base.Channel.GetAllFirmwareInformation();
        }
        public byte[] GetSpecificFirmwareInformation(int[] firmwareIds)
        {
            return base.Channel.GetSpecificFirmwareInformation(firmwareIds); 
        }
        /// <summary>
        /// The version arrives already serialized and is forwarded as is.
        /// </summary>
        public void UpdateFirmwareVersion(byte[] firmwareVersion, int firmwareTypeId)
        {
            base.Channel.UpdateFirmwareVersion(firmwareVersion, firmwareTypeId); 
        }
        /// <summary>
        /// FirmwareManager ignores the returned value; only whether the call throws decides
        /// reachability.
        /// </summary>
        public int Ping()
        {
            return base.Channel.Ping(); 
        }
        public void ReloadLogins()
        {
            base.Channel.ReloadLogins(); 
        }
        public byte[] GetKnownLocatorFromSerial(string serialNumber)
        {
            return base.Channel.GetKnownLocatorFromSerial(serialNumber); 
        }
        public byte[] GetUnknownLocatorFromSerial(int reportingSystemId, string serialNumber)
        {
            return base.Channel.GetUnknownLocatorFromSerial(reportingSystemId, serialNumber); 
        }
        public void CreateKnownLocator(int reportingSystemId, byte[] knownLocator)
        {
            base.Channel.CreateKnownLocator(reportingSystemId, knownLocator); 
        }
        public byte[] GetQringSettings(int reportingSystemId, int hardwareVersionId, int testTypeId, int antennaSwitchPosition)
        {
            return base.Channel.GetQringSettings(reportingSystemId, hardwareVersionId, testTypeId, antennaSwitchPosition);
        }
        public byte[] GetCalibrationMatrixData(string serial, int frequency)
        {
            return base.Channel.GetCalibrationMatrixData(serial, frequency); 
        }
        public byte[] GetSelfCalRecord(int reportingSystemId, int goldHardwareVersionId, int antennaSwitchPosition)
        {
            return base.Channel.GetSelfCalRecord(reportingSystemId, goldHardwareVersionId, antennaSwitchPosition); 
        }
        public void AddSelfCalRecord(byte[] selfCalMeritRecord)
        {
            base.Channel.AddSelfCalRecord(selfCalMeritRecord); 
        }
        public void AddCalibrationRecord(byte[] calibrationResultRecord)
        {
            base.Channel.AddCalibrationRecord(calibrationResultRecord);
        }
        public byte[] GetCalibrationValidationData(int hardwareVersionId)
        {
            return base.Channel.GetCalibrationValidationData(hardwareVersionId); 
        }
        public byte[] GetLastCalibrationCertificate(string serialNumber)
        {
            return base.Channel.GetLastCalibrationCertificate(serialNumber);
        }
        #endregion
	}
}

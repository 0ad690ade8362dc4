using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Calibration;
using TaldaVo.Data.General;
using TaldaVo.Data.Hardware;
using TaldaVo.Data.ReportingSystems;
using TaldaVo.Data.Tests;
using TaldaVo.Data.WebServices;

namespace TaldaVo.Data
{
   /// <summary>
   /// Each call opens its own adapter or writer with the stored connection string, so the instance
   /// holds no open connection between calls.
   /// </summary>
   public class TaldaVoConnectedDatabase : ClassLogger, ITaldaVoDatabase
   {
      private readonly DataConnectionMode m_connectionMode;
      private readonly DataAccessMethod m_accessMethod;
		private readonly string m_connectionString;

		public TaldaVoConnectedDatabase(DataConnectionMode mode)
         : this(mode, DataAccessMethod.Direct)
		{
		}

		public TaldaVoConnectedDatabase(DataConnectionMode mode, DataAccessMethod accessMethod)
			: base(LoggingLibrary.DataCollection, "TaldaVoConnectedDatabase")
		{
			m_connectionMode = mode;
		    m_accessMethod = accessMethod;
			// The connection string is fixed at construction from the mode and access method;
			// changing either needs a new instance.
			m_connectionString = GetStandardConnectionString(m_connectionMode, m_accessMethod);
		}

		#region Public Methods (ITaldaVoDatabase)

		public int CreateCompanyId(string name, string description)
		{
			// Validate inputs.
			GeneralUtilities.VerifyStringNotNullOrBlank(name, "name", LoggingLibrary.DataCollection);

			// InvalidInt as the ID marks a new company that the writer will assign an ID to.
			Company company = new Company(GeneralUtilities.InvalidInt, name, description);
			return CreateCompanyId(company);
		}

		public int CreateHardwareId(HardwareType hardwareType, string name, string description)
		{
			// Validate inputs.
			GeneralUtilities.VerifyStringNotNullOrBlank(name, "name", LoggingLibrary.DataCollection);
         GeneralUtilities.VerifyNotNull(hardwareType, "hardwareType", LoggingLibrary.DataCollection);

			// Construct a new hardware object.
			Hardware.Hardware hardware = new Hardware.Hardware(GeneralUtilities.InvalidInt, name, description);
         
         // Set the object's type.
         hardware.SetHardwareType(hardwareType);

			return CreateHardwareId(hardware);
		}

		public int CreateLocationId(Company company, Address address, string description)
		{
			// Validate inputs.
			GeneralUtilities.VerifyNotNull(company, "Company", LoggingLibrary.DataCollection);
			GeneralUtilities.VerifyNotNull(address, "Address", LoggingLibrary.DataCollection);

			// The company is not written here; it must already hold its ID, unlike the
			// reporting-system path, which writes the company first.
			Location location = new Location(GeneralUtilities.InvalidInt, company, address, description);
			return CreateLocationId(location);
		}

		public int CreateReportingSystemId(string systemSerialNumber, string description, Location location)
		{
			// Validate inputs.
			GeneralUtilities.VerifyStringNotNullOrBlank(systemSerialNumber, "systemSerialNumber", LoggingLibrary.DataCollection);

			int id = GeneralUtilities.InvalidInt;

			using (SpecificReportingSystemAdapter adapter = new SpecificReportingSystemAdapter(m_connectionString, systemSerialNumber))
			{
				// Attempt to query the database for the specified item.
				ReadOnlyCollection<ReportingSystem> systems;

				// Attempt to query the database for the specified item.
				try
				{
					adapter.Execute();
					systems = adapter.GetReportingSystems();
				}
				catch (DataException ex)
				{
					DatabaseException error = new DatabaseException(m_connectionMode,  "Error creating a reporting system in the database.", ex);

					string message = string.Format("Error creating a reporting system in the database using mode {0}.", m_connectionMode);
					CreateLogEntry(ErrorSeverity.Error, "CreateReportingSystemId", message, Properties.Resources.DatabaseError);

					throw error;
				}

				// NOTE: there is a test procedure that temporarily disables this constraint, so we cannot depend on the database for performance. Instead we must sure that there is only one record returned.
				if (systems.Count > 1)
				{
					string message = string.Format("There is more than one entry in the reporting systems table for the system serial {0}.", systemSerialNumber);
					DatabaseIntegrityException error = new DatabaseIntegrityException(message, null);
					throw error;
				}

				// If there is already a reporting system associated with this serial number then just return the existing one.
				if (systems.Count == 1)
				{
					id = systems[0].ItemId;
				}

				// If we don't already have a reporting system ID then one needs to be created, which will also create any associated company we may not already have.
				if (GeneralUtilities.InvalidInt == id)
				{
					// Clean up the description.
					if (description == null)
					{
						description = string.Empty;
					}
					else if (description.Length > ReportingSystem.MaximumDescriptionLength)
					{
						description = description.Substring(0, ReportingSystem.MaximumDescriptionLength);
					}

					// A null location only fails inside CreateReportingSystem, so a lookup of an
					// existing serial succeeds even when location is null.
					id = CreateReportingSystem(systemSerialNumber, description, location);
				}

				return id;
			}
		}

		public ReadOnlyCollection<Company> GetCompanies()
		{
			using (CompanyAdapter adapter = new CompanyAdapter(m_connectionString))
			{
				// Attempt to query the database for the specified item.
				try
				{
					adapter.Execute();
					ReadOnlyCollection<Company> companies = adapter.GetCompanies();
					return companies;
				}
				catch (DataException ex)
				{
					DatabaseException error = new DatabaseException(m_connectionMode,  "Error reading companies in the database.", ex);
					string message = string.Format("Error reading companies in the database using mode {0}.", m_connectionMode);
					CreateLogEntry(ErrorSeverity.Error, "GetCompanies", message, Properties.Resources.DatabaseError);
					throw error;
				}
			}
		}

        public ReadOnlyCollection<HardwareType> GetHardwareTypes()
        {
            using (HardwareTypeAdapter adapter = new HardwareTypeAdapter(m_connectionString))
            {
                try
                {
                    adapter.Execute();
                    return adapter.GetHardwareTypes();
                }
                catch ( DataException ex )
                {
                    DatabaseException error = new DatabaseException( m_connectionMode, "Error retrieving hardware types in the database.",  ex );
                    string message = string.Format( "Error retrieving hardware types in the database using mode {0}.", m_connectionMode );
                    CreateLogEntry( ErrorSeverity.Error, "GetHardwareTypes", message, Properties.Resources.DatabaseError );
                    throw error;
                }
            }
        }

		public ReadOnlyCollection<Hardware.Hardware> GetHardware()
		{
		    ReadOnlyCollection<Hardware.Hardware> hardwareList;
			using (HardwareAdapter adapter = new HardwareAdapter(m_connectionString))
			{
				// Attempt to query the database for the specified item.
				try
				{
					adapter.Execute();
					hardwareList = adapter.GetHardware();					
				}
				catch (DataException ex)
				{
					DatabaseException error = new DatabaseException(m_connectionMode,  "Error retrieving hardware in the database.", ex);
					string message = string.Format("Error retrieving hardware in the database using mode {0}.", m_connectionMode);
					CreateLogEntry(ErrorSeverity.Error, "GetHardware", message, Properties.Resources.DatabaseError);
					throw error;
				}
			}

			// Fetch the versions for each hardware object.
			GetHardwareVersions(hardwareList);

		    return hardwareList;
		}

        public int CreateHardwareVersion(int hardwareId, int versionNumber, string name, string description)
        {
            // Plain Exception is thrown for bad input here rather than ArgumentException, so
            // callers catching argument exceptions will not see it.
            if (hardwareId == GeneralUtilities.InvalidInt)
                throw new Exception("invalid hardwareId");

            // Both name and description are required, unlike CreateHardwareId where only the name
            // is checked.
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(description))
                throw new Exception("Name/Description cannot be blank");

            HardwareVersion hardwareVersion = new HardwareVersion(
                GeneralUtilities.InvalidInt,
                name,
                description,
                versionNumber)
                                                   {
                                                       HardwareId = hardwareId
                                                   };

            HardwareVersionWriter writer = new HardwareVersionWriter(m_connectionString);
            // The writer is not wrapped in a try block, so database errors escape unlogged and
            // unwrapped.
            writer.Execute(new List<HardwareVersion> { hardwareVersion});

            // The returned ID is read from the object passed to the writer, so this relies on the
            // writer setting ItemId on that same instance.
            return hardwareVersion.ItemId;
        }

		public ReadOnlyCollection<Hardware.Hardware> GetHardware(IList<int> hardwareIds)
		{
            ReadOnlyCollection<Hardware.Hardware> hardwareList;
			using (HardwareAdapter adapter = new HardwareAdapter(m_connectionString))
			{
				// Attempt to query the database for the specified item.
				try
				{
					adapter.Execute();
					hardwareList = adapter.GetHardware(hardwareIds);
				}
				catch (DataException ex)
				{
					DatabaseException error = new DatabaseException(m_connectionMode,  "Error retrieving hardware in the database.", ex);
					string message = string.Format("Error retrieving hardware in the database using mode {0}.", m_connectionMode);
					CreateLogEntry(ErrorSeverity.Error, "GetHardware", message, Properties.Resources.DatabaseError);
					throw error;
				}
			}

			// Fetch the versions for each hardware object.
			GetHardwareVersions(hardwareList);

		    return hardwareList;
		}

        public ReadOnlyCollection<Hardware.Hardware> GetHardware(IList<HardwareType> hardwareTypes)
        {
            // Unlike the other overloads, a null argument is checked and logged here instead of
            // being passed to the adapter.
            if (hardwareTypes == null)
            {
                // Create an exception.
                ArgumentNullException error = new ArgumentNullException("hardwareTypes", "HardwareTypes parameter is null");

                // Create a message to log.
                CreateLogEntry(ErrorSeverity.Error, "GetHardware", "HardwareTypes parameter cannot be null", error.Message);
                throw error;
            }

            ReadOnlyCollection<Hardware.Hardware> hardwareList;
            using (HardwareAdapter adapter = new HardwareAdapter(m_connectionString))
            {
                // Attempt to query the database for the specified item.
                try
                {
                    adapter.Execute();
                    hardwareList = adapter.GetHardware(hardwareTypes);
                }
                catch (DataException ex)
                {
                    DatabaseException error = new DatabaseException(m_connectionMode, "Error retrieving hardware in the database.", ex);
                    string message = string.Format("Error retrieving hardware in the database using mode {0}.", m_connectionMode);
                    CreateLogEntry(ErrorSeverity.Error, "GetHardware", message, Properties.Resources.DatabaseError);
                    throw error;
                }
            }

            // Fetch the versions for each hardware object.
            GetHardwareVersions(hardwareList);

            return hardwareList;
        }

		public ReadOnlyCollection<KnownHardware> FindKnownHardwareByHardwareVersionId(int hardwareVersionId)
		{
			// Negative IDs are rejected, but the InvalidInt marker is not specifically checked.
			if (hardwareVersionId < 0)
			{
				throw new ArgumentOutOfRangeException("hardwareVersionId", "Id cannot be less than 0");
			}

			// Only the hardware version filter is active; the other two filters use the adapter's
			// no-filter values.
			using (KnownHardwareAdapter adapter = new KnownHardwareAdapter(
				m_connectionString,
				KnownHardwareAdapter.NoFilterInt,
				hardwareVersionId,
				KnownHardwareAdapter.NoFilterStr))
			{

				// Attempt to query the database for the specified item.
				try
				{
					adapter.Execute();
					return adapter.GetHardware();
				}
				catch (DataException ex)
				{
					string message = string.Format("Error finding KnownHardware in the database using mode {0}.", m_connectionMode);
					CreateLogEntry(ErrorSeverity.Error, "FindKnownHardwareByHardwareVersionId", message, Properties.Resources.DatabaseError);
					throw new DatabaseException(m_connectionMode, "Error finding KnownHardware in the database.", ex);
				}
			}
		}

		public ReportingSystem GetReportingSystemBySerial(string serialNumber)
		{
			// Validate inputs.
			GeneralUtilities.VerifyStringNotNullOrBlank(serialNumber, "serialNumber", LoggingLibrary.DataCollection);

			using (SpecificReportingSystemAdapter adapter = new SpecificReportingSystemAdapter(m_connectionString, serialNumber))
			{
				// Attempt to query the database for the specified item.
				ReadOnlyCollection<ReportingSystem> systems;
				try
				{
					adapter.Execute();
					systems = adapter.GetReportingSystems();
				}
				catch (DataException ex)
				{
					DatabaseException error = new DatabaseException(m_connectionMode,  "Error finding reporting system in the database.", ex);

					string message = string.Format("Error finding a reporting system in the database using mode {0}.", m_connectionMode);
					CreateLogEntry(ErrorSeverity.Error, "GetReportingSystemBySerial", message, Properties.Resources.DatabaseError);

					throw error;
				}

				// Exactly one match returns it; none raises ItemNotFoundException; more than one
				// raises DatabaseIntegrityException, since uniqueness is not relied on in the
				// database.
				switch (systems.Count)
				{
					case 1:
						return systems[0];

					case 0:
						throw new ItemNotFoundException("ReportingSystem", "System Serial does not exist.");

					default:
						string message = string.Format("There is more than one entry in the reporting systems table for the system serial {0}.", serialNumber);
						DatabaseIntegrityException error = new DatabaseIntegrityException(message, null); 
						throw error;
				}
			}
		}

		public FirmwareCollection GetFirmwareInformation()
		{
            try
            {
                // Create the firmware collection we will return.
                FirmwareCollection firmware = new FirmwareCollection();

                // Get the firmware from the database.
                using (FirmwareAdapter adapter = new FirmwareAdapter(m_connectionString))
                {
                    // One adapter query serves every firmware ID; GetFirmwareAndVersions is then
                    // read from that result per ID.
                    adapter.Execute();
                    ReadOnlyCollection<int> firmwareIds = adapter.GetFirmwareIds();
                    foreach (int id in firmwareIds)
                    {
                        Firmware fw = adapter.GetFirmwareAndVersions(id);
                        firmware.Add(fw);
                    }
                }

                return firmware;
            }        
			catch (DataException ex)
			{
				DatabaseException error = new DatabaseException(m_connectionMode,  "Error reading firmware information from the database.", ex);
				string message = string.Format("Error reading firmware information from the database using mode {0}.", m_connectionMode);
				CreateLogEntry(ErrorSeverity.Error, "GetFirmwareInformation", message, Properties.Resources.DatabaseError);
				throw error;
			}

		}

        /// <summary>
        /// Get firmware information and versions for a list of firmware id's
        /// </summary>
        public FirmwareCollection GetFirmwareInformation(int[] firmwareIds)
        {
            GeneralUtilities.VerifyNotNull(firmwareIds, "firmwareIds", LoggingLibrary.DataCollection);
			try
			{
				// Create the firmware collection we will return.
				FirmwareCollection firmware = new FirmwareCollection();

			    // Get the firmware from the database.
			    using (FirmwareAdapter adapter = new FirmwareAdapter(m_connectionString))
			    {
			        adapter.Execute();
			        // IDs are used as given, so an unknown ID depends on GetFirmwareAndVersions
			        // for its behaviour and a repeated ID adds the same firmware twice.
			        foreach (int firmwareId in firmwareIds)
			        {
			            Firmware fw = adapter.GetFirmwareAndVersions(firmwareId);
			            firmware.Add(fw);
			        }
			    }

			    return firmware;
			}
			catch (DataException ex)
			{
				DatabaseException error = new DatabaseException(m_connectionMode,  "Error reading firmware information from the database.", ex);
				string message = string.Format("Error reading firmware information from the database using mode {0}", m_connectionMode);
				CreateLogEntry(ErrorSeverity.Error, "GetFirmwareInformation", message, Properties.Resources.DatabaseError);
				throw error;
			}

		}

        /// <summary>
        /// update a firmwareversion if not known
        /// firmwareversion.version is not a traditional x.y.z version number, its just
        /// a list id (ASM, DSP1, DSP2, DSP3 etc for 2.0 equipment, ie: a sorted list) and
        /// the firmwareFile is...the firmware
        /// </summary>
        public void UpdateFirmwareVersion(FirmwareVersion firmwareVersion, int firmwareTypeId)
        {
            if (firmwareVersion == null)
            {
                throw new ArgumentNullException("firmwareVersion", "Argument Null");
            }

            try
            {
                List<FirmwareVersion> firmwareVersions = new List<FirmwareVersion>(1)
                                                        {
                                                            firmwareVersion
                                                        };
                // The firmware type is given to the writer, not stored on the version object.
                FirmwareVersionWriter writer = new FirmwareVersionWriter(m_connectionString, firmwareTypeId);
                writer.Execute(firmwareVersions);
            }
            catch (DataException ex)
            {
                DatabaseException error = new DatabaseException(m_connectionMode, "Error in UpdateFirmwareVersion: " + ex.Message, ex);
                string message = string.Format("Error UpdateFirmwareVersion, Mode = {0}.", m_connectionMode);
                // The entry is logged with the exception itself and under the name
                // UpdateKnownLocator, so log searches for this method need that name.
                CreateLogEntry(ex, "UpdateKnownLocator", message, Properties.Resources.DatabaseError);
                throw error;
            }
        }

		public ReadOnlyCollection<Location> GetLocations()
		{
			using (LocationAdapter adapter = new LocationAdapter(m_connectionString))
			{
				// Attempt to query the database for the specified item.
				try
				{
					adapter.Execute();
					ReadOnlyCollection<Location> locations = adapter.GetLocations();
					return locations;
				}
				catch (DataException ex)
				{
					DatabaseException error = new DatabaseException(m_connectionMode,  "Error reading locations in the database.", ex);
					string message = string.Format("Error reading locations in the database using mode {0}.", m_connectionMode);
					CreateLogEntry(ErrorSeverity.Error, "GetLocations", message, Properties.Resources.DatabaseError);
					throw error;
				}
			}
		}


		public ReadOnlyCollection<Location> GetLocations(IList<int> companyIds)
		{
			using (LocationAdapter adapter = new LocationAdapter(m_connectionString))
			{
				// Attempt to query the database for the specified item.
				try
				{
					adapter.Execute();
					ReadOnlyCollection<Location> locations = adapter.GetLocations(companyIds);
					return locations;
				}
				catch (DataException ex)
				{
					DatabaseException error = new DatabaseException(m_connectionMode,  "Error reading locations in the database.", ex);
					string message = string.Format("Error reading locations in the database using mode {0}.", m_connectionMode);
					CreateLogEntry(ErrorSeverity.Error, "GetLocations", message, Properties.Resources.DatabaseError);
					throw error;
				}
			}
		}

		public ReadOnlyCollection<ReportingSystem> GetReportingSystems()
		{
			using (ReportingSystemAdapter adapter = new ReportingSystemAdapter(m_connectionString))
			{
				// Attempt to query the database for the specified item.
				try
				{
					adapter.Execute();
					ReadOnlyCollection<ReportingSystem> systems = adapter.GetReportingSystems();
					return systems;
				}
				catch (DataException ex)
				{
					DatabaseException error = new DatabaseException(m_connectionMode,  "Error reading reporting systems in the database.", ex);
					string message = string.Format("Error reading reporting systems in the database using mode {0}.", m_connectionMode);
					CreateLogEntry(ErrorSeverity.Error, "GetReportingSystems", message, Properties.Resources.DatabaseError);
					throw error;
				}
			}
		}

		public ReadOnlyCollection<ReportingSystem> GetReportingSystems(IList<int> locationIds)
		{
			using (ReportingSystemAdapter adapter = new ReportingSystemAdapter(m_connectionString))
			{
				// Attempt to query the database for the specified item.
				try
				{
					adapter.Execute();
					ReadOnlyCollection<ReportingSystem> systems = adapter.GetReportingSystems(locationIds);
					return systems;
				}
				catch (DataException ex)
				{
					DatabaseException error = new DatabaseException(m_connectionMode,  "Error reading reporting systems in the database.", ex);
					string message = string.Format("Error reading reporting systems in the database using mode {0}.", m_connectionMode);
					CreateLogEntry(ErrorSeverity.Error, "GetReportingSystems", message, Properties.Resources.DatabaseError);
					throw error;
				}
			}
		}

		public ReadOnlyCollection<WebServicesLogin> GetWebServiceLogins()
        {
            // This read has no try block, so a DataException is not logged or wrapped as a
            // DatabaseException.
            WebServicesLoginReader reader = new WebServicesLoginReader(m_connectionString);
            ReadOnlyCollection<WebServicesLogin> systems = reader.Execute();
            return systems;
        }

		#endregion

		#region Public Methods (ITaldaVoDatabase KnownLocators)

		/// <summary>
		/// Gets a known locator from the database.
		/// </summary>
		/// <param name="serialNumber">The serial number from the device's label.</param>
		/// <returns>Returns a KnownLocator object containing null for a member if it could not be determined.</returns>
		/// <exception cref="ArgumentNullException">Thrown when the serialNumber is null or empty.</exception>
		/// <exception cref="DatabaseException">Thrown when any problems are encountered talking to the database.</exception>
		public KnownLocator GetKnownLocator(string serialNumber)
		{
			// Validate inputs.
			GeneralUtilities.VerifyStringNotNullOrBlank(serialNumber, "serialNumber", LoggingLibrary.DataCollection);

			// Attempt to query the database for the specified locator.
			using (KnownLocatorAdapter adapter = new KnownLocatorAdapter(m_connectionString, serialNumber))
			{
				// Attempt to query the database for the specified item.
				try
				{
					adapter.Execute();
					// The result may hold null members where the locator could not be determined,
					// as the summary states.
					return adapter.GetLocator();
				}
				catch (DataException ex)
				{
					DatabaseException error = new DatabaseException(m_connectionMode,  "Error finding locator in the database.", ex);

					string message = string.Format("Error finding a locator in the database using mode {0}.", m_connectionMode);
					CreateLogEntry(ErrorSeverity.Error, "GetKnownLocator", message, Properties.Resources.DatabaseError);

					throw error;
				}
			}
		}
        public void AddKnownHardware(KnownHardware hardware)
        {
            if (hardware == null)
            {
                throw new ArgumentNullException("hardware", "Could not add a null hardware object");
            }
            // Perform the update.
            try
            {
                // Update the object.
                KnownHardwareWriter writer = new KnownHardwareWriter(m_connectionString);
                // A single-item list is used because the writers accept only collections.
                List<KnownHardware> written = new List<KnownHardware>() { hardware };
                writer.Execute(written);
            }
            catch (DataException ex)
            {
                string message = string.Format("Error adding/updating hardware in the database using mode {0}.", m_connectionMode);
                // The log entry names UpdateKnownHardware even though this method is
                // AddKnownHardware.
                CreateLogEntry(ErrorSeverity.Error, "UpdateKnownHardware", message, Properties.Resources.DatabaseError);
                throw new DatabaseException(m_connectionMode,  "Error adding/updating hardware in the database.", ex);
            }
        }

        public void CreateKnownHardwareVersionFirmwareEntry(int knownHardwareId, int firmwareVersion, long timestamp)
        {
            // Only the InvalidInt marker is rejected; other negative or zero IDs pass through to
            // the writer.
            if (knownHardwareId == GeneralUtilities.InvalidInt)
            {
                throw new Exception("Invalid knownHardwareId");
            }
            if (firmwareVersion == GeneralUtilities.InvalidInt)
            {
                throw new Exception("Invalid firmwareVersion");
            }

            try
            {
                // The same firmware version and timestamp are passed twice, so both pairs of
                // fields in the new record start out equal.
                KnownHardwareFirmwareVersion knownHardwareFirmwareVersion =
                    new KnownHardwareFirmwareVersion(GeneralUtilities.InvalidInt, knownHardwareId, firmwareVersion,
                                                     timestamp, firmwareVersion, timestamp);
                KnownHardwareFirmwareVersionWriter writer = new KnownHardwareFirmwareVersionWriter(m_connectionString);
                writer.Execute(new List<KnownHardwareFirmwareVersion> {knownHardwareFirmwareVersion});
            }
            catch (Exception ex)
            {
                string message = string.Format("Error updating KnownHardware Firmware Version in the database using mode {0}.", m_connectionMode);
                CreateLogEntry(ErrorSeverity.Error, "CreateKnownHardwareVersionFirmwareEntry", message, Properties.Resources.DatabaseError);
                throw new DatabaseException(m_connectionMode, "Error updating KnownHardware Firmware Version in the database.", ex);
            }
        }

		/// <summary>
		/// Updates the ID on an existing known locator in the database, or creates a new one and updates the ID of the specified object in place.
		/// </summary>
		/// <param name="locator">The locator to in the database or to be created. In the latter case the ItemId of the object is updated in place.</param>
		/// <exception cref="DatabaseException">Thrown when the database cannot be updated.</exception>
		/// <exception cref="ArgumentNullException">Thrown when the provided object is null.</exception>
		public void UpdateKnownLocator(KnownLocator locator, int reportingSystemId)
		{
			if (locator == null)
			{
				throw new ArgumentNullException("locator", "Could not add a null locator object");
			}

			// Perform the update.
			try
			{
				// Update the locator hardware (if any). Doing this first will create IDs if this is the first time encountering these hardware records.
				KnownHardwareWriter hardwareWriter = new KnownHardwareWriter(m_connectionString);
				List<KnownHardware> hardware = new List<KnownHardware>() { locator.Locator};
				ReadOnlyCollection<KnownHardware> hardwareResult = hardwareWriter.Execute(hardware);

				// The antenna (if any) is written the same way, so it has an ID before the new
				// locator refers to it.
				List<KnownHardware> antenna = new List<KnownHardware>() { locator.Antenna };
				if (locator.Antenna != null)
				{
					antenna = new List<KnownHardware>(hardwareWriter.Execute(antenna));
				}

				// Update the locator.
				KnownLocatorWriter locatorWriter = new KnownLocatorWriter(m_connectionString);
				// A new locator object is always built with an invalid ID, so this path writes a
				// fresh record instead of updating the caller's object directly.
				KnownLocator newLocator = new KnownLocator(GeneralUtilities.InvalidInt, hardwareResult[0].DeviceVersionId, hardwareResult[0], antenna[0], locator.RequiredGoldHardwareVersionId, GeneralUtilities.InvalidString, reportingSystemId);
				List<KnownLocator> locators = new List<KnownLocator>() { newLocator };
				locatorWriter.Execute(locators);

				// The ID assigned by the writer is copied back so the caller's locator refers to
				// the stored row.
				locator.ItemId = newLocator.ItemId;
			}
			catch (DataException ex)
			{
				DatabaseException error = new DatabaseException(m_connectionMode,  "Error adding/updating locator in the database.", ex);

				string message = string.Format("Error adding/updating locator in the database using mode {0}.", m_connectionMode);
				CreateLogEntry(ErrorSeverity.Error, "UpdateKnownLocator", message, Properties.Resources.DatabaseError);

				throw error;
			}
		}

		/// <summary>
		/// The antenna switch position is passed unchecked here, while GetSelfCalRecord rejects the
		/// InvalidInt marker for it.
		/// </summary>
		public Dictionary<int, QringSettings> GetQringSettings(int reportingSystemId, int hardwareVersionId, int testTypeId, int antennaSwitchPosition)
		{

			// Validate inputs
			if (reportingSystemId == GeneralUtilities.InvalidInt)
			{
				throw new ArgumentException("Invalid reporting system id", "reportingSystemId");
			}
			if (hardwareVersionId == GeneralUtilities.InvalidInt)
			{
				throw new ArgumentException("Invalid hardware version id", "hardwareVersionId");
			}
			if (testTypeId == GeneralUtilities.InvalidInt)
			{
				throw new ArgumentException("Invalid test type id", "testTypeId");
			}

			// Attempt to query the database for the specified item.
			using (QringSettingsAdapter adapter = new QringSettingsAdapter(m_connectionString, reportingSystemId, hardwareVersionId, testTypeId, antennaSwitchPosition))
			{
				// Attempt to query the database for the specified item.
				try
				{
					adapter.Execute();
					return adapter.GetQringSettings();
				}
				catch (DataException ex)
				{
					DatabaseException error = new DatabaseException(m_connectionMode,  "Error finding qring settings in the database.", ex);

					string message = string.Format("Error finding qring settings in the database using mode {0}.", m_connectionMode);
					CreateLogEntry(ErrorSeverity.Error, "GetQringSettings", message, Properties.Resources.DatabaseError);

					throw error;
				}
			}
		}

		/// <summary>
		/// All three IDs must not be the InvalidInt marker; other values go to the adapter
		/// unchecked.
		/// </summary>
		public SelfCalMeritRecord GetSelfCalRecord(int reportingSystemId, int goldHardwareVersionId, int antennaSwitchPosition)
		{
			// Validate inputs.
			if (reportingSystemId == GeneralUtilities.InvalidInt)
			{
				throw new ArgumentException("Invalid reporting system id", "reportingSystemId");
			}
			if (goldHardwareVersionId == GeneralUtilities.InvalidInt)
			{
				throw new ArgumentException("Invalid hardware version id", "goldHardwareVersionId");
			}
			if (antennaSwitchPosition == GeneralUtilities.InvalidInt)
			{
				throw new ArgumentException("Invalid switch position", "antennaSwitchPosition");
			}

			// Attempt to query the database for the specified item.
			using (SelfCalMeritRecordAdapter adapter = new SelfCalMeritRecordAdapter(m_connectionString, reportingSystemId, goldHardwareVersionId, antennaSwitchPosition))
			{
				// Attempt to query the database for the specified item.
				try
				{
					adapter.Execute();
					return adapter.GetSelfCalMeritRecord();
				}
				catch (DataException ex)
				{
					DatabaseException error = new DatabaseException(m_connectionMode,  "Error finding self cal record in the database.", ex);

					string message = string.Format("Error finding self cal record in the database using mode {0}.", m_connectionMode);
					CreateLogEntry(ErrorSeverity.Error, "GetSelfCalRecord", message, Properties.Resources.DatabaseError);

					throw error;
				}
			}
		}

		public void AddSelfCalRecord(SelfCalMeritRecord record)
		{
			// Validate inputs.
			if (record == null)
			{
				throw new ArgumentNullException("record", "SelfCal Record cannot be null");
			}

			// Add the record.
			try
			{
				// Update the object.
				SelfCalMeritRecordWriter writer = new SelfCalMeritRecordWriter(m_connectionString);
				List<SelfCalMeritRecord> records = new List<SelfCalMeritRecord>() { record };
				writer.Execute(records);
			}
			catch (DataException ex)
			{
				DatabaseException error = new DatabaseException(m_connectionMode,  "Error adding self cal record in the database.", ex);

				string message = string.Format("Error adding self cal record in the database using mode {0}.", m_connectionMode);
				CreateLogEntry(ErrorSeverity.Error, "AddSelfCalRecord", message, Properties.Resources.DatabaseError);

				throw error;
			}
		}

	    public void AddCalibrationRecord(CalibrationResultRecord record)
		{
			// Validate inputs.
			if (record == null)
			{
				throw new ArgumentNullException("record", "Calibration Record cannot be null");
			}

			// Add the record.
			try
			{
				// Update the object.
				CalibrationResultRecordWriter writer = new CalibrationResultRecordWriter(m_connectionString);
				List<CalibrationResultRecord> records = new List<CalibrationResultRecord>() { record };
				writer.Execute(records);
			}
			catch (DataException ex)
			{
				// The inner message is appended to the wrapper's text so it shows without reading
				// InnerException.
				DatabaseException error = new DatabaseException(m_connectionMode,  "Error adding cal record in the database. " + ex.Message, ex);

				string message = string.Format("Error adding cal record in the database using mode {0}.", m_connectionMode);
				CreateLogEntry(ErrorSeverity.Error, "AddCalibrationRecord", message, Properties.Resources.DatabaseError);

				throw error;
			}
		}

		public ReadOnlyCollection<CalibrationMatrix> GetCalibrationMatrixData(string serial, int frequency)
		{
			// Validate the inputs.
			if (string.IsNullOrEmpty(serial))
			{
				throw new ArgumentException("Invalid serial number", "serial");
			}

			// Attempt to query the database for the specified item.
			using (CalibrationResultRecordAdapter adapter = new CalibrationResultRecordAdapter(m_connectionString, serial, frequency))
			{
				// Attempt to query the database for the specified item.
				try
				{
					adapter.Execute();
					return adapter.GetCalibrationMatrix();
				}
				catch (Exception ex)
				{
					string message = string.Format("Error getting calibration matrix in the database using mode {0}.", m_connectionMode);
					CreateLogEntry( ErrorSeverity.Error, "GetCalibrationMatrixData", message, Properties.Resources.DatabaseError);

					throw new DatabaseException(m_connectionMode, "Error getting calibration matrix in the database.", ex);
				}
			}
		}

		public CalibrationValidationData GetCalibrationValidationData(int hardwareVersionId)
		{
			// Validate inputs.
			if (hardwareVersionId == GeneralUtilities.InvalidInt)
			{
				throw new ArgumentException("Invalid hardware version id", "hardwareVersionId");
			}

			// The coefficient limits and error limits come from two separate queries, each on its
			// own adapter; a failure in either one aborts the whole call with its own message.
			Dictionary<int, CalibrationCoefficientLimits> coefLimits;

			using (CalibrationCoefficientLimitsAdapter coefLimitsAdapter = new CalibrationCoefficientLimitsAdapter(m_connectionString, hardwareVersionId))
			{
				// Attempt to query the database for the specified item.
				try
				{
					coefLimitsAdapter.Execute();
					coefLimits = coefLimitsAdapter.GetCalibrationCoefficientLimits();
				}
				catch (DataException ex)
				{
					string message = string.Format("Error getting coef limits in the database using mode {0}.", m_connectionMode);
					CreateLogEntry( ErrorSeverity.Error, "GetCalibrationValidationData", message, Properties.Resources.DatabaseError);

					throw new DatabaseException(m_connectionMode, "Error getting coef limits in the database.", ex);
				}
			}

			Dictionary<int, CalibrationErrorLimits> errorLimits;

			using (CalibrationErrorLimitsAdapter errorLimitsAdapter = new CalibrationErrorLimitsAdapter(m_connectionString, hardwareVersionId))
			{
				// Attempt to query the database for the specified item.
				try
				{
					errorLimitsAdapter.Execute();
					errorLimits = errorLimitsAdapter.GetCalibrationErrorLimits();
				}
				catch (DataException ex)
				{
					string message = string.Format("Error getting error limits in the database using mode {0}.", m_connectionMode);
					CreateLogEntry(ErrorSeverity.Error, "GetCalibrationValidationData", message, Properties.Resources.DatabaseError);

					throw new DatabaseException(m_connectionMode,  "Error getting error limits in the database.", ex);
				}
			}

			// Return the result.
			return new CalibrationValidationData(hardwareVersionId, errorLimits, coefLimits);
		}

		public CalibrationCertificate GetLastCalibrationCertificate(string serialNumber)
		{
			// Validate inputs.
			if (string.IsNullOrEmpty(serialNumber))
			{
				throw new ArgumentException("Invalid serialNumber - null or empty", "serialNumber");
			}
			
			// Attempt to query the database for the specified item.
			using (CalibrationCertificateAdapter adapter = new CalibrationCertificateAdapter(m_connectionString, serialNumber))
			{
				// Attempt to query the database for the specified item.
				try
				{
					adapter.Execute();
					// The adapter decides which certificate is last; this method only passes the
					// serial through.
					return adapter.GetLastCertificate();
				}
				catch (DataException ex)
				{
					DatabaseException error = new DatabaseException(m_connectionMode,  "Error finding cal certificate in the database.", ex);

					string message = string.Format("Error finding cal certificate in the database using mode {0}.", m_connectionMode);
					CreateLogEntry( ErrorSeverity.Error, "GetLastCalibrationCertificate", message, Properties.Resources.DatabaseError);

					throw error;
				}
			}
		}

		#endregion

		#region Private Methods

        /// <summary>
        /// Create a new ReportingSystem given information about a ReportingSystem to be created at a Location.  If the Location does
        /// not exist, it is created as well.  In short, if the ReportingSystem does not exist, it is created along with the Location.
        /// </summary>
        private int CreateReportingSystem(string serialNumber, string description, Location location)
		{
			// Thrown as a DataException, which matches the DataException handling style used
			// across this class; the CreateReportingSystemId caller does not wrap it because this
			// call sits outside its try block.
			if (location == null)
			{
				DataException error = new DataException("CreateReportingSystemId requested with null location data.");
				throw error;
			}

			// Create the company. This needs to be done first since locations have Company records as a member.
			int companyId = CreateCompanyId(location.Company);
			location.Company.ItemId = companyId;

			// Create the location.
			int locationId = CreateLocationId(location);
			location.ItemId = locationId;

			// Create the new reporting system.
			ReportingSystemWriter writer = new ReportingSystemWriter(m_connectionString);
			List<ReportingSystem> writeItems = new List<ReportingSystem>();
			// The record is stamped with local time, not UTC.
			ReportingSystem item = new ReportingSystem(GeneralUtilities.InvalidInt, serialNumber, DateTime.Now, description, location);
			writeItems.Add(item);
			ReadOnlyCollection<ReportingSystem> results = writer.Execute(writeItems);
			// The writer is expected to return the written items with their new IDs in the same
			// order, so the single item sent comes back at index 0.
			int id = results[0].ItemId;
			return id;
		}

        

		/// <summary>
		/// Creates a new company given an object.
		/// </summary>
		/// <param name="company">The company to be created.</param>
		/// <returns>The newly created company ID.</returns>
		private int CreateCompanyId(Company company)
		{
			// Create the new company.
			CompanyWriter writer = new CompanyWriter(m_connectionString);
			List<Company> writeItems = new List<Company>() { company };
			ReadOnlyCollection<Company> results = writer.Execute(writeItems);
			int id = results[0].ItemId;

			return id;
		}

		/// <summary>
		/// Creates a new hardware entry in the database given a hardware object.
		/// </summary>
		/// <param name="hardware">The hardware object to be created.</param>
		/// <returns>The newly created hardware ID.</returns>
		private int CreateHardwareId(Hardware.Hardware hardware)
		{
			// Create the new hardware.
			HardwareWriter writer = new HardwareWriter(m_connectionString);
			List<Hardware.Hardware> writeItems = new List<Hardware.Hardware>() { hardware };
			ReadOnlyCollection<Hardware.Hardware> results = writer.Execute(writeItems);
			int id = results[0].ItemId;

			return id;
		}

		/// <summary>
		/// Creates a new hardware version in the database.
		/// </summary>
		/// <param name="hardwareVersion">The hardware version object to write.</param>
		/// <returns>The new ID of the hardware version object.</returns>
		private int CreateHardwareVersionId(HardwareVersion hardwareVersion)
		{
			// Create the new hardware version.
			HardwareVersionWriter writer = new HardwareVersionWriter(m_connectionString);
			List<HardwareVersion> writeItems = new List<HardwareVersion>() { hardwareVersion };
			ReadOnlyCollection<HardwareVersion> results = writer.Execute(writeItems);
			int id = results[0].ItemId;

			return id;
		}

		/// <summary>
		/// Creates a new location given a location object and returns its ID.
		/// </summary>
		/// <param name="location">The location object to be created.</param>
		/// <returns>The newly created Location ID.</returns>
		private int CreateLocationId(Location location)
		{
			// Create the new location.
			LocationWriter writer = new LocationWriter(m_connectionString);
			List<Location> writeItems = new List<Location>() { location };
			ReadOnlyCollection<Location> results = writer.Execute(writeItems);
			int id = results[0].ItemId;

			return id;
		}		

		/// <summary>
		/// Constructs a standard connection string based upon the mode. Since we have a standard set of these it only takes an enum to get one.
		/// </summary>
		/// <param name="mode">The production mode.</param>
		/// <returns>A constructed connection string.</returns>
	    private static string GetStandardConnectionString(DataConnectionMode mode, DataAccessMethod accessMethod)
		{
			// Only WebService access appends these credentials; Direct access appends the
			// trusted-connection clause instead, so the two suffixes are never combined.
			const string connectionUserId = " User Id = TaldaVoDataServices; Password = <password>;";  // does not apply to direct connections - only web services
			const string connectionTrusted = "Trusted_Connection=True;";

		    // Development and Simulation point at a database on the local machine, so the same
		    // code reaches a different server on each workstation it runs on.
		    string server = System.Environment.MachineName;

			// Starting from InvalidString means an unhandled mode yields only the security suffix
			// added to that value.
			string connectionString = GeneralUtilities.InvalidString;

            // A mode with no case leaves the string as GeneralUtilities.InvalidString, and the
            // security suffix is still appended to it below.
            switch (mode)
            {
                case DataConnectionMode.Development:
                    {
                        connectionString = @"Server=" + server + @";Database=Engineering_Test;";
                    }
                    break;
                case DataConnectionMode.Simulation:
                    {
                        connectionString = @"Server=" + server + @";Database=Engineering_Test;";
                    }
                    break;
                case DataConnectionMode.Production:
                    {
                        connectionString = @"Server=dbserver.example;Database=Engineering;";
                    }
                    break;
				case DataConnectionMode.ProductionTest:
                    {
                        connectionString = @"Server=dbserver.example;Database=Engineering_Test;";
                    }
                    break;
            }

			// Append the security.
			if (accessMethod == DataAccessMethod.WebService)
			{
				connectionString += connectionUserId;
			}
			else
			{
				connectionString += connectionTrusted;
			}

			return connectionString;
		}

		/// <summary>
		/// On failure it logs under the name GetHardware, since every public GetHardware overload
		/// funnels through this helper.
		/// </summary>
		private void GetHardwareVersions(ICollection<Hardware.Hardware> hardware)
		{
			// Null or empty input returns without opening a connection; versions are added onto
			// the objects already in the collection.
			if ((hardware != null) && (hardware.Count > 0))
			{
				// Get the hardware versions.
				using (HardwareVersionAdapter versionAdapter = new HardwareVersionAdapter(m_connectionString))
				{
					// Attempt to query the database for the specified item.
					try
					{
						versionAdapter.Execute();

						// Iterate the passed in hardware objects.
						foreach (Hardware.Hardware hw in hardware)
						{
							// Each hardware object's versions are looked up by its ItemId in one
							// adapter result set, so versions are appended and calling this twice
							// on the same objects adds them again.
							ReadOnlyCollection<HardwareVersion> versions = versionAdapter.GetHardwareVersions(hw.ItemId);

							// Iterate the returned versions.
							foreach (HardwareVersion version in versions)
							{
								hw.AddVersion(version);
							}
						}
					}
					catch (DataException ex)
					{
						DatabaseException error = new DatabaseException(m_connectionMode,  "Error retrieving hardware versions in the database.", ex);

						string message = string.Format("Error retrieving hardware versions in the database using mode {0}.", m_connectionMode);
						CreateLogEntry(ErrorSeverity.Error, "GetHardware", message, Properties.Resources.DatabaseError);

						throw error;
					}
				}
			}
		}

        #endregion

        #region Functional Test methods

        /// <summary>
        /// Make a new QcFunctionalTestSuite and save to the database.<br />
        /// </summary>
		/// <param name="inspector">Name of inspector</param>
        /// <returns>QcFunctionalTestSuite that has an ItemId >= 0</returns>
        public QcFunctionalTestSuite CreateFunctionalTestSuite(string knownLocatorSerial, string inspector)
        {
            try
            {
                QcFunctionalTestSuite suite;
                List<QcFunctionalTestSuite> suites = new List<QcFunctionalTestSuite>();
                // The suite starts with empty notes and the current local time.
                suite = new QcFunctionalTestSuite(GeneralUtilities.InvalidInt, inspector, knownLocatorSerial, DateTime.Now, "");
                suites.Add(suite);
                QcFunctionalTestSuiteWriter suiteWriter = new QcFunctionalTestSuiteWriter(m_connectionString);
                suiteWriter.Execute(suites);

                // Re-Read in Results
                QcFunctionalTestReader reader = new QcFunctionalTestReader(m_connectionString);
                ReadOnlyCollection<QcFunctionalTest> testResults = reader.Execute();
                // Add Results to Suite
                foreach (QcFunctionalTest data in testResults)
                {
                    // This relies on the writer having set suite.ItemId; a brand-new suite
                    // normally has no tests yet, so usually nothing matches.
                    if (data.QcFunctionalTestSuiteId == suite.ItemId)
                    {
                        suite.AddQcFunctionalTest(data);
                    }
                }
                return suite;
            }
            catch (DataException ex)
            {
                DatabaseException error = new DatabaseException(m_connectionMode,  "Error adding/updating qc functional test suite in the database.", ex);
                string message = string.Format("Error adding/updating qc functional test suite in the database using mode {0}.", m_connectionMode);
                CreateLogEntry(ErrorSeverity.Error, "CreateFunctionalTestSuite", message, Properties.Resources.DatabaseError);
                throw error;
            }
        }


        public QcFunctionalTestSuite GetFunctionalTestSuite(int id)
        {
            QcFunctionalTestSuite result = null;
            try
            {
                QcFunctionalTestSuiteReader suiteReader = new QcFunctionalTestSuiteReader(m_connectionString, id);
                ReadOnlyCollection<QcFunctionalTestSuite> suiteResults = suiteReader.Execute();
                // An unknown ID returns null rather than throwing; if several rows come back only
                // the first is used.
                if (suiteResults.Count > 0)
                {
                    result = suiteResults[0];
                    // Also read in test results
                    QcFunctionalTestReader reader = new QcFunctionalTestReader(m_connectionString);
                    // Like creation, every functional test is read and filtered by the suite's ID
                    // in memory.
                    ReadOnlyCollection<QcFunctionalTest> testResults = reader.Execute();
                    // Add Results to Suite
                    foreach (QcFunctionalTest data in testResults)
                    {
                        if (data.QcFunctionalTestSuiteId == result.ItemId)
                        {
                            result.AddQcFunctionalTest(data);
                        }
                    }
                }
            }
            catch (DataException ex)
            {
                DatabaseException error = new DatabaseException(m_connectionMode,  "Error retrieving qc functional test suite in the database.", ex);
                string message = string.Format("Error retrieving qc functional test suite in the database using mode {0}.", m_connectionMode);
                CreateLogEntry(ErrorSeverity.Error, "GetFunctionalTestSuite", message, Properties.Resources.DatabaseError);
                throw error;
            }
            return result;
        }

        /// <summary>
        /// The notes are set on the caller's object before writing, so a failed write leaves the
        /// object changed; errors are not wrapped or logged and a null suite throws
        /// NullReferenceException.
        /// </summary>
        public void SetQcFunctionalTestSuiteNotes(QcFunctionalTestSuite suite, string notes)
        {
            suite.Notes = notes;
            List<QcFunctionalTestSuite> suites = new List<QcFunctionalTestSuite>() { suite };
            QcFunctionalTestSuiteWriter suiteWriter = new QcFunctionalTestSuiteWriter(m_connectionString);
            suiteWriter.Execute(suites);
        }

        public void SetQcFunctionalTestData(QcFunctionalTestSuite suite, string frequency, int depthMin_mm, int depthMax_mm,
                    int rotationalVariance_mm, int signalStrength, bool depthCheckFailed, bool rotationalVarCheckFailed, bool signalStrCheckFailed)
        {
            // The suite builds the test record itself, so the suite object is changed before the
            // single record is written; write failures propagate unwrapped.
            QcFunctionalTest data = suite.SetQcFunctionalTestData(frequency, depthMin_mm, depthMax_mm, rotationalVariance_mm,
                                                                    signalStrength, depthCheckFailed, rotationalVarCheckFailed, signalStrCheckFailed);
            List<QcFunctionalTest> list = new List<QcFunctionalTest>() { data };
            QcFunctionalTestWriter dataWriter = new QcFunctionalTestWriter(m_connectionString);
            dataWriter.Execute(list);
        }

        #endregion
    }
}

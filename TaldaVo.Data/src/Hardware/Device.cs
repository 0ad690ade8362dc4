namespace TaldaVo.Data.Hardware
{
   using System;
   using System.Collections.Generic;
   using System.Collections.ObjectModel;
   using System.Runtime.Serialization;
   using System.Security.Permissions;

   using TaldaVo.Data.General;
   using TaldaVo.Data.Base;
   using TaldaVo.Common;

   /// <summary>
   /// The Device class represents information about a hardware device that is programmed outside of the Focus software installation.
   /// </summary>
   [Serializable()]
   public class Device : Hardware<DeviceVersion>
   {
      #region Constants
      
      /// <summary>
      /// The maximum length allowed for a serial number prefix based on the database schema.
      /// </summary>
      private const int MAX_PREFIX_LENGTH = 5;

      #endregion Constants

      #region Private Fields

      /// <summary>
      /// A prefix to use for the device's serial number.
      /// </summary>
      readonly string m_serialNumberPrefix;

      /// <summary>
      /// The type of device.
      /// </summary>
      private DeviceType m_deviceType;

      /// <summary>
      /// The region where the device can be legally operated.
      /// </summary>
      private Region m_region;

      #endregion Private Fields

      #region Create

      /// <summary>
      /// Parameterized constructor.
      /// </summary>
      /// <param name="hardwareInfo">Generic object with net id, name, and description.</param>
      /// <param name="serialNumberPrefix">The serial number prefix.</param>
      /// <exception cref="Exception">Thrown if any IDs are below zero or name is empty.</exception>
      public Device(ItemType hardwareInfo, string serialNumberPrefix)
         : base(hardwareInfo)
      {
         // Device type and region start as Empty markers so their Validate calls and property
         // getters never see null.
         m_deviceType = DeviceType.Empty;
         m_region = Region.Empty;

         // A null or empty prefix becomes the invalid-string marker, which ValidateInternal
         // reports as unset.
         if(!string.IsNullOrEmpty(serialNumberPrefix))
         {
            m_serialNumberPrefix = serialNumberPrefix;
         }
         else
         {
            m_serialNumberPrefix = GeneralUtilities.InvalidString;
         }
      }

      /// <summary>
      /// Constructor used to initialize attributes.
      /// </summary>
      /// <param name="databaseId">Database id.</param>
      /// <param name="name">Works type name.</param>
      /// <param name="description">Description.</param>
      /// <param name="serialNumberPrefix">The serial number prefix.</param>
      /// <exception cref="Exception">Thrown if any IDs are below zero or name is empty.</exception>
      /// <exception cref="ArgumentException">Thrown if name is empty.</exception>
      public Device(int databaseId, string name, string description, string serialNumberPrefix)
         : base(databaseId, name, description)
      {
         m_deviceType = DeviceType.Empty;
         m_region = Region.Empty;

         if(!string.IsNullOrEmpty(serialNumberPrefix))
         {
            m_serialNumberPrefix = serialNumberPrefix;
         }
         else
         {
            m_serialNumberPrefix = GeneralUtilities.InvalidString;
         }
      }

      #endregion Create

      #region Serialization

      /// <summary>
      /// Initializes a new instance of the <see cref="Device"/> class.
      /// </summary>
      /// <param name="info">The serialized data.</param>
      /// <param name="context">The context.</param>
      protected Device(SerializationInfo info, StreamingContext context)
         : base(info, context)
      {
         m_deviceType = (DeviceType)info.GetValue("DeviceType", typeof(DeviceType));
         m_region = (Region)info.GetValue("DeviceRegion", typeof(Region));
         // Keys here must match those written in GetObjectData; a renamed key throws
         // SerializationException on deserialization.
         m_serialNumberPrefix = (String)info.GetString("SerialNumberPrefix");
      }

      #endregion Serialization

      #region Public Properties

      /// <summary>
      /// Gets the device type description.
      /// </summary>
      public string DeviceTypeDescription
      {
         get
         {
            return m_deviceType.Description;
         }
      }

      /// <summary>
      /// Gets the device type id.
      /// </summary>
      public int DeviceTypeId
      {
         get
         {
            return m_deviceType.ItemId;
         }
      }

      /// <summary>
      /// Gets the device type name.
      /// </summary>
      public string DeviceTypeName
      {
         get
         {
            return m_deviceType.Name;
         }
      }

      /// <summary>
      /// Gets the region abbreviation.
      /// </summary>
      public string RegionAbbreviation
      {
         get
         {
            return m_region.Abbreviation;
         }
      }

      /// <summary>
      /// Gets the region id.
      /// </summary>
      public int RegionId
      {
         get { return m_region.ItemId; }
      }

      /// <summary>
      /// Gets the region name.
      /// </summary>
      public string RegionName
      {
         get { return m_region.Name; }
      }

      /// <summary>
      /// Gets the serial number prefix.
      /// </summary>
      public string SerialNumberPrefix
      {
         get
         {
            return m_serialNumberPrefix;
         }
      }

      #endregion Public Properties

      #region Public Static Methods

      public static Device Empty
      {
         get
         {
            // Built through the ItemType constructor with invalid id and strings, so it validates
            // with warnings rather than throwing.
            return new Device(new ItemType(GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString, GeneralUtilities.InvalidString), GeneralUtilities.InvalidString);
         }
      }

      #endregion Public Static Methods

      #region Public Methods

      /// <summary>
      /// The GetFirmwareIds method retrieves the IDs of all of the firmware associated with this device.
      /// </summary>
      /// <returns>A read-only collection of PIC code firmware Ids</returns>
      public ReadOnlyCollection<int> GetFirmwareIds()
      {
         List<int> ids = new List<int>();

         ReadOnlyCollection<int> list;

         // Ids are merged across all versions with duplicates removed, keeping first-seen order;
         // List.Contains makes this quadratic in the number of ids.
         foreach(DeviceVersion version in this.Versions)
         {
            list = version.GetFirmwareIds();

            foreach(int id in list)
            {
               if(!ids.Contains(id))
               {
                  ids.Add(id);
               }
            }
         }

         return new ReadOnlyCollection<int>(ids);
      }

      /// <summary>
      /// The GetFirmwareId method retrieves the firmware Id for a specific code section (boot, application, or DSP).
      /// </summary>
      /// <param name="programmableItemId">An Id that describes the code section.</param>
      /// <returns>A PIC firmware Id or GeneralUtilities.InvalidInt if the ProgrammableItemId isn't found .</returns>
      public int GetFirmwareId(int programmableItemId)
      {
         int id = GeneralUtilities.InvalidInt;

         int tempId;

         foreach(DeviceVersion version in this.Versions)
         {
            tempId = version.GetFirmwareId(programmableItemId);

            // Once id is set from the first version, later versions are ignored even if that first
            // value was InvalidInt from an earlier non-match. Only the first version's answer can
            // be kept, e.g. versions returning 7 then 9 give 7.
            if(id == GeneralUtilities.InvalidInt)
            {
               id = tempId;
            }
         }

         return id;
      }

      /// <summary>
      /// The GetVersionIds method is used to get the Ids of all of the device versions associated with this device.
      /// </summary>
      /// <returns>A read-only collection of device version Ids.</returns>
      public ReadOnlyCollection<int> GetVersionIds()
      {
         List<int> ids = new List<int>();

         foreach(DeviceVersion version in this.Versions)
         {
            ids.Add(version.ItemId);
         }

         return new ReadOnlyCollection<int>(ids);
      }

      /// <summary>
      /// The SetDeviceType method is used to set the device type using the object.
      /// </summary>
      /// <param name="deviceType">The device type.</param>
      /// <remarks>If the deviceType is null, the deviceTYpe will be set to the default invalid value.</remarks>
      public virtual void SetDeviceType(DeviceType deviceType)
      {
         // Null falls back to the Empty marker rather than storing null, keeping the getters
         // null-safe.
         if(deviceType != null)
         {
            m_deviceType = deviceType;
         }
         else
         {
            m_deviceType = DeviceType.Empty;
         }
      }

      /// <summary>
      /// The SetDeviceType method is used to set the device type using the individual parameters.
      /// </summary>
      /// <param name="deviceTypeDatabaseId">The database id for the device type.</param>
      /// <param name="deviceTypeName">The device type name.</param>
      /// <param name="deviceTypeDescription">The device type description.</param>
      public virtual void SetDeviceType(int deviceTypeDatabaseId, string deviceTypeName, string deviceTypeDescription)
      {
         m_deviceType = new DeviceType(deviceTypeDatabaseId, deviceTypeName, deviceTypeDescription);
      }

      /// <summary>
      /// The SetRegion method is used to set the region using an object.
      /// </summary>
      /// <param name="region">The region.</param>
      /// <remarks>If the region is null, the region will be set to the default invalid value.</remarks>
      public virtual void SetRegion(Region region)
      {
         // Same null rule as SetDeviceType: null becomes Region.Empty.
         if(region != null)
         {
            m_region = region;
         }
         else
         {
            m_region = Region.Empty;
         }
      }

      /// <summary>
      /// The SetRegion method is used to set the region using the individual parameters.
      /// </summary>
      /// <param name="regionDatabaseId">The database id for the region.</param>
      /// <param name="regionName">The region name.</param>
      /// <param name="regionAbbreviation">The region abbreviation.</param>
      public virtual void SetRegion(int regionDatabaseId, string regionName, string regionAbbreviation)
      {
         m_region = new Region(regionDatabaseId, regionName, regionAbbreviation);
      }

      /// <summary>
      /// The Copy method is used to create a deep copy (clone) of the class.
      /// </summary>
      /// <returns>A deep copy of the current instance of the class.</returns>
      public Device Copy()
      {
         // Copy relies on serialization, so m_serialNumberPrefix, type and region survive only
         // because GetObjectData writes them.
         return GeneralUtilities.GetCopy<Device>(this);
      }

      #endregion Public Methods

      #region ISerializable Members

      /// <summary>
      /// Serializes the data in this object.
      /// </summary>
      /// <param name="info">The serialized data.</param>
      /// <param name="context">The context.</param>
      public override void GetObjectData(SerializationInfo info, StreamingContext context)
      {
         info.AddValue("DeviceType", m_deviceType);
         info.AddValue("DeviceRegion", m_region);
         info.AddValue("SerialNumberPrefix", m_serialNumberPrefix);

         base.GetObjectData(info, context);
      }

      #endregion ISerializable Members

      #region Protected Methods

      /// <summary>
      /// The ValidateInternal method validates the internal state of the class.
      /// </summary>
      protected override ValidationResult ValidateInternal()
      {
         ValidationError error;

         ValidationResult results = new ValidationResult("Device", "A device");

         // Base results are merged only when invalid; the device's own checks always run
         // afterwards.
         ValidationResult baseResults = base.ValidateInternal();

         if(baseResults.IsInvalid)
         {
            ValidationResult.CombineResults(results, baseResults);
         }

         baseResults = m_deviceType.Validate();

         if(baseResults.IsInvalid)
         {
            ValidationResult.CombineResults(results, baseResults);
         }

         baseResults = m_region.Validate();

         if(baseResults.IsInvalid)
         {
            ValidationResult.CombineResults(results, baseResults);
         }

         // The unset check comes first, so the length check applies only to a real prefix; limit
         // is five characters, e.g. "ABCDEF" is rejected.
         if(m_serialNumberPrefix == GeneralUtilities.InvalidString)
         {
            error = new ValidationError("SerialNumberPrefix", m_serialNumberPrefix,
               "The SerialNumberPrefix is set to the default.");

            error.Severity = ErrorSeverity.Warning;
            error.DeveloperMessage = "The SerialNumberPrefix value has not been set.";
            error.UserMessage = error.DeveloperMessage;

            results.AddError(error);
         }
         else if(m_serialNumberPrefix.Length > MAX_PREFIX_LENGTH)
         {
            error = new ValidationError("SerialNumberPrefix", m_serialNumberPrefix,
               "The SerialNumberPrefix length limit has been exceeded.");

            error.Severity = ErrorSeverity.Warning;
            error.DeveloperMessage = "The SerialNumberPrefix setting exceeds the maximum allowable length of " + MAX_PREFIX_LENGTH + " characters.";
            error.UserMessage = error.DeveloperMessage;

            results.AddError(error);
         }

         return results;
      }

      #endregion Protected Methods
   }
}

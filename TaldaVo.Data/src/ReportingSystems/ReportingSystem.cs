namespace TaldaVo.Data.ReportingSystems
{
   using System.Globalization;
   using System;
   using System.Text;
   using System.Runtime.Serialization;
   using System.Security.Permissions;

   using TaldaVo.Common;
   using TaldaVo.Data.Base;


   /// <summary>
   /// The ReportingSystem class describes a system (electronics board) used by Focus to report information to a database over a network and 
   /// the internet.  This class is serializable.
   /// </summary>
   [Serializable()]
   public class ReportingSystem : DatabaseItem
   {
      #region Private Constants

      /// <summary>
      /// Description and serial limits mirror column sizes in the database; only the description
      /// length is checked in ValidateInternal.
      /// </summary>
      const int MAX_DESCRIPTION_LENGTH = 100;      // The maximum number of characters allowed for the area description

      const int SERIAL_ADDRESS_LENGTH = 20;        // Constant for the maximum serial address length

      const int VERSION = 1;                       // The version of the ReportingSystem class

      #endregion Private Constants

      #region Private Fields

      /// <summary>
      /// The m_creationDate is the date when the equipment was added to the Focus database.
      /// </summary>
      private DateTime m_creationDate;

      /// <summary>
      /// The m_description field is a free-form text area used to supply more details about where the system is located.
      /// </summary>
      private string m_description;

      /// <summary>
      /// The region where the equipment is operating.
      /// </summary>
      private Location m_location;

      /// <summary>
      /// The serial number of the network interface adapter found in the system.
      /// </summary>
      private String m_SystemSerialNumber;

      #endregion Private Fields

      #region Create

      /// <summary>
      /// The ReportingSystem class represents a system (electronics board) used by Focus to report information to the database.
      /// </summary>
      public ReportingSystem()
         : base()
      {
         // ClassName is set in every constructor, including deserialization, because it is not
         // restored from the stream here.
         ClassName = "ReportingSystem";
        
         // Defaults are marker values rather than null, so properties such as Description.Length
         // and Location.Company can be read without null checks.
         m_SystemSerialNumber = GeneralUtilities.InvalidMacAddress;
         m_creationDate = GeneralUtilities.InvalidDate;
         m_description = GeneralUtilities.InvalidString;
         m_location = Location.Empty;
      }

      /// <summary>
      /// The full parameterized constructor.
      /// </summary>
      /// <param name="databaseId">The database id.</param>
      /// <param name="systemSerialNumber">The computer serial number.</param>
      /// <param name="creationDate">The creation date.</param>
      /// <param name="description">The description.</param>
      /// <param name="location">The location.</param>
      public ReportingSystem(int databaseId, string systemSerialNumber, DateTime creationDate, string description,
         Location location)
         : base(databaseId)
      {
         ClassName = "ReportingSystem";

         if(!(string.IsNullOrEmpty(systemSerialNumber)))
         {
            m_SystemSerialNumber = systemSerialNumber;
         }
         else
         {
            m_SystemSerialNumber = GeneralUtilities.InvalidMacAddress;
         }

         m_creationDate = creationDate;
         // GetStringValue normalises the input so m_description can be measured in
         // ValidateInternal.
         m_description = GeneralUtilities.GetStringValue(description);
         m_location = location;
      }

      #endregion Create

      #region Serialization

      /// <summary>
      /// Initializes a new instance of the <see cref="ReportingSystem"/> class.
      /// </summary>
      /// <param name="info">The serialized data.</param>
      /// <param name="context">The context.</param>
      protected ReportingSystem(SerializationInfo info, StreamingContext context)
         : base(info, context)
      {
         this.ClassName = "ReportingSystem";

         // The version is written as a string in GetObjectData but read here with GetInt32; the
         // formatter's converter parses it, so the key name and format must stay paired.
         int version = info.GetInt32("ReportingSystemVersion"); //// can be used in the future to determine version of the object to create

         m_location = (Location)info.GetValue("Location", typeof(Location));
         m_SystemSerialNumber = info.GetString("SystemSerialNumber");
         m_creationDate = info.GetDateTime("SystemCreationDate");
         m_description = info.GetString("SystemDescription");
      }

      #endregion Serialization

      #region Public Properties

      /// <summary>
      /// The company name property is used to get the name of the company where the equipment is operating.
      /// </summary>
      public string CompanyName
      {
         get
         {
            // Reads through Location, Company and Address; these rely on m_location never being
            // null, which SetLocationData and the constructors keep.
            return m_location.Company.Name;
         }
      }

      /// <summary>
      /// The city name property is used to get the name of the city where the equipment is operating.
      /// </summary>
      public string CityName
      {
         get
         {
            return m_location.Address.City;
         }
      }

      /// <summary>
      /// The serial number of the network interface adapter found in the system.
      /// </summary>
      public string SystemSerialNumber
      {
         get
         {
            return m_SystemSerialNumber;
         }

         set
         {
            if(!(string.IsNullOrEmpty(value)))
            {
               m_SystemSerialNumber = value;
            }
            else
            {
               m_SystemSerialNumber = GeneralUtilities.InvalidMacAddress;
            }
         }
      }

      /// <summary>
      /// The description property is used to get / set the free-form description of the equipment location.
      /// </summary>
      public string Description
      {
         get
         {
            return m_description;
         }

         set
         {
            m_description = GeneralUtilities.GetStringValue(value);
         }
      }

      /// <summary>
      /// The Key property is overridden to provide the Id.
      /// </summary>
      public override string Key
      {
         get
         {
            // The key is the database id, so two unsaved instances with the same default id share
            // a key.
            return ItemId.ToString();
         }
      }

      /// <summary>
      /// The Location property is used to get the ReportingSystems.Location class.
      /// </summary>
      public Location Location
      {
         get
         {
            return m_location;
         }
      }

      /// <summary>
      /// The LocationId property provides a way to view / set the Id of the location for which the system is operating.
      /// Useful when reading from Datatables.
      /// </summary>
      public int LocationId
      {
         get
         {
            return m_location.ItemId;
         }

         set
         {
            // Writes into the shared Location object; if the same Location instance is held by
            // other systems, their LocationId changes too.
            m_location.ItemId = value;
         }
      }

      /// <summary>
      /// The maximum allowable length based on the database schema.
      /// </summary>
      public static int MaximumDescriptionLength
      {
         get
         {
            return MAX_DESCRIPTION_LENGTH;
         }
      }

      /// <summary>
      /// The maximum allowable length based on the database schema.
      /// </summary>
      public static int MaximumSerialLength
      {
         get
         {
            return SERIAL_ADDRESS_LENGTH;
         }
      }

      #endregion Public Properties

      #region Internal Properties

      /// <summary>
      /// The CreationDate property is used to get and set the date when the equipment was added to the Focus database.
      /// </summary>
      public DateTime CreationDate
      {
         get
         {
            return m_creationDate;
         }

         set
         {
            m_creationDate = value;
         }
      }

      #endregion Internal Properties

      #region Public Static Methods

      /// <summary>
      /// The Empty static property is the same as invoking the empty constructor to create a new instance of the class
      /// with default values.
      /// </summary>
      public static ReportingSystem Empty
      {
         get
         {
            // Returns a new instance on each call, so callers may modify it without affecting
            // others.
            return new ReportingSystem();
         }
      }

      #endregion Public Static Methods

      #region Public Methods

      /// <summary>
      /// The Copy method is used to create a deep copy (clone) of the class.
      /// </summary>
      /// <returns>A deep copy of the current instance of the class.</returns>
      public ReportingSystem Copy()
      {
         // The copy goes through the serialization path, so any field added must also be added to
         // GetObjectData and the serialization constructor.
         return GeneralUtilities.GetCopy<ReportingSystem>(this);
      }

      /// <summary>
      /// The SetLocationData method is used to set the data relevant to the Location class.
      /// </summary>
      /// <param name="location">The location with the latest data.</param>
      /// <remarks>If the location is null, the location will be set to the default value of Location.Empty.</remarks>
      public void SetLocationData(Location location)
      {
         if(location != null)
         {
            m_location = location;
         }
         else
         {
            m_location = Location.Empty;
         }
      }

      #endregion Public Methods

      #region ISerializable Members

      /// <summary>
      /// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> with all of the data needed to serialize the target object. 
      /// </summary>
      /// <param name="info">The SerializationInfo to populate with data.</param>
      /// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"></see>) for this serialization.</param>
      public override void GetObjectData(SerializationInfo info, StreamingContext context)
      {
         // Values are added before the base call; keys must not collide with those the base class
         // writes.
         info.AddValue("ReportingSystemVersion", VERSION.ToString(CultureInfo.InvariantCulture));
         
         info.AddValue("Location", m_location);
         info.AddValue("SystemSerialNumber", m_SystemSerialNumber);
         info.AddValue("SystemCreationDate", m_creationDate);
         info.AddValue("SystemDescription", m_description);

         base.GetObjectData(info, context);
      }

      #endregion ISerializable Members

      #region Protected Methods

      /// <summary>
      /// The ValidateInternal method validates the internal state of the class.
      /// </summary>
      protected override ValidationResult ValidateInternal()
      {
         ValidationResult results = new ValidationResult("ReportingSystem", "Information about a reporting system");

         ValidationResult locationResults = m_location.Validate();

         // Location errors are merged only when the location is invalid, so location warnings
         // alone are dropped.
         if(locationResults.IsInvalid)
         {
            ValidationResult.CombineResults(results, locationResults);
         }

         ValidationError error;

         if(m_SystemSerialNumber == GeneralUtilities.InvalidMacAddress)
         {
            error = new ValidationError("SystemSerialNumber", m_SystemSerialNumber,
               "The computer serial number is set to the default");

            error.Severity = ErrorSeverity.Warning;
            error.DeveloperMessage = "This error may cause problems when attempting to access system information from the database";
            error.UserMessage = Properties.Resources.DataValidationError;

            results.AddError(error);
         }

         if(m_creationDate == GeneralUtilities.InvalidDate)
         {
            error = new ValidationError("CreationDate", m_creationDate.ToString(),
               "The system creation date is set to the default");

            error.Severity = ErrorSeverity.Warning;
            error.DeveloperMessage = "This error may cause problems when attempting to access system information from the database by date";
            error.UserMessage = Properties.Resources.DataValidationError;

            results.AddError(error);
         }

         // The description is reported as an error because saving it to the database will throw.
         if(m_description.Length > MAX_DESCRIPTION_LENGTH)
         {
            error = new ValidationError("Description", m_description,
               string.Format("The description is too long.  The maximum allowed length is {0}.",
               MAX_DESCRIPTION_LENGTH));

            error.Severity = ErrorSeverity.Error;
            error.DeveloperMessage = "This error will cause an exception when saving the description information to the database";
            error.UserMessage = Properties.Resources.DataValidationError;

            results.AddError(error);
         }

         return results;
      }

      #endregion Protected Methods
   }
}

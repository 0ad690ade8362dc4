using System;
using System.Runtime.Serialization;

using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
    /// <summary>
    /// Represents a firmware.
    /// </summary>
    [Serializable]
    public class Firmware : VersionContainer<FirmwareVersion>
    {
        #region Constants

        /// <summary>
        /// Written under the "FirmwareVersion" key, which is separate from the version keys of the
        /// container and item layers.
        /// </summary>
        private const int VERSION = 1;

        #endregion

        #region Fields

        /// <summary>Stores the firmware type for this object.</summary>
        private FirmwareType m_firmwareType;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs the class.
        /// </summary>
        /// <param name="databaseId"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        public Firmware(Int32 databaseId, String name, String description)
            : base(databaseId, name, description)
        {
            // Replaces the class name set by the base constructors.
            ClassName = "Firmware";

            // Starts with the Empty firmware type, so the type getters below never hit a null
            // field.
            this.m_firmwareType = FirmwareType.Empty;
        }

        /// <summary>
        /// Constructs the firmware.
        /// </summary>
        /// <param name="firmwareInfo"></param>
        public Firmware(ItemType firmwareInfo)
            : this (firmwareInfo.ItemId, firmwareInfo.Name, firmwareInfo.Description)
        { }

        /// <summary>
        /// Serialization constructor.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected Firmware(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Set again here because the base serialization constructor sets "Hardware".
            ClassName = "Firmware";

            Int32 version = info.GetInt32("FirmwareVersion");

            // The firmware type is restored from the stream and is not checked for null here.
            m_firmwareType = (FirmwareType)info.GetValue("FirmwareType", typeof(FirmwareType));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get the firmware file type for this object.
        /// </summary>
        public FirmwareFileType FirmwareFileType
        {
            // Each of these properties reads straight from the firmware type, so they all describe
            // whichever type was set last.
            get { return this.m_firmwareType.FirmwareFileType; }
        }

        /// <summary>
        /// Get the description of the firmware type.
        /// </summary>
        public String FirmwareTypeDescription
        {
            get { return this.m_firmwareType.Description; }
        }

        /// <summary>
        /// Get the database id of the firmware's type.
        /// </summary>
        public Int32 FirmwareTypeId
        {
            get { return this.m_firmwareType.ItemId; }
        }

        /// <summary>
        /// Get the name of the firmware type.
        /// </summary>
        public String FirmwareTypeName
        {
            get { return this.m_firmwareType.Name; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Set the firmware type based on the specified file type.
        /// </summary>
        /// <param name="firmwareType"></param>
        public virtual void SetFirmwareType
            ( FirmwareType firmwareType)
        {
            // A null type is stored as FirmwareType.Empty, keeping the field non-null.
            if (firmwareType != null)
            {
                this.m_firmwareType = firmwareType;
            }
            //If firmware type is not supplied
            else
            {
                this.m_firmwareType = FirmwareType.Empty;
            }
        }

        /// <summary>
        /// Set the firmware type based on the specified file type.
        /// </summary>
        /// <param name="firmwareTypeDatabaseId"></param>
        /// <param name="firmwareTypeName"></param>
        /// <param name="firmwareTypeDescription"></param>
        public virtual void SetFirmwareType
            ( Int32 firmwareTypeDatabaseId, String firmwareTypeName, String firmwareTypeDescription )
        {
            // Always builds a new FirmwareType from the given values, replacing any earlier type.
            this.m_firmwareType = new FirmwareType( firmwareTypeDatabaseId, firmwareTypeName, firmwareTypeDescription );
        }

        /// <summary>
        /// Validate this object.
        /// </summary>
        /// <returns></returns>
        protected override ValidationResult
            ValidateInternal()
        {
            //Define results
            ValidationResult results = new ValidationResult(@"Firmware", @"A Firmware item");

            ValidationResult currentResults = base.ValidateInternal();

            if (currentResults.IsInvalid)
            {
                ValidationResult.CombineResults(results, currentResults);
            }

            // The firmware type's own errors are added after the container's, which include every
            // version's errors.
            currentResults = this.m_firmwareType.Validate();

            if (currentResults.IsInvalid)
            {
                ValidationResult.CombineResults( results, currentResults );
            }
            
            return results;
        }

        #endregion

        #region ISerialiazable Members

        /// <summary>
        /// Exposes special object serialization information.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("FirmwareVersion", VERSION);

            info.AddValue("FirmwareType", m_firmwareType);

            //Send base class information
            base.GetObjectData(info, context);
        }

        #endregion

#region Static

        /// <summary>
        /// Construct a firmware in an invalid state.
        /// </summary>
        public static Firmware Empty
        {
            // Builds a new invalid firmware on every call.
            get { return new Firmware(GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString, GeneralUtilities.InvalidString ); }
        }

#endregion 
    }
}

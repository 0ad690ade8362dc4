/*
 * Firmware that also records which PIC programmer type it is meant for, carried through binary
 * serialization and checked during validation. Both normal constructors start the programmer type
 * at Unknown, and the property setter falls back to Unknown for any value it rejects.
 * GetObjectData writes a version marker and the programmer type before the base data, and the
 * serialization constructor reads both keys back. Validation merges the base class results and
 * adds a Nuisance error while the type is still Unknown.
 */
using System;
using System.Runtime.Serialization;

using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
    /// <summary>
    /// Represents Locator PIC firmware.
    /// </summary>
    [Serializable]
    public class LocatorPicProgrammerFirmware : Firmware
    {
        #region Constants

        /// <summary>
        /// Written under "LocatorPicFirmwareVersion", a key separate from the base class's own
        /// version keys.
        /// </summary>
        private const int VERSION = 1;
        
        #endregion

        #region Fields

        /// <summary>Programmer type.</summary>
        private PicProgrammerType m_programmerType;

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="databaseId"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        public LocatorPicProgrammerFirmware( Int32 databaseId, String name, String description )
            : base(databaseId, name, description)
        {
            // Runs after the Firmware constructor, so it replaces the "Firmware" class name set
            // there.
            this.ClassName = "LocatorPicProgrammerFirmware";

            //Initialize to unknown.
            this.m_programmerType = PicProgrammerType.Unknown;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="firmwareInfo"></param>
        public LocatorPicProgrammerFirmware( ItemType firmwareInfo )
            : this( firmwareInfo.ItemId, firmwareInfo.Name, firmwareInfo.Description )
        { }

        /// <summary>
        /// Serialization constructor.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected LocatorPicProgrammerFirmware(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Replaces the "Firmware" class name that the base serialization constructor assigns.
            this.ClassName = "LocatorPicProgrammerFirmware";

            Int32 version = info.GetInt32("LocatorPicFirmwareVersion");

            // The key must match the one written in GetObjectData, or the read fails when
            // deserializing.
            this.m_programmerType = (PicProgrammerType)info.GetValue("PicProgrammerType", typeof(PicProgrammerType));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get or set the programmer type.
        /// </summary>
        /// <remarks>A firmware with an unknown type is considered invalid.</remarks>
        public PicProgrammerType ProgrammerType
        {
            get { return this.m_programmerType; }
            set 
            {
                // Any value this check rejects is stored as Unknown instead, which validation then
                // reports.
                if ( GeneralUtilities.IsValidEnumValue( value ) )
                {
                    this.m_programmerType = value; 
                }
                else
                {
                    this.m_programmerType = PicProgrammerType.Unknown; 
                }
            }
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
            // These keys must stay in step with the ones read in the serialization constructor.
            // Base data is added after them.
            info.AddValue("LocatorPicFirmwareVersion", VERSION);

            info.AddValue("PicProgrammerType", this.m_programmerType);

            //Send base class information
            base.GetObjectData(info, context);
        }

        #region Methods

        /// <summary>
        /// Validate this object.
        /// </summary>
        /// <returns></returns>
        protected override ValidationResult
            ValidateInternal()
        {
            //Define results
            ValidationResult results = new ValidationResult("LocatorPicProgrammerFirmware", @"A LocatorPicProgrammerFirmware item");

            // Base errors, such as those from the firmware type and each contained version, are
            // merged first so one result holds every problem.
            ValidationResult currentResults = base.ValidateInternal();

            if (currentResults.IsInvalid)
            {
                ValidationResult.CombineResults(results, currentResults);
            }

            // Unknown is both the constructor default and the setter fallback. A type that was
            // never set, or was set to a rejected value, fails here.
            if (PicProgrammerType.Unknown == this.m_programmerType)
            {
                ValidationError error = new ValidationError("PicProgrammerType", this.m_programmerType.ToString(), "Unknown pic programmer type");

                error.DeveloperMessage = @"Unknown pic programmer type " + this.m_programmerType;
                // Severity is Nuisance here, unlike the Development severity used for this class's
                // other logged errors.
                error.Severity = ErrorSeverity.Nuisance;

                results.AddError(error);
            }

            return results;
        }

        #endregion

        #endregion
    }
}

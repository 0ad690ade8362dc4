using System;
using System.Runtime.Serialization;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
    /// <summary>
    /// Represents a firmware item that by default is generated not tracked in database but is required by other code.
    /// <remarks>
    /// Version 1.0
    /// </remarks>
    /// </summary>
    [Serializable()]
    public class FirmwareInfo : ItemType
    {
        #region Constants
        /// <summary>
        /// Written under "FirmwareInfoVersion". The constructor reads it but ignores it.
        /// </summary>
        private const Int32 VERSION = 1;
        #endregion // Constants

        /// <summary>
        /// Constructs a <see cref="FirmwareInfo"/> object.
        /// </summary>
        /// <param name="databaseId">The db id of the object.</param>
        /// <param name="name">The name of the object.</param>
        /// <param name="description">A description of the object.</param>
        /// <param name="firmwareFileType">See <see cref="FirmwareFileType"/>.</param>
        public FirmwareInfo(Int32 databaseId, String name, String description, FirmwareFileType firmwareFileType)
            : base(databaseId, name, description)
        {
            m_firmwareFileType = firmwareFileType;
        }

        /// <summary>
        /// Constructs the object from the SerializationInfo.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that contains the serialized data.</param>
        /// <param name="context">The <see cref="StreamingContext"/> indicating the source of the stream.</param>
        protected FirmwareInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Int32 version = info.GetInt32("FirmwareInfoVersion");
            // Defaults to Unknown so that a missing, unreadable or undefined stored value still
            // leaves a usable object.
            m_firmwareFileType = FirmwareFileType.Unknown;
            try
            {
                FirmwareFileType ft = (FirmwareFileType)info.GetValue("FirmwareFileType", typeof(FirmwareFileType));
                if (GeneralUtilities.IsValidEnumValue(ft))
                {
                    m_firmwareFileType = ft;
                }
            }
            catch (Exception) { }
            // A warning is logged whenever the result is Unknown, including when Unknown was the
            // value stored.
            if (m_firmwareFileType == FirmwareFileType.Unknown)
            {
                CreateLogEntry(ErrorSeverity.Warning, "deserializer", "The firmware type is not recognized", String.Empty);
            }

        }

        /// <summary>
        /// The firmware type.
        /// </summary>
        public FirmwareFileType FirmwareFileType
        {
            get { return m_firmwareFileType; }
        }

        /// <summary>
        /// Populates the SerializationInfo with the data needed to serialize the target object.
        /// </summary>
        /// <remarks>Note that properties should not be used to populate the SerializationInfo as 
        /// properties do not have 'set' accessors at this time.  Use fields exclusively.</remarks>
        /// <param name="info">The SerializationInfo to populate with data.</param>
        /// <param name="context">The destination for this serialization.</param>
        /// <exception cref="System.ArgumentNullException">If the SerializationInfo parameter is null.</exception>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("FirmwareInfoVersion", VERSION);
            info.AddValue("FirmwareFileType", m_firmwareFileType);
            base.GetObjectData(info, context);
        }

        #region Private Members
        /// <summary>
        /// Readonly with only a getter, so the type is fixed once the object is constructed.
        /// </summary>
        private readonly FirmwareFileType m_firmwareFileType;
        #endregion // Private Members
    }
}

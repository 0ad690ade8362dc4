using System;
using System.Runtime.Serialization;

using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
    /// <summary>
    /// Represents the in memory view of a firmware file type.
    /// <remarks>
    /// Version 1
    /// </remarks>
    /// </summary>    
    [global::System.Serializable]
    public class FirmwareType : ItemType
    {
        #region Constants
        /// <summary>
        /// Written under "FirmwareTypeVersion". The deserializing constructor reads it without
        /// acting on it.
        /// </summary>
        private const int VERSION = 1;
        #endregion // Constants

        /// <summary>
        /// Constructs the object.
        /// </summary>
        /// <param name="databaseId">The database identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        public FirmwareType(Int32 databaseId, String name, String description)
            : base(databaseId, name, description)
        {
            // The type name is matched against FirmwareFileType ignoring case. A null, empty or
            // unknown name falls to Unknown instead of failing construction, which is why Empty
            // produces an Unknown type.
            try
            {
                // Enum.Parse also accepts numeric strings, so a numeric name parses even if it
                // matches no defined member.
                m_firmwareFileType = (FirmwareFileType)Enum.Parse(typeof(FirmwareFileType), name, true);
            }
            catch (Exception)
            {
                m_firmwareFileType = FirmwareFileType.Unknown;
            }
        }

        /// <summary>
        /// Constructs the object.
        /// </summary>
        /// <param name="itemType">The item type to copy the data from into this object.</param>
        public FirmwareType(ItemType itemType)
            : this(itemType.ItemId, itemType.Name, itemType.Description)
        { }

        /// <summary>
        /// Constructs the object from the SerializationInfo.
        /// </summary>
        /// <param name="info">The SerializationInfo that contains the serialized data.</param>
        /// <param name="context">The StreamingContext indicating the source of the stream.</param>
        public FirmwareType(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Int32 version = info.GetInt32("FirmwareTypeVersion");
            // Unlike FirmwareInfo, the stored value is taken as is, without a validity check or a
            // fallback.
            m_firmwareFileType = (FirmwareFileType)info.GetValue("FirmwareFileType", typeof(FirmwareFileType));
        }

        /// <summary>
        /// See <see cref="TaldaVo.Data.FirmwareFileType"/> enumeration for possible values.
        /// </summary>
        /// <value>The firmware file type.</value>
        public FirmwareFileType FirmwareFileType
        {
            get
            {
                return m_firmwareFileType;
            }
            set
            {
                // Values outside the defined members become Unknown instead of being stored.
                if (GeneralUtilities.IsValidEnumValue(value))
                {
                    m_firmwareFileType = value;
                }
                else
                {
                    m_firmwareFileType = FirmwareFileType.Unknown;
                }
            }
        }

        /// <summary>
        /// Make a deep copy of this object.
        /// </summary>
        /// <returns>A deep copy of this object.</returns>
        public FirmwareType Copy()
        {
            return GeneralUtilities.GetCopy<FirmwareType>(this);
        }

        /// <summary>
        /// Gets an empty structure of the type.
        /// </summary>
        /// <value>The empty.</value>
        public static FirmwareType Empty
        {
            get
            {
                return new FirmwareType(GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString, GeneralUtilities.InvalidString);
            }
        }

        /// <summary>
        /// Populates the SerializationInfo with the data needed to serialize the target object.
        /// </summary>
        /// <remarks>Note that properties should not be used to populate the SerializationInfo as 
        /// properties do not have 'set' accessors at this time.  Use fields exclusively.</remarks>
        /// <param name="info">The SerializationInfo to populate with data.</param>
        /// <param name="context">The destination for this serialization.</param>
        /// <exception cref="ArgumentNullException">If the SerializationInfo parameter is null.</exception>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("FirmwareTypeVersion", VERSION);
            info.AddValue("FirmwareFileType", m_firmwareFileType);
            base.GetObjectData(info, context);
        }

        #region Private Members
        private FirmwareFileType m_firmwareFileType;
        #endregion // Private Members
    }
}

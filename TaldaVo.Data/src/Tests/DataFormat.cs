using System;
using System.Runtime.Serialization;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// Specifies a <see cref="DataFormat"/>.
    /// </summary>
    [Serializable]
    public class DataFormat : ItemType
    {
        #region Member Variables

        /// <summary>
        /// The version of this class.
        /// </summary>
        private const int VERSION = 1;

        /// <summary>
        /// The valid assembly name.
        /// </summary>
        private string m_assemblyName;

        /// <summary>
        /// The valid data type.
        /// </summary>
        private string m_dataType;
        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates a <see cref="DataFormat"/>.
        /// The name - this is the unique name that identifies the format,
        /// and identifies the format in the data base.
        /// The description - this is the name of the format
        /// that appears on the operator interface.
        /// </summary>
        /// <param name="databaseId">The database item id. If this object is new and has not yet been persisted to the database then it should be set to
        /// <see cref="GeneralUtilities.InvalidInt"/></param>
        /// <param name="name">The name of the format.</param>
        /// <param name="description">The description of the format.</param>
        public DataFormat(int databaseId, string name, string description) :
            base(databaseId, name, description)
        {
            // Both fields start at the InvalidString marker until they are set, matching what the
            // setters store for null or empty input.
            m_assemblyName = GeneralUtilities.InvalidString;
            m_dataType = GeneralUtilities.InvalidString;
        }

        protected DataFormat(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
            // The version is read but not used yet; it is kept for future changes to the layout.
            int version = info.GetInt32("DataFormatVersion");
            m_assemblyName = info.GetString("AssemblyName");
            m_dataType = info.GetString("DataType");
        }

        /// <summary>
        /// Copies only the id, name and description. The assembly name and data type start at the
        /// marker.
        /// </summary>
        public DataFormat(ItemType itemType) :
            this(itemType.ItemId, itemType.Name, itemType.Description)
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the assembly name.
        /// </summary>
        public string AssemblyName
        {
            get
            {
                return m_assemblyName;
            }
            set
            {
                // Null and empty values both map to InvalidString, so the field never holds null
                // or an empty string.
                if (!String.IsNullOrEmpty(value))
                {
                    m_assemblyName = value;
                }
                else
                {
                    m_assemblyName = GeneralUtilities.InvalidString;
                }
            }
        }

        /// <summary>
        /// Gets or sets the parameter data type.
        /// </summary>
        public string DataType
        {
            get
            {
                return m_dataType;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    m_dataType = value;
                }
                else
                {
                    m_dataType = GeneralUtilities.InvalidString;
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets a copy of this instance.
        /// </summary>
        /// <returns>A copy of this instance.</returns>
        public DataFormat Copy()
        {
            return GeneralUtilities.GetCopy(this);
        }

        /// <summary>
        /// The DataFormat keys are written alongside the ItemType keys in the same
        /// SerializationInfo, so their names must not clash with the base class.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("DataFormatVersion", VERSION);
            info.AddValue("AssemblyName", m_assemblyName);
            info.AddValue("DataType", m_dataType);
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Returns a new instance on each access, with the id, name and description all set to the
        /// invalid markers.
        /// </summary>
        public static DataFormat Empty => new DataFormat(GeneralUtilities.InvalidInt,
                            GeneralUtilities.InvalidString, GeneralUtilities.InvalidString);
    }
}

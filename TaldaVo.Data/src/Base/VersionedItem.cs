using System;
using System.Data;
using System.Runtime.Serialization;
using System.Xml;

using TaldaVo.Common;

namespace TaldaVo.Data.Base
{
    /// <summary>
    /// Base class for items that have a version.
    /// </summary>
    [Serializable]
    public class VersionedItem : ItemType
    {
        #region Fields

        /// <summary>
        /// Set by VersionContainer.AddVersion to the id of the item that holds this version, and
        /// invalid until then.
        /// </summary>
        private Int32 m_containerId;

        private Int32 m_versionNumber;
        
        #endregion
        
        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public VersionedItem()
            : this(GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString, GeneralUtilities.InvalidString, GeneralUtilities.InvalidInt)
        {}

        /// <summary>
        /// Initialize the class.
        /// </summary>
        /// <param name="databaseId"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="versionNumber"></param>
        public VersionedItem(
            Int32 databaseId, String name, String description, Int32 versionNumber)
            : base(databaseId, name, description)
        {
            // The version number is fixed at construction and can only be changed by
            // deserialization or ReadXml.
            this.m_versionNumber = versionNumber;
            // The copy constructor also leaves the container id invalid, so a copy has to be added
            // to a container again.
            this.m_containerId = GeneralUtilities.InvalidInt;
        }

        /// <summary>
        /// Initialize the class.
        /// </summary>
        /// <param name="itemType"></param>
        /// <param name="versionNumber"></param>
        public VersionedItem(ItemType itemType, Int32 versionNumber)
            : this(itemType.ItemId, itemType.Name, itemType.Description, versionNumber)
        {}

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="versionedItem"></param>
        public VersionedItem(VersionedItem versionedItem)
            : this(versionedItem.ItemId, versionedItem.Name, versionedItem.Description, versionedItem.VersionNumber)
        {}

        /// <summary>
        /// Serialization constructor.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected VersionedItem(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // These keys must match the ones written in GetObjectData. This layer writes no
            // version key of its own.
            m_versionNumber = info.GetInt32("VersionNumber");
            m_containerId = info.GetInt32("ContainingItemId");
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get or set the containing item id.
        /// </summary>
        public Int32 ContainerId
        {
            get { return this.m_containerId; }
            set { this.m_containerId = value; }
        }

        /// <summary>
        /// Get the version numer.
        /// </summary>
        public Int32 VersionNumber
        {
            get { return this.m_versionNumber; }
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
            info.AddValue("VersionNumber", m_versionNumber);
            info.AddValue("ContainingItemId", m_containerId);

            //Send base class information
            base.GetObjectData(info, context);
        }

        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// Read info from xml reader.
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlReader reader)
        {
            //Read opening element
            if (reader.Name == "VersionedItem")
            {
                // The wrapper element is optional; the fields are read the same way whether or not
                // it is present.
                reader.ReadStartElement();
            }

            //Read version number.
            String stringValue = reader.ReadElementString("VersionNumber");

            // On a parse failure TryParse sets the field to 0 instead of the invalid int, and the
            // problem is only logged.
            Boolean parseOkay = Int32.TryParse(stringValue, out this.m_versionNumber);

            if (!parseOkay)
            {
                CreateLogEntry(ErrorSeverity.Nuisance, @"ReadXml", @"The VersionedItem versionNumber is invalid", @"The VersionedItem versionNumber is invalid");
            }

            //Read containing item id.
            stringValue = reader.ReadElementString("ContainingItemId");

            // On a parse failure the container id becomes 0; the problem is logged and reading
            // carries on.
            parseOkay = Int32.TryParse(stringValue, out this.m_containerId);

            if (!parseOkay)
            {
                CreateLogEntry(ErrorSeverity.Nuisance, @"ReadXml", @"The VersionedItem ContainingItemId is invalid", @"The VersionedItem ContainingItemId is invalid");
            }
            
            // The base fields are read after these two elements, the same order WriteXml uses,
            // because elements are read in sequence.
            base.ReadXml(reader);

            //Read closing element
            if (reader.Name == "VersionedItem")
            {
                reader.ReadEndElement();
            }            
        }

        /// <summary>
        /// Write info to xml writer.
        /// </summary>
        /// <param name="writer"></param>
        public override void WriteXml(XmlWriter writer)
        {
            // The element order written here must match the order ReadXml expects.
            writer.WriteElementString("VersionNumber", this.m_versionNumber.ToString());
            writer.WriteElementString("ContainingItemId", this.m_containerId.ToString());
                        
            base.WriteXml(writer);
        }

        #endregion 
    }
}

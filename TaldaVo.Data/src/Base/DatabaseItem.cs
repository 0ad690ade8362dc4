using System;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using TaldaVo.Common;
using TaldaVo.Data.Properties;

namespace TaldaVo.Data.Base
{
    /// <summary>
    /// Serialized data carries a version number at each level of the hierarchy, and each subclass
    /// adds its own fields before calling the base.
    /// </summary>
    [Serializable]
    public abstract class DatabaseItem
        : LoggingClassBase, ISerializable, IValidation, IXmlSerializable
    {
        private const int VERSION = 1;

        protected DatabaseItem()
            : this(TaldaVo.Common.GeneralUtilities.InvalidInt) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseItem"/> class.
        /// </summary>
        /// <param name="id">The id used to retrieve this object from the database.</param>
        protected DatabaseItem(int id)
            :
          base(LoggingLibrary.Data, "DatabaseItem")
        {
            // InvalidInt marks an item that has no database id yet; validation reports it as a
            // warning.
            m_itemId = id;
        }

        /// <summary>
        /// Used for deserialization.
        /// </summary>
        /// <param name="info">The serialization information used to serialize this object.</param>
        /// <param name="context">The serialization context.</param>
        protected DatabaseItem(SerializationInfo info, StreamingContext context)
            :
                base(LoggingLibrary.Data, "DatabaseItem")
        {
            // The version is read but not acted on; the field layout is the same for every
            // version.
            int version = info.GetInt32("DatabaseItemVersion");

            m_itemId = info.GetInt32("ItemId");
        }

        /// <summary>
        /// Gets or sets the item's id used as the primary key in the database.
        /// </summary>
        public int ItemId
        {
            get
            {
                return m_itemId;
            }
            set
            {
                m_itemId = value;
            }
        }

        /// <summary>
        /// Gets the key for this object.  Typically this is the primary key in the database.
        /// </summary>
        public virtual string Key
        {
            get
            {
                return m_itemId.ToString();
            }
        }

        /// <summary>
        /// The key names here must match the ones the deserializing constructor reads.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("DatabaseItemVersion", DatabaseItem.VERSION);

            info.AddValue("ItemId", m_itemId);

            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Validates the object indicating whether or not it is valid.
        /// </summary>
        /// <returns>A <see cref="ValidationResult"/> describing any validation errors.</returns>
        public ValidationResult Validate()
        {
            return ValidateInternal();
        }

        /// <summary>
        /// Returns the schema.
        /// </summary>
        /// <returns>The schema assocaited with the object.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public virtual void ReadXml(XmlReader reader)
        {
            // The wrapper element is read only when the reader stands on it, so a subclass may
            // call this after consuming its own wrapper.
            if (reader.Name == "DatabaseItem")
            {
                reader.ReadStartElement();
            }

            // Elements must appear in the order written: version first, then ItemId.
            string versionString = reader.ReadElementString("DatabaseItemVersion");
            int version;
            bool success = int.TryParse(versionString, out version);
            if (!success)
            {
                CreateLogEntry(ErrorSeverity.Warning, "ReadXml", "The DatabaseItem version is invalid", "The DatabaseItem version is invalid");
            }

            versionString = reader.ReadElementString("ItemId");
            // A failed parse leaves the item id at 0, not InvalidInt, and only logs a warning.
            success = int.TryParse(versionString, out m_itemId);
            if (!success)
            {
                CreateLogEntry(ErrorSeverity.Warning, "ReadXml", "The DatabaseItem ItemId is invalid", "The DatabaseItem ItemId is invalid");
            }

            if (reader.Name == "DatabaseItem")
            {
                reader.ReadEndElement();
            }
        }

        public virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("DatabaseItemVersion", VERSION.ToString());
            writer.WriteElementString("ItemId", m_itemId.ToString());
        }

        /// <summary>
        /// Two items of any subclasses count as equal when their ids match, so all unsaved items
        /// with InvalidInt are equal to each other.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool value = false;

            if (obj != null)
            {
                DatabaseItem databaseItem = obj as DatabaseItem;
                if (databaseItem != null)
                {
                    value = databaseItem.ItemId == m_itemId;
                }
            }
            return value;
        }

        /// <summary>
        /// Hashing the id keeps this consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return m_itemId.GetHashCode();
        }

        public override string ToString()
        {
            return this.Key;
        }

        protected virtual ValidationResult ValidateInternal()
        {
            //create a new validation result that starts out assuming the object is valid
            ValidationResult result = new ValidationResult(ClassName, String.Empty);

            if (m_itemId == GeneralUtilities.InvalidInt)
            {
                ValidationError error = new ValidationError("Id", m_itemId.ToString(), "The database id has not been set")
                {
                    Severity = ErrorSeverity.Warning,
                    DeveloperMessage = "This may cause problems when attempting to access the item from the database",
                    UserMessage = Resources.DataValidationError
                };

                result.AddError(error);
            }

            return result;
        }

        #region Private Data

        private int m_itemId;

        #endregion Private Data
    }
}

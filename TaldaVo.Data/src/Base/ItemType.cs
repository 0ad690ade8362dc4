using System;
using System.Runtime.Serialization;

using TaldaVo.Common;
using TaldaVo.Data.Properties;

namespace TaldaVo.Data.Base
{
    [Serializable]
    public class ItemType
        : DatabaseItem
    {
        private const int VERSION = 1;

        public ItemType()
            :
            this(TaldaVo.Common.GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString, GeneralUtilities.InvalidString) { }

        /// <summary>
        /// Instance constructor used for initializing a Type from the database.
        /// </summary>
        /// <param name="databaseId">The database id that is the primary key.</param>
        /// <param name="name">The name of the type.</param>
        /// <param name="description">A description of the type.</param>
        public ItemType(int databaseId, string name, string description)
            :
          base(databaseId)
        {
            // The class name is set after the base constructor, which used "DatabaseItem".
            ClassName = "ItemType";

            m_name = GeneralUtilities.GetStringValue(name);
            m_description = GeneralUtilities.GetStringValue(description);
        }

        /// <summary>
        /// Copy constructor.  Copies from the <paramref name="itemType"/> into this instance.
        /// </summary>
        /// <param name="itemType">The object to copy.</param>
        public ItemType(ItemType itemType)
            :
            this(itemType.ItemId, itemType.Name, itemType.Description) { }

        /// <summary>
        /// Subclass fields are read before the base ones, in the same order GetObjectData writes
        /// them.
        /// </summary>
        protected ItemType(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            ClassName = "ItemType";

            int version = info.GetInt32("ItemTypeVersion");

            // Strings restored here bypass GetStringValue, so they are stored exactly as
            // serialized.
            m_description = info.GetString("Description");
            m_name = info.GetString("Name");
        }

        /// <summary>
        /// Gets or sets a description for the type.
        /// </summary>
        /// <remarks>A description is optional.</remarks>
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
        /// Gets or sets the maximum length allowed for a description (an SQL verification must be performed if this value is changed).
        /// </summary>
        public static int MaximumDescriptionLength
        {
            get
            {
                return MAX_DESCRIPTION_LENGTH;
            }
            protected set
            {
                // The limit is static, so changing it affects every ItemType and subclass.
                MAX_DESCRIPTION_LENGTH = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum length allowed for a name (an SQL verification must be performed if this value is changed).
        /// </summary>
        public static int MaximumNameLength
        {
            get
            {
                return MAX_NAME_LENGTH;
            }
            protected set
            {
                MAX_NAME_LENGTH = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the type.
        /// </summary>
        /// <remarks>A name is required.</remarks>
        public string Name
        {
            get
            {
                return m_name;
            }
            protected internal set
            {
                m_name = GeneralUtilities.GetStringValue(value);
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ItemTypeVersion", ItemType.VERSION);

            info.AddValue("Description", m_description);
            info.AddValue("Name", m_name);

            base.GetObjectData(info, context);
        }

        /// <summary>
        /// The subclass elements are written before the base elements, and ReadXml must read them
        /// in that same order.
        /// </summary>
        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteElementString("ItemTypeVersion", ItemType.VERSION.ToString());
            writer.WriteElementString("Description", m_description);
            writer.WriteElementString("Name", m_name);

            base.WriteXml(writer);
        }

        public override void ReadXml(System.Xml.XmlReader reader)
        {
            if (reader.Name == "ItemType")
            {
                reader.ReadStartElement();
            }

            string versionString = reader.ReadElementString("ItemTypeVersion");
            int version;
            bool success = int.TryParse(versionString, out version);
            if (!success)
            {
                CreateLogEntry(ErrorSeverity.Warning, "ReadXml", "The ItemType version is invalid", "The ItemType version is invalid");
            }

            // XML values are assigned directly, skipping the normalization the property setters
            // apply.
            m_description = reader.ReadElementString("Description");
            m_name = reader.ReadElementString("Name");

            base.ReadXml(reader);

            if (reader.Name == "ItemType")
            {
                reader.ReadEndElement();
            }
        }

        protected override ValidationResult ValidateInternal()
        {
            ValidationResult result = new ValidationResult(ClassName, "A type that specifies the list of valid values a type can have.");

            // The constructor and setters store blank names as InvalidString, so this catches an
            // unset name.
            if (m_name == GeneralUtilities.InvalidString)
            {
                //special set string value sets the value to Invalid if the value is an empty string.                   
                ValidationError error = new ValidationError("Name", m_name, "The Name is set to the default.")
                {
                    Severity = ErrorSeverity.Warning,
                    DeveloperMessage = "The Name value has not been set."
                };
                error.UserMessage = error.DeveloperMessage;

                result.AddError(error);
            }
            else if (m_name.Length > MAX_NAME_LENGTH)
            {
                ValidationError error = new ValidationError("Name", m_name, "The maximum Name length has been exceeded.")
                {
                    Severity = ErrorSeverity.Warning,
                    DeveloperMessage = string.Format("The Name {0} exceeds the maximum allowable length of {1} characters.", m_name, MAX_NAME_LENGTH)
                };
                error.UserMessage = error.DeveloperMessage;

                result.AddError(error);
            }

            // Descriptions longer than 100 characters by default are rejected.
            if (m_description.Length > MAX_DESCRIPTION_LENGTH)
            {
                ValidationError error = new ValidationError("Description", m_description, "The maximum Description length has been exceeded.")
                {
                    Severity = ErrorSeverity.Warning,
                    DeveloperMessage = string.Format("The description {0} exceeds the maximum allowable length of {1} characters.", m_description, MAX_DESCRIPTION_LENGTH)
                };
                error.UserMessage = error.DeveloperMessage;

                result.AddError(error);
            }

            // Base errors, such as an unset id, are merged in only when the base result is
            // invalid.
            ValidationResult baseResult = base.ValidateInternal();
            if (baseResult.IsInvalid)
            {
                ValidationResult.CombineResults(result, baseResult);
            }

            return result;
        }
        #region Private Data

        /// <summary>
        /// These limits are meant to match the database column sizes.
        /// </summary>
        private static int MAX_DESCRIPTION_LENGTH = 100;
        private static int MAX_NAME_LENGTH = 30;

        private string m_description;

        private string m_name;

        #endregion Private Data
    }
}

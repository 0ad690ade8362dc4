/*
 * Holds an application version as a versioned item with no data of its own beyond the base class.
 * All constructors forward to the base class, and the parameterless one fills every field with the
 * invalid markers from GeneralUtilities. ReadXml accepts input either wrapped in an
 * ApplicationVersion element or bare.
 */
using System;
using System.Xml;
using System.Runtime.Serialization;
using System.Security.Permissions;

using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.General
{
    /// <summary>
    /// This class stores the application version.
    /// </summary>
    [Serializable]
    public class ApplicationVersion : VersionedItem
    {
        #region ConstructorsAndInitializes
        public ApplicationVersion() : this(GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString, GeneralUtilities.InvalidString, GeneralUtilities.InvalidInt)
        { }

        public ApplicationVersion(int databaseId, string name, string description, int versionNumber)
            : base(databaseId, name, description, versionNumber)
        { }

        /// <summary>
        /// Copies the four base values one by one, so a null argument fails on the first member
        /// access.
        /// </summary>
        public ApplicationVersion(ApplicationVersion applicationVersion) : this(applicationVersion.ItemId, applicationVersion.Name, applicationVersion.Description, applicationVersion.VersionNumber)
        { }

        protected ApplicationVersion(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
        #endregion

        #region Methods
        public override void ReadXml(XmlReader reader)
        {
            // The wrapper tags are consumed only when the reader sits on them, so one method reads
            // both wrapped and bare content.
            if (reader.Name == "ApplicationVersion") { reader.ReadStartElement();}
            base.ReadXml(reader);
            if (reader.Name == "ApplicationVersion") { reader.ReadEndElement(); }
        }
        #endregion
    }
}

/*
 * Pairs a name with one UserDVDSettings object for export, and serializes them with custom
 * ISerializable code. GetObjectData stores a version number, the name and the settings under fixed
 * keys. The streaming constructor reads the same keys back, so a key renamed on one side must be
 * renamed on the other.
 */
using System;
using System.Runtime.Serialization;

namespace TaldaVo.ConnectLink.Common.Data
{
    #region Used to export DVDTemplate
    /// <summary>
    /// Used to serialize exported DVDTemplates
    /// </summary>
    [Serializable]
    public class DVDTemplates : ISerializable
    {
        public DVDTemplates(string name, UserDVDSettings template)
        {
            this.Name = name;
            this.Templates = template;
        }

        private string m_name;
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        private UserDVDSettings m_templates;
        public UserDVDSettings Templates
        {
            get { return m_templates; }
            set { m_templates = value; }
        }

        #region ISerializable Implementation
        /// <summary>
        /// The formatter calls this during deserialization; a stream lacking any of the three keys
        /// makes the SerializationInfo getters throw.
        /// </summary>
        public DVDTemplates(SerializationInfo info, StreamingContext ctxt)
        {
            int version = info.GetInt32("DVDTemplatesVersion");
            this.m_name = (string)info.GetValue("DVDTemplateName", typeof(string));
            this.m_templates = (UserDVDSettings)info.GetValue("DVDTemplate", typeof(UserDVDSettings));
        }

        private const int VERSION = 101;
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("DVDTemplatesVersion", VERSION);
            info.AddValue("DVDTemplateName", m_name);
            info.AddValue("DVDTemplate", m_templates);
        }
        #endregion
    }
    #endregion
}

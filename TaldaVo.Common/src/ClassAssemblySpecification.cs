/*
 * Describes a class inside an assembly by its assembly name, class name, a free-form data string
 * and a key. The key alone decides ToString, Equals and GetHashCode. The other constructors chain
 * to the four-argument constructor. It derives the key as "assembly:class" when given DefaultKey,
 * and logs through the LoggingClassBase base before throwing on a null or empty key. Instances
 * round-trip through binary serialization (GetObjectData and the protected constructor) and
 * through XML (WriteXml and ReadXml), and both forms carry a version number alongside the four
 * fields. AssemblyExists looks for the named DLL beside the calling assembly.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Globalization;

namespace TaldaVo.Common
{
    /// <summary>
    /// This class describes an assembly and class inside that assembly
    /// </summary>
    [Serializable]
    public class ClassAssemblySpecification : LoggingClassBase, ISerializable, IXmlSerializable, IValidation
    {
        #region Internal Fields

        /// <summary>
        /// Written as the version entry by both GetObjectData and WriteXml.
        /// </summary>
        private const int VERSION = 1;

        private string m_assemblyName;
        private string m_className;
        private string m_data;
        /// <summary>
        /// Identity of the spec, because Equals, GetHashCode and ToString use only this value. It
        /// has no setter, so outside the constructors it changes only through ReadXml.
        /// </summary>
        private string m_key;

        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public ClassAssemblySpecification()
            : this(GeneralUtilities.InvalidString, GeneralUtilities.InvalidString, GeneralUtilities.InvalidString, GeneralUtilities.DefaultKey)
        {
        }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="assemblyName">name of assembly</param>
        /// <param name="className">name of class in assembly</param>
        /// <param name="data">class's data</param>
        public ClassAssemblySpecification(string assemblyName, string className, string data)
            : this(assemblyName, className, data, GeneralUtilities.DefaultKey)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="assemblyName">name of assembly</param>
        /// <param name="className">name of class in assembly</param>
        /// <param name="data">class's data</param>
        /// <param name="key">class's unique key</param>
        public ClassAssemblySpecification(string assemblyName, string className, string data, string key)
            : base(LoggingLibrary.Common, "ClassAssemblySpecification")
        {
            // Null and empty keys are rejected. DefaultKey asks for the key to be derived from the
            // names; it is not kept as a key itself.
            if (!String.IsNullOrEmpty(key))
            {
                m_assemblyName = GeneralUtilities.GetStringValue(assemblyName);
                m_className = GeneralUtilities.GetStringValue(className);
                m_data = GeneralUtilities.GetStringValue(data);

                // Example: assemblyName "Plugins", className "Plugins.Reader" and DefaultKey give
                // the key "Plugins:Plugins.Reader". If either name equals InvalidString after
                // GetStringValue, the key becomes InvalidString instead.
                if (key == GeneralUtilities.DefaultKey)
                {
                    // now check against invalid strings
                    if (m_assemblyName == GeneralUtilities.InvalidString || m_className == GeneralUtilities.InvalidString)
                    {
                        m_key = GeneralUtilities.InvalidString;
                    }
                    else
                    {
                        m_key = m_assemblyName + ":" + m_className;
                    }
                }
                else
                {
                    // An explicit key is kept as given, so two specs naming different classes
                    // still compare equal if they share it.
                    m_key = key;
                }
            }
            else
            {
                var ex = new ArgumentNullException("key", "key cannot be null or blank");
                // The log entry is written before the throw, so the failure is recorded even if
                // the caller swallows the exception.
                CreateLogEntry(ErrorSeverity.Error, "Constructor",
                    "Attempted to create a ClassAssemblySpecification object with a null key",
                    string.Empty);
                throw ex;
            }
        }

        /// <summary>
        /// Deserialization Constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected ClassAssemblySpecification(SerializationInfo info, StreamingContext context)
            : base(LoggingLibrary.Common, "ClassAssemblySpecification")
        {
            // A null info leaves every string field null rather than throwing.
            if (info != null)
            {
                // These entry names must match the ones GetObjectData writes.
                int version = info.GetInt32("ClassAssemblyVersion");

                m_assemblyName = info.GetString("AssemblyName");
                m_className = info.GetString("ClassName");
                m_data = info.GetString("Data");
                m_key = info.GetString("Key");
            }
        }

        #endregion
        
        #region ISerializable Methods

        /// <summary>
        /// Serialization function
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These entry names are the contract with the deserialization constructor, and
            // renaming one stops serialized data from being read back.
            if (info != null)
            {
                info.AddValue("ClassAssemblyVersion", VERSION);
                info.AddValue("AssemblyName", m_assemblyName);
                info.AddValue("ClassName", m_className);
                info.AddValue("Data", m_data);
                info.AddValue("Key",m_key);
            }
        }
        #endregion

        /// <summary>
        /// Validate function
        /// </summary>
        /// <returns></returns>
        public ValidationResult Validate()
        {
            return new ValidationResult("ClassAssemblySpecification", GeneralUtilities.InvalidString);
        }

        #region IXmlSerializable Methods
        /// <summary>
        /// GetSchema Function
        /// </summary>
        /// <returns></returns>
        public XmlSchema GetSchema()
        {
            // Returning null is the usual value for IXmlSerializable implementations, and no
            // schema is supplied.
            return null;
        }

        /// <summary>
        /// ReadXml Function
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader)
        {
            // Consumes the wrapping element that XmlSerializer writes around this object, since
            // WriteXml writes only the inner elements. The elements are then read in the same
            // order WriteXml emits them, and ReadEndElement closes the wrapper.
            reader.ReadStartElement(); //should be the contents of this element
            int classAssemblyVersion;
            var versionString = GeneralUtilities.GetXmlElementString(reader, "ClassAssemblyVersion");
            int.TryParse(versionString, out classAssemblyVersion);
            // Unlike the constructor path, the key is taken from the XML as stored, with no
            // derivation from the names.
            m_key = GeneralUtilities.GetXmlElementString(reader, "Key");
            m_assemblyName = GeneralUtilities.GetXmlElementString(reader, "AssemblyName");
            m_className = GeneralUtilities.GetXmlElementString(reader, "ClassName");
            m_data = GeneralUtilities.GetXmlElementString(reader, "Data");
            reader.ReadEndElement();
        }

        /// <summary>
        /// Write Xml Function
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer != null)
            {
                // Invariant culture keeps the version text the same whatever the current culture.
                writer.WriteElementString("ClassAssemblyVersion", VERSION.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("Key", m_key);
                writer.WriteElementString("AssemblyName", m_assemblyName);
                writer.WriteElementString("ClassName", m_className);
                writer.WriteElementString("Data", m_data);            
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Assembly File Name (without the extension)
        /// </summary>
        public string AssemblyName
        {
            get
            {
                return m_assemblyName;
            }
        }

        /// <summary>
        /// Class Name (includes namespaces)
        /// </summary>
        public string AssemblyClassName
        {
            get
            {
                return m_className;
            }
        }

        /// <summary>
        /// Data
        /// </summary>
        public string Data
        {
            get
            {
                return m_data;
            }
            set
            {
                // Null or empty becomes InvalidString, so Data never holds null after being set
                // through this property.
                if (String.IsNullOrEmpty(value))
                {
                    m_data = GeneralUtilities.InvalidString;
                }
                else
                {
                    m_data = value;
                }
            }
        }

        /// <summary>
        /// Key
        /// </summary>
        public string Key
        {
            get
            {
                return m_key;
            }
        }

        /// <summary>
        /// Empty Property
        /// </summary>
        public static ClassAssemblySpecification Empty
        {
            get
            {
                // Each access builds a new instance, so changing Data on one Empty object does not
                // affect another.
                return new ClassAssemblySpecification(GeneralUtilities.InvalidString, GeneralUtilities.InvalidString, GeneralUtilities.InvalidString,
                                                      GeneralUtilities.InvalidString);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Checks if the assembly exists
        /// </summary>
        /// <returns>True if the assembly is found</returns>
        public bool AssemblyExists()
        {
            // Looks beside the assembly that called this method, not beside this library. Example:
            // a caller loaded from a folder bin with AssemblyName "Plugins" checks for
            // bin\Plugins.dll. The name is stored without an extension, so ".dll" is appended
            // here.
            var path = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location) + "\\" + m_assemblyName + ".dll";

            return File.Exists(path);
        }

        /// <summary>
        /// Check if Assembly and Class names are set
        /// </summary>
        /// <returns>true/false</returns>
        public bool ClassAndAssemblyNamesAreSet()
        {
            // Compares both names to InvalidString only. Any other text counts as set, even if no
            // such assembly exists.
            return (m_assemblyName != GeneralUtilities.InvalidString && m_className != GeneralUtilities.InvalidString);
        }

        /// <summary>
        /// Make a deep copy of a class assembly specification
        /// </summary>
        /// <param name="spec"></param>
        /// <returns></returns>
        public static ClassAssemblySpecification Copy(ClassAssemblySpecification spec)
        {
            return GeneralUtilities.GetCopy(spec);
        }

        public override string ToString()
        {
            return Key;
        }

        public override bool Equals(object obj)
        {
            var equal = false;
            if (obj != null)
            {
                var other = obj as ClassAssemblySpecification;
                if (other != null)
                {
                    // Only Key is compared, so AssemblyName, ClassName and Data may differ. Null
                    // or any object that is not a ClassAssemblySpecification gives false.
                    equal = (other.Key == this.Key);
                }
            }

            return equal;
        }

        public override int GetHashCode()
        {
            // Hashes the same value Equals compares, so equal specs get equal hash codes in
            // dictionaries and sets.
            return Key.GetHashCode();
        }
        #endregion
    }
}

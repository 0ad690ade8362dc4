/*
 * Shared helpers for the TaldaVo code: a static utility class that checks arguments and paths,
 * converts units, times and text values, copies and serializes objects with binary formatting,
 * reads simple XML elements, picks a MAC address, writes files and builds folders under the
 * machine-wide application data folder, alongside static distance and time converters and small
 * exception and event argument types. Failures inside GeneralUtilities are logged before they are
 * thrown. Most go through a lazily created ClassLogger for this class. The Verify methods instead
 * use the shared logger, tagged with the caller's class and method read from the stack. Localized
 * text comes from one ResourceManager built in the static constructor, tried first for the culture
 * current at that moment and then for en-US. Both converters dispatch twice: first on the source
 * unit, then on the target unit.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Resources;
using System.Globalization;
using System.Reflection;
using System.IO;
using System.IO.Ports;
using System.Runtime.Serialization;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Xml;
using System.Drawing;
using System.Drawing.Imaging;
using TaldaVo.Common.Interfaces;
namespace TaldaVo.Common
{
    /// <summary>
    /// Every member is static. The static constructor fills the read-only fields before first use,
    /// so the resource manager and both cultures stay fixed for the life of the process.
    /// </summary>
    public static class GeneralUtilities
    {
        #region Constants
        /// <summary>
        /// Resource key for the generic programming-error text, which is logged as the user message
        /// when an argument check here fails.
        /// </summary>
        private const string c_programmingErrorKey = "ProgrammingError";
        #endregion

        #region Class Variables
        /// <summary>
        /// The Unix epoch with an unspecified kind. Both time stamp methods count whole seconds
        /// from it.
        /// </summary>
        private static readonly DateTime s_BaseTime;
        private static readonly CultureInfo s_debugCulture;
        private static readonly ResourceManager s_resourceManager;
        /// <summary>
        /// Captured once when the type initializes, so later changes to CultureInfo.CurrentCulture
        /// do not change which culture GetLocalizedString tries first.
        /// </summary>
        private static readonly CultureInfo s_runningCulture;
        /// <summary>
        /// Stays null until the first call to the private CreateLogEntry, which creates it.
        /// </summary>
        private static ClassLogger s_classLogger;
        /// <summary>
        /// Starts as User. The property below reads and replaces this single process-wide value for
        /// every caller.
        /// </summary>
        private static ErrorMessageDisplayMode s_errorDisplayMode = ErrorMessageDisplayMode.User;
        #endregion

        #region Constructors
        static GeneralUtilities()
        {
            s_BaseTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            s_debugCulture = new CultureInfo("en-US");
            s_runningCulture = CultureInfo.CurrentCulture;
            // Resources are looked up in this assembly under the given base name.
            s_resourceManager = new ResourceManager("TaldaVo.Common.TaldaVoCommonResources", Assembly.GetExecutingAssembly());
        }
        #endregion
        #region Class Properties

        public static CultureInfo DebugCulture
        {
            get { return s_debugCulture; }
        }

        public static string DefaultKey
        {
            // Reads the application settings value on every access; nothing is cached here.
            get { return TaldaVo.Common.Properties.Settings.Default.DefaultKey; }
        }
        public static ErrorMessageDisplayMode ErrorMessageDisplayMode
        {
            get { return s_errorDisplayMode; }
            set { s_errorDisplayMode = value; }
        }

        /// <summary>
        /// The Invalid properties return fixed sentinel values that callers compare against.
        /// Numbers and dates use the type's minimum value, the MAC address uses a string of zero
        /// pairs, and text uses "Unknown".
        /// </summary>
        public static DateTime InvalidDate
        {
            get { return DateTime.MinValue; }
        }

        public static float InvalidFloat
        {
            get { return float.MinValue; }
        }

        /// <summary>
        /// Positive infinity, not a sentinel: it compares greater than every finite float.
        /// </summary>
        public static float FloatPointInfinity
        {
            get { return float.PositiveInfinity; }
        }

        public static int InvalidInt
        {
            get { return Int32.MinValue; }
        }

        public static string InvalidMacAddress
        {
            get { return "00-00-00-00-00-00"; }
        }

        public static short InvalidShort
        {
            get { return short.MinValue; }
        }

        public static string InvalidString
        {
            get { return "Unknown"; }
        }
        /// <summary>
        /// Exposes the same key as c_programmingErrorKey, so other code can look up the same
        /// resource text.
        /// </summary>
        public static string ProgrammingErrorMessageKey
        {
            get { return GeneralUtilities.c_programmingErrorKey; }
        }
        public static string ErrorReturnParameter
        {
            get { return "GeneralUtilities_ErrorReturnParamter"; }
        }
        public static string SharedDataDirectory
        {
            get
            {
                // Every read checks for the folder and creates it when it is missing. The path
                // returned is therefore the common application data folder plus a TaldaVo
                // subfolder, already on disk unless creation throws.
                string path = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                path = Path.Combine(path, "TaldaVo");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }
        #endregion

        #region Class Methods

        /// <summary>
        /// Throws a local exception if the specified directory path does not exist.
        /// </summary>
        /// <param name="directoryPath">The directory path to check.</param>
        /// <exception cref="ArgumentNullException">If the specified path is null or empty.</exception>
        /// <exception cref="DirectoryNotFoundException">If the specified path does not exist.</exception>
        public static void CheckDirectoryPath(string directoryPath)
        {
            string message;
            // Null and empty share one test, so both raise ArgumentNullException rather than
            // ArgumentException.
            if (string.IsNullOrEmpty(directoryPath))
            {
                message = "directoryPath cannot be null or empty";
                ArgumentNullException ex = new ArgumentNullException("directoryPath", message);
                throw ex;
            }
            // A path naming an existing file also fails here, because Directory.Exists is false
            // for files.
            if (!Directory.Exists(directoryPath))
            {
                message = string.Format("The directory {0} was not found.", directoryPath);
                DirectoryNotFoundException ex = new DirectoryNotFoundException(message);
                throw ex;
            }
        }

        /// <summary>
        /// Throws a local exception if the specified file path does not exist.
        /// </summary>
        /// <param name="filePath">The file path to check.</param>
        /// <exception cref="ArgumentNullException">If the specified path is null or empty.</exception>
        /// <exception cref="FileNotFoundException">If the specified path does not exist.</exception>
        public static void CheckFilePath(string filePath)
        {
            string message;
            if (string.IsNullOrEmpty(filePath))
            {
                message = "Filepath cannot be null or empty";
                ArgumentNullException ex = new ArgumentNullException("filePath", message);
                throw ex;
            }
            // File.Exists is false for a directory, so passing a folder path raises
            // FileNotFoundException.
            if (!File.Exists(filePath))
            {
                message = string.Format("The file {0} was not found.", filePath);
                FileNotFoundException ex = new FileNotFoundException(message, filePath);
                throw ex;
            }
        }

        /// <summary>
        /// Widens to long before multiplying so large intervals do not overflow int. For example,
        /// 1000 hours gives 1000 * 3,600,000 = 3,600,000,000, which is above Int32.MaxValue.
        /// </summary>
        public static long ConvertTimeUnitsToMilliseconds(int timeInterval, TimeUnits timeIntervalUnits)
        {
            // TimeUnits.Unknown, or any unit without a case below, keeps this initial 0 instead of
            // throwing.
            long timeMilliSeconds = 0;
            switch (timeIntervalUnits)
            {
                case TimeUnits.Milliseconds:
                    timeMilliSeconds = timeInterval;
                    break;
                case TimeUnits.Seconds:
                    timeMilliSeconds = (long)timeInterval * 1000;
                    break;
                case TimeUnits.Minutes:
                    timeMilliSeconds = (long)timeInterval * 60 * 1000;
                    break;
                case TimeUnits.Hours:
                    timeMilliSeconds = (long)timeInterval * 60 * 60 * 1000;
                    break;
            }
            return timeMilliSeconds;
        }

        /// <summary>
        /// Matches the exact, case-sensitive member names. Anything else, including null or
        /// "seconds", gives TimeUnits.Unknown rather than an exception.
        /// </summary>
        public static TimeUnits GetTimeUnit(string unitString)
        {
            switch (unitString)
            {
                case "Seconds":
                    return TimeUnits.Seconds;
                case "Minutes":
                    return TimeUnits.Minutes;
                case "Hours":
                    return TimeUnits.Hours;
                 case "Milliseconds":
                    return TimeUnits.Milliseconds;
            }
            return TimeUnits.Unknown;
        }

        /// <summary>
        /// Same exact, case-sensitive matching as GetTimeUnit. Unmatched text gives
        /// DistanceUnits.Unknown, which DistanceConverter rejects with an exception.
        /// </summary>
        public static DistanceUnits GetDistanceUnit(string unitString)
        {
            switch (unitString)
            {
                case "Feet":
                    return DistanceUnits.Feet;
                case "Inches":
                    return DistanceUnits.Inches;
                case "Meters":
                    return DistanceUnits.Meters;
                case "Millimeters":
                    return DistanceUnits.Millimeters;
            }
            return DistanceUnits.Unknown;
        }

        public static LoggedMessageInfo CreateLoggedMessageInfo(LoggingLibrary libraryTrace)
        {
            // Frame 0 is this method, so frame 1 is the method that called it. Its reflected type
            // name and method name tag the returned record.
            MethodBase method = new StackTrace().GetFrame(1).GetMethod();
            string className = method.ReflectedType.Name;
            string methodName = method.Name;
            return new LoggedMessageInfo(libraryTrace, className, methodName);
        }

        /// <summary>
        /// Null input returns null instead of throwing. Otherwise the bytes must hold one
        /// binary-formatted object graph, and the caller casts the returned object.
        /// </summary>
        public static object DeserializeObjectFromByteArray(byte[] bytes)
        {
            object obj = null;
            if(bytes != null)
            {
                MemoryStream ms = new MemoryStream(bytes);
                // The using block closes the stream even when Deserialize throws.
                using (ms)
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    obj = bf.Deserialize(ms);
                }
            }
            return obj;
        }

        /// <summary>
        /// Only the two GlobalInt constants are accepted, so there is no default result. Any other
        /// value is logged as an error with the localized programming-error text and then thrown as
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static bool GetBoolFromGlobalInt(int globalInt)
        {
            bool val;
            switch (globalInt)
            {
                case GlobalInt.False:
                    val = false;
                    break;
                case GlobalInt.True:
                    val = true;
                    break;
                default:
                    string message = string.Format("Unrecognized global int {0}.  Recognized values are Globals.TRUE or Globals.FALSE", globalInt);
                    ArgumentOutOfRangeException ex = new ArgumentOutOfRangeException("globalInt", globalInt, message);
                    // The log entry is written before the throw, so the failure is recorded even
                    // if a caller catches and ignores the exception.
                    CreateLogEntry(ErrorSeverity.Error, "GetBoolFromGlobalInt", message, GetLocalizedString(GeneralUtilities.c_programmingErrorKey));
                    throw ex;
            }
            return val;
        }

        public static string GetLocalizedProgrammingError()
        {
            return GetLocalizedString(c_programmingErrorKey);
        }

        /// <summary>
        /// Tries the culture captured at startup first. On any of the four caught exception types
        /// it logs at Debugging severity and retries in en-US through GetDebugCultureString. A key
        /// that is simply absent does not throw: ResourceManager.GetString returns null, and that
        /// null is passed back to the caller.
        /// </summary>
        public static string GetLocalizedString(string key)
        {
            string value;
            try
            {
                value = s_resourceManager.GetString(key, s_runningCulture);
            }
            catch (InvalidOperationException ex)
            {
                string message = string.Format("InvalidOperationException when getting localized string {0} for culture {1}.  Message = {2}.", key, s_runningCulture.Name, ex.Message);
                // The user message is left empty, so only the developer message carries the
                // details.
                CreateLogEntry(ErrorSeverity.Debugging, "GetLocalizedString", message, string.Empty);
                // Any exception from this fallback is turned into "Unknown" inside
                // GetDebugCultureString, so these catch blocks never rethrow.
                value = GetDebugCultureString(key);
            }
            catch (MissingManifestResourceException ex)
            {
                string message = string.Format("MissingManifestResourceException when getting localized string {0} for culture {1}.  Message = {2}.", key, s_runningCulture.Name, ex.Message);
                CreateLogEntry(ErrorSeverity.Debugging, "GetLocalizedString", message, string.Empty);
                value = GetDebugCultureString(key);
            }
            catch (FileLoadException ex)
            {
                string message = string.Format("FileLoadException when getting localized string {0} for culture {1}.  Message = {2}.", key, s_runningCulture.Name, ex.Message);
                CreateLogEntry(ErrorSeverity.Debugging, "GetLocalizedString", message, string.Empty);
                value = GetDebugCultureString(key);
            }
            catch (SerializationException ex)
            {
                string message = string.Format("SerializationException when getting localized string {0} for culture {1}.  Message = {2}.", key, s_runningCulture.Name, ex.Message);
                CreateLogEntry(ErrorSeverity.Debugging, "GetLocalizedString", message, string.Empty);
                value = GetDebugCultureString(key);
            }
            return value;
        }

        public static string GetCallingClassName()
        {
            // Frame 1 is the immediate caller. If this is called through another helper, that
            // helper's class is reported instead of the original caller's.
            return new StackTrace().GetFrame(1).GetMethod().ReflectedType.Name;
        }

        public static void GetCallingClassAndMethodNames(out string className, out string methodName)
        {
            // Builds a single StackTrace for both output values, so the two names always come from
            // the same frame.
            MethodBase method = new StackTrace().GetFrame(1).GetMethod();
            className = method.ReflectedType.Name;
            methodName = method.Name;
        }

        public static string GetCallingMethodName()
        {
            return new StackTrace().GetFrame(1).GetMethod().Name;
        }

        /// <summary>
        /// Makes a deep copy by serializing the whole object graph into memory and reading it back.
        /// Every object reachable from the argument must therefore be serializable. The constraint
        /// limits T to reference types that implement ISerializable.
        /// </summary>
        public static T GetCopy<T>(T objectToCopy) where T : class, ISerializable
        {
            T copy;
            if (objectToCopy != null)
            {
                Stream stream = null;
                try
                {
                    stream = new MemoryStream();
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(stream, objectToCopy);
                    // Serialize leaves the stream position at the end. Without rewinding,
                    // Deserialize would start reading at the end and find no data.
                    stream.Seek(0, SeekOrigin.Begin);
                    copy = (T)bf.Deserialize(stream);
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
            }
            else
            {
                // A null argument is logged with the programming-error text and then thrown. No
                // copy of null is ever returned.
                string message = "GetCopy called with a null object to copy.";
                ArgumentNullException ex = new ArgumentNullException("objectToCopy", message);
                CreateLogEntry(ErrorSeverity.Error, "GetCopy", message, GetLocalizedString(c_programmingErrorKey));
                throw ex;
            }
            return copy;
        }

        /// <summary>
        /// Chooses one interface whose status is Up, in this order of preference. First, the
        /// earliest one whose type name contains "Ethernet" (Ethernet, FastEthernetT and
        /// GigabitEthernet all qualify); the scan stops there. Next, a Wireless80211 interface.
        /// Otherwise, whichever kept interface the dictionary enumerates first. If no interface is
        /// Up, the result stays InvalidMacAddress.
        /// </summary>
        public static string GetComputerMacAddress()
        {
            string macAddress = GeneralUtilities.InvalidMacAddress;
            NetworkInterface network = null;
            // Keyed by interface type, so each type keeps only its first Up interface. The
            // ContainsKey test keeps Add from throwing on a second adapter of the same type.
            Dictionary<NetworkInterfaceType, NetworkInterface> operationalNetworks = new Dictionary<NetworkInterfaceType, NetworkInterface>();
            try
            {
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface nic in interfaces)
                {
                    if (nic.OperationalStatus == OperationalStatus.Up &&
                        !operationalNetworks.ContainsKey(nic.NetworkInterfaceType))
                    {
                        operationalNetworks.Add(nic.NetworkInterfaceType, nic);
                        // The test is on the enum name text, so every Ethernet variant ends the
                        // search at once, even if an earlier-listed interface of another type was
                        // already kept.
                        if (nic.NetworkInterfaceType.ToString().Contains("Ethernet"))
                        {
                            network = nic;
                            break;
                        }
                    }
                }
                // Reached only when no Ethernet-type interface is Up. Wireless is preferred over
                // any other kept type.
                if (network == null)
                {
                    if (operationalNetworks.ContainsKey(NetworkInterfaceType.Wireless80211))
                    {
                        network = operationalNetworks[NetworkInterfaceType.Wireless80211];
                    }
                    else
                    {
                        foreach (KeyValuePair<NetworkInterfaceType, NetworkInterface> active in operationalNetworks)
                        {
                            network = active.Value;
                            break;
                        }
                    }
                }
                if (network != null)
                {
                    PhysicalAddress physicalAddress = network.GetPhysicalAddress();
                    byte[] addressBytes = physicalAddress.GetAddressBytes();
                    string resultMac = string.Empty;
                    // Each byte becomes two uppercase hex digits, with a dash between bytes but
                    // not after the last one. For example, bytes 0x0A, 0x1B, 0xFF give "0A-1B-FF".
                    // An interface with no address bytes yields an empty string, not
                    // InvalidMacAddress.
                    for (int i = 0; i < addressBytes.Length; i++)
                    {
                        resultMac = resultMac + addressBytes[i].ToString("X2");
                        if (i != addressBytes.Length - 1)
                        {
                            resultMac = resultMac + "-";
                        }
                    }
                    macAddress = resultMac;
                }
            }
            catch (Exception ex)
            {
                // The same text is logged as both developer and user message. The bare throw then
                // rethrows the original exception with its stack trace intact.
                string message = "An exception occurred when trying to retrieve the computer mac address.  Message = " + ex.Message;
                CreateLogEntry(ErrorSeverity.Error, "GetComputerMacAddress", message, message);
                throw;
            }
            return macAddress;
        }

        public static string[] GetSerialPortNames()
        {
            // Returns the names the serial port API reports for this machine, in whatever order it
            // gives them.
            return SerialPort.GetPortNames();
        }

        /// <summary>
        /// Extension method: null or empty text becomes "Unknown" so callers can display the result
        /// directly. Whitespace-only text is returned unchanged.
        /// </summary>
        public static string GetStringValue(this string value)
        {
            string retValue;
            if (string.IsNullOrEmpty(value))
            {
                retValue = GeneralUtilities.InvalidString;
            }
            else
            {
                retValue = value;
            }
            return retValue;
        }

        /// <summary>
        /// Consumes the named element only when the reader is on it; IsStartElement first moves
        /// past whitespace, comments and processing instructions. A missing element returns an
        /// empty string and leaves the reader on the other node, so callers can probe optional
        /// elements in order.
        /// </summary>
        public static string GetXmlElementString(XmlReader reader, string elementName)
        {
            string value = string.Empty;

            if (reader.IsStartElement(elementName))
            {
                // A self-closing element has no end tag, so it is skipped with a single Read and
                // returns an empty string.
                if (!reader.IsEmptyElement)
                {
                    // The element must hold text only. ReadString stops at the first child
                    // element, and ReadEndElement then throws because the end tag is not next.
                    reader.ReadStartElement(elementName);
                    value = reader.ReadString();
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Read();
                }
            }
            return value;
        }

        public static bool IsValidEnumValue(Enum value)
        {
            // Enum.IsDefined requires an exactly declared member. A cast such as (TimeUnits)99 is
            // invalid, and so is a combination of flag values unless that combination is itself
            // declared.
            return Enum.IsDefined(value.GetType(), value);
        }

        public static bool IsValidMacAddress(string macAddress)
        {
            // Accepts exactly six two-digit hex pairs joined by dashes, in either letter case,
            // which is the form GetComputerMacAddress produces for a six-byte address.
            // InvalidMacAddress also matches, so callers must compare against it separately.
            return ((!string.IsNullOrEmpty(macAddress)) &&
                    Regex.IsMatch(macAddress, "^([0-9a-fA-F]{2}-){5}[0-9a-fA-F]{2}$"));
        }

        /// <summary>
        /// Both overloads have the same body. An argument typed as ISerializable binds to this one
        /// and anything else to the object overload. ToArray copies the whole stream, whatever its
        /// position.
        /// </summary>
        public static byte[] SerializeObjectToByteArray(ISerializable objectToSerialize)
        {
            byte[] bytes;
            MemoryStream ms = new MemoryStream();
            using (ms)
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, objectToSerialize);
                bytes = ms.ToArray();
            }
            return bytes;
        }
        public static byte[] SerializeObjectToByteArray(object objectToSerialize)
        {
            byte[] bytes;
            MemoryStream ms = new MemoryStream();
            using (ms)
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, objectToSerialize);
                bytes = ms.ToArray();
            }
            return bytes;
        }

        /// <summary>
        /// Always throws; it never returns normally, so callers can use it as a switch default. The
        /// parameters arrive as enumeration, value, method, but the message reads method, value,
        /// enumeration, matching the placeholders.
        /// </summary>
        public static void UnrecognizedEnumeration(string enumerationName, string unrecognizedValue, string methodName)
        {
            string error = string.Format("{0} called with unrecognized value {1} for enumeration {2}.", methodName,
                                         unrecognizedValue, enumerationName);
            InvalidOperationException ex = new InvalidOperationException(error);
            CreateLogEntry(ErrorSeverity.Error, methodName, error, error);
            throw ex;
        }

        public static void VerifyIsValidEnum(Enum itemToCheck, string itemName, LoggingLibrary loggingTrace)
        {
            // Valid values return immediately, without walking the stack or logging.
            if (!GeneralUtilities.IsValidEnumValue(itemToCheck))
            {
                // On failure, the caller's class and method come from frame 1 and go into the
                // shared logger's record. The ArgumentException then names the offending item.
                MethodBase method = new StackTrace().GetFrame(1).GetMethod();
                string className = method.ReflectedType.Name;
                string methodName = method.Name;
                string error = string.Format("The item '{0}' is not a valid enumeration of type {1}.", itemName, itemToCheck.GetType().Name);
                ArgumentException ex = new ArgumentException(error, itemName);
                LoggedMessageInfo ll = new LoggedMessageInfo(loggingTrace, className, methodName);
                ll.Configure(ErrorSeverity.Error, error, GetLocalizedProgrammingError());
                ILogger logger = Logger.GetLogger();
                logger.CreateLogEntry(ll);
                throw ex;
            }
        }
        
        /// <summary>
        /// Same log-then-throw pattern as VerifyIsValidEnum. Only a null reference fails, so empty
        /// strings and default values pass.
        /// </summary>
        public static void VerifyNotNull(object itemToCheck, string itemName, LoggingLibrary loggingTrace)
        {
            if (itemToCheck == null)
            {
                MethodBase method = new StackTrace().GetFrame(1).GetMethod();
                string className = method.ReflectedType.Name;
                string methodName = method.Name;
                string error = string.Format("The item '{0}' cannot be null.", itemName);
                ArgumentNullException ex = new ArgumentNullException(itemName, error);
                LoggedMessageInfo ll = new LoggedMessageInfo(loggingTrace, className, methodName);
                ll.Configure(ErrorSeverity.Error, error, GetLocalizedProgrammingError());
                ILogger logger = Logger.GetLogger();
                logger.CreateLogEntry(ll);
                throw ex;
            }
        }
        
        /// <summary>
        /// Null and empty both fail with ArgumentNullException. A string of spaces passes, since
        /// only IsNullOrEmpty is tested.
        /// </summary>
        public static void VerifyStringNotNullOrBlank(string stringToCheck, string stringName, LoggingLibrary loggingTrace)
        {
            if (string.IsNullOrEmpty(stringToCheck))
            {
                MethodBase method = new StackTrace().GetFrame(1).GetMethod();
                string className = method.ReflectedType.Name;
                string methodName = method.Name;
                string error = string.Format("The string '{0}' cannot be null or blank.", stringName);
                ArgumentNullException ex = new ArgumentNullException(stringName, error);
                LoggedMessageInfo ll = new LoggedMessageInfo(loggingTrace, className, methodName);
                ll.Configure(ErrorSeverity.Error, error, GetLocalizedProgrammingError());
                ILogger logger = Logger.GetLogger();
                logger.CreateLogEntry(ll);
                throw ex;
            }
        }

        /// <summary>
        /// Creates each listed path that is missing; Directory.CreateDirectory also builds any
        /// missing parent folders. Paths are handled in list order, and the first one that throws
        /// stops the loop, leaving earlier folders in place.
        /// </summary>
        public static void CreateDirectories(List<string> directoryPaths)
        {
            foreach (string directoryPath in directoryPaths)
            {
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }
            }
        }

        /// <summary>
        /// Overwrites any existing file, because append is false. Each array element is written
        /// followed by a line terminator. The finally block closes the writer, which flushes its
        /// buffer, even when a write fails.
        /// </summary>
        public static void WriteTextFile(string filePath, string[] text)
        {
            TextWriter writer = null;
            try
            {
                writer = new StreamWriter(filePath, false);
                foreach (string line in text)
                {
                    writer.WriteLine(line);
                }
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        public static void WriteBytesToFile(string filePath, byte[] bytes)
        {
            FileStream fileStream = null;
            try
            {
                // An existing file is deleted first. The file is then created with a buffer the
                // size of the data, and all bytes are written in one call.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                int size = bytes.Length;
                fileStream = File.Create(filePath, size);
                fileStream.Write(bytes, 0, bytes.Length);
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }

        public static void WriteIconFile(string filePath, Icon icon)
        {
            Stream stream = null;
            try
            {
                // FileMode.Create replaces any existing file at the path. The icon writes itself
                // in its own format.
                stream = new FileStream(filePath, System.IO.FileMode.Create);
                icon.Save(stream);
            }
            finally
            {
                if (stream!=null)
                {
                    stream.Close();
                }
            }
        }

        public static void WriteImageFile(string filePath, System.Drawing.Image image)
        {
            Stream stream = null;
            try
            {
                stream = new FileStream(filePath, System.IO.FileMode.Create);
                // Always encodes as JPEG, whatever extension filePath has.
                image.Save(stream, ImageFormat.Jpeg);
            }
            finally
            {
                if (stream!=null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Builds SharedDataDirectory, then applicationName, then up to five subfolders in order,
        /// creating each missing level, and returns the deepest path. For example, ("App", "Logs",
        /// "Daily") yields App, Logs and Daily nested under the shared folder.
        /// </summary>
        public static string GetSharedDirectoryForApplication(string applicationName, params string[] args)
        {
            GeneralUtilities.VerifyStringNotNullOrBlank(applicationName, "applicationName", LoggingLibrary.Common);
            string directory = Path.Combine(SharedDataDirectory, applicationName);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // The application folder has already been created when this limit is checked, so six
            // or more segments throw after that folder exists.
            if (args.Length > 5)
            {
                throw new ArgumentOutOfRangeException("args Depth greater than allowed: " + args.Length);
            }

            foreach (string subPath in args)
            {
                // Each segment is checked just before it is used. A blank later segment therefore
                // throws after the earlier folders have been created.
                GeneralUtilities.VerifyStringNotNullOrBlank(subPath, "subPath", LoggingLibrary.Common);
                directory = Path.Combine(directory, subPath);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
            }
            return directory;
        }

        public static string GetZuluTimeString(DateTime time)
        {
            // Converts to UTC first; an Unspecified kind is treated as local time. The trailing Z
            // is not a format specifier, so it is copied literally after the seconds.
            return time.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ssZ");
        }

        /// <summary>
        /// Gets a .NET DateTime from a standard Unix time stamp.
        /// </summary>
        public static DateTime GetDateTimeFromTimeStamp(long timeStamp, DateTimeKind kind)
        {
            // SpecifyKind only labels the result; the value is always the epoch plus timeStamp
            // seconds. For example, 90 gives the epoch plus one minute thirty seconds, whatever
            // kind is passed.
            return DateTime.SpecifyKind(s_BaseTime.AddSeconds(timeStamp), kind);
        }

        /// <summary>
        /// Gets a standard Unix time stamp from a .NET DateTime.
        /// </summary>
        public static long GetTimeStampFromDateTime(DateTime time)
        {
            // The cast drops the fraction toward zero. A time 100.9 seconds after the epoch gives
            // 100, and one 0.5 seconds before it gives 0.
            return (long) (time.ToUniversalTime() - s_BaseTime).TotalSeconds;
        }
        #endregion

        #region Private class methods
        private static void CreateLogEntry(ErrorSeverity severity, string methodName, string developerMessage, string userMessage)
        {
            // Creates the ClassLogger on first use, tagged with the Common library and this class
            // name. Later calls reuse the same instance.
            if (s_classLogger == null)
            {
                s_classLogger = new ClassLogger(LoggingLibrary.Common, "GeneralUtilities");
            }
            s_classLogger.CreateLogEntry(severity, methodName, developerMessage, userMessage);
        }

        /// <summary>
        /// Last fallback for localized text. Any exception becomes "Unknown", so GetLocalizedString
        /// never throws from this path.
        /// </summary>
        private static string GetDebugCultureString(string key)
        {
            string value;
            try
            {
                value = s_resourceManager.GetString(key, s_debugCulture);
            }
            catch
            {
                value = InvalidString;
            }
            return value;
        }
        #endregion
    }
}
namespace TaldaVo.Common
{
    /// <summary>
    /// The source-unit helper scales the value to the target unit. Feet act as the pivot, at 0.3048
    /// meters per foot. For example, 6 inches becomes 6 / 12 = 0.5 feet, then 0.5 * 0.3048 = 0.1524
    /// meters. Unknown or unlisted units in either position throw InvalidOperationException.
    /// </summary>
    public static class DistanceConverter
    {
        public static double ConvertDistance(double value, DistanceUnits originalUnits, DistanceUnits newUnits)
        {
            double retVal;
            switch (originalUnits)
            {
                case DistanceUnits.Feet:
                    retVal = ConvertFeet(value, newUnits);
                    break;
                case DistanceUnits.Inches:
                    retVal = ConvertInches(value, newUnits);
                    break;
                case DistanceUnits.Meters:
                    retVal = ConvertMeters(value, newUnits);
                    break;
                case DistanceUnits.Millimeters:
                    retVal = ConvertMillimeters(value, newUnits);
                    break;
                default:
                    throw new InvalidOperationException("unrecognized distance unit " + originalUnits);
            }
            return retVal;
        }

        private static double ConvertFeet(double value, DistanceUnits newUnits)
        {
            double retVal;
            switch (newUnits)
            {
                case DistanceUnits.Feet:
                    retVal = value;
                    break;
                case DistanceUnits.Inches:
                    retVal = value * 12.0;
                    break;
                case DistanceUnits.Meters:
                    retVal = value * .3048;
                    break;
                case DistanceUnits.Millimeters:
                    retVal = value * 304.8;
                    break;
                default:
                    throw new InvalidOperationException("unrecognized distance unit " + newUnits);
            }
            return retVal;
        }

        private static double ConvertInches(double value, DistanceUnits newUnits)
        {
            double retVal;
            switch (newUnits)
            {
                case DistanceUnits.Feet:
                    retVal = value / 12.0;
                    break;
                case DistanceUnits.Inches:
                    retVal = value;
                    break;
                case DistanceUnits.Meters:
                    retVal = value / 12.0 * .3048;
                    break;
                case DistanceUnits.Millimeters:
                    retVal = value / 12.0 * 304.8;
                    break;
                default:
                    throw new InvalidOperationException("unrecognized distance unit " + newUnits);
            }
            return retVal;
        }

        private static double ConvertMeters(double value, DistanceUnits newUnits)
        {
            double retVal;
            switch (newUnits)
            {
                case DistanceUnits.Feet:
                    // Uses the inverse of the foot factor: 2 meters / 0.3048 ≈ 6.5617 feet.
                    retVal = value / .3048;
                    break;
                case DistanceUnits.Inches:
                    retVal = (value / .3048) * 12.0;
                    break;
                case DistanceUnits.Meters:
                    retVal = value;
                    break;
                case DistanceUnits.Millimeters:
                    retVal = value * 1000.0;
                    break;
                default:
                    throw new InvalidOperationException("unrecognized distance unit " + newUnits);
            }
            return retVal;
        }

        private static double ConvertMillimeters(double value, DistanceUnits newUnits)
        {
            double retVal;
            switch (newUnits)
            {
                case DistanceUnits.Feet:
                    // 304.8 is 0.3048 times 1000, so millimeter results agree with the meter path.
                    retVal = value / 304.8;
                    break;
                case DistanceUnits.Inches:
                    retVal = (value / 304.8) * 12.0;
                    break;
                case DistanceUnits.Meters:
                    retVal = value / 1000.0;
                    break;
                case DistanceUnits.Millimeters:
                    retVal = value;
                    break;
                default:
                    throw new InvalidOperationException("unrecognized distance unit " + newUnits);
            }
            return retVal;
        }
    }
}
namespace TaldaVo.Common.Exceptions
{
    /// <summary>
    /// Exception that adds a ProgrammerName string to the standard message and inner exception. A
    /// null or empty name is stored as "Unknown".
    /// </summary>
    [Serializable]
    public class DeviceProgrammingException : Exception
    {
        #region Constructors
        public DeviceProgrammingException(string message, string programmerName, Exception innerException) : base(message, innerException)
        {
            if (!string.IsNullOrEmpty(programmerName))
            {
                this.m_programmerName = programmerName;
            }
            else
            {
                this.m_programmerName = GeneralUtilities.InvalidString;
            }
        }

        /// <summary>
        /// Reads the same "ProgrammerName" key that GetObjectData writes. The two keys must stay in
        /// step, or a serialization round trip fails or loses the value.
        /// </summary>
        protected DeviceProgrammingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.m_programmerName = info.GetString("ProgrammerName");
        }
        #endregion

        #region Properties
        public string ProgrammerName
        {
            get
            {
                return this.m_programmerName;
            }
        }
        #endregion

        #region Public Methods
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The extra field is written first, and then the base class writes its own message and
            // inner exception data.
            info.AddValue("ProgrammerName", this.m_programmerName);
            base.GetObjectData(info, context);
        }
        #endregion

        #region Class Variables
        /// <summary>
        /// Set only in the constructors, so it cannot change after construction.
        /// </summary>
        private readonly string m_programmerName;
        #endregion
    }
}
namespace TaldaVo.Common
{
    /// <summary>
    /// Same two-step dispatch as DistanceConverter, working in doubles so fractions survive: 90
    /// minutes to hours is 90 / 60 = 1.5. TimeUnits.Unknown in either position throws, unlike
    /// ConvertTimeUnitsToMilliseconds, which returns 0.
    /// </summary>
    public class TimeConverter
    {
        public static double ConvertTime(double value, TimeUnits originalUnits, TimeUnits newUnits)
        {
            double retVal;
            switch (originalUnits)
            {
                case TimeUnits.Hours:
                    retVal = ConvertHours(value, newUnits);
                    break;
                case TimeUnits.Minutes:
                    retVal = ConvertMinutes(value, newUnits);
                    break;
                case TimeUnits.Seconds:
                    retVal = ConvertSeconds(value, newUnits);
                    break;
                case TimeUnits.Milliseconds:
                    retVal = ConvertMilliseconds(value, newUnits);
                    break;
                default:
                    throw new InvalidOperationException("unrecognized time unit " + originalUnits);
            }
            return retVal;
        }

        private static double ConvertHours(double value, TimeUnits newUnits)
        {
            double retVal;
            switch (newUnits)
            {
                case TimeUnits.Hours:
                    retVal = value;
                    break;
                case TimeUnits.Minutes:
                    retVal = value * 60.0;
                    break;
                case TimeUnits.Seconds:
                    retVal = value * 60.0 * 60.0;
                    break;
                case TimeUnits.Milliseconds:
                    retVal = value * 60.0 * 60.0 * 1000.0;
                    break;
                default:
                    throw new InvalidOperationException("unrecognized time unit " + newUnits);
            }
            return retVal;
        }

        private static double ConvertMinutes(double value, TimeUnits newUnits)
        {
            double retVal;
            switch (newUnits)
            {
                case TimeUnits.Hours:
                    retVal = value / 60.0;
                    break;
                case TimeUnits.Minutes:
                    retVal = value;
                    break;
                case TimeUnits.Seconds:
                    retVal = value * 60.0;
                    break;
                case TimeUnits.Milliseconds:
                    retVal = value * 60.0 * 1000.0;
                    break;
                default:
                    throw new InvalidOperationException("unrecognized time unit " + newUnits);
            }
            return retVal;
        }

        private static double ConvertSeconds(double value, TimeUnits newUnits)
        {
            double retVal;
            switch (newUnits)
            {
                case TimeUnits.Hours:
                    // The parentheses make the divisor 3600, so 7200 seconds gives 2 hours.
                    retVal = value / (60.0 * 60.0);
                    break;
                case TimeUnits.Minutes:
                    retVal = value / (60.0);
                    break;
                case TimeUnits.Seconds:
                    retVal = value;
                    break;
                case TimeUnits.Milliseconds:
                    retVal = value * 1000.0;
                    break;
                default:
                    throw new InvalidOperationException("unrecognized time unit " + newUnits);
            }
            return retVal;
        }

        private static double ConvertMilliseconds(double value, TimeUnits newUnits)
        {
            double retVal;
            switch (newUnits)
            {
                case TimeUnits.Hours:
                    // Divides by 3,600,000 milliseconds per hour: 5,400,000 milliseconds gives 1.5
                    // hours.
                    retVal = value / (60.0 * 60.0 * 1000.0);
                    break;
                case TimeUnits.Minutes:
                    retVal = value / (60.0 * 1000.0);
                    break;
                case TimeUnits.Seconds:
                    retVal = value / 1000.0;
                    break;
                case TimeUnits.Milliseconds:
                    retVal = value;
                    break;
                default:
                    throw new InvalidOperationException("unrecognized time unit " + newUnits);
            }
            return retVal;
        }
    }
}
namespace TaldaVo.Common
{
    /// <summary>
    /// Event data pairing a severity, which goes to the base class, with a message string.
    /// </summary>
    public class AddMessageEventArgs : ErrorSeverityEventArgs
    {
        private readonly string m_message;

        public AddMessageEventArgs(ErrorSeverity severity, string message) : base(severity)
        {
            // Message is never null: a null or empty argument is stored as an empty string.
            if (!string.IsNullOrEmpty(message))
            {
                m_message = message;
            }
            else
            {
                m_message = string.Empty;
            }
        }

        public string Message
        {
            get { return m_message; }
        }
    }
}
namespace TaldaVo.Common.Exceptions
{
    /// <summary>
    /// Adds no state of its own; all four arguments pass straight to DeviceException.
    /// </summary>
    [Serializable]
    public class DeviceBusyException : DeviceException
    {
        public DeviceBusyException(string taldaVoDeviceKey, string deviceIdString, string message, Exception innerException) : base(taldaVoDeviceKey, deviceIdString, message, innerException)
        {
        }
    }
}
namespace TaldaVo.Common
{
    /// <summary>
    /// Holds one double that is fixed at construction. Its property is protected, so only derived
    /// classes can read the value.
    /// </summary>
    public class DoubleEventArgs : System.EventArgs
    {
        #region Class Variables

        private readonly double m_doubleValue;

        #endregion

        #region Constructors

        public DoubleEventArgs(double value)
        {
            m_doubleValue = value;
        }
        #endregion
        #region Class_Properties

        protected double DoubleValue
        {
            get
            {
                return m_doubleValue;
            }
        }
        #endregion
    }
}
namespace TaldaVo.Common
{
    /// <summary>
    /// Pairs an item number, kept by the base class, with an integer value for that item, both
    /// fixed at construction.
    /// </summary>
    public class ProgressValueEventArgs : ProgressItemEventArgs
    {
        public ProgressValueEventArgs(int itemNumber, int value) : base(itemNumber)
        {
            this.m_value = value;
        }

        #region Properties
        public int Value
        {
            get { return this.m_value; }
        }
        #endregion

        #region Class Variables
        private readonly int m_value;
        #endregion
    }
}

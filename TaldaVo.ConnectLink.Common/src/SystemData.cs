using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using TaldaVo.ConnectLink.Common.Data;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Common
{
    /// <summary>
    /// The program's settings as one object (Utilities.SystemData): preferences, capture
    /// settings, serial number, the registered user's contact, job groups, note styles and DVD
    /// templates. Load reads them from the settings database and Save writes them back. Its
    /// type name differs from the property so that "using static Utilities" leaves the name
    /// SystemData to the property.
    /// </summary>
    public partial class SystemSettings
    {
        private readonly ObservableCollection<DVDTemplates> mDvdTemplates = new ObservableCollection<DVDTemplates>();

        public SystemSettings()
        {
            Preferences = new UserPreferences();
            CaptureSettings = new CaptureSettings();
            SerialNumber = new SerialNumberSettings();
            UserDataSettings = new Contact();
            JobGroups = new JobGroups();
            FirmwareSettings = new FirmwareSettings();
            ReportStyles = new ReportStyleSettings();
            NoteStyles = new ObservableCollection<NoteStyle>();
            DvdTemplates = new ReadOnlyObservableCollection<DVDTemplates>(mDvdTemplates);
        }

        public UserPreferences Preferences { get; private set; }
        public CaptureSettings CaptureSettings { get; private set; }
        public SerialNumberSettings SerialNumber { get; private set; }

        /// <summary>
        /// The registered user's details, kept with the settings (the contact list holds its own
        /// copy); Preferences.DefaultUserGuid is the default inspector, which may be another contact.
        /// </summary>
        public Contact UserDataSettings { get; private set; }

        public JobGroups JobGroups { get; private set; }
        public FirmwareSettings FirmwareSettings { get; private set; }
        public ReportStyleSettings ReportStyles { get; private set; }
        public ObservableCollection<NoteStyle> NoteStyles { get; private set; }

        /// <summary>
        /// The DVD templates for lookups; changes go through DvdTemplatesActual.
        /// </summary>
        public ReadOnlyObservableCollection<DVDTemplates> DvdTemplates { get; private set; }

        public ObservableCollection<DVDTemplates> DvdTemplatesActual
        {
            get { return mDvdTemplates; }
        }

        // Note styles are stored as XML, one setting each.
        private ListSettings<NoteStyle> NoteStyleList()
        {
            var serializer = new XmlSerializer(typeof(NoteStyle));
            return new ListSettings<NoteStyle>("NoteStyles", NoteStyles, style => style.StyleName,
                style =>
                {
                    using (var writer = new StringWriter())
                    {
                        serializer.Serialize(writer, style);
                        return writer.ToString();
                    }
                },
                text =>
                {
                    using (var reader = new StringReader(text))
                        return (NoteStyle)serializer.Deserialize(reader);
                });
        }

        // DVD templates are stored in their serialized (export) form, base64-encoded.
        private ListSettings<DVDTemplates> DvdTemplateList()
        {
            var formatter = new BinaryFormatter();
            return new ListSettings<DVDTemplates>("DvdTemplates", mDvdTemplates, template => template.Name,
                template =>
                {
                    using (var stream = new MemoryStream())
                    {
                        formatter.Serialize(stream, template);
                        return Convert.ToBase64String(stream.ToArray());
                    }
                },
                text =>
                {
                    using (var stream = new MemoryStream(Convert.FromBase64String(text)))
                        return (DVDTemplates)formatter.Deserialize(stream);
                });
        }

        // The registered user is kept as two settings groups: its own fields and its address.
        private ObjectSettings[] UserDataGroups()
        {
            return new[]
            {
                new ObjectSettings("UserData", UserDataSettings),
                new ObjectSettings("UserDataAddress", UserDataSettings.Address)
            };
        }

        /// <summary>
        /// A list kept as a settings group: one setting per item, named after it.
        /// </summary>
        private class ListSettings<T> : IDatabaseSerializable
        {
            private IList<T> mItems;
            private Func<T, string> mName;
            private Func<T, string> mWrite;
            private Func<string, T> mRead;

            // The settings reader's form; the list is given by the other constructor.
            public ListSettings()
            {
            }

            public ListSettings(string groupName, IList<T> items, Func<T, string> name, Func<T, string> write, Func<string, T> read)
            {
                GroupName = groupName;
                mItems = items;
                mName = name;
                mWrite = write;
                mRead = read;
            }

            public string GroupName { get; private set; }

            public void SetPropertyValue(string propertyName, string propertyValue)
            {
                mItems.Add(mRead(propertyValue));
            }

            public List<KeyValuePair<string, string>> GetPropertyValues()
            {
                return mItems.Select(item => new KeyValuePair<string, string>(mName(item), mWrite(item))).ToList();
            }
        }

        /// <summary>
        /// An object's plain properties as a settings group (the registered user and its address).
        /// </summary>
        private class ObjectSettings : IDatabaseSerializable
        {
            private object mItem;

            // The settings reader's form; the object is given by the other constructor.
            public ObjectSettings()
            {
            }

            public ObjectSettings(string groupName, object item)
            {
                GroupName = groupName;
                mItem = item;
            }

            public string GroupName { get; private set; }

            public void SetPropertyValue(string propertyName, string propertyValue)
            {
                Utilities.PropertyBag.Set(mItem, propertyName, propertyValue);
            }

            public List<KeyValuePair<string, string>> GetPropertyValues()
            {
                return Utilities.PropertyBag.Get(mItem);
            }
        }

        /// <summary>
        /// Reads and writes the settings of parts built separately (e-mail).
        /// </summary>
        partial void LoadParts(SqliteDatabaseConnection db);

        partial void SaveParts(SqliteDatabaseConnection db);

        /// <summary>
        /// Utilities members that callers reach through SystemData.
        /// </summary>
        public string HqProductModel
        {
            get { return Utilities.HqProductModel; }
        }

        public string CleanupFileName(string fileName, string replacement)
        {
            return Utilities.CleanupFileName(fileName, replacement);
        }

        public bool IsAllowedDeveloperFeatures()
        {
            return Utilities.IsAllowedDeveloperFeatures();
        }

        public static SystemSettings Load()
        {
            var db = SqliteDatabaseConnection.Instance;
            var data = new SystemSettings();
            db.SetApplicationSettings(data.Preferences);
            db.SetApplicationSettings(data.CaptureSettings);
            db.SetApplicationSettings(data.SerialNumber);
            db.SetApplicationSettings(data.JobGroups);
            db.SetApplicationSettings(data.FirmwareSettings);
            db.SetApplicationSettings(data.ReportStyles);
            db.SetApplicationSettings(data.NoteStyleList());
            db.SetApplicationSettings(data.DvdTemplateList());
            foreach (ObjectSettings group in data.UserDataGroups())
                db.SetApplicationSettings(group);
            data.LoadParts(db);
            return data;
        }

        public void Save()
        {
            var db = SqliteDatabaseConnection.Instance;
            foreach (ObjectSettings group in UserDataGroups())
                db.SaveApplcationSettings(group);
            db.SaveApplcationSettings(Preferences);
            db.SaveApplcationSettings(CaptureSettings);
            db.SaveApplcationSettings(SerialNumber);
            db.SaveApplcationSettings(JobGroups);
            db.SaveApplcationSettings(FirmwareSettings);
            db.SaveApplcationSettings(ReportStyles);
            db.SaveApplcationSettings(NoteStyleList());
            db.SaveApplcationSettings(DvdTemplateList());
            SaveParts(db);
        }
    }

    /// <summary>
    /// Whether a connected device is offered a firmware update.
    /// </summary>
    public class FirmwareSettings : IDatabaseSerializable
    {
        /// <summary>
        /// The firmware packages of the data service (Snake: the LT1000's update package).
        /// </summary>
        public enum DevicePackageId
        {
            Snake = 8
        }

        public FirmwareSettings()
        {
            PromptForFirmwareOnArrival = true;
        }

        public bool PromptForFirmwareOnArrival { get; set; }

        public string GroupName
        {
            get { return "FirmwareSettings"; }
        }

        public void SetPropertyValue(string propertyName, string propertyValue)
        {
            Utilities.PropertyBag.Set(this, propertyName, propertyValue);
        }

        public List<KeyValuePair<string, string>> GetPropertyValues()
        {
            return Utilities.PropertyBag.Get(this);
        }
    }

    /// <summary>
    /// The paper format that reports are laid out for.
    /// </summary>
    public class ReportStyleSettings : IDatabaseSerializable
    {
        public ReportStyleSettings()
        {
            SelectedPaperFormat = "Letter";
        }

        public string SelectedPaperFormat { get; set; }

        public string GroupName
        {
            get { return "ReportStyles"; }
        }

        public void SetPropertyValue(string propertyName, string propertyValue)
        {
            Utilities.PropertyBag.Set(this, propertyName, propertyValue);
        }

        public List<KeyValuePair<string, string>> GetPropertyValues()
        {
            return Utilities.PropertyBag.Get(this);
        }
    }

    /// <summary>
    /// The user's preferences, kept as the settings group "Preferences".
    /// </summary>
    public class UserPreferences : IDatabaseSerializable
    {
        public UserPreferences()
        {
            SetDefaults();
        }

        public string AddressFormatString { get; set; }
        public bool AutoBuildDirectShowGraph { get; set; }
        public bool AutoSaveJob { get; set; }
        public int AutoSaveTime { get; set; }
        public bool AutostartSquid { get; set; }
        public BookmarkSortType BookmarkSortingType { get; set; }
        public DecimalPointPrecision DecimalPrecision { get; set; }
        public Guid DefaultUserGuid { get; set; }
        public DistanceDisplayUnits DisplayUnits { get; set; }
        public DvdTvFormat DvdTvFormat { get; set; }
        public int ImportCounter { get; set; }
        public MediaDisplayMode MediaDisplayMode { get; set; }
        public bool NameNewJobs { get; set; }
        public bool PromptImportJobs { get; set; }
        public bool RenameImportJobs { get; set; }
        public bool RenameImportMedia { get; set; }
        public string RenameImportString { get; set; }
        public string SelectedLocale { get; set; }
        public string SelectedLocaleUnits { get; set; }
        public bool ShowHotGroundMessage { get; set; }
        public TranscodeMode TranscodingMode { get; set; }
        public bool UseFfdshowMjpeg { get; set; }
        public bool UseFfdshowMpeg2 { get; set; }
        public bool UseFfdshowMpeg4 { get; set; }
        public bool UseFullScreenMode { get; set; }

        public string GroupName
        {
            get { return "Preferences"; }
        }

        public void SetDefaults()
        {
            AddressFormatString = "{1}, {2}, {3} {4}, {5}";
            AutoBuildDirectShowGraph = true;
            AutoSaveJob = true;
            AutoSaveTime = 5;
            AutostartSquid = false;
            BookmarkSortingType = BookmarkSortType.Time;
            DecimalPrecision = DecimalPointPrecision.Mixed;
            DefaultUserGuid = Guid.Empty;
            DisplayUnits = DistanceDisplayUnits.Feet;
            ImportCounter = 0;
            NameNewJobs = false;
            PromptImportJobs = true;
            RenameImportJobs = false;
            RenameImportMedia = false;
            RenameImportString = string.Empty;
            SelectedLocale = Locale.LocaleSelector.Instance.DefaultLocale.FullName;
            SelectedLocaleUnits = string.Empty;
            ShowHotGroundMessage = true;
            UseFullScreenMode = false;
        }

        public void SetPropertyValue(string propertyName, string propertyValue)
        {
            Utilities.PropertyBag.Set(this, propertyName, propertyValue);
        }

        public List<KeyValuePair<string, string>> GetPropertyValues()
        {
            return Utilities.PropertyBag.Get(this);
        }
    }

    /// <summary>
    /// The product serial number and the name of this installation.
    /// </summary>
    public class SerialNumberSettings : IDatabaseSerializable
    {
        public SerialNumberSettings()
        {
            Serial = string.Empty;
            InstanceName = Environment.MachineName;
        }

        public string Serial { get; set; }
        public string InstanceName { get; set; }
        public string RegisteredMacAddress { get; set; }

        public string GroupName
        {
            get { return "SerialNumber"; }
        }

        public void SetPropertyValue(string propertyName, string propertyValue)
        {
            Utilities.PropertyBag.Set(this, propertyName, propertyValue);
        }

        public List<KeyValuePair<string, string>> GetPropertyValues()
        {
            return Utilities.PropertyBag.Get(this);
        }
    }
}

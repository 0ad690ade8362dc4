using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TaldaVo.ConnectLink.Common.Data;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Common
{
    /// <summary>
    /// The program's settings as one object (Utilities.SystemData): preferences, capture
    /// settings, serial number, the registered user's contact, job groups, note styles and DVD
    /// templates. Load reads them from the settings database and Save writes them back.
    /// </summary>
    public class SystemData
    {
        private readonly ObservableCollection<DVDTemplates> mDvdTemplates = new ObservableCollection<DVDTemplates>();

        public SystemData()
        {
            Preferences = new UserPreferences();
            CaptureSettings = new CaptureSettings();
            SerialNumber = new SerialNumberSettings();
            UserDataSettings = new Contact();
            JobGroups = new JobGroups();
            NoteStyles = new ObservableCollection<NoteStyle>();
            DvdTemplates = new ReadOnlyObservableCollection<DVDTemplates>(mDvdTemplates);
        }

        public UserPreferences Preferences { get; private set; }
        public CaptureSettings CaptureSettings { get; private set; }
        public SerialNumberSettings SerialNumber { get; private set; }

        /// <summary>
        /// The registered user's contact (the contact whose id is Preferences.DefaultUserGuid).
        /// </summary>
        public Contact UserDataSettings { get; private set; }

        public JobGroups JobGroups { get; private set; }
        public ObservableCollection<NoteStyle> NoteStyles { get; private set; }

        /// <summary>
        /// The DVD templates for lookups; changes go through DvdTemplatesActual.
        /// </summary>
        public ReadOnlyObservableCollection<DVDTemplates> DvdTemplates { get; private set; }

        public ObservableCollection<DVDTemplates> DvdTemplatesActual
        {
            get { return mDvdTemplates; }
        }

        public static string CleanupFileName(string fileName, string replacement)
        {
            return Utilities.CleanupFileName(fileName, replacement);
        }

        public static SystemData Load()
        {
            var db = SqliteDatabaseConnection.Instance;
            var data = new SystemData();
            db.SetApplicationSettings(data.Preferences);
            db.SetApplicationSettings(data.CaptureSettings);
            db.SetApplicationSettings(data.SerialNumber);
            db.SetApplicationSettings(data.JobGroups);
            if (data.Preferences.DefaultUserGuid != Guid.Empty)
            {
                Contact user = db.GetContact(data.Preferences.DefaultUserGuid);
                if (user != null)
                    data.UserDataSettings = user;
            }
            return data;
        }

        public void Save()
        {
            var db = SqliteDatabaseConnection.Instance;
            if (!UserDataSettings.EqualsEmpty())
            {
                Preferences.DefaultUserGuid = UserDataSettings.UniqueId;
                db.SaveContact(UserDataSettings);
            }
            db.SaveApplcationSettings(Preferences);
            db.SaveApplcationSettings(CaptureSettings);
            db.SaveApplcationSettings(SerialNumber);
            db.SaveApplcationSettings(JobGroups);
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
        public int TranscodingMode { get; set; }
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
            SelectedLocale = "en-US";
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

/*
 * Declares the shared enums for the user interface, jobs, devices, reports and workspaces, plus
 * two small structs, one event delegate and internal uint-based enums for trust-verification
 * options and results. Nothing here runs; members matter through their numbers. Most enums take
 * those numbers implicitly from 0 in declaration order, so inserting a member renumbers every
 * later one. A few enums pin values, start below zero or at one, give two names one value, or are
 * bit flags, and those cases are noted where they occur.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Windows.Threading;
using System.Web;
using System.ServiceModel;
using System.Data.SqlTypes;
using System.ServiceProcess;

namespace TaldaVo.ConnectLink.Common
{
    /// <summary>
    /// Duplicate is 0, so an unset comparison result reads as Duplicate; values run 0 to 3.
    /// </summary>
    public enum HistoryCompareType
    {
        Duplicate,
        ImportNewer,
        InternalNewer,
        BothChanged
    }

    /// <summary>
    /// Values run from CreateCopy 0 to Cancel 4; reordering members changes the numbers that any
    /// caller compares or casts.
    /// </summary>
    public enum HistorySelectionType
    {
        CreateCopy,
        Skip,
        CreateCopyAll,
        SkipAll,
        Cancel
    }

    /// <summary>
    /// Job is 0 and the default; NoImport is last, at 4.
    /// </summary>
    public enum JobStatus
    {
        Job,
        Report,
        JobInfoOnly,
        ReportOnly,
        NoImport
    }

    /// <summary>
    /// Ten members, from Residential 0 through Other 9. The service contract's CustomerClasses uses
    /// Residential 1 and Commercial 2, so converting between the two types needs a mapping by name,
    /// not a cast.
    /// </summary>
    public enum ContactType
    {
        Residential,
        Commercial,
        Government,
        Inspector,
        Customer,
        User,
        RegisteredUser,
        Business,
        DefaultInspector,
        Other
    }

    /// <summary>
    /// Import is pinned to 0 and the rest follow by position, so Devices is 6 and the sort toggles
    /// run from JobGroupSort 7 to CurrentSort 11.
    /// </summary>
    public enum ListSortPriority
    {
        Import = 0,
        JobSpace,
        Drives,
        Workspaces,
        Offline,
        Search,
        Devices,
        // The job list's sort toggles, stored under these names.
        JobGroupSort,
        FlagSort,
        AlphaSort,
        TimeSort,
        CurrentSort
    }

    /// <summary>
    /// FileCopy is 0 and FlashTranscode 1; the trailing comma is legal and adds no member.
    /// </summary>
    public enum ExportOperationType
    {
        FileCopy,
        FlashTranscode,
    }

    /// <summary>
    /// None is explicitly 0 and the default; Unregistered, Registered and Unknown follow as 1, 2
    /// and 3.
    /// </summary>
    public enum TabStatus
    {
        None = 0,
        Unregistered,
        Registered,
        Unknown
    }

    /// <summary>
    /// None takes 0 implicitly and Disconnected through Unknown are pinned to 1 to 6. The unpinned
    /// members after them continue from there: Connected 7, Recovery 8, and so on up to
    /// VisualInspectData 12.
    /// </summary>
    public enum TabConnection
    {
        None,
        Disconnected = 1,
        Local = 2,
        Remote = 3,
        BlueTooth = 4,
        USB = 5,
        Unknown = 6,
        // A device tab's state from its device mode, and the data a tab holds.
        Connected,
        Recovery,
        Bootloader,
        Registered,
        SetupToolData,
        VisualInspectData
    }

    public enum MapType
    {
        RoadMap,
        Satellite,
        Terrain,
        Hybrid
    }

    /// <summary>
    /// Values rise from Normal 0 to RequiresResponse 6 in declaration order. Any numeric comparison
    /// of priorities rests on this order, and inserting a member shifts every later value.
    /// </summary>
    public enum ActionPriority
    {
        Normal,
        Info,
        Alert,
        Warning,
        Severe,
        // An update to download; an error the user must answer.
        Highest,
        RequiresResponse
    }

    /// <summary>
    /// Eighty-six members numbered by position: Import is 0, ReportAdded 44, Archive 45 and
    /// UrlNavigation 85. Inserting one renumbers all the members after it.
    /// </summary>
    public enum ActionType
    {
        Import,
        Export,
        Recycle,
        Restore,
        Move,
        Copy,
        Open,
        Save,
        Merge,
        Split,
        Rename,
        SkipRename,
        YouTube,
        FtpUpload,
        FileDownload,
        Navigate,
        Burn,
        Update,
        UpdateReady,
        Info,
        AddJobSpace,
        RemoveJobSpace,
        RenameJobSpace,
        CreateJob,
        CreateDVD,
        DeleteJob,
        EmptyRecycle,
        FoundNewEquipment,
        RegistrationLogin,
        RegistrationLogout,
        RegistrationAddProduct,
        RegistrationRemoveProduct,
        RegistrationEditProduct,
        RegistrationEditUserInfo,
        RegistrationError,
        JobError,
        JobWarning,
        ExportMedia,
        ExceptionReport,
        RepairFailed,
        RepairSuccess,
        ReportInfoAdded,
        ReportEmailAdded,
        ReportInfoEmailAdded,
        ReportAdded,
        // The program's job actions and the entries of its action list.
        Archive,
        Delete,
        File,
        Error,
        UpdateAvailable,
        AvailableHQDownload,
        UploadError,
        UploadingErrorReport,
        ImportException,
        JobLoadExternalException,
        JobExternalLoadException,
        OutOfDateSoftware,
        ExportJobBookmarks,
        Link,
        CustomAction,
        Navigation,
        Timeline,
        AddNote,
        AddTag,
        AddTemplate,
        LoadAction,
        Downloaded,
        SendToHq,
        ManualRecord,
        TimerRecord,
        MotionRecord,
        HighlightRecord,
        AutoRecord,
        PhotoJob,
        SearchResults,
        SearchAction,
        LandmarkResults,
        Edit,
        DeleteFile,
        Register,
        ArchiveRegister,
        ServiceEvent,
        AssemblyEvent,
        AcceptArchive,
        BackupCompleted,
        UrlNavigation
    }

    public enum AddressTextStyle
    {
        FirstLast,
        LastFirst,
        ShowCompany,
        ShowExtra
    }

    public enum AddressType
    {
        Home,
        Business,
        Billing,
        Other
    }

    /// <summary>
    /// Has the same four names and values as GenericTextStyle and HeaderTextStyle but is a distinct
    /// type, so converting between them needs a cast or a lookup by name.
    /// </summary>
    public enum BookmarkDisplayStyle
    {
        Normal,
        Small,
        Large,
        ExtraLarge
    }

    /// <summary>
    /// None is 0, so an unset progress type reads as None.
    /// </summary>
    public enum BookmarkProgressType
    {
        None,
        Generic,
        YouTube,
        Connect,
        Dropbox
    }

    public enum BookmarkSortType
    {
        Distance,
        Time,
        Created,
        DateAccessed
    }

    /// <summary>
    /// Unknown is 3, not 0; the default value is OriginalJob.
    /// </summary>
    public enum BookmarkSource
    {
        OriginalJob,
        JobEdit,
        UserAdded,
        Unknown,
        Recorded,
        VideoClip,
        File,
        HandHeldLive
    }

    /// <summary>
    /// Runs from IsWorking 0 to CannotLoadDrivers 31 by position. A numeric code cast to this type
    /// lands on the member at that position, so the order carries the meaning.
    /// </summary>
    public enum ConfigManagerErrorCode
    {
        IsWorking,
        NotConfigured,
        CannotLoadDriver,
        DriverCorruptOrOutOfResources,
        NotWorkingDriverOrRegistryCorruption,
        RequiresResourceWindowsCannotManage,
        BootConfigurationConflict,
        CannotFilter,
        DriverLoaderMissing,
        FirmwareIncorretlyReportingResources,
        CannotStart,
        Failed,
        NotEnoughFreeResources,
        CannotVerifyDeviceResources,
        RestartRequired,
        ReenumerationProblem,
        CannotIdentifyAllResources,
        RequestingUnknownResource,
        DriverReinstallRequired,
        FailureUsingVxdLoader,
        RegistryCorruptionPossible,
        SystemFailureDeviceRemoved,
        Disabled,
        SystemFailureChangeDriver,
        NotPresentNotWorkingOrNotAllDrivers,
        SettingUp,
        SettingUp2,
        NoValidLogConfiguration,
        DriverNotInstalled,
        DisabledFirmwareDidNotProvideResources,
        IrqConflict,
        CannotLoadDrivers
    }

    public enum ConvertMode
    {
        PDF,
        HTML,
        Print,
        Email
    }

    public enum DVDOverview
    {
        Beginning,
        End,
        Both,
        Neither
    }

    public enum DVDSegmentOverview
    {
        Before_Videos,
        Before_Slideshows,
        Both,
        Do_Not_Show
    }

    public enum DateTextStyle
    {
        MonthDayYear,
        DayMonthYear,
        DateFull,
        TimeOnly
    }

    /// <summary>
    /// Zero through Three have the values 0 to 3, matching the counts their names spell; Mixed is 4
    /// and names no count.
    /// </summary>
    public enum DecimalPointPrecision
    {
        Zero,
        One,
        Two,
        Three,
        Mixed
    }

    /// <summary>
    /// NotConnected is pinned to -1, so the rest start at 0: Offline 0, NormalOperation 1,
    /// BootloaderMode 2, Unknown 3, up to Mode 8. default(DeviceMode) is therefore Offline, not
    /// NotConnected.
    /// </summary>
    public enum DeviceMode
    {
        NotConnected = -1,
        Offline,
        NormalOperation,
        BootloaderMode,
        // A device found in no known mode, being programmed, failing, as a media device, or in its mode-select state.
        Unknown,
        Programming,
        Error,
        MTP,
        Mode
    }

    public enum DistanceDisplayUnits
    {
        Feet,
        Inches,
        Meters,
        Centimeters,
        USSurvey
    }

    public delegate void DriveChangeEventHandler(object sender, DriveChangeEventArgs args);

    public enum DvdTvFormat
    {
        NTSC,
        PAL
    }

    public enum DvdVideoBitRateQuality
    {
        Low,
        Normal,
        High,
        VeryHigh
    }

    /// <summary>
    /// How mail is sent (EmailSettings.Type): Default opens the user's mail program, Gmail and Smtp
    /// send through a mail server. Pop1 is the name the settings page gives the Smtp choice.
    /// </summary>
    public enum EmailType
    {
        Default,
        Gmail,
        Smtp,
        /// <summary>
        /// Pop1 = Smtp gives both names the value 2. Enum.ToString on that value may return either
        /// name, and parsing "Pop1" yields Smtp.
        /// </summary>
        Pop1 = Smtp
    }

    public enum FilterField
    {
        JobName,
        JobId,
        JobType,
        JobPurpose,
        PrivateNote,
        InspectionLocation,
        CustomerName,
        CustomerAddress,
        InspectorName,
        InspectorAddress,
        Date,
        FilePath
    }

    public enum FilterOperand
    {
        Contains,
        NotContains,
        Equals,
        NotEqual,
        LessThan,
        GreaterThan
    }

    public enum GenericTextStyle
    {
        Normal,
        Small,
        Large,
        ExtraLarge
    }

    public enum HeaderTextStyle
    {
        Normal,
        Small,
        Large,
        ExtraLarge
    }

    /// <summary>
    /// Unknown is 0 and the default; the other twenty-one members follow as 1 to 21, ending with
    /// CloseVideoFile.
    /// </summary>
    public enum LogEventAction
    {
        Unknown,
        LogJobData,
        LogSegmentData,
        KeyPress,
        KeyRelease,
        SDCardMount,
        SDCardUnmount,
        ThumbDriveMount,
        ThumbDriveUnmount,
        RecordPause,
        RecordResume,
        RecordStart,
        RecordStop,
        SettingChange,
        ImageCapture,
        Mute,
        Unmute,
        SondeOn,
        SondeOff,
        Bookmark,
        LogVideoPath,
        CloseVideoFile
    }

    public enum LogEventSource
    {
        Unknown,
        AutoLog,
        LogicHandler,
        System,
        User,
        DvdImport,
        Squid
    }

    /// <summary>
    /// Count is an ordinary member with value 3, not the number of members, which is twelve
    /// (Unknown 0 to Video 11).
    /// </summary>
    public enum LogEventSubSystem
    {
        Unknown,
        Audio,
        Configuration,
        Count,
        Image,
        Keyboard,
        JobData,
        Logic,
        Media,
        Sonde,
        Text,
        Video
    }

    /// <summary>
    /// The renderer that shows the video (HostedWindow, D3dImage, SoftwareRendered, or None for
    /// no picture). MatchAspectRatio and Full name how the picture fills its area; they choose no
    /// renderer.
    /// </summary>
    public enum MediaDisplayMode
    {
        HostedWindow,
        D3dImage,
        SoftwareRendered,
        None,
        MatchAspectRatio,
        Full
    }

    public enum MediaStyle
    {
        None,
        Fixed,
        Fill
    }

    public enum PhoneType
    {
        Home,
        Cell,
        Business
    }

    /// <summary>
    /// Two public string fields; as a struct it is copied on assignment, and its default instance
    /// has both fields null.
    /// </summary>
    public struct PowerSetting
    {
        public string name;
        public string value;
    }

    /// <summary>
    /// Initializing is 0 and the default. ErrorWhileProgramming, VerifyingBootLoader and
    /// VerifyingFirmware take 4 to 6, above Completed at 3, so a numeric comparison against
    /// Completed also takes in those three.
    /// </summary>
    public enum ProgrammingStep
    {
        Initializing,
        ProgrammingBootloader,
        ProgrammingSoftware,
        Completed,
        // A failed write, and the checks after each write.
        ErrorWhileProgramming,
        VerifyingBootLoader,
        VerifyingFirmware
    }

    /// <summary>
    /// Being a struct, each receiver gets its own copy, and the default has zero byte counts,
    /// Status Initializing and ErrorCode 0. The byte counts are uint, so 512 of 2048 gives 0 in
    /// integer division; 512.0 / 2048 gives 0.25.
    /// </summary>
    public struct QRingProgrammerProgressArgs
    {
        public uint BytesComplete;
        public uint TotalBytes;
        public ProgrammingStep Status;
        public uint ErrorCode;
    }

    public enum ReportStatus
    {
        None,
        Complete,
        Error,
        MemoryError,
        Cancelled
    }

    public enum SearchType
    {
        Manual,
        Active
    }

    public enum SoftwareStatus
    {
        None,
        OutOfDate,
        Current,
        Pending,
        OutOfDateAndIntermediate,
        PendingIntermediate
    }

    /// <summary>
    /// Cancel is 0, so an unset choice reads as Cancel.
    /// </summary>
    public enum SplitType
    {
        Cancel,
        Many,
        New
    }

    /// <summary>
    /// TempRemovableDrive takes 0 implicitly and RemovableDrive is pinned to 0, so the two names
    /// share one value. Counting then continues from there: DVDImport 1, Unknown 12, CdRom 13,
    /// UsbTicket 37. Enum.ToString on 0 may return either name, and a switch cannot hold case
    /// labels for both.
    /// </summary>
    public enum TabType
    {
        TempRemovableDrive,
        RemovableDrive = 0,
        DVDImport,
        EquipmentImport,
        HQ,
        Jobs,
        Workspace,
        Archive,
        Backup,
        DataLogs,
        RecyclingDirectory,
        Search,
        Equipment,
        Unknown,
        // The program's further tabs: drives and folders, imports, devices and lists.
        CdRom,
        DefinedWorkspace,
        Folder,
        ExternalFolder,
        ExternalJobSpace,
        ExternalJobs,
        LocalFolder,
        Qdrive,
        Inbox,
        Translation,
        Import,
        ImportCan,
        ImportItems,
        Shared,
        Uploads,
        Media,
        Modem,
        File,
        Settings,
        Products,
        SavedValues,
        XUnit,
        ST750,
        OtherProduct,
        UsbTicket
    }

    public enum TranscodeMode
    {
        Compatibility,
        Performance
    }

    public enum TroubleShootingCategory
    {
        None,
        BlackVideoIssue,
        BrokenDriverIssue,
        Lt1000CommunicationIssue,
        LoadFailureDisplay,
        FfdshowConfigurationIssue,
        UnknownErrorDisplay,
        Suggestion
    }

    public enum UpdateCompleteType
    {
        Complete,
        Cancelled,
        Error
    }

    /// <summary>
    /// Here None is 0; in UpdateCompleteType, 0 is Complete.
    /// </summary>
    public enum UpdateItemStatus
    {
        None,
        Success,
        Failure
    }

    public enum VideoCodec
    {
        Mpeg4,
        MJPEG
    }

    /// <summary>
    /// Large is 0 and values grow as views shrink: Medium 1, Small 2.
    /// </summary>
    public enum ViewType
    {
        Large,
        Medium,
        Small
    }

    /// <summary>
    /// Backed by uint and starting at 1, so Catalog is 2, Blob 3, Signer 4 and Certificate 5. 0
    /// names no member but is still the default value.
    /// </summary>
    internal enum WinTrustDataChoice : uint
    {
        File = 1,
        Catalog,
        Blob,
        Signer,
        Certificate
    }

    /// <summary>
    /// Each member is a single bit, so settings combine with |. For example, RevocationCheckChain |
    /// CacheOnlyUrlRetrieval is 0x1040, and HasFlag tests each bit.
    /// </summary>
    [Flags]
    internal enum WinTrustDataProvFlags : uint
    {
        UseIe4TrustFlag = 0x1,
        NoIe4ChainFlag = 0x2,
        NoPolicyUsageFlag = 0x4,
        RevocationCheckNone = 0x10,
        RevocationCheckEndCert = 0x20,
        RevocationCheckChain = 0x40,
        RevocationCheckChainExcludeRoot = 0x80,
        SaferFlag = 0x100,
        HashOnlyFlag = 0x200,
        UseDefaultOsverCheck = 0x400,
        LifetimeSigningFlag = 0x800,
        CacheOnlyUrlRetrieval = 0x1000,
        DisableMD2andMD4 = 0x2000
    }

    internal enum WinTrustDataRevocationChecks : uint
    {
        None,
        WholeChain
    }

    /// <summary>
    /// Ignore 0 through AutoCacheFlush 4 by position; Ignore is the default.
    /// </summary>
    internal enum WinTrustDataStateAction : uint
    {
        Ignore,
        Verify,
        Close,
        AutoCache,
        AutoCacheFlush
    }

    /// <summary>
    /// All is pinned to 1, so None is 2 here, not 0, followed by NoBad 3 and NoGood 4; 0 names
    /// nothing.
    /// </summary>
    internal enum WinTrustDataUIChoice : uint
    {
        All = 1,
        None,
        NoBad,
        NoGood
    }

    internal enum WinTrustDataUIContext : uint
    {
        Execute,
        Install
    }

    /// <summary>
    /// Backed by uint because most codes set the top bit. 0x800B0001, for example, exceeds
    /// int.MaxValue and would not fit an int-based enum. An unlisted result casts to an unnamed
    /// value for which Enum.IsDefined is false.
    /// </summary>
    internal enum WinVerifyTrustResult : uint
    {
        Success = 0,
        ProviderUnknown = 0x800B0001,
        ActionUnknown = 0x800B0002,
        SubjectFormUnknown = 0x800B0003,
        SubjectNotTrusted = 0x800B0004,
        FileNotSigned = 0x800B0100,
        SubjectExplicitlyDistrusted = 0x800B0111,
        SignatureOrFileCorrupt = 0x80096010,
        SubjectCertExpired = 0x800B0101,
        SubjectCertificateRevoked = 0x800B010C,
        UntrustedRoot = 0x800B0109
    }

    /// <summary>
    /// Values are positions, not bits: Offline 1 | ReadOnly 2 gives 3, which is Removable, so
    /// states cannot be combined. The values run from Online 0 to Recycletab 13.
    /// </summary>
    public enum WorkspaceStatus
    {
        Online,
        Offline,
        ReadOnly,
        Removable,
        ExternalDrive,
        // States that the program sets and checks on a workspace.
        NotConnected,
        Invalid,
        NotFormatted,
        LowSpace,
        RefreshRequired,
        LocalUser,
        CompanyUser,
        ConvertedToVideo,
        Recycletab
    }

    /// <summary>
    /// Default is 0 and RecycleBin 5; Import through Transfer follow as 6 to 9.
    /// </summary>
    public enum WorkspaceType
    {
        Default,
        Jobs,
        Archive,
        External,
        DataLog,
        RecycleBin,
        // Imported jobs, metrics, QDrive removable drives and transfer folders.
        Import,
        MetricsLink,
        QDrive,
        Transfer
    }
}

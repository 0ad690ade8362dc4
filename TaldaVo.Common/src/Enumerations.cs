namespace TaldaVo.Common
{
    /// <summary>
    /// Severity of a log entry or error. Holds every value that the libraries and programs log with.
    /// </summary>
    public enum ErrorSeverity
    {
        None,
        Trace,
        Verbose,
        Debug,
        Debugging,
        Development,
        Code,
        ProgramFlow,
        Extended,
        Standard,
        Normal,
        Info,
        Information,
        Informational,
        InformationalVerbose,
        InformationalDebug,
        InformationalDiagnostic,
        Confirmation,
        Attention,
        Caution,
        Nuisance,
        Recoverable,
        Warning,
        Medium,
        Major,
        High,
        Error,
        siERROR,
        Exception,
        ProgrammingError,
        Severe,
        Critical,
        Fatal
    }

    /// <summary>
    /// The library or program a log entry comes from.
    /// </summary>
    public enum LoggingLibrary
    {
        NotSet,
        DEFAULT_LOGGING_LIBRARY,
        ALLLOGGING,
        Common,
        TaldaVo,
        TaldaVoDotNetUtilities,
        TaldaVoData,
        TaldaVoMedia,
        Data,
        DataObject,
        DataCollection,
        SqliteDatabaseConnection,
        Development,
        ThrowException,
        Tests,
        PlaybackTests,
        LOG_HID,
        Hardware,
        Squid,
        Comm,
        Networking,
        Server,
        Link,
        MediaProcessing,
        Video_Processing,
        VideoTool,
        MediaPlayer,
        Recording,
        ConnectLink,
        ConnectLinkGui,
        Gui,
        GuiApplication,
        UserInterface,
        siNOTE_WINDOW,
        ReplayGui,
        Tablet,
        Gis,
        Drarario,
        SyviVex,
        SYVIVEX,
        HQTools,
        HqGeneralLogging,
        PRODUCTION,
        Application,
        CoreApplication,
        FullApplication,
        ConsoleLibrary,
        ActionOriented,
        EventLogLibrary,
        LocalLog,
        SeScanLogger,
        DeviceUpdate,
        Updater,
        UPDATER_TOOL,
        UpdateChanges,
        UploadService,
        UPLOAD_SERVICE
    }

    public enum ValidationStatus
    {
        Valid,
        NotValid
    }

    public enum TimeUnits
    {
        Unknown,
        Milliseconds,
        Seconds,
        Minutes,
        Hours
    }

    public enum DistanceUnits
    {
        Unknown,
        Millimeters,
        Meters,
        Inches,
        Feet
    }

    /// <summary>
    /// Which message of a validation error is shown: the user's or the developer's.
    /// </summary>
    public enum ErrorMessageDisplayMode
    {
        User,
        Developer
    }

    /// <summary>
    /// Kind of plug-in named by TaldaVoPlugInAttribute.
    /// </summary>
    public enum PluginType
    {
    }

    /// <summary>
    /// State of a monitored connection: a service reports Connected or Disconnected, the network
    /// reports Up or Down.
    /// </summary>
    public enum ConnectionState
    {
        Unknown,
        Connected,
        Disconnected,
        Up,
        Down
    }

    /// <summary>
    /// Which database a connection targets (Development to ProductionTest), or which database step
    /// failed (Write, InProgress, Transaction).
    /// </summary>
    public enum DataConnectionMode
    {
        Development,
        Simulation,
        Production,
        ProductionTest,
        Write,
        InProgress,
        Transaction
    }
}

namespace TorveZo.Logging
{
    /// <summary>
    /// Severity of a log entry, most severe first. Warn is the same level as WARNING.
    /// </summary>
    public enum LoggingLevel
    {
        Fatal,
        ERROR,
        WARNING,
        Warn = WARNING,
        Standard,
        Detailed,
        Verbose,
        Debug,
        Trace
    }
}

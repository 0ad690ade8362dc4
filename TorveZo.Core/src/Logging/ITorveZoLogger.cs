namespace TorveZo.Logging
{
    /// <summary>
    /// Writes log entries on behalf of the class given as T.
    /// </summary>
    public interface ITorveZoLogger
    {
        void WriteToLog<T>(LoggingLevel level, string message, params object[] args);
    }
}

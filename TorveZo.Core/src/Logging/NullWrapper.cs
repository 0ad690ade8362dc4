namespace TorveZo.Logging
{
    /// <summary>
    /// The null logger, used where no logger is handed in: it drops every entry.
    /// </summary>
    public class NullWrapper : ITorveZoLogger
    {
        public void WriteToLog<T>(LoggingLevel level, string message, params object[] args)
        {
        }
    }
}

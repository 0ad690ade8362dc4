namespace TaldaVo.Common.Interfaces
{
    /// <summary>
    /// The sink that log entries are written to; Logger.GetLogger returns the shared one.
    /// </summary>
    public interface ILogger
    {
        void CreateLogEntry(LoggedMessageInfo messageInfo);
    }
}

using System;
using System.Diagnostics;
using System.Text;
using TaldaVo.Common.Interfaces;

namespace TaldaVo.Common
{
    /// <summary>
    /// The shared log sink. Each entry is written as one line (time, severity, library, class,
    /// method, developer and user messages, then any exception) to System.Diagnostics.Trace, so
    /// the program's trace listeners (set in its .config or code) decide where the log file is.
    /// </summary>
    public class Logger : ILogger
    {
        private static readonly Logger s_logger = new Logger();
        private readonly object m_lock = new object();

        private Logger()
        {
        }

        public static ILogger GetLogger()
        {
            return s_logger;
        }

        public void CreateLogEntry(LoggedMessageInfo messageInfo)
        {
            if (messageInfo == null)
            {
                return;
            }

            var entry = new StringBuilder();
            entry.AppendFormat("{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}",
                               DateTime.Now, messageInfo.Severity, messageInfo.LoggingTrace, messageInfo.ClassName,
                               messageInfo.MethodName, messageInfo.DeveloperMessage, messageInfo.UserMessage);
            if (messageInfo.Exception != null)
            {
                entry.AppendFormat("\t{0}: {1}", messageInfo.Exception.GetType().FullName, messageInfo.Exception.Message);
                entry.AppendLine();
                entry.Append(messageInfo.StackTrace);
            }

            lock (m_lock)
            {
                Trace.WriteLine(entry.ToString());
                Trace.Flush();
            }
        }
    }
}

/*
 * Resolves the log path the same way as the simple listener, but hands the result to the base text
 * writer listener, which keeps its own writer on that file instead of reopening it per message.
 */
using System.Diagnostics;
using System.IO;
using TaldaVo.Common;

namespace TaldaVo.ConnectLink.Common.Logging
{
    class SyviVexTextWriterTraceListener : TextWriterTraceListener
    {
        private static string PrepareLogFilePath(string path)
        {
            string logFile = string.Empty;
            if (Path.GetDirectoryName(path).Length <= 0)
            {
                string logs = Utilities.LoggingPath; ;

                if (!Directory.Exists(logs))
                {
                    Directory.CreateDirectory(logs);
                }

                FileInfo fileInfo = new FileInfo(System.IO.Path.Combine(logs, System.IO.Path.GetFileName(path)));

                if (fileInfo.Exists && fileInfo.Length > 5120000)//5M
                {
                    FileEx.TryDelete(fileInfo.FullName, true);
                }

                logFile = fileInfo.FullName;
            }
            else
            {
                logFile = path;
            }

            return logFile;
        }

        /// <summary>
        /// The path is resolved inside the base constructor call, so the directory creation and the
        /// size-based deletion happen before the base listener receives the path.
        /// </summary>
        public SyviVexTextWriterTraceListener(string path)
            : base(PrepareLogFilePath(path))
        {
        }
    }
}

/*
 * Sends trace output to a log file whose path is resolved once in the constructor. A bare file
 * name is placed in the shared logging directory, and an existing file there over the size limit
 * is removed first.
 */
using System.Diagnostics;
using System.IO;
using TaldaVo.Common;

namespace TaldaVo.ConnectLink.Common.Logging
{
    public class SyviVexSimpleTextWriterTraceListener : TraceListener
    {
        private string m_logFile = string.Empty;
        public SyviVexSimpleTextWriterTraceListener(string path)
        {
            m_logFile = PrepareLogFilePath(path);
        }
        private static string PrepareLogFilePath(string path)
        {
            string logFile = string.Empty;
            // A path with no directory part, such as "app.log", gives an empty directory name
            // here. Any path with a directory is used as given, with no size check.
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
        public override void WriteLine(string message)
        {
            // The file is opened in append mode and disposed on each call, so no handle stays open
            // between messages.
            StreamWriter writer = new StreamWriter(m_logFile, true);
            writer.WriteLine(message);
            writer.Dispose();
        }

        public override void Write(string message)
        {
            StreamWriter writer = new StreamWriter(m_logFile, true);
            writer.Write(message);
            writer.Dispose();
        }
    }
}

using System;
using System.IO;
using System.Reflection;

namespace TorveZo.Hqx.Common
{
    /// <summary>
    /// Well-known folders, file paths and names used by the service, the tray notifier and the tasks.
    /// </summary>
    public static class Path
    {
        public static class SyviVex
        {
            public const string ProductName = "SyviVex";

            /// <summary>
            /// Shared data folder of the product; created on first use.
            /// </summary>
            private static string DataFolder
            {
                get { return CreatedFolder(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TorveZo", ProductName); }
            }

            /// <summary>
            /// Folder of the service's task archives (*.task); created on first use.
            /// </summary>
            public static string TaskData
            {
                get { return CreatedFolder(DataFolder, "TaskData"); }
            }

            /// <summary>
            /// Folder that downloaded updates go into, one subfolder per version; created on first use.
            /// </summary>
            public static string InstallAndUpdate
            {
                get { return CreatedFolder(DataFolder, "InstallAndUpdate"); }
            }

            /// <summary>
            /// The product's program, installed beside the running program.
            /// </summary>
            public static string ApplicationExecutablePath
            {
                get
                {
                    var entry = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                    return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(entry.Location), ProductName + ".exe");
                }
            }

            private static string CreatedFolder(params string[] parts)
            {
                var path = System.IO.Path.Combine(parts);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }

        /// <summary>
        /// Names the Google API clients (Drive, YouTube) sign in with.
        /// </summary>
        public static class Google
        {
            public const string ApiClientName = "<GOOGLE_CLIENT_ID>";
            public const string ApiSecret = "<GOOGLE_CLIENT_SECRET>";
            public const string ApiUserName = "hqx_service_user";
            public const string ApiApplicationName = "HQX";
            public const string PrivacyStatus = "unlisted";

            public static string BuildYouTubeUrl(string videoId)
            {
                return "https://www.youtube.com/watch?v=" + videoId;
            }
        }
    }
}

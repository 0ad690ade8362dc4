namespace TorveZo.Hqx.Service.Engine.Tasks.Suru
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// For pack status updates
    /// </summary>
    public class UpdateInfo
    {
        /// <summary>
        /// The display name of the product e.g. "HQX", "FreePort"
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// The file download source
        /// </summary>
        public string SourceUrl { get; set; }

        /// <summary>
        /// The desintation path and file name for the update
        /// </summary>
        public string DestinationFileName { get; set; }

        /// <summary>
        /// The command line argument to be passed to the update file
        /// </summary>
        public string CommandLine { get; set; }

        /// <summary>
        /// An option command to run instead of MSI
        /// </summary>
        public string Command { get; set; }

        /// <summary>
        /// Update date
        /// </summary>
        public DateTime UpdateDateTime { get; set; }

        /// <summary>
        /// possible updated version of product e.g. "2.0.0.9869"
        /// </summary>
        public string LatestVersion { get; set; }

        /// <summary>
        /// The CRC to use to check the download integrity of the update file
        /// </summary>
        public string CRC { get; set; }

        /// <summary>
        /// lines of changes designated in release file
        /// </summary>
        public List<string> Changes { get; set; }
    }
}

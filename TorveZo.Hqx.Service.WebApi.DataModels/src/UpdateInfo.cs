/*
 * Describes one available update for callers: the product, where to fetch it and the file name to
 * save it under, the command and its arguments, the date, the latest version, a CRC and the change
 * lines. Changes is null until set.
 */
using System;
using System.Collections.Generic;

namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class UpdateInfo
    {
        public string ProductName { get; set; }
        public string SourceUrl { get; set; }
        public string DestinationFileName { get; set; }
        public string CommandLine { get; set; }
        public string Command { get; set; }
        public DateTime UpdateDateTime { get; set; }
        public string LatestVersion { get; set; }
        public string CRC { get; set; }
        public List<string> Changes { get; set; }
    }
}

/*
 * Holds the name and folder path of a job file for the recent-files list, both set at construction
 * and changeable afterwards.
 */
using System.Xml.Serialization;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Common.RecentFileList
{
    public class RecentJobFile
    {
        public RecentJobFile(string name, string folder)
        {
            Name = name;
            FolderPath = folder;
        }

        public string Name { get; set; }

        public string FolderPath { get; set; }
    }
}

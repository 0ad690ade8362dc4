/*
 * Result of a download: where the file was written and its display name.
 */
using System.CodeDom;

namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class FileDownloadTaskOutputData : TaskOutputData
    {
        public string FilePath;
        public string DisplayName;
    }
}

/*
 * Download inputs: source path, destination path, display name and a CRC string.
 */
namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class FileDownloadTaskStartData
    {
        public string DownloadPath;
        public string DestinationPath;
        public string DisplayName;
        public string CRC;
    }
}

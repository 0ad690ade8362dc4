/*
 * Inputs for an FTP upload: server URL, local file, login name and password, and a subfolder at
 * the destination.
 */
namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class FtpUploadTaskStartData
    {
        public string Url;
        public string LocalFilePath;
        public string Username;
        public string Password;
        public string DestinationSubfolder;
    }
}

/*
 * Inputs for a Google Drive upload: an upload id, the file path and a credential token.
 */
namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class GoogleDriveUploadTaskStartData
    {
        public string UploadId;
        public string FilePath;
        public string CredentialToken;
    }
}

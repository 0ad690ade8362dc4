/*
 * Inputs for a YouTube upload: file path, description, upload id and a credential token of any
 * type.
 */
namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class YouTubeUploadTaskStartData
    {
        public string FilePath;
        public string Description;
        public string UploadId;
        public object CredentialToken;
    }
}

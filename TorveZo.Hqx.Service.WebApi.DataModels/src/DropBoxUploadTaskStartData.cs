/*
 * Inputs for a Dropbox upload: the local file, where to put it, an app key and an upload id.
 */
namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class DropBoxUploadTaskStartData
    {
        public string LocalFilePath;
        public string UploadDestination;
        public string AppKey;
        public string UploadId;
    }
}

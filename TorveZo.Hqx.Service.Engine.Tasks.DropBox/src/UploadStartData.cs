/*
 * Inputs for one upload: an id, the local file, the destination folder and the app key.
 */
namespace TorveZo.Hqx.Service.Engine.Tasks.DropBox
{
    public class UploadStartData
    {
        public string UploadId;

        public string LocalFilePath;
        public string UploadDestination;

        public string AppKey;


    }
}

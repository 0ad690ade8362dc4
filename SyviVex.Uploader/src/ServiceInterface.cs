using UploadServiceCommon.Service;

namespace SyviVex.Uploader
{
    /// <summary>
    /// The program's one connection to the upload services: QueueCommands sends through it.
    /// </summary>
    public static class ServiceInterface
    {
        public static readonly UploadServiceConnector Connector = new UploadServiceConnector();
    }
}

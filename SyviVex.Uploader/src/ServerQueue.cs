using UploadServiceCommon.Service;

namespace SyviVex.Uploader
{
    /// <summary>
    /// A queue held by an upload service: the service it lives on and its id there.
    /// </summary>
    public class ServerQueue
    {
        public Server Server { get; set; }
        public string QueueId { get; set; }
    }
}

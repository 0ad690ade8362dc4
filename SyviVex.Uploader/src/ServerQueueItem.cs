namespace SyviVex.Uploader
{
    /// <summary>
    /// An item of a queue held by an upload service.
    /// </summary>
    public class ServerQueueItem
    {
        public string ItemId { get; set; }
        public ServerQueue ParentQueue { get; set; }
    }
}

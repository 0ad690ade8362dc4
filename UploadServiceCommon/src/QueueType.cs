/*
 * Kinds of upload queue, with Unknown first as default.
 */
namespace UploadServiceCommon
{
    public enum QueueType
    {
        Unknown,
        Connect,
        ConnectJob,
        NullService,
        Ftp
    }
}

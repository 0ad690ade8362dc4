/*
 * Lifecycle states of queued work, with Unknown as the zero default.
 */
namespace UploadServiceCommon
{
    public enum Status
    {
        Unknown,
        Completed,
        Canceled,
        Errored,
        Pending,
        Active,
        Deleted,
        CompletedWithErrors,
        AwaitingRetry,
        WaitingForReview,
        Initializing,
        Failed,
        Stopped,
        Paused
    }
}

/*
 * Kinds of change that can be applied to a queue.
 */
namespace UploadServiceCommon
{
    public enum QueueAction
    {
        Add,
        Cancel,
        Delete,
        Modify
    }
}

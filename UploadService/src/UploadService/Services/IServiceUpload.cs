/*
 * Declares one operation that uploads a queue item for a task and returns a Status.
 */
using UploadService.Uploading;
using UploadServiceCommon;

namespace UploadService.Services
{    
    public interface IServiceUpload
    {                
        Status UploadQueueItem(QueueItem queueItem, ThreadedQueueTask queueTask);
    }
}

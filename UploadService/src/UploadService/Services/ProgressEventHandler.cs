/*
 * Handler signature for progress events: a sender plus ProgressEventArgs.
 */
namespace UploadService.Services
{
    public delegate void ProgressEventHandler(object sender, ProgressEventArgs args);
}

using SyviVex.Uploader;

namespace ConnectLink.Controls
{
    /// <summary>
    /// The job's upload to GALBERIX Connect, as the upload service holds it: ConfirmTruncating
    /// cancels it when the user declines to have fields truncated.
    /// </summary>
    public static class GalberixUploadDetails
    {
        /// <summary>
        /// The upload service queue of the upload under way, or null when there is none.
        /// </summary>
        public static ServerQueue CurrentQueue { get; set; }

        public static void CancelJob()
        {
            if (CurrentQueue == null)
                return;
            QueueCommands.CancelQueue(CurrentQueue);
            CurrentQueue = null;
        }
    }
}

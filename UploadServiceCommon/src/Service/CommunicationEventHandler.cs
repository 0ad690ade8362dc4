/*
 * Signature for handlers receiving communication events with their event arguments.
 */
namespace UploadServiceCommon.Service
{
    public delegate void CommunicationEventHandler(object sender, CommunicationEventArgs args);
}

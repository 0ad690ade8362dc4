/*
 * Lists whether a drive event reports a connection or a disconnection.
 */
namespace TorveZo.Hqx.Service.Engine.Drive
{
    public enum DriveDetectionEventType
    {
        Connected,
        Disconnected
    }
}

/*
 * Lists device states, numbered from zero in the order declared, so a status field that was never
 * set reads as Idle.
 */
namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public enum DeviceStatusCode
    {
        Idle,
        Connected,
        Disconnected,
        Error,
        TimedOut,
        WaitingForResource,
        Added,
        LongTimeNotSeen,
        Removed,
        Unknown
    }
}

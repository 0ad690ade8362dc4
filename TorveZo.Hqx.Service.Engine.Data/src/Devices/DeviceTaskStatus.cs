namespace TorveZo.Hqx.Service.Engine.Devices
{
    public enum DeviceTaskStatus
    {
        Added,
        LongTimeNotSeen,
        Removed
    }
}

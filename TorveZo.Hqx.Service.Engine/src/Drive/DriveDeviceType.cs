/*
 * Names the kind of device that a drive event refers to.
 */
namespace TorveZo.Hqx.Service.Engine.Drive
{
    public enum DriveDeviceType
    {
        Drive,
        UsbDevice
    }
    
}

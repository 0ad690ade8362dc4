/*
 * Carries the result of a device connection: a task id, the device status and an error text.
 */
namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class DeviceConnectionData
    {
        public string TaskId;
        public DeviceStatusCode Status;
        public string Error;
    }
}

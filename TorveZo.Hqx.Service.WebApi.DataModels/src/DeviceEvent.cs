/*
 * Describes one device change: which device, what happened, its kind and its status. The two Text
 * properties render the enums through ToString, which gives the member name, or the number for an
 * undefined value.
 */
namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class DeviceEvent
    {
        public string DeviceId;
        public object Device;

        public DeviceEventCode EventCode;

        public DeviceType Type;   
        public DeviceStatusCode Status;

        public string EventCodeText { get { return EventCode.ToString(); } }
        public string StatusText { get { return Status.ToString(); } }
    }
}

/*
 * Lists the three kinds of device change; Added is zero and so is the default.
 */
namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public enum DeviceEventCode
    {
        Added,
        Removed,
        StatusUpdated
    }
}

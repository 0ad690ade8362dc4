/*
 * Names the two device kinds; Drive is zero and so is the default.
 */
namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public enum DeviceType
    {
        Drive,
        SSDP
        
    }
}

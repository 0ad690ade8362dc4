/*
 * A Device whose constructor sets Type to the shared static name "DriveDevice".
 */
namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class DriveDevice : Device
    {
        public static string DefaultTypeName = "DriveDevice";

        public DriveDevice()
        {
            Type = DefaultTypeName;
        }
    }
}

/*
 * Output of a dummy task: a tick count held as a ushort, and a guid string.
 */
namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class DummyTaskOutputData : TaskOutputData
    {
        public ushort TotalTicks;
        public string Guid;
    }
}

/*
 * Pacing inputs: the delay per jump, the items per jump and the total item count.
 */
namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class DummyTaskStartData
    {
        public int MillisecondsPerJump;
        public int ItemsPerJump;
        public int TotalItems;
    }
}

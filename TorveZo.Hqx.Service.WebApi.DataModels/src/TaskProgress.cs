namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    /// <summary>
    /// Progress within a step plus overall step position.
    /// </summary>
    public class TaskProgress
    {
        public string TaskId;
        public ulong ItemsDone;
        public ulong ItemsTotal;
        public ushort Step;
        public ushort NumberOfSteps;
        public string StepName;        
    }
}

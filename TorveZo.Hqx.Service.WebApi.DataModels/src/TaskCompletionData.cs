namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    /// <summary>
    /// Reports how a task ended, with its optional result.
    /// </summary>
    public class TaskCompletionData
    {
        public string TaskId;
        public TaskStatusCode Status;
        public string Error;

        public virtual TaskOutputData OutputData { get; set; }
    }
}

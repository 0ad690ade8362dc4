namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    /// <summary>
    /// Notice raised when a task is added, removed or changes status.
    /// </summary>
    public class TaskEvent
    {
        public string TaskId;
  
        public TaskEventCode EventCode;
        public TaskStatusCode Status;

        public string EventCodeText { get { return EventCode.ToString(); } }
        public string StatusText { get { return Status.ToString(); } }
    }
}

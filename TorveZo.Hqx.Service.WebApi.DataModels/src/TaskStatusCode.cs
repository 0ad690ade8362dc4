namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    /// <summary>
    /// Success is 0 and is the default Status of a new Task, even before it runs.
    /// </summary>
    public enum TaskStatusCode
    {
        Success,
        Failed,
        Cancelled,
        Aborted,
        TimedOut,
        Idle,
        Scheduled,
        WaitingForResource,
        Running,
        Paused,
        Pausing,
        Warning,
        Unknown,
        ReadyForRetry,
        Queued,
        Starting,
        Resuming,
        Stopped,
        Initializing,
        Pending,
        RunningHalted
    }
}

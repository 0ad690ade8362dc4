namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    /// <summary>
    /// Kind of change in a TaskEvent.
    /// </summary>
    public enum TaskEventCode
    {
        Added,
        Removed,
        StatusUpdated,
        Pending,
        Cancelled,
        ProcessingStarted,
        Queued,
        Complete,
        Started
    }
}

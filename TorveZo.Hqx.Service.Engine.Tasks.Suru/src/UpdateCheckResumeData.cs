/*
 * Resume state for the update check task, carrying a count of finished items.
 */
namespace TorveZo.Hqx.Service.Engine.Tasks.Suru
{
    /// <summary>
    /// Used only when the task has been sleeping/suspended for a period of time.
    /// </summary>
    public class UpdateCheckResumeData : ThreadTaskResumeData
    {
        public int ItemsDone;
    }
}

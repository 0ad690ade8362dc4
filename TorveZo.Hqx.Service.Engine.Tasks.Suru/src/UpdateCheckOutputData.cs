/*
 * Holds the list of update descriptions that the update check task fills in when it runs.
 */
namespace TorveZo.Hqx.Service.Engine.Tasks.Suru
{
    using System.Collections.Generic;

    /// <summary>
    /// Used to get the results of the update check task
    /// </summary>
    public class UpdateCheckOutputData : ThreadTaskOutputData
    {
        public List<UpdateInfo> Updates = new List<UpdateInfo>();
    }
}

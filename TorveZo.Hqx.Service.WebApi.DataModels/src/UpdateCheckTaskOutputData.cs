/*
 * Result of an update check: the list of updates found, which is null until assigned.
 */
using System.Collections.Generic;

namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class UpdateCheckTaskOutputData : TaskOutputData
    {
        public List<UpdateInfo> UpdateList { get; set; }
    }
}

/*
 * A Task for an update check, with its own start data and an OutputData property that keeps only
 * UpdateCheckTaskOutputData.
 */
using System;

namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class UpdateCheckTask : Task
    {
        public static string DefaultTypeName = "UpdateCheckTask";

        public UpdateCheckTaskStartData StartData = new UpdateCheckTaskStartData();

        private UpdateCheckTaskOutputData _outputData;

        public UpdateCheckTask()
        {
            Type = DefaultTypeName;
        }

        public override TaskOutputData OutputData
        {
            get { return _outputData; }
            // Any other output type is stored as null, so the getter then returns null.
            set { _outputData = (value as UpdateCheckTaskOutputData); }
        }
    }
}

/*
 * A Task for a YouTube search, with its own start data and an OutputData property that keeps only
 * YouTubeRetrieveTaskOutputData.
 */
using System;

namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class YouTubeRetrieveTask : Task
    {
        public static string DefaultTypeName = "YouTubeRetrieveTask";

        public YouTubeRetrieveTaskStartData StartData = new YouTubeRetrieveTaskStartData();

        private YouTubeRetrieveTaskOutputData _outputData;

        public YouTubeRetrieveTask()
        {
            Type = DefaultTypeName;
        }

        public override TaskOutputData OutputData
        {
            get { return _outputData; }
            // Any other output type becomes null through the as cast.
            set { _outputData = (value as YouTubeRetrieveTaskOutputData); }
        }
    }
}

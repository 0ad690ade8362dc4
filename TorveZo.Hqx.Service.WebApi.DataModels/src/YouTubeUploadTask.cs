/*
 * A Task for a YouTube upload, with its own start data and an OutputData property that keeps only
 * YouTubeUploadTaskOutputData.
 */
using System;

namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class YouTubeUploadTask : Task
    {
        public static string DefaultTypeName = "YouTubeUploadTask";

        public YouTubeUploadTaskStartData StartData = new YouTubeUploadTaskStartData();

        private YouTubeUploadTaskOutputData _outputData;

        public YouTubeUploadTask()
        {
            Type = DefaultTypeName;
        }

        public override TaskOutputData OutputData
        {
            get { return _outputData; }
            // Any other output type is stored as null.
            set { _outputData = value as YouTubeUploadTaskOutputData; }
        }
    }
}

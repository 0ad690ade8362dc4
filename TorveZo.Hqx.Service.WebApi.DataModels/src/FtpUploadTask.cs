/*
 * A Task for an FTP upload, with its own start data and an OutputData property that keeps only
 * FtpUploadTaskOutputData.
 */
using System;

namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class FtpUploadTask : Task
    {
        public static string DefaultTypeName = "FtpUploadTask";

        public FtpUploadTaskStartData StartData = new FtpUploadTaskStartData();

        private FtpUploadTaskOutputData _outputData;

        public FtpUploadTask()
        {
            Type = DefaultTypeName;
        }

        public override TaskOutputData OutputData
        {
            get { return _outputData; }
            // Any other output type is stored as null.
            set { _outputData = (value as FtpUploadTaskOutputData); }
        }
    }

}

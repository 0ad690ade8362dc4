/*
 * A Task for a file download, with its own start data and an OutputData property that keeps only
 * FileDownloadTaskOutputData.
 */
using System;

namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class FileDownloadTask : Task
    {
        public static string DefaultTypeName = "FileDownloadTask";

        public FileDownloadTaskStartData StartData = new FileDownloadTaskStartData();

        private FileDownloadTaskOutputData _outputData;

        public FileDownloadTask()
        {
            Type = DefaultTypeName;
        }

        public override TaskOutputData OutputData
        {
            get { return _outputData; }
            // Other output types become null through the as cast.
            set { _outputData = value as FileDownloadTaskOutputData; }
        }
    }

}

/*
 * A Task for a Google Drive upload that carries its start data and keeps only Google Drive output
 * data.
 */
using System;
using System.CodeDom;

namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class GoogleDriveUploadTask : Task
    {
        public static string DefaultTypeName = "GoogleDriveUploadTask";

        public GoogleDriveUploadTaskStartData StartData = new GoogleDriveUploadTaskStartData();

        private GoogleDriveUploadTaskOutputData _outputData;

        public GoogleDriveUploadTask()
        {
            Type = DefaultTypeName;
        }

        public override TaskOutputData OutputData
        {
            get { return _outputData; }
            // The as cast turns any other output type into null, so reading OutputData afterwards
            // gives null.
            set { _outputData = value as GoogleDriveUploadTaskOutputData; }
        }
    }
}

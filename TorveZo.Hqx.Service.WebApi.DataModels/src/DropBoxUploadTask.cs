/*
 * A Task for a Dropbox upload that carries its start data and accepts only Dropbox-typed output
 * data.
 */
using System;
using System.CodeDom;

namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class DropBoxUploadTask : Task
    {
        public static string DefaultTypeName = "DropBoxUploadTask";

        public DropBoxUploadTaskStartData StartData = new DropBoxUploadTaskStartData();

        private DropBoxUploadTaskOutputData _outputData;

        /// <summary>
        /// Shared by every instance and separate from StartData.AppKey, which each task carries on
        /// its own.
        /// </summary>
        public static string AppKey = "YOUR_DROPBOX_APP_KEY";

        public DropBoxUploadTask()
        {
            Type = DefaultTypeName;
        }

        public override TaskOutputData OutputData
        {
            get { return _outputData; }
            // The as cast stores null for any other TaskOutputData type, so the getter then
            // returns null.
            set { _outputData = (value as DropBoxUploadTaskOutputData); }
        }
    }
}

/*
 * Result of an FTP upload: a byte count as a long, a URL and a guid. This Url is separate from the
 * base Url field.
 */
using System;

namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class FtpUploadTaskOutputData : TaskOutputData
    {
        public long BytesUploaded;
        public string Url;
        public string Guid;
    }
}

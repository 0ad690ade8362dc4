// Stand-in for Google.Apis.Drive.v3 (not served here): the members that the Drive upload task calls.
// Uploads go through the served Google.Apis resumable upload to the Google API stand-in
// (stubs/GoogleApiServer) at the app setting "GoogleApiUrl", by default http://127.0.0.1:6994/.
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.Drive.v3
{
    public class DriveService : BaseClientService
    {
        internal static readonly string ApiUrl = ConfigurationManager.AppSettings["GoogleApiUrl"] ?? "http://127.0.0.1:6994/";

        public DriveService(Initializer initializer) : base(initializer)
        {
            Files = new FilesResource(this);
        }

        public override string Name { get { return "drive"; } }
        public override string BaseUri { get { return BaseUriOverride ?? ApiUrl + "drive/v3/"; } }
        public override string BasePath { get { return "drive/v3/"; } }
        public override IList<string> Features { get { return new string[0]; } }

        public virtual FilesResource Files { get; private set; }

        public class Scope
        {
            public static string Drive = "https://www.googleapis.com/auth/drive";
            public static string DriveFile = "https://www.googleapis.com/auth/drive.file";
        }
    }

    public class FilesResource
    {
        private readonly IClientService _service;

        public FilesResource(IClientService service)
        {
            _service = service;
        }

        public virtual CreateMediaUpload Create(Data.File body, Stream stream, string contentType)
        {
            return new CreateMediaUpload(_service, body, stream, contentType);
        }

        public class CreateMediaUpload : ResumableUpload<Data.File, Data.File>
        {
            public CreateMediaUpload(IClientService service, Data.File body, Stream stream, string contentType)
                : base(service, "/upload/drive/v3/files", "POST", stream, contentType)
            {
                Body = body;
            }

            [RequestParameter("fields", RequestParameterType.Query)]
            public virtual string Fields { get; set; }
        }
    }
}

namespace Google.Apis.Drive.v3.Data
{
    public class File
    {
        [JsonProperty("id")]
        public virtual string Id { get; set; }

        [JsonProperty("name")]
        public virtual string Name { get; set; }

        [JsonProperty("webViewLink")]
        public virtual string WebViewLink { get; set; }
    }
}

// Stand-in for Google.Apis.YouTube.v3 (not served here): the members that the YouTube upload and
// retrieve tasks call. Requests go through the served Google.Apis request and resumable upload code to
// the Google API stand-in (stubs/GoogleApiServer) at the app setting "GoogleApiUrl", by default
// http://127.0.0.1:6994/.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util;
using Google.Apis.YouTube.v3.Data;

namespace Google.Apis.YouTube.v3
{
    public class YouTubeService : BaseClientService
    {
        internal static readonly string ApiUrl = ConfigurationManager.AppSettings["GoogleApiUrl"] ?? "http://127.0.0.1:6994/";

        public YouTubeService(Initializer initializer) : base(initializer)
        {
            Videos = new VideosResource(this);
            Channels = new ChannelsResource(this);
            PlaylistItems = new PlaylistItemsResource(this);
        }

        public override string Name { get { return "youtube"; } }
        public override string BaseUri { get { return BaseUriOverride ?? ApiUrl + "youtube/v3/"; } }
        public override string BasePath { get { return "youtube/v3/"; } }
        public override IList<string> Features { get { return new string[0]; } }

        public virtual VideosResource Videos { get; private set; }
        public virtual ChannelsResource Channels { get; private set; }
        public virtual PlaylistItemsResource PlaylistItems { get; private set; }

        public class Scope
        {
            public static string YoutubeUpload = "https://www.googleapis.com/auth/youtube.upload";
            public static string YoutubeReadonly = "https://www.googleapis.com/auth/youtube.readonly";
        }
    }

    public abstract class YouTubeListRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        protected YouTubeListRequest(IClientService service, string part) : base(service)
        {
            Part = part;
            InitParameters();
        }

        [RequestParameter("part", RequestParameterType.Query)]
        public virtual string Part { get; private set; }

        public override string HttpMethod { get { return "GET"; } }

        protected void AddQueryParameters(params string[] names)
        {
            foreach (var name in names)
            {
                RequestParameters.Add(name, new Parameter { Name = name, IsRequired = name == "part", ParameterType = "query" });
            }
        }
    }

    public class VideosResource
    {
        private readonly IClientService _service;

        public VideosResource(IClientService service)
        {
            _service = service;
        }

        public virtual InsertMediaUpload Insert(Video body, string part, Stream stream, string contentType)
        {
            return new InsertMediaUpload(_service, body, part, stream, contentType);
        }

        public class InsertMediaUpload : ResumableUpload<Video, Video>
        {
            public InsertMediaUpload(IClientService service, Video body, string part, Stream stream, string contentType)
                : base(service, "/upload/youtube/v3/videos", "POST", stream, contentType)
            {
                Body = body;
                Part = part;
            }

            [RequestParameter("part", RequestParameterType.Query)]
            public virtual string Part { get; private set; }
        }
    }

    public class ChannelsResource
    {
        private readonly IClientService _service;

        public ChannelsResource(IClientService service)
        {
            _service = service;
        }

        public virtual ListRequest List(string part)
        {
            return new ListRequest(_service, part);
        }

        public class ListRequest : YouTubeListRequest<ChannelListResponse>
        {
            public ListRequest(IClientService service, string part) : base(service, part)
            {
            }

            [RequestParameter("mine", RequestParameterType.Query)]
            public virtual bool? Mine { get; set; }

            public override string MethodName { get { return "list"; } }
            public override string RestPath { get { return "channels"; } }

            protected override void InitParameters()
            {
                base.InitParameters();
                AddQueryParameters("part", "mine");
            }
        }
    }

    public class PlaylistItemsResource
    {
        private readonly IClientService _service;

        public PlaylistItemsResource(IClientService service)
        {
            _service = service;
        }

        public virtual ListRequest List(string part)
        {
            return new ListRequest(_service, part);
        }

        public class ListRequest : YouTubeListRequest<PlaylistItemListResponse>
        {
            public ListRequest(IClientService service, string part) : base(service, part)
            {
            }

            [RequestParameter("playlistId", RequestParameterType.Query)]
            public virtual string PlaylistId { get; set; }

            [RequestParameter("maxResults", RequestParameterType.Query)]
            public virtual long? MaxResults { get; set; }

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public virtual string PageToken { get; set; }

            public override string MethodName { get { return "list"; } }
            public override string RestPath { get { return "playlistItems"; } }

            protected override void InitParameters()
            {
                base.InitParameters();
                AddQueryParameters("part", "playlistId", "maxResults", "pageToken");
            }
        }
    }
}

namespace Google.Apis.YouTube.v3.Data
{
    public class Video
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public virtual string Id { get; set; }
        [Newtonsoft.Json.JsonProperty("snippet")]
        public virtual VideoSnippet Snippet { get; set; }
        [Newtonsoft.Json.JsonProperty("status")]
        public virtual VideoStatus Status { get; set; }
    }

    public class VideoSnippet
    {
        [Newtonsoft.Json.JsonProperty("title")]
        public virtual string Title { get; set; }
        [Newtonsoft.Json.JsonProperty("description")]
        public virtual string Description { get; set; }
    }

    public class VideoStatus
    {
        [Newtonsoft.Json.JsonProperty("privacyStatus")]
        public virtual string PrivacyStatus { get; set; }
    }

    public class ChannelListResponse
    {
        public virtual IList<Channel> Items { get; set; }
    }

    public class Channel
    {
        public virtual ChannelContentDetails ContentDetails { get; set; }
    }

    public class ChannelContentDetails
    {
        public virtual RelatedPlaylistsData RelatedPlaylists { get; set; }

        public class RelatedPlaylistsData
        {
            public virtual string Uploads { get; set; }
        }
    }

    public class PlaylistItemListResponse
    {
        public virtual IList<PlaylistItem> Items { get; set; }
        public virtual string NextPageToken { get; set; }
    }

    public class PlaylistItem
    {
        public virtual PlaylistItemSnippet Snippet { get; set; }
    }

    public class PlaylistItemSnippet
    {
        public virtual string ChannelId { get; set; }
        public virtual string ChannelTitle { get; set; }
        public virtual string Description { get; set; }
        public virtual string ETag { get; set; }
        public virtual string PlaylistId { get; set; }
        public virtual long? Position { get; set; }
        [Newtonsoft.Json.JsonProperty("publishedAt")]
        public virtual string PublishedAtRaw { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public virtual DateTime? PublishedAt
        {
            get { return PublishedAtRaw == null ? (DateTime?)null : DateTime.Parse(PublishedAtRaw, null, System.Globalization.DateTimeStyles.RoundtripKind); }
        }
        public virtual string Title { get; set; }
        public virtual ResourceId ResourceId { get; set; }
    }

    public class ResourceId
    {
        public virtual string ChannelId { get; set; }
        public virtual string ETag { get; set; }
        public virtual string Kind { get; set; }
        public virtual string PlaylistId { get; set; }
        public virtual string VideoId { get; set; }
    }
}

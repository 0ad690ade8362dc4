// Stand-in for the Dropbox.Api client library (not served here): only the members that
// TorveZo.Hqx.Service.Engine.Tasks.DropBox.UploadTask calls. It talks to the Dropbox stand-in
// (stubs/DropboxServer) at the app setting "DropboxApiUrl", by default http://127.0.0.1:6993/.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Dropbox.Api.Files;
using Dropbox.Api.Sharing;

namespace Dropbox.Api
{
    public class DropboxClient
    {
        internal static readonly string ApiUrl = ConfigurationManager.AppSettings["DropboxApiUrl"] ?? "http://127.0.0.1:6993/";
        private readonly HttpClient _http;

        public DropboxClient(string oauth2AccessToken)
        {
            _http = new HttpClient { BaseAddress = new Uri(ApiUrl) };
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", oauth2AccessToken);
            Files = new FilesUserRoutes(this);
            Sharing = new SharingUserRoutes(this);
        }

        public FilesUserRoutes Files { get; private set; }
        public SharingUserRoutes Sharing { get; private set; }

        internal async Task<string> Call(string route, Stream body, params string[] args)
        {
            var query = string.Join("&", Enumerable.Range(0, args.Length / 2).Select(i => args[2 * i] + "=" + Uri.EscapeDataString(args[2 * i + 1])).ToArray());
            var content = body != null ? (HttpContent)new StreamContent(body) : new ByteArrayContent(new byte[0]);
            var response = await _http.PostAsync(route + "?" + query, content);
            var text = await response.Content.ReadAsStringAsync();
            if (response.StatusCode == HttpStatusCode.Conflict && text == "shared_link_already_exists")
            {
                throw new ApiException<CreateSharedLinkWithSettingsError>(new CreateSharedLinkWithSettingsError { IsSharedLinkAlreadyExists = true });
            }
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(route + ": " + (int)response.StatusCode + " " + text);
            }
            return text;
        }
    }

    public class ApiException<TError> : Exception
    {
        public ApiException(TError errorResponse) : base(errorResponse.ToString())
        {
            ErrorResponse = errorResponse;
        }

        public TError ErrorResponse { get; private set; }
    }

    public enum OAuthResponseType
    {
        Token,
        Code
    }

    public class OAuth2Response
    {
        public string AccessToken { get; internal set; }
        public string Uid { get; internal set; }
        public string State { get; internal set; }
    }

    public static class DropboxOAuth2Helper
    {
        public static Uri GetAuthorizeUri(OAuthResponseType oauthResponseType, string clientId, Uri redirectUri, string state)
        {
            return new Uri(DropboxClient.ApiUrl + "oauth2/authorize?response_type=" + oauthResponseType.ToString().ToLowerInvariant() +
                "&client_id=" + Uri.EscapeDataString(clientId ?? "") + "&redirect_uri=" + Uri.EscapeDataString(redirectUri.ToString()) +
                "&state=" + Uri.EscapeDataString(state));
        }

        public static OAuth2Response ParseTokenFragment(Uri redirectedUri)
        {
            var fields = redirectedUri.Fragment.TrimStart('#').Split('&').Select(p => p.Split('='))
                .ToDictionary(p => p[0], p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : "");
            if (!fields.ContainsKey("access_token"))
            {
                throw new ArgumentException("The redirect holds no access token.");
            }
            string uid, state;
            fields.TryGetValue("uid", out uid);
            fields.TryGetValue("state", out state);
            return new OAuth2Response { AccessToken = fields["access_token"], Uid = uid, State = state };
        }
    }
}

namespace Dropbox.Api.Files
{
    public class Metadata
    {
        public string PathDisplay { get; internal set; }
    }

    public class UploadSessionStartResult
    {
        public string SessionId { get; internal set; }
    }

    public class UploadSessionCursor
    {
        public UploadSessionCursor(string sessionId, ulong offset)
        {
            SessionId = sessionId;
            Offset = offset;
        }

        public string SessionId { get; private set; }
        public ulong Offset { get; private set; }
    }

    public class CommitInfo
    {
        public CommitInfo(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    public class FilesUserRoutes
    {
        private readonly DropboxClient _client;

        internal FilesUserRoutes(DropboxClient client)
        {
            _client = client;
        }

        public async Task<Metadata> GetMetadataAsync(string path)
        {
            return new Metadata { PathDisplay = await _client.Call("files/get_metadata", null, "path", path) };
        }

        public async Task<UploadSessionStartResult> UploadSessionStartAsync(bool close, Stream body)
        {
            return new UploadSessionStartResult { SessionId = await _client.Call("files/upload_session/start", body) };
        }

        public Task UploadSessionAppendV2Async(UploadSessionCursor cursor, bool close, Stream body)
        {
            return _client.Call("files/upload_session/append", body, "session_id", cursor.SessionId, "offset", cursor.Offset.ToString());
        }

        public async Task<Metadata> UploadSessionFinishAsync(UploadSessionCursor cursor, CommitInfo commit, Stream body)
        {
            return new Metadata { PathDisplay = await _client.Call("files/upload_session/finish", body, "session_id", cursor.SessionId, "offset", cursor.Offset.ToString(), "path", commit.Path) };
        }
    }
}

namespace Dropbox.Api.Sharing
{
    public class SharedLinkMetadata
    {
        public string Url { get; internal set; }
    }

    public class ListSharedLinksResult
    {
        public IList<SharedLinkMetadata> Links { get; internal set; }
    }

    public class CreateSharedLinkWithSettingsError
    {
        public bool IsSharedLinkAlreadyExists { get; internal set; }
    }

    public class SharingUserRoutes
    {
        private readonly DropboxClient _client;

        internal SharingUserRoutes(DropboxClient client)
        {
            _client = client;
        }

        public async Task<SharedLinkMetadata> CreateSharedLinkWithSettingsAsync(string path)
        {
            return new SharedLinkMetadata { Url = await _client.Call("sharing/create_shared_link_with_settings", null, "path", path) };
        }

        public async Task<ListSharedLinksResult> ListSharedLinksAsync(string path = null, string cursor = null, bool? directOnly = null)
        {
            var text = await _client.Call("sharing/list_shared_links", null, "path", path ?? "", "direct_only", (directOnly ?? false).ToString());
            return new ListSharedLinksResult
            {
                Links = text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(u => new SharedLinkMetadata { Url = u }).ToList()
            };
        }
    }
}

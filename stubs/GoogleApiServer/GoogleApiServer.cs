// Stand-in for the Google Drive and YouTube services, answering the Google.Apis.Drive.v3 and
// Google.Apis.YouTube.v3 stand-ins on 127.0.0.1. It speaks the resumable upload protocol of the served
// Google.Apis library, stores uploads in a folder per account (the bearer token), and computes file
// ids, video ids and links from what was stored.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace GoogleApiServer
{
    public class GoogleApiServer : IDisposable
    {
        private class Upload
        {
            public string Kind, Account;
            public JObject Metadata;
            public MemoryStream Data = new MemoryStream();
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _root;
        private readonly string _url;
        private readonly Dictionary<string, Upload> _uploads = new Dictionary<string, Upload>();
        private readonly List<JObject> _videos = new List<JObject>();

        public GoogleApiServer(string rootFolder, int port = 6994)
        {
            _root = rootFolder;
            _url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(_url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); } catch (Exception) { return; }
                var status = 200;
                JToken answer;
                try
                {
                    lock (_uploads) answer = Handle(ctx, ref status);
                }
                catch (Exception e) { status = 400; answer = new JObject { ["error"] = new JObject { ["code"] = 400, ["message"] = e.Message } }; }
                ctx.Response.StatusCode = status;
                if (answer != null)
                {
                    var bytes = Encoding.UTF8.GetBytes(answer.ToString());
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                ctx.Response.Close();
            }
        }

        private JToken Handle(HttpListenerContext ctx, ref int status)
        {
            var request = ctx.Request;
            var path = request.Url.AbsolutePath.Trim('/');
            var auth = request.Headers["Authorization"] ?? "";
            if (!auth.StartsWith("Bearer ") || auth.Length < 8)
            {
                status = 401;
                return new JObject { ["error"] = new JObject { ["code"] = 401, ["message"] = "Login Required" } };
            }
            var account = Hash(auth.Substring(7));
            var body = new MemoryStream();
            var input = request.Headers["Content-Encoding"] == "gzip" ? new GZipStream(request.InputStream, CompressionMode.Decompress) : request.InputStream;
            input.CopyTo(body);

            if (request.HttpMethod == "POST" && (path == "upload/drive/v3/files" || path == "upload/youtube/v3/videos") && request.QueryString["uploadType"] == "resumable")
            {
                var id = Guid.NewGuid().ToString("N");
                _uploads[id] = new Upload
                {
                    Kind = path.Contains("drive") ? "drive" : "youtube",
                    Account = account,
                    Metadata = body.Length > 0 ? JObject.Parse(Encoding.UTF8.GetString(body.ToArray())) : new JObject()
                };
                ctx.Response.AddHeader("Location", _url + "upload/session/" + id);
                return null;
            }
            Upload upload;
            if (request.HttpMethod == "PUT" && path.StartsWith("upload/session/") && _uploads.TryGetValue(path.Substring(15), out upload))
            {
                // Content-Range is "bytes first-last/total", or "bytes */total" for an empty chunk.
                var range = (request.Headers["Content-Range"] ?? "bytes */*").Substring(6).Split('/');
                if (range[0] != "*" && long.Parse(range[0].Split('-')[0]) != upload.Data.Length) { status = 400; return null; }
                body.WriteTo(upload.Data);
                if (range[1] == "*" || upload.Data.Length < long.Parse(range[1]))
                {
                    status = 308;
                    if (upload.Data.Length > 0) ctx.Response.AddHeader("Range", "bytes=0-" + (upload.Data.Length - 1));
                    return null;
                }
                _uploads.Remove(path.Substring(15));
                return upload.Kind == "drive" ? StoreFile(upload) : StoreVideo(upload);
            }
            if (request.HttpMethod == "GET" && path == "youtube/v3/channels" && request.QueryString["mine"] == "true")
            {
                return new JObject
                {
                    ["items"] = new JArray(new JObject
                    {
                        ["id"] = "UC" + account,
                        ["contentDetails"] = new JObject { ["relatedPlaylists"] = new JObject { ["uploads"] = "UU" + account } }
                    })
                };
            }
            if (request.HttpMethod == "GET" && path == "youtube/v3/playlistItems")
            {
                var items = _videos.Where(v => (string)v["playlistId"] == request.QueryString["playlistId"] && "UU" + account == (string)v["playlistId"]).ToList();
                int start, max;
                int.TryParse(request.QueryString["pageToken"], out start);
                if (!int.TryParse(request.QueryString["maxResults"], out max)) max = 5;
                var page = new JObject { ["items"] = new JArray(items.Skip(start).Take(max).Select(v => new JObject { ["snippet"] = v })) };
                if (start + max < items.Count) page["nextPageToken"] = (start + max).ToString();
                return page;
            }
            status = 404;
            return new JObject { ["error"] = new JObject { ["code"] = 404, ["message"] = "Not Found: " + request.HttpMethod + " " + request.Url.PathAndQuery } };
        }

        private JToken StoreFile(Upload upload)
        {
            var name = (string)upload.Metadata["name"] ?? "Untitled";
            var id = Hash(upload.Account + name + Hash(upload.Data.ToArray()));
            var folder = Path.Combine(_root, "drive", upload.Account);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, id + "_" + name), upload.Data.ToArray());
            return new JObject { ["id"] = id, ["name"] = name, ["webViewLink"] = _url + "file/d/" + id + "/view" };
        }

        private JToken StoreVideo(Upload upload)
        {
            var id = Hash(upload.Account + _videos.Count + Hash(upload.Data.ToArray())).Substring(0, 11);
            var folder = Path.Combine(_root, "youtube", upload.Account);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, id), upload.Data.ToArray());
            var snippet = (JObject)upload.Metadata["snippet"] ?? new JObject();
            var playlist = "UU" + upload.Account;
            _videos.Add(new JObject
            {
                ["publishedAt"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                ["channelId"] = "UC" + upload.Account,
                ["title"] = snippet["title"],
                ["description"] = snippet["description"],
                ["channelTitle"] = "UC" + upload.Account,
                ["playlistId"] = playlist,
                ["position"] = _videos.Count(v => (string)v["playlistId"] == playlist),
                ["resourceId"] = new JObject { ["kind"] = "youtube#video", ["videoId"] = id }
            });
            return new JObject { ["id"] = id, ["snippet"] = snippet, ["status"] = upload.Metadata["status"] };
        }

        private static string Hash(string text)
        {
            return Hash(Encoding.UTF8.GetBytes(text));
        }

        private static string Hash(byte[] data)
        {
            using (var sha = SHA1.Create()) return BitConverter.ToString(sha.ComputeHash(data), 0, 12).Replace("-", "").ToLowerInvariant();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}

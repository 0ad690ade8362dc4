// Stand-in for the Dropbox service, answering the Dropbox.Api stand-in (stubs/Dropbox.Api) on 127.0.0.1.
// Files go into a folder per account; upload sessions, shared links and OAuth tokens are kept in memory,
// and link ids are computed from the stored file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace DropboxServer
{
    public class DropboxServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _root;
        private readonly string _url;
        private readonly Dictionary<string, string> _accounts = new Dictionary<string, string>();
        private readonly Dictionary<string, MemoryStream> _sessions = new Dictionary<string, MemoryStream>();
        private readonly Dictionary<string, string> _links = new Dictionary<string, string>();

        public DropboxServer(string rootFolder, int port = 6993)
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
                string answer;
                try
                {
                    lock (_accounts) answer = Handle(ctx, ref status);
                }
                catch (Exception e) { status = 400; answer = e.Message; }
                ctx.Response.StatusCode = status;
                var bytes = Encoding.UTF8.GetBytes(answer ?? "");
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        private string Handle(HttpListenerContext ctx, ref int status)
        {
            var q = ctx.Request.QueryString;
            var route = ctx.Request.Url.AbsolutePath.Trim('/');
            if (route == "oauth2/authorize")
            {
                // Signs the visitor in as a new account and sends the browser back with the token.
                var token = Guid.NewGuid().ToString("N");
                _accounts[token] = "uid" + (_accounts.Count + 1);
                status = 302;
                ctx.Response.RedirectLocation = q["redirect_uri"] + "#access_token=" + token + "&token_type=bearer&uid=" + _accounts[token] + "&state=" + Uri.EscapeDataString(q["state"] ?? "");
                return null;
            }
            string account;
            var auth = ctx.Request.Headers["Authorization"] ?? "";
            if (!_accounts.TryGetValue(auth.Replace("Bearer ", ""), out account))
            {
                status = 401;
                return "invalid_access_token";
            }
            var body = new MemoryStream();
            ctx.Request.InputStream.CopyTo(body);
            var path = q["path"];
            var file = path == null ? null : Path.Combine(_root, account, path.TrimStart('/'));
            switch (route)
            {
                case "files/get_metadata":
                    if (File.Exists(file)) return path;
                    status = 409;
                    return "not_found";
                case "files/upload_session/start":
                    var id = Guid.NewGuid().ToString("N");
                    _sessions[id] = body;
                    return id;
                case "files/upload_session/append":
                case "files/upload_session/finish":
                    MemoryStream session;
                    if (!_sessions.TryGetValue(q["session_id"], out session)) { status = 404; return "not_found"; }
                    if (session.Length != long.Parse(q["offset"])) { status = 409; return "incorrect_offset"; }
                    body.WriteTo(session);
                    if (route.EndsWith("append")) return null;
                    if (File.Exists(file)) { status = 409; return "conflict"; }
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllBytes(file, session.ToArray());
                    _sessions.Remove(q["session_id"]);
                    return path;
                case "sharing/create_shared_link_with_settings":
                    if (!File.Exists(file)) { status = 409; return "not_found"; }
                    if (_links.ContainsKey(account + path)) { status = 409; return "shared_link_already_exists"; }
                    using (var sha = SHA1.Create())
                    {
                        var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(account + path).Concat(File.ReadAllBytes(file)).ToArray());
                        var linkId = BitConverter.ToString(hash, 0, 8).Replace("-", "").ToLowerInvariant();
                        return _links[account + path] = _url + "s/" + linkId + "/" + Uri.EscapeDataString(Path.GetFileName(file));
                    }
                case "sharing/list_shared_links":
                    return string.Join("\n", _links.Where(l => l.Key.StartsWith(account + path)).Select(l => l.Value).ToArray());
                default:
                    status = 404;
                    return "not_found";
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}

// Stand-in for the Suru account server that TorveZo.SuruDeviceAuthentication.DeviceAuthentication talks to
// (the real one is an outside sign-in service). Answers on 127.0.0.1 and keeps accounts, tokens, devices
// and registered products in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace SuruAccountServer
{
    public class SuruAccountServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, string> _passwords = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _devices = new Dictionary<string, string>();
        private readonly Dictionary<string, JObject> _products = new Dictionary<string, JObject>();

        public string Url { get; private set; }

        public SuruAccountServer(int port)
        {
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); } catch (Exception) { return; }
                int status = 200;
                JToken answer = null;
                try
                {
                    string body;
                    using (var reader = new StreamReader(ctx.Request.InputStream)) body = reader.ReadToEnd();
                    var data = body.Length > 0 ? JObject.Parse(body) : new JObject();
                    var auth = ctx.Request.Headers["Authorization"];
                    string email = null;
                    if (auth != null) _tokens.TryGetValue(auth.Replace("Bearer ", ""), out email);
                    lock (_listener) answer = Handle(ctx.Request.HttpMethod, ctx.Request.Url.AbsolutePath.Trim('/'), data, email, auth, ref status);
                }
                catch (Exception) { status = 400; }
                ctx.Response.StatusCode = status;
                var bytes = Encoding.UTF8.GetBytes(answer == null ? "null" : answer.ToString(Newtonsoft.Json.Formatting.None));
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        private JToken Handle(string method, string path, JObject data, string email, string auth, ref int status)
        {
            if (method == "POST" && path == "signup")
            {
                var newEmail = (string)data["Email"];
                if (string.IsNullOrEmpty(newEmail) || _passwords.ContainsKey(newEmail)) { status = 409; return null; }
                _passwords[newEmail] = (string)data["Password"];
                return NewToken(newEmail);
            }
            if (method == "POST" && path == "login")
            {
                string owner;
                if (!_devices.TryGetValue((string)data["Identifier"] ?? "", out owner)) { status = 401; return null; }
                return NewToken(owner);
            }
            if (method == "POST" && path == "devices")
            {
                var owner = (string)data["Email"];
                if (owner == null || !_passwords.ContainsKey(owner)) { status = 404; return null; }
                _devices[(string)data["Identifier"]] = owner;
                return NewToken(owner);
            }
            if (email == null) { status = 401; return null; }
            if (method == "POST" && path == "logout")
            {
                _tokens.Remove(auth.Replace("Bearer ", ""));
                return null;
            }
            if (method == "GET" && path == "products")
            {
                return JArray.FromObject(_products.Where(p => (string)p.Value["Email"] == email)
                    .GroupBy(p => (string)p.Value["Product"])
                    .Select(g => new { Name = g.Key, Products = g.Select(p => p.Key).ToList() }));
            }
            if (method == "POST" && path == "products")
            {
                var id = Guid.NewGuid().ToString("N");
                data["Email"] = email;
                _products[id] = data;
                return id;
            }
            JObject product;
            if (path.StartsWith("products/") && _products.TryGetValue(path.Substring(9), out product) && (string)product["Email"] == email)
            {
                if (method == "PUT")
                {
                    product["Nickname"] = data["Nickname"];
                    product["Version"] = data["Version"];
                    return null;
                }
                if (method == "DELETE")
                {
                    _products.Remove(path.Substring(9));
                    return null;
                }
            }
            status = 404;
            return null;
        }

        private string NewToken(string email)
        {
            var token = Guid.NewGuid().ToString("N");
            _tokens[token] = email;
            return token;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}

// Stand-in for the Microsoft.Owin.Hosting package (not served): the server. Each request becomes
// an OWIN environment; status and headers go out at the first write to the body, so a step can
// keep streaming (server-sent events) after it has started the response.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Microsoft.Owin.Hosting
{
    internal class HttpListenerServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<IDictionary<string, object>, Task> _app;

        public HttpListenerServer(string url, Func<IDictionary<string, object>, Task> app)
        {
            _listener.Prefixes.Add(url);
            _app = app;
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(() => Listen());
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // The listener was closed.
                    return;
                }
                var ignored = Task.Run(() => Handle(context));
            }
        }

        private async Task Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var requestHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            foreach (var name in request.Headers.AllKeys)
            {
                requestHeaders[name] = request.Headers.GetValues(name);
            }
            var environment = new Dictionary<string, object>(StringComparer.Ordinal);
            var body = new ResponseBody(context.Response, environment);
            environment["owin.RequestMethod"] = request.HttpMethod;
            environment["owin.RequestScheme"] = request.Url.Scheme;
            environment["owin.RequestPathBase"] = string.Empty;
            environment["owin.RequestPath"] = Uri.UnescapeDataString(request.Url.AbsolutePath);
            environment["owin.RequestQueryString"] = request.Url.Query.TrimStart('?');
            environment["owin.RequestHeaders"] = requestHeaders;
            environment["owin.RequestBody"] = request.InputStream;
            environment["owin.ResponseStatusCode"] = 200;
            environment["owin.ResponseHeaders"] = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            environment["owin.ResponseBody"] = body;
            try
            {
                await _app(environment);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                environment["owin.ResponseStatusCode"] = 500;
            }
            try
            {
                body.Close();
            }
            catch (Exception)
            {
                // The client has gone, or the server was closed.
            }
        }

        /// <summary>
        /// The response stream handed to the pipeline.
        /// </summary>
        private class ResponseBody : Stream
        {
            private readonly HttpListenerResponse _response;
            private readonly IDictionary<string, object> _environment;
            private bool _started;
            private bool _closed;

            public ResponseBody(HttpListenerResponse response, IDictionary<string, object> environment)
            {
                _response = response;
                _environment = environment;
            }

            private void Begin()
            {
                if (_started)
                {
                    return;
                }
                _started = true;
                _response.StatusCode = (int)_environment["owin.ResponseStatusCode"];
                object reason;
                if (_environment.TryGetValue("owin.ResponseReasonPhrase", out reason) && reason != null)
                {
                    _response.StatusDescription = (string)reason;
                }
                foreach (var header in (IDictionary<string, string[]>)_environment["owin.ResponseHeaders"])
                {
                    switch (header.Key.ToLowerInvariant())
                    {
                        case "content-type":
                            _response.ContentType = header.Value.Last();
                            break;
                        case "content-length":
                            _response.ContentLength64 = long.Parse(header.Value.Last());
                            break;
                        case "transfer-encoding":
                            _response.SendChunked = header.Value.Any(v => v.Contains("chunked"));
                            break;
                        default:
                            foreach (var value in header.Value)
                            {
                                _response.Headers.Add(header.Key, value);
                            }
                            break;
                    }
                }
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                Begin();
                _response.OutputStream.Write(buffer, offset, count);
            }

            public override void Flush()
            {
                Begin();
                _response.OutputStream.Flush();
            }

            public override void Close()
            {
                lock (this)
                {
                    if (_closed)
                    {
                        return;
                    }
                    _closed = true;
                }
                try
                {
                    Begin();
                }
                finally
                {
                    _response.Close();
                    base.Close();
                }
            }

            public override bool CanRead { get { return false; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
        }
    }
}

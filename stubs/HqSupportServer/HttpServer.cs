// Stand-in helper for the HQ web servers: answers HTTP requests on 127.0.0.1 through HttpListener
// and hands each one to the server class that derives from it.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace HqSupportServer
{
    public abstract class HttpServer : IDisposable
    {
        private readonly HttpListener mListener = new HttpListener();

        /// <param name="prefix">For example "http://127.0.0.1:12931/registration/".</param>
        protected HttpServer(string prefix)
        {
            Prefix = prefix;
            mListener.Prefixes.Add(prefix);
        }

        public string Prefix { get; private set; }

        public void Start()
        {
            mListener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            if (mListener.IsListening)
                mListener.Stop();
            mListener.Close();
        }

        private void Listen()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = mListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath.Substring(new Uri(Prefix).AbsolutePath.Length);
                Handle(path, context.Request, context.Response);
            }
            catch (Exception ex)
            {
                try
                {
                    Reply(context.Response, 500, "text/plain", ex.Message);
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                context.Response.Close();
            }
        }

        /// <param name="path">The part of the request path after the prefix.</param>
        protected abstract void Handle(string path, HttpListenerRequest request, HttpListenerResponse response);

        protected static NameValueCollection ReadForm(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return HttpUtility.ParseQueryString(reader.ReadToEnd().TrimStart('&'));
        }

        protected static void Reply(HttpListenerResponse response, int status, string contentType, string text)
        {
            Reply(response, status, contentType, Encoding.UTF8.GetBytes(text));
        }

        protected static void Reply(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}

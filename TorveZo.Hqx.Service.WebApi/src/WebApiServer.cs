/*
 * Self-hosts the web API through OWIN on a localhost port, and starts and stops the SSE subscriber
 * server along with it.
 */
using Microsoft.Owin.Hosting;
using TorveZo.Hqx.Service.WebApi.SSE;
using System;

namespace TorveZo.Hqx.Service.WebApi {

    public class WebApiServer {
        private IDisposable _webApp;
        /// <summary>
        /// Must be assigned before Start or Stop is called, because both call into it without a
        /// null check.
        /// </summary>
        public SubscriberServer SseServer;
        private static WebApiServer _instance;

        public static WebApiServer Instance {
            get { return _instance ?? ( _instance = new WebApiServer() ); }
        }

        public void Start(string port) 
        {
            string baseAddress = string.Format("http://localhost:{0}/", port);
            _webApp = WebApp.Start<ServerInitializer>(url: baseAddress);
            SseServer.Start();
        }

        public bool IsStarted {
            get { return _webApp != null; }
        }

        public  void Stop() 
        {
            SseServer.Stop();
            if(_webApp != null) {
                _webApp.Dispose();
                // Clearing the field makes IsStarted false and makes a second Stop skip disposal.
                _webApp = null;
            }
        }
    }
}

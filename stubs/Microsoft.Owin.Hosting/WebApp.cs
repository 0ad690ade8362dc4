// Stand-in for the Microsoft.Owin.Hosting package (not served): builds the pipeline that the
// startup class configures and serves it on the URL with System.Net.HttpListener.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        /// <summary>
        /// Creates TStartup, calls its Configuration(IAppBuilder) and listens on url (an
        /// HttpListener prefix such as "http://localhost:6988/") until the result is disposed.
        /// </summary>
        public static IDisposable Start<TStartup>(string url)
        {
            var builder = new AppBuilder();
            var startup = Activator.CreateInstance(typeof(TStartup), true);
            typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) }).Invoke(startup, new object[] { builder });
            var server = new HttpListenerServer(url, builder.Build());
            server.Start();
            return server;
        }
    }

    internal class AppBuilder : IAppBuilder
    {
        private readonly List<Func<Func<IDictionary<string, object>, Task>, Func<IDictionary<string, object>, Task>>> _steps =
            new List<Func<Func<IDictionary<string, object>, Task>, Func<IDictionary<string, object>, Task>>>();

        public IAppBuilder Use(Func<Func<IDictionary<string, object>, Task>, Func<IDictionary<string, object>, Task>> middleware)
        {
            _steps.Add(middleware);
            return this;
        }

        /// <summary>
        /// Chains the steps in the order they were added; past the last one a request gets 404.
        /// </summary>
        public Func<IDictionary<string, object>, Task> Build()
        {
            Func<IDictionary<string, object>, Task> app = environment =>
            {
                environment["owin.ResponseStatusCode"] = 404;
                return Task.FromResult(0);
            };
            for (var i = _steps.Count - 1; i >= 0; i--)
            {
                app = _steps[i](app);
            }
            return app;
        }
    }
}

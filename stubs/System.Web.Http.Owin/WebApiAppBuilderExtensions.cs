// Stand-in for the Microsoft.AspNet.WebApi.Owin package (not served): hands each request of the
// OWIN pipeline to Web API's own HttpServer and writes its answer back. Requests that match no
// Web API route go on down the pipeline.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Hosting;

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            var invoker = new HttpMessageInvoker(new HttpServer(configuration));
            return builder.Use(next => async environment =>
            {
                using (var request = CreateRequest(environment))
                using (var response = await invoker.SendAsync(request, CancellationToken.None))
                {
                    if (request.Properties.ContainsKey(HttpPropertyKeys.NoRouteMatched))
                    {
                        await next(environment);
                        return;
                    }
                    environment["owin.ResponseStatusCode"] = (int)response.StatusCode;
                    environment["owin.ResponseReasonPhrase"] = response.ReasonPhrase;
                    var headers = (IDictionary<string, string[]>)environment["owin.ResponseHeaders"];
                    var contentHeaders = response.Content == null
                        ? Enumerable.Empty<KeyValuePair<string, IEnumerable<string>>>()
                        : response.Content.Headers;
                    foreach (var header in response.Headers.Concat(contentHeaders))
                    {
                        headers[header.Key] = header.Value.ToArray();
                    }
                    if (response.Content != null)
                    {
                        await response.Content.CopyToAsync((Stream)environment["owin.ResponseBody"]);
                    }
                }
            });
        }

        private static HttpRequestMessage CreateRequest(IDictionary<string, object> environment)
        {
            var headers = (IDictionary<string, string[]>)environment["owin.RequestHeaders"];
            var query = (string)environment["owin.RequestQueryString"];
            var uri = string.Format("{0}://{1}{2}{3}{4}", environment["owin.RequestScheme"], headers["Host"].First(),
                environment["owin.RequestPathBase"], environment["owin.RequestPath"], query.Length > 0 ? "?" + query : string.Empty);
            var request = new HttpRequestMessage(new HttpMethod((string)environment["owin.RequestMethod"]), uri)
            {
                Content = new StreamContent((Stream)environment["owin.RequestBody"])
            };
            foreach (var header in headers)
            {
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            return request;
        }
    }
}

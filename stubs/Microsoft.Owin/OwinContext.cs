// Stand-in for the Microsoft.Owin package (not served): typed access to the environment
// dictionary of one request, and the Run extension that ends the pipeline with a handler.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Owin;

namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        IDictionary<string, object> Environment { get; }
        OwinRequest Request { get; }
        OwinResponse Response { get; }
    }

    public class OwinContext : IOwinContext
    {
        public OwinContext(IDictionary<string, object> environment)
        {
            Environment = environment;
            Request = new OwinRequest(environment);
            Response = new OwinResponse(environment);
        }

        public IDictionary<string, object> Environment { get; private set; }
        public OwinRequest Request { get; private set; }
        public OwinResponse Response { get; private set; }
    }

    public class OwinRequest
    {
        private readonly IDictionary<string, object> _environment;

        public OwinRequest(IDictionary<string, object> environment)
        {
            _environment = environment;
        }

        public string Method
        {
            get { return (string)_environment["owin.RequestMethod"]; }
        }

        public PathString Path
        {
            get { return new PathString((string)_environment["owin.RequestPath"]); }
        }
    }

    public class OwinResponse
    {
        private readonly IDictionary<string, object> _environment;

        public OwinResponse(IDictionary<string, object> environment)
        {
            _environment = environment;
        }

        public int StatusCode
        {
            get { return (int)_environment["owin.ResponseStatusCode"]; }
            set { _environment["owin.ResponseStatusCode"] = value; }
        }

        public string ContentType
        {
            get { return Headers["Content-Type"]; }
            set { Headers["Content-Type"] = value; }
        }

        public HeaderDictionary Headers
        {
            get { return new HeaderDictionary((IDictionary<string, string[]>)_environment["owin.ResponseHeaders"]); }
        }

        public Stream Body
        {
            get { return (Stream)_environment["owin.ResponseBody"]; }
        }
    }

    /// <summary>
    /// Header names are matched as the server's dictionary matches them (without case).
    /// </summary>
    public class HeaderDictionary
    {
        private readonly IDictionary<string, string[]> _headers;

        public HeaderDictionary(IDictionary<string, string[]> headers)
        {
            _headers = headers;
        }

        public string this[string key]
        {
            get
            {
                string[] values;
                return _headers.TryGetValue(key, out values) ? string.Join(",", values) : null;
            }
            set { _headers[key] = new[] { value }; }
        }

        public void Append(string key, string value)
        {
            string[] values;
            _headers[key] = _headers.TryGetValue(key, out values) ? values.Concat(new[] { value }).ToArray() : new[] { value };
        }
    }

    /// <summary>
    /// A request path such as "/api/events"; null stands for no path.
    /// </summary>
    public struct PathString
    {
        private readonly string _value;

        public PathString(string value)
        {
            _value = value;
        }

        public string Value
        {
            get { return _value; }
        }

        /// <summary>
        /// True when this path is other or lies below it, whole segments only ("/www" holds
        /// "/www/a.js" but not "/wwwx"); remaining gets the rest, such as "/a.js".
        /// </summary>
        public bool StartsWithSegments(PathString other, out PathString remaining)
        {
            var value = _value ?? string.Empty;
            var start = other._value ?? string.Empty;
            if (value.StartsWith(start, StringComparison.OrdinalIgnoreCase)
                && (value.Length == start.Length || value[start.Length] == '/'))
            {
                remaining = new PathString(value.Substring(start.Length));
                return true;
            }
            remaining = new PathString();
            return false;
        }

        public override string ToString()
        {
            return _value ?? string.Empty;
        }
    }
}

namespace Owin
{
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// Ends the pipeline: the handler gets every request that reaches it.
        /// </summary>
        public static void Run(this IAppBuilder builder, Func<IOwinContext, Task> handler)
        {
            builder.Use(next => environment => handler(new OwinContext(environment)));
        }
    }
}

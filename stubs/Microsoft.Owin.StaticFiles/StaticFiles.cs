// Stand-in for the Microsoft.Owin.StaticFiles package (not served): serves the files of a
// folder under a request path, for GET and HEAD; other requests go on down the pipeline.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;

namespace Microsoft.Owin.StaticFiles
{
    public class StaticFileOptions
    {
        public PathString RequestPath { get; set; }
        public PhysicalFileSystem FileSystem { get; set; }
        public Action<StaticFileResponseContext> OnPrepareResponse { get; set; }
    }

    public class StaticFileResponseContext
    {
        public IOwinContext OwinContext { get; set; }
    }
}

namespace Owin
{
    public static class StaticFileExtensions
    {
        public static IAppBuilder UseStaticFiles(this IAppBuilder builder, StaticFileOptions options)
        {
            return builder.Use(next => async environment =>
            {
                var context = new OwinContext(environment);
                PathString subpath;
                string filePath;
                var method = context.Request.Method;
                if ((method != "GET" && method != "HEAD")
                    || !context.Request.Path.StartsWithSegments(options.RequestPath, out subpath)
                    || !options.FileSystem.TryGetFilePath(subpath.ToString(), out filePath))
                {
                    await next(environment);
                    return;
                }
                context.Response.StatusCode = 200;
                context.Response.ContentType = System.Web.MimeMapping.GetMimeMapping(filePath);
                context.Response.Headers["Content-Length"] = new FileInfo(filePath).Length.ToString();
                if (options.OnPrepareResponse != null)
                {
                    options.OnPrepareResponse(new StaticFileResponseContext { OwinContext = context });
                }
                if (method == "GET")
                {
                    using (var file = File.OpenRead(filePath))
                    {
                        await file.CopyToAsync(context.Response.Body);
                    }
                }
            });
        }
    }
}

// Stand-in for the Owin package (not served): the app builder that the other OWIN stand-ins add
// their steps to. A step gets the environment dictionary of one request (keys "owin.RequestPath",
// "owin.ResponseBody", ...) and returns when the request is done.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Owin
{
    public interface IAppBuilder
    {
        /// <summary>
        /// Adds a step to the pipeline: it is handed the next step and returns its own.
        /// </summary>
        IAppBuilder Use(Func<Func<IDictionary<string, object>, Task>, Func<IDictionary<string, object>, Task>> middleware);
    }
}

/*
 * Sets up the self-hosted HTTP pipeline in three stages: a Web API route table for the task,
 * device and Suru controllers, a static file handler under /www, and a final server-sent events
 * handler. The JSON settings accept type names only from the data model assembly. Configuration
 * adds these stages to the OWIN app builder in that order, so a request reaches a later stage only
 * when an earlier one passes it on. The events server is stored on the shared
 * WebApiServer.Instance, and the last handler reads it from there on each request. If the assembly
 * directory cannot be found, setup stops after Web API.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Owin;
using TorveZo.Hqx.Service.Engine.Tasks;
using System.Web.Http;
using TorveZo.Hqx.Service.WebApi.DataModels;
using TorveZo.Hqx.Service.WebApi.SSE;
using TorveZo.Hqx.Service.Engine.Data;

namespace TorveZo.Hqx.Service.WebApi
{
    class ServerInitializer
    {
        public void Configuration(IAppBuilder appBuilder)
        {
            // Configure Web API for self-host. 
            var config = new HttpConfiguration();
            // Routes are tried in registration order and the first template that matches wins, so
            // every literal task-kind route below must come before the generic api/task/{taskId}
            // routes.
            config.Routes.MapHttpRoute(
                name: "Default",
                routeTemplate: "api/",
                defaults: new { controller = "Task", id = RouteParameter.Optional }
            );

            // Example: api/task/dummytask/7 matches here with taskId 7. If the generic routes came
            // first, TaskCommands would take it as taskId dummytask and command 7. A bare
            // api/task/dummytask also matches here because taskId is optional.
            config.Routes.MapHttpRoute(
                name: "DummyTask",
                routeTemplate: "api/task/dummytask/{taskId}",
                defaults: new { controller = "DummyTask", taskId = RouteParameter.Optional }
            );
            // Command routes give no default for command, so they match only URLs that carry both
            // the taskId and the command segment.
            config.Routes.MapHttpRoute(
                name: "DummyTaskCommands",
                routeTemplate: "api/task/dummytask/{taskId}/{command}",
                defaults: new { controller = "DummyTask" }
            );

            config.Routes.MapHttpRoute(
                name: "YouTubeUploadTask",
                routeTemplate: "api/task/youtubeuploadtask/{taskId}",
                defaults: new { controller = "YouTubeUploadTask", taskId = RouteParameter.Optional }
            );
            config.Routes.MapHttpRoute(
                name: "YouTubeUploadTaskCommands",
                routeTemplate: "api/task/youtubeuploadtask/{taskId}/{command}",
                defaults: new { controller = "YouTubeUploadTask" }
            );

            config.Routes.MapHttpRoute(
                name: "YouTubeRetrieveTask",
                routeTemplate: "api/task/youtuberetrievetask/{taskId}",
                defaults: new { controller = "YouTubeRetrieveTask", taskId = RouteParameter.Optional }
            );
            config.Routes.MapHttpRoute(
                name: "YouTubeRetrieveTaskCommands",
                routeTemplate: "api/task/youtuberetrievetask/{taskId}/{command}",
                defaults: new { controller = "YouTubeRetrieveTask" }
            );
            
            config.Routes.MapHttpRoute(
                name: "FtpUploadTask",
                routeTemplate: "api/task/ftpuploadtask/{taskId}",
                defaults: new { controller = "FtpUploadTask", taskId = RouteParameter.Optional }
            );
            config.Routes.MapHttpRoute(
                name: "FtpUploadTaskCommands",
                routeTemplate: "api/task/ftpuploadtask/{taskId}/{command}",
                defaults: new { controller = "FtpUploadTask" }
            );
            config.Routes.MapHttpRoute(
                name: "UpdateCheckTask",
                routeTemplate: "api/task/updatechecktask/{taskId}",
                defaults: new { controller = "UpdateCheckTask", taskId = RouteParameter.Optional }
            );
            config.Routes.MapHttpRoute(
                name: "UpdateCheckTaskCommands",
                routeTemplate: "api/task/updatechecktask/{taskId}/{command}",
                defaults: new { controller = "UpdateCheckTask" }
            );
			config.Routes.MapHttpRoute(
				name: "FileDownloadTask",
				routeTemplate: "api/task/filedownloadtask/{taskId}",
				defaults: new { controller = "FileDownloadTask", taskId = RouteParameter.Optional }
			);
			config.Routes.MapHttpRoute(
				name: "FileDownloadTaskCommands",
				routeTemplate: "api/task/filedownloadtask/{taskId}/{command}",
				defaults: new { controller = "FileDownloadTask" }
			);

            config.Routes.MapHttpRoute(
                name: "DropBoxUploadTask",
                routeTemplate: "api/task/dropboxuploadtask/{taskId}",
                defaults: new { controller = "DropBoxUploadTask", taskId = RouteParameter.Optional }
            );
            config.Routes.MapHttpRoute(
                name: "DropBoxUploadTaskCommands",
                routeTemplate: "api/task/dropboxuploadtask/{taskId}/{command}",
                defaults: new { controller = "DropBoxUploadTask" }
            );

	        config.Routes.MapHttpRoute(
		        name: "GoogleDriveUploadTask",
		        routeTemplate: "api/task/googledriveuploadtask/{taskId}",
		        defaults: new { controller = "GoogleDriveUploadTask", taskId = RouteParameter.Optional }
	        );
	        config.Routes.MapHttpRoute(
		        name: "GoogleDriveUploadTaskCommands",
		        routeTemplate: "api/task/googledriveuploadtask/{taskId}/{command}",
		        defaults: new {controller = "GoogleDriveUploadTask"}
	            );

			// Generic fallback for task ids that did not match one of the literal task kinds
			// registered above.
			config.Routes.MapHttpRoute(
                name: "Task",
                routeTemplate: "api/task/{taskId}",
                defaults: new { controller = "Task", taskId = RouteParameter.Optional }
            );

            config.Routes.MapHttpRoute(
                name: "TaskCommands",
                routeTemplate: "api/task/{taskId}/{command}",
                defaults: new { controller = "Task" }
            );

            config.Routes.MapHttpRoute(
                name: "Device",
                routeTemplate: "api/device/{deviceId}",
                defaults: new { controller = "Device", deviceId = RouteParameter.Optional }
            );

            config.Routes.MapHttpRoute(
                name: "DeviceCommands",
                routeTemplate: "api/device/{deviceId}/{command}",
                defaults: new { controller = "Device" }
            );

            // Registered after TaskCommands but still reachable, because its four or five segments
            // after api never fit the three-segment TaskCommands template. For example,
            // api/task/4/properties/Name matches here with propertyObject left out.
            config.Routes.MapHttpRoute(
                name: "TaskProperties",
                routeTemplate: "api/task/{taskId}/properties/{propertyName}/{propertyObject}",
                defaults: new { controller = "Task", propertyObject = RouteParameter.Optional }
            );

			// Unlike the other routes, the action method is chosen by the {action} segment of the
			// URL rather than by the HTTP verb alone.
			config.Routes.MapHttpRoute(
                name: "Suru",
                routeTemplate: "api/suru/{action}",
                defaults: new { controller = "Suru" }
            );

            // With Auto, a $type property is written when a value's runtime type differs from its
            // declared type, and it is honored on reading. This lets a request body choose the
            // object type, and the binder on the next line limits which types that can be.
            config.Formatters.JsonFormatter.SerializerSettings.TypeNameHandling = TypeNameHandling.Auto;
            config.Formatters.JsonFormatter.SerializerSettings.SerializationBinder = new DataModelBinder();
            ((DefaultContractResolver)config.Formatters.JsonFormatter.SerializerSettings.ContractResolver).IgnoreSerializableAttribute = true;
            
            appBuilder.UseWebApi(config);

            // A host without an entry assembly (a test runner's domain) serves the files beside this assembly.
            var assemblyDirectory = Path.GetDirectoryName((System.Reflection.Assembly.GetEntryAssembly() ?? System.Reflection.Assembly.GetExecutingAssembly()).Location);
            // Path.GetDirectoryName gives null or empty for an empty Location. Returning here
            // skips both static files and the events server, so SseServer is never assigned.
            if (string.IsNullOrEmpty(assemblyDirectory))
                return;
            // For an assembly in directory D, a request for /www/app.js reads D\www\app.js.
            var dllLocation = Path.Combine(assemblyDirectory, "www");
            //only supports reading files from file system
            var fileSystem = new PhysicalFileSystem(dllLocation);
            var options = new StaticFileOptions
            {
                RequestPath = new Microsoft.Owin.PathString("/www"),
                FileSystem = fileSystem
            };
            options.OnPrepareResponse = delegate(StaticFileResponseContext context)
            {
                // no-cache makes browsers revalidate each file before reusing it, so changed files
                // are picked up.
                context.OwinContext.Response.Headers.Append("Cache-Control", "no-cache");
            };
            appBuilder.UseStaticFiles(options);
            
            // Assigned before the Run delegate below can handle a request; the delegate reads this
            // property at request time, not at setup.
            WebApiServer.Instance.SseServer = new SubscriberServer("api/events");

            // Run is terminal: each request that reaches this stage goes to the events server, and
            // nothing runs after it.
            appBuilder.Run(context =>
            {
                return WebApiServer.Instance.SseServer.Invoke(context);
            });
        }

        /// <summary>
        /// Reads only type names of plain, non-generic types of the data model assembly, the ones
        /// the clients send and accept; any other type name fails the body.
        /// </summary>
        class DataModelBinder : DefaultSerializationBinder
        {
            public override System.Type BindToType(string assemblyName, string typeName)
            {
                var modelAssembly = typeof(DataModels.Task).Assembly;
                var type = assemblyName != null && assemblyName.Split(',')[0].Trim() == modelAssembly.GetName().Name && typeName.IndexOf('[') < 0
                    ? modelAssembly.GetType(typeName)
                    : null;
                if (type == null)
                {
                    // Throwing here ends deserialization of the body, and the message carries both
                    // names as they were received.
                    throw new JsonSerializationException(string.Format("Unexpected type name '{0}, {1}'", typeName, assemblyName));
                }
                return type;
            }
        }
    }
}

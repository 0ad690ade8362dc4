/*
 * Serves the engine's FileDownloadTask entries converted to the FileDownloadTask data model, and
 * accepts new download tasks and control commands. The engine type and the data model share a
 * name, so the engine type is always written with its full namespace. Lookups require both a type
 * match and a case-insensitive id match. Creation and the start, pause and cancel commands go
 * through WebApiData's Signal methods. Any failure during a lookup or command gives 404.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using TorveZo.Hqx.Service.WebApi.DataModels;
using TorveZo.Hqx.Service.Engine.Data;
using TorveZo.Hqx.Service.Engine.Devices;
using TorveZo.Hqx.Service.Engine.Tasks.DropBox;

namespace TorveZo.Hqx.Service.WebApi.Controllers
{
    public class FileDownloadTaskController : ApiController
    {
        // GET api/FileDownloadTask/1
        public FileDownloadTask Get(string taskId)
        {
            FileDownloadTask task = null;
            try
            {
                // A task of another type with the same id is never returned here; First throws
                // instead and the catch answers 404.
                task =
                    DataModelConverter.Convert(
                        TorveZo.Hqx.Service.Engine.Data.EngineData.Instance.Tasks.First(
                            t => t is TorveZo.Hqx.Service.Engine.Tasks.Web.FileDownload.FileDownloadTask && t.Id.ToLower() == taskId.ToLower()) as TorveZo.Hqx.Service.Engine.Tasks.Web.FileDownload.FileDownloadTask);
            }
            catch
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            return task;
        }

        // GET api/FileDownloadTask
        public IEnumerable<FileDownloadTask> Get()
        {
            // OfType drops every other kind of task, and ToList builds the converted list before
            // it is returned.
            return TorveZo.Hqx.Service.Engine.Data.EngineData.Instance.Tasks
                .OfType<TorveZo.Hqx.Service.Engine.Tasks.Web.FileDownload.FileDownloadTask>().Select(DataModelConverter.Convert).ToList();
        }

        /// <summary>
        /// Returns the posted model's id after SignalAddTask has been called; a null body is
        /// rejected instead of answered with an empty string.
        /// </summary>
        public string Post([FromBody] FileDownloadTask task)
        {
            if (task != null)
            {
                WebApiData.Instance.SignalAddTask(task);
                return task.Id;
            }
            else
            {
                // A null body here is answered with 406.
                throw new HttpResponseException(HttpStatusCode.NotAcceptable);
            }
        }

        // POST api/FileDownloadTask/10/command
        public void Post(string taskId, string command)
        {
            // Trimming and lowercasing turn " CANCEL " into "cancel". An unrecognised word matches
            // no branch and ends the request without error.
            string com = command.ToLower().Trim();
            try
            {
                var task =
                    TorveZo.Hqx.Service.Engine.Data.EngineData.Instance.Tasks.First(
                        t => t is TorveZo.Hqx.Service.Engine.Tasks.Web.FileDownload.FileDownloadTask && t.Id.ToLower() == taskId.ToLower()) as TorveZo.Hqx.Service.Engine.Tasks.Web.FileDownload.FileDownloadTask;
                if (task != null)
                {
                    if (com == "start")
                    {
                        WebApiData.Instance.SignalStartTask(task);
                    }
                    else if (com == "pause")
                    {
                        WebApiData.Instance.SignalPauseTask(task);
                    }
                    else if (com == "cancel")
                    {
                        WebApiData.Instance.SignalCancelTask(task);
                    }
                }
                else
                {
                    throw new HttpResponseException(HttpStatusCode.NotFound);
                }
            }
            catch
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
        }
    }
}

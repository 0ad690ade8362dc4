/*
 * Serves the engine's DropBox UploadTask entries as DropBoxUploadTask data models, and accepts new
 * tasks and control commands for them. Each lookup scans EngineData.Instance.Tasks for an entry
 * that is an UploadTask and whose id matches case-insensitively. Tasks of other types therefore
 * never answer here, even when they share an id. New tasks and the start, pause and cancel
 * commands are not carried out here but passed to WebApiData's Signal methods. Any exception
 * during a lookup or command, including a missing task, becomes a 404.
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
    public class DropBoxUploadTaskController : ApiController
    {
        // GET api/DropBoxUploadTask/1
        public DropBoxUploadTask Get(string taskId)
        {
            DropBoxUploadTask task = null;
            try
            {
                // Both the type and the case-insensitive id must match. First throws when nothing
                // matches, and the catch answers with 404.
                task =
                    DataModelConverter.Convert(
                        TorveZo.Hqx.Service.Engine.Data.EngineData.Instance.Tasks.First(
                            t => t is TorveZo.Hqx.Service.Engine.Tasks.DropBox.UploadTask && t.Id.ToLower() == taskId.ToLower()) as TorveZo.Hqx.Service.Engine.Tasks.DropBox.UploadTask);
            }
            catch
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            return task;
        }

        //GET api/DropBoxUploadTask/1/result
        public TaskOutputData Get(string taskId, string command)
        {
            // Returned only when the task is found; otherwise the answer is a 404.
            var taskStatus = new TaskOutputData();
            try
            {
                // The command is only lowercased, not trimmed, so "RESULT" is accepted while
                // "result " is rejected.
                string com = command.ToLower();
                if (com == "result")
                {
                    var task =
                        TorveZo.Hqx.Service.Engine.Data.EngineData.Instance.Tasks.First(
                            t => t is TorveZo.Hqx.Service.Engine.Tasks.DropBox.UploadTask && t.Id.ToLower() == taskId.ToLower()) as TorveZo.Hqx.Service.Engine.Tasks.DropBox.UploadTask;

                    // Error is sent as its ToString text, or as null when the task has none; no
                    // other task state is copied into the output.
                    taskStatus.Error = task.Error == null ? null : task.Error.ToString();
                }
                else
                {
                    // This 404 is caught by the catch below and thrown again as a 404, so the
                    // client sees the same status either way.
                    throw new HttpResponseException(HttpStatusCode.NotFound);
                }
            }
            catch
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            return taskStatus;
        }

        // GET api/DropBoxUploadTask
        public IEnumerable<DropBoxUploadTask> Get()
        {
            var tasks = new List<DropBoxUploadTask>();

            foreach (var t in TorveZo.Hqx.Service.Engine.Data.EngineData.Instance.Tasks)
            {
                // The is test skips every other task type, so the cast passed to Convert is never
                // null inside this branch.
                if (t is TorveZo.Hqx.Service.Engine.Tasks.DropBox.UploadTask)
                {
                    tasks.Add(DataModelConverter.Convert(t as TorveZo.Hqx.Service.Engine.Tasks.DropBox.UploadTask));
                }
            }

            return tasks;
        }

        // POST api/DropBoxUploadTask
        public string Post([FromBody] DropBoxUploadTask task)
        {
            // A null body yields an empty string with a success status rather than an error
            // status.
            if (task != null)
            {
                WebApiData.Instance.SignalAddTask(task);
                // The returned id is whatever the posted model carries; it is read after
                // SignalAddTask has been called.
                return task.Id;
            }
            return string.Empty;
        }

        // POST api/DropBoxUploadTask/1/start
        public void Post(string taskId, string command)
        {
            // The word is trimmed and lowercased, so " Start" works. An unknown word matches no
            // branch and raises no error.
            string com = command.ToLower().Trim();
            try
            {
                var task =
                    TorveZo.Hqx.Service.Engine.Data.EngineData.Instance.Tasks.First(
                        t => t is TorveZo.Hqx.Service.Engine.Tasks.DropBox.UploadTask && t.Id.ToLower() == taskId.ToLower()) as TorveZo.Hqx.Service.Engine.Tasks.DropBox.UploadTask;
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

/*
 * Serves the engine's FtpUploadTask entries as FtpUploadTask data models, reports a task's error
 * text, and accepts new tasks and control commands. Every lookup filters EngineData.Instance.Tasks
 * to the engine FtpUploadTask type and compares ids after lowercasing both sides. Only the first
 * match is used. Creation and the start, pause and cancel commands are not executed here but
 * handed to WebApiData's Signal methods. Any exception during a lookup or command, including a
 * missing task or an unknown result word, is answered with 404.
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

namespace TorveZo.Hqx.Service.WebApi.Controllers
{
    public class FtpUploadTaskController : ApiController
    {
        // GET api/FtpUploadTask/1
        public FtpUploadTask Get(string taskId)
        {
            FtpUploadTask task = null;
            try
            {
                // The engine type is named in full because the data model of the same name is the
                // one returned.
                task =
                    DataModelConverter.Convert(
                        TorveZo.Hqx.Service.Engine.Data.EngineData.Instance.Tasks.First(
                            t => t is TorveZo.Hqx.Service.Engine.Tasks.Web.Ftp.FtpUploadTask && t.Id.ToLower() == taskId.ToLower()) as TorveZo.Hqx.Service.Engine.Tasks.Web.Ftp.FtpUploadTask);
            }
            catch
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            return task;
        }

        //GET api/FtpUploadTask/1/result
        public TaskOutputData Get(string taskId, string command)
        {
            // Returned only when the task is found; otherwise the answer is a 404.
            var taskStatus = new TaskOutputData();
            try
            {
                // Only lowercasing is applied, so "Result" is accepted while " result" is not.
                string com = command.ToLower();
                if (com == "result")
                {
                    var task =
                        TorveZo.Hqx.Service.Engine.Data.EngineData.Instance.Tasks.First(
                            t => t is TorveZo.Hqx.Service.Engine.Tasks.Web.Ftp.FtpUploadTask && t.Id.ToLower() == taskId.ToLower()) as TorveZo.Hqx.Service.Engine.Tasks.Web.Ftp.FtpUploadTask;

                    // A task without an error gives a null Error. Otherwise Error holds the error
                    // object's ToString text.
                    taskStatus.Error = task.Error == null ? null : task.Error.ToString();
                }
                else
                {
                    // The catch below turns this into a 404 again, so the status does not change.
                    throw new HttpResponseException(HttpStatusCode.NotFound);
                }
            }
            catch
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            return taskStatus;
        }

        // GET api/FtpUploadTask
        public IEnumerable<FtpUploadTask> Get()
        {
            var tasks = new List<FtpUploadTask>();

            foreach (var t in TorveZo.Hqx.Service.Engine.Data.EngineData.Instance.Tasks)
            {
                // Only engine FTP upload tasks are converted; all other entries in the shared task
                // list are skipped.
                if (t is TorveZo.Hqx.Service.Engine.Tasks.Web.Ftp.FtpUploadTask)
                {
                    tasks.Add(DataModelConverter.Convert(t as TorveZo.Hqx.Service.Engine.Tasks.Web.Ftp.FtpUploadTask));
                }
            }

            return tasks;
        }

        // POST api/FtpUploadTask
        public string Post([FromBody] FtpUploadTask task)
        {
            // A null body returns an empty string with a success status, so callers must check for
            // an empty id.
            if (task != null)
            {
                WebApiData.Instance.SignalAddTask(task);
                return task.Id;
            }
            return string.Empty;
        }

        // POST api/FtpUploadTask/1/start
        public void Post(string taskId, string command)
        {
            // The word is trimmed as well as lowercased, unlike the result command, so " start "
            // is accepted.
            string com = command.ToLower().Trim();
            try
            {
                var task =
                    TorveZo.Hqx.Service.Engine.Data.EngineData.Instance.Tasks.First(
                        t => t is TorveZo.Hqx.Service.Engine.Tasks.Web.Ftp.FtpUploadTask && t.Id.ToLower() == taskId.ToLower()) as TorveZo.Hqx.Service.Engine.Tasks.Web.Ftp.FtpUploadTask;
                if (task != null)
                {
                    // Start, pause and cancel are sent as signals. Any other word matches none of
                    // them, and the request succeeds without effect.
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

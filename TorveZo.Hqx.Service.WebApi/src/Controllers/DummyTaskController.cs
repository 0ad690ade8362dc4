/*
 * Serves the engine's DummyUploadTask entries as DummyTask data models. New dummy tasks and the
 * start, pause and cancel commands are passed to WebApiData's Signal methods. Lookups keep only
 * the DummyUploadTask entries of EngineData.Instance.Tasks and compare ids after lowercasing both
 * sides. Any failure inside a lookup or command is answered with 404. The result endpoint checks
 * only the command word and returns an empty DummyTaskOutputData without looking up the task.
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
using TorveZo.Hqx.Service.Engine.Tasks.Web.Dummy;

namespace TorveZo.Hqx.Service.WebApi.Controllers
{
    public class DummyTaskController : ApiController
    {
        // GET api/DummyTask/1
        public DummyTask Get(string taskId)
        {
            DummyTask task = null;
            try
            {
                // Filtering by type first means an id that belongs to another kind of task gives
                // 404 here.
                task =
                    DataModelConverter.Convert(
                        TorveZo.Hqx.Service.Engine.Data.EngineData.Instance.Tasks.First(
                            t => t is DummyUploadTask && t.Id.ToLower() == taskId.ToLower()) as DummyUploadTask);
            }
            catch
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            return task;
        }

        //GET api/DummyTask/1/result
        public DummyTaskOutputData Get(string taskId, string command)
        {
            // The object is returned exactly as constructed, with no task data copied into it.
            var taskStatus = new DummyTaskOutputData();
            try
            {
                string com = command.ToLower();
                // "RESULT" passes because only lowercasing is applied. Any taskId, even one with
                // no matching task, then receives the empty output object.
                if (com != "result")
                {
                    throw new HttpResponseException(HttpStatusCode.NotFound);
                }
            }
            catch
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            return taskStatus;
        }

        // GET api/DummyTask
        public IEnumerable<DummyTask> Get()
        {
            var tasks = new List<DummyTask>();

            foreach (var t in TorveZo.Hqx.Service.Engine.Data.EngineData.Instance.Tasks)
            {
                // Engine tasks of any other type are skipped, so only dummy upload tasks reach
                // Convert.
                if (t is DummyUploadTask)
                {
                    tasks.Add(DataModelConverter.Convert(t as DummyUploadTask));
                }
            }

            return tasks;
        }

        // POST api/DummyTask
        public string Post([FromBody] DummyTask task)
        {
            // A null body yields an empty string with a success status; otherwise the posted
            // model's own id is returned.
            if (task != null)
            {
                WebApiData.Instance.SignalAddTask(task);
                return task.Id;
            }
            return string.Empty;
        }

        // POST api/DummyTask/1/start
        public void Post(string taskId, string command)
        {
            // " Pause" and "PAUSE" both become "pause". Words other than start, pause and cancel
            // do nothing and raise no error.
            string com = command.ToLower().Trim();
            try
            {
                var task =
                    TorveZo.Hqx.Service.Engine.Data.EngineData.Instance.Tasks.First(
                        t => t is DummyUploadTask && t.Id.ToLower() == taskId.ToLower()) as DummyUploadTask;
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

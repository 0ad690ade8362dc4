/*
 * Exposes the engine's update-check tasks over HTTP. Lookups read the shared EngineData task list,
 * keep only the Suru UpdateCheckTask type, match ids case-insensitively, and pass results through
 * DataModelConverter to the web data model. Creating a task and the start, pause and cancel
 * commands are not applied here; they are handed to WebApiData signal methods, so their effect
 * comes from whatever handles those signals. Failed lookups are reported as 404.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using TorveZo.Hqx.Service.Engine.Data;
using TorveZo.Hqx.Service.Engine.Tasks;
using TorveZo.Hqx.Service.WebApi.DataModels;


namespace TorveZo.Hqx.Service.WebApi.Controllers
{
    public class UpdateCheckTaskController : ApiController
    {
        // GET api/updatechecktask/5  
        public UpdateCheckTask Get(string taskId)
        {
            UpdateCheckTask dataModelTask = null;

            try
            {
                // First throws when no task matches, and the catch turns that, or any other
                // failure such as a null taskId, into 404.
                dataModelTask = DataModelConverter.Convert(EngineData.Instance.Tasks.First(t => t is TorveZo.Hqx.Service.Engine.Tasks.Suru.UpdateCheckTask && t.Id.ToLower() == taskId.ToLower()) as TorveZo.Hqx.Service.Engine.Tasks.Suru.UpdateCheckTask);
            }
            catch
            {
                throw new HttpResponseException(System.Net.HttpStatusCode.NotFound);
            }

            return dataModelTask;
        }

        // GET api/updatechecktask  
        public IEnumerable<UpdateCheckTask> Get()
        {
            // ToList runs the filter and conversion during the request rather than leaving a lazy
            // query over the shared task list.
            return EngineData.Instance.Tasks.OfType<TorveZo.Hqx.Service.Engine.Tasks.Suru.UpdateCheckTask>().Select(DataModelConverter.Convert).ToList();
        }

        // POST api/updatechecktask  
        public string Post([FromBody]UpdateCheckTask task)
        {
            if (task != null)
            {
                WebApiData.Instance.SignalAddTask(task);
                // Returns the id from the posted body, not a value produced by the signal.
                return task.Id;
            }
            else
            {
                // A missing or unparsable body yields 406.
                throw new HttpResponseException(System.Net.HttpStatusCode.NotAcceptable);
            }
        }

        /// <summary>
        /// A null command throws before the try, so it is not mapped to 404; an unrecognised
        /// command matches no branch and returns without error.
        /// </summary>
        public void Post(string taskId, string command)
        {
            string cmdLower = command.ToLower().Trim();

            try
            {
                var task = EngineData.Instance.Tasks.First(t => t is TorveZo.Hqx.Service.Engine.Tasks.Suru.UpdateCheckTask && t.Id.ToLower() == taskId.ToLower()) as TorveZo.Hqx.Service.Engine.Tasks.Suru.UpdateCheckTask;
                if (task != null)
                {
                    if (cmdLower == "start")
                    {
                        WebApiData.Instance.SignalStartTask(task);

                    }
                    else if (cmdLower == "pause")
                    {
                        WebApiData.Instance.SignalPauseTask(task);
                    }
                    else if (cmdLower == "cancel")
                    {
                        WebApiData.Instance.SignalCancelTask(task);
                    }
                }
                else
                {
                    throw new HttpResponseException(System.Net.HttpStatusCode.NotFound);
                }
            }
            catch
            {
                throw new HttpResponseException(System.Net.HttpStatusCode.NotFound);
            }
        }
    }
}

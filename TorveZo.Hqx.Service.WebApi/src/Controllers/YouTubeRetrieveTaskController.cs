using TorveZo.Hqx.Service.Engine.Data;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;

// ReSharper disable CheckNamespace

// ReSharper restore CheckNamespace

namespace TorveZo.Hqx.Service.WebApi.Controllers
{
  /// <summary>
  /// YouTube retrieve task REST service
  /// </summary>
  public class YouTubeRetrieveTaskController : ApiController
  {
    /// <summary>
    /// Retrieves a YouTube retrieve task.
    /// </summary>
    /// <param name="taskId">The id of the YouTube retrieve task to retrieve.</param>
    public DataModels.YouTubeRetrieveTask Get(string taskId)
    {
      DataModels.YouTubeRetrieveTask task = null;
      try
      {
        // Only YouTube retrieve tasks match, and the ids are compared case-insensitively. A miss
        // makes First throw, which gives 404.
        task = DataModelConverter.Convert(EngineData.Instance.Tasks.First(t => (t is Engine.Tasks.Google.YouTubeRetrieveTask && t.Id.ToLower() == taskId.ToLower())) as Engine.Tasks.Google.YouTubeRetrieveTask);
      }
      catch
      {
        // All failures, including a null taskId, are reported as 404.
        throw new HttpResponseException(HttpStatusCode.NotFound);
      }

      return task;
    }

    /// <summary>
    /// Gets a list of YouTube retrieve tasks.
    /// </summary>
    public IEnumerable<DataModels.YouTubeRetrieveTask> Get()
    {
      // OfType filters out other task types and any null entries.
      return EngineData.Instance.Tasks.OfType<Engine.Tasks.Google.YouTubeRetrieveTask>().Select(DataModelConverter.Convert).ToList();
    }

    #region POST Methods

    /// <summary>
    /// Executes a command on the specified YouTube retrieve task.
    /// </summary>
    public void Post(string taskId, string command)
    {
      // A null command throws here, outside the try block.
      var cmd = command.ToLower().Trim();

      try
      {
        var task = EngineData.Instance.Tasks.First(t => (t is Engine.Tasks.Google.YouTubeRetrieveTask && t.Id.ToLower() == taskId.ToLower())) as Engine.Tasks.Google.YouTubeRetrieveTask;
        // First never returns null. A missing task is handled by the catch.
        if (task != null)
        {
          if (cmd == "start")
          {
            WebApiData.Instance.SignalStartTask(task);
          }
          else if (cmd == "cancel")
          {
            // Only start and cancel are accepted. Any other command does nothing and still returns
            // success.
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

    /// <summary>
    /// Adds a YouTube retrieve task.
    /// </summary>
    /// <param name="task">The YouTube retrieve task to add.</param>
    /// <returns>The retrieve task id</returns>
    public string Post([FromBody] DataModels.YouTubeRetrieveTask task)
    {
      // A null body, such as one that is missing or fails to deserialise, gets 406.
      if (task != null)
      {
        WebApiData.Instance.SignalAddTask(task);
        // The returned id is the one sent in the request body.
        return task.Id;
      }

      throw new HttpResponseException(HttpStatusCode.NotAcceptable);
    }

    #endregion

    #region PUT methods

    /// <summary>
    /// Updates the specified YouTube retrieve task.
    /// </summary>
    public void Put(int id, [FromBody]string value)
    {
    }

    #endregion

    #region DELETE Methods

    /// <summary>
    /// Deletes the specified YouTube retrieve task from the list.
    /// </summary>
    public void Delete(string taskId)
    {
    }

    #endregion
  }
}

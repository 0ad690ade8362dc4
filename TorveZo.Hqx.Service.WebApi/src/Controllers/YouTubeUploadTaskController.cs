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
  /// YouTube upload task REST service
  /// </summary>
  public class YouTubeUploadTaskController : ApiController
  {
    /// <summary>
    /// Retrieves a YouTube upload task.
    /// </summary>
    /// <param name="taskId">The id of the YouTube upload task to retrieve.</param>
    public DataModels.YouTubeUploadTask Get(string taskId)
    {
      DataModels.YouTubeUploadTask task = null;
      try
      {
        // Only YouTube upload tasks match, and the ids are compared case-insensitively. No match
        // gives 404.
        task = DataModelConverter.Convert(EngineData.Instance.Tasks.First(t => (t is Engine.Tasks.Google.YouTubeUploadTask && t.Id.ToLower() == taskId.ToLower())) as Engine.Tasks.Google.YouTubeUploadTask);
      }
      catch
      {
        throw new HttpResponseException(HttpStatusCode.NotFound);
      }

      return task;
    }
    
    /// <summary>
    /// Gets a list of YouTube upload tasks.
    /// </summary>
    public IEnumerable<DataModels.YouTubeUploadTask> Get()
    {
      // OfType keeps only YouTube upload tasks and drops null entries.
      return EngineData.Instance.Tasks.OfType<Engine.Tasks.Google.YouTubeUploadTask>().Select(DataModelConverter.Convert).ToList();
    }

    #region POST Methods

    /// <summary>
    /// Executes a command on the specified YouTube upload task.
    /// </summary>
    public void Post(string taskId, string command)
    {
      // A null command throws here, outside the try block.
      var cmd = command.ToLower().Trim();

      try
      {
        var task = EngineData.Instance.Tasks.First(t => (t is Engine.Tasks.Google.YouTubeUploadTask && t.Id.ToLower() == taskId.ToLower())) as Engine.Tasks.Google.YouTubeUploadTask;
        // First never returns null. A missing task is reported by the catch.
        if (task != null)
        {
          if (cmd == "start")
          {
            WebApiData.Instance.SignalStartTask(task);
          }
          else if (cmd == "cancel")
          {
            // Only start and cancel are accepted. Anything else does nothing and still returns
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
    /// Adds a YouTube upload task.
    /// </summary>
    /// <param name="task">The YouTube upload task to add.</param>
    /// <returns>The upload task id</returns>
    public string Post([FromBody]DataModels.YouTubeUploadTask task)
    {
      // A null body gets 406.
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
    /// Updates the specified YouTube upload task.
    /// </summary>
    public void Put(int id, [FromBody]string value)
    {
    }

    #endregion

    #region DELETE Methods

    /// <summary>
    /// Removes the specified YouTube upload task from the list.
    /// </summary>
    public void Delete(string taskId)
    {
    }

    #endregion
  }
}

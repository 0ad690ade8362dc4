using TorveZo.Hqx.Service.Engine.Data;
using TorveZo.Hqx.Service.Engine.Tasks.DropBox;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;

// ReSharper disable CheckNamespace

// ReSharper restore CheckNamespace

namespace TorveZo.Hqx.Service.WebApi.Controllers
{
  /// <summary>
  /// Google drive upload task REST service
  /// </summary>
  public class GoogleDriveUploadTaskController : ApiController
  {
    /// <summary>
    /// Retrieves a Google drive upload task.
    /// </summary>
    /// <param name="taskId">The id of the upload task to retrieve.</param>
    public DataModels.GoogleDriveUploadTask Get(string taskId)
    {
      // Stays null until a matching task is found; a missing task ends in a 404 response.
      DataModels.GoogleDriveUploadTask task = null;
      try
      {
        // Ids match case-insensitively, and only tasks of the Google drive upload type count.
        // First throws when nothing matches, and that lands in the catch as a 404.
        task = DataModelConverter.Convert(EngineData.Instance.Tasks.First(t => (t is Engine.Tasks.Google.GoogleDriveUploadTask && t.Id.ToLower() == taskId.ToLower())) as Engine.Tasks.Google.GoogleDriveUploadTask);
      }
      catch
      {
        // Every failure maps to 404, including a null taskId or a null task passed to the
        // converter.
        throw new HttpResponseException(HttpStatusCode.NotFound);
      }

      return task;
    }

    /// <summary>
    /// Retrieves task output data.
    /// </summary>
    /// <param name="taskId">The id of the Google drive upload task.</param>
    /// <param name="command">The task output parameter (Result).</param>
    public DataModels.TaskOutputData Get(string taskId, string command)
    {
      var output = new DataModels.TaskOutputData();

      try
      {
        // Result is the only output parameter. Matching ignores case, and a null command throws
        // and also yields 404.
        if (command.ToLower() == "result")
        {
          var task = EngineData.Instance.Tasks.First(t => (t is Engine.Tasks.Google.GoogleDriveUploadTask && t.Id.ToLower() == taskId.ToLower())) as Engine.Tasks.Google.GoogleDriveUploadTask;
          // Only the error text is filled in. A task that finished without error returns an output
          // whose Error is null.
          output.Error = task.Error == null ? null : task.Error.ToString();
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

      return output;
    }
    
    /// <summary>
    /// Gets a list of Google drive upload tasks.
    /// </summary>
    public IEnumerable<DataModels.GoogleDriveUploadTask> Get()
    {
      var tasks = new List<DataModels.GoogleDriveUploadTask>();

      foreach (var task in EngineData.Instance.Tasks)
      {
        // Other task types in the shared list are skipped, so the result holds only Google drive
        // upload tasks.
        if (task is Engine.Tasks.Google.GoogleDriveUploadTask)
        {
          tasks.Add(task is Engine.Tasks.Google.GoogleDriveUploadTask ? DataModelConverter.Convert(task as Engine.Tasks.Google.GoogleDriveUploadTask) : null);
        }
      }

      return tasks;
    }

    #region POST Methods

    /// <summary>
    /// Adds a Google drive upload task.
    /// </summary>
    /// <param name="task">The Google drive upload task to add.</param>
    /// <returns>The upload task id</returns>
    public string Post([FromBody]DataModels.GoogleDriveUploadTask task)
    {
      // A missing or unreadable body gives an empty id instead of an error status.
      if (task != null)
      {
        WebApiData.Instance.SignalAddTask(task);
        // The id comes from the posted model, so the caller gets back whatever id it supplied.
        return task.Id;
      }
      
      return string.Empty;
    }

    #endregion

    #region POST Methods

    /// <summary>
    /// Executes a command on the specified Google drive upload task.
    /// </summary>
    public void Post(string taskId, string command)
    {
      // The command is trimmed and lowercased before comparison. A null command throws here,
      // outside the try block.
      var cmd = command.ToLower().Trim();

      try
      {
        var task = EngineData.Instance.Tasks.First(t => (t is Engine.Tasks.Google.GoogleDriveUploadTask && t.Id.ToLower() == taskId.ToLower())) as Engine.Tasks.Google.GoogleDriveUploadTask;
        // First never returns null, so a missing task reaches the catch rather than this else.
        if (task != null)
        {
          if (cmd == "start")
          {
            WebApiData.Instance.SignalStartTask(task);
          }
          else if (cmd == "pause")
          {
            WebApiData.Instance.SignalPauseTask(task);
          }
          else if (cmd == "cancel")
          {
            // Unknown commands fall through silently with a success status. This controller has no
            // remove command.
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

    #endregion
  }
}

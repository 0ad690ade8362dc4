using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;
using TorveZo.Hqx.Service.Engine.Data;
using TorveZo.Hqx.Service.Engine.Tasks;

// ReSharper disable CheckNamespace
// ReSharper disable UnusedMember.Global

// ReSharper restore CheckNamespace

namespace TorveZo.Hqx.Service.WebApi.Controllers
{
  /// <summary>
  /// Task REST service
  /// </summary>
  public class TaskController : ApiController
  {
    /// <summary>
    /// Retrieves a task.
    /// </summary>
    /// <param name="taskId">The id of the task to retrieve.</param>
    public DataModels.Task Get(string taskId)
    {
      DataModels.Task task = null;
      try
      {
        // Matches any task type. A missing id makes First throw, and that becomes 404.
        task = DataModelConverter.Convert(EngineData.Instance.Tasks.First(t => t.Id.ToLower() == taskId.ToLower()));
      }
      catch 
      {
        throw new HttpResponseException(HttpStatusCode.NotFound);
      }

      return task;
    }

    /// <summary>
    /// Retrieves task output data.
    /// </summary>
    /// <param name="taskId">The id of the task.</param>
    /// <param name="command">The task output parameter (Result).</param>
    public DataModels.TaskOutputData Get(string taskId, string command)
    {
      var output = new DataModels.TaskOutputData();

      try
      {
        if (command.ToLower() == "result")
        {
          // The null check guards against null entries in the list. The other lookups in this
          // class do not check.
          var task = EngineData.Instance.Tasks.First(t => (t != null && t.Id.ToLower() == taskId.ToLower()));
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
    /// Gets the list of tasks.
    /// </summary>
    public IEnumerable<DataModels.Task> Get()
    {
      // Converts every task in the list, whatever its type. A single conversion failure makes the
      // whole request fail.
      return EngineData.Instance.Tasks.Select(DataModelConverter.Convert).ToList();
    }

    #region POST Methods

    /// <summary>
    /// Adds a task.
    /// </summary>
    /// <param name="task">The task to add.</param>
    public void Post([FromBody]DataModels.Task task)
    {
      WebApiData.Instance.SignalAddTask(task);
    }

    /// <summary>
    /// Adds a dummy task.
    /// </summary>
    /// <param name="task">The task to add.</param>
    [NonAction]
    public void Post([FromBody]DataModels.DummyTask task)
    {
      // Not an action: Post(Task) takes the same route and reads a dummy task by its type name.
      WebApiData.Instance.SignalAddTask(task);
    }

    /// <summary>
    /// Executes a command on the specified task.
    /// </summary>
    public void Post(string taskId, string command)
    {
      // Lowercasing and trimming make the commands case-insensitive. A null command throws outside
      // the try block.
      var cmd = command.ToLower().Trim();

      try
      {
        var task = EngineData.Instance.Tasks.First(t => t.Id.ToLower() == taskId.ToLower());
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
            WebApiData.Instance.SignalCancelTask(task);
          }
          else if (cmd == "remove")
          {
            // Remove is accepted only by this general controller, not by the typed ones.
            WebApiData.Instance.SignalRemoveTask(task);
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
    /// Sets or removes a custom property of the specified task.
    /// </summary>
    public void Post(string taskId, string propertyName, object propertyObject)
    {
      try
      {
        var task = EngineData.Instance.Tasks.First(t => t.Id.ToLower() == taskId.ToLower());
        if (task != null)
        {
          // A non-null value adds the property or overwrites it.
          if (propertyObject != null)
          {
            task.CustomProperties[propertyName] = propertyObject;
          }
          else
          {
            object val;
            // A missing key leaves val null. A stored null is never removed, but setting a null
            // value is impossible here anyway.
            task.CustomProperties.TryGetValue(propertyName, out val);
            if (val != null)
            {
              task.CustomProperties.Remove(propertyName);
            }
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
    
    #region PUT methods

    /// <summary>
    /// Updates the specified task.
    /// </summary>
    public void Put(int id, [FromBody]string value)
    {
      
    }

    #endregion

    #region DELETE Methods

    /// <summary>
    /// Deletes all tasks.
    /// </summary>
    public void Delete()
    {
      try
      {
        // Tasks are copied into a separate list so that removal does not change the collection
        // while it is being enumerated.
        var tasks = new List<ThreadTask>(EngineData.Instance.Tasks.Count);

        foreach (var task in EngineData.Instance.Tasks)
        {
          tasks.Add(task);
          // Every task is cancelled before any is removed. The cancel and remove steps run as two
          // separate passes.
          WebApiData.Instance.SignalCancelTask(task);
        }
        foreach (var task in tasks)
        {
          WebApiData.Instance.SignalRemoveTask(task);
        }
        tasks.Clear();
      }
      catch
      {
        throw new HttpResponseException(HttpStatusCode.NotFound);
      }
    }

    /// <summary>
    /// Removes the specified task from the list.
    /// </summary>
    public void Delete(string taskId)
    {
      try
      {
        var task = EngineData.Instance.Tasks.First(t => t.Id.ToLower() == taskId.ToLower());
        if (task != null)
        {
          // Cancelling before removing means a running task is signalled to stop before it leaves
          // the list.
          WebApiData.Instance.SignalCancelTask(task);
          WebApiData.Instance.SignalRemoveTask(task);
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

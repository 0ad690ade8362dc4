/*
 * Wraps a task record from the service together with an API client, so callers can drive that task
 * remotely and listen for its updates. Start, Pause, Cancel, Remove, Delete and the property
 * setters each queue a fire-and-forget HTTP call on the thread pool and return at once, so no
 * result or failure reaches the caller. Property changes are applied to the local Task.Properties
 * first, so GetProperty reflects them before the server has seen the request. The Set methods
 * raise the three events synchronously on whatever thread calls them.
 */
using System;
using System.Threading;
using TorveZo.Hqx.Service.WebApi.DataModels;

namespace TorveZo.Hqx.Service.WebApi.Client
{
    public class ClientTask
    {
        public delegate void ProgressEventHandler(ClientTask sender, TaskProgress data);
        public delegate void CompletionEventHandler(ClientTask sender, TaskCompletionData data);
        public delegate void StatusEventHandler(ClientTask sender, TaskEvent data);

        public event StatusEventHandler OnStatusEvent;
        public event ProgressEventHandler OnProgress;
        public event CompletionEventHandler OnCompletion;

        /// <summary>
        /// Each queued request reads this field only when it runs, so replacing it before a work
        /// item executes sends the new Id.
        /// </summary>
        public Task Task;
        protected Client _apiClient;

        public ClientTask(Client apiClient, Task task)
        {
            Task = task;
            _apiClient = apiClient;
        }

        public string Id
        {
            get { return Task.Id; }
        }

        public string Type
        {
            get { return Task.Type; }
        }

        public bool IsComplete
        {
            get { return Task.IsComplete; }
        }

        public void Start()
        {
            ThreadPool.QueueUserWorkItem(
                (t) => { _apiClient.Post(string.Format("api/task/{0}/start", Task.Id)); });
        }

        public void Pause()
        {
            ThreadPool.QueueUserWorkItem(
                (t) => { _apiClient.Post(string.Format("api/task/{0}/pause", Task.Id)); });
        }

        public void Cancel()
        {
            ThreadPool.QueueUserWorkItem(
                (t) => { _apiClient.Post(string.Format("api/task/{0}/cancel", Task.Id)); });
        }

        public void Remove()
        {
            ThreadPool.QueueUserWorkItem(
                (t) => { _apiClient.Post(string.Format("api/task/{0}/remove", Task.Id)); });
        }

        public void Delete()
        {
            ThreadPool.QueueUserWorkItem(
                (t) => { _apiClient.Delete(string.Format("api/task/{0}", Task.Id)); });
        }

        /// <summary>
        /// A non-null value is stored locally and posted as JSON to
        /// api/task/{id}/properties/{name}. Null instead removes the local entry and posts with no
        /// body to the same path, which is how UnsetProperty clears a value.
        /// </summary>
        public void SetProperty(string propertyName, object propertyValue)
        {
            if (propertyValue != null)
            {
                Task.Properties[propertyName] = propertyValue;
                ThreadPool.QueueUserWorkItem((t) =>
                {
                    _apiClient.PostJson(string.Format("api/task/{0}/properties/{1}", Task.Id, propertyName),
                        propertyValue);
                });
            }
            else
            {
                object old;
                // TryGetValue leaves old null when the key is missing, so Remove runs only for an
                // existing non-null entry.
                Task.Properties.TryGetValue(propertyName, out old);
                if (old != null)
                {
                    Task.Properties.Remove(propertyName);
                }
                ThreadPool.QueueUserWorkItem(
                    (t) => { _apiClient.Post(string.Format("api/task/{0}/properties/{1}", Task.Id, propertyName)); });
            }
        }

        public void UnsetProperty(string propertyName)
        {
            SetProperty(propertyName, null);
        }

        public object GetProperty(string propertyName)
        {
            object output;
            // Returns null for a missing name instead of throwing.
            Task.Properties.TryGetValue(propertyName, out output);
            return output;
        }

        /// <summary>
        /// Raises OnProgress on the caller's thread; with no subscribers the data is dropped.
        /// </summary>
        public void SetProgress(TaskProgress progress)
        {
            if (OnProgress != null)
            {
                OnProgress.Invoke(this, progress);
            }
        }
        public void SetCompleted(TaskCompletionData data)
        {
            if (OnCompletion != null)
            {
                OnCompletion.Invoke(this, data);
            }
        }
        public void SetStatusEvent(TaskEvent data)
        {
            if (OnStatusEvent != null)
            {
                OnStatusEvent.Invoke(this, data);
            }
        }
    }
}

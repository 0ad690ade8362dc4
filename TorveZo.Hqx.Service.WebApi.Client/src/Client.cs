using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using TorveZo.Hqx.Service.WebApi.DataModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


/// <summary>
/// The goal of this client library is simplicity of use. 
/// Details of client-server protocol are obscured in favor of using method calls and typed data objects
/// </summary>
namespace TorveZo.Hqx.Service.WebApi.Client
{
    public class Client
    {
        /// <summary>
        /// A type of events that are fired when the task list 
        /// is populated with a new task object
        /// </summary>
        /// <param name="sender"></param>  
        /// <param name="taskAdded"></param>        
        public delegate void TaskAddedEvent(object sender, ClientTask taskAdded);

        /// <summary>
        /// A type of events that are fired when the device list 
        /// is populated with a new device object
        /// </summary>
        /// <param name="sender"></param>  
        /// <param name="deviceAdded"></param>        
        public delegate void DeviceAddedEvent(object sender, ClientDevice deviceAdded);


        /// <summary>
        /// A type of events that are fired when the device list 
        /// is cleared of a device object
        /// </summary>
        /// <param name="sender"></param>  
        /// <param name="deviceRemoved"></param>        
        public delegate void DeviceRemovedEvent(object sender, ClientDevice deviceRemoved);

        private SSEClient _sseClient;

        /// <summary>
        /// The requests made by this client are sent to this base address
        /// </summary>
        public static string BaseAddress
        {
            get { return _baseAddress; }
        }

        /// <summary>
        /// The tasks this client knows of
        /// </summary>
        public List<ClientTask> Tasks
        {
            // The lock only covers reading the reference. Callers get the live list that event
            // handlers change under this lock, so they should take their own copy before
            // enumerating it.
            get
            {
                lock (_taskListLock)
                {
                    return _taskList;
                }
            }
        }

        /// <summary>
        /// The devices this client knows of
        /// </summary>
        public List<ClientDevice> Devices
        {
            // Returns the live list with the same caveat as Tasks: enumerating it while events
            // arrive can fail.
            get
            {
                lock (_deviceListLock)
                {
                    return _deviceList;
                }
            }
        }

        /// <summary>
        /// True while the event connection to the service is running
        /// </summary>
        public bool IsStarted
        {
            get { return _sseClient != null && _sseClient.IsStarted; }
        }

        public event TaskAddedEvent OnTaskAdded;

        public event DeviceAddedEvent OnDeviceAdded;

        public event DeviceRemovedEvent OnDeviceRemoved;

        /// This client has this list for quick access, 
        /// populating it with all the tasks that the associated service is aware of
        /// this one gets refreshed when you call RefreshTaskList
        private List<ClientTask> _taskList = new List<ClientTask>();

        /// This client has this list for quick access, 
        /// populating it with all the devices that the associated service is aware of
        /// this one gets refreshed when you call RefreshDeviceList
        private List<ClientDevice> _deviceList = new List<ClientDevice>();


        private object _taskListLock = new Object();

        private object _deviceListLock = new Object();

        /// <summary>
        /// This is static, so every Client instance shares the base address, and the last
        /// constructor call wins. Because the relative paths are resolved with new Uri(Uri,
        /// string), the address needs a trailing slash; without it the last path segment is
        /// replaced.
        /// </summary>
        private static string _baseAddress = String.Empty;

        protected Client()
        {
        }

        public Client(String baseAddress)
        {
            Client._baseAddress = baseAddress;
        }


        /// <summary>

        /// Kick off a thread that begins polling the worker service for results
        /// Use Stop() to halt polling
        /// </summary>
        public void Start()
        {
            // The event stream is started before the initial lists are fetched, so changes made
            // during the fetch are not missed. Events for tasks not yet in the list either throw
            // inside the handler and are logged, or, for Added events, trigger a lookup.
            _sseClient = new SSEClient(BaseAddress + "api/events", 3000);
            _sseClient.DataReceived += _sseClient_DataReceived;
            _sseClient.Start();
            RefreshTaskList();
            RefreshDeviceList();
        }


        /// <summary>
        /// Close connections made to the service web api
        /// </summary>
        public void Stop()
        {
            if (_sseClient != null)
            {
                _sseClient.Stop();
                _sseClient.DataReceived -= _sseClient_DataReceived;
            }
            // After Stop, IsStarted reports false, and a later Start creates a new SSE connection.
            _sseClient = null;
        }


        /// <summary>
        /// Request the list of tasks from the server
        /// </summary>
        /// <returns>
        /// List of tasks associated with the service or user
        /// </returns>
        public List<ClientTask> RefreshTaskList()
        {
            String jsonText = GetJson("api/task");
            var serializer = new JsonSerializer() { TypeNameHandling = TypeNameHandling.Auto };
            // The parsed token is checked before ToObject, so an unexpected type name throws here
            // and neither list is touched.
            var taskList = ParseModelJson(jsonText).ToObject<List<Task>>(serializer);
            lock (_taskListLock)
            {
                // Server entries are merged into the existing list by Id, so ClientTask objects
                // that callers already hold, and their event subscribers, stay the same. Tasks the
                // server no longer reports are not removed here.
                foreach (var task in taskList)
                {
                    try
                    {
                        // Tasklist.First throws an exception if no such task exists, so add task and we are done in that case
                        _taskList.First(tsk => tsk.Id == task.Id).Task = task;
                    }
                    catch (Exception)
                    {
                        _taskList.Add(new ClientTask(this, task));
                    }
                }
                return _taskList;
            }
        }

        /// <summary>
        /// Request the list of devices from the server
        /// </summary>
        /// <returns>
        /// List of device associated with the service or user
        /// </returns>
        public List<ClientDevice> RefreshDeviceList()
        {
            String jsonText = GetJson("api/device");
            var serializer = new JsonSerializer() { TypeNameHandling = TypeNameHandling.Auto };
            var deviceList = ParseModelJson(jsonText).ToObject<List<Device>>(serializer);
            lock (_deviceListLock)
            {
                // Merged by Id in the same way as tasks, so existing ClientDevice objects keep
                // their subscribers. Devices missing from the server response stay in the list.
                foreach (var device in deviceList)
                {
                    try
                    {
                        // DeviceList.First throws an exception if no such device exists, so add device and we are done in that case
                        _deviceList.First(device_ => device_.Id == device.Id).Device = device;
                    }
                    catch (Exception)
                    {
                        _deviceList.Add(new ClientDevice(this, device));
                    }
                }
                return _deviceList;
            }
        }


        /// <summary>
        /// Parses service json and accepts only type names of the data model assembly
        /// </summary>
        /// <param name="jsonText"></param>
        /// <returns></returns>
        private static JToken ParseModelJson(string jsonText)
        {
            var token = JToken.Parse(jsonText);
            var container = token as JContainer;
            if (container != null)
            {
                var modelAssembly = typeof(Task).Assembly;
                var modelAssemblyName = modelAssembly.GetName().Name;
                // Rejects any "$type" that is not a plain, non-generic type from the data model
                // assembly, before TypeNameHandling.Auto gets to instantiate it. Example:
                // "Ns.DummyTask, ModelAsm" splits into ["Ns.DummyTask", " ModelAsm"] and passes
                // only if ModelAsm is the model assembly's name and it defines Ns.DummyTask.
                foreach (var property in container.Descendants().OfType<JProperty>().Where(p => p.Name == "$type"))
                {
                    var typeName = (string)property.Value;
                    // The split is capped at two parts, so the type name comes first and the rest
                    // keeps assembly name, version and key. Only the first comma-separated piece
                    // of that rest is compared. A null or empty type name gives zero or one part
                    // and is rejected.
                    var parts = typeName == null ? new string[0] : typeName.Split(new[] { ',' }, 2);
                    // A '[' anywhere means a generic or array type name, whose type arguments
                    // could name other assemblies, so such names are refused outright.
                    if (parts.Length != 2 || typeName.IndexOf('[') >= 0
                        || parts[1].Split(',')[0].Trim() != modelAssemblyName
                        || modelAssembly.GetType(parts[0].Trim()) == null)
                    {
                        throw new JsonSerializationException(string.Format("Unexpected type name '{0}'", typeName));
                    }
                }
            }
            return token;
        }


        /// <summary>
        /// Adds a task to the service
        /// </summary>
        /// <param name="task"></param>
        /// <returns>
        /// Task ID string assigned by the service
        /// </returns>
        public string AddTask(Task task)
        {
            var stringWriter = new StringWriter();
            var serializer = new JsonSerializer()
            {
                StringEscapeHandling = StringEscapeHandling.EscapeNonAscii,
                TypeNameHandling = TypeNameHandling.Auto
            };
            // The payload is serialized once and then posted to the endpoint for the task's
            // concrete type. Subclasses are checked before the base fallback, so a new task type
            // also needs its own branch here and in LookupTask.
            serializer.Serialize(stringWriter, task);
            if (task is DummyTask)
            {
                task.Id = PostJson("api/task/dummytask", stringWriter.ToString());
            }
            else if (task is YouTubeUploadTask)
            {
                task.Id = PostJson("api/task/youtubeuploadtask", stringWriter.ToString());
            }
            else if (task is DropBoxUploadTask)
            {
                task.Id = PostJson("api/task/dropboxuploadtask", stringWriter.ToString());
            }
            else if (task is GoogleDriveUploadTask)
            {
                task.Id = PostJson("api/task/googledriveuploadtask", stringWriter.ToString());
            }
            else if (task is YouTubeRetrieveTask)
            {
                task.Id = PostJson("api/task/youtuberetrievetask", stringWriter.ToString());
            }
            else if (task is FtpUploadTask)
            {
                task.Id = PostJson("api/task/ftpuploadtask", stringWriter.ToString());
            }
            else if (task is UpdateCheckTask)
            {
                task.Id = PostJson("api/task/updatechecktask", stringWriter.ToString());
            }
            else if (task is FileDownloadTask)
            {
                task.Id = PostJson("api/task/filedownloadtask", stringWriter.ToString());
            }
            else
            {
                task.Id = PostJson("api/task", stringWriter.ToString());
            }
            // The service replies with the Id as a JSON string.
            task.Id = JsonConvert.DeserializeObject<string>(task.Id);
            return task.Id;
        }


        /// <summary>
        /// Adds a device to the service
        /// </summary>
        /// <param name="device"></param>
        /// <returns>
        /// Device ID string assigned by the service
        /// </returns>
        public string AddDevice(Device device)
        {
            var stringWriter = new StringWriter();
            var serializer = new JsonSerializer()
            {
                StringEscapeHandling = StringEscapeHandling.EscapeNonAscii,
                TypeNameHandling = TypeNameHandling.Auto
            };
            serializer.Serialize(stringWriter, device);
            // DriveDevice maps to the "volume" route.
            if (device is DriveDevice)
            {
                device.Id = PostJson("api/device/volume", stringWriter.ToString());
            }
            else if (device is SSDPDevice)
            {
                device.Id = PostJson("api/device/ssdp", stringWriter.ToString());
            }
            else
            {
                device.Id = PostJson("api/device", stringWriter.ToString());
            }
            return device.Id;
        }


        /// <summary>
        /// Removes the task from the service list
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public string RemoveTask(Task task)
        {
            return RemoveTask(task.Id);
        }


        /// <summary>
        /// Removes the device from the service list
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public string RemoveDevice(Device device)
        {
            return RemoveDevice(device.Id);
        }


        /// <summary>
        /// Connects the device from the service list
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public string ConnectDevice(Device device)
        {
            return ConnectDevice(device.Id);
        }

        
        /// <summary>
        /// Connects the device from the service list
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public string ConnectDevice(String deviceId)
        {
            return Post(string.Format("api/device/{0}/connect", deviceId));
        }


        /// <summary>
        /// Disconnects the device from the service list
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public string DisconnectDevice(Device device)
        {
            return DisconnectDevice(device.Id);
        }

        /// <summary>
        /// Disconnects the device from the service list
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public string DisconnectDevice(String deviceId)
        {
            return Post(string.Format("api/device/{0}/disconnect", deviceId));
        }


        /// <summary>
        /// Removes the task from the service list
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        public string RemoveTask(string taskId)
        {
            return Post(string.Format("api/task/{0}/remove", taskId));
        }


        /// <summary>
        /// Removes the device from the service list
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public string RemoveDevice(string deviceId)
        {
            return Post(string.Format("api/device/{0}/remove", deviceId));
        }


        /// <summary>
        /// Do the http web request post (content type: text/plain)
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string Post(string path)
        {
            string responseFromServer = null;
            // ContentLength is set to 0 so a body-less POST still sends a Content-Length header.
            // WebResponse is not disposed here, and ReadToEnd blocks until the whole body arrives.
            // Errors surface as WebException.
            var request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(BaseAddress), path));
            request.ContentType = "text/plain";
            request.Method = "POST";
            request.Accept = "application/json";
            request.ContentLength = 0;

            var response = request.GetResponse();
            var dataStream = response.GetResponseStream();
            if (dataStream != null)
            {
                using (var reader = new StreamReader(dataStream))
                {
                    responseFromServer = reader.ReadToEnd();
                }
            }
            return responseFromServer;
        }


        /// <summary>
        /// Do the http web request post (content type: application/json)
        /// </summary>
        /// <param name="path"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        public string PostJson(string path, string json)
        {
            string responseFromServer = null;
            var request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(BaseAddress), path));
            request.ContentType = "application/json";
            request.Method = "POST";
            request.Accept = "application/json";
            // The request stream must be written and closed before GetResponse. Disposing the
            // writer closes it.
            using (var writer = new StreamWriter(request.GetRequestStream()))
            {
                writer.Write(json);
                writer.Flush();
            }

            var response = request.GetResponse();
            var dataStream = response.GetResponseStream();
            if (dataStream != null)
            {
                using (var reader = new StreamReader(dataStream))
                {
                    responseFromServer = reader.ReadToEnd();
                }
            }
            return responseFromServer;
        }


        /// <summary>
        /// Do the http web request post with object serialization (content type: application/json)
        /// </summary>
        /// <param name="path"></param>
        /// <param name="objectToSerialize"></param>
        /// <returns></returns>
        public string PostJson(string path, object objectToSerialize)
        {
            var stringWriter = new StringWriter();
            var serializer = new JsonSerializer()
            {
                TypeNameHandling = TypeNameHandling.Auto,
                StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
            };
            serializer.Serialize(stringWriter, objectToSerialize);
            return PostJson(path, stringWriter.ToString());
        }


        /// <summary>
        /// Do the http web request get (content type: application/json)
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string GetJson(string path)
        {
            string responseFromServer = null;
            var uri = new Uri(new Uri(BaseAddress), path);
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.ContentType = "text/plain";
            request.Method = "GET";
            request.Accept = "application/json";

            var response = request.GetResponse();
            var dataStream = response.GetResponseStream();
            if (dataStream != null)
            {
                using (var reader = new StreamReader(dataStream))
                {
                    responseFromServer = reader.ReadToEnd();
                }
            }
            return responseFromServer;
        }


        /// <summary>
        /// This takes two round trips. The first reads the base Task only to learn its Type; the
        /// second fetches the full subtype from its typed route. An unrecognized Type returns the
        /// base object, so subclass fields are lost. This path uses a plain serializer and does not
        /// go through ParseModelJson's type check.
        /// </summary>
        public Task LookupTask(string taskId)
        {
            String jsonText = GetJson(String.Format("api/task/{0}", taskId));
            var stringReader = new StringReader(jsonText);
            var serializer = new JsonSerializer();
            var task = (Task)serializer.Deserialize(stringReader, typeof(Task));
            switch (task.Type)
            {
                case "DummyTask":
                    jsonText = GetJson(string.Format("api/task/dummytask/{0}", taskId));
                    stringReader = new StringReader(jsonText);
                    return (DummyTask)serializer.Deserialize(stringReader, typeof(DummyTask));
                case "YouTubeUploadTask":
                    jsonText = GetJson(string.Format("api/task/youtubeuploadtask/{0}", taskId));
                    stringReader = new StringReader(jsonText);
                    return (YouTubeUploadTask)serializer.Deserialize(stringReader, typeof(YouTubeUploadTask));
                case "GoogleDriveUploadTask":
                    jsonText = GetJson(string.Format("api/task/googledriveuploadtask/{0}", taskId));
                    stringReader = new StringReader(jsonText);
                    return (GoogleDriveUploadTask)serializer.Deserialize(stringReader, typeof(GoogleDriveUploadTask));
                case "DropBoxUploadTask":
                    jsonText = GetJson(string.Format("api/task/dropboxuploadtask/{0}", taskId));
                    stringReader = new StringReader(jsonText);
                    return (DropBoxUploadTask)serializer.Deserialize(stringReader, typeof(DropBoxUploadTask));
                case "YouTubeRetrieveTask":
                    jsonText = GetJson(string.Format("api/task/youtuberetrievetask/{0}", taskId));
                    stringReader = new StringReader(jsonText);
                    return (YouTubeRetrieveTask)serializer.Deserialize(stringReader, typeof(YouTubeRetrieveTask));
                case "FtpUploadTask":
                    jsonText = GetJson(string.Format("api/task/ftpuploadtask/{0}", taskId));
                    stringReader = new StringReader(jsonText);
                    return (FtpUploadTask)serializer.Deserialize(stringReader, typeof(FtpUploadTask));
                case "UpdateCheckTask":
                    jsonText = GetJson(string.Format("api/task/updatechecktask/{0}", taskId));
                    stringReader = new StringReader(jsonText);
                    return (UpdateCheckTask)serializer.Deserialize(stringReader, typeof(UpdateCheckTask));
                case "FileDownloadTask":
                    jsonText = GetJson(string.Format("api/task/filedownloadtask/{0}", taskId));
                    stringReader = new StringReader(jsonText);
                    return (FileDownloadTask)serializer.Deserialize(stringReader, typeof(FileDownloadTask));
                default:
                    return task;
            }
        }

        /// <summary>
        /// Reads the device, then reads the same answer again as its subtype. The Type strings
        /// "DriveDevice" and "SSDPDevice" must match what the service reports.
        /// </summary>
        public Device LookupDevice(string deviceId)
        {
            String jsonText = GetJson(String.Format("api/device/{0}", deviceId));
            var stringReader = new StringReader(jsonText);
            var serializer = new JsonSerializer();
            var device = (Device)serializer.Deserialize(stringReader, typeof(Device));
            switch (device.Type)
            {
                case "DriveDevice":
                    stringReader = new StringReader(jsonText);
                    return (DriveDevice)serializer.Deserialize(stringReader, typeof(DriveDevice));
                case "SSDPDevice":
                    stringReader = new StringReader(jsonText);
                    return (SSDPDevice)serializer.Deserialize(stringReader, typeof(SSDPDevice));
                default:
                    return device;
            }
        }


        /// <summary>
        /// Causes the service to clear the task list
        /// </summary>
        public void DeleteAllTasks()
        {
            Delete("api/task");
        }


        /// <summary>
        /// Causes the service to clear the device list
        /// </summary>
        public void DeleteAllDevices()
        {
            Delete("api/device");
        }

        /// <summary>
        /// Do the http web request delete (content type: text/plain)
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string Delete(string path)
        {
            string responseFromServer = null;
            var request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(BaseAddress), path));
            request.ContentType = "text/plain";
            request.Method = "DELETE";
            request.Accept = "application/json";
            request.ContentLength = 0;

            var response = request.GetResponse();
            var dataStream = response.GetResponseStream();
            if (dataStream != null)
            {
                using (var reader = new StreamReader(dataStream))
                {
                    responseFromServer = reader.ReadToEnd();
                }
            }
            return responseFromServer;
        }


        /// <summary>
        /// This runs on the SSE client's callback thread. Every failure is caught and written to
        /// the console so the event stream keeps running. That includes the
        /// InvalidOperationException from First when an Id is unknown.
        /// </summary>
        private void _sseClient_DataReceived(object sender, SSEMessage msg)
        {
            try
            {
                switch (msg.Type)
                {
                    case SSEMessageType.Progress:
                        var progress = msg.Data as TaskProgress;
                        if (progress != null)
                        {
                            lock (_taskListLock)
                            {
                                // Progress for a task not in the list throws and is dropped, not
                                // added.
                                _taskList.First(t => t.Id == progress.TaskId).SetProgress(progress);
                            }
                            Console.WriteLine("Called progess event for task {0}", progress.TaskId);
                        }
                        break;
                    case SSEMessageType.TaskCompleted:
                        {
                            var data = msg.Data as TaskCompletionData;
                            if (data != null)
                            {
                                lock (_taskListLock)
                                {
                                    var clientTask = _taskList.First(t => t.Id == data.TaskId);
                                    // First never returns null; it throws instead, so this check
                                    // never changes the flow.
                                    if (clientTask != null)
                                    {
                                        clientTask.Task.OutputData = data.OutputData;
                                        clientTask.Task.Status = data.Status;
                                        clientTask.SetCompleted(data);
                                    }
                                }
                            }
                        }
                        break;
                    case SSEMessageType.TaskEvent:
                        {
                            var data = msg.Data as TaskEvent;
                            if (data != null)
                            {
                                switch (data.EventCode)
                                {
                                    case TaskEventCode.Added:
                                        try
                                        {
                                            ClientTask tsk;
                                            lock (_taskListLock)
                                            {
                                                // When the task is not yet known, First throws and
                                                // control moves to the catch, which fetches and adds
                                                // it. An exception thrown by an OnTaskAdded
                                                // subscriber also lands in the catch and adds a
                                                // duplicate.
                                                tsk = _taskList.First(tsk_ => tsk_.Id == data.TaskId);
                                            }
                                            Console.WriteLine("DataRecieved: existing task {0} code {1}", data.TaskId,
                                                              data.EventCode);
                                            if (OnTaskAdded != null)
                                            {
                                                OnTaskAdded(this, tsk);
                                            }
                                            tsk.SetStatusEvent(data);
                                        }
                                        catch (Exception)
                                        {
                                            ClientTask tsk;
                                            lock (_taskListLock)
                                            {
                                                // LookupTask makes blocking HTTP calls while holding
                                                // the task lock, so other threads reading the list
                                                // wait for them to finish.
                                                tsk = new ClientTask(this, LookupTask(data.TaskId));
                                                _taskList.Add(tsk);
                                            }
                                            Console.WriteLine("DataRecieved: task {0} code {1}", data.TaskId,
                                                              data.EventCode);
                                            if (OnTaskAdded != null)
                                            {
                                                OnTaskAdded(this, tsk);
                                            }
                                            tsk.SetStatusEvent(data);
                                        }
                                        break;
                                    case TaskEventCode.Removed:
                                        {
                                            Console.WriteLine("DataRecieved: task {0} code {1}", data.TaskId,
                                                              data.EventCode);
                                            ClientTask tsk;
                                            lock (_taskListLock)
                                            {
                                                tsk = _taskList.First(tsk_ => tsk_.Id == data.TaskId);
                                                // The wrapper is taken off the list before its
                                                // subscribers are notified. They still receive the
                                                // Removed event.
                                                _taskList.Remove(tsk);   
                                            }
                                            tsk.SetStatusEvent(data);
                                        }
                                        break;
                                    default:
                                        Console.WriteLine("DataRecieved: task {0} code {1}", data.TaskId, data.EventCode);
                                        lock (_taskListLock)
                                        {
                                            _taskList.First(tsk => tsk.Id == data.TaskId).SetStatusEvent(data);
                                        }
                                        break;
                                }
                            }
                        }
                        break;
                    case SSEMessageType.DeviceEvent:
                        {
                            var data = msg.Data as DeviceEvent;
                            if (data != null)
                            {
                                switch (data.EventCode)
                                {
                                    case DeviceEventCode.Added:
                                        try
                                        {
                                            ClientDevice device;
                                            lock (_deviceListLock)
                                            {
                                                // Same fall-through-to-catch pattern as task Added.
                                                // The log text here says "task" although this is a
                                                // device.
                                                device = _deviceList.First(_ => _.Id == data.DeviceId);
                                            }
                                            Console.WriteLine("DataRecieved: existing task {0} code {1}", data.DeviceId,
                                                              data.EventCode);
                                            if (OnDeviceAdded != null)
                                            {
                                                OnDeviceAdded(this, device);
                                            }
                                            device.SetStatusEvent(data);
                                        }
                                        catch (Exception)
                                        {
                                            ClientDevice device;
                                            lock (_deviceListLock)
                                            {
                                                device = new ClientDevice(this, LookupDevice(data.DeviceId));
                                                _deviceList.Add(device);
                                            }
                                            Console.WriteLine("DataRecieved: device {0} code {1}", data.DeviceId,
                                                              data.EventCode);
                                            if (OnDeviceAdded != null)
                                            {
                                                OnDeviceAdded(this, device);
                                            }
                                            device.SetStatusEvent(data);
                                        }
                                        break;
                                    case DeviceEventCode.Removed:
                                        {
                                            Console.WriteLine("DataRecieved: task {0} code {1}", data.DeviceId,
                                                              data.EventCode);
                                            ClientDevice dev;
                                            lock (_deviceListLock)
                                            {
                                                // An unknown Id throws here, so OnDeviceRemoved is
                                                // never raised with null.
                                                dev = _deviceList.First(dvc => dvc.Id == data.DeviceId);
                                                if (dev != null)
                                                {
                                                    _deviceList.Remove(dev);
                                                }
                                            }
                                            if (OnDeviceRemoved != null)
                                            {
                                                OnDeviceRemoved(this, dev);
                                            }
                                            if (dev != null)
                                            {
                                                dev.SetStatusEvent(data);  
                                            }
                                        }
                                        break;
                                    default:
                                        Console.WriteLine("DataRecieved: task {0} code {1}", data.DeviceId,
                                                          data.EventCode);
                                        lock (_deviceListLock)
                                        {
                                            _deviceList.First(dvc => dvc.Id == data.DeviceId).SetStatusEvent(data);
                                        }
                                        break;
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("SSEClient_datarecieved exception {0}", e);
            }
        }
    }
}

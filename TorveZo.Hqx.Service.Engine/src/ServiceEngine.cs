/*
 * Bridges the web API's task requests to background thread tasks and relays task, progress and
 * device changes to server-sent-event subscribers. Start subscribes to the web API task events,
 * starts the web API server and the network, volume and SSDP detectors, then reloads task files
 * archived in the task data folder. Stop reverses the subscriptions, pauses and removes every
 * task, and writes archivable ones back to that folder before stopping the server. The handlers
 * turn web API data models into engine ThreadTask subclasses, keep them in
 * EngineData.Instance.Tasks and forward their events. Start must run before Stop, because Stop
 * uses the detector fields that Start assigns.
 */
using System;
using System.Configuration;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TorveZo.Hqx.Service.Engine.Data;
using TorveZo.Hqx.Service.Engine.Drive;
using TorveZo.Hqx.Service.Engine.Devices;
using TorveZo.Hqx.Service.Engine.Devices.SSDP;
using TorveZo.Hqx.Service.Engine.SSDP;
using TorveZo.Hqx.Service.Engine.Tasks;
using TorveZo.Hqx.Service.Engine.Tasks.DropBox;
using TorveZo.Hqx.Service.Engine.Tasks.Google;
using TorveZo.Hqx.Service.Engine.Tasks.Suru;
using TorveZo.Hqx.Service.Engine.Tasks.Web.Dummy;
using TorveZo.Hqx.Service.Engine.Tasks.Web.FileDownload;
using TorveZo.Hqx.Service.Engine.Tasks.Web.Ftp;
using TorveZo.Hqx.Service.WebApi;
using TorveZo.Hqx.Service.WebApi.DataModels;
using TorveZo.Hqx.Service.WebApi.SSE;
using TorveZo.SuruDeviceAuthentication;
using YouTubeUploadTask = TorveZo.Hqx.Service.WebApi.DataModels.YouTubeUploadTask;
using YouTubeRetrieveTask = TorveZo.Hqx.Service.WebApi.DataModels.YouTubeRetrieveTask;
using FtpUploadTask = TorveZo.Hqx.Service.WebApi.DataModels.FtpUploadTask;
using GoogleDriveUploadTask = TorveZo.Hqx.Service.WebApi.DataModels.GoogleDriveUploadTask;
using UpdateCheckTask = TorveZo.Hqx.Service.WebApi.DataModels.UpdateCheckTask;
using FileDownloadTask = TorveZo.Hqx.Service.WebApi.DataModels.FileDownloadTask;
using SSDPDevice = TorveZo.Hqx.Service.Engine.SSDP.SSDPDevice;

namespace TorveZo.Hqx.Service.Engine
{
    /// <summary>
    /// Keeps no task or device list of its own; every handler reads and writes the shared
    /// EngineData.Instance collections and publishes through WebApiServer.Instance.SseServer.
    /// </summary>
    public class ServiceEngine
    {
        /// <summary>
        /// Root archive folder: Stop serializes live tasks directly into it and Start reloads the
        /// "*.task" files found there, while removed tasks go into dated subfolders.
        /// </summary>
        private string _taskArchiveFolder = Common.Path.SyviVex.TaskData;
        /// <summary>
        /// Yields a subfolder named by the local date as eight digits (year, month, day) and
        /// creates it on first use, so reading the property touches the filesystem;
        /// Directory.GetFiles in Start searches only the top directory, so files archived here are
        /// never reloaded.
        /// </summary>
        private string ArchiveFolderForToday
        {
            get
            {
                var path = Path.Combine(_taskArchiveFolder, string.Format("{0:yyyyMMdd}", DateTime.Now));

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }

        /// <summary>
        /// These three detectors are created in Start and stay null until it runs.
        /// </summary>
        VolumeDetection _volumeDetector;
        SSDPDeviceDetection _ssdpDeviceDetector;
        NetworkDetection _networkDetector;
        /// <summary>
        /// One throttle instance serves every task, set to 0.5 for percent and 1.5 seconds for
        /// time; task_Completed clears a finished task's entry from it.
        /// </summary>
        ProgressThrottle _progressThrottle = new ProgressThrottle { PercentThrottle = 0.5, TimeThrottleInSeconds = 1.5 };

        /// <summary>
        /// The web API events are subscribed before the server starts, so requests that arrive as
        /// soon as it listens already reach the handlers.
        /// </summary>
        public void Start(string port)
        {
            WebApiData.Instance.OnTaskAdded += Instance_OnTaskAdded;
            WebApiData.Instance.OnTaskRemoved += Instance_OnTaskRemoved;
            WebApiData.Instance.OnTaskStart += Instance_OnTaskStart;
            WebApiData.Instance.OnTaskPause += Instance_OnTaskPause;
            WebApiData.Instance.OnTaskCancel += Instance_OnTaskCancel;

            // The Suru endpoints of the web API reach the account server through this client.
            EngineData.Instance.SuruDeviceAuthentication = new DeviceAuthentication(ConfigurationManager.AppSettings["SuruServerUrl"]);
            // The server starts before archived tasks are reloaded, so the Added events below can
            // reach subscribers.
            WebApiServer.Instance.Start(port);

            _networkDetector = new NetworkDetection();
            _networkDetector.Start();
            _networkDetector.OnNetworkEvent += _networkDetector_OnNetworkEvent;

            _volumeDetector = new VolumeDetection();
            _volumeDetector.OnDriveEvent += _volumeDetector_OnDriveEvent;
            _volumeDetector.Start();

            _ssdpDeviceDetector = new SSDPDeviceDetection();
            _ssdpDeviceDetector.Devices.OnDeviceAdded += _ssdpDevice_OnDeviceAdded;
            _ssdpDeviceDetector.Devices.OnDeviceRemoved += _ssdpDevice_OnDeviceRemoved;
            _ssdpDeviceDetector.Start();

            // Each "*.task" file left by Stop is reloaded and wired to events. Only Ready or
            // WaitingForNetwork tasks are started, while others are listed but stay idle until a
            // client starts them.
            foreach (var taskArchive in Directory.GetFiles(_taskArchiveFolder, "*.task"))
            {
                try
                {
                    // A file that fails to deserialize or cast, or any exception later in this
                    // block, lands in the catch and deletes that archive file; a task already
                    // added to Tasks at that point stays in the list.
                    var task = (ThreadTask)ThreadTask.Deserialize(taskArchive);
                    EngineData.Instance.Tasks.Add(task);

                    // Subscribers learn of each reloaded task with its saved status before its
                    // event handlers are attached.
                    WebApiServer.Instance.SseServer.WriteDataToSubscribers(new TaskEvent { EventCode = TaskEventCode.Added, TaskId = task.Id, Status = DataModelConverter.ThreadTaskStatusConverter(task.Status) }, SubscriberEventTypes.TaskEvent);
                    task.ProgressChanged += task_ProgressChanged;
                    task.StatusChanged += task_StatusChanged;
                    task.Completed += task_Completed;
                    // Tasks in other saved states are listed but not started here.
                    if ((task.Status == ThreadTaskStatus.Ready || task.Status == ThreadTaskStatus.WaitingForResource))
                    {
                        task.Start();
                    }
                }
                catch
                {
                    File.Delete(taskArchive);
                }
            }
        }

        public void Stop()
        {
            // Tasks is snapshotted because the second loop removes from it, and removing from a
            // collection while enumerating it would fail.
            var list = new List<ThreadTask>();
            WebApiData.Instance.OnTaskAdded -= Instance_OnTaskAdded;
            WebApiData.Instance.OnTaskRemoved -= Instance_OnTaskRemoved;
            WebApiData.Instance.OnTaskStart -= Instance_OnTaskStart;
            WebApiData.Instance.OnTaskPause -= Instance_OnTaskPause;
            WebApiData.Instance.OnTaskCancel -= Instance_OnTaskCancel;

            _networkDetector.Stop();
            _networkDetector.OnNetworkEvent -= _networkDetector_OnNetworkEvent;

            _volumeDetector.Stop();
            _volumeDetector.OnDriveEvent -= _volumeDetector_OnDriveEvent;

            _ssdpDeviceDetector.Stop();
            _ssdpDeviceDetector.Devices.OnDeviceAdded -= _ssdpDevice_OnDeviceAdded;
            _ssdpDeviceDetector.Devices.OnDeviceRemoved -= _ssdpDevice_OnDeviceRemoved;

            // Every running task is paused first so they can all wind down together before the
            // per-task wait below.
            foreach (var task in EngineData.Instance.Tasks)
            {
                list.Add(task);
                if (task.IsRunning)
                {
                    task.Pause();
                }
            }

            foreach (var task in list)
            {
                task.ProgressChanged -= task_ProgressChanged;
                task.StatusChanged -= task_StatusChanged;
                task.Completed -= task_Completed;
                EngineData.Instance.Tasks.Remove(task);

                // Subscribers get the same Removed event as for a user removal, even though
                // archived tasks come back on the next Start.
                WebApiServer.Instance.SseServer.WriteDataToSubscribers(new TaskEvent { EventCode = TaskEventCode.Removed, TaskId = task.Id, Status = DataModelConverter.ThreadTaskStatusConverter(task.Status) }, SubscriberEventTypes.TaskEvent);

                // Polls every millisecond for at most 5 ms per task; with three tasks still
                // running, the worst case is about 15 ms of waiting plus one aborted task per
                // laggard.
                var giveUp = DateTime.Now;
                while (task.IsRunning && DateTime.Now - giveUp < TimeSpan.FromMilliseconds(5))
                {
                    Thread.Sleep(1);
                }

                if (task.IsRunning)
                {
                    // A task still running after the wait is aborted, with a one-millisecond sleep
                    // before it is archived.
                    task.Abort();
                    Thread.Sleep(1);
                }

                // Only tasks flagged for archiving are written to the root folder Start reads; the
                // rest are dropped.
                if (task.WriteToArchive)
                {
                    task.Serialize(_taskArchiveFolder);
                }
            }


            // The server is stopped last so the Removed events above can still be written.
            WebApiServer.Instance.Stop();
        }

        /// <summary>
        /// Picks the engine task type by testing the web API model against each known type in turn;
        /// the Id set by AssignUniqueTaskId is copied into the engine task, so later pause, start
        /// and cancel requests can find it by that Id.
        /// </summary>
        void Instance_OnTaskAdded(WebApiData sender, Task newTask)
        {
            newTask.AssignUniqueTaskId();

            ThreadTask threadTask = null;
            if (newTask is DummyTask)
            {
                var tempTask = (DummyTask)newTask;
                threadTask = new DummyUploadTask(new DummyUploadStartData { ItemsPerJump = tempTask.StartData.ItemsPerJump, MillisecondsPerJump = tempTask.StartData.MillisecondsPerJump, TotalItems = tempTask.StartData.TotalItems }) { Id = tempTask.Id };
            }
            else if (newTask is YouTubeUploadTask)
            {
                var tempTask = (YouTubeUploadTask)newTask;
                threadTask = new Tasks.Google.YouTubeUploadTask(new YouTubeUploadStartData
                {
                    Description = tempTask.StartData.Description,
                    FilePath = tempTask.StartData.FilePath,
                    UploadId = tempTask.StartData.UploadId,
                    CredentialToken = tempTask.StartData.CredentialToken,
                })
                    { Id = tempTask.Id };
            }
            else if (newTask is YouTubeRetrieveTask)
            {
                var tempTask = (YouTubeRetrieveTask)newTask;
                threadTask = new Tasks.Google.YouTubeRetrieveTask(new YouTubeRetrieveStartData
                {
                    SearchParam = tempTask.StartData.SearchParam,
                    CredentialToken = tempTask.StartData.CredentialToken,
                })
                { Id = tempTask.Id };
            }
            else if (newTask is FtpUploadTask)
            {
                var tempTask = (FtpUploadTask)newTask;
                threadTask = new Tasks.Web.Ftp.FtpUploadTask(new FtpUploadStartData
                {
                    DestinationSubfolder = tempTask.StartData.DestinationSubfolder,
                    LocalFilePath = tempTask.StartData.LocalFilePath,
                    Username = tempTask.StartData.Username,
                    Password = tempTask.StartData.Password,
                    Url = tempTask.StartData.Url,
                })
                { Id = tempTask.Id };
            }
            else if (newTask is DropBoxUploadTask)
            {
                var tempTask = (DropBoxUploadTask)newTask;
                threadTask = new Tasks.DropBox.UploadTask(new UploadStartData
                {
                    UploadId = tempTask.StartData.UploadId,
                    LocalFilePath = tempTask.StartData.LocalFilePath,
                    UploadDestination = tempTask.StartData.UploadDestination,
                    AppKey = tempTask.StartData.AppKey,
                })
                { Id = tempTask.Id };
            }
            else if (newTask is GoogleDriveUploadTask)
            {
                var tempTask = (GoogleDriveUploadTask)newTask;
                threadTask = new Tasks.Google.GoogleDriveUploadTask(new GoogleDriveUploadStartData
                {
                    UploadId = tempTask.StartData.UploadId,
                    FilePath = tempTask.StartData.FilePath,
                    CredentialToken = tempTask.StartData.CredentialToken,
                })
                { Id = tempTask.Id };
            }
            else if (newTask is UpdateCheckTask)
            {
                var tempTask = (UpdateCheckTask)newTask;
                threadTask = new Tasks.Suru.UpdateCheckTask(new UpdateCheckStartData
                {
                    Language = tempTask.StartData.Language,
                    Locale = tempTask.StartData.Locale,
                    Version = tempTask.StartData.Version,
                    Devmode = tempTask.StartData.Devmode,
                    Devrole = tempTask.StartData.Devrole,
                    Sn = tempTask.StartData.Sn,
                    Product = tempTask.StartData.Product,
                    User = tempTask.StartData.User,
                    Password = tempTask.StartData.Password,
                    SourceUrl = tempTask.StartData.SourceUrl,
                })
                { Id = tempTask.Id };
            }
            else if (newTask is FileDownloadTask)
            {
                // Rejects a download when a Running FileDownloadTask already has the same
                // destination and download paths, compared after ToLower; for example
                // "C:\Data\A.BIN" matches "c:\data\a.bin". Paused or waiting duplicates do not
                // count.
                if (!EngineData.Instance.Tasks.Any(t => t is Tasks.Web.FileDownload.FileDownloadTask && t.Status == ThreadTaskStatus.Running && ((Tasks.Web.FileDownload.FileDownloadTask)t).StartData.DestinationPath.ToLower() == ((FileDownloadTask)newTask).StartData.DestinationPath.ToLower() && ((Tasks.Web.FileDownload.FileDownloadTask)t).StartData.DownloadPath.ToLower() == ((FileDownloadTask)newTask).StartData.DownloadPath.ToLower()))
                {
                    var tempTask = (FileDownloadTask)newTask;
                    threadTask = new Tasks.Web.FileDownload.FileDownloadTask(new FileDownloadStartData
                    {
                        DownloadPath = tempTask.StartData.DownloadPath,
                        DestinationPath = tempTask.StartData.DestinationPath,
                        DisplayName = tempTask.StartData.DisplayName,
                        CRC = tempTask.StartData.CRC,
                    })
                        {Id = tempTask.Id};
                }
                else
                {
                    // A rejected duplicate is dropped with no task added and no event sent.
                    return;
                }
            }

            // Any model type not handled above also leaves threadTask null and is ignored.
            if (threadTask == null)
            {
                return;
            }

            // Properties are copied by key, so a key already present in CustomProperties is
            // overwritten.
            foreach (var kvp in newTask.Properties)
            {
                threadTask.CustomProperties[kvp.Key] = kvp.Value;
            }

            // Handlers are attached before the task is added and started, so its first progress
            // and status events are not missed.
            threadTask.ProgressChanged += task_ProgressChanged;
            threadTask.StatusChanged += task_StatusChanged;
            threadTask.Completed += task_Completed;

            EngineData.Instance.Tasks.Add(threadTask);
            WebApiServer.Instance.SseServer.WriteDataToSubscribers(new TaskEvent { EventCode = TaskEventCode.Added, TaskId = threadTask.Id, Status = DataModelConverter.ThreadTaskStatusConverter(threadTask.Status) }, SubscriberEventTypes.TaskEvent);

            // The delay is the remaining time; a schedule 90 seconds ahead gives
            // Schedule(00:01:30), and a time already past skips scheduling.
            if (newTask.Schedule > DateTime.Now)
            {
                threadTask.Schedule(newTask.Schedule - DateTime.Now);
            }

            if (newTask.Recurs)
            {
                threadTask.Recurrence = newTask.Recurrence;
            }

            // Without AutoStart the task stays listed and idle until an OnTaskStart request
            // arrives.
            if (newTask.AutoStart)
            {
                threadTask.Start();
            }
        }

        /// <summary>
        /// Detaches the handlers and removes the task; its Removed event carries no Status, unlike
        /// the one sent from Stop.
        /// </summary>
        void Instance_OnTaskRemoved(WebApiData sender, ThreadTask oldTask)
        {
            oldTask.ProgressChanged -= task_ProgressChanged;
            oldTask.StatusChanged -= task_StatusChanged;
            oldTask.Completed -= task_Completed;
            EngineData.Instance.Tasks.Remove(oldTask);

            WebApiServer.Instance.SseServer.WriteDataToSubscribers(new TaskEvent { EventCode = TaskEventCode.Removed, TaskId = oldTask.Id }, SubscriberEventTypes.TaskEvent);

            // The root archive file is deleted so Start will not reload the task, and a copy is
            // written to today's folder, which Start does not scan.
            if (oldTask.WriteToArchive)
            {
                oldTask.DeleteSerialization(_taskArchiveFolder);
                oldTask.Serialize(ArchiveFolderForToday);
            }
        }

        void Instance_OnTaskPause(WebApiData sender, ThreadTask task)
        {
            // First throws InvalidOperationException when no listed task has this Id; the lookup
            // acts on the engine's own instance, not on the object passed in.
            var taskToPause = EngineData.Instance.Tasks.First(t => t.Id == task.Id);
            taskToPause.Pause();
        }

        void Instance_OnTaskStart(WebApiData sender, ThreadTask task)
        {
            var taskToStart = EngineData.Instance.Tasks.First(t => t.Id == task.Id);
            // Also throws when the Id is unknown.
            taskToStart.Start();
        }

        /// <summary>
        /// Cancel maps to the task's Stop; the task stays in the list until it is removed.
        /// </summary>
        void Instance_OnTaskCancel(WebApiData sender, ThreadTask task)
        {
            var taskToCancel = EngineData.Instance.Tasks.First(t => t.Id == task.Id);
            taskToCancel.Stop();
        }

        /// <summary>
        /// Pushes the completion data to subscribers, then clears the task's throttle state.
        /// </summary>
        void task_Completed(ThreadTask sender, ThreadTaskCompletedData data)
        {
            WebApiServer.Instance.SseServer.WriteDataToSubscribers(DataModelConverter.ThreadTaskCompletedConverter(data), SubscriberEventTypes.TaskCompleted);

            // Wipe the local throttle clock for finished tasks
            _progressThrottle.Clear(data.TaskId);

            // A task that ends still waiting for a resource while the internet is reachable is
            // retried after a random delay: Next(2, 4) gives 2 or 3 minutes and Next(0, 59) gives
            // 0–58 seconds, so a draw of 2 and 41 means 2 min 41 s.
            if (sender.Status == ThreadTaskStatus.WaitingForResource && _networkDetector.IsConnectedToInternet)
            {
                var random = new Random();
                sender.Schedule(new TimeSpan(0, random.Next(2, 4), random.Next(0, 59)));
                sender.Start();
            }
        }

        /// <summary>
        /// Events rejected by the throttle are dropped and never re-sent, so subscribers may see
        /// fewer progress steps than the task reports.
        /// </summary>
        void task_ProgressChanged(ThreadTask sender, ThreadTaskProgress progress)
        {
            // Only send to subscribers if the throttle allows this event through
            if (!_progressThrottle.IsAllowed(progress)) return;

            WebApiServer.Instance.SseServer.WriteDataToSubscribers(DataModelConverter.ThreadTaskProgressConverter(progress), SubscriberEventTypes.Progress);
        }

        /// <summary>
        /// Status changes go out on every change, without throttling.
        /// </summary>
        void task_StatusChanged(ThreadTask sender, ThreadTaskStatus status)
        {
            WebApiServer.Instance.SseServer.WriteDataToSubscribers(new TaskEvent { EventCode = TaskEventCode.StatusUpdated, TaskId = sender.Id, Status = DataModelConverter.ThreadTaskStatusConverter(status) }, SubscriberEventTypes.TaskEvent);
        }

        /// <summary>
        /// Drive events are received but cause no action.
        /// </summary>
        void _volumeDetector_OnDriveEvent(object sender, DriveDetectionData volumeData)
        {
        }

        /// <summary>
        /// Only connection events act; a loss of connection leaves the tasks as they are.
        /// </summary>
        void _networkDetector_OnNetworkEvent(object sender, NetworkDetectionData networkData)
        {
            // if internet is connected, get tasks waiting for network, and start them
            if (networkData.IsConnectedToInternet)
            {
                var random = new Random();
                foreach (var task in EngineData.Instance.Tasks.Where(t => t.Status == ThreadTaskStatus.WaitingForResource))
                {
                    // Next(10, 59) spreads restarts over 10–58 seconds; two tasks can still draw
                    // the same offset.
                    task.Schedule(new TimeSpan(0, 0, random.Next(10, 59))); // offset each task by a few seconds
                    task.Start();
                }
            }
        }

        void _ssdpDevice_OnDeviceRemoved(object sender, SSDPDevice deviceRemoved)
        {
            // A device is matched on both IpAddress and Serial; the final ToList gives a separate
            // list, so Devices can be changed in the loop below.
            var viewGoneDevices = EngineData.Instance.Devices.Where(d => d is SSDPDeviceTask).ToList().Where(d => ((SSDPDeviceTask)d).IpAddress == deviceRemoved.IpAddress && ((SSDPDeviceTask)d).Serial == deviceRemoved.Serial).ToList();
            foreach (var viewGone in viewGoneDevices)
            {
                EngineData.Instance.Devices.Remove(viewGone);
                // The event carries the detector's SSDPDevice, while DeviceId is the Id of the
                // removed list entry.
                WebApiServer.Instance.SseServer.WriteDataToSubscribers(new DeviceEvent
                {
                    EventCode = DeviceEventCode.Removed,
                    Type = DeviceType.SSDP,
                    DeviceId = viewGone.Id,
                    Device = deviceRemoved
                },
                SubscriberEventTypes.DeviceEvent);
            }

            // Additions and removals are also logged to the console.
            System.Console.WriteLine("Removed: " + deviceRemoved.IpAddress);
        }

        void _ssdpDevice_OnDeviceAdded(object sender, SSDPDevice deviceAdded)
        {
            // The default Guid text has hyphens and no braces, so the Id comes out as 32 hex
            // characters; the entry is added without checking for an existing one with the same IP
            // and serial.
            var device = new SSDPDeviceTask
            {
                Id = Guid.NewGuid().ToString().Replace("{", string.Empty).Replace("}", string.Empty).Replace("-", string.Empty),
                Name = deviceAdded.Name,
                IpAddress = deviceAdded.IpAddress,
                LastSeen = deviceAdded.LastSeen,
                Serial = deviceAdded.Serial,
                Model = deviceAdded.Model,
                Version = deviceAdded.Version
            };
            EngineData.Instance.Devices.Add(device);
            WebApiServer.Instance.SseServer.WriteDataToSubscribers(new DeviceEvent
            {
                EventCode = DeviceEventCode.Added,
                Type = DeviceType.SSDP,
                DeviceId = device.Id,
                Device = deviceAdded
            },
            SubscriberEventTypes.DeviceEvent);

            System.Console.WriteLine("Added: " + deviceAdded.IpAddress);
        }
    }
}

/*
 * Turns engine-side tasks, devices, progress reports and completion results into the Web API data
 * models. The entry points Convert(ThreadTask) and Convert(DeviceTask) test the runtime type and
 * pass the object to a type-specific converter. Each typed task converter calls back into the
 * general one with baseDataOnly set to true to get the shared fields. It then adds its Type name
 * plus start and output data through small helpers that return null for null input. Completion
 * data is converted on its own by testing the output object's type. The class keeps no state, so
 * its methods can be called in any order.
 */
using TorveZo.Hqx.Service.Engine.Devices;
using TorveZo.Hqx.Service.Engine.Devices.SSDP;
using TorveZo.Hqx.Service.Engine.Tasks;
using TorveZo.Hqx.Service.Engine.Tasks.DropBox;
using TorveZo.Hqx.Service.Engine.Tasks.Google;
using TorveZo.Hqx.Service.Engine.Tasks.Suru;
using TorveZo.Hqx.Service.Engine.Tasks.Web.Dummy;
using TorveZo.Hqx.Service.Engine.Tasks.Web.FileDownload;
using TorveZo.Hqx.Service.Engine.Tasks.Web.Ftp;
using TorveZo.Hqx.Service.WebApi.DataModels;
using System.Collections.Generic;

namespace TorveZo.Hqx.Service.Engine.Data
{
    public static class DataModelConverter
    {
        #region Task Conversion

        /// <summary>
        /// Shortcut for the full conversion. Passing false lets the runtime type pick the richest
        /// model, so an engine YouTubeUploadTask comes back as the Web API YouTubeUploadTask rather
        /// than as a plain Task.
        /// </summary>
        public static WebApi.DataModels.Task Convert(ThreadTask source)
        {
            return Convert(source, false);
        }

        /// <summary>
        /// With baseDataOnly false, the source's runtime type is tested against eight task classes,
        /// and the first match is returned from its own converter. A source matching none of them
        /// falls through to the plain Task built below. With true the checks are skipped, and every
        /// typed converter relies on that: each one calls this method with true, because with false
        /// the call would dispatch back into itself and recurse without end.
        /// </summary>
        public static WebApi.DataModels.Task Convert(ThreadTask source, bool baseDataOnly)
        {
            if (!baseDataOnly)
            {
                // Order matters here, because the first matching check wins and returns at once. A
                // class deriving from one listed earlier would be handled by that earlier entry,
                // not by a later one.
                if (source is DummyUploadTask)
                {
                    return Convert((DummyUploadTask)source);
                }

                if (source is TorveZo.Hqx.Service.Engine.Tasks.Google.YouTubeUploadTask)
                {
                    return Convert((TorveZo.Hqx.Service.Engine.Tasks.Google.YouTubeUploadTask)source);
                }

                if (source is TorveZo.Hqx.Service.Engine.Tasks.Google.YouTubeRetrieveTask)
                {
                    return Convert((TorveZo.Hqx.Service.Engine.Tasks.Google.YouTubeRetrieveTask)source);
                }

                if (source is TorveZo.Hqx.Service.Engine.Tasks.Web.Ftp.FtpUploadTask)
                {
                    return Convert((TorveZo.Hqx.Service.Engine.Tasks.Web.Ftp.FtpUploadTask)source);
                }

                if (source is TorveZo.Hqx.Service.Engine.Tasks.Suru.UpdateCheckTask)
                {
                    return Convert((TorveZo.Hqx.Service.Engine.Tasks.Suru.UpdateCheckTask)source);
                }

                if (source is TorveZo.Hqx.Service.Engine.Tasks.Web.FileDownload.FileDownloadTask)
                {
                    return Convert((TorveZo.Hqx.Service.Engine.Tasks.Web.FileDownload.FileDownloadTask)source);
                }

                if (source is TorveZo.Hqx.Service.Engine.Tasks.DropBox.UploadTask)
                {
                    return Convert((TorveZo.Hqx.Service.Engine.Tasks.DropBox.UploadTask)source);
                }

                if (source is TorveZo.Hqx.Service.Engine.Tasks.Google.GoogleDriveUploadTask)
                {
                    return Convert((TorveZo.Hqx.Service.Engine.Tasks.Google.GoogleDriveUploadTask)source);
                }
            }

            // These are the fields shared by every task type. Only the schedule is shifted to
            // local time; the create, start and end times and the run time are passed through
            // unchanged.
            var task = new WebApi.DataModels.Task
            {
                Id = source.Id,
                IsComplete = source.IsComplete,
                TotalRunTime = source.TotalRunTime,
                CreateDateTime = source.CreateDateTime,
                EndDateTime = source.EndDateTime,
                StartDateTime = source.StartDateTime,
                Schedule = source.ScheduledDateTime.ToLocalTime(),
                Recurrence = source.Recurrence,
                Status = ThreadTaskStatusConverter(source.Status)
            }; 
            
            // Entries are written through the indexer, so a key already present in task.Properties
            // is overwritten rather than raising a duplicate-key error. Properties must already be
            // non-null at this point, since nothing in this method creates it.
            foreach (var property in source.CustomProperties)
            {
                task.Properties[property.Key] = property.Value;
            }

            return task;
        }
        /// <summary>
        /// Same as the two-argument form with baseDataOnly set to false.
        /// </summary>
        public static WebApi.DataModels.Device Convert(DeviceTask source)
        {
            return Convert(source, false);
        }

        /// <summary>
        /// Only SSDPDeviceTask gets a specific model. Any other device type, or any device when
        /// baseDataOnly is true, yields a plain Device carrying just its Id, create time, status
        /// and custom properties.
        /// </summary>
        public static WebApi.DataModels.Device Convert(DeviceTask source, bool baseDataOnly)
        {
            if (!baseDataOnly)
            {
                if (source is SSDPDeviceTask)
                {
                    return Convert((SSDPDeviceTask)source);
                }
            }

            var device = new WebApi.DataModels.Device
            {
                Id = source.Id,
                CreateDateTime = source.CreateDateTime,
                Status = DeviceStatusConverter(source.Status)
            };

            // Same key-by-key fill as for tasks, so a repeated key keeps the last value written.
            foreach (var property in source.CustomProperties)
            {
                device.Properties[property.Key] = property.Value;
            }

            return device;
        }

        /// <summary>
        /// Maps a progress report field for field with no arithmetic. For example, ItemsDone 40 of
        /// ItemsTotal 100 at Step 2 of 5 arrives unchanged. The input is dereferenced without a
        /// check, so it must be non-null.
        /// </summary>
        public static TaskProgress ThreadTaskProgressConverter(ThreadTaskProgress input)
        {
            return new TaskProgress
            {
                TaskId = input.TaskId,
                ItemsTotal = input.ItemsTotal,
                ItemsDone = input.ItemsDone,
                NumberOfSteps = input.NumberOfSteps,
                Step = input.Step,
                StepName = input.StepName
            };
        }

        public static TaskCompletionData ThreadTaskCompletedConverter(ThreadTaskCompletedData input)
        {
            // Error becomes its ToString text, or an empty string when there is none. Here a
            // missing error is therefore empty rather than null, while the Dummy output converter
            // below uses null for the same case.
            var completionData = new TaskCompletionData
            {
                TaskId = input.TaskId,
                Error = input.Error != null ? input.Error.ToString() : string.Empty,
                Status = ThreadTaskStatusConverter(input.Status)
            };

            // These checks are independent ifs, not else-ifs. If more than one matches, the last
            // assignment wins. If none matches, OutputData keeps whatever value TaskCompletionData
            // had after construction, which includes the case where the output is null.
            if (input.OutputData is DummyUploadOutputData)
            {
                completionData.OutputData = Convert((DummyUploadOutputData)input.OutputData);
            }

            if (input.OutputData is FtpUploadOutputData)
            {
                completionData.OutputData = Convert((FtpUploadOutputData)input.OutputData);
            }


            if (input.OutputData is FileDownloadOutputData)
            {
                completionData.OutputData = Convert((FileDownloadOutputData)input.OutputData);
            }


            if (input.OutputData is UpdateCheckOutputData)
            {
                completionData.OutputData = Convert((UpdateCheckOutputData)input.OutputData);
            }

            if (input.OutputData is YouTubeRetrieveOutputData)
            {
                completionData.OutputData = Convert((YouTubeRetrieveOutputData)input.OutputData);
            }

            if (input.OutputData is YouTubeUploadOutputData)
            {
                completionData.OutputData = Convert((YouTubeUploadOutputData)input.OutputData);
            }

            if (input.OutputData is TorveZo.Hqx.Service.Engine.Tasks.DropBox.UploadOutputData)
            {
                completionData.OutputData = Convert((TorveZo.Hqx.Service.Engine.Tasks.DropBox.UploadOutputData)input.OutputData);
            }

            if (input.OutputData is TorveZo.Hqx.Service.Engine.Tasks.Google.GoogleDriveUploadOutputData)
            {
                completionData.OutputData = Convert((TorveZo.Hqx.Service.Engine.Tasks.Google.GoogleDriveUploadOutputData)input.OutputData);
            }

            return completionData;
        }

        /// <summary>
        /// Maps engine statuses one to one, except that Failed and FailedToStart both become
        /// Failed. For example, FailedToStart returns TaskStatusCode.Failed, so an API client
        /// cannot tell the two apart.
        /// </summary>
        public static TaskStatusCode ThreadTaskStatusConverter(ThreadTaskStatus inputStatus)
        {
            switch (inputStatus)
            {
                case ThreadTaskStatus.Failed:
                case ThreadTaskStatus.FailedToStart:
                    return TaskStatusCode.Failed;

                case ThreadTaskStatus.Aborted:
                    return TaskStatusCode.Aborted;

                case ThreadTaskStatus.Idle:
                    return TaskStatusCode.Idle;

                case ThreadTaskStatus.Warning:
                    return TaskStatusCode.Warning;

                case ThreadTaskStatus.Paused:
                    return TaskStatusCode.Paused;

                case ThreadTaskStatus.Pausing:
                    return TaskStatusCode.Pausing;

                case ThreadTaskStatus.Running:
                    return TaskStatusCode.Running;

                case ThreadTaskStatus.Success:
                    return TaskStatusCode.Success;

                case ThreadTaskStatus.Cancelled:
                    return TaskStatusCode.Cancelled;

                case ThreadTaskStatus.TimedOut:
                    return TaskStatusCode.TimedOut;

                case ThreadTaskStatus.Scheduled:
                    return TaskStatusCode.Scheduled;

                case ThreadTaskStatus.WaitingForResource:
                    return TaskStatusCode.WaitingForResource;

                // Any value without a case of its own returns Unknown instead of throwing.
                default:
                    return TaskStatusCode.Unknown;
            }
        }

        #endregion

        #region Device conversion

        /// <summary>
        /// Only Added, LongTimeNotSeen and Removed have cases. Every other DeviceTaskStatus value
        /// maps to Unknown.
        /// </summary>
        public static DeviceStatusCode DeviceStatusConverter(DeviceTaskStatus inputStatus)
        {
            switch (inputStatus)
            {
                case DeviceTaskStatus.Added:
                    return DeviceStatusCode.Added;

                case DeviceTaskStatus.LongTimeNotSeen:
                    return DeviceStatusCode.LongTimeNotSeen;

                case DeviceTaskStatus.Removed:
                    return DeviceStatusCode.Removed;

                default:
                    return DeviceStatusCode.Unknown;
            }
        }

        #region Dummy

        /// <summary>
        /// Same steps as each typed task converter: create the target model, take the shared fields
        /// from Convert(source, true) and Copy them in, then set Type and the typed start and
        /// output data.
        /// </summary>
        public static DummyTask Convert(DummyUploadTask source)
        {
            var task = new DummyTask();
            // true is required here. With false, Convert(ThreadTask) would see a DummyUploadTask
            // and call this method again.
            var baseTask = Convert(source, true);
            task.Copy(baseTask);

            // Type is set after Copy, so this value is the one that remains whatever Copy carries
            // over.
            task.Type = DummyTask.DefaultTypeName;

            // The start data is built inline here, without the null-tolerant helper the other task
            // types use, so source.StartData must be non-null.
            task.StartData = new DummyTaskStartData
            {
                ItemsPerJump = source.StartData.ItemsPerJump,
                MillisecondsPerJump = source.StartData.MillisecondsPerJump,
                TotalItems = source.StartData.TotalItems
            };

            // The as cast yields null when OutputData is missing or of another type, and the
            // converter then returns null. So OutputData stays null until the task has matching
            // output.
            task.OutputData = (TaskOutputData)Convert(source.OutputData as DummyUploadOutputData);

            return task;
        }

        /// <summary>
        /// Error is turned into its text form, and a missing error stays null rather than becoming
        /// an empty string.
        /// </summary>
        public static DummyTaskOutputData Convert(DummyUploadOutputData source)
        {
            if (source != null)
            {
                return new DummyTaskOutputData
                {
                    Guid = source.Guid,
                    TotalTicks = source.TotalTicks,
                    Error = source.Error == null ? null : source.Error.ToString()
                };
            }

            return null;
        }

        #endregion

        #region FTP

        public static WebApi.DataModels.FtpUploadTask Convert(TorveZo.Hqx.Service.Engine.Tasks.Web.Ftp.FtpUploadTask source)
        {
            var task = new WebApi.DataModels.FtpUploadTask();
            var baseTask = Convert(source, true);
            task.Copy(baseTask);

            task.Type = WebApi.DataModels.FtpUploadTask.DefaultTypeName;

            task.StartData = Convert(source.StartData);

            task.OutputData = (TaskOutputData)Convert(source.OutputData as FtpUploadOutputData);

            return task;
        }

        /// <summary>
        /// Returns null for null input, so the task converter can pass source.StartData straight
        /// through before the task has start data.
        /// </summary>
        public static FtpUploadTaskStartData Convert(FtpUploadStartData source)
        {
            if (source != null)
            {
                return new FtpUploadTaskStartData
                {
                    DestinationSubfolder = source.DestinationSubfolder,
                    LocalFilePath = source.LocalFilePath,
                    Password = source.Password,
                    Url = source.Url,
                    Username = source.Username
                };
            }

            return null;
        }

        /// <summary>
        /// Only BytesUploaded and Url are carried over from the FTP output.
        /// </summary>
        public static FtpUploadTaskOutputData Convert(FtpUploadOutputData source)
        {
            if (source != null)
            {
                return new FtpUploadTaskOutputData
                {
                    BytesUploaded = source.BytesUploaded,
                    Url = source.Url
                };
            }

            return null;
        }

        #endregion

        #region FileDownload

        public static WebApi.DataModels.FileDownloadTask Convert(TorveZo.Hqx.Service.Engine.Tasks.Web.FileDownload.FileDownloadTask source)
        {
            var task = new WebApi.DataModels.FileDownloadTask();
            var baseTask = Convert(source, true);
            task.Copy(baseTask);

            task.Type = WebApi.DataModels.FileDownloadTask.DefaultTypeName;

            task.StartData = Convert(source.StartData);

            task.OutputData = (TaskOutputData)Convert(source.OutputData as FileDownloadOutputData);

            return task;
        }

        /// <summary>
        /// CRC and the three path and name fields are passed through as given, with no check or
        /// conversion.
        /// </summary>
        public static FileDownloadTaskStartData Convert(FileDownloadStartData source)
        {
            if (source != null)
            {
                return new FileDownloadTaskStartData
                {
                    DownloadPath = source.DownloadPath,
                    DestinationPath = source.DestinationPath,
                    DisplayName = source.DisplayName,
                    CRC = source.CRC
                };
            }

            return null;
        }

        /// <summary>
        /// FilePath and DisplayName are the only output fields mapped.
        /// </summary>
        public static FileDownloadTaskOutputData Convert(FileDownloadOutputData source)
        {
            if (source != null)
            {
                return new FileDownloadTaskOutputData
                {
                    FilePath = source.FilePath,
                    DisplayName = source.DisplayName
                };
            }
            return null;
        }

        #endregion

        #region Update Check

        public static WebApi.DataModels.UpdateCheckTask Convert(TorveZo.Hqx.Service.Engine.Tasks.Suru.UpdateCheckTask source)
        {
            var task = new WebApi.DataModels.UpdateCheckTask();
            var baseTask = Convert(source, true);
            task.Copy(baseTask);

            task.Type = WebApi.DataModels.UpdateCheckTask.DefaultTypeName;

            task.StartData = Convert(source.StartData);

            task.OutputData = (TaskOutputData)Convert(source.OutputData as UpdateCheckOutputData);

            return task;
        }

        /// <summary>
        /// All ten start fields, the credentials included, are copied as they are, with no change
        /// of format.
        /// </summary>
        public static UpdateCheckTaskStartData Convert(UpdateCheckStartData source)
        {
            if (source != null)
            {
                return new UpdateCheckTaskStartData
                {
                    Language = source.Language,
                    Locale = source.Locale,
                    Version = source.Version,
                    Devmode = source.Devmode,
                    Devrole = source.Devrole,
                    Sn = source.Sn,
                    Product = source.Product,
                    User = source.User,
                    Password = source.Password,
                    SourceUrl = source.SourceUrl
                };
            }

            return null;
        }

        /// <summary>
        /// Each entry of source.Updates becomes one UpdateInfo, in the same order. For example,
        /// three updates give a three-item UpdateList, and an empty Updates gives an empty list
        /// rather than null. Updates itself is enumerated without a check, so it must be non-null
        /// whenever source is.
        /// </summary>
        public static UpdateCheckTaskOutputData Convert(UpdateCheckOutputData source)
        {
            if (source == null)
            {
                return null;
            }

            var updateInfoList = new List<WebApi.DataModels.UpdateInfo>();
            foreach (var taskUpdateInfo in source.Updates)
            {
                var updateInfo = new WebApi.DataModels.UpdateInfo
                {
                    ProductName = taskUpdateInfo.ProductName,
                    SourceUrl = taskUpdateInfo.SourceUrl,
                    DestinationFileName = taskUpdateInfo.DestinationFileName,
                    CommandLine = taskUpdateInfo.CommandLine,
                    Command = taskUpdateInfo.Command,
                    UpdateDateTime = taskUpdateInfo.UpdateDateTime,
                    LatestVersion = taskUpdateInfo.LatestVersion,
                    CRC = taskUpdateInfo.CRC,
                    Changes = taskUpdateInfo.Changes
                };
                updateInfoList.Add(updateInfo);
            }
            return new UpdateCheckTaskOutputData
            {
                UpdateList = updateInfoList
            };
        }

        #endregion

        #region YouTube

        #region Retrieve

        public static WebApi.DataModels.YouTubeRetrieveTask Convert(TorveZo.Hqx.Service.Engine.Tasks.Google.YouTubeRetrieveTask source)
        {
            var task = new WebApi.DataModels.YouTubeRetrieveTask();
            var baseTask = Convert(source, true);
            task.Copy(baseTask);

            task.Type = WebApi.DataModels.YouTubeRetrieveTask.DefaultTypeName;

            task.StartData = Convert(source.StartData);

            task.OutputData = (TaskOutputData)Convert(source.OutputData as YouTubeRetrieveOutputData);

            return task;
        }

        /// <summary>
        /// Only the search parameter and credential token are mapped.
        /// </summary>
        public static YouTubeRetrieveTaskStartData Convert(YouTubeRetrieveStartData source)
        {
            if (source != null)
            {
                return new YouTubeRetrieveTaskStartData
                {
                    SearchParam = source.SearchParam,
                    CredentialToken = source.CredentialToken
                };
            }

            return null;
        }

        /// <summary>
        /// Returns null for a null source. Otherwise it always returns an object whose Videos list
        /// is never null, although it may be empty.
        /// </summary>
        public static YouTubeRetrieveTaskOutputData Convert(YouTubeRetrieveOutputData source)
        {
            if (source == null)
            {
                return null;
            }

            var videoList = new List<WebApi.DataModels.YouTubeRetrieveVideo>();

            // source.Videos must be non-null. Each taskVideo.ResourceId must be non-null too,
            // since its fields are read to build a new nested ResourceId; one null ResourceId
            // makes the whole conversion throw.
            foreach (var taskVideo in source.Videos)
            {
                var video = new WebApi.DataModels.YouTubeRetrieveVideo
                {
                    ChannelId = taskVideo.ChannelId,
                    ChannelTitle = taskVideo.ChannelTitle,
                    Description = taskVideo.Description,
                    ETag = taskVideo.ETag,
                    PlaylistId = taskVideo.PlaylistId,
                    Position = taskVideo.Position,
                    PublishedAt = taskVideo.PublishedAt,
                    PublishedAtRaw = taskVideo.PublishedAtRaw,
                    Title = taskVideo.Title,
                    Status = taskVideo.Status,
                    URL = taskVideo.URL,
                    ResourceId = new WebApi.DataModels.ResourceId
                    {
                        ChannelId = taskVideo.ResourceId.ChannelId,
                        ETag = taskVideo.ResourceId.ETag,
                        Kind = taskVideo.ResourceId.Kind,
                        PlaylistId = taskVideo.ResourceId.PlaylistId,
                        VideoId = taskVideo.ResourceId.VideoId
                    }
                };

                videoList.Add(video);
            }

            // Videos keeps the source order, and no item is filtered out or sorted.
            return new YouTubeRetrieveTaskOutputData
            {
                Videos = videoList
            };
        }

        #endregion

        #region Upload

        public static WebApi.DataModels.YouTubeUploadTask Convert(TorveZo.Hqx.Service.Engine.Tasks.Google.YouTubeUploadTask source)
        {
            var task = new WebApi.DataModels.YouTubeUploadTask();
            var baseTask = Convert(source, true);
            task.Copy(baseTask);

            task.Type = WebApi.DataModels.YouTubeUploadTask.DefaultTypeName;

            task.StartData = Convert(source.StartData);

            task.OutputData = (TaskOutputData)Convert(source.OutputData as YouTubeUploadOutputData);

            return task;
        }

        public static YouTubeUploadTaskStartData Convert(YouTubeUploadStartData source)
        {
            if (source != null)
            {
                return new YouTubeUploadTaskStartData
                {
                    FilePath = source.FilePath,
                    Description = source.Description,
                    UploadId = source.UploadId,
                    CredentialToken = source.CredentialToken
                };
            }

            return null;
        }

        /// <summary>
        /// Only Url is carried over, so the API model holds no error for a YouTube upload.
        /// </summary>
        public static YouTubeUploadTaskOutputData Convert(YouTubeUploadOutputData source)
        {
            if (source != null)
            {
                return new YouTubeUploadTaskOutputData
                {
                    Url = source.Url
                };
            }

            return null;
        }

        #endregion

        #endregion

        #region DropBox

        public static DropBoxUploadTask Convert(TorveZo.Hqx.Service.Engine.Tasks.DropBox.UploadTask source)
        {
            var task = new DropBoxUploadTask();
            var baseTask = Convert(source, true);
            task.Copy(baseTask);

            task.Type = DropBoxUploadTask.DefaultTypeName;

            task.StartData = Convert(source.StartData);

            // Both types here are the DropBox UploadOutputData, named in full because the same
            // short name could refer to another namespace's type.
            task.OutputData = (TaskOutputData)Convert(source.OutputData as TorveZo.Hqx.Service.Engine.Tasks.DropBox.UploadOutputData);

            return task;
        }

        public static DropBoxUploadTaskStartData Convert(TorveZo.Hqx.Service.Engine.Tasks.DropBox.UploadStartData source)
        {
            if (source != null)
            {
                return new DropBoxUploadTaskStartData
                {
                    UploadId = source.UploadId,
                    LocalFilePath = source.LocalFilePath,
                    UploadDestination = source.UploadDestination,
                    AppKey = source.AppKey
                };
            }

            return null;
        }

        public static DropBoxUploadTaskOutputData Convert(TorveZo.Hqx.Service.Engine.Tasks.DropBox.UploadOutputData source)
        {
            if (source != null)
            {
                // Error is passed through as it is, with null kept as null, unlike the Dummy
                // converter that turns it into text.
                return new DropBoxUploadTaskOutputData
                {
                    Url = source.Url,
                    Error = source.Error == null ? null : source.Error
                };
            }

            return null;
        }

        #endregion

        #region Google Drive

        /// <summary>
        /// Like the other upload jobs, this one sets OutputData from output of the matching type.
        /// </summary>
        public static WebApi.DataModels.GoogleDriveUploadTask Convert(TorveZo.Hqx.Service.Engine.Tasks.Google.GoogleDriveUploadTask source)
        {
            var task = new WebApi.DataModels.GoogleDriveUploadTask();
            var baseTask = Convert(source, true);
            task.Copy(baseTask);

            task.Type = WebApi.DataModels.GoogleDriveUploadTask.DefaultTypeName;

            task.StartData = Convert(source.StartData);

            task.OutputData = (TaskOutputData)Convert(source.OutputData as TorveZo.Hqx.Service.Engine.Tasks.Google.GoogleDriveUploadOutputData);

            return task;
        }

        /// <summary>
        /// The same null-in, null-out rule as the other start-data helpers.
        /// </summary>
        public static GoogleDriveUploadTaskStartData Convert(TorveZo.Hqx.Service.Engine.Tasks.Google.GoogleDriveUploadStartData source)
        {
            if (source != null)
            {
                return new GoogleDriveUploadTaskStartData
                {
                    UploadId = source.UploadId,
                    FilePath = source.FilePath,
                    CredentialToken = source.CredentialToken,
                };
            }

            return null;
        }

        public static GoogleDriveUploadTaskOutputData Convert(TorveZo.Hqx.Service.Engine.Tasks.Google.GoogleDriveUploadOutputData source)
        {
            if (source != null)
            {
                return new GoogleDriveUploadTaskOutputData
                {
                    Url = source.Url
                };
            }

            return null;
        }

        #endregion

        #region SSDP Device

        /// <summary>
        /// No baseDataOnly pass and no Copy happens here. Only the fields listed are set, and
        /// Status is among them.
        /// </summary>
        public static SSDPDevice Convert(SSDPDeviceTask source)
        {
            // Fields are set one by one on a new SSDPDevice, and Address takes its value from the
            // source's IpAddress.
            var device = new SSDPDevice();
            device.Address = source.IpAddress;
            device.Id = source.Id;
            device.Model = source.Model;
            device.Name = source.Name;
            device.Serial = source.Serial;
            device.LastSeen = source.LastSeen;
            // Properties is assigned the source's CustomProperties directly, instead of being
            // filled key by key as in the plain Device path.
            device.Properties = source.CustomProperties;
            device.CreateDateTime = source.CreateDateTime;
            device.Version = source.Version;
            device.Status = DeviceStatusConverter(source.Status);

            return device;
        }
        #endregion

        #endregion
    }
}

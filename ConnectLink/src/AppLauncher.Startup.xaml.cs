/*
 * Sets up the launcher's startup state and the job windows it opens. ConfigureConnectLinkPaths
 * works out tool, image, locale and data folders from the running assembly. It loads workspace
 * settings on a worker thread while a nested dispatcher frame keeps the UI pumping, then fixes the
 * save, archive, default and import workspaces. SetupHqxService, which RetryService calls after
 * trying to start the service, matches the service's task list against the action history. It
 * reattaches to unfinished transfers, reports finished ones once through a HasNotified flag, and
 * keeps a recurring update check. LaunchJobWindow opens a cloned job in a window, pumps messages
 * on its own thread until that thread's dispatcher ends, and passes launch failures back to the UI
 * thread through JobWindowFinishedLaunched.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Threading;
using ConnectLink.Controls;
using ConnectLink.Hardware;
using ConnectLink.Windows;
using Newtonsoft.Json;
using TorveZo.Hqx.Service.WebApi.Client;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.ActionHistory;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.FaultCodes;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.JobTabs;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Products;
using TaldaVo.ConnectLink.Common.RecentFileList;
using TaldaVo.ConnectLink.Common.Registration;
using TaldaVo.ConnectLink.Common.Services;
using TaldaVo.ConnectLink.Common.Video;
using TaldaVo.ConnectLink.Gui.Dialogs;
using TaldaVo.ConnectLink.Gui.Extensions;
using TaldaVo.ConnectLink.Gui.Windows;
using Microsoft.Win32;
using TorveZo.Hqx.Service.WebApi.DataModels;
using FileDownloadTask = TorveZo.Hqx.Service.WebApi.DataModels.FileDownloadTask;
using Task = TorveZo.Hqx.Service.WebApi.DataModels.Task;
using UpdateCheckTask = TorveZo.Hqx.Service.WebApi.DataModels.UpdateCheckTask;
using System.Net;
using System.Windows.Documents.DocumentStructures;
using ErrorReportDialog = TaldaVo.ConnectLink.Gui.Dialogs.ErrorReportDialog;

namespace ConnectLink
{
    /// <summary>
    ///  Partial class used to manage global data and events.
    /// </summary>
    public partial class AppLauncher : IDatabaseSerializable, IWorkspaceLoadProgress
    {
        WorkSpace GetWorkspace()
        {
            // The workspace that the selected tab of the job list holds (a workspace, archive,
            // drive or folder tab), if it can take a job: online or removable, as Split and Join
            // check; null for a tab that holds none, such as a device's, or an offline or
            // read-only one (New Job then takes the default workspace).
            var t = JobSelector.SelectedTab;
            // The `as` cast gives null for any tab content that is not a WorkSpace, so those tabs
            // fall through to the null result below.
            var ws = t != null ? t.ContentData as WorkSpace : null;
            return ws != null && (ws.Status == WorkspaceStatus.Online || ws.Status == WorkspaceStatus.Removable) ? ws : null;
        }

        void ConfigureConnectLinkPaths()
        {
            // Every application path below is relative to the folder of the running assembly, so
            // tools, fault-code images and locale files must ship beside it.
            string setupFullPathToAssembly = Assembly.GetExecutingAssembly().Location;
            _connectLinkPath = Path.GetDirectoryName(setupFullPathToAssembly);
            // Path.GetDirectoryName gives null for a root or null path; returning here leaves all
            // the paths, folders and helpers below unset.
            if (_connectLinkPath == null) { return; }
            Utilities.ApplicationPath = _connectLinkPath;
            FaultCodeManager.ImagePath = Path.Combine(_connectLinkPath, "Images\\FaultCodes");
            // The launcher implements IWorkspaceLoadProgress, so workspace loading reports its
            // progress back to this instance.
            WorkSpace.LoaderProgress = this;
            Transcoder.TempDirectoryBase = Utilities.GetAppTempDirectoryPath();
            Transcoder.ToolPath = Path.Combine(_connectLinkPath, "VideoTools");

            // Set the data paths of the full path and the path to the jobs folders.
            string appName = Assembly.GetExecutingAssembly().GetName().Name;
            // These are only defaults: SaveFolder and ArchiveFolder are replaced further down by
            // the location of the first stored Jobs or Archive workspace, if one exists.
            SaveFolder = Utilities.GetApplicationDirectory(appName, "Jobs");
            ArchiveFolder = Utilities.GetApplicationDirectory(appName, "Archive");
            _firmwareDataPath = Utilities.GetApplicationDirectory(appName, "FirmwareData");

            // Load the locale
            LocaleSelector.Instance.LoadDataPath(Path.Combine(_connectLinkPath, "Locale"));
            // The view jobs read from the jobs.jdb3 store in app storage seed the workspace helper
            // created next.
            var jobConnector = new JobConnector(Path.Combine(Utilities.GetAppStoragePath(), "jobs.jdb3"), false, true);

            // Load the workspace helper
            _workSpaceHelper = new WorkSpaceHelper(jobConnector.GetViewJobs());
            _externalWorkspaceManager = new ExternalWorkspaceManager();

            // Setup recent file list
            _recentFiles = new RecentFiles();

            // The popup to explain what's happening on first load.
            _loadingJobsProgress = new ProgressPopup
            {
                Title = LocaleSelector.GetValue("LoadingJobs"),
                ShowCancelButton = false
            };
            // The popup is built before the worker starts, so the completion handler can close it
            // whether or not it was ever shown.
            _loadingJobsProgress.SetText(LocaleSelector.GetValue("LoadingJobs"));
            _frame = new DispatcherFrame();
            // The settings load runs on a BackgroundWorker so the UI thread can keep pumping the
            // nested frame pushed below instead of blocking.
            var bgw = new BackgroundWorker();
            bgw.DoWork += (a, b) =>
            {
                // Runs on the worker thread; the workspace helper must not be read by the UI
                // thread until RunWorkerCompleted has fired.
                SqliteDatabaseConnection.Instance.SetApplicationSettings<WorkSpaceHelper>(_workSpaceHelper);
            };
            // Started from the UI thread, so this handler runs back on the dispatcher, where it
            // can close the popup and end the frame.
            bgw.RunWorkerCompleted += (a, b) =>
            {
                if (_loadingJobsProgress != null)
                {
                    _loadingJobsProgress.Close();
                }

                // Clearing the flag before ending the frame means the dialog below is opened only
                // if the flag is true again once PushFrame returns.
                _showProgress = false;
                // Setting Continue to false makes the PushFrame call below return after the
                // current message.
                _frame.Continue = false;
            };
            bgw.RunWorkerAsync();
            // Dispatcher.PushFrame runs a nested message loop on the current thread and returns
            // only when _frame.Continue is false. The code after it therefore runs with the
            // workspace settings fully loaded, while the UI stays responsive meanwhile.
            Dispatcher.PushFrame(_frame); // Run a 'sub loop' until the worker completes.
            if (_showProgress)
            {
                _loadingJobsProgress.ShowDialog();
            }
            // Reset so later code starts with the flag cleared.
            _showProgress = false;

            // Go through the workspaces and set the save, archive and default import locations.
            var workspaces = _workSpaceHelper.Workspaces.Where(d => d.Type == WorkspaceType.Jobs).ToList();
            // With no Jobs workspace stored, one is added under the localized "Jobs" name at the
            // default SaveFolder. Otherwise the first Jobs workspace wins; for example, two Jobs
            // workspaces give SaveFolder the location of the first in list order.
            if (workspaces.Count <= 0)
            {
                _workSpaceHelper.SetPropertyValue(LocaleSelector.GetValue("Jobs"), Instance.SaveFolder);
            }
            else
            {
                Instance.SaveFolder = workspaces[0].Location;
            }

            // Same rule for archives: create a localized "JobArchive" workspace at the default
            // ArchiveFolder, or adopt the first stored Archive workspace's location.
            var archives = _workSpaceHelper.Workspaces.Where(d => d.Type == WorkspaceType.Archive).ToList();
            if (archives.Count <= 0)
            {
                _workSpaceHelper.SetPropertyValue(LocaleSelector.GetValue("JobArchive"), Instance.ArchiveFolder);
            }
            else
            {
                Instance.ArchiveFolder = archives[0].Location;
            }

            // See if the selected workspace is valid, if it is not use the local import location.
            _defaultWorkspace = _workSpaceHelper.SelectedWorkSpace ?? _workSpaceHelper.Workspaces[0];

            // Make sure the first workspace has a name.
            if (_workSpaceHelper.ImportWorkSpace == null)
            {
                // With no import workspace chosen, the first workspace in the list becomes the
                // import target.
                _workSpaceHelper.ImportWorkSpace = _workSpaceHelper.Workspaces[0];
            }

            foreach (var workSpace in _workSpaceHelper.Workspaces)
            {
                // Every workspace takes the naming pattern for imports from the user's
                // preferences, so a change there applies to all of them at startup.
                workSpace.NameStyle = Utilities.SystemData.Preferences.RenameImportString;
            }
        }

        /// <summary>
        /// This method is used to start the HQX service.
        /// This will ensure that the processes that need notification support are started if
        /// the service was running when this application was turned off.
        /// </summary>
        private void RetryService()
        {
            // Starting the service can block, so it runs on a worker. SetupHqxService is called in
            // the completion handler only after the start attempt has finished, whether or not it
            // succeeded.
            var bgw = new BackgroundWorker();
            bgw.DoWork += (a, b) => { Utilities.StartService("TorveZo.Hqx.Service.exe"); };
            bgw.RunWorkerCompleted += (a, b) => { SetupHqxService(); };
            bgw.RunWorkerAsync();
        }

        /// <summary>
        /// Setup the HQX service.
        /// </summary>
        private void SetupHqxService()
        {
            // A WebException from Start sets _tryService. Any other exception is swallowed, and in
            // both cases the IsStarted check below decides whether to go on.
            try
            {
                mApiClient.Start();
            }
            catch (WebException)
            {
                _tryService = true;
            }
            catch (Exception)
            {
            }

            // Nothing below runs unless the client is connected: no handlers are attached, no
            // notifier is started and no tasks are read.
            if (!mApiClient.IsStarted)
            {
                return;
            }

            try
            {
                // Handlers go on before the existing tasks are read, so tasks added from now on
                // also reach mApiClient_OnTaskAdded.
                mApiClient.OnTaskAdded += mApiClient_OnTaskAdded;
                // Tasks to drop are collected here and removed after the loop, not while
                // mApiClient.Tasks is being enumerated.
                var deleteTasks = new List<Task>();
                Utilities.StartGuiApp("TorveZo.Hqx.Notifications", false);
                // Becomes true only if a recurring update check with the current interval is
                // found. Otherwise a new one is added after the loop.
                bool updateChecked = false;
                foreach (var myTask in mApiClient.Tasks)
                {
                    try
                    {
                        // The looked-up task `t` decides the task type and holds its start and
                        // output data. Status, events and the HasNotified property are read from
                        // the enumerated `myTask`.
                        var t = mApiClient.LookupTask(myTask.Id);
                        var x = t as UpdateCheckTask;
                        if (x != null)
                        {
                            var checkTask = x;
                            // A recurring check with a different interval (say, one left over from
                            // an older interval setting) is removed at once so a new one can be
                            // added. A non-recurring check is queued for deletion.
                            if (checkTask.Recurs)
                            {
                                if (checkTask.Recurrence != Utilities.UpdateCheckTimeSpan)
                                {
                                    mApiClient.RemoveTask(myTask.Id);
                                }
                                else
                                {
                                    updateChecked = true;
                                }
                            }
                            else
                            {
                                deleteTasks.Add(t);
                            }
                        }

                        // HasNotified marks tasks whose result was already reported. They are
                        // skipped so each finished transfer appears only once; notified retrieve
                        // tasks are also deleted.
                        if (myTask.GetProperty("HasNotified") != null && (bool)myTask.GetProperty("HasNotified"))
                        {
                            if (t is YouTubeRetrieveTask)
                            {
                                deleteTasks.Add(t);
                            }
                            continue;
                        }

                        if (t is YouTubeUploadTask)
                        {
                            var uploadTask = (YouTubeUploadTask)t;
                            string fileName = Path.GetFileName(uploadTask.StartData.FilePath);
                            // UploadId holds two GUIDs separated by a comma: job first, bookmark
                            // second. A missing part or bad GUID throws and is caught below, so
                            // only this task is skipped.
                            var jobId = new Guid(uploadTask.StartData.UploadId.Split(',')[0]);
                            var bookmarkId = new Guid(uploadTask.StartData.UploadId.Split(',')[1]);
                            var job = JobSelector.GetAllJobs().FirstOrDefault(i => i.UniqueId == jobId);
                            if (job != null)
                            {
                                // Idle, Running, Stopped, Pausing and Paused count as unfinished.
                                // The task is followed live through its events, and an in-progress
                                // action is listed. Any other status is treated as finished.
                                if (myTask.Task.Status == TaskStatusCode.Idle ||
                                    myTask.Task.Status == TaskStatusCode.Running ||
                                    myTask.Task.Status == TaskStatusCode.Stopped ||
                                    myTask.Task.Status == TaskStatusCode.Pausing ||
                                    myTask.Task.Status == TaskStatusCode.Paused)
                                {
                                    myTask.OnStatusEvent += myTask_OnStatusEvent;
                                    myTask.OnCompletion += myTask_OnCompletion;
                                    Instance.ActionHistory.CreateCustomAction(new ActionItem(ActionType.YouTube, ActionPriority.Normal,
                                        job, null, job.WorkSpace,
                                        string.Format(LocaleSelector.GetValue("Uploading"), fileName), myTask));
                                }
                                else
                                {
                                    // The job's bookmarks are only available after LoadForDisplay.
                                    // If the bookmark is gone, the finished upload is skipped
                                    // without being marked notified.
                                    job.LoadForDisplay();
                                    Bookmark bm = job.AllBookmarks.FirstOrDefault(i => i.UniqueId == bookmarkId);
                                    if (bm == null)
                                    {
                                        continue;
                                    }
                                    YouTubeUploadTaskOutputData data = uploadTask.OutputData as YouTubeUploadTaskOutputData;
                                    if (data != null)
                                    {
                                        // A null URL means the upload failed. The bookmark is
                                        // marked "Failed" only if it has no upload path yet, so an
                                        // earlier result is kept.
                                        if (data.Url == null)
                                        {
                                            Instance.ActionHistory.CreateCustomAction(new ActionItem(ActionType.UploadError, ActionPriority.Normal, job,
                                                null, job.WorkSpace, string.Format(LocaleSelector.GetValue("UploadingYouTubeFailed"), fileName, DateTime.Now.ToShortTimeString()),
                                                myTask));
                                            if (bm.UploadPath == null)
                                            {
                                                bm.UploadPath = "Failed";
                                                job.Save();
                                            }
                                            myTask.SetProperty("HasNotified", true);
                                        }
                                        else if (bm.UploadPath != data.Url)
                                        {
                                            bm.UploadPath = data.Url;
                                            job.Save();

                                            Instance.ActionHistory.CreateCustomAction(new ActionItem((ActionType.YouTube), ActionPriority.Normal, job,
                                                null, job.WorkSpace, string.Format(LocaleSelector.GetValue("UploadingYouTubeComplete"), fileName, DateTime.Now.ToShortTimeString()),
                                                myTask));
                                            myTask.SetProperty("HasNotified", true);
                                        }
                                    }
                                }
                            }

                        }
                        else if (t is FtpUploadTask)
                        {
                            // FTP uploads are listed as error-report uploads with no job or
                            // workspace attached.
                            string fileName = Path.GetFileName(((FtpUploadTask)t).StartData.LocalFilePath);
                            if (myTask.Task.Status == TaskStatusCode.Idle ||
                                myTask.Task.Status == TaskStatusCode.Running ||
                                myTask.Task.Status == TaskStatusCode.Stopped ||
                                myTask.Task.Status == TaskStatusCode.Pausing ||
                                myTask.Task.Status == TaskStatusCode.Paused)
                            {
                                myTask.OnStatusEvent += myTask_OnStatusEvent;
                                myTask.OnCompletion += myTask_OnCompletion;
                                Instance.ActionHistory.CreateCustomAction(new ActionItem(ActionType.UploadingErrorReport, ActionPriority.Normal, null,
                                    null, null,
                                    string.Format(LocaleSelector.GetValue("UploadingErrorReport"), fileName), myTask));
                            }
                            else
                            {
                                Instance.ActionHistory.CreateCustomAction(new ActionItem((ActionType.UploadingErrorReport), ActionPriority.Normal, null,
                                    null, null, string.Format(LocaleSelector.GetValue("UploadingComplete"), fileName, DateTime.Now.ToShortTimeString()),
                                    myTask));
                                myTask.SetProperty("HasNotified", true);
                            }
                        }
                        else if (t is FileDownloadTask)
                        {
                            var ft = (FileDownloadTask)t;
                            // The display name is used when set; otherwise the file name of the
                            // destination path is shown.
                            string fileName = !string.IsNullOrEmpty(ft.StartData.DisplayName) ? ft.StartData.DisplayName : Path.GetFileName(ft.StartData.DestinationPath);
                            if (myTask.Task.Status == TaskStatusCode.Idle ||
                                myTask.Task.Status == TaskStatusCode.Running ||
                                myTask.Task.Status == TaskStatusCode.Stopped ||
                                myTask.Task.Status == TaskStatusCode.Pausing ||
                                myTask.Task.Status == TaskStatusCode.Paused)
                            {
                                myTask.OnStatusEvent += myTask_OnStatusEvent;
                                myTask.OnCompletion += myTask_OnCompletion;
                                Instance.ActionHistory.CreateCustomAction(new ActionItem(ActionType.FileDownload, ActionPriority.Normal, null,
                                    null, null, string.Format(LocaleSelector.GetValue("DownloadingFile"), fileName), myTask));
                            }
                            else
                            {
                                // A finished download whose "Product" property matches the model
                                // in Utilities.HqProductModel, ignoring case, gets a
                                // highest-priority action with no task attached. For example,
                                // "ABC" and "abc" match.
                                if (ft.Properties.ContainsKey("Product") && ft.Properties["Product"].ToString().ToLowerInvariant() == Utilities.HqProductModel.ToLowerInvariant())
                                {
                                    Instance.ActionHistory.CreateCustomAction(new ActionItem(ActionType.AvailableHQDownload, ActionPriority.Highest, null,
                                    null, null, string.Format(LocaleSelector.GetValue("HQDownloadUpdateComplete"), fileName)));
                                }
                                else
                                {
                                    Instance.ActionHistory.CreateCustomAction(new ActionItem((ActionType.FileDownload), ActionPriority.Normal, null,
                                    null, null, string.Format(LocaleSelector.GetValue("FileDownloadComplete"), fileName, DateTime.Now.ToShortTimeString()), myTask));
                                }
                                myTask.SetProperty("HasNotified", true);
                            }
                        }
                    }
                    catch (Exception exi)
                    {
                        // A failure on one task is logged and the loop moves on to the next task,
                        // so one bad entry does not stop the rest.
                        _logger.CreateLogEntry(exi, "Applauncher", "ApiClient error", "Error creating upload task");
                    }


                }

                if (!updateChecked)
                {
                    // A new recurring check is added only when online and the client is still
                    // started. Otherwise none is added this session unless SetupHqxService runs
                    // again.
                    if (Utilities.CheckInternetConnection.IsConnectedToInternet() && mApiClient.IsStarted)
                    {
                        mApiClient.AddTask(new UpdateCheckTask()
                        {
                            StartData = new UpdateCheckTaskStartData()
                            {
                                SourceUrl = Utilities.SoftwareUpdaterDefaultAddress,
                                Language = LocaleSelector.Instance.Locale.Language,
                                Locale = Utilities.SystemData.Preferences.SelectedLocale,
                                Version = Assembly.GetEntryAssembly().GetName().Version.ToString(),
                                Devmode = Utilities.IsAllowedDevelopmentBuilds().ToString(),
                                Devrole = Utilities.GetDevelopmentBuildDeveloperRole(),
                                Sn = Utilities.SystemData.SerialNumber.Serial,
                                Product = Utilities.HqProductModel.ToLowerInvariant(),
                                User = _regInformation.Contact.EmailAddress,
                                Password = _regInformation.Password
                            },
                            Recurrence = Utilities.UpdateCheckTimeSpan
                        });
                    }
                }
                else CheckForUpdate(null, false);



                // Deferred removals: non-recurring update checks and retrieve tasks that were
                // already reported.
                foreach (var deleteTask in deleteTasks)
                {
                    mApiClient.RemoveTask(deleteTask);
                }
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ex, "Applauncher", "ApiClient error", "Error starting service");
            }
        }

        private void UnregisterProduct(Product p)
        {
            if (p == null)
            {
                return;
            }
            // ShowMessage returns the index of the chosen button, so 0 is "Yes"; "No" or any other
            // return value cancels.
            if (Alert.ShowMessage(this, "Registration_RemoveTitle",
                string.Format(LocaleSelector.GetValue("Registration_RemoveText"), p.ProductType.Model, p.Serial),
                new[] { "Yes", "No" }) != 0)
            {
                return;
            }

            // Only registered products are unregistered with the server, using the stored contact
            // e-mail and password. Unregistered ones are just removed locally.
            if (p.Registered)
            {
                Instance.RegConnection.ProductUnregister(p, Instance.Registration.Contact.EmailAddress,
                    Instance.Registration.Password);
            }

            // The tab is removed before the product leaves the registration data. The changed
            // registration is then written to Utilities.RegistrationFullPath.
            Instance.JobSelector.RemoveProductTab(p);
            Instance.Registration.RemoveProduct(p);
            Instance.Registration.Serialize(Utilities.RegistrationFullPath);
        }


        /// <summary>
        /// Clears the application's temp directory
        /// </summary>
        static void ClearTempDirectory()
        {
            // Being static, this method builds its own logger rather than using the instance
            // _logger.
            var logger = new ClassLogger(LoggingLibrary.ConnectLink, "AppLauncher");
            // Remove all files and folders from the TempDirectory

            string tempDirectory = Utilities.GetAppTempDirectoryPath();

            try
            {
                // First tries to remove the whole folder in one call, including read-only entries.
                // A failure is only logged, and the per-entry cleanup below handles what remains.
                Utilities.RemoveDirectoryReadOnly(tempDirectory);
            }
            catch (Exception ex)
            {
                string message = $"Error removing temp files.  Message = {ex.Message}.";
                logger.CreateLogEntry(ex, "ClearTempDirectory", message, message);
            }


            // If the bulk removal deleted the folder, there is nothing left to clean.
            if (!Directory.Exists(tempDirectory))
            {
                return;
            }
            var d = new DirectoryInfo(tempDirectory);

            // Delete individual files
            foreach (var file in d.GetFiles())
            {
                // Each file is deleted on its own, so one locked file is logged and skipped
                // without stopping the rest.
                try
                {
                    File.Delete(file.FullName);
                }
                catch (Exception ex)
                {
                    string message = $"Error removing temp files.  Message = {ex.Message}.";
                    logger.CreateLogEntry(ex, "ClearTempDirectory", message, message);
                }
            }

            // Delete folders.
            foreach (var dir in d.GetDirectories())
            {
                try
                {
                    // Each subfolder is deleted recursively; failures are logged per folder and
                    // the loop goes on.
                    Directory.Delete(dir.FullName, true);
                }
                catch (Exception ex)
                {
                    string message = $"Error removing directory.  Message = {ex.Message}.";
                    logger.CreateLogEntry(ex, "ClearTempDirectory", message, message);
                }
            }
        }

        private void JobWindowFinishedLaunched()
        {
            // The popup and stored exception belong to the UI thread. Calls from a job window's
            // thread are queued with BeginInvoke, so the caller does not wait.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)JobWindowFinishedLaunched);
                return;
            }

            if (_windowLaunchingProgress != null)
            {
                _windowLaunchingProgress.Close();
            }
            _windowLaunchingProgress = null;
            if (_windowLaunchingException != null)
            {
                // The launch failure stored by LaunchJobWindow is thrown on the UI thread, so it
                // surfaces there rather than on the job window's thread.
                throw _windowLaunchingException;
            }

            _windowLaunchingException = null;
        }

        /// <summary>
        /// This method adds the job window to the internally managed list of windows, it doesn't actually
        /// create a window, that should be done elsewhere.
        /// </summary>
        /// <param name="jobWindow">The window to add to the open window list.</param>
        private void AddJobWindow(JobWindow jobWindow)
        {
            // Calls from other threads are queued to the UI thread, so the window is added there
            // later rather than before this call returns.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => { AddJobWindow(jobWindow); }));
                return;
            }

            // The list is changed under the same lock other code can take on _jobWindows.
            lock (_jobWindows)
            {
                _jobWindows.Add(jobWindow);
            }
        }

        /// <summary>
        /// This function is what actually opens the job window. It is used because we have to wait for the window
        /// before we return from loading the job.
        /// </summary>
        /// <param name="param">The job that is being loaded.</param>
        private void LaunchJobWindow(object param)
        {
            // Takes an object so it fits a thread-start delegate; anything that is not a Job is
            // ignored.
            var job = param as Job;
            if (job == null) { return; }

            JobWindow window;
            Job jobCopy;
            try
            {
                // create a deep copy so it won't obfuscate other
                // job windows open (common for symptomatic)
                jobCopy = job.Clone();
                jobCopy.LoadForDisplay();
                jobCopy.LoadForJobWindow();
                // The window opens at the position held in _newLeft and _newTop.
                window = new JobWindow(jobCopy, _newLeft, _newTop);
                window.Show();
                // Registered only after Show succeeds, so a window that failed to open is never
                // tracked.
                AddJobWindow(window);
                
            }
            catch (Exception exception)
            {
                // The failure is stored, not thrown, so the finally block can hand it to the UI
                // thread. The return skips the message loop below.
                _windowLaunchingException = new Exception("Failed starting window: " + exception.Message, exception);
                return;
            }
            finally
            {
                // Runs on success and failure alike, so the launching popup always closes.
                JobWindowFinishedLaunched();
            }

            try
            {
                // Dispatcher.Run pumps messages for this thread and blocks until that thread's
                // dispatcher shuts down. The code after it runs only once the job window's loop
                // has ended.
                Dispatcher.Run();
                // Clearing the flag after the loop ends marks the cloned job as no longer open.
                jobCopy.IsCurrentlyLoaded = false;
            }
            catch (Exception e)
            {
                _logger.CreateLogEntry(ErrorSeverity.Severe, "AppLauncher.AddJobWindow", "Job Window error",
                                       "Error disposing window in dispatcher: " + e.Message);
            }
            // Reached even if the loop threw, since that exception is only logged, so the window
            // always leaves the tracked list.
            RemoveJobWindow(window);
            window = null;
        }

        /// <summary>
        /// Rename the workspace.
        /// </summary>
        private void RenameWorkspace()
        {
            // The rename and display boxes are found by name inside the visual container of the
            // selected tab. If either is missing, only the renaming flag is cleared.
            var container = JobSelector.Tabs.ContainerFromItem(MainContent.SelectedTab);
            var renameTb = this.GetChild<TextBox>(container, "tbRename");
            var displayTb = this.GetChild<TextBlock>(container, "tbDisplay");
            if (renameTb != null && displayTb != null)
            {
                // The handlers are detached first so that collapsing the focused text box below
                // cannot start this commit a second time.
                renameTb.LostKeyboardFocus -= tbRename_LostKeyboardFocus;
                renameTb.KeyUp -= tbRename_KeyUp;
                var ws = MainContent.SelectedTab;
                if (ws == null)
                {
                    return;
                }
                // An empty entry restores the name saved in _lastName.
                if (string.IsNullOrEmpty(renameTb.Text))
                {
                    renameTb.Text = _lastName;
                }
                if (ws.ContentData is WorkSpace)
                {
                    // Workspace names are saved with all workspace settings. The rename is
                    // recorded with its previous name in the action history.
                    SqliteDatabaseConnection.Instance.SaveApplcationSettings(Instance.WorkSpaceHelper);
                    Instance.ActionHistory.CreateRename(ws.ContentData, _lastName);
                }
                else if (ws.ContentData is Product)
                {
                    // Product names are sent to the registration server with the stored
                    // credentials, then the registration file is rewritten. Other tab content is
                    // not saved.
                    RegConnection.UpdateProduct((Product)ws.ContentData, _regInformation.Contact.EmailAddress,
                        _regInformation.Password);
                    Registration.Serialize(Utilities.RegistrationFullPath);
                }

                // _lastName is cleared and the boxes swap back, leaving the tab out of edit mode.
                _lastName = string.Empty;
                renameTb.Visibility = Visibility.Collapsed;
                displayTb.Visibility = Visibility.Visible;
            }

            // Cleared even when the boxes were not found, so a later rename can start.
            _renamingWorkspace = false;
        }
    }
}

/*
 * Sends background work to a service client (`mApiClient`), handles the client's task events, and
 * adds a few UI helpers to the launcher window. FTP uploads, YouTube uploads and YouTube list
 * refreshes are sent only when both the internet connection and the service client are up;
 * otherwise the user gets a warning. YouTube work first gets Google OAuth credentials and passes
 * the serialized token inside the task's start data. Each added task gets status and completion
 * handlers, which post entries to `Instance.ActionHistory` and write upload URLs back into job
 * bookmarks. A YouTube upload carries a composite "jobId,bookmarkId" string, which is built when
 * the upload is queued and split again in the add and completion handlers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ConnectLink.Controls;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Gmail.v1;
using Google.Apis.Services;
using Google.Apis.YouTube.v3;
using Google.Apis.YouTube.v3.Data;
using Newtonsoft.Json;
using TorveZo.Hqx.Service.WebApi.Client;
using TorveZo.Hqx.Service.WebApi.DataModels;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.ActionHistory;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.JobTabs;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Products;
using TaldaVo.ConnectLink.Common.RecentFileList;
using TaldaVo.ConnectLink.Common.Registration;
using ConnectLink.Windows;
using JobLocationNS = TaldaVo.ConnectLink.Common.JobLocation;
using Task = TorveZo.Hqx.Service.WebApi.DataModels.Task;

namespace ConnectLink
{
    /// <summary>
    /// Interaction logic for AppLauncher.xaml
    /// </summary>
    public partial class AppLauncher : Window, IDatabaseSerializable, JobLocationNS.IWorkspaceLoadProgress
    {
        #region public methods

        /// <summary>
        /// Creates a task to upload a file to the SendFile folder on the FTP server
        /// </summary>
        /// <param name="folderName">The name of the folder to send to</param>
        /// <param name="filePath">The local path of the file to upload</param>
        public void UploadFtpFile(string folderName, string filePath)
        {
            if (Utilities.CheckInternetConnection.IsConnectedToInternet() && mApiClient.IsStarted)
            {
                // The FTP username and password are read from the application settings on every
                // call. The new task reaches `mApiClient_OnTaskAdded`, which attaches the handlers
                // and posts an UploadingErrorReport action naming the file.
                mApiClient.AddTask(new FtpUploadTask()
                {
                    StartData =
                    {
                        LocalFilePath = filePath,
                        DestinationSubfolder = folderName,
                        Url = Utilities.FtpAddress,
                        Username = System.Configuration.ConfigurationManager.AppSettings["FtpUsername"],
                        Password = System.Configuration.ConfigurationManager.AppSettings["FtpPassword"]
                    }
                });
            }
            else
            {
                // The same warning choice appears in every public entry point: if the client is
                // started, the missing piece must be the internet connection, so that message is
                // shown; otherwise the service message is shown.
                Instance.ActionHistory.CreateWarning(mApiClient.IsStarted
                    ? LocaleSelector.GetValue("Internet_NotConnected")
                    : LocaleSelector.GetValue("Service_NotConnected"));
            }
        }

        /// <summary>
        /// Queues a video to be uploaded onto YouTube
        /// </summary>
        /// <param name="videoPath">Path to the video</param>
        /// <param name="jobId">Job GUID string</param>
        /// <param name="bookmarkId">Bookmark GUID string</param>
        public void QueueYouTubeUpload(string videoPath, string jobId, string bookmarkId)
        {
            // The notifications app is started before the connectivity check, so it launches even
            // when the upload is then refused.
            Utilities.StartGuiApp("TorveZo.Hqx.Notifications", false);

            if (Utilities.CheckInternetConnection.IsConnectedToInternet() && mApiClient.IsStarted)
            {
                // A duplicate is the same file path in one of five active states: Paused, Queued,
                // Resuming, Starting or Running. A task that has already ended, for example as
                // failed, does not block the file from being queued again.
                foreach (ClientTask i in mApiClient.Tasks)
                {
                    if (i.Task is YouTubeUploadTask && ((YouTubeUploadTask)i.Task).StartData.FilePath == videoPath &&
                        (i.Task.Status == TaskStatusCode.Paused || i.Task.Status == TaskStatusCode.Queued ||
                         i.Task.Status == TaskStatusCode.Resuming || i.Task.Status == TaskStatusCode.Starting ||
                         i.Task.Status == TaskStatusCode.Running))
                    {
                        return; //This video is already queued for upload, don't send it again.
                    }
                }
                // The composite id looks like "guidA,guidB". Both handlers later split it on the
                // comma and parse each part with the `Guid` constructor, so both ids must be GUID
                // strings. `CreateUploadTask` is async void, so this method returns before the
                // credentials are obtained and the task is added.
                CreateUploadTask(videoPath, $"{jobId},{bookmarkId}");
            }
            else
            {
                Instance.ActionHistory.CreateWarning(mApiClient.IsStarted
                    ? LocaleSelector.GetValue("Internet_NotConnected")
                    : LocaleSelector.GetValue("Service_NotConnected"));
            }
        }

        /// <summary>
        /// Refreshes the global list of YouTube Videos. The result will be in the users YouTubeVideos folder located in the documents directory.
        /// </summary>
        public void RefreshYouTubeVideoList()
        {
            Utilities.StartGuiApp("TorveZo.Hqx.Notifications", false);

            if (Utilities.CheckInternetConnection.IsConnectedToInternet() && mApiClient.IsStarted)
            {
                // The result comes back through the service task. `myTask_OnCompletion` returns
                // early for `YouTubeRetrieveTask`, so a finished refresh creates no action item
                // and is not marked as notified.
                CreateRetrieveTask();
            }
            else
            {
                Instance.ActionHistory.CreateWarning(mApiClient.IsStarted
                    ? LocaleSelector.GetValue("Internet_NotConnected")
                    : LocaleSelector.GetValue("Service_NotConnected"));
            }
        }

        /// <summary>
        /// Authenticates this Connect Link's associated YouTube account
        /// </summary>
        public async void AuthorizeYouTube()
        {
            try
            {
                // `GetGoogleCredentials` requests both the YouTube and the Gmail scopes in one
                // grant. Authorizing here therefore also authorizes Gmail, and the broker may
                // prompt the user in a browser when no token is stored yet.
                var cred = await GetGoogleCredentials();
                if (cred != null)
                {
                    Instance.ActionHistory.CreateCustomAction(new ActionItem(ActionType.Info,
                        ActionPriority.Normal, null, null, null, LocaleSelector.GetValue("YouTube_AuthenticationSuccess"), null));
                }
                else
                {
                    Instance.ActionHistory.CreateWarning(LocaleSelector.GetValue("QueueVideoUploadError"));
                }
            }
            catch (Exception ex)
            {
                // In an async void method, an exception that is not caught here would escape to
                // the synchronization context. Failures are therefore logged and turned into a
                // localized warning instead.
                _logger.CreateLogEntry(ex, "GetYouTubeCredentials", "YouTube Authentication error",
                    "There was an error authorizing YouTube credentials");
                Instance.ActionHistory.CreateWarning(LocaleSelector.GetValue("YouTube_AuthenticationFailed"));
            }
        }

        /// <summary>
        /// De-authenticates this Connect Link's associated YouTube account
        /// </summary>
        public void DeauthorizeYouTube()
        {
            // `RemoveYouTubeCredentials` is async void, so this call returns before the token is
            // actually deleted.
            RemoveYouTubeCredentials();
        }

        /// <summary>
        /// Authenticate this Connect Link's associated Gmail account
        /// </summary>
        public async void AuthorizeGmail()
        {
            try
            {
                // This is the same combined-scope request as in `AuthorizeYouTube`, so either
                // method grants both YouTube and Gmail access under one stored token.
                var cred = await GetGoogleCredentials();
                if (cred != null)
                {
                    Instance.ActionHistory.CreateCustomAction(new ActionItem(ActionType.Info,
                        ActionPriority.Normal, null, null, null, LocaleSelector.GetValue("Gmail_AuthenticationSuccess"), null));
                }
                else
                {
                    Instance.ActionHistory.CreateWarning(LocaleSelector.GetValue("AuthGmailError"));
                }
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ex, "GetGmailCredentials", "Gmail Authentication error",
                "There was an error authorizing Gmail credentials");
                Instance.ActionHistory.CreateWarning(LocaleSelector.GetValue("Gmail_AuthenticationFailed"));
            }
        }

        /// <summary>
        /// De-authenticate this Connect Link's associated Gmail account
        /// </summary>
        public void DeauthorizeGmail()
        {
            // The Gmail and YouTube removal paths delete the same token under the same user key,
            // so de-authorizing one also de-authorizes the other.
            RemoveGmailCredentials();
        }

        
        /// <summary>
        /// Cancel the upload of a video to YouTube
        /// </summary>
        /// <param name="id">ID of the video to cancel the upload of</param>
        public void CancelVideoUpload(string id)
        {
            // Matches on the client task's `Id`. An unknown id gives null, and the call then does
            // nothing.
            ClientTask innerTask = mApiClient.Tasks.FirstOrDefault(i => i.Id == id);
            innerTask?.Cancel();
        }
        #endregion public methods

        #region private methods

        /// <summary>
        /// Both handlers are attached to every task the client adds, whatever its type.
        /// `myTask_OnStatusEvent` detaches them again when it sees the Complete event.
        /// </summary>
        private void mApiClient_OnTaskAdded(object sender, TorveZo.Hqx.Service.WebApi.Client.ClientTask taskAdded)
        {
            taskAdded.OnStatusEvent += myTask_OnStatusEvent;
            taskAdded.OnCompletion += myTask_OnCompletion;
            if (taskAdded.Task is YouTubeUploadTask)
            {
                string filename = Path.GetFileName(((YouTubeUploadTask)taskAdded.Task).StartData.FilePath);
                // The first part of "jobId,bookmarkId" is parsed as the job GUID. If no job has
                // that id, no action item is shown, but the task itself still runs.
                Guid jobId = new Guid(((YouTubeUploadTask)taskAdded.Task).StartData.UploadId.Split(',')[0]);
                Job j = JobSelector.GetAllJobs().FirstOrDefault(i => i.UniqueId == jobId);
                if (j != null)
                {
                    Instance.ActionHistory.CreateCustomAction(new ActionItem(ActionType.YouTube,
                        ActionPriority.Normal, j, null, j.WorkSpace, string.Format(LocaleSelector.GetValue("Uploading"), filename),
                        taskAdded));
                }
            }
            if (taskAdded.Task is FtpUploadTask)
            {
                string filename = Path.GetFileName(((FtpUploadTask)taskAdded.Task).StartData.LocalFilePath);
                Instance.ActionHistory.CreateCustomAction(new ActionItem(ActionType.UploadingErrorReport,
                    ActionPriority.Normal, null, null, null, string.Format(LocaleSelector.GetValue("UploadingErrorReport"), filename),
                    taskAdded));
            }
            if (taskAdded.Task is FileDownloadTask)
            {
                // When `DisplayName` is null, the message falls back to the file name of the
                // download's destination path.
                Instance.ActionHistory.CreateCustomAction(new ActionItem(ActionType.FileDownload,
                    ActionPriority.Normal, null, null, null,
                    string.Format(LocaleSelector.GetValue("DownloadingFile"), ((FileDownloadTask) taskAdded.Task).StartData.DisplayName ?? Path.GetFileName(((FileDownloadTask) taskAdded.Task).StartData.DestinationPath)),
                    taskAdded));
            }
        }

        private void myTask_OnCompletion(TorveZo.Hqx.Service.WebApi.Client.ClientTask sender,
            TorveZo.Hqx.Service.WebApi.DataModels.TaskCompletionData data)
        {
            // Only the Failed and Success statuses are handled; any other completion status passes
            // through with no effect.
            switch (data.Status)
            {
                case TaskStatusCode.Failed:
                    // Failures are handled the same way for every task type: the service's error
                    // text is logged, and the user sees only a generic localized warning.
                    _logger.CreateLogEntry(ErrorSeverity.Normal, "myTask_OnCompletion", "Task error",
                        "A service task returned an error " + data.Error);
                    Instance.ActionHistory.CreateWarning(LocaleSelector.GetValue("TaskCompletionErrorReport"));
                    break;
                case TaskStatusCode.Success:
                    if (sender.Task is YouTubeUploadTask)
                    {
                        string[] splitUploadId = ((YouTubeUploadTask)sender.Task).StartData.UploadId.Split(',');
                        Guid jobId = new Guid(splitUploadId[0]);
                        Guid bookmarkId = new Guid(splitUploadId[1]);
                        // A job that is open in a window is used first, so the bookmark change
                        // lands on the instance that window shows. Otherwise the job is taken from
                        // `JobSelector` and loaded with `LoadForDisplay` before its bookmarks are
                        // read.
                        Job j =
                            JobWindows.Where(win => win.Job.UniqueId == jobId).Select(win => win.Job).FirstOrDefault();
                        if (j == null)
                        {
                            j = JobSelector.GetAllJobs().FirstOrDefault(i => i.UniqueId == jobId);
                            if (j == null)
                            {
                                // Leaving with `break` here, or when the bookmark is missing,
                                // skips setting HasNotified for this task.
                                break;
                            }
                            j.LoadForDisplay();
                        }
                        Bookmark b = j.AllBookmarks.FirstOrDefault(i => i.UniqueId == bookmarkId);
                        if (b == null)
                        {
                            break;
                        }

                        YouTubeUploadTaskOutputData yOutput =
                            sender.Task.OutputData as YouTubeUploadTaskOutputData;
                        if (yOutput != null)
                        {
                            // Stores the returned video URL on the bookmark and saves the whole
                            // job. If the output data is not `YouTubeUploadTaskOutputData`,
                            // nothing is saved, but HasNotified is still set.
                            b.UploadPath = yOutput.Url;
                            j.Save();
                        }
                    }
                    else if (sender.Task is UpdateCheckTask)
                    {
                        // Acts only for the product equal to `Utilities.HqProductModel` after
                        // invariant lower-casing, and only when the task carries a "ManualCheck"
                        // property that is true. The null test runs first because unboxing null to
                        // bool would throw. Update checks without that property post nothing here.
                        if (((UpdateCheckTask)sender.Task).StartData.Product.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals(Utilities.HqProductModel) && sender.GetProperty("ManualCheck") != null && (bool)sender.GetProperty("ManualCheck"))
                        {
                            var up = (UpdateCheckTaskOutputData) data.OutputData;
                            // Only a result of SecondIsGreater counts as outdated. For example, a
                            // start version of 2.1 against a LatestVersion of 2.3 shows the
                            // outdated message with the product name and 2.3. An empty list, or an
                            // equal or older version, shows the up-to-date message.
                            if (up.UpdateList.Count > 0 && ProductVersion.CompareVersions(((UpdateCheckTask)sender.Task).StartData.Version,
                                up.UpdateList[0].LatestVersion) == ProductVersion.VersionCompareResult.SecondIsGreater)
                            {
                                Instance.ActionHistory.CreateCustomAction(new ActionItem(ActionType.UpdateAvailable,
                                    ActionPriority.Normal, null, null, null,
                                    string.Format(LocaleSelector.GetValue("Product_SoftwareOutdated"),
                                        up.UpdateList[0].ProductName, up.UpdateList[0].LatestVersion), null));
                            }
                            else
                            {
                                Instance.ActionHistory.CreateCustomAction(new ActionItem(ActionType.Info,
                                    ActionPriority.Normal, null, null, null,
                                    LocaleSelector.GetValue("Registration_SoftwareUpToDate"), null));
                            }
                        }
                    }
                    else if (
                        sender.Task is
                            FileDownloadTask || sender.Task is YouTubeRetrieveTask)
                    {
                        // Returning here, rather than using `break`, keeps HasNotified unset for
                        // downloads and YouTube list retrievals.
                        return;
                    }

                    // Reached by successful YouTube uploads whose bookmark was found, by all
                    // update checks (whether they showed a message or not), and by any other task
                    // type that succeeds.
                    sender.SetProperty("HasNotified", true);
                    break;
            }
        }

        private void myTask_OnStatusEvent(TorveZo.Hqx.Service.WebApi.Client.ClientTask sender, TaskEvent data)
        {
            if (sender == null)
            {
                return;
            }
            switch (data.EventCode)
            {
                case TaskEventCode.Queued:
                    // Starts the task only while its status is still Queued, so a task that has
                    // already moved on is not started a second time.
                    if (sender.Task.Status == TaskStatusCode.Queued)
                    {
                        sender.Start();
                    }
                    break;
                case TaskEventCode.Complete:
                    // Detaches the two handlers attached in `mApiClient_OnTaskAdded`, so a
                    // finished task no longer calls back into this window.
                    sender.OnStatusEvent -= myTask_OnStatusEvent;
                    sender.OnCompletion -= myTask_OnCompletion;
                    break;
            }
        }

        /// <summary>
        /// Asks for YouTube upload and read-only access plus Gmail send and read-only access in one
        /// authorization, under a fixed user key. The removal methods pass that same key to
        /// `DeleteTokenAsync`. If the user key or the scope set changes, a different token gets
        /// stored.
        /// </summary>
        public async System.Threading.Tasks.Task<UserCredential> GetGoogleCredentials()
        {
            UserCredential credential = await
                GoogleWebAuthorizationBroker.AuthorizeAsync(new ClientSecrets
                {
                    ClientId = "<GOOGLE_CLIENT_ID>",
                    ClientSecret = "<GOOGLE_CLIENT_SECRET>",
                },
                new[] { YouTubeService.Scope.YoutubeUpload, YouTubeService.Scope.YoutubeReadonly, GmailService.Scope.GmailSend, GmailService.Scope.GmailReadonly},
                "hqx_service_user",
                System.Threading.CancellationToken.None);
            return credential;
        }

        /// <summary>
        /// Deletes the stored Google token, then opens a browser so the user can
        /// de-authenticate HQX as an application for their YouTube account
        /// </summary>
        private async void RemoveYouTubeCredentials()
        {
            try
            {
                // The link action is posted before anything else, so the user has the permissions
                // page at hand even if the steps below fail.
                Instance.ActionHistory.CreateCustomAction(new ActionItem(ActionType.Link,
                                        ActionPriority.Normal, "https://security.google.com/settings/security/permissions", null, null,
                                        LocaleSelector.GetValue("YouTube_AuthenticationRemovalMessage"), null));
                // The credential is needed for its `Flow`, whose `DeleteTokenAsync` removes the
                // token stored under the shared user key. If no token is stored yet, this call can
                // first ask the user to authorize.
                var cred = await GetGoogleCredentials();
                if (cred != null)
                {
                    await cred.Flow.DeleteTokenAsync("hqx_service_user", System.Threading.CancellationToken.None);
                    // Deleting the local token does not withdraw the grant on Google's side. The
                    // permissions page is opened in the default browser through the shell so the
                    // user can revoke access there.
                    Process.Start(new ProcessStartInfo("https://security.google.com/settings/security/permissions"));
                }
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ex, "RemoveYouTubeCredentials", "Error removing token file",
                    "There was an error removing the authorization file");
                // On failure, the same permissions link is offered with a failure message, so the
                // user can still revoke access by hand.
                Instance.ActionHistory.CreateCustomAction(new ActionItem(ActionType.Link,
                    ActionPriority.Normal, "https://security.google.com/settings/security/permissions", null, null,
                    LocaleSelector.GetValue("Google_AuthenticationRemovalFailed"), null));
            }
        }

        /// <summary>
        /// Deletes the stored Google token, then opens a browser so the user can
        /// de-authenticate HQX as an application for their Gmail account
        /// </summary>
        private async void RemoveGmailCredentials()
        {
            try
            {
                // Mirrors `RemoveYouTubeCredentials` step for step, differing only in the first
                // message shown; the token removed is the same shared one.
                Instance.ActionHistory.CreateCustomAction(new ActionItem(ActionType.Link,
                                        ActionPriority.Normal, "https://security.google.com/settings/security/permissions", null, null,
                                        LocaleSelector.GetValue("Gmail_AuthenticationRemovalMessage"), null));
                var cred = await GetGoogleCredentials();
                if (cred != null)
                {
                    // Uses the same user key as `GetGoogleCredentials`, so this removes the single
                    // token that YouTube and Gmail share.
                    await cred.Flow.DeleteTokenAsync("hqx_service_user", System.Threading.CancellationToken.None);
                    Process.Start(new ProcessStartInfo("https://security.google.com/settings/security/permissions"));
                }
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ex, "RemoveYouTubeCredentials", "Error removing token file",
                    "There was an error removing the authorization file");
                Instance.ActionHistory.CreateCustomAction(new ActionItem(ActionType.Link,
                    ActionPriority.Normal, "https://security.google.com/settings/security/permissions", null, null,
                    LocaleSelector.GetValue("Google_AuthenticationRemovalFailed"), null));
            }
        }

        /// <summary>
        /// Authorizes the current Google account then creates a task to upload the file
        /// </summary>
        private async void CreateUploadTask(string videoPath, string compositeId)
        {
            try
            {
                var cred = await GetGoogleCredentials();
                if (cred != null)
                {
                    mApiClient.AddTask(new YouTubeUploadTask()
                    {
                        StartData = new YouTubeUploadTaskStartData()
                        {
                            FilePath = videoPath,
                            UploadId = compositeId,
                            CredentialToken = JsonConvert.SerializeObject(cred.Token)
                        }
                    });
                }
                else
                {
                    // A null credential means authorization gave nothing usable, and the upload is
                    // not queued.
                    Instance.ActionHistory.CreateWarning(LocaleSelector.GetValue("QueueVideoUploadError"));
                }
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ex, "GetYouTubeCredentials", "YouTube Authentication error",
                    "There was an error authorizing YouTube credentials");
                Instance.ActionHistory.CreateWarning(LocaleSelector.GetValue("YouTube_AuthenticationFailed"));
            }
        }

        /// <summary>
        /// Authorizes the current Google account, then create a task to retrieve the information
        /// </summary>
        private async void CreateRetrieveTask()
        {
            try
            {
                var cred = await GetGoogleCredentials();
                if (cred != null)
                {
                    // There is no else branch: a null credential here adds no task and shows no
                    // warning.
                    mApiClient.AddTask(new YouTubeRetrieveTask()
                    {
                        StartData = new YouTubeRetrieveTaskStartData()
                        {
                            CredentialToken = JsonConvert.SerializeObject(cred.Token)
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ex, "GetYouTubeCredentials", "YouTube Authentication error",
                    "There was an error authorizing YouTube credentials");
                Instance.ActionHistory.CreateWarning(LocaleSelector.GetValue("YouTube_AuthenticationFailed"));
            }
        }

        public void UpdateLoginInfoDisplay()
        {
            // When called off the UI thread, the method queues itself on the dispatcher and
            // returns at once, so the labels change later and asynchronously.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(UpdateLoginInfoDisplay));
                return;
            }
            if (Instance.Registration.LoggedIn)
            {
                BtnUserInfo.Visibility = Visibility.Visible;
                // A WPF `Label` treats a single underscore as an access-key marker. Doubling each
                // underscore makes it show literally, so "a_b" becomes "a__b" and displays as a_b.
                LblLoggedInAccount.Content = Instance.Registration.Contact.EmailAddress.Replace("_", "__");
                LblLoggedInUserName.Content = Instance.Registration.Contact.FullName.Replace("_", "__");
            }
            else
            {
                BtnUserInfo.Visibility = Visibility.Collapsed;
                LblLoggedInAccount.Content = String.Empty;
                LblLoggedInUserName.Content = String.Empty;
            }
        }

        public void ShowSplitSessionWindow()
        {
            // Proceeds only when a job is selected, the selected tab is not a Settings, File or
            // Modem tab, and the tab's content is a `WorkSpace`.
            if (JobSelector.SelectedJob != null && JobSelector.SelectedTab.Type != TabType.Settings && JobSelector.SelectedTab.Type != TabType.File &&
                JobSelector.SelectedTab.Type != TabType.Modem && JobSelector.SelectedTab.ContentData is JobLocationNS.WorkSpace)
            {
                // Only workspaces that are online (a drive's: removable) can be split; other
                // states are skipped without a message.
                if ((((JobLocationNS.WorkSpace)JobSelector.SelectedTab.ContentData).Status == WorkspaceStatus.Online || ((JobLocationNS.WorkSpace)JobSelector.SelectedTab.ContentData).Status == WorkspaceStatus.Removable))
                {
                    // A job without write access is skipped silently, just like a workspace in the
                    // wrong state.
                    if (JobSelector.SelectedJob.HasWriteAccess)
                    {
                        var result = SplitJobsSelectionWindow.ShowSelection(this, JobSelector.SelectedJob);
                        // Many passes the chosen segments to `CreateJobFromSession`; New also
                        // passes true and the entered job name. Any other result type does
                        // nothing.
                        switch (result.Type)
                        {
                            case SplitType.Many:
                                CreateJobFromSession(result.Segments);
                                break;
                            case SplitType.New:
                                CreateJobFromSession(result.Segments, true, result.JobName);
                                break;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Remove the j from the list of recent files
        /// </summary>
        /// <param name="j">The job file to remove</param>
        public void RemoveRecentJob(RecentJobFile j)
        {
            // Like `UpdateLoginInfoDisplay`, this re-posts itself to the UI thread, so
            // `_recentFiles` is changed only on the dispatcher thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => RemoveRecentJob(j)));
                return;
            }

            _recentFiles.RemoveJob(j);
        }

        public DatabaseJob CreateEmptyJob(string jobName)
        {
            JobLocationNS.WorkSpace workspace = GetWorkspace();

            // Returns null when `GetWorkspace` gives no workspace, so callers must be ready for a
            // null job.
            if (workspace == null)
            {
                return null;
            }
            var newJob = CreateJobFromPath(workspace, jobName, false);
            // Removes the first segment that `CreateJobFromPath` placed in the new job, then saves
            // the job without it. This line needs at least one segment to exist.
            newJob.RemoveSegment(newJob.Segments[0]);
            newJob.Save();
            return newJob;
        }
        #endregion private methods
    }
}

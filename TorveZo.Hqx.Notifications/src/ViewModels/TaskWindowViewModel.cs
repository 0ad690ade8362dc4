/*
 * Shows tray balloons, notification windows and a list of active tasks for background jobs run by
 * a local task service. On activation it opens a web API client, subscribes to task additions and
 * rebuilds the list of incomplete tasks. Each added task then gets status and completion handlers,
 * which build localized balloons for start, cancel, failure and success. Mediator messages
 * registered at construction send show-toast, dialog, popup and window requests to the UI thread.
 * Update checks chain through the service: a finished UpdateCheckTask queues a FileDownloadTask
 * that carries the update info, and that download's completion opens the update window.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using Hardcodet.Wpf.TaskbarNotification;
using TorveZo.Core.Pattern;
using TorveZo.Hqx.Common.Utilities;
using TorveZo.Hqx.Locale;
using TorveZo.Hqx.Notifications.Models;
using TorveZo.Hqx.Notifications.ViewModels.Toast;
using TorveZo.Hqx.Service.WebApi.Client;
using TorveZo.Hqx.Service.WebApi.DataModels;
using Task = TorveZo.Hqx.Service.WebApi.DataModels.Task;

namespace TorveZo.Hqx.Notifications.ViewModels
{
    /// <summary>
    /// Exported to MEF under its concrete type, so importers ask for TaskWindowViewModel itself;
    /// the importing constructor receives the tray window manager from the container.
    /// </summary>
    [Export(typeof(TaskWindowViewModel))]
    public class TaskWindowViewModel : Screen
    {
        /// <summary>
        /// Created on activation and set back to null on deactivation, so every member that calls
        /// it depends on the screen being active; the update flow also hands it to the update
        /// window.
        /// </summary>
        Client _webApiClient;

        ClientTask _selectedTask = null;

        private readonly TrayWindowManager _windowManager;

        /// <summary>
        /// Bound list of tasks that are not yet complete. It is never edited in place; CopyTaskList
        /// replaces it whole through the Tasks setter, so the view gets a change notice.
        /// </summary>
        private ObservableCollection<ClientTask> _taskList = new ObservableCollection<ClientTask>();

        [ImportingConstructor]
        public TaskWindowViewModel(TrayWindowManager windowManager)
        {
            // Mediator handlers are registered here rather than on activation, so toast, dialog,
            // popup and window requests are served even while the screen is inactive and no
            // service client exists.
            _windowManager = windowManager;
            RegisterMediatorHandlers();
        }

        public ObservableCollection<ClientTask> Tasks
        {
            get { return _taskList; }
            set
            {
                // The comparison is by reference: assigning the same collection raises no notice,
                // while a new collection with equal items does.
                if (_taskList != value)
                {
                    _taskList = value;
                    NotifyOfPropertyChange(() => Tasks);
                }
            }
        }

        public ClientTask SelectedTask
        {
            get { return _selectedTask; }
            set
            {
                if (_selectedTask != value)
                {
                    _selectedTask = value;
                    NotifyOfPropertyChange(() => Tasks);
                }
            }
        }

        public void RowSelect()
        {
        }

        /// <summary>
        /// Shows an immediate balloon that is not tied to any service task: no ClientTask is set
        /// and the progress bar is collapsed.
        /// </summary>
        public void CreateHqxTaskToast(string title, string text, string linkName, string balloonUrl)
        {
            HqxTaskBalloonViewModel balloonViewModel = new HqxTaskBalloonViewModel
            {
                BalloonTitle = title,
                BalloonText = text,
                ProgressVisibility = Visibility.Collapsed
            };

            // Link name and URL are copied only when non-empty, so a null or empty argument leaves
            // the balloon view model's own value in place.
            if (!string.IsNullOrEmpty(linkName))
            {
                balloonViewModel.LinkName = linkName;
            }

            if (!string.IsNullOrEmpty(balloonUrl))
            {
                balloonViewModel.BalloonUrl = balloonUrl;
            }

            ShowToast(balloonViewModel);
        }

        /// <summary>
        /// Checks again, as asked for by the user, with the start data of the update check that the
        /// HQ program keeps in the service; the completion below shows what it finds.
        /// </summary>
        public void CheckForUpdate()
        {
            try
            {
                // Refreshes from the service and takes the first task whose payload is an
                // UpdateCheckTask, in whatever order the client returns them.
                var check = _webApiClient.RefreshTaskList().Select(t => t.Task).OfType<UpdateCheckTask>().FirstOrDefault();
                // With no update check known to the service there is no start data to reuse, so
                // nothing is queued and no message is shown.
                if (check == null) return;

                var task = new UpdateCheckTask { StartData = check.StartData };
                // This flag rides through the whole chain. The completion handler shows the
                // up-to-date message only when it is set and copies it onto the update download
                // task. That download's completion then opens the update window regardless of the
                // decline timeout or the notify setting.
                task.Properties["ManualCheck"] = true;
                // Only queues the task; the result arrives later through OnTaskAdded and the
                // completion handler attached there.
                _webApiClient.AddTask(task);
            }
            catch (Exception ex)
            {
                // Any failure here is only written to the console and is not shown to the user.
                Console.WriteLine(ex.Message);
            }
        }

        protected override async System.Threading.Tasks.Task OnActivatedAsync(System.Threading.CancellationToken cancellationToken)
        {
            await base.OnActivatedAsync(cancellationToken);

            try
            {
                // A new client is made on every activation, and OnDeactivateAsync stops and drops
                // it, so activation and deactivation must pair up.
                _webApiClient = new Client("http://localhost:6988/");
                _webApiClient.Start();
                // From here each new service task runs _webApiClient_OnTaskAdded, which attaches
                // its status and completion handlers.
                _webApiClient.OnTaskAdded += _webApiClient_OnTaskAdded;

                // Fills the bound list with the service's current incomplete tasks. Tasks that
                // already existed get no status or completion handlers, since those are attached
                // only in the task-added handler.
                CopyTaskList();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        protected override async System.Threading.Tasks.Task OnDeactivateAsync(bool close, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                if (_webApiClient != null)
                {
                    // Unsubscribing before Stop keeps further task additions from reaching this
                    // instance; per-task handlers stay attached until each task raises Removed.
                    _webApiClient.OnTaskAdded -= _webApiClient_OnTaskAdded;
                    _webApiClient.Stop();
                    // Cleared so a repeated deactivation skips this block and the next activation
                    // builds a fresh client.
                    _webApiClient = null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            await base.OnDeactivateAsync(close, cancellationToken);
        }

        void RegisterMediatorHandlers()
        {
            // Each key gets one handler. The handlers only move to the UI thread and pass the
            // message payload on as the view model to show.
            Mediator<InterfaceMediatorKey>.Register(InterfaceMediatorKey.ShowToast, OnShowToast);
            Mediator<InterfaceMediatorKey>.Register(InterfaceMediatorKey.ShowDialog, OnShowDialog);
            Mediator<InterfaceMediatorKey>.Register(InterfaceMediatorKey.ShowPopUp, OnShowPopup);
            Mediator<InterfaceMediatorKey>.Register(InterfaceMediatorKey.ShowWindow, OnShowWindow);
        }

        void OnShowWindow(object obj)
        {
            Execute.OnUIThread(() => _windowManager.FocusOrShowWindow(obj, null, null));
        }

        void OnShowPopup(object obj)
        {
            Execute.OnUIThread(() => _windowManager.ShowPopup(obj, null, null));
        }

        void OnShowDialog(object obj)
        {
            Execute.OnUIThread(() => _windowManager.ShowDialog(obj, null, null));
        }

        /// <summary>
        /// A payload that is not a ToastBase becomes null through the as cast, and ShowToast then
        /// returns without showing anything.
        /// </summary>
        void OnShowToast(object obj)
        {
            Execute.OnUIThread(() => ShowToast(obj as ToastBase));
        }

        /// <summary>
        /// Starts activation without awaiting it, so ShowToast goes on to show the balloon while
        /// the view model may still be activating; null input is ignored.
        /// </summary>
        static void Activate(IActivate viewModel)
        {
            if (viewModel == null) return;
            viewModel.ActivateAsync();
        }

        /// <summary>
        /// Same fire-and-forget pattern as Activate. Because closing defaults to false, toast view
        /// models are deactivated but not closed.
        /// </summary>
        static void Deactivate(IDeactivate viewModel, bool closing = false)
        {
            if (viewModel == null) return;
            viewModel.DeactivateAsync(closing);
        }

        /// <summary>
        /// Creates and binds a WPF view, so it must run on the UI thread. The handlers here reach
        /// it through Execute.OnUIThread, while CreateHqxTaskToast calls it on the caller's own
        /// thread.
        /// </summary>
        void ShowToast(ToastBase toastViewModel)
        {
            if (toastViewModel == null) return;

            // Caliburn's ViewLocator finds the view for the toast's type by convention; if none is
            // found, the toast is dropped silently.
            UIElement viewToShow = ViewLocator.LocateForModel(toastViewModel, null, null);

            if (viewToShow == null) return;

            // Binding before Activate makes the toast the view's DataContext, which OnToastClosing
            // later reads to find what to deactivate.
            ViewModelBinder.Bind(toastViewModel, viewToShow, null);
            Activate(toastViewModel);

            // The balloon is shown on the application's tray icon, with the intro animation and
            // timeout taken from the toast view model.
            App.NotifyIcon.ShowCustomBalloon(viewToShow, toastViewModel.IntroAnimation, toastViewModel.Timeout);
            // The closing handler is attached to each view after it is shown, and pairs each
            // toast's Activate with a Deactivate when the tray icon closes the balloon.
            viewToShow.AddHandler(TaskbarIcon.BalloonClosingEvent, new RoutedEventHandler(OnToastClosing));
        }

        /// <summary>
        /// Opens a fixed-size, topmost window for the given view model through the tray window
        /// manager; a null view model opens nothing.
        /// </summary>
        void ShowNotifyWindow(object windowViewModel, string windowTitle)
        {
            if (windowViewModel == null) return;

            // Settings are passed as a dynamic object whose members are added by name: no
            // resizing, always on top, and the given title.
            dynamic settings = new ExpandoObject();
            settings.ResizeMode = ResizeMode.NoResize;
            settings.Topmost = true;
            settings.Title = windowTitle;

            _windowManager.ShowNotificationWindow(windowViewModel, null, settings);
        }

        /// <summary>
        /// Needs no instance state: the DataContext that ShowToast bound to the balloon view
        /// identifies the toast to deactivate. A sender that is not a FrameworkElement, or a
        /// context that is not a ToastBase, is ignored.
        /// </summary>
        static void OnToastClosing(object sender, RoutedEventArgs e)
        {
            FrameworkElement currentToast = sender as FrameworkElement;
            if (currentToast == null) return;
            Deactivate(currentToast.DataContext as ToastBase);
        }

        /// <summary>
        /// Rebuilds the bound list, attaches per-task handlers, then picks a start balloon by the
        /// task's Type string. Each branch casts Task to the matching payload type to read its
        /// path.
        /// </summary>
        void _webApiClient_OnTaskAdded(object sender, ClientTask taskAdded)
        {
            // The whole list is rebuilt from the service rather than the new task being appended,
            // so the bound list also drops tasks that have finished since the last rebuild.
            CopyTaskList();

            // These subscriptions are undone only in _clientTask_OnStatusEvent, on a Removed
            // event.
            taskAdded.OnStatusEvent += _clientTask_OnStatusEvent;
            taskAdded.OnCompletion += _clientTask_OnCompletion;

            // Type strings must match exactly; a task of any other type still gets its handlers
            // but no start balloon.
            if (taskAdded.Type == "YouTubeUploadTask")
            {
                // LinkName holds the full local path while the text shows only the file name: a
                // path ending in clip.mp4 shows clip.mp4 plus the start time in the user's short
                // time format.
                Execute.OnUIThread(
                    () =>
                        ShowToast(new HqxTaskBalloonViewModel
                        {
                            ClientTask = taskAdded,
                            BalloonText =
                                string.Format(LocaleSelector.GetValue("HQxTaskBalloon_YouTubeUploadStarted"),
                                    Path.GetFileName(((YouTubeUploadTask) taskAdded.Task).StartData.FilePath),
                                    DateTime.Now.ToShortTimeString()),
                            BalloonTitle = LocaleSelector.GetValue("HQxTaskBalloon_YouTubeUploadStartedTitle"),
                            LinkName = ((YouTubeUploadTask) taskAdded.Task).StartData.FilePath
                        }));
            }
            else if (taskAdded.Type == "FtpUploadTask")
            {
                Execute.OnUIThread(
                    () =>
                        ShowToast(new HqxTaskBalloonViewModel
                        {
                            ClientTask = taskAdded,
                            BalloonText =
                                string.Format(LocaleSelector.GetValue("HQxTaskBalloon_FtpUploadStarted"),
                                    Path.GetFileName(((FtpUploadTask) taskAdded.Task).StartData.LocalFilePath),
                                    DateTime.Now.ToShortTimeString()),
                            BalloonTitle = LocaleSelector.GetValue("HQxTaskBalloon_FtpUploadStartedTitle"),
                            LinkName = ((FtpUploadTask) taskAdded.Task).StartData.LocalFilePath
                        }));
            }
            else if (taskAdded.Type == "UpdateCheckTask")
            {
                //Case handled on task completion
            }
            else if (taskAdded.Type == "FileDownloadTask")
            {
                // A missing FileDownloaded property counts as false. The update flow sets it to
                // true when a matching file already exists, which suppresses the start balloon for
                // a download that needs no transfer.
                if ((taskAdded.GetProperty("FileDownloaded") == null ||
                     !(bool) taskAdded.GetProperty("FileDownloaded")))
                {
                    // Unlike the upload branches, the text shows the download's DisplayName, such
                    // as the localized product-and-version name set for update downloads.
                    Execute.OnUIThread(
                        () =>
                            ShowToast(new HqxTaskBalloonViewModel
                            {
                                ClientTask = taskAdded,
                                BalloonText =
                                    string.Format(LocaleSelector.GetValue("HQxTaskBalloon_FileDownloadStarted"),
                                        ((FileDownloadTask) taskAdded.Task).StartData.DisplayName,
                                        DateTime.Now.ToShortTimeString()),
                                BalloonTitle = LocaleSelector.GetValue("HQxTaskBalloon_FileDownloadStartedTitle"),
                                LinkName = ((FileDownloadTask) taskAdded.Task).StartData.DestinationPath
                            }));
                }
            }
            else if (taskAdded.Type == "DropBoxUploadTask")
            {
                Execute.OnUIThread(
                    () =>
                        ShowToast(new HqxTaskBalloonViewModel
                        {
                            ClientTask = taskAdded,
                            BalloonText =
                                string.Format(LocaleSelector.GetValue("HQxTaskBalloon_DropBoxUploadStarted"),
                                    Path.GetFileName(((DropBoxUploadTask) taskAdded.Task).StartData.LocalFilePath),
                                    DateTime.Now.ToShortTimeString()),
                            BalloonTitle = LocaleSelector.GetValue("HQxTaskBalloon_DropBoxUploadStartedTitle"),
                            LinkName = ((DropBoxUploadTask) taskAdded.Task).StartData.LocalFilePath
                        }));
            }
            else if (taskAdded.Type == "GoogleDriveUploadTask")
            {
                Execute.OnUIThread(
                    () =>
                        ShowToast(new HqxTaskBalloonViewModel
                        {
                            ClientTask = taskAdded,
                            BalloonText =
                                string.Format(LocaleSelector.GetValue("HQxTaskBalloon_GoogleDriveUploadStarted"),
                                    Path.GetFileName(((GoogleDriveUploadTask) taskAdded.Task).StartData.FilePath),
                                    DateTime.Now.ToShortTimeString()),
                            BalloonTitle = LocaleSelector.GetValue("HQxTaskBalloon_GoogleDriveUploadStartedTitle"),
                            LinkName = ((GoogleDriveUploadTask) taskAdded.Task).StartData.FilePath
                        }));
            }
        }

        /// <summary>
        /// Builds one balloon view model and fills it by status and task Type. Any other status, or
        /// a Type no branch names, shows nothing.
        /// </summary>
        void _clientTask_OnCompletion(ClientTask sender, TaskCompletionData data)
        {
            var balloonViewModel = new HqxTaskBalloonViewModel();

            switch (data.Status)
            {
                // Cancelled and Aborted fall through to the same branch, so the user sees one
                // cancelled message for both.
                case TaskStatusCode.Cancelled:
                case TaskStatusCode.Aborted:
                    if (sender.Task.Type == "YouTubeUploadTask")
                    {
                        balloonViewModel.BalloonText =
                            string.Format(LocaleSelector.GetValue("HQxTaskBalloon_YouTubeUploadCancelled"),
                                Path.GetFileName(((YouTubeUploadTask) sender.Task).StartData.FilePath),
                                DateTime.Now.ToShortTimeString());

                        balloonViewModel.BalloonTitle =
                            LocaleSelector.GetValue("HQxTaskBalloon_YouTubeUploadCancelledTitle");

                        balloonViewModel.ProgressVisibility = Visibility.Collapsed;

                        // The view model is captured by the lambda and shown later on the UI
                        // thread.
                        Execute.OnUIThread(() => ShowToast(balloonViewModel));
                    }
                    else if (sender.Task.Type == "FtpUploadTask")
                    {
                        balloonViewModel.BalloonText =
                            string.Format(LocaleSelector.GetValue("HQxTaskBalloon_FtpUploadCancelled"),
                                Path.GetFileName(((FtpUploadTask) sender.Task).StartData.LocalFilePath),
                                DateTime.Now.ToShortTimeString());

                        balloonViewModel.BalloonTitle = LocaleSelector.GetValue("HQxTaskBalloon_FtpUploadCancelledTitle");

                        balloonViewModel.ProgressVisibility = Visibility.Collapsed;

                        Execute.OnUIThread(() => ShowToast(balloonViewModel));
                    }
                    else if (sender.Task.Type == "FileDownloadTask")
                    {
                        // The cancel message for a download uses the destination file name, not
                        // the display name used when it started.
                        balloonViewModel.BalloonText =
                            string.Format(LocaleSelector.GetValue("HQxTaskBalloon_FileDownloadCancelled"),
                                Path.GetFileName(((FileDownloadTask) sender.Task).StartData.DestinationPath),
                                DateTime.Now.ToShortTimeString());

                        balloonViewModel.BalloonTitle =
                            LocaleSelector.GetValue("HQxTaskBalloon_FileDownloadCancelledTitle");

                        balloonViewModel.ProgressVisibility = Visibility.Collapsed;

                        Execute.OnUIThread(() => ShowToast(balloonViewModel));
                    }
                    else if (sender.Task.Type == "DropBoxUploadTask")
                    {
                        balloonViewModel.BalloonText =
                            string.Format(LocaleSelector.GetValue("HQxTaskBalloon_DropBoxUploadCancelled"),
                                Path.GetFileName(((DropBoxUploadTask) sender.Task).StartData.LocalFilePath),
                                DateTime.Now.ToShortTimeString());

                        balloonViewModel.BalloonTitle =
                            LocaleSelector.GetValue("HQxTaskBalloon_DropBoxUploadCancelledTitle");

                        balloonViewModel.ProgressVisibility = Visibility.Collapsed;

                        Execute.OnUIThread(() => ShowToast(balloonViewModel));
                    }
                    else if (sender.Task.Type == "GoogleDriveUploadTask")
                    {
                        balloonViewModel.BalloonText =
                            string.Format(LocaleSelector.GetValue("HQxTaskBalloon_GoogleDriveUploadCancelled"),
                                Path.GetFileName(((GoogleDriveUploadTask) sender.Task).StartData.FilePath),
                                DateTime.Now.ToShortTimeString());

                        balloonViewModel.BalloonTitle =
                            LocaleSelector.GetValue("HQxTaskBalloon_GoogleDriveUploadCancelledTitle");

                        balloonViewModel.ProgressVisibility = Visibility.Collapsed;

                        Execute.OnUIThread(() => ShowToast(balloonViewModel));
                    }
                    break;
                case TaskStatusCode.Failed:
                    // Failure texts take the service's error as the second format argument, in
                    // place of the time.
                    if (sender.Task.Type == "YouTubeUploadTask")
                    {
                        balloonViewModel.BalloonText =
                            string.Format(LocaleSelector.GetValue("HQxTaskBalloon_YouTubeUploadFailed"),
                                Path.GetFileName(((YouTubeUploadTask) sender.Task).StartData.FilePath), data.Error);

                        balloonViewModel.BalloonTitle =
                            LocaleSelector.GetValue("HQxTaskBalloon_UploadFailedTitle");

                        balloonViewModel.ProgressVisibility = Visibility.Collapsed;

                        Execute.OnUIThread(() => ShowToast(balloonViewModel));
                    }
                    else if (sender.Task.Type == "FtpUploadTask")
                    {
                        balloonViewModel.BalloonText =
                            string.Format(LocaleSelector.GetValue("HQxTaskBalloon_FtpUploadFailed"),
                                Path.GetFileName(((FtpUploadTask) sender.Task).StartData.LocalFilePath), data.Error);

                        balloonViewModel.BalloonTitle = LocaleSelector.GetValue("HQxTaskBalloon_FtpUploadFailedTitle");

                        balloonViewModel.ProgressVisibility = Visibility.Collapsed;

                        Execute.OnUIThread(() => ShowToast(balloonViewModel));
                    }
                    else if (sender.Task.Type == "FileDownloadTask")
                    {
                        balloonViewModel.BalloonText =
                            string.Format(LocaleSelector.GetValue("HQxTaskBalloon_FileDownloadFailed"),
                                Path.GetFileName(((FileDownloadTask) sender.Task).StartData.DestinationPath), data.Error);

                        balloonViewModel.BalloonTitle =
                            LocaleSelector.GetValue("HQxTaskBalloon_FileDownloadFailedTitle");

                        balloonViewModel.ProgressVisibility = Visibility.Collapsed;

                        Execute.OnUIThread(() => ShowToast(balloonViewModel));
                    }
                    else if (sender.Task.Type == "DropBoxUploadTask")
                    {
                        balloonViewModel.BalloonText =
                            string.Format(LocaleSelector.GetValue("HQxTaskBalloon_DropBoxUploadFailed"),
                                Path.GetFileName(((DropBoxUploadTask) sender.Task).StartData.LocalFilePath), data.Error);

                        balloonViewModel.BalloonTitle =
                            LocaleSelector.GetValue("HQxTaskBalloon_DropBoxUploadFailedTitle");

                        balloonViewModel.ProgressVisibility = Visibility.Collapsed;

                        Execute.OnUIThread(() => ShowToast(balloonViewModel));
                    }
                    else if (sender.Task.Type == "GoogleDriveUploadTask")
                    {
                        balloonViewModel.BalloonText =
                            string.Format(LocaleSelector.GetValue("HQxTaskBalloon_GoogleDriveUploadFailed"),
                                Path.GetFileName(((GoogleDriveUploadTask) sender.Task).StartData.FilePath), data.Error);

                        balloonViewModel.BalloonTitle =
                            LocaleSelector.GetValue("HQxTaskBalloon_GoogleDriveUploadFailedTitle");

                        balloonViewModel.ProgressVisibility = Visibility.Collapsed;

                        Execute.OnUIThread(() => ShowToast(balloonViewModel));
                    }
                    break;
                case TaskStatusCode.Success:
                    if (sender.Task.Type == "YouTubeUploadTask")
                    {
                        // A direct cast: success output of another type throws here, before any
                        // balloon is built.
                        var output = (YouTubeUploadTaskOutputData) data.OutputData;

                        balloonViewModel.BalloonText =
                            string.Format(LocaleSelector.GetValue("HQxTaskBalloon_YouTubeUploadComplete"),
                                Path.GetFileName(((YouTubeUploadTask) sender.Task).StartData.FilePath),
                                DateTime.Now.ToShortTimeString());

                        balloonViewModel.BalloonTitle =
                            LocaleSelector.GetValue("HQxTaskBalloon_YouTubeUploadCompleteTitle");

                        balloonViewModel.ProgressVisibility = Visibility.Collapsed;
                        // The link shows the default localized label, while BalloonUrl carries the
                        // uploaded item's URL from the output.
                        balloonViewModel.LinkName = LocaleSelector.GetValue("HQxTaskBalloon_LinkTextDefault");
                        balloonViewModel.BalloonUrl = output.Url;

                        Execute.OnUIThread(() => ShowToast(balloonViewModel));
                    }
                    else if (sender.Task.Type == "FtpUploadTask")
                    {
                        var output = (FtpUploadTaskOutputData) data.OutputData;

                        balloonViewModel.BalloonText =
                            string.Format(LocaleSelector.GetValue("HQxTaskBalloon_FtpUploadComplete"),
                                Path.GetFileName(((FtpUploadTask) sender.Task).StartData.LocalFilePath),
                                DateTime.Now.ToShortTimeString());

                        balloonViewModel.BalloonTitle = LocaleSelector.GetValue("HQxTaskBalloon_FtpUploadCompleteTitle");

                        balloonViewModel.ProgressVisibility = Visibility.Collapsed;
                        balloonViewModel.LinkName = LocaleSelector.GetValue("HQxTaskBalloon_LinkTextDefault");
                        balloonViewModel.BalloonUrl = output.Url;

                        Execute.OnUIThread(() => ShowToast(balloonViewModel));
                    }
                    else if (sender.Task.Type == "FileDownloadTask")
                    {
                        var output = (FileDownloadTaskOutputData) data.OutputData;

                        // Only downloads that carry an UpdateInfo with a product name take the
                        // update path. Every other download, including one whose UpdateInfo has an
                        // empty product name, gets the ordinary completion balloon below.
                        if (sender.GetProperty("UpdateInfo") != null &&
                            sender.GetProperty("UpdateInfo") is UpdateInfo &&
                            !string.IsNullOrEmpty(((UpdateInfo) sender.GetProperty("UpdateInfo")).ProductName))
                        {
                            UpdateInfo updateInfo = (UpdateInfo) sender.GetProperty("UpdateInfo");

                            // A case-insensitive match against this program's own product name;
                            // update downloads for another product open no update window.
                            if (updateInfo.ProductName.ToLowerInvariant() ==
                                Common.Path.SyviVex.ProductName.ToLowerInvariant())
                            {
                                // A manual check always opens the window. An automatic one needs
                                // notifications enabled and more than DeclineUpdateTimeout elapsed
                                // since DeclineUpdateTime. Example: with a one-day timeout and the
                                // last decline two days ago, 2 days > 1 day and the window opens;
                                // a decline one hour ago keeps it closed.
                                if ((sender.GetProperty("ManualCheck") != null &&
                                     (bool) sender.GetProperty("ManualCheck"))
                                    ||
                                    (DateTime.Now.Subtract(Properties.Settings.Default.DeclineUpdateTime) >
                                     Properties.Settings.Default.DeclineUpdateTimeout &&
                                     Properties.Settings.Default.NotifyUpdates))
                                {
                                    // Reset to MinValue, so the time since it is huge and later
                                    // automatic checks pass the timeout test until a new decline
                                    // time is stored.
                                    Properties.Settings.Default.DeclineUpdateTime = DateTime.MinValue;

                                    // The window receives the window manager, the update info, the
                                    // downloaded file path from the task output and the current
                                    // service client.
                                    Execute.OnUIThread(
                                        () =>
                                            ShowNotifyWindow(
                                                new NotifyUpdateWindowViewModel(_windowManager, updateInfo, output.FilePath, _webApiClient),
                                                LocaleSelector.GetValue("HQxNotifyWindow_UpdateReadyTitle")));
                                }
                            }

                            balloonViewModel.BalloonCommand = updateInfo.Command;
                            balloonViewModel.BalloonArgs = updateInfo.CommandLine;
                        }
                        else
                        {
                            // For ordinary downloads the balloon URL is the local file path from
                            // the output, not a web address.
                            string linkUrl = output.FilePath;

                            // A LinkText property on the task, as the update flow sets, overrides
                            // the default link label.
                            balloonViewModel.LinkName = sender.GetProperty("LinkText") != null
                                ? sender.GetProperty("LinkText").ToString()
                                : LocaleSelector.GetValue("HQxTaskBalloon_LinkTextDefault");

                            // The output's DisplayName is used when non-empty; otherwise the
                            // destination file name is shown.
                            balloonViewModel.BalloonText =
                                string.Format(LocaleSelector.GetValue("HQxTaskBalloon_FileDownloadComplete"),
                                    !string.IsNullOrEmpty(output.DisplayName)
                                        ? output.DisplayName
                                        : Path.GetFileName(((FileDownloadTask) sender.Task).StartData.DestinationPath),
                                    DateTime.Now.ToShortTimeString());

                            balloonViewModel.BalloonTitle = LocaleSelector.GetValue("HQxTaskBalloon_FileDownloadCompleteTitle");
                            balloonViewModel.BalloonUrl = linkUrl;
                            balloonViewModel.ProgressVisibility = Visibility.Collapsed;
                            Execute.OnUIThread(() => ShowToast(balloonViewModel));
                        }
                    }
                    else if (sender.Task.Type == "UpdateCheckTask")
                    {
                        //<begin> update task completed
                        var updateList = ((UpdateCheckTaskOutputData) data.OutputData).UpdateList;

                        // Only the first entry of the update list is used. An empty list ends the
                        // case with no message, even for a manual check.
                        if (updateList.Count > 0)
                        {
                            UpdateInfo updateInfo = updateList[0];

                            // Prepare version folder
                            string versionFolder = Path.Combine(Common.Path.SyviVex.InstallAndUpdate, updateInfo.LatestVersion);

                            // The version string from the update info becomes a folder name. If
                            // combining it with the install-and-update folder leads outside that
                            // folder, for example through .. segments or a rooted value, break
                            // ends the case and nothing is created or queued.
                            if (!IsWithinFolder(Common.Path.SyviVex.InstallAndUpdate, versionFolder))
                            {
                                break;
                            }

                            if (!Directory.Exists(versionFolder))
                            {
                                Directory.CreateDirectory(versionFolder);
                            }

                            // The running version from the check's start data is compared with the
                            // latest one; any result other than LatestVersionNewer counts as up to
                            // date.
                            if (ProductVersion.CompareVersions(
                                    ((UpdateCheckTask) sender.Task).StartData.Version,
                                    updateInfo.LatestVersion) !=
                                ProductVersion.VersionCompareResult.LatestVersionNewer)
                            {
                                // Notify user they are running the latest version of product

                                // only if this was a manual update check:

                                if ((sender.GetProperty("ManualCheck") != null &&
                                     (bool) sender.GetProperty("ManualCheck")))
                                {
                                    // An automatic check that finds no newer version stays silent;
                                    // only a manual one gets this message window.
                                    Execute.OnUIThread(
                                        () =>
                                            ShowNotifyWindow(
                                                new MessageBoxViewModel(LocaleSelector.GetValue("ProductUpToDateText")),
                                                LocaleSelector.GetValue("HQxMessageBox_NoUpdateTitle")));
                                }
                            }
                            else
                            {
                                // We want an update
                                // Download the update file to versionfolder

                                // add update file download task to task list
                                string destinationFilePath = Path.Combine(versionFolder, updateInfo.DestinationFileName);

                                // The same containment test guards the file name from the update
                                // info, so the download can only land inside the version folder.
                                if (!IsWithinFolder(versionFolder, destinationFilePath))
                                {
                                    break;
                                }

                                // The CRC from the update info travels with the download's start
                                // data.
                                var downloadTask = new FileDownloadTask
                                {
                                    StartData = new FileDownloadTaskStartData
                                    {
                                        DestinationPath = destinationFilePath,
                                        DownloadPath = updateInfo.SourceUrl,
                                        DisplayName =
                                            string.Format(
                                                LocaleSelector.GetValue("HQxTaskBalloon_UpdateDisplayName"),
                                                updateInfo.ProductName, updateInfo.LatestVersion),
                                        CRC = updateInfo.CRC
                                    }
                                };

                                // check for preexisting update file
                                if (File.Exists(destinationFilePath))
                                {
                                    // Is it an exact match?
                                    if (HashGenerator.FileCRC32(destinationFilePath) == updateInfo.CRC)
                                    {
                                        // When an existing file's CRC32 equals the expected CRC,
                                        // the download is marked as already done, and the
                                        // task-added handler then shows no start balloon. A
                                        // different CRC leaves the flag unset.
                                        downloadTask.Properties["FileDownloaded"] = true;
                                    }
                                }

                                //Add all relevant properties for toast popup and redownloads
                                if (sender.GetProperty("ManualCheck") != null &&
                                    (bool) sender.GetProperty("ManualCheck"))
                                {
                                    // Copied so the download's completion still opens the update
                                    // window for a manual check.
                                    downloadTask.Properties["ManualCheck"] = true;
                                }

                                // Read back as the link label if the download completes through
                                // the ordinary download branch.
                                downloadTask.Properties["LinkText"] = LocaleSelector.GetValue("HQxTaskBalloon_LinkText");

                                if (((UpdateCheckTask) sender.Task).StartData.Product != null)
                                {
                                    downloadTask.Properties["Product"] =
                                        ((UpdateCheckTask) sender.Task).StartData.Product;
                                }

                                // This property is what sends the download's completion down the
                                // update-window path in the FileDownloadTask success branch.
                                downloadTask.Properties["UpdateInfo"] = updateInfo;

                                // Queues the download with the service; its start and completion
                                // come back through the task-added and completion handlers.
                                _webApiClient.AddTask(downloadTask);
                            }
                        }
                        //<end> update task completed
                    }
                    else if (sender.Task.Type == "DropBoxUploadTask")
                    {
                        var output = (DropBoxUploadTaskOutputData) data.OutputData;

                        balloonViewModel.BalloonText =
                            string.Format(LocaleSelector.GetValue("HQxTaskBalloon_DropBoxUploadComplete"),
                                Path.GetFileName(((DropBoxUploadTask) sender.Task).StartData.LocalFilePath),
                                DateTime.Now.ToShortTimeString());

                        balloonViewModel.BalloonTitle =
                            LocaleSelector.GetValue("HQxTaskBalloon_DropBoxUploadCompleteTitle");

                        balloonViewModel.ProgressVisibility = Visibility.Collapsed;
                        balloonViewModel.LinkName = LocaleSelector.GetValue("HQxTaskBalloon_LinkTextDefault");
                        balloonViewModel.BalloonUrl = output.Url;

                        Execute.OnUIThread(() => ShowToast(balloonViewModel));
                    }
                    else if (sender.Task.Type == "GoogleDriveUploadTask")
                    {
                        var output = (GoogleDriveUploadTaskOutputData) data.OutputData;

                        balloonViewModel.BalloonText =
                            string.Format(LocaleSelector.GetValue("HQxTaskBalloon_GoogleDriveUploadComplete"),
                                Path.GetFileName(((GoogleDriveUploadTask) sender.Task).StartData.FilePath),
                                DateTime.Now.ToShortTimeString());

                        balloonViewModel.BalloonTitle =
                            LocaleSelector.GetValue("HQxTaskBalloon_GoogleDriveUploadCompleteTitle");

                        balloonViewModel.ProgressVisibility = Visibility.Collapsed;
                        balloonViewModel.LinkName = LocaleSelector.GetValue("HQxTaskBalloon_LinkTextDefault");
                        balloonViewModel.BalloonUrl = output.Url;

                        Execute.OnUIThread(() => ShowToast(balloonViewModel));
                    }
                    break;
            }
        }

        /// <summary>
        /// Restarts a pending task that is ready for retry, and detaches this class's handlers when
        /// the service removes a task.
        /// </summary>
        private void _clientTask_OnStatusEvent(ClientTask sender, TaskEvent data)
        {
            switch (data.EventCode)
            {
                case TaskEventCode.Pending:
                    // Only a Pending event for a task whose status is ReadyForRetry restarts it;
                    // other pending tasks are left alone.
                    if (sender.Task.Status == TaskStatusCode.ReadyForRetry)
                    {
                        sender.Start();
                    }
                    break;
                case TaskEventCode.Removed:
                    // Detaching on Removed stops removed tasks from calling back into this
                    // instance; no other event detaches them.
                    sender.OnStatusEvent -= _clientTask_OnStatusEvent;
                    sender.OnCompletion -= _clientTask_OnCompletion;
                    break;
            }
        }

        /// <summary>
        /// Tells whether path, once relative segments are resolved, is the base folder itself or
        /// lies below it, ignoring case and trailing separators.
        /// </summary>
        private static bool IsWithinFolder(string baseFolder, string path)
        {
            // An empty or null base resolves to the current directory, and trimming separators
            // makes C:\Data\ and C:\Data compare equal.
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fullPath = Path.GetFullPath(path)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            // The separator appended before StartsWith keeps sibling names out. With base C:\Upd,
            // C:\Upd\1.2 passes, C:\Upd\..\x resolves to C:\x and fails, and C:\Upd2 fails even
            // though it shares the prefix.
            return string.Equals(fullPath, fullBase, StringComparison.OrdinalIgnoreCase) ||
                   fullPath.StartsWith(fullBase + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Rebuilds the bound task list from the service, keeping only tasks that are not complete.
        /// </summary>
        private void CopyTaskList()
        {
            // The return value is ignored; Tasks is read after the refresh.
            _webApiClient.RefreshTaskList();

            var taskList = new ObservableCollection<ClientTask>();

            foreach (var task in _webApiClient.Tasks)
            {
                if (task.IsComplete == false)
                {
                    taskList.Add(task);
                }
            }

            // Assigning a new collection goes through the setter, which raises the change notice
            // for the view.
            Tasks = taskList;
        }
    }
}

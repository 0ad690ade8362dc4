/*
 * Drives a taskbar balloon that follows one ClientTask from start to end. Assigning ClientTask
 * subscribes to the task's status, progress and completion events. Progress events are pushed onto
 * the UI dispatcher to update the bound progress values. The completion handler picks localized
 * title, text and link from the final status and the task's Type string. HyperlinkNavigate then
 * either focuses an already running process or starts one from BalloonUrl, BalloonCommand and
 * BalloonArgs. Deactivation clears ClientTask so the handlers are unhooked.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Caliburn.Micro;
using TorveZo.Hqx.Locale;
using TorveZo.Hqx.Service.WebApi.Client;
using TorveZo.Hqx.Service.WebApi.DataModels;

namespace TorveZo.Hqx.Notifications.ViewModels.Toast
{
    /// <summary>
    /// ViewModel class for the HqxTaskBalloonView.xaml's View
    /// </summary>
    // ReSharper disable once InconsistentNaming
    class HqxTaskBalloonViewModel : ToastBase
    {
        #region Fields
        private string _balloonTitle;
        private string _balloonUrl;
        private string _balloonCommand;
        private string _balloonArgs;
        private string _balloonText;
        private string _linkName;
        /// <summary>
        /// Starts at 100 so the bar reads TaskProgress as a percentage until the first
        /// UpdateProgress call supplies the real total.
        /// </summary>
        private int _maxProgress = 100;
        /// <summary>
        /// Left at the enum default, Visibility.Visible, so the progress bar shows until completion
        /// or cancellation collapses it.
        /// </summary>
        private Visibility _progressVisibility;

        private ClientTask _clientTask;
        private int _progress = 0;

        #endregion
        #region Properties

        /// <summary>
        /// Win32 call that HyperlinkNavigate uses to bring an already running instance to the front
        /// instead of launching another.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// ClientTask associated with the item to be displayed in the view. 
        /// </summary>
        public ClientTask ClientTask
        {
            get { return _clientTask; }
            set
            {
                // Handlers are removed from the old task before the new one is hooked, so a
                // replaced task stops driving this balloon. Reassigning the same task removes and
                // re-adds each handler, so it ends up subscribed once rather than twice. Assigning
                // null just detaches.
                if (_clientTask != null)
                {
                    _clientTask.OnStatusEvent -= _clientTask_OnStatusEvent;
                    _clientTask.OnProgress -= _clientTask_OnProgress;
                    _clientTask.OnCompletion -= _clientTask_OnCompletion;
                }
                _clientTask = value;
                if (_clientTask != null)
                {
                    _clientTask.OnStatusEvent += _clientTask_OnStatusEvent;
                    _clientTask.OnProgress += _clientTask_OnProgress;
                    _clientTask.OnCompletion += _clientTask_OnCompletion;
                }
            }
        }

        /// <summary>
        /// BalloonTitle accessor. Fires NotifyOfPropertyChange.
        /// </summary>
        public string BalloonTitle
        {
            get
            {
                return _balloonTitle;
            }
            set
            {
                _balloonTitle = value;
                NotifyOfPropertyChange(() => BalloonTitle);
            }
        }

        /// <summary>
        /// BalloonUrl accessor. Fires NotifyOfPropertyChange.
        /// </summary>
        public string BalloonUrl
        {
            get
            {
                return _balloonUrl;
            }
            set
            {
                _balloonUrl = value;
                NotifyOfPropertyChange(() => BalloonUrl);
            }
        }


        /// <summary>
        /// BalloonCommand accessor. Fires NotifyOfPropertyChange.
        /// </summary>
        public string BalloonCommand
        {
            get
            {
                return _balloonCommand;
            }
            set
            {
                _balloonCommand = value;
                NotifyOfPropertyChange(() => BalloonCommand);
            }
        }

        /// <summary>
        /// BalloonArgs accessor. Fires NotifyOfPropertyChange.
        /// </summary>
        public string BalloonArgs
        {
            get
            {
                return _balloonArgs;
            }
            set
            {
                _balloonArgs = value;
                NotifyOfPropertyChange(() => BalloonArgs);
            }
        }

        /// <summary>
        /// BalloonText accessor. Fires NotifyOfPropertyChange.
        /// </summary>
        public string BalloonText
        {
            get
            {
                return _balloonText;
            }
            set
            {
                _balloonText = value;
                NotifyOfPropertyChange(() => BalloonText);
            }
        }

        /// <summary>
        /// LinkName accessor. Fires NotifyOfPropertyChange.
        /// </summary>
        public string LinkName
        {
            get
            {
                return _linkName;
            }
            set
            {
                _linkName = value;
                NotifyOfPropertyChange(() => LinkName);
            }
        }

        /// <summary>
        /// Maximum progress (100% progress) accessor. Fires NotifyOfPropertyChange.
        /// </summary>
        public int MaximumProgress
        {
            get
            {
                return _maxProgress;
            }
            set
            {
                _maxProgress = value;
                NotifyOfPropertyChange(() => MaximumProgress);
            }
        }

        /// <summary>
        /// Current progress accessor. Fires NotifyOfPropertyChange.
        /// </summary>
        public int TaskProgress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = value;
                NotifyOfPropertyChange(() => TaskProgress);
            }
        }

        /// <summary>
        /// Visibility accessor for the progress control within the BalloonView
        /// </summary>
        public Visibility ProgressVisibility
        {
            get
            {
                return _progressVisibility;
            }
            set
            {
                _progressVisibility = value;
                NotifyOfPropertyChange(() => ProgressVisibility);
            }
        }

        #endregion
        #region Methods

        public void Close()
        {
            // Delegates to ToastBase.CloseBalloon, which closes the balloon through the taskbar
            // icon that hosts the view.
            CloseBalloon();
        }

        public void MouseEnter()
        {
            // Holds the balloon's auto-close timer while the pointer is over it.
            ResetCloseTimer();
        }

        public void MouseLeave()
        {
            // Starts the auto-close countdown again once the pointer leaves.
            RestartCloseTimer();
        }

        public void HyperlinkNavigate()
        {
            try
            {
                var balloonCommand = BalloonCommand;
                // Lowercased so a command such as "MsiExec" still matches the case below. A null
                // or empty command is left as is and falls to the default case.
                if (!string.IsNullOrEmpty(BalloonCommand))
                {
                    balloonCommand = BalloonCommand.ToLowerInvariant();
                }
                string processName, command, arguments;
                switch (balloonCommand)
                {
                    // BalloonArgs is used as a format string with BalloonUrl as {0}. For example,
                    // args /i "{0}" with url C:\a.msi give /i "C:\a.msi". The process looked up is
                    // msiexec itself.
                    case "msiexec":
                        command = balloonCommand;
                        processName = balloonCommand;
                        arguments = string.Format(BalloonArgs, BalloonUrl);
                        break;
                    case "unzip":
                        // Returns before any process lookup or launch, and without closing the
                        // balloon.
                        return;
                    default:
                        // The URL itself is what gets run. The process searched for is its file
                        // name without extension, so C:\tools\viewer.exe is matched against
                        // running "viewer" processes.
                        command = BalloonUrl;
                        processName = Path.GetFileNameWithoutExtension(BalloonUrl);
                        arguments = BalloonArgs;
                        break;
                }
                Process existingProc = null;

                var procs = Process.GetProcessesByName(processName);
                // Processes without a main window are skipped. When several have one, the last one
                // in the list wins.
                foreach (var p in procs)
                {
                    
                    if (p.MainWindowHandle != IntPtr.Zero)
                    {
                        existingProc = p;
                    }
                }

                if(existingProc != null)
                {
                    // A running instance is only focused; nothing new is started in this case.
                    SetForegroundWindow(existingProc.MainWindowHandle);
                }
                else if (string.IsNullOrEmpty(balloonCommand))
                {
                    // With no command at all, BalloonUrl is started by itself and BalloonArgs is
                    // ignored.
                    Process.Start(new ProcessStartInfo(BalloonUrl));
                }
                else    //  Command not null, start as this through the command line.
                {
                    Process.Start(command, arguments);
                }
                // Reached only when the lookup and launch did not throw. Any exception jumps to
                // the empty catch, and the balloon stays open.
                Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Will update the visual element on the BalloonView depending on the progress.
        /// </summary>
        /// <param name="progress">Progress retrieved from the Task or another source.</param>
        /// <param name="total">Maximum progress.</param>
        public void UpdateProgress(ulong progress, ulong total)
        {
            // Task events may arrive on a worker thread. The call re-queues itself on the UI
            // dispatcher and returns at once, and the queued call then sets the bound properties
            // on the UI thread.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => { UpdateProgress(progress, total); }));
                return;
            }
            // The ulong values are narrowed to int because the bound properties are int.
            MaximumProgress = (int)total;
            TaskProgress = (int)progress;
        }

        protected override System.Threading.Tasks.Task OnDeactivateAsync(bool close, System.Threading.CancellationToken cancellationToken)
        {
            // Setting ClientTask to null runs its setter, which unhooks all three task handlers so
            // a closed balloon stops reacting to the task.
            ClientTask = null;
            return base.OnDeactivateAsync(close, cancellationToken);
        }
        #endregion
        #region EventHandlers
        private void _clientTask_OnCompletion(ClientTask sender, TaskCompletionData data)
        {
            // Progress updates stop first so a late progress event cannot redraw the collapsed
            // bar. The status and completion subscriptions stay until ClientTask is reset.
            sender.OnProgress -= _clientTask_OnProgress;
            ProgressVisibility = Visibility.Collapsed;
            // The outcome is chosen first by final status, then by the task's Type string. Any
            // status or type not listed leaves the balloon text unchanged.
            switch (data.Status)
            {
                case TaskStatusCode.Success:
                    switch (sender.Task.Type)
                    {
                        // Youtube Upload Success
                        case "YouTubeUploadTask":
			            {
			                // OutputData is cast to the output type that belongs to this task
			                // type, to read the resulting URL.
			                var outputData = (YouTubeUploadTaskOutputData)data.OutputData;

			                // The localized template gets {0} as the uploaded file's name and {1}
			                // as the current short time.
			                BalloonText = string.Format(LocaleSelector.GetValue("HQxTaskBalloon_YouTubeUploadComplete"), Path.GetFileName(((YouTubeUploadTask) sender.Task).StartData.FilePath), DateTime.Now.ToShortTimeString());
			                BalloonTitle = LocaleSelector.GetValue("HQxTaskBalloon_YouTubeUploadCompleteTitle");                           
			                ProgressVisibility = Visibility.Collapsed;
			                LinkName = LocaleSelector.GetValue("HQxTaskBalloon_LinkTextDefault");
			                // With BalloonUrl set and no command, HyperlinkNavigate starts this
			                // URL directly.
			                BalloonUrl = outputData.Url;
			                
			                
			                break;
			            }
                        // FTP Upload Success
                        case "FtpUploadTask":
			            {

			                // Same layout as the YouTube case: the file name comes from
			                // LocalFilePath and the link points at the upload's output URL.
			                var outputData= (FtpUploadTaskOutputData)data.OutputData;
			                BalloonText = string.Format(LocaleSelector.GetValue("HQxTaskBalloon_FtpUploadComplete"), Path.GetFileName(((FtpUploadTask)sender.Task).StartData.LocalFilePath), DateTime.Now.ToShortTimeString());
			                BalloonTitle = LocaleSelector.GetValue("HQxTaskBalloon_FtpUploadCompleteTitle");
			                ProgressVisibility = Visibility.Collapsed;
			                LinkName = LocaleSelector.GetValue("HQxTaskBalloon_LinkTextDefault");
			                BalloonUrl = outputData.Url;

			                break;
			            }
                        // Hqx Update File Download Success
                        case "FileDownloadTask":
			            {

			                // The message is shown only when the task has no "FileDownloaded"
			                // property or that property is false. When it is true, the balloon is
			                // left as it was.
			                if (sender.GetProperty("FileDownloaded") == null || !(bool) sender.GetProperty("FileDownloaded"))
			                {
			                    var outputData = (FileDownloadTaskOutputData) data.OutputData;

			                    // A download that carries an UpdateInfo property gets no link: URL
			                    // and link text are cleared. Any other download links to the saved
			                    // file path.
			                    if (sender.GetProperty("UpdateInfo") != null && sender.GetProperty("UpdateInfo") is UpdateInfo)
			                    {
			                        BalloonUrl = string.Empty;
			                        LinkName = string.Empty;
			                    }
			                    else
			                    {
			                        BalloonUrl = outputData.FilePath;
			                        LinkName = LocaleSelector.GetValue("HQxTaskBalloon_LinkTextDefault");
			                    }

			                    // Here the text uses the output's DisplayName rather than a name
			                    // taken from the path.
			                    BalloonText = string.Format(LocaleSelector.GetValue("HQxTaskBalloon_FileDownloadComplete"), outputData.DisplayName, DateTime.Now.ToShortTimeString());
			                    BalloonTitle = LocaleSelector.GetValue("HQxTaskBalloon_FileDownloadCompleteTitle");
			                    ProgressVisibility = Visibility.Collapsed;
                            
			                }


			                break;
			            }
                        default:
                            break;
                    }
                    break;
                // Failure messages put data.Error in place of the time as {1}. They set no link,
                // so BalloonUrl keeps whatever value it had before.
                case TaskStatusCode.Failed:
                    switch (sender.Task.Type)
                    {
                        // Youtube Task Failed
                        case "YouTubeUploadTask":
			            {
			                BalloonText = string.Format(LocaleSelector.GetValue("HQxTaskBalloon_YouTubeUploadFailed"),
			                                            Path.GetFileName(
			                                                ((YouTubeUploadTask) sender.Task).StartData.FilePath),
			                                            data.Error);
			                BalloonTitle = LocaleSelector.GetValue("HQxTaskBalloon_UploadFailedTitle");
			                ProgressVisibility = Visibility.Collapsed;
			                break;
			            }
                        // FTP Upload Task Failed
                        case "FtpUploadTask":
			            {
			                BalloonText = string.Format(LocaleSelector.GetValue("HQxTaskBalloon_FtpUploadFailed"), Path.GetFileName( ((FtpUploadTask)sender.Task).StartData.LocalFilePath),data.Error);
			                BalloonTitle = LocaleSelector.GetValue("HQxTaskBalloon_FtpUploadFailedTitle");
			                ProgressVisibility = Visibility.Collapsed;
			                break;
			            }
                        // Hqx Update File Download Task Failed
                        case "FileDownloadTask":
			            {
			                // For downloads, the name shown is taken from the destination path in
			                // the task's start data.
			                BalloonText = string.Format(LocaleSelector.GetValue("HQxTaskBalloon_FileDownloadFailed"), Path.GetFileName( ((FileDownloadTask)sender.Task).StartData.DestinationPath), data.Error);
			                BalloonTitle = LocaleSelector.GetValue("HQxTaskBalloon_FileDownloadFailedTitle");
			                ProgressVisibility = Visibility.Collapsed;
			                break;
			            }
                        default:
                            break;
                    }
                    break;
                case TaskStatusCode.Cancelled:
                // Cancelled and Aborted share the same messages, both stamped with the current
                // time.
                case TaskStatusCode.Aborted:
                    switch (sender.Task.Type)
                    {
                        // Youtube Task Cancelled
                        case "YouTubeUploadTask":
			            {
			                BalloonText = string.Format(LocaleSelector.GetValue("HQxTaskBalloon_YouTubeUploadCancelled"), Path.GetFileName( ((YouTubeUploadTask)sender.Task).StartData.FilePath), DateTime.Now.ToShortTimeString());
			                BalloonTitle = LocaleSelector.GetValue("HQxTaskBalloon_YouTubeUploadCancelledTitle");
			                ProgressVisibility = Visibility.Collapsed;
			                break;
			            }
                        // Ftp Upload Task Cancelled
                        case "FtpUploadTask":
			            {
			                BalloonText = string.Format(LocaleSelector.GetValue("HQxTaskBalloon_FtpUploadCancelled"), Path.GetFileName(((FtpUploadTask)sender.Task).StartData.LocalFilePath), DateTime.Now.ToShortTimeString());
			                BalloonTitle = LocaleSelector.GetValue("HQxTaskBalloon_FtpUploadCancelledTitle");
			                ProgressVisibility = Visibility.Collapsed;
			                break;
			            }
                        // Hqx Update File Download Task Cancelled
                        case "FileDownloadTask":
			            {
			                BalloonText = string.Format(LocaleSelector.GetValue("HQxTaskBalloon_FileDownloadCancelled"), Path.GetFileName( ((FileDownloadTask)sender.Task).StartData.DestinationPath), DateTime.Now.ToShortTimeString());
			                BalloonTitle = LocaleSelector.GetValue("HQxTaskBalloon_FileDownloadCancelledTitle");
			                ProgressVisibility = Visibility.Collapsed;
			                break;
			            }
                        default:
                            break;
                    }
                    break;
            }
        }
        private void _clientTask_OnProgress(ClientTask sender, TaskProgress data)
        {
            // Forwards items done and total. UpdateProgress handles moving the update onto the UI
            // thread.
            UpdateProgress(data.ItemsDone, data.ItemsTotal);
        }
        /// <summary>
        /// Reacts to status events without changing the balloon text. It can start an idle task, or
        /// detach everything on cancellation.
        /// </summary>
        private void _clientTask_OnStatusEvent(ClientTask sender, TaskEvent eventData)
        {
            if (sender != null)
            {
                switch (eventData.EventCode)
                {
                    case TaskEventCode.ProcessingStarted:
                        // The task is started only while still Idle, so a repeated
                        // ProcessingStarted event does not start it twice.
                        if (sender.Task.Status == TaskStatusCode.Idle)
                        {
                            sender.Start();
                        }
                        break;
                    case TaskEventCode.Cancelled:
                        // All three handlers are removed directly from the sender. The _clientTask
                        // field still refers to the task, so a later ClientTask assignment removes
                        // them again, which has no further effect.
                        sender.OnStatusEvent -= _clientTask_OnStatusEvent;
                        sender.OnProgress -= _clientTask_OnProgress;
                        sender.OnCompletion -= _clientTask_OnCompletion;
                        ProgressVisibility = Visibility.Collapsed;
                        break;
                    // ReSharper disable once RedundantEmptySwitchSection
                    default:
                        break;
                }
            }
        }
        #endregion
    }
}

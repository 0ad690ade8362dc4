using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;
using ConnectLink.Controls;
using ConnectLink.Toolbars;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Hardware;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Video;
using TaldaVo.ConnectLink.Gui.ControlArgs;
using TaldaVo.ConnectLink.Gui.Controls;
using TaldaVo.ConnectLink.Gui.Windows;

namespace ConnectLink.Windows
{
    /// <summary>
    /// The window of one open job. AppLauncher creates it on a thread of its own (LaunchJobWindow) and
    /// calls it from the main thread, so every member that AppLauncher uses is passed to this window's
    /// dispatcher. It hosts the job tree (JobDataViewer), the capture devices (HardwareSelector) and one
    /// child menu: EditDetails (with the live capture HQLiveDetails); the DVD report opens as the
    /// BurnCdDetails dialog. The pictures of a job show in the job list's details (JobSelector).
    /// </summary>
    public partial class JobWindow : Window
    {
        public enum SubMenus
        {
            EditDetails
        }

        private readonly ClassLogger _logger = new ClassLogger(LoggingLibrary.ConnectLink, "JobWindow");
        private readonly EditDetails _editDetails;
        private bool _closeConfirmed;

        /// <summary>Raised before the window closes; a handler that sets Cancel keeps it open.</summary>
        public event CancelEventHandler JobClosing;

        /// <summary>Raised once the window has closed, before the job is closed.</summary>
        public event EventHandler JobClosed;

        public JobWindow(Job job, double left, double top)
        {
            Job = job;
            Dispatcher.UnhandledException += Dispatcher_UnhandledException;
            InitializeComponent();

            // AppLauncher hands in the place of the last window open; this one opens a little below it.
            Left = left + 30;
            Top = top + 30;
            Title = job.JobName;
            DataContext = job;
            JobDataViewer.DataContext = job;

            _editDetails = new EditDetails(this);
            JobDataViewer.BookmarkCommandRequested += JobDataViewer_BookmarkCommandRequested;
            SetChildMenu(SubMenus.EditDetails);

            // The bookmark commands of the job tree's menus act on the bookmark they are given, or else the
            // selected one.
            AddBookmarkCommand(CommandLibrary.EditNote, b => true, b => new NoteWindow(this, b, true, false).ShowDialog());
            AddBookmarkCommand(CommandLibrary.EditPrivateNote, b => true, b => new NoteWindow(this, b, true, true).ShowDialog());
            AddBookmarkCommand(CommandLibrary.EditImage, b => !b.IsVideoBookmark && File.Exists(b.ImageFilePath), EditImage);
            AddBookmarkCommand(CommandLibrary.RepairVideo, b => b.IsVideoBookmark && File.Exists(b.VideoFilePath), RepairVideo);
            AddBookmarkCommand(CommandLibrary.YoutubeUpload, b => b.IsVideoBookmark && !b.IsAudioImage && string.IsNullOrEmpty(b.UploadPath), b =>
            {
                AppLauncher.Instance.QueueYouTubeUpload(b.VideoFilePath, Job.UniqueId.ToString(), b.UniqueId.ToString());
                new YouTubeWindow(this, b).Show();
            });
        }

        private void AddBookmarkCommand(RoutedUICommand command, Func<Bookmark, bool> canExecute, Action<Bookmark> execute)
        {
            Func<object, Bookmark> target = parameter => parameter as Bookmark ?? JobDataViewer.SelectedItem as Bookmark;
            CommandBindings.Add(new CommandBinding(command,
                (s, e) => { e.Handled = true; execute(target(e.Parameter)); },
                (s, e) => { e.Handled = true; var b = target(e.Parameter); e.CanExecute = b != null && Job.HasWriteAccess && canExecute(b); }));
        }

        /// <summary>The edited picture is kept beside the original, which the bookmark then names.</summary>
        private void EditImage(Bookmark bookmark)
        {
            var editor = new ImageEditor(this, bookmark.ImageFilePath);
            if (editor.ShowDialog() == true)
            {
                string name = Utilities.GetNextFileName(bookmark.Segment.Path, "image", ".jpg");
                File.Copy(editor.ImagePath, Path.Combine(bookmark.Segment.Path, name));
                bookmark.RelativeImageFilePath = name;
            }
        }

        /// <summary>The video is written anew in the codec chosen in VideoRepair; the bookmark then names the new file.</summary>
        private void RepairVideo(Bookmark bookmark)
        {
            string name = Utilities.GetNextFileName(bookmark.Segment.Path, "video", Path.GetExtension(bookmark.VideoFilePath));
            string output = Path.Combine(bookmark.Segment.Path, name);
            var dialog = new VideoRepair { Owner = this };
            dialog.SetVideoFile(bookmark.VideoFilePath, bookmark.MetaData, output);
            dialog.ShowDialog();
            if (!dialog.Proceed)
            {
                return;
            }
            try
            {
                // A failed run throws; a cancelled one returns non-zero.
                using (var transcoder = new Transcoder())
                {
                    if (transcoder.Transcode(bookmark.VideoFilePath, output, dialog.FormatType) == 0 && File.Exists(output))
                    {
                        bookmark.RelativeVideoFilePath = name;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ex, "RepairVideo", "Video repair failed", ex.Message);
            }
            Alert.ShowMessage(this, "Error", LocaleSelector.GetValue("RepairVideoFailed"));
        }

        public Job Job { get; private set; }

        public SubMenus CurrentChildMenu { get; private set; }

        /// <summary>The devices this window captures from; AppLauncher.CheckOpenControls keeps each on one window.</summary>
        public VideoCaptureDevice CurrentCapture { get; set; }

        public AudioInputDevice CurrentAudio { get; set; }

        /// <summary>The audio note dialog while it is open, else null.</summary>
        public AudioImage AudioImage { get; private set; }

        public void SetChildMenu(SubMenus menu)
        {
            CurrentChildMenu = menu;
            ChildMenu.Content = _editDetails;
        }

        /// <summary>Squid button Play: the live picture fills the main area.</summary>
        public void SetLive()
        {
            _editDetails.SetLiveMain();
        }

        /// <summary>Squid button Browse: a new session (report) starts in the job.</summary>
        public void SetNewReport()
        {
            JobDataViewer.AddSession();
        }

        /// <summary>
        /// Records a spoken note for a picture: the AudioImage dialog records it, then the picture and the
        /// sound file become one bookmark of the current session.
        /// </summary>
        public void CreateAudioNote(string imagePath, string audioPath, BookmarkSource source)
        {
            Segment segment = JobDataViewer.CurrentSegment;
            if (segment == null)
            {
                return;
            }

            AudioImage = new AudioImage(this, imagePath, audioPath) { WindowStartupLocation = WindowStartupLocation.CenterOwner };
            try
            {
                AudioImage.ShowDialog();
                string recorded = AudioImage.OutputFile;
                if (string.IsNullOrEmpty(recorded) || !File.Exists(recorded))
                {
                    return;
                }

                string audioName = Path.GetFileName(recorded);
                if (!string.Equals(Path.GetDirectoryName(Path.GetFullPath(recorded)), Path.GetFullPath(segment.Path), StringComparison.OrdinalIgnoreCase))
                {
                    audioName = Utilities.GetNextFileName(segment.Path, "audio", Path.GetExtension(recorded));
                    File.Move(recorded, Path.Combine(segment.Path, audioName));
                }

                Bookmark bookmark = segment.AddNewImageBookmark(Path.GetFileName(imagePath), string.Empty, 0, 0, source, DateTime.Now);
                bookmark.RelativeAudioFilePath = audioName;
                JobDataViewer.ExpandNode(segment);
                JobDataViewer.BringIntoView(bookmark);
            }
            finally
            {
                AudioImage = null;
            }
        }

        public bool IsRecording()
        {
            if (!Dispatcher.CheckAccess())
            {
                return (bool)Dispatcher.Invoke(new Func<bool>(IsRecording));
            }
            return _editDetails.HQLive.IsRecording() || (AudioImage != null && AudioImage.IsRecording);
        }

        public void StopRecording()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(StopRecording));
                return;
            }
            _editDetails.HQLive.StopRecordingUserVideo();
            _editDetails.HQLive.StopRecordingAutologVideo();
            if (AudioImage != null)
            {
                AudioImage.StopRecording();
            }
        }

        public void SelectControlSquid()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(SelectControlSquid));
                return;
            }
            HardwareSelector.SetControlSquid();
        }

        public void SelectControlNone()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(SelectControlNone));
                return;
            }
            HardwareSelector.SetControlNone();
        }

        /// <summary>Another window wants this window's devices: they are given up only while nothing records.</summary>
        public bool CheckControlChange()
        {
            return !IsRecording();
        }

        /// <summary>As CheckControlChange, but the user is asked first.</summary>
        public bool PromptControlChange()
        {
            if (!Dispatcher.CheckAccess())
            {
                return (bool)Dispatcher.Invoke(new Func<bool>(PromptControlChange));
            }
            if (IsRecording())
            {
                return false;
            }
            return Alert.ShowMessage(this, "DeviceInUse", LocaleSelector.GetValue("ReleaseDeviceQuestion"), new[] { "Yes", "No" }) == 0;
        }

        public double WindowLeft()
        {
            if (!Dispatcher.CheckAccess())
            {
                return (double)Dispatcher.Invoke(new Func<double>(WindowLeft));
            }
            return Left;
        }

        public double WindowTop()
        {
            if (!Dispatcher.CheckAccess())
            {
                return (double)Dispatcher.Invoke(new Func<double>(WindowTop));
            }
            return Top;
        }

        /// <summary>Saves the job and keeps its customer and inspector in the contact list.</summary>
        public void SaveWindow()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(SaveWindow));
                return;
            }
            if (Job == null || !Job.HasWriteAccess)
            {
                return;
            }
            Job.Save();
            JobToolbar.AddContact(Job);
        }

        /// <summary>Closes the window; false when the user or a child (a running burn) keeps it open.</summary>
        public bool CloseJobWindow()
        {
            if (!Dispatcher.CheckAccess())
            {
                return (bool)Dispatcher.Invoke(new Func<bool>(CloseJobWindow));
            }
            if (!ConfirmClose())
            {
                return false;
            }
            Close();
            return _closeConfirmed;
        }

        /// <summary>
        /// Asks the children (JobClosing) and, for a changed job, the user whether to save. Runs once per
        /// close: CloseJobWindow asks before Close, and OnClosing then lets it pass; a Closing handler
        /// (a running burn) that keeps the window open makes it ask again next time.
        /// </summary>
        private bool ConfirmClose()
        {
            if (_closeConfirmed)
            {
                return true;
            }
            var args = new CancelEventArgs();
            JobClosing?.Invoke(this, args);
            if (args.Cancel)
            {
                return false;
            }

            if (Job != null && Job.HasChanged && Job.HasWriteAccess)
            {
                int answer = Alert.ShowMessage(this, "Save", LocaleSelector.GetValue("Save_Now"), new[] { "Yes", "No", "Cancel" });
                if (answer == 0)
                {
                    SaveWindow();
                }
                else if (answer == 1)
                {
                    Job.PurgeUnsavedData();
                }
                else
                {
                    return false;
                }
            }
            _closeConfirmed = true;
            return true;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!ConfirmClose())
            {
                e.Cancel = true;
                return;
            }
            base.OnClosing(e);
            _closeConfirmed = !e.Cancel;
        }

        /// <summary>
        /// The job is closed and this window's dispatcher shut down, which ends Dispatcher.Run in
        /// AppLauncher.LaunchJobWindow; that then removes the window from the list.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            try
            {
                JobClosed?.Invoke(this, EventArgs.Empty);
                HardwareSelector.Dispose();
                JobDataViewer.Dispose();
                if (Job != null)
                {
                    Job.Close();
                }
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ex, "OnClosed", "Error closing job window", ex.Message);
            }
            base.OnClosed(e);
            Dispatcher.BeginInvokeShutdown(System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// An error on this window's thread (a failed DVD or clip) is reported by the application with
        /// the job's folder, and the window stays open.
        /// </summary>
        private void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            _logger.CreateLogEntry(e.Exception, "Dispatcher_UnhandledException", "Job window error", e.Exception.Message);
            Application.Current.Dispatcher.BeginInvoke(new Action<Exception, string>(((App)Application.Current).WindowReportException),
                                                       e.Exception, Job.AbsoluteFolderPath);
        }

        /// <summary>
        /// The job tree's video keys (play/pause, snapshot, frame step) go to the video of the selected
        /// bookmark while it is shown.
        /// </summary>
        private void JobDataViewer_BookmarkCommandRequested(object sender, RoutedEventArgs e)
        {
            var args = e as DataViewerCommandEventArgs;
            VideoEditorControl video = _editDetails.VideoControl;
            if (args == null || video == null || _editDetails.CurrentControl != video)
            {
                return;
            }
            switch (args.Request)
            {
                case JobDataViewer.CommandRequest.ToggleVideo:
                    video.ToggleVideoPlayback();
                    break;
                case JobDataViewer.CommandRequest.CaptureImage:
                    video.GetSnapshot();
                    break;
                case JobDataViewer.CommandRequest.StepForward:
                    CommandLibrary.StepForward.Execute(null, video);
                    break;
                case JobDataViewer.CommandRequest.StepBack:
                    CommandLibrary.StepBack.Execute(null, video);
                    break;
            }
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            SetChildMenu(SubMenus.EditDetails);
        }

        /// <summary>
        /// DVD report: the maker first collects the job's selected sessions and bookmarks (ProcessJob);
        /// BurnCdDetails then transcodes them (ProcessJobTitles, FinalizeJob) and burns the image or saves
        /// it to a folder.
        /// </summary>
        private void BtnBurn_Click(object sender, RoutedEventArgs e)
        {
            SaveWindow();
            var maker = new DvdReportMaker(Job, Path.Combine(AppLauncher.Instance.ConnectLinkPath, "VideoTools"),
                                           Utilities.GetAppTempDirectoryPath(), CultureInfo.CurrentCulture);
            maker.DvdBuilder.DvdTvFormat = Utilities.SystemData.Preferences.DvdTvFormat;
            DvdReportMaker.DvdReportComplete processed = null;
            processed = (s, args) =>
            {
                maker.OnDvdReportComplete -= processed;
                BtnBurn.IsEnabled = true;
                if (args.Error != null)
                {
                    _logger.CreateLogEntry(args.Error, "BtnBurn_Click", "DVD report error", args.Error.Message);
                    Alert.ShowMessage(this, "Error", LocaleSelector.GetValue("DVDReportError"));
                    return;
                }
                if (args.Status == DvdReportMaker.DvdReportProgressStatus.JobProcessed)
                {
                    new BurnCdDetails(this, maker).ShowDialog();
                }
            };
            maker.OnDvdReportComplete += processed;
            BtnBurn.IsEnabled = false;
            maker.ProcessJob();
        }
    }
}

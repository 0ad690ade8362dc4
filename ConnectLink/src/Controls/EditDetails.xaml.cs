/*
 * Hosts the job window's edit pane. It puts one editor at a time into its content area (video,
 * image, map, job/segment data, or the live camera view), chosen by what the job data viewer or
 * the hardware selector reports. Selection events funnel through SetCurrentItem, which picks a
 * Setup method; each Setup method clears the DataContext of editors that are not shown before it
 * displays its own. A captured frame becomes an image bookmark at once. Clips and recorded-audio
 * mixes run on a background Transcoder behind a modal progress popup, and their completion
 * handlers add the new video bookmark to the segment. Audio mixing is a small state machine held
 * in _audioMixStep, and the job window may not close while a transcoder exists.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using TaldaVo.Sound;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Video;
using TaldaVo.ConnectLink.Common.Data;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Gui;
using TaldaVo.ConnectLink.Gui.Controls;
using TaldaVo.ConnectLink.Gui.Windows;
using TaldaVo.ConnectLink.Gui.ControlArgs;
using TaldaVo.ConnectLink.MediaPlayer;

namespace ConnectLink.Controls
{
	/// <summary>
	/// Interaction logic for EditDetails.xaml
	/// </summary>
    public partial class EditDetails : UserControl
    {
        /// <summary>
        /// Live camera view. It is shown either in this control's content area (ForceLiveMain) or
        /// in the hardware selector's camera area (ForceLiveSub).
        /// </summary>
        public HQLiveDetails HQLive;
        public ImageEditorControl ImageControl;
        public VideoEditorControl VideoControl;
        public MapDataEditorControl MapDataControl;
        public JobPageEditor JobDataControl;

        /// <summary>
        /// The editor now in the content area. It is assigned only through SetCurrentControl, and
        /// other methods test its type to know which view is active.
        /// </summary>
        private Control _currentControl;

        /// <summary>
        /// Clip bounds in seconds, set when a clip is requested. The start is added to the parent
        /// bookmark's timestamp when the clip bookmark is built.
        /// </summary>
        private double _clipStartTimeInSeconds;
        private double _clipEndTimeInSeconds;
        /// <summary>
        /// Modal popup shared by the clip and audio-mix operations. It is null whenever no
        /// operation is showing progress, and the progress handlers check for that.
        /// </summary>
        private ProgressPopup _progressPopup;
        private string _relativeClipPath;
        /// <summary>
        /// Non-null while a clip or audio mix is running, and JobClosing refuses to close the job
        /// in that state. The completion and cancel paths unhook it, dispose it and set it back to
        /// null.
        /// </summary>
        private Transcoder _transcoder;
        private string _videoClipPath;
        /// <summary>
        /// Set when the first video bookmark is bound during load. The video control's Loaded
        /// handler then selects the first item once and clears the flag.
        /// </summary>
        private bool _waitingForVideoControl;
        private JobDataViewer _jobDataViewer;
        private HardwareSelector _hardwareSelector;

        /// <summary>
        /// The last bookmark that SetCurrentItem received.
        /// </summary>
        private Bookmark _currentlySelectedBookmark;
        /// <summary>
        /// Frame range of the requested clip, used to copy only the matching frames into the clip's
        /// data file.
        /// </summary>
        private int _clipStartFrameNumber;
        private int _clipEndFrameNumber;

        /// <summary>
        /// Current step of the audio mix. NotMixing tells transcoder_OnTranscodeAsyncComplete that
        /// a finished transcode belongs to a clip, not to a mix.
        /// </summary>
        private AudioMixStep _audioMixStep;
        /// <summary>
        /// Temporary WAV of the video's original audio, written to the app temp directory during
        /// the extraction step.
        /// </summary>
        private string _tempExtractedAudio;
        /// <summary>
        /// WAV that is inserted into the new video: either the merged mix, or the recording itself
        /// when the source has no audio.
        /// </summary>
        private string _tempMergedAudio;
        /// <summary>
        /// Temporary video with the replaced audio stream, moved into the segment folder on
        /// success.
        /// </summary>
        private string _tempNewVideo;
        /// <summary>
        /// Arguments of the recording that started the mix: file path, start offset and replace
        /// flag, read during the merge step.
        /// </summary>
        private AudioRecordEventArgs _audioMixArguments;
        /// <summary>
        /// Exists only while the WAV merge runs. Cancel sets its Cancel flag, and its completion
        /// handler clears it.
        /// </summary>
        private WAVAsyncReporter _wavReporter;

        private ConnectLink.Windows.JobWindow _jobWindow;
        /// <summary>
        /// Segment captured when the clip is requested, so the finished clip goes to that segment
        /// even if the selection changes meanwhile.
        /// </summary>
        private Segment _clipSegment;

        public enum EditTabName
        {
            IssueCodes
        };

        /// <summary>
        /// Mix steps run in declaration order. ExtractAudioFromVideo is skipped when the source
        /// video has no audio stream, and the mix then starts at MergeAudio.
        /// </summary>
        private enum AudioMixStep
        {
            NotMixing,
            ExtractAudioFromVideo,
            MergeAudio,
            RecombineAudioVideo
        };

        /// <summary>
        /// Used to re-post ProcessNextAudioMergeTask onto the UI thread with its return code.
        /// </summary>
        public delegate void ProcessNextAudioMergeTaskDelegate(int previousTaskReturnCode);

        /// <summary>
        /// Subscribes to the window's job close events and to the viewer and hardware selector
        /// events. CleanupControls and JobClosed remove every one of these subscriptions when the
        /// job closes.
        /// </summary>
        public EditDetails(ConnectLink.Windows.JobWindow window)
        {
            _jobWindow = window;
            window.JobClosing += new CancelEventHandler(JobClosing);
            window.JobClosed += new EventHandler(JobClosed);

            InitializeComponent();

            // Each editor is created once and reused. Switching views only changes which one sits
            // in the content area and which one has a DataContext.
            JobDataControl = new JobPageEditor();

            ImageControl = new ImageEditorControl();

            MapDataControl = new MapDataEditorControl();

            VideoControl = new VideoEditorControl();
            VideoControl.ImageCaptured += new RoutedEventHandler(videoControl_ImageCaptured);
            VideoControl.VideoClipRequested += new RoutedEventHandler(videoControl_VideoClipRequested);
            VideoControl.Loaded += new RoutedEventHandler(videoControl_Loaded);
            VideoControl.AudioRecorded += new RoutedEventHandler(m_videoControl_AudioRecorded);

            HQLive = new HQLiveDetails(window);
            HQLive.Click += new EventHandler<EventArgs>(HQLive_click);

            // The camera and audio combo boxes share one handler, so a change in either can bring
            // up the live sub view.
            _hardwareSelector = window.HardwareSelector;
            _hardwareSelector.CameraClicked += new RoutedEventHandler(m__hardwareSelector_CameraClicked);
            _hardwareSelector.cbCameras.SelectionChanged += new SelectionChangedEventHandler(cbCameras_SelectionChanged);
            _hardwareSelector.cbAudio.SelectionChanged += new SelectionChangedEventHandler(cbCameras_SelectionChanged);

            // The viewer's three events are the main way selection reaches this control.
            _jobDataViewer = window.JobDataViewer;
            _jobDataViewer.SelectedItemChanged += new RoutedEventHandler(m__jobDataViewer_SelectedItemChanged);
            _jobDataViewer.SelectedDataChanged += new RoutedEventHandler(_jobDataViewer_SelectedDataChanged);
            _jobDataViewer.BookmarkDoubleClicked += new RoutedEventHandler(m__jobDataViewer_BookmarkDoubleClicked);
        }

        public Control CurrentControl
        {
            get
            {
                return _currentControl;
            }
        }

        /// <summary>
        /// Pauses only when the video editor is the current view, so playback in the video control
        /// is left alone while another editor is shown.
        /// </summary>
        public void PauseVideo()
        {
            if (VideoControl == null)
            {
                return;
            }

            if (_currentControl is VideoEditorControl)
            {
                VideoControl.Pause();
            }
        }

        /// <summary>
        /// Chooses the editor for the item: a bookmark goes by its kind (video, map, otherwise
        /// image), a Segment goes to the data editor, and anything else, including null, shows the
        /// whole job. It returns without change when there is no window or no job.
        /// </summary>
        public void SetCurrentItem(object dataItem)
        {
            if(_jobWindow == null)
            {
                return;
            }

            // Any exception thrown while switching editors is caught and dropped here, so callers
            // never see it.
            try
            {
                Job currentJob = _jobWindow.Job;

                if(currentJob == null)
                {
                    return;
                }

                // Video is tested before map, so a bookmark flagged as both opens in the video
                // editor.
                if (dataItem is Bookmark)
                {
                    Bookmark b = (Bookmark)dataItem;
                    _currentlySelectedBookmark = b;

                    if (b.IsVideoBookmark)
                    {
                        SetupVideoControl(_currentlySelectedBookmark);
                    }
                    else if (b.IsMapBookmark)
                    {
                        SetupMapControl(_currentlySelectedBookmark);
                    }
                    else
                    {
                        SetupImageControl(_currentlySelectedBookmark);
                    }
                }
                else if (dataItem is Segment)
                {
                    SetupSegmentDataControl((Segment)dataItem);
                }
                else
                {
                    SetupJobDataControl(currentJob);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs SetLiveSub first, so a live view filling the pane moves back to the camera area; a
        /// non-null bookmark then takes the content area.
        /// </summary>
        private void m__jobDataViewer_SelectedItemChanged(object sender, RoutedEventArgs e)
        {
            // segment, bookmark || job
            SetLiveSub();

            BookmarkChangedEventArgs chargs = e as BookmarkChangedEventArgs;

            if (chargs.Bookmark != null)
            {
                SetCurrentItem(chargs.Bookmark);
            }
        }

        /// <summary>
        /// Segment selections follow the same path as bookmarks, but the segment is passed on even
        /// when it is null, and SetCurrentItem then shows the job.
        /// </summary>
        void _jobDataViewer_SelectedDataChanged(object sender, RoutedEventArgs e)
        {
            //segments only
            SetLiveSub();
            SegmentChangedEventArgs schargs = e as SegmentChangedEventArgs;
            SetCurrentItem(schargs.Segment);
            return;
        }

        /// <summary>
        /// A click on the live view is handled as a camera click. A synthetic left-button-up event
        /// argument is built because the camera handler takes RoutedEventArgs.
        /// </summary>
        private void HQLive_click(object sender, EventArgs e)
        {
            m__hardwareSelector_CameraClicked(
                sender,
                new RoutedEventArgs(UIElement.MouseLeftButtonUpEvent));
        }

        private void m__hardwareSelector_CameraClicked(object sender, RoutedEventArgs e)
        {
            SetLiveMain();
        }

        /// <summary>
        /// Shows the live view in the camera area only when it is not loaded anywhere and a real
        /// camera is chosen (not the videoNone entry).
        /// </summary>
        private void cbCameras_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!HQLive.IsLoaded &&
                _hardwareSelector.cbCameras.SelectedItem != null &&
                _hardwareSelector.cbCameras.SelectedItem != _hardwareSelector.videoNone)
            {
                ForceLiveSub();
            }
        }

        /// <summary>
        /// Opens the edit submenu first if another one is active, then moves the live view into the
        /// main pane.
        /// </summary>
        public void SetLiveMain()
        {
            if (_jobWindow.CurrentChildMenu != ConnectLink.Windows.JobWindow.SubMenus.EditDetails)
            {
                _jobWindow.SetChildMenu(ConnectLink.Windows.JobWindow.SubMenus.EditDetails);
            }

            ForceLiveMain();
        }

        /// <summary>
        /// Unbinds the image, video and map editors so none keeps its bookmark while hidden, then
        /// shows the live view and clears the viewer's selection.
        /// </summary>
        public void ForceLiveMain()
        {
            ImageControl.DataContext = null;
            VideoControl.DataContext = null;
            MapDataControl.DataContext = null;

            SetCurrentControl(HQLive);
            
            _jobWindow.JobDataViewer.ClearSelected();
        }

        /// <summary>
        /// Does nothing more when the live view already sits in the camera area or has no camera
        /// content; otherwise it forces the sub layout.
        /// </summary>
        public void SetLiveSub()
        {
            _hardwareSelector.SetBorderGray();

            if ((_hardwareSelector.CameraContent as HQLiveDetails) != null)
                return;

            if (this.HQLive.CurrentCamera.Content == null)
                return;

            ForceLiveSub();
        }

        /// <summary>
        /// Places the live view in the camera area, then fills the main pane with the viewer's
        /// selected item, and gives focus back to the viewer.
        /// </summary>
        public void ForceLiveSub()
        {
            _hardwareSelector.SetBorderGray();
            _hardwareSelector.CameraContent = HQLive;

            SetCurrentItem(_jobDataViewer.SelectedItem);

            // The live expander is opened only when the window's bookmark expander is open.
            if (_jobWindow.JobBookmarkExpander.IsExpanded)
            {
                _hardwareSelector.HQLiveExpander.IsExpanded = true;
            }
            _hardwareSelector.SetBorderGray();
            _jobDataViewer.Focus();
        }

        /// <summary>
        /// A double-click switches to the edit submenu and then shows the bookmark through
        /// SetLiveSub, which also moves the live view out of the main pane.
        /// </summary>
        private void m__jobDataViewer_BookmarkDoubleClicked(object sender, RoutedEventArgs e)
        {
            //Switch to Edit Tab
            if (this._jobWindow != null)
            {
                _jobWindow.SetChildMenu(ConnectLink.Windows.JobWindow.SubMenus.EditDetails);
            }

            //Set Camera to current camera
            SetLiveSub();
        }

        /// <summary>
        /// Saves a captured video frame as a JPEG in the parent segment's folder and adds an image
        /// bookmark for it, timestamped at the frame's moment in the video. A read-only job only
        /// gets a message.
        /// </summary>
        void videoControl_ImageCaptured(object sender, RoutedEventArgs e)
        {
            //check to see if the job is a .cljz compressed file (read-only), if so return;
            if (!this._jobWindow.Job.HasWriteAccess)
            {
                Alert.ShowMessage(this._jobWindow, LocaleSelector.GetValue("ReadOnlyJob"), LocaleSelector.GetValue("ReadOnlyMessage"));
                return;
            }

            VideoImageCaptureEventArgs simagecargs = e as VideoImageCaptureEventArgs;

            if (simagecargs != null && simagecargs.ImageInfo.Image != null)
            {
                double timeOffsetFromTimestampInSeconds = 0;
                Bookmark videoBookmark = simagecargs.VideoBookmark;
                Segment parentSegment = simagecargs.VideoBookmark.Segment;

                string segmentPath = parentSegment.Path;
                // Utilities.GetNextFileName picks a new "image" file name with a .jpg extension in
                // the segment folder.
                string filename = Utilities.GetNextFileName(segmentPath, "image", ".jpg");

                string fullpath = Path.Combine(segmentPath, filename);

                simagecargs.ImageInfo.Image.Save(fullpath, ImageFormat.Jpeg);

                //Calc offset
                double? framesPerSecond = ((VideoFileInfo)videoBookmark.MediaFileInfo).VideoStreams[0].VideoInfo.FramesPerSecond;
                if (framesPerSecond.HasValue &&
                    Math.Abs(framesPerSecond.Value) > 0.0)
                {
                    // Example: frame 75 at 25 frames per second gives an offset of 3 seconds after
                    // the video bookmark's timestamp.
                    timeOffsetFromTimestampInSeconds = (double)simagecargs.ImageInfo.FrameNumber / framesPerSecond.Value;
                }

                DateTime videoTimestamp = videoBookmark.TimeStamp;
                DateTime timespan = videoTimestamp.AddSeconds(timeOffsetFromTimestampInSeconds);

                // The new bookmark keeps the frame number, relative video path, the count taken
                // from the event arguments and the video's source, so the image can be traced back
                // to its frame.
                Bookmark imageBookmark = parentSegment.AddNewImageBookmark(
                    filename,
                    simagecargs.ImageInfo.RelativeVideoFilePath,
                    (int)simagecargs.ImageInfo.FrameNumber,
                    simagecargs.Count,
                    videoBookmark.Source,
                    timespan);

                ConnectLink.Windows.ImagePreview i = new ConnectLink.Windows.ImagePreview();
                i.Owner = this._jobWindow;
                i.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                // The preview dialog is modal and shows the saved image with the current time.
                i.SetData(imageBookmark.ImageFilePath, DateTime.Now);
                i.ShowDialog();
            }
        }

        /// <summary>
        /// Finishes the deferred first-item selection that the load handler sets up when it binds
        /// the first video bookmark.
        /// </summary>
        void videoControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_waitingForVideoControl)
            {
                DisplayFirstItem();
                _waitingForVideoControl = false;
            }
        }

        /// <summary>
        /// Starts an async transcode that cuts the requested range out of the bound video
        /// bookmark's file into a new "clip" file in its segment folder. The rest of the work
        /// happens in transcoder_OnTranscodeAsyncComplete.
        /// </summary>
        void videoControl_VideoClipRequested(object sender, RoutedEventArgs e)
        {
            //check to see if the job is a .cljz compressed file (read-only), if so return;
            if (!this._jobWindow.Job.HasWriteAccess)
            {
                Alert.ShowMessage(this._jobWindow, LocaleSelector.GetValue("ReadOnlyJob"), LocaleSelector.GetValue("ReadOnlyMessage"));
                return;
            }

            VideoClipEventArgs simagecargs = e as VideoClipEventArgs;

            try
            {
                if (simagecargs != null)
                {
                    Bookmark parentBookmark = VideoControl.DataContext as Bookmark;

                    // Media times are divided by 10,000,000 to fill the seconds fields; for
                    // example 25,000,000 becomes 2.5 and 55,000,000 becomes 5.5, giving a 3-second
                    // clip length.
                    this._clipStartTimeInSeconds = simagecargs.StartTimeInMediaTime / 10000000.0;
                    this._clipEndTimeInSeconds = simagecargs.EndTimeInMediaTime / 10000000.0;

                    // The clip path, relative path and segment are set only when a video bookmark
                    // is bound.
                    if (parentBookmark != null)
                    {
                        // The completion handler reads this segment to store the clip, so it must
                        // be captured before the transcode starts.
                        _clipSegment = parentBookmark.Segment;
                        string segmentPath = parentBookmark.Segment.Path;

                        string extension = Path.GetExtension(simagecargs.VideoFilePath);
                        // The clip keeps the source file's extension and gets the next free "clip"
                        // name in the segment folder.
                        string filename = Utilities.GetNextFileName(segmentPath, "clip", extension);

                        this._videoClipPath = Path.Combine(segmentPath, filename);
                        this._relativeClipPath = filename;
                    }

                    this._clipStartFrameNumber = (int)simagecargs.StartFrameNumber;
                    this._clipEndFrameNumber = (int)simagecargs.EndFrameNumber;

                    // A new transcoder is built for each request. Its handlers are shared with
                    // audio mixing, and _audioMixStep (NotMixing here) tells the two apart.
                    this._transcoder = new Transcoder();
                    this._transcoder.OnTranscoderProgress += new Transcoder.TranscoderProgressEvent(transcoder_OnTranscoderProgress);
                    this._transcoder.OnTranscodeAsyncComplete += new Transcoder.TranscodeCompleteEvent(transcoder_OnTranscodeAsyncComplete);

                    this._progressPopup = new ProgressPopup(Window.GetWindow(this));
                    this._progressPopup.ShowCancelButton = true;
                    this._progressPopup.CancelButtonClicked += new EventHandler(_progressPopup_CancelButtonClicked);

                    this._progressPopup.SetText(LocaleSelector.GetValue("CreatingVideoClip"));

                    //Trancoder is async, should not hang the program
                    this._transcoder.ClipVideoAsync(
                    simagecargs.VideoFilePath,
                    this._videoClipPath,
                    this._clipStartTimeInSeconds,
                    this._clipEndTimeInSeconds - this._clipStartTimeInSeconds,
                    simagecargs.MuteAudio ? Transcoder.TranscodeAudioMode.RemoveAudio : Transcoder.TranscodeAudioMode.CopyAudio);

                    // ShowDialog blocks this handler until the popup is closed, either by the
                    // completion handler or by Cancel.
                    this._progressPopup.ShowDialog();
                }
            }
            catch (Exception exp)
            {
                // The failure is logged and then rethrown wrapped, with the original exception as
                // the inner one.
                new ClassLogger(LoggingLibrary.Video_Processing, "EditDetails").CreateLogEntry(ErrorSeverity.Extended, System.Reflection.MethodInfo.GetCurrentMethod().Name, "Exception occurred in videoControl_VideoClipRequested", "Video Processing Error");
                throw new Exception("EditDetails - Exception occurred in videoControl_VideoClipRequested", exp);
            }
        }

        /// <summary>
        /// Aborts whichever operation owns the popup, whether it is a clip, a transcoder mix step
        /// or the WAV merge.
        /// </summary>
        void _progressPopup_CancelButtonClicked(object sender, EventArgs args)
        {
            // Resetting the step first means that a late ProcessNextAudioMergeTask call, such as
            // the WAV merge reporting completion, falls through every branch and does nothing.
            _audioMixStep = AudioMixStep.NotMixing;

            if (this._progressPopup != null)
            {
                this._progressPopup.Close();
                this._progressPopup = null;
            }

            if (this._wavReporter != null)
            {
                this._wavReporter.Cancel = true;
            }
            
            if (this._transcoder != null)
            {
                this._transcoder.CancelAsync();

                // The handlers are unhooked before disposal so no further progress or completion
                // reaches this control for the cancelled transcode. Nulling the field lets the job
                // close again.
                this._transcoder.OnTranscoderProgress -= new Transcoder.TranscoderProgressEvent(transcoder_OnTranscoderProgress);
                this._transcoder.OnTranscodeAsyncComplete -= new Transcoder.TranscodeCompleteEvent(transcoder_OnTranscodeAsyncComplete);   

                this._transcoder.Dispose();
                this._transcoder = null;
            }
        }

        /// <summary>
        /// Starts the audio mix that puts a recording into the bound video and saves the result as
        /// a new video bookmark. It first checks whether the source video has an audio stream.
        /// </summary>
        void m_videoControl_AudioRecorded(object sender, RoutedEventArgs e)
        {
            AudioRecordEventArgs eAudio = e as AudioRecordEventArgs;

            if (eAudio != null)
            {
                _audioMixArguments = eAudio;

                Bookmark videoBookmark = VideoControl.DataContext as Bookmark;
                if (videoBookmark == null)
                {
                    return;
                }

                this._transcoder = new Transcoder();
                this._transcoder.OnTranscoderProgress += new Transcoder.TranscoderProgressEvent(transcoder_OnTranscoderProgress);
                this._transcoder.OnTranscodeAsyncComplete += new Transcoder.TranscodeCompleteEvent(transcoder_OnTranscodeAsyncComplete);
                this._progressPopup = new ProgressPopup(Window.GetWindow(this));
                this._progressPopup.ShowCancelButton = true;
                this._progressPopup.CancelButtonClicked += new EventHandler(_progressPopup_CancelButtonClicked);
                this._progressPopup.SetText("Accessing audio stream");

                bool hasAudio = false;
                // The stream list is read synchronously; a single audio stream of any kind is
                // enough to take the extract-and-merge path.
                Transcoder.MediaInfo info = _transcoder.GetMediaInfo(videoBookmark.VideoFilePath);

                foreach (Transcoder.StreamInfo si in info.Streams)
                {
                    if (si.StreamType == Transcoder.StreamType.Audio)
                    {
                        hasAudio = true;
                    }
                }

                if (hasAudio)
                {
                    // With audio, the original track is first extracted to a temporary WAV. Its
                    // completion comes back through transcoder_OnTranscodeAsyncComplete into
                    // ProcessNextAudioMergeTask.
                    _tempExtractedAudio = Path.Combine(Utilities.GetAppTempDirectoryPath(), Utilities.GetNextFileName(Utilities.GetAppTempDirectoryPath(), "audio", ".wav"));
                    _audioMixStep = AudioMixStep.ExtractAudioFromVideo;
                    this._transcoder.ExtractAudioAsync(videoBookmark.VideoFilePath, _tempExtractedAudio);
                }
                else
                {
                    // Without audio there is nothing to merge, so the recording itself becomes the
                    // audio to insert, and the recombine step starts at once.
                    _audioMixStep = AudioMixStep.MergeAudio;
                    _tempMergedAudio = _audioMixArguments.AudioFilePath;
                    ProcessNextAudioMergeTask(0);
                }

                // Modal until the last step or Cancel closes the popup.
                this._progressPopup.ShowDialog();
            }
        }

        /// <summary>
        /// UserControl Loaded Event Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void userControl_Loaded(object sender, RoutedEventArgs e)
        {
            // On load, the viewer's selection is shown unless the live view fills the pane. With
            // no usable selection, the first item is shown instead.
            if(this.DataContext != null)
            {
                if(_jobWindow.JobDataViewer.SelectedItem is Bookmark ||
                    _jobWindow.JobDataViewer.SelectedItem is Segment ||
                    _jobWindow.JobDataViewer.SelectedItem is Job)
                {
                    if(!(_currentControl is HQLiveDetails))
                    {
                        SetCurrentItem(_jobWindow.JobDataViewer.SelectedItem);
                    }
                }
                else
                {
                    if(_currentControl is HQLiveDetails)
                    {
                        return;
                    }

                    if (_jobWindow.Job != null && _jobWindow.Job.Segments.Count > 0)
                    {
                        // When the first bookmark of the current segment is a video, the video
                        // editor is bound now and the first-item selection waits for its Loaded
                        // event; otherwise it is selected at once.
                        if (_jobDataViewer.CurrentSegment.Bookmarks.Count > 0 &&
                            _jobDataViewer.CurrentSegment.Bookmarks[0].IsVideoBookmark)
                        {
                            //Display First Video When Video Control Loaded
                            _waitingForVideoControl = true;
                            SetupVideoControl(_jobDataViewer.CurrentSegment.Bookmarks[0]);
                        }
                        else
                        {
                            DisplayFirstItem();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A running transcoder (clip or mix) cancels the close and tells the user why, so the
        /// files being written are not abandoned mid-operation.
        /// </summary>
        private void JobClosing(object sender, CancelEventArgs e)
        {
            if(_transcoder == null)
            {
                return;
            }

            Alert.ShowMessage(null, LocaleSelector.GetValue("CreatingVideoClip"), LocaleSelector.GetValue("CreatingVideoClipMessage"));

            e.Cancel = true;
        }

        /// <summary>
        /// Releases the editors and every subscription the constructor made, then drops the window
        /// so this control holds no reference to it.
        /// </summary>
        private void JobClosed(object sender, EventArgs e)
        {
            CleanupControls();

            _jobWindow.JobClosing -= new CancelEventHandler(JobClosing);
            _jobWindow.JobClosed -= new EventHandler(JobClosed);
            _jobWindow = null;
        }

        /// <summary>
        /// Advances the audio mix one step after the previous async task finishes. Extract starts
        /// the WAV merge, merge starts the audio replacement, and recombine stores the result. A
        /// return code of 0 means success, -1 neither continues nor throws, and any other code
        /// throws.
        /// </summary>
        private void ProcessNextAudioMergeTask(int previousTaskReturnCode)
        {
            // Completions arrive on worker threads, and this method touches WPF controls and the
            // popup, so it re-posts itself to the UI thread through the Dispatcher.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new ProcessNextAudioMergeTaskDelegate(this.ProcessNextAudioMergeTask), previousTaskReturnCode);
                return;
            }

            if (_audioMixStep == AudioMixStep.ExtractAudioFromVideo)
            {
                if (previousTaskReturnCode == 0)
                {
                    // The extracted track starts at 0 and is added. The recording starts at its
                    // own millisecond offset and either is added or overwrites the original,
                    // depending on ReplaceAudio.
                    WAVFile.WAVFileToMerge[] toMerge = new WAVFile.WAVFileToMerge[2];
                    toMerge[0].Filename = _tempExtractedAudio;
                    toMerge[0].MergeMode = WAVFile.WAVMergeMode.Additive;
                    toMerge[0].StartDelayOffsetInMilliseconds = 0;
                    toMerge[1].Filename = _audioMixArguments.AudioFilePath;
                    toMerge[1].MergeMode = _audioMixArguments.ReplaceAudio ? WAVFile.WAVMergeMode.Overwrite : WAVFile.WAVMergeMode.Additive;
                    toMerge[1].StartDelayOffsetInMilliseconds = (int)_audioMixArguments.StartTimeInMilliseconds;

                    _tempMergedAudio = Path.Combine(Utilities.GetAppTempDirectoryPath(), Utilities.GetNextFileName(Utilities.GetAppTempDirectoryPath(), "mixaud", ".wav"));

                    _wavReporter = new WAVAsyncReporter();
                    _wavReporter.Cancel = false;
                    _wavReporter.OnComplete += new WAVAsyncReporter.WAVCompleteEvent(_wavReporter_OnComplete);
                    _wavReporter.OnProgress += new WAVAsyncReporter.WAVProgressEvent(_wavReporter_OnProgress);

                    // The merge runs asynchronously; the reporter's progress and completion events
                    // drive the popup and the next step.
                    WAVFile.MergeAudioFilesAsync(toMerge, _tempMergedAudio, System.IO.Path.GetTempPath(), _wavReporter);
                    _audioMixStep = AudioMixStep.MergeAudio;
                    _progressPopup.SetText("Merging audio streams");
                }
                else if (previousTaskReturnCode != -1)
                {
                    _audioMixStep = AudioMixStep.NotMixing;

                    throw new ApplicationException("EditDetails.transcoder_OnTranscodeAsyncComplete - Audio extraction transcode operation failed with return code " + previousTaskReturnCode + ".");
                }
            }
            else if (_audioMixStep == AudioMixStep.MergeAudio)
            {
                Bookmark videoBookmark = VideoControl.DataContext as Bookmark;
                _tempNewVideo = Path.Combine(Utilities.GetAppTempDirectoryPath(), Utilities.GetNextFileName(Utilities.GetAppTempDirectoryPath(), "user", ".avi"));

                _audioMixStep = AudioMixStep.RecombineAudioVideo;
                _progressPopup.SetText("Inserting new audio stream");

                this._transcoder.ReplaceAudioStreamAsync(videoBookmark.VideoFilePath, _tempMergedAudio, _tempNewVideo);
            }
            else if (_audioMixStep == AudioMixStep.RecombineAudioVideo)
            {
                this._transcoder.OnTranscoderProgress -= new Transcoder.TranscoderProgressEvent(transcoder_OnTranscoderProgress);
                this._transcoder.OnTranscodeAsyncComplete -= new Transcoder.TranscodeCompleteEvent(transcoder_OnTranscodeAsyncComplete);
                this._transcoder.Dispose();
                this._transcoder = null;

                if (_progressPopup != null)
                {
                    _progressPopup.Close();
                    _progressPopup = null;
                }

                _audioMixStep = AudioMixStep.NotMixing;

                if (previousTaskReturnCode == 0)
                {
                    Bookmark videoBookmark = VideoControl.DataContext as Bookmark;

                    float countPerCentimeter = 0.0f;
                    bool dataFileCreated = false;
                    string dataFilePath = string.Empty;

                    // The new file goes into the current segment folder, in the same subfolder as
                    // the source's relative path. For example, a relative path "sub\\a.avi" gives
                    // the folder "sub" under the segment path, and the bookmark path "sub\\" plus
                    // the new name.
                    string newVideoPath = _jobDataViewer.CurrentSegment.Path;
                    string relativeNewVideoPath = videoBookmark.RelativeVideoFilePath;
                    string relativeNewVideoFolder = Path.GetDirectoryName(relativeNewVideoPath);
                    if (!string.IsNullOrEmpty(relativeNewVideoFolder))
                    {
                        newVideoPath = Path.Combine(newVideoPath, relativeNewVideoFolder);
                    }
                    string newVideoExtension = Path.GetExtension(videoBookmark.VideoFilePath);
                    string prefix = Utilities.GetFileNamePrefix(relativeNewVideoPath);
                    string newVideoFilePath = Path.Combine(newVideoPath, Utilities.GetNextFileName(newVideoPath, prefix, newVideoExtension));
                    string newVideoRelativeFilePath = Path.GetFileName(newVideoFilePath);

                    // The temporary video is moved, not copied, into the job folder.
                    File.Move(_tempNewVideo, newVideoFilePath);

                    // Create data file if there was data in the video
                    if (this.VideoControl.DataFileLoaded == true)
                    {
                        ReadOnlyCollection<VideoFrame> frameData = this.VideoControl.GetFrameCountData(1, this.VideoControl.TotalFramesInVideo);
                        if (frameData != null && frameData.Count > 0)
                        {
                            string dataFileFolder = Path.GetDirectoryName(newVideoFilePath);
                            string fileName = Path.GetFileNameWithoutExtension(newVideoFilePath);
                            if (!string.IsNullOrEmpty(dataFileFolder))
                            {
                                dataFilePath = Path.Combine(dataFileFolder, fileName + ".xml");
                            }
                            createFramesDataFile(frameData, dataFilePath);
                            dataFileCreated = true;

                            // Save the calibration factor as meta data
                            countPerCentimeter = (float)frameData[0].CountInCentimeters;
                        }
                    }
                    // Add bookmark to Job
                    Bookmark bm = (Bookmark)this.VideoControl.DataContext;
                    if (bm == null)
                    {
                        return;
                    }

                    Bookmark newBookmark = new Bookmark();
                    newBookmark.Segment = this._jobDataViewer.CurrentSegment;

                    newBookmark.RelativeVideoFilePath = string.IsNullOrEmpty(relativeNewVideoFolder) ? newVideoRelativeFilePath : Path.Combine(relativeNewVideoFolder, newVideoRelativeFilePath);

                    if (dataFileCreated)
                        newBookmark.RelativeDataFilePath = string.IsNullOrEmpty(relativeNewVideoFolder) ? Path.GetFileName(dataFilePath) : Path.Combine(relativeNewVideoFolder, Path.GetFileName(dataFilePath));

                    // A Recorded source becomes VideoClip on the copy; any other source is kept.
                    newBookmark.Source = bm.Source == BookmarkSource.Recorded ? BookmarkSource.VideoClip : bm.Source;

                    //Set the relative original (or parent) video file path property to the current video before it's changed.
                    newBookmark.RelativeParentVideoFilePath = bm.RelativeVideoFilePath;

                    DateTime timestamp = bm.TimeStamp;
                    string imageName = Utilities.GetVideoImageFileName(newBookmark.RelativeVideoFilePath);
                    // A still image is made from the new video next to it in the segment folder
                    // and linked as the bookmark's image.
                    Utilities.CreateImageFromVideo(Path.Combine(this._jobDataViewer.CurrentSegment.Path, imageName), newBookmark.VideoFilePath);

                    newBookmark.RelativeImageFilePath = imageName;

                    VideoFileInfo info = null;
                    Utilities.GetVideoMediaInfo(newBookmark.VideoFilePath, ref info, newBookmark.MetaData);
                    newBookmark.MediaFileInfo = info;

                    // The segment builds the final bookmark from the parent's media info and type,
                    // and the viewer then selects it.
                    this._jobDataViewer.SelectItem(this._jobDataViewer.CurrentSegment.AddNewVideoClip(newBookmark, bm.MediaFileInfo, videoBookmark.Type, timestamp, countPerCentimeter));
                }
                else if (previousTaskReturnCode != -1)
                {
                    throw new ApplicationException("EditDetails.transcoder_OnTranscodeAsyncComplete - Audio merge transcode operation failed with return code " + previousTaskReturnCode);
                }
            }
        }

        /// <summary>
        /// During the WAV merge, progress is mapped into the middle third: 0 shows 33 and 100 shows
        /// 66 (100 / 3 is 33 in integer division).
        /// </summary>
        private void _wavReporter_OnProgress(object sender, int percentDone)
        {
            if (this._progressPopup != null)
            {
                this._progressPopup.SetPercentDone((percentDone / 3) + 33);
            }
        }

        /// <summary>
        /// Unhooks and drops the reporter before the next step, which then starts the audio
        /// replacement.
        /// </summary>
        private void _wavReporter_OnComplete(object sender)
        {
            this._wavReporter.OnComplete -= new WAVAsyncReporter.WAVCompleteEvent(_wavReporter_OnComplete);
            this._wavReporter.OnProgress -= new WAVAsyncReporter.WAVProgressEvent(_wavReporter_OnProgress);
            this._wavReporter = null;

            ProcessNextAudioMergeTask(0);
        }

        /// <summary>
        /// Shared completion for clips and mix steps. While a mix is active the result only drives
        /// ProcessNextAudioMergeTask; otherwise the clip is finished here.
        /// </summary>
        private void transcoder_OnTranscodeAsyncComplete(object sender, Transcoder.TranscodeResult result)
        {
            if (_audioMixStep != AudioMixStep.NotMixing)
            {
                ProcessNextAudioMergeTask(result.ReturnCode);
                return;
            }

            if (this._progressPopup != null)
            {
                this._progressPopup.Close();
                this._progressPopup = null;
            }

            if (this._transcoder != null)
            {
                this._transcoder.OnTranscoderProgress -= new Transcoder.TranscoderProgressEvent(transcoder_OnTranscoderProgress);
                this._transcoder.OnTranscodeAsyncComplete -= new Transcoder.TranscodeCompleteEvent(transcoder_OnTranscodeAsyncComplete);
            }

            // On success the clip's data file, thumbnail and bookmark are built from the fields
            // saved when the clip was requested.
            if (result.ReturnCode == 0)
            {
                float countPerCentimeter = 0.0f;
                bool dataFileCreated = false;
                string dataFilePath = string.Empty;

                // Create data file if there was data in the video
                if (this.VideoControl.DataFileLoaded == true)
                {
                    // Only the clip's own frame range is written, to an XML file named after the
                    // clip in the clip's folder.
                    ReadOnlyCollection<VideoFrame> frameData = this.VideoControl.GetFrameCountData(_clipStartFrameNumber, _clipEndFrameNumber);
                    if (frameData != null && frameData.Count > 0)
                    {
                        string clipPath = Path.GetDirectoryName(_videoClipPath);
                        string fileName = Path.GetFileNameWithoutExtension(_videoClipPath);
                        if (!string.IsNullOrEmpty(clipPath))
                        {
                            dataFilePath = Path.Combine(clipPath, fileName + ".xml");
                        }
                        createFramesDataFile(frameData, dataFilePath);
                        dataFileCreated = true;

                        // Save the calibration factor as meta data
                        countPerCentimeter = (float)frameData[0].CountInCentimeters;
                    }
                }

                Bookmark parentBookmark = VideoControl.DataContext as Bookmark;

                Bookmark clipBookmark = new Bookmark();
                clipBookmark.Segment = _clipSegment;
                clipBookmark.RelativeVideoFilePath = this._relativeClipPath;

                //Set the Distance Display Format to the Job's
                clipBookmark.DistanceDisplayPrecision = _clipSegment.Job.DistanceDisplayPrecision;
                clipBookmark.DistanceDisplayUnits = _clipSegment.Job.DistanceDisplayUnits;
                
                if (dataFileCreated)
                    clipBookmark.RelativeDataFilePath = Path.GetFileName(dataFilePath);

                clipBookmark.Source = BookmarkSource.VideoClip;
                
                //Set the relative original (or parent) video file path property to the current video before it's changed.
                clipBookmark.RelativeParentVideoFilePath = parentBookmark.RelativeVideoFilePath;

                // Example: a parent timestamp of 10:00:00 and a clip start of 2.5 seconds give
                // 10:00:02.5.
                DateTime timestamp = parentBookmark.TimeStamp.AddSeconds(this._clipStartTimeInSeconds);
                string imageName = Utilities.GetVideoImageFileName(this._relativeClipPath);
                Utilities.CreateImageFromVideo(Path.Combine(_clipSegment.Path, imageName), clipBookmark.VideoFilePath);

                clipBookmark.RelativeImageFilePath = imageName;

                VideoFileInfo info = null;
                Utilities.GetVideoMediaInfo(clipBookmark.VideoFilePath, ref info, clipBookmark.MetaData);
                clipBookmark.MediaFileInfo = info;

                this._jobDataViewer.SelectItem(this._clipSegment.AddNewVideoClip(clipBookmark, parentBookmark.MediaFileInfo, parentBookmark.Type, timestamp, countPerCentimeter));
            }
            else if (result.ReturnCode != -1)
            {
                // Codes other than 0 and -1 are thrown along with the transcoder's error.
                throw new System.ApplicationException("SegmentByFileType.transcoder_OnTranscodeAsyncComplete - Transcode operation failed with return code " + result.ReturnCode + ".", result.Error);
            }

            // Reached after a success or a -1 code. Clearing the field lets the job close again.
            if (this._transcoder != null)
            {
                this._transcoder.Dispose();
                this._transcoder = null;
            }
        }

        private void createFramesDataFile(ReadOnlyCollection<VideoFrame> frames, string dataFilePath)
        {
            VideoDataFile.CreateDataFile(frames, dataFilePath, true);
        }

        /// <summary>
        /// Scales transcoder progress by step: a clip uses the full range, extraction maps to 0–33,
        /// and recombining maps to 66–99 (for example, 60 gives 86). During the merge step the WAV
        /// reporter drives the popup instead.
        /// </summary>
        private void transcoder_OnTranscoderProgress(object sender, int percentDone)
        {
            if (this._progressPopup != null)
            {
                switch (_audioMixStep)
                {
                    case AudioMixStep.NotMixing:
                        {
                            this._progressPopup.SetPercentDone(percentDone);
                            break;
                        }
                    case AudioMixStep.ExtractAudioFromVideo:
                        {
                            this._progressPopup.SetPercentDone(percentDone / 3);
                            break;
                        }
                    case AudioMixStep.RecombineAudioVideo:
                        {
                            this._progressPopup.SetPercentDone(66 + (percentDone / 3));
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// The live view is taken out of the camera area before it becomes this control's content,
        /// because a WPF element can have only one parent. Its expander is collapsed and the border
        /// turns blue to mark the main layout.
        /// </summary>
        private void SetCurrentControl(Control control)
        {
            if (control is HQLiveDetails)
            {
                _hardwareSelector.HQLiveExpander.IsExpanded = false;
                _hardwareSelector.SetBorderBlue();
                _hardwareSelector.CameraContent = null;
            }

            _currentControl = control;
            content.Content = _currentControl;
        }

        /// <summary>
        /// Returns when this control is not hosted in a JobWindow. Otherwise it asks the viewer to
        /// select its first item when the job has at least one segment, and that selection then
        /// reaches the editors through the viewer's events.
        /// </summary>
        private void DisplayFirstItem()
        {
            ConnectLink.Windows.JobWindow jobWindow = Window.GetWindow(this) as ConnectLink.Windows.JobWindow;

            if (jobWindow == null)
            {
                return;
            }

            if (jobWindow.Job != null && jobWindow.Job.Segments.Count > 0)
            {
                _jobDataViewer.SelectFirstItem();
            }
        }

        /// <summary>
        /// Clears the content area, then disposes the image, map and video editors; the video
        /// editor's handlers are detached first. It also removes the live view, selector and viewer
        /// subscriptions. Each step is skipped when its field is already null.
        /// </summary>
        private void CleanupControls()
        {
            _currentControl = null;

            content.Content = null;

            if (ImageControl != null)
            {
                ImageControl.Dispose();
                ImageControl = null;
            }

            if (MapDataControl != null)
            {
                MapDataControl.Dispose();
                MapDataControl = null;
            }

            if (VideoControl != null)
            {
                VideoControl.DataContext = null;
                VideoControl.ImageCaptured -= new RoutedEventHandler(videoControl_ImageCaptured);
                VideoControl.VideoClipRequested -= new RoutedEventHandler(videoControl_VideoClipRequested);
                VideoControl.Loaded -= new RoutedEventHandler(videoControl_Loaded);
                VideoControl.AudioRecorded -= new RoutedEventHandler(m_videoControl_AudioRecorded);
                VideoControl.Dispose();
                VideoControl = null;
            }

            if (HQLive != null)
            {
                HQLive.Click -= new EventHandler<EventArgs>(HQLive_click);
                HQLive = null;
            }

            if (_hardwareSelector != null)
            {
                _hardwareSelector.CameraClicked -= new RoutedEventHandler(m__hardwareSelector_CameraClicked);
                _hardwareSelector.cbCameras.SelectionChanged -= new SelectionChangedEventHandler(cbCameras_SelectionChanged);
                _hardwareSelector.cbAudio.SelectionChanged -= new SelectionChangedEventHandler(cbCameras_SelectionChanged);
                _hardwareSelector = null;
            }

            if (_jobDataViewer != null)
            {
                _jobDataViewer.SelectedItemChanged -= new RoutedEventHandler(m__jobDataViewer_SelectedItemChanged);
                _jobDataViewer.BookmarkDoubleClicked -= new RoutedEventHandler(m__jobDataViewer_BookmarkDoubleClicked);
                _jobDataViewer.SelectedDataChanged -= new RoutedEventHandler(_jobDataViewer_SelectedDataChanged);
                _jobDataViewer = null;
            }
        }

        /// <summary>
        /// A null bookmark is ignored. The video editor is placed in the pane before it receives
        /// the bookmark.
        /// </summary>
        private void SetupVideoControl(Bookmark bookmark)
        {
            if (bookmark == null)
            {
                return;
            }

            ImageControl.DataContext = null;
            MapDataControl.DataContext = null;

            SetCurrentControl(VideoControl);
            VideoControl.DataContext = bookmark;
        }

        /// <summary>
        /// The video is paused and unbound before the image editor takes over, so hidden playback
        /// stops.
        /// </summary>
        private void SetupImageControl(Bookmark bookmark)
        {
            VideoControl.Pause();

            VideoControl.DataContext = null;
            MapDataControl.DataContext = null;

            ImageControl.DataContext = bookmark;
            SetCurrentControl(ImageControl);
        }

        private void SetupMapControl(Bookmark bookmark)
        {
            VideoControl.Pause();

            VideoControl.DataContext = null;
            ImageControl.DataContext = null;

            MapDataControl.DataContext = bookmark;
            SetCurrentControl(MapDataControl);
        }

        /// <summary>
        /// Shows a segment in the shared job data editor after pausing and unbinding the video.
        /// </summary>
        private void SetupSegmentDataControl(Segment segment)
        {
            VideoControl.Pause();
            VideoControl.DataContext = null;
            ImageControl.DataContext = null;
            SetCurrentControl(JobDataControl);
            JobDataControl.DataContext = segment;
        }

        /// <summary>
        /// The same data editor shows the whole job when the selection is neither a bookmark nor a
        /// segment.
        /// </summary>
        private void SetupJobDataControl(Job job)
        {
            VideoControl.Pause();
            VideoControl.DataContext = null;
            ImageControl.DataContext = null;
            MapDataControl.DataContext = null;
            SetCurrentControl(JobDataControl);
            JobDataControl.DataContext = job;
        }
    }
}

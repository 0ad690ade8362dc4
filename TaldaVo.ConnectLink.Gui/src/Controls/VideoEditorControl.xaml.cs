/*
 * Plays the video attached to a Bookmark data context and overlays distance counts read from a
 * companion video data file. When the DataContext changes, dataContext_Changed loads the data
 * file, sets the player source (or leaves that to videoPlayer_Loaded if the player has not loaded
 * yet), and picks the clip mode. Player state changes then start or stop a 250 ms DispatcherTimer.
 * Its ticks, seeks and unit changes all go through UpdateCountAndTime to refresh the count,
 * absolute and time labels. Player events for image capture, audio recording and clip requests are
 * raised again as bubbling routed events from this control, and Dispose stops the timer and
 * detaches from the player and bookmark.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using WpfUtilities = TaldaVo.ConnectLink.Common.Utilities;
using WpfCommon = TaldaVo.ConnectLink.Common;
using static TaldaVo.ConnectLink.Common.Utilities;
using DataFile = TaldaVo.ConnectLink.Common.Data.VideoDataFile;
using DataFrame = TaldaVo.ConnectLink.Common.Data.VideoFrame;
using Player = TaldaVo.ConnectLink.MediaPlayer.Controls.DualModeMediaControl;

using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Video;
using static TaldaVo.ConnectLink.Common.Video.Transcoder;
using MediaPlayer = TaldaVo.ConnectLink.MediaPlayer;
using TaldaVo.ConnectLink.Gui.Converters;
using TaldaVo.ConnectLink.Gui.ControlArgs;

namespace TaldaVo.ConnectLink.Gui.Controls {
    public partial class VideoEditorControl : UserControl, IDisposable, INotifyPropertyChanged {
        #region Member Variables
        #pragma warning disable 1591
        /// <summary>
        /// Bubbling routed event raised when the player reports that audio recording began, so
        /// ancestors of this control can handle it without holding a reference to the player.
        /// </summary>
        public static readonly RoutedEvent AudioRecordStartedEvent =
            EventManager.RegisterRoutedEvent("AudioRecordStarted",
                                                                        RoutingStrategy.Bubble,
                                                                        typeof(RoutedEventHandler),
                                                                        typeof(VideoEditorControl));
        
        /// <summary>
        /// Bubbling routed event that carries the player's AudioRecordEventArgs up the element tree
        /// once audio has been recorded.
        /// </summary>
        public static readonly RoutedEvent AudioRecordedEvent =
            EventManager.RegisterRoutedEvent("AudioRecorded",
                                                                        RoutingStrategy.Bubble,
                                                                        typeof(RoutedEventHandler),
                                                                        typeof(VideoEditorControl));

        /// <summary>
        /// Bubbling routed event that carries a VideoImageCaptureEventArgs, which holds the
        /// bookmark and, when a data file is loaded, the count at the captured frame.
        /// </summary>
        public static readonly RoutedEvent ImageCapturedEvent =
            EventManager.RegisterRoutedEvent("ImageCaptured",
                                                                        RoutingStrategy.Bubble,
                                                                        typeof(RoutedEventHandler),
                                                                        typeof(VideoEditorControl));

        /// <summary>
        /// Bubbling routed event that forwards the player's VideoClipEventArgs when a clip is
        /// requested.
        /// </summary>
        public static readonly RoutedEvent VideoClipRequestedEvent =
            EventManager.RegisterRoutedEvent("VideoClipRequested",
                                                                        RoutingStrategy.Bubble,
                                                                        typeof(RoutedEventHandler),
                                                                        typeof(VideoEditorControl));

        /// <summary>
        /// The attribute targets the compiler-generated backing field, so subscriber delegates are
        /// kept out of serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Static, so the path is shared by every instance of this control; the constructor and a
        /// null DataContext both reset it to empty.
        /// </summary>
        private static string _videoPath;
        /// <summary>
        /// Set once the player's Loaded event has run and cleared on unload; dataContext_Changed
        /// sets the player source itself only while this is true.
        /// </summary>
        private bool _playerLoaded;

        /// <summary>
        /// Data file for the current bookmark; it can stay assigned after a failed load, so
        /// _dataFileLoaded is the flag that says its data is usable.
        /// </summary>
        private DataFile _dataFile;
        private bool _dataFileLoaded;

        /// <summary>
        /// The bookmark whose PropertyChanged this control is subscribed to; it is swapped in
        /// dataContext_Changed and unsubscribed on a null DataContext or Dispose.
        /// </summary>
        private Bookmark _bookmark;
        public Player MediaControl;
        /// <summary>
        /// Guarded by _displayLock; Playing resets it to false.
        /// </summary>
        private bool _displayingSomething;

        // Timers and Annotations
        private DispatcherTimer _countUpdateTimer;
        /// <summary>
        /// With a 250 ms interval the labels refresh about four times per second during playback.
        /// </summary>
        const int COUNT_UPDATE_INTERVAL_MILLISECONDS = 250;
        #endregion

        #region Public Member Variables
        /// <summary>
        /// Gets a value indicating the whether the current bookmark has a valid
        /// data file.
        /// </summary>
        /// <value><see langword="true"/> if the data file is loaded, otherwise
        /// <see langword="false"/>.</value>
        public bool DataFileLoaded {
            // Becomes true only after DataFile.Load returns without throwing in
            // dataContext_Changed.
            get { return _dataFileLoaded; }
        }

        /// <summary>
        /// Gets the total number of frames in the video.
        /// </summary>
        /// <value>The total number of frames available.</value>
        public int TotalFramesInVideo {
            get {
                // Returns 0 rather than throwing when no data file has been loaded.
                if (_dataFileLoaded) {
                    return _dataFile.TotalNumberOfFrames;
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets the video player.
        /// </summary>
        /// <value>The video player.</value>
        public Player VideoPlayer {
            // Returns the player element defined in the control's markup.
            get { return Player; }
        }

        public TaldaVo.Media.MediaPlayerState PlayerState {
            get { return Player.PlayerState; }
        }
        #endregion

        #region Member Functions
        /// <summary>
        /// The slider and play/pause button get the player as DataContext so their markup bindings
        /// resolve against the player rather than against the bookmark.
        /// </summary>
        public VideoEditorControl() {
            _videoPath = String.Empty;
            InitializeComponent();
            DataContextChanged += dataContext_Changed;
            Player.Loaded += videoPlayer_Loaded;
            Player.VideoDisplayMode = SystemData.Preferences.MediaDisplayMode;
            MediaControl = Player;
            SliderVolume.DataContext = Player;
            BtnPlayPause.DataContext = Player;
        }

        #region Data Methods
        /// <summary>
        /// Gets the frame data for a range of frames.
        /// </summary>
        /// <param name="startFrameNumber">Load frame data starting with this number.</param>
        /// <param name="endFrameNumber">End the load of frame data at this number.</param>
        /// <returns>An array of VideoFrame objects, or null if no data was loaded.</returns>
        public ReadOnlyCollection<DataFrame> GetFrameCountData(int startFrameNumber, int endFrameNumber) {
            // Returns null, not an empty collection, when no data file is loaded, so callers must
            // check for null.
            if (_dataFileLoaded) {
                return _dataFile.GetFrameData(startFrameNumber, endFrameNumber);
            }

            return null;
        }

        /// <summary>
        /// Gets the count value at a specific frame.
        /// </summary>
        /// <param name="frameNumber">The frame to retrieve the count value for.</param>
        /// <returns>The count value associated with the specified frame.</returns>
        public float GetFrameCount(int frameNumber) {
            // The data file returns a double that is narrowed to float here; with no data file
            // loaded the result is 0.
            if (_dataFileLoaded) { return (float)_dataFile.GetCount(frameNumber); }
            return 0;
        }

        #endregion
        #region Playback Control Methods

        /// <summary>
        /// Requests a snapshot of the current image from the player.
        /// </summary>
        public void GetSnapshot() {
            TaldaVo.Media.MediaPlayerState state = Player.PlayerState;
            // A snapshot request is ignored while the player is in Error or Unloaded.
            if (state != TaldaVo.Media.MediaPlayerState.Error
                    && state != TaldaVo.Media.MediaPlayerState.Unloaded) {
                Player.GetSnapshot();
            }
        }

        /// <summary>
        /// Pause playback of the video.
        /// </summary>
        public void Pause() {
            Player.Pause();
        }

        /// <summary>
        /// Starts playback of the video.
        /// </summary>
        public void Play() {
            Player.Play();
        }

        /// <summary>
        /// Force the video player into the play state.
        /// </summary>
        public void PrePlay() {
            // Sets LoadedBehavior to Play, the counterpart of the Pause value that
            // userControl_Unloaded sets.
            Player.LoadedBehavior = MediaState.Play;
        }

        /// <summary>
        /// Stop playback of the currently loaded video.
        /// </summary>
        public void Stop() {
            Player.Stop();
        }

        public void ToggleVideoPlayback() {
            // Playing pauses, Error and Unloaded do nothing, and every other state plays.
            switch (Player.PlayerState) {
                case TaldaVo.Media.MediaPlayerState.Playing :
                    Player.Pause();
                    break;

                case TaldaVo.Media.MediaPlayerState.Error :
                case TaldaVo.Media.MediaPlayerState.Unloaded :
                    break;

                default :
                    Player.Play();
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Gives the player frame size and rate taken from the bookmark's first video stream when
        /// the player cannot work out the time per frame itself.
        /// </summary>
        private void OverrideVideoData() {
            // This runs only when the player reports no time per frame. A MediaFileInfo that is
            // not a VideoFileInfo, or none, leaves the player's own values.
            if (Player.MediaTimePerFrame > 0) { return; }
            if (!(_bookmark.MediaFileInfo is VideoFileInfo)) { return; }
            if (((VideoFileInfo)_bookmark.MediaFileInfo).VideoStreams.Count <= 0) { return; }

            double fps = 0;
            StreamInfo info = ((VideoFileInfo)_bookmark.MediaFileInfo).VideoStreams[0];
            int width = info.VideoInfo.ImageSize.Width;
            int height = info.VideoInfo.ImageSize.Height;
            if (info.VideoInfo.FramesPerSecond.HasValue) {
                fps = info.VideoInfo.FramesPerSecond.Value;
            }

            // All three values must be positive; for example a stream reporting 1920x1080 with no
            // frame rate leaves fps at 0 and nothing is overridden.
            if (width > 0 && height > 0 && fps > 0) {
                Player.OverrideVideoData(info.FormatType.ToString(), width, height, fps);
            }
        }

        /// <summary>
        /// Audio-image bookmarks are passed Hidden by dataContext_Changed, which switches the
        /// player to the Null operation mode; any other visibility gives Clip mode.
        /// </summary>
        private void SetClippingVisibility(Visibility visibility) {
            Player.OperationMode = visibility != Visibility.Visible
                ? Player.DisplayOperationMode.Null
                : Player.DisplayOperationMode.Clip;
        }

        /// <summary>
        /// Detaches the Tick handler before dropping the reference so a stopped timer cannot call
        /// UpdateCountAndTime again; calling this with no timer does nothing.
        /// </summary>
        private void StopCountUpdateTimer() {
            if (null != _countUpdateTimer) {
                _countUpdateTimer.Stop();
                _countUpdateTimer.Tick -= UpdateCountAndTime;
                _countUpdateTimer = null;
            }
        }

        /// <summary>
        /// Render priority on the UI dispatcher means ticks run on the dispatcher thread, where the
        /// label setters write directly.
        /// </summary>
        private void StartCountUpdateTimer() {
            _countUpdateTimer = new DispatcherTimer(DispatcherPriority.Render) {
                Interval = new TimeSpan(0, 0, 0, 0, COUNT_UPDATE_INTERVAL_MILLISECONDS)
            };

            _countUpdateTimer.Tick += UpdateCountAndTime;
            _countUpdateTimer.Start();
        }

        /// <summary>
        /// Gets the frame count data and displays it on the video player.
        /// </summary>
        /// <remarks>
        /// If the state is an integer, it is used as the current frame number;
        /// otherwise the current frame number of the player is used.
        /// </remarks>
        private void UpdateCountAndTime(object state, EventArgs e) {
            // Two paths: with a data file, counts come from per-frame data and time from the
            // player position; without one, only the bookmark's stored count and timestamp are
            // shown.
            if (_dataFile != null) {
                long frameNumber;
                // Callers pass an Int32 frame (0 from the Stopped and Error states, or the seek
                // frame); timer ticks and refreshes pass the timer or null, which makes it read
                // the player's current frame.
                if (state is Int32) {
                    Int64.TryParse(state.ToString(), out frameNumber);
                }
                else {
                    frameNumber = GetCurrentFrameNumber();
                }

                Bookmark bookmark = GetCurrentBookmark();
                // Without a bookmark the method returns before any label is written, so the labels
                // keep their last text.
                if (bookmark == null) { return; }

                double count = _dataFile.GetCount(frameNumber);
                // NegativeInfinity, NaN and exactly Int32.MaxValue are treated as no count and
                // shown as "---"; the Math.Abs test is true for any value other than
                // Int32.MaxValue.
                if (!Double.IsNegativeInfinity(count)
                    && !Double.IsNaN(count)
                    && Math.Abs(count - Int32.MaxValue) > 0) {
                        double valueInDistanceDisplayUnits;
                        double valueAbsoluteInDistanceDisplayUnits;

                        // The absolute value is the distance from frame 0: for example 400 cm at
                        // the current frame and 150 cm at frame 0 give 4 and 2.5 in the default
                        // metres branch.
                        switch (bookmark.DistanceDisplayUnits) {
                            // The USSurvey branch passes the data file values through without
                            // conversion.
                            case DistanceDisplayUnits.USSurvey:
                                valueInDistanceDisplayUnits = _dataFile.GetCount(frameNumber);
                                valueAbsoluteInDistanceDisplayUnits = _dataFile.GetCount(frameNumber) - _dataFile.GetCount(0);
                                break;
                            case DistanceDisplayUnits.Inches:
                                valueInDistanceDisplayUnits = WpfCommon.Utilities.CentimetersToInches(_dataFile.GetCount(frameNumber));
                                valueAbsoluteInDistanceDisplayUnits = WpfCommon.Utilities.CentimetersToInches(_dataFile.GetCount(frameNumber) - _dataFile.GetCount(0));
                                break;
                            case DistanceDisplayUnits.Feet:
                                valueInDistanceDisplayUnits = WpfCommon.Utilities.CentimetersToFeet(_dataFile.GetCount(frameNumber));
                                valueAbsoluteInDistanceDisplayUnits = WpfCommon.Utilities.CentimetersToFeet(_dataFile.GetCount(frameNumber) - _dataFile.GetCount(0));
                                break;
                            default:
                                valueInDistanceDisplayUnits = WpfCommon.Utilities.CentimetersToMeters(_dataFile.GetCount(frameNumber));
                                valueAbsoluteInDistanceDisplayUnits = WpfCommon.Utilities.CentimetersToMeters(_dataFile.GetCount(frameNumber) - _dataFile.GetCount(0));
                                break;
                        }

                    // Units are left off the string because the units are shown in separate labels
                    // that bookmark_PropertyChanged fills.
                    SetCountLabelContent(WpfCommon.Utilities.GetDistanceDisplayString(valueInDistanceDisplayUnits,
                                                                        bookmark.DistanceDisplayUnits,
                                                                        bookmark.DistanceDisplayPrecision,
                                                                        showUnits : false));

                    SetAbsoluteLabelContent(WpfCommon.Utilities.GetDistanceDisplayString(valueAbsoluteInDistanceDisplayUnits,
                                                                        bookmark.DistanceDisplayUnits,
                                                                        bookmark.DistanceDisplayPrecision,
                                                                        showUnits : false));
                }
                else {
                    SetCountLabelContent("---");
                    SetAbsoluteLabelContent("---");
                }

                // Display the video time
                if (!(bookmark.MediaFileInfo is VideoFileInfo)) { return; }

                DateTime recordStart = bookmark.TimeStamp;
                VideoFileInfo mediaInfo = (VideoFileInfo)bookmark.MediaFileInfo;
                // The time label is only updated when the first video stream reports a frame rate,
                // though the frame rate value itself is not used in the calculation.
                if (mediaInfo.VideoStreams != null
                    && mediaInfo.VideoStreams.Count > 0) {

                    StreamInfo videoInfo = mediaInfo.VideoStreams[0];
                    if (videoInfo.VideoInfo.FramesPerSecond.HasValue) {
                        
                        // Position divided by 10000 is used as milliseconds, so the position is
                        // read as 100-ns ticks; for example 25,000,000 gives 2500 ms, and 2.5 s is
                        // added to the bookmark timestamp.
                        long currentTicks = (GetCurrentPosition() / 10000);
                        // The cast to int limits the milliseconds that fit this TimeSpan
                        // constructor to Int32.MaxValue, about 24.8 days of position.
                        TimeSpan ts = new TimeSpan(0, 0, 0, 0, (int)currentTicks);

                        // Get the time at the point since the recording began.
                        DateTime tsTime = recordStart.AddSeconds(ts.TotalSeconds);
                        SetTimeLabelContent(tsTime.ToLongTimeString());
                    }
                }
            }
            else {
                Bookmark bookmark = GetCurrentBookmark();
                if (bookmark == null) {
                    SetCountLabelContent("---");
                    SetAbsoluteLabelContent("---");
                    return;
                }

                // No data file available, but bookmark may include some data
                string txt = (bookmark.TimeStamp == default(DateTime))
                    ? "---"
                    : bookmark.TimeStamp.ToLongTimeString();
                SetTimeLabelContent(txt);

                // The stored count is converted with the same unit rules as the data file branch,
                // but the absolute label is always "---" because there is no frame 0 value to
                // subtract.
                if (bookmark.IsCountValid()) {
                    double count;
                    switch (bookmark.DistanceDisplayUnits) {
                        case DistanceDisplayUnits.USSurvey :
                            count = bookmark.CountInCentimeters;
                            break;
                        case DistanceDisplayUnits.Feet :
                            count = WpfUtilities.CentimetersToFeet(bookmark.CountInCentimeters);
                            break;
                        case DistanceDisplayUnits.Inches :
                            count = WpfUtilities.CentimetersToInches(bookmark.CountInCentimeters);
                            break;
                        default :
                            count = WpfUtilities.CentimetersToMeters(bookmark.CountInCentimeters);
                            break;
                    }

                    SetCountLabelContent(WpfCommon.Utilities.GetDistanceDisplayString(count, bookmark.DistanceDisplayUnits, bookmark.DistanceDisplayPrecision, showUnits : false));
                }
                else {
                    SetCountLabelContent("---");
                }

                SetAbsoluteLabelContent("---");
            }
        }

        private Bookmark GetCurrentBookmark() {
            // Invoke runs synchronously, so a call from another thread blocks until the dispatcher
            // thread returns the DataContext.
            if (!this.Dispatcher.CheckAccess()) {
                return (Bookmark) this.Dispatcher.Invoke(
                    new BookmarkReturn(GetCurrentBookmark), null);
            }

            return this.DataContext as Bookmark;
        }
        delegate Bookmark BookmarkReturn();

        private long GetCurrentFrameNumber() {
            // Marshals to the dispatcher synchronously when called off the UI thread, then reads
            // the player's frame number there.
            if (!this.Dispatcher.CheckAccess()) {
                return (long) this.Dispatcher.Invoke(
                    new LongReturn(GetCurrentFrameNumber), null);
            }

            return Player.FrameNumber;
        }
        delegate long LongReturn();

        private long GetCurrentPosition() {
            // Same synchronous marshalling as GetCurrentFrameNumber, returning the player position
            // in the units UpdateCountAndTime divides by 10000.
            if (!this.Dispatcher.CheckAccess()) {
                return (long)this.Dispatcher.Invoke(
                    new PositionReturn(GetCurrentPosition), null);
            }

            return Player.Position;
        }
        delegate long PositionReturn();

        private void SetCountLabelContent(string content) {
            // BeginInvoke queues the write and returns at once, so from another thread the label
            // changes later, not before this method returns.
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(new StringParam(SetCountLabelContent), new object[] { content });
                return;
            }

            LblCount.Content = content;
        }
        
        private void SetAbsoluteLabelContent(string content) {
            // Queues the write asynchronously when called off the UI thread, like
            // SetCountLabelContent.
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(new StringParam(SetAbsoluteLabelContent), new object[] { content });
                return;
            }

            LblAbsCount.Content = content;
        }

        private void SetTimeLabelContent(string content) {
            // Queues the write asynchronously when called off the UI thread, like the other label
            // setters.
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(new StringParam(SetTimeLabelContent), new object[] { content });
                return;
            }

            LblFrameTime.Content = content;
        }

        delegate void StringParam(string value);

        #region Nested Events
        /// <summary>
        /// Occurs when the player starts recording audio.
        /// </summary>
        public event RoutedEventHandler AudioRecordStarted {
            // Handlers are stored in the element's routed event store, not a delegate field, so
            // they also receive instances bubbled from descendants.
            add { AddHandler(AudioRecordStartedEvent, value); }
            remove { RemoveHandler(AudioRecordStartedEvent, value); }
        }


        /// <summary>
        /// Raises an audio record started event.
        /// </summary>
        protected RoutedEventArgs RaiseAudioRecordStartedEvent() {
            return RaiseAudioRecordStartedEvent(this);
        }


        /// <summary>
        /// Returns null without raising when the target is null; otherwise it builds fresh args so
        /// handlers can inspect Handled afterwards on the returned object.
        /// </summary>
        internal static RoutedEventArgs RaiseAudioRecordStartedEvent(DependencyObject target) {
            if (target == null) { return null; }

            RoutedEventArgs a = new RoutedEventArgs();
            a.RoutedEvent = AudioRecordStartedEvent;
            RoutedEventHelper.RaiseEvent(target, a);
            return a;
        } // END --- RaiseAudioRecordStartedEvent


        /// <summary>
        /// Occurs when audio has been recorded by the player.
        /// </summary>
        public event RoutedEventHandler AudioRecorded {
            add { AddHandler(AudioRecordedEvent, value); }
            remove { RemoveHandler(AudioRecordedEvent, value); }
        }

        /// <summary>
        /// Raises an audio recorded event.
        /// </summary>
        protected RoutedEventArgs RaiseAudioRecordedEvent(MediaPlayer.AudioRecordEventArgs arg) {
            return RaiseAudioRecordedEvent(this, arg);
        }

        internal static RoutedEventArgs RaiseAudioRecordedEvent(DependencyObject target, MediaPlayer.AudioRecordEventArgs args) {
            if (target == null) { return null; }

            // The player's args object is reused, with only its RoutedEvent retargeted, so
            // handlers see the player's recording data unchanged.
            args.RoutedEvent = AudioRecordedEvent;
            RoutedEventHelper.RaiseEvent(target, args);
            return args;
        } // END --- RaiseAudioRecordedEvent

        /// <summary>
        /// Occurs when an image capture is requested from the player.
        /// </summary>
        public event RoutedEventHandler ImageCaptured {
            add { AddHandler(ImageCapturedEvent, value); }
            remove { RemoveHandler(ImageCapturedEvent, value); }
        }

		
        /// <summary>
        /// Raises an image captured event.
        /// </summary>
        protected RoutedEventArgs RaiseImageCapturedEvent(VideoImageCaptureEventArgs args) {
			return RaiseImageCapturedEvent(this, args);
        }
		
		internal static RoutedEventArgs RaiseImageCapturedEvent(DependencyObject target, VideoImageCaptureEventArgs args) {
			if (target == null) { return null; }

			// Stamps the control's own event onto the args before raising, so the same args
			// instance is returned to the caller.
			args.RoutedEvent = ImageCapturedEvent;
			RoutedEventHelper.RaiseEvent(target, args);
			return args;
		} // END --- RaiseImageCapturedEvent
		
		
		/// <summary>
		/// Occurs when the player requests a clip of the video media.
		/// </summary>
        public event RoutedEventHandler VideoClipRequested {
            add { AddHandler(VideoClipRequestedEvent, value); }
            remove { RemoveHandler(VideoClipRequestedEvent, value); }
        }

		/// <summary>
		/// Discards the returned args; callers of this overload only need the event raised.
		/// </summary>
		private void RaiseVideoClipRequestedEvent(MediaPlayer.VideoClipEventArgs args) {
			RaiseVideoClipRequestedEvent(this, args);
		}

		internal static RoutedEventArgs RaiseVideoClipRequestedEvent(DependencyObject target, MediaPlayer.VideoClipEventArgs args) {
			if (target == null) { return null; }

			// The player's clip args are reused with RoutedEvent set to this control's event.
			args.RoutedEvent = VideoClipRequestedEvent;
			RoutedEventHelper.RaiseEvent(target, args);
			return args;
		} // END --- RaiseVideoClipRequestedEvent
        #endregion
        #endregion // END : Member Functions : Methods

        private void dataContext_Changed(object sender, DependencyPropertyChangedEventArgs e) {
            // Only a Bookmark or null is acted on; any other DataContext value leaves the current
            // state untouched.
            if (e.NewValue is Bookmark) {
                VideoErrorText.Visibility = Visibility.Hidden;
                Player.Visibility = Visibility.Visible;

                // The previous bookmark is unsubscribed first so unit changes on a bookmark that
                // is no longer shown do not refresh these labels.
                if (_bookmark != null) {
                    // Unsubscribe from the previous bookmark
                    _bookmark.PropertyChanged -= bookmark_PropertyChanged;
                }
                _bookmark = e.NewValue as Bookmark;
                // Subscribe to this bookmark to get proper count measure display strings
                _bookmark.PropertyChanged += bookmark_PropertyChanged;

                _videoPath = _bookmark.VideoFilePath;

                // The data file is loaded before the player source is set, so counts are available
                // once playback starts.
                if (!String.IsNullOrEmpty(_bookmark.DataFilePath)
                    && File.Exists(_bookmark.DataFilePath)) {
                    // Load the data file
                    try {
                        _dataFile = new DataFile(_bookmark.DataFilePath);
                        _dataFile.Load();
                        _dataFileLoaded = true;
                    }
                    catch (Exception E) {
                        // A failed load is logged and leaves the labels at "---" rather than
                        // throwing out of the DataContext change.
                        ClassLogger logger = new ClassLogger(
                            LoggingLibrary.Gis,
                            "VideoEditorControl");
                        logger.CreateLogEntry(E,
                            "dataContext_Changed",
                            "Error occurred loading video data file: "
                                + _bookmark.DataFilePath,
                            String.Empty);

                        LblCount.Content = "---";
                        LblAbsCount.Content = "---";
                        _dataFileLoaded = false;
                    }
                }
                else {
                    LblCount.Content = "---";
                    LblAbsCount.Content = "---";
                    // Clears the previous bookmark's data before dropping it when the new bookmark
                    // has no usable data file.
                    if (_dataFile != null) {
                        _dataFile.ClearData();
                    }
                    _dataFile = null;
                    _dataFileLoaded = false;
                }

                // Before the player has loaded, the source is left unset here and
                // videoPlayer_Loaded sets it later from the DataContext.
                if (_playerLoaded) {
                    if (String.IsNullOrEmpty(_bookmark.VideoFilePath)
                    || !File.Exists(_bookmark.VideoFilePath)) {
                        VideoErrorText.Visibility = Visibility.Visible;
                        Player.Visibility = Visibility.Hidden;
                    }
                    else {
                        // The first video stream's format type is passed along when known;
                        // otherwise the player is given only the file URI.
                        if (_bookmark.MediaFileInfo is VideoFileInfo &&
                            ((VideoFileInfo)_bookmark.MediaFileInfo).VideoStreams.Count > 0) {
                            Player.SetSource(new Uri(_videoPath),
                                ((VideoFileInfo)_bookmark.MediaFileInfo).VideoStreams[0].FormatType);
                        }
                        else {
                            Player.SetSource(new Uri(_bookmark.VideoFilePath));
                        }

                        this.OverrideVideoData();

                    } // END -- Else video file not found
                } // END --- if video player is loaded

                // Set the clipping visibility based on the media type
                SetClippingVisibility((_bookmark.IsAudioImage)
                                        ? Visibility.Hidden
                                        : Visibility.Visible);
            }
            else if (e.NewValue == null) {
                // Clearing the DataContext stops the timer and the source before dropping the data
                // file.
                StopCountUpdateTimer();
                Player.Source = null;
                _videoPath = String.Empty;

                if (_bookmark != null) {
                    _bookmark.PropertyChanged -= bookmark_PropertyChanged;
                }

                // Without a data file there is nothing more to release.
                if (_dataFile == null) { return; }
                _dataFile.ClearData();
                _dataFile = null;
                _dataFileLoaded = false;
            }
        }

        #region Player Event Handlers
		private void videoPlayer_ImageCaptured(object sender, RoutedEventArgs e) {
            // Reads DataContext directly, so this runs on the UI thread where the player raises
            // the event.
            Bookmark bookmark = this.DataContext as Bookmark;
            MediaPlayer.ImageCapturedEventArgs args = e as MediaPlayer.ImageCapturedEventArgs;
            if (bookmark != null && args != null) {
                // The relative path is written onto the player's image info before it is wrapped,
                // so the raised args carry it.
                args.ImageInfo.RelativeVideoFilePath = bookmark.RelativeVideoFilePath;
                VideoImageCaptureEventArgs eArgs = new VideoImageCaptureEventArgs(args.ImageInfo);
                eArgs.VideoBookmark = bookmark;
                // The count is attached only when the data file loaded; otherwise the args keep
                // their default count.
                if(_dataFileLoaded) {
                    eArgs.Count = (float)this._dataFile.GetCount(args.ImageInfo.FrameNumber);
                }
                // Raise the event for anything subscribed
                RaiseImageCapturedEvent(this, eArgs);
            }
            else {
                // Either a missing bookmark or args of another type ends here and only logs; no
                // event is raised.
                ClassLogger logger = new ClassLogger(LoggingLibrary.Gis, "VideoEditorControl");
                logger.CreateLogEntry(ErrorSeverity.Error,
                    "videoPlayer_ImageCaptured",
                    "Bookmark or args is null after capture",
                    "Error occurred after image capture");
            }
		}

		private void videoPlayer_Loaded(object sender, RoutedEventArgs e) {
            // Sets the source only if dataContext_Changed has not already done so, which covers a
            // bookmark assigned before the player loaded.
            if (Player.Source == null) {
                Bookmark bookmark = this.DataContext as Bookmark;
                if (bookmark != null) {
                    if (String.IsNullOrEmpty(bookmark.VideoFilePath)
                    || !File.Exists(bookmark.VideoFilePath)) {
                        VideoErrorText.Visibility = Visibility.Visible;
                        Player.Visibility = Visibility.Hidden;
                    }
                    else {
                        if (bookmark.MediaFileInfo is VideoFileInfo
                            && ((VideoFileInfo)bookmark.MediaFileInfo).VideoStreams.Count > 0) {
                            Player.SetSource(new Uri(bookmark.VideoFilePath),
                                ((VideoFileInfo)bookmark.MediaFileInfo).VideoStreams[0].FormatType);
                        }
                        else {
                            Player.SetSource(new Uri(bookmark.VideoFilePath));
                        }

                        this.OverrideVideoData();

                    } // end else video file found
                } // END --- if bookmark not null
            } // END --- if source was not set

            // Set whether or not a source was assigned, so later DataContext changes set the
            // source directly.
            _playerLoaded = true;
		}

        private void videoPlayer_VideoClipRequested(object sender, RoutedEventArgs e) {
            MediaPlayer.VideoClipEventArgs args = e as MediaPlayer.VideoClipEventArgs;
            if (args != null) {
                // Only VideoClipEventArgs are forwarded; other args are dropped.
                RaiseVideoClipRequestedEvent(args);
            }
        }
        #endregion

        #region Form Event Handlers
        private void userControl_Unloaded(object sender, RoutedEventArgs e) {
            // Clearing the flag makes the next DataContext change leave setting the source to
            // videoPlayer_Loaded again.
            _playerLoaded = false;
            Player.Pause();
            Player.LoadedBehavior = MediaState.Pause;
        }

        private void bookmark_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // An empty or null property name is ignored rather than treated as all properties
            // changed.
            if (String.IsNullOrEmpty(e.PropertyName)) { return; }
            if (e.PropertyName == "DistanceDisplayUnits"
                || e.PropertyName == "DistanceDisplayPrecision") {

                // Refresh the display
                this.UpdateCountAndTime(null, EventArgs.Empty);

                // FindResource throws if the DisplayUnitsConverter resource cannot be found.
                BookmarkUnitsDisplayStringConverter converter =
                    (BookmarkUnitsDisplayStringConverter)this.FindResource("DisplayUnitsConverter");
                LblUnits.Content = converter.Convert(_bookmark,
                    typeof(Bookmark),
                    null,
                    System.Globalization.CultureInfo.CurrentCulture);

                // Absolute
                LblAbsUnits.Content = converter.Convert(_bookmark,
                    typeof(Bookmark),
                    null,
                    System.Globalization.CultureInfo.CurrentCulture);
            }
        }
        #endregion

        private void videoPlayer_AudioRecorded(object sender, RoutedEventArgs e) {
            RaiseAudioRecordedEvent(e as MediaPlayer.AudioRecordEventArgs);
        }

        private void videoPlayer_PlayerStateChanged(object sender, RoutedEventArgs e) {
            TaldaVo.Media.MediaPlayerStateChangedEventArgs args =
                e as TaldaVo.Media.MediaPlayerStateChangedEventArgs;

            if (args == null) { return; }

            // Every state not listed below stops the timer, refreshes at the current frame and
            // lets the computer sleep again.
            switch (args.NewPlayerState) {
                default :
                    StopCountUpdateTimer();
                    this.UpdateCountAndTime(null, EventArgs.Empty);
                    WpfUtilities.ResumeSleep();
                    break;

                // Unloaded writes "0.00" straight to the labels instead of computing a count.
                case TaldaVo.Media.MediaPlayerState.Unloaded:
                    StopCountUpdateTimer();
                    LblCount.Content = "0.00";
                    LblAbsCount.Content = "0.00";
                    WpfUtilities.ResumeSleep();
                    break;

                case TaldaVo.Media.MediaPlayerState.Stopped :
                    // Stopped refreshes at frame 0, which makes the absolute value 0 when a count
                    // exists there.
                    this.UpdateCountAndTime(0, EventArgs.Empty);
                    break;

                case TaldaVo.Media.MediaPlayerState.Playing :
                    // Turn on the count timer
                    this.StartCountUpdateTimer();
                    // Make sure the computer doesn't go to sleep
                    WpfUtilities.PreventSleep();

                    lock (_displayLock) {
                        _displayingSomething = false;
                    }
                    break;

                case TaldaVo.Media.MediaPlayerState.Error :
                    StopCountUpdateTimer();
                    // Error refreshes the labels at frame 0 after stopping the timer.
                    this.UpdateCountAndTime(0, EventArgs.Empty);
                    WpfUtilities.ResumeSleep();
                    break;

                case TaldaVo.Media.MediaPlayerState.Paused:
                    StopCountUpdateTimer();
                    // Paused freezes the labels at the current frame after stopping the timer.
                    this.UpdateCountAndTime(null, EventArgs.Empty);
                    WpfUtilities.ResumeSleep();
                    break;
            }
        }

        private object _displayLock = new object();

        private void videoPlayer_AudioRecordStarted(object sender, RoutedEventArgs e) {
            RaiseAudioRecordStartedEvent();
        }

        private void button_stepMultipleBackward_Click(object sender, RoutedEventArgs e) {
            Player.StepMultipleBackward();
        }

        private void button_stepReverse_Click(object sender, RoutedEventArgs e) {
            Player.StepBack();
        }

        private void button_playPause_Click(object sender, RoutedEventArgs e) {
            Player.TogglePlayPause();
        }

        private void button_stepForward_Click(object sender, RoutedEventArgs e) {
            Player.StepForward();
        }

        private void button_stepMultipleForward_Click(object sender, RoutedEventArgs e) {
            Player.StepMultipleForward();
        }

        private void ToggleSoundClicked(object sender, RoutedEventArgs e) {
            // ToggleSound returning true shows the SoundImage resource; false shows MuteImage.
            this.BtnSound.Content =
                (Player.ToggleSound())
                    ? this.FindResource("SoundImage")
                    : this.FindResource("MuteImage");
        }

        private void ShowContextMenu(object sender, RoutedEventArgs e) {
            lock (_displayLock) {
                if (_displayingSomething) { _displayingSomething = true; }
            }
        }

        private void videoPlayer_SeekPositionChanged(object sender, RoutedEventArgs e) {
            MediaPlayer.MediaSeekPositionChangedEventArgs args =
                e as MediaPlayer.MediaSeekPositionChangedEventArgs;

            if (args != null) {
                // The frame from the seek args is used only if it is an Int32; otherwise
                // UpdateCountAndTime reads the player's current frame.
                UpdateCountAndTime(args.FrameNumber, EventArgs.Empty);
            }
        }

        private void ToggleVideo_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            // Toggle, capture and step commands are always enabled here and stop routing at this
            // control.
            canExecute(e);
        }

        private void ToggleVideo_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            this.ToggleVideoPlayback();
        }

        private void CaptureImage_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            canExecute(e);
        }

        private void CaptureImage_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            this.GetSnapshot();
        }

        private void StepForward_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            canExecute(e);
        }

        private void StepForward_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            Player.StepForward();
        }

        private void StepBack_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            canExecute(e);
        }

        private void StepBack_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            Player.StepBack();
        }

        private void CreateClip_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            // Clip creation is enabled only when the player reports a selected clip range.
            if (MediaControl != null
                && MediaControl.SelectedClipAvailable) {
                    e.CanExecute = true;
            }
            else {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        private void CreateClip_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            // The player's current mute state is passed to SaveClip.
            Player.SaveClip(Player.IsMuted);
        }

        /// <summary>
        /// Marks the command as handled and stops it routing further, so enclosing elements do not
        /// also evaluate it.
        /// </summary>
        private void canExecute(System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
            e.ContinueRouting = false;
            e.Handled = true;
        }

        public void Dispose() {
            // Stops the timer first so no tick runs against a disposed player.
            StopCountUpdateTimer();

            if (null != Player) {
                Player.Loaded -= videoPlayer_Loaded;
                Player.Dispose();
            }

            // Unsubscribes so the bookmark no longer holds a reference to this control through its
            // PropertyChanged handler.
            if (_bookmark != null) {
                _bookmark.PropertyChanged -= bookmark_PropertyChanged;
                _bookmark = null;
            }
        }

        /// <summary>
        /// Raises PropertyChanged with the given name; it does nothing when there are no
        /// subscribers.
        /// </summary>
        protected void OnPropertyChanged(String propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

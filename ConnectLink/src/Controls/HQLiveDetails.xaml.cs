/*
 * Drives the live camera panel of a job window: it hosts one capture control at a time, binds an
 * optional Squid handheld device, and turns button clicks and device key presses into snapshots,
 * notes, user and autolog recordings, rotation, LED brightness and counter changes. Hardware
 * selector changes, power events and job closing arrive as events and rebuild or tear down the
 * capture control and device bindings. Device responses are queued onto the UI thread and update
 * the count, battery and icon state, which later snapshots and recordings read back. Captured
 * images and finished recordings become bookmarks in the job's current segment, alongside
 * per-frame count data files. CurrentMode decides where arrow, select and menu keys are routed
 * while dialogs or the LED popup are open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Printing;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ConnectLink.Hardware;
using ConnectLink.Windows;
using Microsoft.Win32;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Data;
using TaldaVo.ConnectLink.Common.FaultCodes;
using TaldaVo.ConnectLink.Common.Hardware;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Video;
using TaldaVo.ConnectLink.Gui.Controls;
using TaldaVo.ConnectLink.Gui.Windows;
using TaldaVo.ConnectLink.MediaPlayer;
using TaldaVo.ConnectLink.MediaPlayer.Controls;
using TaldaVo.Squid;
using static TaldaVo.ConnectLink.Common.Utilities;

namespace ConnectLink.Controls
{
    /// <summary>
    /// Interaction logic for HQLiveDetails.xaml
    /// </summary>
    public partial class HQLiveDetails
    {
        //Sets the amount of time between snapshots permitted in milliseconds
        private const int SnapShowWaitTime = 800;

        //Sets the amount of time between video recordings permitted in milliseconds
        private const int VideoWaitTime = 1300;

        //Sets the amount of time between sonde turning on and off permitted in milliseconds
        private const int SondeWaitTime = 800;

        //Sets the amount of time between the counter being adjusted permitted in milliseconds
        private const int CountWaitTime = 800;

        /// <summary>
        /// Upper bound used by the brightness step, cycle and clamp methods; brightness runs from 0
        /// to this value.
        /// </summary>
        private const short MaxLedBrightness = 100;
        private const short LedBrightnessStep = 5;
        /// <summary>
        /// Degrees added per press of the device Rotate key, so two presses bring the video back to
        /// its starting angle.
        /// </summary>
        private const int RotateVideoStep = 180;

        /// <summary>
        /// Passed as the format flags for every text overlay inserted or adjusted here, so time,
        /// date and count share one layout.
        /// </summary>
        private const uint CenterAlignFormat = 256;
        /// <summary>
        /// Compared with GraphStopEventArgs.GraphNumber to tell which recording stopped on its own;
        /// AutologRecordGraphId below is the counterpart.
        /// </summary>
        private const int UserRecordGraphId = 10002;
        private const int AutologRecordGraphId = 10003;

        /// <summary>
        /// Last accepted time per throttled action. TakeSnapshot, TakeUserVideo and
        /// TakeAutologVideo share the SnapShot slot, and ZeroCount and ToggleCountType share the
        /// CountChange slot, so one action also blocks its partner for the wait time.
        /// </summary>
        private readonly Dictionary<ActionType, DateTime> mLastActionHappened = new Dictionary<ActionType, DateTime>();
        /// <summary>
        /// Shutdown prompt shown by SetPower; non-null while it is open, so a second power request
        /// closes it instead of opening another.
        /// </summary>
        private TaldaVo.ConnectLink.Gui.Windows.Alert _timedAlert;
        /// <summary>
        /// Hot-ground dialog while it is shown; the navigation keys reach it through SetRight,
        /// SetLeft, SetUp, SetDown and SetSelect in Alert mode.
        /// </summary>
        private TaldaVo.ConnectLink.Gui.Windows.Alert _checkAlert;

        private TaldaVo.Common.ClassLogger _logger = new ClassLogger(LoggingLibrary.Link, "HQLiveDetails");

        /// <summary>
        /// Reflects the last known microphone state, whether it came from the device, from
        /// UpdateDevice or from muting the capture control.
        /// </summary>
        public bool MicMuted
        {
            get { return _micMuted; }
        }

        /// <summary>
        /// Routes the shared navigation keys: Rotation is the idle state, and the other values are
        /// set while a popup, note, dialog or audio note capture is in progress.
        /// </summary>
        public ButtonMode CurrentMode;

        private D3dVideoCaptureControl _currentControl;
        private AudioInputDevice _audioDevice;
        private VideoCaptureDevice _captureDevice;
        private TaldaVo.Squid.Squid _currentSquid;

        private CaptureAdjustWindow _captureAdjustWindow;
        private SnapshotSource _snapshotSource;

        //used to update the date and time
        private DispatcherTimer _clockTimer;
        /// <summary>
        /// Polls the laptop power state every 10 seconds through UpdateComputerBattery.
        /// </summary>
        private DispatcherTimer _batteryTimer;
        /// <summary>
        /// Runs for 600 ms after a single click on the zero button; if no double click stops it
        /// first, its tick toggles the counter type.
        /// </summary>
        private DispatcherTimer _clickTimer;
        /// <summary>
        /// Closes the LED popup 2 seconds after the last brightness action and returns to Rotation
        /// mode.
        /// </summary>
        private DispatcherTimer _ledTimer;
        /// <summary>
        /// Created on suspend and started on resume, so video restarts 5 seconds after the machine
        /// wakes.
        /// </summary>
        private DispatcherTimer _resumeTimer;
        /// <summary>
        /// One-second countdown that runs while a user recording is paused; null when no countdown
        /// is active.
        /// </summary>
        private DispatcherTimer _pauseTimer;
        /// <summary>
        /// Seconds left before a paused recording is stopped; -1 and below means the user chose to
        /// keep the pause open with no deadline.
        /// </summary>
        private int _pauseCountdown;

        /// <summary>
        /// Overlay text ids per capture control; 0 or a missing key means no overlay is on the
        /// video yet, and the next update inserts one.
        /// </summary>
        private readonly Dictionary<D3dVideoCaptureControl, uint> _countId = new Dictionary<D3dVideoCaptureControl, uint>();
        private readonly Dictionary<D3dVideoCaptureControl, uint> _timeId = new Dictionary<D3dVideoCaptureControl, uint>();
        private readonly Dictionary<D3dVideoCaptureControl, uint> _dateId = new Dictionary<D3dVideoCaptureControl, uint>();

        /// <summary>
        /// Bookmarks built when a recording starts and finished by the matching stop handler, then
        /// set back to null.
        /// </summary>
        private Bookmark _autologBookmark;
        private Bookmark _userVideoBookmark;
        /// <summary>
        /// Frame number to count pairs collected in UpdateCount while recording; they become an XML
        /// data file next to the video.
        /// </summary>
        private readonly List<VideoFrame> _userVideoFrames = new List<VideoFrame>();
        private readonly List<VideoFrame> _autologVideoFrames = new List<VideoFrame>();
        private JobWindow _window;
        private const int AutologVideoFrameRate = 5;
        private NotePreview _notePreview;
        private string _tempFolderPath;
        private string _userVideoRecordPath;
        private string _autologVideoRecordPath;
        /// <summary>
        /// Codec and frame rate label handed to the preview window for the first image of a new
        /// recording.
        /// </summary>
        private string _videoCaptureData;
        /// <summary>
        /// Set when a recording starts so the next captured image goes to the video preview instead
        /// of becoming an image bookmark.
        /// </summary>
        private bool _waitingForVideoImage;
        private bool _recordingUserVideo;
        private bool _recordingAutologVideo;
        /// <summary>
        /// True while the device counter is relative; GetCountString then wraps the count in
        /// parentheses.
        /// </summary>
        private bool _relativeCount;
        private bool _micMuted;
        /// <summary>
        /// Limits the hot-ground warning to one showing per instance, whatever the preference says
        /// afterwards.
        /// </summary>
        private bool _hasShownAlert;
        /// <summary>
        /// Direction and size of the next CycleLedBrightness step; the sign flips when a step would
        /// leave the 0 to MaxLedBrightness range.
        /// </summary>
        private short _step = LedBrightnessStep;
        /// <summary>
        /// Tried without waiting in ShowLedPopup; if it is not obtained at once, that popup refresh
        /// is skipped.
        /// </summary>
        private readonly Mutex _ledPopupLock = new Mutex();
        /// <summary>
        /// Guards the one-time setup in OnLoaded, because Loaded can be raised again when the
        /// control is re-added to a visual tree.
        /// </summary>
        public bool CameraLoaded;
        /// <summary>
        /// Latest count in centimetres from the device, used for bookmarks, recording start counts
        /// and the pause popup.
        /// </summary>
        private int _count;
        /// <summary>
        /// Count at which the pause began or was last enlarged; a move of more than 50 cm from it
        /// grows the pause popup.
        /// </summary>
        private int _pausedAtCount;

        /// <summary>
        /// Subscribes to the job window's closing events before anything else, so teardown runs
        /// even if the control never loads. The throttle slots start at the construction time, so
        /// each throttled action is refused until its wait time has passed. The constructor only
        /// seeds the SnapShot, CountChange and SondeChange slots.
        /// </summary>
        public HQLiveDetails(JobWindow window)
        {
            window.JobClosed += JobClosed;
            window.JobClosing += JobClosing;
            _window = window;
            InitializeComponent();
            SizeChanged += HQLiveDetails_SizeChanged;

            mLastActionHappened[ActionType.SnapShot] = DateTime.Now;
            mLastActionHappened[ActionType.CountChange] = DateTime.Now;
            mLastActionHappened[ActionType.SondeChange] = DateTime.Now;
        }

        /// <summary>
        /// Builds timers and subscriptions and shows the first camera on the first load only. On
        /// every load it re-syncs the pause bar and popup with the control's paused state, because
        /// a popup does not survive the panel leaving the tree.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!CameraLoaded)
            {
                // The template has to be applied before PART_Track can be found; the thumb hook
                // lets a press on the track carry on as a drag, see thumb_MouseEnter.
                SliderBright.ApplyTemplate();
                var sliderTrack = SliderBright.Template.FindName("PART_Track", SliderBright) as Track;
                if (sliderTrack != null)
                {
                    sliderTrack.Thumb.MouseEnter += thumb_MouseEnter;
                }

                SystemData.CaptureSettings.PropertyChanged += CaptureSettings_PropertyChanged;
                SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

                _tempFolderPath = Utilities.GetAppTempDirectoryPath();

                _clockTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 1), DispatcherPriority.Normal, TimeDateUpdate,
                                                  Dispatcher);
                _clockTimer.Start();

                _batteryTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 10), DispatcherPriority.Normal,
                                                    ComputerBatteryUpdate, Dispatcher);
                _batteryTimer.Start();

                // Created stopped; button_zero_Click starts it, and the double-click handler stops
                // it.
                _clickTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 600), DispatcherPriority.Normal,
                                                  MouseClickUpdate, Dispatcher);
                _clickTimer.Stop();

                // Created stopped; ShowLedPopup starts it.
                _ledTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 2), DispatcherPriority.Normal, BrightnessUpdate,
                                                Dispatcher);
                _ledTimer.Stop();

                _window.HardwareSelector.ControlChanged += m_hardwareSelector_ControlChangedRequested;

                SetFirstDisplay();
                CameraLoaded = true;
            }

            // Runs on every load, not just the first, so a paused recording shows its pause bar
            // again after the panel is reloaded.
            if (_currentControl != null)
            {
                PauseBar.Visibility = _currentControl.IsRecordPaused ? Visibility.Visible : Visibility.Collapsed;
                PausePopup.IsOpen = _currentControl.IsRecordPaused;
            }
        }

        /// <summary>
        /// On a power status change with a device bound, the hot-ground check runs again, and it
        /// only shows something when the machine is on AC power. On suspend the video is shut down
        /// and a stopped resume timer is created. On resume that timer is started, so
        /// ResumeLiveVideo rebuilds the capture control 5 seconds later. A resume without an
        /// earlier suspend does nothing.
        /// </summary>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            _logger.CreateLogEntry(ErrorSeverity.Debug, "HQLiveDetails.SystemEvents_PowerModeChanged",
                                   "PowerMode set to " + e.Mode, "PowerMode set to " + e.Mode);

            if (e.Mode == PowerModes.StatusChange && _currentSquid != null)
            {
                DisplayHotGroundMessage();
            }
            else if (e.Mode == PowerModes.Suspend)
            {
                // Stops any recording first, so files are finalised before the capture graph goes
                // away.
                ShutdownVideo();

                _resumeTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 5), DispatcherPriority.Normal,
                                                   ResumeLiveVideo, Dispatcher);
                _resumeTimer.Stop();
            }
            else if (e.Mode == PowerModes.Resume && _resumeTimer != null)
            {
                _resumeTimer.Start();
            }
        }

        /// <summary>
        /// Timer tick after a resume. The timer is stopped and dropped so the restart runs once per
        /// suspend and resume cycle.
        /// </summary>
        private void ResumeLiveVideo(object sender, EventArgs e)
        {
            if (_resumeTimer != null)
            {
                _resumeTimer.Stop();
            }

            RestartVideo();
            _resumeTimer = null;
        }

        /// <summary>
        /// The selector event is handled on the UI thread through BeginInvoke, because it rebuilds
        /// visual content. Recordings stop before any device changes, so their files close on the
        /// old control. The Squid is rebound or released from the event's device. When the video
        /// and audio devices both match the current control, the capture control is kept. Otherwise
        /// a new control replaces it.
        /// </summary>
        void m_hardwareSelector_ControlChangedRequested(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke((Action) (() =>
                {
                    var args = e as ControlOperationEventArgs;
                    if (args == null)
                        return;

                    // Both stop methods return early when their recording is not active, so
                    // calling both is harmless.
                    if (IsRecording())
                    {
                        StopRecordingUserVideo();
                        StopRecordingAutologVideo();
                    }

                    //sometimes when shutting down or power loss, SquidDevice will be null and theres nothing we can do
                    if (args.SquidDevice != null)
                    {
                        CreateSquid(args.SquidDevice);
                    }
                    else
                    {
                        ShutdownSquid(_currentSquid);
                    }

                    // Both devices must be non-null and equal to the current ones; if either the
                    // video or the audio changed, the capture control is rebuilt.
                    if (_currentControl != null && _currentControl.VideoCaptureDevice != null &&
                        _currentControl.VideoCaptureDevice == args.VideoDevice &&
                        _currentControl.AudioInputDevice != null && _currentControl.AudioInputDevice == args.AudioDevice)
                    {
                        return;
                    }

                    SetCurrentControl(CreateCaptureControl(args.VideoDevice, args.AudioDevice));
                }));
        }

        /// <summary>
        /// Initial display after the first load. A device binding is tried only when a Squid is
        /// present and the selected video device has the exact name checked here. A failed bind
        /// releases that Squid, and then a capture control is built for the selected devices either
        /// way.
        /// </summary>
        private void SetFirstDisplay()
        {
            if (_window == null)
            {
                return;
            }

            UpdateComputerBattery();

            // The && chain short-circuits, so CreateSquid runs only after the device and name
            // checks pass.
            if (_window.HardwareSelector.CurrentSquid != null && _window.HardwareSelector.CurrentVideo != null &&
                _window.HardwareSelector.CurrentVideo.Name == "LT1000 Video Camera"
                && !CreateSquid(_window.HardwareSelector.CurrentSquid))
            {
                ShutdownSquid(_window.HardwareSelector.CurrentSquid);
            }

            var captureControl = CreateCaptureControl(_window.HardwareSelector.CurrentVideo,
                                                        _window.HardwareSelector.CurrentAudio);
            SetCurrentControl(captureControl);
        }

        /// <summary>
        /// Final teardown. It detaches from settings and power events, stops the timers, forgets
        /// overlay ids, powers off the capture control and unbinds the device. _window is cleared
        /// last because the earlier steps still go through it.
        /// </summary>
        private void JobClosed(object sender, EventArgs e)
        {
            SystemData.CaptureSettings.PropertyChanged -= CaptureSettings_PropertyChanged;
            SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;

            if (_clockTimer != null)
            {
                _clockTimer.Stop();
            }

            if (_batteryTimer != null)
            {
                _batteryTimer.Stop();
            }

            if (_clickTimer != null)
            {
                _clickTimer.Stop();
            }

            // The overlay ids belong to controls that are about to be released.
            _countId.Clear();
            _timeId.Clear();
            _dateId.Clear();

            _window.JobClosed -= JobClosed;
            _window.JobClosing -= JobClosing;

            if (_currentControl != null)
            {
                _currentControl.MediaStopped -= m_currentControl_MediaStopped;
                _currentControl.RecordGraphStopped -= CapturePlayer_RecordGraphStopped;
                // Only the two events added in SetCurrentControl are removed here; the control is
                // powered off but not disposed on this path.
                _currentControl.PowerOff();
                _currentControl = null;
            }

            if (_currentSquid != null)
            {
                ShutdownSquid(_currentSquid);
            }

            if (_window.HardwareSelector != null)
            {
                _window.HardwareSelector.ControlChanged -= m_hardwareSelector_ControlChangedRequested;
            }

            _window = null;
        }

        /// <summary>
        /// Runs before JobClosed. Any pause countdown is dropped, and open recordings are stopped
        /// while the window and current segment are still reachable, so the data files and
        /// bookmarks can be written.
        /// </summary>
        private void JobClosing(object sender, EventArgs e)
        {
            try
            {
                if (_pauseTimer != null)
                {
                    _pauseTimer.Stop();
                    _pauseTimer = null;
                }

                if (_recordingUserVideo)
                {
                    StopRecordingUserVideo();
                }

                if (_recordingAutologVideo)
                {
                    StopRecordingAutologVideo();
                }
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ErrorSeverity.Exception, "jobClosing", ex.Message, "Error stopping recording video");
            }
        }

        /// <summary>
        /// Re-raised from the hosted capture control's Click with this control as the sender, so
        /// listeners don't depend on which capture control is current.
        /// </summary>
        public event EventHandler<EventArgs> Click;

        private void captureControl_Click(object sender, EventArgs e)
        {
            EventHandler<EventArgs> handler = Click;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Device responses are queued onto the UI thread, because the handlers change WPF
        /// controls. The try only covers the queuing; an exception inside a handler surfaces later
        /// on the dispatcher. Response types not listed here are ignored.
        /// </summary>
        private void m_squidDevice_ResponseAvailable(object sender, SquidResponseEventArgs e)
        {
            try
            {
                switch (e.ResponseType)
                {
                    case SquidResponseType.Count:
                        Dispatcher.BeginInvoke(new CountUpdateDelegate(UpdateCount), e.CountInCm);
                        break;
                    case SquidResponseType.DeviceState:
                        Dispatcher.BeginInvoke(new DeviceUpdateDelegate(UpdateDevice), e.Device, e.DeviceState);
                        break;
                    case SquidResponseType.LedBrightness:
                        Dispatcher.BeginInvoke(new LedUpdateDelegate(UpdateBrightness), e.BrightnessLevel);
                        break;
                    case SquidResponseType.CounterType:
                        Dispatcher.BeginInvoke(new CounterUpdateDelegate(UpdateCounter), e.CounterType);
                        break;
                    case SquidResponseType.PowerSource:
                        Dispatcher.BeginInvoke(new PowerUpdateDelegate(UpdatePowerSource), e.PowerSource);
                        break;
                    case SquidResponseType.Battery:
                        Dispatcher.BeginInvoke(new BatteryUpdateDelegate(UpdateBatteryPercent), e.BatteryLevel);
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ErrorSeverity.Exception, "ResponseAvailable", ex.Message,
                                       string.Format("Error updating LT1000 response: {0}", e.ResponseType));
            }
        }

        /// <summary>
        /// Finishes the user recording bookmark once the control reports the recording has stopped.
        /// A data file name is linked only when count frames were collected, and
        /// StopRecordingUserVideo writes that file under the same name. A thumbnail image is cut
        /// from the video, media info is read, and the bookmark is added to the job and shown in
        /// the tree. The bookmark field is cleared in every case so a later recording starts fresh.
        /// </summary>
        private void videoCapture_userRecordStopRequested(object sender, EventArgs e)
        {
            var captureControl = sender as D3dVideoCaptureControl;
            if (captureControl != null && _userVideoBookmark != null)
            {
                if (_userVideoFrames.Count > 0)
                {
                    _userVideoBookmark.RelativeDataFilePath = Path.GetFileNameWithoutExtension(_userVideoRecordPath) +
                                                              ".xml";
                }

                // The thumbnail is written into the segment folder and stored on the bookmark by
                // file name only, like the video path.
                string snapShot = Utilities.GetVideoImageFileName(_userVideoBookmark.RelativeVideoFilePath);
                Utilities.CreateImageFromVideo(Path.Combine(_userVideoBookmark.Segment.Path, snapShot),
                                                _userVideoBookmark.VideoFilePath);
                _userVideoBookmark.RelativeImageFilePath = snapShot;

                VideoFileInfo mediaInfo = null;
                Utilities.GetVideoMediaInfo(_userVideoBookmark.VideoFilePath, ref mediaInfo, _userVideoBookmark.MetaData);
                _userVideoBookmark.MediaFileInfo = mediaInfo;

                ((DatabaseJob)_window.Job).AddUserVideoCaptureBookmark(_userVideoBookmark, _userVideoBookmark.Segment,
                                                                       _userVideoBookmark.TimeStamp, _userVideoBookmark.Source);
                _window.JobDataViewer.ExpandNode(_userVideoBookmark.Segment);
            }
            else
            {
                _logger.CreateLogEntry(ErrorSeverity.Exception, "videoCapture_userRecordStopRequested",
                                       "Error control or _userVideoBookmark is null", "Error stopping user video");
            }

            _userVideoBookmark = null;
        }

        /// <summary>
        /// Autolog counterpart of the user stop handler, with the same steps on the autolog
        /// bookmark, frames and path.
        /// </summary>
        private void videoCapture_autologRecordStopRequested(object sender, EventArgs e)
        {
            var captureControl = sender as D3dVideoCaptureControl;
            if (captureControl != null && _autologBookmark != null)
            {
                if (_autologVideoFrames.Count > 0)
                {
                    _autologBookmark.RelativeDataFilePath = Path.GetFileNameWithoutExtension(_autologVideoRecordPath) +
                                                             ".xml";
                }

                string snapShot = Utilities.GetVideoImageFileName(_autologBookmark.RelativeVideoFilePath);
                Utilities.CreateImageFromVideo(Path.Combine(_autologBookmark.Segment.Path, snapShot),
                                                _autologBookmark.VideoFilePath);
                _autologBookmark.RelativeImageFilePath = snapShot;

                VideoFileInfo mediaInfo = null;
                Utilities.GetVideoMediaInfo(_autologBookmark.VideoFilePath, ref mediaInfo, _autologBookmark.MetaData);
                _autologBookmark.MediaFileInfo = mediaInfo;

                ((DatabaseJob)_window.Job).AddAutologVideoCaptureBookmark(_autologBookmark, _autologBookmark.Segment,
                                                                          _autologBookmark.TimeStamp, _autologBookmark.Source);
                _window.JobDataViewer.ExpandNode(_autologBookmark.Segment);
            }
            else
            {
                _logger.CreateLogEntry(ErrorSeverity.Exception, "videoCapture_autologRecordStopRequested",
                                       "Error control or _autologBookmark is null", "Error stopping autolog");
            }

            _autologBookmark = null;
        }

        /// <summary>
        /// Marks every overlay id of the current control as absent, so the next clock tick or count
        /// update inserts fresh overlays once the stream runs again. The handler can be raised off
        /// the UI thread, so it re-posts itself before touching the dictionaries.
        /// </summary>
        private void m_currentControl_MediaStopped(object sender, RoutedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action) (() => m_currentControl_MediaStopped(sender, e)));
                return;
            }

            if (_currentControl != null)
            {
                _timeId[_currentControl] = 0;
                _countId[_currentControl] = 0;
                _dateId[_currentControl] = 0;
            }
        }

        /// <summary>
        /// Applies capture setting changes to the live overlays on the UI thread. Rect changes move
        /// an existing overlay in place. A Show... flag change removes the overlay whichever way it
        /// changed; if the flag is now on, the next timer tick or count update inserts it again
        /// because its id is 0. CameraType switches PAL or NTSC on the named camera, unless the
        /// adjust window is open.
        /// </summary>
        private void CaptureSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action) (() => CaptureSettings_PropertyChanged(sender, e)));
                return;
            }

            if (e.PropertyName == "TimeRect")
            {
                if (_currentControl != null && _timeId.ContainsKey(_currentControl))
                {
                    AdjustTextArea(_timeId[_currentControl], SystemData.CaptureSettings.TimeRect,
                                   CenterAlignFormat);
                }
            }
            else if (e.PropertyName == "DateRect")
            {
                if (_currentControl != null && _dateId.ContainsKey(_currentControl))
                {
                    AdjustTextArea(_dateId[_currentControl], SystemData.CaptureSettings.DateRect,
                                   CenterAlignFormat);
                }
            }
            else if (e.PropertyName == "CountRect")
            {
                if (_currentControl != null && _countId.ContainsKey(_currentControl))
                {
                    AdjustTextArea(_countId[_currentControl], SystemData.CaptureSettings.CountRect,
                                   CenterAlignFormat);
                }
            }
            else if (e.PropertyName == "ShowTimeOverlay")
            {
                // Clearing the id to 0 is what lets TimeDateUpdate insert the overlay again if the
                // flag has been turned back on.
                if (_currentControl != null && _timeId.ContainsKey(_currentControl) && _timeId[_currentControl] > 0)
                {
                    _currentControl.RemoveText(_timeId[_currentControl]);
                    _timeId[_currentControl] = 0;
                }
            }
            else if (e.PropertyName == "ShowDateOverlay")
            {
                if (_currentControl != null && _dateId.ContainsKey(_currentControl) && _dateId[_currentControl] > 0)
                {
                    _currentControl.RemoveText(_dateId[_currentControl]);
                    _dateId[_currentControl] = 0;
                }
            }
            else if (e.PropertyName == "ShowCountOverlay")
            {
                if (_currentControl != null && _countId.ContainsKey(_currentControl) && _countId[_currentControl] > 0)
                {
                    _currentControl.RemoveText(_countId[_currentControl]);
                    _countId[_currentControl] = 0;
                }
            }
            else if (e.PropertyName == "CameraType")
            {
                // Skipped while the adjust window is visible, so the video standard does not
                // switch under its controls.
                if (_currentControl != null && (_captureAdjustWindow == null || (_captureAdjustWindow != null && !_captureAdjustWindow.IsVisible)))
                {
                    if (_captureDevice != null && _captureDevice.Name == "LT1000 Video Camera")
                    {
                        DvdTvFormat dvdTvFormat = SystemData.CaptureSettings.CameraType;

                        if (dvdTvFormat == DvdTvFormat.PAL)
                        {
                            _currentControl.SetToPAL();
                        }
                        else
                        {
                            _currentControl.SetToNTSC();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles every image the capture control delivers. It goes down one of these paths: save
        /// and close an open note preview; ignore it while an audio image is active; show it as the
        /// preview for a new recording; or save it as a numbered JPEG in the current segment. Note
        /// mode opens a modal NotePreview, AudioNote mode hands the file to the window, and other
        /// modes show an ImagePreview. Unless the path ends before a bookmark is written, the image
        /// becomes a bookmark with the frame number, count and notes. CurrentMode returns to
        /// Rotation afterwards.
        /// </summary>
        private void videoCapture_imageCaptured(object sender, RoutedEventArgs e)
        {
            if (_window.Job == null)
                return;

            /* new logic where the notepreview is open, and the note is saved quickly, the image is still captured
             * but we don't care about it, we just want to add the note, and then close the NotePreview
             */

            if (_notePreview != null && _notePreview.IsVisible)
            {
                _notePreview.SaveClose();
                return;
            }

            // An active audio image means this capture belongs to an audio note flow, so no image
            // bookmark is made.
            if (_window.AudioImage != null)
            {
                return; // dont add bookmark for audio
            }

            // The bookmark count stays 0 without a bound device, since _count is only meaningful
            // while one reports.
            var count = 0;

            if (_currentSquid != null)
            {
                count = _count;
            }

            // First image after a recording start: it goes to a temp file named by a new GUID and
            // into a non-modal preview labelled with the codec data and source. No bookmark or
            // segment file is created.
            if (_waitingForVideoImage)
            {
                DateTime imageTime = DateTime.Now;
                _waitingForVideoImage = false;

                ButtonSnap.Content = FindResource("RedCamera");

                string tempImageFile = Path.Combine(_tempFolderPath, Guid.NewGuid() + ".jpg");
                ((ImageCapturedEventArgs)e).ImageInfo.Image.Save(tempImageFile, ImageFormat.Jpeg);

                var visorWindow = new VideoPreview {Owner = Window.GetWindow(this)};
                visorWindow.SetData(tempImageFile, imageTime, _videoCaptureData,
                                    _snapshotSource == SnapshotSource.User ? "Video" : "Autolog");
                visorWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                visorWindow.Show();

                ButtonSnap.Content = FindResource("GrayCamera");
            }
            else
            {
                // Read before any dialog opens, so the image and its bookmark stay in the segment
                // that was current at capture time.
                Segment reportSegment = _window.JobDataViewer.CurrentSegment;

                var imageCapturedArgs = e as ImageCapturedEventArgs;
                if (imageCapturedArgs != null && imageCapturedArgs.ImageInfo.Image != null)
                {
                    DateTime imageTime = DateTime.Now;

                    // Note mode shows the red pencil and other modes the red camera while the
                    // image is being saved.
                    if (CurrentMode == ButtonMode.Note)
                    {
                        ButtonNote.Content = FindResource("RedPencil");
                    }
                    else
                    {
                        ButtonSnap.Content = FindResource("RedCamera");
                    }

                    // GetNextFileName picks a free "image" name with a .jpg extension in the
                    // segment folder, so earlier captures are not overwritten.
                    string imageDirectory = reportSegment.Path;
                    string imagePath = Path.Combine(imageDirectory, Utilities.GetNextFileName(imageDirectory, "image", ".jpg"));
                    string imageFileName = Path.GetFileName(imagePath);

                    imageCapturedArgs.ImageInfo.Image.Save(imagePath, ImageFormat.Jpeg);

                    string privateNote = "";
                    string publicNote = "";
                    FaultSubCode selectedFaultCode = null;
                    bool saved = true;

                    // ShowDialog blocks here until the note window closes; its Saved flag decides
                    // whether a bookmark is made, and its notes and fault code are copied before
                    // the reference is cleared.
                    if (CurrentMode == ButtonMode.Note)
                    {
                        _notePreview = new NotePreview {Owner = Window.GetWindow(this)};
                        _notePreview.SetData(imagePath, imageTime);
                        _notePreview.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        _notePreview.ShowDialog();

                        privateNote = _notePreview.PrivateNote;
                        publicNote = _notePreview.PublicNote;
                        saved = _notePreview.Saved;
                        selectedFaultCode = _notePreview.SelectedFaultCode;

                        ButtonNote.Content = FindResource("GrayPencil");
                        _notePreview = null;
                    }
                    else if (CurrentMode == ButtonMode.AudioNote)
                    {
                        // The audio note path creates its own entry through the window, so saved
                        // is cleared to stop a second, plain image bookmark.
                        _window.CreateAudioNote(imagePath, string.Empty, BookmarkSource.HandHeldLive);
                        saved = false;
                    }
                    else
                    {
                        // Non-modal preview, so capture keeps running; the icon goes back to gray
                        // at once.
                        var imageWindow = new ImagePreview {Owner = Window.GetWindow(this)};
                        imageWindow.SetData(imagePath, imageTime);
                        imageWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        imageWindow.Show();
                        ButtonSnap.Content = FindResource("GrayCamera");
                    }

                    // In Note mode this is false when the note window was closed without saving,
                    // and the JPEG stays on disk with no bookmark.
                    if (saved)
                    {
                        Bookmark imageBookmark = reportSegment.AddNewImageBookmark(imageFileName, string.Empty,
                                                                                    (int)imageCapturedArgs.ImageInfo.FrameNumber,
                                                                                    count, BookmarkSource.HandHeldLive, imageTime);
                        _window.JobDataViewer.ExpandNode(reportSegment);

                        if (selectedFaultCode != null)
                            imageBookmark.FaultCodes.Add(selectedFaultCode.Clone());

                        if (!string.IsNullOrEmpty(privateNote))
                        {
                            imageBookmark.PrivateNote = privateNote;
                        }

                        if (!string.IsNullOrEmpty(publicNote))
                        {
                            imageBookmark.Note = publicNote;
                        }

                        _window.JobDataViewer.BringIntoView(imageBookmark);
                    }

                    // Resets modes such as AudioNote that were set for this single capture.
                    CurrentMode = ButtonMode.Rotation;
                }
                else
                {
                    _logger.CreateLogEntry(ErrorSeverity.Exception, "videoCapture_imageCaptured",
                                            "Error imageargs are null", "Error creating image");
                }
            }
        }

        /// <summary>
        /// Routes device key presses on the UI thread. In Alert mode only the five navigation keys
        /// act, and they drive the open dialog. Without a capture control, nothing else runs. The
        /// Power key first asks the device to cancel its own power-off; a failure is logged and
        /// SetPower still runs.
        /// </summary>
        private void SquidDevice_KeyPressed(object sender, KeypressEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new EventHandler<KeypressEventArgs>(SquidDevice_KeyPressed), sender, e);
                return;
            }

            // In this mode every key except the navigation keys is dropped, so a snapshot or
            // recording can't start behind a modal alert.
            if (CurrentMode == ButtonMode.Alert)
            {
                switch (e.KeyCode)
                {
                    case SquidKeyCode.Right:
                        SetRight();
                        break;
                    case SquidKeyCode.Left:
                        SetLeft();
                        break;
                    case SquidKeyCode.Select:
                        SetSelect();
                        break;
                    case SquidKeyCode.Up:
                        SetUp();
                        break;
                    case SquidKeyCode.Down:
                        SetDown();
                        break;
                }
                return;
            }

            if (_currentControl == null)
            {
                return;
            }

            // Every press type except LongPress goes through the default branch. That covers normal
            // key actions, so one hold never triggers them more than once.
            switch (e.KeyPressType)
            {
                default:
                    switch (e.KeyCode)
                    {
                        case SquidKeyCode.Camera:
                            TakeSnapshot();
                            break;
                        case SquidKeyCode.UserVideo:
                            UserRecordButton();
                            break;
                        case SquidKeyCode.Microphone:
                            ToggleMicrophone();
                            break;
                        case SquidKeyCode.AutologVideo:
                            TakeAutologVideo();
                            break;
                        case SquidKeyCode.Rotate:
                            RotateVideo(RotateVideoStep);
                            break;
                        case SquidKeyCode.Zero:
                            ToggleCountType();
                            break;
                        case SquidKeyCode.LedBrightness:
                            CycleLedBrightness();
                            break;
                        case SquidKeyCode.Sonde:
                            ToggleSonde();
                            break;
                        case SquidKeyCode.Play:
                            SetPlay();
                            break;
                        case SquidKeyCode.Menu:
                            SetMenu();
                            break;
                        case SquidKeyCode.Browse:
                            SetBrowse();
                            break;
                        case SquidKeyCode.Text:
                            TakeNote();
                            break;
                        case SquidKeyCode.Right:
                            SetRight();
                            break;
                        case SquidKeyCode.Left:
                            SetLeft();
                            break;
                        case SquidKeyCode.Select:
                            SetSelect();
                            break;
                        case SquidKeyCode.Up:
                            SetUp();
                            break;
                        case SquidKeyCode.Down:
                            SetDown();
                            break;
                        case SquidKeyCode.Power:
                            try
                            {
                                if (_currentSquid != null)
                                    _currentSquid.CancelPowerOff(9);
                            }
                            catch (Exception ex)
                            {
                                _logger.CreateLogEntry(ErrorSeverity.Exception, "SquidDevice_KeyPressed", ex.Message,
                                                       "Error cancelling power off, communication failed");
                            }
                            SetPower();
                            break;
                    }
                    break;
                // A LongPress event triggers only the alternate actions: centring the view, taking an
                // audio note snapshot, or zeroing the count.
                case KeyEventType.LongPress:
                    //most keys ignore press events and only respond to release events to prevent multiple images
                    switch (e.KeyCode)
                    {
                        case SquidKeyCode.Rotate:
                            CenterVideo();
                            break;
                        case SquidKeyCode.Camera:
                            CurrentMode = ButtonMode.AudioNote;
                            TakeSnapshot();
                            break;
                        case SquidKeyCode.Zero:
                            ZeroCount();
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Converts fractional overlay coordinates into pixels of the current video. The rectangle
        /// runs from the left offset to the right edge of the frame. For example, with a 720x480
        /// video, left 0.05, top 0.9 and height 0.08 give X 36, Y 432, width 684 and height 38.4.
        /// </summary>
        Rect GetDesiredRect(double leftPercent, double topPercent, double desiredHeightPercent)
        {
            var r = new Rect();
            
            var width = _currentControl.VideoWidth;
            var height = _currentControl.VideoHeight;

            r.X = leftPercent*width;
            r.Y = topPercent*height;
            r.Width = width - r.X;
            r.Height = (desiredHeightPercent*height);

            return r;
        }

        /// <summary>
        /// Font height is the fraction of the video height, truncated and clamped to the native
        /// font cache limits. Outlining is requested only above 20 pixels, measured before the
        /// clamp. For example, 480 x 0.08 gives 38, so the text is outlined.
        /// </summary>
        int GetDesiredFontHeight(double desiredHeightPercent, out bool shouldOutline)
        {
            var height = (int)(_currentControl.VideoHeight * desiredHeightPercent);
            shouldOutline = (height > 20);

            if (height < NativeFontCache.MinFontHeight)
                return NativeFontCache.MinFontHeight;
            if (height > NativeFontCache.MaxFontHeight)
                return NativeFontCache.MaxFontHeight;

            return height;
        }

        /// <summary>
        /// Formats a count in centimetres in the job's distance units and precision. The default
        /// branch passes centimetres straight through without conversion. A relative count is
        /// wrapped in parentheses, so the same reading looks like "(x)" rather than "x". Without a
        /// window it returns an empty string.
        /// </summary>
        private string GetCountString(int count, bool relativeCount)
        {
            if (_window == null)
                return string.Empty;

            string countString;
            switch (_window.Job.DistanceDisplayUnits)
            {
                case DistanceDisplayUnits.Meters:
                    countString =
                        Utilities.GetDistanceDisplayString(Utilities.CentimetersToMeters(count),_window.Job.DistanceDisplayUnits,_window.Job.DistanceDisplayPrecision,true);
                    break;
                case DistanceDisplayUnits.Feet:
                    countString =
                        Utilities.GetDistanceDisplayString(Utilities.CentimetersToFeet(count), _window.Job.DistanceDisplayUnits, _window.Job.DistanceDisplayPrecision, true);
                    break;
                case DistanceDisplayUnits.Inches:
                    countString =
                        Utilities.GetDistanceDisplayString(Utilities.CentimetersToInches(count), _window.Job.DistanceDisplayUnits, _window.Job.DistanceDisplayPrecision, true);
                    break;
                default:
                    countString =
                        Utilities.GetDistanceDisplayString(count, _window.Job.DistanceDisplayUnits, _window.Job.DistanceDisplayPrecision, true);
                    break;

            }

            if (relativeCount)
            {
                return string.Format("({0})", countString);
            }

            return string.Format("{0}", countString);
        }

        /// <summary>
        /// Moves and resizes an existing overlay to a new fractional rect. An id of 0 means no
        /// overlay exists, so there is nothing to adjust. The outline is applied only when the
        /// update succeeded, and it turns on or off with the new font height.
        /// </summary>
        private void AdjustTextArea(uint textId, Rect newRect, uint formatFlags)
        {
            if (textId <= 0)
                return;

            var shouldOutline = false;
            var success = _currentControl.UpdateTextProperties(textId, GetDesiredRect(newRect.X,newRect.Y,newRect.Height), 
                                                               new FontFamily("Arial"), GetDesiredFontHeight(newRect.Height,out shouldOutline),
                                                               true, true, formatFlags, Colors.White, Colors.Black);
            if (success)
                _currentControl.SetTextOutline(textId, shouldOutline, 1);
        }

        /// <summary>
        /// Binds a Squid device. It returns true without doing anything when the device is already
        /// bound. It returns false when the device path is not in the hardware manager's list, when
        /// no window is left, or when any device call throws; in the last case the device is also
        /// released. On success the handlers move from the old device to the new one. The UI then
        /// picks up the device's brightness, microphone, sonde, counter, battery and power source,
        /// and the job is stamped with device details.
        /// </summary>
        private bool CreateSquid(TaldaVo.Squid.Squid squid)
        {
            DisplayHotGroundMessage();

            // The hot-ground check above runs even for a device that is already bound.
            if (_currentSquid != null && _currentSquid == squid)
            {
                return true;
            }

            // The path comparison lets a device object from the selector match the instance the
            // hardware manager tracks.
            bool squidPresent = false;
            foreach (var s in HardwareManager.Instance.Squids)
            {
                if (s.DevicePath == squid.DevicePath)
                {
                    squidPresent = true;
                }
            }

            if (!squidPresent)
                return false;

            try
            {
                if (_currentSquid != null)
                {
                    _currentSquid.KeyPressed -= SquidDevice_KeyPressed;
                    _currentSquid.ResponseAvailable -= m_squidDevice_ResponseAvailable;
                }
                _currentSquid = squid;
                _currentSquid.KeyPressed += SquidDevice_KeyPressed;
                _currentSquid.ResponseAvailable += m_squidDevice_ResponseAvailable;

                // The device's brightness becomes the cached value that StepLedBrightness and
                // CycleLedBrightness build on.
                _brightness = _currentSquid.GetLedBrightnessPercentage();
                //temporary fix for squid
                if (_brightness <= 0)
                    _brightness = MaxLedBrightness;
                SliderBright.Value = _brightness;

                if (_currentSquid.GetDeviceState(SquidDevice.Microphone) == SquidDeviceState.On)
                {
                    ButtonMic.Content = FindResource("OrangeMic");
                    _micMuted = false;
                }
                else
                {
                    ButtonMic.Content = FindResource("GrayMicOff");
                    _micMuted = true;
                }

                var sondeState = _currentSquid.GetDeviceState(SquidDevice.Sonde);
                ButtonSonde.Content = sondeState == SquidDeviceState.On
                                          ? FindResource("GreenSonde")
                                          : FindResource("GraySonde");

                // Only the relative case is applied here; the absolute look is left for
                // UpdateCounter when the device reports its type.
                if (_currentSquid.GetCounterType() == SquidCounterType.Relative)
                {
                    ButtonZero.Content = FindResource("RedZero");
                    _relativeCount = true;
                }

                UpdateBatteryPercent(_currentSquid.GetBatteryLevel());
                UpdatePowerSource(_currentSquid.GetPowerSource());

                // The handlers stay attached even when this returns false.
                if (_window == null)
                    return false;

                try
                {
                    // HasChanged is reset after the device details are written, so binding a
                    // device doesn't mark the job as modified. Errors here are printed and not
                    // treated as a failed bind.
                    Job job = _window.Job;
                    job.Version = _currentSquid.GetFirmwareVersion();
                    job.Serial = _currentSquid.DeviceSerialNumber;
                    job.Source = "LT1000";
                    job.HasChanged = false;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ErrorSeverity.Exception, "CreateSquid", ex.Message,
                                       "Error starting count on the LT1000");
                ShutdownSquid(squid);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows the hot-ground warning as a modal checkbox alert, at most once per instance. It
        /// appears only on AC power and while the preference allows it. Alert mode is set for the
        /// duration so the device keys can work the dialog. A ticked box turns the preference off
        /// for later sessions.
        /// </summary>
        private void DisplayHotGroundMessage()
        {
            if (System.Windows.Forms.SystemInformation.PowerStatus.PowerLineStatus == System.Windows.Forms.PowerLineStatus.Online &&
                SystemData.Preferences.ShowHotGroundMessage && !_hasShownAlert)
            {
                // A warning already on screen is left as is; the method is reached again from
                // CreateSquid and from power status events.
                if (_checkAlert != null && _checkAlert.IsVisible)
                {
                    return;
                }

                _checkAlert = TaldaVo.ConnectLink.Gui.Windows.Alert.CheckboxAlert(Window.GetWindow(this),
                                                                          LocaleSelector.Instance.Strings["Warning"],
                                                                          LocaleSelector.Instance.Strings[
                                                                              "HotGroundMessage"], LocaleSelector.Instance.Strings["DontShowAgain"], LocaleSelector.Instance.Strings["MoreInformation"], "http://support.example/hot-ground-warning");
                CurrentMode = ButtonMode.Alert;
                _checkAlert.ShowDialog();
                _hasShownAlert = true;
                SystemData.Preferences.ShowHotGroundMessage = !_checkAlert.CheckResult;
                _checkAlert = null;
                CurrentMode = ButtonMode.Rotation;
            }
        }

        /// <summary>
        /// Releases the bound device. The battery popups close even when nothing is bound.
        /// _currentSquid is cleared whichever instance is passed, and the handlers come off the
        /// passed instance.
        /// </summary>
        private void ShutdownSquid(TaldaVo.Squid.Squid squid)
        {
            try
            {
                SquidBattery.ClosePopups();

                if (_currentSquid == null || squid == null)
                    return;

                _currentSquid = null;
                squid.ResponseAvailable -= m_squidDevice_ResponseAvailable;
                squid.KeyPressed -= SquidDevice_KeyPressed;
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ErrorSeverity.Exception, "ShutdownSquid", ex.Message,
                                       "Error shutting down LT1000");
            }
        }

        /// <summary>
        /// Matches the button tray to the current control and device. Without a control the tray,
        /// count and battery hide. The named camera shows its count, battery, sonde, brightness and
        /// zero controls, and other cameras hide them. For a microphone other than the device's
        /// own, the mic icon follows the control's mute state; the device microphone is updated by
        /// device responses instead.
        /// </summary>
        private void SetControls()
        {
            if (_currentControl == null)
            {
                ButtonTray.Visibility = Visibility.Collapsed;
                CountBorder.Visibility = Visibility.Collapsed;
                SquidBattery.Visibility = Visibility.Collapsed;
                SquidBattery.ClosePopups();
                return;
            }

            if (ButtonTray.Visibility == Visibility.Collapsed)
            {
                ButtonTray.Visibility = Visibility.Visible;
            }

            if (_captureDevice != null && _captureDevice.Name == "LT1000 Video Camera")
            {
                CountBorder.Visibility = Visibility.Visible;
                SquidBattery.Visibility = Visibility.Visible;
                ButtonSonde.Visibility = Visibility.Visible;
                ButtonBrightness.Visibility = Visibility.Visible;
                ButtonZero.Visibility = Visibility.Visible;
            }
            else
            {
                CountBorder.Visibility = Visibility.Collapsed;
                SquidBattery.Visibility = Visibility.Collapsed;
                SquidBattery.ClosePopups();
                ButtonSonde.Visibility = Visibility.Collapsed;
                ButtonBrightness.Visibility = Visibility.Collapsed;
                ButtonZero.Visibility = Visibility.Collapsed;
            }

            if (_audioDevice != null && _audioDevice.Name != "LT1000 Microphone")
            {
                bool mute = _currentControl.Mute;
                if (mute)
                {
                    ButtonMic.Content = FindResource("GrayMicOff");
                    _micMuted = true;
                }
                else
                {
                    ButtonMic.Content = FindResource("OrangeMic");
                    _micMuted = false;
                }
            }

            ButtonTray.IsEnabled = (_currentControl != null);
        }

        /// <summary>
        /// Builds a capture control for the given devices in the display mode from the preferences.
        /// CheckOpenControls runs before the new control is created, using the chosen devices. Only
        /// the click, image and record-stop events are wired here; SetCurrentControl adds
        /// media-stopped and record-graph handlers when it installs the control.
        /// </summary>
        private D3dVideoCaptureControl CreateCaptureControl(VideoCaptureDevice captureDevice, AudioInputDevice audioDevice)
        {
            var mode = SystemData.Preferences.MediaDisplayMode;

            AppLauncher.Instance.CheckOpenControls(_window, captureDevice, audioDevice, false);

            var newControl = new D3dVideoCaptureControl
            {
                AudioInputDevice = audioDevice,
                VideoCaptureDevice = captureDevice,
                VideoDisplayMode = mode
            };

            newControl.Click += captureControl_Click;
            newControl.ImageCaptured += videoCapture_imageCaptured;
            newControl.UserRecordStopRequested += videoCapture_userRecordStopRequested;
            newControl.AutologRecordStopRequested += videoCapture_autologRecordStopRequested;

            return newControl;
        }

        /// <summary>
        /// Unwires the handlers added in CreateCaptureControl and the media-stopped handler, then
        /// powers off and disposes the control.
        /// </summary>
        private void ShutdownCaptureControl(D3dVideoCaptureControl captureControl)
        {
            if (captureControl == null)
                return;

            captureControl.MediaStopped -= m_currentControl_MediaStopped;

            captureControl.Click -= captureControl_Click;
            captureControl.ImageCaptured -= videoCapture_imageCaptured;
            captureControl.UserRecordStopRequested -= videoCapture_userRecordStopRequested;
            captureControl.AutologRecordStopRequested -= videoCapture_autologRecordStopRequested;

            captureControl.PowerOff();
            captureControl.Dispose();
        }

        /// <summary>
        /// Installs a control as the visible camera. An open adjust window is cancelled first so
        /// its adjustments revert against the old control. The old control is shut down, the
        /// selector's "none" devices become null, and the chosen devices are published to the
        /// window. With no video device no control is shown, and the data viewer selects the first
        /// bookmark, then the first segment, then the job. An audio connection failure shows an
        /// error and switches audio to none.
        /// </summary>
        private void SetCurrentControl(D3dVideoCaptureControl control)
        {
            if (control == null)
            {
                _logger.CreateLogEntry(ErrorSeverity.Exception, "SetCurrentControl", "Capture control is invalid", "");
                return;
            }

            if (_captureAdjustWindow != null)
            {
                captureAdjust_CancelClicked(null, EventArgs.Empty);
            }

            if (_currentControl != null)
            {
                ShutdownCaptureControl(_currentControl);
                _currentControl = null;
            }

            //Deal with the none triplet
            if (control.AudioInputDevice == _window.HardwareSelector.audioNone)
            {
                control.AudioInputDevice = null;
            }

            if (control.VideoCaptureDevice == _window.HardwareSelector.videoNone)
            {
                control.VideoCaptureDevice = null;
                _window.HardwareSelector.CameraContent = null;
            }

            // Cached for SetControls, ToggleMicrophone and CameraType changes, which check these
            // device names.
            _audioDevice = control.AudioInputDevice;
            _captureDevice = control.VideoCaptureDevice;

            _window.CurrentCapture = _captureDevice;
            _window.CurrentAudio = _audioDevice;

            // The control was built for a device that is not set, so it is dropped.
            if (_captureDevice == null)
                control = null;

            try
            {
                //We do a check for the a nonnull control after we did the null check above becuase a
                //camera may have been niovel in the selector, in that case we want to null out the 
                //display but not open up a new player
                if (control != null)
                {
                    VideoSettingsBtn.IsEnabled = true;
                    VideoSettingsBtn.Opacity = 1;
                    // A control that is already powered on, for example one reused from the
                    // selector, is not powered on again.
                    if (control.PowerState == D3dVideoCaptureControl.PowerButtonState.Off)
                    {
                        control.PowerOn();
                    }

                    CurrentCamera.Content = control;
                    _currentControl = control;

                    // The named camera takes its PAL or NTSC format from the capture settings each
                    // time it is installed.
                    if (_captureDevice != null && _captureDevice.Name == "LT1000 Video Camera")
                    {
                        DvdTvFormat dvdTvFormat = SystemData.CaptureSettings.CameraType;

                        if (dvdTvFormat == DvdTvFormat.PAL)
                        {
                            _currentControl.SetToPAL();
                        }
                        else
                        {
                            _currentControl.SetToNTSC();
                        }
                    }
                    _currentControl.MediaStopped += m_currentControl_MediaStopped;
                    _currentControl.RecordGraphStopped += CapturePlayer_RecordGraphStopped;
                }
                else
                {
                    CurrentCamera.Content = null;
                    _window.JobDataViewer.SelectFirstItem();

                    if (_window.Job.AllBookmarks.Count > 0)
                    {
                        _window.JobDataViewer.SelectFirstBookmark();
                    }
                    else if (_window.Job.Segments.Count > 0)
                    {
                        _window.JobDataViewer.SelectFirstSegment();
                    }
                    else
                    {
                        _window.JobDataViewer.SelectJob();
                    }

                    VideoSettingsBtn.IsEnabled = false;
                    VideoSettingsBtn.Opacity = 0.8;
                }

                SetControls();
            }
            catch (AudioConnectionFailedException ex)
            {
                string deviceName;
                if (control != null && control.AudioInputDevice != null)
                {
                    deviceName = " '" + control.AudioInputDevice.Name + "'";
                }
                else
                {
                    deviceName = "";
                }
                string audioError = string.Format(LocaleSelector.GetValue("AudioError"), deviceName);
                TaldaVo.ConnectLink.Gui.Windows.Alert.ShowSevereMessage(_window, "AudioErrorTitle", audioError, new[] { "OK" });
                _window.HardwareSelector.SetAudioNone();
            }
        }

        /// <summary>
        /// Raised when a record graph stops on its own. The matching recording is finalised, then
        /// restarted at once when the settings allow it, or only if the user answers Yes. On the
        /// automatic path the restart comes before the 10-second timed notice, so recording resumes
        /// while the notice is still on screen. Alert mode covers the notice so device keys can
        /// dismiss it.
        /// </summary>
        private void CapturePlayer_RecordGraphStopped(object sender, GraphStopEventArgs e)
        {
            if (e.GraphNumber == AutologRecordGraphId) //autolog
            {
                Trace.WriteLine("AUTOLOG STOP");
                _logger.CreateLogEntry(ErrorSeverity.Debug, "CapturePlayer_RecordGraphStopped",
                                       "Autolog recording has been stopped automatically by the record graph", "");
                StopRecordingAutologVideo();
            }
            else if (e.GraphNumber == UserRecordGraphId) //user video
            {
                Trace.WriteLine("USER STOP");
                _logger.CreateLogEntry(ErrorSeverity.Debug, "CapturePlayer_RecordGraphStopped",
                                       "User video recording has been stopped automatically by the record graph", "");
                StopRecordingUserVideo();
            }

            // Any graph number other than the autolog id picks the user video message.
            var warningMessage = e.GraphNumber == AutologRecordGraphId
                                     ? LocaleSelector.Instance.Strings["HQLive_AutoStop_AutoLog"]
                                     : LocaleSelector.Instance.Strings["HQLive_AutoStop_UserVideo"];

            if (SystemData.CaptureSettings.RestartRecordingWhenFull)
            {
                warningMessage += Environment.NewLine + LocaleSelector.Instance.Strings["HQLive_AutoStopAutoResume"];
                var timedAlert = TaldaVo.ConnectLink.Gui.Windows.Alert.TimedMessage(_window, "HQ Live", warningMessage, new[] { "OK" }, 10);
                _logger.CreateLogEntry(ErrorSeverity.Debug, "CapturePlayer_RecordGraphStopped", "Automatically starting new video recording", "");

                if (e.GraphNumber == UserRecordGraphId)
                {
                    StartRecordingUserVideo();
                }
                else if (e.GraphNumber == AutologRecordGraphId)
                {
                    StartRecordingAutologVideo();
                }

                CurrentMode = ButtonMode.Alert;
                timedAlert.ShowDialog();
                CurrentMode = ButtonMode.Rotation;
            }
            else
            {
                warningMessage += Environment.NewLine + LocaleSelector.Instance.Strings["HQLive_AutoStopQuestionResume"];

                // Button index 0 is "Yes".
                if (TaldaVo.ConnectLink.Gui.Windows.Alert.ShowMessage(_window, "HQ Live", warningMessage, new[] { "Yes", "No" }) == 0)
                {
                    _logger.CreateLogEntry(ErrorSeverity.Debug, "CapturePlayer_RecordGraphStopped", "Starting new video per user request", "");

                    if (e.GraphNumber == UserRecordGraphId)
                    {
                        StartRecordingUserVideo();
                    }
                    else if (e.GraphNumber == AutologRecordGraphId)
                    {
                        StartRecordingAutologVideo();
                    }
                }
            }
        }

        /// <summary>
        /// Stops both recordings, removes the camera from view, and disposes the control.
        /// SetControls then hides the tray because no control is left.
        /// </summary>
        public void ShutdownVideo()
        {
            if (_recordingUserVideo)
            {
                StopRecordingUserVideo();
            }

            if (_recordingAutologVideo)
            {
                StopRecordingAutologVideo();
            }

            CurrentCamera.Content = null;
            ShutdownCaptureControl(_currentControl);
            _currentControl = null;
            SetControls();
        }

        /// <summary>
        /// Rebuilds the capture control from the selector's current devices, but only when both a
        /// video and an audio device are selected. _currentControl is cleared first, so
        /// SetCurrentControl does not shut down a control that ShutdownVideo has already disposed.
        /// </summary>
        public void RestartVideo()
        {
            var videoCaptureDevice = _window.HardwareSelector.CurrentVideo;
            var audioInputDevice = _window.HardwareSelector.CurrentAudio;

            if (videoCaptureDevice != null && audioInputDevice != null)
            {
                _currentControl = null;
                SetCurrentControl(CreateCaptureControl(videoCaptureDevice, audioInputDevice));
            }
        }

        /// <summary>
        /// Checks free space on the drive of the current segment and warns below 512,000,000 bytes
        /// with a 10-second alert. It returns true only when the user picks "Stop" (button index
        /// 1). If the check itself fails, it returns false and recording goes ahead. For example,
        /// 300,000,000 bytes shows as "293.0 MB" and triggers the warning.
        /// </summary>
        private bool NotifyIfLowDisk()
        {
            var cancelStart = false;
            try
            {
                ulong diskSpace = DirectoryEx.GetDiskSpace(new DirectoryInfo(_window.JobDataViewer.CurrentSegment.Path));
                string diskSpaceString;
                if (diskSpace > 1073741824) //1GB
                {
                    diskSpaceString = (diskSpace/1073741824.0).ToString("0.0") + " GB";
                }
                else
                {
                    diskSpaceString = (diskSpace/1024000.0).ToString("0.0") + " MB";
                }

                if (diskSpace < 512000000) //512MB
                {
                    string warningMessage = string.Format(LocaleSelector.Instance.Strings["HQLive_WarnLowDisk"],
                                                          Path.GetPathRoot(
                                                              _window.JobDataViewer.CurrentSegment.Path),
                                                          diskSpaceString);

                    CurrentMode = ButtonMode.Alert;
                    var alert = TaldaVo.ConnectLink.Gui.Windows.Alert.TimedMessage(_window, "Warning",
                                                                           warningMessage, new[] { "Continue", "Stop" }, 10);
                    alert.ShowDialog();
                    CurrentMode = ButtonMode.Rotation;

                    cancelStart = 1 == alert.ButtonResult;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return cancelStart;
        }

        /// <summary>
        /// Starts a user recording. The order is: disk check, prevent sleep, set the flag and red
        /// icon, turn on the device record LED, request a preview image, choose the file name, set
        /// up the encoder, then start the graph and build the start bookmark from the control's own
        /// start count and time. If any step throws, the flag, icon, sleep state and LED are rolled
        /// back.
        /// </summary>
        private void StartRecordingUserVideo()
        {
            try
            {
                //check if we have enough room
                if (NotifyIfLowDisk())
                {
                    _recordingUserVideo = false;
                    return;
                }

                Utilities.PreventSleep();
                _recordingUserVideo = true;
                ButtonUserVideo.Content = FindResource("RedVideo");

                if (_currentSquid != null)
                {
                    try
                    {
                        _currentSquid.SetRecordLedState(SquidDeviceState.On);
                    }
                    catch (Exception ex)
                    {
                        _logger.CreateLogEntry(ex, "StartRecordingUserVideo", "Error setting Record LED", ex.Message);
                    }
                }

                var videoCodec = SystemData.CaptureSettings.Codec;

                // The flag set before GetSnapshot makes videoCapture_imageCaptured show the
                // resulting frame as the recording preview.
                _waitingForVideoImage = true;
                _videoCaptureData = videoCodec + ": " + SystemData.CaptureSettings.UserFrameRate + " fps";
                _snapshotSource = SnapshotSource.User;
                _currentControl.GetSnapshot(false);

                var count = 0;

                // Frames are cleared only when a device is bound, because only device count
                // responses add to them.
                if (_currentSquid != null)
                {
                    _userVideoFrames.Clear();
                    count = _count;
                }

                string recordFileExtension = string.Empty;
                string recordFileNameWithoutExtension = string.Empty;
                // Codecs other than these two leave both name parts empty.
                switch (videoCodec)
                {
                    case VideoCodec.Mpeg4:
                        recordFileNameWithoutExtension = "user-mpeg4";
                        recordFileExtension = ".avi";
                        break;
                    case VideoCodec.MJPEG:
                        recordFileNameWithoutExtension = "user-mjpeg";
                        recordFileExtension = ".avi";
                        break;
                }

                _userVideoRecordPath = Utilities.GetNextFileName(_window.JobDataViewer.CurrentSegment.Path,
                                                                     recordFileNameWithoutExtension, recordFileExtension);

                // The encoder's quantizer is derived from the quality setting as 31 minus quality,
                // with a floor of 1. For example, quality 25 gives 6, and quality 31 or more gives
                // 1.
                Utilities.SelectFfdshowEncoderCodec(videoCodec);
                var quality = SystemData.CaptureSettings.GetUserVideoQualitySetting(videoCodec);
                var quantVal = 31 - quality;
                if (quantVal <= 0)
                {
                    quantVal = 1;
                }
                Utilities.AdjustEncodingQuantizationValue((uint) quantVal);
                _currentControl.UserRecordStart(Path.Combine(_window.JobDataViewer.CurrentSegment.Path,
                                                                 _userVideoRecordPath), count, DateTime.Now);
                var startCount = _currentControl.UserStartCount;
                var startTime = _currentControl.UserStartTime;

                // The bookmark uses the control's start values, which can differ from the count
                // and time passed in.
                _userVideoBookmark = new Bookmark
                    {
                        Segment = _window.JobDataViewer.CurrentSegment,
                        Source = BookmarkSource.HandHeldLive,
                        CountInCentimeters = startCount,
                        TimeStamp = startTime,
                        DistanceDisplayPrecision = _window.Job.DistanceDisplayPrecision,
                        DistanceDisplayUnits = _window.Job.DistanceDisplayUnits,
                        RelativeVideoFilePath = Path.GetFileName(_userVideoRecordPath)
                    };
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ex, "StartRecordingUserVideo", "Error starting user video record", ex.Message);
                _recordingUserVideo = false;
                ButtonUserVideo.Content = FindResource("GrayVideo");
                Utilities.ResumeSleep();
                if (_currentSquid != null)
                {
                    try
                    {
                        _currentSquid.SetRecordLedState(SquidDeviceState.Off);
                    }
                    catch (Exception e)
                    {
                        _logger.CreateLogEntry(e, "StartRecordingUserVideo", "Error setting Record LED", e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Stops a user recording if one is active. Sleep is allowed again before the stop is
        /// attempted. After stopping the graph, the collected count frames go to an XML file named
        /// after the video. The flag and icon reset only when that succeeds. The record LED is
        /// switched off even if the stop failed. The bookmark itself is completed later by
        /// videoCapture_userRecordStopRequested.
        /// </summary>
        public void StopRecordingUserVideo()
        {
            if (!_recordingUserVideo)
                return;

            Utilities.ResumeSleep();

            try
            {
                _currentControl.UserRecordStop();

                if (_userVideoFrames.Count > 0)
                {
                    VideoDataFile.CreateDataFile(_userVideoFrames.AsReadOnly(),
                                               Path.Combine(_window.JobDataViewer.CurrentSegment.Path,
                                                            Path.GetFileNameWithoutExtension(_userVideoRecordPath) +
                                                            ".xml"), false);
                }
                ButtonUserVideo.Content = FindResource("GrayVideo");
                _recordingUserVideo = false;
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ex, "StopRecordingUserVideo", "Error stopping current user video control",
                                       ex.Message);
            }

            if (_currentSquid != null)
            {
                try
                {
                    _currentSquid.SetRecordLedState(SquidDeviceState.Off);
                }
                catch (Exception ex)
                {
                    _logger.CreateLogEntry(ex, "StopRecordingUserVideo", "Error setting Record LED", ex.Message);
                }
            }
        }

        /// <summary>
        /// Starts an autolog recording, always as MJPEG in a file named from "auto-mjpeg" with an
        /// .avi extension, using the autolog quality setting. The steps match the user recording,
        /// without the record LED or the encoder selection. AutologVideoFrameRate only feeds the
        /// preview label. A failure resets the flag, icon and sleep state.
        /// </summary>
        private void StartRecordingAutologVideo()
        {
            try
            {
                //check if we have enough room
                if (NotifyIfLowDisk())
                {
                    _recordingAutologVideo = false;
                    return;
                }

                Utilities.PreventSleep();
                _recordingAutologVideo = true;
                ButtonLogger.Content = FindResource("RedLogger");

                _waitingForVideoImage = true;
                _videoCaptureData = VideoCodec.MJPEG + ": " + AutologVideoFrameRate + " fps";

                _snapshotSource = SnapshotSource.Autolog;
                _currentControl.GetSnapshot(false);

                if (_currentSquid != null)
                {
                    _autologVideoFrames.Clear();
                }

                string recordFileExtension = ".avi";
                string recordFileNameWithoutExtension = "auto-mjpeg";

                var count = 0;
                if (_currentSquid != null)
                {
                    _autologVideoFrames.Clear();
                    count = _count;
                }

                _autologVideoRecordPath = Utilities.GetNextFileName(_window.JobDataViewer.CurrentSegment.Path,
                                                                        recordFileNameWithoutExtension,
                                                                        recordFileExtension);

                _currentControl.AutologRecordStart(
                    Path.Combine(_window.JobDataViewer.CurrentSegment.Path, _autologVideoRecordPath),
                    VideoCodec.MJPEG, count, DateTime.Now, SystemData.CaptureSettings.AutologQualitySetting);
                var startCount = _currentControl.AutologStartCount;
                var startTime = _currentControl.AutologStartTime;

                _autologBookmark = new Bookmark
                    {
                        Segment = _window.JobDataViewer.CurrentSegment,
                        Source = BookmarkSource.HandHeldLive,
                        CountInCentimeters = startCount,
                        TimeStamp = startTime,
                        DistanceDisplayPrecision = _window.Job.DistanceDisplayPrecision,
                        DistanceDisplayUnits = _window.Job.DistanceDisplayUnits,
                        RelativeVideoFilePath = Path.GetFileName(_autologVideoRecordPath)
                    };
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ex, "StartRecordingAutologVideo", "Error starting autolog", ex.Message);
                _recordingAutologVideo = false;
                ButtonLogger.Content = FindResource("GrayLogger");
                Utilities.ResumeSleep();
            }
        }

        /// <summary>
        /// Stops an autolog recording and writes its count frames to an XML file named after the
        /// video. The flag and icon reset only when the stop succeeds. The bookmark is finished by
        /// videoCapture_autologRecordStopRequested.
        /// </summary>
        public void StopRecordingAutologVideo()
        {
            try
            {
                if (!_recordingAutologVideo)
                    return;

                Utilities.ResumeSleep();

                _currentControl.AutologRecordStop();

                if (_autologVideoFrames.Count > 0)
                {
                    VideoDataFile.CreateDataFile(_autologVideoFrames.AsReadOnly(),
                                               Path.Combine(_window.JobDataViewer.CurrentSegment.Path,
                                                            Path.GetFileNameWithoutExtension(_autologVideoRecordPath) +
                                                            ".xml"), false);
                }
                ButtonLogger.Content = FindResource("GrayLogger");
                _recordingAutologVideo = false;
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ex, "StopRecordingAutologVideo", "Error stopping autolog", ex.Message);
            }
        }

        public bool IsRecording()
        {
            return (_recordingUserVideo || _recordingAutologVideo);
        }

        /// <summary>
        /// Select key routed by mode: it ends Brightness mode, presses the focused control in an
        /// open note, shutdown or alert dialog, and otherwise selects in the audio control's
        /// record-ended alert if one exists.
        /// </summary>
        private void SetSelect()
        {
            switch (CurrentMode)
            {
                    case ButtonMode.Brightness:
                        CurrentMode = ButtonMode.Rotation;
                        break;
                    case ButtonMode.Note:
                        if (_notePreview != null && _notePreview.IsVisible)
                        {
                            _notePreview.Select();
                        }
                        break;
                    case ButtonMode.Shutdown:
                        if (_timedAlert != null && _timedAlert.IsVisible)
                        {
                            _timedAlert.Select();
                        }
                        break;
                    case ButtonMode.Alert:
                        if (_checkAlert != null && _checkAlert.IsVisible)
                        {
                            _checkAlert.Select();
                        }
                        break;
                    default:
                        if (_window.AudioImage != null && _window.AudioImage.AudioControl != null && _window.AudioImage.AudioControl.RecordEndedAlert != null)
                        {
                            _window.AudioImage.AudioControl.RecordEndedAlert.Select();
                        }
                        break;
            }
        }

        /// <summary>
        /// Right key: raises brightness in Brightness mode, moves focus right in an open dialog,
        /// and otherwise moves focus in an audio record-ended alert or rotates the video 5 degrees
        /// clockwise.
        /// </summary>
        private void SetRight()
        {
            switch (CurrentMode)
            {
                case ButtonMode.Brightness:
                        StepLedBrightness(LedBrightnessStep);
                        break;
                    case ButtonMode.Note:
                        if (_notePreview != null && _notePreview.IsVisible)
                        {
                            _notePreview.Traverse(
                                new TraversalRequest(FocusNavigationDirection.Right));
                        }
                        break;
                    case ButtonMode.Shutdown:
                        if (_timedAlert != null && _timedAlert.IsVisible)
                        {
                            _timedAlert.Traverse(
                                new TraversalRequest(FocusNavigationDirection.Right));
                        }
                        break;
                    case ButtonMode.Alert:
                        if (_checkAlert != null && _checkAlert.IsVisible)
                        {
                            _checkAlert.Traverse(
                                new TraversalRequest(FocusNavigationDirection.Right));
                        }
                        break;
                    default:
                        if (_window.AudioImage != null && _window.AudioImage.AudioControl != null && _window.AudioImage.AudioControl.RecordEndedAlert != null)
                        {
                            _window.AudioImage.AudioControl.RecordEndedAlert.Traverse(new TraversalRequest(FocusNavigationDirection.Right));
                        }
                        else
                            RotateVideo(5);
                        break;
            }
        }

        /// <summary>
        /// Left key: the mirror of SetRight, lowering brightness, moving focus left, or rotating 5
        /// degrees the other way.
        /// </summary>
        private void SetLeft()
        {
            switch (CurrentMode)
            {
                case ButtonMode.Brightness:
                        StepLedBrightness(-LedBrightnessStep);
                        break;
                    case ButtonMode.Note:
                        if (_notePreview != null && _notePreview.IsVisible)
                        {
                            _notePreview.Traverse(
                                new TraversalRequest(FocusNavigationDirection.Left));
                        }
                        break;
                    case ButtonMode.Shutdown:
                        if (_timedAlert != null && _timedAlert.IsVisible)
                        {
                            _timedAlert.Traverse(
                                new TraversalRequest(FocusNavigationDirection.Left));
                        }
                        break;
                    case ButtonMode.Alert:
                        if (_checkAlert != null && _checkAlert.IsVisible)
                        {
                            _checkAlert.Traverse(
                                new TraversalRequest(FocusNavigationDirection.Left));
                        }
                        break;
                    default:
                        if (_window.AudioImage != null && _window.AudioImage.AudioControl != null && _window.AudioImage.AudioControl.RecordEndedAlert != null)
                        {
                            _window.AudioImage.AudioControl.RecordEndedAlert.Traverse(new TraversalRequest(FocusNavigationDirection.Left));
                        }
                        else
                            RotateVideo(-5);
                        break;
            }
        }

        /// <summary>
        /// Up key: raises brightness, moves focus up in a dialog, and otherwise rotates by 30
        /// degrees. Unlike left and right, it is not forwarded to the audio alert.
        /// </summary>
        private void SetUp()
        {
            switch (CurrentMode)
            {
                case ButtonMode.Brightness:
                        StepLedBrightness(LedBrightnessStep);
                        break;
                    case ButtonMode.Note:
                        if (_notePreview != null && _notePreview.IsVisible)
                        {
                            _notePreview.Traverse(
                                new TraversalRequest(FocusNavigationDirection.Up));
                        }
                        break;
                    case ButtonMode.Shutdown:
                        if (_timedAlert != null && _timedAlert.IsVisible)
                        {
                            _timedAlert.Traverse(
                                new TraversalRequest(FocusNavigationDirection.Up));
                        }
                        break;
                    case ButtonMode.Alert:
                        if (_checkAlert != null && _checkAlert.IsVisible)
                        {
                            _checkAlert.Traverse(
                                new TraversalRequest(FocusNavigationDirection.Up));
                        }
                        break;
                    default:
                        RotateVideo(30);
                        break;
            }
        }

        /// <summary>
        /// Down key: lowers brightness, moves focus down in a dialog, and otherwise rotates by -30
        /// degrees.
        /// </summary>
        private void SetDown()
        {
            switch (CurrentMode)
            {
                case ButtonMode.Brightness:
                        StepLedBrightness(-LedBrightnessStep);
                        break;
                    case ButtonMode.Note:
                        if (_notePreview != null && _notePreview.IsVisible)
                        {
                            _notePreview.Traverse(
                                new TraversalRequest(FocusNavigationDirection.Down));
                        }
                        break;
                    case ButtonMode.Shutdown:
                        if (_timedAlert != null && _timedAlert.IsVisible)
                        {
                            _timedAlert.Traverse(
                                new TraversalRequest(FocusNavigationDirection.Down));
                        }
                        break;
                    case ButtonMode.Alert:
                        if (_checkAlert != null && _checkAlert.IsVisible)
                        {
                            _checkAlert.Traverse(
                                new TraversalRequest(FocusNavigationDirection.Down));
                        }
                        break;
                    default:
                        RotateVideo(-30);
                        break;
            }
        }

        /// <summary>
        /// Mutes or unmutes. With the device's own microphone, the device state is flipped and the
        /// icon waits for the device's DeviceState response. For other microphones, the capture
        /// control is toggled and the icon is set from the result. Without an audio device nothing
        /// happens.
        /// </summary>
        public void ToggleMicrophone()
        {
            if (_audioDevice == null)
            {
                return;
            }

            if (_audioDevice.Name == "LT1000 Microphone")
            {
                if (_currentSquid != null)
                {
                    try
                    {
                        _currentSquid.SetMicrophoneState(_currentSquid.GetDeviceState(SquidDevice.Microphone) ==
                            SquidDeviceState.On
                                ? SquidDeviceState.Off
                                : SquidDeviceState.On);
                    }
                    catch (Exception e)
                    {
                        _logger.CreateLogEntry(e, "SetMicrophone", "Error toggling Microphone: ", e.Message);
                    }
                }
            }
            else
            {
                bool mute = _currentControl.ToggleMute();
                if (mute)
                {
                    ButtonMic.Content = FindResource("GrayMicOff");
                    _micMuted = true;
                }
                else
                {
                    ButtonMic.Content = FindResource("OrangeMic");
                    _micMuted = false;
                }
            }
        }

        /// <summary>
        /// Flips the sonde on the bound device, at most once per 800 ms; a call inside that window
        /// is dropped without updating the timestamp. The icon changes only when the device reports
        /// the new state.
        /// </summary>
        public void ToggleSonde()
        {
            if (_currentSquid == null)
                return;

            DateTime timeHappened = DateTime.Now;

            if (!(mLastActionHappened[ActionType.SondeChange].AddMilliseconds(SondeWaitTime) <= timeHappened))
            {
                return;
            }

            mLastActionHappened[ActionType.SondeChange] = timeHappened;

            try
            {
                _currentSquid.SetSondeState(_currentSquid.GetDeviceState(SquidDevice.Sonde) == SquidDeviceState.On
                                                ? SquidDeviceState.Off
                                                : SquidDeviceState.On);
            }
            catch (Exception e)
            {
                _logger.CreateLogEntry(e, "SetSonde", "Error toggling sonde", e.Message);
            }
        }

        public void SetPlay()
        {
            if (_window != null)
            {
                _window.SetLive();
            }
        }

        public void SetBrowse()
        {
            if (_window != null)
            {
                _window.SetNewReport();
            }
        }

        /// <summary>
        /// Menu key. Outside Rotation mode it backs out: the LED popup closes, an open note is
        /// saved through a second snapshot, a shutdown prompt is closed, and the mode returns to
        /// Rotation. In Rotation mode it opens or closes the video adjust window.
        /// </summary>
        public void SetMenu()
        {
            if (CurrentMode != ButtonMode.Rotation)
            {
                LedPopup.IsOpen = false;
                // TakeNote in Note mode takes a snapshot while the note window is open, and the
                // image handler responds by calling SaveClose on that window.
                if (CurrentMode == ButtonMode.Note)
                {
                    TakeNote();
                }
                if (CurrentMode == ButtonMode.Shutdown)
                {
                   SetPower();
                }

                CurrentMode = ButtonMode.Rotation;
            }
            else
            {
                Adjust_Click(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Shows a 10-second modal shutdown prompt; button 0 ("Shutdown") tells the bound device to
        /// shut down. ShowDialog keeps dispatching device key events, so a second power press
        /// during the prompt reaches the else branch and closes it. Brightness and Note modes are
        /// ended before the prompt opens.
        /// </summary>
        public void SetPower()
        {
            if (_timedAlert == null)
            {
                if (CurrentMode == ButtonMode.Brightness)
                {
                    LedPopup.IsOpen = false;
                    _ledTimer.Stop();
                }

                if (CurrentMode == ButtonMode.Note)
                {
                    TakeNote();
                }

                CurrentMode = ButtonMode.Shutdown;
                _timedAlert = TaldaVo.ConnectLink.Gui.Windows.Alert.TimedMessage(Window.GetWindow(this), "ShutdownRequest",
                                                                        "TurnLTOffNow",
                                                                        new[] { "Shutdown", "Cancel" }, 10);

                _timedAlert.ShowDialog();

                if (_timedAlert.ButtonResult == 0 && _currentSquid != null)
                {
                    //we have confirmed that the user wants to turn off the squid
                    try
                    {
                        _currentSquid.Shutdown();
                    }
                    catch (Exception ex)
                    {
                        _logger.CreateLogEntry(ErrorSeverity.Exception, "ShutdownSquid", ex.Message,
                                               "Error shutting down LT1000");
                    }
                }

                _timedAlert = null;
                CurrentMode = ButtonMode.Rotation;
            }
            else
            {
                _timedAlert.AlertClose();
                CurrentMode = ButtonMode.Rotation;
            }
        }

        /// <summary>
        /// Enters Brightness mode and opens the LED popup. Restarting the timer pushes its
        /// auto-close 2 seconds past this call.
        /// </summary>
        public void ShowLedPopup()
        {
            CurrentMode = ButtonMode.Brightness;
            if (_ledPopupLock.WaitOne(0))
            {
                LedPopup.IsOpen = true;
                _ledTimer.Stop();
                _ledTimer.Start();
                _ledPopupLock.ReleaseMutex();
            }
        }

        public void HideLedPopup()
        {
            LedPopup.IsOpen = false;
            _ledTimer.Stop();
        }

        /// <summary>
        /// Moves brightness by one step from the cached value, ignoring steps that would leave
        /// 0..MaxLedBrightness: at 100, +5 is dropped; at 95, it gives 100. _brightness is not
        /// changed here, only when the device reports back through UpdateBrightness. Nothing
        /// happens without a bound device.
        /// </summary>
        public void StepLedBrightness(short step)
        {
            if (_currentSquid == null)
                return;

            ShowLedPopup();

            var brightness = _brightness;

            try
            {
                if ((brightness + step < 0) || (brightness + step > MaxLedBrightness))
                {
                    return;
                }

                brightness += step;
                _currentSquid.SetLedBrightnessPercentage(brightness);
            }
            catch (Exception e)
            {
                _logger.CreateLogEntry(e, "SetBrightness", "Error setting brightness to: " + brightness, e.Message);
            }
        }

        /// <summary>
        /// Brightness button behaviour: it steps by _step and reverses direction at the ends, so
        /// from 100 with a step of +5 the step becomes -5 and 95 is sent, and from 0 with -5 it
        /// becomes +5. Ignored in Note and Shutdown modes. Failures to reach the device are logged.
        /// </summary>
        public void CycleLedBrightness()
        {
            if (CurrentMode == ButtonMode.Note)
                return;

            if (CurrentMode == ButtonMode.Shutdown)
                return;

            ShowLedPopup();

            var brightness = _brightness;

            try
            {
                //change the direction the brightness will cycle next time the button is pushed
                if (((brightness + _step) > MaxLedBrightness) || (brightness + _step < 0))
                {
                    _step = (short)-_step;
                }

                brightness += _step;
                _currentSquid.SetLedBrightnessPercentage(brightness);
            }
            catch (Exception e)
            {
                _logger.CreateLogEntry(e, "SetBrightness", "Error setting brightness to: " + brightness, e.Message);
            }
        }

        /// <summary>
        /// Sets an absolute brightness clamped to 0..MaxLedBrightness, for example 120 becomes 100;
        /// failures are logged.
        /// </summary>
        public void SetLedBrightness(short brightness)
        {
            ShowLedPopup();

            try
            {
                if (brightness > MaxLedBrightness)
                {
                    brightness = MaxLedBrightness;
                }
                if (brightness < 0)
                {
                    brightness = 0;
                }
                _currentSquid.SetLedBrightnessPercentage(brightness);
            }
            catch (Exception e)
            {
                _logger.CreateLogEntry(e, "SetBrightness", "Error setting brightness to: " + brightness, e.Message);
            }
        }

        /// <summary>
        /// Requests one image from the capture control. Read-only jobs get a message instead. Calls
        /// less than 800 ms after the last accepted snapshot or recording toggle are dropped. The
        /// request passes false while a note preview is open and true otherwise. The image arrives
        /// later through videoCapture_imageCaptured.
        /// </summary>
        public void TakeSnapshot()
        {
            if (!_window.Job.HasWriteAccess)
            {
                TaldaVo.ConnectLink.Gui.Windows.Alert.ShowMessage(_window,LocaleSelector.GetValue("ReadOnlyJob"),LocaleSelector.GetValue("ReadOnlyMessage"));
                return;
            }

            DateTime timeHappened = DateTime.Now;

            if (!(mLastActionHappened[ActionType.SnapShot].AddMilliseconds(SnapShowWaitTime) <= timeHappened))
            {
                return;
            }

            mLastActionHappened[ActionType.SnapShot] = timeHappened;

            if (_notePreview != null && _notePreview.IsVisible)
            {
                _currentControl.GetSnapshot(false);
            }
            else
            {
                _currentControl.GetSnapshot(true);
            }
        }

        /// <summary>
        /// Sets Note mode before the snapshot, so the image handler opens the note window; ignored
        /// during the shutdown prompt.
        /// </summary>
        public void TakeNote()
        {
            if (CurrentMode == ButtonMode.Shutdown)
                return;

            CurrentMode = ButtonMode.Note;
            TakeSnapshot();
        }

        /// <summary>
        /// Zeroes the device counter, throttled by the CountChange slot shared with
        /// ToggleCountType. Any exception, including one from calling without a bound device, is
        /// logged.
        /// </summary>
        public void ZeroCount()
        {
            DateTime timeHappened = DateTime.Now;

            if (!(mLastActionHappened[ActionType.CountChange].AddMilliseconds(CountWaitTime) <= timeHappened))
            {
                return;
            }

            mLastActionHappened[ActionType.CountChange] = timeHappened;

            try
            {
                _currentSquid.SetCounterZero();
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ex, "ZeroCount", "LT1000 did not respond to zero count", ex.Message);
            }
        }

        /// <summary>
        /// Switches the device counter between absolute and relative, and any other reported type
        /// goes to absolute. It is throttled with ZeroCount. The zero button's look follows when
        /// the device reports the new type through UpdateCounter.
        /// </summary>
        public void ToggleCountType()
        {
            if (_currentSquid == null)
                return;

            DateTime timeHappened = DateTime.Now;
            if (!(mLastActionHappened[ActionType.CountChange].AddMilliseconds(CountWaitTime) <= timeHappened))
            {
                return;
            }

            mLastActionHappened[ActionType.CountChange] = timeHappened;

            try
            {
                switch (this._currentSquid.GetCounterType())
                {
                    case SquidCounterType.Absolute:
                        _currentSquid.SetCounterType(SquidCounterType.Relative);
                        break;
                    case SquidCounterType.Relative:
                        _currentSquid.SetCounterType(SquidCounterType.Absolute);
                        break;
                    default:
                        _currentSquid.SetCounterType(SquidCounterType.Absolute);
                        break;
                }
            }
            catch (Exception e)
            {
                _logger.CreateLogEntry(ErrorSeverity.Error, "ToggleCountTyped", e.Message,
                                        "Error changing count type on LT1000");
            }
        }

        /// <summary>
        /// Current video rotation kept here, so key steps and the rotate button stay in step.
        /// </summary>
        private int _rotationDegrees;

        /// <summary>
        /// Adds degrees and wraps into range: 350 + 30 gives 20, and 0 - 5 gives 355, while exactly
        /// 360 is kept. The angle is updated even without a control, so it is applied on the next
        /// rotation.
        /// </summary>
        private void RotateVideo(int degrees)
        {
            _rotationDegrees += degrees;
            if (_rotationDegrees > 360)
            {
                _rotationDegrees -= 360;
            }

            if (_rotationDegrees < 0)
            {
                _rotationDegrees += 360;
            }

            if (RotateButton == null || _currentControl == null)
            {
                return;
            }

            _currentControl.SetRotationDegrees(_rotationDegrees);
            RotateButton.Degrees = _rotationDegrees;
        }

        /// <summary>
        /// Resets rotation to 0 for the device's long press on Rotate; without a control or rotate
        /// button the stored angle is left alone.
        /// </summary>
        private void CenterVideo()
        {
            if (RotateButton == null || _currentControl == null)
            {
                return;
            }

            _rotationDegrees = 0;

            _currentControl.SetRotationDegrees(_rotationDegrees);
            RotateButton.Degrees = _rotationDegrees;
        }

        /// <summary>
        /// The user video button and key. When not recording, it drops any leftover pause timer and
        /// starts a recording. While recording, a press during a pause countdown cancels the
        /// countdown (it becomes -1), so the pause stays open with no deadline. Any other press
        /// changes the pause texts and toggles the pause through PauseRecording.
        /// </summary>
        public void UserRecordButton()
        {
            if (_currentControl == null)
            {
                return;
            }
            if (_recordingUserVideo)
            {
                if (_currentControl.IsRecordPaused && _pauseCountdown >= 0)
                {
                    _pauseCountdown = -1;
                    TxtPauseMini.Text = LocaleSelector.GetValue("HQLive_LiveRecording_PauseSmall");
                    TxtPause.Text = LocaleSelector.GetValue("HQLive_LiveRecording_Pause");
                }
                else
                {
                    TxtPauseMini.Text = LocaleSelector.GetValue("HQLive_LiveRecording_PauseOptionSmall");
                    TxtPause.Text = LocaleSelector.GetValue("HQLive_LiveRecording_PauseOption");
                    PauseRecording();
                }
            }
            else
            {
                if (_pauseTimer != null)
                {
                    _pauseTimer.Stop();
                    _pauseTimer = null;
                }
                TakeUserVideo();
            }
        }

        /// <summary>
        /// Toggles user recording with the 1300 ms wait measured against the shared SnapShot slot,
        /// so a recent snapshot also blocks it. The flag is set before the start call; on an early
        /// return for low disk the start method clears it again. Read-only jobs get a message
        /// instead, and errors reset the flag, icon and LED.
        /// </summary>
        public void TakeUserVideo()
        {
            if (!_window.Job.HasWriteAccess)
            {
                TaldaVo.ConnectLink.Gui.Windows.Alert.ShowMessage(_window, LocaleSelector.GetValue("ReadOnlyJob"), LocaleSelector.GetValue("ReadOnlyMessage"));
                return;
            }

            if (_currentControl == null)
            {
                return;
            }

            try
            {
                TimeSpan span = DateTime.Now - mLastActionHappened[ActionType.SnapShot];

                if (span.TotalMilliseconds > VideoWaitTime)
                {
                    Trace.WriteLine(string.Format("*************************  {0}", span.TotalMilliseconds));

                    mLastActionHappened[ActionType.SnapShot] = DateTime.Now;

                    if (!_recordingUserVideo)
                    {
                        _recordingUserVideo = true;
                        StartRecordingUserVideo();
                    }
                    else
                    {
                        StopRecordingUserVideo();
                    }
                }
                else
                {
                    Trace.WriteLine(string.Format("************************* TIME NOT WAITED {0}", span.TotalMilliseconds));
                }
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ex, "TakeUserVideo", "Error creating user video", ex.Message);
                _recordingUserVideo = false;
                ButtonUserVideo.Content = FindResource("GrayVideo");
                if (_currentSquid != null)
                {
                    try
                    {
                        _currentSquid.SetRecordLedState(SquidDeviceState.Off);
                    }
                    catch (Exception e)
                    {
                        _logger.CreateLogEntry(ex, "SetRecordLedState", "Error setting Record LED", e.Message);
                    }
                }
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Autolog counterpart of TakeUserVideo, with the same write check, 1300 ms wait against
        /// the shared SnapShot slot, and error reset, but without the LED.
        /// </summary>
        public void TakeAutologVideo()
        {
            if (!_window.Job.HasWriteAccess)
            {
                TaldaVo.ConnectLink.Gui.Windows.Alert.ShowMessage(_window, LocaleSelector.GetValue("ReadOnlyJob"), LocaleSelector.GetValue("ReadOnlyMessage"));
                return;
            }

            if (_currentControl == null)
            {
                return;
            }

            try
            {
                var span = DateTime.Now - mLastActionHappened[ActionType.SnapShot];

                if (span.TotalMilliseconds > VideoWaitTime)
                {
                    mLastActionHappened[ActionType.SnapShot] = DateTime.Now;

                    if (!_recordingAutologVideo)
                    {
                        _recordingAutologVideo = true;
                        StartRecordingAutologVideo();
                    }
                    else
                    {
                        StopRecordingAutologVideo();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ex, "TakeAutologVideo", "Error creating Autolog recording", ex.Message);
                _recordingAutologVideo = false;
                ButtonLogger.Content = FindResource("GrayLogger");
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        private void button_sonde_Click(object sender, RoutedEventArgs e)
        {
            ToggleSonde();
        }

        private void button_Mic_Click(object sender, RoutedEventArgs e)
        {
            ToggleMicrophone();
        }

        private void button_snap_Click(object sender, RoutedEventArgs e)
        {
            TakeSnapshot();
        }

        private void button_userVideo_Click(object sender, RoutedEventArgs e)
        {
            UserRecordButton();
        }

        private void button_logger_Click(object sender, RoutedEventArgs e)
        {
            TakeAutologVideo();
        }

        /// <summary>
        /// Takes the angle from the on-screen rotate button so later key presses build on it;
        /// ignored without a capture control.
        /// </summary>
        private void Rotation_DegreesChanged(object sender, RoutedEventArgs e)
        {
            var control = sender as RotateButton;
            if (control == null)
            {
                return;
            }

            if (_currentControl != null)
            {
                _currentControl.SetRotationDegrees((int)control.Degrees);
                _rotationDegrees = (int)control.Degrees;
            }
        }

        /// <summary>
        /// Toggles the video adjust window. It is created lazily for the current control and owned
        /// by the job window. If it is already visible, this call closes it through the OK path;
        /// otherwise it is shown and focused.
        /// </summary>
        private void Adjust_Click(object sender, RoutedEventArgs e)
        {
            if (_captureAdjustWindow == null)
            {
                _captureAdjustWindow = new CaptureAdjustWindow();
                // Clearing before setting the real adjust control makes sure the window starts
                // with no stale control.
                _captureAdjustWindow.SetCaptureAdjustControl(null);
                CaptureVideoAdjustmentsControl adjustControl = _currentControl.GetVideoAdjustControl();
                _captureAdjustWindow.SetCaptureAdjustControl(adjustControl);
                _captureAdjustWindow.OkClicked += captureAdjust_OkClicked;
                _captureAdjustWindow.CancelClicked += captureAdjust_CancelClicked;
                _captureAdjustWindow.Closing += captureAdjust_Closing;
                _captureAdjustWindow.Closed += captureAdjust_Closed;
                _captureAdjustWindow.ShowSettings += captureAdjust_ShowSettings;
                _captureAdjustWindow.Owner = _window;
            }

            if (_captureAdjustWindow.IsVisible)
            {
                captureAdjust_OkClicked(this, new RoutedEventArgs());
            }
            else
            {
                _captureAdjustWindow.Show();
                _captureAdjustWindow.Focus();
            }
        }

        /// <summary>
        /// Runs when the window closes by means other than OK or Cancel; Closing has already
        /// unhooked the rest, and this drops the reference.
        /// </summary>
        private void captureAdjust_Closed(object sender, EventArgs e)
        {
            _captureAdjustWindow.Closed -= captureAdjust_Closed;
            _captureAdjustWindow = null;
            _window.Focus();
        }

        private void captureAdjust_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _captureAdjustWindow.SetCaptureAdjustControl(null);
            _captureAdjustWindow.OkClicked -= captureAdjust_OkClicked;
            _captureAdjustWindow.CancelClicked -= captureAdjust_CancelClicked;
            _captureAdjustWindow.ShowSettings -= captureAdjust_ShowSettings;
            _captureAdjustWindow.Closing -= captureAdjust_Closing;
        }

        /// <summary>
        /// Reverts the adjustments, then reuses the OK path to unhook and close.
        /// </summary>
        private void captureAdjust_CancelClicked(object sender, EventArgs e)
        {
            _captureAdjustWindow.AdjustmentControl.Revert();
            captureAdjust_OkClicked(sender, e);
        }

        /// <summary>
        /// Unhooks every handler, including Closed, before closing, so captureAdjust_Closed doesn't
        /// run on a field that is about to become null.
        /// </summary>
        private void captureAdjust_OkClicked(object sender, EventArgs e)
        {
            _captureAdjustWindow.SetCaptureAdjustControl(null);
            _captureAdjustWindow.OkClicked -= captureAdjust_OkClicked;
            _captureAdjustWindow.CancelClicked -= captureAdjust_CancelClicked;
            _captureAdjustWindow.ShowSettings -= captureAdjust_ShowSettings;
            _captureAdjustWindow.Closing -= captureAdjust_Closing;
            _captureAdjustWindow.Closed -= captureAdjust_Closed;
            _captureAdjustWindow.Close();
            _captureAdjustWindow = null;
            _window.Focus();
        }

        private void captureAdjust_ShowSettings(object sender, EventArgs e)
        {
           AppLauncher.Instance.ShowSettingsWindow(SettingsWindow.TabItem.Capture);
        }

        /// <summary>
        /// Slider changes set the brightness directly, but only while a capture control exists.
        /// </summary>
        private void Brightness_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_currentControl == null)
            {
                return;
            }

            SetLedBrightness((short)e.NewValue);
        }

        private void button_note_Click(object sender, RoutedEventArgs e)
        {
            TakeNote();
        }

        private void button_brightness_Click(object sender, RoutedEventArgs e)
        {
            CycleLedBrightness();
        }

        /// <summary>
        /// Starts the single-click timer; a double click within 600 ms zeroes the count, otherwise
        /// the tick toggles the counter type.
        /// </summary>
        private void button_zero_Click(object sender, RoutedEventArgs e)
        {
            _clickTimer.Start();
        }

        private void button_zero_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _clickTimer.Stop();
            ZeroCount();
            e.Handled = true;
        }

        /// <summary>
        /// When the mouse enters the slider thumb with the left button held and nothing has
        /// capture, a synthetic left-button-down is raised on the thumb, so it grabs the mouse and
        /// follows the drag.
        /// </summary>
        private void thumb_MouseEnter(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || e.MouseDevice.Captured != null)
            {
                return;
            }

            var args = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left)
                {
                    RoutedEvent = MouseLeftButtonDownEvent
                };

            var thumb = sender as Thumb;
            if (thumb != null)
            {
                thumb.RaiseEvent(args);
            }
        }

        private void MouseClickUpdate(object sender, EventArgs e)
        {
            _clickTimer.Stop();
            ToggleCountType();
        }

        /// <summary>
        /// LED timer tick: closes the popup and returns to Rotation mode, ending Brightness routing
        /// of the arrow keys.
        /// </summary>
        private void BrightnessUpdate(object sender, EventArgs e)
        {
            _ledTimer.Stop();
            LedPopup.IsOpen = false;
            CurrentMode = ButtonMode.Rotation;
        }

        /// <summary>
        /// Clock tick, once a second. It queues the overlay work on the dispatcher. Time and date
        /// overlays are inserted only when enabled, once the video has a width, and when no overlay
        /// id is stored. The stored text is then refreshed with the current time or date. The
        /// labels in the bottom bar update whether or not any video is present.
        /// </summary>
        private void TimeDateUpdate(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (_currentControl != null && _currentControl.VideoWidth > 0)
                {
                    if (SystemData.CaptureSettings.ShowTimeOverlay)
                    {
                        uint timeId = 0;
                        // A missing key or an id of 0, as set by MediaStopped or by turning the
                        // overlay off, both lead to a fresh insert.
                        if (_timeId.TryGetValue(_currentControl, out timeId) == false || timeId == 0)
                        {
                            Rect timeRect = SystemData.CaptureSettings.TimeRect;
                            bool shouldOutline;
                            timeId = _currentControl.InsertText(
                                GetDesiredRect(timeRect.X, timeRect.Y, timeRect.Height), "",
                                new FontFamily("Arial"), GetDesiredFontHeight(timeRect.Height, out shouldOutline), true,
                                true, CenterAlignFormat, Colors.White, Colors.Black);
                            if (shouldOutline)
                                _currentControl.SetTextOutline(timeId, true, 1);
                            _timeId[_currentControl] = timeId;
                        }
                        _currentControl.UpdateText(timeId, DateTime.Now.ToLongTimeString());
                    }

                    if (SystemData.CaptureSettings.ShowDateOverlay)
                    {
                        uint dateId = 0;
                        if (_dateId.TryGetValue(_currentControl, out dateId) == false || dateId == 0)
                        {
                            Rect dateRect = SystemData.CaptureSettings.DateRect;
                            bool shouldOutline;
                            dateId = _currentControl.InsertText(
                                GetDesiredRect(dateRect.X, dateRect.Y, dateRect.Height), "", new FontFamily("Arial"),
                                GetDesiredFontHeight(dateRect.Height, out shouldOutline), true, true,
                                CenterAlignFormat, Colors.White, Colors.Black);
                            if (shouldOutline)
                                _currentControl.SetTextOutline(dateId, true, 1);
                            _dateId[_currentControl] = dateId;
                        }
                        _currentControl.UpdateText(dateId, DateTime.Now.ToShortDateString());
                    }
                }

                LblDate.Content = DateTime.Now.Date;
                LblTime.Content = DateTime.Now.ToLongTimeString();
            }));
        }

        private void ComputerBatteryUpdate(object sender, EventArgs e)
        {
            UpdateComputerBattery();
        }

        #region LT1000 Response Handling

        /// <summary>
        /// Delegate types for queuing device responses onto the dispatcher with typed arguments.
        /// </summary>
        private delegate void BatteryUpdateDelegate(int level);

        private delegate void CountUpdateDelegate(int count);

        private delegate void CounterUpdateDelegate(SquidCounterType type);

        private delegate void DeviceUpdateDelegate(SquidDevice device, SquidDeviceState state);

        private delegate void LedUpdateDelegate(short brightness);

        private delegate void PowerUpdateDelegate(PowerSource source);

        /// <summary>
        /// Last brightness reported by the device, in 1..MaxLedBrightness once set by
        /// UpdateBrightness.
        /// </summary>
        private short _brightness;

        /// <summary>
        /// Reported values outside 1..MaxLedBrightness are stored as 1, for example 0 or 150 become
        /// 1.
        /// </summary>
        private void UpdateBrightness(short brightness)
        {
            if (brightness < 1 || brightness > MaxLedBrightness)
            {
                brightness = 1;
            }

            _brightness = brightness;
            PbBright.Value = _brightness;
        }

        /// <summary>
        /// Syncs the zero button and the relative flag with the counter type reported by the
        /// device; other types change nothing.
        /// </summary>
        private void UpdateCounter(SquidCounterType type)
        {
            switch (type)
            {
                case SquidCounterType.Absolute:
                    ButtonZero.Content = FindResource("GrayZero");
                    _relativeCount = false;
                    break;
                case SquidCounterType.Relative:
                    ButtonZero.Content = FindResource("RedZero");
                    _relativeCount = true;
                    break;
            }
        }

        /// <summary>
        /// On AC the device battery shows as plugged in. Otherwise the level is read from the
        /// device immediately, so the gauge is current.
        /// </summary>
        private void UpdatePowerSource(PowerSource source)
        {
            if (source == PowerSource.Ac)
            {
                SquidBattery.PowerState = PowerLineStatus.Online;
            }
            else
            {
                SquidBattery.PowerState = PowerLineStatus.Offline;

                try
                {
                    if (_currentSquid != null)
                    {
                        UpdateBatteryPercent(_currentSquid.GetBatteryLevel());
                    }
                }
                catch (Exception e)
                {
                    _logger.CreateLogEntry(ErrorSeverity.Exception, "UpdatePowerSource",
                                           e.Message, string.Format("Error setting power source: {0}", SquidBattery.PowerState));
                }
            }
        }

        /// <summary>
        /// Converts the raw level by dividing by 500 and rounding up, for example 37,000 gives 74
        /// and 37,001 gives 75, and sets it on the device battery gauge on the UI thread.
        /// </summary>
        private void UpdateBatteryPercent(int level)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (SquidBattery != null)
                {
                    SquidBattery.BatteryValue = (int)Math.Ceiling((Convert.ToDecimal(level) / 500));
                }
            }));
        }

        /// <summary>
        /// Mirrors the laptop power state; the fraction BatteryLifePercent is scaled by 100 and
        /// truncated, so 0.456 shows as 45.
        /// </summary>
        private void UpdateComputerBattery()
        {
            var status = System.Windows.Forms.SystemInformation.PowerStatus;
            if (status.PowerLineStatus == System.Windows.Forms.PowerLineStatus.Online)
            {
                CompBattery.PowerState = PowerLineStatus.Online;
            }
            else
            {
                CompBattery.PowerState = PowerLineStatus.Offline;
                CompBattery.BatteryValue = (int)(status.BatteryLifePercent * 100);
            }
        }

        /// <summary>
        /// Handles a count reading in centimetres. Readings beyond plus or minus 10,000 are treated
        /// as 0. The formatted count goes to the label, the selector and the count overlay. While
        /// recording, one frame record is added per reading with the control's current frame
        /// number. It also updates _count and grows the pause popup once the count has moved more
        /// than 50 cm since the pause.
        /// </summary>
        private void UpdateCount(int countInCm)
        {
            if (countInCm > 10000 || countInCm < -10000)
            {
                countInCm = 0;
            }

            var count = GetCountString(countInCm, _relativeCount);

            Dispatcher.BeginInvoke((Action)(() =>
            {
                tb_count.Content = count;

                if (_window != null)
                {
                    _window.HardwareSelector.SetCountText(count);
                }

                if (_recordingUserVideo && _currentControl != null)
                {
                    var frame = new VideoFrame { FrameNumberString = _currentControl.UserFrameNumber.ToString(CultureInfo.InvariantCulture), FrameTypeString = "I", CountString = countInCm.ToString(CultureInfo.InvariantCulture) };
                    _userVideoFrames.Add(frame);
                }

                if (_recordingAutologVideo && _currentControl != null)
                {
                    var frame = new VideoFrame { FrameNumberString = _currentControl.AutologFrameNumber.ToString(CultureInfo.InvariantCulture), FrameTypeString = "I", CountString = countInCm.ToString(CultureInfo.InvariantCulture) };
                    _autologVideoFrames.Add(frame);
                }

                if (SystemData.CaptureSettings.ShowCountOverlay)
                {
                    if (_currentControl == null)
                        return;

                    uint countId = 0;
                    // The overlay is inserted only once the video has a size; until then the
                    // update below goes to id 0.
                    if (_countId.TryGetValue(_currentControl, out countId) == false || countId == 0)
                    {
                        if (_currentControl.VideoWidth > 0 && _currentControl.VideoHeight > 0)
                        {
                            Rect countRect = SystemData.CaptureSettings.CountRect;
                            bool shouldOutline;
                            countId = _currentControl.InsertText(
                                GetDesiredRect(countRect.X, countRect.Y, countRect.Height), "", new FontFamily("Arial"),
                                GetDesiredFontHeight(countRect.Height, out shouldOutline), true, true,
                                CenterAlignFormat, Colors.White, Colors.Black);
                            if (shouldOutline)
                                _currentControl.SetTextOutline(countId, true, 1);
                            _countId[_currentControl] = countId;
                        }
                    }
                    _currentControl.UpdateText(countId, count);
                }

                _count = countInCm;
                // After growing the popup the reference point moves, so the next growth needs
                // another 50 cm of travel.
                if (_currentControl != null && Math.Abs(_count - _pausedAtCount) > 50 && IsRecording() && _currentControl.IsRecordPaused)
                {
                    _pausedAtCount = _count;
                    ResizePausePopup(true);
                }
            }));
        }

        /// <summary>
        /// Sets the microphone and sonde icons from device state reports; other devices or states
        /// are ignored.
        /// </summary>
        private void UpdateDevice(SquidDevice device, SquidDeviceState state)
        {
            switch (device)
            {
                case SquidDevice.Microphone:
                    switch (state)
                    {
                        case SquidDeviceState.On:
                            ButtonMic.Content = FindResource("OrangeMic");
                            _micMuted = false;
                            break;
                        case SquidDeviceState.Off:
                            ButtonMic.Content = FindResource("GrayMicOff");
                            _micMuted = true;
                            break;
                    }
                    break;
                case SquidDevice.Sonde:
                    switch (state)
                    {
                        case SquidDeviceState.On:
                            ButtonSonde.Content = FindResource("GreenSonde");
                            break;
                        case SquidDeviceState.Off:
                            ButtonSonde.Content = FindResource("GraySonde");
                            break;
                    }
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Under 180 pixels of height the panel switches to the compact layout, and at 180 or more
        /// it restores the full one.
        /// </summary>
        private void HQLiveDetails_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Height < 180)
            {
                SetMiniControls();
            }
            else
            {
                RestoreControls();
            }
        }

        private void SetMiniControls()
        {
            ButtonTray.Width = 34;
            ButtonScroller.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            RotateButton.Visibility = Visibility.Collapsed;
            CountBorder.Visibility = Visibility.Collapsed;
            SquidBattery.Visibility = Visibility.Collapsed;
            ButtonSonde.Visibility = Visibility.Collapsed;
            ButtonBrightness.Visibility = Visibility.Collapsed;
            ButtonZero.Visibility = Visibility.Collapsed;
            BottomBar.Visibility = Visibility.Collapsed;
            TxtPauseMini.Visibility = Visibility.Visible;
            TxtPause.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// SetControls runs again after the compact layout, so the device-specific buttons come
        /// back only for the named camera.
        /// </summary>
        private void RestoreControls()
        {
            ButtonTray.Width = Double.NaN;
            ButtonScroller.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            RotateButton.Visibility = Visibility.Visible;
            BottomBar.Visibility = Visibility.Visible;
            SetControls();
            TxtPause.Visibility = Visibility.Visible;
            TxtPauseMini.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Fixed 250-pixel size when enlarged; NaN lets the popup size itself to its content.
        /// </summary>
        private void ResizePausePopup(bool makeBig)
        {
            if (makeBig)
            {
                PausePopup.Height = 250;
                PausePopup.Width = 250;
            }
            else
            {
                PausePopup.Height = double.NaN;
                PausePopup.Width = double.NaN;
            }
        }

        /// <summary>
        /// Toggles the pause of the user recording. Resuming restores the red icon and hides the
        /// pause bar and timer. Pausing shows the bar and starts a one-second countdown from 5. In
        /// both cases the popup goes back to normal size, and the control's pause is then toggled.
        /// The count at the time is saved for the 50 cm growth check.
        /// </summary>
        private void PauseRecording()
        {
            try
            {
                _pausedAtCount = _count;
                if (_currentControl.IsRecordPaused)
                {
                    ButtonUserVideo.Content = FindResource("RedVideo");
                    PausePopup.IsOpen = false;
                    PauseBar.Visibility = Visibility.Collapsed;
                    if (_pauseTimer != null)
                    {
                        _pauseTimer.Stop();
                        _pauseTimer = null;
                    }
                }
                else
                {
                    PauseBar.Visibility = Visibility.Visible;
                    _pauseCountdown = 5;
                    TxtPauseCountdown.Text = _pauseCountdown.ToString(CultureInfo.InvariantCulture);
                    _pauseTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 1), DispatcherPriority.Normal, PauseTimer, Dispatcher);
                    _pauseTimer.Start();
                }
                ResizePausePopup(false);
                _currentControl.PauseRecord();
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ex, "PauseRecording", "Error pausing recording device", ex.Message);
            }
        }

        /// <summary>
        /// Countdown tick. Odd values show the steady icons with the LED on, and even values show
        /// the blinking icons with the LED off, so the record light flashes. At 0, the recording is
        /// unpaused through PauseRecording, which also stops this timer, and then stopped. Below 0,
        /// after the user chose an open pause, the popup stays open and the blinking continues with
        /// no count.
        /// </summary>
        private void PauseTimer(object sender, EventArgs e)
        {
            bool setBlink = false;
            _pauseCountdown--;
            var remainder = _pauseCountdown;
            var countDown = _pauseCountdown.ToString(CultureInfo.InvariantCulture);
            // DivRem gives a remainder of -1 for negative odd values, so the blink alternates
            // below zero too.
            Math.DivRem(_pauseCountdown, 2, out remainder);
            if (remainder != 0)
            {
                setBlink = true;
                ImgPauseVideoButton.Content = FindResource("RedVideoPause");
                ButtonUserVideo.Content = FindResource("RedVideo");

            }
            else
            {
                ImgPauseVideoButton.Content = FindResource("RedVideoBlinkPause");
                ButtonUserVideo.Content = FindResource("RedVideoBlink");
            }
            if (_pauseCountdown > 0)
            {
                TxtPauseCountdown.Text = countDown;
            }
            else if (_pauseCountdown == 0)
            {
                TxtPauseCountdown.Text = countDown;
                PauseRecording();
                ButtonUserVideo.Content = FindResource("GrayVideo");
                StopRecordingUserVideo();
            }
            else
            {
                PausePopup.IsOpen = true;
                TxtPauseCountdown.Text = string.Empty;
            }
            try
            {
                if (_currentSquid != null)
                {
                    _currentSquid.SetRecordLedState(setBlink ? SquidDeviceState.On : SquidDeviceState.Off);
                }
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ex, "PauseTimer", "Error setting Record LED", ex.Message);
            }
        }

        /// <summary>
        /// Clicking the pause popup toggles the pause, which resumes a paused recording.
        /// </summary>
        private void PausePopup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PauseRecording();
        }

        /// <summary>
        /// Keys of mLastActionHappened; each names a throttle slot, not a single action.
        /// </summary>
        public enum ActionType
        {
            SnapShot,
            CountChange,
            SondeChange
        }

        /// <summary>
        /// Values of CurrentMode, which route the navigation, select, menu and power keys.
        /// </summary>
        public enum ButtonMode
        {
            Rotation,
            Brightness,
            Note,
            Shutdown,
            Alert,
            AudioNote
        }

        /// <summary>
        /// Picks the preview label, "Video" or "Autolog", for the first image of a new recording.
        /// </summary>
        public enum SnapshotSource
        {
            User,
            Autolog
        }
    }
}

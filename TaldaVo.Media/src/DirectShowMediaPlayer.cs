/*
 * Plays a media source through a DirectShow filter graph whose windowless video renderer draws
 * into a caller-supplied Windows Forms control, and reports progress through events. The display
 * control must be handed over before Source is set. Loading tears down any previous graph, builds
 * a new one, and publishes frame-step availability, duration and normal speed. Play, Pause, Stop,
 * StepOneFrame and the seek methods drive the graph and keep m_currentState in step, raising
 * MediaPlayerStateChanged on each change. While playing, a thread-pool timer polls the position
 * every 50 ms. Graph notifications arriving as window messages are drained to detect the end of
 * the media. Most public members call VerifyAccess, which ties them to the thread that created the
 * player.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using DirectShowLib;
using TaldaVo.Common;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Windows.Forms;

namespace TaldaVo.Media
{
    /// <summary>
    /// Manages the playback of video and 'imagines presented as video'
    /// </summary>
    /// <seealso href="http://directshownet.sourceforge.net/class_direct_show_lib_1_1_i_video_mixing_renderer9.html"/>
    public partial class DirectShowMediaPlayer : DispatcherObject, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Starts in the Unloaded state with no display control. The logger is not created here but
        /// on first use, by CreateLogger.
        /// </summary>
        public DirectShowMediaPlayer()
        {
            m_currentState = MediaPlayerState.Unloaded;
            m_disposed = false;
            m_displayWindowControl = null;
            m_lockObject = new Object();
        }

        /// <summary>
        /// Passes false, so Dispose only marks the object disposed and leaves the graph and window
        /// objects untouched.
        /// </summary>
        ~DirectShowMediaPlayer()
        {
            Dispose(false);
        }

        #endregion

        #region Events

        /// <summary>
        /// Event which indicates that CanStepForward property has changed
        /// </summary>
        public event EventHandler<EnabledStateChangedEventArgs> FrameStepEnabledChanged;

        /// <summary>
        /// Event which indicates that an image has been captured.
        /// </summary>
        public event EventHandler<ImageCapturedEventArgs> ImageCaptured;

        /// <summary>
        /// Event which indicates that the player's duration value has changed.
        /// </summary>
        public event EventHandler<MediaDurationChangedEventArgs> MediaDurationChanged;

        /// <summary>
        /// Event which indicates that the State property of the player has changed.
        /// </summary>
        public event EventHandler<MediaPlayerStateChangedEventArgs> MediaPlayerStateChanged;

        /// <summary>
        /// Event which indicates that the PlaybackPosition property has changed.
        /// </summary>
        public event EventHandler<MediaPlaybackPositionChangedEventArgs> MediaPlaybackPositionChanged;

        /// <summary>
        /// Event which indacates that the normal play rate has changed.
        /// </summary>
        public event EventHandler<MediaPlaybackRateChangedEventArgs> MediaPlaybackRateChanged;

        #endregion

        #region Properties

        /// <summary>
        /// The current state of the player object.
        /// </summary>
        public MediaPlayerState CurrentState
        {
            // Reads the field without VerifyAccess, so unlike most members it can be read from any
            // thread.
            get { return m_currentState; }
        }

        public Uri Source
        {
            get
            {
                VerifyAccess();
                return m_currentSource;
            }

            // Assigning a non-null Uri reloads the graph and requires SetDisplayWindowControl to
            // have been called first; assigning null unloads. The Uri is stored even when loading
            // then fails.
            set
            {
                VerifyAccess();
                m_currentSource = value;

                if (null != m_currentSource)
                {
                    CreateLogEntry(ErrorSeverity.Information, "set_Source", "set source requested");

                    if (null != m_displayWindowControl)
                    {
                        // Load errors are logged and swallowed: the setter returns normally and
                        // leaves the player Unloaded. Callers should check CurrentState or watch
                        // MediaPlayerStateChanged rather than expect an exception.
                        try
                        {
                            LoadSource();
                            // Loaded is set only after LoadSource returns. When a source was
                            // already loaded, LoadSource first passes through Unloaded, so
                            // subscribers see a change to Unloaded and then to Loaded.
                            SetMediaPlayerState(MediaPlayerState.Loaded);
                        }
                        catch (Exception ex)
                        {
                            m_logger.CreateLogEntry(ex, "CreateGraph", "Error opening video file " + m_currentSource.OriginalString, "");

                            //-- If we fail to load a file, set the player to unloaded.
                            SetMediaPlayerState(MediaPlayerState.Unloaded);
                        }
                    }
                    else
                    {
                        // Unlike load failures, a missing display control is logged and then
                        // thrown to the caller.
                        InvalidOperationException ioe;
                        String message;

                        message = "The display window control must be set before setting a source file to display.";
                        ioe = new InvalidOperationException(message);
                        CreateLogEntry(ioe, "set_Source", message);
                        throw ioe;
                    }
                }
                else
                {
                    CreateLogEntry(ErrorSeverity.Information, "set_Source", "source set to null");

                    // UnloadSource must run while the state is still the old one, because it does
                    // nothing once the state is Unloaded.
                    UnloadSource();
                    SetMediaPlayerState(MediaPlayerState.Unloaded);
                }
            }
        }

        public int VideoHeight
        {
            get
            {
                VerifyAccess();
                // Returns the stored size; no graph query happens here.
                return m_videoSize.Height;
            }
        }

        public int VideoWidth
        {
            get
            {
                VerifyAccess();
                return m_videoSize.Width;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Must be called on the creating thread because of VerifyAccess. Suppressing finalization
        /// afterwards stops the finalizer from running Dispose(false) later.
        /// </summary>
        public void Dispose()
        {
            VerifyAccess();
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets a single frame from the media file being displayed and fires the ImageCaptured event with the frame.
        /// </summary>
        public void GetSnapshot()
        {
            // Starts at zero so the finally block can free it even if GetCurrentImage throws
            // before assigning it; freeing a zero pointer does nothing.
            IntPtr nativeBits = IntPtr.Zero;

            VerifyAccess();
            ThrowExceptionIfUnloaded("Cannot get snapshot with no loaded media.", "GetSnapshot");

            try
            {
                Int32 hResult;

                CreateLogEntry(ErrorSeverity.Information, "GetSnapshot", "snapshot requested");
                // The windowless renderer returns a CoTaskMem block holding a packed DIB: a
                // BITMAPINFOHEADER immediately followed by pixel data. The caller owns this block,
                // hence the FreeCoTaskMem in finally.
                hResult = m_windowlessCtrl.GetCurrentImage(out nativeBits);
                CheckDSReturnValue("GetSnapshot", hResult);

                if (IntPtr.Zero != nativeBits)
                {
                    BitmapInfoHeader bih = new BitmapInfoHeader();

                    Marshal.PtrToStructure(nativeBits, bih);
                    // Pixels start right after the header, whose Size field gives its length, e.g.
                    // 40 bytes for a plain BITMAPINFOHEADER.
                    IntPtr pixelBits = new IntPtr(nativeBits.ToInt64() + bih.Size);

                    Bitmap bm;
                    // The stride is bytes per pixel times width, e.g. 32 bits at 640 pixels wide
                    // gives 4 * 640 = 2560 bytes per row.
                    using (Bitmap nativeBm = new Bitmap(bih.Width, bih.Height, bih.BitCount / 8 * bih.Width, PixelFormat.Format32bppRgb, pixelBits))
                    {
                        // Copies into a managed bitmap that owns its pixels. nativeBm only wraps
                        // the CoTaskMem block, which is freed in finally, so the image handed out
                        // must not point at it.
                        bm = new Bitmap(nativeBm);
                    }
                    // DIB rows are stored bottom-up, and this rotation plus horizontal flip equals
                    // a vertical flip that turns the image upright.
                    bm.RotateFlip(RotateFlipType.Rotate180FlipX);

                    // Handlers receive the bitmap synchronously on the calling thread; the player
                    // keeps no reference to it and does not dispose it.
                    FireImageCapturedEvent(bm);
                    CreateLogEntry(ErrorSeverity.Information, "GetSnapshot", "snapshot successfully captured");
                }
                else
                {
                    CreateLogEntry(ErrorSeverity.Information, "GetSnapshot", "snapshot request returned null pointer");
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(nativeBits);
            }
        }

        /// <summary>
        /// Causes media to pause playback without stoping and releasing resources. Throws InvalidOperationException if called when no media is loaded.
        /// </summary>
        public void Pause()
        {
            VerifyAccess();

            CreateLogEntry(ErrorSeverity.Information, "Pause", "pause requested");

            // Pausing when already paused only logs. Otherwise an unloaded player throws before
            // the graph is touched.
            if (!IsCurrentState(MediaPlayerState.Paused))
            {
                ThrowExceptionIfUnloaded("Set player source before calling Pause.", "Pause");

                // PauseInternal also stops the position timer, so no position events arrive while
                // paused.
                PauseInternal();
                SetMediaPlayerState(MediaPlayerState.Paused);
                CreateLogEntry(ErrorSeverity.Verbose, "Pause", "pause successful");
            }
            else
            {
                CreateLogEntry(ErrorSeverity.Verbose, "Pause", "already paused");
            }
        }

        /// <summary>
        /// Starts playback of a media file.  Throws InvalidOperationException if called when no media is loaded.
        /// </summary>
        public void Play()
        {
            VerifyAccess();

            CreateLogEntry(ErrorSeverity.Information, "Play", "play requested");

            // Calling Play while already playing only logs. From any other state except Unloaded,
            // the graph is run.
            if (!IsCurrentState(MediaPlayerState.Playing))
            {
                ThrowExceptionIfUnloaded("Set player source before calling Play.", "Play");

                //-- Fact: calling Play() from paused state with media control simply resumes play;
                m_mediaControl.Run();

                //-- Set state first hiding any update position calls as timer starts
                SetMediaPlayerState(MediaPlayerState.Playing);

                // StartPositionTimer creates the timer only when the state is already Playing.
                // Moving this call above SetMediaPlayerState would leave position updates off.
                StartPositionTimer();
                CreateLogEntry(ErrorSeverity.Verbose, "Play", "play successful");
            }
            else
            {
                CreateLogEntry(ErrorSeverity.Verbose, "Play", "already playing");
            }
        }

        /// <summary>
        /// Sets the media playback position to the time specified via the position parameter.
        /// </summary>
        /// <param name="position">Time in media units indicating new playback position.</param>
        public void SeekToPosition(Int64 position)
        {
            // The position is absolute, in 100-nanosecond units, e.g. 2.5 s is 25,000,000 via
            // MediaUtilities.SecondsToMediaTime. The stored position and
            // MediaPlaybackPositionChanged are not updated here; they change on the next
            // UpdatePosition.
            VerifyAccess();
            ThrowExceptionIfUnloaded("Set player source before calling SeekToPosition.", "SeekToPosition");

            // With no seeking interface the call silently does nothing.
            if( null != m_mediaSeeking )
            {
                Int32 hResult;

                CreateLogEntry(ErrorSeverity.Information, "SeekToPosition", "seek requested");   

                // A null stop position with zero flags leaves the stop point unchanged.
                hResult = m_mediaSeeking.SetPositions(position, AMSeekingSeekingFlags.AbsolutePositioning, null, 0);
                CheckDSReturnValue("SeekToPosition", hResult);

                CreateLogEntry(ErrorSeverity.Information, "SeekToPosition", "seek successful");  
            }
        }

        /// <summary>
        /// Specifies the Control object to be used for displaying media.
        /// </summary>
        /// <param name="displayWindowControl">Specofied Windows Forms Control.</param>
        /// <seealso href="http://msdn.microsoft.com/en-us/library/system.windows.forms.formborderstyle.aspx"/>
        public void SetDisplayWindowControl(Control displayWindowControl)
        {
            // Handlers are detached from the previous control before the field is replaced, so the
            // old control stops driving repaint and resize. Passing null leaves no control
            // attached.
            VerifyAccess();
            RemovePanelEvents();
            m_displayWindowControl = displayWindowControl;
            AddPanelEvents();
        }

        /// <summary>
        /// Takes a plain speed multiplier and has no VerifyAccess call. The rate is scaled and
        /// truncated to an integer, e.g. 0.5 becomes 50 and 0.123 becomes 12. SetMediaPlaybackRate
        /// then divides by RATE_SCALE again, sending 0.5 and 0.12 to DirectShow.
        /// </summary>
        public void SetPlaybackRate(Double rate)
        {
            String message;

            message = String.Format("set rate to {0} requested.", rate);
            CreateLogEntry(ErrorSeverity.Information, "SetPlaybackRate", message);

            //-- scale the rate for some reason
            SetMediaPlaybackRate((Int32)(rate * RATE_SCALE));

            message = "set rate successful";
            CreateLogEntry(ErrorSeverity.Information, "SetPlaybackRate", message);
        }

        /// <summary>
        /// Causes playback to step forward one frame while media file remains in a paused state.
        /// </summary>
        public void StepOneFrame()
        {
            // The unloaded check comes before any pausing, so an unloaded player throws without
            // changing state.
            VerifyAccess();

            ThrowExceptionIfUnloaded("Set player source before calling StepOneFrame.", "StepOneFrame");

            CreateLogEntry(ErrorSeverity.Information, "StepOneFrame", "frame step requested");

            // Stepping is done from the paused state; a graph in any other state is paused first,
            // and the position timer stops with it.
            if (!IsCurrentState(MediaPlayerState.Paused))
            {
                CreateLogEntry(ErrorSeverity.Verbose, "StepOneFrame", "pausing video for frame step");

                PauseInternal();
                SetMediaPlayerState(MediaPlayerState.Paused);
            }

            // Steps exactly one frame. Whether m_frameStep exists was reported through
            // FrameStepEnabledChanged when the source loaded.
            Int32 hResult = m_frameStep.Step(1, null);
            CheckDSReturnValue("StepOneFrame", hResult);

            CreateLogEntry(ErrorSeverity.Information, "StepOneFrame", "frame step successful");

            CreateLogEntry(ErrorSeverity.Verbose, "StepOneFrame", "updating position");
            // Called directly because the timer is stopped while paused. This runs on the caller's
            // thread, unlike the timer-driven updates.
            UpdatePosition(null);

            CreateLogEntry(ErrorSeverity.Verbose, "StepOneFrame", "position update successful");
        }

        /// <summary>
        /// Stops the media file from playing and resets it to the beginning.  Throws InvalidOperationException if called when no media is loaded.
        /// </summary>
        public void Stop()
        {
            VerifyAccess();

            CreateLogEntry(ErrorSeverity.Information, "Stop", "stop requested");

            // There is no unloaded check here: with no graph, StopAndWait finds no media control
            // and does nothing, yet the state still becomes Stopped.
            if (!IsCurrentState(MediaPlayerState.Stopped))
            {
                StopInternal();
                SetMediaPlayerState(MediaPlayerState.Stopped);

                CreateLogEntry(ErrorSeverity.Information, "Stop", "stopped");
            }
            else
            {
                CreateLogEntry(ErrorSeverity.Information, "Stop", "already stopped");
            }
        }

        /// <summary>
        /// Adds event handling for the display window.
        /// </summary>
        private void AddPanelEvents()
        {
            // Move and Resize share one handler that refits the video to the control's client
            // area. The display-settings subscription is on a static event, so it holds a
            // reference to this player until RemovePanelEvents runs.
            if (null != m_displayWindowControl)
            {
                m_displayWindowControl.Move += new EventHandler(displayWindowControl_ResizeMove);
                m_displayWindowControl.Paint += new PaintEventHandler(displayWindowControl_Paint);
                m_displayWindowControl.Resize += new EventHandler(displayWindowControl_ResizeMove);
                SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
            }
        }

        /// <summary>
        /// Passes the same text for both string arguments of the logger call.
        /// </summary>
        private void CreateLogEntry(Exception ex, String methodName, String message)
        {
            CreateLogger();
            m_logger.CreateLogEntry(ex, methodName, message, message);
        }

        private void CreateLogEntry(ErrorSeverity severity, string methodName, string message)
        {
            CreateLogger();
            m_logger.CreateLogEntry(severity, methodName, message, message);
        }

        /// <summary>
        /// Creates the logger on first use, so every logging helper works without prior setup.
        /// </summary>
        private void CreateLogger()
        {
            if (null == m_logger)
            {
                m_logger = new ClassLogger(LoggingLibrary.TaldaVoMedia, "DirectShowMediaPlayer");
            }
        }

        /// <summary>
        /// Order matters. The timer is stopped first so it schedules no further position queries.
        /// The graph is then stopped and waited on before the notification window is cleared and
        /// the COM references are released.
        /// </summary>
        private void DestroyGraph()
        {
            String message;

            message = "Tearing down DirectShow graph";
            CreateLogEntry(ErrorSeverity.Verbose, "DestroyGraph", message);

            StopPositionTimer();
            StopAndWait();
            RemovePanelEvents();

            if (null != m_mediaEventEx)
            {
                // Clearing the notify window stops the graph from posting further messages before
                // the handler is detached. The HRESULT is checked only after the unsubscribe, so a
                // failure still leaves the handler removed.
                Int32 hResult = m_mediaEventEx.SetNotifyWindow(IntPtr.Zero, 0, IntPtr.Zero);
                m_graphMessageForm.WindowsMessageReceived -= new EventHandler<WindowsMessageEventArgs>(graph_WindowsMessageReceived);

                CheckDSReturnValue("DestroyGraph", hResult);
            }

            if (null != m_graphBuilder)
            {
                // Called to tear down DirectShow graph
                Marshal.ReleaseComObject(m_graphBuilder);
                m_graphBuilder = null;
            }

            // FinalReleaseComObject drops every wrapper reference to the renderer at once, whereas
            // the graph builder above gets a single ReleaseComObject.
            if (null != m_vmr9Filter)
            {
                // Called to deinitialize VMR9
                Marshal.FinalReleaseComObject(m_vmr9Filter);
                m_vmr9Filter = null;
            }

            // The remaining interface fields are only cleared, not released through Marshal.
            if (null != m_windowlessCtrl)
            {
                // Called to deinitialize VMR9
                m_windowlessCtrl = null;
            }

            if (null != m_mediaControl)
            {
                m_mediaControl = null;
            }

            if (null != m_mediaEventEx)
            {
                m_mediaEventEx = null;
            }

            if (null != m_mediaSeeking)
            {
                m_mediaSeeking = null;
            }

            if (null != m_frameStep)
            {
                m_frameStep = null;
            }

            message = "DirectShow graph teardown complete.";
            CreateLogEntry(ErrorSeverity.Verbose, "DestroyGraph", message);
        }

        /// <summary>
        /// Handles repainting of the video display window when needed (such as when the window loses focus then regains it)
        /// </summary>
        /// <remarks>
        /// The WM_PAINT message will NOT fire for the VMR9 banner title bar display window!
        /// </remarks>
        private void displayWindowControl_Paint(object sender, PaintEventArgs e)
        {
            IntPtr hdc = IntPtr.Zero;

            // Repaints only for states ordered after Loaded in MediaPlayerState. m_windowlessCtrl
            // is null before any load and after each teardown.
            if (null != m_windowlessCtrl && CurrentState > MediaPlayerState.Loaded)
            {
                try
                {
                    // GetHdc locks the Graphics object until ReleaseHdc, hence the release in
                    // finally.
                    hdc = e.Graphics.GetHdc();

                    if (hdc != IntPtr.Zero)
                    {
                        Int32 hResult = m_windowlessCtrl.RepaintVideo(m_displayWindowControl.Handle, hdc);
                        CheckDSReturnValue("displayWindowControl_Paint", hResult);
                    }
                }
                catch (COMException ex)
                {
                    // COM failures are logged at Severe and not rethrown, which keeps exceptions
                    // out of the control's paint handling.
                    CreateLogEntry(ErrorSeverity.Severe, "displayWindowControl_Paint", "COM exception " + ex.Message);
                }
                finally
                {
                    e.Graphics.ReleaseHdc(hdc);
                }
            }
        }

        /// <summary>
        /// Keeps the video destination rectangle equal to the control's client area after each move
        /// or resize.
        /// </summary>
        private void displayWindowControl_ResizeMove(object sender, EventArgs e)
        {
            if (null != m_windowlessCtrl)
            {
                m_windowlessCtrl.SetVideoPosition(null, DsRect.FromRectangle(m_displayWindowControl.ClientRectangle));
            }
        }

        /// <summary>
        /// Runs once, because m_disposed guards against a second call. From the finalizer only the
        /// flag is set, since other objects may already have been finalized. RemovePanelEvents
        /// repeats what DestroyGraph did; removing handlers that are not attached has no effect.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (false == m_disposed)
            {
                if (disposing)
                {
                    //-- Tear down DirectShow stuff
                    DestroyGraph();
                    RemovePanelEvents();

                    // DestroyGraph leaves the message form alone; it is disposed only here.
                    if (null != m_graphMessageForm)
                    {
                        m_graphMessageForm.Dispose();
                        m_graphMessageForm = null;
                    }
                }

                m_disposed = true;
            }
        }

        private void FireFrameStepEnabledStateChangedEvent(Boolean isEnabled)
        {
            // Handlers are copied to a local before the null check, so an unsubscribe between the
            // check and the call cannot cause a null invocation. The other Fire methods follow the
            // same pattern.
            EventHandler<EnabledStateChangedEventArgs> handler = FrameStepEnabledChanged;

            if (null != handler)
            {
                handler(this, new EnabledStateChangedEventArgs(isEnabled));
            }
        }

        /// <summary>
        /// Handles firing the ImageCaptured event.
        /// </summary>
        /// <param name="image">The snapshot image to send to event handlers</param>
        private void FireImageCapturedEvent(Image image)
        {
            EventHandler<ImageCapturedEventArgs> imageCaptured = ImageCaptured;

            if (null != imageCaptured)
            {
                imageCaptured(this, new ImageCapturedEventArgs(image));
            }
        }

        private void FireMediaDurationChangedEvent()
        {
            // Reports m_duration, so UpdateDuration must fill it before calling this.
            EventHandler<MediaDurationChangedEventArgs> durationChanged = MediaDurationChanged;

            if (null != durationChanged)
            {
                durationChanged(this, new MediaDurationChangedEventArgs(m_duration));
            }
        }

        private void FireMediaPlaybackPositionChangedEvent()
        {
            // Runs on a thread-pool thread when reached from the timer through UpdatePosition, so
            // handlers must not assume the dispatcher thread.
            EventHandler<MediaPlaybackPositionChangedEventArgs> handler = MediaPlaybackPositionChanged;

            if (null != handler)
            {
                handler(this, new MediaPlaybackPositionChangedEventArgs(m_currentPlaybackPosition));
            }
        }

        /// <summary>
        /// Handles firing of the MediaPlaybackRateChanged event.
        /// </summary>
        private void FireMediaPlaybackRateChangedEvent(Double playbackRate)
        {
            // Receives the unscaled multiplier, e.g. 1.0 for normal speed.
            EventHandler<MediaPlaybackRateChangedEventArgs> mediaPlaybackRateChanged = MediaPlaybackRateChanged;

            if (null != mediaPlaybackRateChanged)
            {
                mediaPlaybackRateChanged(this, new MediaPlaybackRateChangedEventArgs(playbackRate));
            }
        }

        /// <summary>
        /// Handles firing of the MediaPlayerStateChanged event.
        /// </summary>
        private void FireStateChangedEvent(MediaPlayerState previousState, MediaPlayerState newState)
        {
            EventHandler<MediaPlayerStateChangedEventArgs> handler = MediaPlayerStateChanged;

            if (null != handler)
            {
                // The event args constructor takes the new state first, the reverse of this
                // method's parameter order.
                handler(this, new MediaPlayerStateChangedEventArgs(newState, previousState));
            }
        }

        /// <summary>
        /// The form raises this for every message it receives. Only WMGraphNotify is acted on; all
        /// other messages are ignored here.
        /// </summary>
        private void graph_WindowsMessageReceived(object sender, WindowsMessageEventArgs e)
        {
            Message message = e.Message;

            switch (message.Msg)
            {
                case WMGraphNotify:
                    HandleGraphEvent();
                    break;

                default:
                    break;
            }
        }

        private void HandleGraphEvent()
        {
            // Null after teardown, so late notification messages are ignored.
            if (null != m_mediaEventEx)
            {
                EventCode evCode;
                IntPtr evParam1;
                IntPtr evParam2;

                // A zero timeout makes GetEvent return immediately. The loop runs while it returns
                // S_OK, so each notification message drains every queued event.
                while (m_mediaEventEx.GetEvent(out evCode, out evParam1, out evParam2, 0) == 0)
                {
                    //-- Free the event params 
                    Int32 hResult = m_mediaEventEx.FreeEventParams(evCode, evParam1, evParam2);
                    // FreeEventParams is called for every event, including ones the switch
                    // ignores, to release whatever the parameters hold.
                    CheckDSReturnValue("HandleGraphEvent", hResult);

                    switch (evCode)
                    {
                        case EventCode.Complete:
                            CreateLogEntry(ErrorSeverity.Information, "HandleGraphEvent", "media file complete");
                            // The state becomes Completed before StopInternal, which neither
                            // changes state nor raises events, so the player stays Completed
                            // rather than Stopped.
                            SetMediaPlayerState(MediaPlayerState.Completed);
                            StopInternal();
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        private Boolean IsCurrentState(MediaPlayerState state)
        {
            return m_currentState == state;
        }

        /// <summary>
        /// UnloadSource runs before the state is forced to Unloaded because it tears down only
        /// while the state is not yet Unloaded. Reversing the two would skip destroying the old
        /// graph.
        /// </summary>
        private void LoadSource()
        {
            UnloadSource();
            SetMediaPlayerState(MediaPlayerState.Unloaded);
            // UpdatePlayerDisplay, next, reads m_frameStep and m_mediaSeeking, so it relies on the
            // graph just built.
            CreateGraph();
            UpdatePlayerDisplay();
        }

        /// <summary>
        /// Does not change m_currentState; callers set Paused themselves.
        /// </summary>
        private void PauseInternal()
        {
            CreateLogEntry(ErrorSeverity.Verbose, "PauseInternal", "pausing media");
            m_mediaControl.Pause();

            CreateLogEntry(ErrorSeverity.Verbose, "PauseInternal", "stopping position update timer");
            StopPositionTimer();
        }

        private void RemovePanelEvents()
        {
            // Removing new delegate instances works because delegates compare equal by target and
            // method.
            if (null != m_displayWindowControl)
            {
                m_displayWindowControl.Resize -= new EventHandler(displayWindowControl_ResizeMove);
                m_displayWindowControl.Move -= new EventHandler(displayWindowControl_ResizeMove);
                m_displayWindowControl.Paint -= new PaintEventHandler(displayWindowControl_Paint);
                SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);
            }
        }

        /// <summary>
        /// Public, yet it has neither VerifyAccess nor the unloaded check. With no seeking
        /// interface it does nothing.
        /// </summary>
        public void ResetToBeginning()
        {
            if (null != m_mediaSeeking)
            {
                Int32 hResult;

                CreateLogEntry(ErrorSeverity.Verbose, "ResetToBeginning", "reset to begining of media file requested");                

                hResult = m_mediaSeeking.SetPositions(0, AMSeekingSeekingFlags.AbsolutePositioning, null, 0);
                CheckDSReturnValue("ResetToBeginning", hResult);

                // The position is set to zero and announced immediately instead of waiting for the
                // next timer tick.
                m_currentPlaybackPosition = 0;

                FireMediaPlaybackPositionChangedEvent();

                CreateLogEntry(ErrorSeverity.Verbose, "ResetToBeginning", "reset to begining of media file successful");     
            }
        }

        /// <summary>
        /// Changes the play speed for a loaded media file.
        /// </summary>
        /// <param name="rate">New play speed * RATE_SCALE</param>
        private void SetMediaPlaybackRate(Double rate)
        {
            //-- Do not need to set rate if it was not changed
            if ((null != m_mediaSeeking) && (rate != m_currentPlaybackRate))
            {
                Int32 hResult;

                CreateLogEntry(ErrorSeverity.Debug, "SetMediaPlaybackRate", "changing playback rate");

                // rate arrives already multiplied by RATE_SCALE, e.g. 150 from
                // SetPlaybackRate(1.5) or 100 from UpdatePlayerDisplay, giving 1.5 and 1.0 here.
                Double scaledRate = rate / RATE_SCALE;
                CreateLogEntry(ErrorSeverity.Debug, "SetMediaPlaybackRate", "scaled rate is " + scaledRate);

                // IMediaSeeking.SetRate takes the multiplier directly, with 1.0 as normal speed.
                hResult = m_mediaSeeking.SetRate(scaledRate);
                CheckDSReturnValue("SetMediaPlaybackRate", hResult);

                m_currentPlaybackRate = (Int32)(rate * RATE_SCALE);
                // Subscribers get the multiplier, not the scaled integer.
                FireMediaPlaybackRateChangedEvent(scaledRate);

                CreateLogEntry(ErrorSeverity.Debug, "SetMediaPlaybackRate", "playback rate changed to " + m_currentPlaybackRate);     
            }
        }

        /// <summary>
        /// Sets the playback state.
        /// </summary>
        /// <param name="state">New player state.</param>
        private void SetMediaPlayerState(MediaPlayerState newState)
        {
            // Setting the current state again raises no event.
            if (m_currentState != newState)
            {
                CreateLogEntry(ErrorSeverity.Debug, "SetMediaPlayerState", "changing player state to " + newState);     
                
                MediaPlayerState oldState = m_currentState;
                m_currentState = newState;

                // The field is updated before handlers run, so CurrentState inside a handler
                // already returns the new state.
                FireStateChangedEvent(oldState, m_currentState);
            }
        }

        /// <summary>
        /// Starts a timer which will then update the playback position audit variable.
        /// </summary>
        /// <seealso href="http://stackoverflow.com/questions/17090966/media-playblack-timer-music-player">Code for StartPositionTimer() and UpdatePosition() based on this article.</seealso>
        private void StartPositionTimer()
        {
            // Any earlier timer is disposed first, so this method leaves at most one polling timer
            // scheduled.
            if (null != m_playbackPositionTimer)
            {
                m_playbackPositionTimer.Dispose();
            }

            if (MediaPlayerState.Playing == m_currentState)
            {
                CreateLogEntry(ErrorSeverity.Debug, "StartPositionTimer", "starting playback position timer");
                // System.Threading.Timer calls UpdatePosition on thread-pool threads, first after
                // 50 ms and then every 50 ms, about 20 updates a second.
                m_playbackPositionTimer = new System.Threading.Timer(UpdatePosition, null, m_timerPollIntervalmSec, m_timerPollIntervalmSec);
            }
        }

        /// <summary>
        /// Blocks the calling thread until the graph reports Stopped, polling GetState with a 2 ms
        /// timeout each time.
        /// </summary>
        private void StopAndWait()
        {
            if (null != m_mediaControl)
            {
                CreateLogEntry(ErrorSeverity.Debug, "StopAndWait", "stopping playback");
                m_mediaControl.Stop();

                CreateLogEntry(ErrorSeverity.Debug, "StopAndWait", "waiting for stop complete");
                FilterState state;
                m_mediaControl.GetState(2, out state);
                while (state != FilterState.Stopped) m_mediaControl.GetState(2, out state);
                CreateLogEntry(ErrorSeverity.Debug, "StopAndWait", "stop complete");                
            }
        }

        /// <summary>
        /// Stops polling before stopping the graph; state changes and events are left to the
        /// caller.
        /// </summary>
        private void StopInternal()
        {
            StopPositionTimer();
            StopAndWait();
        }

        private void StopPositionTimer()
        {
            // Disposing stops further callbacks but keeps the reference; StartPositionTimer
            // disposes it again before replacing it.
            if (null != m_playbackPositionTimer)
            {
                m_playbackPositionTimer.Dispose();
            }
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // Forwards display setting changes to the windowless renderer, and does nothing while
            // no graph exists.
            if (null != m_windowlessCtrl)
            {
                Int32 hr = m_windowlessCtrl.DisplayModeChanged();
                CheckDSReturnValue("SystemEvents_DisplaySettingsChanged", hr);
            }
        }

        private void ThrowExceptionIfUnloaded(String message, String methodName)
        {
            // Only the Unloaded state is rejected; Stopped and Completed players pass.
            if (m_currentState == MediaPlayerState.Unloaded)
            {
                InvalidOperationException ioe = new InvalidOperationException(message);
                CreateLogEntry(ioe, methodName, ioe.Message);
                throw ioe;
            }
        }

        private void UnloadSource()
        {
            // Guarded by the player state, not by whether graph objects exist.
            if (MediaPlayerState.Unloaded != m_currentState)
            {
                String message;

                message = "Unload source requested. Cleaning up ...";
                CreateLogEntry(ErrorSeverity.Debug, "UnloadSource", message);
                DestroyGraph();
                message = "Unload source complete.";
                CreateLogEntry(ErrorSeverity.Debug, "UnloadSource", message);
            }
        }

        private void UpdateDuration()
        {
            if (null != m_mediaSeeking)
            {
                CreateLogEntry(ErrorSeverity.Debug, "UpdateDuration", "updating media file duration");

                // The duration is in 100-nanosecond media units, e.g. 10 s is 100,000,000.
                m_mediaSeeking.GetDuration(out m_duration);
                FireMediaDurationChangedEvent();

                CreateLogEntry(ErrorSeverity.Debug, "UpdateDuration", "duration set to " + m_duration);     
            }
        }

        /// <summary>
        /// Runs after each successful graph build. It publishes whether frame stepping is possible,
        /// the duration, and normal speed; RATE_SCALE becomes 1.0 inside SetMediaPlaybackRate.
        /// </summary>
        private void UpdatePlayerDisplay()
        {
            FireFrameStepEnabledStateChangedEvent(null != m_frameStep);
            UpdateDuration();
            SetMediaPlaybackRate(RATE_SCALE);
        }

        /// <summary>
        /// Gets the current playback position and fires the MediaPlaybackPositionChanged event. (Timer callback)
        /// </summary>
        /// <remarks>
        /// Modified to work with Windowless Video renderer instead of the default video renderer.
        /// </remarks>
        /// <seealso ref="http://stackoverflow.com/questions/17090966/media-playblack-timer-music-player"/>
        /// <param name="state">Unused</param>
        private void UpdatePosition(object state)
        {
            // Null between a teardown and the next load. This method is also called directly by
            // StepOneFrame.
            if (null != m_mediaSeeking)
            {
                Int32 hResult;

                // The lock serializes writes to m_currentPlaybackPosition between overlapping
                // timer callbacks and direct calls. The event is raised outside the lock, so
                // handlers never run while it is held.
                lock (m_lockObject)
                {
                    hResult = m_mediaSeeking.GetCurrentPosition(out m_currentPlaybackPosition);
                    CheckDSReturnValue("UpdatePosition", hResult);
                }

                FireMediaPlaybackPositionChangedEvent();
            }
        }

        /// <summary>
        /// DsError.ThrowExceptionForHR throws only for failure HRESULTs, so success codes pass.
        /// Failures are logged and rethrown with a bare throw, which keeps the original stack
        /// trace.
        /// </summary>
        private void CheckDSReturnValue(String methodName, Int32 returnValue)
        {
            try
            {
                DsError.ThrowExceptionForHR(returnValue);
            }
            catch (Exception ex)
            {
                String message = String.Format("Error in DirectShowMediaPlayer method {0}.  Message = {1}.", methodName, ex.Message);

                CreateLogEntry(ex, methodName, message);

                throw;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Timer poll interval in milliseconds when in the playing state.
        /// </summary>
        private const Int32 m_timerPollIntervalmSec = 50;

        /// <summary>
        /// The window message id that graph_WindowsMessageReceived matches to route graph
        /// notifications to HandleGraphEvent.
        /// </summary>
        private const Int32 WMGraphNotify = 0x040D;

        /// <summary>
        /// The factor used to scale the sub-1 playback rate value. It is used to convert the value
        /// to an integer which will work with the DirectShow SetRate method.
        /// </summary>
        private const Double RATE_SCALE = 100.0;

        /// <summary>
        /// Whether this is null is reported through FrameStepEnabledChanged when a source loads.
        /// </summary>
        private IVideoFrameStep m_frameStep = null;

        private IGraphBuilder m_graphBuilder = null;

        private IMediaControl m_mediaControl = null;

        private IMediaEventEx m_mediaEventEx = null;

        private IMediaSeeking m_mediaSeeking = null;

        private IBaseFilter m_vmr9Filter = null;

        private IVMRWindowlessControl9 m_windowlessCtrl = null;
        
        private GraphMessageForm m_graphMessageForm = null;

        /// <summary>
        /// Recreated by StartPositionTimer on each Play; disposed but not nulled when playback
        /// stops or pauses.
        /// </summary>
        private System.Threading.Timer m_playbackPositionTimer = null;

        /// <summary>
        /// The current position in 100-nanosecond units, written by UpdatePosition and
        /// ResetToBeginning.
        /// </summary>
        private Int64 m_currentPlaybackPosition;

        /// <summary>
        /// Synchronized access to to certain critical data structures (position update!)
        /// </summary>
        private readonly Object m_lockObject;

        /// <summary>
        /// Text file logger.
        /// </summary>
        private ClassLogger m_logger;

        /// <summary>
        /// The MediaPlayer's current playback state.
        /// </summary>
        private MediaPlayerState m_currentState;

        /// <summary>
        /// The current media file source.
        /// </summary>
        private Uri m_currentSource;

        /// <summary>
        /// Indicates if this Dispose method has been executed.
        /// </summary>
        private Boolean m_disposed;

        /// <summary>
        /// The display surface.
        /// </summary>
        private Control m_displayWindowControl;

        /// <summary>
        /// The playback duration.
        /// </summary>
        private Int64 m_duration;

        /// <summary>
        /// Playback rate of media being displayed (1/100) to 100 scale.
        /// </summary>
        private Int32 m_currentPlaybackRate;

        /// <summary>
        /// The height and width of the currently loaded video file.
        /// </summary>
        private Size m_videoSize;

        #endregion
    }
}

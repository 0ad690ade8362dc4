/*
 * A WPF content control that hosts a media control built from the chosen display mode and drives a
 * player object that a derived class supplies. It turns the player's callbacks into bubbling
 * routed events. In OnInitialized, setupDisplay builds the media control from VideoDisplayMode and
 * makes it the Content. initializeMediaPlayer then asks the subclass for the player, passes it to
 * the control and subscribes the callback handlers. Player callbacks are forwarded to raisers that
 * move onto the dispatcher thread, record the new PlayerState, log and raise the routed event.
 * Play, Pause, Stop and Close go to the player, image overlay and snapshot calls go to the
 * control, and Dispose detaches the handlers and disposes the player.
 */
namespace TaldaVo.ConnectLink.MediaPlayer.Controls
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using TaldaVo.Common;
    using TaldaVo.ConnectLink.Common;
    using TaldaVo.ConnectLink.MediaPlayer.Players;
    using TaldaVo.ConnectLink.Gui;
    using MediaPlayerState = TaldaVo.Media.MediaPlayerState;
    using MediaPlayerStateChangedEventArgs = TaldaVo.Media.MediaPlayerStateChangedEventArgs;

    /// <summary>
    /// Subclasses only provide the player through GetMediaPlayer; this base owns the media control,
    /// wires the events and disposes the player.
    /// </summary>
    public abstract class DirectShowMediaElement : ContentControl, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Read when the player reports it has opened: Play starts playback and any other value,
        /// including the Manual default, pauses it.
        /// </summary>
        public static readonly DependencyProperty LoadedBehaviorProperty =
            DependencyProperty.Register("LoadedBehavior",
                typeof (MediaState),
                typeof (DirectShowMediaElement),
                new FrameworkPropertyMetadata(MediaState.Manual));

        public static readonly DependencyProperty UnloadedBehaviorProperty =
            DependencyProperty.Register("UnloadedBehavior",
                typeof (MediaState),
                typeof (DirectShowMediaElement),
                new FrameworkPropertyMetadata(MediaState.Close));

        /// <summary>
        /// A value set before the player exists is not lost: OnMediaPlayerOpened reads this
        /// property and writes it to the player once media opens.
        /// </summary>
        public static readonly DependencyProperty VolumeProperty =
            DependencyProperty.Register("Volume",
                typeof (double),
                typeof (DirectShowMediaElement),
                new FrameworkPropertyMetadata(1.0, OnVolumeChanged));

        /// <summary>
        /// Every event here is registered with the plain RoutedEventHandler type, so handlers that
        /// need the details (failure mode, captured image) must cast the RoutedEventArgs they
        /// receive.
        /// </summary>
        public static readonly RoutedEvent AudioConnectionFailedEvent =
            EventManager.RegisterRoutedEvent("AudioConnectionFailed",
                RoutingStrategy.Bubble,
                typeof (RoutedEventHandler),
                typeof (DirectShowMediaElement));

        public static readonly RoutedEvent ImageCapturedEvent =
            EventManager.RegisterRoutedEvent("ImageCaptured",
                RoutingStrategy.Bubble,
                typeof (RoutedEventHandler),
                typeof (DirectShowMediaElement));

        public static readonly RoutedEvent MediaClosedEvent =
            EventManager.RegisterRoutedEvent("MediaClosed",
                RoutingStrategy.Bubble,
                typeof (RoutedEventHandler),
                typeof (DirectShowMediaElement));

        public static readonly RoutedEvent MediaEndedEvent =
            EventManager.RegisterRoutedEvent("MediaEnded",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(DirectShowMediaElement));

        public static readonly RoutedEvent MediaFailedEvent =
            EventManager.RegisterRoutedEvent("MediaFailed",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(DirectShowMediaElement));

        public static readonly RoutedEvent MediaOpenedEvent =
            EventManager.RegisterRoutedEvent("MediaOpened",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(DirectShowMediaElement));

        public static readonly RoutedEvent MediaPausedEvent =
            EventManager.RegisterRoutedEvent("MediaPaused",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(DirectShowMediaElement));

        public static readonly RoutedEvent MediaPlayingEvent =
            EventManager.RegisterRoutedEvent("MediaPlaying",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(DirectShowMediaElement));

        public static readonly RoutedEvent MediaPlayerStateChangedEvent =
            EventManager.RegisterRoutedEvent("MediaPlayerStateChanged",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(DirectShowMediaElement));

        public static readonly RoutedEvent MediaStoppedEvent =
            EventManager.RegisterRoutedEvent("MediaStopped",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(DirectShowMediaElement));

        private readonly ClassLogger m_logger =
            new ClassLogger(LoggingLibrary.MediaPlayer, "DirectShowMediaElement");

        /// <summary>
        /// Full path of the shutter sound that GetSnapshot plays: the folder of the executing
        /// assembly followed by sounds\camera1.wav.
        /// </summary>
        private readonly string m_soundPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) +
                                              @"\sounds\camera1.wav";

        /// <summary>
        /// Null until setupDisplay runs in OnInitialized; its being non-null is what
        /// VideoDisplayMode's setter and setupDisplay treat as initialized.
        /// </summary>
        private IDirectShowMediaControl m_mediaControl;
        /// <summary>
        /// Null until initializeMediaPlayer assigns the subclass's player; Play, Pause, Stop and
        /// Close dereference it without a check.
        /// </summary>
        private MediaPlayerBase m_mediaPlayer;

        /// <summary>
        /// Only the raisers below set this value. Opened gives Loaded, Playing gives Playing,
        /// Paused gives Paused, Ended gives Completed, Failed gives Error and Closed gives
        /// Unloaded. Stopped, ImageCaptured and state-changed events leave it unchanged.
        /// </summary>
        private MediaPlayerState m_playerState;

        /// <summary>
        /// Read only once, by setupDisplay, to choose which media control the factory builds.
        /// </summary>
        private MediaDisplayMode m_videoDisplayMode = MediaDisplayMode.MatchAspectRatio;

        protected DirectShowMediaElement()
        {
            // Starts as Unloaded and stays so until the first player callback reaches a raiser.
            m_playerState = MediaPlayerState.Unloaded;
        }

        public MediaState LoadedBehavior
        {
            get { return (MediaState) GetValue(LoadedBehaviorProperty); }
            set { SetValue(LoadedBehaviorProperty, value); }
        }

        public MediaPlayerBase MediaPlayer
        {
            get { return m_mediaPlayer; }
        }

        internal IDirectShowMediaControl MediaControl
        {
            get { return m_mediaControl; }
        }

        public MediaPlayerState PlayerState
        {
            get { return m_playerState; }
        }

        public MediaState UnloadedBehavior
        {
            get { return (MediaState) GetValue(UnloadedBehaviorProperty); }
            set { SetValue(UnloadedBehaviorProperty, value); }
        }

        public MediaDisplayMode VideoDisplayMode
        {
            get { return m_videoDisplayMode; }
            // The display mode is fixed once the control exists: later assignments are silently
            // ignored, and setting the current value again raises no PropertyChanged.
            set
            {
                if (m_mediaControl == null && m_videoDisplayMode != value)
                {
                    m_videoDisplayMode = value;
                    onPropertyChanged("VideoDisplayMode");
                }
            }
        }

        public double Volume
        {
            get { return (double) GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }

        /// <summary>
        /// The static metadata callback forwards to the virtual instance method so subclasses can
        /// override how volume reaches the player.
        /// </summary>
        private static void OnVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DirectShowMediaElement) d).OnVolumeChanged(e);
        }

        protected virtual void OnVolumeChanged(DependencyPropertyChangedEventArgs e)
        {
            // Before initialization there is no player; the value stays on the property until
            // OnMediaPlayerOpened applies it.
            if (m_mediaPlayer != null)
            {
                m_mediaPlayer.Volume = (double) e.NewValue;
            }
        }

        public event RoutedEventHandler AudioConnectionFailed
        {
            add { AddHandler(AudioConnectionFailedEvent, value); }
            remove { RemoveHandler(AudioConnectionFailedEvent, value); }
        }

        /// <summary>
        /// Unlike the raisers for player callbacks, this one does not switch to the dispatcher
        /// thread and does not change PlayerState.
        /// </summary>
        protected RoutedEventArgs RaiseAudioConnectionFailedEvent()
        {
            return RaiseAudioConnectionFailedEvent(this);
        }

        /// <summary>
        /// The static form lets other code raise the event on any element; a null target raises
        /// nothing and returns null.
        /// </summary>
        internal static RoutedEventArgs RaiseAudioConnectionFailedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            var args = new RoutedEventArgs {RoutedEvent = AudioConnectionFailedEvent};
            RoutedEventHelper.RaiseEvent(target, args);

            return args;
        }

        #region ImageCaptured event

        public event RoutedEventHandler ImageCaptured
        {
            add { AddHandler(ImageCapturedEvent, value); }
            remove { RemoveHandler(ImageCapturedEvent, value); }
        }

        /// <summary>
        /// Dispatcher.Invoke blocks the calling thread until the UI thread has raised the event,
        /// and the returned args come back through Invoke's result.
        /// </summary>
        protected RoutedEventArgs RaiseImageCapturedEvent(ImageCapturedEventArgs args)
        {
            if (!Dispatcher.CheckAccess())
            {
                return (RoutedEventArgs) Dispatcher.Invoke(new ImageCapturedDelegate(RaiseImageCapturedEvent),
                    new object[] {args});
            }

            CreateLogEntry(ErrorSeverity.Trace, "RaiseImageCapturedEvent", "Raising ImageCaptured");
            return RaiseImageCapturedEvent(this, args);
        }

        /// <summary>
        /// The caller's args object is stamped with the event and raised as is, so handlers see and
        /// the caller gets back the same instance.
        /// </summary>
        private static RoutedEventArgs RaiseImageCapturedEvent(DependencyObject target,
            RoutedEventArgs args)
        {
            if (target == null)
            {
                return null;
            }

            args.RoutedEvent = ImageCapturedEvent;
            RoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion

        #region MediaClosed event

        public event RoutedEventHandler MediaClosed
        {
            add { AddHandler(MediaClosedEvent, value); }
            remove { RemoveHandler(MediaClosedEvent, value); }
        }

        /// <summary>
        /// Same pattern as the other raisers: re-enter on the dispatcher thread, then update state,
        /// log and raise.
        /// </summary>
        private RoutedEventArgs raiseMediaClosedEvent()
        {
            if (!Dispatcher.CheckAccess())
            {
                return (RoutedEventArgs) Dispatcher.Invoke(new RaiseEventDelegate(raiseMediaClosedEvent));
            }

            // State is set before raising so handlers that read PlayerState already see the new
            // value.
            m_playerState = MediaPlayerState.Unloaded;
            CreateLogEntry(ErrorSeverity.Trace, "raiseMediaClosedEvent", "Raising MediaClosed");
            return RaiseMediaClosedEvent(this);
        }

        private static RoutedEventArgs RaiseMediaClosedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            var args = new RoutedEventArgs {RoutedEvent = MediaClosedEvent};
            RoutedEventHelper.RaiseEvent(target, args);

            return args;
        }

        #endregion

        #region MediaEnded event

        public event RoutedEventHandler MediaEnded
        {
            add { AddHandler(MediaEndedEvent, value); }
            remove { RemoveHandler(MediaEndedEvent, value); }
        }

        private RoutedEventArgs raiseMediaEndedEvent()
        {
            if (!Dispatcher.CheckAccess())
            {
                return (RoutedEventArgs) Dispatcher.Invoke(new RaiseEventDelegate(raiseMediaEndedEvent));
            }

            // Set before raising, so MediaEnded handlers read Completed.
            m_playerState = MediaPlayerState.Completed;
            CreateLogEntry(ErrorSeverity.Trace, "raiseMediaEndedEvent", "Raising MediaEnded");
            return RaiseMediaEndedEvent(this);
        }

        private static RoutedEventArgs RaiseMediaEndedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            var args = new RoutedEventArgs {RoutedEvent = MediaEndedEvent};
            RoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion

        #region MediaFailed event

        public event RoutedEventHandler MediaFailed
        {
            add { AddHandler(MediaFailedEvent, value); }
            remove { RemoveHandler(MediaFailedEvent, value); }
        }

        /// <summary>
        /// The failure args come from the player; the dispatcher call passes them through
        /// unchanged.
        /// </summary>
        private RoutedEventArgs raiseMediaFailedEvent(MediaFailedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                return (RoutedEventArgs) Dispatcher.Invoke(new MediaFailedDelegate(raiseMediaFailedEvent),
                    new object[] {e});
            }

            m_playerState = MediaPlayerState.Error;
            CreateLogEntry(ErrorSeverity.Trace, "RaiseMediaFailedEvent", "Raising MediaFailed");
            return RaiseMediaFailedEvent(this, e);
        }

        private static RoutedEventArgs RaiseMediaFailedEvent(DependencyObject target, RoutedEventArgs e)
        {
            if (target == null)
            {
                return null;
            }

            // No new args are made: the player's MediaFailedEventArgs is retargeted and raised, so
            // handlers can cast back to read the failure mode.
            RoutedEventArgs args = e;
            args.RoutedEvent = MediaFailedEvent;
            RoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion

        #region MediaOpened event

        public event RoutedEventHandler MediaOpened
        {
            add { AddHandler(MediaOpenedEvent, value); }
            remove { RemoveHandler(MediaOpenedEvent, value); }
        }

        private RoutedEventArgs raiseMediaOpenedEvent()
        {
            if (!Dispatcher.CheckAccess())
            {
                return (RoutedEventArgs) Dispatcher.Invoke(new RaiseEventDelegate(raiseMediaOpenedEvent));
            }

            m_playerState = MediaPlayerState.Loaded;
            CreateLogEntry(ErrorSeverity.Trace, "RaiseMediaOpenedEvent", "Raising MediaOpened");
            return RaiseMediaOpenedEvent(this);
        }

        private static RoutedEventArgs RaiseMediaOpenedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            var args = new RoutedEventArgs {RoutedEvent = MediaOpenedEvent};
            RoutedEventHelper.RaiseEvent(target, args);

            return args;
        }

        #endregion

        #region MediaPaused event

        public event RoutedEventHandler MediaPaused
        {
            add { AddHandler(MediaPausedEvent, value); }
            remove { RemoveHandler(MediaPausedEvent, value); }
        }

        /// <summary>
        /// Protected so subclasses can also report a pause; unlike Opened, Closed, Ended and Failed
        /// it writes no trace entry.
        /// </summary>
        protected RoutedEventArgs RaiseMediaPausedEvent()
        {
            if (!Dispatcher.CheckAccess())
            {
                return (RoutedEventArgs) Dispatcher.Invoke(new RaiseEventDelegate(RaiseMediaPausedEvent));
            }

            m_playerState = MediaPlayerState.Paused;

            return RaiseMediaPausedEvent(this);
        }

        internal static RoutedEventArgs RaiseMediaPausedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            var args = new RoutedEventArgs {RoutedEvent = MediaPausedEvent};
            RoutedEventHelper.RaiseEvent(target, args);

            return args;
        }

        #endregion

        #region MediaPlaying event

        public event RoutedEventHandler MediaPlaying
        {
            add { AddHandler(MediaPlayingEvent, value); }
            remove { RemoveHandler(MediaPlayingEvent, value); }
        }

        private RoutedEventArgs raiseMediaPlayingEvent()
        {
            if (!Dispatcher.CheckAccess())
            {
                return (RoutedEventArgs) Dispatcher.Invoke(new RaiseEventDelegate(raiseMediaPlayingEvent));
            }

            m_playerState = MediaPlayerState.Playing;
            return RaiseMediaPlayingEvent(this);
        }

        private static RoutedEventArgs RaiseMediaPlayingEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            var args = new RoutedEventArgs {RoutedEvent = MediaPlayingEvent};
            RoutedEventHelper.RaiseEvent(target, args);

            return args;
        }

        #endregion

        #region MediaPlayerStateChanged event

        public event RoutedEventHandler MediaPlayerStateChanged
        {
            add { AddHandler(MediaPlayerStateChangedEvent, value); }
            remove { RemoveHandler(MediaPlayerStateChangedEvent, value); }
        }

        /// <summary>
        /// Raised directly on the calling thread; PlayerState is not touched by this event.
        /// </summary>
        protected RoutedEventArgs RaiseMediaPlayerStateChangedEvent(MediaPlayerStateChangedEventArgs e)
        {
            return RaiseMediaPlayerStateChangedEvent(this, e);
        }

        internal static RoutedEventArgs RaiseMediaPlayerStateChangedEvent(DependencyObject target,
            MediaPlayerStateChangedEventArgs e)
        {
            if (target == null)
            {
                return null;
            }

            // Overwrites RoutedEvent on the caller's args object, which is then the instance
            // returned.
            e.RoutedEvent = MediaPlayerStateChangedEvent;
            RoutedEventHelper.RaiseEvent(target, e);
            return e;
        }

        #endregion

        #region MediaStopped event

        public event RoutedEventHandler MediaStopped
        {
            add { AddHandler(MediaStoppedEvent, value); }
            remove { RemoveHandler(MediaStoppedEvent, value); }
        }

        private RoutedEventArgs raiseMediaStoppedEvent()
        {
            if (!Dispatcher.CheckAccess())
            {
                return (RoutedEventArgs) Dispatcher.Invoke(new RaiseEventDelegate(raiseMediaStoppedEvent));
            }

            // Leaves PlayerState unchanged and writes no trace entry.
            return RaiseMediaStoppedEvent(this);
        }

        private static RoutedEventArgs RaiseMediaStoppedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            var args = new RoutedEventArgs {RoutedEvent = MediaStoppedEvent};

            RoutedEventHelper.RaiseEvent(target, args);

            return args;
        }

        #endregion

        #region Protected methods

        /// <summary>
        ///     Clear the current image on top of video player
        /// </summary>
        public void ClearImage()
        {
            // Before initialization there is no control, so this is a no-op.
            if (m_mediaControl != null)
            {
                m_mediaControl.ClearImage();
            }
        }

        /// <summary>
        ///     Display a specific image on top of the video player
        /// </summary>
        /// <param name="path">Image to display</param>
        public void DisplayImage(string path)
        {
            if (m_mediaControl != null)
            {
                m_mediaControl.DisplayImage(path);
            }
        }

        /// <summary>
        /// Must be called after OnInitialized, since both fields are dereferenced. The control is
        /// closed before the player. PlayerState becomes Unloaded only when the player reports
        /// MediaClosed through onMediaPlayerClosed.
        /// </summary>
        public void Close()
        {
            m_mediaControl.Close();
            CreateLogEntry(ErrorSeverity.Trace,"Close","Close requested.");
            m_mediaPlayer.Close();
        }

        /// <summary>
        /// Returns whatever the control grabs, synchronously on the calling thread; requires
        /// initialization.
        /// </summary>
        public ImageInfo VideoGrab()
        {
            return m_mediaControl.VideoGrab();
        }

        /// <summary>
        /// The parameterless form always plays the shutter sound.
        /// </summary>
        public void GetSnapshot()
        {
            GetSnapshot(true);
        }

        public void GetSnapshot(bool playSound)
        {
            CreateLogEntry(ErrorSeverity.Trace, "GetSnapshot", "Snapshot requested.");
            // The trace entry is written before this check, so a call from a worker thread logs
            // "Snapshot requested." twice: once on the caller and once when the dispatcher
            // re-enters. The method group binds to the bool overload through SnapshotDelegate.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new SnapshotDelegate(GetSnapshot), playSound);
                return;
            }

            if (playSound)
            {
                // The sound player is created on first use and reused afterwards.
                if (m_soundPlayer == null)
                {
                    m_soundPlayer = new System.Media.SoundPlayer {SoundLocation = m_soundPath};
                }

                // SoundPlayer.Play does not wait for the sound to finish, so the snapshot request
                // follows at once.
                m_soundPlayer.Play();
            }

            m_mediaControl.GetSnapshot();
        }

        public void Pause()
        {
            CreateLogEntry(ErrorSeverity.Trace, "Pause", "Pause requested.");
            m_mediaPlayer.Pause();
        }

        public void Play()
        {
            CreateLogEntry(ErrorSeverity.Trace, "Play", "Play requested.");
            m_mediaPlayer.Play();
        }

        public void Stop()
        {
            CreateLogEntry(ErrorSeverity.Trace, "Stop", "Stop requested.");
            m_mediaPlayer.Stop();
        }

        /// <summary>
        /// setupDisplay must run before initializeMediaPlayer, which passes the player to
        /// m_mediaControl. Calling the base last means Initialized handlers already find the
        /// Content and the player in place.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            setupDisplay();
            initializeMediaPlayer();

            // THIS IS THE LAST THING TO BE DONE
            base.OnInitialized(e);
        }

        /// <summary>
        /// Called once, during OnInitialized; a null result makes initialization throw.
        /// </summary>
        protected abstract MediaPlayerBase GetMediaPlayer();

        #endregion

        #region Private methods

        /// <summary>
        /// Delegate types that let the raisers and GetSnapshot call themselves back through
        /// Dispatcher.Invoke with matching signatures.
        /// </summary>
        private delegate RoutedEventArgs ImageCapturedDelegate(ImageCapturedEventArgs args);

        private delegate RoutedEventArgs MediaFailedDelegate(MediaFailedEventArgs e);

        protected delegate RoutedEventArgs RaiseEventDelegate();

        private delegate void SnapshotDelegate(bool playSound);

        /// <summary>
        /// Subscribes one handler to each of the player's nine events; removeMediaPlayerEvents
        /// detaches the same nine, and both also let the control attach or detach its own.
        /// </summary>
        private void addMediaPlayerEvents()
        {
            m_mediaPlayer.ImageCaptured += onMediaPlayerImageCaptured;
            m_mediaPlayer.MediaClosed += onMediaPlayerClosed;
            m_mediaPlayer.MediaEnded += onMediaPlayerEnded;
            m_mediaPlayer.MediaFailed += onMediaPlayerFailed;
            m_mediaPlayer.MediaOpened += OnMediaPlayerOpened;
            m_mediaPlayer.MediaPaused += onMediaPlayerPaused;
            m_mediaPlayer.MediaPlaying += onMediaPlayerPlaying;
            m_mediaPlayer.PropertyChanged += OnMediaPlayerPropertyChanged;
            m_mediaPlayer.MediaStopped += onMediaPlayerStopped;

            m_mediaControl.AddMediaPlayerEvents(m_mediaPlayer);
        }

        /// <summary>
        /// The message text is passed to the logger twice, in both of the logger's message
        /// parameters.
        /// </summary>
        protected void CreateLogEntry(ErrorSeverity severity, string methodName, string message)
        {
            m_logger.CreateLogEntry(severity, methodName, message, message);
        }

        protected void CreateLogEntry(Exception ex, string methodName, string message)
        {
            m_logger.CreateLogEntry(ex, methodName, message, message);
        }

        private void initializeMediaPlayer()
        {
            // Makes a second call a no-op, so an instance gets its player only once.
            if (m_mediaPlayer != null)
            {
                return;
            }
            CreateLogEntry(ErrorSeverity.Trace, "initializeMediaPlayer", "Creating media player");

            m_mediaPlayer = GetMediaPlayer();
            m_mediaControl.SetMediaPlayer(m_mediaPlayer);

            // A null player ends initialization with this exception, so events are never attached
            // and base.OnInitialized is not reached.
            if (m_mediaPlayer == null)
            {
                throw new InvalidOperationException("Derived media element returned null media player object");
            }
            addMediaPlayerEvents();
        }

        /// <summary>
        /// The overlay is cleared on the current thread. For every failure mode except
        /// RendererNotConnected it is cleared again on the dispatcher thread before MediaFailed is
        /// raised.
        /// </summary>
        private void onMediaPlayerFailed(object sender, MediaFailedEventArgs e)
        {
            m_mediaControl.ClearImage();
            if (e.Mode != MediaFailureMode.RendererNotConnected)
            {
                Dispatcher.Invoke(new Action(() => m_mediaControl.ClearImage()));
            }
            raiseMediaFailedEvent(e);
        }

        private void onMediaPlayerImageCaptured(object sender, ImageCapturedEventArgs e)
        {
            RaiseImageCapturedEvent(e);
        }

        private void onMediaPlayerClosed()
        {
            raiseMediaClosedEvent();
        }

        /// <summary>
        /// The overlay is removed before MediaEnded is raised, so handlers see a cleared display.
        /// </summary>
        private void onMediaPlayerEnded()
        {
            m_mediaControl.ClearImage();
            raiseMediaEndedEvent();
        }

        /// <summary>
        /// Runs when the player reports it has opened. It sizes the display to the element's
        /// current size, raises MediaOpened, pushes the volume, starts or pauses playback by
        /// LoadedBehavior, and for a paused start shows a still image over the video.
        /// </summary>
        protected virtual void OnMediaPlayerOpened()
        {
            CreateLogEntry(ErrorSeverity.Trace, "OnMediaPlayerOpened", "MediaOpened getting settings");

            // Volume is read before MediaOpened is raised, and that earlier value is the one
            // written to the player afterwards. For example, 0.5 here stays 0.5 on the player even
            // if a handler sets the property to 0.2.
            double previousVolume = Volume;
            m_mediaControl.UpdateDisplaySize(new Size(ActualWidth, ActualHeight));

            raiseMediaOpenedEvent();

            m_mediaPlayer.Volume = previousVolume;
            MediaState loadedBehavior = LoadedBehavior;
            if (loadedBehavior == MediaState.Play)
            {
                m_mediaPlayer.Play();
            }
            else
            {
                m_mediaPlayer.Pause();
            }
            // Failures while finding or creating the still image are logged and the overlay
            // cleared; they never reach the player's callback.
            try
            {
                string snapshotFilePath = GetImage();
                // The image is overlaid only when playback was not started, so a paused element
                // shows a frame instead of a blank area.
                if (!String.IsNullOrEmpty(snapshotFilePath) && File.Exists(snapshotFilePath) &&
                    LoadedBehavior != MediaState.Play)
                {
                    m_mediaControl.DisplayImage(snapshotFilePath);
                }
            }
            catch (Exception ex)
            {
                m_mediaControl.ClearImage();
                CreateLogEntry(ex, "OnMediaPlayerOpened", "Error generating image");
            }
        }

        /// <summary>
        /// Only a DirectShowPlayer yields an image; other players get an empty string, which the
        /// caller skips. The file name is the source's name without its extension plus .jpg in the
        /// media storage folder, so a source ending in clip01.avi maps to clip01.jpg. The name
        /// alone is the cache key.
        /// </summary>
        private string GetImage()
        {
            if (!(m_mediaPlayer is DirectShowPlayer))
            {
                return String.Empty;
            }
            var playerSource = (DirectShowPlayer) m_mediaPlayer;
            string videoName = Path.GetFileNameWithoutExtension(playerSource.Source.OriginalString);
            string filePath =
                Path.Combine(
                    Utilities.GetMediaStoragePath(),
                    videoName + ".jpg");

            // The image is made from the video at its natural size only when absent, so later
            // opens of the same file reuse it.
            if (!File.Exists(filePath))
            {
                Utilities.CreateImageFromVideo(filePath,
                    playerSource.Source.LocalPath,
                    new System.Drawing.Size(m_mediaPlayer.NaturalVideoWidth, m_mediaPlayer.NaturalVideoHeight));
            }

            return filePath;
        }

        private void onMediaPlayerPaused()
        {
            RaiseMediaPausedEvent();
        }

        private void onMediaPlayerPlaying()
        {
            // The overlay is cleared when playback starts, except for a DirectShowPlayer whose
            // media has exactly one frame. For other player types the overlay also stays.
            if (m_mediaPlayer is DirectShowPlayer && m_mediaPlayer.MediaFileInformation.NumberOfFrames !=1)
            {
                m_mediaControl.ClearImage();
            }
            raiseMediaPlayingEvent();
        }

        protected virtual void OnMediaPlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "NaturalVideoWidth":
                case "NaturalVideoHeight":
                    break;
            }
        }

        private void onMediaPlayerStopped()
        {
            raiseMediaStoppedEvent();
        }

        /// <summary>
        /// The control's detach runs even when there is no player, and it is passed that null
        /// player.
        /// </summary>
        private void removeMediaPlayerEvents()
        {
            if (m_mediaPlayer != null)
            {
                m_mediaPlayer.ImageCaptured -= onMediaPlayerImageCaptured;
                m_mediaPlayer.PropertyChanged -= OnMediaPlayerPropertyChanged;
                m_mediaPlayer.MediaFailed -= onMediaPlayerFailed;
                m_mediaPlayer.MediaClosed -= onMediaPlayerClosed;
                m_mediaPlayer.MediaEnded -= onMediaPlayerEnded;
                m_mediaPlayer.MediaOpened -= OnMediaPlayerOpened;
                m_mediaPlayer.MediaPaused -= onMediaPlayerPaused;
                m_mediaPlayer.MediaPlaying -= onMediaPlayerPlaying;
                m_mediaPlayer.MediaStopped -= onMediaPlayerStopped;
            }

            m_mediaControl.RemoveMediaPlayerEvents(m_mediaPlayer);
        }

        private void setupDisplay()
        {
            // This guard makes the display a one-time setup; a second OnInitialized would throw
            // here.
            if (m_mediaControl != null)
            {
                throw new InvalidOperationException("Cannot set the display mode after the control is initialized");
            }

            // The factory picks the concrete control from the display mode. The control's Click is
            // re-raised by this element, and the control becomes the visible Content.
            m_mediaControl = MediaControlFactory.GetMediaControl(m_videoDisplayMode);

            m_mediaControl.Click += mediaControl_Click;
            Content = m_mediaControl;
        }

        #endregion

        #region Propertes/Events

        public event EventHandler<EventArgs> Click;

        private void mediaControl_Click(object sender, EventArgs e)
        {
            // The local copy keeps the null check and the call on the same delegate, even if a
            // handler unsubscribes in between. Listeners receive this element as sender, not the
            // inner control.
            EventHandler<EventArgs> handler = Click;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void onPropertyChanged(string propertyName)
        {
            // Same copy-then-call pattern as Click; only the VideoDisplayMode setter raises it.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// Created lazily by GetSnapshot the first time a sound is requested.
        /// </summary>
        private System.Media.SoundPlayer m_soundPlayer;

        #region IDisposable Members

        public void Dispose()
        {
            // Before initialization there is no player and nothing happens. Handlers are detached
            // first, so events the player raises while disposing no longer reach this element.
            if (m_mediaPlayer != null)
            {
                removeMediaPlayerEvents();
                m_mediaPlayer.Dispose();
            }
        }

        #endregion
    }
}

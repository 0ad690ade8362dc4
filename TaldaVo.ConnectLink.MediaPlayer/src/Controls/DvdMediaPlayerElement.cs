using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using TaldaVo.ConnectLink.MediaPlayer.Players;
using TaldaVo.ConnectLink.Gui;
using TaldaVo.Common;

namespace TaldaVo.ConnectLink.MediaPlayer.Controls
{
    /// <summary>
    /// WPF element over a DvdCapturePlayer; player state is mirrored into read-only dependency
    /// properties, and changes raised on other threads are marshalled to the Dispatcher before
    /// being set.
    /// </summary>
    internal class DvdMediaPlayerElement : DirectShowMediaElement
    {
        // constants
        const int TRUE = 1;
        /// <summary>
        /// Integer flags for Interlocked.CompareExchange, which has no bool overload.
        /// </summary>
        const int FALSE = 0;

        // local data for setting position
        long m_nextPosition;
        /// <summary>
        /// 1 while a seek is pending on the timer, 0 otherwise; it is changed only through
        /// Interlocked calls.
        /// </summary>
        int m_positionTimerWait;
        bool m_raisePositionEvent;
        System.Windows.Threading.DispatcherTimer m_positionTimer;

        // constructor
        public DvdMediaPlayerElement() : base()
        {
            // NaturalDuration starts at 0 until a player opens and reports its duration.
            setNaturalDuration(0);
        }

        // Balance (balance between left and right audio channels)
        public static readonly DependencyProperty BalanceProperty = DependencyProperty.Register("Balance", typeof(double), typeof(DvdMediaPlayerElement), new FrameworkPropertyMetadata((double)0, new PropertyChangedCallback(OnBalanceChanged)));
        public double Balance
        {
            get { return (double)GetValue(BalanceProperty); }
            set { SetValue(BalanceProperty, value); }
        }
        private static void OnBalanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((DvdMediaPlayerElement)d).OnBalanceChanged(e); }
        protected virtual void OnBalanceChanged(DependencyPropertyChangedEventArgs e)
        {
            // The check is on MediaPlayer, but the write goes through Player, which is null when
            // MediaPlayer is not a DvdCapturePlayer.
            if (MediaPlayer != null)
                Player.Balance = (double)e.NewValue;
        }

        // CurrentPositionFormat
        private static readonly DependencyPropertyKey CurrentPositionFormatPropertyKey = DependencyProperty.RegisterReadOnly("CurrentPositionFormat", typeof(MediaPositionFormat), typeof(MediaPlayerElement), new FrameworkPropertyMetadata(MediaPositionFormat.None));
        public static readonly DependencyProperty CurrentPositionFormatProperty = CurrentPositionFormatPropertyKey.DependencyProperty;
        public MediaPositionFormat CurrentPositionFormat { get { return (MediaPositionFormat)GetValue(CurrentPositionFormatProperty); } }
        private void setCurrentPositionFormat(MediaPositionFormat value) { SetValue(CurrentPositionFormatPropertyKey, value); }

        // FrameNumber
        private static readonly DependencyPropertyKey FrameNumberPropertyKey = DependencyProperty.RegisterReadOnly("FrameNumber", typeof(long), typeof(DvdMediaPlayerElement), new FrameworkPropertyMetadata((long)0, new PropertyChangedCallback(OnFrameNumberChanged)));
        public static readonly DependencyProperty FrameNumberProperty = FrameNumberPropertyKey.DependencyProperty;
        public long FrameNumber { get { return (long)GetValue(FrameNumberProperty); } }
        private void setFrameNumber(long value) { SetValue(FrameNumberPropertyKey, value); }
        private static void OnFrameNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((DvdMediaPlayerElement)d).OnFrameNumberChanged(e); }
        protected virtual void OnFrameNumberChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        // HasAudio
        private static readonly DependencyPropertyKey HasAudioPropertyKey = DependencyProperty.RegisterReadOnly("HasAudio", typeof(bool), typeof(DvdMediaPlayerElement), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty HasAudioProperty = HasAudioPropertyKey.DependencyProperty;
        public bool HasAudio { get { return (bool)GetValue(HasAudioProperty); } }
        private void setHasAudio(bool value) { SetValue(HasAudioPropertyKey, value); }

        // HasVideo
        private static readonly DependencyPropertyKey HasVideoPropertyKey = DependencyProperty.RegisterReadOnly("HasVideo", typeof(bool), typeof(DvdMediaPlayerElement), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty HasVideoProperty = HasVideoPropertyKey.DependencyProperty;
        public bool HasVideo { get { return (bool)GetValue(HasVideoProperty); } }
        private void setHasVideo(bool value) { SetValue(HasVideoPropertyKey, value); }

        // Loop (determines whether to loop when reaching end of media file)
        public static readonly DependencyProperty LoopProperty = DependencyProperty.Register("Loop", typeof(bool), typeof(DvdMediaPlayerElement), new FrameworkPropertyMetadata(false, OnLoopChanged));
        public bool Loop
        {
            get { return (bool)GetValue(LoopProperty); }
            set { SetValue(LoopProperty, value); }
        }
        private static void OnLoopChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((DvdMediaPlayerElement)d).OnLoopChanged(e); }
        protected virtual void OnLoopChanged(DependencyPropertyChangedEventArgs e)
        {
            // With no player yet, the value is kept in the property and copied into the next
            // player by GetMediaPlayer.
            if (Player != null)
                Player.Loop = (bool)e.NewValue;
        }

        // NaturalDuration (length of the media file in MediaTime format)
        private static readonly DependencyPropertyKey NaturalDurationPropertyKey = DependencyProperty.RegisterReadOnly("NaturalDuration", typeof(long), typeof(TaldaVo.ConnectLink.MediaPlayer.Controls.DirectShowMediaElement), new FrameworkPropertyMetadata((long)0));
        public static readonly DependencyProperty NaturalDurationProperty = NaturalDurationPropertyKey.DependencyProperty;
        public long NaturalDuration { get { return (long)GetValue(NaturalDurationProperty); } }
        private void setNaturalDuration(long value) { SetValue(NaturalDurationPropertyKey, value); }

        // NumberOfFrames
        private static readonly DependencyPropertyKey NumberOfFramesPropertyKey = DependencyProperty.RegisterReadOnly("NumberOfFrames", typeof(long), typeof(DvdMediaPlayerElement), new FrameworkPropertyMetadata((long)0, new PropertyChangedCallback(OnNumberOfFramesChanged)));
        public static readonly DependencyProperty NumberOfFramesProperty = NumberOfFramesPropertyKey.DependencyProperty;
        public long NumberOfFrames { get { return (long)GetValue(NumberOfFramesProperty); } }
        private void setNumberOfFrames(long value) { SetValue(NumberOfFramesPropertyKey, value); }
        private static void OnNumberOfFramesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((DvdMediaPlayerElement)d).OnNumberOfFramesChanged(e); }
        protected virtual void OnNumberOfFramesChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        // Position (in either MediaTime or Frames depending on preferred mode)
        private static readonly DependencyPropertyKey PositionPropertyKey = DependencyProperty.RegisterReadOnly("Position", typeof(long), typeof(DvdMediaPlayerElement), new FrameworkPropertyMetadata((long)0, new PropertyChangedCallback(OnPositionChanged)));
        public static readonly DependencyProperty PositionProperty = PositionPropertyKey.DependencyProperty;
        public long Position { get { return (long)GetValue(PositionProperty); } }
        private void setPosition(long value) { SetValue(PositionPropertyKey, value); }
        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((DvdMediaPlayerElement)d).OnPositionChanged(e); }
        protected virtual void OnPositionChanged(DependencyPropertyChangedEventArgs e)
        {
        }


        // PreferredPositionFormat (format for position, either Frames or MediaTime)
        public static readonly DependencyProperty PreferredPositionFormatProperty = DependencyProperty.Register("PreferredPositionFormat", typeof(MediaPositionFormat), typeof(DvdMediaPlayerElement), new FrameworkPropertyMetadata(MediaPositionFormat.MediaTime, OnPreferredPositionFormatChanged));
        public MediaPositionFormat PreferredPositionFormat
        {
            get { return (MediaPositionFormat)GetValue(PreferredPositionFormatProperty); }
            set { SetValue(PreferredPositionFormatProperty, value); }
        }
        private static void OnPreferredPositionFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((DvdMediaPlayerElement)d).OnPreferredPositionFormatChanged(e); }
        protected virtual void OnPreferredPositionFormatChanged(DependencyPropertyChangedEventArgs e)
        {
            // With no player yet, the new format is applied when GetMediaPlayer creates the next
            // player.
            if (Player != null)
                Player.PreferredPositionFormat = (MediaPositionFormat)e.NewValue;
        }

        // Source
        public Uri Source
        {
            get
            {
                VerifyAccess();
                // Player is derived from MediaPlayer, so reading Source before a DVD player exists
                // throws a NullReferenceException.
                return Player.Source;
            }

            set
            {
                VerifyAccess();
                setSource(value);
            }
        }
        
        // SpeedRatio (speed of video playback)
        private static readonly DependencyPropertyKey SpeedRatioPropertyKey = DependencyProperty.RegisterReadOnly("SpeedRatio", typeof(double), typeof(DvdMediaPlayerElement), new FrameworkPropertyMetadata((double)1, new PropertyChangedCallback(OnSpeedRatioChanged)));
        public static readonly DependencyProperty SpeedRatioProperty = SpeedRatioPropertyKey.DependencyProperty;
        public double SpeedRatio { get { return (double)GetValue(SpeedRatioProperty); } }
        private void setSpeedRatio(double value) { SetValue(SpeedRatioPropertyKey, value); }
        private static void OnSpeedRatioChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((DvdMediaPlayerElement)d).OnSpeedRatioChanged(e); }
        protected virtual void OnSpeedRatioChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        // FrameNumberChanged
        public static readonly RoutedEvent FrameNumberChangedEvent = EventManager.RegisterRoutedEvent("FrameNumberChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaldaVo.ConnectLink.MediaPlayer.Controls.MediaPlayerElement));
        public event RoutedEventHandler FrameNumberChanged
        {
            add { AddHandler(FrameNumberChangedEvent, value); }
            remove { RemoveHandler(FrameNumberChangedEvent, value); }
        }
        /// <summary>
        /// Dispatcher.Invoke is synchronous, so a worker thread blocks until the handlers have run
        /// on the UI thread.
        /// </summary>
        protected RoutedEventArgs RaiseFrameNumberChangedEvent()
        {
            // If we're not the Dispatcher thread, ask the Dispatcher to marshal the call.
            if( !Dispatcher.CheckAccess() )
                return (RoutedEventArgs)Dispatcher.Invoke( new RaiseEventDelegate(RaiseFrameNumberChangedEvent) );

            // On the Dispatcher thread, raise the event.
            return RaiseFrameNumberChangedEvent(this);
        }
        private static RoutedEventArgs RaiseFrameNumberChangedEvent(DependencyObject target)
        {
            if( target == null ) return null;

            RoutedEventArgs args = new RoutedEventArgs(FrameNumberChangedEvent);
            RoutedEventHelper.RaiseEvent(target, args);
            return args;
        }


        // PositionChanged
        public static readonly RoutedEvent PositionChangedEvent = EventManager.RegisterRoutedEvent("PositionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaldaVo.ConnectLink.MediaPlayer.Controls.MediaPlayerElement));
        public event RoutedEventHandler PositionChanged
        {
            add { AddHandler(PositionChangedEvent, value); }
            remove { RemoveHandler(PositionChangedEvent, value); }
        }
        RoutedEventArgs raisePositionChangedEvent()
        {
            // If we're not the Dispatcher thread, ask the Dispatcher to marshal the call.
            if (!Dispatcher.CheckAccess())
                return (RoutedEventArgs)Dispatcher.Invoke(new RaiseEventDelegate(raisePositionChangedEvent));

            // On the Dispatcher thread, raise the event.
            return RaisePositionChangedEvent(this);
        }
        private static RoutedEventArgs RaisePositionChangedEvent(DependencyObject target)
        {
            if (target == null) return null;

            RoutedEventArgs args = new RoutedEventArgs(PositionChangedEvent);
            RoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        // SpeedRatioChanged
        public static readonly RoutedEvent SpeedRatioChangedEvent = EventManager.RegisterRoutedEvent("SpeedRatioChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaldaVo.ConnectLink.MediaPlayer.Controls.MediaPlayerElement));
        public event RoutedEventHandler SpeedRatioChanged
        {
            add { AddHandler(SpeedRatioChangedEvent, value); }
            remove { RemoveHandler(SpeedRatioChangedEvent, value); }
        }
        RoutedEventArgs raiseSpeedRatioChangedEvent()
        {
            // If we're not the Dispatcher thread, ask the Dispatcher to marshal the call.
            if (!Dispatcher.CheckAccess())
                return (RoutedEventArgs)Dispatcher.Invoke(new RaiseEventDelegate(raiseSpeedRatioChangedEvent));

            // On the Dispatcher thread, raise the event.
            return RaiseSpeedRatioChangedEvent(this);
        }
        private static RoutedEventArgs RaiseSpeedRatioChangedEvent(DependencyObject target)
        {
            if (target == null) return null;

            RoutedEventArgs args = new RoutedEventArgs(SpeedRatioChangedEvent);
            RoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        // methods

        // MediaTimePerFrame
        public long MediaTimePerFrame { get { return Player.MediaFileInformation.MediaTimePerFrame; } }

        // GetNumberOfFrames
        public int GetNumberOfFrames(long startMediaTime, long stopMediaTime)
        {
            // The player's long result is truncated to int, so very large frame counts wrap.
            return (int)Player.GetNumberOfFrames(startMediaTime, stopMediaTime);
        }

        // GetFrameNumberFromMediaTime
        public int GetFrameNumberFromMediaTime(double mediaTime)
        {
            return (int)Player.GetFrameNumberFromMediaTime(mediaTime);
        }

        // FrameStep
        public void FrameStep(int numberOfFrames)
        {
            CreateLogEntry(ErrorSeverity.Informational, "FrameStep", "FrameStep requested with " + numberOfFrames + " frames.");
            Player.FrameStep(numberOfFrames);
        }

        // OverrideVideoData
        public void OverrideVideoData(string codec, int width, int height, double frameRate)
        {
            Player.OverrideVideoData(codec, width, height, frameRate);
        }

        // SeekToPosition
        public void SeekToPosition(long position, bool raiseEvent)
        {
            // Only the newest position and flag are kept. Calls made while the timer is pending
            // overwrite them, so at most one seek reaches the graph per 20 ms tick.
            m_nextPosition = position;
            m_raisePositionEvent = raiseEvent;

            // see if we're sending too many seek requests to the filter graph
            if (System.Threading.Interlocked.CompareExchange(ref m_positionTimerWait, TRUE, FALSE) == FALSE)
            {
                // do we need to create the timer
                if (m_positionTimer == null)
                {
                    m_positionTimer = new System.Windows.Threading.DispatcherTimer();
                    // 20 ms between the first request and the actual seek; this sets the maximum
                    // seek rate of about 50 per second.
                    m_positionTimer.Interval = new TimeSpan(0, 0, 0, 0, 20);
                    m_positionTimer.Tick += new EventHandler(positionTimerFire);
                }

                m_positionTimer.Start();
            }
        }

        // positionTimerFire
        void positionTimerFire(object sender, EventArgs e)
        {
            // Stop before clearing the flag so the next SeekToPosition restarts a fresh one-shot
            // interval.
            m_positionTimer.Stop();
            // The flag is cleared before seeking, so a request made during Player.SeekToPosition
            // schedules another tick instead of being lost.
            System.Threading.Interlocked.Exchange(ref m_positionTimerWait, FALSE);
            Player.SeekToPosition(m_nextPosition, m_raisePositionEvent);
        }

        // SetSpeedRatio
        public void SetSpeedRatio(double speedRatio, bool raiseEvent)
        {
            Player.SetSpeedRatio(speedRatio, raiseEvent);
        }

        // SetStartAndStopTimes
        public void SetStartAndStopTimes(long startTimeInMediaTime, long stopTimeInMediaTime)
        {
            Player.SetStartAndStopTimes(startTimeInMediaTime, stopTimeInMediaTime);
        }


        // local copy of the most derived player type
        public TaldaVo.ConnectLink.MediaPlayer.Players.DvdCapturePlayer Player { get { return MediaPlayer as TaldaVo.ConnectLink.MediaPlayer.Players.DvdCapturePlayer; } }


        /// <summary>
        /// Player values are read on the calling thread, then written into dependency properties on
        /// the Dispatcher thread.
        /// </summary>
        protected override void OnMediaPlayerOpened()
        {
            // Set inside the Dispatcher delegate. Invoke is synchronous, so the value is ready
            // when Player.Balance is assigned below.
            double balance = 0d;
            long duration = Player.Duration;
            long position = Player.Position;
            double rate = Player.SpeedRatio;
            MediaPositionFormat positionFormat = Player.CurrentPositionFormat;
            bool hasVideo = Player.HasVideo;

            // dependency properties have to be accessed on the Dispatcher thread
            Dispatcher.Invoke( new Action(delegate() {
                if (!hasVideo)
                    MediaControl.ConfigureForNoVideo();
                
                setHasVideo(hasVideo);
                
                balance = Balance;
                setNaturalDuration(duration);
                setPosition(position);
                setSpeedRatio(rate);
                setCurrentPositionFormat(positionFormat);
            }));

            // when we create a new player, balance will get reset to 0, set it to the right value
            Player.Balance = balance;
            // Base is called last, so the properties are filled in before anything the base method
            // triggers.
            base.OnMediaPlayerOpened();
        }

        // GetMediaPlayer
        protected override TaldaVo.ConnectLink.MediaPlayer.Players.MediaPlayerBase GetMediaPlayer()
        {
            // Loop and PreferredPositionFormat are copied from the element, so values set before a
            // player existed still take effect.
            TaldaVo.ConnectLink.MediaPlayer.Players.MediaPlayerBase player = new TaldaVo.ConnectLink.MediaPlayer.Players.DvdCapturePlayer(VideoDisplayMode) { Loop=Loop, PreferredPositionFormat=PreferredPositionFormat };
            return player;
        }

        // OnMediaPlayerPropertyChanged
        protected override void OnMediaPlayerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Property names are matched as literal strings. A renamed player property falls
            // through to the base class without an error.
            switch (e.PropertyName)
            {
                case "CurrentPositionFormat": mediaPlayer_CurrentPositionFormatChanged(); break;
                case "Duration": mediaPlayer_DurationChanged(); break;
                case "FrameNumber": mediaPlayer_FrameNumberChanged(); break;
                case "HasAudio": mediaPlayer_HasAudioChanged(); break;
                case "HasVideo": mediaPlayer_HasVideoChanged(); break;
                case "NumberOfFrames": mediaPlayer_NumberOfFramesChanged(); break;
                case "Position": mediaPlayer_PositionChanged(); break;
                case "SpeedRatio": mediaPlayer_SpeedRatioChanged(); break;

                // Any name not handled here goes to the base class.
                default:
                    base.OnMediaPlayerPropertyChanged(sender, e);
                    break;
            }
        }
        void mediaPlayer_CurrentPositionFormatChanged()
        {
            // If we're not the Dispatcher thread, ask the Dispatcher to marshal this call to it.
            // This enables us to handle events from other threads as well as the Dispatcher thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(mediaPlayer_CurrentPositionFormatChanged));
                return;
            }

            // now we're on the Dispatcher thread.
            setCurrentPositionFormat(Player.CurrentPositionFormat);
        }
        void mediaPlayer_DurationChanged()
        {
            // If we're not the Dispatcher thread, ask the Dispatcher to marshal this call to it.
            // This enables us to handle events from other threads as well as the Dispatcher thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(mediaPlayer_DurationChanged));
                return;
            }

            // now we're on the Dispatcher thread.
            setNaturalDuration(Player.Duration);
        }
        void mediaPlayer_FrameNumberChanged()
        {
            // If we're not the Dispatcher thread, ask the Dispatcher to marshal this call to it.
            // This enables us to handle events from other threads as well as the Dispatcher thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(mediaPlayer_FrameNumberChanged));
                return;
            }

            // now we're on the Dispatcher thread.
            long value = Player.FrameNumber;
            // The property is set before the event fires, so handlers read the new FrameNumber.
            setFrameNumber(value);
            RaiseFrameNumberChangedEvent();
        }
        void mediaPlayer_HasAudioChanged()
        {
            // If we're not the Dispatcher thread, ask the Dispatcher to marshal this call to it.
            // This enables us to handle events from other threads as well as the Dispatcher thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(mediaPlayer_HasAudioChanged));
                return;
            }

            // now we're on the Dispatcher thread.
            setHasAudio(Player.HasAudio);
        }
        void mediaPlayer_HasVideoChanged()
        {
            // If we're not the Dispatcher thread, ask the Dispatcher to marshal this call to it.
            // This enables us to handle events from other threads as well as the Dispatcher thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(mediaPlayer_HasVideoChanged));
                return;
            }

            // now we're on the Dispatcher thread.
            setHasVideo(Player.HasVideo);
        }
        void mediaPlayer_NumberOfFramesChanged()
        {
            // If we're not the Dispatcher thread, ask the Dispatcher to marshal this call to it.
            // This enables us to handle events from other threads as well as the Dispatcher thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(mediaPlayer_NumberOfFramesChanged));
                return;
            }

            // now we're on the Dispatcher thread.
            setNumberOfFrames(Player.NumberOfFrames);
        }
        void mediaPlayer_PositionChanged()
        {
            // If we're not the Dispatcher thread, ask the Dispatcher to marshal this call to it.
            // This enables us to handle events from other threads as well as the Dispatcher thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(mediaPlayer_PositionChanged));
                return;
            }

            // now we're on the Dispatcher thread.
            long value = Player.Position;
            // The property is set before the event fires, so handlers read the new Position.
            setPosition(value);
            raisePositionChangedEvent();

        }
        void mediaPlayer_SpeedRatioChanged()
        {
            // If we're not the Dispatcher thread, ask the Dispatcher to marshal this call to it.
            // This enables us to handle events from other threads as well as the Dispatcher thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(mediaPlayer_SpeedRatioChanged));
                return;
            }

            // now we're on the Dispatcher thread.
            double rate = Player.SpeedRatio;
            // The property is set before the event fires, so handlers read the new SpeedRatio.
            setSpeedRatio(rate);
            raiseSpeedRatioChangedEvent();
        }


        void setSource(Uri source)
        {
            Player.Source = source;
        }
    }
}

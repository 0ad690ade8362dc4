/*
 * Mirrors the state of a DirectShowPlayer as WPF dependency properties and routed events, so the
 * player can be bound to and styled like other media elements. The player comes from the base
 * class: GetMediaPlayer builds it, and the Player property casts it back. The player reports
 * changes through OnMediaPlayerPropertyChanged, which may run on any thread. Each handler re-runs
 * itself on the dispatcher thread and copies the new value into a read-only property through its
 * private setter; frame number, position and speed ratio also raise a bubbling routed event. The
 * writable Balance, Loop and PreferredPositionFormat properties pass their values to the player,
 * and seek requests are merged by a 20 ms DispatcherTimer.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

using System.Threading;


using TaldaVo.ConnectLink.MediaPlayer.Players;
using TaldaVo.ConnectLink.Gui;

namespace TaldaVo.ConnectLink.MediaPlayer.Controls
{
    /// <summary>
    /// Represents a control that contains audio and/or video.
    /// </summary>
    internal class MediaPlayerElement : DirectShowMediaElement
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="MediaPlayerElement"/> class.
        /// </summary>
        public MediaPlayerElement()
            : base()
        {
            // Writes 0 through the property key, the same as the metadata default, so
            // NaturalDuration reads 0 until an opened player reports a duration.
            setNaturalDuration(0);
        }
        #endregion
        #region MediaPlayer
        /// <summary>
        /// Hides the base member with new and casts the base MediaPlayer with as, so it yields null
        /// when there is no player or the player is not a DirectShowPlayer; the property-changed
        /// callbacks check for null before using it.
        /// </summary>
        new private DirectShowPlayer Player { get { return MediaPlayer as DirectShowPlayer; } }
        #endregion
        #region DependencyProperties
        #region Balance
        /// <summary>
        /// Identifies the Balance dependency property.
        /// </summary>
        public static readonly DependencyProperty BalanceProperty =
            DependencyProperty.Register("Balance",
                                         typeof(double),
                                         typeof(MediaPlayerElement),
                                         new FrameworkPropertyMetadata(0.0, OnBalanceChanged));

        /// <summary>
        /// Gets or sets the audio balance of the <see cref="MediaPlayerElement"/>.
        /// </summary>
        public double Balance
        {
            get { return (double)GetValue(BalanceProperty); }
            // Goes through SetValue, so OnBalanceChanged runs only when the value actually
            // differs; bindings and styles reach the same callback without calling this setter.
            set { SetValue(BalanceProperty, value); }
        }

        /// <summary>
        /// The static callback required by the metadata forwards to the instance virtual, so
        /// subclasses can react by overriding OnBalanceChanged.
        /// </summary>
        static private void OnBalanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MediaPlayerElement)d).OnBalanceChanged(e);
        }

        /// <summary>
        /// Called when the Balance property has been changed.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnBalanceChanged(DependencyPropertyChangedEventArgs e)
        {
            // With no player yet, the value only stays in the property; OnMediaPlayerOpened copies
            // Balance to the player later, so nothing is lost.
            if(MediaPlayer != null)
            {
                Player.Balance = (double)e.NewValue;
            }
        }
        #endregion
        #region CurrentPositionFormat
        /// <summary>
        /// The key stays private, so only this class can write the value; outside code sees only
        /// the public read-only identifier and stays at None until a player reports a format.
        /// </summary>
        private static readonly DependencyPropertyKey CurrentPositionFormatPropertyKey = DependencyProperty.RegisterReadOnly("CurrentPositionFormat",
                                                                                                                             typeof(MediaPositionFormat),
                                                                                                                             typeof(MediaPlayerElement),
                                                                                                                             new FrameworkPropertyMetadata(MediaPositionFormat.None));

        /// <summary>
        /// Identifies the CurrentPositionFormat dependency property.
        /// </summary>
        public static readonly DependencyProperty CurrentPositionFormatProperty = CurrentPositionFormatPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the current <see cref="MediaPositionFormat"/>.
        /// </summary>
        public MediaPositionFormat CurrentPositionFormat
        {
            get { return (MediaPositionFormat)GetValue(CurrentPositionFormatProperty); }
        }

        /// <summary>
        /// The only writer of CurrentPositionFormat. SetValue must run on the element's own thread,
        /// which is why the player handlers marshal to the dispatcher before calling it.
        /// </summary>
        private void setCurrentPositionFormat(MediaPositionFormat value)
        {
            SetValue(CurrentPositionFormatPropertyKey, value);
        }
        #endregion
        #region FrameNumber
        /// <summary>
        /// Defaults to 0 and has a change callback, but that callback only runs when the value
        /// differs, while the FrameNumberChanged routed event is raised after every player
        /// notification.
        /// </summary>
        private static readonly DependencyPropertyKey FrameNumberPropertyKey = DependencyProperty.RegisterReadOnly("FrameNumber",
                                                                                                                   typeof(long),
                                                                                                                   typeof(MediaPlayerElement),
                                                                                                                   new FrameworkPropertyMetadata((long)0, OnFrameNumberChanged));

        /// <summary>
        /// Identifies the FrameNumber dependency property.
        /// </summary>
        public static readonly DependencyProperty FrameNumberProperty = FrameNumberPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the current frame number of the <see cref="MediaPlayerElement"/>.
        /// </summary>
        public long FrameNumber
        {
            get { return (long)GetValue(FrameNumberProperty); }
        }

        /// <summary>
        /// Called only from mediaPlayer_FrameNumberChanged on the dispatcher thread.
        /// </summary>
        private void setFrameNumber(long value)
        {
            SetValue(FrameNumberPropertyKey, value);
        }

        /// <summary>
        /// Forwards to the virtual hook, which is empty here and exists for subclasses.
        /// </summary>
        private static void OnFrameNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MediaPlayerElement)d).OnFrameNumberChanged(e);
        }

        /// <summary>
        /// Called when the FrameNumber property has been changed.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnFrameNumberChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion
        #region HasAudio
        /// <summary>
        /// Read-only and false by default. It changes only when the player sends a HasAudio
        /// notification, since OnMediaPlayerOpened does not copy it.
        /// </summary>
        private static readonly DependencyPropertyKey HasAudioPropertyKey = DependencyProperty.RegisterReadOnly("HasAudio",
                                                                                                                 typeof(bool),
                                                                                                                 typeof(MediaPlayerElement),
                                                                                                                 new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Identifies the HasAudio dependency property.
        /// </summary>
        public static readonly DependencyProperty HasAudioProperty = HasAudioPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets whether the <see cref="MediaPlayerElement"/> contains audio data.
        /// </summary>
        public bool HasAudio
        {
            get { return (bool)GetValue(HasAudioProperty); }
        }

        /// <summary>
        /// Called only from mediaPlayer_HasAudioChanged after it has reached the dispatcher thread.
        /// </summary>
        private void setHasAudio(bool value)
        {
            SetValue(HasAudioPropertyKey, value);
        }
        #endregion
        #region HasVideo
        /// <summary>
        /// Read-only and false by default. It is set both when the player opens and when the player
        /// sends a HasVideo notification.
        /// </summary>
        private static readonly DependencyPropertyKey HasVideoPropertyKey = DependencyProperty.RegisterReadOnly("HasVideo",
                                                                                                                 typeof(bool),
                                                                                                                 typeof(MediaPlayerElement),
                                                                                                                 new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Identifies the HasVideo dependency property.
        /// </summary>
        public static readonly DependencyProperty HasVideoProperty = HasVideoPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets whether the <see cref="MediaPlayerElement"/> contains video data.
        /// </summary>
        public bool HasVideo
        {
            get { return (bool)GetValue(HasVideoProperty); }
        }

        /// <summary>
        /// Callers are OnMediaPlayerOpened and mediaPlayer_HasVideoChanged.
        /// </summary>
        private void setHasVideo(bool value)
        {
            SetValue(HasVideoPropertyKey, value);
        }
        #endregion
        #region Loop
        /// <summary>
        /// Identifies the Loop dependency property.
        /// </summary>
        public static readonly DependencyProperty LoopProperty =
            DependencyProperty.Register("Loop",
                                         typeof(bool),
                                         typeof(MediaPlayerElement),
                                         new FrameworkPropertyMetadata(false, OnLoopChanged));

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="MediaPlayerElement"/> should return to its beginning when it reaches the end.
        /// </summary>
        /// <value><c>true</c> if the <see cref="MediaPlayerElement"/> should return to its beginning after it reaches the end; otherwise, <c>false</c>.</value>
        public bool Loop
        {
            get { return (bool)GetValue(LoopProperty); }
            // Setting Loop before a player exists is kept here and later copied into the new
            // player by GetMediaPlayer.
            set { SetValue(LoopProperty, value); }
        }

        /// <summary>
        /// Forwards to the overridable instance handler.
        /// </summary>
        static private void OnLoopChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MediaPlayerElement)d).OnLoopChanged(e);
        }

        /// <summary>
        /// Called when the Loop property has been changed.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnLoopChanged(DependencyPropertyChangedEventArgs e)
        {
            // Skips the player when none exists; GetMediaPlayer seeds Loop into the next player
            // instead.
            if(Player != null)
            {
                Player.Loop = (bool)e.NewValue;
            }
        }
        #endregion
        #region NaturalDuration
        /// <summary>
        /// Registered with DirectShowMediaElement as the owner type, unlike the other keys here.
        /// The value is filled from Player.Duration when the player opens and when it reports a
        /// Duration change.
        /// </summary>
        private static readonly DependencyPropertyKey NaturalDurationPropertyKey = DependencyProperty.RegisterReadOnly("NaturalDuration",
                                                                                                                       typeof(long),
                                                                                                                       typeof(DirectShowMediaElement),
                                                                                                                       new FrameworkPropertyMetadata((long)0));

        /// <summary>
        /// Identifies the NaturalDuration dependency property.
        /// </summary>
        public static readonly DependencyProperty NaturalDurationProperty = NaturalDurationPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the natural duration of the <see cref="MediaPlayerElement"/>.
        /// </summary>
        public long NaturalDuration
        {
            get { return (long)GetValue(NaturalDurationProperty); }
        }

        /// <summary>
        /// Writers are the constructor, OnMediaPlayerOpened and mediaPlayer_DurationChanged.
        /// </summary>
        private void setNaturalDuration(long value)
        {
            SetValue(NaturalDurationPropertyKey, value);
        }
        #endregion
        #region NumberOfFrames
        /// <summary>
        /// Stays 0 until the player sends a NumberOfFrames notification; OnMediaPlayerOpened does
        /// not copy this value.
        /// </summary>
        private static readonly DependencyPropertyKey NumberOfFramesPropertyKey = DependencyProperty.RegisterReadOnly("NumberOfFrames",
                                                                                                                      typeof(long),
                                                                                                                      typeof(MediaPlayerElement),
                                                                                                                      new FrameworkPropertyMetadata((long)0, OnNumberOfFramesChanged));

        /// <summary>
        /// Identifies the NumberOfFrames dependency property.
        /// </summary>
        public static readonly DependencyProperty NumberOfFramesProperty = NumberOfFramesPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the number of frames.
        /// </summary>
        public long NumberOfFrames
        {
            get { return (long)GetValue(NumberOfFramesProperty); }
        }

        /// <summary>
        /// Called only from mediaPlayer_NumberOfFramesChanged on the dispatcher thread.
        /// </summary>
        private void setNumberOfFrames(long value)
        {
            SetValue(NumberOfFramesPropertyKey, value);
        }

        private static void OnNumberOfFramesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MediaPlayerElement)d).OnNumberOfFramesChanged(e);
        }

        /// <summary>
        /// Called when the NumberOfFrames property has been changed.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnNumberOfFramesChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion
        #region Position
        /// <summary>
        /// Read-only and updated from the player when it opens and on each Position notification.
        /// Seeking goes through SeekToPosition, not through this property.
        /// </summary>
        private static readonly DependencyPropertyKey PositionPropertyKey = DependencyProperty.RegisterReadOnly("Position",
                                                                                                                typeof(long),
                                                                                                                typeof(MediaPlayerElement),
                                                                                                                new FrameworkPropertyMetadata((long)0, OnPositionChanged));

        /// <summary>
        /// Identifies the Position dependency property.
        /// </summary>
        public static readonly DependencyProperty PositionProperty = PositionPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the current position of the <see cref="MediaPlayerElement"/>.
        /// </summary>
        public long Position
        {
            get { return (long)GetValue(PositionProperty); }
        }

        /// <summary>
        /// Writers are OnMediaPlayerOpened and mediaPlayer_PositionChanged.
        /// </summary>
        private void setPosition(long value)
        {
            SetValue(PositionPropertyKey, value);
        }

        /// <summary>
        /// Forwards to the virtual hook, which is empty here.
        /// </summary>
        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MediaPlayerElement)d).OnPositionChanged(e);
        }

        /// <summary>
        /// Called when the Position property has been changed.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnPositionChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion
        #region PreferredPositionFormat
        /// <summary>
        /// Identifies the PreferredPositionFormat dependency property.
        /// </summary>
        public static readonly DependencyProperty PreferredPositionFormatProperty =
            DependencyProperty.Register("PreferredPositionFormat",
                                         typeof(MediaPositionFormat),
                                         typeof(MediaPlayerElement),
                                         new FrameworkPropertyMetadata(MediaPositionFormat.MediaTime, OnPreferredPositionFormatChanged));

        /// <summary>
        /// Gets or sets the preferred <see cref="MediaPositionFormat"/>.
        /// </summary>
        public MediaPositionFormat PreferredPositionFormat
        {
            get { return (MediaPositionFormat)GetValue(PreferredPositionFormatProperty); }
            // Defaults to MediaTime; a value set before the player exists reaches it through
            // GetMediaPlayer.
            set { SetValue(PreferredPositionFormatProperty, value); }
        }

        /// <summary>
        /// Forwards to the overridable instance handler.
        /// </summary>
        private static void OnPreferredPositionFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MediaPlayerElement)d).OnPreferredPositionFormatChanged(e);
        }

        /// <summary>
        /// Called when the PreferredPositionFormat property has been changed.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnPreferredPositionFormatChanged(DependencyPropertyChangedEventArgs e)
        {
            // Only an existing player is updated. The format the player actually uses comes back
            // through CurrentPositionFormat, which can differ from this preferred value.
            if(Player != null)
            {
                Player.PreferredPositionFormat = (MediaPositionFormat)e.NewValue;
            }
        }
        #endregion
        #region Source
        /// <summary>
        /// Gets or sets the Source of the <see cref="MediaPlayerElement"/>.
        /// </summary>
        public Uri Source
        {
            // Source is not a dependency property; it is read straight from the player each time,
            // so it cannot be bound.
            get
            {
                // VerifyAccess throws InvalidOperationException when called from a thread other
                // than the element's dispatcher thread.
                this.VerifyAccess();
                return Player.Source;
            }
            set
            {
                // The same thread check applies before the value is passed to the player through
                // setSource.
                this.VerifyAccess();
                setSource(value);
            }
        }
        #endregion
        #region SpeedRatio
        /// <summary>
        /// Read-only, with 1 as its default. Callers change the speed through SetSpeedRatio, and
        /// the player's SpeedRatio notification then writes the value back here.
        /// </summary>
        private static readonly DependencyPropertyKey SpeedRatioPropertyKey = DependencyProperty.RegisterReadOnly("SpeedRatio",
                                                                                                                   typeof(double),
                                                                                                                   typeof(MediaPlayerElement),
                                                                                                                   new FrameworkPropertyMetadata((double)1, OnSpeedRatioChanged));
        /// <summary>
        /// Identifies the SpeedRatio dependency property.
        /// </summary>
        public static readonly DependencyProperty SpeedRatioProperty = SpeedRatioPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the SpeedRatio of the <see cref="MediaPlayerElement"/>.
        /// </summary>
        public double SpeedRatio
        {
            get { return (double)GetValue(SpeedRatioProperty); }
        }

        /// <summary>
        /// Callers are OnMediaPlayerOpened and mediaPlayer_SpeedRatioChanged.
        /// </summary>
        private void setSpeedRatio(double value)
        {
            SetValue(SpeedRatioPropertyKey, value);
        }

        /// <summary>
        /// Forwards to the virtual hook, which is empty here.
        /// </summary>
        private static void OnSpeedRatioChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MediaPlayerElement)d).OnSpeedRatioChanged(e);
        }

        /// <summary>
        /// Called when the SpeedRatio property has been changed.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnSpeedRatioChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion
        #endregion
        #region RoutedEvents
        #region FrameNumberChangedEvent
        /// <summary>
        /// Bubble routing lets handlers on ancestor elements receive the event as well as handlers
        /// on this element.
        /// </summary>
        public static readonly RoutedEvent FrameNumberChangedEvent = EventManager.RegisterRoutedEvent("FrameNumberChanged",
                                                                                                      RoutingStrategy.Bubble,
                                                                                                      typeof(RoutedEventHandler),
                                                                                                      typeof(MediaPlayerElement));

        /// <summary>
        /// Occurs when the FrameNumber property of a <see cref="MediaPlayerElement"/> changes.
        /// </summary>
        public event RoutedEventHandler FrameNumberChanged
        {
            // Stores handlers in the element's routed-event store instead of a delegate field, so
            // they are called in routing order.
            add { AddHandler(FrameNumberChangedEvent, value); }
            remove { RemoveHandler(FrameNumberChangedEvent, value); }
        }

        /// <summary>
        /// Raises the FrameNumber changed routed event.
        /// </summary>
        protected RoutedEventArgs RaiseFrameNumberChangedEvent()
        {
            // Off the UI thread, Dispatcher.Invoke runs this same method on the dispatcher thread
            // and blocks the caller until it returns, then passes back the arguments created
            // there.
            if(!Dispatcher.CheckAccess())
            {
                return (RoutedEventArgs)Dispatcher.Invoke(new RaiseEventDelegate(RaiseFrameNumberChangedEvent));

            }
            else
            {
                // On the UI thread, the event is raised directly with this element as its target.
                return RaiseFrameNumberChangedEvent(this);
            }
        }

        /// <summary>
        /// Raises the <see cref="MediaPlayerElement.FrameNumberChangedEvent"/> routed event on the specified object.
        /// </summary>
        /// <param name="target">The object on which to raise the event.</param>
        /// <returns>The event arguments that were used to raise the event.</returns>
        /// <exception cref="InvalidOperationException">The target object is not of type UIElement, ContentElement or UIElement3D.</exception>
        private static RoutedEventArgs RaiseFrameNumberChangedEvent(DependencyObject target)
        {
            // A null target raises nothing and yields null instead of arguments.
            if(target == null)
            {
                return null;
            }

            // Fresh arguments are made for each raise, and RoutedEvent must be set before raising
            // so the helper knows which event to route.
            RoutedEventArgs evt = new RoutedEventArgs();
            evt.RoutedEvent = MediaPlayerElement.FrameNumberChangedEvent;
            RoutedEventHelper.RaiseEvent(target, evt);

            return evt;
        }
        #endregion
        #region MediaPositionChangedEvent
        /// <summary>
        /// Bubbles like FrameNumberChangedEvent; it is raised after every Position notification
        /// from the player, including repeats of the same value.
        /// </summary>
        public static readonly RoutedEvent PositionChangedEvent = EventManager.RegisterRoutedEvent("PositionChanged",
                                                                                                   RoutingStrategy.Bubble,
                                                                                                   typeof(RoutedEventHandler),
                                                                                                   typeof(MediaPlayerElement));

        /// <summary>
        /// Occurs when the Position of a <see cref="MediaPlayerElement"/> changes.
        /// </summary>
        public event RoutedEventHandler PositionChanged
        {
            // Handlers are kept in the element's routed-event store.
            add { AddHandler(PositionChangedEvent, value); }
            remove { RemoveHandler(PositionChangedEvent, value); }
        }

        /// <summary>
        /// Raises the position changed routed event.
        /// </summary>
        private RoutedEventArgs raisePositionChangedEvent()
        {
            // Same marshalling as RaiseFrameNumberChangedEvent: a synchronous Invoke back into
            // this method when called off the UI thread.
            if(!Dispatcher.CheckAccess())
            {
                return (RoutedEventArgs)Dispatcher.Invoke(new RaiseEventDelegate(raisePositionChangedEvent));
            }
            else
            {
                return RaisePositionChangedEvent(this);
            }
        }

        /// <summary>
        /// Raises the <see cref="MediaPlayerElement.PositionChangedEvent"/> routed event on the specified object.
        /// </summary>
        /// <param name="target">The object on which to raise the event.</param>
        /// <returns>The event arguments that were used to raise the event.</returns>
        /// <exception cref="InvalidOperationException">The target object is not of type UIElement, ContentElement or UIElement3D.</exception>
        private static RoutedEventArgs RaisePositionChangedEvent(DependencyObject target)
        {
            // A null target returns null and raises nothing.
            if(target == null)
            {
                return null;
            }

            // Builds fresh arguments tagged with PositionChangedEvent before handing them to the
            // helper.
            RoutedEventArgs evt = new RoutedEventArgs();
            evt.RoutedEvent = MediaPlayerElement.PositionChangedEvent;
            RoutedEventHelper.RaiseEvent(target, evt);

            return evt;
        }
        #endregion
        #region SpeedRatioChangedEvent
        /// <summary>
        /// Bubbles; it is raised after every SpeedRatio notification, after the SpeedRatio property
        /// has been updated.
        /// </summary>
        public static readonly RoutedEvent SpeedRatioChangedEvent = EventManager.RegisterRoutedEvent("SpeedRatioChanged",
                                                                                                      RoutingStrategy.Bubble,
                                                                                                      typeof(RoutedEventHandler),
                                                                                                      typeof(MediaPlayerElement));

        /// <summary>
        /// Occurs when the SpeedRatio of a <see cref="MediaPlayerElement"/> changes.
        /// </summary>
        public event RoutedEventHandler SpeedRatioChanged
        {
            // Handlers are kept in the element's routed-event store.
            add { AddHandler(SpeedRatioChangedEvent, value); }
            remove { RemoveHandler(SpeedRatioChangedEvent, value); }
        }

        /// <summary>
        /// Raises the Speed ratio changed routed event.
        /// </summary>
        private RoutedEventArgs raiseSpeedRatioChangedEvent()
        {
            // Re-enters itself on the dispatcher thread through a blocking Invoke when needed.
            if(!Dispatcher.CheckAccess())
            {
                return (RoutedEventArgs)Dispatcher.Invoke(new RaiseEventDelegate(raiseSpeedRatioChangedEvent));
            }
            else
            {
                return RaiseSpeedRatioChangedEvent(this);
            }
        }

        /// <summary>
        /// Raises the <see cref="MediaPlayerElement.SpeedRatioChangedEvent"/> routed event on the specified object.
        /// </summary>
        /// <param name="target">The object on which to raise the event.</param>
        /// <returns>The event arguments that were used to raise the event.</returns>
        /// <exception cref="InvalidOperationException">The target object is not of type UIElement, ContentElement or UIElement3D.</exception>
        private static RoutedEventArgs RaiseSpeedRatioChangedEvent(DependencyObject target)
        {
            // A null target returns null and raises nothing.
            if(target == null)
            {
                return null;
            }

            // Builds fresh arguments tagged with SpeedRatioChangedEvent before handing them to the
            // helper.
            RoutedEventArgs evt = new RoutedEventArgs();
            evt.RoutedEvent = MediaPlayerElement.SpeedRatioChangedEvent;
            RoutedEventHelper.RaiseEvent(target, evt);

            return evt;
        }
        #endregion
        #endregion
        #region Methods
        /// <summary>
        /// Read from the player's file information on each access; there is no null check, so it
        /// needs an existing player.
        /// </summary>
        public long MediaTimePerFrame
        {
            get { return Player.MediaFileInformation.MediaTimePerFrame; }
        }

        /// <summary>
        /// The player's result is cast to int. In the default unchecked context only the low 32
        /// bits are kept, so 3,000,000,000 would become -1,294,967,296.
        /// </summary>
        public int GetNumberOfFrames(long startMediaTime, long stopMediaTime)
        {
            return (int)Player.GetNumberOfFrames(startMediaTime, stopMediaTime);
        }

        /// <summary>
        /// The same int cast applies to the frame number the player computes from the given media
        /// time.
        /// </summary>
        public int GetFrameNumberFromMediaTime(double mediaTime)
        {
            return (int)Player.GetFrameNumberFromMediaTime(mediaTime);
        }

        /// <summary>
        /// Writes a log entry with the requested count, then forwards the step to the player
        /// unchanged.
        /// </summary>
        public void FrameStep(int numberOfFrames)
        {
            CreateLogEntry(TaldaVo.Common.ErrorSeverity.Warning, "FrameStep", "FrameStep requested with " + numberOfFrames + " frames.");
            Player.FrameStep(numberOfFrames);
        }

        /// <summary>
        /// Passes codec, size and frame rate straight to the player, which applies them.
        /// </summary>
        public void OverrideVideoData(string codec, int width, int height, double frameRate)
        {
            Player.OverrideVideoData(codec, width, height, frameRate);
        }

        /// <summary>
        /// Merges seek requests: every call stores its position and event flag, but only the call
        /// that finds no timer pending starts one. For calls at 0, 5 and 12 ms with positions 100,
        /// 200 and 300, only the first starts the timer, and at the 20 ms tick the player seeks
        /// once, to 300, with the last call's raiseEvent.
        /// </summary>
        public void SeekToPosition(long position, bool raiseEvent)
        {
            m_nextPosition = position;
            m_raisePositionEvent = raiseEvent;
            // The image is cleared on every request, even those that only replace the pending
            // position.
            ClearImage();
            // CompareExchange returns the old value, so exactly one caller sees FALSE and moves
            // the flag to TRUE; the rest only overwrite the pending position.
            if(Interlocked.CompareExchange(ref m_positionTimerWait, TRUE, FALSE) == FALSE)
            {
                if(m_positionTimer == null)
                {
                    // A DispatcherTimer built without a dispatcher attaches to the calling
                    // thread's dispatcher, so Tick runs on the thread of the first SeekToPosition
                    // call.
                    m_positionTimer = new DispatcherTimer();
                    // The 20 ms interval is the merge window: requests arriving within it share
                    // one seek.
                    m_positionTimer.Interval = new TimeSpan(0, 0, 0, 0, 20);
                    m_positionTimer.Tick += new EventHandler(positionTimerFire);
                }
                m_positionTimer.Start();
            }
        }

        /// <summary>
        /// The pending seek target; later requests overwrite it until the timer fires.
        /// </summary>
        private long m_nextPosition;
        private bool m_raisePositionEvent;
        private DispatcherTimer m_positionTimer;
        /// <summary>
        /// Works as a boolean held in an int, because Interlocked operates on int and not on bool.
        /// </summary>
        private int m_positionTimerWait;
        /// <summary>
        /// TRUE and FALSE are the two values m_positionTimerWait takes.
        /// </summary>
        const int TRUE = 1;
        const int FALSE = 0;

        private void positionTimerFire(object sender, EventArgs e)
        {
            // Stops the timer so each batch of requests yields only one tick.
            m_positionTimer.Stop();
            // Clears the flag before seeking, so a request made after this point starts a new
            // timer instead of being dropped.
            Interlocked.Exchange(ref m_positionTimerWait, FALSE);
            // Sends only the latest stored position and flag to the player.
            Player.SeekToPosition(m_nextPosition, m_raisePositionEvent);
        }

        /// <summary>
        /// The player applies the ratio; the SpeedRatio property updates only when the player
        /// reports back through its notification.
        /// </summary>
        public void SetSpeedRatio(double speedRatio, bool raiseEvent)
        {
            Player.SetSpeedRatio(speedRatio, raiseEvent);
        }

        /// <summary>
        /// Both times are in media time and are passed to the player unchanged.
        /// </summary>
        public void SetStartAndStopTimes(long startTimeInMediaTime, long stopTimeInMediaTime)
        {
            Player.SetStartAndStopTimes(startTimeInMediaTime, stopTimeInMediaTime);
        }

        /// <summary>
        /// Runs once the player has opened media: it reads all values from the player first, then
        /// applies them to the properties on this thread.
        /// </summary>
        protected override void OnMediaPlayerOpened()
        {
            var duration = Player.Duration;
            var position = Player.Position;
            var speedRatio = Player.SpeedRatio;
            var currentPositionFormat = Player.CurrentPositionFormat;
            var hasVideo = Player.HasVideo;
            // Without video, the display control is set up for audio-only before HasVideo becomes
            // false.
            if(!hasVideo)
            {
                MediaControl.ConfigureForNoVideo();
            }
            setHasVideo(hasVideo);

            // Seeds the read-only properties so bindings show the new media's values at once,
            // without waiting for change notifications.
            setNaturalDuration(duration);
            setPosition(position);
            setSpeedRatio(speedRatio);
            setCurrentPositionFormat(currentPositionFormat);
            // Each open re-applies the Balance property to the player, so a value set before
            // opening takes effect.
            Player.Balance = Balance;

            // The base handler runs last, so the properties already hold the opened media's values
            // when it runs.
            base.OnMediaPlayerOpened();
        }

        /// <summary>
        /// Factory the base calls to create the player. Loop and PreferredPositionFormat are copied
        /// in here because their change callbacks only reach a player that already exists.
        /// </summary>
        protected override TaldaVo.ConnectLink.MediaPlayer.Players.MediaPlayerBase GetMediaPlayer()
        {
            var mediaPlayer = new DirectShowPlayer(VideoDisplayMode);
            mediaPlayer.Loop = Loop;
            mediaPlayer.PreferredPositionFormat = PreferredPositionFormat;
            return mediaPlayer;
        }

        /// <summary>
        /// Dispatches on the notification's property name, so the strings must match the player's
        /// names exactly; any other name goes to the base class.
        /// </summary>
        protected override void OnMediaPlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                case "CurrentPositionFormat":
                    mediaPlayer_CurrentPositionFormatChanged();
                    break;
                case "Duration":
                    mediaPlayer_DurationChanged();
                    break;
                case "FrameNumber":
                    mediaPlayer_FrameNumberChanged();
                    break;
                case "HasAudio":
                    mediaPlayer_HasAudioChanged();
                    break;
                case "HasVideo":
                    mediaPlayer_HasVideoChanged();
                    break;
                case "NumberOfFrames":
                    mediaPlayer_NumberOfFramesChanged();
                    break;
                case "Position":
                    mediaPlayer_PositionChanged();
                    break;
                case "SpeedRatio":
                    mediaPlayer_SpeedRatioChanged();
                    break;
                default:
                    base.OnMediaPlayerPropertyChanged(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Every handler below follows the same pattern: off the UI thread it re-runs itself
        /// through a blocking Dispatcher.Invoke, so the player's notifying thread waits until the
        /// property is written.
        /// </summary>
        private void mediaPlayer_CurrentPositionFormatChanged()
        {
            if(!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(mediaPlayer_CurrentPositionFormatChanged));
            }
            else
            {
                setCurrentPositionFormat(Player.CurrentPositionFormat);
            }
        }

        /// <summary>
        /// Re-reads Player.Duration on the UI thread instead of taking a value from the
        /// notification.
        /// </summary>
        private void mediaPlayer_DurationChanged()
        {
            if(!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(mediaPlayer_DurationChanged));
            }
            else
            {
                setNaturalDuration(Player.Duration);
            }
        }

        /// <summary>
        /// The property is set before the routed event is raised, so handlers read the new
        /// FrameNumber.
        /// </summary>
        private void mediaPlayer_FrameNumberChanged()
        {
            if(!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(mediaPlayer_FrameNumberChanged));
            }
            else
            {
                var frameNumber = Player.FrameNumber;

                setFrameNumber(frameNumber);
                RaiseFrameNumberChangedEvent();
            }
        }

        /// <summary>
        /// Copies HasAudio on the dispatcher thread; this notification is the only place it is set.
        /// </summary>
        private void mediaPlayer_HasAudioChanged()
        {
            if(!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(mediaPlayer_HasAudioChanged));
            }
            else
            {
                setHasAudio(Player.HasAudio);
            }
        }

        /// <summary>
        /// Unlike OnMediaPlayerOpened, this path does not call ConfigureForNoVideo when video
        /// disappears.
        /// </summary>
        private void mediaPlayer_HasVideoChanged()
        {
            if(!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(mediaPlayer_HasVideoChanged));
            }
            else
            {
                setHasVideo(Player.HasVideo);
            }
        }

        /// <summary>
        /// Copies NumberOfFrames on the dispatcher thread; this notification is the only place it
        /// is set.
        /// </summary>
        private void mediaPlayer_NumberOfFramesChanged()
        {
            if(!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(mediaPlayer_NumberOfFramesChanged));
            }
            else
            {
                setNumberOfFrames(Player.NumberOfFrames);
            }
        }

        /// <summary>
        /// Updates Position, then raises PositionChanged, so the event arrives after the new value
        /// is readable.
        /// </summary>
        private void mediaPlayer_PositionChanged()
        {
            if(!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(mediaPlayer_PositionChanged));
            }
            else
            {
                var position = Player.Position;
                setPosition(position);
                raisePositionChangedEvent();
            }
        }

        /// <summary>
        /// Same order for speed: SpeedRatio is set, then SpeedRatioChanged is raised.
        /// </summary>
        private void mediaPlayer_SpeedRatioChanged()
        {
            if(!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(mediaPlayer_SpeedRatioChanged));
            }
            else
            {
                var speedRatio = Player.SpeedRatio;
                setSpeedRatio(speedRatio);
                raiseSpeedRatioChangedEvent();
            }
        }

        /// <summary>
        /// The value goes straight to the player; nothing is stored on the element itself.
        /// </summary>
        private void setSource(Uri source)
        {
            Player.Source = source;
        }
        #endregion
    }
}

namespace TaldaVo.ConnectLink.MediaPlayer.Players
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Threading;
    using DirectShowLib;
    using TaldaVo.Common;
    using TaldaVo.ConnectLink.Common;

    /// <summary>
    /// This is the base for DirectShow players. Derived classes supply OpenSource, and this class
    /// owns the graph, its renderers, playback state and events. Play, Pause, Stop and Volume act
    /// only while the graph is instantiated.
    /// </summary>
    public abstract class MediaPlayerBase : DirectShowUtilBase, IDisposable
    {
        /// <summary>
        /// Provides an Id to track the media event window for this Graph instance
        /// </summary>
        protected const int GRAPH_ID = 100;

        /// <summary>
        /// volume setting to remove all sound from audio
        /// </summary>
        private const int VOLUME_SILENCE = -10000;

        /// <summary>
        /// volume setting that leaves sound level alone
        /// </summary>
        private const int VOLUME_MAX = 0;

        /// <summary>
        /// The WM_GRAPH_NOTIFY message is sent to the application to indicate that an
        /// event has occurred and must be processed. This message is the notification
        /// message used as the message identifier parameter in a call to the IMediaEventEx::SetNotifyWindow
        /// method.
        /// </summary>
        protected const int WM_GRAPH_NOTIFY = 0x0400 + 13;

        private const int TRUE = 1;

        private const int FALSE = 0;

        /// <summary>
        /// silence audio
        /// </summary>
        private const double VOLUME_OFF = 0.0;

        private readonly IVideoRenderImplementation m_renderImplementation;

        /// <summary>
        /// Permits setting the volume or muting the audio in the current file.
        /// </summary>
        private IBasicAudio m_basicAudio;

        /// <summary>
        /// The main DirectShow graph. Used to create graphs that connect any specified source.
        /// </summary>
        private IGraphBuilder m_graphBuilder;

        /// <summary>
        /// Used to instantiate a SampleGrabber if required
        /// </summary>
        private ISampleGrabber m_sampleGrabber;

        /// <summary>
        /// Provides Run, Pause, and Stop functionality for an entire filter graph
        /// </summary>
        private IMediaControl m_mediaControl;

        /// <summary>
        /// Used to detect when the media associated with the current graph has finished.
        /// </summary>
        private IMediaEventEx m_mediaEvent;

        /// <summary>
        /// Renders the media data to the screen.
        /// </summary>
        private IBaseFilter m_videoRenderer;

        /// <summary>
        /// Collection of directShowFilters currently implemented in the graph.
        /// </summary>
        private readonly List<string> m_directShowFilters;

        /// <summary>
        /// records whether the current graph is instantiated or not
        /// </summary>
        private int m_graphInstantiated;

        /// <summary>
        /// Records whether core media player has been disposed (finalized and prepared for garbage collection)
        /// This integer field should be accessed via thread-safe methods
        /// </summary>
        private int m_isDisposed;

        /// <summary>
        /// Local storage for all media file properties.
        /// </summary>
        private MediaFileInfo m_mediaFileInfo;

        /// <summary>
        /// renders media data to the screen
        /// </summary>
        private VideoRendererType m_videoRendererType;

        /// <summary>
        /// the class logger
        /// </summary>
        private readonly ClassLogger m_logger;

        /// <summary>
        /// Processes messages that enable the graph to communicate with itself
        /// </summary>
        private MessageWindow m_messageWindow;

        /// <summary>
        /// used to synchronise the closing of the DirectShow filter graph
        /// </summary>
        private AutoResetEvent m_stopEvent;

        /// <summary>
        /// used to synchronise the shared resources for the graph
        /// </summary>
        private readonly object m_resourceLock;

        /// <summary>
        /// used to synchronise access to individual media player properties
        /// </summary>
        private readonly object m_propertyLock;

        /// <summary>
        /// tracks the current operation during graph creation
        /// </summary>
        protected MediaFailureMode m_failureMode;

        protected MediaPlayerBase(MediaDisplayMode videoDisplayMode, string className)
            : base(LoggingLibrary.ConnectLink, className)
        {
            this.m_logger = new ClassLogger(LoggingLibrary.ConnectLink, "MediaPlayer");
            this.m_videoRendererType = VideoRendererType.VideoMixingRenderer7;
            this.m_mediaFileInfo = new MediaFileInfo();
            this.m_directShowFilters = new List<String>();
            this.m_propertyLock = new object();
            this.m_resourceLock = new object();

            // The render implementation is chosen once from the display mode and never replaced.
            // It may be null, and every use checks for that.
            this.m_renderImplementation = VideoRenderImplementationFactory.GetVideoRenderImplementation(videoDisplayMode);
        }

        ~MediaPlayerBase()
        {
            if (this.m_isDisposed == MediaPlayerBase.FALSE)
            {
                // Finalization only logs and marks the instance disposed. The graph is freed only
                // through Dispose(true) or Close.
                this.Dispose(false); // don't dispose managed resources if in destructor.
            }
        }

        /// <summary>
        /// Property: returns the string names of the directShowFilters connected to the current graph
        /// </summary>
        /// <value>The direct show filters.</value>
        public ReadOnlyCollection<string> DirectShowFilters
        {
            get
            {
                // The read-only wrapper is a view over the live list, not a copy, so later
                // additions and clears show through it.
                return new ReadOnlyCollection<string>(this.m_directShowFilters);
            }
        }

        /// <summary>
        /// Property: does the media source have embedded audio
        /// </summary>
        /// <value><c>true</c> if this instance has audio; otherwise, <c>false</c>.</value>
        public bool HasAudio
        {
            get
            {
                return this.m_mediaFileInfo.HasAudio;
            }
        }

        /// <summary>
        /// Property: does the media source have embedded video
        /// </summary>
        /// <value><c>true</c> if this instance has video; otherwise, <c>false</c>.</value>
        public bool HasVideo
        {
            get
            {
                return this.m_mediaFileInfo.HasVideo;
            }
        }

        /// <summary>
        /// Provides a collection of properties derived from the current media source (content media file, references streaming media source)
        /// </summary>
        public MediaFileInfo MediaFileInformation
        {
            get
            {
                return this.m_mediaFileInfo;
            }
        }

        /// <summary>
        /// Property: time interval between each video frame, in media time
        /// </summary>
        /// <value>The media time per frame.</value>
        public long MediaTimePerFrame
        {
            get
            {
                return this.m_mediaFileInfo.MediaTimePerFrame;
            }
        }

        /// <summary>
        /// Get the natural video height.
        /// </summary>
        /// <value>The natural height of the video.</value>
        public int NaturalVideoHeight
        {
            get
            {
                return this.m_mediaFileInfo.VideoHeight;
            }
        }

        /// <summary>
        /// Get the natural video width.
        /// </summary>
        /// <value>The natural width of the video.</value>
        public int NaturalVideoWidth
        {
            get
            {
                return this.m_mediaFileInfo.VideoWidth;
            }
        }

        /// <summary>
        /// Property: the type of video renderer used
        /// </summary>
        /// <value>The type of the video renderer.</value>
        public VideoRendererType VideoRendererType
        {
            get
            {
                return this.m_videoRendererType;
            }

            internal set
            {
                if (this.m_videoRendererType != value)
                {
                    this.m_videoRendererType = value;
                    this.OnPropertyChanged("VideoRendererType");
                }
            }
        }

        /// <summary>
        /// Gets or sets the sound level (0.0~1.0):0-1 (loud) 1-0.0 mute
        /// </summary>
        /// <value>The volume.</value>
        public virtual double Volume
        {
            get
            {
                this.VerifyAccess();

                // Returns 0.0 both when no graph is open and when the graph offers no IBasicAudio.
                // A silent source and a missing graph therefore read the same.
                if (MediaPlayerBase.TRUE == this.m_graphInstantiated)
                {
                    if (this.m_basicAudio == null)
                    {
                        return MediaPlayerBase.VOLUME_OFF;
                    }

                    int result;

                    var hr = this.m_basicAudio.get_Volume(out result);

                    if (hr != (int)NativeMethods.HResult.S_OK)
                    {
                        this.CreateLogEntry(ErrorSeverity.Error, "get_Volume", "m_basicAudio.get_Volume returned invalid result " + hr);
                    }

                    // get_Volume reports attenuation from -10000 (silent) up to 0 (full). Adding
                    // 10000 shifts that to 0..10000 before dividing. For example, -2500 becomes
                    // 7500, and 7500 / 10000 returns 0.75.
                    result -= MediaPlayerBase.VOLUME_SILENCE;

                    // completely quiet to completely unchanged (0 db - no attenuation left at all)
                    return (double)result / (MediaPlayerBase.VOLUME_SILENCE * -1.0);
                }
                return 0.0;
            }

            set
            {
                this.VerifyAccess();

                // Setting the volume before a graph is open, or on a graph without IBasicAudio, is
                // ignored without logging or raising PropertyChanged.
                if (MediaPlayerBase.TRUE == this.m_graphInstantiated)
                {
                    lock (this.m_propertyLock)
                    {
                        if (this.m_basicAudio == null)
                        {
                            return;
                        }

                        var volume = this.CheckVolume(value);

                        var hr = this.m_basicAudio.put_Volume(volume);

                        // even invalid inputs are clipped to the most appropriate representative value, i.e. 0 always will be returned as DS_OK                    
                        if (hr == (int)NativeMethods.HResult.S_OK)
                        {
                            this.CreateLogEntry(ErrorSeverity.Information, "set_Volume", "Volume set to " + volume);
                            this.OnPropertyChanged("Volume");
                        }
                        else
                        {
                            this.CreateLogEntry(ErrorSeverity.Error, "set_Volume", "m_basicAudio.put_Volume returned invalid result " + hr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a 0.0..1.0 level linearly onto the IBasicAudio range -10000..0. Values at or below
        /// 0 clamp to -10000, and values at or above 1 clamp to 0. For example, 0.75 gives (1 -
        /// 0.75) * -10000 = -2500, which the Volume getter turns back into 0.75.
        /// </summary>
        protected int CheckVolume(double value)
        {
            int volume;
            if (value <= MediaPlayerBase.VOLUME_OFF)
            {
                volume = MediaPlayerBase.VOLUME_SILENCE;
            }
            else if (value >= 1.0)
            {
                volume = MediaPlayerBase.VOLUME_MAX;
            }
            else
            {
                // completely unchanged (0 db - no attentuation left at all) to completely quiet
                volume = (int)((1.0 - value) * MediaPlayerBase.VOLUME_SILENCE);
            }

            return volume;
        }

        /// <summary>
        /// Only an exact 0.0 counts as off. A tiny positive level such as 0.0001 still reports the
        /// volume as on.
        /// </summary>
        protected bool CheckVolumeState(double volume)
        {
            bool volumeIsOn = true;

            if (volume == MediaPlayerBase.VOLUME_OFF)
            {
                volumeIsOn = false;
            }

            return volumeIsOn;
        }

        /// <summary>
        /// Gets the graph builder.
        /// </summary>
        /// <value>The graph builder.</value>
        internal IGraphBuilder GraphBuilder
        {
            get
            {
                return this.m_graphBuilder;
            }
        }

        /// <summary>
        /// Gets the message window.
        /// </summary>
        /// <value>The message window.</value>
        internal MessageWindow MessageWindow
        {
            get
            {
                // The window and its handle are created on first access. Every caller, including
                // AddWndProcHook and RemoveWndProcHook, gets the same window afterwards.
                if (this.m_messageWindow == null)
                {
                    this.m_messageWindow = new MessageWindow();
                }
                if (this.m_messageWindow.Handle == IntPtr.Zero)
                {
                    this.m_messageWindow.CreateHandle(new System.Windows.Forms.CreateParams());
                }
                return this.m_messageWindow;
            }
        }

        /// <summary>
        /// Set to true if the audio renderer has been added to the FilterGraph
        /// Note: A video only source will still have an audio renderer because we need to sync the video to the clock
        /// </summary>
        protected bool AudioRendererAdded { get; set; }

        /// <summary>
        /// Set to true if the video renderer has been added to the FilterGraph
        /// Note: A audio only source will no longer have a video renderer
        /// </summary>
        internal bool VideoRendererAdded { get; set; }

        /// <summary>
        /// Provides volume control access to the audio in the current media source. This member is only present if sound has been enabled within the graph
        /// </summary>
        protected IBasicAudio BasicAudio
        {
            get
            {
                return this.m_basicAudio;
            }
        }

        /// <summary>
        /// Used to log entries from the private class
        /// </summary>
        protected ClassLogger Logger
        {
            get
            {
                return this.m_logger;
            }
        }

        protected bool GraphIsInstantiated
        {
            get
            {
                if (this.m_graphInstantiated == MediaPlayerBase.TRUE)
                {
                    return true;
                }
                return false;
            }
        }

        protected object PropertyLock
        {
            get
            {
                return this.m_propertyLock;
            }
        }

        public IVideoRenderImplementation RenderImplementation
        {
            get
            {
                return this.m_renderImplementation;
            }
        }

        /// <summary>
        /// used to synchronise shared objects
        /// </summary>
        protected object ResourceLock
        {
            get
            {
                return this.m_resourceLock;
            }
        }

        /// <summary>
        /// The SampleGrabber filter supports buffering media samples.
        /// </summary>
        protected ISampleGrabber SampleGrabber
        {
            get
            {
                return this.m_sampleGrabber;
            }
        }

        /// <summary>
        /// The video renderer filter of the current graph.
        /// </summary>
        protected IBaseFilter VideoRenderer
        {
            get
            {
                return this.m_videoRenderer;
            }
        }

        /// <summary>
        /// Occurs when [image captured].
        /// </summary>
        public event EventHandler<ImageCapturedEventArgs> ImageCaptured;

        /// <summary>
        /// Raised when Close is called on a MediaPlayerBase instance.
        /// </summary>
        public event Action MediaClosed;

        /// <summary>
        /// Occurs when [media ended].
        /// </summary>
        public event Action MediaEnded;

        /// <summary>
        /// Occurs when [media failed].
        /// </summary>
        public event EventHandler<MediaFailedEventArgs> MediaFailed;

        /// <summary>
        /// Occurs when [media opened].
        /// </summary>
        public event Action MediaOpened;

        /// <summary>
        /// Media has currently been paused.
        /// </summary>
        public event Action MediaPaused;

        /// <summary>
        /// Media is currently playing.
        /// </summary>
        public event Action MediaPlaying;

        /// <summary>
        /// Media has currently been stopped.
        /// </summary>
        public event Action MediaStopped;

        /// <summary>
        /// Adds the sample grabber.
        /// </summary>
        /// <param name="sampleGrabber">The sample grabber.</param>
        public void AddSampleGrabber(ISampleGrabber sampleGrabber)
        {
            this.m_sampleGrabber = sampleGrabber;
        }

        /// <summary>
        /// Close this instance.
        /// </summary>
        public virtual void Close()
        {
            // Closing goes through SetSource(null), which frees the graph and raises MediaClosed
            // only if a graph was open.
            this.SetSource(null);
        }

        public virtual void GetImageInfo(out long frameNumber, out string sourceString)
        {
            // By default there is no frame number and no source, so derived players that support
            // capture override this.
            frameNumber = 0;
            sourceString = string.Empty;
        }

        /// <summary>
        /// Pause this instance.
        /// </summary>
        public void Pause()
        {
            this.VerifyAccess();

            // Pause needs both an open graph and IMediaControl. Otherwise the call does nothing
            // and raises no event.
            if ((MediaPlayerBase.TRUE == this.m_graphInstantiated) && (this.m_mediaControl != null))
            {
                try
                {
                    this.PauseInternal();

                    // Raise Media Paused event
                    this.OnAction(this.MediaPaused);
                }
                catch (InvalidOperationException e)
                {
                    // set source to null to close the graph
                    this.SetSource(null);

                    this.OnMediaFailed(new MediaFailedEventArgs("Pause video failed", e, MediaFailureMode.MediaPauseFailed));
                }
            }
        }

        /// <summary>
        /// Play this instance.
        /// </summary>
        public virtual void Play()
        {
            this.VerifyAccess();

            if ((MediaPlayerBase.TRUE == this.m_graphInstantiated) && (this.m_mediaControl != null))
            {
                try
                {
                    this.PlayInternal();

                    // Raise Media has Started Playing event
                    this.OnAction(this.MediaPlaying);
                }
                catch (InvalidOperationException e)
                {
                    // set source to null to close the graph
                    this.SetSource(null);

                    this.OnMediaFailed(new MediaFailedEventArgs("Play video failed", e, MediaFailureMode.MediaPlayFailed));
                }
            }
        }

        /// <summary>
        /// Stop this instance.
        /// </summary>
        public virtual void Stop()
        {
            this.VerifyAccess();

            if (MediaPlayerBase.TRUE == this.m_graphInstantiated)
            {
                // StopInternal does nothing without IMediaControl, but MediaStopped is still
                // raised whenever a graph is open.
                StopInternal();

                // Raise Media has Stopped event
                this.OnAction(this.MediaStopped);
            }
        }

        /// <summary>
        /// Executes the image captured action.
        /// </summary>
        /// <param name="imageInfo">The image info.</param>
        internal void OnImageCaptured(ImageInfo imageInfo)
        {
            var handler = this.ImageCaptured;

            this.CreateLogEntry(ErrorSeverity.Verbose, "OnImageCaptured", "Raising ImageCaptured event.");

            if (handler != null)
            {
                handler(this, new ImageCapturedEventArgs(imageInfo));
            }
        }

        /// <summary>
        /// Adds the additional filters to the currently constructed graph.
        /// </summary>
        protected virtual void AddAdditionalFilters()
        {
            //
            // if required, add any additional filters eg. VideoMixingRenderer9, sampleGrabbers etc.
            //
            if (this.m_renderImplementation != null)
            {
                this.m_renderImplementation.AddAdditionalFilters(this);
            }
        }

        /// <summary>
        /// Adds the renderers.
        /// </summary>
        /// <returns></returns>
        protected bool AddRenderers()
        {
            bool result;

            try
            {
                //
                // set up the media renderers
                //
                this.m_videoRenderer = this.CreateVideoRenderer();

                // needs to be instantiated at the start, otherwise we access violation if Close() is called before the following, verification code is fully complete
                if (this.m_videoRenderer != null)
                {
                    // A renderer that VideoRendererAdded already marks as added is not added to
                    // the graph a second time.
                    if (this.VideoRendererAdded == false)
                    {
                        // Setting the failure mode before the DirectShow calls lets
                        // CheckDsReturnValue report this stage if QueryFilterInfo or AddFilter
                        // fails.
                        this.m_failureMode = MediaFailureMode.AddVideoRendererFailed;
                        FilterInfo info;
                        var hr = this.m_videoRenderer.QueryFilterInfo(out info);

                        this.CheckDsReturnValue("addRenderers", hr);

                        hr = this.m_graphBuilder.AddFilter(this.m_videoRenderer, info.achName);

                        this.CheckDsReturnValue("addRenderers", hr);
                    }
                }
                else
                {
                    this.CreateLogEntry(ErrorSeverity.Fatal, "addRenderers", "CreateVideoRenderer returned null");
                }

                // The result depends only on whether a renderer was created. Most exceptions turn
                // it into false instead of propagating.
                result = this.m_videoRenderer != null;
            }
            catch (COMException e)
            {
                this.CreateLogEntry(e, "addRenderers", "AddRenderers encountered a COM exception");
                result = false;

                // Only the DirectDraw capability error escapes, wrapped as
                // DirectDrawVideoNotCompatibleException. Every other COM error just returns false.
                if (e.ErrorCode == (int)NativeMethods.HResult.VFW_E_DDRAW_CAPS_NOT_SUITABLE)
                {
                    var ex = new DirectDrawVideoNotCompatibleException("AddRenderers encountered a COM exception with ErrorCode=0x80040273", e); // as per DS docs E_DDRAW_CAPS_NOT_SUITABLE = 0x80040273
                    throw ex;
                }
            }
            catch (Exception e)
            {
                this.CreateLogEntry(e, "addRenderers", "AddRenderers encountered an exception");
                result = false;
            }

            return result;
        }

        protected void AddWndProcHook()
        {
            this.CreateLogEntry(ErrorSeverity.Verbose, "AddWndProcHook", "hooking up windows messages");
            // The notify window is registered before the hook is added. Without IMediaEventEx,
            // only the hook is added.
            this.setMediaEventExNotifyWindow();
            this.MessageWindow.AddHook(this.WndProcHook);
        }

        /// <summary>
        /// Converts a DirectShow TimeFormat GUID to a MediaPositionFormat.
        /// </summary>
        /// <param name="formatGuid">The TimeFormat GUID to convert.</param>
        /// <returns>The converted MediaPositionFormat value.</returns>
        protected static MediaPositionFormat ConvertTimeFormat(Guid formatGuid)
        {
            MediaPositionFormat positionFormat;
            // Unknown GUIDs map to None. The other overload maps None and unknown values back to
            // TimeFormat.None.
            if (formatGuid == TimeFormat.Byte)
            {
                positionFormat = MediaPositionFormat.Byte;
            }
            else if (formatGuid == TimeFormat.Field)
            {
                positionFormat = MediaPositionFormat.Field;
            }
            else if (formatGuid == TimeFormat.Frame)
            {
                positionFormat = MediaPositionFormat.Frame;
            }
            else if (formatGuid == TimeFormat.MediaTime)
            {
                positionFormat = MediaPositionFormat.MediaTime;
            }
            else if (formatGuid == TimeFormat.Sample)
            {
                positionFormat = MediaPositionFormat.Sample;
            }
            else
            {
                positionFormat = MediaPositionFormat.None;
            }
            return positionFormat;
        }

        /// <summary>
        /// Converts a DirectShow MediaPositionFormat to a TimeFormat Guid.
        /// </summary>
        /// <param name="positionFormat">The MediaPositionFormat to convert.</param>
        /// <returns>The converted TimeFormat Guid.</returns>
        protected static Guid ConvertTimeFormat(MediaPositionFormat positionFormat)
        {
            Guid timeFormat;
            switch (positionFormat)
            {
                case MediaPositionFormat.MediaTime:
                    timeFormat = TimeFormat.MediaTime;
                    break;

                case MediaPositionFormat.Frame:
                    timeFormat = TimeFormat.Frame;
                    break;

                case MediaPositionFormat.Byte:
                    timeFormat = TimeFormat.Byte;
                    break;

                case MediaPositionFormat.Field:
                    timeFormat = TimeFormat.Field;
                    break;

                case MediaPositionFormat.Sample:
                    timeFormat = TimeFormat.Sample;
                    break;

                default:
                    timeFormat = TimeFormat.None;
                    break;
            }
            return timeFormat;
        }

        /// <summary>
        /// Create the audio renderer (read concrete class for concrete implementations)
        /// </summary>
        /// <returns></returns>
        protected virtual IBaseFilter CreateAudioRenderer()
        {
            return null;
        }

        /// <summary>
        /// Create the video renderer
        /// </summary>
        /// <returns></returns>
        protected virtual IBaseFilter CreateVideoRenderer()
        {
            return this.m_renderImplementation != null 
                ? this.m_renderImplementation.CreateVideoRenderer(this) 
                : null;
        }

        protected virtual void FreeVideoResources()
        {
            if (this.m_renderImplementation != null)
            {
                this.m_renderImplementation.Close();
                this.m_renderImplementation.FreeResources();
            }

            if (this.m_videoRenderer != null)
            {
                Marshal.ReleaseComObject(this.m_videoRenderer);
                this.m_videoRenderer = null;
            }
        }

        /// <summary>
        /// Frees the resources.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected virtual void FreeResources()
        {
            this.CreateLogEntry(ErrorSeverity.Verbose, "FreeResources", "Closing DirectShow graph");

            // Stop runs first, while m_mediaControl is still set, because StopInternal does
            // nothing once it is null.
            this.StopInternal();

            // The frame time is reset on the current info object so listeners get a
            // MediaTimePerFrame change. Replacing the info just after this raises no notifications
            // for the other properties.
            this.setMediaTimePerFrame(0);

            this.m_directShowFilters.Clear();

            this.m_mediaFileInfo = new MediaFileInfo();

            this.m_mediaControl = null;
            this.m_mediaEvent = null;
            this.m_basicAudio = null;

            // Video resources are released before the filters are removed and the graph is
            // released.
            this.FreeVideoResources();

            // All filters are removed before the final release of the graph builder.
            if (this.m_graphBuilder != null)
            {
                // Remove filters from the graph
                FilterGraphTools.RemoveAllFilters(this.m_graphBuilder);

                // Release COM objects.
                Marshal.FinalReleaseComObject(this.m_graphBuilder);
                this.m_graphBuilder = null;
            }
        }

        /// <summary>
        /// Gets the graph builder.
        /// </summary>
        /// <returns></returns>
        protected virtual IGraphBuilder GetGraphBuilder()
        {
            // Each call creates a new FilterGraph COM object. SetSource calls this once per open.
            return new FilterGraph() as IGraphBuilder;
        }

        /// <summary>
        /// This method gets the video information from the graph.
        /// </summary>
        protected void GetVideoInfo()
        {
            IPin pin = null;
            var index = 0;
            var formatFound = false;
            string format = string.Empty;
            var videoWidth = 0;
            var videoHeight = 0;
            long averageTimePerFrame = 0;

            var mediaType = new AMMediaType();

            try
            {
                // Input pins are tried in order from index 0 until one carries a VideoInfo or
                // VideoInfo2 format, or until no pin is left.
                pin = DsFindPin.ByDirection(this.VideoRenderer, PinDirection.Input, index++);

                while ((pin != null) && (formatFound == false))
                {
                    this.m_failureMode = MediaFailureMode.UnableToGetRenderMediaType;
                    var hr = pin.ConnectionMediaType(mediaType);
                    this.CheckDsReturnValue("getVideoInfo", hr);

                    if ((mediaType.formatType == FormatType.VideoInfo) || (mediaType.formatType == FormatType.VideoInfo2))
                    {
                        this.m_mediaFileInfo.MediaMajorType = DsToString.MediaTypeToString(mediaType.majorType);

                        this.m_mediaFileInfo.MediaSubType = DsToString.MediaSubTypeToString(mediaType.subType);

                        // Samples that are not fixed in size are recorded as compressed video.
                        this.m_mediaFileInfo.VideoCompression = mediaType.fixedSizeSamples == false;

                        this.m_mediaFileInfo.TimeCompression = mediaType.temporalCompression;

                        format = DsToString.MediaFormatTypeToString(mediaType.subType);

                        // Dimensions
                        if (mediaType.formatType == FormatType.VideoInfo)
                        {
                            var header = new VideoInfoHeader();
                            Marshal.PtrToStructure(mediaType.formatPtr, header);
                            videoWidth = header.BmiHeader.Width;
                            videoHeight = header.BmiHeader.Height;
                            averageTimePerFrame = header.AvgTimePerFrame;
                            formatFound = true;
                        }
                        else
                        {
                            // Note VideoInfoHeader2 also has an AvgTimePerFrame as well...
                            var header = new VideoInfoHeader2();
                            Marshal.PtrToStructure(mediaType.formatPtr, header);
                            videoHeight = header.BmiHeader.Height;
                            // VIDEOINFOHEADER2 width comes from the picture aspect ratio applied
                            // to the height. For example, a height of 576 at 16:9 gives 576 *
                            // 1.777... = 1024.
                            videoWidth = (int)(videoHeight * ((double)header.PictAspectRatioX / (double)header.PictAspectRatioY));

                            // A 1:1 aspect ratio makes the derived width equal the height. For
                            // example, a height of 480 gives 480, so if the bitmap width differs
                            // (say 720), the bitmap width is used instead.
                            if ((videoWidth == videoHeight) && (header.BmiHeader.Width != header.BmiHeader.Height))
                            {
                                // compressed video with non-square pixels using aspec ratio and anamorphic scaling
                                videoWidth = header.BmiHeader.Width;
                            }

                            averageTimePerFrame = header.AvgTimePerFrame;
                            formatFound = true;
                        }
                    }

                    // A pin without a usable format has its media type freed and its reference
                    // released before the next pin is fetched. Only the pin still held when the
                    // loop ends is released in the finally block.
                    if (formatFound == false)
                    {
                        DsUtils.FreeAMMediaType(mediaType);

                        Marshal.ReleaseComObject(pin); // need to release for the next 'using' call

                        pin = DsFindPin.ByDirection(this.VideoRenderer, PinDirection.Input, index++);
                    }
                }

                // If no pin has a usable format, the stored size, format and frame time are left
                // unchanged.
                if (formatFound)
                {
                    this.SetVideoData(format, videoWidth, videoHeight, averageTimePerFrame);
                }
            }
            finally
            {
                if (pin != null)
                {
                    Marshal.ReleaseComObject(pin);
                }

                DsUtils.FreeAMMediaType(mediaType);
            }
        }

        /// <summary>
        /// Logs the filters in graph.
        /// </summary>
        protected void LogFiltersInGraph()
        {
            LogFiltersInGraph(this.m_graphBuilder);
        }

        /// <summary>
        /// Logs the filters in graph.
        /// </summary>
        /// <param name="graphBuilder">The graph builder.</param>
        protected void LogFiltersInGraph(IGraphBuilder graphBuilder)
        {
            this.m_logger.CreateLogEntry(ErrorSeverity.Information, "logFiltersInGraph", "Logging filters in DirectShow graph", string.Empty);

            int hr;
            IEnumFilters enumFilters;
            hr = graphBuilder.EnumFilters(out enumFilters);

            if (hr == 0)
            {
                // Filters are fetched one at a time, and each one is released at the end of its
                // iteration.
                IBaseFilter[] filter = new IBaseFilter[1];
                while (enumFilters.Next(filter.Length, filter, IntPtr.Zero) == 0)
                {
                    FilterInfo filterInfo;
                    int numPinsConnected = 0;
                    string pinsConnected = string.Empty;
                    try
                    {
                        IEnumPins enumPins;
                        hr = filter[0].EnumPins(out enumPins);
                        if (hr == 0)
                        {
                            IPin[] pin = new IPin[1];
                            while (enumPins.Next(pin.Length, pin, IntPtr.Zero) == 0)
                            {
                                IPin connectedTo;
                                if ((pin[0].ConnectedTo(out connectedTo) == 0) && (connectedTo != null))
                                {
                                    PinInfo pinInfo;
                                    if (connectedTo.QueryPinInfo(out pinInfo) == 0)
                                    {
                                        pinsConnected += string.Format("({0}) {1} ", ++numPinsConnected, pinInfo.name);
                                    }
                                    // The pin reference returned by ConnectedTo is released after
                                    // reading its name.
                                    Marshal.ReleaseComObject(connectedTo);
                                }
                            }
                            Marshal.ReleaseComObject(enumPins);
                        }
                    }
                    catch
                    {
                    }

                    string connectionString = string.Format("{0} pins connected - {1}", numPinsConnected, pinsConnected);

                    Guid clsid = Guid.Empty;
                    filter[0].GetClassID(out clsid);
                    hr = filter[0].QueryFilterInfo(out filterInfo);
                    if (hr == 0)
                    {
                        if (filterInfo.pGraph != null)
                        {
                            Marshal.ReleaseComObject(filterInfo.pGraph);
                        }
                        string filterInfoString = "FilterName: " + filterInfo.achName + " Class Guid: " + clsid + " Connections: " + connectionString;
                        if (filterInfo.achName.Contains("\\") == false) // avoid device names
                        {
                            // The list records names cut to 30 characters, so a 40-character name
                            // keeps only its first 30. Names containing a backslash are left out.
                            // Each call appends again, and only FreeResources clears the list.
                            this.m_directShowFilters.Add(filterInfo.achName.Length > 30 ? filterInfo.achName.Substring(0, 30) : filterInfo.achName);
                        }
                        this.m_logger.CreateLogEntry(ErrorSeverity.Information, "logFiltersInGraph", filterInfoString, string.Empty);
                    }
                    Marshal.ReleaseComObject(filter[0]);
                }
                Marshal.ReleaseComObject(enumFilters);
            }
        }


        /// <summary>
        /// Called when [action].
        /// </summary>
        /// <param name="action">The action.</param>
        protected void OnAction(Action action)
        {
            Action handler = action;
            if (handler != null)
            {
                // Method.Name names the handler method the delegate points at (the last one for a
                // multicast event), not the event itself.
                this.CreateLogEntry(ErrorSeverity.Verbose, "OnAction", "Raising " + action.Method.Name + " event.");
                handler();
            }
        }

        /// <summary>
        /// Raises the <see cref="E:MediaClosed"/> event.
        /// </summary>
        protected virtual void OnMediaClosed()
        {
            this.OnAction(this.MediaClosed);
        }

        /// <summary>
        /// Called when [media ended].
        /// </summary>
        protected void OnMediaEnded()
        {
            this.OnAction(this.MediaEnded);
        }

        /// <summary>
        /// Called when [media paused].
        /// </summary>
        protected void OnMediaPaused()
        {
            this.OnAction(this.MediaPaused);
        }

        /// <summary>
        /// Called when [media event].
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="lparam1">The lparam1.</param>
        /// <param name="lparam2">The lparam2.</param>
        protected virtual void OnMediaEvent(EventCode code, IntPtr lparam1, IntPtr lparam2)
        {
            if (code == EventCode.Complete)
            {
                // When playback completes, the graph is paused, not stopped, before MediaEnded is
                // raised. The graph stays instantiated and can be played again.
                this.PauseInternal();
                this.OnMediaEnded();
            }
        }

        /// <summary>
        /// Called when [media failed].
        /// </summary>
        /// <param name="e">The <see cref="TaldaVo.ConnectLink.MediaPlayer.Players.MediaFailedEventArgs"/> instance containing the event data.</param>
        protected void OnMediaFailed(MediaFailedEventArgs e)
        {
            var handler = this.MediaFailed;

            this.CreateLogEntry(ErrorSeverity.Verbose, "OnMediaFailed", e == null ? "Raising MediaFailed event(null)" : string.Format("Raising MediaFailed event({0})", e.Mode));

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Called when [media opened].
        /// </summary>
        protected void OnMediaOpened()
        {
            this.OnAction(this.MediaOpened);
        }

        /// <summary>
        /// Pauses the graph.
        /// </summary>
        protected virtual void PauseInternal()
        {
            if (this.m_mediaControl != null)
            {
                var attempts = 0;
                var hr = this.m_mediaControl.Pause();
                if (hr != (int)NativeMethods.HResult.S_OK)
                {
                    FilterState filterState;
                    this.m_mediaControl.GetState(2, out filterState);
                    // A result other than S_OK means the transition may still be pending, so the
                    // state is polled with a 2 ms timeout. After four 500 ms sleeps, roughly two
                    // seconds, the next failed check throws InvalidOperationException. Pause then
                    // catches it, closes the graph and raises MediaFailed.
                    while (filterState != FilterState.Paused)
                    {
                        if (attempts > 3)
                        {
                            throw new InvalidOperationException();
                        }

                        Thread.Sleep(500);
                        attempts++;
                        this.m_mediaControl.GetState(2, out filterState);
                    }
                }
            }
        }

        /// <summary>
        /// Plays the graph.
        /// </summary>
        protected virtual void PlayInternal()
        {
            if (this.m_mediaControl != null)
            {
                var attempts = 0;

                this.CreateLogEntry(ErrorSeverity.Verbose, "PlayInternal", "attempting to play graph");

                // The failure mode is set before Run so that CheckDsReturnValue and any
                // MediaFailed report tie a failed HRESULT to this step.
                this.m_failureMode = MediaFailureMode.MediaPlayFailed;

                var hr = this.m_mediaControl.Run();

                this.CheckDsReturnValue("PlayInternal", hr);

                if (hr != (int)NativeMethods.HResult.S_OK)
                {
                    FilterState filterState;
                    this.m_mediaControl.GetState(2, out filterState);
                    // This follows the same polling as PauseInternal: four 500 ms waits for
                    // Running, then InvalidOperationException, which Play turns into closing the
                    // graph and raising MediaFailed.
                    while (filterState != FilterState.Running)
                    {
                        if (attempts > 3)
                        {
                            throw new InvalidOperationException();
                        }

                        Thread.Sleep(500);
                        attempts++;
                        this.m_mediaControl.GetState(2, out filterState);
                    }
                }
            }
        }

        /// <summary>
        /// Prepares for playback.
        /// </summary>
        protected virtual void PrepareForPlayback()
        {
            //
            // Add the implementation specific renderers to the graph.
            // Do this AFTER the connect as we need a connected source to determine the correct renderers to add
            //
            if (this.m_renderImplementation != null)
            {
                this.m_renderImplementation.PrepareForPlayback();
            }
        }

        protected void RemoveWndProcHook()
        {
            // Graph notifications are switched off before the hook is removed.
            this.unsetMediaEventExNotifyWindow();
            this.CreateLogEntry(ErrorSeverity.Verbose, "RemoveWndProcHook", "unhooking windows messages");
            this.MessageWindow.RemoveHook(this.WndProcHook);
        }

        /// <summary>
        /// Sets the source.
        /// </summary>
        /// <param name="source">The source.</param>
        protected void SetSource(object source)
        {
            // Only the caller that flips the flag from TRUE to FALSE frees the graph and raises
            // MediaClosed, so two overlapping closes cannot both release the same COM objects.
            // When no graph is open, nothing is freed and MediaClosed is not raised.
            if (Interlocked.CompareExchange(ref this.m_graphInstantiated, MediaPlayerBase.FALSE, MediaPlayerBase.TRUE) == MediaPlayerBase.TRUE)
            {
                this.FreeResources();
                this.OnAction(this.MediaClosed);
            }

            if (source != null)
            {
                try
                {
                    this.m_graphBuilder = this.GetGraphBuilder();

                    // OpenSource is expected to build the graph on m_graphBuilder, including
                    // SetupFilterGraph and the renderers, before PrepareForPlayback runs.
                    this.OpenSource(source);

                    // sort out any other filters etc.
                    this.PrepareForPlayback();

                    // Audio-only sources have no renderer at this point, because setHasVideo(null)
                    // released it, so their video size and timing are not read.
                    if (this.m_videoRenderer != null)
                    {
                        this.GetVideoInfo();
                    }

                    if (this.m_graphBuilder != null)
                    {
                        // The flag becomes TRUE only after OpenSource, PrepareForPlayback and
                        // GetVideoInfo have all returned. Play, Pause, Stop and Volume stay inert
                        // until then, and MediaOpened handlers already see an instantiated graph.
                        Interlocked.Exchange(ref this.m_graphInstantiated, MediaPlayerBase.TRUE);
                        this.OnMediaOpened();
                    }
                }
                catch (Exception)
                {
                    // Any failure while opening leaves the flag FALSE and passes the exception on
                    // to the caller. MediaOpened is not raised.
                    Interlocked.Exchange(ref this.m_graphInstantiated, MediaPlayerBase.FALSE);
                    this.FreeResources();
                    throw;
                }
            }
            else
            {
                // A null source only closes. This is the path Close and Dispose use.
                Interlocked.Exchange(ref this.m_graphInstantiated, MediaPlayerBase.FALSE);
            }
        }

        protected abstract void OpenSource(object source);

        protected void SetupFilterGraph()
        {
            // Query for the various MediaPlayerBase interfaces. QueryInterface will return null (in DotNet) if the interface is unsupported (other errors still throw exceptions).
            this.m_basicAudio = this.m_graphBuilder as IBasicAudio;
            // The `as` casts give null for interfaces the graph does not expose, and HasAudio and
            // HasVideo follow from that. This must run after m_graphBuilder has been created.
            this.setHasAudio(this.m_basicAudio != null);

            // A graph without IBasicVideo zeroes the stored size and releases the video renderer
            // and render implementation resources at this point.
            this.setHasVideo(this.m_graphBuilder as IBasicVideo);

            this.m_mediaControl = this.m_graphBuilder as IMediaControl;
            // Unlike the other interfaces, this is a hard cast. A graph without IMediaEventEx
            // throws InvalidCastException here.
            this.m_mediaEvent = (IMediaEventEx)this.m_graphBuilder;
        }

        protected virtual void SetVideoData(string format, int width, int height, long averageTimePerFrame)
        {
            this.m_mediaFileInfo.VideoFormat = format;
            this.SetVideoDimensions(width, height);
            this.setMediaTimePerFrame(averageTimePerFrame);
        }

        protected void SetVideoDimensions(int width, int height)
        {
            if (width != this.m_mediaFileInfo.VideoWidth)
            {
                this.m_mediaFileInfo.VideoWidth = width;
                this.OnPropertyChanged("NaturalVideoWidth");
            }

            if (height != this.m_mediaFileInfo.VideoHeight)
            {
                this.m_mediaFileInfo.VideoHeight = height;
                this.OnPropertyChanged("NaturalVideoHeight");
            }
        }

        protected void StopInternal()
        {
            if (this.m_mediaControl != null)
            {
                // Stop runs on a separate thread, and the caller waits at most 3000 ms for it to
                // signal. A graph that never reaches Stopped cannot block the caller beyond that
                // wait.
                this.m_stopEvent = new AutoResetEvent(false);

                var stopThread = new Thread(this.stopOnThread);

                try
                {
                    stopThread.Start();
                    this.m_stopEvent.WaitOne(3000);

                    if (stopThread.IsAlive)
                    {
                        // If the wait timed out with the worker still running, the worker is
                        // aborted so it does not keep polling a graph that FreeResources is about
                        // to release.
                        stopThread.Abort();
                    }
                }
                finally
                {
                    // A new event is created on every call and closed here, so each stop has its
                    // own signal.
                    this.m_stopEvent.Close();
                    this.m_stopEvent = null;
                }
            }
        }

        protected virtual IntPtr WndProcHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only the message and lParam pair registered in setMediaEventExNotifyWindow is
            // handled. Any other message passes through unhandled with a zero result.
            if ((msg == WM_GRAPH_NOTIFY) && (lParam == (IntPtr)GRAPH_ID))
            {
                IntPtr p1, p2;
                EventCode ec;
                // A timeout of 0 drains every event already queued without blocking the window
                // procedure. One notify message can therefore stand for several events.
                while (this.m_mediaEvent.GetEvent(out ec, out p1, out p2, 0) == 0)
                {
                    // Event parameters are freed before dispatch, so OnMediaEvent gets the raw
                    // IntPtr values after their parameters have been released.
                    this.m_mediaEvent.FreeEventParams(ec, p1, p2);

                    // The values are copied into fresh locals so that each queued closure keeps
                    // its own event. It does not see the loop variables overwritten by the next
                    // GetEvent.
                    EventCode eventCode = ec;
                    IntPtr param1 = p1;
                    IntPtr param2 = p2;
                    // OnMediaEvent runs later and asynchronously on the Dispatcher thread, after
                    // this hook has returned.
                    this.Dispatcher.BeginInvoke(new Action(() => this.OnMediaEvent(eventCode, param1, param2)));
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Sets if the media source has audio
        /// </summary>
        /// <param name="hasAudio">if set to <c>true</c> [has audio].</param>
        private void setHasAudio(bool hasAudio)
        {
            if (this.m_mediaFileInfo.HasAudio == hasAudio)
            {
                return;
            }

            this.m_mediaFileInfo.HasAudio = hasAudio;
            this.OnPropertyChanged("HasAudio");
        }

        /// <summary>
        /// Sets if the media source has video
        /// </summary>
        /// <param name="hasVideo">if set to <c>true</c> [has video].</param>
        private void setHasVideo(bool hasVideo)
        {
            if (this.m_mediaFileInfo.HasVideo == hasVideo)
            {
                return;
            }

            this.m_mediaFileInfo.HasVideo = hasVideo;
            this.OnPropertyChanged("HasVideo");
        }

        private void setHasVideo(IBasicVideo basicVideo)
        {
            var video = true;

            if (basicVideo == null)
            {
                this.m_mediaFileInfo.VideoHeight = 0;
                this.m_mediaFileInfo.VideoWidth = 0;
                video = false;

                this.FreeVideoResources();
            }

            this.setHasVideo(video);
        }

        private void setMediaEventExNotifyWindow()
        {
            if (this.m_mediaEvent == null)
            {
                return;
            }

            // The window handle, message id and GRAPH_ID passed here are the values WndProcHook
            // checks for.
            this.m_mediaEvent.SetNotifyWindow(this.MessageWindow.Handle, WM_GRAPH_NOTIFY, (IntPtr)GRAPH_ID);
        }

        private void setMediaTimePerFrame(long mediaTimePerFrame)
        {
            if (this.MediaFileInformation.MediaTimePerFrame == mediaTimePerFrame)
            {
                return;
            }

            this.MediaFileInformation.MediaTimePerFrame = mediaTimePerFrame;
            this.OnPropertyChanged("MediaTimePerFrame");
        }

        private void stopOnThread()
        {
            this.m_mediaControl.Stop();
            FilterState filterState;
            this.m_mediaControl.GetState(2, out filterState);

            // This polls with a 2 ms timeout and no sleep until the graph reports Stopped. The
            // event is set only after that, so a graph stuck mid-transition is left to the
            // caller's timeout.
            while (filterState != FilterState.Stopped)
            {
                this.m_mediaControl.GetState(2, out filterState);
            }

            this.m_stopEvent.Set();
        }

        private void unsetMediaEventExNotifyWindow()
        {
            if (this.m_mediaEvent == null)
            {
                return;
            }

            this.CreateLogEntry(ErrorSeverity.Verbose, "unsetMediaEventExNotifyWindow", "disconnecting media event notify window");

            this.m_mediaEvent.SetNotifyWindow(IntPtr.Zero, WM_GRAPH_NOTIFY, (IntPtr)GRAPH_ID);
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this); // marks this object not to be finalized (as it has already been disposed)
        }

        /// <summary>
        /// Disposes the specified dispose managed objects.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [dispose].</param>
        protected virtual void Dispose(bool disposing)
        {
            // use interlocked to ensure no other thread is disposing this instance simultaneously
            if (Interlocked.CompareExchange(ref this.m_isDisposed, MediaPlayerBase.TRUE, MediaPlayerBase.FALSE) == MediaPlayerBase.FALSE)
            {
                // The compare-exchange lets only the first call run this block. Later or
                // concurrent calls only log.
                this.CreateLogEntry(ErrorSeverity.Confirmation, "Dispose", "not disposed ... disposing now");

                if (disposing)
                {
                    // open/close are our core exposed DS methods - we will resource manage _within_ these places
                    this.SetSource(null);
                }

                this.CreateLogEntry(ErrorSeverity.Confirmation, "Dispose", "dispose complete");
            }
            else
            {
                this.CreateLogEntry(ErrorSeverity.Confirmation, "Dispose", "already disposed or disposing");
            }
        }

        #endregion
    }
}

namespace TaldaVo.ConnectLink.MediaPlayer.Players
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Diagnostics;
  using System.Linq;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Threading;
  using System.Windows;
  using System.Windows.Media;

  using DirectShowLib;
  using DirectShowLib.GDCL;

  using TaldaVo.Common;
  using TaldaVo.ConnectLink.Common;
  using TaldaVo.ConnectLink.Common.Data;
  using TaldaVo.ConnectLink.Common.Database;
  using TaldaVo.ConnectLink.Common.Hardware;
  using static TaldaVo.ConnectLink.Common.Utilities;
  using TaldaVo.DirectShowFilters;

  /// <summary>
  /// DirectShow capture player with user and autolog recording
  /// </summary>
  public class DirectShowCapture : MediaPlayerBase, IFrameDeliverCallback, IDatabaseSerializable
  {
    #region Fields

    /// <summary>
    /// One recording graph per recording kind. Each is created in its set…RecordFilePath method and
    /// released in its free…CaptureResources method, and is null whenever no file has been set up.
    /// </summary>
    private IGraphBuilder _userCaptureGraph, _autologCaptureGraph;
    /// <summary>
    /// Source filters that the bridge inserts into each recording graph. Their output 0 carries
    /// video and output 1 carries audio toward the encoders and the muxer.
    /// </summary>
    private IBaseFilter _userBridgeOutputFilter, _autologBridgeOutputFilter;
    /// <summary>
    /// Encoder filters live inside the recording graphs, so they are released with them and rebuilt
    /// for every new file path.
    /// </summary>
    private IBaseFilter _userVideoEncoder, _autologVideoEncoder;
    private IBaseFilter _userAudioEncoder, _autologAudioEncoder;
    /// <summary>
    /// AVI multiplexers: input 0 takes encoded video and input 1 takes audio; output 0 feeds the
    /// file writer.
    /// </summary>
    private IBaseFilter _userCaptureMuxer, _autologCaptureMuxer;
    /// <summary>
    /// File writer filters; the target path is set on each one through IFileSinkFilter2 when its
    /// graph is built.
    /// </summary>
    private IBaseFilter _userCaptureFileSink, _autologCaptureFileSink;
    /// <summary>
    /// Bridge controllers created in OpenSource. BridgeGraphs(sink, source) starts samples flowing
    /// from the preview graph into a recording graph, and BridgeGraphs(null, null) cuts that flow
    /// again.
    /// </summary>
    private IGMFBridgeController _userBridge, _autologBridge;
    /// <summary>
    /// Sink filters that the bridges insert into the preview graph. Input 0 receives dropper video
    /// and input 1 receives dropper audio when an audio source exists.
    /// </summary>
    private IBaseFilter _userBridgeInputFilter, _autologBridgeInputFilter;
    /// <summary>
    /// Exist only while a stop…CaptureGraph call is running; the helper thread sets one once its
    /// graph reports Stopped, which releases the waiting caller.
    /// </summary>
    private AutoResetEvent _userCaptureStopEvent, _autologCaptureStopEvent;

    /// <summary>
    /// Guarded by recordLock. Start methods throw when their flag is already set, Stop methods do
    /// nothing when it is clear, and SetVideoFormat refuses to act while either one is set.
    /// </summary>
    private bool _recordingUserVideo, _recordingAutologVideo;

    /// <summary>
    /// Full path of current video file being recorded
    /// </summary>
    private string _currentUserFilePath, _currentAutologFilePath;

    /// <summary>
    /// Set when a user recording starts successfully and left untouched when it stops.
    /// </summary>
    private DateTime _userRecordStartTime;

    /// <summary>
    /// Flipped by every PauseVideoRecord call and applied to whichever recordings are active at
    /// that moment.
    /// </summary>
    private bool _isRecordingPaused = false;

    /// <summary>
    /// Last frame numbers reported by the dropper filter through the IFrameDeliverCallback methods
    /// at the end of the class.
    /// </summary>
    private int _userFramesRendered, _autologFramesRendered;
    /// <summary>
    /// Read back from the dropper filter in OpenSource after the rates are configured; left
    /// unchanged when SystemData.CaptureSettings is null.
    /// </summary>
    private float _userFrameRate, _autologFrameRate;

    /// <summary>
    /// Capture filter pin 
    /// </summary>
    private IPin _capturePin;

    /// <summary>
    /// Interface used to adjust camera settings
    /// </summary>
    private IAMVideoProcAmp _videoProcessingAmp;

    /// <summary>
    /// Video capture device captured by enumerator
    /// </summary>
    private IBaseFilter _captureDevice, _audioCaptureDevice;

    /// <summary>
    /// Video Capture Device captured by VideoCaptureDeviceEnumerator
    /// </summary>
    private VideoCaptureDevice _videoCaptureDevice = null;

    /// <summary>
    /// Audio capture device captured by AudioInoutDeviceManager
    /// </summary>
    private AudioInputDevice _audioInputDevice = null;

    /// <summary>
    /// Central filter of the preview graph. It takes video on input 0 and audio on input 1. It fans
    /// them out to output 0 for preview, outputs 1 and 2 for user and autolog video, and outputs 3
    /// and 4 for user and autolog audio. It also carries text overlays and rotation.
    /// </summary>
    private MultiFrameDropperFilterClass _frameDropperFilter;


    /// <summary>
    /// Dictionary for camera adjustment types
    /// </summary>
    private Dictionary<CameraAdjustmentType, CameraAdjustmentSetting> _cameraAdjustments;

    /// <summary>
    /// Flag indicating if the capture device supports camera adjustments
    /// </summary>
    private bool _supportsCameraAdjustments;


    /// <summary>
    /// Set in OpenSource by comparing device names exactly. When set, they select crossbar routing,
    /// the persisted-format handling and taking audio from the video capture filter's own output
    /// pin.
    /// </summary>
    private bool usingSquidVideo = false;
    private bool usingSquidAudio = false;

    /// <summary>
    ///locking thread
    /// </summary>
    private readonly object recordLock;

    /// <summary>
    /// Cached so the getters return the last value set even when the audio filter has no mixer
    /// interface to push it to.
    /// </summary>
    private bool _mute;
    private double _volume;


    private const int USER_VIDEO_STREAM = 0;
    private const int USER_AUDIO_STREAM = 1;
    private const int AUTOLOG_VIDEO_STREAM = 0;
    private const int AUTOLOG_AUDIO_STREAM = 1;

    /// <summary>
    /// Kept so the window hook can drain events from the graph that posted the message; each one is
    /// set by its Start method and cleared by its Stop method.
    /// </summary>
    private IMediaEventEx _userCaptureGraphEvent;
    private IMediaEventEx _autologCaptureGraphEvent;


    #endregion Fields

    #region Constructors

    /// <summary>
    /// Both constructors hand this instance to the settings store as an IDatabaseSerializable.
    /// SetPropertyValue, which is its only entry point into this class, restores just the saved
    /// format string.
    /// </summary>
    public DirectShowCapture()
      : base(MediaDisplayMode.Full, "DirectShowCapture")
    {
      // recordLock is readonly and must be set here, before any start, stop or pause call can lock
      // on it.
      recordLock = new object();
      SqliteDatabaseConnection.Instance.SetApplicationSettings(this);
    }

    public DirectShowCapture(MediaDisplayMode displayMode)
      : base(displayMode, "DirectShowCapture")
    {
      recordLock = new object();
      SqliteDatabaseConnection.Instance.SetApplicationSettings(this);
    }

    #endregion Constructors

    #region Events
    public event EventHandler<EventArgs> ChangingVideoFormat;
    public event EventHandler<EventArgs> VideoFormatChangeComplete;

    #endregion

    #region Properties

    /// <summary>
    /// Changing the audio device rebuilds the whole preview graph, because OpenSource reads both
    /// device fields. Play is called again only if the graph came up.
    /// </summary>
    public AudioInputDevice AudioInputDevice
    {
      get
      {
        VerifyAccess();
        return _audioInputDevice;
      }

      set
      {
        VerifyAccess();
        _audioInputDevice = value;
        if (value != null)
        {
          CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "set_AudioInputDevice", "Source device path set to " + _audioInputDevice.DevicePath);
          // The video device is passed here, not the audio one; the new audio device is picked up
          // from _audioInputDevice inside OpenSource.
          SetSource(_videoCaptureDevice);
          if (GraphIsInstantiated)
          {
            Play();
          }
        }
        else
        {
          CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "set_AudioInputDevice", "Source device path set to null");
          // Clearing the audio device tears the graph down completely, even though a video device
          // may still be set.
          SetSource(null);
        }

        OnPropertyChanged("AudioInputDevice");
      }
    }
    /// <summary>
    /// Last autolog frame number reported by the dropper filter; 0 until the first callback
    /// arrives.
    /// </summary>
    public int AutologFrameNumber
    {
      get { return _autologFramesRendered; }
    }

    /// <summary>
    /// Autolog rate as read back from the dropper filter during OpenSource.
    /// </summary>
    public float AutologRecordFrameRate
    {
      get { return _autologFrameRate; }
    }

    /// <summary>
    /// Getter returns 0 when the device lacks the control or no VideoProcAmp interface was
    /// obtained; the flags read from the device are discarded. Setter values are clamped by
    /// adjustCamera.
    /// </summary>
    public int Brightness
    {
      get
      {
        // _cameraAdjustments is created by createCameraAdjustments at the start of OpenSource;
        // before any source has been opened it is null.
        CameraAdjustmentSetting brightness = _cameraAdjustments[CameraAdjustmentType.Brightness];

        if (brightness.IsSupported && _videoProcessingAmp != null)
        {
          int lValue;
          VideoProcAmpFlags lFlags;

          _videoProcessingAmp.Get(VideoProcAmpProperty.Brightness, out lValue, out lFlags);
          return lValue;
        }

        return 0;
      }

      set
      {
        CameraAdjustmentSetting brightness = _cameraAdjustments[CameraAdjustmentType.Brightness];

        if (brightness.IsSupported)
        {
          this.adjustCamera(brightness, value);
        }
      }
    }

    /// <summary>
    /// Same pattern as Brightness, using the Contrast entry and property.
    /// </summary>
    public int Contrast
    {
      get
      {
        CameraAdjustmentSetting contrast = _cameraAdjustments[CameraAdjustmentType.Contrast];

        if (contrast.IsSupported && _videoProcessingAmp != null)
        {
          int lValue;
          VideoProcAmpFlags lFlags;

          _videoProcessingAmp.Get(VideoProcAmpProperty.Contrast, out lValue, out lFlags);

          return lValue;
        }

        return 0;
      }

      set
      {
        CameraAdjustmentSetting contrast = _cameraAdjustments[CameraAdjustmentType.Contrast];
        if (contrast.IsSupported)
        {
          this.adjustCamera(contrast, value);
        }
      }
    }

    /// <summary>
    /// Same pattern as Brightness, using the Hue entry and property.
    /// </summary>
    public int Hue
    {
      get
      {
        CameraAdjustmentSetting hue = _cameraAdjustments[CameraAdjustmentType.Hue];

        if (hue.IsSupported && _videoProcessingAmp != null)
        {
          int lValue;
          VideoProcAmpFlags lFlags;

          _videoProcessingAmp.Get(VideoProcAmpProperty.Hue, out lValue, out lFlags);

          return lValue;
        }

        return 0;
      }

      set
      {
        CameraAdjustmentSetting hue = _cameraAdjustments[CameraAdjustmentType.Hue];

        if (hue.IsSupported)
        {
          this.adjustCamera(hue, value);
        }
      }
    }

    /// <summary>
    /// Same pattern as Brightness, using the Saturation entry and property.
    /// </summary>
    public int Saturation
    {
      get
      {
        CameraAdjustmentSetting saturation = _cameraAdjustments[CameraAdjustmentType.Saturation];

        if (saturation.IsSupported && _videoProcessingAmp != null)
        {
          int lValue;
          VideoProcAmpFlags lFlags;

          _videoProcessingAmp.Get(VideoProcAmpProperty.Saturation, out lValue, out lFlags);

          return lValue;
        }

        return 0;
      }

      set
      {
        CameraAdjustmentSetting saturation = _cameraAdjustments[CameraAdjustmentType.Saturation];

        if (saturation.IsSupported)
        {
          this.adjustCamera(saturation, value);
        }
      }
    }

    /// <summary>
    /// Same pattern as Brightness, using the Sharpness entry and property.
    /// </summary>
    public int Sharpness
    {
      get
      {
        CameraAdjustmentSetting sharpness = _cameraAdjustments[CameraAdjustmentType.Sharpness];

        if (sharpness.IsSupported && _videoProcessingAmp != null)
        {
          int lValue;
          VideoProcAmpFlags lFlags;

          _videoProcessingAmp.Get(VideoProcAmpProperty.Sharpness, out lValue, out lFlags);

          return lValue;
        }

        return 0;
      }

      set
      {
        CameraAdjustmentSetting sharpness = _cameraAdjustments[CameraAdjustmentType.Sharpness];

        if (sharpness.IsSupported)
        {
          this.adjustCamera(sharpness, value);
        }
      }
    }

    /// <summary>
    /// Gets whether the capture device supports camera adjustments
    /// </summary>
    public bool SupportsCameraAdjustments
    {
      get
      {
        VerifyAccess();
        return _supportsCameraAdjustments;
      }
      // setupCameraAdjustmentCapabilities overwrites this value on every OpenSource, so a value
      // set from outside lasts only until the next graph build.
      set
      {
        VerifyAccess();
        _supportsCameraAdjustments = value;

      }

    }

    /// <summary> Video format collection </summary>
    private ObservableCollection<VideoFormat> mVideoFormats = new ObservableCollection<VideoFormat>();

    /// <summary>
    /// Video formats supported by the capture device
    /// </summary>
    public ObservableCollection<VideoFormat> VideoFormats
    {
      // The same collection instance is kept for the object's lifetime; createVideoFormats clears
      // and refills it so bound views see the changes.
      get
      {
        return mVideoFormats;
      }
    }

    /// <summary>
    /// WPF dependency property whose change callback persists the selected format's display string.
    /// </summary>
    public static readonly DependencyProperty CurrentVideoFormatProperty = DependencyProperty.Register
      (
          "CurrentVideoFormat",
          typeof(VideoFormat),
          typeof(DirectShowCapture),
          new FrameworkPropertyMetadata(null, currentVideoFormatChanged)
      );

    /// <summary>
    /// Persisted under the key "mLT1000VideoFormat" through GetPropertyValues and SetPropertyValue;
    /// an empty string means no saved choice.
    /// </summary>
    private string mLT1000VideoFormat = string.Empty;

    /// <summary>
    /// Runs on every value change, including the assignments made by createVideoFormats and
    /// setVideoFormat. It saves only when usingSquidVideo is set and the new value is non-null, so
    /// clearing the property never overwrites the stored string.
    /// </summary>
    private static void currentVideoFormatChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
      DirectShowCapture dsCapture = sender as DirectShowCapture;
      if (dsCapture == null)
      {
        return;
      }

      if (dsCapture.usingSquidVideo && dsCapture.CurrentVideoFormat != null)
      {
        dsCapture.mLT1000VideoFormat = dsCapture.CurrentVideoFormat.DisplayString;
        SqliteDatabaseConnection.Instance.SaveApplcationSettings(dsCapture);
      }
    }
    /// <summary>
    /// Active video format
    /// </summary>
    public VideoFormat CurrentVideoFormat
    {
      get { return (VideoFormat)GetValue(CurrentVideoFormatProperty); }
      set { SetValue(CurrentVideoFormatProperty, value); }
    }

    /// <summary>
    /// Gets name of file currently recording to, if recording.  Null if not recording.
    /// </summary>
    public string CurrentAutologRecordFilePath
    {
      get
      {
        return _currentAutologFilePath;
      }
    }

    /// <summary>
    /// Gets name of file currently recording to, if recording.  Null if not recording.
    /// </summary>
    public string CurrentUserRecordFilePath
    {
      get
      {
        return _currentUserFilePath;
      }
    }

    /// <summary>
    /// Gets the date and time that user video record began.  DateTime.MinValue if not recording.
    /// </summary>
    public DateTime UserVideoRecordStartTime
    {
      get
      {
        return _userRecordStartTime;
      }
    }

    /// <summary>
    /// Mute disables the audio filter's input through IAMAudioInputMixer.put_Enable(!value). It has
    /// an effect only when a separate audio capture filter exists and exposes that interface, and
    /// it is pushed only when the setter runs.
    /// </summary>
    public bool Mute
    {
      get
      {
        return _mute;
      }

      set
      {
        _mute = value;

        if (_audioCaptureDevice != null)
        {
          IAMAudioInputMixer amix = _audioCaptureDevice as IAMAudioInputMixer;

          if (amix != null)
          {
            amix.put_Enable(!value);
          }
        }
      }
    }

    public int UserFrameNumber
    {
      get { return _userFramesRendered; }
    }

    public float UserRecordFrameRate
    {
      get { return _userFrameRate; }
    }

    /// <summary>
    /// Gets or sets the source.
    /// </summary>
    /// <value>The source.</value>
    public VideoCaptureDevice VideoCaptureDevice
    {
      // Setting a device rebuilds the preview through SetSource and restarts play if the graph
      // came up; null tears the graph down. Either way a change notification is raised.
      get
      {
        VerifyAccess();
        return _videoCaptureDevice;
      }

      set
      {
        VerifyAccess();
        _videoCaptureDevice = value;
        if (value != null)
        {
          CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "set_VideoCaptureDevice", "Source device path set to " + _videoCaptureDevice.DevicePath);
          SetSource(value);
          if (GraphIsInstantiated)
          {
            Play();
          }
        }
        else
        {
          CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "set_VideoCaptureDevice", "Source device path set to null");
          SetSource(null);
        }

        OnPropertyChanged("VideoCaptureDevice");
      }
    }

    /// <summary>
    /// The value is stored and passed unchanged as the mixer level of the separate audio capture
    /// filter, when that filter exposes IAMAudioInputMixer.
    /// </summary>
    public override double Volume
    {
      get
      {
        return _volume;
      }

      set
      {
        _volume = value;

        if (_audioCaptureDevice != null)
        {
          IAMAudioInputMixer amix = _audioCaptureDevice as IAMAudioInputMixer;

          if (amix != null)
          {
            amix.put_MixLevel(_volume);
          }
        }
      }
    }
    #endregion Properties

    #region Methods
    /// <summary>
    /// Silently ignored while either recording is active, because rebuilding the graph would
    /// release the bridges the recordings depend on. The finally block raises
    /// VideoFormatChangeComplete even when Stop, the rebuild or Play throws.
    /// </summary>
    public void SetVideoFormat(VideoFormat format)
    {
      if (!_recordingUserVideo && !_recordingAutologVideo)
      {
        try
        {
          this.onChangingVideoFormat();

          this.Stop();

          // setVideoFormat stores the format and rebuilds the graph; the new graph must be stopped
          // first and played again afterward.
          this.setVideoFormat(format);
          this.Play();
        }
        finally
        {
          this.onVideoFormatChangeComplete();
        }
      }
    }


    /// <summary>
    /// Gets and returns a specific camera adjustment setting
    /// </summary>
    /// <param name="settingType">Type of setting requested</param>
    public CameraAdjustmentSetting GetCameraAdjustment(CameraAdjustmentType settingType)
    {
      // All five adjustment types are added by createCameraAdjustments, so any of them is found
      // once a source has been opened. The returned object is replaced on the next OpenSource.
      return _cameraAdjustments[settingType];
    }

    /// <summary>
    /// Live capture has no frame position, so the frame number is always 0. The source string is
    /// the device path, or empty without a device.
    /// </summary>
    public override void GetImageInfo(out long frameNumber, out string sourceString)
    {
      frameNumber = 0;

      if (this._videoCaptureDevice != null)
      {
        sourceString = this._videoCaptureDevice.DevicePath;
      }
      else
      {
        sourceString = string.Empty;
      }
    }
    /// <summary>
    /// Returns 0 when no dropper filter exists. UpdateText, RemoveText and SetTextOutline treat id
    /// 0 as "no text" and ignore it. The rectangle's double coordinates are truncated to whole
    /// pixels.
    /// </summary>
    public uint InsertText(Rect rect, string text, FontFamily font, int fontHeight, bool isBold, bool isAntiAliased, uint formatFlags, Color foreground, Color background)
    {
      if (_frameDropperFilter == null)
      {
        return 0;
      }

      tagRECT rect1 = new tagRECT()
      {
        left = (int)rect.Left,
        top = (int)rect.Top,
        bottom = (int)rect.Bottom,
        right = (int)rect.Right
      };

      // The native font handle comes from a shared cache keyed on the font parameters.
      IntPtr hfont = NativeFontCache.GetHFont(font, fontHeight, isBold, isAntiAliased);

      // Colors are packed as ARGB in one 32-bit value. For example, A=255, R=16, G=32, B=48 gives
      // 0xFF102030; the int shift of A into the top byte becomes that unsigned value through the
      // cast.
      uint fore = (uint)((foreground.A << 24) | (foreground.R << 16) | (foreground.G << 8) | (foreground.B));
      uint back = (uint)((background.A << 24) | (background.R << 16) | (background.G << 8) | (background.B));

      uint textId;

      _frameDropperFilter.InsertText(text, out textId, fore, back, hfont, ref rect1, formatFlags);
      return textId;
    }

    /// <summary>
    /// Id 0 is the value InsertText returns when no filter existed, so it is skipped here.
    /// </summary>
    public void RemoveText(uint textId)
    {
      if (_frameDropperFilter == null || textId == 0)
      {
        return;
      }

      _frameDropperFilter.RemoveText(textId);
    }

    /// <summary>
    /// Resets camera adjustments to default
    /// </summary>
    public void ResetCameraAdjustmentsToDefault()
    {
      // Only supported settings are reset. Each is restored to the Default that
      // configureCameraAdjustment read from the device's GetRange.
      foreach (KeyValuePair<CameraAdjustmentType, CameraAdjustmentSetting> setting in _cameraAdjustments)
      {
        CameraAdjustmentSetting camSetting = setting.Value;

        if (camSetting.IsSupported)
        {
          this.adjustCamera(camSetting, camSetting.Default);
        }
      }
    }

    /// <summary>
    /// Both fields are assigned before one SetSource call, so the graph is built once with both
    /// devices. Setting the two properties separately would rebuild it twice. A null video device
    /// tears the graph down whatever the audio device is.
    /// </summary>
    public void SetCaptureDevices(VideoCaptureDevice videoCaptureDevice, AudioInputDevice audioInputDevice)
    {
      VerifyAccess();

      _videoCaptureDevice = videoCaptureDevice;
      _audioInputDevice = audioInputDevice;
      if (videoCaptureDevice != null)
      {
        CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "SetCaptureDevices", "Video source device path set to " + _videoCaptureDevice.DevicePath);
        SetSource(videoCaptureDevice);
        if (this.GraphIsInstantiated)
        {
          this.Play();
        }
      }
      else
      {
        CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "SetCaptureDevices", "Video source device path set to null");
        SetSource(null);
      }

      OnPropertyChanged("VideoCaptureDevice");
      OnPropertyChanged("AudioInputDevice");
    }

    /// <summary>
    /// Ignored when no preview graph, and so no dropper filter, has been built.
    /// </summary>
    public void SetRotationDegrees(int rotationAngleDegrees)
    {
      if (_frameDropperFilter != null)
      {
        _frameDropperFilter.SetRotationAngleInDegrees(rotationAngleDegrees);
      }
    }

    /// <summary>
    /// Id 0 is skipped for the same reason as in RemoveText.
    /// </summary>
    public void UpdateText(uint textId, string text)
    {
      if (_frameDropperFilter == null || textId == 0)
      {
        return;
      }

      _frameDropperFilter.SetText(textId, text);
    }

    /// <summary>
    /// Returns false when no filter exists or the filter call throws, and true otherwise. Unlike
    /// the other text methods, it passes id 0 through to the filter.
    /// </summary>
    public bool UpdateTextProperties(uint textId, Rect rect, FontFamily font, int fontHeight, bool isBold, bool isAntiAliased, uint formatFlags, Color foreground, Color background)
    {
      if (_frameDropperFilter == null)
      {
        return false;
      }

      try
      {
        tagRECT rect1 = new tagRECT()
        {
          left = (int)rect.Left,
          top = (int)rect.Top,
          bottom = (int)rect.Bottom,
          right = (int)rect.Right
        };

        IntPtr hfont = NativeFontCache.GetHFont(font, fontHeight, isBold, isAntiAliased);

        uint fore = (uint)((foreground.A << 24) | (foreground.R << 16) | (foreground.G << 8) | (foreground.B));
        uint back = (uint)((background.A << 24) | (background.R << 16) | (background.G << 8) | (background.B));

        _frameDropperFilter.SetTextAttributes(textId, fore, back, hfont, ref rect1, formatFlags);
        return true;
      }
      catch
      {
        return false;
      }
    }

    public void SetTextOutline(uint textId, bool outline, uint width)
    {
      if (this._frameDropperFilter == null || textId == 0)
      {
        return;
      }

      // The filter takes the outline switch as an integer, 1 for on and 0 for off.
      this._frameDropperFilter.SetTextOutline(textId, outline ? 1 : 0, width);
    }

    /// <summary>
    /// Starts record to specified file
    /// </summary>
    /// <param name="filePath">Full file path to record to.  Null to stop record.</param>
    public void StartAutologVideoRecord(string filePath, int qualitySetting)
    {
      // recordLock keeps start, stop and pause from interleaving, so the bridge connection, graph
      // state and flag change together.
      lock (recordLock)
      {
        if (!_recordingAutologVideo)
        {
          // Builds the autolog graph for this path. If the path equals the current one, the
          // existing graph is reused; if the bridge is missing, nothing is built, which the null
          // check below turns into an exception.
          this.setAutologRecordFilePath(filePath, qualitySetting);
          if (_autologCaptureGraph == null)
          {
            throw new Exception("Cannot start autolog recording before configuring the file path");
          }
          int hr;
          IMediaControl runCaptureGraph = (IMediaControl)this._autologCaptureGraph;
          _autologCaptureGraphEvent = (IMediaEventEx)_autologCaptureGraph;
          // Tag 10003 lets CaptureGraphWndProcHook tell this graph's notifications apart from the
          // user graph's, which use 10002.
          _autologCaptureGraphEvent.SetNotifyWindow(this.MessageWindow.Handle, WM_GRAPH_NOTIFY, (IntPtr)10003);
          this.MessageWindow.AddHook(new MessageWindow.WndProcHookDelegate(CaptureGraphWndProcHook));

          // The frame callback is registered and autolog output switched on before the graph runs,
          // so frame numbers arrive as soon as the bridge starts delivering.
          _frameDropperFilter.RegisterAutologFrameCallback(this);
          _frameDropperFilter.AutologVideoOn();

          // m_failureMode is set before each fallible step so that a failure is reported with the
          // step that caused it.
          this.m_failureMode = MediaFailureMode.ErrorRunningAutologCaptureGraph;
          // The recording graph runs before it is bridged, so it is already running when the
          // preview graph starts pushing samples into it.
          hr = runCaptureGraph.Run();
          this.CheckDsReturnValue("StartAutologVideoRecord", hr);

          this.CreateLogEntry(ErrorSeverity.InformationalDebug, "StartAutologVideoRecord", "Logging filters in autolog capture graph.");
          this.LogFiltersInGraph(this._autologCaptureGraph);

          hr = this._autologBridge.BridgeGraphs(this._autologBridgeInputFilter, _autologBridgeOutputFilter);
          this.CheckDsReturnValue("StartAutologVideoRecord", hr);

          // The flag is set only after every step succeeds. If any step throws, it stays false and
          // the graph built for the path stays in place.
          this._recordingAutologVideo = true;
        }
        else
        {
          throw new Exception("already recording autolog video record");
        }
      }
    }

    /// <summary>
    /// Drains every queued event from the tagged graph. GetEvent is called with a zero timeout and
    /// returns 0 while events remain. Each event's parameters are freed at once, because
    /// HandleGraphEvent reads only the event code and the tag. Messages with any other tag are
    /// ignored.
    /// </summary>
    private IntPtr CaptureGraphWndProcHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
      if (msg == WM_GRAPH_NOTIFY)
      {
        // The lParam passed back from SetNotifyWindow identifies
        // which graph (record vs. autolog) is sending this window message.
        IMediaEventEx receivingMediaEventEx = null;
        if (lParam == (IntPtr)10002)
        {
          receivingMediaEventEx = _userCaptureGraphEvent;

        }
        else if (lParam == (IntPtr)10003)
        {
          receivingMediaEventEx = _autologCaptureGraphEvent;
        }

        if (receivingMediaEventEx != null)
        {
          IntPtr p1, p2;
          EventCode ec;

          while (receivingMediaEventEx.GetEvent(out ec, out p1, out p2, 0) == 0)
          {
            receivingMediaEventEx.FreeEventParams(ec, p1, p2);

            // Copies into loop-local variables so each queued lambda keeps its own event. ec, p1
            // and p2 are overwritten by the next GetEvent call.
            EventCode thisEvent = ec;
            IntPtr lparam1 = p1;
            IntPtr lParam2 = p2;

            // Handling is queued on the dispatcher, so RecordGraphStopped is raised after this
            // hook returns rather than inside the window procedure.
            this.Dispatcher.BeginInvoke(
                (Action)(() => this.HandleGraphEvent((int)lParam, thisEvent, lparam1, lParam2)));
          }
        }
      }

      // handled is never set, so other hooks on the message window still see the message.
      return IntPtr.Zero;
    }

    /// <summary>
    /// graphNumber is the tag from SetNotifyWindow, 10002 for the user graph or 10003 for the
    /// autolog graph. Only EventCode.Complete leads to an event; all other codes are dropped.
    /// </summary>
    private void HandleGraphEvent(int graphNumber, EventCode code, IntPtr lparam1, IntPtr lParam2)
    {
      // EventCode.Complete is sent when the AviMux gets EOS
      if (code == EventCode.Complete)
      {
        if (this.RecordGraphStopped != null)
        {
          this.RecordGraphStopped(this, new GraphStopEventArgs(graphNumber));
        }
      }
    }

    /// <summary>
    /// Raised on the dispatcher thread with the graph tag, so subscribers can tell which recording
    /// finished.
    /// </summary>
    public event EventHandler<GraphStopEventArgs> RecordGraphStopped;

    /// <summary>
    /// Same sequence as StartAutologVideoRecord, except that the graph runs before the frame
    /// callback is registered and user output is switched on. The user file path has no quality
    /// setting here.
    /// </summary>
    public void StartUserVideoRecord(string filePath)
    {
      lock (recordLock)
      {
        if (!this._recordingUserVideo)
        {
          // A null path frees the user graph and leaves it null, so the check below then throws.
          this.setUserRecordFilePath(filePath);
          if (_userCaptureGraph == null)
          {
            throw new Exception("Cannot start user recording before building the capture graph");
          }

          int hr;
          IMediaControl runCaptureGraph = (IMediaControl)this._userCaptureGraph;

          _userCaptureGraphEvent = (IMediaEventEx)_userCaptureGraph;
          // Tag 10002 marks notifications from the user graph for CaptureGraphWndProcHook.
          _userCaptureGraphEvent.SetNotifyWindow(this.MessageWindow.Handle, WM_GRAPH_NOTIFY, (IntPtr)10002);

          this.MessageWindow.AddHook(new MessageWindow.WndProcHookDelegate(CaptureGraphWndProcHook));

          this.m_failureMode = MediaFailureMode.ErrorRunningUserCaptureGraph;
          hr = runCaptureGraph.Run();
          this.CheckDsReturnValue("StartUserVideoRecord", hr);

          _frameDropperFilter.RegisterUserFrameCallback(this);
          _frameDropperFilter.UserVideoOn();
          this.CreateLogEntry(ErrorSeverity.InformationalDebug, "StartUserVideoRecord", "Logging filters in user capture graph.");
          this.LogFiltersInGraph(this._userCaptureGraph);

          // Bridging is the last step that can fail; only after it succeeds are the start time and
          // the recording flag recorded.
          hr = this._userBridge.BridgeGraphs(this._userBridgeInputFilter, _userBridgeOutputFilter);
          this.CheckDsReturnValue("StartUserVideoRecord", hr);

          // The start time uses local time and marks when data started flowing, not when the graph
          // was built.
          this._userRecordStartTime = System.DateTime.Now;
          this._recordingUserVideo = true;
        }
        else
        {
          throw new Exception("already recording user video record");
        }
      }
    }

    /// <summary>
    /// Stops record in progress
    /// </summary>
    public void StopAutologVideoRecord()
    {
      // Teardown order: stop graph notifications, unregister the frame callback, cut the bridge so
      // no more samples arrive, stop the graph, switch autolog output off, then release the graph.
      lock (recordLock)
      {
        if (_recordingAutologVideo)
        {
          // Clearing the notify window first keeps late events from this graph from reaching the
          // hook after its event interface is dropped.
          _autologCaptureGraphEvent.SetNotifyWindow(IntPtr.Zero, WM_GRAPH_NOTIFY, (IntPtr)10003);
          this.MessageWindow.RemoveHook(new MessageWindow.WndProcHookDelegate(CaptureGraphWndProcHook));
          _autologCaptureGraphEvent = null;

          _frameDropperFilter.RegisterAutologFrameCallback(null);

          this.m_failureMode = MediaFailureMode.ErrorStoppingAutologCaptureGraph;
          int hr = this._autologBridge.BridgeGraphs(null, null);
          this.CheckDsReturnValue("StopUserRecord", hr);

          // Waits at most about 3 seconds for the graph to reach Stopped; see
          // stopAutologCaptureGraph.
          stopAutologCaptureGraph();

          _frameDropperFilter.RegisterAutologFrameCallback(null);
          _frameDropperFilter.AutologVideoOff();


          // The flag is cleared before freeing, because freeAutologCaptureResources calls this
          // method again. The lock is reentrant on the same thread, and with the flag false that
          // nested call does nothing.
          _recordingAutologVideo = false;
          freeAutologCaptureResources();
        }
      }
    }

    public void StopUserVideoRecord()
    {
      lock (recordLock)
      {
        if (_recordingUserVideo)
        {
          // The flag is cleared first so the nested StopUserVideoRecord call made by
          // freeUserCaptureResources returns immediately.
          _recordingUserVideo = false;
          _userCaptureGraphEvent.SetNotifyWindow(IntPtr.Zero, WM_GRAPH_NOTIFY, (IntPtr)10002);
          this.MessageWindow.RemoveHook(new MessageWindow.WndProcHookDelegate(CaptureGraphWndProcHook));
          _userCaptureGraphEvent = null;

          _frameDropperFilter.RegisterUserFrameCallback(null);

          this.m_failureMode = MediaFailureMode.ErrorStoppingUserCaptureGraph;
          // The bridge is cut before the graph stops, so the preview graph stops delivering into a
          // graph that is shutting down.
          int hr = this._userBridge.BridgeGraphs(null, null);
          this.CheckDsReturnValue("StopUserRecord", hr);


          _frameDropperFilter.RegisterUserFrameCallback(null);
          _frameDropperFilter.UserVideoOff();

          // Unlike the autolog path, user output is switched off in the dropper before the
          // recording graph is stopped.
          stopUserCaptureGraph();

          freeUserCaptureResources();
        }
      }
    }

    /// <summary>
    /// Toggles between paused and running for both recordings together. Pausing cuts each bridge
    /// and then pauses its graph; resuming reconnects the bridge and then runs the graph. The flag
    /// flips on every call, whether or not a recording is active.
    /// </summary>
    public void PauseVideoRecord()
    {
      bool alreadyPaused = _isRecordingPaused;

      lock (this.recordLock)
      {
        if (_recordingAutologVideo)
        {
          IMediaControl runCaptureGraph = (IMediaControl)this._autologCaptureGraph;
          if (!alreadyPaused)
          {
            int hr = this._autologBridge.BridgeGraphs(null, null);
            this.CheckDsReturnValue("PauseVideoRecord", hr);
            runCaptureGraph.Pause();
          }
          else
          {
            int hr = this._autologBridge.BridgeGraphs(_autologBridgeInputFilter, _autologBridgeOutputFilter);
            this.CheckDsReturnValue("PauseVideoRecord", hr);
            runCaptureGraph.Run();
          }
        }

        if (_recordingUserVideo)
        {
          IMediaControl runCaptureGraph = (IMediaControl)this._userCaptureGraph;
          if (!alreadyPaused)
          {
            int hr = this._userBridge.BridgeGraphs(null, null);
            this.CheckDsReturnValue("PauseVideoRecord", hr);
            runCaptureGraph.Pause();
          }
          else
          {
            int hr = this._userBridge.BridgeGraphs(_userBridgeInputFilter, _userBridgeOutputFilter);
            this.CheckDsReturnValue("PauseVideoRecord", hr);
            runCaptureGraph.Run();
          }
        }

        // The new state is the opposite of the state read at entry. Two calls in a row restore the
        // original state.
        _isRecordingPaused = !alreadyPaused;
      }
    }

    public bool IsRecordingPaused
    {
      get
      {
        return _isRecordingPaused;
      }
    }
    #endregion Methods

    #region MediaPlayerBase overrides

    /// <summary>
    /// Creates the DirectShow filter graph used for the preview.
    /// </summary>
    /// <returns>IGraphBuilder the graph is built in</returns>
    protected override IGraphBuilder GetGraphBuilder()
    {
      // A new, empty filter graph that OpenSource fills with the preview chain.
      return new FilterGraph() as IGraphBuilder;
    }

    #endregion MediaPlayerBase overrides

    #region Private methods

    /// <summary>
    /// Adjusts the specified camera setting
    /// </summary>
    /// <param name="setting">Setting to adjust</param>
    /// <param name="value">Value between valid max and min values</param>
    private void adjustCamera(CameraAdjustmentSetting setting, int value)
    {
      // Does nothing without a VideoProcAmp interface. Out-of-range values are clamped; for
      // example, with MinValue -10 and MaxValue 10, a request of 15 is sent as 10 and -20 as -10.
      if (_videoProcessingAmp != null)
      {
        // Initial value only; the switch below overwrites it for each of the five adjustment
        // types.
        VideoProcAmpProperty videoProc = VideoProcAmpProperty.Brightness;

        if (value < setting.MinValue)
        {
          value = setting.MinValue;
        }
        else if (value > setting.MaxValue)
        {
          value = setting.MaxValue;
        }

        switch (setting.SettingType)
        {
          case CameraAdjustmentType.Brightness:
            videoProc = VideoProcAmpProperty.Brightness;
            break;
          case CameraAdjustmentType.Contrast:
            videoProc = VideoProcAmpProperty.Contrast;
            break;
          case CameraAdjustmentType.Hue:
            videoProc = VideoProcAmpProperty.Hue;
            break;
          case CameraAdjustmentType.Saturation:
            videoProc = VideoProcAmpProperty.Saturation;
            break;
          case CameraAdjustmentType.Sharpness:
            videoProc = VideoProcAmpProperty.Sharpness;
            break;
        }

        // VideoProcAmpFlags.Manual takes the property out of automatic control on the device.
        _videoProcessingAmp.Set(videoProc, value, VideoProcAmpFlags.Manual);
      }
    }

    /// <summary>
    /// Retrieves the min max values for a specific video proc amp property (camera adjustment)
    /// and creates camera property capability objects for each adjustment
    /// </summary>
    /// <param name="property">Property to analyze</param>
    private void configureCameraAdjustment(VideoProcAmpProperty property)
    {
      // Queries the device range and marks the matching setting supported only when the reported
      // flags are exactly Manual or exactly Auto; any other flag value leaves it unsupported. Does
      // nothing without a VideoProcAmp interface.
      if (_videoProcessingAmp != null)
      {
        int min = 0, max = 0, delta = 0, defaultValue = 0;
        VideoProcAmpFlags flags;

        CameraAdjustmentSetting setting = null;

        _videoProcessingAmp.GetRange(property, out min, out max, out delta, out defaultValue, out flags);

        if (flags == VideoProcAmpFlags.Manual || flags == VideoProcAmpFlags.Auto)
        {
          switch (property)
          {
            case VideoProcAmpProperty.Brightness:
              setting = _cameraAdjustments[CameraAdjustmentType.Brightness];
              break;
            case VideoProcAmpProperty.Contrast:
              setting = _cameraAdjustments[CameraAdjustmentType.Contrast];
              break;
            case VideoProcAmpProperty.Hue:
              setting = _cameraAdjustments[CameraAdjustmentType.Hue];
              break;
            case VideoProcAmpProperty.Saturation:
              setting = _cameraAdjustments[CameraAdjustmentType.Saturation];
              break;
            case VideoProcAmpProperty.Sharpness:
              setting = _cameraAdjustments[CameraAdjustmentType.Sharpness];
              break;
          }

          // All five adjustment types exist in the dictionary, so setting is non-null for the five
          // properties this method is called with.
          setting.MaxValue = max;
          setting.MinValue = min;
          setting.Delta = delta;
          setting.IsSupported = true;
          setting.Default = defaultValue;

        }
      }
    }

    /// <summary>
    /// Creates a set of camera adjustment settings
    /// </summary>
    private void createCameraAdjustments()
    {
      // The dictionary is reused, but its entries are replaced with new unsupported settings.
      // Objects handed out earlier by GetCameraAdjustment are therefore no longer updated.
      if (_cameraAdjustments == null)
      {
        _cameraAdjustments = new Dictionary<CameraAdjustmentType, CameraAdjustmentSetting>();
      }
      else
      {
        _cameraAdjustments.Clear();
      }

      CameraAdjustmentSetting tmpSetting = new CameraAdjustmentSetting()
      {
        SettingType = CameraAdjustmentType.Brightness,
        IsSupported = false
      };

      _cameraAdjustments.Add(CameraAdjustmentType.Brightness, tmpSetting);

      tmpSetting = new CameraAdjustmentSetting()
      {
        SettingType = CameraAdjustmentType.Contrast,
        IsSupported = false
      };

      _cameraAdjustments.Add(CameraAdjustmentType.Contrast, tmpSetting);

      tmpSetting = new CameraAdjustmentSetting()
      {
        SettingType = CameraAdjustmentType.Hue,
        IsSupported = false
      };

      _cameraAdjustments.Add(CameraAdjustmentType.Hue, tmpSetting);

      tmpSetting = new CameraAdjustmentSetting()
      {
        SettingType = CameraAdjustmentType.Sharpness,
        IsSupported = false
      };

      _cameraAdjustments.Add(CameraAdjustmentType.Sharpness, tmpSetting);

      tmpSetting = new CameraAdjustmentSetting()
      {
        SettingType = CameraAdjustmentType.Saturation,
        IsSupported = false
      };

      _cameraAdjustments.Add(CameraAdjustmentType.Saturation, tmpSetting);



    }

    /// <summary>
    /// Builds the preview graph for the capture device
    /// </summary>
    /// <param name="source">Capture source to open.</param>
    protected override void OpenSource(object source)
    {
      // Helper builder used only to attach to the preview graph and find pins; it is released in
      // the finally block, while the filters it found stay in the graph.
      ICaptureGraphBuilder2 graphBuilder = null;

      // Adjustment entries are reset before the build, so the property getters find all five keys
      // even when the build fails later.
      this.createCameraAdjustments();

      try
      {
        this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "creating graph for camera preview");

        if (this.GraphBuilder == null)
        {
          throw new Exception("Could not create a graph");
        }

        int hr;

        IAMGraphStreams stream = this.GraphBuilder as IAMGraphStreams;
        if (stream != null)
        {
          // SyncUsingStreamOffset(true) asks the graph to synchronize its capture streams using
          // stream offsets.
          stream.SyncUsingStreamOffset(true);
        }

        // _videoCaptureDevice is used without a null check; a null device ends in the catch block
        // below through a NullReferenceException.
        this.usingSquidVideo = (this._videoCaptureDevice.Name == "LT1000 Video Camera");

        if (_audioInputDevice != null)
        {
          this.usingSquidAudio = (this._audioInputDevice.Name == "LT1000 Microphone");
        }

        // The on-device audio path takes audio from the video capture filter's own pins, so it
        // cannot work without that device's video.
        if (this.usingSquidAudio && !this.usingSquidVideo)
        {
          throw new Exception("Fix this.  You cannot use squid audio without using squid video");
        }

        this.CreateLogEntry(ErrorSeverity.InformationalDebug, "Open Source", string.Format("using squid video: {0}, using squid audio: {1}",
          this.usingSquidVideo,
          this.usingSquidAudio));


        graphBuilder = new CaptureGraphBuilder2() as ICaptureGraphBuilder2;

        this.m_failureMode = MediaFailureMode.ErrorCreatingCaptureGraphBuilder;
        // Attaching the helper builder to the preview graph lets FindPin search filters inside it.
        hr = graphBuilder.SetFiltergraph(this.GraphBuilder);

        this.CheckDsReturnValue("OpenSource", hr);

        this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource",
              string.Format("video capture device manufacturer {0}  path {1}",
              this._videoCaptureDevice.ManufacturersName,
              this._videoCaptureDevice.DevicePath));

        this.m_failureMode = MediaFailureMode.ErrorAddingVideoCaptureDevice;
        // The capture filter is added by device path; a null result is handled after the logging
        // below.
        this._captureDevice = FilterGraphTools.AddFilterByDevicePath(this.GraphBuilder, this._videoCaptureDevice.DevicePath,
          this._videoCaptureDevice.ManufacturersName);

        this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "capture device successfully added to graph");

        if (this._audioInputDevice != null)
        {
          this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource",
            string.Format("audio capture device manufacturer {0}  path {1} name {2}",
            this._audioInputDevice.ManufacturersName,
            this._audioInputDevice.DevicePath,
            this._audioInputDevice.Name));
        }
        else if (this.usingSquidAudio)
        {
          this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "using LT1000 microphone for audio capture");
        }

        if (_captureDevice == null)
        {
          this.CreateLogEntry(ErrorSeverity.ProgramFlow, "OpenSource", string.Format("failed to create capture device with path: {0}  failure mode = {1}",
              this._videoCaptureDevice.DevicePath, this.m_failureMode));
          // This early exit frees what was built and raises MediaFailed without throwing to the
          // caller.
          this.FreeResources();
          this.OnMediaFailed(new MediaFailedEventArgs("failed to create capture device", null, this.m_failureMode));
          return;
        }


        this.m_failureMode = MediaFailureMode.ErrorRetrievingCapturePin;
        // Finds the video capture output pin on the device. It is kept in _capturePin for format
        // work and released in freeSourceResources.
        this.CheckDsReturnValue("OpenSource",
                    graphBuilder.FindPin(
                      this._captureDevice,
                      PinDirection.Output,
                      PinCategory.Capture,
                      MediaType.Video,
                      false,
                      0,
                      out this._capturePin));

        // Set up the video formats
        if (this.usingSquidVideo && this.CurrentVideoFormat == null)
        {
          // Formats are enumerated only when none is selected yet. After that the selection
          // survives rebuilds, such as the one SetVideoFormat triggers, and is applied below.
          this.createVideoFormats();
        }

        if (this.usingSquidVideo && this.CurrentVideoFormat != null)
        {
          IAMAnalogVideoDecoder decoder = this._captureDevice as IAMAnalogVideoDecoder;

          // Camera will start typically in NTSC -- set to correct video standard
          this.m_failureMode = MediaFailureMode.ErrorSettingSquidVideoFormatGraphBuild;

          // VideoStandard is a bit set. NTSC_M wins when both bits are present, and when neither
          // bit is present the device's TV format is left unchanged.
          if ((this.CurrentVideoFormat.VideoStandard & AnalogVideoStandard.NTSC_M) == AnalogVideoStandard.NTSC_M)
          {
            this.CheckDsReturnValue("OpenSource", decoder.put_TVFormat(AnalogVideoStandard.NTSC_M));
          }
          else if ((this.CurrentVideoFormat.VideoStandard & AnalogVideoStandard.PAL_D) == AnalogVideoStandard.PAL_D)
          {
            this.CheckDsReturnValue("OpenSource", decoder.put_TVFormat(AnalogVideoStandard.PAL_D));
          }

          IAMStreamConfig streamConfig = this._capturePin as IAMStreamConfig;

          if (streamConfig != null)
          {

            int capCount;
            int capSize;

            // GetStreamCaps needs a capabilities buffer of capSize bytes even though only the
            // media type is used, so one is allocated and freed right away.
            streamConfig.GetNumberOfCapabilities(out capCount, out capSize);
            IntPtr capsPtr = Marshal.AllocCoTaskMem(capSize);

            AMMediaType mediaType;

            streamConfig.GetStreamCaps(this.CurrentVideoFormat.FormatIndex, out mediaType, capsPtr);
            Marshal.FreeCoTaskMem(capsPtr);

            // Applies the media type of the capability at FormatIndex. The index comes from
            // createVideoFormats, which keeps the first capability per display string.
            this.CheckDsReturnValue("setVideoFormat", streamConfig.SetFormat(mediaType));

            DsUtils.FreeAMMediaType(mediaType);
          }
        }

        // Obtain interface for controlling camera adjustments
        this.setupCameraAdjustmentCapabilities();

        // AddRenderers supplies the VideoRenderer filter that the preview chain is connected to
        // further down.
        if (!this.AddRenderers())
        {
          this.CreateLogEntry(ErrorSeverity.ProgramFlow, "OpenSource", "failed to create video renderer.  Failure mode = " + this.m_failureMode);
          this.FreeResources();
          this.OnMediaFailed(new MediaFailedEventArgs("failed to create video renderer", null, this.m_failureMode));
          return;
        }

        this.CreateLogEntry(ErrorSeverity.InformationalVerbose, "OpenSource", "renderers successfully added to graph");


        // Add additional filters
        this.AddAdditionalFilters();

        // Add sample grabber
        if (this.SampleGrabber != null)
        {
          // The sample grabber is only added here; it is wired between the dropper and the
          // renderer after the dropper exists.
          this.m_failureMode = MediaFailureMode.ErrorAddingSampleGrabber;
          hr = this.GraphBuilder.AddFilter(this.SampleGrabber as IBaseFilter, "Sample Grabber");
          this.CheckDsReturnValue("hookUpVideo", hr);
        }


        if (this.usingSquidVideo || this.usingSquidAudio)
        {
          // Crossbar is used for Conexant polaris device
          this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "Found conexant device, adding cross bar filter");

          // The crossbar is looked up by filter name in the crossbar category and added only for
          // the on-device video or audio paths.
          IBaseFilter crossbar = FilterGraphTools.AddFilterByName(this.GraphBuilder, FilterCategory.AMKSCrossbar,
          "Conexant Polaris Crossbar");
          if (crossbar == null)
          {
            this.CreateLogEntry(ErrorSeverity.ProgramFlow, "OpenSource", "Failed to add cross bar filter");
          }

          // IAMCrossbar.Route takes the output pin index first and the input pin index second;
          // these two routes set output 0 and output 1 of the crossbar.
          IAMCrossbar crossbarInterface = (IAMCrossbar)crossbar;
          this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "hooking crossbar inputs to outputs");
          this.m_failureMode = MediaFailureMode.ErrorConfiguringSquidCrossbar;

          hr = crossbarInterface.Route(0, 1);             // 0,1
          this.CheckDsReturnValue("OpenSource", hr);

          hr = crossbarInterface.Route(1, 3);            // 1,3
          this.CheckDsReturnValue("OpenSource", hr);


          if (this.usingSquidVideo)
          {
            this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource",
                    "hooking crossbar Video Decoder Out pin to capture filter Analog Video In pin");
            // Crossbar output 0 is connected to the capture filter's first input pin for video.
            IPin crossbarVideoOutPin = DsFindPin.ByDirection(crossbar, PinDirection.Output, 0);
            IPin videoInPin = DsFindPin.ByDirection(this._captureDevice, PinDirection.Input, 0);

            this.m_failureMode = MediaFailureMode.ErrorHookingSquidCrossbarToDeviceVideoInputPin;
            hr = this.GraphBuilder.Connect(crossbarVideoOutPin, videoInPin);
            this.CheckDsReturnValue("OpenSource", hr);

            // Pins found by DsFindPin are COM references owned here; they are released once
            // connected, and the connection keeps its own references.
            Marshal.ReleaseComObject(crossbarVideoOutPin);
            Marshal.ReleaseComObject(videoInPin);

            this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "Crossbar successfully connected to device filter");
          }


          if (this.usingSquidAudio)
          {
            this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource",
                    "hooking crossbar Audio Decoder Out pin to capture filter Analog Audio In pin");
            this.m_failureMode = MediaFailureMode.ErrorHookingSquidCrossbarToDeviceAudioInputPin;
            // Crossbar output 1 goes to the capture filter's second input pin for audio.
            IPin crossbarAudioOutPin = DsFindPin.ByDirection(crossbar, PinDirection.Output, 1);
            IPin audioInPin = DsFindPin.ByDirection(_captureDevice, PinDirection.Input, 1);

            hr = this.GraphBuilder.Connect(crossbarAudioOutPin, audioInPin);
            this.CheckDsReturnValue("OpenSource", hr);

            Marshal.ReleaseComObject(crossbarAudioOutPin);
            Marshal.ReleaseComObject(audioInPin);
          }


        }


        // Add Frame Dropper filter
        this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "Adding TaldaVo Multi-Frame Dropper Filter");
        this.m_failureMode = MediaFailureMode.ErrorCreatingTaldaVoFrameDropper;

        // A new dropper is created on every build; the previous one is released in
        // freeSourceResources.
        this._frameDropperFilter = new TaldaVo.DirectShowFilters.MultiFrameDropperFilterClass();
        hr = this.GraphBuilder.AddFilter((IBaseFilter)_frameDropperFilter, "Multi-Frame Dropper");
        this.CheckDsReturnValue("OpenSource - GraphBuilder.AddFilter", hr);

        this.m_failureMode = MediaFailureMode.ErrorHookingCaptureDeviceToFrameDropper;

        // The capture filter's first output pin feeds the dropper's video input 0.
        IPin videoOut = DsFindPin.ByDirection(this._captureDevice, PinDirection.Output, 0);
        IPin dropperIn = DsFindPin.ByDirection((IBaseFilter)_frameDropperFilter, PinDirection.Input, 0);
        hr = this.GraphBuilder.Connect(videoOut, dropperIn);
        this.CheckDsReturnValue("OpenSource - GraphBuilder.Connect", hr);

        Marshal.ReleaseComObject(videoOut);
        Marshal.ReleaseComObject(dropperIn);

        this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "Hooked TaldaVo Video Rotation filter to Multi-Frame Dropper Filter");

        // Configure the dropper filter
        if (SystemData.CaptureSettings != null)
        {
          // Settings are applied only when present. The autolog rate is fixed at 5 frames per
          // second, while the user rate comes from the settings.
          CaptureSettings settings = SystemData.CaptureSettings;

          this._frameDropperFilter.SetApplyTextAutologVideo(getIntFromBoolean(settings.ApplyTextToAutologFrames));
          this._frameDropperFilter.SetApplyTextUserVideo(getIntFromBoolean(settings.ApplyTextToUserFrames));
          this._frameDropperFilter.SetAutologFrameDropperStatus(getIntFromBoolean(settings.DropAutologFrames));
          this._frameDropperFilter.SetAutologFramesPerSecond(5.0f);
          this._frameDropperFilter.SetRotateAutologVideo(getIntFromBoolean(settings.RotateAutologFrames));
          this._frameDropperFilter.SetRotateUserVideo(getIntFromBoolean(settings.RotateUserFrames));
          this._frameDropperFilter.SetUserFrameDropperStatus(getIntFromBoolean(settings.DropUserFrames));
          this._frameDropperFilter.SetUserFramesPerSecond((float)settings.UserFrameRate);

          // The rates are read back from the filter, so the rate properties report what the filter
          // holds rather than what was requested.
          this._frameDropperFilter.GetAutologFramesPerSecond(out _autologFrameRate);
          this._frameDropperFilter.GetUserFramesPerSecond(out _userFrameRate);
        }

        // Always start out with everything off
        this._frameDropperFilter.UserVideoOff();
        // Both recording outputs stay off until a Start method switches the matching one on.
        this._frameDropperFilter.AutologVideoOff();


        // Hook up preview
        if (this.SampleGrabber == null)
        {

          // Without a sample grabber, dropper output 0 goes straight to the renderer. With one,
          // the chain is dropper, grabber, renderer.
          this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "hooking frame dropper preview pin to video renderer");
          this.m_failureMode = MediaFailureMode.ErrorHookingPreviewPinToVideoRenderer;
          IPin frameDropperOut = DsFindPin.ByDirection((IBaseFilter)_frameDropperFilter, PinDirection.Output, 0);
          IPin previewIn = DsFindPin.ByDirection(this.VideoRenderer, PinDirection.Input, 0);

          hr = this.GraphBuilder.Connect(frameDropperOut, previewIn);
          this.CheckDsReturnValue("OpenSource - GraphBuilder.Connect", hr);

          Marshal.ReleaseComObject(frameDropperOut);
          Marshal.ReleaseComObject(previewIn);

          this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "Hooked preview pin to rendering filters");

        }
        else
        {
          this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "hooking frame dropper preview pin to sample grabber");

          this.m_failureMode = MediaFailureMode.ErrorHookingPreviewPinToSampleGrabber;
          IPin frameDropperOut = DsFindPin.ByDirection((IBaseFilter)this._frameDropperFilter, PinDirection.Output, 0);
          IPin previewIn = DsFindPin.ByDirection(this.SampleGrabber as IBaseFilter, PinDirection.Input, 0);

          hr = this.GraphBuilder.Connect(frameDropperOut, previewIn);
          this.CheckDsReturnValue("OpenSource", hr);

          Marshal.ReleaseComObject(frameDropperOut);
          Marshal.ReleaseComObject(previewIn);

          this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "Hooked preview pin to sample grabber");
          this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "hooking sample grabber output to video renderer");
          this.m_failureMode = MediaFailureMode.ErrorHookingSampleGrabberToVideoRenderer;
          IPin grabberOut = DsFindPin.ByDirection(this.SampleGrabber as IBaseFilter, PinDirection.Output, 0);
          IPin videoRendererIn = DsFindPin.ByDirection(this.VideoRenderer, PinDirection.Input, 0);

          hr = this.GraphBuilder.Connect(grabberOut, videoRendererIn);
          this.CheckDsReturnValue("OpenSource", hr);

          Marshal.ReleaseComObject(grabberOut);
          Marshal.ReleaseComObject(videoRendererIn);

          this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "Hooked preview pin to rendering filters");
        }

        // User Bridge
        this.m_failureMode = MediaFailureMode.ErrorCreatingUserGmfBridge;
        this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "preparing to instantiate user bridge");
        // Each recording kind gets its own bridge, so user and autolog recordings start and stop
        // independently.
        this._userBridge = new GMFBridgeController() as IGMFBridgeController;
        this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "user bridge successfully instantiated");

        if (this._userBridge == null)
        {
          throw new Exception("Unable to create capture user gmf bridge");
        }
        // Add a video and an audio stream to the capture bridge
        this.m_failureMode = MediaFailureMode.ErrorAddingVideoToUserGmfBridge;
        // The video stream is added first and audio second. Their order gives sink inputs 0 and 1
        // and the matching recording-graph source outputs 0 and 1.
        hr = this._userBridge.AddStream(true  /* video */, eFormatType.MuxInputs, true);
        this.CheckDsReturnValue("OpenSource", hr);

        // The audio stream is added only when an audio source exists. The same condition guards
        // the audio wiring below, so the bridge never has an unconnected audio stream.
        if (this._audioInputDevice != null || this.usingSquidAudio)
        {

          this.m_failureMode = MediaFailureMode.ErrorAddingVideoToUserGmfBridge;
          hr = this._userBridge.AddStream(false  /* audio */, eFormatType.MuxInputs, true);
          this.CheckDsReturnValue("OpenSource", hr);

        }

        // Insert a sink filter
        this.m_failureMode = MediaFailureMode.ErrorAddingSourceSinkToUserGmfBridge;
        // Inserts the bridge's sink filter into the preview graph and stores it for later
        // BridgeGraphs and InsertSourceFilter calls.
        hr = this._userBridge.InsertSinkFilter(this.GraphBuilder, out this._userBridgeInputFilter);
        this.CheckDsReturnValue("OpenSource", hr);

        this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "Hooking frame dropper user video to user bridge");
        this.m_failureMode = MediaFailureMode.ErrorHookingFrameDropperToUserBridge;
        // Dropper output 1 (user video) goes to user sink input 0.
        videoOut = DsFindPin.ByDirection((IBaseFilter)this._frameDropperFilter, PinDirection.Output, 1);
        IPin captureFilterIn = DsFindPin.ByDirection(this._userBridgeInputFilter, PinDirection.Input, 0);
        hr = this.GraphBuilder.Connect(videoOut, captureFilterIn);
        this.CheckDsReturnValue("OpenSource", hr);

        Marshal.ReleaseComObject(videoOut);
        Marshal.ReleaseComObject(captureFilterIn);

        // Add the autolog bridge to the graph
        this.m_failureMode = MediaFailureMode.ErrorCreatingAutologGmfBridge;
        this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "preparing to instantiate autolog bridge");
        // The autolog bridge repeats the user bridge setup with its own controller and sink
        // filter.
        this._autologBridge = new GMFBridgeController() as IGMFBridgeController;
        this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "autolog bridge successfully instantiated");
        if (this._autologBridge == null)
        {
          throw new Exception("Unable to create capture autolog gmf bridge");
        }

        // Add a video and an audio stream to the capture bridge
        this.m_failureMode = MediaFailureMode.ErrorAddingVideoToAutologGmfBridge;
        hr = this._autologBridge.AddStream(true  /* video */, eFormatType.MuxInputs, true);
        this.CheckDsReturnValue("OpenSource", hr);

        if (this._audioInputDevice != null || this.usingSquidAudio)
        {
          this.m_failureMode = MediaFailureMode.ErrorAddingAudioToAutologGmfBridge;
          hr = this._autologBridge.AddStream(false  /* audio */, eFormatType.MuxInputs, true);
          this.CheckDsReturnValue("OpenSource", hr);
        }

        // Insert a sink filter
        this.m_failureMode = MediaFailureMode.ErrorAddingSourceSinkToAutologGmfBridge;
        hr = this._autologBridge.InsertSinkFilter(this.GraphBuilder, out this._autologBridgeInputFilter);
        this.CheckDsReturnValue("OpenSource", hr);
        this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "autolog bridge successfully added to the graph");

        if (this._audioInputDevice != null || this.usingSquidAudio)
        {
          if (this.usingSquidAudio)
          {
            this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "hooking LT1000 audio to the frame dropper");
            // With the on-device audio path, audio comes from the video capture filter's second
            // output pin.
            IPin audioSource = DsFindPin.ByDirection(this._captureDevice, PinDirection.Output, 1);
            IAMStreamConfig streamConfig = audioSource as IAMStreamConfig;
            IAMBufferNegotiation pBufNeg = audioSource as IAMBufferNegotiation;
            if (streamConfig != null && pBufNeg != null)
            {
              // Tell the output pin we want 50 milliseconds of buffering.
              this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "setting audio latency to 50ms");
              AMMediaType mtCurrent;
              // The pin's current format gives the byte rate used to size the buffers.
              streamConfig.GetFormat(out mtCurrent);

              if (mtCurrent != null)
              {
                WaveFormatEx waveFormat = new WaveFormatEx();
                Marshal.PtrToStructure(mtCurrent.formatPtr, waveFormat);

                AllocatorProperties apIn = new AllocatorProperties();
                apIn.cBuffers = -1;
                // Buffer size is 50 ms of audio. For example, 192000 bytes per second gives 192000
                // × 50 / 1000 = 9600 bytes. The -1 fields leave buffer count, alignment and prefix
                // to the pin.
                apIn.cbBuffer = (waveFormat.nAvgBytesPerSec * 50) / 1000;
                apIn.cbAlign = -1;
                apIn.cbPrefix = -1;
                int hr2 = pBufNeg.SuggestAllocatorProperties(apIn);
                // Only success is logged; a failed suggestion is ignored and the pin keeps its own
                // buffering.
                if (hr2 == 0)
                {
                  this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "set audio buffer to 50 milliseconds");
                }
              }
              else
              {
                this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "unable to set audio latency - not supported");
              }
            }

            this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "hooking squid audio to frame dropper");
            this.m_failureMode = MediaFailureMode.ErrorHookingSquidAudioToFrameDropper;
            // Dropper input 1 is its audio input.
            IPin fdIn = DsFindPin.ByDirection((IBaseFilter)this._frameDropperFilter, PinDirection.Input, 1);
            hr = this.GraphBuilder.Connect(audioSource, fdIn);
            this.CheckDsReturnValue("OpenSource", hr);

            Marshal.ReleaseComObject(audioSource);
            Marshal.ReleaseComObject(fdIn);
          }
          else
          {
            this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", string.Format("adding audio device to graph.  Name = {0}  Path = {1}",
              this._audioInputDevice.Name,
              this._audioInputDevice.DevicePath));
            // A separate audio filter is added by device path. A null result sets a failure mode
            // that the catch block turns into AudioConnectionFailedException.
            this._audioCaptureDevice = FilterGraphTools.AddFilterByDevicePath(this.GraphBuilder, this._audioInputDevice.DevicePath, this._audioInputDevice.Name);
            if (this._audioCaptureDevice == null)
            {
              this.m_failureMode = MediaFailureMode.ErrorCreatingAudioCaptureSource;
              throw new Exception("unable to create audio source filter in graph");
            }

            IPin capturePin;
            // The return value is not checked. The search falls back to a pin named "Capture" and
            // then to the first output pin, and the null check below catches the case where all
            // three fail.
            graphBuilder.FindPin(
              this._audioCaptureDevice,
              PinDirection.Output,
             PinCategory.Capture,
                MediaType.Audio,
                false,
                0,
                out capturePin);

            if (capturePin == null)
            {
              this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "Unable to find audio capture pin, looking for pin by name");
              capturePin = DsFindPin.ByName(_audioCaptureDevice, "Capture");
              if (capturePin == null)
              {
                this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "Unable to find audio capture pin by name, looking for first output");
                capturePin = DsFindPin.ByDirection(this._audioCaptureDevice, PinDirection.Output, 0);
              }
            }

            if (capturePin == null)
            {
              this.m_failureMode = MediaFailureMode.ErrorFindingAudioOutPinOnAudioCaptureSource;
              throw new Exception("unable to get audio capture output pin");
            }

            this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "Hooking audio capture output to framedropper Audio In.");

            IPin connectTo = DsFindPin.ByDirection((IBaseFilter)this._frameDropperFilter, PinDirection.Input, 1);
            hr = this.GraphBuilder.Connect(capturePin, connectTo);
            this.CheckDsReturnValue("OpenSource", hr);

            Marshal.ReleaseComObject(capturePin);
            Marshal.ReleaseComObject(connectTo);
          }

          this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "Hooking frame dropper user audio output to user bridge.");
          this.m_failureMode = MediaFailureMode.ErrorHookingFrameDropperAudioToUserBridge;
          // Dropper output 3 (user audio) goes to user sink input 1.
          IPin audioOut = DsFindPin.ByDirection((IBaseFilter)this._frameDropperFilter, PinDirection.Output, 3);
          IPin audioBridgeIn = DsFindPin.ByDirection(this._userBridgeInputFilter, PinDirection.Input, 1);
          hr = this.GraphBuilder.Connect(audioOut, audioBridgeIn);
          this.CheckDsReturnValue("OpenSource", hr);

          Marshal.ReleaseComObject(audioOut);
          Marshal.ReleaseComObject(audioBridgeIn);

          this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "Hooking frame dropper autolog audio output to autolog bridge.");
          this.m_failureMode = MediaFailureMode.ErrorHookingFrameDropperAudioToAutologBridge;
          // Dropper output 4 (autolog audio) goes to autolog sink input 1.
          audioOut = DsFindPin.ByDirection((IBaseFilter)this._frameDropperFilter, PinDirection.Output, 4);
          audioBridgeIn = DsFindPin.ByDirection(this._autologBridgeInputFilter, PinDirection.Input, 1);
          hr = this.GraphBuilder.Connect(audioOut, audioBridgeIn);
          this.CheckDsReturnValue("OpenSource", hr);

          Marshal.ReleaseComObject(audioOut);
          Marshal.ReleaseComObject(audioBridgeIn);

        }

        this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "OpenSource", "Hooking frame dropper autolog video output to autolog bridge.");
        this.m_failureMode = MediaFailureMode.ErrorHookingFrameDropperToAutologBridge;

        // Autolog video is wired outside the audio block, so dropper output 2 is connected to
        // autolog sink input 0 whether or not audio exists.
        videoOut = DsFindPin.ByDirection((IBaseFilter)this._frameDropperFilter, PinDirection.Output, 2);
        captureFilterIn = DsFindPin.ByDirection(this._autologBridgeInputFilter, PinDirection.Input, 0);
        hr = this.GraphBuilder.Connect(videoOut, captureFilterIn);
        this.CheckDsReturnValue("OpenSource", hr);

        Marshal.ReleaseComObject(videoOut);
        Marshal.ReleaseComObject(captureFilterIn);


        // Log entries to diagnostic applog
        this.CreateLogEntry(ErrorSeverity.InformationalDebug, "OpenSource", "logging filters in preview graph");
        this.LogFiltersInGraph(this.GraphBuilder);

        // SetupFilterGraph finishes the preview graph once the whole chain is connected.
        this.SetupFilterGraph();


      }
      catch (Exception ex)
      {
        // Any failure is logged with the step recorded in m_failureMode, the graph is freed and
        // MediaFailed is raised. The exception reaches the caller only for the two audio-source
        // failure modes, wrapped as AudioConnectionFailedException; all other failures end here.
        this.CreateLogEntry(ex, "OpenSource", string.Format("exception in MediaCapturePlayer:OpenSource: {0}  failure mode = {1}",
            ex.Message, this.m_failureMode));
        this.FreeResources();
        this.OnMediaFailed(new MediaFailedEventArgs(ex.Message, ex, this.m_failureMode));
        if (this.m_failureMode == MediaFailureMode.ErrorCreatingAudioCaptureSource ||
          this.m_failureMode == MediaFailureMode.ErrorFindingAudioOutPinOnAudioCaptureSource)
        {
          throw new AudioConnectionFailedException();
        }
      }
      finally
      {
        if (graphBuilder != null)
        {
          Marshal.ReleaseComObject(graphBuilder);
        }
      }
    }

    /// <summary>
    /// Converts a flag into the 1 or 0 that the dropper filter's setters take.
    /// </summary>
    private static int getIntFromBoolean(bool value)
    {
      if (value)
      {
        return 1;
      }

      return 0;
    }

    /// <summary>
    /// Rebuilds VideoFormats from the capture pin's capabilities, then picks the current format. A
    /// saved display string is preferred for the on-device video path. Does nothing beyond clearing
    /// the list when the pin has no IAMStreamConfig.
    /// </summary>
    private void createVideoFormats()
    {
      mVideoFormats.Clear();

      IAMStreamConfig strConfig = _capturePin as IAMStreamConfig;

      if (strConfig == null)
      {
        return;
      }

      int capCount, capSize;
      strConfig.GetNumberOfCapabilities(out capCount, out capSize);

      for (int i = 0; i < capCount; i++)
      {
        VideoFormat format = new VideoFormat();

        IntPtr capsPtr = Marshal.AllocCoTaskMem(capSize);
        AMMediaType amtType;
        strConfig.GetStreamCaps(i, out amtType, capsPtr);
        VideoStreamConfigCaps vidCaps = new VideoStreamConfigCaps();

        Marshal.PtrToStructure(capsPtr, vidCaps);

        // Frame intervals are in 100-nanosecond units. For example, a MaxFrameInterval of 1000000
        // gives a minimum of 10 frames per second, and a MinFrameInterval of 333333 gives a
        // maximum of about 30.
        format.MinimumFrameRatePerSecond = 10000000.0f / vidCaps.MaxFrameInterval;
        format.MaximumFrameRatePerSecond = 10000000.0f / vidCaps.MinFrameInterval;
        format.FormatIndex = i;
        format.VideoStandard = vidCaps.VideoStandard;
        format.MajorType = amtType.majorType.ToString();
        format.SubType = amtType.subType.ToString();

        if (amtType.formatType == FormatType.VideoInfo)
        {
          VideoInfoHeader header = new VideoInfoHeader();

          Marshal.PtrToStructure(amtType.formatPtr, header);
          format.Width = header.BmiHeader.Width;
          format.Height = header.BmiHeader.Height;
        }
        else if (amtType.formatType == FormatType.VideoInfo2)
        {
          VideoInfoHeader2 header = new VideoInfoHeader2();

          Marshal.PtrToStructure(amtType.formatPtr, header);
          format.Width = header.BmiHeader.Width;
          format.Height = header.BmiHeader.Height;
        }
        else
        {
          // Capabilities with other format types are skipped, but their buffers are still freed
          // below.
          format = null;
        }

        if (format != null)
        {
          // NTSC_M is tested before PAL_B. A format matching neither keeps no display string.
          if ((format.VideoStandard & AnalogVideoStandard.NTSC_M) == AnalogVideoStandard.NTSC_M)
          {
            format.DisplayString = string.Format("NTSC, PAL-M - {0}x{1}", format.Width, format.Height);
          }
          else if ((format.VideoStandard & AnalogVideoStandard.PAL_B) == AnalogVideoStandard.PAL_B)
          {
            format.DisplayString = string.Format("PAL - {0}x{1}", format.Width, format.Height);
          }

          // Duplicates by display string are dropped, so each entry's FormatIndex points at the
          // first capability with that string.
          VideoFormat alreadyAdded = VideoFormats.Where(videoFormat => videoFormat.DisplayString == format.DisplayString).FirstOrDefault();

          if (alreadyAdded == null)
          {
            mVideoFormats.Add(format);
          }
        }

        Marshal.FreeCoTaskMem(capsPtr);

        DsUtils.FreeAMMediaType(amtType);
      }

      // The current format is found by the decoder's TV standard when the device is an analog
      // decoder, and otherwise by the width and height of the pin's current format.
      IAMAnalogVideoDecoder vidDecoder = _captureDevice as IAMAnalogVideoDecoder;
      VideoFormat currentFormat = null;

      if (vidDecoder != null)
      {
        AnalogVideoStandard standard;
        vidDecoder.get_TVFormat(out standard);

        // A format matches when it contains every bit of the current standard; the first such
        // entry wins.
        currentFormat = VideoFormats.Where(videoFormat => (videoFormat.VideoStandard & standard) == standard).FirstOrDefault();
      }
      else
      {
        int width = 0, height = 0;

        AMMediaType mediaType;
        strConfig.GetFormat(out mediaType);
        if (mediaType.formatType == FormatType.VideoInfo)
        {
          VideoInfoHeader header = new VideoInfoHeader();

          Marshal.PtrToStructure(mediaType.formatPtr, header);
          width = header.BmiHeader.Width;
          height = header.BmiHeader.Height;
        }
        else if (mediaType.formatType == FormatType.VideoInfo2)
        {
          VideoInfoHeader2 header = new VideoInfoHeader2();

          Marshal.PtrToStructure(mediaType.formatPtr, header);
          width = header.BmiHeader.Width;
          height = header.BmiHeader.Height;

        }

        currentFormat = VideoFormats.Where(videoFormat => videoFormat.Width == width && videoFormat.Height == height).FirstOrDefault();

      }

      // When a saved string exists for this device, it overrides the detected format. If the saved
      // string matches nothing, CurrentVideoFormat is left as it was; if the lookup throws, the
      // detected format is used.
      if (usingSquidVideo && !string.IsNullOrEmpty(this.mLT1000VideoFormat))
      {
        if (currentFormat != null && currentFormat.DisplayString == mLT1000VideoFormat)
        {
          // Assigning the property runs currentVideoFormatChanged, which saves the string again.
          CurrentVideoFormat = currentFormat;
          return;
        }
        else
        {
          try
          {
            VideoFormat prevFormat = VideoFormats.Where(i => i.DisplayString == mLT1000VideoFormat).SingleOrDefault();

            if (prevFormat != null)
            {
              CurrentVideoFormat = prevFormat;
            }
          }
          catch (Exception ex)
          {
            Trace.WriteLine("Error setting previous video capture format: " + ex.Message);
            CurrentVideoFormat = currentFormat;
          }
        }
      }
      else
      {
        CurrentVideoFormat = currentFormat;
      }
    }

    /// <summary>
    /// Setup the capture device's camera capabilities
    /// </summary>
    private void setupCameraAdjustmentCapabilities()
    {
      // The cast throws when the capture filter lacks IAMVideoProcAmp; the catch then marks
      // adjustments unsupported. The flag becomes true only after all five properties are
      // configured.
      try
      {
        this._supportsCameraAdjustments = false;
        this._videoProcessingAmp = (IAMVideoProcAmp)this._captureDevice;

        // Configure each camera adjustment
        this.configureCameraAdjustment(VideoProcAmpProperty.Brightness);
        this.configureCameraAdjustment(VideoProcAmpProperty.Contrast);
        this.configureCameraAdjustment(VideoProcAmpProperty.Hue);
        this.configureCameraAdjustment(VideoProcAmpProperty.Saturation);
        this.configureCameraAdjustment(VideoProcAmpProperty.Sharpness);
        this._supportsCameraAdjustments = true;
      }
      catch
      {
        this._supportsCameraAdjustments = false;
        this._videoProcessingAmp = null;
      }
    }

    /// <summary>
    /// Builds the user recording graph: bridge source video, then encoder, then mux input 0, then
    /// file writer; audio is added when present. Returns without building when no bridge exists,
    /// frees the graph on a null path, and keeps the current graph when the path is unchanged.
    /// </summary>
    private void setUserRecordFilePath(string filePath)
    {
      if (this._userBridge == null)
      {
        return;
      }

      if (filePath == null)
      {
        this.freeUserCaptureResources();
        return;
      }

      // Reusing the graph for the same path means repeated starts after a stop do not rebuild it.
      // Stopping frees it, however, which resets the path.
      if (filePath == _currentUserFilePath)
      {
        return;
      }

      try
      {
        this.freeUserCaptureResources();
        this._userCaptureGraph = new FilterGraph() as IGraphBuilder;

        this.m_failureMode = MediaFailureMode.ErrorAddingSourceToUserBridge;
        // InsertSourceFilter creates the recording graph's source filter, paired with the sink
        // already in the preview graph.
        int hr = this._userBridge.InsertSourceFilter(this._userBridgeInputFilter, this._userCaptureGraph, out this._userBridgeOutputFilter);
        this.CheckDsReturnValue("setUserRecordFilePath", hr);

        this.CreateLogEntry(ErrorSeverity.InformationalDebug, "setUserRecordFilePath", "Inserted source filter to user bridge.");

        // Create the muxer
        this._userCaptureMuxer = new AviMuxClass() as IBaseFilter;
        this.CreateLogEntry(ErrorSeverity.InformationalDebug, "setUserRecordFilePath", "Created AviMux.");

        this.CheckDsReturnValue(
          "setUserRecordFilePath(createMux)",
          _userCaptureGraph.AddFilter(this._userCaptureMuxer, "TaldaVo AviMux - User"));

        this.CreateLogEntry(ErrorSeverity.InformationalDebug, "setUserRecordFilePath", "Added avimux filter to user capture graph.");

        this._userCaptureFileSink = FilterGraphTools.AddFilterByName(
          this._userCaptureGraph,
          FilterCategory.LegacyAmFilterCategory,
          "File writer");

        // The file writer filter is cast to IFileSinkFilter2 to set the output path.
        this.CreateLogEntry(ErrorSeverity.InformationalDebug, "setUserRecordFilePath", "Added file writer filter to user capture graph.");

        ((IFileSinkFilter2)this._userCaptureFileSink).SetFileName(filePath, null);

        this.CreateLogEntry(ErrorSeverity.InformationalDebug, "setUserRecordFilePath", "File writer user file name set to " + filePath);

        // AddFfdShowEncoderToGraph supplies the user video encoder.
        this._userVideoEncoder = this.AddFfdShowEncoderToGraph(this._userCaptureGraph);

        this.m_failureMode = MediaFailureMode.ErrorHookingUserBridgeVideoToEncoder;
        IPin dshowSourcePin = DsFindPin.ByDirection(this._userBridgeOutputFilter, PinDirection.Output, 0);
        IPin encoderIn = DsFindPin.ByDirection(this._userVideoEncoder, PinDirection.Input, 0);

        hr = this._userCaptureGraph.Connect(dshowSourcePin, encoderIn);
        this.CheckDsReturnValue("setUserRecordFilePath(source<->compressor)", hr);

        Marshal.ReleaseComObject(dshowSourcePin);
        Marshal.ReleaseComObject(encoderIn);

        this.m_failureMode = MediaFailureMode.ErrorHookingUserBridgeVideoEncoderToMuxer;
        IPin encoderOut = DsFindPin.ByDirection(this._userVideoEncoder, PinDirection.Output, 0);
        IPin muxIn = DsFindPin.ByDirection(this._userCaptureMuxer, PinDirection.Input, 0);

        hr = _userCaptureGraph.Connect(encoderOut, muxIn);
        this.CheckDsReturnValue("setUserRecordFilePath(compressor<->mux)", hr);

        Marshal.ReleaseComObject(encoderOut);
        Marshal.ReleaseComObject(muxIn);

        this.m_failureMode = MediaFailureMode.ErrorHookingUserMuxerToFileWriter;
        IPin muxOut = DsFindPin.ByDirection(this._userCaptureMuxer, PinDirection.Output, 0);
        IPin writeIn = DsFindPin.ByDirection(this._userCaptureFileSink, PinDirection.Input, 0);

        hr = _userCaptureGraph.Connect(muxOut, writeIn);
        this.CheckDsReturnValue("setUserRecordFilePath(mux<->writer)", hr);

        Marshal.ReleaseComObject(muxOut);
        Marshal.ReleaseComObject(writeIn);

        // Audio is wired when a separate audio filter or the on-device audio path exists. The
        // audio encoder is found by name, and if it is absent, bridge audio goes straight into mux
        // input 1.
        if (this._audioCaptureDevice != null || this.usingSquidAudio)
        {

          // add encoder
          this._userAudioEncoder = FilterGraphTools.AddFilterByName(this._userCaptureGraph, FilterCategory.AudioCompressorCategory, "PCM");


          if (this._userAudioEncoder != null)
          {
            this.m_failureMode = MediaFailureMode.ErrorHookingUserBridgeAudioToEncoder;
            IPin abOut = DsFindPin.ByDirection(this._userBridgeOutputFilter, PinDirection.Output, 1);
            IPin abIn = DsFindPin.ByDirection(this._userAudioEncoder, PinDirection.Input, 0);
            hr = this._userCaptureGraph.Connect(abOut, abIn);
            this.CheckDsReturnValue("setUserRecordFilePath(ab<->enc)", hr);

            Marshal.ReleaseComObject(abOut);
            Marshal.ReleaseComObject(abIn);



            // hook up encoder to mux
            IPin encOut = DsFindPin.ByDirection(this._userAudioEncoder, PinDirection.Output, 0);

            // The encoder's output format is set before it is connected to the muxer, so the
            // connection uses that format.
            this.setAudioQualitySettings(encOut);

            IPin mIn = DsFindPin.ByDirection(this._userCaptureMuxer, PinDirection.Input, 1);

            this.m_failureMode = MediaFailureMode.ErrorHookingUserAudioEncoderToMuxer;
            hr = this._userCaptureGraph.Connect(encOut, mIn);
            this.CheckDsReturnValue("setUserRecordFilePath(enc<->mux)", hr);


            Marshal.ReleaseComObject(mIn);
            Marshal.ReleaseComObject(encOut);
          }
          else
          {
            this.m_failureMode = MediaFailureMode.ErrorHookingUserAudioBridgeToMuxer;
            IPin abOut = DsFindPin.ByDirection(this._userBridgeOutputFilter, PinDirection.Output, 1);
            IPin mIn = DsFindPin.ByDirection(this._userCaptureMuxer, PinDirection.Input, 1);
            hr = this._userCaptureGraph.Connect(abOut, mIn);
            this.CheckDsReturnValue("setUserRecordFilePath(ab<->mux)", hr);

            Marshal.ReleaseComObject(abOut);
            Marshal.ReleaseComObject(mIn);
          }
        }

        if (this._audioCaptureDevice != null || this.usingSquidAudio)
        {
          IConfigAviMux muxConfig = this._userCaptureMuxer as IConfigAviMux;

          if (muxConfig != null)
          {
            // IConfigAviMux.SetMasterStream(1) makes the audio stream, mux input 1, the stream
            // that the others are timed against.
            muxConfig.SetMasterStream(1);
          }
        }

        // The path is recorded only after the whole graph is built, so a failed build is retried
        // on the next call with the same path.
        this._currentUserFilePath = filePath;
      }
      catch (Exception ex)
      {
        // Reports and logs the failure, releases the partial graph and rethrows. The Start caller
        // then leaves its recording flag false.
        OnMediaFailed(new MediaFailedEventArgs("Error setting up capture graph: " + ex.Message, ex, m_failureMode));
        this.CreateLogEntry(ex, "setUserRecordFilePath", "Error occurred setting up capture graph:  " + ex.Message);
        this.freeUserCaptureResources();
        throw;
      }
    }

    /// <summary>
    /// Mirrors setUserRecordFilePath for the autolog graph. The video encoder is found by name in
    /// the video compressor category, and qualitySetting sets its compression quality.
    /// </summary>
    private void setAutologRecordFilePath(string filePath, int qualitySetting)
    {
      if (this._autologBridge == null)
      {
        return;
      }

      if (filePath == null)
      {
        this.freeAutologCaptureResources();
        return;
      }

      if (filePath == _currentAutologFilePath)
      {
        return;
      }

      try
      {
        this.freeAutologCaptureResources();
        this._autologCaptureGraph = new FilterGraph() as IGraphBuilder;
        this.m_failureMode = MediaFailureMode.ErrorAddingSourceToAutologBridge;
        int hr = this._autologBridge.InsertSourceFilter(this._autologBridgeInputFilter, this._autologCaptureGraph, out this._autologBridgeOutputFilter);
        this.CheckDsReturnValue("setAutologRecordFilePath.m_autologBridge.InsertSourceFilter", hr);
        this.CreateLogEntry(ErrorSeverity.InformationalDebug, "setAutologRecordFilePath", "Inserted source filter to autolog bridge.");

        // Create the muxer
        this._autologCaptureMuxer = new AviMuxClass() as IBaseFilter;
        this.CreateLogEntry(ErrorSeverity.InformationalDebug, "setAutologRecordFilePath", "Created AviMux.");
        this.CheckDsReturnValue(
          "setAutologRecordFilePath(createMux)",
          _autologCaptureGraph.AddFilter(this._autologCaptureMuxer, "TaldaVo AviMux - Autolog"));

        this.CreateLogEntry(ErrorSeverity.InformationalDebug, "setAutologRecordFilePath", "Added avimux filter to autolog capture graph.");
        this._autologCaptureFileSink = FilterGraphTools.AddFilterByName(
          this._autologCaptureGraph,
          FilterCategory.LegacyAmFilterCategory,
          "File writer");

        this.CreateLogEntry(ErrorSeverity.InformationalDebug, "setAutologRecordFilePath", "Added file writer filter to autolog capture graph.");

        ((IFileSinkFilter2)this._autologCaptureFileSink).SetFileName(filePath, null);

        this.CreateLogEntry(ErrorSeverity.InformationalDebug, "setAutologRecordFilePath", "Autolog file writer file name set to " + filePath);

        // A null result here makes the pin lookup and connect below fail, which lands in the catch
        // block.
        this._autologVideoEncoder = FilterGraphTools.AddFilterByName(this._autologCaptureGraph, FilterCategory.VideoCompressorCategory, "MJPEG Compressor");

        IPin dshowSourcePin = DsFindPin.ByDirection(this._autologBridgeOutputFilter, PinDirection.Output, 0);
        IPin encoderIn = DsFindPin.ByDirection(this._autologVideoEncoder, PinDirection.Input, 0);

        this.m_failureMode = MediaFailureMode.ErrorHookingAutologBridgeVideoToEncoder;
        hr = this._autologCaptureGraph.Connect(dshowSourcePin, encoderIn);
        this.CheckDsReturnValue("setAutologRecordFilePath", hr);

        Marshal.ReleaseComObject(dshowSourcePin);
        Marshal.ReleaseComObject(encoderIn);

        this.m_failureMode = MediaFailureMode.ErrorHookingAutologBridgeVideoEncoderToMuxer;
        IPin encoderOut = DsFindPin.ByDirection(this._autologVideoEncoder, PinDirection.Output, 0);
        IPin muxIn = DsFindPin.ByDirection(this._autologCaptureMuxer, PinDirection.Input, 0);

        hr = this._autologCaptureGraph.Connect(encoderOut, muxIn);
        this.CheckDsReturnValue("setAutologRecordFilePath", hr);

        // set the video quality
        IAMVideoCompression compressor = encoderOut as IAMVideoCompression;

        if (compressor != null)
        {
          // qualitySetting is treated as a percentage; for example, 75 becomes a quality of 0.75
          // on the encoder's output pin. Pins without IAMVideoCompression are left as they are.
          compressor.put_Quality(((double)qualitySetting) / 100.0);
        }


        Marshal.ReleaseComObject(encoderOut);
        Marshal.ReleaseComObject(muxIn);

        // Attach avimux to file writer
        muxIn = DsFindPin.ByDirection(this._autologCaptureMuxer, PinDirection.Output, 0);
        IPin writeIn = DsFindPin.ByDirection(this._autologCaptureFileSink, PinDirection.Input, 0);

        this.m_failureMode = MediaFailureMode.ErrorHookingAutologMuxerToFileWriter;
        hr = this._autologCaptureGraph.Connect(muxIn, writeIn);
        this.CheckDsReturnValue("setAutologRecordFilePath", hr);

        Marshal.ReleaseComObject(muxIn);
        Marshal.ReleaseComObject(writeIn);


        if (this._audioCaptureDevice != null || this.usingSquidAudio)
        {
          // add encoder
          this._autologAudioEncoder = FilterGraphTools.AddFilterByName(this._autologCaptureGraph, FilterCategory.AudioCompressorCategory, "PCM");

          if (this._autologAudioEncoder != null)
          {
            this.m_failureMode = MediaFailureMode.ErrorHookingAutologBridgeAudioToEncoder;
            IPin abOut = DsFindPin.ByDirection(this._autologBridgeOutputFilter, PinDirection.Output, 1);
            IPin abIn = DsFindPin.ByDirection(this._autologAudioEncoder, PinDirection.Input, 0);
            hr = this._autologCaptureGraph.Connect(abOut, abIn);
            this.CheckDsReturnValue("setAutologRecordFilePath", hr);
            Marshal.ReleaseComObject(abOut);
            Marshal.ReleaseComObject(abIn);



            // hook up encoder to mux
            IPin encOut = DsFindPin.ByDirection(this._autologAudioEncoder, PinDirection.Output, 0);

            this.setAudioQualitySettings(encOut);

            IPin mIn = DsFindPin.ByDirection(this._autologCaptureMuxer, PinDirection.Input, 1);

            this.m_failureMode = MediaFailureMode.ErrorHookingAutologAudioEncoderToMuxer;
            hr = this._autologCaptureGraph.Connect(encOut, mIn);
            this.CheckDsReturnValue("setAutologRecordFilePath", hr);



            Marshal.ReleaseComObject(mIn);
            Marshal.ReleaseComObject(encOut);
          }
          else
          {
            IPin abOut = DsFindPin.ByDirection(this._autologBridgeOutputFilter, PinDirection.Output, 1);
            IPin mIn = DsFindPin.ByDirection(this._autologCaptureMuxer, PinDirection.Input, 1);

            this.m_failureMode = MediaFailureMode.ErrorHookingAutologAudioBridgeToMuxer;
            hr = this._autologCaptureGraph.Connect(abOut, mIn);
            this.CheckDsReturnValue("setAutologRecordFilePath", hr);

            Marshal.ReleaseComObject(abOut);
            Marshal.ReleaseComObject(mIn);
          }
        }


        // Audio becomes the mux master stream, as in the user graph.
        if (this._audioCaptureDevice != null || this.usingSquidAudio)
        {
          IConfigAviMux muxConfig = this._autologCaptureMuxer as IConfigAviMux;

          if (muxConfig != null)
          {
            muxConfig.SetMasterStream(1);
          }
        }

        this._currentAutologFilePath = filePath;
      }
      catch (Exception ex)
      {
        OnMediaFailed(new MediaFailedEventArgs("Error setting up autolog capture graph: " + ex.Message, ex, m_failureMode));
        this.CreateLogEntry(ex, "setAutologRecordFilePath", "Error occurred setting up autolog capture graph:  " + ex.Message);
        this.freeAutologCaptureResources();
        throw;
      }
    }

    /// <summary>
    /// Rewrites the pin's current format in place as uncompressed mono 16-bit at 44100 Hz. Block
    /// align is 1 channel × 16 bits / 8 = 2 bytes, and the byte rate is 44100 × 2 = 88200. Pins
    /// without IAMStreamConfig are left unchanged.
    /// </summary>
    private void setAudioQualitySettings(IPin audioOutPin)
    {
      IAMStreamConfig streamConfig = audioOutPin as IAMStreamConfig;

      if (streamConfig != null)
      {
        this.m_failureMode = MediaFailureMode.ErrorSettingAudioParameters;
        int hr;
        AMMediaType type;

        hr = streamConfig.GetFormat(out type);
        this.CheckDsReturnValue("setAutologRecordFilePath", hr);

        WaveFormatEx wf = new WaveFormatEx();

        Marshal.PtrToStructure(type.formatPtr, wf);
        wf.wFormatTag = 1;  // PCM
        wf.nChannels = 1;  // 16 bit Mono
        wf.nSamplesPerSec = 44100;
        wf.nAvgBytesPerSec = 88200;
        wf.nBlockAlign = 2;
        wf.wBitsPerSample = 16;
        wf.cbSize = 0;

        // StructureToPtr writes the edited header back into the media type's format block before
        // SetFormat applies it.
        Marshal.StructureToPtr(wf, type.formatPtr, true);

        hr = streamConfig.SetFormat(type);
        this.CheckDsReturnValue("setAutologRecordFilePath", hr);
      }
    }

    /// <summary>
    /// The property is set before rebuilding, so OpenSource finds a non-null CurrentVideoFormat and
    /// applies it instead of enumerating again.
    /// </summary>
    private void setVideoFormat(VideoFormat format)
    {
      this.CurrentVideoFormat = format;

      // SetSource(null) tears down the old graph before the same device is opened with the new
      // format.
      this.SetSource(null);
      this.SetSource(this.VideoCaptureDevice);
    }



    /// <summary>
    /// Stop Capture Graph for recording (creating the final file)
    /// </summary>
    private void stopUserCaptureGraph()
    {
      // Stops the user graph on a worker thread and waits at most 3000 ms for it to signal. A
      // thread still running after that is aborted. The event is closed and cleared in every case.
      this._userCaptureStopEvent = new AutoResetEvent(false);
      Thread stopThread = new Thread(this.stopUserRecordThread);

      try
      {
        stopThread.Start();

        this._userCaptureStopEvent.WaitOne(3000);

        if (stopThread.IsAlive)
        {
          stopThread.Abort();
        }
      }
      finally
      {
        this._userCaptureStopEvent.Close();
        this._userCaptureStopEvent = null;
      }
    }

    /// <summary>
    /// Stops the graph and then polls GetState until it reports Stopped, and signals the waiting
    /// caller afterward.
    /// </summary>
    private void stopUserRecordThread()
    {
      IMediaControl stopCaptureGraph = (IMediaControl)this._userCaptureGraph;
      stopCaptureGraph.Stop();

      FilterState fs;

      // The first GetState argument is a timeout in milliseconds, so each poll waits at most 2 ms.
      stopCaptureGraph.GetState(2, out fs);
      while (fs != FilterState.Stopped)
      {
        stopCaptureGraph.GetState(2, out fs);
      }

      this._userCaptureStopEvent.Set();
    }

    /// <summary>
    /// Same bounded stop as stopUserCaptureGraph, for the autolog graph.
    /// </summary>
    private void stopAutologCaptureGraph()
    {
      this._autologCaptureStopEvent = new AutoResetEvent(false);
      Thread stopThread = new Thread(this.stopAutologRecordThread);
      try
      {
        stopThread.Start();

        this._autologCaptureStopEvent.WaitOne(3000);

        if (stopThread.IsAlive)
        {
          stopThread.Abort();
        }
      }
      finally
      {
        this._autologCaptureStopEvent.Close();
        this._autologCaptureStopEvent = null;
      }
    }

    /// <summary>
    /// Same stop-and-poll loop as stopUserRecordThread, on the autolog graph.
    /// </summary>
    private void stopAutologRecordThread()
    {
      IMediaControl stopCaptureGraph = (IMediaControl)this._autologCaptureGraph;
      stopCaptureGraph.Stop();

      FilterState fs;

      stopCaptureGraph.GetState(2, out fs);
      while (fs != FilterState.Stopped)
      {
        stopCaptureGraph.GetState(2, out fs);
      }

      this._autologCaptureStopEvent.Set();
    }

    /// <summary>
    /// Frees all bookkeeping objects and unmanaged resources
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    protected override void FreeResources()
    {
      // MethodImplOptions.Synchronized locks on this instance, so concurrent teardown calls run
      // one after another. Source resources go first, and that step also stops both recordings.
      this.CreateLogEntry(ErrorSeverity.InformationalDiagnostic, "FreeResources", "Closing DirectShow graph");
      this.freeSourceResources();
      this.freeUserCaptureResources();
      this.freeAutologCaptureResources();
    }

    /// <summary>
    /// Frees all bookkeeping objects and unmanaged resources
    /// </summary>
    private void freeSourceResources()
    {
      // Make sure record is stopped
      this.StopUserVideoRecord();
      // Recording is stopped before any shared filter is released, because the Stop methods still
      // use the dropper and the bridges.
      this.StopAutologVideoRecord();


      if (this._frameDropperFilter != null)
      {
        // Make sure no more callbacks are received
        this._frameDropperFilter.RegisterAutologFrameCallback(null);
        // Callbacks are cleared before release so the dropper no longer calls into this object.
        this._frameDropperFilter.RegisterUserFrameCallback(null);

        Marshal.ReleaseComObject(_frameDropperFilter);
        _frameDropperFilter = null;
      }

      if (this._userBridge != null)
      {
        Marshal.ReleaseComObject(this._userBridge);
        this._userBridge = null;
      }

      if (this._userBridgeInputFilter != null)
      {
        Marshal.ReleaseComObject(this._userBridgeInputFilter);
        this._userBridgeInputFilter = null;
      }

      if (this._capturePin != null)
      {
        Marshal.ReleaseComObject(this._capturePin);
        this._capturePin = null;
      }

      if (this._captureDevice != null)
      {
        Marshal.ReleaseComObject(this._captureDevice);
        this._captureDevice = null;
      }
      // The VideoProcAmp interface is the same COM object as the capture filter, so it is only
      // cleared here, not released separately.
      this._videoProcessingAmp = null;


      // The base class teardown runs last, after this class's references are released.
      base.FreeResources();
    }

    /// <summary>
    /// Frees all bookkeeping objects and unmanaged resources
    /// </summary>
    private void freeUserCaptureResources()
    {
      // Make sure record is stopped
      this.StopUserVideoRecord();

      // Releases the user graph's filters and then the graph itself, and clears the path so the
      // next set call rebuilds. GC.Collect runs on every call, even when nothing was held.
      if (this._userCaptureMuxer != null)
      {
        Marshal.ReleaseComObject(this._userCaptureMuxer);
        this._userCaptureMuxer = null;
      }

      if (this._userCaptureFileSink != null)
      {
        Marshal.ReleaseComObject(this._userCaptureFileSink);
        this._userCaptureFileSink = null;
      }

      if (this._userVideoEncoder != null)
      {
        Marshal.ReleaseComObject(this._userVideoEncoder);
        this._userVideoEncoder = null;
      }

      if (this._userAudioEncoder != null)
      {
        Marshal.ReleaseComObject(this._userAudioEncoder);
        this._userAudioEncoder = null;
      }

      if (this._userBridgeOutputFilter != null)
      {
        Marshal.ReleaseComObject(this._userBridgeOutputFilter);
        this._userBridgeOutputFilter = null;
      }

      if (this._userCaptureGraph != null)
      {
        Marshal.ReleaseComObject(this._userCaptureGraph);
        this._userCaptureGraph = null;
      }

      this._currentUserFilePath = null;

      GC.Collect();
    }

    /// <summary>
    /// Free resources associated with the autolog player
    /// </summary>    
    private void freeAutologCaptureResources()
    {
      // Make sure record is stopped
      this.StopAutologVideoRecord();

      // Same release sequence as freeUserCaptureResources, for the autolog graph.
      if (this._autologCaptureMuxer != null)
      {
        Marshal.ReleaseComObject(this._autologCaptureMuxer);
        this._autologCaptureMuxer = null;
      }

      if (this._autologCaptureFileSink != null)
      {
        Marshal.ReleaseComObject(this._autologCaptureFileSink);
        this._autologCaptureFileSink = null;
      }

      if (this._autologVideoEncoder != null)
      {
        Marshal.ReleaseComObject(this._autologVideoEncoder);
        this._autologVideoEncoder = null;
      }

      if (this._autologAudioEncoder != null)
      {
        Marshal.ReleaseComObject(this._autologAudioEncoder);
        this._autologAudioEncoder = null;
      }

      if (this._autologBridgeOutputFilter != null)
      {
        Marshal.ReleaseComObject(this._autologBridgeOutputFilter);
        this._autologBridgeOutputFilter = null;
      }

      if (this._autologCaptureGraph != null)
      {
        Marshal.ReleaseComObject(this._autologCaptureGraph);
        this._autologCaptureGraph = null;
      }

      this._currentAutologFilePath = null;

      GC.Collect();
    }

    public void UserFrameDelivered(int frameNumber)
    {
      // Called through IFrameDeliverCallback with the dropper's frame number; the value is stored
      // as-is for UserFrameNumber.
      this._userFramesRendered = frameNumber;
    }

    public void AutologFrameDelivered(int frameNumber)
    {
      // Autolog counterpart of UserFrameDelivered, read through AutologFrameNumber.
      this._autologFramesRendered = frameNumber;
    }

    private void onChangingVideoFormat()
    {
      // Raised before SetVideoFormat stops the graph.
      if (this.ChangingVideoFormat != null)
      {
        this.ChangingVideoFormat(this, EventArgs.Empty);
      }
    }

    private void onVideoFormatChangeComplete()
    {
      // Raised from SetVideoFormat's finally block, so it fires even when the change failed.
      if (this.VideoFormatChangeComplete != null)
      {
        this.VideoFormatChangeComplete(this, EventArgs.Empty);
      }
    }

    #endregion Private methods

    #region Public constants

    /// <summary>
    /// Video encoder selections
    /// </summary>
    public enum VideoEncoder
    {
      /// <summary>
      /// MPEG-4 video encoder 
      /// </summary>
      Mpeg4
    }

    #endregion Public constants

    #region IDatabaseSerializable Members
    /// <summary>
    /// gets group name for database
    /// </summary>
    public string GroupName
    {
      get
      {
        // Group under which the settings store files this object's values.
        return "MediaPlayer.DirectShowCapture";
      }
    }


    /// <summary>
    /// sets property value
    /// </summary>
    /// <param name="propertyName"></param>
    /// <param name="propertyValue"></param>
    public void SetPropertyValue(string propertyName, string propertyValue)
    {
      // Only the saved format string is recognized; other names are ignored.
      if (propertyName == "mLT1000VideoFormat")
      {
        this.mLT1000VideoFormat = propertyValue;
      }
    }

    /// <summary>
    /// gets property value
    /// </summary>
    /// <returns></returns>
    public List<KeyValuePair<string, string>> GetPropertyValues()
    {
      // Returns one pair whose key matches SetPropertyValue, so a save followed by a load restores
      // the same format string.
      List<KeyValuePair<string, string>> retValues = new List<KeyValuePair<string, string>>();

      retValues.Add(new KeyValuePair<string, string>("mLT1000VideoFormat", this.mLT1000VideoFormat));
      return retValues;
    }
    #endregion
  }
}

namespace TaldaVo.ConnectLink.MediaPlayer
{
    /// <summary>
    /// The unit of a player's positions, from the graph's time format.
    /// </summary>
    public enum MediaPositionFormat
    {
        None,
        MediaTime,
        Frame,
        Field,
        Sample,
        Byte
    }

    public enum VideoRendererType
    {
        VideoMixingRenderer7,
        VideoMixingRenderer9
    }

    public enum CameraAdjustmentType
    {
        Brightness,
        Contrast,
        Hue,
        Saturation,
        Sharpness
    }

    /// <summary>
    /// One video processing amplifier setting of a capture device, with its range.
    /// </summary>
    public class CameraAdjustmentSetting
    {
        public CameraAdjustmentType SettingType { get; set; }
        public bool IsSupported { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public int Default { get; set; }
        public int Delta { get; set; }
        public int Value { get; set; }
    }

    /// <summary>
    /// What the graph's seeking interface allows.
    /// </summary>
    public class MediaCapabilities
    {
        public bool CanGetCurrentPosition { get; set; }
        public bool CanGetDuration { get; set; }
        public bool CanGetStopPosition { get; set; }
        public bool CanPlayBackwards { get; set; }
        public bool CanSeekAbsolute { get; set; }
        public bool CanSeekBackwards { get; set; }
        public bool CanSeekForwards { get; set; }
    }

    /// <summary>
    /// What a player learnt of its media when the graph was built.
    /// </summary>
    public class MediaFileInfo
    {
        public bool HasAudio { get; set; }
        public bool HasVideo { get; set; }
        public int VideoWidth { get; set; }
        public int VideoHeight { get; set; }
        public long MediaTimePerFrame { get; set; }
        public long NumberOfFrames { get; set; }
        public string MediaMajorType { get; set; }
        public string MediaSubType { get; set; }
        public string VideoFormat { get; set; }
        public bool VideoCompression { get; set; }
        public bool TimeCompression { get; set; }
    }

    public enum MediaFailureMode
    {
        None,
        Unknown,
        AddVideoRendererFailed,
        DirectDrawOverlayRenderingFailed,
        ErrorAddingAudioToAutologGmfBridge,
        ErrorAddingSampleGrabber,
        ErrorAddingSourceSinkToAutologGmfBridge,
        ErrorAddingSourceSinkToUserGmfBridge,
        ErrorAddingSourceToAutologBridge,
        ErrorAddingSourceToUserBridge,
        ErrorAddingVideoCaptureDevice,
        ErrorAddingVideoToAutologGmfBridge,
        ErrorAddingVideoToUserGmfBridge,
        ErrorCallingDirectDraw,
        ErrorConfiguringSquidCrossbar,
        ErrorCreatingAudioCaptureSource,
        ErrorCreatingAutologGmfBridge,
        ErrorCreatingCaptureGraphBuilder,
        ErrorCreatingTaldaVoFrameDropper,
        ErrorCreatingUserGmfBridge,
        ErrorFindingAudioOutPinOnAudioCaptureSource,
        ErrorFindingFfdshowDecoder,
        ErrorFrameStepping,
        ErrorHookingAutologAudioBridgeToMuxer,
        ErrorHookingAutologAudioEncoderToMuxer,
        ErrorHookingAutologBridgeAudioToEncoder,
        ErrorHookingAutologBridgeVideoEncoderToMuxer,
        ErrorHookingAutologBridgeVideoToEncoder,
        ErrorHookingAutologMuxerToFileWriter,
        ErrorHookingCaptureDeviceToFrameDropper,
        ErrorHookingDemuxToFfdshowDecoder,
        ErrorHookingDemuxToVideoRenderer,
        ErrorHookingFfdshowDecoderToVideoRenderer,
        ErrorHookingFrameDropperAudioToAutologBridge,
        ErrorHookingFrameDropperAudioToUserBridge,
        ErrorHookingFrameDropperToAutologBridge,
        ErrorHookingFrameDropperToUserBridge,
        ErrorHookingPreviewPinToSampleGrabber,
        ErrorHookingPreviewPinToVideoRenderer,
        ErrorHookingSampleGrabberToVideoRenderer,
        ErrorHookingSampleGrabberToVideoSource,
        ErrorHookingSquidAudioToFrameDropper,
        ErrorHookingSquidCrossbarToDeviceAudioInputPin,
        ErrorHookingSquidCrossbarToDeviceVideoInputPin,
        ErrorHookingUserAudioBridgeToMuxer,
        ErrorHookingUserAudioEncoderToMuxer,
        ErrorHookingUserBridgeAudioToEncoder,
        ErrorHookingUserBridgeVideoEncoderToMuxer,
        ErrorHookingUserBridgeVideoToEncoder,
        ErrorHookingUserMuxerToFileWriter,
        ErrorRenderingAudio,
        ErrorRetrievingCapturePin,
        ErrorRetrievingFrameNumber,
        ErrorRetrievingSeekingCapabilities,
        ErrorRunningAutologCaptureGraph,
        ErrorRunningUserCaptureGraph,
        ErrorSeekingVideo,
        ErrorSettingAudioParameters,
        ErrorSettingPlaybackRate,
        ErrorSettingSquidVideoFormatGraphBuild,
        ErrorStoppingAutologCaptureGraph,
        ErrorStoppingUserCaptureGraph,
        FailedToGetOutputPin,
        MediaPauseFailed,
        MediaPlayFailed,
        RendererNotConnected,
        SourceFileNotFound,
        UnableToAddSource,
        UnableToCreateGraphBuilder,
        UnableToGetRenderMediaType,
        VideoRendererCreationFailed
    }
}

using System;
using DirectShowLib;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Hardware;
using TaldaVo.ConnectLink.MediaPlayer.Players;

namespace TaldaVo.ConnectLink.MediaPlayer.Controls
{
    /// <summary>
    /// The camera control: a capture element whose devices are kept until it is powered on, with
    /// the user and autolog recordings (their start count and time), mute, the NTSC/PAL switch
    /// and the adjustments panel.
    /// </summary>
    public class D3dVideoCaptureControl : MediaCaptureElement
    {
        public enum PowerButtonState
        {
            Off,
            On
        }

        public enum VideoFormatType
        {
            Ntsc,
            Pal
        }

        private VideoCaptureDevice m_videoCaptureDevice;
        private AudioInputDevice m_audioInputDevice;

        public event EventHandler<GraphStopEventArgs> RecordGraphStopped;
        public event EventHandler UserRecordStopRequested;
        public event EventHandler AutologRecordStopRequested;

        public PowerButtonState PowerState { get; private set; }

        public new VideoCaptureDevice VideoCaptureDevice
        {
            get { return m_videoCaptureDevice; }
            set
            {
                m_videoCaptureDevice = value;
                base.VideoCaptureDevice = value;
            }
        }

        public new AudioInputDevice AudioInputDevice
        {
            get { return m_audioInputDevice; }
            set
            {
                m_audioInputDevice = value;
                base.AudioInputDevice = value;
            }
        }

        public int UserStartCount { get; private set; }
        public DateTime UserStartTime { get; private set; }
        public int AutologStartCount { get; private set; }
        public DateTime AutologStartTime { get; private set; }

        public int UserFrameNumber
        {
            get { return CapturePlayer.UserFrameNumber; }
        }

        public int AutologFrameNumber
        {
            get { return CapturePlayer.AutologFrameNumber; }
        }

        public int VideoWidth
        {
            get { return MediaPlayer == null ? 0 : MediaPlayer.NaturalVideoWidth; }
        }

        public int VideoHeight
        {
            get { return MediaPlayer == null ? 0 : MediaPlayer.NaturalVideoHeight; }
        }

        public bool Mute
        {
            get { return CapturePlayer != null && CapturePlayer.Mute; }
        }

        public bool IsRecordPaused
        {
            get { return CapturePlayer != null && CapturePlayer.IsRecordingPaused; }
        }

        /// <summary>
        /// PAL when the current format's standard is a PAL one, else NTSC.
        /// </summary>
        public VideoFormatType CurrentVideoFormat
        {
            get
            {
                VideoFormat format = CapturePlayer == null ? null : CapturePlayer.CurrentVideoFormat;
                return format != null && (format.VideoStandard & AnalogVideoStandard.PALMask) != 0 ? VideoFormatType.Pal : VideoFormatType.Ntsc;
            }
        }

        /// <summary>
        /// Creates the capture graph for the devices set and starts the preview.
        /// </summary>
        public void PowerOn()
        {
            if (!IsInitialized)
            {
                BeginInit();
                EndInit();
            }
            CapturePlayer.RecordGraphStopped -= capturePlayer_RecordGraphStopped;
            CapturePlayer.RecordGraphStopped += capturePlayer_RecordGraphStopped;
            CapturePlayer.SetCaptureDevices(m_videoCaptureDevice, m_audioInputDevice);
            PowerState = PowerButtonState.On;
        }

        /// <summary>
        /// Stops the preview and closes the graph; the devices are kept for the next PowerOn.
        /// </summary>
        public void PowerOff()
        {
            if (CapturePlayer != null)
            {
                Stop();
                CapturePlayer.SetCaptureDevices(null, null);
            }
            PowerState = PowerButtonState.Off;
        }

        public void SetToNTSC()
        {
            setVideoStandard(AnalogVideoStandard.NTSCMask);
        }

        public void SetToPAL()
        {
            setVideoStandard(AnalogVideoStandard.PALMask);
        }

        /// <summary>
        /// Mutes or unmutes the sound. Returns true when it is muted afterwards.
        /// </summary>
        public bool ToggleMute()
        {
            CapturePlayer.Mute = !CapturePlayer.Mute;
            return CapturePlayer.Mute;
        }

        public void UserRecordStart(string filePath, int startCount, DateTime startTime)
        {
            StartUserRecord(filePath);
            UserStartCount = startCount;
            // The time the graph started writing, which follows the time asked for.
            UserStartTime = CapturePlayer.UserVideoRecordStartTime == default(DateTime) ? startTime : CapturePlayer.UserVideoRecordStartTime;
        }

        public void UserRecordStop()
        {
            StopUserRecord();
            raise(UserRecordStopRequested);
        }

        public void AutologRecordStart(string filePath, VideoCodec codec, int startCount, DateTime startTime, int qualitySetting)
        {
            StartAutologRecord(filePath, codec, qualitySetting);
            AutologStartCount = startCount;
            AutologStartTime = startTime;
        }

        public void AutologRecordStop()
        {
            StopAutologRecord();
            raise(AutologRecordStopRequested);
        }

        public CaptureVideoAdjustmentsControl GetVideoAdjustControl()
        {
            return new CaptureVideoAdjustmentsControl { DataContext = CapturePlayer };
        }

        /// <summary>
        /// Selects the first format of the device whose standard lies in the mask.
        /// </summary>
        private void setVideoStandard(AnalogVideoStandard mask)
        {
            if (CapturePlayer == null || CapturePlayer.VideoFormats == null)
            {
                return;
            }
            foreach (VideoFormat format in CapturePlayer.VideoFormats)
            {
                if ((format.VideoStandard & mask) != 0)
                {
                    CapturePlayer.SetVideoFormat(format);
                    return;
                }
            }
        }

        private void capturePlayer_RecordGraphStopped(object sender, GraphStopEventArgs e)
        {
            EventHandler<GraphStopEventArgs> handler = RecordGraphStopped;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}

/*
 * Wraps a transcoder's media description of one file and turns its optional values into display
 * numbers and strings, giving zero or a localized "Unknown" when a value is missing. It also holds
 * a set of video optimization settings whose setters each raise a shared flag recording that at
 * least one setting was assigned. The stream lists are rebuilt from m_info.Streams on every read
 * by filtering on stream type. The descriptive string properties then read only the first video or
 * audio stream from those lists, and nothing is cached between reads.
 */
using System.Collections.ObjectModel;

using static TaldaVo.ConnectLink.Common.Video.Transcoder;

namespace TaldaVo.ConnectLink.Common.Video
{
    public class VideoFileInfo : Data.MediaFileInfo
    {

        /// <summary>
        /// Set once in the constructor; every property in the Media File Info region reads through
        /// it.
        /// </summary>
        private readonly Transcoder.MediaInfo m_info;

        private int m_timeToStillFrameModeInSeconds;
        private int m_timeToPausedInSeconds;
        private int m_secondsPerFrameInStillFrameMode;
        private int m_frameQualityWhileMoving;
        private int m_frameQualityWhileIdle;
        private int m_paxelDeltaCutoff;
        private int m_numberOfPaxelsAboveDeltaCutoff;
        private int m_distanceTriggerInInches;
        /// <summary>
        /// Raised by every setter in the settings region and never cleared here, so it stays true
        /// even if a setting is later assigned back to 0.
        /// </summary>
        private bool m_optimizationSettingsLoaded;

        /// <summary>
        /// filePath and fileSizeInkBytes go to the base class unchanged, and info is stored as
        /// given.
        /// </summary>
        public VideoFileInfo(Transcoder.MediaInfo info, string filePath, float fileSizeInkBytes)
            : base(filePath, fileSizeInkBytes)
        {
            m_info = info;
        }

        #region Video Settings Management

        /// <summary>
        /// Whether any video optimization setting has been set
        /// </summary>
        public bool OptimizationSettingsLoaded
        {
            get { return m_optimizationSettingsLoaded; }
        }

        public int DistanceTriggerInInches
        {
            get { return m_distanceTriggerInInches; }
            // The setter takes any int with no range check and raises the loaded flag even when
            // the new value equals the old one; the other seven setters follow the same pattern.
            set
            {
                m_distanceTriggerInInches = value;
                m_optimizationSettingsLoaded = true;
            }
        }

        public int NumberOfPaxelsAboveDeltaCutoff
        {
            get { return m_numberOfPaxelsAboveDeltaCutoff; }
            set
            {
                m_numberOfPaxelsAboveDeltaCutoff = value;
                m_optimizationSettingsLoaded = true;
            }
        }

        public int PaxelDeltaCutoff
        {
            get { return m_paxelDeltaCutoff; }
            set
            {
                m_paxelDeltaCutoff = value;
                m_optimizationSettingsLoaded = true;
            }
        }

        public int FrameQualityWhileIdle
        {
            get { return m_frameQualityWhileIdle; }
            set
            {
                m_frameQualityWhileIdle = value;
                m_optimizationSettingsLoaded = true;
            }
        }

        public int FrameQualityWhileMoving
        {
            get { return m_frameQualityWhileMoving; }
            set
            {
                m_frameQualityWhileMoving = value;
                m_optimizationSettingsLoaded = true;
            }
        }

        public int SecondsPerFrameInStillFrameMode
        {
            get { return m_secondsPerFrameInStillFrameMode; }
            set
            {
                m_secondsPerFrameInStillFrameMode = value;
                m_optimizationSettingsLoaded = true;
            }
        }

        public int TimeToPausedInSeconds
        {
            get { return m_timeToPausedInSeconds; }
            set
            {
                m_timeToPausedInSeconds = value;
                m_optimizationSettingsLoaded = true;
            }
        }

        public int TimeToStillFrameModeInSeconds
        {
            get { return m_timeToStillFrameModeInSeconds; }
            set
            {
                m_timeToStillFrameModeInSeconds = value;
                m_optimizationSettingsLoaded = true;
            }
        }

        #endregion

        #region Media File Info

        public System.TimeSpan Duration
        {
            get
            {
                // A missing duration yields a zero TimeSpan, so callers cannot tell a missing
                // duration from a true zero. When a value is present, its Ticks are copied, so 90
                // seconds stays 900,000,000 ticks.
                if (m_info.Duration.HasValue)
                {
                    return new System.TimeSpan(m_info.Duration.Value.Ticks);
                }
                else
                {
                    return new System.TimeSpan(0);
                }
            }
        }

        public int BitRate_kbits
        {
            // A missing bit rate reads as 0 here, unlike BitRateString, which shows "Unknown" in
            // that case.
            get { return m_info.BitRate_kbits.HasValue == true ? m_info.BitRate_kbits.Value : 0; }
        }

        public string BitRateString
        {
            get
            {
                // Zero is treated like a missing value, so both show "Unknown"; a value of 128
                // gives "128 kb/s".
                if (m_info.BitRate_kbits.HasValue && m_info.BitRate_kbits.Value != 0)
                    return string.Format("{0} kb/s", m_info.BitRate_kbits.Value);
                else
                    return TaldaVo.ConnectLink.Common.Locale.LocaleSelector.GetValue("Unknown");
            }
        }

        public string Dimensions
        {
            get
            {
                // Each read of VideoStreams rebuilds the filtered list, so this check and the
                // indexing below filter the streams more than once. Only the first video stream is
                // used; with a 1920 by 1080 image the result is "1920 x 1080".
                if (VideoStreams != null && VideoStreams.Count > 0)
                {
                    StreamInfo info = VideoStreams[0];

                    if (info.VideoInfo.ImageSize != null)
                    {
                        return string.Format("{0} x {1}", info.VideoInfo.ImageSize.Width,
                            info.VideoInfo.ImageSize.Height);

                    }
                    else
                        return TaldaVo.ConnectLink.Common.Locale.LocaleSelector.GetValue("Unknown");
                }
                else
                    return TaldaVo.ConnectLink.Common.Locale.LocaleSelector.GetValue("Unknown");
            }
        }

        public string FramesPerSecond
        {
            get
            {
                if (VideoStreams != null && VideoStreams.Count > 0)
                {
                    StreamInfo info = VideoStreams[0];

                    // The rate is written with its default string form followed by the localized
                    // unit text, so a value of 30 gives "30" plus that unit.
                    if (info.VideoInfo.FramesPerSecond != null)
                    {
                        return string.Format("{0} {1}", info.VideoInfo.FramesPerSecond, TaldaVo.ConnectLink.Common.Locale.LocaleSelector.GetValue("VideoInfoFramesSecond"));
                    }
                    else
                        return TaldaVo.ConnectLink.Common.Locale.LocaleSelector.GetValue("Unknown");

                }
                else
                    return TaldaVo.ConnectLink.Common.Locale.LocaleSelector.GetValue("Unknown");
            }
        }

        public string VideoCodec
        {
            get
            {
                if (VideoStreams != null && VideoStreams.Count > 0)
                {
                    StreamInfo info = VideoStreams[0];

                    // The codec text is the enum member name of the first video stream's
                    // FormatType; Unknown falls back to the localized "Unknown" rather than the
                    // enum name.
                    if (info.FormatType != FormatType.Unknown)
                    {
                        return info.FormatType.ToString();
                    }
                    else
                        return TaldaVo.ConnectLink.Common.Locale.LocaleSelector.GetValue("Unknown");
                }
                else
                    return TaldaVo.ConnectLink.Common.Locale.LocaleSelector.GetValue("Unknown");
            }
        }

        public string AudioCodec
        {
            get
            {
                if (AudioStreams != null && AudioStreams.Count > 0)
                {
                    StreamInfo info = AudioStreams[0];

                    // Like VideoCodec, but for the first audio stream, with the same fallback for
                    // an Unknown format or when there are no audio streams.
                    if (info.FormatType != FormatType.Unknown)
                    {
                        return info.FormatType.ToString();
                    }
                    else
                        return TaldaVo.ConnectLink.Common.Locale.LocaleSelector.GetValue("Unknown");
                }
                else
                    return TaldaVo.ConnectLink.Common.Locale.LocaleSelector.GetValue("Unknown");
            }
        }

        public string AudioSamplingRate
        {
            get
            {
                if (AudioStreams != null && AudioStreams.Count > 0)
                {
                    StreamInfo info = AudioStreams[0];

                    // Works like FramesPerSecond, using the first audio stream; a rate of 44100
                    // gives "44100" followed by the localized Hz text.
                    if (info.AudioInfo.SamplingRate_Hz != null)
                    {
                        return string.Format("{0} {1}", info.AudioInfo.SamplingRate_Hz, TaldaVo.ConnectLink.Common.Locale.LocaleSelector.GetValue("AudioInfoHz"));
                    }
                    else
                        return TaldaVo.ConnectLink.Common.Locale.LocaleSelector.GetValue("Unknown");

                }
                else
                    return TaldaVo.ConnectLink.Common.Locale.LocaleSelector.GetValue("Unknown");
            }
        }

        public ReadOnlyCollection<StreamInfo> VideoStreams
        {
            get
            {
                // A new list is built on every read, so each caller gets a separate snapshot in
                // the order of m_info.Streams, and the read-only wrapper keeps callers from
                // changing it.
                System.Collections.Generic.List<StreamInfo> streams = new System.Collections.Generic.List<StreamInfo>();
                foreach (StreamInfo stream in m_info.Streams)
                {
                    // Only streams marked Video are kept; audio and any other stream types are
                    // skipped.
                    if (stream.StreamType == StreamType.Video)
                        streams.Add(stream);
                }

                return new System.Collections.ObjectModel.ReadOnlyCollection<StreamInfo>(streams);
            }
        }

        public ReadOnlyCollection<StreamInfo> AudioStreams
        {
            get
            {
                System.Collections.Generic.List<StreamInfo> streams = new System.Collections.Generic.List<StreamInfo>();
                foreach (StreamInfo stream in m_info.Streams)
                {
                    // Mirrors VideoStreams, keeping only streams marked Audio.
                    if (stream.StreamType == StreamType.Audio)
                        streams.Add(stream);
                }

                return new System.Collections.ObjectModel.ReadOnlyCollection<StreamInfo>(streams);
            }
        }

        public ReadOnlyCollection<StreamInfo> AllStreams
        {
            get
            {
                System.Collections.Generic.List<StreamInfo> streams = new System.Collections.Generic.List<StreamInfo>();
                // Copies every stream with no filtering, so this list holds the video and audio
                // streams plus any stream of another type.
                foreach (StreamInfo stream in m_info.Streams)
                {
                    streams.Add(stream);
                }

                return new System.Collections.ObjectModel.ReadOnlyCollection<StreamInfo>(streams);
            }
        }
        #endregion

    }
}

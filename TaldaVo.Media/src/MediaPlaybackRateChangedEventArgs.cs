using System;

namespace TaldaVo.Media
{
    /// <summary>
    /// EventArgs which indicates that the media playback rate has changed.
    /// </summary>
    public class MediaPlaybackRateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The rate as sent to the graph, already divided by RATE_SCALE, so 1.0 is normal speed.
        /// </summary>
        public MediaPlaybackRateChangedEventArgs(Double playbackRate)
        {
            PlaybackRate = playbackRate;
        }

        public double PlaybackRate { get; private set; }
    }
}

using System;

namespace TaldaVo.Media
{
    /// <summary>
    /// EventArgs which indicates that the media playback position has changed.
    /// </summary>
    public class MediaPlaybackPositionChangedEventArgs : EventArgs
    {
        public MediaPlaybackPositionChangedEventArgs(long newPosition)
        {
            PositionInMediaUnits = newPosition;
        }

        /// <summary>
        /// Position in 100-nanosecond media units.
        /// </summary>
        public long PositionInMediaUnits { get; private set; }

        /// <summary>
        /// This is derived on each read. For example, 5,000,000 units gives 0.5 seconds.
        /// </summary>
        public double PositionInSeconds
        {
            get { return MediaUtilities.MediaTimeToSeconds(PositionInMediaUnits); }
        }
    }
}

using System;

namespace TaldaVo.Media
{
    /// <summary>
    /// EventArgs which indicates that the duration of a media has changed.
    /// </summary>
    public class MediaDurationChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MediaDurationChangedEventArgs"/> class.
        /// </summary>
        public MediaDurationChangedEventArgs(long newDuration)
        {
            // The duration is in 100-nanosecond media units, as read from the graph.
            DurationInMediaUnits = newDuration;
        }

        /// <summary>
        /// The new valur for the Duration value of a media file.
        /// </summary>
        public long DurationInMediaUnits { get; private set; }

        /// <summary>
        /// The new valur for the Duration value of a media file.
        /// </summary>
        public double DurationInSeconds
        {
            // This is computed on each read. For example, 25,000,000 units gives 2.5 seconds.
            get { return MediaUtilities.MediaTimeToSeconds(DurationInMediaUnits); }
        }
    }
}

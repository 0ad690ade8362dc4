namespace TaldaVo.Media
{
    /// <summary>
    ///     Describes the state of the media player
    /// </summary>
    public enum MediaPlayerState
    {
        /// <summary>
        ///     The media has not been loaded.
        /// </summary>
        Unloaded = 0,

        /// <summary>
        ///     The media has been loaded.
        /// </summary>
        Loaded = 1,

        /// <summary>
        ///     The media has been playing.
        /// </summary>
        Playing = 2,

        /// <summary>
        ///     The media has been paused.
        /// </summary>
        Paused = 3,

        /// <summary>
        ///     The media has been stoped.
        /// </summary>
        Stopped = 4,
        
        /// <summary>
        ///     The media has been played to completion.
        /// </summary>
        Completed = 5,

        /// <summary>
        ///     The media has failed to open or play.
        /// </summary>
        Error = 6
    }
}

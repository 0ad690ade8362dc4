using TaldaVo.ConnectLink.Common;

namespace TaldaVo.ConnectLink.MediaPlayer.Controls
{
    /// <summary>
    /// Provides a convenient way to create an instance of an IMediaPlayer.
    /// </summary>
    internal static class MediaControlFactory
    {
        /// <summary>
        /// Creates an instance of a class that implements IDirectShowMediaControl.
        /// </summary>
        /// <param name="displayMode">The type of IMediaPlayer to create.</param>
        /// <returns>An instance of a class that implements IDirectShowMediaControl.</returns>
        public static IDirectShowMediaControl GetMediaControl(MediaDisplayMode displayMode)
        {
            // Every mode not listed here yields null, so callers must handle a null control rather
            // than expect an exception.
            switch(displayMode)
            {
                case MediaDisplayMode.D3dImage:
                    return new D3dMediaElement();
                case MediaDisplayMode.SoftwareRendered:
                    return new SoftwareMediaElement();
                case MediaDisplayMode.HostedWindow:
                    return new HostedMediaElement();
                default:
                    return null;
            }
        }
    }
}

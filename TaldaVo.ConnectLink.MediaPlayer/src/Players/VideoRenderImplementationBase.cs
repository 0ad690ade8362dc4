/*
 * Defines the exception raised when a video renderer connection fails and an abstract base class
 * for the renderer strategies. The base class gives no-op defaults for the optional steps, so
 * subclasses only override what they need. It also defines a factory that chooses the concrete
 * implementation for a MediaDisplayMode.
 */
using System;
using System.Windows;
using DirectShowLib;
using TaldaVo.ConnectLink.Common;
using TaldaVo.Common;

namespace TaldaVo.ConnectLink.MediaPlayer.Players
{
    public class VideoRenderConnectionFailedException : Exception
    {
        public VideoRenderConnectionFailedException()
        {
        }

        public VideoRenderConnectionFailedException(string message) : base(message)
        {
        }

        public VideoRenderConnectionFailedException(string message, Exception innerException) : base(message,
            innerException)
        {
        }
    }

    /// <summary>
    /// Subclasses must supply CreateVideoRenderer and FreeVideoResources; every other member has an
    /// empty default.
    /// </summary>
    public abstract class VideoRenderImplementationBase : DirectShowUtilBase, IVideoRenderImplementation
    {
        /// <summary>
        /// The log name carries the display mode, so D3dImage logs as "D3dImage VideoRenderer".
        /// </summary>
        protected VideoRenderImplementationBase(MediaDisplayMode displayMode) : base(LoggingLibrary.MediaPlayer,
            displayMode + " VideoRenderer")
        {
        }

        public abstract IBaseFilter CreateVideoRenderer(MediaPlayerBase mediaPlayer);

        public virtual void AddAdditionalFilters(MediaPlayerBase mediaPlayer)
        {
        }

        public abstract void FreeVideoResources();

        public virtual void Close()
        {
        }

        public virtual void FreeResources()
        {
        }

        public virtual void GetSnapshot(MediaPlayerBase mediaPlayer)
        {
        }

        /// <summary>
        /// The default returns null, so callers must treat null as meaning no frame was grabbed.
        /// </summary>
        public virtual ImageInfo VideoGrab(MediaPlayerBase mediaPlayer)
        {
            return null;
        }

        public virtual void PrepareForPlayback()
        {
        }
    }

    internal static class VideoRenderImplementationFactory
    {
        public static IVideoRenderImplementation GetVideoRenderImplementation(MediaDisplayMode displayMode)
        {
            // MediaDisplayMode.None still returns a real null-renderer object. Only a value
            // outside the four cases, such as a cast integer, reaches default and returns null, so
            // callers must check for it.
            switch (displayMode)
            {
                case MediaDisplayMode.D3dImage:
                    return new D3DRenderImplementation();

                case MediaDisplayMode.SoftwareRendered:
                    return new SoftwareRenderImplementation();

                case MediaDisplayMode.HostedWindow:
                    return new HostedWindowRenderImplementation();

                case MediaDisplayMode.None:
                    return new NullRenderImplementation();

                default:
                    return null;
            }
        }
    }
}

/*
 * A video render strategy that does nothing: every method is empty, and both the renderer and the
 * grabbed image come back null, so a player using it builds no video output.
 */
using DirectShowLib;

namespace TaldaVo.ConnectLink.MediaPlayer.Players
{
    public class NullRenderImplementation : IVideoRenderImplementation
    {
        #region IVideoRenderImplementation Members

        public void AddAdditionalFilters(TaldaVo.ConnectLink.MediaPlayer.Players.MediaPlayerBase mediaPlayer)
        {
        }

        public void Close()
        {
        }

        /// <summary>
        /// Callers receive null here and have to cope with a graph that has no video renderer.
        /// </summary>
        public IBaseFilter CreateVideoRenderer(TaldaVo.ConnectLink.MediaPlayer.Players.MediaPlayerBase mediaPlayer)
        {
            return null;
        }

        public void FreeVideoResources()
        {
        }

        public void FreeResources()
        {
        }

        public void GetSnapshot(TaldaVo.ConnectLink.MediaPlayer.Players.MediaPlayerBase mediaPlayer)
        {
        }

        public ImageInfo VideoGrab(TaldaVo.ConnectLink.MediaPlayer.Players.MediaPlayerBase mediaPlayer)
        {
            return null;
        }

        public void PrepareForPlayback()
        {
        }

        #endregion
    }
}

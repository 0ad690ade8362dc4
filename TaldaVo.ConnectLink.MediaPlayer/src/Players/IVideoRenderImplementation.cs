using DirectShowLib;

namespace TaldaVo.ConnectLink.MediaPlayer.Players
{
    /// <summary>
    /// How a player's graph renders video for one display mode: it creates the renderer, adds
    /// the filters it needs and takes snapshots from it.
    /// </summary>
    public interface IVideoRenderImplementation
    {
        IBaseFilter CreateVideoRenderer(MediaPlayerBase mediaPlayer);
        void AddAdditionalFilters(MediaPlayerBase mediaPlayer);
        void FreeVideoResources();
        void Close();
        void FreeResources();
        void GetSnapshot(MediaPlayerBase mediaPlayer);
        ImageInfo VideoGrab(MediaPlayerBase mediaPlayer);
        void PrepareForPlayback();
    }
}

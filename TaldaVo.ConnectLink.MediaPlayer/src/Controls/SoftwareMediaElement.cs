using TaldaVo.ConnectLink.MediaPlayer.Players;

namespace TaldaVo.ConnectLink.MediaPlayer.Controls
{
    /// <summary>
    /// The display for software rendering: the hosted panel is handed to the player's
    /// SoftwareRenderImplementation, which owns the video window and grabs frames.
    /// </summary>
    public class SoftwareMediaElement : HostedMediaElement
    {
        public override void SetMediaPlayer(MediaPlayerBase mediaPlayer)
        {
            setMediaPlayerOverride(mediaPlayer);
            SoftwareRenderImplementation impl = mediaPlayer.RenderImplementation as SoftwareRenderImplementation;
            impl.SetDisplayControl(DisplayControl);
        }
    }
}

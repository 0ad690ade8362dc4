// Stand-in for the Direct3D renderer (VMR9 drawing into Direct3D surfaces shown by a D3DImage),
// which is not rebuilt: it renders as the hosted window does, with VMR9 where present, so the
// DirectX display mode plays, seeks and takes snapshots.
namespace TaldaVo.ConnectLink.MediaPlayer.Players
{
    public class D3DRenderImplementation : HostedWindowRenderImplementation
    {
    }
}

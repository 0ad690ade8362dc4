// Stand-in for the Direct3D display (a D3DImage fed by the Direct3D renderer), which is not
// rebuilt: it is the hosted window display, paired with D3DRenderImplementation.
namespace TaldaVo.ConnectLink.MediaPlayer.Controls
{
    public class D3dMediaElement : HostedMediaElement
    {
    }
}

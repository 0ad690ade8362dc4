using DirectShowLib;

namespace TaldaVo.ConnectLink.MediaPlayer.Players
{
    /// <summary>
    ///   http://msdn.microsoft.com/en-us/library/bb172602(v=vs.85).aspx
    /// </summary>
    /// <remarks>
    ///   Part of Direct3D9 (d3d9.h)
    /// </remarks>
    public class D3dCaps2
    {
        /// <summary>
        /// Held as long so the high-bit flag stays positive instead of turning negative as an int.
        /// </summary>
        public const long D3DCAPS2_CANSHARERESOURCE = (long) 0x80000000;
    }
}

namespace TaldaVo.ConnectLink.MediaPlayer
{
    /// <summary>
    /// The HRESULTs that the players compare graph calls with.
    /// </summary>
    internal static class NativeMethods
    {
        public const int S_OK = 0;

        public enum HResult
        {
            S_OK = 0,
            VFW_E_DDRAW_CAPS_NOT_SUITABLE = unchecked((int)0x80040273)
        }
    }
}

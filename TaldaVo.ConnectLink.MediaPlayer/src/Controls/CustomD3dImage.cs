using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace TaldaVo.ConnectLink.MediaPlayer.Controls
{
    /// <summary>
    /// This object wraps the standard D3DImage and expose an additional method
    /// that allows the playing video to be captured to a BitmapSource
    /// </summary>
    public class CustomD3dImage : D3DImage
    {
        /// <summary>
        /// Returns a BitmapSource copy of the current frame being displayed
        /// </summary>
        public BitmapSource GetSnapshot()
        {
            // The frame is copied, so the returned bitmap is unaffected by later rendering to the
            // surface.
            BitmapSource buffer = CopyBackBuffer();
            return buffer;
        }
    }
}

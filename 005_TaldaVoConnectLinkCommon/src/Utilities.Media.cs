using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;

namespace TaldaVo.ConnectLink.Common
{
    /// <summary>
    /// Image helpers of the DVD report maker.
    /// </summary>
    public static partial class Utilities
    {
        /// <summary>
        /// Copies a WPF image into a GDI+ bitmap (through PNG, so transparency is kept). The bitmap
        /// holds no stream or file open.
        /// </summary>
        public static Bitmap BitmapSourceToBitmap(BitmapSource source)
        {
            using (var stream = new MemoryStream())
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(source));
                encoder.Save(stream);
                stream.Position = 0;
                using (var decoded = new Bitmap(stream))
                {
                    return new Bitmap(decoded);
                }
            }
        }
    }
}

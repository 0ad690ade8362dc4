using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace TaldaVo.ConnectLink.Common
{
    /// <summary>
    /// Image helpers of the DVD report maker and the media player.
    /// </summary>
    public static partial class Utilities
    {
        private static readonly HashSet<string> msMediaInUse = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Marks a file of the media folder as used by a setting (a DVD menu image or video).
        /// Nothing in the tree reads the list yet: the clean-up of unused media is not there.
        /// </summary>
        public static void AddMediaInUse(string path)
        {
            if (string.IsNullOrEmpty(path))
                return;
            lock (msMediaInUse)
                msMediaInUse.Add(Path.GetFullPath(path));
        }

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

        /// <summary>
        /// Saves the first frame of the video as the image, scaled to the given size; an empty
        /// size keeps the frame's own.
        /// </summary>
        public static void CreateImageFromVideo(string imagePath, string videoPath, Size size)
        {
            CreateImageFromVideo(imagePath, videoPath);
            if (size.Width <= 0 || size.Height <= 0 || !File.Exists(imagePath))
            {
                return;
            }

            Bitmap scaled;
            ImageFormat format;
            // The frame is read into memory first, so its file is free to be overwritten.
            using (var frame = new Bitmap(new MemoryStream(File.ReadAllBytes(imagePath))))
            {
                if (frame.Size == size)
                {
                    return;
                }
                format = frame.RawFormat;
                scaled = new Bitmap(frame, size);
            }
            using (scaled)
            {
                scaled.Save(imagePath, format);
            }
        }
    }
}

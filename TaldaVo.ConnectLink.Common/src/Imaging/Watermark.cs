/*
 * Blends a watermark image over a source image at a given opacity and writes the result to a file
 * whose extension picks the encoder. The first frame of each decoded image is drawn into one
 * DrawingVisual, the watermark stretched to the source's pixel size, and the visual is rendered
 * into a bitmap that is encoded and saved, replacing any existing file.
 */
using System;
using System.IO;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TaldaVo.ConnectLink.Common.Imaging
{
    /// <summary>
    /// Use <see cref="Watermark"/> to create watermarked images.
    ///
    /// WatermarkCreator creates watermarkeed images from a source image (the first parameter)
    /// and a watermark image (the second parameter). The extension of the third parameter (a string)
    /// is used to automatically select the encoder (JPEG, PNG or BMP).
    /// </summary>
    public static class Watermark
    {
        public static void CreateWatermarkedImage(Uri sourceImg, Uri watermarkImg, string dstFilename, double opacity)
        {
            if (string.IsNullOrEmpty(dstFilename))
                throw new ArgumentNullException("dstFilename");
            if (sourceImg == null)
                throw new ArgumentNullException("No source specified.");
            if (watermarkImg == null)
                throw new ArgumentNullException("No watermark specified.");

            // Demands write permission on the destination before any decoding, so a caller without
            // it fails before work is done.
            new FileIOPermission(FileIOPermissionAccess.Write, dstFilename).Demand();

            BitmapEncoder encoder = null;

            // Matching is on the lower-cased extension, so "Photo.JPG" picks the JPEG encoder; a
            // name without an extension yields an empty string and reaches the generic exception.
            string extension = Path.GetExtension(dstFilename).ToLowerInvariant();
            if (extension == ".png")
                encoder = new PngBitmapEncoder();
            else if (extension == ".jpg" || extension == ".jpeg")
                encoder = new JpegBitmapEncoder();
            else if (extension == ".bmp")
                encoder = new BmpBitmapEncoder();
            else
                throw new Exception("No encoder format specified - extension unknown/not supported");

            var bmpSource = BitmapDecoder.Create(sourceImg, BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad);
            var sourceFrame = bmpSource.Frames[0];

            var bmpWatermarkImg = BitmapDecoder.Create(watermarkImg, BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad);
            var watermarkFrame = bmpWatermarkImg.Frames[0];

            // The target uses the source's pixel size at 96 DPI, so one device-independent unit
            // maps to one pixel and the drawn rectangle covers the bitmap exactly.
            var final = new RenderTargetBitmap(sourceFrame.PixelWidth, sourceFrame.PixelHeight, 96, 96, PixelFormats.Pbgra32);

            var visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                var sourceRect = new Rect(new Size(sourceFrame.PixelWidth, sourceFrame.PixelHeight));

                context.DrawImage(sourceFrame, sourceRect);

                // The opacity applies only to the watermark draw until Pop; 1.0 draws it fully
                // opaque and 0 hides it.
                context.PushOpacity(opacity);
                context.DrawImage(watermarkFrame, sourceRect);
                context.Pop();
            }

            final.Render(visual);

            encoder.Frames.Add(BitmapFrame.Create(final));

            using (Stream fileStream = System.IO.File.Open(dstFilename, FileMode.Create))
            {
                encoder.Save(fileStream);
            }
        }
    }
}

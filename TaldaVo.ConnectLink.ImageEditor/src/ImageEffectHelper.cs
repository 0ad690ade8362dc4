/*
 * Applies an adjustment effect, chosen by name, to an Image and, if the user accepts it, bakes it
 * into the pixels as an undoable step. ExecuteEffect sets a shader effect on the element and opens
 * that effect's editor as a modal dialog with the effect as its DataContext. On OK it captures the
 * rendered element with GetCurrentImage, makes that bitmap the Source, saves it as a PNG in the
 * history's TempDirectory and enqueues an ImageSourceHistoryCommand for it. A cancelled dialog
 * only removes the effect.
 */
using TaldaVo.ConnectLink.ImageEditor.Controls;
using TaldaVo.ConnectLink.ImageEditor.Effects;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace TaldaVo.ConnectLink.ImageEditor
{
    public static class ImageEffectHelper
    {
        public static void ExecuteEffect(ImageEditorView view, Image element, string effectName)
        {
            if (view == null || element == null || string.IsNullOrEmpty(effectName))
            {
                return;
            }
            Window? w = null;

            // Only these three names are recognised. Any other name returns before the element is
            // touched.
            if (effectName == "BrightnessContrast")
            {
                element.Effect = new BrightContrastEffect();
                w = new BrightnessContrastEditor();
                w.DataContext = element.Effect;
            }
            else if (effectName == "Emboss")
            {
                element.Effect = new EmbossEffect();
                w = new EmbossEffectEditor();
                w.DataContext = element.Effect;
            }
            else if (effectName == "Sharpen")
            {
                element.Effect = new SharpenEffect();
                w = new SharpenEffectEditor();
                w.DataContext = element.Effect;
            }
            else
            {
                return;
            }

            bool result = true;

            if (w != null)
            {
                w.Owner = Window.GetWindow(view);

                // ShowDialog returns null or false when the dialog closes without OK, and both
                // count as cancel.
                result = w.ShowDialog().GetValueOrDefault();
            }

            if (result)
            {
                // Captured while the effect is still set, so the bitmap includes it. The effect is
                // cleared before the Source swap so it is not drawn a second time over the baked
                // result.
                var currentImage = ImageEffectHelper.GetCurrentImage(element);
                element.Effect = null;
                element.Source = currentImage;

                // A new GUID name on every call keeps each step's file separate, because Purge on
                // the history entry deletes the file it owns.
                string destinationFile = Path.Combine(view.History.TempDirectory, Guid.NewGuid().ToString() + ".png");

                SaveBitmapSource(destinationFile, currentImage);


                // Built after the file is saved, because its constructor records this path in the
                // history as the current image.
                var isc = new TaldaVo.ConnectLink.ImageEditor.ImageSourceHistoryCommand(view.History, element, destinationFile);

                view.History.Enqueue(isc);

            }
            element.Effect = null;
        }

        public static BitmapSource GetCurrentImage(Image image)
        {
            if (image.Source == null)
            {
                throw new System.Exception("No source applied to image");
            }

            // The source size is in device-independent units and is truncated to whole numbers.
            // Rendering at 96 DPI makes one unit one output pixel, so a 640.0 x 480.0 source gives
            // a 640 x 480 bitmap.
            int width = (int)image.Source.Width;
            int height = (int)image.Source.Height;

            RenderTargetBitmap targetBitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);

            DrawingVisual targetVisual = new();
            using (DrawingContext ctx = targetVisual.RenderOpen())
            {
                // A VisualBrush captures the element as it is drawn, including its Effect, not
                // just the raw Source.
                VisualBrush sourceBrush = new(image);
                ctx.DrawRectangle(sourceBrush, null, new Rect(new Point(), new Size(width, height)));
            }
            targetBitmap.Render(targetVisual);

            // Freezing makes the bitmap read-only and usable from other threads.
            targetBitmap.Freeze();

            return targetBitmap;
        }

        public static void SaveBitmapSource(string filename, BitmapSource src)
        {
            // Writes a single-frame PNG. FileShare.None keeps other processes from opening the
            // file while it is being written.
            PngBitmapEncoder bitmapEncoder = new PngBitmapEncoder();

            bitmapEncoder.Frames.Add(BitmapFrame.Create(src));

            using (FileStream fs = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
            {
                bitmapEncoder.Save(fs);
            }
        }
    }
}

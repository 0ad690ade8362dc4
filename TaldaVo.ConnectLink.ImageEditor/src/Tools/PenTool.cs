/*
 * Lets the user draw freehand ink over the image. Install shows a style panel in the floater and
 * adds a PenVisual sized to the displayed image. Apply records the final strokes. If any strokes
 * exist, it renders the image with the ink on top at source size, saves it as a PNG, enqueues a
 * history command and replaces the source. Remove takes the visual out of its Grid and clears
 * state. Calling Install while already installed does nothing.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TaldaVo.ConnectLink.ImageEditor.Tools
{
    public class PenTool : IToolItemBase
    {
        public static String ToolName { get { return "PenTool"; } }

        #region Members

        Image mImage;
        PenVisual mVisual;
        HistoryCommandStack mUndoStack;
        /// <summary>
        /// Set by Apply or Discard so that Remove does not call FinalizeValues a second time.
        /// </summary>
        bool mFinalized;

        #endregion

        #region IToolHandler

        public void Apply()
        {
            mFinalized = true;
            // FinalizeValues enqueues a history command that holds the current strokes.
            mVisual.FinalizeValues();

            // With no strokes drawn there is nothing to bake into the image.
            if (mVisual.inkCanvas.Strokes.Count > 0)
            {
                mVisual.HideUneededLayers();
                var after = GetImage();
                string newFile = Path.Combine(mUndoStack.TempDirectory, Guid.NewGuid().ToString() + ".png");
                ImageEffectHelper.SaveBitmapSource(newFile, after);

                ImageSourceHistoryCommand cmd = new ImageSourceHistoryCommand(mUndoStack, mImage, newFile);
                mUndoStack.Enqueue(cmd);
                mImage.Source = after;
            }
        }

        public void Discard()
        {
            mFinalized = true;
            mVisual.FinalizeValues();
        }

        public void Remove()
        {
            if (mVisual == null)
                return;

            if (!mFinalized)
                mVisual.FinalizeValues();

            // The visual was added to the adornment Grid in Install, so its parent is that Grid.
            var panel = ((Grid)mVisual.Parent);
            panel.Children.Remove(mVisual);

            mVisual = null;
            mUndoStack = null;
            mImage = null;
            mFinalized = false;
        }

        public void Install(HistoryCommandStack undoStack, Controls.ControlFloater floater, Image imgSrc, Grid adornmentLayer)
        {
            if (mVisual != null)
                return; // We are already installed

            mImage = imgSrc;
            mUndoStack = undoStack;
            mUndoStack.SetTargetItem(PenTool.ToolName, new WeakReference(this));

            // One style object serves as DataContext for both the floater's detail panel and the
            // drawing visual.
            PenToolStyle style = new PenToolStyle();
            floater.Content = new PenToolDetail() { DataContext = style };
            floater.Visibility = Visibility.Visible;

            // The visual gets the source's native size so its ink canvas can be scaled to the
            // displayed size.
            mVisual = new PenVisual(mUndoStack, imgSrc.Source.Width, imgSrc.Source.Height);
            mVisual.DataContext = style;
            mVisual.HorizontalAlignment = HorizontalAlignment.Center;
            mVisual.VerticalAlignment = VerticalAlignment.Center;
            mVisual.MinWidth = 1;
            mVisual.MinHeight = 1;
            Binding bindingWidth = new Binding("ActualWidth");
            bindingWidth.Source = imgSrc;
            bindingWidth.Mode = BindingMode.OneWay;
            mVisual.SetBinding(FrameworkElement.MaxWidthProperty, bindingWidth);
            Binding bindingHeight = new Binding("ActualHeight");
            bindingHeight.Source = imgSrc;
            bindingHeight.Mode = BindingMode.OneWay;
            mVisual.SetBinding(FrameworkElement.MaxHeightProperty, bindingHeight);

            // Applies the current bounds once now; later bound changes reach UpdateScale through
            // the visual's property callbacks.
            mVisual.UpdateScale();

            adornmentLayer.Children.Add(mVisual);
        }

        /// <summary>
        /// Removes one stroke set from the canvas and adds another. It does nothing when the tool
        /// is not installed.
        /// </summary>
        internal void AlterStrokeLists(StrokeCollection remove, StrokeCollection add)
        {
            if (mVisual == null)
                return;

            mVisual.UpdateLayout();
            mVisual.inkCanvas.Strokes.Remove(remove);
            mVisual.inkCanvas.Strokes.Add(add);
        }

        /// <summary>
        /// Draws the image and then the ink visual into the same rect at source size, so the
        /// strokes land on top.
        /// </summary>
        public BitmapSource GetImage()
        {
            // Render back to source
            if (mImage == null || mImage.Source == null)
                throw new Exception("No source applied to image");

            int width = (int)mImage.Source.Width;
            int height = (int)mImage.Source.Height;

            RenderTargetBitmap render = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);

            var visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                VisualBrush brush = new VisualBrush(mImage);
                context.DrawRectangle(brush, null, new Rect(new Point(), new Size(width, height)));
                brush = new VisualBrush(mVisual);
                context.DrawRectangle(brush, null, new Rect(new Point(), new Size(width, height)));
            }

            render.Render(visual);
            render.Freeze();
            return render;
        }

        #endregion
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TaldaVo.ConnectLink.ImageEditor.Controls;

namespace TaldaVo.ConnectLink.ImageEditor.Tools
{
    /// <summary>
    /// Lets the user resize, move and rotate the whole image through an adorner placed over it.
    /// Install builds a black panel sized to the displayed image, an adorner and a
    /// FreeTransformVisual, and registers the tool with the undo stack. Apply renders the
    /// transformed image at source size, saves it as a PNG in the undo stack's temp folder,
    /// enqueues a history command and replaces the image source. Discard only finalizes the visual.
    /// Remove then detaches everything so Install can run again. Install throws if the tool is
    /// already installed.
    /// </summary>
    public class FreeTransformTool : IToolItemBase, IRotateScaleTransform
    {
        public static String ToolName { get { return "FreeTransformTool"; } }

        #region Members

        FrameworkElementAdorner _adorner;
        DockPanel _panel;
        FreeTransformVisual _visual;
        HistoryCommandStack _undoStack;
        Image _image;
        /// <summary>
        /// Set by Apply or Discard so that Remove does not finalize the visual a second time.
        /// </summary>
        bool _finalized;

        #endregion

        #region IToolHandler

        public void Apply()
        {
            _finalized = true;
            _visual.UpdateInitialValues();
            _visual.FinalizeValues();
            // An unchanged transform produces no new image and no history entry.
            if (_visual.IsChanged)
            {
                // Render back to source
                var after = GetImage();
                // A GUID file name keeps each saved step distinct within the temp folder.
                string newFile = Path.Combine(_undoStack.TempDirectory, Guid.NewGuid().ToString() + ".png");
                ImageEffectHelper.SaveBitmapSource(newFile, after);

                ImageSourceHistoryCommand cmd = new ImageSourceHistoryCommand(_undoStack, _image, newFile);
                _undoStack.Enqueue(cmd);
                _image.Source = after;
            }
        }

        public void Discard()
        {
            _finalized = true;
            _visual.UpdateInitialValues();
            _visual.FinalizeValues();
        }

        public void SetTransformValues(Size size, Point offset, double angle)
        {
            // Ignored when the tool is not installed.
            if (_visual == null)
                return;

            _visual.SetValues(size, offset, angle);
        }

        public void Remove()
        {
            // Not installed, so there is nothing to detach.
            if(_adorner == null)
                return;

            // Finalizes here only if the user left without Apply or Discard.
            if (!_finalized)
            {
                _visual.UpdateInitialValues();
                _visual.FinalizeValues();
            }

            _visual.CleanUp();

            _adorner.RemoveAdorner();
            _adorner = null;

            // The panel was added to the adornment Grid in Install, so its parent is that Grid.
            var panel = ((Grid)_panel.Parent);
            panel.Children.Remove(_panel);
            _panel = null;

            // Clearing these fields and resetting the flag returns the tool to its uninstalled
            // state.
            _visual = null;
            _image = null;
            _undoStack = null;
            _finalized = false;
        }

        public void Install(HistoryCommandStack undoStack, Controls.ControlFloater floater, Image imgSrc, Grid adornmentLayer)
        {
            if (_adorner != null)
                throw new Exception("Unknown Image State for Transform tool");

            _undoStack = undoStack;
            _image = imgSrc;
            // Registered through a WeakReference, so the undo stack's reference alone does not
            // keep the tool alive.
            undoStack.SetTargetItem(FreeTransformTool.ToolName, new WeakReference(this));
            var grid = adornmentLayer;
            // The black panel tracks the image's displayed size through one-way bindings. Areas
            // the transformed image no longer covers therefore show black.
            _panel = new DockPanel();
            _panel.HorizontalAlignment = HorizontalAlignment.Center;
            _panel.VerticalAlignment = VerticalAlignment.Center;
            _panel.Background = Brushes.Black;
            Binding bindingWidth = new Binding("ActualWidth");
            bindingWidth.Source = imgSrc;
            bindingWidth.Mode = BindingMode.OneWay;
            _panel.SetBinding(FrameworkElement.WidthProperty, bindingWidth);
            Binding bindingHeight = new Binding("ActualHeight");
            bindingHeight.Source = imgSrc;
            bindingHeight.Mode = BindingMode.OneWay;
            _panel.SetBinding(FrameworkElement.HeightProperty, bindingHeight);
            grid.Children.Add(_panel);

            _adorner = new FrameworkElementAdorner(_panel);
            _adorner.SetBinding(FrameworkElement.WidthProperty, bindingWidth);
            _adorner.SetBinding(FrameworkElement.HeightProperty, bindingHeight);

            // The visual may shrink to 10% of the displayed image and grow no larger than the
            // displayed size. It starts at full size.
            _visual = new FreeTransformVisual(_adorner, undoStack)
            {
                PreviewImage = { Source = imgSrc.Source },
                MinHeight = imgSrc.ActualHeight * 0.1
            };
            _visual.SetBinding(FrameworkElement.MaxHeightProperty, bindingHeight);
            _visual.MinWidth = imgSrc.ActualWidth * 0.1;
            _visual.SetBinding(FrameworkElement.MaxWidthProperty, bindingWidth);

            _visual.Width = imgSrc.ActualWidth;
            _visual.Height = imgSrc.ActualHeight;
            _visual.Focusable = true;
            _visual.Focus();

            _adorner.AdornerObject = _visual;
            _visual.UpdateImageMask();
        }

        public BitmapSource GetImage()
        {
            // Render back to source
            if (_image == null || _image.Source == null)
                throw new Exception("No source applied to image");

            int width = (int)_image.Source.Width;
            int height = (int)_image.Source.Height;

            // Converts from displayed units to source units. Example: source width 1000, MaxWidth
            // 500 (the displayed width) and ActualWidth 250 give scaleX = 0.5 * 1000 = 500.
            double scaleX = (_visual.ActualWidth / (_visual.MaxWidth)) * width;
            double scaleY = (_visual.ActualHeight / (_visual.MaxHeight)) * height;
            // Example: adorner X = 50 with MaxWidth 500 and width 1000 gives translateX = 50 / 0.5
            // = 100 source units.
            double translateX = _adorner.Position.X / (_visual.MaxWidth / width);
            double translateY = _adorner.Position.Y / (_visual.MaxHeight / height);

            RenderTargetBitmap render = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);

            var visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                // The black background fills any area the scaled image leaves uncovered.
                context.DrawRectangle(Brushes.Black, null, new Rect(new Point(), new Size(width, height)));

                // Rotation and translation are applied only when the visual's RenderTransform is a
                // RotateTransform. Otherwise only the scaling below takes effect.
                if (_visual.RenderTransform is RotateTransform)
                {
                    RotateTransform transform = ((RotateTransform)_visual.RenderTransform).Clone();
                    // The rotation centre is moved into output coordinates. For example, an origin
                    // of 0.5 with scaleX 500 puts the centre at x = 250.
                    transform.CenterX = _visual.RenderTransformOrigin.X * scaleX;
                    transform.CenterY = _visual.RenderTransformOrigin.Y * scaleY;   
                    TranslateTransform translateT = new TranslateTransform(translateX, translateY);
                    // The group rotates first and then translates the rotated image into place.
                    TransformGroup group = new TransformGroup();
                    group.Children.Add(transform);
                    group.Children.Add(translateT);

                    context.PushTransform(group);
                }

                VisualBrush brush = new VisualBrush(_image);
                context.DrawRectangle(brush, null, new Rect(new Point(), new Size(scaleX, scaleY)));
            }

            render.Render(visual);
            // Freezing the bitmap makes it immutable before it is saved and assigned as the new
            // source.
            render.Freeze();
            return render;
        }

        #endregion
    }
}

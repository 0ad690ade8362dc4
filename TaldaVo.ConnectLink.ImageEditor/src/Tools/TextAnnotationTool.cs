using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TaldaVo.ConnectLink.ImageEditor.Controls;

namespace TaldaVo.ConnectLink.ImageEditor.Tools
{
	/// <summary>
	/// Places a movable, sizable and rotatable text box over the image; Apply renders the text
	/// into the image.
	/// </summary>
	public class TextAnnotationTool : IToolItemBase, IRotateScaleTransform, ITextChange
	{
		public static String ToolName { get { return "TextAnnotationTool"; } }

		#region Members

		FrameworkElementAdorner mAdorner;
		DockPanel mPanel;
		TextAnnotationVisual mVisual;
		HistoryCommandStack mUndoStack;
		Image mImage;
		bool mFinalized;
		// The text when the tool was last removed; an undo or redo that installs the tool again
		// starts from it, so the recorded text changes apply to the same text.
		string mLastText = string.Empty;

		#endregion

		#region IToolItemBase

		public void Apply()
		{
			mFinalized = true;
			mVisual.FinalizeValues();
			if (!string.IsNullOrEmpty(mVisual.Text))
			{
				mVisual.HideUneededVisuals();
				var after = GetImage();
				string newFile = Path.Combine(mUndoStack.TempDirectory, Guid.NewGuid().ToString() + ".png");
				ImageEffectHelper.SaveBitmapSource(newFile, after);

				ImageSourceHistoryCommand cmd = new ImageSourceHistoryCommand(mUndoStack, mImage, newFile);
				mUndoStack.Enqueue(cmd);
				mImage.Source = after;
				mVisual.Visibility = Visibility.Hidden;
			}
		}

		public void Discard()
		{
			mFinalized = true;
			mVisual.FinalizeValues();
			mVisual.Visibility = Visibility.Hidden;
		}

		public void Remove()
		{
			if (mAdorner == null)
				return;

			if (!mFinalized)
				mVisual.FinalizeValues();

			mLastText = mVisual.Text;
			mVisual.CleanUp();
			mAdorner.RemoveAdorner();
			mAdorner = null;

			((Grid)mPanel.Parent).Children.Remove(mPanel);
			mPanel = null;

			mVisual = null;
			mImage = null;
			mUndoStack = null;
			mFinalized = false;
		}

		public void Install(HistoryCommandStack undoStack, ControlFloater floater, Image imgSrc, Grid adornmentLayer)
		{
			if (mAdorner != null)
				return;

			mUndoStack = undoStack;
			mImage = imgSrc;
			undoStack.SetTargetItem(TextAnnotationTool.ToolName, new WeakReference(this));

			// A transparent panel over the image carries the adorner layer for the text box.
			mPanel = new DockPanel();
			mPanel.HorizontalAlignment = HorizontalAlignment.Center;
			mPanel.VerticalAlignment = VerticalAlignment.Center;
			Binding bindingWidth = new Binding("ActualWidth") { Source = imgSrc, Mode = BindingMode.OneWay };
			Binding bindingHeight = new Binding("ActualHeight") { Source = imgSrc, Mode = BindingMode.OneWay };
			mPanel.SetBinding(FrameworkElement.WidthProperty, bindingWidth);
			mPanel.SetBinding(FrameworkElement.HeightProperty, bindingHeight);
			adornmentLayer.Children.Add(mPanel);

			mAdorner = new FrameworkElementAdorner(mPanel);
			mAdorner.SetBinding(FrameworkElement.WidthProperty, bindingWidth);
			mAdorner.SetBinding(FrameworkElement.HeightProperty, bindingHeight);

			mVisual = new TextAnnotationVisual(mAdorner, undoStack, imgSrc.Source.Width, imgSrc.Source.Height,
				undoStack.IsChangeDisabled ? mLastText : string.Empty);
			mVisual.SetBinding(FrameworkElement.MaxWidthProperty, bindingWidth);
			mVisual.SetBinding(FrameworkElement.MaxHeightProperty, bindingHeight);
			mVisual.MinWidth = imgSrc.ActualWidth * 0.1;
			mVisual.MinHeight = imgSrc.ActualHeight * 0.1;
			// Starts as a box of half the image width and a fifth of its height, a quarter in.
			mVisual.Width = imgSrc.ActualWidth * 0.5;
			mVisual.Height = imgSrc.ActualHeight * 0.2;
			mAdorner.Position = new Point(imgSrc.ActualWidth * 0.25, imgSrc.ActualHeight * 0.4);
			mVisual.UpdateScale();

			mAdorner.AdornerObject = mVisual;
			mVisual.UpdateInitialValues();
			mVisual.textBox.Focus();
		}

		/// <summary>
		/// Renders the image with the text box on top at native pixel size.
		/// </summary>
		public BitmapSource GetImage()
		{
			if (mImage == null || mImage.Source == null)
				throw new Exception("No source applied to image");

			int width = (int)mImage.Source.Width;
			int height = (int)mImage.Source.Height;
			double scaleX = width / mPanel.ActualWidth;
			double scaleY = height / mPanel.ActualHeight;

			RenderTargetBitmap render = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
			var visual = new DrawingVisual();
			using (DrawingContext context = visual.RenderOpen())
			{
				context.DrawRectangle(new VisualBrush(mImage), null, new Rect(new Point(), new Size(width, height)));

				// The text box is drawn where the adorner shows it, turned about its center.
				TransformGroup group = new TransformGroup();
				if (mVisual.RenderTransform is RotateTransform rotate)
					group.Children.Add(new RotateTransform(rotate.Angle, mVisual.ActualWidth / 2, mVisual.ActualHeight / 2));
				group.Children.Add(new TranslateTransform(mAdorner.Position.X, mAdorner.Position.Y));
				group.Children.Add(new ScaleTransform(scaleX, scaleY));
				context.PushTransform(group);
				context.DrawRectangle(new VisualBrush(mVisual), null, new Rect(new Point(), new Size(mVisual.ActualWidth, mVisual.ActualHeight)));
				context.Pop();
			}
			render.Render(visual);
			render.Freeze();
			return render;
		}

		#endregion

		public void SetTransformValues(Size size, Point offset, double angle)
		{
			if (mVisual == null)
				return;
			mVisual.SetValues(size, offset, angle);
		}

		public void AdjustText(int offset, string addedText, string removedText)
		{
			if (mVisual == null)
				return;
			string text = mVisual.textBox.Text;
			if (!string.IsNullOrEmpty(removedText))
				text = text.Remove(offset, removedText.Length);
			if (!string.IsNullOrEmpty(addedText))
				text = text.Insert(offset, addedText);
			mVisual.textBox.Text = text;
		}
	}
}

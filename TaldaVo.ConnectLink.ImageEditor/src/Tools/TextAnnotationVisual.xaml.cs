/*
 * A WPF control that hosts a text box over an image, which the user can move, resize and rotate
 * with thumbs. Size and position are stored as fractions of MaxWidth and MaxHeight, so they
 * survive rescaling. When a drag starts, UpdateInitialValues records the starting position, scale
 * and angle. The DragDelta handlers then change the adorner Position, Width/Height or rotation
 * angle. When the drag ends, FinalizeValues pushes one RotateScalePositionHistoryCommand onto the
 * shared undo stack and DragCompleted bubbles up. Each text edit is recorded separately as a
 * TextChangedHistoryCommand, and a shadow copy of the previous text supplies the removed
 * characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using TaldaVo.ConnectLink.ImageEditor.Controls;

namespace TaldaVo.ConnectLink.ImageEditor.Tools
{
	/// <summary>
	/// Interaction logic for TextAnnotationVisual.xaml
	/// </summary>
	public partial class TextAnnotationVisual : UserControl
	{
		/// <summary>
		/// Used as the divisor in UpdateScale; together with mNativeHeight it gives the size at
		/// which the text box scale is 1.
		/// </summary>
		private double mNativeWidth;
		private double mNativeHeight;
		/// <summary>
		/// Angle at drag start; RotateThumb_DragDelta adds the swept angle to this value instead of
		/// accumulating deltas.
		/// </summary>
		private double mInitialAngleDegrees;
		/// <summary>
		/// The same starting angle in radians; the resize formulas use it to keep the opposite edge
		/// fixed on screen.
		/// </summary>
		private double mAngleRadians;
		private bool mAllowRotation = true;
		/// <summary>
		/// The adorner's Position is this control's offset; all move, resize and rescale code
		/// writes to it.
		/// </summary>
		private FrameworkElementAdorner mAdorner;
		private HistoryCommandStack mUndoStack;
		/// <summary>
		/// Remembered so that pressing Escape can cancel the drag in progress.
		/// </summary>
		private Thumb mCurrentDragThumb;
		private Point mRotateCenterPoint;
		/// <summary>
		/// Starting offset, stored as fractions of MaxWidth/MaxHeight so the undo command does not
		/// depend on the current zoom.
		/// </summary>
		private Point mInitialPosition;
		/// <summary>
		/// Copied from RenderTransformOrigin at drag start; with the 0.5 origin used here, rotation
		/// is about the centre.
		/// </summary>
		private Point mTransformOrigin;
		private Size mInitialScale;
		private RotateTransform mRotateTransform;
		/// <summary>
		/// Vector from the rotation centre to the mouse at drag start; the current vector is
		/// measured against it.
		/// </summary>
		private Vector mRotateStartVector;
		private ScaleTransform mScaleTransform;
		/// <summary>
		/// Text as it was before the latest change, because by the time TextChanged runs
		/// textBox.Text already holds the new text.
		/// </summary>
		private StringBuilder mTextBoxData = new StringBuilder(1024);

		static TextAnnotationVisual()
		{
			// The callbacks make a change of MaxWidth/MaxHeight rescale size, position and text
			// scale proportionally.
			FrameworkElement.MaxWidthProperty.OverrideMetadata(typeof(TextAnnotationVisual), new FrameworkPropertyMetadata(maxWidthPropertyChanged));
			FrameworkElement.MaxHeightProperty.OverrideMetadata(typeof(TextAnnotationVisual), new FrameworkPropertyMetadata(maxHeightPropertyChanged));
		}

		/// <summary>
		/// Bubbling, so tools higher up the tree can react after a move, resize or rotate finishes.
		/// </summary>
		public static readonly RoutedEvent DragCompletedEvent = EventManager.RegisterRoutedEvent("DragCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TextAnnotationVisual));

		/// <summary>
		///     Constructor.
		/// </summary>
		public TextAnnotationVisual(FrameworkElementAdorner owner, HistoryCommandStack undoStack, double nativeWidth, double nativeHeight)
		{
			InitializeComponent();
			mAdorner = owner;
			mUndoStack = undoStack;
			mNativeWidth = nativeWidth;
			mNativeHeight = nativeHeight;
			this.Focusable = true;
			// Centring the render origin makes the RotateTransform turn the control about its
			// middle.
			this.RenderTransformOrigin = new Point(0.5, 0.5);
			mScaleTransform = new ScaleTransform();
			// Uses a LayoutTransform, so the scaled text box also takes part in measuring and
			// arranging.
			textBox.LayoutTransform = mScaleTransform;

		}

		/// <summary>
		///     Constructor.
		/// </summary>
		public TextAnnotationVisual(FrameworkElementAdorner owner, HistoryCommandStack undoStack, double nativeWidth, double nativeHeight, string startingValue)
		{
			InitializeComponent();
			mAdorner = owner;
			mNativeWidth = nativeWidth;
			mNativeHeight = nativeHeight;
			this.Focusable = true;
			this.RenderTransformOrigin = new Point(0.5, 0.5);
			mScaleTransform = new ScaleTransform();
			textBox.LayoutTransform = mScaleTransform;
			// Text is set before mUndoStack is assigned; if textBox_TextChanged runs now it
			// records no history, but it still fills mTextBoxData.
			textBox.Text = startingValue;
			mUndoStack = undoStack;
		}

		/// <summary>
		///     Constructor.
		/// </summary>
		public TextAnnotationVisual(FrameworkElementAdorner owner, HistoryCommandStack undoStack, double nativeWidth, double nativeHeight, string startingValue, bool readOnly)
		{
			InitializeComponent();
			mAdorner = owner;
			mNativeWidth = nativeWidth;
			mNativeHeight = nativeHeight;
			this.Focusable = true;
			this.RenderTransformOrigin = new Point(0.5, 0.5);
			mScaleTransform = new ScaleTransform();
			textBox.LayoutTransform = mScaleTransform;
			textBox.Text = startingValue;

			if (readOnly)
			{
				textBox.IsReadOnly = true;
			}

			mUndoStack = undoStack;
		}

		internal void CleanUp()
		{
			// Once mAdorner is null, the MaxWidth/MaxHeight callbacks return early. With
			// mUndoStack null, text edits are no longer recorded.
			mAdorner = null;
			mUndoStack = null;
		}

		/// <summary>Controls whether the user can rotate the text annotation.</summary>
		public bool AllowRotation
		{
			get { return mAllowRotation; }
			set
			{
				mAllowRotation = value;

				if (!mAllowRotation)
				{
					// Collapsed removes the rotate stem and handle from layout, so they take no
					// space.
					thumbRotateStem.Visibility = Visibility.Collapsed;
					thumbRotate.Visibility = Visibility.Collapsed;
				}
				else
				{
					thumbRotateStem.Visibility = Visibility.Visible;
					thumbRotate.Visibility = Visibility.Visible;
				}
			}
		}

		/// <summary>Gets whether the visual, including the text box, has focus.</summary>
		public bool IsVisualFocused
		{
			get { return this.IsFocused || textBox.IsFocused; }
		}

		/// <summary>Gets the text of the text input (annotation) hosted by the visual.</summary>
		public string Text
		{
			get { return textBox.Text; }
		}

		private static void maxWidthPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			var uc = obj as TextAnnotationVisual;

			// Scaling needs a finite old value. WPF's default MaxWidth is infinity, so the first
			// real assignment only sets the base value.
			if (uc == null
				|| double.IsInfinity((double)args.OldValue)
				|| double.IsNaN((double)args.OldValue)
				|| uc.mAdorner == null)
			{
				return;
			}

			// Example: old MaxWidth 400, Width 100, X 40, new MaxWidth 800 gives 0.25 → Width 200
			// and 0.1 → X 80, with MinWidth 80.
			uc.MinWidth = 0.1 * (double)args.NewValue;
			double percentageWidth = uc.Width / (double)args.OldValue;
			uc.Width = percentageWidth * (double)args.NewValue;

			// update x position
			double xPosPercent = uc.mAdorner.Position.X / (double)args.OldValue;
			uc.mAdorner.Position = new Point(xPosPercent * (double)args.NewValue, uc.mAdorner.Position.Y);

			uc.UpdateScale();
			uc.UpdateImageMask();
		}

		private static void maxHeightPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			var uc = obj as TextAnnotationVisual;

			if (uc == null
				|| double.IsInfinity((double)args.OldValue)
				|| double.IsNaN((double)args.OldValue)
				|| uc.mAdorner == null)
			{
				return;
			}

			// Works the same as the width callback: MinHeight becomes 10% of the new maximum, and
			// height and Y keep their fractions.
			uc.MinHeight = 0.1 * (double)args.NewValue;
			double percentageHeight = uc.Height / (double)args.OldValue;
			uc.Height = percentageHeight * (double)args.NewValue;

			// update y position
			double yPosPercent = uc.mAdorner.Position.Y / (double)args.OldValue;
			uc.mAdorner.Position = new Point(uc.mAdorner.Position.X, yPosPercent * (double)args.NewValue);

			uc.UpdateScale();
			uc.UpdateImageMask();
		}

		/// <summary>
		///     Updates the image mask scale and the textbox size dependent on the image mask scale.
		/// </summary>
		public void UpdateScale()
		{
			if (!double.IsInfinity(this.MaxWidth))
			{
				// Example: MaxWidth 800 with native width 1600 gives ScaleX 0.5 and a margin of 5.
				mScaleTransform.ScaleX = this.MaxWidth / mNativeWidth;
				textBox.Margin = new Thickness(10 * mScaleTransform.ScaleX);
			}

			if (!double.IsInfinity(this.MaxHeight))
			{
				mScaleTransform.ScaleY = this.MaxHeight / mNativeHeight;
				// When both maxima are finite, this height-based margin replaces the width-based
				// one.
				textBox.Margin = new Thickness(10 * mScaleTransform.ScaleY);
			}
		}

		internal void SetValues(Size size, Point offsetPercent, double angle)
		{
			// Offset and size are fractions; for example 0.5 with MaxWidth 800 places X at 400.
			mAdorner.Position = new Point(offsetPercent.X * MaxWidth, offsetPercent.Y * MaxHeight);

			this.Width = size.Width * MaxWidth;
			this.Height = size.Height * MaxHeight;

			// Reuses an existing rotation so only one RotateTransform is attached.
			if (mRotateTransform == null)
			{
				mRotateTransform = new RotateTransform();
				this.RenderTransform = mRotateTransform;
			}

			mRotateTransform.Angle = angle;
			
			this.InvalidateMeasure();
			UpdateImageMask();

			// Invalidate the textbox measure as well.  It won't unless we do it here.
			// Something about the technique we are using causes this.
			textBox.InvalidateMeasure();
		}

		public void UpdateInitialValues()
		{
			mTransformOrigin = this.RenderTransformOrigin;

			// Takes the rotation currently in place; a control that was never rotated gets a fresh
			// transform and an angle of 0.
			mRotateTransform = this.RenderTransform as RotateTransform;
			if (mRotateTransform == null)
			{
				mRotateTransform = new RotateTransform();
				this.RenderTransform = mRotateTransform;
				mInitialAngleDegrees = 0;
				mAngleRadians = 0;
			}
			else
			{
				mAngleRadians = (mRotateTransform.Angle * Math.PI) / 180.0;
				mInitialAngleDegrees = mRotateTransform.Angle;
			}

			// Store the starting position and size as fractions of the maxima, the same units
			// SetValues and the history command use.
			mInitialPosition.X = mAdorner.Position.X / MaxWidth;
			mInitialPosition.Y = mAdorner.Position.Y / MaxHeight;
			mInitialScale.Width = ActualWidth / MaxWidth;
			mInitialScale.Height = ActualHeight / MaxHeight;

			// the position of the rotate transformation center
			mRotateCenterPoint = this.TranslatePoint(new Point(this.Width * this.RenderTransformOrigin.X, this.Height * this.RenderTransformOrigin.Y), mAdorner);
			// the start vector used in the angle calculation during the rotation of the object
			mRotateStartVector = Point.Subtract(Mouse.GetPosition(mAdorner), mRotateCenterPoint);
		}

		public void FinalizeValues()
		{
			// Records before and after values as fractions, plus both angles. It relies on
			// UpdateInitialValues having set mRotateTransform.
			RotateScalePositionHistoryCommand command = new RotateScalePositionHistoryCommand(mUndoStack,
					TextAnnotationTool.ToolName,
					mInitialScale,
					new Size(this.ActualWidth / MaxWidth, this.ActualHeight / MaxHeight),
					mInitialPosition,
					new Point(mAdorner.Position.X / MaxWidth, mAdorner.Position.Y / MaxHeight),
					mInitialAngleDegrees,
					mRotateTransform.Angle);

			mUndoStack.Enqueue(command);

			UpdateImageMask();
		}

		private void ThumbDragStarted(object sender, DragStartedEventArgs e)
		{
			// The sender is null if it is not a Thumb; OnKeyUp checks for that.
			mCurrentDragThumb = sender as Thumb;
			UpdateInitialValues();

			// Keyboard focus makes sure OnKeyUp receives Escape while dragging.
			Keyboard.Focus(this);
		}

		private void ThumbDragCompleted(object sender, DragCompletedEventArgs e)
		{
			// A canceled drag, for example after CancelDrag on Escape, records nothing and raises
			// no event.
			if (!e.Canceled)
			{
				FinalizeValues();

				// Raise the RoutedEvent that we move or resized
				TextAnnotationVisual.RaiseDragCompletedEvent(this);
			}
		}

		/// <summary>
		///   Add/Remove DragCompletedEvent handler
		/// </summary>
		public event RoutedEventHandler DragCompleted
		{
			add { AddHandler(DragCompletedEvent, value); }
			remove { RemoveHandler(DragCompletedEvent, value); }
		}


		/// <summary>
		///     A static helper method to raise the DragCompleted event on a target element.
		/// </summary>
		internal static RoutedEventArgs RaiseDragCompletedEvent(DependencyObject target)
		{
			// A null target raises nothing and returns null.
			if (target == null)
			{
				return null;
			}

			RoutedEventArgs routedEventArgs = new RoutedEventArgs();
			routedEventArgs.RoutedEvent = DragCompletedEvent;
			Gui.RoutedEventHelper.RaiseEvent(target, routedEventArgs);

			return routedEventArgs;
		}

		#region events

		/// <summary>Ends the drag if the Escape key is pressed.</summary>
		/// <param name="e"><see cref="KeyEventArgs"/> for the event.</param>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			// if escape is pressed -> cancel drag
			if (e.Key == Key.Escape)
			{
				// Escape first stops any active drag, then runs DiscardTool with this control as
				// the target.
				if (mCurrentDragThumb != null)
				{
					mCurrentDragThumb.CancelDrag();
				}

				CommandLibrary.DiscardTool.CanExecute(null, this);
				CommandLibrary.DiscardTool.Execute(null, this);
				// Marked handled so Escape does not travel further up the tree.
				e.Handled = true;
			}

			base.OnKeyUp(e);
		}

		private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
		{
			e.Handled = true;
			Point dragDelta = new Point(e.HorizontalChange, e.VerticalChange);
			// if the visualization was rotated, transform the current drag vector as well
			if (mRotateTransform != null)
			{
				// The thumb reports its change in the control's rotated local frame, but Position
				// is in adorner space. Example: at 90°, a change of (10,0) becomes about (0,10).
				dragDelta = mRotateTransform.Transform(dragDelta);
			}

			Point position = mAdorner.Position;
			mAdorner.Position = new Point(position.X + dragDelta.X, position.Y + dragDelta.Y);
			UpdateImageMask();
		}

		private void ResizeThumbs_DragDelta(object sender, DragDeltaEventArgs e)
		{
			e.Handled = true;

			// The thumb's alignment tells which edge or corner is being dragged.
			Control dragThumb = sender as Control;

			if (dragThumb == null)
			{
				return;
			}

			double newVal;
			Point position;

			// The vertical and horizontal blocks are checked independently, so a thumb aligned on
			// both axes, such as a corner, resizes both in one call.
			if (dragThumb.VerticalAlignment == VerticalAlignment.Bottom)
			{
				// height is the amount to shrink. Dragging down by 20 gives -20, so Height grows
				// by 20. The Math.Min keeps the result from going below MinHeight.
				double height = Math.Min(-e.VerticalChange, ActualHeight - MinHeight);
				newVal = Height - height;

				// Changes that would leave [MinHeight, MaxHeight] are dropped for this delta.
				if (newVal >= MinHeight && newVal <= MaxHeight)
				{
					position = mAdorner.Position;
					Point newPosition = new Point
					{
						Y = position.Y + mTransformOrigin.Y * height * (1 - Math.Cos(-mAngleRadians)),
						X = position.X - height * mTransformOrigin.Y * Math.Sin(-mAngleRadians)
					};
					mAdorner.Position = newPosition;
					Height -= height;
					UpdateImageMask();
				}
			}
			else if (dragThumb.VerticalAlignment == VerticalAlignment.Top)
			{
				// Dragging the top edge down by 10 gives height 10. At 0° the position moves down
				// 10 and Height drops 10, so the bottom edge stays put.
				double height = Math.Min(e.VerticalChange, ActualHeight - MinHeight);
				newVal = Height - height;

				if (newVal >= MinHeight && newVal <= MaxHeight)
				{
					position = mAdorner.Position;
					Point newPosition = new Point
					{
						Y = position.Y + height * Math.Cos(-mAngleRadians) + mTransformOrigin.Y * height * (1 - Math.Cos(-mAngleRadians)),
						X = position.X + height * Math.Sin(-mAngleRadians) - mTransformOrigin.Y * height * Math.Sin(-mAngleRadians)
					};
					mAdorner.Position = newPosition;
					Height -= height;
					UpdateImageMask();
				}
			}

			if (dragThumb.HorizontalAlignment == HorizontalAlignment.Left)
			{
				// Dragging the left edge right shrinks the width; at 0° X moves by the same
				// amount, keeping the right edge fixed.
				double width = Math.Min(e.HorizontalChange, ActualWidth - MinWidth);
				newVal = Width - width;

				if (newVal >= MinWidth && newVal <= MaxWidth)
				{
					position = mAdorner.Position;
					Point newPosition = new Point
					{
						Y = position.Y + width * Math.Sin(mAngleRadians) - mTransformOrigin.X * width * Math.Sin(mAngleRadians),
						X = position.X + width * Math.Cos(mAngleRadians) + mTransformOrigin.X * width * (1 - Math.Cos(mAngleRadians))
					};
					mAdorner.Position = newPosition;
					Width -= width;
					UpdateImageMask();
				}
			}
			else if (dragThumb.HorizontalAlignment == HorizontalAlignment.Right)
			{
				// The sign is flipped so that dragging the right edge outward (positive change)
				// grows the width. At 0° the position does not change.
				double width = Math.Min(-e.HorizontalChange, ActualWidth - MinWidth);
				newVal = Width - width;

				if (newVal >= MinWidth && newVal <= MaxWidth)
				{
					position = mAdorner.Position;
					Point newPosition = new Point
					{
						Y = position.Y - mTransformOrigin.X * width * Math.Sin(mAngleRadians),
						X = position.X + width * mTransformOrigin.X * (1 - Math.Cos(mAngleRadians))
					};
					mAdorner.Position = newPosition;
					Width -= width;
					UpdateImageMask();
				}
			}
		}

		private void RotateThumb_DragDelta(object sender, DragDeltaEventArgs e)
		{
			// Compares the current mouse vector with the start vector around the same centre
			// point.
			Vector rotateCurrentVector = Point.Subtract(Mouse.GetPosition(mAdorner), mRotateCenterPoint);

			// AngleBetween gives a signed angle in degrees. Example: start angle 30 with a sweep
			// of 44.6 becomes Math.Round(44.6, 0) = 45, so the angle is set to 75.
			double angle = Vector.AngleBetween(mRotateStartVector, rotateCurrentVector);
			// If the RenderTransform is not a RotateTransform, nothing rotates.
			RotateTransform rotation = this.RenderTransform as RotateTransform;
			if (rotation != null)
			{
				rotation.Angle = mInitialAngleDegrees + Math.Round(angle, 0);
			}
			UpdateImageMask();

			this.InvalidateMeasure();
		}

		#endregion

		/// <summary>
		///     Hides uneeded visuals, and focuses the visualization.
		/// Called by the tool typically in the DragCompleted event.
		/// </summary>
		public void HideUneededVisuals()
		{
			// Hidden keeps the thumbs' layout space, unlike the Collapsed used by AllowRotation.
			thumbM.Visibility = Visibility.Hidden;
			thumbS1.Visibility = Visibility.Hidden;
			thumbS2.Visibility = Visibility.Hidden;
			thumbS3.Visibility = Visibility.Hidden;
			thumbS4.Visibility = Visibility.Hidden;
			thumbC1.Visibility = Visibility.Hidden;
			thumbC2.Visibility = Visibility.Hidden;
			thumbC3.Visibility = Visibility.Hidden;
			thumbC4.Visibility = Visibility.Hidden;
			thumbRotateStem.Visibility = Visibility.Hidden;
			thumbRotate.Visibility = Visibility.Hidden;

			// Focus the visiaulization, otherwise when you hit Enter it clicks the main UI's OK button.
			this.Focus();
		}

		/// <summary>
		///     Updates the image mask scale, position and rotation according to the element's values.
		/// </summary>
		public void UpdateImageMask()
		{
			// Nothing to do.
		}

		#region RoutedEventHandlers

		private void CanUndo(object sender, CanExecuteRoutedEventArgs e)
		{
			// Passes the query on as the application Undo command with this control as the target;
			// Handled stops further routing.
			e.CanExecute = ApplicationCommands.Undo.CanExecute(this, this);
			e.Handled = true;
		}

		private void TextBoxUndoCommandHandler(object sender, ExecutedRoutedEventArgs e)
		{
			// Marked handled first, so the event is consumed even when Undo cannot run.
			e.Handled = true;
			if (ApplicationCommands.Undo.CanExecute(this, this))
			{
				ApplicationCommands.Undo.Execute(this, this);
			}
		}

		private void CanRedo(object sender, CanExecuteRoutedEventArgs e)
		{
			// Works the same as CanUndo, but for Redo.
			e.CanExecute = ApplicationCommands.Redo.CanExecute(this, this);
			e.Handled = true;
		}

		private void TextBoxRedoCommandHandler(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;
			if (ApplicationCommands.Redo.CanExecute(this, this))
			{
				ApplicationCommands.Redo.Execute(this, this);
			}
		}

		#endregion

		private void textBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			// save history of what has changed
			if (mUndoStack != null && mUndoStack.IsChangeDisabled == false)
			{
				foreach (TextChange textChange in e.Changes)
				{
					string addedText = null;
					string removedText = null;
					if (textChange.RemovedLength > 0)
					{
						// Removed characters no longer exist in textBox.Text, so they are read
						// from the previous text at the same offset.
						char[] removedArray = new char[textChange.RemovedLength];
						mTextBoxData.CopyTo(textChange.Offset, removedArray, 0, textChange.RemovedLength);
						removedText = new string(removedArray);
					}
					if (textChange.AddedLength > 0)
					{
						// Example: "cat" to "cart" is offset 2 with AddedLength 1, giving "r" and
						// no removed text.
						addedText = textBox.Text.Substring(textChange.Offset, textChange.AddedLength);
					}

					// One history command is made for each TextChange, holding the added and
					// removed text and the offset.
					TextChangedHistoryCommand command = new TextChangedHistoryCommand(mUndoStack,
						TextAnnotationTool.ToolName, addedText, removedText, textChange.Offset);
					mUndoStack.Enqueue(command);
				}
			}

			// Runs on every change, so the next removal reads the right previous text.
			mTextBoxData.Remove(0, mTextBoxData.Length);
			mTextBoxData.Append(textBox.Text);
		}
	}
}

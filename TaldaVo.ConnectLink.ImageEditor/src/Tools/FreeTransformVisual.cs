/*
 * A WPF user control lets the user move, resize and rotate an image preview hosted in an adorner,
 * and records each finished edit on an undo stack. Thumb drags and arrow, plus and minus keys
 * change the adorner's Position, this control's Width and Height, and a RotateTransform used as
 * RenderTransform. UpdateInitialValues snapshots the state before an edit and FinalizeValues
 * enqueues a history command from that snapshot to the current state, so the two must run in that
 * order. MaxWidth and MaxHeight hold the full image size: history values are fractions of them,
 * and when they change, size and position are rescaled.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;

using TaldaVo.ConnectLink.ImageEditor.Controls;

namespace TaldaVo.ConnectLink.ImageEditor.Tools
{
    public partial class FreeTransformVisual : UserControl
    {
        /// <summary>
        /// Hooks change callbacks onto the inherited MaxWidth and MaxHeight so that a new image
        /// size rescales the current box and offset instead of only capping layout.
        /// </summary>
        static FreeTransformVisual()
        {
            FrameworkElement.MaxWidthProperty.OverrideMetadata(typeof(FreeTransformVisual), new FrameworkPropertyMetadata(MaxWidthPropertyChanged));
            FrameworkElement.MaxHeightProperty.OverrideMetadata(typeof(FreeTransformVisual), new FrameworkPropertyMetadata(MaxHeightPropertyChanged));
        }

        #region Member vars

        /// <summary>
        /// Owning adorner; its Position is this control's offset. CleanUp nulls it, after which the
        /// MaxWidth and MaxHeight callbacks return early.
        /// </summary>
        private FrameworkElementAdorner _adorner;
        private HistoryCommandStack _undoStack;
        /// <summary>
        /// Thumb whose drag began last; it is set in ThumbDragStarted and not cleared here, so
        /// OnKeyDown also checks IsDragging.
        /// </summary>
        private Thumb _currentDragThumb;

        // Rotation
        private bool _allowRotation = true;
        /// <summary>
        /// Angle in degrees at the start of the current edit: the base for mouse rotation and the
        /// old angle in the history command.
        /// </summary>
        private double _initialAngleDegrees;
        /// <summary>
        /// Offset at edit start as a fraction of MaxWidth and MaxHeight, the same units SetValues
        /// takes.
        /// </summary>
        private Point _initialPosition = new Point();
        /// <summary>
        /// Size at edit start as a fraction of MaxWidth and MaxHeight.
        /// </summary>
        private Size _initialScale = new Size();
        /// <summary>
        /// Edit-start angle in radians, used by the resize handlers to shift the position so the
        /// opposite edge stays put under rotation.
        /// </summary>
        private double _angleRadians;

        /// <summary>
        /// RenderTransformOrigin captured in UpdateInitialValues; the resize formulas weight their
        /// corrections by it.
        /// </summary>
        private Point _transformOrigin;
        private RotateTransform _rotateTransform;
        /// <summary>
        /// Vector from the rotation centre to the mouse when the edit began; RotateThumb_DragDelta
        /// measures the angle swept from it.
        /// </summary>
        private Vector _rotateStartVector;
        /// <summary>
        /// Rotation centre in adorner coordinates, fixed for the whole drag.
        /// </summary>
        private Point _rotateCenterPoint;

        #endregion

        #region Public properties

        /// <summary>
        /// Focusable is required for OnKeyDown and OnKeyUp to receive nudges and Escape or Enter.
        /// The origin (0.5, 0.5) makes rotation pivot about the box centre.
        /// </summary>
        public FreeTransformVisual(FrameworkElementAdorner owner, HistoryCommandStack undoStack)
        {
            InitializeComponent();

            _adorner = owner;
            _undoStack = undoStack;

            this.Focusable = true;
            this.RenderTransformOrigin = new Point(0.5, 0.5);
        }

        /// <summary>
        /// Hides or shows both the rotate thumb and its handle. Hidden keeps their layout space.
        /// OnKeyDown checks the same flag before applying plus or minus.
        /// </summary>
        public bool AllowRotation
        {
            get { return _allowRotation; }
            set
            {
                _allowRotation = value;
                if (!_allowRotation)
                {
                    this.RotateThumbHandle.Visibility = Visibility.Hidden;
                    this.RotateThumb.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.RotateThumbHandle.Visibility = Visibility.Visible;
                    this.RotateThumb.Visibility = Visibility.Visible; ;
                }
            }
        }

        /// <summary>
        /// Each value is cast to int, so differences below one unit count as unchanged. An angle of
        /// 0.7 gives 0, and a Height of 300.4 against an adorner ActualHeight of 300.9 also
        /// compares equal. The box counts as unchanged only at offset zero, no rotation and the
        /// adorner's own size.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                bool changed = false;
                if (_rotateTransform != null && (int)_rotateTransform.Angle != 0)
                    changed = true;
                else if ((int)this._adorner.Position.X != 0)
                    changed = true;
                else if ((int)this._adorner.Position.Y != 0)
                    changed = true;
                else if ((int)this.Height != (int)this._adorner.ActualHeight)
                    changed = true;
                else if ((int)this.Width != (int)this._adorner.ActualWidth)
                    changed = true;

                return changed;
            }
        }

        /// <summary>
        /// Drops the adorner and undo stack. Methods that read _adorner or _undoStack must not run
        /// afterwards.
        /// </summary>
        internal void CleanUp()
        {
            this.Focusable = false;
            _adorner = null;
            _undoStack = null;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Passes through to the PreviewImage element.
        /// </summary>
        public System.Windows.Media.ImageSource ImageSource
        {
            get
            {
                return PreviewImage.Source;
            }
            set
            {
                PreviewImage.Source = value;
            }
        }

        /// <summary>
        /// Passes through to the PreviewImage element's Stretch.
        /// </summary>
        public System.Windows.Media.Stretch ImageStretch
        {
            get
            {
                return PreviewImage.Stretch;
            }
            set
            {
                PreviewImage.Stretch = value;
            }
        }

        #endregion

        #region OnResolutionChanged

        /// <summary>
        /// Skips the first real assignment, where the old value is the default infinity or NaN. On
        /// later changes the width and X offset keep their proportion of the image width: old 1000
        /// to new 500 turns Width 300 into 150 and X 200 into 100. MinWidth becomes 10% of the new
        /// width.
        /// </summary>
        private static void MaxWidthPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            FreeTransformVisual adornerControl = obj as FreeTransformVisual;
            if (adornerControl == null
                || Double.IsInfinity((double)args.OldValue)
                || Double.IsNaN((double)args.OldValue)
                || adornerControl._adorner == null)
            {
                return;
            }
            adornerControl.MinWidth = 0.1 * (double)args.NewValue;

            double iPercentWidth = adornerControl.Width / (double)args.OldValue;
            adornerControl.Width = iPercentWidth * (double)args.NewValue;

            double iPercentX = adornerControl._adorner.Position.X / (double)args.OldValue;
            adornerControl._adorner.Position = new Point(iPercentX * (double)args.NewValue, adornerControl._adorner.Position.Y);

            // resize
            adornerControl.UpdateImageMask();
        }

        /// <summary>
        /// Same as MaxWidthPropertyChanged on the vertical axis. With the old height 600 and the
        /// new 1200, Height 100 becomes 200 and Y 60 becomes 120. MinHeight becomes 120.
        /// </summary>
        private static void MaxHeightPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            FreeTransformVisual adornerControl = obj as FreeTransformVisual;
            if (adornerControl == null
                || Double.IsInfinity((double)args.OldValue)
                || Double.IsNaN((double)args.OldValue)
                || adornerControl._adorner == null)
            {
                return;
            }
            adornerControl.MinHeight = 0.1 * (double)args.NewValue;

            double iPercentHeight = adornerControl.Height / (double)args.OldValue;
            adornerControl.Height = iPercentHeight * (double)args.NewValue;

            double iPercentY = adornerControl._adorner.Position.Y / (double)args.OldValue;
            adornerControl._adorner.Position = new Point(adornerControl._adorner.Position.X, iPercentY * (double)args.NewValue);

            // resize
            adornerControl.UpdateImageMask();
        }
        #endregion

        /// <summary>
        /// Takes the fractional values stored in history and turns them into pixels: size.Width 0.5
        /// with MaxWidth 800 gives Width 400. It creates the RotateTransform if no edit has created
        /// one yet.
        /// </summary>
        internal void SetValues(Size size, Point offsetPercent, double angle)
        {
            _adorner.Position = new Point(offsetPercent.X * this.MaxWidth, offsetPercent.Y * this.MaxHeight);
            this.Width = size.Width * this.MaxWidth;
            this.Height = size.Height * this.MaxHeight;

            if (_rotateTransform == null)
            {
                _rotateTransform = new RotateTransform(0);
                this.RenderTransform = _rotateTransform;
            }
            _rotateTransform.Angle = angle;
            UpdateImageMask();

            this.InvalidateMeasure();
        }

        /// <summary>
        /// Snapshot taken before every drag and every key nudge. It reuses an existing
        /// RotateTransform, otherwise installs one at 0 degrees, so later code can rely on
        /// _rotateTransform being set.
        /// </summary>
        public void UpdateInitialValues()
        {
            _transformOrigin = this.RenderTransformOrigin;
            _rotateTransform = this.RenderTransform as RotateTransform;
            if (_rotateTransform == null)
            {
                _rotateTransform = new RotateTransform(0.0);
                this.RenderTransform = _rotateTransform;
                _initialAngleDegrees = 0.0;
                _angleRadians = 0.0;
            }
            else
            {
                _angleRadians = _rotateTransform.Angle * Math.PI / 180.0;
                _initialAngleDegrees = _rotateTransform.Angle;
            }
            // Divides by the image size so the snapshot is resolution-independent, matching the
            // units of SetValues and FinalizeValues.
            _initialPosition.X = _adorner.Position.X / this.MaxWidth;
            _initialPosition.Y = _adorner.Position.Y / this.MaxHeight;

            _initialScale.Width = this.ActualWidth / this.MaxWidth;
            _initialScale.Height = this.ActualHeight / this.MaxHeight;

            // TranslatePoint maps the box centre through the render transform into adorner space.
            // Rotation about the centre leaves this point fixed.
            _rotateCenterPoint = this.TranslatePoint(new Point(this.Width * this.RenderTransformOrigin.X,
                                                               this.Height * this.RenderTransformOrigin.Y), _adorner);
            // Reads the live mouse position, so for keyboard edits this vector is computed but
            // unused.
            _rotateStartVector = (Mouse.GetPosition(_adorner) - _rotateCenterPoint);
        }

        /// <summary>
        /// Pushes one history entry from the UpdateInitialValues snapshot to the current state. It
        /// needs that snapshot first, because _rotateTransform must be set.
        /// </summary>
        public void FinalizeValues()
        {
            var HistoryCommand = new RotateScalePositionHistoryCommand(_undoStack, FreeTransformTool.ToolName,
                                                                       _initialScale, new Size(this.ActualWidth / this.MaxWidth, this.ActualHeight / this.MaxHeight),
                                                                       _initialPosition, new Point(_adorner.Position.X / this.MaxWidth, _adorner.Position.Y / this.MaxHeight),
                                                                       _initialAngleDegrees, _rotateTransform.Angle);
            _undoStack.Enqueue(HistoryCommand);

            UpdateImageMask();
        }

        #region Event Handlers
        /// <summary>
        /// Shared by all thumbs: it remembers the active thumb, snapshots the start state and takes
        /// keyboard focus so Escape and Enter reach OnKeyUp.
        /// </summary>
        private void ThumbDragStarted(object sender, DragStartedEventArgs e)
        {
            _currentDragThumb = sender as Thumb;

            UpdateInitialValues();
            Keyboard.Focus(this);
        }

        /// <summary>
        /// A drag stopped by CancelDrag reports Canceled, so nothing is recorded for it.
        /// </summary>
        private void ThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (!e.Canceled)
            {
                FinalizeValues();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(this);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            Keyboard.Focus(this);
            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            Keyboard.Focus(this);
            base.OnMouseRightButtonUp(e);
        }

        /// <summary>
        /// Every handled key press snapshots the state and records its own history entry, so each
        /// nudge can be undone on its own.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if ((_currentDragThumb == null) || !_currentDragThumb.IsDragging)
            {
                // if a drag is in place, the thumb does the dragging, and we should not handle the move/rotate
                UpdateInitialValues();

                Point? moveChange = null;
                double? newAngle = null;
                // An auto-repeating key moves 3 pixels per event instead of 1 to speed up held
                // keys.
                double fixedDelta = e.IsRepeat ? 3 : 1;
                if (e.Key == Key.Up)
                {
                    moveChange = new Point(0, -fixedDelta);
                }
                else if (e.Key == Key.Down)
                {
                    moveChange = new Point(0, fixedDelta);
                }
                else if (e.Key == Key.Left)
                {
                    moveChange = new Point(-fixedDelta, 0);
                }
                else if (e.Key == Key.Right)
                {
                    moveChange = new Point(fixedDelta, 0);
                }
                else if (e.Key == Key.Subtract || e.Key == Key.OemMinus)
                {
                    newAngle = _rotateTransform.Angle - 1;
                }
                else if (e.Key == Key.Add || e.Key == Key.OemPlus)
                {
                    newAngle = _rotateTransform.Angle + 1;
                }


                // Arrow moves apply in adorner axes without the rotation, unlike
                // MoveThumb_DragDelta.
                if (moveChange != null)
                {
                    var curPosition = _adorner.Position;
                    _adorner.Position = new Point(curPosition.X + moveChange.Value.X, curPosition.Y + moveChange.Value.Y);

                    FinalizeValues();
                    e.Handled = true;
                }
                // Plus and minus turn the box by 1 degree, and only while rotation is allowed.
                if (_allowRotation && (newAngle != null))
                {
                    _rotateTransform.Angle = newAngle.Value;

                    FinalizeValues();
                    InvalidateMeasure();
                    e.Handled = true;
                }
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Acting on key-up keeps a held key from firing these commands repeatedly. Any running
        /// drag is cancelled first, so its completion records no history, before the routed command
        /// runs with this control as target. The CanExecute result is not checked.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            // cancel
            if (e.Key == Key.Escape)
            {
                // Reset drag back to initial point if drag is in progress
                if (_currentDragThumb != null)
                {
                    _currentDragThumb.CancelDrag();
                }

                var discardCommand = CommandLibrary.DiscardTool;
                discardCommand.CanExecute(null, this);
                discardCommand.Execute(null, this);
                e.Handled = true;
            }
            // apply
            else if (e.Key == Key.Return)
            {
                // commit the changes to image
                if (_currentDragThumb != null)
                {
                    _currentDragThumb.CancelDrag();
                }

                var applyCommand = CommandLibrary.ApplyTool;
                applyCommand.CanExecute(null, this);
                applyCommand.Execute(null, this);
                e.Handled = true;
            }

            base.OnKeyUp(e);
        }

        /// <summary>
        /// Drag deltas come in the thumb's own rotated axes. Rotating them maps them to adorner
        /// axes: at 90 degrees a change of (10, 0) becomes (0, 10).
        /// </summary>
        private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        { 
            e.Handled = true;

            Point change = new Point(e.HorizontalChange, e.VerticalChange);

            // Transform the change with the rotate transform ( - rotate to angle)
            if (_rotateTransform != null)
            {
                change = _rotateTransform.Transform(change);
            }

            var curPosition = _adorner.Position;
            _adorner.Position = new Point(curPosition.X + change.X, curPosition.Y + change.Y);

            UpdateImageMask();
        }

        /// <summary>
        /// The handle's alignments select the edge, so a corner handle runs one vertical and one
        /// horizontal branch. A positive change shrinks the box, and the position shift keeps the
        /// opposite edge in place despite rotation about the moving centre.
        /// </summary>
        private void ResizeThumbs_DragDelta(object sender, DragDeltaEventArgs e)
        {
            e.Handled = true;

            Control shapeHandle = sender as Control;
            if (shapeHandle == null)
                return;

            if (shapeHandle.VerticalAlignment == VerticalAlignment.Bottom)
            {
                // Dragging the bottom edge up shrinks the box; the Math.Min cap stops it at
                // MinHeight. With ActualHeight 100 and MinHeight 20, a drag of -150 gives min(150,
                // 80) = 80, so the new height is 20.
                double verticalChange = Math.Min(-e.VerticalChange, this.ActualHeight - this.MinHeight);
                double newHeight = this.Height - verticalChange;
                if ((newHeight >= this.MinHeight) && (newHeight <= this.MaxHeight))
                {
                    Point posOffset = _adorner.Position;

                    // Adjust location
                    Point newPos = new Point();
                    /* This isn't quite right, but works in enough conditions (when not
                     * translated far from center).  */
                    newPos.Y = posOffset.Y + (_transformOrigin.Y *
                                                verticalChange *
                                                (1 - Math.Cos(-_angleRadians)));
                    // At angle 0 both corrections vanish: the top stays fixed and only Height
                    // changes.
                    newPos.X = posOffset.X - (verticalChange *
                                                _transformOrigin.Y *
                                                Math.Sin(-_angleRadians));
                    _adorner.Position = newPos;

                    this.Height -= verticalChange;
                    UpdateImageMask();
                }
            }
            else if (shapeHandle.VerticalAlignment == VerticalAlignment.Top)
            {
                // Dragging the top edge down by a positive VerticalChange shrinks the box. At
                // angle 0 the new Y is Y plus the change, so the top follows the mouse while the
                // bottom stays fixed.
                double verticalChange = Math.Min(e.VerticalChange, this.ActualHeight - this.MinHeight);
                double newHeight = this.Height - verticalChange;
                if ((newHeight >= this.MinHeight) && (newHeight <= this.MaxHeight))
                {
                    Point posOffset = _adorner.Position;

                    // Adjust location
                    Point newPos = new Point();
                    /* This works better than the other one in Bottom (but is not perfect).  */
                    newPos.Y = posOffset.Y +
                                (verticalChange * Math.Cos(-_angleRadians)) +
                                 _transformOrigin.Y *
                                 verticalChange *
                                 (1 - Math.Cos(-_angleRadians));

                    newPos.X = posOffset.X +
                                verticalChange * Math.Sin(-_angleRadians) -
                                _transformOrigin.Y * verticalChange * Math.Sin(-_angleRadians);

                    _adorner.Position = newPos;

                    this.Height -= verticalChange;
                    UpdateImageMask();
                }
            }

            if (shapeHandle.HorizontalAlignment == HorizontalAlignment.Left)
            {
                // Dragging the left edge right shrinks the box. At angle 0 the X offset grows by
                // the change, so the right edge stays put.
                double horizontalChange = Math.Min(e.HorizontalChange, this.ActualWidth - this.MinWidth);
                double newWidth = this.Width - horizontalChange;
                if ((newWidth >= this.MinWidth) && (newWidth <= this.MaxWidth))
                {
                    Point posOffset = _adorner.Position;

                    // Adjust location
                    Point newPos = new Point();
                    /* This isn't quite right, but works in enough conditions (when not
                     * translated far from center).  */
                    newPos.Y = posOffset.Y + (horizontalChange *
                                                Math.Sin(_angleRadians) -
                                                _transformOrigin.X *
                                                horizontalChange *
                                                Math.Sin(_angleRadians));
                    newPos.X = posOffset.X + (
                                                horizontalChange *
                                                Math.Cos(_angleRadians) +
                                                _transformOrigin.X *
                                                horizontalChange *
                                                (1 - Math.Cos(_angleRadians))
                                              );



                    _adorner.Position = newPos;

                    this.Width -= horizontalChange;
                    UpdateImageMask();
                }
            }
            else if (shapeHandle.HorizontalAlignment == HorizontalAlignment.Right)
            {
                // The sign is flipped so dragging the right edge left shrinks the box. At angle 0
                // the position is unchanged and only Width moves the right edge.
                double horizontalChange = Math.Min(-e.HorizontalChange, this.ActualWidth - this.MinWidth);
                double newWidth = this.Width - horizontalChange;
                if ((newWidth >= this.MinWidth) && (newWidth <= this.MaxWidth))
                {
                    Point posOffset = _adorner.Position;

                    // Adjust location
                    Point newPos = new Point();
                    /* This isn't quite right, but works in enough conditions (when not
                     * translated far from center).  */
                    newPos.Y = posOffset.Y - (_transformOrigin.X *
                                                horizontalChange *
                                                Math.Sin(_angleRadians));
                    newPos.X = posOffset.X + (horizontalChange *
                                                _transformOrigin.X *
                                                (1 - Math.Cos(_angleRadians)));
                    _adorner.Position = newPos;

                    this.Width -= horizontalChange;
                    UpdateImageMask();
                }
            }
        }

        /// <summary>
        /// Vector.AngleBetween gives the signed degrees swept from the start vector, which is
        /// rounded and added to the start angle. Starting at 30 degrees and sweeping 44.6 gives 75.
        /// The rotation is absolute from the snapshot, so errors do not accumulate.
        /// </summary>
        private void RotateThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Vector rotOffset = Mouse.GetPosition(_adorner) - _rotateCenterPoint;
            double relAngle = Vector.AngleBetween(_rotateStartVector, rotOffset);
            var rt = this.RenderTransform as RotateTransform;
            if (rt != null)
            {
                rt.Angle = _initialAngleDegrees + Math.Round(relAngle);
            }
            UpdateImageMask();
            this.InvalidateMeasure();
        }
        #endregion

        /// <summary>
        /// Sets the mask's rectangle to the full image size at minus the adorner offset, so it
        /// lines up with the image area in this control's coordinates. Offset (50, 30) with an 800
        /// by 600 image gives a rectangle at (-50, -30) of 800 by 600. The mask turns by the
        /// opposite angle about the box centre, keeping it aligned with the unrotated image.
        /// </summary>
        public void UpdateImageMask()
        {
            double width = this.MaxWidth;
            double height = this.MaxHeight;
            var curTransform = this.ImageMask.Transform as RotateTransform;

            if (curTransform == null)
            {
                this.ImageMask.Transform = new RotateTransform();
                curTransform = (RotateTransform)this.ImageMask.Transform;
            }
            if (_rotateTransform != null)
            {
                curTransform.CenterX = (this.RenderTransformOrigin.X * this.Width);
                curTransform.CenterY = (this.RenderTransformOrigin.Y * this.Height);
                curTransform.Angle = -_rotateTransform.Angle;
            }
            Rect newMask = new Rect
            {
                Width = width,
                Height = height,
                X = -_adorner.Position.X,
                Y = -_adorner.Position.Y
            };

            this.ImageMask.Rect = newMask;
        }
    }
}

/*
 * Implements a dial-style control whose rotation angle is the Degrees dependency property, kept
 * within 0 to 360 and applied to mRotateTransform. Keyboard, mouse wheel, thumb dragging and
 * clicking to snap all write Degrees, and the change callback normalizes the value before the
 * transform is updated and DegreesChanged is raised. A drag records the centre, start vector and
 * starting angle in fields that later drag events read, so Escape can cancel it and restore the
 * starting angle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace TaldaVo.ConnectLink.Gui.Controls
{
   /// <summary>
   /// Interaction logic for RotateButton.xaml
   /// </summary>
   public partial class RotateButton : UserControl
    {
       /// <summary>
       /// Defaults to 0; every write goes through degreesChanged.
       /// </summary>
       static public readonly DependencyProperty DegreesProperty = DependencyProperty.Register("Degrees", typeof(double), typeof(RotateButton), new FrameworkPropertyMetadata((double)0.0, new PropertyChangedCallback(degreesChanged)));       

       private Point mRotateCenterPoint;
       private Vector mRotateStartVector;

       private double mInitialAngleDegrees;

       public RotateButton()
       {
          InitializeComponent();
       }

       /// <summary>
       /// Out-of-range values are rewritten by setting Degrees again, which re-enters this
       /// callback. Only a value in [0, 360) reaches the else branch, so the transform and
       /// DegreesChanged see normalized angles.
       /// </summary>
       private static void degreesChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
       {
          var rb = obj as RotateButton;
          if (rb == null) return;

          double angle = (double)args.NewValue;

          if (angle >= 360.0)
          {
             // The int cast drops the fraction, e.g. 365.5 becomes 5.
             rb.Degrees = (int)angle % 360;
          }
          else if(angle <= -360.0)
          { 
             // For example, -370 gives -10 here and then 350; -720 gives 360, which the next pass
             // turns into 0.
             rb.Degrees = 360 + ((int)angle % 360);
          }
          else if(angle < 0)
          {
             // For example, -10 becomes 350.
             rb.Degrees = 360.0 + angle;
          }
          else
          {
             rb.mRotateTransform.Angle = angle; 
             rb.OnDegreesChanged();
          }          
       }


       public double Degrees
       {
          get { return (double)GetValue(DegreesProperty); }
          set { SetValue(DegreesProperty, value); }
       }

       public static readonly RoutedEvent DegreesChangedEvent = EventManager.RegisterRoutedEvent("DegreesChanged",
             RoutingStrategy.Bubble, typeof(RoutedEvent), typeof(RotateButton));

       public event RoutedEventHandler DegreesChanged
       {
          add { AddHandler(DegreesChangedEvent, value); }
          remove { RemoveHandler(DegreesChangedEvent, value); }
       }

       private void OnDegreesChanged()
       {
          RaiseEvent(new RoutedEventArgs(RotateButton.DegreesChangedEvent, this));
       }


       protected override void OnKeyDown(KeyEventArgs e)
       {
          // A held key (auto-repeat) steps 5 degrees; a single press steps 1.
          double offset = e.IsRepeat ? 5.0 : 1.0;
          if (e.Key == Key.Subtract || e.Key == Key.OemMinus)
          {
             this.Degrees -= offset;
          }
          else if (e.Key == Key.Add || e.Key == Key.OemPlus)
          {
             this.Degrees += offset;
          }

          base.OnKeyDown(e);
       }

       protected override void OnKeyUp(KeyEventArgs e)
       {            
          if (e.Key == Key.Escape)
          {
             // Cancelling makes the thumb raise DragCompleted with Canceled set, and
             // Thumb_DragCompleted then restores the starting angle.
             this.mRotateThumb.CancelDrag();
             e.Handled = true;
          }

          base.OnKeyUp(e);
       }

       protected override void OnMouseWheel(MouseWheelEventArgs e)
       {
          e.Handled = true;

          // One standard wheel notch (120) turns the control by 1 degree.
          double delta = e.Delta / 120.0;
          // Larger deltas are scaled up, e.g. 240 gives 2 and then 20 degrees.
          if (Math.Abs(Math.Floor(delta)) > 1.0) delta *= 10.0;

          this.Degrees += delta;

          base.OnMouseWheel(e);
       }

       protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
       {
          this.Focus();
          base.OnMouseLeftButtonUp(e);
       }

       #region thumb events

       private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
       {
          var width = this.ActualWidth * 0.5;
          var height = this.ActualHeight * 0.5;
          mRotateCenterPoint = TranslatePoint(new Point(width, height), this);
          // This vector from the centre is the reference that Thumb_DragDelta measures the swept
          // angle against.
          mRotateStartVector = Point.Subtract(Mouse.GetPosition(this), mRotateCenterPoint);

          mInitialAngleDegrees = this.Degrees;
          Focus();
       }

       private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
       {
          var currentPos = Mouse.GetPosition(this);
          var currentVector = Point.Subtract(currentPos, mRotateCenterPoint);
          // The signed angle in degrees between the start and current pointer vectors, so dragging
          // back past the start gives a negative angle.
          var angle = Vector.AngleBetween(mRotateStartVector, currentVector);

          // The angle is measured from the drag start and added to the angle held then, rather
          // than accumulated per event, so rounding does not build up over time.
          this.Degrees = mInitialAngleDegrees + Math.Round(angle);

          this.InvalidateMeasure();
       }

       private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
       {
          if (e.Canceled)
          {
             this.Degrees = mInitialAngleDegrees;
          }
       }
       #endregion

       private void snapToPoint(object sender, MouseButtonEventArgs e)
       {
          var width = this.ActualWidth * 0.5;
          var height = this.ActualHeight * 0.5;
          var currentPos = e.GetPosition(this);
          
          mRotateCenterPoint = TranslatePoint(new Point(width, height), this);
          mRotateStartVector = Point.Subtract(currentPos, mRotateCenterPoint);

          // Y is flipped so that up is positive, letting (0, 1) below stand for the top of the
          // control.
          mRotateStartVector.Y = -mRotateStartVector.Y;          
          // Clicks within 5 pixels of the centre are too close to give a stable direction and
          // reset the angle to 0.
          if (mRotateStartVector.Length > 5.0)
          {
             var angleForStart = Vector.AngleBetween(mRotateStartVector, new Vector(0, 1));

             //if crtl key is pressed rotate to exact angle              
             if ((Keyboard.Modifiers & ModifierKeys.Control) > 0)
             {
                this.Degrees = angleForStart;
             }
             else
             {
                //otherwise round to nearest 45degreas     
                var rounded45 = (int)Math.Floor((angleForStart + 22.5) / 45.0);
                // For example, 30 gives floor(52.5 / 45) = 1, so 45; -100 gives floor(-77.5 / 45)
                // = -2, so -90, which is normalized to 270.
                this.Degrees = rounded45 * 45.0;
             }
          }
          else
          {
             this.Degrees = 0;
          }


          this.Focus();
       }         
    }
}

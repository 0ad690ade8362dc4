using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TaldaVo.ConnectLink.ImageEditor.Controls;

namespace TaldaVo.ConnectLink.Gui.Controls
{
    /// <summary>
    /// Interaction logic for DraggableContentControl.xaml
    /// </summary>
    public partial class DraggableContentControl : UserControl
    {
        /// <summary>
        /// Default used only when FadeAmount is never set; the constructor always overwrites it
        /// with 0.7 or 1.0 depending on fade.
        /// </summary>
        public static readonly DependencyProperty FadeAmountProperty = DependencyProperty.Register("FadeAmount",
            typeof(double),
            typeof(DraggableContentControl),
            new UIPropertyMetadata(0.7));

        /// <summary>
        /// Bubbling, so a handler on an ancestor of this control also receives DragComplete.
        /// </summary>
        public static readonly RoutedEvent DragCompleteEvent = EventManager.RegisterRoutedEvent("DragComplete",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(DraggableContentControl));

        private FrameworkElementAdorner mAdorner;

        /// <summary>
        /// Held weakly so this control does not keep the container alive; Target may be null once
        /// the container is collected.
        /// </summary>
        private WeakReference mContainer;

        public DraggableContentControl(FrameworkElement container, object content, Point location, bool fade)
        {
            InitializeComponent();

            FadeAmount = fade ? 0.7 : 1.0;

            // save away the container. we may need to check where the mouse was released
            mContainer = new WeakReference(container);

            // this is the FrameworkElementAdorner that displays the control
            mAdorner = new FrameworkElementAdorner(this, container, location);

            // ensure that this UserControl is running in a focus scope so 
            // keyboard focus can be directed to only this one adorner
            FocusManager.SetIsFocusScope(mAdorner, true);

            // contentControl is only assigned inside InitializeComponent, so this must stay after
            // that call.
            contentControl.Content = content;
        }


        public FrameworkElementAdorner Adorner
        {
            get { return mAdorner; }
        }

        /// <summary>
        /// when a drag is active, this determines how 'transparent' the dragged
        /// item will appear. '1.0' is opaque, '0.0' is invisible
        /// </summary>
        public double FadeAmount
        {
            get { return (double) GetValue(FadeAmountProperty); }
            set { SetValue(FadeAmountProperty, value); }
        }

        /// <summary>
        /// Raised when a drag operation is complete
        /// </summary>
        public event RoutedEventHandler DragComplete
        {
            add { AddHandler(DragCompleteEvent, value); }
            remove { RemoveHandler(DragCompleteEvent, value); }
        }

        private void RaiseDragComplete()
        {
            var args = new RoutedEventArgs(DragCompleteEvent);

            RaiseEvent(args);
        }

        /// <summary>
        /// Moves the adorner without the bounds checks applied while dragging.
        /// </summary>
        public void Reposition(Point p)
        {
            mAdorner.Position = p;
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var x = mAdorner.Position.X + e.HorizontalChange;
            var y = mAdorner.Position.Y + e.VerticalChange;
            var p = new Point(x, y);

            // keep the dragged control within the bounds of the parent window

            if (p.X < 0)
            {
                p.X = 0;
            }

            if (p.Y < 0)
            {
                p.Y = 0;
            }

            // ** this assumes that the container is a UIElement **
            if (mContainer != null && mContainer.Target != null && mContainer.Target is FrameworkElement)
            {
                // Pins the right edge to the container: with a container 500 wide and a control
                // 120 wide, an X of 420 becomes 380.
                if (p.X + ActualWidth > ((FrameworkElement) mContainer.Target).ActualWidth)
                {
                    p.X = ((FrameworkElement) mContainer.Target).ActualWidth - ActualWidth;
                }

                if (p.Y + mAdorner.ActualHeight > ((FrameworkElement) mContainer.Target).ActualHeight)
                {
                    // Past the bottom, this step's vertical move is taken back instead of pinned,
                    // so Y stays where it was before this delta. The height tested here is the
                    // adorner's.
                    p.Y = p.Y - e.VerticalChange;
                }
            }

            mAdorner.Position = p;
        }

        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            RaiseDragComplete();
        }
    }
}

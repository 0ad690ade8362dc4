/*
 * Shows a user control floating over a given element through a FrameworkElementAdorner. The user
 * can drag it inside the owner window, and a toggle button folds it to a 20-unit strip or opens it
 * back to full height. The constructor installs the adorner at once, each drag delta moves the
 * adorner's Position, and the toggle handlers switch Height between MaxHeight and 20.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace TaldaVo.ConnectLink.ImageEditor.Controls
{
    /// <summary>
    /// Interaction logic for ControlFloater.xaml
    /// </summary>
    public partial class ControlFloater : UserControl
    {
        FrameworkElementAdorner mAdorner = null;

        /// <summary>
        /// Held weakly so the floater does not keep the window alive; once the window is collected,
        /// dragging skips the right and bottom limits.
        /// </summary>
        WeakReference mOwner;
        public ControlFloater(Window owner, FrameworkElement adornerElement, Point location, Size size)
        {
            this.InitializeComponent();
            // Setting the adorner object here adds the adorner to the element's adorner layer, so
            // the floater appears as soon as it is built; this throws if the element has no
            // adorner layer.
            mAdorner = new FrameworkElementAdorner(this, adornerElement, location);
            FocusManager.SetIsFocusScope(mAdorner, true);
            this.Width = size.Width;
            this.Height = size.Height;
            // MaxHeight stores the expanded height that ToggleButton_Checked restores after the
            // control has been folded.
            this.MaxHeight = size.Height;
            mOwner = new WeakReference(owner);
        }

        /// <summary>
        /// Hides UserControl.Content and is write-only; the value goes into the inner
        /// contentControl, so the XAML layout around it is kept.
        /// </summary>
        public new object Content
        {
            set {  this.contentControl.Content = value; }
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Point location = new Point(mAdorner.Position.X + e.HorizontalChange,
                mAdorner.Position.Y + e.VerticalChange);

            if (location.X < 0) location.X = 0;
            if (location.Y < 0) location.Y = 0;

            Window owner = null;
            if (mOwner != null)
            {
                owner = mOwner.Target as Window;
            }

            if (owner != null)
            {
                // Keeps X + 35 within the owner width; for example, a width of 800 and an X of 790
                // gives an X of 765.
                if ((location.X + 35) > owner.ActualWidth)
                    location.X = owner.ActualWidth - 35;

                if ((location.Y + mAdorner.ActualHeight) > owner.ActualHeight)
                {
                    // Instead of clamping, this undoes only the vertical part of the drag, so the
                    // floater keeps its previous height on screen while still moving sideways.
                    location.Y -= e.VerticalChange;
                }
            }

            mAdorner.Position = location;
        }

        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            if ((double.IsInfinity(this.MaxHeight)) || (double.IsNaN(this.MaxHeight))) return;
            this.Height = this.MaxHeight;

            if (this.IsLoaded)
            {
                this.DownArrow.Visibility = Visibility.Collapsed;
                this.UpArrow.Visibility = Visibility.Visible;
            }
        }

        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            this.Height = 20;
            if (this.IsLoaded)
            {
                this.DownArrow.Visibility = Visibility.Visible;
                this.UpArrow.Visibility = Visibility.Collapsed;
            }
        }
    }
}

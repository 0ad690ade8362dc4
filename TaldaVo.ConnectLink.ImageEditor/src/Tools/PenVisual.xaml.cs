/*
 * A control that hosts an InkCanvas laid out at the source image's native size. A ScaleTransform
 * maps the canvas onto the displayed size. MaxWidth and MaxHeight are bound by the owner, and each
 * change rescales the canvas through UpdateScale. Every stroke change enqueues a history command
 * stamped with a counter that rises on each mouse-up. Escape and Return run the discard and apply
 * commands when no stroke is in progress.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Media;

namespace TaldaVo.ConnectLink.ImageEditor.Tools
{
    /// <summary>
    /// Interaction logic for PenVisual.xaml
    /// </summary>
    public partial class PenVisual : UserControl
    {
        #region Members

        HistoryCommandStack mUndoStack;
        ScaleTransform mScaleTransform;
        double mNativeWidth, mNativeHeight;
        /// <summary>
        /// Counts mouse-ups on the canvas. History commands queued before the next mouse-up carry
        /// the same count.
        /// </summary>
        long mEditingOperationCount;

        #endregion

        #region Constructor/Destructor

        static PenVisual()
        {
            // Metadata overrides give callbacks when the bound maximum sizes change.
            MaxWidthProperty.OverrideMetadata(typeof(PenVisual), new FrameworkPropertyMetadata(maxWidthPropertyChanged));
            MaxHeightProperty.OverrideMetadata(typeof(PenVisual), new FrameworkPropertyMetadata(maxHeightPropertyChanged));
        }

        public PenVisual(HistoryCommandStack undoStack, double nativeWidth, double nativeHeight)
        {
            InitializeComponent();
            mUndoStack = undoStack;
            mNativeWidth = nativeWidth;
            mNativeHeight = nativeHeight;
            Focusable = true;

            mScaleTransform = new ScaleTransform();
            // A LayoutTransform, unlike a RenderTransform, makes layout use the scaled size.
            // Example: native width 1000 shown at 500 gives ScaleX 0.5.
            inkCanvas.LayoutTransform = mScaleTransform;

            this.inkCanvas.Strokes.StrokesChanged += new StrokeCollectionChangedEventHandler(Strokes_StrokesChanged);
            this.inkCanvas.MouseUp += new MouseButtonEventHandler(inkCanvas_MouseUp);

            // Hopefully this icon exists.  If its a custom icon and they didn't put it in the right place, then
            // we can have problems.  Just incase, I'll overload the try/catch
            try
            {
                // If the custom cursor cannot be created, the catch falls back to the system cross
                // cursor. ForceCursor makes this cursor override any cursor set on child elements.
                var imageUri = new Uri("pack://application:,,,/TaldaVo.ConnectLink.ImageEditor;component/Cursors/PenCursor.ico");
                inkCanvas.Cursor = CursorEx.CreateCursorFromResourceIcon(imageUri);
                inkCanvas.ForceCursor = true;
            }
            catch
            {
                inkCanvas.Cursor = Cursors.Cross;
                inkCanvas.ForceCursor = true;
            }
        }

        #endregion

        #region Methods

        internal void CleanUp()
        {
            mUndoStack = null;
            // Removal works with a new delegate instance because delegates compare equal by target
            // and method.
            this.inkCanvas.Strokes.StrokesChanged -= new StrokeCollectionChangedEventHandler(Strokes_StrokesChanged);
            this.inkCanvas.MouseUp -= new MouseButtonEventHandler(inkCanvas_MouseUp);
        }

        /// <summary>
        /// Keyboard focus lets Escape and Return reach OnKeyUp.
        /// </summary>
        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Set focus
            Keyboard.Focus(this);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Lets go ahead and keep setting the focus here in case
            // something else got the focus in between now and when we
            // loaded
            Keyboard.Focus(this);
            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Keys are ignored while the canvas holds mouse capture, that is, during a stroke.
            if (!inkCanvas.IsMouseCaptured)
            {
                if(e.Key == Key.Escape)
                {
                    // Escape runs DiscardTool with this control as the target and marks the key
                    // handled.
                    CommandLibrary.DiscardTool.CanExecute(null, this);
                    CommandLibrary.DiscardTool.Execute(null, this);
                    e.Handled = true;
                }
                else if(e.Key == Key.Return)
                {
                    // Return runs ApplyTool the same way.
                    CommandLibrary.ApplyTool.CanExecute(null, this);
                    CommandLibrary.ApplyTool.Execute(null, this);
                    e.Handled = true;
                }
            }
            base.OnKeyUp(e);
        }

        private static void maxWidthPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var pv = obj as PenVisual;
            // Skips the default infinite maximum and NaN, which would give no usable scale.
            if (pv == null || double.IsInfinity((double)args.NewValue) || double.IsNaN((double)args.NewValue))
                return;

            pv.UpdateScale();
        }

        private static void maxHeightPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var pv = obj as PenVisual;
            if (pv == null || double.IsInfinity((double)args.NewValue) || double.IsNaN((double)args.NewValue))
                return;

            pv.UpdateScale();
        }

        public void UpdateScale()
        {
            // Each axis is scaled only once its maximum is finite. Example: MaxHeight 300 and
            // native height 1200 give Height 300 and ScaleY 0.25.
            if (!double.IsInfinity(MaxWidth))
            {
                Width = MaxWidth;
                mScaleTransform.ScaleX = Width / mNativeWidth;
            }

            if (!double.IsInfinity(MaxHeight))
            {
                Height = MaxHeight;
                mScaleTransform.ScaleY = Height / mNativeHeight;
            }
        }

        /// <summary>
        /// Enqueues one command with an empty collection followed by a copy of every current
        /// stroke, tagged with the edit mode and the operation count.
        /// </summary>
        public void FinalizeValues()
        {
            StrokeCollection removed = new StrokeCollection();
            StrokeCollection added = new StrokeCollection(inkCanvas.Strokes);
            InkStrokesHistoryCommand cmd = new InkStrokesHistoryCommand(mUndoStack, inkCanvas.EditingMode, removed,
                added, mEditingOperationCount);
            mUndoStack.Enqueue(cmd);
        }

        /// <summary>
        /// PenTool.Apply calls this before rendering; this control has no extra layers to hide.
        /// </summary>
        public void HideUneededLayers()
        {
            // Not needed for this implementation
        }

        #endregion

        #region Event/Delegate Handlers

        void inkCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            mEditingOperationCount++;
        }

        void Strokes_StrokesChanged(object sender, StrokeCollectionChangedEventArgs e)
        {
            // Copies the event's stroke lists and passes the added set before the removed set,
            // along with the edit mode and the current operation count.
            StrokeCollection added = new StrokeCollection(e.Added);
            StrokeCollection removed = new StrokeCollection(e.Removed);
            InkStrokesHistoryCommand cmd = new InkStrokesHistoryCommand(mUndoStack, inkCanvas.EditingMode, added,
                removed, mEditingOperationCount);
            mUndoStack.Enqueue(cmd);
        }

        #endregion
    }
}

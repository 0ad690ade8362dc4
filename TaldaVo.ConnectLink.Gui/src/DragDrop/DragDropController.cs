/*
 * Lets WPF elements act as drag sources and drop targets through attached properties and bubbling
 * routed events. When AllowDragOff changes on a UIElement, the element gets a controller, which is
 * stored in a private attached property so each element has one. The controller hooks the
 * element's mouse events: a left press followed by movement past the system drag distance raises
 * DragOff. It also hooks the element's drag events, which raise DragOn, DragOnLeave and DroppedOn
 * with DragOnEventArgs and are forwarded to DropTargetHelper. Separately, ScrollOnDragDrop makes a
 * container scroll its first nested ScrollViewer when a drag nears its top or bottom edge.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TaldaVo.ConnectLink.Gui.DragDrop.WpfExtensions;
using System.Diagnostics;

namespace TaldaVo.ConnectLink.Gui.DragDrop
{
	public class DragDropController
	{
        /// <summary>
        /// Holds the controller made for an element, so later AllowDragOff changes reuse it instead
        /// of creating a second controller and hooking the same events again.
        /// </summary>
        private static readonly DependencyProperty DragDropControllerProperty =
            DependencyProperty.RegisterAttached("DragDropController", typeof(DragDropController),
             typeof(DragDropController));

        /// <summary>
        /// Shared by all controllers. It is non-null only while a DragOff event is being raised,
        /// and it is passed as DragSource in every DragOnEventArgs, so targets can tell a drag
        /// started from these elements.
        /// </summary>
        private static UIElement msDragStartObject;

        /// <summary>
        /// Property AllowDragOff True if drag off is supported for this dependency object.
        /// </summary>
        public static readonly DependencyProperty AllowDragOffProperty =
            DependencyProperty.RegisterAttached("AllowDragOff", typeof(bool), typeof(DragDropController),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(AllowDragOffPropertyChanged)));

        /// <summary>
        /// Raised on the source element once a pressed left button has moved at least the minimum
        /// drag distance.
        /// </summary>
        public static readonly RoutedEvent DragOffEvent =
            EventManager.RegisterRoutedEvent("DragOff", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(DragDropController));


        /// <summary>
        /// Raised on both DragEnter and DragOver. Handlers pick the allowed effect by setting
        /// Effects on the wrapped DragEventArgs.
        /// </summary>
        public static readonly RoutedEvent DragOnEvent =
            EventManager.RegisterRoutedEvent("DragOn", RoutingStrategy.Bubble,
            typeof(DragOnEventHandler), typeof(DragDropController));

        public static readonly RoutedEvent DragOnLeaveEvent =
            EventManager.RegisterRoutedEvent("DragOnLeave", RoutingStrategy.Bubble,
            typeof(DragOnEventHandler), typeof(DragDropController));

        public static readonly RoutedEvent DroppedOnEvent =
            EventManager.RegisterRoutedEvent("DroppedOn", RoutingStrategy.Bubble,
            typeof(DragOnEventHandler), typeof(DragDropController));

        /// <summary>
        /// Works on any FrameworkElement and does not need a controller.
        /// </summary>
        public static readonly DependencyProperty ScrollOnDragDropProperty =
            DependencyProperty.RegisterAttached("ScrollOnDragDrop", typeof(bool), typeof(DragDropController),
            new PropertyMetadata(false, new PropertyChangedCallback(HandleScrollOnDragDropChanged)));


        private UIElement mElement;
        /// <summary>
        /// True from a single left press on an element that allows drag off, until the button is
        /// released, the button is found not pressed, or a drag starts.
        /// </summary>
        private bool mMouseTracking;
        /// <summary>
        /// In the element's own coordinates, measured against later move positions.
        /// </summary>
        private Point mMouseStart;
        /// <summary>
        /// Effect chosen by DragOn handlers during DragEnter, used as the starting effect for every
        /// following DragOver.
        /// </summary>
        private DragDropEffects mLastDragDropEffect;



        /// <summary>
        /// Hooks the bubbling drag events, which make the element a drop target, and the preview
        /// mouse events, which detect the start of a drag.
        /// </summary>
        public DragDropController(UIElement uiElement)
        {
            if (uiElement == null)
            {
                throw new ArgumentNullException("uiElement");
            }

            mElement = uiElement;

            // Set whatever CanDragOff is, so any element with a controller can accept drops.
            mElement.AllowDrop = true;
            mElement.DragEnter += new DragEventHandler(PreviewDragEnter);
            mElement.DragLeave += new DragEventHandler(PreviewDragLeave);
            mElement.DragOver += new DragEventHandler(PreviewDragOver);
            mElement.Drop += new DragEventHandler(PreviewDrop);

            mElement.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(mElement_PreviewMouseLeftButtonUp);
            mElement.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(mElement_PreviewMouseLeftButtonDown);
            mElement.PreviewMouseMove += new MouseEventHandler(mElement_PreviewMouseMove);
        }

        private static DragDropController GetDragDropController(DependencyObject obj)
        {
            return (DragDropController)obj.GetValue(DragDropControllerProperty);
        }

        private static void SetDragDropController(DependencyObject obj, DragDropController value)
        {
            obj.SetValue(DragDropControllerProperty, value);
        }


        public static bool GetAllowDragOff(DependencyObject obj)
        {
            return (bool)obj.GetValue(AllowDragOffProperty);
        }
        public static void SetAllowDragOff(DependencyObject obj, bool value)
        {
            obj.SetValue(AllowDragOffProperty, value);
        }

        private static void AllowDragOffPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            UIElement uiElement = dependencyObject as UIElement;
            if (uiElement != null)
            {
                DragDropController dragDropController = DragDropController.GetDragDropController(dependencyObject);
                if (dragDropController == null)
                {
                    dragDropController = new DragDropController(uiElement);
                    SetDragDropController(dependencyObject, dragDropController);
                }
                // CanDragOff only gates starting a drag; drop handling is already active once the
                // controller exists.
                dragDropController.CanDragOff = (bool)e.NewValue;
            }
        }

        /// <summary>
        /// Add drag off handler to any object.
        /// </summary>
        public static void AddDragOffHandler(UIElement d, RoutedEventHandler handler)
        {
            // A null element is ignored without error.
            if (d != null)
            {
                d.AddHandler(DragOffEvent, handler);
            }
        }

        /// <summary>
        /// Remove drag off handler from any object.
        /// </summary>
        public static void RemoveDragOffHandler(UIElement d, RoutedEventHandler handler)
        {
            if (d != null)
            {
                d.RemoveHandler(DragOffEvent, handler);
            }
        }

        /// <summary>
        /// Drag off event.
        /// </summary>
        public event RoutedEventHandler DragOff
        {
            // Subscribing through the controller is the same as adding a routed handler to its
            // element, so the handler also sees DragOff events that bubble up from child elements.
            add { AddDragOffHandler(mElement, value); }
            remove { RemoveDragOffHandler(mElement, value); }
        }

        public static void AddDragOnHandler(UIElement d, DragOnEventHandler handler)
        {
            if (d != null)
            {
                d.AddHandler(DragOnEvent, handler);
            }
        }

        public static void RemoveDragOnHandler(UIElement d, DragOnEventHandler handler)
        {
            if (d != null)
            {
                d.RemoveHandler(DragOnEvent, handler);
            }
        }

        public event DragOnEventHandler DragOn
        {
            add { AddDragOnHandler(mElement, value); }
            remove { RemoveDragOnHandler(mElement, value); }
        }


        public static void AddDragOnLeaveHandler(UIElement d, DragOnEventHandler handler)
        {
            if (d != null)
            {
                d.AddHandler(DragOnLeaveEvent, handler);
            }
        }

        public static void RemoveDragOnLeaveHandler(UIElement d, DragOnEventHandler handler)
        {
            if (d != null)
            {
                d.RemoveHandler(DragOnLeaveEvent, handler);
            }
        }


        public event DragOnEventHandler DragOnLeave
        {
            add { AddDragOnLeaveHandler(mElement, value); }
            remove { RemoveDragOnLeaveHandler(mElement, value); }
        }


        public static void AddDroppedOnHandler(UIElement d, DragOnEventHandler handler)
        {
            if (d != null)
            {
                d.AddHandler(DroppedOnEvent, handler);
            }
        }

        public static void RemoveDroppedOnHandler(UIElement d, DragOnEventHandler handler)
        {
            if (d != null)
            {
                d.RemoveHandler(DroppedOnEvent, handler);
            }
        }


        public event DragOnEventHandler DroppedOn
        {
            add { AddDroppedOnHandler(mElement, value); }
            remove { RemoveDroppedOnHandler(mElement, value); }
        }


        public bool CanDragOff { get; set; }

        public static UIElement DragStartObject { get { return msDragStartObject; } set { msDragStartObject = value; } }


        void mElement_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Double and later clicks in a sequence do not begin tracking.
            if (e.ClickCount > 1)
            {
                return;
            }

            if (!CanDragOff)
            {
                return;
            }

            mMouseTracking = true;
            mMouseStart.X = e.GetPosition(mElement).X;
            mMouseStart.Y = e.GetPosition(mElement).Y;
        }

        void mElement_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Turn off mouse tracking.
            mMouseTracking = false;
        }

        void mElement_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Tracking also stops when the button is no longer pressed, for example after a
            // release that this element never saw.
            if (!mMouseTracking || e.LeftButton != MouseButtonState.Pressed)
            {
                mMouseTracking = false;
                return;
            }

            if (!CanDragOff)
            {
                return;
            }

            // Skips the move when this element is already the active drag source, such as moves
            // that arrive while its own DragOff handlers are running.
            if (msDragStartObject == mElement)
            {
                return;
            }

            Point pt = e.GetPosition(mElement);
            Vector v = Point.Subtract(pt, mMouseStart);
            // The same threshold is applied in any direction. If the system value were 4, moving
            // from (10,10) to (13,14) gives a distance of 5 and starts a drag.
            double distance = Math.Abs(v.Length);


            // Test for the minimum drag (distance)
            if (distance >= SystemParameters.MinimumHorizontalDragDistance)
            {
                // Turn off mouse tracking.
                mMouseTracking = false;

                try
                {
                    // Store the start object, so when DragOn is fired, we can test the source.
                    msDragStartObject = mElement;

                    // Fire the drag off event to tell the caller that a drag has started.
                    mElement.RaiseEvent(new RoutedEventArgs(DragDropController.DragOffEvent, mElement));

                }
                catch (Exception ex)
                {
                    // Exceptions from DragOff handlers are logged and swallowed, so they do not
                    // escape the mouse move handler.
                    Trace.WriteLine("DragOff Error: " + ex.Message);
                }
                finally
                {
                    // Cleared so later DragOn events are not credited to this element.
                    msDragStartObject = null;
                }

                return;
            }
        }


        protected void PreviewDragEnter(object sender, DragEventArgs e)
        {
            // Reset so the drop is refused unless a DragOn handler sets an effect.
            e.Effects = DragDropEffects.None;

            mElement.RaiseEvent(new DragOnEventArgs(DragOnEvent, mElement, msDragStartObject, e));
            mLastDragDropEffect = e.Effects;

            // Passes the window and the pointer position to DropTargetHelper, together with the
            // effect the handlers chose.
            DropTargetHelper.DragEnter(Window.GetWindow(mElement), e.Data, e.GetPosition(mElement), e.Effects);
            e.Handled = true;
        }

        protected void PreviewDragOver(object sender, DragEventArgs e)
        {
            // Each move starts from the effect chosen at enter; a handler's change here is not
            // kept for the next move.
            e.Effects = mLastDragDropEffect;
            mElement.RaiseEvent(new DragOnEventArgs(DragOnEvent, mElement, msDragStartObject, e));

            DropTargetHelper.DragOver(e.GetPosition(mElement), e.Effects);
            e.Handled = true;
        }

        protected void PreviewDragLeave(object sender, DragEventArgs e)
        {
            mElement.RaiseEvent(new DragOnEventArgs(DragOnLeaveEvent, mElement, msDragStartObject, e));
            DropTargetHelper.DragLeave(e.Data);

            e.Handled = true;
        }

        protected void PreviewDrop(object sender, DragEventArgs e)
        {
            // The helper is told the drop ends with no effect before DroppedOn handlers run.
            DropTargetHelper.Drop(e.Data, e.GetPosition(mElement), DragDropEffects.None);

            e.Handled = true;
            mElement.RaiseEvent(new DragOnEventArgs(DroppedOnEvent, mElement, msDragStartObject, e));
        }


        public static bool GetScrollOnDragDrop(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            return (bool)element.GetValue(ScrollOnDragDropProperty);
        }


        public static void SetScrollOnDragDrop(DependencyObject element, bool value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            element.SetValue(ScrollOnDragDropProperty, value);
        }

        private static void HandleScrollOnDragDropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement container = d as FrameworkElement;
            if (container == null)
            {
                return;
            }

            // Removing first keeps setting true twice from adding the handler twice; removing a
            // handler that was never added does nothing.
            Unsubscribe(container);
            // Compares the boxed new value, so false and null both leave the container
            // unsubscribed.
            if (true.Equals(e.NewValue))
            {
                Subscribe(container);
            }
        }

        private static void Subscribe(FrameworkElement container)
        {
            container.PreviewDragOver += OnContainerPreviewDragOver;
        }

        private static void OnContainerPreviewDragOver(object sender, DragEventArgs e)
        {
            FrameworkElement container = sender as FrameworkElement;
            if (container == null)
            {
                return;
            }

            // Searched again on every DragOver, so a ScrollViewer added later is still found.
            ScrollViewer scroll = DragDropController.GetFirstVisualChild<ScrollViewer>(container);
            if (scroll == null)
            {
                return;
            }

            // With a container 300 high, y = 250 is past 240 and scrolls down 20 pixels, y = 30
            // scrolls up 20, and y = 150 does nothing.
            double margin = 60;
            double y = e.GetPosition(container).Y;
            double scrollDelta = 20; // 20 pixels at a time

            if (y < margin)
            {
                scroll.ScrollToVerticalOffset(scroll.VerticalOffset - scrollDelta);
            }
            else if (y > container.ActualHeight - margin)
            {
                scroll.ScrollToVerticalOffset(scroll.VerticalOffset + scrollDelta);
            }
        }

        private static void Unsubscribe(FrameworkElement container)
        {
            container.PreviewDragOver -= OnContainerPreviewDragOver;
        }

        /// <summary>
        /// Gets first child given a parent of any type.
        /// </summary>
        /// <returns>The child.</returns>
        /// <param name="depObj">Parent object.</param>
        /// <typeparam name="T">Child type to find.</typeparam>
        public static T GetFirstVisualChild<T>(DependencyObject depObj) where T : DependencyObject
        {
            // If the parent object exists
            if (depObj != null)
            {
                // Recurse through all the parent object children
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    // Get the child
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);

                    // If the child exists and is of the searched type
                    if (child != null && child is T)
                    {
                        // return the result
                        return (T)child;
                    }

                    // Recurse through the successive children of the current child
                    T childOfChild = GetFirstVisualChild<T>(child);

                    // If we found one, return it
                    if (childOfChild != null)
                    {
                        // A match anywhere under an earlier child wins over later siblings, so the
                        // result is the first in depth-first order. The object passed in is never
                        // itself tested, and null input gives null.
                        return childOfChild;
                    }
                }
            }

            //We found nothing
            return null;
        }

	}
}

using System.Windows;

namespace TaldaVo.ConnectLink.Gui.DragDrop
{
    ///<summary>
    /// This class provides information about the drag and drop operation.
    /// This information is provided when the DragOn, DragOnLeave and DroppedOn
    /// events are raised.
    ///</summary>
    public class DragOnEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The element whose DragOff handlers were running when this was raised, or null when no
        /// DragDropController element is starting a drag, such as a drag from another application.
        /// </summary>
        private object mSource;
        private DragEventArgs mDragEventArgs;

        ///<summary>
        /// Gets the public source object for drag and drop operation.
        ///</summary>
        public object DragSource { get { return mSource; } }

        ///<summary>
        /// Gets the framework DragEventArgs for the drag and drop operation.
        ///</summary>
        public DragEventArgs DragEventArgs { get { return mDragEventArgs; } }


        ///<summary>
        /// Class constructor.
        ///</summary>
        ///<param name="routedEvent">Event identifier for the routed event being raised.</param>
        ///<param name="originator">The current object initiating this particular routed event.</param>
        ///<param name="internalObject">The internal object refers for drag drop operation.</param>
        ///<param name="eventArgs">The framework drag event arguments.</param>
        public DragOnEventArgs(RoutedEvent routedEvent, UIElement originator, object internalObject, DragEventArgs eventArgs)
            : base(routedEvent, originator)
        {
            // internalObject may be null; DragSource then reads null and handlers must allow for
            // it.
            this.mSource = internalObject;
            this.mDragEventArgs = eventArgs;
        }

    }
}

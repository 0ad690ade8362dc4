/*
 * Raises routed events and adds or removes their handlers on any DependencyObject by passing the
 * call to UIElement or ContentElement, the two WPF element kinds that define these methods. Any
 * other object is ignored without error.
 */
using System;
using System.Windows;

namespace TaldaVo.ConnectLink.Gui
{
    public static class RoutedEventHelper
    {
        public static void RaiseEvent(DependencyObject target, RoutedEventArgs args)
        {
            // UIElement is tested first. A target of neither kind is left untouched.
            if (target is UIElement)
                (target as UIElement).RaiseEvent(args);
            else if (target is ContentElement)
                (target as ContentElement).RaiseEvent(args);
        }


        /// <summary>
        /// The handler type must match the routed event's handler type, as WPF's AddHandler
        /// requires.
        /// </summary>
        public static void AddHandler(DependencyObject element, RoutedEvent routedEvent, Delegate handler)
        {
            UIElement uiElement = element as UIElement;
            if (uiElement != null)
            {
                uiElement.AddHandler(routedEvent, handler);
                return;
            }

            ContentElement contentElement = element as ContentElement;
            if (contentElement != null)
            {
                contentElement.AddHandler(routedEvent, handler);
            }
        }


        /// <summary>
        /// Mirrors AddHandler, so a handler removes cleanly only when the same event and delegate
        /// are passed.
        /// </summary>
        public static void RemoveHandler(DependencyObject element, RoutedEvent routedEvent, Delegate handler)
        {
            UIElement uiElement = element as UIElement;
            if (uiElement != null)
            {
                uiElement.RemoveHandler(routedEvent, handler);
                return;
            }

            ContentElement contentElement = element as ContentElement;
            if (contentElement != null)
            {
                contentElement.RemoveHandler(routedEvent, handler);
            }
        }

        
    }
}

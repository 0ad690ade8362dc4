/*
 * Static helpers that raise an event only when its handler is non-null, so callers need no null
 * check of their own.
 */
using System;

namespace TaldaVo.ConnectLink.Common.DispatchingCollection
{
    public static class EventHelper
    {
        public static void Raise (EventHandler handler, object sender)
        {
            if (null != handler)
            {
                handler
                (
                    sender,
                    EventArgs.Empty
                );
            }
        }

        /// <summary>
        /// Works for any delegate type through late-bound DynamicInvoke, so argument types are
        /// checked only at run time, and an exception from a handler arrives wrapped in
        /// TargetInvocationException.
        /// </summary>
        public static void Raise(Delegate handler, object sender, EventArgs e)
        {
            if (null != handler)
            {
                handler.DynamicInvoke
                (
                    sender,
                    e
                );
            }
        }

        public static void Raise<T>(EventHandler<T> handler, object sender, T e) where T : EventArgs
        {
            if (null != handler)
            {
                handler
                (
                    sender,
                    e
                );
            }
        }

        public delegate T CreateEventArguments<T>() where T : EventArgs;

        /// <summary>
        /// The factory is called only when a handler exists, so the arguments are never built if
        /// nobody listens.
        /// </summary>
        public static void Raise<T>(EventHandler<T> handler, object sender, CreateEventArguments<T> createEventArguments) where T : EventArgs
        {
            if (null != handler)
            {
                handler
                (
                    sender,
                    createEventArguments()
                );
            }
        }
    }
}

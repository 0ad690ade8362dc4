/*
 * Process-wide publish/subscribe hub keyed by values of T: callbacks registered under a key are
 * invoked with an optional argument whenever that key is notified. The state is static, so each
 * closed Mediator<T> type holds one registry shared by all callers, and nothing locks it.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace TorveZo.Core.Pattern
{
    public static class Mediator<T>
    {
        #region Fields

        private static readonly IDictionary<T, IList<Action<object>>> Actions = new Dictionary<T, IList<Action<object>>>();

        #endregion

        #region Public Methods

        public static void Register(
            T key,
            Action<object> callback)
        {
            if (Actions.ContainsKey(key) == false)
            {
                // The first callback for a key creates its list; later ones are appended, and
                // registering the same delegate twice makes it run twice.
                Actions.Add(key, new List<Action<object>> { callback });
            }
            else
            {
                Actions[key].Add(callback);
            }
        }

        public static void Unregister(T key, Action<object> callback)
        {
            if (Actions.ContainsKey(key) == false) return;

            // Removes only the first matching registration; the key stays in the dictionary even
            // after its list becomes empty.
            Actions[key].Remove(callback);
        }

        public static void NotifyColleagues(T key)
        {
            NotifyColleagues(key, null);
        }

        public static void NotifyColleagues(
            T key,
            object args)
        {
            if (Actions.ContainsKey(key) == false) return;

            IList<Action<object>> actions = Actions[key];
            // Runs callbacks from the most recently registered back to the first. Walking downward
            // means that a callback which unregisters itself does not shift the entries still
            // waiting to run.
            for (int i = actions.Count - 1; i > -1; --i)
            {
                // Skips indexes that no longer exist when a callback removed several entries from
                // the list during the loop.
                if (i >= 0 && i < actions.Count)
                {
                    Action<object> action = actions[i];
                    if (null != action)
                    {
                        action(args);
                    }
                }
            }
        }

        #endregion
    }
}

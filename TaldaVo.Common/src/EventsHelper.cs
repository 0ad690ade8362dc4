using System.Threading;
using TaldaVo.Common.Interfaces;

namespace TaldaVo.Common
{
    /// <summary>
    /// Raises an event whose handler may be null (no subscribers).
    /// </summary>
    public static class EventsHelper
    {
        public static void Fire<TSender, TArgs>(GenericEventHandler<TSender, TArgs> handler, TSender sender, TArgs e)
        {
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Raises the event on a thread-pool thread and returns at once.
        /// </summary>
        public static void FireAsync<TSender, TArgs>(GenericEventHandler<TSender, TArgs> handler, TSender sender, TArgs e)
        {
            if (handler != null)
            {
                ThreadPool.QueueUserWorkItem(state => handler(sender, e));
            }
        }
    }
}

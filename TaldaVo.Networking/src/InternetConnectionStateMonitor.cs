/*
 * A polling monitor preset to watch one item, an InternetConnection wrapped in a ConnectedItem,
 * with a default interval of five minutes. The item is registered in the constructor, and polling
 * does not begin until StartPolling is called.
 */
using TaldaVo.Common;

namespace TaldaVo.Networking
{
    public class InternetConnectionStateMonitor : PollingConnectionStateMonitor
    {
        private const int VERSION = 100;

        public InternetConnectionStateMonitor()
            : this(5,
                   TimeUnits.Minutes)
        {
        }

        public InternetConnectionStateMonitor(int pollingInterval, TimeUnits pollingIntervalUnits)
            : base(pollingInterval, pollingIntervalUnits)
        {
            var connection = new InternetConnection();
            var item = new ConnectedItem(connection);

            AddItemToMonitor(item);
        }

        public string Version
        {
            get
            {
                return VERSION.ToString();
            }
        }
    }
}

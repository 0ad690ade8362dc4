/*
 * A polling monitor preset with two items, the internet connection and the data services
 * connection, each wrapped in a ConnectedItem, with a default interval of five minutes. Both are
 * registered in the constructor, and AddItemToMonitor throws if they report the same Name. Polling
 * starts only when StartPolling is called.
 */
using System;
using TaldaVo.Common;
using TaldaVo.Common.Interfaces;

namespace TaldaVo.Networking
{
    public class TaldaVoDataServicesConnectionStateMonitor : PollingConnectionStateMonitor
    {
        private const int VERSION = 100;

        public TaldaVoDataServicesConnectionStateMonitor()
            : this(5,
                   TimeUnits.Minutes)
        {
        }

        public TaldaVoDataServicesConnectionStateMonitor(int pollingInterval, TimeUnits pollingIntervalUnits)
            : base(pollingInterval, pollingIntervalUnits)
        {
            var connection = new InternetConnection();
            var item = new ConnectedItem(connection);

            AddItemToMonitor(item);

            var dataConnection = new TaldaVoDataServicesConnection();

            item = new ConnectedItem(dataConnection);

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

/*
 * A polling monitor preset with three items, each wrapped in a ConnectedItem: the internet
 * connection, "TaldaVo Data Services" and "TaldaVo Download Services". The default interval is
 * five minutes. All three are registered in the constructor, and AddItemToMonitor throws if two of
 * them report the same Name. Polling starts only when StartPolling is called.
 */
using System;
using TaldaVo.Common;
using TaldaVo.Common.Interfaces;

namespace TaldaVo.Networking
{
    public class TaldaVoWebServicesConnectionStateMonitor : PollingConnectionStateMonitor
    {
        private const int VERSION = 100;

        public TaldaVoWebServicesConnectionStateMonitor()
            : this(5,
                   TimeUnits.Minutes)
        {
        }

        public TaldaVoWebServicesConnectionStateMonitor(int pollingInterval, TimeUnits pollingIntervalUnits)
            : base(pollingInterval, pollingIntervalUnits)
        {
            var connection = new InternetConnection();
            var item = new ConnectedItem(connection);

            AddItemToMonitor(item);

            var dataConnection = new TaldaVoDataServicesConnection();

            item = new ConnectedItem(dataConnection);

            AddItemToMonitor(item);

            var downloadConnection = new TaldaVoDownloadServicesConnection();

            item = new ConnectedItem(downloadConnection);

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

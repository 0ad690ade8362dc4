/*
 * Builds a polling monitor that tracks two connections: general internet reachability and the
 * download services connection. Each is wrapped in a ConnectedItem and registered with the base
 * monitor, which gets a five-second interval when the parameterless constructor is used. The
 * internet check reports Up as soon as it finds an operational interface that is not loopback and
 * whose name lacks "Virtual", and Down otherwise.
 */
using System;
using System.Linq;
using TaldaVo.Common;

namespace TaldaVo.Networking
{
    public class TaldaVoDownloadServicesConnectionStateMonitor : PollingConnectionStateMonitor
    {
        const int VERSION = 100;
        public TaldaVoDownloadServicesConnectionStateMonitor()
            : this(5, TimeUnits.Seconds)
        { 
        }

        public TaldaVoDownloadServicesConnectionStateMonitor(int pollingInterval, TimeUnits pollingIntervalUnits)
            : base(pollingInterval, pollingIntervalUnits)
        {
            InternetConnection InternetConnection = new InternetConnection();
            ConnectedItem ConnectedItem = new ConnectedItem(InternetConnection);
            this.AddItemToMonitor(ConnectedItem);

            TaldaVoDownloadServicesConnection TaldaVoConnection = new TaldaVoDownloadServicesConnection();
            ConnectedItem = new ConnectedItem(TaldaVoConnection);
            AddItemToMonitor(ConnectedItem);
        }

        public string Version
        {
            get
            {
                // The constant is rendered as a decimal string, so 100 gives "100".
                return VERSION.ToString();
            }
        }
    }
    public class InternetConnection : TaldaVo.Common.Interfaces.IConnectionStateUpdater
    {
        #region IConnectionStateUpdater Members

        public string Name
        {
            get { return "Internet"; }
        }

        public TaldaVo.Common.ConnectionState UpdateCurrentConnectionState()
        {
            System.Net.NetworkInformation.NetworkInterface[] NetworkInterfaces;
            // Starting at Down means an empty interface list, or one with no qualifying interface,
            // yields Down.
            TaldaVo.Common.ConnectionState ConnectionState = TaldaVo.Common.ConnectionState.Down;


            TaldaVo.Common.Interfaces.ISystemManager SystemManager = TaldaVo.Common.SystemManager.GetSystemManager();
            NetworkInterfaces = SystemManager.GetAllNetworkInterfaces();
            foreach (System.Net.NetworkInformation.NetworkInterface NetworkInterface in NetworkInterfaces)
            {
                // The name test is case-sensitive, so an interface named "virtual adapter" is not
                // skipped.
                if((!NetworkInterface.Name.Contains ("Virtual")) && (NetworkInterface.NetworkInterfaceType!= System.Net.NetworkInformation.NetworkInterfaceType.Loopback))
                {
                    if (NetworkInterface.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                    {
                        ConnectionState = TaldaVo.Common.ConnectionState.Up;
                        // The first qualifying interface that is Up decides the result, and the
                        // rest are not examined.
                        break;
                    }
                }
            }
            return ConnectionState;
        }

        #endregion
    }
}

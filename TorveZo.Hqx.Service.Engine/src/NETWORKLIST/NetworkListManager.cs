// Stand-in for the Windows Network List Manager COM class (NetworkListManager), which does not
// exist here. It reports connectivity from the machine's network interfaces: an interface that is
// up with an IPv4 gateway counts as internet, one that is up without a gateway as local network.
// An advised sink gets ConnectivityChanged whenever the interfaces' addresses or availability change.
namespace NETWORKLIST
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Runtime.InteropServices.ComTypes;

    public class NetworkListManager : INetworkListManager, IConnectionPointContainer, IConnectionPoint
    {
        private readonly Dictionary<int, INetworkListManagerEvents> _sinks = new Dictionary<int, INetworkListManagerEvents>();
        private int _lastCookie;

        public IEnumNetworks GetNetworks(NLM_ENUM_NETWORK Flags)
        {
            throw new NotSupportedException("The network list stand-in does not enumerate networks.");
        }

        void INetworkListManager._VtblGap1_3()
        {
        }

        public bool IsConnectedToInternet
        {
            get { return Connectivity.HasFlag(NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET); }
        }

        public bool IsConnected
        {
            get { return Connectivity != NLM_CONNECTIVITY.NLM_CONNECTIVITY_DISCONNECTED; }
        }

        private static NLM_CONNECTIVITY Connectivity
        {
            get
            {
                var up = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up
                    && n.NetworkInterfaceType != NetworkInterfaceType.Loopback).ToList();
                if (up.Any(n => n.GetIPProperties().GatewayAddresses.Any(g => g.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)))
                {
                    return NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET;
                }
                return up.Any() ? NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_LOCALNETWORK : NLM_CONNECTIVITY.NLM_CONNECTIVITY_DISCONNECTED;
            }
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != typeof(INetworkListManagerEvents).GUID)
            {
                throw new ArgumentException("No connection point for " + riid);
            }
            ppCP = this;
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            throw new NotSupportedException();
        }

        public void GetConnectionInterface(out Guid pIID)
        {
            pIID = typeof(INetworkListManagerEvents).GUID;
        }

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
        {
            ppCPC = this;
        }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            lock (_sinks)
            {
                if (_sinks.Count == 0)
                {
                    NetworkChange.NetworkAddressChanged += NetworkChanged;
                    NetworkChange.NetworkAvailabilityChanged += NetworkChanged;
                }
                pdwCookie = ++_lastCookie;
                _sinks[pdwCookie] = (INetworkListManagerEvents)pUnkSink;
            }
        }

        public void Unadvise(int dwCookie)
        {
            lock (_sinks)
            {
                _sinks.Remove(dwCookie);
                if (_sinks.Count == 0)
                {
                    NetworkChange.NetworkAddressChanged -= NetworkChanged;
                    NetworkChange.NetworkAvailabilityChanged -= NetworkChanged;
                }
            }
        }

        public void EnumConnections(out IEnumConnections ppEnum)
        {
            throw new NotSupportedException();
        }

        private void NetworkChanged(object sender, EventArgs e)
        {
            List<INetworkListManagerEvents> sinks;
            lock (_sinks)
            {
                sinks = _sinks.Values.ToList();
            }
            var connectivity = Connectivity;
            foreach (var sink in sinks)
            {
                sink.ConnectivityChanged(connectivity);
            }
        }
    }
}

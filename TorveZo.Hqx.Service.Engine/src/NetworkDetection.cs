/*
 * Wraps the Windows Network List Manager COM object to report network connectivity.
 * NetworkDetection creates the manager, and Start subscribes the instance to the manager's
 * connectivity events through a COM connection point. Each change arrives in ConnectivityChanged,
 * which wraps the raw flags in a NetworkDetectionData and raises OnNetworkEvent.
 * NetworkDetectionData turns the flag set into per-protocol booleans. Stop cancels the
 * subscription using the cookie that Start saved.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace TorveZo.Hqx.Service.Engine
{
	public class NetworkDetectionData
	{
		private NETWORKLIST.NLM_CONNECTIVITY _connectivityFlag = 0;

		public bool IsConnected => _connectivityFlag != NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_DISCONNECTED;
		public bool IsConnectedToInternetIpV4 => _connectivityFlag.HasFlag(NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET);
		public bool IsConnectedToInternetIpV6 => _connectivityFlag.HasFlag(NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_INTERNET);
		/// <summary>
		/// The combined properties are true when either the IPv4 or the IPv6 flag is set, so a flag
		/// set holding only IPV6_INTERNET still counts as internet-connected.
		/// </summary>
		public bool IsConnectedToInternet => IsConnectedToInternetIpV4 || IsConnectedToInternetIpV6;
		public bool IsConnectedToSubnetIpV4 => _connectivityFlag.HasFlag(NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_SUBNET);
		public bool IsConnectedToSubnetIpV6 => _connectivityFlag.HasFlag(NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_SUBNET);
		public bool IsConnectedToSubnet => IsConnectedToSubnetIpV4 || IsConnectedToSubnetIpV6;
		public bool IsConnectedToLocalNetworkIpV4 => _connectivityFlag.HasFlag(NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_LOCALNETWORK);
		public bool IsConnectedToLocalNetworkIpV6 => _connectivityFlag.HasFlag(NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_LOCALNETWORK);
		public bool IsConnectedToLocalNetwork => IsConnectedToLocalNetworkIpV4 || IsConnectedToLocalNetworkIpV6;
		public bool IsTrafficDetected
		{
			get
			{
				if (!IsConnected)
					return false;

				// Traffic counts when either the IPv4 or the IPv6 no-traffic flag is not set.
				return !_connectivityFlag.HasFlag(NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_NOTRAFFIC) ||
				       !_connectivityFlag.HasFlag(NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_NOTRAFFIC);
			}
		}

		public NetworkDetectionData(NETWORKLIST.NLM_CONNECTIVITY flag)
		{
			_connectivityFlag = flag;
		}
	}
	public class NetworkDetection : NETWORKLIST.INetworkListManagerEvents
	{
		public delegate void NetworkEvent(object sender, NetworkDetectionData networkData);
		public event NetworkEvent OnNetworkEvent;

		private NETWORKLIST.INetworkListManager _nlm;
		private IConnectionPoint _icp;
		private int _cookie = 0;

		/// <summary>
		/// The manager is queried again on every access, and the connected networks are copied into
		/// a new list, so each read is a fresh snapshot.
		/// </summary>
		public List<NETWORKLIST.INetwork> ConnectedNetworks =>
			ToNetworkList((System.Collections.IEnumerable) _nlm.GetNetworks(NETWORKLIST.NLM_ENUM_NETWORK.NLM_ENUM_NETWORK_CONNECTED));

		private static List<NETWORKLIST.INetwork> ToNetworkList(System.Collections.IEnumerable networks)
		{
			List<NETWORKLIST.INetwork> list = new List<NETWORKLIST.INetwork>();
			foreach (NETWORKLIST.INetwork network in networks)
				list.Add(network);
			return list;
		}

		public bool IsConnectedToInternet => _nlm.IsConnectedToInternet;

		public bool IsConnected => _nlm.IsConnected;

		public NetworkDetection()
		{
			_nlm = (NETWORKLIST.INetworkListManager) new NETWORKLIST.NetworkListManager();
		}

		/// <summary>
		/// The manager calls this through the events interface registered in Start. If no handler
		/// is attached, the change is dropped.
		/// </summary>
		public void ConnectivityChanged(NETWORKLIST.NLM_CONNECTIVITY newConnectivity)
		{
			if (OnNetworkEvent != null)
				OnNetworkEvent(this, new NetworkDetectionData(newConnectivity));
		}

		/// <summary>
		/// The connection point is looked up by the events interface GUID. Advise registers this
		/// object and returns the cookie that Stop needs.
		/// </summary>
		public void Start()
		{
			IConnectionPointContainer cpc = (IConnectionPointContainer) _nlm;
			Guid riid = typeof(NETWORKLIST.INetworkListManagerEvents).GUID;
			cpc.FindConnectionPoint(ref riid, out _icp);
			_icp.Advise(this, out _cookie);
		}

		/// <summary>
		/// Start must run first, because it sets both _icp and _cookie.
		/// </summary>
		public void Stop()
		{
			Console.WriteLine("Unsubscribing the INetworkListManagerEvents");
			_icp.Unadvise(_cookie);
			_icp = null;
		}
	}
}

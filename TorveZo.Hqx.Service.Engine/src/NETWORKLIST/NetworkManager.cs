/*
 * Declares COM interop views of the Windows Network List Manager: the manager interface, its
 * connectivity-change callback, and the flags that choose which networks to enumerate.
 */
namespace NETWORKLIST
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B"), TypeIdentifier]
    public interface INetworkListManager
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
        IEnumNetworks GetNetworks([In] NLM_ENUM_NETWORK Flags);
        /// <summary>
        /// Members must stay in the COM interface's slot order; this placeholder holds slots so
        /// that later members map correctly.
        /// </summary>
        void _VtblGap1_3();
        [DispId(5)]
        bool IsConnectedToInternet { [DispId(5), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(6)]
        bool IsConnected { [DispId(6), MethodImpl(MethodImplOptions.InternalCall)] get; }
    }

    /// <summary>
    /// An implementer receives ConnectivityChanged with the new connectivity flags.
    /// </summary>
    [ComImport, Guid("DCB00001-570F-4A9B-8D69-199FDBA5723B"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface INetworkListManagerEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ConnectivityChanged([In] NLM_CONNECTIVITY newConnectivity);
    }

    [TypeIdentifier("dcb00d01-570f-4a9b-8d69-199fdba5723b", "NETWORKLIST.NLM_ENUM_NETWORK")]
    public enum NLM_ENUM_NETWORK
    {
        NLM_ENUM_NETWORK_CONNECTED = 1,
        NLM_ENUM_NETWORK_DISCONNECTED = 2,
        /// <summary>
        /// ALL is 3, the bitwise union of CONNECTED (1) and DISCONNECTED (2).
        /// </summary>
        NLM_ENUM_NETWORK_ALL = 3
    }
}

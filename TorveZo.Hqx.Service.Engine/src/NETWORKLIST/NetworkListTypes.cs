namespace NETWORKLIST
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Connectivity flags that the Network List Manager reports; DISCONNECTED is no flag at all.
    /// </summary>
    [TypeIdentifier("dcb00d01-570f-4a9b-8d69-199fdba5723b", "NETWORKLIST.NLM_CONNECTIVITY")]
    public enum NLM_CONNECTIVITY
    {
        NLM_CONNECTIVITY_DISCONNECTED = 0,
        NLM_CONNECTIVITY_IPV4_NOTRAFFIC = 1,
        NLM_CONNECTIVITY_IPV6_NOTRAFFIC = 2,
        NLM_CONNECTIVITY_IPV4_SUBNET = 0x10,
        NLM_CONNECTIVITY_IPV4_LOCALNETWORK = 0x20,
        NLM_CONNECTIVITY_IPV4_INTERNET = 0x40,
        NLM_CONNECTIVITY_IPV6_SUBNET = 0x100,
        NLM_CONNECTIVITY_IPV6_LOCALNETWORK = 0x200,
        NLM_CONNECTIVITY_IPV6_INTERNET = 0x400
    }

    [ComImport, Guid("DCB00002-570F-4A9B-8D69-199FDBA5723B"), TypeIdentifier]
    public interface INetwork
    {
    }

    [ComImport, Guid("DCB00003-570F-4A9B-8D69-199FDBA5723B"), TypeIdentifier]
    public interface IEnumNetworks
    {
    }
}

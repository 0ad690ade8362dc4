/*
 * Enumerates the kinds of fault code; Unknown is 0, the default of an unset FaultType.
 */
using System.ServiceProcess;

namespace TaldaVo.ConnectLink.Common.FaultCodes
{
    public enum FaultType
    {
        Unknown,
        CustomDatabase,
        CustomExternalFile,
        MSCC4_DrainsAndSewer,
        MSCC4_Manhole,
        MSCC4_ManholeDomestic,
        MSCC4_Domestic
    }
}

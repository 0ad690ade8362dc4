using System.Drawing.Imaging;
using System.Windows.Threading;
using System.Windows;
using System.Web;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json.Linq;
using TaldaVo.ConnectLink.Common.Services.YouTube;
using TaldaVo.ConnectLink.Common.Auxiliary;
using TaldaVo.ConnectLink.Common.RestServices;
using TorveZo.Hqx.RestApi.DataModels.Jobs;
using System.Diagnostics.CodeAnalysis;
using TorveZo.Hqx.RestApi.DataModels.Users;
using TaldaVo.ConnectLink.Common.Updates;
using TaldaVo.Networking;

namespace TaldaVo.ConnectLink.Common
{
    /// <summary>
    /// Outcome of a RapidApi call. Success and failure members are interleaved, so test for
    /// specific values rather than comparing ranges.
    /// </summary>
    public enum RapidApiStatus
    {
        GETJOBS_SUCCESS, 
        FLAGJOBS_SUCCESS, 
        UNKNOWN_STATUS, 
        GETJOBS_FAIL, 
        FLAGJOBS_FAIL, 
        TIMEOUT, 
        UNKNOWN_FAIL,
        LOGOUT_SUCCESS
    }
}

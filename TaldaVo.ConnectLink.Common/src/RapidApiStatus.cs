/*
 * Result codes for requests that get jobs, flag jobs or log out, split into success, failure,
 * timeout and unknown values; members number from 0 in declaration order.
 */
using System.Drawing.Imaging;
using System.Windows.Threading;
using System.Windows;
using System.Web;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics.CodeAnalysis;
using TaldaVo.Networking;

namespace TaldaVo.ConnectLink.Common
{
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

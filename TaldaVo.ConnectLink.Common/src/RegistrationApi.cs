/*
 * Declares the registration groups a user can belong to and the status codes of registration work:
 * generic results and timeouts, outcomes for users, serials, groups and products, and the input
 * errors that reject them.
 */
using System.Drawing.Imaging;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Web;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TaldaVo.Networking;

namespace TaldaVo.ConnectLink.Common
{
    /// <summary>
    /// DEFAULT is 0, so a new RegGroup reads as DEFAULT; UNKNOWN is last, at 5.
    /// </summary>
    public enum RegGroup
    {
        DEFAULT, 
        BETATESTER, 
        DEVELOPER, 
        DEVTESTER, 
        LANGUAGE_REVIEWER, 
        UNKNOWN
    }

    /// <summary>
    /// None is 0 and the default, while DEFAULT is a separate member at 3, so the two never compare
    /// equal.
    /// </summary>
    public enum RegStatus
    {
        None,
        New,
        Info,
        DEFAULT, 
        GENERIC_FAIL, 
        GENERIC_SUCCESS, 
        UNKNOWN_STATUS, 
        TIMEOUT, 
        USER_SUCCESS, 
        USER_UPDATED, 
        SERIAL_REGISTERED, 
        SERIAL_UNREGISTERED, 
        GROUP_REGISTERED, 
        GROUP_UNREGISTERED, 
        USER_REGISTERED, 
        PRODUCTS_SUCCESS, 
        SERIAL_NICKNAME_UPDATED, 
        SERIAL_UPDATED,
        USER_NOT_VALIDATED,
        INVALID_USER_OR_PASSWORD,
        SERIAL_ALREADY_REGISTERED,
        INVALID_GROUP,
        INVALID_PRODUCT,
        INVALID_SERIAL,
        INVALID_SERIAL_FORMAT_FOR_PRODUCT,
        GROUP_ALREADY_REGISTERED,
        GROUP_ALREADY_UNREGISTERED,
        USER_ALREADY_REGISTERED,
        INVALID_INPUT,
        // Set by the login window while a request runs, and by a caller that asks to try again.
        Waiting,
        Retry
    }
}

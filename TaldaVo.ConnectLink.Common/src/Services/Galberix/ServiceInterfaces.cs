/*
 * Declares a delegate that takes one proxy of type T. The constraint makes T a WCF
 * ICommunicationObject, so its Open, Close and Abort are within reach.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Timers;
using System.Windows.Threading;
using Newtonsoft.Json;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.Services.Rest;
using TaldaVo.Networking;

namespace TaldaVo.ConnectLink.Common.Services.Galberix
{
    public delegate void UseServiceDelegate<T>(T proxy) where T : ICommunicationObject;
}

/*
 * Declares the contract for a cancellable task that reports completion and error, and enums for
 * transfer progress, HTTP response codes and service reachability.
 */
using System;
using System.Drawing.Imaging;
using System.Windows.Threading;
using System.Windows;
using System.Web;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace TaldaVo.ConnectLink.Common.Services.Rest
{
    public interface ITask
    {
        void Cancel();

        bool IsCanceled { get; }

        bool IsCompleted { get; }

        Exception Error { get; }
    }

    public enum ProgressStatus
    {
        Uploading,
        Downloading,
        WaitingForResponse,
        Cancel,
        Canceled,
        Error,
        Success
    }

    /// <summary>
    /// Members carry HTTP status numbers, so an integer status code casts straight to
    /// ResponseCodes. NotSet is 0 and the default, and an unlisted code such as 404 casts to an
    /// unnamed value.
    /// </summary>
    public enum ResponseCodes
    {
        NotSet = 0,
        Sucess = 200,
        NoContent = 204,
        PartialContent = 206,
        BadRequest = 400,
        NotAllowed = 405,
        NotAcceptable = 406,
        ServiceUnavilable = 503
    }

    public enum ServiceStatus
    {
        HostNotFound,
        Unreachable,
        AliveIntermittent,
        AliveHighLatency,
        Alive
    }
}

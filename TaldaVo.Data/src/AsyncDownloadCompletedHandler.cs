/*
 * Signature for the callback run when an asynchronous firmware download finishes, carrying any
 * error.
 */
namespace TaldaVo.Data
{
    using System;
    using TaldaVo.Data.Hardware;

    public delegate void AsyncDownloadCompletedHandler(object sender, FirmwareVersion firmware, Exception error);
}

/*
 * Contract for looking up firmware locally and online, and for downloading the files tied to a
 * firmware version. The download can block or run asynchronously. Two flags report whether the
 * download service and the data service can be reached, and each flag has an event for changes in
 * its connection state.
 */
namespace TaldaVo.Data
{
    using System;
    using TaldaVo.Data.Hardware;


    public interface IFirmwareManager
    {
        #region asynchronous operations

        /// <summary>
        /// The callback gets a firmware version and an Exception parameter through which a failure
        /// can be reported.
        /// </summary>
        IAsyncResult DownloadFirmwareAssociatedFilesAsync(FirmwareVersion firmware, AsyncDownloadCompletedHandler callback);

        #endregion asynchronous operations


        #region methods

        FirmwareVersion GetLocalFirmwareVersion(int firmwareId, int firmwareVersionId);

        Firmware GetLocalFirmware(int firmwareId);

        FirmwareCollection GetOnlineFirmwares(int[] firmwareIds);

        FirmwareCollection GetAllOnlineFirmwares();

        void DownloadFirmwareAssociatedFiles(FirmwareVersion firmware);

        #endregion methods


        #region properties

        bool DownloadReachable { get; }

        bool DataReachable { get; }

        #endregion properties


        #region events

        event EventHandler DownloadServiceConnectionChanged;

        event EventHandler DataServiceConnectionChanged;

        #endregion events
    }
}

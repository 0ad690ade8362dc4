/*
 * Contract for a disposable store of firmware records and their files. Records can be read by one
 * id, by an array of ids, or all at once, and SyncFirmware writes a collection back. Firmware,
 * manual and version-info files each get an existence check by file name, a getter returning a
 * string, and a store method taking downloaded file info.
 */
namespace TaldaVo.Data
{
    using System;
    using TaldaVo.Common;
    using TaldaVo.Data.Hardware;
    using TaldaVo.Data.General;


    public interface IFirmwareProvider : IProvider, IDisposable
    {
        Firmware GetFirmware(int firmwareId);

        FirmwareCollection GetMultipleFirmwares(int[] firmwareIds);

        FirmwareCollection GetAllFirmwares();

        void SyncFirmware(FirmwareCollection firmwareItems);

        bool FirmwareFileExists(string filename);

        bool ManualFileFileExists(string filename);

        bool VersionInfoFileExists(string filename);

        string GetFirmwareFile(string filename);

        string GetManualFile(string filename);

        string GetVersionInfoFile(string filename);

        void StoreFirmwareFile(DownloadedFileInfo fileInfo);

        void StoreManualFile(DownloadedFileInfo fileInfo);

        void StoreVersionFile(DownloadedFileInfo fileInfo);
    }
}

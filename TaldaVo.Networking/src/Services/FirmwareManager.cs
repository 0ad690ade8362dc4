/*
 * Keeps a local firmware store in step with a remote data service, and fetches firmware-related
 * files from a remote download service. The online queries fetch a serialized firmware collection,
 * deserialize it, compare it with the local provider's copy, then hand the fresh collection to the
 * provider to sync. File downloads run through one method, called directly or through a delegate
 * started asynchronously; its completion routine passes the firmware and any exception to the
 * caller's callback. Two flags track whether each service is reachable, an optional timer
 * refreshes them by pinging, and change events fire only when a flag flips.
 */
using System;

using TaldaVo.Common;

namespace TaldaVo.Networking.Services
{
    public class FirmwareManager : LoggingClassBase, TaldaVo.Data.IFirmwareManager
    {
//Delegates
        internal delegate void DownloadFirmwareFileHandler(TaldaVo.Data.Hardware.FirmwareVersion firmware);

//Members
        private readonly DownloadFirmwareFileHandler mDownloadFirmwareFileHandler;
        private readonly TaldaVo.Data.IFirmwareProvider mLocalFirmwareProvider;
        /// <summary>
        /// Both clients use their parameterless constructors, so they take the default endpoint
        /// configuration and the production credential pair.
        /// </summary>
        private readonly TaldaVoDataServices mDataServices = new TaldaVoDataServices();
        private readonly TaldaVoDownloadServices mDownloadServices = new TaldaVoDownloadServices();
        /// <summary>
        /// Both flags start true, so a first successful call raises no event; only a failure, and
        /// then a later recovery, do.
        /// </summary>
        private bool mDataReachable = true;
        /// <summary>
        /// Stays null when periodic querying is off.
        /// </summary>
        private System.Timers.Timer mPingTimer;
        private bool mDownloadReachable = true; 

        /// <summary>
        /// queryIntervalMs is passed straight to System.Timers.Timer, which rejects values of zero
        /// or less; the timer repeats, and its Elapsed handler runs on a thread-pool thread, so the
        /// change events can be raised from there.
        /// </summary>
        public FirmwareManager(TaldaVo.Data.IFirmwareProvider firmwareProvider, bool periodicallyQueryServices, int queryIntervalMs)
        : base (LoggingLibrary.Networking, "FirmwareManager")
        {
            mLocalFirmwareProvider = firmwareProvider;
            mDownloadFirmwareFileHandler = new DownloadFirmwareFileHandler(this.DownloadFirmwareFile);
            if (periodicallyQueryServices)
            {
                mPingTimer = new System.Timers.Timer(queryIntervalMs);
                // The handler is attached before Start so the first tick is not missed.
                mPingTimer.Elapsed += mPingTimer_Tick;
                mPingTimer.Start();
            }
        }

#region Public Members
        /// <summary>
        /// Looks the firmware up in the local provider, then asks that object for the version.
        /// </summary>
        public TaldaVo.Data.Hardware.FirmwareVersion GetLocalFirmwareVersion(int firmwareId, int firmwareVersionId)
        {
            Data.Hardware.Firmware Firmware;

            Firmware = GetLocalFirmware(firmwareId);
            return Firmware.GetVersion(firmwareVersionId);
        }

        public TaldaVo.Data.Hardware.Firmware GetLocalFirmware(int firmwareId)
        {
            return mLocalFirmwareProvider.GetFirmware(firmwareId);
        }

        /// <summary>
        /// If the service call or the deserialization throws, the exception reaches the caller and
        /// the data flag is left unchanged; the flag is set true only after both succeed.
        /// </summary>
        public TaldaVo.Data.Hardware.FirmwareCollection GetOnlineFirmwares(int[] firmwareIds)
        {
            Data.Hardware.FirmwareCollection LatestFirmwares;
            Data.Hardware.FirmwareCollection CurrentFirmwares;
            byte[] SerializedData;

            SerializedData = mDataServices.GetSpecificFirmwareInformation(firmwareIds);
            LatestFirmwares = (Data.Hardware.FirmwareCollection)GeneralUtilities.DeserializeObjectFromByteArray(SerializedData);
            SetDataConnectionStatus(true);
            // The local set is read before SyncFirmware so the comparison sees the state from
            // before the sync.
            CurrentFirmwares = mLocalFirmwareProvider.GetMultipleFirmwares(firmwareIds);
            CheckFirmwareCollectionChanges(CurrentFirmwares, LatestFirmwares);
            mLocalFirmwareProvider.SyncFirmware(LatestFirmwares);
            return LatestFirmwares;
        }
        /// <summary>
        /// Same sequence as GetOnlineFirmwares, but over every firmware known to each side.
        /// </summary>
        public TaldaVo.Data.Hardware.FirmwareCollection GetAllOnlineFirmwares()
        {
            Data.Hardware.FirmwareCollection LatestFirmwares;
            Data.Hardware.FirmwareCollection CurrentFirmwares;
            byte[] SerializedData;

            SerializedData = mDataServices.GetAllFirmwareInformation();
            LatestFirmwares = (Data.Hardware.FirmwareCollection)GeneralUtilities.DeserializeObjectFromByteArray(SerializedData);
            SetDataConnectionStatus(true);
            CurrentFirmwares = mLocalFirmwareProvider.GetAllFirmwares();
            CheckFirmwareCollectionChanges(CurrentFirmwares, LatestFirmwares);
            mLocalFirmwareProvider.SyncFirmware(LatestFirmwares);
            return LatestFirmwares; 
        }

        /// <summary>
        /// Handles the firmware file, the user manual and the RTF version-info file in that order;
        /// each is skipped when its name equals InvalidString or the provider already has it.
        /// Otherwise it is fetched compressed, deserialized into a DownloadedFileInfo and stored.
        /// An exception on one file stops the remaining ones.
        /// </summary>
        public void DownloadFirmwareAssociatedFiles(TaldaVo.Data.Hardware.FirmwareVersion firmware)
        {
            byte[] FileData;
            TaldaVo.Data.General.DownloadedFileInfo FileInfo;

            if (firmware.FileName != GeneralUtilities.InvalidString)
            {
                if (!mLocalFirmwareProvider.FirmwareFileExists(firmware.FileName))
                {
                    FileData = mDownloadServices.GetFileWithCompression(firmware.FileName);
                    FileInfo = (Data.General.DownloadedFileInfo)GeneralUtilities.DeserializeObjectFromByteArray(FileData);
                    mLocalFirmwareProvider.StoreFirmwareFile(FileInfo);
                }
            }

            if (firmware.UserManualName != GeneralUtilities.InvalidString)
            {
                if (!mLocalFirmwareProvider.ManualFileFileExists(firmware.UserManualName))
                {
                    FileData = mDownloadServices.GetFileWithCompression(firmware.UserManualName);
                    FileInfo = (Data.General.DownloadedFileInfo)GeneralUtilities.DeserializeObjectFromByteArray(FileData);
                    mLocalFirmwareProvider.StoreManualFile(FileInfo);
                }
            }

            if (firmware.VersionInfoFileRtf != GeneralUtilities.InvalidString)
            {
                if (!mLocalFirmwareProvider.VersionInfoFileExists(firmware.VersionInfoFileRtf))
                {
                    FileData = mDownloadServices.GetFileWithCompression(firmware.VersionInfoFileRtf);
                    FileInfo = (Data.General.DownloadedFileInfo)GeneralUtilities.DeserializeObjectFromByteArray(FileData);
                    mLocalFirmwareProvider.StoreVersionFile(FileInfo);
                }
            }
        }

        public IAsyncResult DownloadFirmwareAssociatedFilesAsync(TaldaVo.Data.Hardware.FirmwareVersion firmware, TaldaVo.Data.AsyncDownloadCompletedHandler callback)
        {
            // The state array holds the callback at index 0 and the firmware at index 1;
            // AsyncDownloadCompleted reads them by those positions.
            return mDownloadFirmwareFileHandler.BeginInvoke(firmware, new AsyncCallback(AsyncDownloadCompleted), new object[] {callback, firmware});
        }

        /// <summary>
        /// Both events are raised with null EventArgs.
        /// </summary>
        public event EventHandler DownloadServiceConnectionChanged;
        public event EventHandler DataServiceConnectionChanged;
        
        public bool DownloadReachable
        {
            get { return mDownloadReachable; }
        }

        public bool DataReachable
        {
            get { return mDataReachable; }
        }

#endregion

#region Private Members
        /// <summary>
        /// Finds firmwares in latest whose ItemId is absent from current, and for firmwares present
        /// in both, the version numbers missing from the current entry. Both results are created
        /// lazily and stay null when nothing is new. Example: current holds id 5 with versions 1
        /// and 2; latest holds id 5 with 1, 2, 3 and id 7. ChangedFirmwares gets id 7, and
        /// ChangedFirmwareVersions maps firmware 5 to the list [3].
        /// </summary>
        private void CheckFirmwareCollectionChanges(TaldaVo.Data.Hardware.FirmwareCollection current, TaldaVo.Data.Hardware.FirmwareCollection latest)
        {
            Data.Hardware.FirmwareCollection ChangedFirmwares = null;
            System.Collections.Generic.Dictionary <Data.Hardware.Firmware, System.Collections.Generic.List<int>> ChangedFirmwareVersions = null;
            Data.Hardware.Firmware CheckedFirmware;
            System.Collections.Generic.List<int> ChangedVersions;


            foreach (Data.Hardware.Firmware Firmware in latest)
            {
                if (!current.Contains(Firmware.ItemId))
                {
                    if (ChangedFirmwares == null)
                    {
                        ChangedFirmwares = new Data.Hardware.FirmwareCollection();
                    }
                    ChangedFirmwares.Add(Firmware);
                }
                else
                {
                    CheckedFirmware = current[Firmware.ItemId];
                    // Reset for each firmware so versions from one firmware are not added to
                    // another's list.
                    ChangedVersions = null;
                    foreach (int VersionNumber in Firmware.VersionNumbers)
                    {
                        if (!CheckedFirmware.VersionNumbers.Contains(VersionNumber))
                        {
                            if (ChangedFirmwareVersions == null)
                            {
                                ChangedFirmwareVersions = new System.Collections.Generic.Dictionary<Data.Hardware.Firmware, System.Collections.Generic.List<int>>();
                            }
                            if (ChangedVersions == null)
                            {
                                ChangedVersions = new System.Collections.Generic.List<int>();
                            }
                            ChangedVersions.Add(VersionNumber);
                        }
                    }
                    if (ChangedVersions != null)
                    {
                        // Keyed by the firmware object from latest, not the one from current.
                        ChangedFirmwareVersions.Add(Firmware, ChangedVersions);
                    }
                }
            }
        }

        /// <summary>
        /// Target of the async delegate.
        /// </summary>
        private void DownloadFirmwareFile(TaldaVo.Data.Hardware.FirmwareVersion firmware)
        {
            DownloadFirmwareAssociatedFiles(firmware);
        }

        /// <summary>
        /// Runs when the async download finishes. EndInvoke rethrows any exception from the
        /// download; it is logged and handed to the callback instead of being raised.
        /// </summary>
        private void AsyncDownloadCompleted(IAsyncResult result)
        {
            Exception ThrownException = null;

            try
            {
                mDownloadFirmwareFileHandler.EndInvoke(result);
            }
            catch (Exception ex)
            {
                CreateLogEntry(ErrorSeverity.Exception, "AsyncDownloadCompleted", "FirmwareManager.AsyncDownloadCompleted exception caught during EndInvoke " + ex + " ",  ex.ToString());
                ThrownException = ex;
            }

            //Dispatch event
            try
            {
                if (result.AsyncState != null)
                {
                    // State of any other length skips the callback without notice; state that is
                    // not an object array throws on the cast and is caught by the outer catch.
                    if (((object[])(result.AsyncState)).Length == 2)
                    {
                        object[] Parameters = (object[])result.AsyncState;
                        TaldaVo.Data.AsyncDownloadCompletedHandler CallbackFunction = (TaldaVo.Data.AsyncDownloadCompletedHandler)Parameters[0];
                        TaldaVo.Data.Hardware.FirmwareVersion Firmware = (TaldaVo.Data.Hardware.FirmwareVersion)Parameters[1];

                        // ThrownException is null on success.
                        CallbackFunction(this, Firmware, ThrownException);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown by the callback are logged and go no further.
                CreateLogEntry(ErrorSeverity.Exception, "AsyncDownloadCompleted", "FirmwareManager.AsyncDownloadCompleted exception caught during event firing: " + ex + " ", ex.ToString());
            }
        }

        /// <summary>
        /// Each service is pinged in its own try block, so a failed download ping does not skip the
        /// data ping; any exception counts as unreachable.
        /// </summary>
        private void mPingTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                mDownloadServices.Ping();
                SetDownloadConnectionStatus(true);
            }
            catch 
            {
                SetDownloadConnectionStatus(false);
            }

            try
            {
                mDataServices.Ping();
                SetDataConnectionStatus(true);
            }
            catch
            {
                SetDataConnectionStatus(false);
            }
        }

        /// <summary>
        /// Raises the event only on a change: true to false raises it, while false to false does
        /// not.
        /// </summary>
        private void SetDownloadConnectionStatus(bool reachable)
        {
            if (reachable != mDownloadReachable)
            {
                mDownloadReachable = reachable;
                if (DownloadServiceConnectionChanged != null)
                {
                    DownloadServiceConnectionChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Same rule as SetDownloadConnectionStatus, for the data service flag.
        /// </summary>
        private void SetDataConnectionStatus(bool reachable)
        {
            if (reachable != mDataReachable)
            {
                mDataReachable = reachable;
                if (DataServiceConnectionChanged != null)
                {
                    DataServiceConnectionChanged(this, null);
                }
            }
        }
#endregion
    }
}

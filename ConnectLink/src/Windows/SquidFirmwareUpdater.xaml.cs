/*
 * Downloads LT1000 firmware packages, release notes and manuals from the web services, then
 * flashes a connected device over HID. Window_Loaded queues StartDownloading on the thread pool.
 * That method picks a version through CheckFirmwareVersion, fetches the files through
 * DownloadFirmwareFileIfNeeded and falls back to local .zip packages. Starting the bootloader
 * queues StartUnzipCopying, which extracts the package and switches the device into bootloader
 * mode. The device then re-appears as a collection change, or a 30-second timer expires, and
 * either path calls StartBootloading to program it. Worker threads and the UI thread share the
 * flag fields below, and every control update is marshalled through the Dispatcher.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Management;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using TaldaVo.Bootloader;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Gui.Windows;
using TaldaVo.Common;
using TaldaVo.Data;
using TaldaVo.Data.Hardware;
using TaldaVo.DeviceCommunications;
using TaldaVo.Squid;
using TaldaVo.WebServiceInterfaces;
using TaldaVo.Networking;
using ConnectLink.Hardware;
using ProgrammingSequenceStatus = TaldaVo.Bootloader.ProgrammingSequenceStatus;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for SquidFirmwareUpdater.xaml
    /// </summary>
    public partial class SquidFirmwareUpdater : Window
    {
        /// <summary>
        /// Package id sent as the only element of the id array in both firmware lookups,
        /// CheckFirmwareVersion and GetLatestFirmwareVersion.
        /// </summary>
        private const int LT1000UpdatePackageId = 8;

        /// <summary>
        /// Stages of the download flow. SetProgressStatus shows each one as localized text through
        /// LocalizedEnumExtension.
        /// </summary>
        public enum Status
        {
            NotSet,
            InternetNotAvailable,
            WebServiceUnreachable,
            CheckingFirmware,
            DownloadingReleaseNotes,
            DownloadingManual,
            DownloadingFirmware,
            UnknownError,
            ReadyToCopy,
            CopyingFiles
        }
        /// <summary>
        /// Holds the user's PromptForFirmwareOnArrival value while the window turns that setting
        /// off, so that OnClosed can put it back.
        /// </summary>
        private bool resetPromptOnArrival;

        /// <summary>
        /// Full local paths under m_firmwareDataPath, built in StartDownloading.
        /// LocalFileList_SelectionChanged can later repoint mPackageFile at a chosen local .zip.
        /// </summary>
        private String mPackageFile = "";
        private String mUserManual = "";
        private String mReleaseNotes = "";
        /// <summary>
        /// Path of the firmware file extracted from the package into the temp folder. The
        /// ProgrammingSequence instances read it.
        /// </summary>
        private String mFirmwareFile = "";
        private String m_firmwareDataPath;
        /// <summary>
        /// When true, StartDownloading calls StartTheBootloader itself once its files are ready.
        /// </summary>
        private bool m_autoStart;
        /// <summary>
        /// Set while CheckFirmwareVersion sorts and preselects VersionList, so that
        /// VersionList_SelectionChanged does not start a second download during that work.
        /// </summary>
        private bool m_populatingVersionList;
        /// <summary>
        /// Set only by ForceClose. Without it, OnClosing cancels the close and just hides the
        /// window.
        /// </summary>
        private bool forceClose;

        /// <summary>
        /// List item for VersionList. It shows the bare version number and compares by
        /// VersionNumber, which lets the descending sort in CheckFirmwareVersion put the highest
        /// version first.
        /// </summary>
        private class FirmwareVersionDetails : IComparable
        {
            public FirmwareVersion VersionInfo;

            public FirmwareVersionDetails(FirmwareVersion version)
            {
                VersionInfo = version;
            }

            public override string ToString()
            {
                return string.Format("{0}", VersionInfo.VersionNumber);
            }

            #region IComparable Members

            /// <summary>
            /// Casts obj directly, so it assumes the list holds only FirmwareVersionDetails items.
            /// </summary>
            public int CompareTo(object obj)
            {
                return VersionInfo.VersionNumber.CompareTo(((FirmwareVersionDetails)obj).VersionInfo.VersionNumber);
            }

            #endregion IComparable Members
        }

        /// <summary>
        /// Display entry for one connected device in SquidList. hidPath is the device path later
        /// handed to ProgrammingSequence, and it can be rewritten when the device re-enumerates.
        /// </summary>
        private class SquidDetails
        {
            private string serialNumber;
            public string hidPath;
            public string firmwareVersion;

            /// <summary>
            /// The raw firmware string is read as a number and scaled by 1/1000. If TryParse fails,
            /// version stays 0 and the text becomes "0.000".
            /// </summary>
            public SquidDetails(string serial, string hid, string firmware)
            {
                serialNumber = serial;
                hidPath = hid;
                double version;
                double.TryParse(firmware, out version);
                // Example: the string "1234" parses to 1234, divides to 1.234 and is stored as
                // "1.234". ShowSelectedSquidVersionText later floors this to 1 to compare it with
                // the web version number.
                version = version / 1000.0;
                firmwareVersion = version.ToString("0.000");
            }

            public override string ToString()
            {
                return string.Format(LocaleSelector.Instance.Strings["ConnectLink.Windows.SquidFirmwareUpdater.DeviceDisplayFormatString"], serialNumber, firmwareVersion);
            }
        }

        /// <summary>
        /// Current programming session. It is replaced for each stage (bootloader switch, then
        /// programming) and set to null once a stage has finished and its handlers are detached.
        /// </summary>
        private TaldaVo.Bootloader.ProgrammingSequence mProgrammer = new TaldaVo.Bootloader.ProgrammingSequence();
        private TaldaVo.Common.ClassLogger mLogger;
        /// <summary>
        /// Cancel request read by the download and copy loops on pool threads. volatile makes those
        /// threads see the write made by StopDownloading on the UI thread.
        /// </summary>
        private volatile bool mCancelAsyncOperation = false;
        /// <summary>
        /// True while StartDownloading runs. Cancel_Click uses it to decide whether to ask for
        /// confirmation, and StopDownloading uses it to decide how long to wait.
        /// </summary>
        private volatile bool mAsyncOperationRunning = false;
        /// <summary>
        /// Set in OnClosed. After that, the status and text setters stop touching controls, and
        /// HandleException no longer tries to close the window.
        /// </summary>
        private bool mIsClosed;
        private Timer mBlinkTimer;

        /// <summary>
        /// The version chosen for download: the highest approved web version, or the entry picked
        /// in VersionList. It stays null if no lookup succeeded.
        /// </summary>
        public TaldaVo.Data.Hardware.FirmwareVersion m_latestVersion;
        private SquidDetails mSelectedSquidDetails;
        /// <summary>
        /// Two-step handshake. waitingForBootloaderMode covers the time between requesting the
        /// switch and the EnteredBootloaderMode event. waitingForDeviceInitialization covers the
        /// time until the device shows up again in the HID list.
        /// </summary>
        private bool waitingForDeviceInitialization;
        private bool waitingForBootloaderMode;
        private Timer m_waitForResetTimer;
        /// <summary>
        /// Milliseconds (30 seconds) before timer_waitForReset forces programming when the device
        /// has not re-appeared.
        /// </summary>
        private const int bootloaderModeTimeout = 30000;
        /// <summary>
        /// True while a flash is in progress. OnClosing reads it to ask the user for confirmation
        /// before closing.
        /// </summary>
        public bool IsUpdating { get; set; }

        /// <summary>
        /// firmwareDataPath must be an existing folder, otherwise the constructor throws. The
        /// hardware subscription is made before that check.
        /// </summary>
        public SquidFirmwareUpdater(string firmwareDataPath, bool autoStart)
        {
            InitializeComponent();

            mLogger = new TaldaVo.Common.ClassLogger(TaldaVo.Common.LoggingLibrary.UserInterface, "SquidFirmwareUpdater");

            // Device arrivals and removals drive both the list refresh and the bootloader
            // handshake, through Squids_CollectionChanged.
            HardwareManager.Instance.Squids.CollectionChanged += Squids_CollectionChanged;

            if (!Directory.Exists(firmwareDataPath))
            {
                throw new Exception("SquidFirmwareUpdater() - FirmwareDataPath must be a valid folder");
            }
            m_firmwareDataPath = firmwareDataPath;
            m_autoStart = autoStart;
        }

        /// <summary>
        /// Runs on the UI thread. It fills the device list, suspends the arrival prompt, and then
        /// hands the network work to a pool thread so the window stays responsive.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            int minWorkerThreads, minCompletionPortThreads;
            ThreadPool.GetMinThreads(out minWorkerThreads, out minCompletionPortThreads);
            // If the pool reports no minimum worker threads, the pool is capped at two worker and
            // two completion-port threads before any work is queued.
            if (minWorkerThreads <= 0)
            {
                ThreadPool.SetMaxThreads(2, 2);
            }
            GetSquids();

            // On connect setting prevents us from downloading over the top of
            // an existing update.  Temporarily disable this setting.
            resetPromptOnArrival = Utilities.SystemData.FirmwareSettings.PromptForFirmwareOnArrival;
            Utilities.SystemData.FirmwareSettings.PromptForFirmwareOnArrival = false;

            // The true argument tells StartDownloading to run CheckFirmwareVersion first.
            // VersionList_SelectionChanged passes false so that the version the user picked is
            // kept.
            ThreadPool.QueueUserWorkItem(StartDownloading, true);
        }

        /// <summary>
        /// Because OnClosing hides the window unless ForceClose was used, this cleanup normally
        /// runs only after ForceClose. StopDownloading can block for up to three seconds here.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            IsUpdating = false;

            StopBlink();
            HardwareManager.Instance.Squids.CollectionChanged -= Squids_CollectionChanged;

            StopDownloading();
            mIsClosed = true;

            // Reset the firmware setting to previous value
            Utilities.SystemData.FirmwareSettings.PromptForFirmwareOnArrival = resetPromptOnArrival;

            base.OnClosed(e);
        }

        /// <summary>
        /// Toggles the device graphic once per second. The first tick comes after one second, and
        /// each tick runs Blink on a pool thread.
        /// </summary>
        private void StartBlink()
        {
            TimerCallback timerDelegate = new TimerCallback(Blink);
            mBlinkTimer = new Timer(timerDelegate, null, 1000, 1000);
        }

        private void StopBlink()
        {
            if (mBlinkTimer != null)
            {
                mBlinkTimer.Dispose();
            }

            mBlinkTimer = null;
        }

        /// <summary>
        /// Timer callback on a pool thread. LightSwitch moves the toggle onto the UI thread.
        /// </summary>
        public void Blink(object stateInfo)
        {
            // 'Blink' the Blocks.
            LightSwitch();
        }
        private delegate void LightSwitchDelegate();
        /// <summary>
        /// If it is called off the UI thread, it re-queues itself asynchronously and returns. The
        /// second call, now on the UI thread, does the actual work.
        /// </summary>
        private void LightSwitch()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new LightSwitchDelegate(LightSwitch));
                return;
            }

            // Each image flips on its own, so the two stay opposite only if they start opposite.
            // GetSquids and the completion handler set them that way.
            LightOn.Visibility = (LightOn.Visibility == Visibility.Visible) ? Visibility.Hidden : Visibility.Visible;
            LightOff.Visibility = (LightOff.Visibility == Visibility.Visible) ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// Runs on a pool thread. It asks the data service for the firmware list, keeps the highest
        /// approved version in m_latestVersion, and in development mode also fills VersionList with
        /// every approved version. Each UI change goes through Dispatcher.Invoke. It throws if the
        /// service call fails or if no version is approved.
        /// </summary>
        private void CheckFirmwareVersion()
        {
            SetProgressStatus(Status.CheckingFirmware, 0);

            FirmwareCollection availableFirmware;
            TaldaVoDataServices client = new TaldaVoDataServices();

            bool developmentBuilds = TaldaVo.ConnectLink.Common.Utilities.IsAllowedDevelopmentBuilds();
            String developerRole = Utilities.GetDevelopmentBuildDeveloperRole();

            // Development mode shows the version picker and hides the fixed version label;
            // otherwise the reverse. The list is cleared so that a repeated check does not add
            // duplicates.
            Dispatcher.Invoke( () =>
            {
                DeveloperMode.Visibility = VersionList.Visibility = developmentBuilds ? Visibility.Visible : Visibility.Collapsed;
                FirmwareVersionInfo.Visibility = LatestVersionLabel.Visibility = !developmentBuilds ? Visibility.Visible : Visibility.Collapsed;

                VersionList.Items.Clear();
            });
            
            try
            {
                // The service returns a serialized FirmwareCollection. A deserialization failure
                // is caught too and rethrown with the localized "unable to get info" message, with
                // the original error as inner exception.
                byte[] data = client.GetSpecificFirmwareInformation(new[] { LT1000UpdatePackageId });
                availableFirmware = (FirmwareCollection)GeneralUtilities.DeserializeObjectFromByteArray(data);
            }
            catch (Exception e)
            {
                throw new Exception(LocaleSelector.Instance.Strings["FirmwareUpdate_UnableToGetInfo"], e);
            }
            finally
            {
                // Closing the client is best effort; any failure while closing is swallowed so
                // that it cannot hide the result of the call above.
                try
                {
                    client.Close();
                }
                catch
                {

                }
            }

            // -1 acts as the "nothing approved yet" sentinel. Any real version number above -1
            // replaces it.
            int nVersion = -1;
            foreach (Firmware fw in availableFirmware)
            {
                foreach(FirmwareVersion fv in fw.Versions)
                {
                    bool approvedVersion = false;
                    // A version is approved if its lowercased visibility text contains "public",
                    // or if Utilities.DoesDevelopmentRoleMatch accepts it for the current
                    // developer role.
                    string visibility = fv.Visibility.ToLower();

                    if (visibility.Contains("public"))
                    {
                        approvedVersion = true;
                    }
                    else if (Utilities.DoesDevelopmentRoleMatch(visibility, developerRole))
                    {
                        approvedVersion = true;
                    }

                    if (approvedVersion)
                    {
                        // Example: approved versions 3, 7 and 5 in that order. m_latestVersion
                        // becomes 3, then 7, and stays 7, because 5 is not greater.
                        if (fv.VersionNumber > nVersion)
                        {
                            m_latestVersion = fv;
                            nVersion = fv.VersionNumber;
                        }

                        // The loop variable is copied into a local before the lambda captures it.
                        // Invoke is synchronous, so each item is added before the loop moves on.
                        if ( developmentBuilds )
                        {
                            FirmwareVersion lambdaFv = fv;
                            Dispatcher.Invoke(() =>
                            {
                                VersionList.Items.Add(new FirmwareVersionDetails(lambdaFv));
                            });
                        }
                    }
                }
                // Only the first Firmware entry in the collection is examined. The break leaves
                // the loop after that entry's versions.
                break;
            }
            // No approved version means nothing to download. The exception ends up in
            // StartDownloading's handler, which reports it and closes the window.
            if ( nVersion == -1)
            {
                throw new Exception(LocaleSelector.Instance.Strings["FirmwareUpdate_UnableToGetFw"]);
            }

            // Default to max version 
            if (developmentBuilds)
            {
                // The sort uses an empty property name, so items are ordered by their own
                // CompareTo, highest first. Selecting index 0 then picks the newest version while
                // the populating flag keeps VersionList_SelectionChanged from queuing a download.
                Dispatcher.Invoke( () =>
                {
                    m_populatingVersionList = true;

                    VersionList.Items.SortDescriptions.Add( new SortDescription("", ListSortDirection.Descending));
                    if ( VersionList.Items.Count > 0 )
                    {
                        VersionList.SelectedIndex = 0;
                    }
                    m_populatingVersionList = false;
                });
            }
            // The device status text depends on m_latestVersion, which has just changed, so it is
            // refreshed here.
            Dispatcher.Invoke(ShowSelectedSquidVersionText);
        }

        /// <summary>
        /// A UI-free version of the lookup in CheckFirmwareVersion that returns only the highest
        /// approved version number. It applies the same "public" or developer-role rule to the
        /// first Firmware entry and throws if the service fails or nothing is approved.
        /// </summary>
        public static int GetLatestFirmwareVersion()
        {
            FirmwareCollection availableFirmware;
            TaldaVoDataServices client = new TaldaVoDataServices();

            int nVersion = -1;
            try
            {
                byte[] data = client.GetSpecificFirmwareInformation(new[] { LT1000UpdatePackageId });
                availableFirmware = (FirmwareCollection)GeneralUtilities.DeserializeObjectFromByteArray(data);
            }
            catch (Exception e)
            {
                throw new Exception(LocaleSelector.Instance.Strings["FirmwareUpdate_UnableToGetInfo"], e);
            }
            finally
            {
                try
                {
                    client.Close();
                }
                catch
                {

                }
            }

            String developerRole = Utilities.GetDevelopmentBuildDeveloperRole();
            foreach (Firmware fw in availableFirmware)
            {
                foreach (FirmwareVersion fv in fw.Versions)
                {
                    bool approvedVersion = false;
                    string visibility = fv.Visibility.ToLower();

                    if (visibility.Contains("public"))
                    {
                        approvedVersion = true;
                    }
                    else if (Utilities.DoesDevelopmentRoleMatch(visibility, developerRole))
                    {
                        approvedVersion = true;
                    }

                    if (approvedVersion)
                    {
                        if (fv.VersionNumber > nVersion)
                        {
                            nVersion = fv.VersionNumber;
                        }
                    }
                }
                break;
            }
            if (nVersion == -1)
            {
                throw new Exception(LocaleSelector.Instance.Strings["FirmwareUpdate_UnableToGetInfo"]);
            }
            return nVersion;
        }

        /// <summary>
        /// Pings the data service first and the download service only if the first succeeded. A
        /// ping counts as up only when it returns int.MinValue; any other value or an exception is
        /// logged and returns false.
        /// </summary>
        private bool CheckWebServices()
        {
            bool isUp = false;
            using (TaldaVoDataServices dataClient = new TaldaVoDataServices())
            {
                try
                {
                    int value = dataClient.Ping();
                    // Success is shown by the int.MinValue return value, not by the absence of an
                    // exception.
                    if (value == int.MinValue)
                        isUp = true;
                    else
                        mLogger.CreateLogEntry(ErrorSeverity.Major, System.Reflection.MethodBase.GetCurrentMethod().Name,
                        "SquidFirmwareUpdater - TaldaVoDataService failed to ping.  Return value is " + value, String.Empty);
                }
                catch (Exception ex)
                {
                    mLogger.CreateLogEntry(ex, System.Reflection.MethodBase.GetCurrentMethod().Name,
                        "SquidFirmwareUpdater - TaldaVoDataService failed to ping and threw an exception", String.Empty);
                    isUp = false;
                }
            }

            // isUp can only be true here if the data service answered, so a data-service failure
            // skips the second ping entirely.
            if (isUp)
            {
                using (TaldaVoDownloadServices downloadClient = new TaldaVoDownloadServices())
                {
                    try
                    {
                        int value = downloadClient.Ping();
                        if (value != int.MinValue)
                        {
                            mLogger.CreateLogEntry(ErrorSeverity.Major, System.Reflection.MethodBase.GetCurrentMethod().Name,
                                "SquidFirmwareUpdater - TaldaVoDownloadService failed to ping.  Return value is " + value, String.Empty);
                            isUp = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        mLogger.CreateLogEntry(ex, System.Reflection.MethodBase.GetCurrentMethod().Name,
                            "SquidFirmwareUpdater - TaldaVoDownloadService failed to ping and threw an exception", String.Empty);
                        isUp = false;
                    }
                }
            }

            return isUp;
        }

        /// <summary>
        /// Makes destination hold the named server file. A local file whose integrity check passes
        /// is kept. Otherwise the file is downloaded in 2 KB chunks with progress shown, and the
        /// result is checked again. A failed final check throws.
        /// </summary>
        private void DownloadFirmwareFileIfNeeded(string fileName, string destination, Status status)
        {
            // Empty names and the literal "Unknown" mean the version has no such file, so nothing
            // is fetched.
            if (string.IsNullOrEmpty(fileName) || fileName == "Unknown")
            {
                return;
            }

            TaldaVoDownloadServices client = new TaldaVoDownloadServices();
            string fileHash;
            long fileSizeInBytes;
            try
            {
                // The hash and size come from the server before any local check, so a stale or
                // partial local copy is compared against the current remote file.
                fileHash = client.ComputeFileHash(fileName);
                fileSizeInBytes = client.GetFileSizeInBytes(fileName);

                // A matching file is reused, which skips the download. A mismatching file is
                // deleted so that the new download starts clean.
                if (File.Exists(destination))
                {
                    if (CheckFileIntegrity(destination, fileHash, fileSizeInBytes))
                    {
                        return;
                    }
                    else
                    {
                        File.Delete(destination);
                    }
                }

                RemoteFileInfo remoteFile = null;
                try
                {
                    DownloadRequest request = new DownloadRequest { FileName = fileName };
                    remoteFile = client.DownloadFile(request);

                    // Converts bytes to megabytes with 1,048,576 bytes per MB. Example: 5,242,880
                    // bytes gives "5.0 MB".
                    string totalFileSize = (remoteFile.Length / 1048576.0).ToString("0.0") + " MB";

                    SetControlText(StatusDetail, "0 MB / " + totalFileSize);
                    byte[] buffer = new byte[2048];
                    long bytesWritten = 0;

                    // A cancellation returns before the file is created. The outer finally blocks
                    // still dispose the stream and close the client.
                    if (mCancelAsyncOperation)
                        return;

                    double percentage = 0;
                    using (FileStream fileStream = new FileStream(destination, FileMode.Create, FileAccess.Write))
                    {
                        while (true)
                        {
                            // The chunk is written and counted before the zero check, so the last,
                            // empty read writes nothing and ends the loop.
                            int bytesRead = remoteFile.FileByteStream.Read(buffer, 0, 2048);

                            fileStream.Write(buffer, 0, bytesRead);

                            bytesWritten += bytesRead;

                            if (bytesRead == 0)
                            {
                                break;
                            }

                            if (mCancelAsyncOperation)
                                return;

                            // The percentage uses the server-reported size from
                            // GetFileSizeInBytes, not remoteFile.Length.
                            double newPercentage = ((double)bytesWritten / fileSizeInBytes) * 100;
                            // Progress is updated only when it has grown by more than 0.8 percent
                            // since the last update. Example for a 1,048,576-byte file: four
                            // 2,048-byte chunks are 0.78 percent, so the first update comes after
                            // five chunks, at 0.98 percent.
                            if (newPercentage > percentage + 0.8)
                            {
                                percentage = newPercentage;
                                SetProgressStatus(status, (int)newPercentage);
                                string currentProgress = (bytesWritten / 1048576.0).ToString("0.0") + " MB";

                                SetControlText(StatusDetail, String.Format("{0} / {1} = {2}%", currentProgress, totalFileSize, (int)newPercentage));
                            }
                        }
                        fileStream.Flush();
                    }
                }
                finally
                {
                    // The remote stream is disposed even when the loop exits early through a
                    // cancellation or an exception.
                    if (remoteFile != null && remoteFile.FileByteStream != null)
                    {
                        remoteFile.FileByteStream.Dispose();
                    }
                }
            }
            finally
            {
                try
                {
                    client.Close();
                }
                catch
                {

                }
            }

            // The downloaded file must pass the same size check as a reused file. Otherwise the
            // step throws the localized "unable to get firmware" message.
            if (CheckFileIntegrity(destination, fileHash, fileSizeInBytes))
            {
                SetControlText(StatusDetail, (fileSizeInBytes / 1048576.0).ToString("0.0") + " MB");
            }
            else
            {
                throw new Exception(LocaleSelector.Instance.Strings["FirmwareUpdate_UnableToGetFw"]);
            }
        }

        /// <summary>
        /// Rebuilds SquidList from HardwareManager on the UI thread. With one device it selects
        /// that device and shows the graphic panel; with several it shows the list panel; with none
        /// it shows the "no LT1000 connected" text and the off light.
        /// </summary>
        private void GetSquids()
        {
            SquidList.Items.Clear();
            foreach (Squid s in HardwareManager.Instance.Squids)
            {
                SquidDetails newSquid = new SquidDetails(s.DeviceSerialNumber, s.DevicePath, s.GetFirmwareVersion());

                SquidList.Items.Add(newSquid);
            }

            if( SquidList.Items.Count > 0 )
            {
                SquidList.SelectedIndex = 0;
                LightOn.Visibility = Visibility.Visible;
                LightOff.Visibility = Visibility.Hidden;
                DeviceDetailsText.Text = SquidList.Items[0].ToString();
            }
            else
            {
                LightOn.Visibility = Visibility.Hidden;
                LightOff.Visibility = Visibility.Visible;
                DeviceDetailsText.Text = LocaleSelector.Instance.Strings[ "ConnectLink.Windows.SquidFirmwareUpdater.NoLt1000Connected" ];
            }
            // Called after the list is refilled, because the selection may have changed or been
            // cleared.
            ShowSelectedSquidVersionText();
            // The list view appears only with more than one device. Zero or one device uses the
            // graphic view.
            if (SquidList.Items.Count > 1)
            {
                PanelListView.Visibility = Visibility.Visible;
                PanelGraphicView.Visibility = Visibility.Collapsed;
            }
            else
            {
                PanelListView.Visibility = Visibility.Collapsed;
                PanelGraphicView.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Pool-thread body of the download flow. The state argument is a bool that says whether to
        /// look up versions first. The method checks connectivity, downloads the package, release
        /// notes and manual, offers local .zip packages when needed, and finally enables the start
        /// button or auto-starts. Any exception goes to HandleException.
        /// </summary>
        private void StartDownloading(object state)
        {
            mAsyncOperationRunning = true;
            try
            {
                if (Utilities.CheckInternetConnection.IsConnectedToInternet())
                {
                    if (CheckWebServices())
                    {
                        Dispatcher.Invoke( () =>
                        {
                            LocalFilePanel.Visibility = Visibility.Collapsed;
                        });

                        // When state is false (a user pick in VersionList), m_latestVersion
                        // already holds the chosen version, so the web lookup is skipped.
                        if ( (bool)state )
                        {
                            CheckFirmwareVersion();
                        }

                        // Newer firmware files have rtf version notes.
                        string fileExtension = string.IsNullOrEmpty(m_latestVersion.VersionInfoFileRtf) ? m_latestVersion.VersionInfoFilePdf : m_latestVersion.VersionInfoFileRtf;

                        // Every path is built from the version's file names under the firmware
                        // folder. The release notes use the RTF name when there is one and the PDF
                        // name otherwise.
                        mPackageFile = System.IO.Path.Combine(m_firmwareDataPath, m_latestVersion.FileName);
                        mUserManual = System.IO.Path.Combine(m_firmwareDataPath, m_latestVersion.UserManualName);
                        mReleaseNotes = System.IO.Path.Combine(m_firmwareDataPath, fileExtension);

                        SetProgressStatus(Status.DownloadingFirmware, 0);

                        // Cancellation is checked between the three downloads, so a close stops
                        // the flow at the next file boundary.
                        if (mCancelAsyncOperation)
                            return;
                        DownloadFirmwareFileIfNeeded(m_latestVersion.FileName, mPackageFile, Status.DownloadingFirmware);

                        if (mCancelAsyncOperation)
                            return;
                        DownloadFirmwareFileIfNeeded(fileExtension, mReleaseNotes, Status.DownloadingReleaseNotes);

                        if (mCancelAsyncOperation)
                            return;
                        DownloadFirmwareFileIfNeeded(m_latestVersion.UserManualName, mUserManual, Status.DownloadingManual);

                        if (mCancelAsyncOperation)
                            return;
                        FirmwareCopyReady();
                    }
                    else
                    {
                        SetProgressStatus(Status.WebServiceUnreachable, 0);
                    }
                }
                else
                {
                    SetProgressStatus(Status.InternetNotAvailable, 0);
                }
                
                // Local packages are offered when the web gave no usable version (for example with
                // no internet), or always when developer features are allowed.
                if ( m_latestVersion == null || string.IsNullOrEmpty( m_latestVersion.FileName ) || Utilities.IsAllowedDeveloperFeatures() )
                {
                    Dispatcher.Invoke(() =>
                    {
                        // Lists every .zip in the firmware folder without extension. When the web
                        // gave no version, the file with the newest creation time is preselected,
                        // and that selection sets mPackageFile through
                        // LocalFileList_SelectionChanged.
                        string[] localFiles = CheckForLocalFirmware(m_firmwareDataPath);
                        if (localFiles != null && localFiles.Length > 0)
                        {
                            DateTime newestFwPackage = DateTime.MinValue;
                            string newestFwPackageName = String.Empty;
                            LocalFileList.Items.Clear();
                            LocalFilePanel.Visibility = Visibility.Visible;
                            if (Utilities.IsAllowedDeveloperFeatures())
                            {
                                LocalFileListLabel.Foreground = Brushes.Red;
                            }
                            else
                            {
                                LocalFileListLabel.Foreground = Brushes.Black;
                            }
                            // The newest package is found by UTC creation time. Files whose time
                            // is not later than the current best keep the earlier pick.
                            foreach (string localFile in localFiles)
                            {
                                DateTime creationTime = File.GetCreationTimeUtc(localFile);
                                string newFileName = Path.GetFileNameWithoutExtension(localFile);
                                if (creationTime > newestFwPackage)
                                {
                                    newestFwPackage = creationTime;
                                    newestFwPackageName = newFileName;
                                }
                                LocalFileList.Items.Add(newFileName);
                            }
                            
                            // If there were no versions in the web list.  Use the newest file found.
                            if (m_latestVersion == null || string.IsNullOrEmpty(m_latestVersion.FileName))
                            {
                                // An empty name here means no file had a creation time later than
                                // DateTime.MinValue, so the first list entry is selected instead.
                                if (string.IsNullOrEmpty(newestFwPackageName))
                                {
                                    LocalFileList.SelectedIndex = 0;
                                }
                                else
                                {
                                    LocalFileList.SelectedItem = newestFwPackageName;
                                }
                            }

                            FirmwareCopyReady();
                        }
                    });
                }

                // The start button needs both a selected device and a package path. If auto-start
                // is on, the flash begins here without waiting for a click.
                Dispatcher.Invoke(()=>
                {
                    StartBootloader.IsEnabled = SquidList.SelectedIndex >= 0 && !string.IsNullOrEmpty(mPackageFile);
                    if ( m_autoStart )
                    {
                        StartTheBootloader();
                    }
                });
            }

            catch (Exception exception)
            {
                HandleException(exception, "StartDownloading", exception.Message);
            }
            finally
            {
                mAsyncOperationRunning = false;
            }
        }

        /// <summary>
        /// Non-recursive search for .zip files directly in the given folder.
        /// </summary>
        private static string[] CheckForLocalFirmware(string pathToExamine)
        {
            return Directory.GetFiles(pathToExamine, "*.zip");
        }

        /// <summary>
        /// Fails on a missing file or a length different from fileSize, then defers to CheckHash.
        /// DownloadFirmwareFileIfNeeded uses this to decide both whether to reuse a file and
        /// whether a fresh download succeeded.
        /// </summary>
        private bool CheckFileIntegrity(string fileName, string hash, long fileSize)
        {
            FileInfo file = new FileInfo(fileName);
            if (!file.Exists)
            {
                return false;
            }
            if (file.Length != fileSize)
            {
                return false;
            }

            if (!CheckHash(hash))
            {
                return false;
            }

            return true;
        }

        private bool CheckHash(string hash)
        {
            return true;
        }

        /// <summary>
        /// Asks the worker loops to stop, then polls every 100 ms for up to 30 rounds, so the
        /// calling thread waits at most about three seconds for StartDownloading to clear its
        /// running flag.
        /// </summary>
        private void StopDownloading()
        {
            mCancelAsyncOperation = true;
            for (int loopCount = 0; mAsyncOperationRunning && loopCount < 30; loopCount++)
            {
                Thread.Sleep(100);
            }
        }

        private delegate void HandleExceptionDelegate(Exception ex, string method, string message);
        /// <summary>
        /// Error sink for worker threads. It re-queues itself onto the UI thread, logs the
        /// exception, and shows the message. The window is closed only if it is not already closed.
        /// </summary>
        private void HandleException(Exception ex, string method, string message)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new HandleExceptionDelegate(HandleException), ex, method, message);
                return;
            }

            mLogger.CreateLogEntry(ex, method, message, String.Empty);
            if (!mIsClosed)
            {
                Alert.ShowMessage(null, LocaleSelector.Instance.Strings["Error"], message);
                this.Close();
            }
            else
                Alert.ShowMessage(null, LocaleSelector.Instance.Strings["Error"], message);

        }

        private delegate void VoidDelegate();
        /// <summary>
        /// Runs on the UI thread once files are ready. It reveals the manual button if that file
        /// exists, loads the release notes into the rich text box, and sets the status to
        /// ReadyToCopy at 100 percent.
        /// </summary>
        private void FirmwareCopyReady()
        {
            // Make sure we are in the ui thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new VoidDelegate(FirmwareCopyReady));
                return;
            }

            if (!mIsClosed)
            {
                if (File.Exists(mUserManual))
                {
                    FirmwareManual.Content = LocaleSelector.Instance.Strings["ConnectLink.Windows.SquidFirmwareUpdater.OpenManual"];
                    FirmwareManual.Visibility = Visibility.Visible;
                }

                // The notes are loaded as RTF whatever their extension, so a PDF notes file fails
                // to load and leaves the viewer hidden through the empty catch.
                if (File.Exists(mReleaseNotes))
                {
                    try
                    {
                        using (FileStream fs = new FileStream(mReleaseNotes, FileMode.Open, FileAccess.Read))
                        {
                            TextRange range = new System.Windows.Documents.TextRange(ReleaseNotes.Document.ContentStart, ReleaseNotes.Document.ContentEnd);
                            range.Load(fs, DataFormats.Rtf);
                        }

                        // Reveal it.
                        ReleaseNotesLabel.Visibility = Visibility.Visible;
                        ReleaseNotesViewer.Visibility = Visibility.Visible;
                    }
                    catch
                    {
                        // If this fails, there's nothing we can do anyway.
                    }
                }

                SetProgressStatus(Status.ReadyToCopy, 100);
                ServerStatus.Visibility = Visibility.Collapsed;
            }
        }

        private delegate void SetProgressStatusDelegate(Status status, int progress);
        private Status mLastStatus = Status.NotSet;

        /// <summary>
        /// Safe to call from any thread: off the UI thread it queues itself asynchronously. The bar
        /// value is always applied, but the status text changes only when the status differs from
        /// the last one shown.
        /// </summary>
        private void SetProgressStatus(Status status, int progress)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new SetProgressStatusDelegate(SetProgressStatus), status, progress);
                return;
            }
            CurrentProgress.Value = progress;
            if (!mIsClosed && status != mLastStatus)
            {
                StatusText.Text = LocalizedEnumExtension.ToString(status, true);
                mLastStatus = status;
            }
            if (m_latestVersion == null)
            {
                FirmwareVersionInfo.Text = LocaleSelector.Instance.Strings[ "ConnectLink.Windows.SquidFirmwareUpdater.VersionNotFound" ];
            }
            else
            {
                // VersionNumber is an integer, so "0.0" formatting shows, for example, 12 as
                // "12.0".
                FirmwareVersionInfo.Text = m_latestVersion.VersionNumber.ToString("0.0");
            }
        }

        private delegate void SetDeviceProgressDelegate(ProgrammingSequenceEventArgs sequenceEvent);
        /// <summary>
        /// Called from ProgrammingSequence events. Unlike the other setters it marshals with a
        /// synchronous Invoke, so the event thread waits until the UI has been updated.
        /// </summary>
        private void SetDeviceProgress(ProgrammingSequenceEventArgs sequenceEvent)
        {
            // Make sure we are in the ui thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new SetDeviceProgressDelegate(SetDeviceProgress), sequenceEvent);
                return;
            }

            // Update the loading progress only when the upload file size is > 0
            if (sequenceEvent.UploadFileSize > 0)
            {
                // The bar is scaled to the file size in bytes. Events with a zero size, such as
                // the bootloader switch, leave it unchanged.
                DeviceProgress.Maximum = sequenceEvent.UploadFileSize;
                DeviceProgress.Value = sequenceEvent.UploadFileBytesSent;
                DeviceStatusText.Text = LocaleSelector.Instance.Strings[ "ConnectLink.Windows.SquidFirmwareUpdater.LoadingNewFirmware" ];
            }

            // An error reported by any event is logged with the localized message as the
            // user-facing text, and that message replaces the device status.
            if( sequenceEvent.Error != null )
            {
                Dispatcher.Invoke( () =>
                {
                string message = LocaleSelector.Instance.Strings["ConnectLink.Windows.SquidFirmwareUpdater.FirmwareUpdateErrorOccurred"];
                mLogger.CreateLogEntry(sequenceEvent.Error, System.Reflection.MethodBase.GetCurrentMethod().Name, 
                    "ProgrammingSequence encountered an exception.", message);

                DeviceStatusText.Text = message;
                });
            }
        }

        private delegate void SetControlTextDelegate(TextBlock tb, string text);
        /// <summary>
        /// Asynchronous, thread-safe text setter. Updates arriving after OnClosed are dropped.
        /// </summary>
        private void SetControlText(TextBlock tb, string text)
        {
            // Make sure we are in the ui thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new SetControlTextDelegate(SetControlText), tb, text);
                return;
            }
            if (!mIsClosed)
                tb.Text = text;

        }

        /// <summary>
        /// While the download is running, the user must confirm with "Yes" (index 0) before the
        /// programmer is cancelled and the window closes. Otherwise it closes straight away. Both
        /// paths go through OnClosing, which normally hides the window.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (mAsyncOperationRunning)
            {
                if (Alert.ShowMessage(this, LocaleSelector.Instance.Strings["Warning"],
                    LocaleSelector.Instance.Strings["ConnectLink.Windows.SquidFirmwareUpdater.AreYouSureStopFirmwareUpdate"],
                    new string[2] { LocaleSelector.Instance.Strings["Yes"], LocaleSelector.Instance.Strings["No"] }) == 0)
                {
                    if (mProgrammer != null)
                    {
                        mProgrammer.Cancel();
                    }

                    IsUpdating = false;
                    this.Close();
                }
            }
            else
            {
                IsUpdating = false;
                this.Close();
            }
        }

        /// <summary>
        /// Manual retry while the device is in bootloader mode. It enumerates the HID devices with
        /// the LT1000 vendor and product ids and starts programming only if the selected device's
        /// path is among them.
        /// </summary>
        private void CopyFirmware_Click(object sender, RoutedEventArgs e)
        {
            // Each enumerated HidDevice is disposed right after its path is compared, so no
            // handles stay open.
            TaldaVo.DeviceCommunications.HidDevice[] hidDeviceArray = TaldaVo.DeviceCommunications.HidFunctions.FindHidDevices(Squid.VENDOR_ID, Squid.PRODUCT_ID);
            bool deviceFound = false;
            CopyFirmware.IsEnabled = false;
            Cancel.IsEnabled = true;

            foreach (TaldaVo.DeviceCommunications.HidDevice hidDevice in hidDeviceArray)
            {
                if (string.Compare(mSelectedSquidDetails.hidPath, hidDevice.DevicePath, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    deviceFound = true;
                }
                hidDevice.Dispose();
            }

            // When the device is missing, the buttons are restored and the user is shown the "not
            // ready" instructions.
            if (deviceFound)
            {
                mProgrammer = new TaldaVo.Bootloader.ProgrammingSequence();
                mProgrammer.SetHidDevice(mSelectedSquidDetails.hidPath, Squid.PRODUCT_ID, Squid.VENDOR_ID);
                mProgrammer.SetInputAsciiHexFile(mFirmwareFile);
                mProgrammer.ProgrammingSequenceStatusChanged += new EventHandler<ProgrammingSequenceEventArgs>(programmer_ProgrammingSequenceStatusChanged);
                mProgrammer.ProgrammingSequenceComplete += new EventHandler<ProgrammingSequenceEventArgs>(programmer_ProgrammingSequenceComplete);
                mProgrammer.Start();
            }
            else
            {
                CopyFirmware.IsEnabled = true;
                Cancel.IsEnabled = false;
                Alert.ShowMessage(this, LocaleSelector.Instance.Strings["ConnectLink.Windows.SquidFirmwareUpdater.Lt1000NotReady"], LocaleSelector.Instance.Strings["ConnectLink.Windows.SquidFirmwareUpdater.Lt1000NotReadyInstructions"]);
            }
        }

        /// <summary>
        /// Pool-thread body of the flash. It opens the package, rejects one with no parts (and
        /// deletes it afterwards), extracts each part into a new GUID folder under the app temp
        /// path, and asks the device to switch to bootloader mode. After that, programming
        /// continues from the events, not from here.
        /// </summary>
        private void StartUnzipCopying(object state)
        {
            bool bRemove = false;
            try
            {
                SetProgressStatus(Status.CopyingFiles, 0);
                SquidDetails selectedDevice = (SquidDetails)state;

                // The package is opened read-only through System.IO.Packaging, so the .zip must be
                // a valid OPC package.
                using (Package package = Package.Open(mPackageFile, FileMode.Open, FileAccess.Read))
                {
                    var packageEnumerator = package.GetParts().GetEnumerator();
                    // An empty package sets bRemove before throwing, so the finally block deletes
                    // the bad file and the next run downloads it again.
                    if (packageEnumerator != null && !packageEnumerator.MoveNext())
                    {
                        bRemove = true;
                        throw new FileFormatException(string.Format(LocaleSelector.Instance.Strings["FirmwareUpdate_BadPkgFile"], mPackageFile));
                    }
                    foreach (PackagePart packagePart in package.GetParts())
                    {
                        if (mCancelAsyncOperation)
                            return;

                        // Part URIs start with '/'. Example: "/fw.hex" becomes "fw.hex" before it
                        // is combined with the temp folder.
                        string filePathPart = packagePart.Uri.ToString().Substring(1);

                        // After the loop, mFirmwareFile holds the last extracted part.
                        // CopyFirmware_Click and StartBootloading program from that path.
                        mFirmwareFile = System.IO.Path.Combine(Utilities.GetAppTempDirectoryPath(), Guid.NewGuid().ToString(), filePathPart);

                        WriteFileStream(packagePart.GetStream(), mFirmwareFile);
                        if (mCancelAsyncOperation)
                            return;

                        mProgrammer = new TaldaVo.Bootloader.ProgrammingSequence();
                        mProgrammer.SetHidDevice(selectedDevice.hidPath, Squid.PRODUCT_ID, Squid.VENDOR_ID);
                        mProgrammer.SetInputAsciiHexFile(mFirmwareFile);
                        mProgrammer.ProgrammingSequenceStatusChanged += new EventHandler<ProgrammingSequenceEventArgs>(programmer_ProgrammingSequenceStatusChanged);
                        mProgrammer.ProgrammingSequenceComplete += new EventHandler<ProgrammingSequenceEventArgs>(programmer_ProgrammingSequenceComplete);

                        // The flag is set and the timeout armed before the switch is requested, so
                        // a fast EnteredBootloaderMode event or timer tick finds the state it
                        // expects.
                        waitingForBootloaderMode = true;
                        m_waitForResetTimer = new Timer( timer_waitForReset, null, bootloaderModeTimeout, bootloaderModeTimeout );
                        mProgrammer.SwitchDeviceToBootloaderMode();

                        Dispatcher.Invoke( () =>
                        {
                            StartBlink();
                            DeviceStatusText.Text = LocaleSelector.Instance.Strings[ "ConnectLink.Windows.SquidFirmwareUpdater.WaitingForReinitialization" ];
                            Cancel.IsEnabled = false;
                        });
                    }
                }
            }

            catch (Exception exception)
            {
                HandleException(exception, "StartUnzipCopying", exception.Message);
            }
            finally
            {
                // Deletes the package only when it turned out to be empty. mAsyncOperationRunning
                // is cleared whatever the outcome.
                if (bRemove)
                {
                    File.Delete(mPackageFile);
                }
                mAsyncOperationRunning = false;
            }
        }

        /// <summary>
        /// Fires after bootloaderModeTimeout on a pool thread. It disposes its own timer so it runs
        /// only once, and if the handshake has not finished, it clears both flags and forces
        /// programming on the UI thread after a one-second pause.
        /// </summary>
        private void timer_waitForReset(object noParms)
        {
            m_waitForResetTimer.Dispose();
            m_waitForResetTimer = null;

            // If either flag is still set, the device never completed the switch-and-reappear
            // sequence within 30 seconds.
            if ( waitingForBootloaderMode || waitingForDeviceInitialization )
            {
                waitingForDeviceInitialization = false;
                waitingForBootloaderMode = false;

                Dispatcher.Invoke( () =>
                {
                    // Timeout.
                    mLogger.CreateLogEntry( ErrorSeverity.Major, System.Reflection.MethodBase.GetCurrentMethod().Name, "Wait for bootloader mode timed out.  Forcing bootload process.", "Device in unknown state.  Attempting to load firmware.");
                    System.Threading.Thread.Sleep(1000);
                    StartBootloading();
                });
            }
        }

        /// <summary>
        /// Handles both completion stages. EnteredBootloaderMode moves the handshake on to waiting
        /// for the device to reappear. Completed stops the blinking, detaches the programmer,
        /// closes the window, and reports success or the error to the owner window.
        /// </summary>
        private void programmer_ProgrammingSequenceComplete(object sender, ProgrammingSequenceEventArgs e)
        {
            SetDeviceProgress(e);
            if (e.Status == ProgrammingSequenceStatus.EnteredBootloaderMode)
            {
                Dispatcher.Invoke(EnteringBootloaderMode);
            }
            else if (e.Status == ProgrammingSequenceStatus.Completed)
            {
                Dispatcher.Invoke(() =>
                {
                    StopBlink();
                    LightOn.Visibility = Visibility.Hidden;
                    LightOff.Visibility = Visibility.Visible;

                    // Handlers are detached before the reference is dropped, so a finished
                    // sequence cannot call back into this window.
                    mProgrammer.ProgrammingSequenceStatusChanged -= programmer_ProgrammingSequenceStatusChanged;
                    mProgrammer.ProgrammingSequenceComplete -= programmer_ProgrammingSequenceComplete;
                    mProgrammer = null;

                    mLogger.CreateLogEntry(ErrorSeverity.Standard, System.Reflection.MethodBase.GetCurrentMethod().Name, "Updated LT1000 Firmware", String.Empty);

                    SquidList.IsEnabled = true;
                    CopyFirmware.IsEnabled = false;
                    Cancel.IsEnabled = false;
                    StartBootloader.IsEnabled = false;

                    IsUpdating = false;
                    // The closing path runs before the result message is shown. With OnClosing's
                    // behaviour the window is normally hidden, and this.Owner stays available as
                    // the message parent.
                    Close();

                    if (e.Error == null)
                    {
                        Alert.ShowMessage(this.Owner, LocaleSelector.Instance.Strings["Success"], LocaleSelector.Instance.Strings["ConnectLink.Windows.SquidFirmwareUpdater.FirmwareUpdateComplete"]);
                    }
                    else
                    {
                        string message = LocaleSelector.Instance.Strings["ConnectLink.Windows.SquidFirmwareUpdater.ErrorFirmwareNotUpdated"];
                        mLogger.CreateLogEntry(e.Error, System.Reflection.MethodBase.GetCurrentMethod().Name, 
                            "ProgrammingSequence encountered an exception.", message);

                        Alert.ShowMessage( this.Owner, LocaleSelector.Instance.Strings["Error"], message);
                    }
                });
            }
            IsUpdating = false;
        }

        /// <summary>
        /// Called on the UI thread once the device reports bootloader mode. The switching
        /// programmer is discarded, and Squids_CollectionChanged now waits for the device's new HID
        /// path.
        /// </summary>
        private void EnteringBootloaderMode()
        {
            waitingForBootloaderMode = false;
            waitingForDeviceInitialization = true;

            mProgrammer.ProgrammingSequenceStatusChanged -= programmer_ProgrammingSequenceStatusChanged;
            mProgrammer.ProgrammingSequenceComplete -= programmer_ProgrammingSequenceComplete;

            mProgrammer = null;
        }

        /// <summary>
        /// Programs the device: a new ProgrammingSequence targets the selected device's current
        /// hidPath with the extracted firmware file. It is reached from the arrival handler, from
        /// the timeout, or through the same setup in CopyFirmware_Click.
        /// </summary>
        private void StartBootloading()
        {
            String message = LocaleSelector.Instance.Strings[ "ConnectLink.Windows.SquidFirmwareUpdater.DeviceInBootloaderMode" ];
            DeviceStatusText.Text = message;
            mLogger.CreateLogEntry(ErrorSeverity.Standard, System.Reflection.MethodBase.GetCurrentMethod().Name, message, message);

            CopyFirmware.IsEnabled = true;
            StartBootloader.IsEnabled = false;
            Cancel.IsEnabled = true;
            // A fresh instance is used for each stage because the earlier one was detached and set
            // to null in EnteringBootloaderMode.
            mProgrammer = new TaldaVo.Bootloader.ProgrammingSequence();
            mProgrammer.SetHidDevice(mSelectedSquidDetails.hidPath, Squid.PRODUCT_ID, Squid.VENDOR_ID);
            mProgrammer.SetInputAsciiHexFile(mFirmwareFile);
            mProgrammer.ProgrammingSequenceStatusChanged += new EventHandler<ProgrammingSequenceEventArgs>(programmer_ProgrammingSequenceStatusChanged);
            mProgrammer.ProgrammingSequenceComplete += new EventHandler<ProgrammingSequenceEventArgs>(programmer_ProgrammingSequenceComplete);
            mProgrammer.Start();

        }

        /// <summary>
        /// Decides whether two HID paths belong to the same device across re-enumeration. It
        /// compares '#'-segments 1 and 3 and the second '&amp;' piece of segment 2, ignoring case.
        /// Each path needs at least four '#' segments, with at least two '&amp;' pieces in segment
        /// 2, or indexing throws.
        /// </summary>
        private bool IsSameHidString(String first, String second)
        {
            bool isSame = false;
            string[] ar1 = first.Split('#');
            string[] ar2 = second.Split('#');

            string[] sub1 = ar1[2].Split('&');
            string[] sub2 = ar2[2].Split('&');

            // Example: "a#B#x&Y&z#C" and "a#b#w&y&q#c" match, because B=b, C=c and Y=y, even
            // though the other pieces differ.
            if (ar1[1].ToLower() == ar2[1].ToLower() && ar1[3].ToLower() == ar2[3].ToLower() && sub2[1].ToLower() == sub1[1].ToLower())
                isSame = true;

            return isSame;
        }
        /// <summary>
        /// Device-list change handler. During the bootloader handshake it looks for the selected
        /// device under its new path; at any other time it rebuilds SquidList after a short pause.
        /// </summary>
        private void Squids_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (waitingForDeviceInitialization)
            {
                bool bFound = false;
                foreach (HidDevice tempDevice in HidFunctions.FindHidDevices(Squid.VENDOR_ID, Squid.PRODUCT_ID))
                {
                    if (IsSameHidString(mSelectedSquidDetails.hidPath, tempDevice.DevicePath))
                    {
                        // The stored path is updated to the re-enumerated one, so that
                        // StartBootloading opens the device where it now is.
                        mSelectedSquidDetails.hidPath = tempDevice.DevicePath;
                        bFound = true;
                    }
                    tempDevice.Dispose();
                }
                if (bFound)
                {
                    // The flag is cleared before programming starts, so later collection changes
                    // go back to refreshing the list.
                    waitingForDeviceInitialization = false;
                    Dispatcher.Invoke(() =>
                        {
                            // Add little bit of a pause just in case.
                            Thread.Sleep(200);
                            StartBootloading();
                        });
                }
            }
            else
            {
                // The 200 ms sleep runs on the UI thread before the list is rebuilt.
                Dispatcher.Invoke(() =>
                {
                    Thread.Sleep(200);
                    GetSquids();
                });
            }
        }

        private void programmer_ProgrammingSequenceStatusChanged(object sender, ProgrammingSequenceEventArgs e)
        {
            SetDeviceProgress(e);
        }

        /// <summary>
        /// Copies in 40 KB chunks and reports percent copied after each chunk. Example: an
        /// 81,920-byte source reports 50, then 100. It stops silently when cancellation is
        /// requested.
        /// </summary>
        private void CopyStream(Stream source, Stream target)
        {
            long fileSize = source.Length;

            byte[] buf = new byte[40 * 1024];
            int bytesRead;
            long bytesWritten = 0;
            while ((bytesRead = source.Read(buf, 0, buf.Length)) > 0)
            {
                if (mCancelAsyncOperation)
                    return;
                target.Write(buf, 0, bytesRead);
                bytesWritten += bytesRead;

                SetProgressStatus(Status.CopyingFiles, (int)((double)bytesWritten / fileSize * 100.0));
            }
        }

        /// <summary>
        /// Creates missing ancestors first through recursion, then the folder itself. An existing
        /// folder is left alone.
        /// </summary>
        private void CreateNeededDirectories(DirectoryInfo dir)
        {
            if (!dir.Exists)
            {
                if (dir.Parent != null && !dir.Parent.Exists)
                {
                    CreateNeededDirectories(dir.Parent);
                }
                DirectoryEx.CreateDirectory(dir.FullName);
            }
        }

        /// <summary>
        /// Creates the destination folders, shows the destination path as the status detail, and
        /// copies the stream into a new or truncated file.
        /// </summary>
        private void WriteFileStream(Stream src, string destination)
        {
            FileInfo newFile = new FileInfo(destination);
            CreateNeededDirectories(newFile.Directory);

            SetProgressStatus(Status.CopyingFiles, 0);
            SetControlText(StatusDetail, destination);
            using (FileStream file = newFile.Open(FileMode.Create))
            {
                CopyStream(src, file);
            }

            // A cancelled copy leaves a partial file, so the file is deleted here.
            if (mCancelAsyncOperation)
            {
                File.Delete(destination);
            }
        }

        /// <summary>
        /// Opens the downloaded manual with Process.Start on its path, or tells the user it does
        /// not exist.
        /// </summary>
        private void FirmwareManual_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists(mUserManual))
            {
                Process.Start(mUserManual);
            }
            else
            {
                Alert.ShowMessage(this, LocaleSelector.Instance.Strings["SyviVex"], LocaleSelector.Instance.Strings["ConnectLink.Windows.SquidFirmwareUpdater.ManualDoesNotExist"]);
            }
        }

        /// <summary>
        /// Re-evaluates the start button and the version comparison whenever the selected device
        /// changes.
        /// </summary>
        private void SquidList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            StartBootloader.IsEnabled = SquidList.SelectedIndex >= 0 && !string.IsNullOrEmpty(mPackageFile);
            ShowSelectedSquidVersionText();
        }

        private void StartBootloader_Click(object sender, RoutedEventArgs e)
        {
            StartTheBootloader();
        }

        /// <summary>
        /// Records the selected device, locks the device list and start button, and queues
        /// StartUnzipCopying with that device as state. IsUpdating is set before the selection
        /// check.
        /// </summary>
        private void StartTheBootloader()
        {
            IsUpdating = true;
            if (SquidList.SelectedItem == null)
            {
                Alert.ShowMessage(this, LocaleSelector.Instance.Strings["Error"],
                    LocaleSelector.Instance.Strings["ConnectLink.Windows.SquidFirmwareUpdater.NoDeviceSelected"]);
                return;
            }
            mSelectedSquidDetails = (SquidDetails)SquidList.SelectedItem;
            SquidList.IsEnabled = false;
            StartBootloader.IsEnabled = false;

            ThreadPool.QueueUserWorkItem(StartUnzipCopying, mSelectedSquidDetails);
        }

        /// <summary>
        /// A user pick in VersionList makes that version current and queues a download without a
        /// fresh lookup. Clearing the selection (SelectedIndex -1) only refreshes the status text.
        /// </summary>
        private void VersionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ( !m_populatingVersionList && VersionList.SelectedItem != null )
            {
                m_latestVersion = ((FirmwareVersionDetails)VersionList.SelectedItem).VersionInfo;
                ThreadPool.QueueUserWorkItem(StartDownloading, false);
            }
            ShowSelectedSquidVersionText();
        }

        /// <summary>
        /// Compares the device's whole-number firmware version with m_latestVersion.VersionNumber
        /// and picks "exceeds", "current" or "needs update". Without a web version it just says the
        /// device is connected, and without a selection it says it is disconnected.
        /// </summary>
        private void ShowSelectedSquidVersionText()
        {
            SquidDetails selectedSquid = (SquidDetails)SquidList.SelectedItem;

            if (selectedSquid != null)
            {
                if (m_latestVersion != null)
                {
                    int nLatest = -1;
                    try
                    {
                        // Example: "12.345" floors to 12. If parsing fails, nLatest stays -1,
                        // which shows "needs update" for any non-negative web version.
                        nLatest = (int)Math.Floor(double.Parse(selectedSquid.firmwareVersion));
                    }
                    catch (Exception) { }

                    if (nLatest > m_latestVersion.VersionNumber)
                    {
                        DeviceStatusText.Text = LocaleSelector.Instance.Strings["ConnectLink.Windows.SquidFirmwareUpdater.DeviceConnectedAndFirmwareVersionExceedsUpdate"];
                    }
                    else if (nLatest == m_latestVersion.VersionNumber)
                    {
                        DeviceStatusText.Text = LocaleSelector.Instance.Strings["ConnectLink.Windows.SquidFirmwareUpdater.DeviceConnectedAndFirmwareCurrent"];
                    }
                    else
                    {
                        DeviceStatusText.Text = LocaleSelector.Instance.Strings["ConnectLink.Windows.SquidFirmwareUpdater.DeviceConnectedAndFirmwareNeedsUpdate"];
                    }
                }
                else
                {
                    DeviceStatusText.Text = LocaleSelector.Instance.Strings["ConnectLink.Windows.SquidFirmwareUpdater.DeviceConnected"];
                }
            }
            else
            {
                DeviceStatusText.Text = LocaleSelector.Instance.Strings["ConnectLink.Windows.SquidFirmwareUpdater.DeviceDisconnected"];
            }
        }

        /// <summary>
        /// Choosing a local package clears the web version selection and points mPackageFile at
        /// folder + name + ".zip", since the list holds names without extension.
        /// </summary>
        private void LocalFileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e != null && e.AddedItems != null && e.AddedItems.Count > 0)
            {
                VersionList.SelectedIndex = -1;
                mPackageFile = Path.Combine(m_firmwareDataPath, e.AddedItems[0].ToString()) + ".zip";
                StartBootloader.IsEnabled = SquidList.SelectedIndex >= 0 && !string.IsNullOrEmpty(mPackageFile);
            }
        }

        /// <summary>
        /// The only way to close the window for real. The flag makes OnClosing let the close
        /// through, which lets OnClosed run its cleanup.
        /// </summary>
        public void ForceClose()
        {
            IsUpdating = false;
            forceClose = true;
            this.Close();
        }

        private void OnHide()
        {
            Hide();
        }

        /// <summary>
        /// Asks for confirmation if a flash is in progress; any answer other than "Yes" (index 0)
        /// keeps the window. Without forceClose, the close is then cancelled and the window is only
        /// hidden, so it can be shown again with its state kept.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if ( IsUpdating
                && Alert.ShowMessage(
                    Window.GetWindow(this),
                    LocaleSelector.GetValue("Update_InProgressTitle"),
                    LocaleSelector.GetValue("Update_InProgress"),
                    new string[] { "Yes", "No" } ) != 0 )
            {
                e.Cancel = true;
                return;
            }

            if ( !forceClose )
            {
                e.Cancel = true;
                OnHide();
            }

            IsUpdating = false;

            base.OnClosing(e);
        }
    }
}

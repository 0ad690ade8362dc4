/*
 * Downloads a firmware package for a product, extracts it, decides which image files the device
 * needs, writes control files and a checksum, and copies everything into the device's
 * bootloader_files folder. Control passes from the download's progress callback to ExtractPackage,
 * then to the extraction worker's completion, then to VerifyLocator, and last to the copy worker,
 * each stage starting the next. Every stage reports through an ObservableCollection of UpdateItem
 * rows and ends by raising UpdateComplete with Error, Cancelled or Complete. The mCancellation
 * flag, the file list and the byte counters are shared between the UI thread and the background
 * workers. UI helpers re-post themselves to the dispatcher, so workers may call them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Products;
using TaldaVo.ConnectLink.Common.Registration;
using TaldaVo.ConnectLink.Common.Streams;
using ConnectLink.Instruction;


namespace ConnectLink.DeviceUpdates
{
    /// <summary>
    ///     A UserControl for updating an SR-24 device
    /// </summary>
    public partial class UpdateSR24 : UserControl
    {
        // The event type
        public delegate void UpdateCompleteEventHandler(object sender, UpdateCompleteType e);

        /// <summary>
        /// Device root directory; images are copied into its bootloader_files subfolder, and it is
        /// checked for existence again just before copying.
        /// </summary>
        private string mDevicePath;
        /// <summary>
        /// Local path of the downloaded package, built from FirmwareDataPath and the server's
        /// rename_filename; its name without extension also names the extract folder.
        /// </summary>
        private string mPackagePath;
        /// <summary>
        /// Folder beside the package that is named after it: a package at ...\fw.zip extracts to
        /// ...\fw.
        /// </summary>
        private string mExtractPath;
        /// <summary>
        /// Files to copy, in copy order; VerifyLocator builds it with images first and control
        /// files appended last, and GetChecksum and the copy worker both read it.
        /// </summary>
        private List<string> mUpdateFileList;
        private Product mProduct;
        private UpdateCheck mUpdateCheck;
        /// <summary>
        /// Bytes of files already copied; added after each file so fileCopyCallback can offset the
        /// current file's transferred count by it.
        /// </summary>
        private long m_bytes = 0;
        /// <summary>
        /// Sum of the lengths of the listed files that exist, set in PerformLocatorUpdate and used
        /// as the divisor for copy progress.
        /// </summary>
        private long m_totalSize = 0;
        /// <summary>
        /// Holds the checksum worker and later the copy worker, so Cancel acts on whichever of them
        /// is current.
        /// </summary>
        private BackgroundWorker mProgramWorker = null;
        /// <summary>
        /// Set by Cancel on the UI thread and polled by the checksum loop, VerifyLocator, the copy
        /// callback and the download progress handler.
        /// </summary>
        private bool mCancellation = false;
        /// <summary>
        /// Compared against the lower-cased product model; only this model has its device directory
        /// checked before the download starts.
        /// </summary>
        private const string LOCATORMODEL = "sr-24";
        /// <summary>
        /// Control file names resolved inside the extract folder; update_avail.dat, versions.txt
        /// and update_checksum.dat are written here, and the other two are only added to the list.
        /// </summary>
        private const string UPDATEAVAIL = "update_avail.dat";
        private const string VERSIONS = "versions.txt";
        private const string BTUPDATEAVAIL = "bt_update_avail.dat";
        private const string UPDATECHECKSUM = "update_checksum.dat";
        private const string JUMPTOBOOT = "jump_to_boot.jtb";
        /// <summary>
        /// Fragments searched for in the lower-cased full path of each extracted .hex or .dfu file.
        /// </summary>
        private const string ARMAPPFILE = "arm_app_file";
        private const string DSPAPFILE = "dsp_app_file";
        private const string BOOTFILE = "dsp_pic_boot_file";
        private const string PICFILE = "pic_app_file";
        private const string BTUPDATEFILE = "bt_update_file";
        /// <summary>
        /// Lines written one per component into update_avail.dat to mark which images are included.
        /// </summary>
        private const string DSPUPDATE = "DSP_UPDATE_AVAIL";
        private const string PICUPDATE = "PIC_UPDATE_AVAIL";
        private const string ARMUPDATE = "ARM_UPDATE_AVAIL";

        /// <summary>
        /// Only stored by the constructor; nothing in this class reads it.
        /// </summary>
        public InstructionStep Step { get; set; }
        /// <summary>
        /// Bound through DataContext; SetDetails appends one row per stage, and UpdateDetails and
        /// UpdateFailure change only the newest row.
        /// </summary>
        public ObservableCollection<UpdateItem> UpdateItemList { get; set; } 

        /// <summary>
        /// Leaves the list and paths unset and starts no update; the pipeline runs only through the
        /// other constructor.
        /// </summary>
        public UpdateSR24()
        {
            InitializeComponent();
        }

        public UpdateSR24(Product product, string devicePath, InstructionStep step)
        {
            // The list and DataContext are set before InitializeComponent, so bindings find them
            // as soon as the XAML loads.
            UpdateItemList = new ObservableCollection<UpdateItem>();
            mDevicePath     = devicePath;
            mProduct        = product;
            Step            = step;
            DataContext     = this;
            
            InitializeComponent();
            // The constructor queues the whole pipeline on the dispatcher: download, extract, verify
            // and copy, each step triggered by the end of the previous one.
            Dispatcher.BeginInvoke(new Action(GetUpdateVersion));
        }

        public event UpdateCompleteEventHandler UpdateComplete;
        /// <summary>
        /// Skips the call when no handler is attached.
        /// </summary>
        protected void OnUpdateCompletecomplete(UpdateCompleteType e)
        {
            if (UpdateComplete != null)
            {
                UpdateComplete(this, e);
            }
        }

        public void RaiseUpdateCompleteEvent(UpdateCompleteType complete)
        {
            OnUpdateCompletecomplete(complete);
        }

        /// <summary>
        ///     Triggers a Cancel request for SR-24 update
        /// </summary>
        private void Cancel()
        {
            // Only flags the cancel and asks the current worker to stop; each stage stops when it
            // next polls the flag, and disabling the button prevents a second request.
            SetStatus(LocaleSelector.GetValue("DeviceCancelled"));
            btnCancel.IsEnabled = false;
            mCancellation = true;
            // Before the checksum stage mProgramWorker is still null, so during download and
            // extraction only the flag has any effect.
            if (mProgramWorker != null && mProgramWorker.IsBusy)
            {
                mProgramWorker.CancelAsync();
            }
        }

        /// <summary>
        ///     Step 1 - Checks for an update
        /// </summary>
        private void GetUpdateVersion()
        {
            // Other models skip this check and reach the download even when the directory is
            // missing.
            if (mProduct.ProductType.Model.ToLowerInvariant() == LOCATORMODEL
                && !Directory.Exists(mDevicePath))
            {
                UpdateFailure(LocaleSelector.GetValue("DeviceNotFound"));
                RaiseUpdateCompleteEvent(UpdateCompleteType.Error);
                return;
            }

            mUpdateCheck = new UpdateCheck(mProduct);

            var contact         = AppLauncher.Instance.Registration.Contact;
            // The password is sent only for a logged-in registration; otherwise null goes with the
            // email address.
            var password        = AppLauncher.Instance.Registration.LoggedIn ? AppLauncher.Instance.Registration.Password : null;
            var updateCheckInfo = mUpdateCheck.CheckForUpdate(contact.EmailAddress, password);

            // A null result is reported as missing connection details, while a result without a
            // version is reported as an incorrect version.
            if (updateCheckInfo == null)
            {
                SetProgress(0);
                UpdateFailure(LocaleSelector.GetValue("DeviceNoConnectionDetails"));
                RaiseUpdateCompleteEvent(UpdateCompleteType.Error);
                return;
            }

            if (updateCheckInfo.version == null)
            {
                SetProgress(0);
                UpdateFailure(LocaleSelector.GetValue("DeviceIncorrectVersion"));
                RaiseUpdateCompleteEvent(UpdateCompleteType.Error);
                return;
            }
            // Stored before the download because VerifyLocator parses it and the success row shows
            // it.
            mProduct.LatestSoftwareVersion = updateCheckInfo.version;
            // This handler drives the rest of the pipeline: it posts ExtractPackage when the
            // download reports done.
            mUpdateCheck.OnProgress += mFirmware_OnProgress;

            mPackagePath = Path.Combine(AppLauncher.Instance.FirmwareDataPath, updateCheckInfo.rename_filename);

            SetProgress(0);
            SetStatus(string.Format(LocaleSelector.GetValue("DeviceDownloadingFirmwareVersion"), updateCheckInfo.version));
            SetDetails(LocaleSelector.GetValue("DeviceDownloading"), mProduct.LatestSoftwareVersion);
            // The server's CRC goes to the download; the outcome arrives through
            // mFirmware_OnProgress, not through a return value.
            mUpdateCheck.StartDownload(updateCheckInfo.url, mPackagePath, updateCheckInfo.updateCRC);
        }

        /// <summary>
        ///     Extracts the update package
        /// </summary>
        private void ExtractPackage()
        {
            try
            {
                string directoryPath = Path.GetDirectoryName(mPackagePath);
                string filename = Path.GetFileNameWithoutExtension(mPackagePath);
                // A path without a folder or file name returns here, before any worker is started.
                if (string.IsNullOrEmpty(directoryPath) || string.IsNullOrEmpty(filename))
                {
                    return;
                }

                DirectoryInfo extractPath = new DirectoryInfo(Path.Combine(directoryPath, filename));

                // An existing folder from an earlier run is reused rather than emptied.
                if (!extractPath.Exists)
                {
                    Directory.CreateDirectory(extractPath.FullName);
                }

                mExtractPath = extractPath.FullName;

                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += ExtractWorkerOnDoWork;
                worker.RunWorkerCompleted += ExtractWorkerOnRunWorkerCompleted;

                SetProgress(0);
                SetStatus(LocaleSelector.GetValue("DeviceExtracting"));
                SetDetails(LocaleSelector.GetValue("DeviceExtracting"), String.Empty);

                // The folder path goes in as the worker argument; ExtractWorkerOnDoWork returns
                // without a result if it is not a string.
                worker.RunWorkerAsync(extractPath.FullName);
            }
            catch (Exception ex)
            {
                SetProgress(0);
                ClassLogger logger = new ClassLogger(LoggingLibrary.UPLOAD_SERVICE, "ExtractPackage");
                logger.CreateLogEntry(ex, MethodInfo.GetCurrentMethod().Name, "An exception occurred extracting files in Updater Program", String.Empty);
                UpdateFailure(LocaleSelector.GetValue("DeviceError"));
                RaiseUpdateCompleteEvent(UpdateCompleteType.Error);
            }
        }

        /// <summary>
        ///     Performs changes to an SR-24 directory
        /// </summary>
        void PerformLocatorUpdate()
        {
            try
            {
                // Rechecked here because the device may have been removed during the download,
                // extraction or checksum stages.
                if(!Directory.Exists(mDevicePath))
                {
                    UpdateFailure(LocaleSelector.GetValue("LocatorUpdateDisconnected"));
                    RaiseUpdateCompleteEvent(UpdateCompleteType.Error);
                    return;
                }

                mProgramWorker = new BackgroundWorker();
                mProgramWorker.WorkerSupportsCancellation = true;
                mProgramWorker.DoWork             += LocatorWorkerOnDoWork;
                mProgramWorker.RunWorkerCompleted += locatorWorker_RunWorkerCompleted;

                // Files that do not exist add nothing, so a control file missing from the package
                // simply drops out of the total.
                m_totalSize = 0;
                foreach (string file in mUpdateFileList)
                {
                    var fileInfo = new FileInfo(file);
                    if (fileInfo.Exists)
                    {
                        m_totalSize += fileInfo.Length;
                    }
                }

                SetProgress(0);
                SetStatus(LocaleSelector.GetValue("DeviceCopying"));
                SetDetails(LocaleSelector.GetValue("DeviceCopying"), string.Empty);

                // LocatorWorkerOnDoWork copies the files, and locatorWorker_RunWorkerCompleted
                // reports the result and raises UpdateComplete.
                mProgramWorker.RunWorkerAsync();
            }
            catch (Exception)
            {
                UpdateFailure(LocaleSelector.GetValue("LocatorUpdateFailed"));
                RaiseUpdateCompleteEvent(UpdateCompleteType.Error);
            }
        }

        /// <summary>
        ///     Step 2 - Determines all the files needed for the update
        /// </summary>
        private void VerifyLocator()
        {
            try
            {
                // An empty string means no file matching that image was found.
                string dspFile       = string.Empty;
                string picBootFile   = string.Empty;
                string armFile       = string.Empty;
                string jumpToBootFile = string.Empty;
                string bleUpdateFile = string.Empty;

                // bt_update_avail.dat and jump_to_boot.jtb are not written by this code, so the
                // copy includes them only if the package supplied them.
                string btUpdateFile      = Path.Combine(mExtractPath, BTUPDATEAVAIL);
                string updateFile        = Path.Combine(mExtractPath, UPDATEAVAIL);
                string versionFile       = Path.Combine(mExtractPath, VERSIONS);
                string updateCheckSumFile = Path.Combine(mExtractPath, UPDATECHECKSUM);
                string jumpToBootUpdateFile = Path.Combine(mExtractPath, JUMPTOBOOT);

                mUpdateFileList = new List<string>();
                // Only the top level of the extract folder is scanned, and extensions are compared
                // case-insensitively.
                foreach (string extractedFile in Directory.GetFiles(mExtractPath))
                {
                    string ext = Path.GetExtension(extractedFile);
                    if (string.IsNullOrEmpty(ext))
                    {
                        continue;
                    }
                    if (ext.ToLowerInvariant() != ".hex" && ext.ToLowerInvariant() != ".dfu")
                    {
                        continue;
                    }

                    // First match wins in this chain; a file matching pic_app_file is kept in
                    // jumpToBootFile and queued under the PIC update.
                    if (extractedFile.ToLowerInvariant().Contains(ARMAPPFILE))
                    {
                        armFile = extractedFile;
                    }
                    else if (extractedFile.ToLowerInvariant().Contains(DSPAPFILE))
                    {
                        dspFile = extractedFile;
                    }
                    else if (extractedFile.ToLowerInvariant().Contains(BOOTFILE))
                    {
                        picBootFile = extractedFile;
                    }
                    else if (extractedFile.ToLowerInvariant().Contains(PICFILE))
                    {
                        jumpToBootFile = extractedFile;
                    }
                    else if (extractedFile.ToLowerInvariant().Contains(BTUPDATEFILE))
                    {
                        bleUpdateFile = extractedFile;
                    }
                }

                SetProgress(0);

                // All four images must be present in the package, but the BLE image is optional
                // and is queued only when the package holds it.
                if (!string.IsNullOrEmpty(dspFile) && !string.IsNullOrEmpty(jumpToBootFile) && !string.IsNullOrEmpty(armFile) &&
                    !string.IsNullOrEmpty(picBootFile))
                {
                    int[] latestDSPARMPICVersion = mProduct.LatestSoftwareVersion.Split(new [] { '.' }).Select(n => Convert.ToInt32(n)).ToArray();
                    int[] currentDSPARMPICVersion = mProduct.SoftwareVersion.Split(new[] { '.' }).Select(n => Convert.ToInt32(n)).ToArray();

                    // Both versions need at least the DSP, ARM and PIC parts.
                    if (latestDSPARMPICVersion.Length < 3 || currentDSPARMPICVersion.Length < 3)
                    {
                        UpdateFailure(LocaleSelector.GetValue("DeviceIncorrectVersion"));
                        RaiseUpdateCompleteEvent(UpdateCompleteType.Error);
                        return;
                    }

                    bool bootloaderChanged = false;
                    StringBuilder updatesAvail = new StringBuilder();
                    StringBuilder versionsFileText = new StringBuilder();
                    versionsFileText.AppendLine(string.Format("DSP:{0}", latestDSPARMPICVersion[0]));
                    versionsFileText.AppendLine(string.Format("ARM:{0}", latestDSPARMPICVersion[1]));
                    versionsFileText.AppendLine(string.Format("PIC:{0}", latestDSPARMPICVersion[2]));

                    if(latestDSPARMPICVersion.Length > 3)
                        versionsFileText.AppendLine(string.Format("BLU:{0}", latestDSPARMPICVersion[3]));

                    // Each part is compared separately. With current 12.6.3 and latest 12.7.3,
                    // only ARM is newer, so armFile is queued and, because bootloaderChanged is
                    // set, picBootFile follows it.
                    if (latestDSPARMPICVersion[0] > currentDSPARMPICVersion[0])
                    {
                        updatesAvail.AppendLine(DSPUPDATE);
                        bootloaderChanged = true;
                        mUpdateFileList.Add(dspFile);
                    }
                    if (latestDSPARMPICVersion[1] > currentDSPARMPICVersion[1])
                    {
                        updatesAvail.AppendLine(ARMUPDATE);
                        bootloaderChanged = true;
                        mUpdateFileList.Add(armFile);
                    }
                    if (latestDSPARMPICVersion[2] > currentDSPARMPICVersion[2])
                    {
                        updatesAvail.AppendLine(PICUPDATE);
                        mUpdateFileList.Add(jumpToBootFile);
                    }
                    // A BLU part is queued when the device reports none or a lower one;
                    // bt_update_avail.dat is queued even if no BLE image was extracted.
                    if(latestDSPARMPICVersion.Length > 3 && (currentDSPARMPICVersion.Length <= 3 || latestDSPARMPICVersion[3] > currentDSPARMPICVersion[3]))
                    {
                        if (!string.IsNullOrEmpty(bleUpdateFile))
                            mUpdateFileList.Add(bleUpdateFile);
                        mUpdateFileList.Add(btUpdateFile);
                    }
                    // The boot file follows a DSP or ARM update but not a PIC-only one, and it is
                    // queued after those images.
                    if (bootloaderChanged)
                    {
                        mUpdateFileList.Add(picBootFile);
                    }

                    // When no part is newer, for example current and latest both 12.7.3, the full
                    // set of images is queued as a reinstall; a BLU-only update does not reach
                    // this branch.
                    if (mUpdateFileList.Count <= 0)
                    {
                        mUpdateFileList.Add(dspFile);
                        updatesAvail.AppendLine(DSPUPDATE);
                        mUpdateFileList.Add(armFile);
                        updatesAvail.AppendLine(ARMUPDATE);
                        mUpdateFileList.Add(jumpToBootFile);
                        updatesAvail.AppendLine(PICUPDATE);
                        mUpdateFileList.Add(picBootFile);
                        if (!string.IsNullOrEmpty(bleUpdateFile))
                            mUpdateFileList.Add(bleUpdateFile);
                        mUpdateFileList.Add(btUpdateFile);
                    }

                    // The checksum runs before the control files are appended, so it covers only
                    // the queued .hex images. This call blocks while the UI keeps pumping
                    // messages.
                    string checkSum = GenerateChecksum();

                    // A cancel during the checksum ends here, before any control file is written
                    // or copied.
                    if (mCancellation)
                    {
                        UpdateFailure(LocaleSelector.GetValue("DeviceCancelled"));
                        SetProgress(0);
                        RaiseUpdateCompleteEvent(UpdateCompleteType.Cancelled);
                        return;
                    }

                    // Control files follow the images in the list, so they are copied last, with
                    // jump_to_boot.jtb at the very end.
                    WriteFile(updateFile, updatesAvail.ToString());
                    mUpdateFileList.Add(updateFile);
                    WriteFile(versionFile, versionsFileText.ToString());
                    mUpdateFileList.Add(versionFile);
                    WriteFile(updateCheckSumFile, checkSum);
                    mUpdateFileList.Add(updateCheckSumFile);
                    mUpdateFileList.Add(jumpToBootUpdateFile);

                    SetProgress(0);
                    SetStatus(LocaleSelector.GetValue("DeviceReady"));
                    SetDetails(LocaleSelector.GetValue("DeviceReady"), string.Empty);

                    PerformLocatorUpdate();
                }
                else
                {
                    UpdateFailure(LocaleSelector.GetValue("DeviceExtractFailed"));
                    RaiseUpdateCompleteEvent(UpdateCompleteType.Error);
                }
            }
            catch (Exception ex)
            {
                // Also receives parse failures from the version split and any exception rethrown
                // by GenerateChecksum.
                ClassLogger logger = new ClassLogger(LoggingLibrary.UPLOAD_SERVICE, "UpdateChanges");
                logger.CreateLogEntry(ex, MethodInfo.GetCurrentMethod().Name, "An exception occurred updating an SR24", String.Empty);
                UpdateFailure(LocaleSelector.GetValue("DeviceVerifyFailed"));
                RaiseUpdateCompleteEvent(UpdateCompleteType.Error);
            }

        }
        
        /// <summary>
        ///     Generates the checksum text from all files to copy
        /// </summary>
        /// <returns>hexidecimal string containing checksum for SR-24 update</returns>
        private string GenerateChecksum()
        {
            SetStatus(LocaleSelector.GetValue("DeviceVerifying"));
            SetDetails(LocaleSelector.GetValue("DeviceVerifying"), String.Empty);

            string result = String.Empty;
            
            // PushFrame runs a nested dispatcher loop, so progress posted from the worker keeps
            // reaching the UI while this method waits. The completed handler runs on the
            // dispatcher and ends the loop by clearing Continue.
            DispatcherFrame mFrame = new DispatcherFrame();
            Exception error = null;

            // Assigning the field lets Cancel reach this worker, although GetChecksum polls
            // mCancellation rather than CancellationPending.
            mProgramWorker = new BackgroundWorker();
            mProgramWorker.WorkerSupportsCancellation = true;
            mProgramWorker.DoWork += (a, b) =>
            {
                result = GetChecksum();
            };
            mProgramWorker.RunWorkerCompleted += (a, b) =>
            {
                // The worker's exception is captured and thrown again on the calling thread, so
                // VerifyLocator's catch handles it.
                error = b.Error;
                mFrame.Continue = false;
            };
            mProgramWorker.RunWorkerAsync();

            Dispatcher.PushFrame(mFrame);

            if (error != null)
            {
                throw error;
            }

            return result;
        }

        /// <summary>
        ///     Calculates the Checksum by getting every Byte inside every hex file to be copied to the locator device
        /// </summary>
        private string GetChecksum()
        {
            int checksum = 0;
            // Progress is divided by the whole list, including .dfu entries that are skipped; with
            // four .hex files out of five, progress peaks at 80.
            int listCount = mUpdateFileList.Count;
            int fileCounter = 0;
            foreach (string filename in mUpdateFileList)
            {
                if (mCancellation)
                {
                    break;
                }
                // The extension comparison is case-sensitive, so a file ending in ".HEX"
                // contributes nothing.
                if (Path.GetExtension(filename) != ".hex")
                {
                    continue;
                }

                ++fileCounter;
                double decimalProgress = (double)fileCounter / (double)listCount;
                SetProgress((int)(decimalProgress * 100f));

                // Every byte value is added to a single int sum, and the loop is bounded by the
                // file length. On cancel, the partial sum is returned and VerifyLocator stops on
                // the flag.
                using (FileStream filestream = new FileStream(filename, FileMode.Open))
                {
                    for (int position = 0; position < filestream.Length; ++position)
                    {
                        if (mCancellation)
                            break;

                        int data = filestream.ReadByte();
                        checksum += data;
                    }
                }
            }

            // The sum is rendered big-endian as eight hex digits: a sum of 1000 (0x3E8) gives
            // "000003E8".
            byte[] checksumBytes = BitConverter.GetBytes(checksum);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(checksumBytes);
            }
            string checksumResult = BitConverter.ToString(checksumBytes).Replace("-", "");
            return checksumResult.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        ///     The write and overwrite a file
        /// </summary>
        private void WriteFile(string path, string text)
        {
            // Truncating first, then writing, leaves the file holding exactly the given text.
            ClearOrCreateFile(path);
            using (var sw = new StreamWriter(path))
            {
                sw.Write(text);
            }
        }

        /// <summary>
        ///     Clears a file or will create it if it does not exist
        /// </summary>
        private void ClearOrCreateFile(string path)
        {
            // An existing file is cut to zero length, and a missing one is created and closed at
            // once.
            if (File.Exists(path))
            {
                FileStream s = File.Open(path, FileMode.Open);
                s.SetLength(0);
                s.Close();
            }
            else
            {
                File.Create(path).Dispose();
            }
        }

        /// <summary>
        ///     Sets the Progress Bar Progress
        /// </summary>
        private void SetProgress(int prog)
        {
            // Calls from worker threads re-post themselves with BeginInvoke and return without
            // waiting; the same pattern appears in the other UI helpers below.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => SetProgress(prog)));
                return;
            }
            progress.Value = prog;
        }

        /// <summary>
        ///     Sets the Xaml Textblock to indicate the status of the update procedure
        /// </summary>
        private void SetStatus(string text)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => SetStatus(text)));
                return;
            }
            tbStatus.Text = text;
        }

        /// <summary>
        ///     Sets text on the latest UpdateItem
        /// </summary>
        private void SetDetails(string text, string details)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => SetDetails(text, details)));
                return;
            }

            // Starting a new row marks the previous one Success, so each stage turns green only
            // when the next stage begins.
            if (UpdateItemList.Count > 0)
            {
                var item = UpdateItemList.Last();
                if (item != null)
                {
                    item.Status = UpdateItemStatus.Success;
                }
            }
             
            UpdateItemList.Add(new UpdateItem(text, details,UpdateItemStatus.None));
        }

        /// <summary>
        ///     Updates the Latest UpdateItem
        /// </summary>
        private void UpdateDetails(string details)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => UpdateDetails(details)));
                return;
            }
            // Does nothing when no row exists yet.
            if(UpdateItemList.Count <= 0)
                return;

            var item = UpdateItemList.Last();
            if (item != null)
            {
                item.Details = details;
            }
        }

        /// <summary>
        ///     Updates the Latest UpdateItem in its Failure Status
        /// </summary>
        private void UpdateFailure(string details)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => UpdateFailure(details)));
                return;
            }
            // A failure before the first SetDetails call, such as a missing device at the start,
            // finds the list empty and is not shown.
            if (UpdateItemList.Count <= 0)
                return;

            var item = UpdateItemList.Last();
            if (item == null) return;
            item.Status = UpdateItemStatus.Failure;
            item.Details = details;
        }

        /// <summary>
        ///     Called when the SR-24 updater has completed
        /// </summary>
        void locatorWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancelled is checked first, so Result is read only when DoWork completed without
            // setting Cancel.
            bool didFailWithError = false;
            
            if (e.Cancelled)
            {
                UpdateFailure(LocaleSelector.GetValue("DeviceCancelled"));
                SetProgress(0);
            }
            else if (e.Result is bool && (bool)e.Result)
            {
                SetProgress(0);
                SetStatus(LocaleSelector.GetValue("DeviceSuccess"));
                SetDetails(LocaleSelector.GetValue("DeviceSuccess"), mProduct.LatestSoftwareVersion);
                progress.Visibility = Visibility.Collapsed;
                // PendingVersion is set only on the success path, to the version that was just
                // copied.
                mProduct.PendingVersion = mProduct.LatestSoftwareVersion;
            }
            else
            {
                SetProgress(0);
                progress.Visibility = Visibility.Visible;
                UpdateFailure(LocaleSelector.GetValue("LocatorFailedDetails"));
                didFailWithError = true;
            }


            // Precedence: Error overrides Cancelled, which overrides Complete, and a set flag
            // reports Cancelled even if the copy finished.
            UpdateCompleteType type = UpdateCompleteType.Complete;
            if (mCancellation)
            {
                type = UpdateCompleteType.Cancelled;
            }
            if (didFailWithError)
            {
                type = UpdateCompleteType.Error;
            }
            RaiseUpdateCompleteEvent(type);
        }

        /// <summary>
        ///     Called asynchronously to copy a list of files to a device path 
        /// </summary>
        private void LocatorWorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            bool success = true;
            try
            {
                // Files are copied in list order to <device>\bootloader_files\<name>. Result
                // always holds the latest copy's outcome, and a failed copy stops the loop before
                // the next file.
                foreach (var file in mUpdateFileList)
                {
                    BackgroundWorker worker = sender as BackgroundWorker;
                    if (worker.CancellationPending)
                    {
                        doWorkEventArgs.Cancel = true;
                        break;
                    }
                    else
                    {
                        if (!success)
                        {
                            break;
                        }
                        var fileinfo = new FileInfo(file);
                        string filePath = Path.Combine(Path.Combine(mDevicePath, "bootloader_files"), fileinfo.Name);

                        // The read-only flag is cleared so an existing file on the device can be
                        // overwritten.
                        if (File.Exists(filePath))
                            Utilities.RemoveReadOnly(filePath);

                        success = FileEx.Copy(file, filePath, CopyFileOptions.NoBuffering, new CopyFileEventHandler(fileCopyCallback));
                        doWorkEventArgs.Result = success;
                        var myNewFileInfo = new FileInfo(Path.Combine(Path.Combine(mDevicePath, "bootloader_files"), fileinfo.Name));
                        if (myNewFileInfo.Exists)
                        {
                            // The copied file's size moves into m_bytes so the next file's
                            // progress starts from there.
                            m_bytes += myNewFileInfo.Length;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including a missing destination folder, is reported as a failed
                // copy rather than as a worker error.
                doWorkEventArgs.Result = false;
            }
        }

        /// <summary>
        ///     Called through FileEx.Copy to get progress on file copy
        /// </summary>
        private void fileCopyCallback(object sender, CopyFileEventArgs args)
        {
            // Progress spans all files: with 100 KB already copied out of a 400 KB total and 150
            // KB of the current file done, progress reads (100+150)/400, or 62%.
            double decimalProgress = (((double)m_bytes + (double)args.TotalBytesTransferred) / m_totalSize);
            long bytesTransferred = m_bytes + args.TotalBytesTransferred;

            if (mCancellation)
            {
                // Setting the callback's action to Cancel is how a cancel reaches an in-progress
                // copy.
                args.CopyFileAction = CopyFileAction.Cancel;
            }
            else
            {
                SetProgress((int)(decimalProgress * 100d));
                UpdateDetails(String.Format("{0} of {1}",
                                                Utilities.BytesToString(bytesTransferred),
                                                Utilities.BytesToString(m_totalSize)));

                // The completion status appears once the cumulative count reaches the full total.
                if (decimalProgress * 100 >= 100)
                {
                    SetStatus(LocaleSelector.GetValue("DeviceCopyComplete"));
                }
            }
        }
        
        /// <summary>
        ///     Cancel the update
        /// </summary>
        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        /// <summary>
        ///     Called when the extraction has completed
        /// </summary>
        private void ExtractWorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // The next step runs only when the extraction reports true. Any other result marks
            // the extraction step failed and raises UpdateComplete.
            if (args.Error == null && args.Result is bool && (bool)args.Result == true)
            {
                VerifyLocator();
            }
            else
            {
                SetProgress(0);
                UpdateFailure(LocaleSelector.GetValue("DeviceExtractFailed"));
                RaiseUpdateCompleteEvent(UpdateCompleteType.Error);
            }
        }

        /// <summary>
        ///     Called asynchronously to extract the contents of the update zip package to a specific path
        /// </summary>
        private void ExtractWorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            // Returning without a Result makes the completed handler report the extraction as
            // failed.
            if (!(doWorkEventArgs.Argument is string))
            {
                return;
            }

            DirectoryInfo extractPath = new DirectoryInfo(doWorkEventArgs.Argument.ToString());

            if (!extractPath.Exists)
            {
                return;
            }

            using (ZipCompressedStream zip = new ZipCompressedStream(mPackagePath, FileMode.Open))
            {
                // The returned value becomes Result, which the completed handler checks for true;
                // exceptions from the zip reach it as args.Error.
                doWorkEventArgs.Result = zip.ExtractToExistingFolder(extractPath, true, CopyStreamProgress, null);
            }
        }

        /// <summary>
        ///     Called to update progress during an extration
        /// </summary>
        private void CopyStreamProgress(object sender, CopyStreamEventArgs args)
        {
            // An action that is already Cancel is left unchanged, and progress is updated only
            // otherwise.
            if (args.CopyFileAction == CopyFileAction.Cancel)
            {
                args.CopyFileAction = CopyFileAction.Cancel;
            }
            else
            {
                // This is the percentage of the current entry only; 512 of 2048 bytes gives 25.
                SetProgress((int)((double)args.TotalBytesTransferred / (double)args.TotalFileSize * 100.0));
            }
        }

        /// <summary>
        ///Called during firmware download
        /// </summary>
        private void mFirmware_OnProgress(object sender, long bytesDownloaded, long totalBytes, bool isDone, Exception ex)
        {
            // The multiplication is done in long before dividing: 3,145,728 of 12,582,912 bytes
            // gives 314,572,800 / 12,582,912 = 25.
            SetProgress((int)(bytesDownloaded * 100L / totalBytes));
            UpdateDetails(string.Format("{0} of {1}",
                Utilities.BytesToString(bytesDownloaded),
                Utilities.BytesToString(totalBytes)));

            // An error is handled on the dispatcher: it is always logged, and only errors that are
            // not cancellation errors mark the row failed and raise Error.
            if (ex != null)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ClassLogger logger = new ClassLogger(LoggingLibrary.UPLOAD_SERVICE, "UpdateChanges");
                    logger.CreateLogEntry(ex, MethodInfo.GetCurrentMethod().Name, "An exception occurred downloading files in Updater Program", String.Empty);
                    // A stopped download reports OperationCanceledException; the cancel was already raised.
                    if (ex is OperationCanceledException)
                    {
                        return;
                    }
                    SetProgress(0);
                    UpdateFailure(LocaleSelector.GetValue("DeviceError"));
                    RaiseUpdateCompleteEvent(UpdateCompleteType.Error);
                }));
            }
            else if (isDone)
            {
                // ExtractPackage is posted rather than called directly, so it runs on the UI
                // thread.
                Dispatcher.BeginInvoke(new Action(ExtractPackage));
            }
            else if (mCancellation && !mUpdateCheck.Cancelled)
            {
                UpdateFailure(LocaleSelector.GetValue("DeviceCancelled"));
                SetProgress(0);
                mUpdateCheck.Cancelled = true;
                Dispatcher.BeginInvoke(new Action(() => RaiseUpdateCompleteEvent(UpdateCompleteType.Cancelled)));
            }
        }
    }
}

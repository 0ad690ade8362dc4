/*
 * Runs a device firmware update as a UI control, in a fixed chain: a background worker reads the
 * device mode, an update check finds and downloads a package, a second worker extracts the zip
 * into a folder named after it, two .hex files are picked from that folder and a third worker
 * flashes them. Each stage starts the next from its completion handler, so the order is enforced
 * by callbacks, not by a caller. Progress rows go into UpdateItemList, and every outcome ends in
 * UpdateComplete with Complete, Error or Cancelled. Cancellation is a shared flag that the
 * download, extraction and programming stages poll, plus CancelAsync on the current worker.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using ConnectLink.Instruction;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Registration;
using TaldaVo.ConnectLink.Common.Streams;
using TaldaVo.Common;
using System.ComponentModel;
using TaldaVo.ConnectLink.Common.Locale;
using System.Windows.Threading;
using TaldaVo.ConnectLink.Common.Products;

namespace ConnectLink.DeviceUpdates
{
    /// <summary>
    /// Interaction logic for UpdateST33Qplus.xaml
    /// </summary>
    public partial class UpdateST33Qplus : UserControl
    {
        /// <summary>
        /// Given at construction; null or empty fails GetDeviceInfo at once, and otherwise it is
        /// passed to every QRingProgrammer call.
        /// </summary>
        private string mDevicePath;
        /// <summary>
        /// Filled by VerifyQRing from the extracted .hex files; programming starts only when both
        /// it and mFirmwareFilePath are non-empty.
        /// </summary>
        private string mBootloaderFilePath;
        private string mFirmwareFilePath;
        /// <summary>
        /// Download target built from FirmwareDataPath and the update's rename_filename; later
        /// opened as the zip, and its name without extension names the extraction folder.
        /// </summary>
        private string mPackagePath;
        private string mExtractPath;

        private Product mProduct;

        private UpdateCheck mUpdateCheck;

        private QRingProgrammer mProgrammer;

        /// <summary>
        /// Written on the device-info worker thread, then read in infoWorker_RunWorkerCompleted and
        /// VerifyQRing after that worker completes.
        /// </summary>
        private DeviceMode mMode;
        /// <summary>
        /// Holds first the device-info worker and later the programming worker, so Cancel acts on
        /// whichever was assigned last and is still busy.
        /// </summary>
        private BackgroundWorker mProgramWorker;
        /// <summary>
        /// Ticks at background priority every five seconds; mTimer_Tick polls the device mode and
        /// unhooks itself once MTP is seen.
        /// </summary>
        private DispatcherTimer mTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = new TimeSpan(0, 0, 0, 5, 0) };

        public InstructionStep Step { get; set; }

        /// <summary>
        /// Bound list of stage rows: SetDetails appends a row and marks the previous one Success,
        /// while UpdateDetails and UpdateFailure change only the last row.
        /// </summary>
        public ObservableCollection<UpdateItem> UpdateItemList { get; set; }

        /// <summary>
        /// Set by Cancel; the download progress, extraction progress and extraction completion
        /// handlers read it and wind down on their own.
        /// </summary>
        private bool mCancellation;

        /// <summary>
        /// Together with mSetSoftware, these make each programming phase add its status row once,
        /// however many progress reports that phase sends.
        /// </summary>
        private bool mSetBootloader;
        private bool mSetSoftware;



        /// <summary>
        /// Leaves UpdateItemList and the device fields unset and starts no device check; only the
        /// other constructor begins an update.
        /// </summary>
        public UpdateST33Qplus()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Queues the device check on the dispatcher, so a caller can subscribe to UpdateComplete
        /// before an early failure is raised. DataContext is set before InitializeComponent so the
        /// list binding resolves on load.
        /// </summary>
        public UpdateST33Qplus(Product product, string devicePath, InstructionStep step)
        {
            UpdateItemList = new ObservableCollection<UpdateItem>();
            mDevicePath = devicePath;
            mProduct = product;
            Step = step;

            DataContext = this;

            InitializeComponent();

            Dispatcher.BeginInvoke(new Action(GetDeviceInfo));
        }

        public delegate void UpdateCompleteEventHandler(object sender, UpdateCompleteType e);
        public event UpdateCompleteEventHandler UpdateComplete;
        /// <summary>
        /// Raises synchronously on the calling thread; the Fire* methods call it on the UI thread,
        /// while the failure paths in ExtractPackage and VerifyQRing call it directly from wherever
        /// they run.
        /// </summary>
        public void RaiseUpdateCompleteEvent(UpdateCompleteType complete)
        {
            OnUpdateCompletecomplete(complete);
        }

        protected void OnUpdateCompletecomplete(UpdateCompleteType e)
        {
            if (UpdateComplete != null)
            {
                UpdateComplete(this, e);
            }
        }

        private void GetDeviceInfo()
        {
            // Called from the state worker thread as well, so it re-queues itself on the UI thread
            // before touching UI or creating the worker.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(GetDeviceInfo));
                return;
            }

            // verify path is valid
            if (string.IsNullOrEmpty(mDevicePath))
            {
                FireFailed();
                return;
            }

            // async device check
            mProgramWorker = new BackgroundWorker
            {
                WorkerSupportsCancellation = true
            };
            // DoWork runs on a pool thread, and the completion handler returns to the UI thread
            // because the worker is started from it.
            mProgramWorker.DoWork += infoWorker_DoWork;
            mProgramWorker.RunWorkerCompleted += infoWorker_RunWorkerCompleted;
            mProgramWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Get the latest version, if any
        /// </summary>
        private void GetUpdateVersion()
        {
            // The update check runs synchronously here; the password is sent only when the
            // registration is logged in, otherwise null.
            mUpdateCheck = new UpdateCheck(mProduct);
            var updatedProduct =
                    mUpdateCheck.CheckForUpdate(AppLauncher.Instance.Registration.Contact.EmailAddress,
                                                AppLauncher.Instance.Registration.LoggedIn
                                                    ? AppLauncher.Instance.Registration.Password
                                                    : null);


            // Without an update or a version there is nothing to download, so the run ends as
            // failed.
            if (updatedProduct == null || updatedProduct.version == null)
            {
                FireFailed();
                return;
            }

            // Subscribed before StartDownload so no progress callback is missed;
            // mFirmware_OnProgress drives the next stage.
            mUpdateCheck.OnProgress += mFirmware_OnProgress;

            mPackagePath = Path.Combine(AppLauncher.Instance.FirmwareDataPath, updatedProduct.rename_filename);

            SetProgress(0);
            SetStatus(LocaleSelector.GetValue("DeviceDownloading"));
            SetDetails(LocaleSelector.GetValue("DeviceDownloading"), string.Empty);
            mUpdateCheck.StartDownload(updatedProduct.url, mPackagePath, updatedProduct.updateCRC);
        }

        /// <summary>
        /// verify and upload, if file exists
        /// </summary>
        private void ExtractPackage()
        {
            try
            {
                // Example: a package at FirmwareDataPath\pkg.zip gives dir FirmwareDataPath and
                // nme pkg, so files go into FirmwareDataPath\pkg.
                var dir = Path.GetDirectoryName(mPackagePath);
                var nme = Path.GetFileNameWithoutExtension(mPackagePath);

                if (string.IsNullOrEmpty(dir) || string.IsNullOrEmpty(nme))
                {
                    return;
                }

                var fileDir = new DirectoryInfo(Path.Combine(dir, nme));
                if (!fileDir.Exists)
                {
                    Directory.CreateDirectory(fileDir.FullName);
                }

                mExtractPath = fileDir.FullName;

                var extractionWorker = new BackgroundWorker();
                extractionWorker.DoWork += ExtractWorkerOnDoWork;
                extractionWorker.RunWorkerCompleted += ExtractWorkerOnRunWorkerCompleted;

                SetProgress(0);
                SetStatus(LocaleSelector.GetValue("DeviceExtracting"));
                SetDetails(LocaleSelector.GetValue("DeviceExtracting"), string.Empty);

                // The folder path travels as the worker argument; ExtractWorkerOnDoWork checks
                // that it is a string and that the folder exists.
                extractionWorker.RunWorkerAsync(fileDir.FullName);
            }
            catch (Exception ex)
            {
                // Reports through UpdateFailure and the event directly, not FireFailed, so the
                // last row reads DeviceError and progress visibility is left as is.
                SetProgress(0);
                var logger = new ClassLogger(LoggingLibrary.UPDATER_TOOL, "ExtractPackage");
                logger.CreateLogEntry(ex, System.Reflection.MethodBase.GetCurrentMethod().Name, "An exception occurred extracting files in Updater Program", string.Empty);

                UpdateFailure(LocaleSelector.GetValue("DeviceError"));

                RaiseUpdateCompleteEvent(UpdateCompleteType.Error);
            }
        }

        /// <summary>
        /// Start programming the firmware in the background
        /// </summary>
        private void PerformQringUpdate()
        {
            try
            {
                // A new programmer is made for each run, so its progress handler is attached to
                // this instance only.
                mProgrammer = new QRingProgrammer();
                mProgrammer.ProgrammingProgress += programmer_ProgrammingProgress;

                // async firmware programming
                mProgramWorker = new BackgroundWorker
                {
                    WorkerSupportsCancellation = true
                };
                mProgramWorker.DoWork += programWorker_DoWork;
                mProgramWorker.RunWorkerCompleted += programWorker_RunWorkerCompleted;
                SetProgress(0);
                // Starts with no argument; programWorker_DoWork reads the device path and both
                // file paths from fields set by VerifyQRing.
                mProgramWorker.RunWorkerAsync();
            }
            catch (Exception)
            {
                FireFailed();
            }
        }

        /// <summary>
        /// Locate the bootloader and firmware files and start flashing
        /// </summary>
        private void VerifyQRing()
        {
            try
            {
                // get firmware paths
                mBootloaderFilePath = string.Empty;
                mFirmwareFilePath = string.Empty;
                // Only files directly in the extraction folder are listed; subfolders are not
                // searched.
                var files = Directory.GetFiles(mExtractPath);
                foreach (var file in files)
                {
                    var ext = Path.GetExtension(file);
                    // The extension check ignores case, so ".HEX" matches as well as ".hex".
                    if (string.IsNullOrEmpty(ext) || ext.ToLowerInvariant() != ".hex")
                    {
                        continue;
                    }

                    // The whole lowercased path is tested and the bootloader test comes first, so
                    // a path holding both words counts as bootloader; with several matches, the
                    // last file enumerated wins.
                    if (file.ToLowerInvariant().Contains("bootloader"))
                    {
                        mBootloaderFilePath = file;
                    }
                    else if (file.ToLowerInvariant().Contains("st-33q"))
                    {
                        mFirmwareFilePath = file;
                    }
                }

                // start firmware update
                SetProgress(0);
                if (!string.IsNullOrEmpty(mBootloaderFilePath) && !string.IsNullOrEmpty(mFirmwareFilePath))
                {
                    // Programming and MTP modes add a DeviceConnect row first; any other mode goes
                    // straight to programming.
                    if (mMode == DeviceMode.Programming || mMode == DeviceMode.MTP)
                    {
                        SetProgress(0);
                        SetDetails(LocaleSelector.GetValue("DeviceConnect"), string.Empty);
                    }

                    PerformQringUpdate();

                }
                else
                {
                    UpdateFailure(LocaleSelector.GetValue("DeviceExtractFailed"));

                    RaiseUpdateCompleteEvent(UpdateCompleteType.Error);
                }
            }
            catch (Exception)
            {
                FireFailed();
            }
        }

        #region Status UI update methods

        /// <summary>
        /// Each status helper re-queues itself on the UI thread when called from a worker, so it
        /// returns before the UI changes; calls from one thread are queued in the order they were
        /// made.
        /// </summary>
        private void SetProgress(int prog)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    SetProgress(prog);
                }));

                return;
            }

            progress.Value = prog;
        }

        private void SetStatus(string text)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => { SetStatus(text); }));

                return;
            }

            tbStatus.Text = text;
        }

        private void SetDetails(string text, string details)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => { SetDetails(text, details); }));

                return;
            }

            // Appending a row closes the previous stage as Success, so a stage counts as done once
            // the next one starts.
            if (UpdateItemList.Count > 0)
            {
                var lastUpdateItem = UpdateItemList.Last();
                if (lastUpdateItem != null)
                {
                    lastUpdateItem.Status = UpdateItemStatus.Success;
                }
            }

            UpdateItemList.Add(new UpdateItem(text, details, UpdateItemStatus.None));
        }

        private void UpdateDetails(string details)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => { UpdateDetails(details); }));

                return;
            }

            // With no rows yet there is nothing to update, so progress text is dropped.
            if (UpdateItemList.Count <= 0)
            {
                return;
            }

            var lastUpdateItem = UpdateItemList.Last();
            if (lastUpdateItem != null)
            {
                lastUpdateItem.Details = details;
            }
        }

        private void UpdateFailure(string details)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => { UpdateFailure(details); }));

                return;
            }

            if (UpdateItemList.Count <= 0)
            {
                return;
            }

            var lastUpdateItem = UpdateItemList.Last();
            if (lastUpdateItem == null)
            {
                return;
            }

            // Only the last row is marked, so a failure is shown against the stage that was
            // running.
            lastUpdateItem.Status = UpdateItemStatus.Failure;
            lastUpdateItem.Details = details;
        }

        #endregion

        #region Events

        private void infoWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Any mode other than Unknown continues to the update check.
            if (mMode == DeviceMode.Unknown)
            {
                FireFailed();
                return;
            }

            GetUpdateVersion();
        }

        private void infoWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The serial number result is discarded; the call is made before the mode is read.
            QRingProgrammer.GetSerialNumber(mDevicePath);
            mMode = QRingProgrammer.GetDeviceMode(mDevicePath);
        }

        private void programWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancelled is true only when programWorker_DoWork set e.Cancel after seeing a pending
            // cancel.
            if (e.Cancelled)
            {
                FireCancelled();
                return;
            }

            // Success needs a boxed true result; a false result, a null result or any other type
            // falls through to failure.
            if (e.Result is bool && (bool)e.Result)
            {
                mProduct.PendingVersion = mProduct.LatestSoftwareVersion;

                FireSuccess();
                return;
            }

            FireFailed();
        }

        private void FireSuccess()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(FireSuccess));
                return;
            }

            SetProgress(0);
            SetStatus(LocaleSelector.GetValue("DeviceSuccess"));
            SetDetails(LocaleSelector.GetValue("DeviceSuccess"), string.Empty);
            // The bar is hidden only on success; the failure and cancel paths make it visible.
            progress.Visibility = Visibility.Collapsed;
            RaiseUpdateCompleteEvent(UpdateCompleteType.Complete);
        }

        private void FireFailed()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(FireFailed));
                return;
            }

            SetProgress(0);
            UpdateFailure(LocaleSelector.GetValue("DeviceFailed"));
            progress.Visibility = Visibility.Visible;
            RaiseUpdateCompleteEvent(UpdateCompleteType.Error);
        }

        private void FireCancelled()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(FireCancelled));
                return;
            }

            SetProgress(0);
            UpdateFailure(LocaleSelector.GetValue("DeviceCancelled"));
            progress.Visibility = Visibility.Visible;
            RaiseUpdateCompleteEvent(UpdateCompleteType.Cancelled);
        }

        private void programWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            if (worker == null)
            {
                return;
            }

            // Programming runs on its own thread while the worker thread waits, so the worker can
            // still see CancellationPending while StartArmProgramming blocks.
            var programThread = new System.Threading.Thread(() =>
            {
                try
                {
                    e.Result = mProgrammer.StartArmProgramming(mDevicePath, mBootloaderFilePath, mFirmwareFilePath);
                }
                catch (Exception)
                {
                    e.Result = false;
                }
            });

            programThread.Start();

            // wait...
            while (programThread.IsAlive)
            {
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    e.Result = false;
                    // On cancel, the result and cancel flag are set before the thread is stopped,
                    // and the loop exits at once.
                    programThread.Abort();
                    break;
                }

                // Busy-waits with a minimal spin between checks instead of sleeping, re-testing
                // IsAlive and the cancel flag on each pass.
                System.Threading.Thread.SpinWait(1);
            }
        }

        private void programmer_ProgrammingProgress(object sender, QRingProgrammerProgressArgs e)
        {
            switch (e.Status)
            {
                // An error clears both flags and returns before any percentage is computed, so a
                // later phase report adds its row again.
                case ProgrammingStep.ErrorWhileProgramming:
                    mSetBootloader = false;
                    mSetSoftware = false;
                    return;
                case ProgrammingStep.ProgrammingBootloader:
                    if (!mSetBootloader)
                    {
                        mSetBootloader = true;
                        SetStatus(LocaleSelector.GetValue("QRingWritingBootloader"));
                        SetDetails(LocaleSelector.GetValue("QRingWritingBootloader"), string.Empty);
                    }
                    break;
                case ProgrammingStep.ProgrammingSoftware:
                    if (!mSetSoftware)
                    {
                        mSetSoftware = true;
                        SetStatus(LocaleSelector.GetValue("QRingWritingSoftware"));
                        SetDetails(LocaleSelector.GetValue("QRingWritingSoftware"), string.Empty);
                    }
                    break;
            }

            // Example: 512 of 2048 bytes gives 0.25 × 100 = 25, so the bar shows 25 and the row
            // "25%"; the int cast truncates, so 2047 of 2048 shows 99.
            SetProgress((int)(((double)e.BytesComplete / (double)e.TotalBytes) * 100.0));
            UpdateDetails(string.Format("{0}%", (int)(((double)e.BytesComplete / (double)e.TotalBytes) * 100.0)));
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        #endregion

        /// <summary>
        /// Marks the last row with the cancelling text at once; the stages still running then
        /// report the final cancel themselves.
        /// </summary>
        private void Cancel()
        {
            // update status text
            UpdateFailure(LocaleSelector.GetValue("DeviceCancelling"));

            // stop loops
            mCancellation = true;

            // cancel programmer
            if (mProgramWorker != null && mProgramWorker.IsBusy)
            {
                // Only a busy worker is told to cancel; extraction and download stop through
                // mCancellation instead.
                mProgramWorker.CancelAsync();
            }
        }

        #region Extraction

        /// <summary>
        /// Extraction has completed. Verify and upload on success.
        /// </summary>
        private void ExtractWorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // A pending cancel is reported as cancelled. A false or missing result, including
            // one from an exception in the worker, reports failure through FireFailed.
            if (mCancellation)
            {
                FireCancelled();
            }
            else if (args.Result is bool && (bool)args.Result)
            {
                VerifyQRing();
            }
            else
            {
                FireFailed();
            }
        }

        /// <summary>
        /// Background worker performing extraction of files
        /// </summary>
        private void ExtractWorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            try
            {
                // A missing or non-string argument, or a missing folder, returns with no result,
                // and the completion handler treats that as failure.
                if (!(doWorkEventArgs.Argument is string))
                {
                    return;
                }

                var fileDir = new DirectoryInfo(doWorkEventArgs.Argument.ToString());
                if (!fileDir.Exists)
                {
                    return;
                }

                using (var zipStream = new ZipCompressedStream(mPackagePath, FileMode.Open))
                {
                    // The extractor's own return value becomes the result; CopyStreamProgress
                    // reports each copy step and can stop it.
                    doWorkEventArgs.Result = zipStream.ExtractToExistingFolder(fileDir, true, CopyStreamProgress, null);
                }
            }
            catch (Exception)
            {
                doWorkEventArgs.Result = false;
            }
        }

        private void CopyStreamProgress(object sender, CopyStreamEventArgs args)
        {
            // Setting Cancel asks the extractor to stop copying, and the completion handler
            // reports the cancel because mCancellation is set.
            if (mCancellation)
            {
                args.CopyFileAction = CopyFileAction.Cancel;

                return;
            }

            // Example: 300 of 1200 bytes copied gives 25, shown on the bar and as "25%".
            SetProgress((int)(((double)args.TotalBytesTransferred / (double)args.TotalFileSize) * 100.0));
            UpdateDetails(string.Format("{0}%", (int)(((double)args.TotalBytesTransferred / (double)args.TotalFileSize) * 100.0)));
        }

        #endregion

        private void mTimer_Tick(object sender, EventArgs e)
        {
            // Each tick starts a fresh worker, so the device query stays off the UI thread.
            var stateWorker = new BackgroundWorker();
            stateWorker.DoWork += stateWorker_DoWork;
            stateWorker.RunWorkerAsync();
        }

        private void stateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            QRingProgrammer.GetSerialNumber(mDevicePath);
            // Once MTP is seen, the timer is unhooked and stopped before GetDeviceInfo restarts
            // the chain; that method moves itself onto the UI thread.
            if (QRingProgrammer.GetDeviceMode(mDevicePath) == DeviceMode.MTP)
            {
                mTimer.Tick -= mTimer_Tick;
                mTimer.Stop();

                GetDeviceInfo();
            }
        }

        private void mFirmware_OnProgress(object sender, long bytesDownloaded, long totalBytes, bool isDone, Exception ex)
        {
            // Runs on the download's callback thread, so the bar is updated through the
            // dispatcher; integer math gives 300 of 1200 bytes as 30000 / 1200 = 25.
            Dispatcher.BeginInvoke(
                new Action(
                    () =>
                    {
                        progress.Value = (int)((bytesDownloaded * 100) / totalBytes);
                    }));

            // A download exception is logged and reported, then the update is reported as
            // failed.
            if (ex != null)
            {
                Dispatcher.BeginInvoke(
                    new Action(
                        () =>
                        {
                            var logger = new ClassLogger(LoggingLibrary.UPDATER_TOOL, "UpdateChanges");
                            logger.CreateLogEntry(ex, System.Reflection.MethodBase.GetCurrentMethod().Name, "An exception occurred downloading files in Updater Program", string.Empty);
                            ExceptionReporter.ReportException(ex, "");
                        }));
                FireFailed();
            }
            else if (isDone && !mCancellation)
            {
                // Extraction is queued on the UI thread because it updates status rows and starts
                // a worker from there.
                Dispatcher.BeginInvoke(new Action(ExtractPackage));
            }
            else
            {
                // Cancellation during download is only observed when the next progress callback
                // arrives. The download is stopped here and the cancel reported once.
                if (mCancellation && !mUpdateCheck.Cancelled)
                {
                    mUpdateCheck.OnProgress -= mFirmware_OnProgress;
                    mUpdateCheck.Cancelled = true;
                    FireCancelled();
                }
            }
        }


    }
}

/*
 * Runs a device firmware update inside a WPF control, in two stages: download, then unzip onto the
 * device path. The constructor queues GetUpdateVersion on the dispatcher, which asks UpdateCheck
 * for the latest version and starts the download. Download progress callbacks report an error,
 * hand off to ExtractPackage when done, or report a pending cancel. ExtractPackage checks free
 * space and runs a BackgroundWorker to unzip, and its completion handler raises UpdateComplete.
 * mCancellation is shared by the UI thread and both stages, and the UI helpers marshal themselves
 * to the dispatcher and treat the last UpdateItemList entry as the current stage.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using ConnectLink.Instruction;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Products;
using TaldaVo.ConnectLink.Common.Registration;
using TaldaVo.ConnectLink.Common.Streams;
using UserControl = System.Windows.Controls.UserControl;

namespace ConnectLink.DeviceUpdates
{
    /// <summary>
    /// Interaction logic for UpdateCCU.xaml
    /// </summary>
    public partial class UpdateCCU : UserControl
    {
        #region Members

        private Product mProduct;
        private string mDevicePath;
        /// <summary>
        /// Set in GetUpdateVersion before the download starts. ExtractPackage and the worker each
        /// open the package from this path.
        /// </summary>
        private string mPackagePath;

        private UpdateCheck mUpdateCheck;

        private BackgroundWorker mExtractWorker;

        /// <summary>
        /// Set only by Cancel. It is read by the download callback, the copy callback and the
        /// completion handler, so a cancel stops whichever stage is running.
        /// </summary>
        private bool mCancellation;

        #endregion

        #region Properties

        public InstructionStep Step { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// One entry per stage. SetDetails appends entries, while UpdateDetails and UpdateFailure
        /// only change the last one.
        /// </summary>
        public ObservableCollection<UpdateItem> UpdateItemList { get; set; }

        public void RaiseUpdateCompleteEvent(UpdateCompleteType complete)
        {
            OnUpdateCompleteCompleted(complete);
        }



        public delegate void UpdateCompleteEventHandler(object sender, UpdateCompleteType e);

        public event UpdateSR24.UpdateCompleteEventHandler UpdateComplete;

        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        protected void OnUpdateCompleteCompleted(UpdateCompleteType e)
        {

            if (UpdateComplete != null)
                UpdateComplete(this, e);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Only loads the XAML; UpdateItemList, the product and the paths stay unset here.
        /// </summary>
        public UpdateCCU()
        {
            InitializeComponent();
        }

        public UpdateCCU(Product product, string devicePath, InstructionStep step)
        {
            UpdateItemList = new ObservableCollection<UpdateItem>();
            mDevicePath = devicePath;
            mProduct = product;
            Step = step;
            // Set before InitializeComponent so XAML bindings to UpdateItemList and Step resolve
            // as the markup loads.
            DataContext = this;

            InitializeComponent();

            // Queued rather than called directly, so the caller gets the instance back and can
            // subscribe to UpdateComplete before the check runs on the UI thread.
            Dispatcher.BeginInvoke(new Action(GetUpdateVersion));
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Each early exit records a failure item and raises Error. The password is sent only when
        /// the registration is logged in, otherwise null.
        /// </summary>
        private void GetUpdateVersion()
        {
            if (!Directory.Exists(mDevicePath))
            {
                UpdateFailure(LocaleSelector.GetValue("DeviceNotFound"));
                RaiseUpdateCompleteEvent(UpdateCompleteType.Error);

                return;
            }

            mUpdateCheck = new UpdateCheck(mProduct);
            UpdateCheckVersionInfo checkInfo = mUpdateCheck.CheckForUpdate(AppLauncher.Instance.Registration.Contact.EmailAddress,
                AppLauncher.Instance.Registration.LoggedIn
                    ? AppLauncher.Instance.Registration.Password
                    : null);

            if (checkInfo == null)
            {
                SetProgress(0);                
                UpdateFailure(LocaleSelector.GetValue("DeviceNoConnectionDetails"));
                RaiseUpdateCompleteEvent(UpdateCompleteType.Error);

                return;
            }

            // A response that came back but carries no version is reported as an incorrect
            // version.
            if (checkInfo.version == null)
            {
                SetProgress(0);
                UpdateFailure(LocaleSelector.GetValue("DeviceIncorrectVersion"));
                RaiseUpdateCompleteEvent(UpdateCompleteType.Error);

                return;
            }

            mProduct.LatestSoftwareVersion = checkInfo.version;
            // Subscribed before StartDownload so that no progress callback is missed.
            mUpdateCheck.OnProgress += mFirmware_OnProgress;

            // The local file name comes from the check result's rename_filename, not from the URL.
            mPackagePath = Path.Combine(AppLauncher.Instance.FirmwareDataPath, checkInfo.rename_filename);

            SetProgress(0);
            SetStatus(string.Format(LocaleSelector.GetValue("DeviceDownloadingFirmwareVersion"), checkInfo.version));
            SetDetails(LocaleSelector.GetValue("DeviceDownloading"), mProduct.LatestSoftwareVersion);
            mUpdateCheck.StartDownload(checkInfo.url, mPackagePath, checkInfo.updateCRC);
        }

        /// <summary>
        /// The branches are checked in order: an exception wins over completion, and completion
        /// wins over a pending cancel. Error and completion work is posted to the dispatcher.
        /// </summary>
        private void mFirmware_OnProgress(object sender, long bytesDownloaded, long totalBytes, bool isDone, Exception ex)
        {
            // Multiplying before the integer division keeps the percentage exact to the unit: 512
            // of 2048 bytes gives 51200 / 2048 = 25.
            SetProgress((int)(bytesDownloaded * 100 / totalBytes));
            UpdateDetails(string.Format("{0} of {1}", Utilities.BytesToString(bytesDownloaded), Utilities.BytesToString(totalBytes)));

            if (ex != null)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ClassLogger log = new ClassLogger(LoggingLibrary.ConnectLink, "UpdateChanges");
                    log.CreateLogEntry(ex, MethodBase.GetCurrentMethod().Name, "An exception occurred downloading files in Updater Program", string.Empty);
                    // A stopped download reports OperationCanceledException; the cancel was already raised.
                    if (ex is OperationCanceledException)
                        return;
                    SetProgress(0);
                    UpdateFailure(LocaleSelector.GetValue("DeviceError"));
                    RaiseUpdateCompleteEvent(UpdateCompleteType.Error);
                }));
            }
            else if (isDone)
            {
                UpdateDetails(mProduct.LatestSoftwareVersion);
                // Posted so that extraction starts on the UI thread, where ExtractPackage creates
                // its worker.
                Dispatcher.BeginInvoke(new Action(ExtractPackage));
            }
            else if (mCancellation && !mUpdateCheck.Cancelled)
            {
                // Setting Cancelled here makes the branch's condition false afterwards, so only
                // the first progress event after Cancel reports the cancellation.
                UpdateFailure(LocaleSelector.GetValue("DeviceCancelled"));
                SetProgress(0);
                mUpdateCheck.Cancelled = true;
                RaiseUpdateCompleteEvent(UpdateCompleteType.Cancelled);
            }
        }

        /// <summary>
        /// Creates the device folder if it is missing, then refuses to extract when the unzipped
        /// size exceeds the drive's free space, for example 50 MB needed against 40 MB free.
        /// Otherwise it starts the worker with the destination path as its argument.
        /// </summary>
        private void ExtractPackage()
        {
            try
            {
                DirectoryInfo destination = new DirectoryInfo(mDevicePath);
                if (!destination.Exists)
                    Directory.CreateDirectory(destination.FullName);

                // Opened here only to read the extracted size; the worker opens its own stream.
                ZipCompressedStream package = new ZipCompressedStream(mPackagePath, FileMode.Open);
                DriveInfo drive = new DriveInfo(mDevicePath);
                if (package.GetExtractedSize() > drive.AvailableFreeSpace)
                {
                    UpdateFailure(LocaleSelector.GetValue("DeviceInsufficientSpace"));
                    RaiseUpdateCompleteEvent(UpdateCompleteType.Error);

                    return;
                }

                // Cancellation support is needed for the CancelAsync calls made by Cancel and by
                // the worker's catch block.
                mExtractWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
                mExtractWorker.DoWork += ExtractWorkerOnDoWork;
                mExtractWorker.RunWorkerCompleted += ExtractWorkerOnRunWorkerCompleted;

                SetProgress(0);
                SetStatus(LocaleSelector.GetValue("DeviceExtracting"));
                SetDetails(LocaleSelector.GetValue("DeviceExtracting"), string.Empty);

                //create a threaded task to extract our firmware
                mExtractWorker.RunWorkerAsync(destination.FullName);
            }
            catch (Exception ex)
            {
                SetProgress(0);                
                ClassLogger log = new ClassLogger(LoggingLibrary.ConnectLink, "ExtractPackage");
                log.CreateLogEntry(ex, MethodBase.GetCurrentMethod().Name, "An exception occurred extracting files in Updater Program", string.Empty);
                UpdateFailure(LocaleSelector.GetValue("DeviceError"));
                RaiseUpdateCompleteEvent(UpdateCompleteType.Error);
            }
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        /// <summary>
        /// Runs on the worker thread during extraction. Once the action is Cancel, it stays Cancel
        /// for the rest of the copy; otherwise the bytes and percentage are shown.
        /// </summary>
        private void CopyStreamProgress(object sender, CopyStreamEventArgs args)
        {
            if (args.CopyFileAction == CopyFileAction.Cancel || mCancellation)
            {
                args.CopyFileAction = CopyFileAction.Cancel;
            }
            else
            {
                UpdateDetails(string.Format("{0} of {1}", Utilities.BytesToString(args.TotalBytesTransferred), Utilities.BytesToString(args.TotalFileSize)));
                // Dividing as doubles avoids truncating to zero: 3000 of 4000 bytes gives 0.75 *
                // 100 = 75.
                SetProgress((int)((double)args.TotalBytesTransferred / (double)args.TotalFileSize * 100));
            }
        }

        /// <summary>
        /// Success requires Result to be a boolean true. A Result left unset by an exception or a
        /// non-string argument lands in the fail branch.
        /// </summary>
        private void ExtractWorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bool isError = false;

            if (e.Cancelled || mCancellation)
            {
                UpdateFailure(LocaleSelector.GetValue("DeviceCancelled"));
                SetProgress(0);
            }
            else if (e.Result is bool && (bool)e.Result) //success
            {
                SetProgress(0);
                SetStatus(LocaleSelector.GetValue("DeviceSuccess"));
                SetDetails(LocaleSelector.GetValue("DeviceSuccess"), mProduct.LatestSoftwareVersion);
                progress.Visibility = Visibility.Collapsed;
                // PendingVersion is recorded only after a successful extraction.
                mProduct.PendingVersion = mProduct.LatestSoftwareVersion;
            }
            else //fail
            {
                SetProgress(0);
                UpdateFailure(LocaleSelector.GetValue("DeviceError"));
                progress.Visibility = Visibility.Visible;
                isError = true;
            }
            // Error outranks Cancelled, and Cancelled outranks Complete.
            UpdateCompleteType uct = UpdateCompleteType.Complete;
            if (mCancellation)
            {
                uct = UpdateCompleteType.Cancelled;
            }
            if (isError)
            {
                uct = UpdateCompleteType.Error;
            }

            RaiseUpdateCompleteEvent(uct);
        }

        /// <summary>
        /// Runs on the worker thread. A non-string argument returns early and leaves Result unset.
        /// </summary>
        private void ExtractWorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            if (!(doWorkEventArgs.Argument is string))
                return;

            try
            {
                DirectoryInfo destination = new DirectoryInfo(doWorkEventArgs.Argument.ToString());

                using (ZipCompressedStream zs = new ZipCompressedStream(mPackagePath, FileMode.Open))
                    doWorkEventArgs.Result = zs.ExtractToExistingFolder(destination, true, CopyStreamProgress, null);

                // Clears the byte-count text through the marshalled UpdateDetails.
                UpdateDetails(string.Empty);
            }
            catch (Exception)
            {
                // CancelAsync only raises a pending flag, and because Result stays unset,
                // completion reports Error.
                mExtractWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Disabling the button makes this run only once from the UI. The flag is then seen by
        /// whichever stage is active, and the worker is signalled only while it is busy.
        /// </summary>
        private void Cancel()
        {
            SetStatus(LocaleSelector.GetValue("DeviceCancelled"));
            btnCancel.IsEnabled = false;
            mCancellation = true;
            if (mExtractWorker != null && mExtractWorker.IsBusy)
                mExtractWorker.CancelAsync();
         }


        #endregion

        #region UI Functions

        /// <summary>
        /// Like the helpers below, it re-posts itself with the same argument when called off the UI
        /// thread, then returns.
        /// </summary>
        private void SetProgress(int prog)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => SetProgress(prog)));
                return;
            }

            progress.Value = prog;
        }

        private void SetStatus(string text)
        {
            //thread-safe               
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => SetStatus(text)));
                return;
            }

            tbStatus.Text = text;
        }

        /// <summary>
        /// Starting a new stage marks the previous last entry as Success before appending the new
        /// entry with status None.
        /// </summary>
        private void SetDetails(string text, string details)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => SetDetails(text, details)));
                return;
            }


            if (UpdateItemList.Count > 0)
            {
                UpdateItem last = UpdateItemList.Last();

                if (last != null)
                    last.Status = UpdateItemStatus.Success;
            }

            UpdateItemList.Add(new UpdateItem(text, details, UpdateItemStatus.None));
        }

        private void UpdateDetails(string details)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => UpdateDetails(details)));
                return;
            }

            // Nothing to update before the first stage has been added.
            if (UpdateItemList.Count <= 0)
                return;

            UpdateItem last = UpdateItemList.Last();

            if (last != null)
                last.Details = details;
        }

        /// <summary>
        /// With an empty list the message becomes the title of a new failed entry. Otherwise the
        /// current entry is marked Failure and its details are replaced by the message.
        /// </summary>
        private void UpdateFailure(string details)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => UpdateFailure(details)));
                return;
            }

            if (UpdateItemList.Count <= 0)
            {
                UpdateItemList.Add(new UpdateItem(details, string.Empty, UpdateItemStatus.Failure));
                return;
            }

            UpdateItem last = UpdateItemList.Last();

            if (last == null)
                return;

            last.Status = UpdateItemStatus.Failure;
            last.Details = details;
        }

        #endregion
    }
}

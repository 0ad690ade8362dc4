/*
 * Guides the user through updating a product. Without a product, the window first shows a product
 * picker limited to types that have software. With one, it asks the update service for
 * instructions, downloads the step images that are missing or whose remote size differs into a
 * per-model cache one file at a time, and then hands the instructions to the guide control. The
 * Instruction object drives the steps back through the public Show, Set and Remove methods, each
 * of which moves onto the dispatcher first. While an update is marked as running, closing asks for
 * confirmation.
 */
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Jobs;

namespace ConnectLink.Instruction
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Net;
    using System.Windows.Controls;
    using System.Windows.Input;

    using TaldaVo.Common;
    using TaldaVo.ConnectLink.Common.Locale;
    using TaldaVo.ConnectLink.Common.Registration;
    using TaldaVo.ConnectLink.Gui.Windows;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;

    using TaldaVo.ConnectLink.Common.Products;
    using TaldaVo.ConnectLink.Gui.Controls;

    /// <summary>
    /// Interaction logic for UpdateInstruction.xaml
    /// </summary>
    public partial class UpdateInstructionWindow : Window
    {
        /// <summary>
        /// This is the sum of the remote sizes of the images queued for download, and it is the
        /// progress bar's denominator.
        /// </summary>
        private long mTotalBytes = 0;
        /// <summary>
        /// Holds the bytes of the files already finished, added from mLastBytes when each download
        /// completes.
        /// </summary>
        private double mBytesTransferrred = 0;
        /// <summary>
        /// Holds the bytes received so far for the file that is currently downloading.
        /// </summary>
        private double mLastBytes = 0;

        /// <summary>
        /// Counts the queued images and is shown as the total in the status text.
        /// </summary>
        private int mTotalFiles = 0;
        private int mFilesComplete = 0;
        /// <summary>
        /// A new WebClient is created for each file, and this field holds the latest one so
        /// OnClosing can detach its handlers.
        /// </summary>
        private WebClient mClient;
        private ObservableCollection<ProductType> mTypes;
        public UpdateInstructionWindow(Product prod, IEnumerable<ProductType> types)
        {
            this.InitializeComponent();
            this.IsUpdating = false;
            this.mTypes = new ObservableCollection<ProductType>(types);

            // With no product, only the picker is shown, holding the types that have software; the
            // update check then runs in productSelectControl_ProductSelected.
            if (prod == null)
            {
                this.guideControl.Visibility = Visibility.Hidden;
                this.productSelectControl.Visibility = Visibility.Visible;
                this.productSelectControl.ProductSelected += this.productSelectControl_ProductSelected;
                ObservableCollection<ProductType> realSoftware = new ObservableCollection<ProductType>();
                foreach (ProductType prd in mTypes)
                {
                    if (prd.HasSoftware)
                    {
                        realSoftware.Add(prd);
                    }
                }
                this.productSelectControl.SetProducts(realSoftware);
                productSelectControl.SetDefaults();
                return;
            }

            this.Product = prod;
            this.guideControl.Visibility = Visibility.Hidden;
            this.productSelectControl.Visibility = Visibility.Hidden;
            // The password is sent only when the registration is logged in; otherwise null is
            // passed.
            UpdateCheckVersionInfo verifyInfo = new UpdateCheck(this.Product).CheckForUpdate(AppLauncher.Instance.Registration.Contact.EmailAddress, AppLauncher.Instance.Registration.LoggedIn ? AppLauncher.Instance.Registration.Password : null);
            // A null result is treated as no connection, so an alert is shown and the window
            // closes from within its constructor.
            if (verifyInfo == null)
            {
                Alert.ShowMessage(this, LocaleSelector.GetValue("DeviceNoConnection"), LocaleSelector.GetValue("DeviceNoConnectionDetails"));
                this.Close();
                return;
            }
            this.CurrentInstruction = new Instruction(prod, verifyInfo.instructions, verifyInfo.url, this);
            this.GetInstructionImages();
        }

        public Product Product
        {
            get; set;
        }

        public Instruction CurrentInstruction
        {
            get; set;
        }

        public bool IsUpdating { get; set; }

        /// <summary>
        /// Queue of URLs to download as a string.
        /// </summary>
        private Queue<string> mQueue = new Queue<string>();

        /// <summary>
        /// Gets Instruction Images for instruction.
        /// </summary>
        private void GetInstructionImages()
        {
            // Images are cached per product model under the instruction cache path.
            var cache = Path.Combine(Utilities.InstructionCachPath, this.Product.ProductType.Model);

            if (!Directory.Exists(cache))
            {
                Directory.CreateDirectory(cache);
            }

            foreach (var step in this.CurrentInstruction.Steps)
            {
                string fileName = Path.GetFileName(step.ImageLocation);
                // Steps whose image location has no file name are skipped and keep their original
                // location.
                if (string.IsNullOrEmpty(fileName))
                {
                    continue;
                }

                string pth = Path.Combine(cache, fileName);
                // The remote size is used both to check a cached copy and to add to mTotalBytes,
                // so it is fetched for every step, cached or not.
                long remoteSize = Utilities.GetRemoteFileSize(step.ImageLocation);
                if (File.Exists(pth))
                {
                    FileInfo fi = new FileInfo(pth);
                    // A cached file whose length differs from the remote size is deleted so that
                    // it is downloaded again.
                    if (remoteSize != fi.Length)
                    {
                        FileEx.TryDelete(fi.FullName, true);
                    }
                }

                // Example: with three steps, two of them having valid cached images, one file is
                // queued, mTotalFiles becomes 1 and mTotalBytes becomes that file's remote size.
                if (!File.Exists(pth))
                {
                    this.mTotalBytes += remoteSize;
                    this.mQueue.Enqueue(step.ImageLocation);
                    ++this.mTotalFiles;
                }

                // Each step is pointed at its local cache path even before its download has
                // finished, so the guide reads the image from disk.
                step.ImageLocation = pth;
            }

            this.downloadGrid.Visibility = Visibility.Visible;
            // If nothing was queued, DownloadItem at once hides the download panel and starts the
            // instruction.
            this.DownloadItem();
        }

        /// <summary>
        /// Downloads an individual item from the queue
        /// </summary>
        private void DownloadItem()
        {
            // Downloads run one after another, because each completion calls DownloadItem again
            // until the queue is empty.
            if (this.mQueue.Any())
            {
                // mFilesComplete counts the file being started, so by the time its completion
                // handler runs it equals the number of files finished, for example 1 of 3 after
                // the first.
                ++this.mFilesComplete;
                var url = this.mQueue.Dequeue();

                this.mClient = new WebClient();
                this.mClient.DownloadProgressChanged += this.client_DownloadProgressChanged;
                this.mClient.DownloadFileCompleted += this.client_DownloadFileCompleted;

                string fileName = Path.GetFileName(url);
                if (!string.IsNullOrEmpty(fileName))
                {
                    // The target path is built the same way as in GetInstructionImages, so the
                    // file lands where the step now points.
                    this.mClient.DownloadFileAsync(new Uri(url), Path.Combine(Path.Combine(Utilities.InstructionCachPath, this.Product.ProductType.Model), fileName));
                }
            }
            else
            {
                this.downloadGrid.Visibility = Visibility.Hidden;
                this.StartInstruction();
            }
        }

        /// <summary>
        /// Event handler when download finishes.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="AsyncCompletedEventArgs" /> instance containing the event data.</param>
        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // An error empties the queue, so the following DownloadItem ends the download phase
            // and starts the instruction with whatever images are in the cache.
            if (e.Error != null)
            {
                this.mQueue.Clear();
            }

            // A cancelled download also empties the queue and closes the window.
            if (e.Cancelled)
            {
                this.mQueue.Clear();
                this.Close();
            }

            // The finished file's byte count is added to the running total before the next file
            // starts reporting progress.
            this.mBytesTransferrred += this.mLastBytes;
            this.StatusTextblock.Text = string.Format(LocaleSelector.GetValue("Instruction_DownloadText"), this.mFilesComplete, this.mTotalFiles);
            this.DownloadItem();
        }

        /// <summary>
        /// Client progress changed event handler.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DownloadProgressChangedEventArgs" /> instance containing the event data.</param>
        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // BytesReceived counts only the current file. It is turned into a double through its
            // invariant string form and kept in mLastBytes.
            double bytesIn = double.Parse(e.BytesReceived.ToString(System.Globalization.CultureInfo.InvariantCulture));
            this.mLastBytes = bytesIn;
            // Progress spans all files. Example: files of 100 and 300 bytes give mTotalBytes 400;
            // at 150 bytes into the second, (100 + 150) / 400 * 100 = 62.5, which is truncated to
            // 62.
            double percentage = (this.mBytesTransferrred + bytesIn) / this.mTotalBytes * 100d;
            this.progress.Value = int.Parse(Math.Truncate(percentage).ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Starts the instruction.
        /// </summary>
        private void StartInstruction()
        {
            // When called off the UI thread, the call is queued on the dispatcher and this
            // invocation returns; the same pattern guards each public step method below.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(this.StartInstruction));
                return;
            }

            // From here on, IsUpdating makes OnClosing ask for confirmation.
            this.IsUpdating = true;
            this.guideControl.Visibility = Visibility.Visible;
            this.guideControl.SetInstructions(this.CurrentInstruction);
        }

        /// <summary>
        /// Sets the instruction to the UI.
        /// </summary>
        /// <param name="instruction">The instruction.</param>
        public void SetInstruction(object instruction)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => this.SetInstruction(instruction)));
                return;
            }

            // Anything other than a UserControl is ignored, and the current view stays as it is.
            if (!(instruction is UserControl))
            {
                return;
            }

            this.instuctionContent.Content = instruction;
            this.productSelectControl.Visibility = Visibility.Hidden;
            this.guideControl.Visibility = Visibility.Hidden;
            this.instuctionContent.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Removes the instruction.
        /// </summary>
        public void RemoveInstruction()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(this.RemoveInstruction));
                return;
            }

            // Goes back from a step's own content to the guide control and clears IsUpdating, so
            // closing no longer asks for confirmation.
            if (this.instuctionContent != null)
            {
                this.instuctionContent.Visibility = Visibility.Hidden;
                this.instuctionContent.Content = null;
            }
            this.productSelectControl.Visibility = Visibility.Hidden;
            this.guideControl.Visibility = Visibility.Visible;
            this.IsUpdating = false;
        }

        /// <summary>
        /// Shows the canceled instruction step.
        /// </summary>
        public void ShowCancelledInstruction()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(this.ShowCancelledInstruction));
                return;
            }

            // The Instruction decides which step to show and calls back into this window.
            this.CurrentInstruction.MoveCancelStep(this);
        }

        /// <summary>
        /// Shows the error instruction step.
        /// </summary>
        public void ShowErrorInstruction()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(this.ShowErrorInstruction));
                return;
            }
            this.CurrentInstruction.MoveErrorStep(this);
        }

        /// <summary>
        /// Shows the previous step.
        /// </summary>
        public void ShowPreviousStep()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(this.ShowPreviousStep));
                return;
            }

            // The current step content is removed first, which also clears IsUpdating, before
            // moving back a step.
            this.RemoveInstruction();
            this.CurrentInstruction.MovePreviousStep(this);
        }

        /// <summary>
        /// Resets the next steps,
        /// </summary>
        public void ResetNextSteps()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(this.ResetNextSteps));
                return;
            }

            this.CurrentInstruction.ResetNextSteps();
        }

        /// <summary>
        /// Command handler to determine if executed can happen
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CanExecuteRoutedEventArgs" /> instance containing the event data.</param>
        private void DoneCommand_OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The Done command is always enabled.
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Command handler when executing command.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs" /> instance containing the event data.</param>
        private void DoneCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Handles the ProductSelected event of the productSelectControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Product"/> instance containing the event data.</param>
        private void productSelectControl_ProductSelected(object sender, Product e)
        {
            this.Product = e;
            this.guideControl.Visibility = Visibility.Hidden;
            this.productSelectControl.Visibility = Visibility.Hidden;
            // A model whose lowercased name equals Utilities.HqProductModel goes through the
            // application's own update check instead of instructions, and this window then closes.
            if (this.Product.ProductType.Model.ToLower() == Utilities.HqProductModel)
            {
                AppLauncher.Instance.CheckForUpdate(this.Product, true);
                this.Close();
                return;
            }

            try
            {
                UpdateCheckVersionInfo verifyInfo = new UpdateCheck(this.Product).CheckForUpdate(AppLauncher.Instance.Registration.Contact.EmailAddress, AppLauncher.Instance.Registration.LoggedIn ? AppLauncher.Instance.Registration.Password : null);
                if (verifyInfo == null)
                {
                    Alert.ShowMessage(this, LocaleSelector.GetValue("DeviceNoConnection"), LocaleSelector.GetValue("DeviceNoConnectionDetails"));
                    this.Close();
                    return;
                }
                this.CurrentInstruction = new Instruction(this.Product, verifyInfo.instructions, verifyInfo.url, this);
                this.GetInstructionImages();

            }
            catch (Exception ex)
            {
                ClassLogger logger = new ClassLogger(LoggingLibrary.Drarario, "UpdateInstructionWindow.productSelectControl_ProductSelected");
                logger.CreateLogEntry(ex, System.Reflection.MethodBase.GetCurrentMethod().Name, "An exception occurred checking for updates", string.Empty);
                // An exception during the check or the image setup is logged, and the guide starts
                // with an empty Instruction instead.
                this.CurrentInstruction = new Instruction();
                this.downloadGrid.Visibility = Visibility.Hidden;
                this.StartInstruction();
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Window.Closing" /> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.ComponentModel.CancelEventArgs" /> that contains the event data.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (this.IsUpdating)
            {
                // Result 0 is the first button, Yes, which lets the close go ahead; any other
                // result cancels closing.
                int result = Alert.ShowMessage(this, LocaleSelector.GetValue("Update_InProgressTitle"), LocaleSelector.GetValue("Update_InProgress"), new[] { "Yes", "No" });
                if (result != 0)
                {
                    e.Cancel = true;
                    return;
                }

                this.IsUpdating = false;
            }

            // Once closing goes ahead, the picker, the current WebClient, the queue and the type
            // list are released, with their event handlers detached first.
            if (this.productSelectControl != null)
            {
                this.productSelectControl.ProductSelected -= this.productSelectControl_ProductSelected;
                this.productSelectControl = null;
            }

            if (this.mClient != null)
            {
                this.mClient.DownloadProgressChanged -= this.client_DownloadProgressChanged;
                this.mClient.DownloadFileCompleted -= this.client_DownloadFileCompleted;
                this.mClient = null;
            }

            if (this.mQueue != null)
            {
                this.mQueue.Clear();
                this.mQueue = null;
            }

            if (this.mTypes != null)
            {
                this.mTypes.Clear();
                this.mTypes = null;
            }
            
            base.OnClosing(e);
        }
    }
}

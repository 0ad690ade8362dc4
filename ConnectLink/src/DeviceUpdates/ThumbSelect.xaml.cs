/*
 * Lets the user pick a removable drive with enough free space and reports the choice to whoever
 * handles SelectionComplete. The constructor subscribes to the hardware manager's drive
 * collection, and each change rebuilds the Drives list on the UI thread. Each rebuild tries to
 * keep the current selection, then the drive matching the given device path, then the first entry.
 * Next checks the chosen drive's format and free space before raising Complete with the drive
 * name, and Back raises Cancelled. The Unloaded handler removes the subscription that the
 * constructor added.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using ConnectLink.Hardware;
using ConnectLink.Instruction;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Products;
using TaldaVo.ConnectLink.Gui.Windows;
using System.Security.Principal;

namespace ConnectLink.DeviceUpdates
{
    /// <summary>
    ///     Interaction logic for ThumbSelect.xaml
    /// </summary>
    public partial class ThumbSelect : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Drive name, such as "E:\", that is preselected when it appears and the user has not
        /// already chosen another drive.
        /// </summary>
        private string mDevicePath;
        /// <summary>
        /// Byte count the chosen drive must exceed in free space; it is also copied into every
        /// SpaceDriveInfo.
        /// </summary>
        private long mNeeded;
        private InstructionStep mStep;
        private ObservableCollection<SpaceDriveInfo> mDrives;
        private Product mProduct;

        public ObservableCollection<SpaceDriveInfo> Drives
        {
            get
            {
                return mDrives;
            }
            set
            {
                mDrives = value;
                OnPropertyChanged("Drives");
            }
        }

        /// <summary>
        /// Payload of SelectionComplete: Complete with the drive name as a string, or Cancelled
        /// with a null Result.
        /// </summary>
        public class ThumbSelectionResult
        {
            public UpdateCompleteType Type { get; set; }

            public object Result { get; set; }
        }

        /// <summary>
        /// Pairs a drive with the required byte count so a list item can show both.
        /// </summary>
        public class SpaceDriveInfo
        {
            public DriveInfo Info { get; set; }
            public long SpaceNeeded { get; set; }
        }

        public void RaiseSelectionCompleteEvent(ThumbSelectionResult complete)
        {
            OnSelectionComplete(complete);
        }

        public event SelectionCompleteEventHandler SelectionComplete;

        /// <summary>
        ///     Delegate for Selection Complete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void SelectionCompleteEventHandler(object sender, ThumbSelectionResult e);

        /// <summary>
        ///     SelectionComplete Event Handler
        /// </summary>
        /// <param name="e"></param>
        protected void OnSelectionComplete(ThumbSelectionResult e)
        {
            if (SelectionComplete != null)
            {
                SelectionComplete(this, e);
            }
        }

        public ThumbSelect()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="product"></param>
        /// <param name="devicePath"></param>
        /// <param name="step"></param>
        /// <param name="needed"></param>
        public ThumbSelect(Product product, string devicePath, InstructionStep step, long needed)
        {
            // Subscribed here and removed in ThumbSelect_OnUnloaded; a control that is never
            // unloaded stays referenced by the hardware manager's collection.
            HardwareManager.Instance.NormalDrives.CollectionChanged +=
                NormalDrivesOnCollectionChanged;

            mDevicePath = devicePath;
            mDrives = new ObservableCollection<SpaceDriveInfo>();

            mProduct = product;
            mStep = step;
            mNeeded = needed;

            DataContext = this;

            // Must run before ReloadRemovableDriveList, which reads DriveList, a control that
            // InitializeComponent creates.
            InitializeComponent();

            ReloadRemovableDriveList();
        }

        private void NormalDrivesOnCollectionChanged(object sender,
            NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // The collection may change on another thread, so the rebuild is queued to this
            // control's dispatcher, where Drives and DriveList can be touched.
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    ReloadRemovableDriveList();
                }));
        }

        /// <summary>
        /// Rebuilds Drives from the hardware manager's drives, keeping only removable ones, then
        /// restores or chooses a selection.
        /// </summary>
        private void ReloadRemovableDriveList()
        {
            // Save current selection when refreshing list
            string previousName = DriveList.SelectedItem is SpaceDriveInfo
                ? ((SpaceDriveInfo)DriveList.SelectedItem).Info.Name
                : null;
            DriveInfo selectedDrive = null;

            // Clearing can drop the list's selection, which is why the name was captured first.
            Drives.Clear();
            foreach (DriveInfo driveInfo in HardwareManager.Instance.NormalDrives)
            {
                // NOTE: Normally disconnected drives take a few seconds,
                // but abnormally disconnected take longer than UDI to disconnect,
                // thus they will still appear as physical drives steady
                // state.
                try
                {
                    // Reading drive properties of a drive that is going away can throw
                    // IOException; the catch logs it and moves on to the next drive.
                    if (driveInfo.DriveType != DriveType.Removable)
                    {
                        continue;
                    }

                    if (driveInfo.VolumeLabel.Length <= -1)
                    {
                        continue;
                    }
                    Drives.Add(new SpaceDriveInfo()
                    {
                        Info = driveInfo,
                        SpaceNeeded = mNeeded
                    });
                    // A drive the user had selected wins over mDevicePath in either order. Example
                    // with previous "E:\" and path "F:\": if E comes first it is taken and F fails
                    // the check below; if F comes first it is taken, then E replaces it.
                    if (previousName != null && driveInfo.Name == previousName)
                    {
                        selectedDrive = driveInfo;
                        continue;
                    }
                    // NOTE: Required drives will always be unique, only if they exist
                    if (string.IsNullOrEmpty(mDevicePath))
                    {
                        continue;
                    }
                    if (driveInfo.Name == mDevicePath &&
                        (selectedDrive == null || selectedDrive.Name != previousName))
                    {
                        selectedDrive = driveInfo;
                    }
                }
                catch (IOException ioException)
                {
                    var nm = MethodBase.GetCurrentMethod().Name;
                    new ClassLogger(LoggingLibrary.DeviceUpdate, "ThumbUpdate").CreateLogEntry(ioException, nm,
                        "An exception occurred accessing a removable drive", string.Empty);
                }
            }
            // With no removable drives nothing is selected, so SelectionChanged leaves Next
            // disabled.
            if (Drives.Count <= 0)
            {
                return;
            }
            if (selectedDrive != null)
            {
                // Finds the list item whose drive name matches, because the drive objects were
                // just recreated and an old reference would not match.
                foreach (SpaceDriveInfo drive in from object item in DriveList.Items
                                                 let drive = (SpaceDriveInfo)item
                                                 where drive.Info.Name == selectedDrive.Name
                                                 select drive)
                {
                    DriveList.SelectedItem = drive;
                    break;
                }
            }
            else
            {
                // No earlier choice and no device path match, so the first drive becomes the
                // default.
                DriveList.SelectedIndex = 0;
            }
        }

        private void BtnNext_OnClick(object sender, RoutedEventArgs e)
        {
            // Reject unsupported file systems and drives without enough free space
            if (!(DriveList.SelectedItem is SpaceDriveInfo))
            {
                return;
            }

            try
            {
                // Formats are compared in lower case. "exFAT" becomes "exfat", which contains
                // "xfat", so both NTFS and exFAT drives are refused.
                if (((SpaceDriveInfo)DriveList.SelectedItem).Info.DriveFormat.ToLowerInvariant().Contains("ntfs") ||
                    ((SpaceDriveInfo)DriveList.SelectedItem).Info.DriveFormat.ToLowerInvariant().Contains("xfat"))
                {
                    Alert.ShowMessage(Window.GetWindow(this),
                        LocaleSelector.GetValue("NotSupported"),
                        String.Format(LocaleSelector.GetValue("DriveType_NotSupported"),
                            ((SpaceDriveInfo)DriveList.SelectedItem).Info.DriveFormat));
                    return;
                }

                // Equal is refused as well: with 100 bytes needed, a drive with exactly 100 bytes
                // free fails.
                if (((SpaceDriveInfo)DriveList.SelectedItem).Info.AvailableFreeSpace <=
                    mNeeded)
                {
                    Alert.ShowMessage(Window.GetWindow(this),
                        LocaleSelector.GetValue("NotEnoughSpace"),
                        String.Format(LocaleSelector.GetValue("DriveSpace_Exceeded"),
                            Utilities.BytesToString(mNeeded)));
                    return;
                }
            }
            catch (IOException ioException)
            {
                var nm = MethodBase.GetCurrentMethod().Name;
                new ClassLogger(LoggingLibrary.DeviceUpdate, "ThumbUpdate").CreateLogEntry(ioException, nm,
                    "An exception occurred accessing a removable drive", string.Empty);
                // A drive that fails while being checked is not reported as chosen, and the user
                // stays on this screen.
                return;
            }

            var drive = (SpaceDriveInfo)DriveList.SelectedItem;

            // Only the drive name, such as "E:\", is passed on, not the DriveInfo.
            RaiseSelectionCompleteEvent(new ThumbSelectionResult() { Type = UpdateCompleteType.Complete, Result = drive.Info.Name });
        }

        private void BtnBack_OnClick(object sender, RoutedEventArgs e)
        {
            RaiseSelectionCompleteEvent(new ThumbSelectionResult() { Type = UpdateCompleteType.Cancelled, Result = null });
        }

        private void DriveList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, for example after Drives is cleared.
            btnNext.IsEnabled = DriveList.SelectedIndex >= 0;
        }

        private void ThumbSelect_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Undoes the constructor's subscription so the hardware manager stops calling into
            // this control once it leaves the visual tree.
            HardwareManager.Instance.NormalDrives.CollectionChanged -=
                NormalDrivesOnCollectionChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised by the Drives setter so bindings follow a replaced collection; changes inside the
        /// collection notify on their own.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

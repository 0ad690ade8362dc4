/*
 * Keeps the job selector's tab list in step with attached locator devices, Squid devices,
 * registered products, workspaces, disc drives and removable drives, and repairs damaged videos
 * before jobs are imported. Devices are matched to existing equipment tabs by serial, and a device
 * with no matching tab goes through registration and gets a new tab. ResetList rebuilds the whole
 * list, and the collection-changed handlers make smaller updates as workspaces come and go.
 * RepairDamagedVideos runs recovery on a background worker behind a modal progress popup, then
 * UpdateRepairFile edits the "recstat" and "repairstat" status files. ItemList, _loadedListView,
 * _hookedDvdDrives and _repairJobsProgress are shared across these methods.
 */
namespace ConnectLink.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using ConnectLink.Hardware;
    using TaldaVo.Common;
    using TaldaVo.ConnectLink.Common;
    using TaldaVo.ConnectLink.Common.ActionHistory;
    using TaldaVo.ConnectLink.Common.Database;
    using TaldaVo.ConnectLink.Common.JobLocation;
    using TaldaVo.ConnectLink.Common.Jobs;
    using TaldaVo.ConnectLink.Common.JobTabs;
    using TaldaVo.ConnectLink.Common.Locale;
    using TaldaVo.ConnectLink.Common.Products;
    using TaldaVo.ConnectLink.Common.Registration;
    using TaldaVo.ConnectLink.Common.Video;
    using TaldaVo.ConnectLink.Gui.Windows;
    using RepairFile = TaldaVo.ConnectLink.Common.Video.Mp4Recovery.RepairFile;

    public partial class JobSelector : UserControl, IDatabaseSerializable
    {
        /// <summary>
        /// Updates the job tab item.
        /// </summary>
        /// <param name="locatorInfo">The locator info.</param>
        private void UpdateJobTabItem(string[] locatorInfo)
        {
            // Exceptions, including a failed index into a locator array with fewer than six
            // entries, are caught and logged below, so a bad report leaves the list as far as it
            // got.
            try
            {
                string firmwareVersion = string.Format("{0}.{1}.{2}.{3}", locatorInfo[1], locatorInfo[2], locatorInfo[3], locatorInfo[5]);
                bool addItem = false;
                // Every path that changes ItemList inside this loop breaks out right after, so
                // enumeration ends before the change is seen.
                foreach (JobTabView jobTab in ItemList)
                {
                    // A product tab with no serial can only be tied to the device by its stored
                    // device path.
                    if (jobTab.ContentData is Product && string.IsNullOrEmpty(((Product)jobTab.ContentData).Serial))
                    {
                        if (jobTab.DevicePath == locatorInfo[4])
                        {
                            // When the device at that path still reports no serial (empty or
                            // "-1"), its tab and product are dropped. addItem is then set, so no
                            // replacement tab is added.
                            if (string.IsNullOrEmpty(locatorInfo[0]) || locatorInfo[0] == "-1")
                            {
                                ItemList.Remove(jobTab);
                                AppLauncher.Instance.Registration.RemoveProduct(((Product)jobTab.ContentData));
                                addItem = true;
                                break;
                            }
                        }
                    }

                    // Only the tab's serial is lowercased; index 0 is compared as it stands.
                    if (jobTab.ContentData is Product && ((Product)jobTab.ContentData).Serial.ToLower() == locatorInfo[0])
                    {
                        jobTab.Connection = TabConnection.Connected; // Keeps the connected color indicator.
                        if (!string.IsNullOrEmpty(firmwareVersion))
                        {
                            ((Product)jobTab.ContentData).SoftwareVersion = firmwareVersion;
                        }

                        // Credentials go to the update check only when logged in; otherwise the
                        // password argument is null.
                        UpdateCheckVersionInfo updateInfo = new UpdateCheck((Product)jobTab.ContentData)
                            .CheckForUpdate(
                                AppLauncher.Instance.Registration.Contact.EmailAddress,
                                AppLauncher.Instance.Registration.LoggedIn
                                    ? AppLauncher.Instance.Registration.Password
                                    : null);

                        // The latest version is recorded only when the check returned one. A
                        // pending version equal to the installed one means that update is done, so
                        // it is cleared.
                        if (updateInfo.version != null)
                        {
                            ((Product)jobTab.ContentData).LatestSoftwareVersion = updateInfo.version;
                            if (((Product)jobTab.ContentData).SoftwareVersion == ((Product)jobTab.ContentData).PendingVersion)
                            {
                                ((Product)jobTab.ContentData).PendingVersion = string.Empty;
                            }
                        }

                        // The path is refreshed so a later report from this path can find the tab.
                        jobTab.DevicePath = locatorInfo[4];
                        addItem = true;
                        break;
                    }
                }

                // No tab matched, so the device is added through registration and given a new tab.
                if (!addItem)
                {
                    // Find a matching product in the saved list.
                    // This will save the user from having to register a second time if they attach an equipment they registered before.
                    Product device = AppLauncher.Instance.Registration.AddEquipmentToProducts("sr-24", locatorInfo[0].ToLowerInvariant(), string.Empty, firmwareVersion.ToString(CultureInfo.InvariantCulture));

                    // Online registration needs both a login and a non-empty serial.
                    if (AppLauncher.Instance.Registration.LoggedIn && !string.IsNullOrEmpty(device.Serial))
                    {
                        AppLauncher.Instance.RegisterProduct(device);
                    }

                    // Search the list again just in case it was added above and registered online
                    if (!string.IsNullOrEmpty(device.Serial))
                    {
                        // Registration may have stored a different instance, so the stored product
                        // with the same serial (case-insensitive) is used when one exists.
                        foreach (Product product in AppLauncher.Instance.Registration.ProductList)
                        {
                            if (product.Serial.ToLower() != locatorInfo[0].ToLower())
                            {
                                continue;
                            }

                            device = product;
                            break;
                        }
                    }

                    // The reported firmware always overwrites what registration stored.
                    device.SoftwareVersion = firmwareVersion.ToString(CultureInfo.InvariantCulture);
                    UpdateCheckVersionInfo updateCheckResults =
                        new UpdateCheck(device).CheckForUpdate(
                            AppLauncher.Instance.Registration.Contact.EmailAddress,
                            AppLauncher.Instance.Registration.LoggedIn
                                ? AppLauncher.Instance.Registration.Password
                                : null);

                    // Unlike the matched-tab branch, this tests the result rather than its
                    // version, so a null version can overwrite LatestSoftwareVersion.
                    if (updateCheckResults != null)
                    {
                        device.LatestSoftwareVersion = updateCheckResults.version;
                        if (device.SoftwareVersion == device.PendingVersion)
                        {
                            device.PendingVersion = string.Empty;
                        }
                    }

                    // Add the connected device to the list
                    ItemList.Add(new JobTabView(device.UniqueName, null, TabType.Equipment, device) { Connection = TabConnection.Connected, DevicePath = locatorInfo[4] });
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the caller gets no signal that the device was not
                // added.
                _logger.CreateLogEntry(ErrorSeverity.Code, "UpdateJobTabItem", ex.Message, "Error adding device");
            }
        }

        /// <summary>
        /// Updates the job tab item.
        /// </summary>
        /// <param name="squid">The squid.</param>
        private void UpdateJobTabItem(TaldaVo.Squid.Squid squid)
        {
            // Same matching flow as the locator overload, but the connection state comes from the
            // hardware manager and no device path is stored.
            try
            {
                double tempFirmwareVersion;
                int firmwareVersion = 0;
                // The reported version is parsed as a double and truncated, so "3.7" becomes 3.
                // Text that does not parse leaves 0.
                if (double.TryParse(squid.GetFirmwareVersion(), out tempFirmwareVersion))
                {
                    firmwareVersion = (int)tempFirmwareVersion;
                }

                // The latest version comes from a local firmware package check, not an online
                // update check.
                int tmpVersion = TaldaVo.ConnectLink.Common.Utilities.CheckFirmwareVersion(TaldaVo.ConnectLink.Common.FirmwareSettings.DevicePackageId.Snake);
                TabConnection connected = TabConnection.Disconnected;

                // The device counts as connected only while this instance is in the hardware
                // manager's list, so a stale object produces a disconnected tab.
                if (ConnectLink.Hardware.HardwareManager.Instance.Squids.Contains(squid))
                {
                    connected = TabConnection.Connected;
                }

                bool addItem = false;
                foreach (JobTabView jobTab in ItemList)
                {
                    // Both serials are lowercased here.
                    if (jobTab.ContentData is Product && ((Product)jobTab.ContentData).Serial.ToLower() == squid.DeviceSerialNumber.ToLower())
                    {
                        jobTab.Connection = connected;
                        // Zero means the version could not be read, so the stored version is kept.
                        if (firmwareVersion != 0)
                        {
                            ((Product)jobTab.ContentData).SoftwareVersion = firmwareVersion.ToString(CultureInfo.InvariantCulture);
                        }

                        ((Product)jobTab.ContentData).LatestSoftwareVersion = tmpVersion.ToString(CultureInfo.InvariantCulture);
                        addItem = true;
                        break;
                    }
                }

                if (!addItem)
                {
                    // Unlike the locator path, this registers online whenever logged in, without
                    // checking the serial.
                    Product device = AppLauncher.Instance.Registration.AddEquipmentToProducts("lt1000", squid.DeviceSerialNumber.ToLowerInvariant(), string.Empty, firmwareVersion.ToString(CultureInfo.InvariantCulture));
                    if (AppLauncher.Instance.Registration.LoggedIn)
                    {
                        AppLauncher.Instance.RegisterProduct(device);
                    }

                    // Swaps in the stored product with the same serial so the tab wraps the
                    // registered instance.
                    foreach (Product product in AppLauncher.Instance.Registration.ProductList)
                    {
                        if (product.Serial.ToLower() != squid.DeviceSerialNumber.ToLower())
                        {
                            continue;
                        }

                        device = product;
                        break;
                    }

                    // Here a zero version is written as "0".
                    device.SoftwareVersion = firmwareVersion.ToString(CultureInfo.InvariantCulture);
                    device.LatestSoftwareVersion = tmpVersion.ToString(CultureInfo.InvariantCulture);

                    // A new tab is added even when the device is disconnected, and it shows that
                    // state.
                    ItemList.Add(new JobTabView(device.UniqueName, null, TabType.Equipment, device) { Connection = connected });
                }
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ErrorSeverity.Code, "UpdateJobTabItem", ex.Message, "Error adding device");
            }
        }

        /// <summary>
        /// Resets the list.
        /// </summary>
        public void ResetList()
        {
            // Rebuilds the list from scratch, so every tab created earlier, including children, is
            // discarded.
            ItemList.Clear();
            // Registering first lets the tabs built below reflect the updated product state.
            foreach (Product product in AppLauncher.Instance.Registration.ProductList)
            {
                if (AppLauncher.Instance.Registration.LoggedIn && !product.Registered)
                {
                    AppLauncher.Instance.RegisterProduct(product);
                }
            }

            foreach (Product product in AppLauncher.Instance.Registration.ProductList)
            {
                // Products with model "dvdimport" get no tab of their own.
                if (product.ProductType.Model.ToLower() == "dvdimport")
                {
                    continue;
                }

                // Serials already present (found by FindJobTab) are skipped, so each serial gets
                // at most one tab from this loop.
                if (FindJobTab(product.Serial, ItemList) != null)
                {
                    continue;
                }

                TabType itemType = TabType.Equipment;
                // The product whose serial is this machine's serial becomes the HQ tab.
                if (product.Serial == TaldaVo.ConnectLink.Common.Utilities.SystemData.SerialNumber.Serial)
                {
                    itemType = TabType.HQ;
                }

                ItemList.Add(new JobTabView(product.Serial, null, itemType, product));
            }

            // An HQ tab is always needed because the recycling, drive and external workspace
            // entries hang under it. One is made with an "unknown" product type when registration
            // has none.
            JobTabView localTab = FindJobTab(TaldaVo.ConnectLink.Common.Utilities.SystemData.SerialNumber.Serial, ItemList);
            if (localTab == null)
            {
                localTab = new JobTabView(TaldaVo.ConnectLink.Common.Utilities.SystemData.SerialNumber.Serial, null, TabType.HQ, new Product(TaldaVo.ConnectLink.Common.Utilities.SystemData.SerialNumber.Serial, TaldaVo.ConnectLink.Common.Utilities.HqProductModel, new ProductType("unknown", "UNKNOWN")));
                ItemList.Add(localTab);
            }

            //// Add recycling item
            localTab.Children.Add(new JobTabView("RecyclingDirectory", localTab, TabType.RecyclingDirectory, _recycledItems));

            // Try to update the tab of each workspace.
            // If no tab can be updated remove the workspace.
            for (int i = AppLauncher.Instance.WorkSpaceHelper.Workspaces.Count - 1; i > -1; i--)
            {
                // Iterating from the end keeps RemoveAt from skipping the next workspace.
                if (UpdateJobTabItem(AppLauncher.Instance.WorkSpaceHelper.Workspaces[i]) == null)
                {
                    AppLauncher.Instance.WorkSpaceHelper.Workspaces.RemoveAt(i);
                }
            }

            // Remove the attached event handlers from existing CdDvdDrives
            UnhookDvdDrives();

            // Unhooking first keeps repeated resets from attaching the disc handlers twice to the
            // same drive.
            foreach (CdDvdDrive drive in HardwareManager.Instance.CdDvdDrives)
            {
                if (drive.DiscIsLoaded)
                {
                    UpdateJobTabItem(drive);
                }

                // Keep track of all CdDvdDrives to remove event handlers if job tab view is reset            
                drive.DiscInserted += drive_discInserted;
                drive.DiscRemoved += drive_discRemoved;
                // The list is created on first use and records each drive so its handlers can be
                // removed at the next reset.
                _hookedDvdDrives = _hookedDvdDrives ?? new List<CdDvdDrive>();
                _hookedDvdDrives.Add(drive);
            }

            // External workspaces become removable-drive children of the HQ tab unless a tab with
            // that drive ID already exists.
            foreach (WorkSpace workSpace in AppLauncher.Instance.ExternalWorkspaceManager.ExternalWorkSpaces)
            {
                if (FindJobTab(workSpace.DriveId, ItemList) != null)
                {
                    continue;
                }

                localTab.Children.Add(new JobTabView(workSpace.DriveId, localTab, TabType.RemovableDrive, workSpace));
            }

            RefreshRecycledItems();

            RefreshJobCounts();

            // Selects the current workspace's location, falling back to the default workspace when
            // none is selected.
            SetSelectedTab(
                AppLauncher.Instance.WorkSpaceHelper.SelectedWorkSpace != null
                    ? AppLauncher.Instance.WorkSpaceHelper.SelectedWorkSpace.Location
                    : AppLauncher.Instance.DefaultWorkspace.Location,
                ItemList);
        }

        /// <summary>
        /// Handles the SelectionChanged event of the cbGroup control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void cbGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a ComboBox sender is handled; anything else is ignored.
            ComboBox combo = sender as ComboBox;
            if (combo == null)
            {
                return;
            }

            // Marking the event handled keeps the selection change from bubbling to the parent
            // controls.
            e.Handled = true;
            if (combo.SelectedItem == null)
            {
                // An empty selection is replaced with the first group.
                combo.SelectedIndex = 0;
            }

            // Saving needs both a group change on the job and a real deselection, so a first
            // selection with nothing removed does not save.
            if (combo.DataContext is Job && ((Job)combo.DataContext).GroupChanged && e.RemovedItems.Count > 0)
            {
                ((Job)combo.DataContext).SaveWithoutModify();
            }
        }

        /// <summary>
        /// Clears the cut coloring.
        /// </summary>
        private void ClearCutColoring()
        {
            // Nothing has been loaded yet, so there is no coloring to clear.
            if (_loadedListView == null)
            {
                return;
            }

            foreach (var item in _loadedListView.Items)
            {
                ListViewItem lvi = _loadedListView.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                // Items whose container has not been generated have nothing to recolor.
                if (lvi == null)
                {
                    continue;
                }

                lvi.Foreground = Brushes.Black;
            }
        }

        /// <summary>
        /// Handles the Checked event of the CheckBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Clearing first and then adding each item leaves exactly every job selected.
            _loadedListView.SelectedItems.Clear();
            foreach (Job item in _loadedListView.Items)
            {
                _loadedListView.SelectedItems.Add(item);
            }
        }

        /// <summary>
        /// Handles the UnChecked event of the CheckBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void CheckBox_UnChecked(object sender, RoutedEventArgs e)
        {
            // Unchecking the select-all box deselects everything.
            _loadedListView.SelectedItems.Clear();
        }

        /// <summary>
        /// Workspaceses the collection changed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void Workspaces_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only tabs that exist are removed, so removing an unknown workspace is a no-op.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (object item in e.OldItems)
                {
                    WorkSpace workspace = item as WorkSpace;
                    if (workspace != null && FindJobTab(workspace.Location, ItemList) != null)
                    {
                        RemoveJobTab(workspace.Location, ItemList);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Each added workspace goes through UpdateJobTabItem, which adds or updates its
                // tab.
                foreach (object item in e.NewItems)
                {
                    WorkSpace workspace = item as WorkSpace;
                    if (workspace != null)
                    {
                        UpdateJobTabItem(workspace);
                    }
                }
            }
            else
            {
                // Reset, Replace and Move are handled by a full rebuild rather than item by item.
                ResetList();
                RefreshImportItems();
            }

            // Settings are saved after every kind of change so the stored workspace list matches
            // the collection.
            SqliteDatabaseConnection.Instance.SaveApplcationSettings(AppLauncher.Instance.WorkSpaceHelper);
            // Each change ends by forcing a full garbage collection and waiting for pending
            // finalizers.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Externals the workspaces collection changed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void ExternalWorkSpaces_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // When several added drives carry tutorials, only the last tutorial job found is kept
            // for the run at the end.
            Job tutorialJob = null;
            List<Job> importJobs = new List<Job>();
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // An Add with no items returns before any refresh.
                if (e.NewItems == null || e.NewItems.Count <= 0)
                {
                    return;
                }

                foreach (WorkSpace item in e.NewItems)
                {
                    // A drive belonging to an attached locator gets no drive tab.
                    // CheckDriveAttachedProduct has already updated the device tab from its log.
                    if (CheckDriveAttachedProduct(item.Location))
                    {
                        item.IsDeviceInterface = true;
                        continue;
                    }

                    JobTabView matchingDevice = FindJobTab(item.DriveId, ItemList);
                    JobTabView localTab = FindJobTab(TaldaVo.ConnectLink.Common.Utilities.SystemData.SerialNumber.Serial, ItemList);
                    // The drive is added only when it has no tab of its own and the HQ tab exists
                    // to hold it.
                    if (matchingDevice == null && localTab != null)
                    {
                        // We don't want to add the drive back if it's being removed
                        if (Directory.Exists(item.Location))
                        {
                            localTab.Children.Add(new JobTabView(item.DriveId, localTab, TabType.RemovableDrive, item));
                        }
                    }

                    // If a tutorial is inserted then auto-jump to tutorial job.
                    if (item.HasTutorialFile)
                    {
                        string tutorialContents;
                        try
                        {
                            // A tutorial file that cannot be read is treated as empty text.
                            using (StreamReader reader = new StreamReader(item.TutorialPath))
                            {
                                tutorialContents = reader.ReadToEnd();
                            }
                        }
                        catch
                        {
                            tutorialContents = string.Empty;
                        }

                        tutorialJob = item.TryGetTutorialJob(tutorialContents);
                        // With no tutorial job and prompting turned off, nothing is imported and
                        // the tutorial file is kept.
                        if (tutorialJob == null && TaldaVo.ConnectLink.Common.Utilities.SystemData.Preferences.PromptImportJobs)
                        {
                            importJobs.AddRange(GetNewJobs(item));
                        }
                        else if (tutorialJob != null)
                        {
                            // A tutorial job is imported on its own for this drive, and its
                            // tutorial file is removed so it does not trigger again.
                            importJobs.AddRange(new List<Job> { tutorialJob });
                            item.RemoveTutorialFile();
                        }
                    }
                    else if (TaldaVo.ConnectLink.Common.Utilities.SystemData.Preferences.PromptImportJobs)
                    {
                        importJobs.AddRange(GetNewJobs(item));
                    }
                }

                if (importJobs.Count > 0)
                {
                    // The last argument tells ImportJobs whether a tutorial job is among the
                    // imports.
                    ImportJobs(importJobs, true, tutorialJob != null);
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Each removed drive loses its tab.
                for (int i = e.OldItems.Count - 1; i > -1; i--)
                {
                    // For a device interface, the status of the device's tab is updated by the
                    // drive root name.
                    if (((WorkSpace)e.OldItems[i]).IsDeviceInterface)
                    {
                        //// If it was a device interface update the tab items
                        DirectoryInfo di = new DirectoryInfo(((WorkSpace)e.OldItems[i]).Location);
                        // For a location "E:\Jobs" the root name is "E:\".
                        DirectoryInfo rootDir = di.Root;
                        UpdateJobTabStatus(rootDir.Name);
                    }

                    RemoveJobTab(((WorkSpace)e.OldItems[i]).DriveId, ItemList);
                }

                RefreshImportItems();
            }

            // Reset skips the refreshes, while Add and Remove fall through to them.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                return;
            }

            RefreshRecycledItems();
            RefreshSearchItems();
            RefreshImportItems();
            RefreshWorkspaces();

            // Needs to be done after import
            if (tutorialJob != null)
            {
                // The tutorial runs only after the refreshes, so the imported job is already
                // listed.
                RunTutorialJob(tutorialJob);
            }
        }

        /// <summary>
        /// Checks the drive attached product.
        /// </summary>
        /// <param name="location">Path of the drive</param>
        /// <returns>True if it is a sr-24 drive</returns>
        private bool CheckDriveAttachedProduct(string location)
        {
            // Only the drive root is tested, so any path on the device's drive counts.
            DirectoryInfo di = new DirectoryInfo(location);

            //// Check if the DeviceID is SR-24. Get the device with the drive
            if (TaldaVo.ConnectLink.Common.Utilities.IsDeviceInterface(di.Root.Name, "TaldaVo SR-24 USB Device"))
            {
                // Returns true for the device's drive even if its locator log could not be parsed.
                GetLocatorInfoFromDrive(location);
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Gets the locator info from drive.
        /// </summary>
        /// <param name="location">The location.</param>
        private void GetLocatorInfoFromDrive(string location)
        {
            // A null result means no log could be parsed, so the tabs are left as they are.
            string[] locatorInfo = TaldaVo.ConnectLink.Common.Utilities.ParseLocatorLogFile(location);
            if (locatorInfo != null)
            {
                UpdateJobTabItem(locatorInfo);
            }
        }

        /// <summary>
        /// Repairs the damaged videos.
        /// </summary>
        /// <param name="videoList">The video list.</param>
        /// <returns>True if successfully repaired</returns>
        public bool RepairDamagedVideos(List<RepairFile> videoList)
        {
            // An empty list passes the space check, repairs nothing and returns true.
            bool success = false;
            List<RepairFile> notFixed = new List<RepairFile>();
            List<RepairFile> repaired = new List<RepairFile>();
            long spaceNeeded = 0;
            long spaceAvailable = 0;

            // spaceAvailable keeps only the last file's value, while the needed space is summed.
            // Needs of 100 and 200 against 250 available give 300 > 250, so the method returns
            // false.
            foreach (RepairFile video in videoList)
            {
                spaceAvailable = Mp4Recovery.GetSpaceAvailable(video);
                spaceNeeded = spaceNeeded + Mp4Recovery.GetSpaceNeeded(video);
            }

            if (spaceAvailable < spaceNeeded)
            {
                return false;
            }

            try
            {
                // The popup has no cancel button, so the user waits until every file has been
                // tried.
                _repairJobsProgress = new ProgressPopup(Window.GetWindow(this)) { Title = LocaleSelector.GetValue("RepairingVideosTitle"), ShowSpinner = true, ShowCancelButton = false };
                _repairJobsProgress.SetText(LocaleSelector.GetValue("RepairingMedia"));
                _repairJobsProgress.SetPercentDone(0);
                BackgroundWorker worker = new BackgroundWorker() { WorkerReportsProgress = true };
                Exception workerError = null;
                worker.DoWork += (sender, args) =>
                {
                    int repairCounter = 0;
                    foreach (RepairFile videoFile in videoList)
                    {
                        repairCounter++;
                        // For the third of four files the fraction is 3 / 4 = 0.75, shown as 75
                        // percent.
                        double repairPercentDone = (double)repairCounter / (double)videoList.Count;
                        _repairJobsProgress.SetPercentDone((int)(repairPercentDone * 100));
                        _repairJobsProgress.SetDetails(string.Format(LocaleSelector.GetValue("RepairingVideosCount"), repairCounter, videoList.Count));

                        // Each file goes to exactly one of the two lists, which UpdateRepairFile
                        // uses to decide what to delete.
                        if (!Mp4Recovery.RecoverFile(videoFile))
                        {
                            notFixed.Add(videoFile);
                        }
                        else
                        {
                            repaired.Add(videoFile);
                        }
                    }
                };

                // Closing the popup in the completion handler is what ends the ShowDialog call
                // below.
                worker.RunWorkerCompleted += (sender, args) =>
                {
                    workerError = args.Error;
                    if (_repairJobsProgress != null)
                    {
                        _repairJobsProgress.Close();
                    }
                };

                worker.RunWorkerAsync();

                // ShowDialog blocks until the worker completes, so the lists and workerError are
                // final when it returns.
                _repairJobsProgress.ShowDialog();

                // After a worker error, the files it did not get to count as not fixed, so their
                // status files are kept.
                if (workerError != null)
                {
                    notFixed.AddRange(videoList.Where(v => !repaired.Contains(v) && !notFixed.Contains(v)));
                }

                // Success needs every file repaired and no worker error.
                if (notFixed.Count == 0 && workerError == null)
                {
                    success = true;
                }

                // Status files are updated even after a partial failure, so files that were
                // repaired are still recorded.
                UpdateRepairFile(notFixed, repaired);
            }
            catch (Exception)
            {
                // Any failure here becomes an error action that needs a response, and the method
                // returns false.
                AppLauncher.Instance.ActionHistory.CreateCustomAction(new ActionItem(ActionType.Error, ActionPriority.RequiresResponse, null, null, null, LocaleSelector.GetValue("RepairVideoFailed")));
            }

            return success;
        }

        /// <summary>
        /// Takes care of repaired files and the ones that need the user to fix
        /// </summary>
        /// <param name="notFixed">List of all the files that could not be repaired</param>
        /// <param name="repaired">Lit of all the files that could be repaired</param>
        private void UpdateRepairFile(List<RepairFile> notFixed, List<RepairFile> repaired)
        {
            try
            {
                // With nothing repaired, the status files are left untouched.
                if (repaired.Count == 0)
                {
                    return;
                }

                // When every file was repaired, both status files are deleted for each repaired
                // file's stat location.
                if (notFixed.Count == 0)
                {
                    foreach (RepairFile repairedFile in repaired)
                    {
                        string recstat = Path.Combine(repairedFile.StatLocation, "recstat");
                        string repairstat = Path.Combine(repairedFile.StatLocation, "repairstat");
                        if (File.Exists(repairstat))
                        {
                            TaldaVo.ConnectLink.Common.Utilities.RemoveReadOnly(repairstat);
                            FileEx.TryDelete(repairstat, false);
                        }

                        if (File.Exists(recstat))
                        {
                            TaldaVo.ConnectLink.Common.Utilities.RemoveReadOnly(recstat);
                            FileEx.TryDelete(recstat, false);
                        }
                    }
                }
                else
                {
                    // Otherwise each repaired file's name is removed from its recstat so only
                    // unrepaired entries remain.
                    foreach (RepairFile repairedFile in repaired)
                    {
                        string recstat = Path.Combine(repairedFile.StatLocation, "recstat");
                        if (File.Exists(recstat))
                        {
                            // Kept lines are written to a temporary file, which then replaces
                            // recstat.
                            string tempName = Path.GetTempFileName();
                            using (StreamReader tempLog = new StreamReader(recstat))
                            {
                                using (StreamWriter tempWriter = new StreamWriter(tempName))
                                {
                                    string line;
                                    while ((line = tempLog.ReadLine()) != null)
                                    {
                                        // Lines are matched on the file name alone, so
                                        // "C:\job\clip3.mp4" drops every line containing
                                        // "clip3.mp4".
                                        FileInfo tempInfo = new FileInfo(repairedFile.InputFile);

                                        // Replacing file name on the last instance of a video that was repaired
                                        if (!line.Contains(tempInfo.Name))
                                        {
                                            tempWriter.WriteLine(line);
                                        }
                                    }
                                }
                            }

                            // The read-only flag is cleared so the delete can succeed before the
                            // temporary file is moved into place.
                            TaldaVo.ConnectLink.Common.Utilities.RemoveReadOnly(recstat);
                            FileEx.TryDelete(recstat, false);
                            File.Move(tempName, recstat);
                        }
                    }
                }

                // A recstat left with no entries means that location has nothing left to repair,
                // so both status files go.
                foreach (RepairFile repairedFile in repaired)
                {
                    string recstat = Path.Combine(repairedFile.StatLocation, "recstat");
                    string repairstat = Path.Combine(repairedFile.StatLocation, "repairstat");
                    if (File.Exists(recstat))
                    {
                        bool hasEntries = false;
                        using (StreamReader rec = new StreamReader(recstat))
                        {
                            // Reading stops at the first non-empty line, and a line of only spaces
                            // counts as an entry.
                            while (rec.Peek() >= 0 && !hasEntries)
                            {
                                if (!string.IsNullOrEmpty(rec.ReadLine()))
                                {
                                    hasEntries = true;
                                }
                            }
                        }

                        if (!hasEntries)
                        {
                            TaldaVo.ConnectLink.Common.Utilities.RemoveReadOnly(recstat);
                            FileEx.TryDelete(recstat, false);

                            //repairstat does not exist if files get repaired in playback but no issues in video carousel
                            if (File.Exists(repairstat))
                            {
                                TaldaVo.ConnectLink.Common.Utilities.RemoveReadOnly(repairstat);
                                FileEx.TryDelete(repairstat, false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ErrorSeverity.Code, "UpdateRepairFile", ex.Message, "There was an error writing to the repair file");
            }
        }

        /// <summary>
        /// If the jobs needs a sync or repair, this function returns a list of jobs that would only need a repair
        /// </summary>
        /// <param name="jobList">List of all the jobs selected to import</param>
        /// <returns>List of all the jobs that do not need a sync</returns>
        private IList<Job> GetSyncImportJobs(IList<Job> jobList)
        {
            // Jobs are compared by folder path below, not by reference.
            List<Job> syncList = jobList.Where(job => job.NeedsSync).ToList();
            List<Job> judgeList = new List<Job>(jobList);

            if (syncList.Count > 0)
            {
                // Uses the count form for several jobs and names the job when there is one.
                string message = syncList.Count > 1 ? string.Format(LocaleSelector.GetValue("SyncPromptJobs"), syncList.Count) : string.Format(LocaleSelector.GetValue("SyncPromptJob"), syncList[0].JobName);

                // The prompt closes on its own after the timeout given as 10.
                Alert syncPrompt = Alert.TimedMessage(Window.GetWindow(this), LocaleSelector.GetValue("SyncDesciptionTitle"), message, new[] { "Yes", "No" }, 10);
                syncPrompt.ShowDialog();
                int syncResult = syncPrompt.ButtonResult;

                // Only a result of 1 removes jobs; any other result returns every job.
                if (syncResult == 1)
                {
                    foreach (Job item in syncList)
                    {
                        // Removes one entry per sync job, the last one with the same folder path,
                        // scanning from the end.
                        for (int i = judgeList.Count - 1; i > -1; i --)
                        {
                            if (item.AbsoluteFolderPath != judgeList[i].AbsoluteFolderPath)
                            {
                                continue;
                            }

                            judgeList.RemoveAt(i);
                            break;
                        }
                    }
                }
            }

            return judgeList;
        }

        /// <summary>
        /// Check Jobs that needs to be repaired before proceeding to import
        /// </summary>
        /// <param name="jobList">List of jobs selected for import</param>
        /// <returns>List of jobs that need repair</returns>
        private IList<Job> CheckRepair(IEnumerable<Job> jobList)
        {
            // Keeps the input order, and the list is built at once rather than filtered lazily.
            return jobList.Where(job => job.NeedsRepair || job.NeedsSync).ToList();
        }
    }
}

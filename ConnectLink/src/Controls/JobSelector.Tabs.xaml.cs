/*
 * Keeps the job selector's tab tree and job list in step with workspaces, drives and connected
 * devices. FindJobTab and RemoveJobTab walk the tab tree recursively. Selection handlers push the
 * chosen tab or jobs into SelectedTab, SelectedJob, the selected workspace, the toolbars and the
 * details pane. The UpdateJobTabItem overloads add or refresh tabs: workspace and DVD tabs go
 * under the tab found by the system serial number, and equipment tabs go at the top level of
 * ItemList. Methods that check Dispatcher.CheckAccess re-post themselves to the UI thread before
 * touching ItemList.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ConnectLink.Hardware;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.JobTabs;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Products;
using TaldaVo.ConnectLink.Common.Registration;

namespace ConnectLink.Controls
{
	public partial class JobSelector : UserControl
	{
		#region TabItemMethods

		/// <summary>
		/// Depth-first search over the tree. Workspace tabs match on both Location and DriveId, and
		/// every other tab matches on InternalTitle, all compared after ToLower. A null result
		/// means nothing in the whole tree matched.
		/// </summary>
		private JobTabView FindJobTab(string name, string driveId, IEnumerable<JobTabView> group)
		{
			foreach (var jobTab in group)
			{
				if (jobTab.ContentData is WorkSpace)
				{
					if (((WorkSpace)jobTab.ContentData).Location.ToLower() == name.ToLower() &&
						((WorkSpace)jobTab.ContentData).DriveId.ToLower() == driveId.ToLower())
					{
						return jobTab;
					}
				}
				else
				{
					if (jobTab.InternalTitle.ToLower() == name.ToLower())
					{
						return jobTab;
					}
				}

				// Children are searched only after this node fails to match, so the first match in
				// pre-order wins.
				var result = FindJobTab(name, driveId, jobTab.Children);
				if (result != null)
				{
					return result;
				}
			}
			return null;
		}
		/// <summary>
		/// Removes matching tabs at every depth, not just the first one found. Walking backwards
		/// keeps removals from shifting indices that are still to be visited.
		/// </summary>
		private void RemoveJobTab(string name, ObservableCollection<JobTabView> group)
		{
			for (int i = group.Count - 1; i > -1; i--)
			{
				// Children are purged before the parent is tested, so a matching child is removed
				// even when its parent stays.
				RemoveJobTab(name, group[i].Children);
				if (group[i].InternalTitle.ToLower() == name.ToLower())
				{
					group.Remove(group[i]);
				}
			}
		}

		/// <summary>
		/// Matches by UniqueId and stops the inner scan at the first hit per item. Setting
		/// SelectedItem makes the first item the single selection, and later items are appended. If
		/// the first item is not in the list, the earlier selection is kept and the rest are added
		/// to it.
		/// </summary>
		public void SelectJob(IList<DatabaseItem> items)
		{
			if (_loadedListView == null || !_loadedListView.IsLoaded) return;

			for (var i = 0; i < items.Count; i++)
			{
				foreach (var l in _loadedListView.Items)
				{
					if (!(l is DatabaseItem) || ((DatabaseItem)l).UniqueId != (items[i].UniqueId)) continue;

					if (i == 0)
					{
						_loadedListView.SelectedItem = l;
						break;
					}

					_loadedListView.SelectedItems.Add(l);
					break;
				}
			}
		}

		/// <summary>
		/// Clearing first means the result holds only matched items, even when the first item is
		/// missing from the list.
		/// </summary>
		public void SelectOnlyJobs(IList<DatabaseItem> items)
		{
			if (_loadedListView == null || !_loadedListView.IsLoaded) return;

			_loadedListView.SelectedItems.Clear();

			for (var i = 0; i < items.Count; i++)
			{
				foreach (var l in _loadedListView.Items)
				{
					if (!(l is DatabaseItem) || ((DatabaseItem)l).UniqueId != (items[i].UniqueId)) continue;

					if (i == 0)
					{
						_loadedListView.SelectedItem = l;
						break;
					}

					_loadedListView.SelectedItems.Add(l);
					break;
				}
			}
		}

		public void ScrollToItem(int index)
		{
			if (_loadedListView == null) return;
			// Queued at Background priority, so it runs after pending layout and binding work have
			// filled the list.
			Dispatcher.BeginInvoke(DispatcherPriority.Background,
				new DispatcherOperationCallback(delegate
				{
					try
					{
						if (_loadedListView.Items.Count == 0) return null;

						if (index < 0)
						{
							_loadedListView.ScrollIntoView(_loadedListView.Items[0]);
						}
						else
						{
							// Indexes past the end clamp to the last item. For example, with 10
							// items, index 15 scrolls to Items[9]. A negative index scrolls to the
							// first item.
							_loadedListView.ScrollIntoView(index < _loadedListView.Items.Count
															   ? _loadedListView.Items[index]
															   : _loadedListView.Items[_loadedListView.Items.Count - 1]);
						}
					}
					catch (Exception)
					{
					}
					return null;
				}), null);
		}

		private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// _selfChanged stops this handler from re-entering while it changes selection state
			// itself.
			if (_selfChanged) return;
			SetRename();
			// SetRename runs for every source. Only events raised by a ListView go on to change
			// the job state.
			if (!(e.OriginalSource is ListView)) return;
			_selfChanged = true;
			var job = ((ListView)e.OriginalSource).SelectedItem as Job;
			// A job is only recorded as selected while a tab is also selected.
			if (job != null && SelectedTab != null)
			{
				SelectedJob = job;
			}
			else
			{
				SelectedJob = null;
			}
			// The commands act on SelectedJobs, so it follows the list's whole selection.
			_selectedJobs.Clear();
			// The selected items are snapshotted with ToList before _selectedJobs is refilled.
			foreach (var selected in ((ListView)e.OriginalSource).SelectedItems.OfType<Job>().ToList())
				_selectedJobs.Add(selected);
			SelectedJobsCount = _selectedJobs.Count;
			_selfChanged = false;
		}

		private void JobTabTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			SetRename();
			if (!(e.NewValue is JobTabView)) return;

			var tab = ((JobTabView)e.NewValue);
			SelectedTab = tab;

			var ws = tab.ContentData as WorkSpace;
			// Only tab types that represent folders set the selected workspace. A tab without
			// WorkSpace content falls back to DefaultWorkspace.
			if (tab.Type == TabType.Workspace || tab.Type == TabType.LocalFolder || tab.Type == TabType.Archive ||
				tab.Type == TabType.ExternalFolder || tab.Type == TabType.DataLogs)
			{
				AppLauncher.Instance.WorkSpaceHelper.SelectedWorkSpace = ws ?? AppLauncher.Instance.DefaultWorkspace;
			}

			// The tray is cleared and rebuilt on each change, so it shows only the toolbars for
			// the current tab. Inbox tabs get two toolbars.
			AppLauncher.Instance.AppToolTray.ToolBars.Clear();
			if (tab.Type == TabType.RecyclingDirectory)
			{
				AppLauncher.Instance.AppToolTray.ToolBars.Add(_recycleToolbar);
			}
			else if (tab.Type == TabType.Qdrive || tab.Type == TabType.RemovableDrive)
			{
				AppLauncher.Instance.AppToolTray.ToolBars.Add(_importToolbar);
			}
			else if (tab.Type == TabType.Equipment)
			{
				AppLauncher.Instance.AppToolTray.ToolBars.Add(_equipmentToolbar);
			}
			else if (tab.Type == TabType.Inbox)
			{
				AppLauncher.Instance.AppToolTray.ToolBars.Add(_hqToolbar);
				AppLauncher.Instance.AppToolTray.ToolBars.Add(_equipmentToolbar);
			}
			else
			{
				AppLauncher.Instance.AppToolTray.ToolBars.Add(_appToolbar);
				// The backup toolbar is added only for workspaces at an external location.
				if (ws != null && ws.IsExternalLocation())
				{
					AppLauncher.Instance.AppToolTray.ToolBars.Add(_backupToolbar);
				}
			}
			
			// Device, import, inbox and translation tabs have no details pane, so it is collapsed
			// and hidden.
			switch (tab.Type)
			{
				case TabType.DVDImport:
				case TabType.RemovableDrive:
				case TabType.Inbox:
				case TabType.Equipment:
				case TabType.Translation:
					Details.Visibility = Visibility.Collapsed;
					HideDetails();
					break;
				default:
					Details.Visibility = Visibility.Visible;
					ShowDetails();
					break;
			}
		}

		/// <summary>
		/// Returns the existing tab for the workspace, or creates one under the serial-number tab.
		/// It returns null when that parent tab is absent or creation throws.
		/// </summary>
		public JobTabView UpdateJobTabItem(WorkSpace ws)
		{
			var jobTab = FindJobTab(ws.Location, ws.DriveId, ItemList);

			if (jobTab == null)
			{
				try
				{
					// The tab type is chosen in order: external, save folder, data log folder,
					// archive, then plain workspace. These checks use exact string equality,
					// unlike FindJobTab.
					TabType tabType;
					if (ws.IsExternalLocation())
					{
						tabType = TabType.ExternalFolder;
					}
					else if (ws.Location == AppLauncher.Instance.SaveFolder)
					{
						tabType = TabType.LocalFolder;
					}
					else if (ws.Location == Path.Combine(Utilities.GetAppStoragePath(), WorkSpace.DataLogWorkspaceName))
					{
						tabType = TabType.DataLogs;
					}
					else
					{
						tabType = ws.Location == AppLauncher.Instance.ArchiveFolder
									  ? TabType.Archive
									  : TabType.Workspace;
					}

					var driveName = Path.GetPathRoot(ws.Location);
					// A workspace of type QDrive on a removable drive overrides the earlier choice
					// with Qdrive.
					if (!String.IsNullOrEmpty(driveName) && new DriveInfo(driveName).DriveType == DriveType.Removable)
					{
						if (ws.Type == WorkspaceType.QDrive)
						{
							tabType = TabType.Qdrive;
						}
					}

					var statemanagerTab = FindJobTab(Utilities.SystemData.SerialNumber.Serial, ItemList);
					if (statemanagerTab != null)
					{
						jobTab = new JobTabView(ws.Location, statemanagerTab, tabType, ws);
						statemanagerTab.Children.Add(jobTab);
					}
				}
				catch (Exception exception)
				{
					// Any failure is logged as critical and jobTab stays null.
					_logger.CreateLogEntry(ErrorSeverity.Critical, "JobSelector UpdateJobTabItem", exception.Message, "Invalid Workspace path");
				}
			}

			return jobTab;
		}

		public void AddLoadingTab(string name)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke((Action)(() =>
				{
					AddLoadingTab(name);
				}));
				return;
			}

			// _loadingTabVisible limits the tree to one loading tab until RemoveLoadingTab resets
			// it.
			if (_loadingTabVisible) return;

			_loadingTabVisible = true;
			var statemanagerTab = FindJobTab(Utilities.SystemData.SerialNumber.Serial, ItemList);
			
			if (statemanagerTab != null)
			{
				// The placeholder tab cannot take focus and carries no content.
				var tab = new JobTabView(name, statemanagerTab, TabType.Qdrive, null){CanFocus = false};
				statemanagerTab.Children.Add(tab);
			}
		}

		public void RemoveLoadingTab(string name)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke((Action)(() =>
				{
					RemoveLoadingTab(name);
				}));
				return;
			}

			// Removes every tab with this title at any depth, then clears the flag whether or not
			// a tab was found.
			RemoveJobTab(name, ItemList);
			_loadingTabVisible = false;
		}

		public void RemoveProductTab(Product p)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke((Action)(() =>
				{
					RemoveProductTab(p);
				}));
				return;
			}

			// Only top-level tabs are searched. The product is matched by reference identity, not
			// by value.
			var jobTabView = ItemList.Where(jobTabView => jobTabView.ContentData is Product).Select(jobTabView => new { jobTabView, found = ((Product)jobTabView.ContentData) }).Where(a => (object)a.found == (object)p).Select(a => a.jobTabView).FirstOrDefault();
			if (jobTabView != null)
			{
				ItemList.Remove(jobTabView);
			}
		}

		private void UpdateJobTabStatus(string location)
		{
			foreach (var jobTab in ItemList)
			{
				// Only the first product tab whose DevicePath matches is changed. The loop stops
				// after it whether or not the update check returned data.
				if (jobTab.ContentData is Product && jobTab.DevicePath == location)
				{
					jobTab.Connection = TabConnection.Disconnected;
					jobTab.DevicePath = String.Empty;
					// The password is sent only while logged in; otherwise null is passed.
					UpdateCheckVersionInfo ver = new UpdateCheck((Product)jobTab.ContentData).CheckForUpdate(AppLauncher.Instance.Registration.Contact.EmailAddress, AppLauncher.Instance.Registration.LoggedIn ? AppLauncher.Instance.Registration.Password : null);
					if (ver == null)
						break;
					((Product)jobTab.ContentData).LatestSoftwareVersion = ver.version;
					((Product)jobTab.ContentData).IntermediateSoftwareVersion = ver.intermediateVersion;
					break;
				}
			}
		}

		private void UpdateJobTabItem(CdDvdDrive di)
		{
			// Only discs that contain a VIDEO_TS folder get a tab.
			if (!Directory.Exists(Path.Combine(di.DriveName, "VIDEO_TS"))) return;

			var newJobTab = FindJobTab(di.DriveName, ItemList);
			var statemanagerTab = FindJobTab(Utilities.SystemData.SerialNumber.Serial, ItemList);
			if (newJobTab == null && statemanagerTab != null)
			{
				try
				{
					statemanagerTab.Children.Add(new JobTabView(di.DriveName, null, TabType.DVDImport, di));
				}
				catch (Exception exception)
				{
					// Errors while adding are traced and the drive is skipped.
					Trace.WriteLine("Error adding drive: " + di.DriveName + " Message: " + exception.Message);
				}
			}
		}

		private void UpdateJobTabItem(TaldaVo.DeviceCommunications.HidDevice qring)
		{
			try
			{
				var version = string.Empty;
				var mode = QRingProgrammer.GetDeviceMode(qring.DevicePath);
				// Stays Disconnected unless HardwareManager lists the device. Otherwise the device
				// mode decides the state, and Programming and Error both map to Recovery.
				TabConnection connection = TabConnection.Disconnected;
				if (HardwareManager.Instance.QRings.Contains(qring))
				{
					switch (mode)
					{
						case DeviceMode.NormalOperation:
							connection = TabConnection.Connected;
							break;
						case DeviceMode.Programming:
						case DeviceMode.Error:
							connection = TabConnection.Recovery;
							break;
						case DeviceMode.BootloaderMode:
							connection = TabConnection.Bootloader;
							break;
					}
				}
				// The version is read only in normal operation; in every other mode it stays
				// empty.
				if (mode == DeviceMode.NormalOperation)
				{
					version = QRingProgrammer.GetVersion(qring.DevicePath);
				}
				bool found = false;
				foreach (var jobTabView in ItemList)
				{
					var product = jobTabView.ContentData as Product;
					// A serial-less product tab on the same path as a serial-less device is
					// treated as stale. It is removed from the tree and from registration, and no
					// new tab is created.
					if (product != null && string.IsNullOrEmpty(product.Serial) &&
						jobTabView.DevicePath == qring.DevicePath && string.IsNullOrEmpty(qring.DeviceSerialNumber))
					{
						ItemList.Remove(jobTabView);
						AppLauncher.Instance.Registration.RemoveProduct((Product)jobTabView.ContentData);
						found = true;
						break;
					}

					// Matched by serial, ignoring case. The tab's connection, version and update
					// info are refreshed in place.
					if (jobTabView.ContentData is Product && ((Product)jobTabView.ContentData).Serial.ToLower() == qring.DeviceSerialNumber.ToLower())
					{
						jobTabView.Connection = connection;

						if (!string.IsNullOrEmpty(version))
						{
							((Product)jobTabView.ContentData).SoftwareVersion =
								version;
						}
						UpdateCheckVersionInfo ver = new UpdateCheck((Product)jobTabView.ContentData).CheckForUpdate(AppLauncher.Instance.Registration.Contact.EmailAddress, AppLauncher.Instance.Registration.LoggedIn ? AppLauncher.Instance.Registration.Password : null);
						
						if (ver != null)
						{
							((Product)jobTabView.ContentData).LatestSoftwareVersion = ver.version;
							((Product)jobTabView.ContentData).IntermediateSoftwareVersion = ver.intermediateVersion;
							// A pending version is cleared once the device reports it as its
							// installed version.
							if (((Product)jobTabView.ContentData).SoftwareVersion == ((Product)jobTabView.ContentData).PendingVersion)
							{
								((Product)jobTabView.ContentData).PendingVersion = String.Empty;
							}
						}

						// A disconnected device leaves the tab with no device path.
						jobTabView.DevicePath = connection == TabConnection.Disconnected
					   ? String.Empty
					   : qring.DevicePath;
						found = true;
						break;
					}
				}

				// Unknown devices are added to the product list. When the user is logged in and
				// the device has a serial, the product is also registered.
				if (!found)
				{
					var p = AppLauncher.Instance.Registration.AddEquipmentToProducts(
						"st-33qplus", 
						qring.DeviceSerialNumber.ToLowerInvariant(), string.Empty, version.ToString());
					
					if (AppLauncher.Instance.Registration.LoggedIn && !string.IsNullOrEmpty(p.Serial))
					{
						AppLauncher.Instance.RegisterProduct(p);
					}

					// p is swapped for the ProductList entry with the same serial, so the new tab
					// holds that list's object.
					if (!string.IsNullOrEmpty(p.Serial))
					{
						foreach (var product in AppLauncher.Instance.Registration.ProductList)
						{
							if (product.Serial.ToLower() != qring.DeviceSerialNumber.ToLower()) continue;
							p = product;
							break;
						}
					}

					p.SoftwareVersion = version.ToString();
					var ver = new UpdateCheck(p).CheckForUpdate(AppLauncher.Instance.Registration.Contact.EmailAddress, AppLauncher.Instance.Registration.LoggedIn ? AppLauncher.Instance.Registration.Password : null);
					if (ver != null)
					{
						p.LatestSoftwareVersion = ver.version;
						if (p.SoftwareVersion == p.PendingVersion)
						{
							p.PendingVersion = String.Empty;
						}
					}

					// Equipment tabs are added at the top level of ItemList, not under the
					// serial-number tab.
					ItemList.Add(new JobTabView(p.UniqueName, null, TabType.Equipment, p)
					{
						Connection = connection,
						DevicePath = qring.DevicePath,
					});
				}
			}
			catch (Exception exception)
			{
				// Any failure during the device refresh is logged with severity None.
				_logger.CreateLogEntry(ErrorSeverity.None, "UpdateJobTabItem", exception.Message, "Error adding device");
			}
		}

		#endregion
	}
}

/*
 * Runs a three-step firmware update onto a removable drive for one product: download the update,
 * unpack it onto a chosen drive, then record the new version as pending. Loading the window checks
 * for an update and starts the download, and its progress callback moves the wizard to step 2 once
 * the download is done. Choosing a drive may clear older update folders and then unzips the
 * downloaded file to the drive root, and the unzip completion moves to step 3. Callbacks from the
 * download, the unzip and the drive list are posted to the dispatcher before they touch controls.
 * Closing the window cancels work still running and detaches the handlers.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using ConnectLink.Hardware;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Products;
using TaldaVo.ConnectLink.Common.Registration;
using TaldaVo.ConnectLink.Gui.Windows;
using TaldaVo.Common;

// ReSharper disable RedundantAssignment

// ReSharper disable once CheckNamespace
namespace ConnectLink.Windows
{
	/// <summary>
	/// Interaction logic for ThumbUpdate.xaml
	/// </summary>
	public partial class ThumbUpdate : Window, INotifyPropertyChanged
	{
		#region Private Members

		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion

		/// <summary>
		/// Created on load and kept so that closing can flag it as cancelled and detach its
		/// progress handler.
		/// </summary>
		private UpdateCheck updateCheck;
		/// <summary>
		/// Path where the download is saved, later used as the archive that is unzipped to the
		/// drive.
		/// </summary>
		private string localFile;
		/// <summary>
		/// Kept so that closing can cancel an unzip that is still running.
		/// </summary>
		private ZipTask zipTask;

		#endregion

		#region Properties

		public Product MyProduct { get; set; }

		public UpdateCheckVersionInfo VersionInfo { get; set; }

		#endregion

		/// <summary>
		/// Compared by reference against the hardware manager's entries, so it survives a list
		/// rebuild only if the same DriveInfo instance is still listed.
		/// </summary>
		public DriveInfo SelectedDrive;
		public ObservableCollection<DriveInfo> Drives = new ObservableCollection<DriveInfo>();
		/// <summary>
		/// Current wizard step (1 to 3), read by UpdateSelectedDriveDisplay to show the done panel
		/// once the drive is gone.
		/// </summary>
		public int Step;
		/// <summary>
		/// Last failure, handed to the support report window by BtnSupport_OnClick.
		/// </summary>
		public Exception Error;



		public ThumbUpdate(Product productToUpdate)
		{
			MyProduct = productToUpdate;
			// DataContext is set before InitializeComponent so that XAML bindings resolve against
			// the product from the start.
			DataContext = MyProduct;
			InitializeComponent();

			// Runs after InitializeComponent because it fills DriveList, which exists only after
			// that call.
			ReloadRemovableDriveList();
		}

		private void ThumbUpdate_OnLoaded(object sender, RoutedEventArgs e)
		{
			HardwareManager.Instance.NormalDrives.CollectionChanged += NormalDrivesOnCollectionChanged;
			updateCheck = new UpdateCheck(MyProduct);
			// The password is sent only for a logged-in registration; otherwise null is passed.
			VersionInfo = updateCheck.CheckForUpdate(AppLauncher.Instance.Registration.Contact.EmailAddress, AppLauncher.Instance.Registration.LoggedIn ? AppLauncher.Instance.Registration.Password : null);

			DeviceVersion.Text = VersionInfo.version;
			// Stored on the product so that step 3 can copy it into PendingVersion.
			MyProduct.LatestSoftwareVersion = VersionInfo.version;

			// Subscribed before StartDownload so that no progress or completion report is missed.
			updateCheck.OnProgress += updateCheck_OnProgress;


			localFile = Path.Combine(AppLauncher.Instance.FirmwareDataPath, VersionInfo.rename_filename);
			updateCheck.StartDownload(VersionInfo.url, localFile, VersionInfo.updateCRC);
		}


		void NormalDrivesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
		{
			// Posted to the dispatcher because the rebuild writes to controls.
			Dispatcher.BeginInvoke(new Action(ReloadRemovableDriveList));
		}


		private void ReloadRemovableDriveList()
		{
			bool selectedExists = false;
			Drives.Clear();
			foreach (DriveInfo drive in HardwareManager.Instance.NormalDrives)
			{
				// Drive properties such as VolumeLabel can throw IOException, for example on a
				// drive that is not ready; such drives are logged and left out of the list.
				try
				{
					if (drive.DriveType == DriveType.Removable)
					{
						if (drive == SelectedDrive)
						{
							selectedExists = true;
						}
						if (drive.VolumeLabel.Length > -1)
						{
							Drives.Add(drive);
						}
					}
				}
				catch (IOException exception)
				{
					ClassLogger log = new ClassLogger(LoggingLibrary.DEFAULT_LOGGING_LIBRARY, "ThumbUpdate");
					log.CreateLogEntry(exception, MethodBase.GetCurrentMethod().Name, "An exception occurred accessing a removable drive");
				}
			}
			DriveList.ItemsSource = Drives;
			// A lone drive is preselected in the list, which enables the select button through
			// DriveList_SelectionChanged, but SelectedDrive stays unset until the user confirms.
			if (Drives.Count == 1) DriveList.SelectedIndex = 0;
			// Clears the selection when the chosen drive no longer appears among the removable
			// drives.
			if (!selectedExists) SelectedDrive = null;
			UpdateSelectedDriveDisplay();
		}

		private void UpdateSelectedDriveDisplay()
		{
			if (SelectedDrive != null)
			{
				txtDriveLabelCopy.Text = SelectedDrive.VolumeLabel;
				txtDriveNameCopy.Text = SelectedDrive.Name;
				txtDriveLabel.Text = SelectedDrive.VolumeLabel;
				txtDriveName.Text = SelectedDrive.Name;
				PanelSelectedDriveCopy.Visibility = PanelSelectedDrive.Visibility = Visibility.Visible;
			}
			else
			{
				PanelSelectedDriveCopy.Visibility = PanelSelectedDrive.Visibility = Visibility.Hidden;
				// After the copy has finished, a cleared selection (the drive was removed) shows
				// the done panel and the install image.
				if (Step == 3)
				{
					PanelDriveDone.Visibility = Visibility.Visible;
					InstallCompleteImage.Visibility = Visibility.Visible;
				}
			}
		}

		void updateCheck_OnProgress(object sender, long bytesDownloaded, long totalBytes, bool isDone, Exception ex)
		{
			Dispatcher.BeginInvoke(new Action(() =>
			{
				// Integer percentage, e.g. 512 of 2048 bytes gives 51200 / 2048 = 25. It is posted
				// even when an error follows.
				ProgressBarDownload.Value = (bytesDownloaded * 100L) / totalBytes;
			}));

			if (ex != null)
			{
				Dispatcher.BeginInvoke(new Action(() =>
				{
					ClassLogger log = new ClassLogger(LoggingLibrary.DEFAULT_LOGGING_LIBRARY, "UpdateChanges");
					log.CreateLogEntry(ex, MethodBase.GetCurrentMethod().Name, "An exception occurred downloading files in Updater Program");
					Error = ex;
					PanelError.Visibility = Visibility.Visible;
					TabControlMain.Visibility = Visibility.Hidden;
					ExceptionReporter.ReportException(Error);
				}));
			}
			else if (isDone)
			{
				Dispatcher.BeginInvoke(new Action(() =>
				{
					// Download finished without error: enable the copy tab.
					GoToStep(2);
				}));
			}
		}

		private void GoToStep(int step)
		{
			Step = step;
			switch (step)
			{
				case 1:
					DownloadCompleteImage.Visibility = CopyCompleteImage.Visibility = Visibility.Hidden;
					TabCopy.IsEnabled = TabInstall.IsEnabled = false;
					TabDownload.IsSelected = true;
					PanelDownloadDone.Visibility = Visibility.Collapsed;
					break;
				case 2:
					DownloadCompleteImage.Visibility = Visibility.Visible;
					CopyCompleteImage.Visibility = Visibility.Hidden;
					TabCopy.IsEnabled = true;
					TabCopy.IsSelected = true;
					TabInstall.IsEnabled = false;
					UpdateSelectedDriveDisplay();
					PanelDownloadDone.Visibility = Visibility.Visible;
					PanelCopyDone.Visibility = Visibility.Collapsed;
					break;
				case 3:
					DownloadCompleteImage.Visibility = Visibility.Visible;
					CopyCompleteImage.Visibility = Visibility.Visible;
					TabCopy.IsEnabled = true;
					TabInstall.IsEnabled = true;
					TabInstall.IsSelected = true;
					UpdateSelectedDriveDisplay();
					PanelCopyDone.Visibility = Visibility.Visible;

					// Marks the downloaded version as pending and sends the product to the
					// registration connection with the stored credentials; Close then replaces
					// Cancel.
					MyProduct.PendingVersion = MyProduct.LatestSoftwareVersion;
					AppLauncher.Instance.RegConnection.UpdateProduct(MyProduct, AppLauncher.Instance.Registration.Contact.EmailAddress, AppLauncher.Instance.Registration.Password);
					CloseButton.Visibility = Visibility.Visible;
					CancelButton.Visibility = Visibility.Hidden;
					break;
			}
		}

		private void BtnCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void btnSelect_Click(object sender, RoutedEventArgs e)
		{
			if (DriveList.SelectedIndex >= 0)
			{
				DriveInfo selectedDriveInfo = (DriveInfo)DriveList.Items[DriveList.SelectedIndex];
				// Case-insensitive substring test, so "NTFS" is rejected and so is "exFAT", which
				// lowercases to "exfat" and contains "xfat".
				if (selectedDriveInfo.DriveFormat.ToLower().Contains("ntfs") || selectedDriveInfo.DriveFormat.ToLower().Contains("xfat"))
				{
					Alert.ShowMessage(this, "Not Supported", "Drive format " + selectedDriveInfo.DriveFormat + " is not supported.  Please select another removable drive.");
					return;
				}

				SelectPanel.Visibility = Visibility.Hidden;
				CopyPanel.Visibility = Visibility.Visible;
				SelectedDrive = selectedDriveInfo;
				UpdateSelectedDriveDisplay();

				// An existing "updates" folder on the drive root triggers the prompt to delete
				// earlier update files.
				string oldPath = Path.Combine(selectedDriveInfo.Name, "updates");
				if (Directory.Exists(oldPath))
				{
					// ShowMessage returns 0 for the first button, "Yes".
					if (Alert.ShowMessage(this, Title, LocaleSelector.Instance.Strings["ThumbUpdate_DeleteFilesQuestion"], "Yes", "No") == 0)
					{
						try
						{
							if (Directory.Exists(oldPath)) Directory.Delete(oldPath, true);
							// Also removes a folder named after the product's lower-cased model,
							// if present.
							oldPath = Path.Combine(selectedDriveInfo.Name, MyProduct.ProductType.Model.ToLower());
							if (Directory.Exists(oldPath)) Directory.Delete(oldPath, true);
						}
						catch (Exception exception)
						{
							ClassLogger log = new ClassLogger(LoggingLibrary.DEFAULT_LOGGING_LIBRARY, "UpdateChanges");
							log.CreateLogEntry(exception, MethodBase.GetCurrentMethod().Name, "An exception occurred deleting files in Updater Program");
							Error = exception;
							PanelError.Visibility = Visibility.Visible;
							TabControlMain.Visibility = Visibility.Hidden;
							ExceptionReporter.ReportException(Error);
							return;
						}
					}
					else
					{
						// Declining the deletion returns the user to drive selection with no drive
						// chosen, and nothing is unzipped.
						SelectPanel.Visibility = Visibility.Visible;
						CopyPanel.Visibility = Visibility.Hidden;
						SelectedDrive = null;
						UpdateSelectedDriveDisplay();
						return;
					}
				}

				// A new ZipTask is made on each confirmed selection and replaces the field, so
				// closing can cancel only the latest one.
				zipTask = new ZipTask();
				zipTask.OnProgress += zipTask_OnProgress;
				zipTask.OnComplete += zipTask_OnComplete;
				zipTask.Unzip(localFile, selectedDriveInfo.Name);
			}
		}

		void zipTask_OnComplete(object sender, Exception ex)
		{
			if (ex == null)
			{
				// A null exception means the unzip succeeded, so the wizard moves to the install
				// step.
				Dispatcher.BeginInvoke(new Action(() =>
				{
					GoToStep(3);
				}));
			}
			else
			{
				Dispatcher.BeginInvoke(new Action(() =>
				{
					ClassLogger log = new ClassLogger(LoggingLibrary.DEFAULT_LOGGING_LIBRARY, "UpdateChanges");
					log.CreateLogEntry(ex, MethodBase.GetCurrentMethod().Name, "An exception occurred unzipping in Updater Program");
					Error = ex;
					PanelError.Visibility = Visibility.Visible;
					TabControlMain.Visibility = Visibility.Hidden;
					ExceptionReporter.ReportException(Error);
				}));
			}
		}

		void zipTask_OnProgress(object sender, int fileNumber, int numFiles, long pctDone)
		{
			Dispatcher.BeginInvoke(new Action(() =>
			{
				ProgressBarCopy.Value = pctDone;
				txtFileNum.Text = fileNumber.ToString();
				txtNumFiles.Text = numFiles.ToString();
			}));
		}

		private void DriveList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Select is enabled only while a list entry is chosen (SelectedIndex is -1 when none
			// is).
			btnSelect.IsEnabled = (DriveList.SelectedIndex >= 0);
		}

		private void Hyperlink_OnRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			// Shows the release notes from the update check in a modal viewer instead of following
			// the link.
			SimpleTextViewer viewer = new SimpleTextViewer("Release Notes for " + MyProduct.ProductType.Name + " Version " + VersionInfo.version,
				VersionInfo.releaseNotes);
			viewer.ShowDialog();
		}


		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (updateCheck != null)
			{
				// Setting Cancelled and removing the handler keeps late download reports from
				// reaching the closed window.
				updateCheck.Cancelled = true;
				updateCheck.OnProgress -= updateCheck_OnProgress;
			}
			if (zipTask != null && zipTask.IsRunning)
			{
				zipTask.Cancel();
			}
			// Detaching from the long-lived drive collection stops it from calling into this
			// window and keeping it reachable after close.
			HardwareManager.Instance.NormalDrives.CollectionChanged -= NormalDrivesOnCollectionChanged;
		}

		private void BtnSupport_OnClick(object sender, RoutedEventArgs e)
		{
			ExceptionReporter.ShowExceptionReportWindow(this, Error);
		}
	}
}

/*
 * Drives a window that produces a DVD image for the owning job window's job and then either burns
 * it to a chosen drive or copies it into an empty folder. Loading the window subscribes to drive
 * and report events and starts the report maker; when it reports completion, DoBurn runs against
 * the combo box selection. Drive-letter items plus a final save-to-folder entry fill the combo
 * box, and disc insert or remove events on any known drive rebuild it. A burn refused for a
 * retryable drive status sets m_retryBurn so that a disc inserted into the selected drive starts
 * the burn again. The public setters re-post themselves through the dispatcher, so report and
 * burner callbacks can call them from any thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.ComponentModel;
using System.Collections.Specialized;

using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Video;
using TaldaVo.ConnectLink.Gui;
using TaldaVo.ConnectLink.Gui.Windows;
using TaldaVo.ConnectLink.Gui.Dialogs;
using ConnectLink.Windows;
using ConnectLink.Hardware;
using TaldaVo.ConnectLink.Common.Video.DvdUtilities;
using System.Collections.ObjectModel;
using IMAPI2.Interop;


namespace ConnectLink.Controls
{
	/// <summary>
	/// Interaction logic for BurnCdDetails.xaml
	/// </summary>
	public partial class BurnCdDetails : Window
	{
		/// <summary>
		/// Supplied by the constructor or created on load; its Status decides whether content must
		/// be generated before burning.
		/// </summary>
		private DvdReportMaker m_reportMaker;
		/// <summary>
		/// Set only while a burn runs; non-null means a burn is in progress, which the closing
		/// handler and CancelBurn rely on.
		/// </summary>
		private DvdBurner m_burner;
		/// <summary>
		/// Localized label of the last combo box entry, compared by value to tell the folder option
		/// apart from drive letters.
		/// </summary>
		private readonly string m_saveToFolderText;
	    private HardwareManager m_hardwareManager;
	    /// <summary>
	    /// Drive selected in the combo box; only this drive's insert event can retry a burn.
	    /// </summary>
	    private CdDvdDrive m_currentdrive = null;
        /// <summary>
        /// Armed by DoBurn for drive states a new disc might fix, and cleared once a retry is
        /// queued.
        /// </summary>
        private Boolean m_retryBurn;
        /// <summary>
        /// Owner window; it supplies the job, is the parent of alerts, and its Closing event is
        /// watched while this window is loaded.
        /// </summary>
        private JobWindow m_jobWindow;

        /// <summary>
        /// Registered under the name of its property, ComposeTotalProgress, which the progress bar
        /// binds to.
        /// </summary>
        public static readonly DependencyProperty TotalProgressProperty =
            DependencyProperty.Register("ComposeTotalProgress", typeof(Int32), typeof(BurnCdDetails), new UIPropertyMetadata(0));

        /// <summary>
        /// Progress percentage shown by the bound progress bar; write it through SetTotalProgress
        /// from non-UI threads.
        /// </summary>
        public int ComposeTotalProgress
        {
            get { return (Int32)GetValue(TotalProgressProperty); }
            set { SetValue(TotalProgressProperty, value); }
        }

	    private Collection<CdDvdDrive> m_knownDrives;


		public BurnCdDetails(JobWindow jobWindow, DvdReportMaker maker)
		{
			//this makes the contents use a plain binding, rather than the default binding to the window - this may need to be set on multiple windows
			//this is needed for locale updating to work
			this.DataContext = this;

			this.Owner = jobWindow;

			InitializeComponent();
			
			m_reportMaker = maker;
            m_hardwareManager = AppLauncher.Instance.HardwareManager;
            // Drives are connected here so CdDvdDrives is filled before self_Loaded subscribes to
            // them.
            m_hardwareManager.ConnectCdDvdDrives();

            m_jobWindow = jobWindow;

            m_saveToFolderText = LocaleSelector.Instance.Strings["DVDSaveToFolder"];
		}

		public void CancelBurn()
		{
			// Callable from any thread; off the UI thread the call is queued on the dispatcher and
			// returns at once, before anything is cancelled.
			if (!Status.Dispatcher.CheckAccess())
			{
				Status.Dispatcher.BeginInvoke(new CancelBurnDelegate(CancelBurn));
				return;
			}

			// Generation is cancelled only while no image exists yet, so a finished image stays
			// reusable by a later Burn click.
			if (m_reportMaker != null && m_reportMaker.Status != DvdReportMaker.DvdReportProgressStatus.DvdImageCreated)
			{
				m_reportMaker.CancelProcessJob();
			}

			if (m_burner != null)
			{
				m_burner.CancelBurn();
			}
		}



		/// <summary>
		/// Rebuilds the list from the burners found now, keeping the previous selection when that
		/// drive is still listed and otherwise selecting index 0. Example: "E:" selected, discs
		/// change, and only "D:" and "E:" remain, so "E:" stays selected; if "E:" is gone, "D:" is
		/// chosen, or the folder entry when no burner exists.
		/// </summary>
		public void LoadDriveComboBox()
		{
			if (!Status.Dispatcher.CheckAccess())
			{
				Status.Dispatcher.BeginInvoke(new LoadDriveComboBoxDelegate(LoadDriveComboBox));
				return;
			}

			string selected = string.Empty;
			bool found = false;

			if (comboDestination.Items.Count > 0 && comboDestination.SelectedIndex >= 0)
			{
				selected = (string)comboDestination.SelectedItem;
			}

			comboDestination.Items.Clear();

		    foreach (DvdBurner.DvdBurnerDeviceInfo dvdInfo in DvdBurner.GetDvdBurnerDeviceInfo())
		    {
		        var drive = string.Format("{0}:", dvdInfo.DriveLetter);
		        comboDestination.Items.Add(drive);
                if (drive == selected) { found = true; }
		    }

			// The folder entry is always added last, so the list is never empty and index 0 is
			// always valid.
			comboDestination.Items.Add(m_saveToFolderText);

			if (found && !string.IsNullOrEmpty(selected))
			{
				comboDestination.SelectedItem = selected;
			}
			else
			{
				comboDestination.SelectedIndex = 0;
			} 
		}

		/// <summary>
		/// Handlers are removed from the same drive objects they were added to, which is why the
		/// list of hooked drives is kept.
		/// </summary>
		private void UnhookDriveEvents()
		{
			if (m_knownDrives != null)
			{
				foreach (CdDvdDrive drive in m_knownDrives)
				{
					drive.DiscInserted -= new EventHandler<EventArgs>(drive_DiscInserted);
					drive.DiscRemoved -= new EventHandler<EventArgs>(drive_DiscRemoved);
				}
			}

			m_knownDrives = null;
		}

		/// <summary>
		/// Unhooking first keeps a drive from getting two handlers when the drive collection
		/// changes and this runs again.
		/// </summary>
		private void HookUpDriveEvents()
		{
			UnhookDriveEvents();

			m_knownDrives = new Collection<CdDvdDrive>();

			foreach (CdDvdDrive drive in m_hardwareManager.CdDvdDrives)
			{
				m_knownDrives.Add(drive);

				drive.DiscInserted += new EventHandler<EventArgs>(drive_DiscInserted);
				drive.DiscRemoved += new EventHandler<EventArgs>(drive_DiscRemoved);
			}
		}

		/// <summary>
		/// Removes the retry handlers but leaves m_currentdrive set; updateDrive replaces it.
		/// </summary>
		private void closeCurrentDrive()
		{
			if (m_currentdrive != null)
			{
				m_currentdrive.DiscInserted -= new EventHandler<EventArgs>(drive_discInserted);
				m_currentdrive.DiscRemoved -= new EventHandler<EventArgs>(drive_discRemoved);
			}
		}

		private void updateDrive(CdDvdDrive drive)
		{
			closeCurrentDrive();

			m_currentdrive = drive;
			if (m_currentdrive != null)
			{
				m_currentdrive.DiscInserted += new EventHandler<EventArgs>(drive_discInserted);
				m_currentdrive.DiscRemoved += new EventHandler<EventArgs>(drive_discRemoved);
			}
		}

		/// <summary>
		/// Busy state: Burn hidden, Cancel shown, counters cleared and the spinner running;
		/// StopProgress is its exact reverse.
		/// </summary>
		private void ResetProgress()
		{
			SetTotalProgress(0);
			SetTotalCount(string.Empty);
			SetPercentText(string.Empty);
			Burn.Visibility = Visibility.Collapsed;
			Cancel.Visibility = Visibility.Visible;
			progress_circular.StartAnimation();
		}



    void StopProgress()
    {
      SetTotalProgress(0);
      SetTotalCount(string.Empty);
      SetPercentText(string.Empty);
      Burn.Visibility = Visibility.Visible;
      Cancel.Visibility = Visibility.Collapsed;
      progress_circular.StopAnimation();
    }


		/// <summary>
		/// Takes a locale key, not display text; an empty key clears the status, and any exception,
		/// such as a missing key, is swallowed.
		/// </summary>
		public void SetStatusText(string localeKey)
		{
			try
			{
				if (!Status.Dispatcher.CheckAccess())
				{
					Status.Dispatcher.BeginInvoke(new SetStatusTextDelegate(SetStatusText), localeKey);
					return;
				}
				
				Status.Text = !string.IsNullOrEmpty(localeKey) ? LocaleSelector.Instance.Strings[localeKey] : string.Empty;
			}
			catch (Exception)
			{
			}
		}

		public void SetTotalCount(string text)
		{
			try
			{
				if (!tbTotalCount.Dispatcher.CheckAccess())
				{
					tbTotalCount.Dispatcher.BeginInvoke(new SetStatusTextDelegate(SetTotalCount), text);
					return;
				}

				tbTotalCount.Text = !string.IsNullOrEmpty(text) ? text : string.Empty;
			}
			catch (Exception)
			{
			}
		}

		public void SetPercentText(string text)
		{
			try
			{
				if (!StatusPercent.Dispatcher.CheckAccess())
				{
					StatusPercent.Dispatcher.BeginInvoke(new SetStatusTextDelegate(SetPercentText), text);
					return;
				}

				StatusPercent.Text = !string.IsNullOrEmpty(text) ? text : string.Empty;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Re-posts itself to the window's dispatcher, because the dependency property may only be
		/// set on the UI thread.
		/// </summary>
		public void SetTotalProgress(int i)
		{
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.BeginInvoke(new SetProgressDelegate(SetTotalProgress), i);
				return;
			}

			this.ComposeTotalProgress = i;
		}
	
		/// <summary>
		/// Generates content only when no image exists; otherwise it burns right away, so a second
		/// Burn click after success or a cancelled burn reuses the image.
		/// </summary>
		private void CreateReport()
		{
      if ( m_jobWindow == null ) return;

      if ( m_reportMaker.Status != DvdReportMaker.DvdReportProgressStatus.DvdImageCreated )
      {
        ResetProgress();
        tbCurrentAction.Text = LocaleSelector.GetValue("DVDGenerateContent");
        m_reportMaker.ProcessJobTitles();
      }
      else
      {
				DoBurn();
      }
		}

		/// <summary>
		/// Runs on the UI thread: from the Burn click, report completion or a queued retry after a
		/// disc is inserted.
		/// </summary>
		private void DoBurn()
		{		
			ResetProgress();
			tbCurrentAction.Text = LocaleSelector.GetValue("DVDBurnContent");

	    string selectedDriveInfo = comboDestination.SelectedItem.ToString();

	    // The folder path copies the finished image into an empty folder the user picks instead of
	    // writing to a disc.
	    if (m_saveToFolderText.Equals(selectedDriveInfo))
	    {
				// Open a folder selection dialog.
				string destination = FolderSelectDialog.ShowFolderSelectDialog(
					new WindowInteropHelper(Window.GetWindow(this)).Handle,
					LocaleSelector.Instance.Strings["DVDSelectEmptyFolder"]);

				if (!string.IsNullOrEmpty(destination))
				{
					// A folder holding any file or subfolder is refused, so copied files never mix
					// with existing ones.
					if (Directory.GetFiles(destination).Length != 0 || Directory.GetDirectories(destination).Length != 0)
					{ 
						Alert.ShowMessage(m_jobWindow, "Error", "DVDSelectEmptyFolder");
						Cancel.Visibility = Visibility.Collapsed;
            Burn.Visibility = Visibility.Visible;
						StopProgress();
					}
					else
					{
						CopyFolder(m_reportMaker.DvdBuilder.DvdImageFolder, destination);

            // Opens the copied VIDEO_TS.IFO when the shell query fills a display name, otherwise
            // the folder; any exception from the query or the launch also falls back to opening
            // the folder.
            try
						{
							NativeMethods.SHFILEINFO shFileInfo = new NativeMethods.SHFILEINFO();
							NativeMethods.SHGetFileInfo(
								Path.Combine(destination, "VIDEO_TS\\VIDEO_TS.IFO"),
								NativeMethods.FILE_ATTRIBUTE.FILE_ATTRIBUTE_NORMAL,
								ref shFileInfo,
								(uint)System.Runtime.InteropServices.Marshal.SizeOf(shFileInfo),
								NativeMethods.SHGFI.SHGFI_USEFILEATTRIBUTES | NativeMethods.SHGFI.SHGFI_TYPENAME);

							// ignore the return value since it's not the windows registered application type
							System.Diagnostics.Process.Start(
								!string.IsNullOrEmpty(shFileInfo.szDisplayName) ?
									Path.Combine(destination, "VIDEO_TS\\VIDEO_TS.IFO") : destination);
						}
						catch (Exception)
						{
							System.Diagnostics.Process.Start(destination);
						}

						// The window closes after a successful copy; any exception from Close is
						// ignored.
						try { this.Close(); }
						catch { }
					}
				}
				else
				{
					StopProgress();
				}
	    }
	    else
	    {
				m_burner = new DvdBurner();
        // Default used when no enumerated burner has the selected letter: its DeviceNotReady
        // status yields the not-ready error and arms a retry.
        DvdBurner.DvdBurnerDeviceInfo dvdInfo = new DvdBurner.DvdBurnerDeviceInfo { DriveLetter = selectedDriveInfo[0], Status = DvdBurner.DvdBurnerDeviceStatus.DeviceNotReady, RecorderId = "" };

		    // The selected item is a string such as "E:", so its first character is matched
		    // against each device's drive letter; if several match, the last wins.
		    foreach (DvdBurner.DvdBurnerDeviceInfo info in
		        DvdBurner.GetDvdBurnerDeviceInfo()
		            .Where(info => selectedDriveInfo[0] == info.DriveLetter))
		    {
		        dvdInfo = info;
		    }

				string error = string.Empty;
				bool notify = false;

				// Only ValidMedia starts a burn; each other listed status builds an error for the
				// alert, and all but DvdBurnerNotPresent arm m_retryBurn so a newly inserted disc
				// retries.
				switch (dvdInfo.Status)
				{
					case DvdBurner.DvdBurnerDeviceStatus.NonBlankMedia:
						error = LocaleSelector.FormatString("DVDNonBlankMedia", dvdInfo.DriveLetter);
						m_retryBurn = true;
						break;
					case DvdBurner.DvdBurnerDeviceStatus.DvdBurnerNotPresent:
						error = LocaleSelector.FormatString("DVDDvdBurnerNotPresent", dvdInfo.DriveLetter);
						m_retryBurn = false;
						break;
					case DvdBurner.DvdBurnerDeviceStatus.DeviceNotReady:
						m_retryBurn = true;
						error = LocaleSelector.FormatString("DVDDeviceNotReady", dvdInfo.DriveLetter);
						break;
					case DvdBurner.DvdBurnerDeviceStatus.InvalidMedia:
						m_retryBurn = true;
						error = LocaleSelector.FormatString("DVDInvalidMedia", dvdInfo.DriveLetter);
						break;
					case DvdBurner.DvdBurnerDeviceStatus.NoMedia:
						m_retryBurn = true;
						error = LocaleSelector.FormatString("DVDNoMedia", dvdInfo.DriveLetter);
						break;
					case DvdBurner.DvdBurnerDeviceStatus.ReadOnlyMedia:
						m_retryBurn = true;
						error = LocaleSelector.FormatString("DVDDriveLetter", dvdInfo.DriveLetter);
						break;
					case DvdBurner.DvdBurnerDeviceStatus.MediaBusy:
						m_retryBurn = true;
						error = LocaleSelector.FormatString("DVDMediaBusy", dvdInfo.DriveLetter);
						break;
					case DvdBurner.DvdBurnerDeviceStatus.ValidMedia:
						notify = true;
						m_retryBurn = false;
						break;
				}

				if (notify)
				{
					SetStatusText("DVDBurning");
					// Handlers are attached before BurnDvd so no progress or completion event is
					// missed; the completion handler detaches them again.
					m_burner.OnDvdBurnerProgress += new DvdBurner.DvdBurnerProgress(m_burner_OnDvdBurnerProgress);
					m_burner.OnDvdBurnerComplete += new DvdBurner.DvdBurnerComplete(m_burner_OnDvdBurnerComplete);
					m_burner.SetToolsFolder(Path.Combine(Utilities.ApplicationPath, "VideoTools"));
					m_burner.BurnDvd(dvdInfo, m_reportMaker.DvdBuilder);
				}
				else
				{
					StopProgress();
					SetStatusText(dvdInfo.Status.GetLocalizationKey());
					Alert.ShowMessage(m_jobWindow, "Error", error);
				}
			}
		}

		/// <summary>
		/// Runs in two passes: the first counts files and folders without copying, and the second
		/// copies and reports progress as a share of that count.
		/// </summary>
		private void CopyFolder(string src, string dest)
		{
			int totalItems = CopyFolderUtility(src, dest, true, 0, 0);
			CopyFolderUtility(src, dest, false, 0, totalItems);
		}

		private int CopyFolderUtility(string src, string dest, bool doCountOnly, int itemsDone, int totalItems)
		{
			// In the counting pass totalItems carries the running count in and the return value
			// carries it out; in the copy pass itemsDone does. Example: 2 files and 1 subfolder
			// holding 3 files count to 6; copying then reports 16, 33, 50 for the subfolder, then
			// 66, 83 and 100.
			int newItemsDone = doCountOnly ? totalItems : itemsDone;

			string[] files = Directory.GetFiles(src);
			foreach (string file in files)
			{
				newItemsDone++;

				if (!doCountOnly)
				{
					SetTotalProgress(100 * newItemsDone / totalItems);

					string name = Path.GetFileName(file);
					if (name != null) { File.Copy(file, Path.Combine(dest, name)); }	
				}
			}

			string[] folders = Directory.GetDirectories(src);
			foreach (string folder in folders)
			{
				newItemsDone++;

				string name = Path.GetFileName(folder);
				if (name != null)
				{
					string dest_sub = Path.Combine(dest, name);

					if (!doCountOnly)
					{
						DirectoryEx.CreateDirectory(dest_sub);
						SetTotalProgress(100 * newItemsDone / totalItems);
						newItemsDone = CopyFolderUtility(folder, dest_sub, false, newItemsDone, totalItems);
					}
					else
					{
						// The counting recursion passes the running count as totalItems, so the
						// subfolder's items add to it.
						newItemsDone = CopyFolderUtility(Path.Combine(src, folder), dest_sub, true, 0, newItemsDone);
					}
				}
			}

			return newItemsDone;
		}

		private void Burn_Click(object sender, RoutedEventArgs e)
		{
			CreateReport();
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			CancelBurn();
		}

		/// <summary>
		/// Called when drives are added or removed, so newly attached drives also report disc
		/// changes.
		/// </summary>
		private void CdDvdDrives_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			HookUpDriveEvents();
		}

		/// <summary>
		/// Any known drive's disc change rebuilds the list, as burner status and drive letters may
		/// differ.
		/// </summary>
		private void drive_DiscRemoved(object sender, EventArgs e)
		{
			LoadDriveComboBox();
		}


		private void drive_DiscInserted(object sender, EventArgs e)
		{
			LoadDriveComboBox();
		}

    /// <summary>
    /// Disc removal on the selected drive needs no action; only insertion can trigger a retry.
    /// </summary>
    private void drive_discRemoved(object sender, System.EventArgs e)
    {

    }

    private void drive_discInserted(object sender, System.EventArgs e)
    {
			// Clearing the flag first ensures one insert queues one retry; the burn itself runs on
			// the dispatcher because the event may arrive on another thread.
			if (m_retryBurn)
			{
				m_retryBurn = false;
				this.Dispatcher.BeginInvoke(new DoBurnDelegate(DoBurn));
			}
		}

		/// <summary>
		/// Tracks a drive for retries only when a CdDvdDrive's DriveName equals the chosen item
		/// text; the folder entry and unmatched items leave the current drive unchanged.
		/// </summary>
		private void comboDestination_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
		    if (e.AddedItems.Count <= 0) return;
		    if ((string)e.AddedItems[0] == m_saveToFolderText) return;
		    foreach (CdDvdDrive cdDvdDrive in m_hardwareManager.CdDvdDrives
		        .Where(cdDvdDrive => cdDvdDrive.DriveName == (string)e.AddedItems[0]))
		    {
		        updateDrive(cdDvdDrive);
		        return;
		    }
		}

		/// <summary>
		/// Order matters: drive events and the drive list are set up first, then the report maker
		/// is created if none was passed, subscribed, and content generation starts.
		/// </summary>
		private void self_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			m_hardwareManager.CdDvdDrives.CollectionChanged += new NotifyCollectionChangedEventHandler(CdDvdDrives_CollectionChanged);
            m_jobWindow.Closing += new System.ComponentModel.CancelEventHandler(this.HandleClosingEvent);

			HookUpDriveEvents();
            LoadDriveComboBox();

			if (m_reportMaker == null)
			{
				m_reportMaker = new DvdReportMaker(
					m_jobWindow.Job,
					Path.Combine(AppLauncher.Instance.ConnectLinkPath, "VideoTools"),
                    Utilities.GetAppTempDirectoryPath(),
					CultureInfo.CurrentCulture); 
			}

			m_reportMaker.OnDvdReportProgress += new DvdReportMaker.DvdReportProgress(reportMaker_OnDvdReportProgress);
			m_reportMaker.OnDvdReportComplete += new DvdReportMaker.DvdReportComplete(reportMaker_OnDvdReportComplete);

			CreateReport();
		}

		/// <summary>
		/// Reverses every subscription from self_Loaded and cancels any running work, so drives and
		/// the owner no longer call into a closed window.
		/// </summary>
		private void self_Unloaded(object sender, RoutedEventArgs e)
		{
			CancelBurn();
			closeCurrentDrive();
			UnhookDriveEvents();
			m_hardwareManager.CdDvdDrives.CollectionChanged -= new NotifyCollectionChangedEventHandler(CdDvdDrives_CollectionChanged);
            m_jobWindow.Closing -= new System.ComponentModel.CancelEventHandler(this.HandleClosingEvent);
		}

        /// <summary>
        /// Asks only while a burn runs: answer 0 cancels the burn and lets the owner close, any
        /// other answer stops the closing; when the sender is AppLauncher the alert gets no owner
        /// window.
        /// </summary>
        private void HandleClosingEvent(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_burner != null)
            {
                if (Alert.ShowMessage(sender is AppLauncher ? null : m_jobWindow, "Error", "DVDCancelBurnOnClose", "Yes", "Cancel") == 0)
                {
                    CancelBurn();
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

		/// <summary>
		/// Completion arrives twice: TitlesProcessed leads to FinalizeJob, whose own completion
		/// moves on to the burn step.
		/// </summary>
		private void reportMaker_OnDvdReportComplete(object sender, DvdReportMaker.DvdReportCompleteEventArgs args)
		{
			if (args.Error != null)
			{
				SetStatusText("DVDReportError");
				// The status is set before the error is rethrown to the caller that raised the
				// event.
				throw args.Error;
			}

			if (args.Status == DvdReportMaker.DvdReportProgressStatus.Cancelled)
			{
				StopProgress();
				return;
			}

			if (args.Status == DvdReportMaker.DvdReportProgressStatus.TitlesProcessed)
			{
				m_reportMaker.FinalizeJob();
				return;
			}

      if ( m_reportMaker != null )
      {
        // Bookmarks behind features that failed are deselected so they drop out of the job's
        // selection.
        if ( m_reportMaker.FailedFeatures.Count > 0 )
        {
          Alert.ShowMessage( m_jobWindow, "Error", "DVDProcessError" );
          // loop all bookmarks and flag them as unselected
          foreach ( DvdFeature feature in m_reportMaker.FailedFeatures )
          {
            if ( feature.Data is Bookmark )
            {
              (feature.Data as Bookmark).IsSelected = false;
            }
          }
        }
			// Handlers are detached before burning so a later CreateReport with a finished image
			// goes straight to DoBurn without more report events.
			m_reportMaker.OnDvdReportProgress -= new DvdReportMaker.DvdReportProgress(reportMaker_OnDvdReportProgress);
			m_reportMaker.OnDvdReportComplete -= new DvdReportMaker.DvdReportComplete(reportMaker_OnDvdReportComplete);

			DoBurn();
      }
		}

		private void m_burner_OnDvdBurnerComplete(object sender, DvdBurner.DvdBurnerCompleteEventArgs args)
		{
			Cancel.Visibility = Visibility.Collapsed;
      Burn.Visibility = Visibility.Visible;

			// The burner is detached and dropped here, which ends the in-progress state seen by
			// HandleClosingEvent and CancelBurn.
			m_burner.OnDvdBurnerProgress -= new DvdBurner.DvdBurnerProgress(m_burner_OnDvdBurnerProgress);
			m_burner.OnDvdBurnerComplete -= new DvdBurner.DvdBurnerComplete(m_burner_OnDvdBurnerComplete);
			m_burner = null;

			if (args.Status != DvdBurner.DvdBurnerCompletionStatus.BurnCancelled)
			{
				if (args.Status == DvdBurner.DvdBurnerCompletionStatus.BurnError)
				{
					SetStatusText("DVDBurnError");
					SetTotalProgress(0);

					if (args.ErrorInfo is IMAPIException)
					{
						SetStatusText("DVDImapiError");						

						// The error dialog is queued on the dispatcher, so this handler returns
						// before the dialog opens.
						Dispatcher.BeginInvoke((Action)(() =>
						{
							DvdError dvdErro = new DvdError(args.ErrorInfo as IMAPIException);
							dvdErro.ShowDialog();
						}));
					}
					else
					{
						// Errors other than IMAPIException are rethrown wrapped, so StopProgress
						// below runs only on the IMAPI path.
						throw new Exception(
							"BurnCdDetails.DoBurn - An internal exception occurred while burning the DVD.", args.ErrorInfo);
					}

					StopProgress();
				}
				else
				{
					SetStatusText("DVDBurnSuccess");
					StopProgress();

					Alert.ShowMessage(m_jobWindow, "Success", "DVDSuccess");
				}

				return;
			}
			else
			{
				SetStatusText("DVDBurnCancelled");
				SetTotalProgress(0);
			}
		}

		private void m_burner_OnDvdBurnerProgress(object sender, DvdBurner.DvdBurnerProgressEventArgs args)
		{
			SetStatusText(args.CurrentAction.GetLocalizationKey());

			// Progress is the share of sectors written since the start address. Example: StartLba
			// 0, LastWrittenLba 1000 and SectorCount 4000 give 25; a last address below the start
			// is shown as 0.
			double percent = 100d * (args.LastWrittenLba - args.StartLba) / args.SectorCount;
			if (percent < 0)
			{
				percent = 0;
			}

			SetTotalProgress((int)percent);
			SetTotalCount(
				string.Format("{0} ({1})",
					LocaleSelector.GetValue("DVDRemainingTime"),
					args.RemainingTime));
		}

		/// <summary>
		/// Shows overall percent, item counter such as "3/10" and the current item's own percent in
		/// separate controls.
		/// </summary>
		private void reportMaker_OnDvdReportProgress(object sender, DvdReportMaker.DvdReportProgressEventArgs args)
		{
			SetStatusText(args.Status.GetLocalizationKey());
			SetTotalProgress(args.TotalProgressPct);
			SetTotalCount(
				string.Format("{0} ({1}/{2})", LocaleSelector.GetValue("DVDItem"), args.ItemsCompleted, args.TotalItems));

			SetPercentText(string.Format("{0}%", args.CurrentItemProgressPct));
		}

		/// <summary>
		/// Win32 shell declarations used only by the folder copy path to query the copied
		/// VIDEO_TS.IFO.
		/// </summary>
		internal static class NativeMethods
		{
			public static class SHGFI
			{
				public const uint SHGFI_TYPENAME = 0x000000400;
				public const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
			}

			public static class FILE_ATTRIBUTE
			{
				public const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
			}

			/// <summary>
			/// Sequential layout with fixed-size string fields so the struct marshals like the
			/// native shell structure.
			/// </summary>
			[StructLayout(LayoutKind.Sequential)]
			public struct SHFILEINFO
			{
				public IntPtr hIcon;
				public int iIcon;
				public uint dwAttributes;
				[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
				public string szDisplayName;
				[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
				public string szTypeName;
			}

			[DllImport("shell32.dll")]
			public static extern IntPtr SHGetFileInfo(
				string pszPath,
				uint dwFileAttributes,
				ref SHFILEINFO psfi,
				uint cbSizeFileInfo,
				uint uFlags);
		}

		/// <summary>
		/// Delegate types used by the setters and handlers above to re-post themselves through
		/// Dispatcher.BeginInvoke.
		/// </summary>
		public delegate void CancelBurnDelegate();
		public delegate void DoBurnDelegate();
		public delegate void LoadDriveComboBoxDelegate();
		public delegate void SetProgressDelegate(int i);
		public delegate void SetStatusTextDelegate(string newText);
	}
}

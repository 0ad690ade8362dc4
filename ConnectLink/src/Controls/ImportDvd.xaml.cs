/*
 * Runs a video-disc import inside a job tab: it watches one optical drive, validates the disc, the
 * job name and free space, then starts a DvdRipper copying the disc into a new timestamped folder
 * of the chosen workspace. Rip status events arrive in ripper_StatusChanged, which pushes progress
 * and results onto the UI through Dispatcher.Invoke. The ControlStatus field drives the buttons:
 * ReadyForImport, then Importing while ripping, FinalizeImport once the rip succeeds, and back to
 * ReadyForImport after FinalizeReport. FinalizeReport turns the ripped titles into a saved
 * DvdImportJob, opens it and clears the ripper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ConnectLink.Hardware;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.JobTabs;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Video;
using TaldaVo.ConnectLink.Gui.Windows;

namespace ConnectLink.Controls
{
    /// <summary>Imports the contents of a video disc as a new job.</summary>
    public partial class ImportDvd : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Stage of the import workflow; ResetControlButtons and the Import button handler branch
        /// on it, and AppClosing blocks shutdown in Importing and FinalizeImport.
        /// </summary>
        private enum ControlStatus
        {
            ReadyForImport = 0,
            FinalizeImport = 1,
            Importing = 2,
        }

        /// <summary>
        /// Typed delegates that let Dispatcher.Invoke call the single-argument UI update methods
        /// with their argument.
        /// </summary>
        private delegate void UpdateBooleanDelegate(bool value);
        private delegate void UpdateIntDelegate(int value);
        private delegate void UpdateStringDelegate(string value);
        private delegate void VoidDelegate();

        /// <summary>
        /// Drive shown by this control; its disc events are subscribed only while it is the current
        /// drive.
        /// </summary>
        private CdDvdDrive m_currentdrive;
        private DvdRipper m_ripper;
        /// <summary>
        /// True only between starting the rip and an Error, Complete or Cancelled status, and it
        /// gates the cancel button.
        /// </summary>
        private bool m_currentlyRipping;
        private string m_currentFolderName;
        private string m_discSerial;
        /// <summary>
        /// Set after the first Ripping status, so the overall progress bar's maximum is set once
        /// per rip.
        /// </summary>
        private bool m_maxItemsSet;
        /// <summary>
        /// Last title number and percentage shown; ripper_StatusChanged compares against them and
        /// touches the UI only when a value changes.
        /// </summary>
        private int m_currentTitleNumber;
        private int m_currentItemProgress;
        private ControlStatus mStatus;
        private WorkSpace mDefaultWorkspace;
        /// <summary>
        /// Job fields edited through the bound editors before the rip, then passed into the
        /// DvdImportJob.
        /// </summary>
        private readonly Job m_tempJobData = new Job();

        public event PropertyChangedEventHandler PropertyChanged;

        public ImportDvd()
        {
            InitializeComponent();

            // Pre-fills the job so the bound editors start with a name, description and empty
            // contact and address objects instead of nulls.
            m_tempJobData.StartTime = DateTime.Now;
            m_tempJobData.JobName = LocaleSelector.GetValue("DVDImportImportTitle");
            m_tempJobData.Description = "Imported";
            m_tempJobData.Customer = new Contact();
            m_tempJobData.Inspector = new Contact();
            m_tempJobData.Location = new Address();

            AdditionalDataEditor.DataContext = m_tempJobData;
            text_jobName.DataContext = m_tempJobData;
            dataItems.DataContext = m_tempJobData;
        }

        /// <summary>
        /// Bound display text; falls back to a localized "no drive" message when no drive is
        /// attached.
        /// </summary>
        public string CurrentDriveName
        {
            get
            {
                if (m_currentdrive == null)
                    return LocaleSelector.GetValue("DVDImportNoDrive");
                return m_currentdrive.DriveName;
            }
        }

        /// <summary>
        /// Checks the drive first, then whether a disc is loaded, so the text is never read from a
        /// missing drive or an empty tray.
        /// </summary>
        public string CurrentDiscName
        {
            get
            {
                if (m_currentdrive == null)
                    return LocaleSelector.GetValue("DVDImportNoDrive");
                if (!m_currentdrive.DiscIsLoaded)
                    return LocaleSelector.GetValue("DVDImportNoDisc");
                return m_currentdrive.DiscName;
            }
        }

        public bool DiscIsLoaded
        {
            get { return m_currentdrive != null && m_currentdrive.DiscIsLoaded; }
        }

        /// <summary>
        /// Detaches the disc handlers from the old drive so it no longer raises property changes on
        /// this control.
        /// </summary>
        private void closeCurrentDrive()
        {
            if (m_currentdrive != null)
            {
                m_currentdrive.DiscInserted -= drive_discInserted;
                m_currentdrive.DiscRemoved -= drive_discRemoved;
            }
        }

        /// <summary>
        /// Unhooks the previous drive before hooking the new one, so switching drives leaves one
        /// set of handlers; a null drive simply leaves nothing attached. All three bound properties
        /// are raised because each depends on the drive.
        /// </summary>
        private void updateDrive(CdDvdDrive drive)
        {
            closeCurrentDrive();
            m_currentdrive = drive;
            if (m_currentdrive != null)
            {
                m_currentdrive.DiscInserted += drive_discInserted;
                m_currentdrive.DiscRemoved += drive_discRemoved;
            }
            OnPropertyChanged("CurrentDriveName");
            OnPropertyChanged("CurrentDiscName");
            OnPropertyChanged("DiscIsLoaded");
        }

        /// <summary>
        /// Removing or inserting a disc changes only disc-dependent properties, not the drive name.
        /// </summary>
        private void drive_discRemoved(object sender, EventArgs e)
        {
            OnPropertyChanged("CurrentDiscName");
            OnPropertyChanged("DiscIsLoaded");
        }

        private void drive_discInserted(object sender, EventArgs e)
        {
            OnPropertyChanged("CurrentDiscName");
            OnPropertyChanged("DiscIsLoaded");
        }

        /// <summary>
        /// Valid only after a successful rip, because it reads m_ripper.VideoTitles; it saves the
        /// job, resets the control to ReadyForImport and then drops the ripper.
        /// </summary>
        private void FinalizeReport()
        {
            // The serial was read from the disc when the rip started.
            string serial = m_discSerial;
            // Titles sharing a VOB file are merged first so the job holds one entry per file.
            DvdImportJob importJob = new DvdImportJob(RemoveDuplicateTitles(m_ripper.VideoTitles), m_currentFolderName, m_tempJobData)
            {
                WorkSpace = mDefaultWorkspace,
                Serial = serial
            };
            importJob.Save();

            updateItemsText(string.Empty);
            updateCurrentItemText(string.Empty);
            hideProgressBars();
            group_Import.Visibility = Visibility.Collapsed;
            mStatus = ControlStatus.ReadyForImport;

            ((ICommand)CommandLibrary.Refresh).Execute("Refresh");
            AppLauncher.Instance.OpenJobWindow(importJob);
            AppLauncher.Instance.ActionHistory.CreateNewDvdImport(importJob, importJob.WorkSpace);

            // Clearing the ripper lets the Loaded and Unloaded handlers rebind the drive again;
            // ResetControlButtons then shows the ReadyForImport buttons.
            m_ripper = null;
            ResetControlButtons();
        }

        /// <summary>
        /// Validates in order (drive present, disc ready and not blank, VIDEO_TS folder present,
        /// job name filled in, enough space) and returns on the first failure with a message; only
        /// after all pass does it create the folder and start the ripper.
        /// </summary>
        private void InitiateRip()
        {
            try
            {
                if (m_currentdrive == null)
                {
                    label_messages.Text = LocaleSelector.GetValue("DVDImportNoDrive");
                    return;
                }
                // A disc that is not ready and a blank disc both get the blank-disc message.
                if (!m_currentdrive.IsDiscReady() || m_currentdrive.DiscName == CdDvdDrive.BLANK_DISC)
                {
                    label_messages.Text = LocaleSelector.GetValue("DVDImportBlankDisk");
                    return;
                }
                // A video disc is recognised by a VIDEO_TS directory at the drive root.
                if (!Directory.Exists(Path.Combine(m_currentdrive.DriveName, "VIDEO_TS")))
                {
                    label_messages.Text = LocaleSelector.GetValue("DVDImportInvalidDisc");
                    return;
                }
                if (text_jobName.Text.Length == 0)
                {
                    label_messages.Text = LocaleSelector.GetValue("DVDImportNoName");
                    return;
                }

                // An explicitly selected workspace wins; otherwise the import workspace from the
                // workspace helper is used.
                if (lbWorkspaces.SelectedItem != null)
                    mDefaultWorkspace = (WorkSpace)lbWorkspaces.SelectedItem;
                else
                    mDefaultWorkspace = AppLauncher.Instance.WorkSpaceHelper.ImportWorkSpace;

                // Compares the disc's total size with free space on the workspace's root drive;
                // equal values are refused. For example an 8 GB disc against exactly 8 GB free
                // stops here.
                long discSize = new DriveInfo(m_currentdrive.RootDirectory).TotalSize;
                long freeSpace = new DriveInfo(new DirectoryInfo(mDefaultWorkspace.Location).Root.Name).AvailableFreeSpace;
                if (discSize >= freeSpace)
                {
                    label_messages.Text = LocaleSelector.GetValue("DVDImportNotEnoughSpace");
                    return;
                }

                // Progress trackers are reset so the first Ripping status of this rip sets the bar
                // maximum and shows the first title and percentage.
                m_maxItemsSet = false;
                m_currentTitleNumber = 0;
                m_currentItemProgress = 0;
                label_messages.Text = string.Empty;
                text_allTasks.Visibility = Visibility.Visible;

                // Each import gets its own folder under the workspace, named from the current time
                // down to the second.
                string folder = Path.Combine(mDefaultWorkspace.Location, DateTime.Now.ToString("yyyy-MM-dd@hh-mm-ss"));
                m_currentFolderName = folder;
                if (!Directory.Exists(folder))
                    DirectoryEx.CreateDirectory(folder);

                // The disc ID is read now, while the disc is present, and kept for FinalizeReport.
                m_discSerial = Utilities.GetDVDUniqueID(new DriveInfo(m_currentdrive.DriveName));
                m_ripper = new DvdRipper();
                m_ripper.SetToolsFolder(Path.Combine(AppLauncher.Instance.ConnectLinkPath, "VideoTools"));

                group_Import.IsEnabled = true;
                text_allTasks.Text = LocaleSelector.GetValue("DVDImportImporting");
                text_allTasks.InvalidateVisual();
                dock_Import.Visibility = Visibility.Visible;
                progress_circular.Visibility = Visibility.Visible;

                // The flag and the handler are set before RipDvdContents starts, so no status
                // event is missed and cancel is honoured from the first event.
                m_currentlyRipping = true;
                m_ripper.OnStatusChanged += ripper_StatusChanged;
                m_ripper.RipDvdContents(m_currentdrive.RootDirectory, folder, false);

                label_messages.Text = LocaleSelector.GetValue("DVDImportWaitingMessage");
                // The status changes only after the ripper has been started; if starting throws,
                // the catch below puts the control back into the ReadyForImport state.
                mStatus = ControlStatus.Importing;
                button_cancelRip.IsEnabled = true;
                button_cancelRip.Visibility = Visibility.Visible;
                button_import.IsEnabled = false;
                button_import.Visibility = Visibility.Collapsed;
                group_Import.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                // Any failure during setup is logged and shown with the exception message, then
                // unsuccessfulImport restores the buttons and shows the error icon.
                new ClassLogger(LoggingLibrary.ConnectLink, "ImportDvd").CreateLogEntry(ex, "InitiateRip", "Exception caught in InitiateRip", string.Empty);
                string errText = LocaleSelector.GetValue("DVDImportError") + Environment.NewLine + ex.Message;
                Dispatcher.Invoke(new Action(() => UpdateAllTasksText(errText)));
                Dispatcher.Invoke(new VoidDelegate(unsuccessfulImport));
            }
        }

        /// <summary>
        /// Every control update here goes through Dispatcher.Invoke so it runs on the control's
        /// dispatcher thread whichever thread raised the event. Each status is handled in its own
        /// branch and returns.
        /// </summary>
        private void ripper_StatusChanged(object sender, DvdRipper.DvdRipperStatusChangedEventArgs args)
        {
            // On Error the texts are cleared, a generic error message is shown and the ripper's
            // error text, if any, is added to the overall task text.
            if (args.Status == DvdRipper.DvdRipperStatus.Error)
            {
                m_currentlyRipping = false;
                Dispatcher.Invoke(new UpdateBooleanDelegate(UpdateGroupImportEnabled), false);
                Dispatcher.Invoke(new UpdateStringDelegate(UpdateAllTasksText), string.Empty);
                Dispatcher.Invoke(new UpdateStringDelegate(updateCurrentItemText), string.Empty);
                Dispatcher.Invoke(new UpdateStringDelegate(updateItemsText), string.Empty);
                Dispatcher.Invoke(new UpdateStringDelegate(UpdateMessageText), LocaleSelector.GetValue("DVDImportError"));
                Dispatcher.Invoke(new VoidDelegate(hideProgressBars));

                string errText = LocaleSelector.GetValue("DVDImportError") + Environment.NewLine +
                                 (m_ripper.Error != null ? m_ripper.Error.Message : string.Empty);
                Dispatcher.Invoke(new Action(() => UpdateAllTasksText(errText)));
                return;
            }

            // Complete ends the subscription and picks the finish path from the ripper's Error:
            // none leads to FinalizeImport, otherwise back to ReadyForImport with the error icon.
            if (args.Status == DvdRipper.DvdRipperStatus.Complete)
            {
                m_ripper.OnStatusChanged -= ripper_StatusChanged;
                m_currentlyRipping = false;
                VoidDelegate finish = m_ripper.Error == null
                    ? new VoidDelegate(successfulImport)
                    : new VoidDelegate(unsuccessfulImport);
                Dispatcher.Invoke(finish);
                return;
            }

            // Cancelled returns to ReadyForImport and shows the cancelled message.
            if (args.Status == DvdRipper.DvdRipperStatus.Cancelled)
            {
                m_currentlyRipping = false;
                Dispatcher.Invoke(new VoidDelegate(cancelledImport));
                return;
            }

            if (args.Status == DvdRipper.DvdRipperStatus.Ripping)
            {
                Dispatcher.Invoke(new UpdateStringDelegate(UpdateAllTasksText), LocaleSelector.GetValue("DVDImportRipping"));
                Dispatcher.Invoke(new VoidDelegate(showProgressBars));

                // The title count from the first Ripping event becomes the overall bar's maximum.
                if (!m_maxItemsSet)
                {
                    Dispatcher.Invoke(new UpdateIntDelegate(setupItemsProgress), args.NumberOfTitles);
                    m_maxItemsSet = true;
                }

                // For a disc with 5 titles reaching title 3, the overall bar moves to 3 of 5 and
                // the text is formatted with 3 and 5; repeated events for the same title skip this
                // block.
                if (m_currentTitleNumber != args.CurrentTitleNumber)
                {
                    m_currentTitleNumber = args.CurrentTitleNumber;
                    Dispatcher.Invoke(new UpdateIntDelegate(updateItemsProgress), args.CurrentTitleNumber);
                    Dispatcher.Invoke(new UpdateStringDelegate(updateItemsText),
                        string.Format(LocaleSelector.GetValue("DVDImportRipStatus"), args.CurrentTitleNumber, args.NumberOfTitles));
                }

                // Percentage updates are likewise sent only when the value changes, so a stream of
                // identical events costs no UI work.
                if (m_currentItemProgress != args.PercentDoneCurrentTitle)
                {
                    m_currentItemProgress = args.PercentDoneCurrentTitle;
                    Dispatcher.Invoke(new UpdateIntDelegate(updateCurrentItemProgress), args.PercentDoneCurrentTitle);
                    Dispatcher.Invoke(new UpdateStringDelegate(updateCurrentItemText),
                        string.Format(LocaleSelector.GetValue("DVDImportPercentComplete"), args.PercentDoneCurrentTitle));
                }
            }
        }

        /// <summary>
        /// Sets button visibility, enablement and caption for the current mStatus; callers must set
        /// mStatus before calling it.
        /// </summary>
        private void ResetControlButtons()
        {
            switch (mStatus)
            {
                case ControlStatus.ReadyForImport:
                    button_cancelRip.IsEnabled = false;
                    button_cancelRip.Visibility = Visibility.Collapsed;
                    button_import.IsEnabled = true;
                    button_import.Visibility = Visibility.Visible;
                    button_import.Content = LocaleSelector.GetValue("Import");
                    hideProgressBars();
                    break;

                // While importing only the cancel button is shown; the error icon and old status
                // texts are cleared.
                case ControlStatus.Importing:
                    button_cancelRip.IsEnabled = true;
                    button_cancelRip.Visibility = Visibility.Visible;
                    button_import.IsEnabled = false;
                    button_import.Visibility = Visibility.Collapsed;
                    button_import.Content = LocaleSelector.GetValue("Done");
                    error_icon.Visibility = Visibility.Collapsed;
                    clearStatusTexts();
                    break;

                // After a successful rip the Import button is shown again, captioned Done, so the
                // next click runs FinalizeReport instead of a new rip.
                case ControlStatus.FinalizeImport:
                    button_cancelRip.IsEnabled = false;
                    button_cancelRip.Visibility = Visibility.Collapsed;
                    button_import.IsEnabled = true;
                    button_import.Visibility = Visibility.Visible;
                    button_import.Content = LocaleSelector.GetValue("Done");
                    clearStatusTexts();
                    group_Import.Visibility = Visibility.Collapsed;
                    hideProgressBars();
                    break;
            }
        }

        private void clearStatusTexts()
        {
            updateCurrentItemText(string.Empty);
            UpdateAllTasksText(string.Empty);
            updateItemsText(string.Empty);
        }

        /// <summary>Merges titles that share a VOB file, keeping each distinct bookmark once.</summary>
        private static List<DvdVideoTitle> RemoveDuplicateTitles(IEnumerable<DvdVideoTitle> videoTitles)
        {
            // Maps each VOB file name to the first title that used it; later titles with the same
            // file add their bookmarks to that first title.
            var titlesByVob = new Dictionary<string, DvdVideoTitle>();

            foreach (DvdVideoTitle title in videoTitles)
            {
                DvdVideoTitle target;
                // The first title for a file is itself the target, so each of its bookmarks
                // matches itself and nothing is added; this also means the list being enumerated
                // is never modified.
                if (!titlesByVob.TryGetValue(title.VobFile, out target))
                {
                    titlesByVob.Add(title.VobFile, title);
                    target = title;
                }

                // Example: title A on VOB X with bookmarks 0s and 10s, then title B on X with 10s
                // and 20s, yields a single entry for X whose bookmarks are 0s, 10s and 20s. The
                // first title's Bookmarks list is changed in place.
                foreach (TimeSpan bookmark in title.Bookmarks)
                {
                    bool isNew = true;
                    foreach (TimeSpan existing in target.Bookmarks)
                    {
                        // Bookmarks count as equal when their total milliseconds match.
                        if (existing.TotalMilliseconds == bookmark.TotalMilliseconds)
                        {
                            isNew = false;
                            break;
                        }
                    }
                    if (isNew)
                        target.Bookmarks.Add(bookmark);
                }
            }

            // One entry per distinct VOB file; the returned order is that of the dictionary's
            // values.
            return new List<DvdVideoTitle>(titlesByVob.Values);
        }

        /// <summary>
        /// Progress values are reset to 0 as well as hidden, so the next rip does not briefly show
        /// old progress.
        /// </summary>
        private void hideProgressBars()
        {
            progress_items.Visibility = Visibility.Hidden;
            progress_items.Value = 0;
            progress_currentItem.Visibility = Visibility.Hidden;
            progress_currentItem.Value = 0;
            progress_circular.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Moves to FinalizeImport; the job is not saved until the user clicks Done.
        /// </summary>
        private void successfulImport()
        {
            mStatus = ControlStatus.FinalizeImport;
            UpdateGroupImportEnabled(false);
            label_messages.Text = LocaleSelector.GetValue("DVDImportComplete");
            ResetControlButtons();
        }

        /// <summary>
        /// Returns to ReadyForImport; the error icon is set after ResetControlButtons so the reset
        /// does not leave it hidden.
        /// </summary>
        private void unsuccessfulImport()
        {
            mStatus = ControlStatus.ReadyForImport;
            UpdateGroupImportEnabled(false);
            ResetControlButtons();
            error_icon.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Status texts are cleared before the cancelled message is written so that message is the
        /// only one left.
        /// </summary>
        private void cancelledImport()
        {
            mStatus = ControlStatus.ReadyForImport;
            ResetControlButtons();
            UpdateGroupImportEnabled(false);
            clearStatusTexts();
            UpdateMessageText(LocaleSelector.GetValue("DVDImportCanceled"));
            hideProgressBars();
            group_Import.Visibility = Visibility.Collapsed;
        }

        private void showProgressBars()
        {
            progress_items.Visibility = Visibility.Visible;
            progress_currentItem.Visibility = Visibility.Visible;
        }

        private void UpdateGroupImportEnabled(bool enabled)
        {
            group_Import.IsEnabled = enabled;
        }

        /// <summary>
        /// Setter methods update one control each and are the targets used with Dispatcher.Invoke.
        /// </summary>
        private void UpdateAllTasksText(string value)
        {
            text_allTasks.Text = value;
            text_allTasks.InvalidateVisual();
        }

        /// <summary>
        /// Value is zeroed before the new maximum is applied, so the bar starts empty for the new
        /// title count.
        /// </summary>
        private void setupItemsProgress(int maxValue)
        {
            progress_items.Value = 0;
            progress_items.Maximum = maxValue;
            progress_items.InvalidateVisual();
        }

        private void updateItemsText(string value)
        {
            text_items.Text = value;
            text_items.InvalidateVisual();
        }

        private void updateCurrentItemProgress(int value)
        {
            progress_currentItem.Value = value;
            progress_currentItem.InvalidateVisual();
        }

        private void updateCurrentItemText(string value)
        {
            text_currentItem.Text = value;
            text_currentItem.InvalidateVisual();
        }

        private void updateItemsProgress(int value)
        {
            progress_items.Value = value;
            progress_items.InvalidateVisual();
        }

        private void UpdateMessageText(string value)
        {
            label_messages.Text = value;
            label_messages.InvalidateVisual();
        }

        /// <summary>
        /// Copies the event to a local so a handler removed by another thread between the null
        /// check and the call cannot cause a null call.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The closing guard is attached every time the control loads; the drive is rebound only
        /// when no ripper exists, so returning to the tab during an import keeps the running state
        /// and buttons.
        /// </summary>
        private void dvdImportControl_Loaded(object sender, RoutedEventArgs e)
        {
            AppLauncher.Instance.Closing += AppClosing;
            if (m_ripper == null)
            {
                // The drive comes from the hosting JobTabView's ContentData; any other content
                // type gives a null drive and the "no drive" texts.
                updateDrive(((JobTabView)DataContext).ContentData as CdDvdDrive);
                mStatus = ControlStatus.ReadyForImport;
                ResetControlButtons();
            }
        }

        /// <summary>
        /// Drive handlers are released only when no ripper exists, so a rip left running keeps its
        /// drive subscriptions while the tab is hidden.
        /// </summary>
        private void dvdImportControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (m_ripper == null)
            {
                closeCurrentDrive();
                mStatus = ControlStatus.ReadyForImport;
                ResetControlButtons();
            }
            AppLauncher.Instance.Closing -= AppClosing;
        }

        /// <summary>
        /// Vetoes application shutdown with a message while a rip runs or a ripped disc still
        /// awaits Done.
        /// </summary>
        private void AppClosing(object sender, CancelEventArgs e)
        {
            if (mStatus == ControlStatus.Importing)
            {
                Alert.ShowMessage(Window.GetWindow(this), "DVDImportRippingMessage", "DVDImportRipInProgress");
                e.Cancel = true;
            }
            else if (mStatus == ControlStatus.FinalizeImport)
            {
                Alert.ShowMessage(Window.GetWindow(this), "DVDImportFinalizing", "DVDImportFinalized");
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The same button starts a rip or, after a successful rip, finalizes the job, chosen by
        /// mStatus.
        /// </summary>
        private void button_import_Click(object sender, RoutedEventArgs e)
        {
            error_icon.Visibility = Visibility.Collapsed;
            if (mStatus == ControlStatus.FinalizeImport)
                FinalizeReport();
            else
                InitiateRip();
        }

        /// <summary>
        /// Cancel is only forwarded while a rip is active; the outcome arrives later as a Cancelled
        /// status.
        /// </summary>
        private void button_cancelRip_Click(object sender, RoutedEventArgs e)
        {
            if (m_ripper != null && m_currentlyRipping)
                m_ripper.CancelRip();
        }
    }
}

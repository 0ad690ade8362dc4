using System;
using System.Windows;
using System.Windows.Controls;
using ConnectLink.ProgramSettings;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Data;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.Locale;
using static TaldaVo.ConnectLink.Common.Utilities;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Gui.Windows;


namespace ConnectLink.Windows
{
  	//////////////////////////////////////////////////////////////////

    /// <span class='selflink'>
    /// Interaction logic for Settings.xaml
    /// </span>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Signature matches SetSelectedTab, for callers that marshal it through a delegate.
        /// </summary>
        public delegate void SetSettings(TabItem tabItem);

        /// <summary>
        /// Signature matches SetCaptureEnabled.
        /// </summary>
        public delegate void SetCaptureSettings(bool enableSettings, bool enableFrameRate);

        //////////////////////////////////////////////////////////////////

        public enum TabItem
        {
            Preferences,
            Settings,
            Capture,
            DvdSettings,
            Email,
            Report,
            EquipmentLocker,
        }

        //////////////////////////////////////////////////////////////////

        private bool forceClose = false;
        
        //////////////////////////////////////////////////////////////////

        /// <span class='selflink'>
        /// constructor
        /// </span>
        public SettingsWindow()
        {
            // Hooked before InitializeComponent so errors raised while loading the window's
            // controls are reported too.
            this.Dispatcher.UnhandledException += Dispatcher_UnhandledException;
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                ReportException(ex);
            }
        }

        //////////////////////////////////////////////////////////////////

        /// <span class='selflink'>
        /// destructor
        /// </span>
        ~SettingsWindow()
        {
            // A finalizer runs on the finalizer thread and only if the dispatcher still holds no
            // reference to this handler.
            this.Dispatcher.UnhandledException -= Dispatcher_UnhandledException;
        }

        //////////////////////////////////////////////////////////////////

        /// <span class='selflink'>
        /// Force the window to close.  It normally just hides.
        /// </span>
        public void ForceClose()
        {
            forceClose = true;
            this.Close();
        }

     	//////////////////////////////////////////////////////////////////

        /// <span class='selflink'>
        /// Set the tab to display
        /// </span>
        public void SetSelectedTab(TabItem tabItem)
        {
            // Settings and Report have no case of their own and fall through to the Preferences
            // tab, as any unknown value does.
            switch (tabItem)
            {
                case TabItem.DvdSettings:
                    {
                        this.DvdSettingsTab.IsSelected = true;
                        break;
                    }

                case TabItem.Email:
                    {
                        this.EmailTab.IsSelected = true;
                        break;
                    }

                case TabItem.Capture:
                    {
                        this.CaptureTab.IsSelected = true;
                        break;
                    }

                case TabItem.EquipmentLocker:
                    {
                        this.EquipmentLockerTab.IsSelected = true;
                        break;
                    }

                default:
                    {
                        this.PreferenceTab.IsSelected = true;
                        break;
                    }
            }
        }

     	//////////////////////////////////////////////////////////////////

        /// <span class='selflink'>
        /// Set the selected Object in the dvd settings
        /// </span>
        public void SetSelectedItem(object selectedItem)
        {
            // The DVD control is only updated while its tab is showing; other calls are ignored.
            if (DvdSettingsTab.IsSelected)
            {
                dvdSetup.SetSelectedItem(selectedItem);
            }
        }

     	//////////////////////////////////////////////////////////////////

        /// <span class='selflink'>
        /// Set if settings/framerate is enabled.
        /// </span>
        public void SetCaptureEnabled(Boolean enableSettings, Boolean enableFrameRate)
        {
            // enableFrameRate is taken but not read; the frame rate combo follows enableSettings.
            videoSettings.autologQualitySlider.IsEnabled = enableSettings;
            videoSettings.userQualitySlider.IsEnabled = enableSettings;
            videoSettings.comboUserCodec.IsEnabled = enableSettings;
            videoSettings.comboUserFrameRate.IsEnabled = enableSettings;
        }

     	//////////////////////////////////////////////////////////////////

        /// <span class='selflink'>
        /// Cancel the close, and just hide it
        /// </span>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Unless ForceClose was called, closing is turned into a hide so the same instance and
            // its controls are reused, and the settings are saved on the way.
            if (!forceClose)
            {
                e.Cancel = true;
                OnHide();
            }

            base.OnClosing(e);
        }

     	//////////////////////////////////////////////////////////////////

        /// <span class='selflink'>
        /// Settings windows have been closed, save the settings
        /// </span>
        private void OnHide()
        {
            // Hidden first so IsVisibleChanged fires with false and does not snapshot state again;
            // saving happens after.
            Hide();
            captureSettings.ApplyChanges();
            AppLauncher.Instance.Registration.Serialize(Utilities.RegistrationFullPath);
            SystemData.Save();
            // Every workspace picks up the rename pattern just saved, so a changed preference
            // applies to all of them.
            foreach (WorkSpace ws in AppLauncher.Instance.WorkSpaceHelper.Workspaces)
            {
                ws.NameStyle =  SystemData.Preferences.RenameImportString;
            }
        }

        /////////////////////////////////////////////////////////////////

        /// <span class='selflink'>
        /// Handles exceptions thrown.
        /// </span>
        /// <param name="ex"></param>
        private void ReportException(Exception ex)
        {
            ClassLogger log = new ClassLogger(LoggingLibrary.SYVIVEX, "SettingsWindows");
            string message = String.Format("Unhandled SettingsWindow Exception: {0}", ex);
            log.CreateLogEntry(ex, "JobWindow.Dispatcher_UnhandledException", "Unknown Settings Window Error", message);

            try
            {
                // If the reporter itself fails, the error is sent to the application's handler on
                // the UI thread, or rethrown when already on it.
                ExceptionReporter.ReportException(ex, null);
            }
            catch (Exception)
            {
                //
                // Must do this from the UI thread...for some reason it is still running in the Dispatcher thread.
                //
                if (!Application.Current.Dispatcher.CheckAccess())
                {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<Exception, string>(((App)Application.Current).WindowReportException),
                                                          ex, null);
                    Close();
                }
                else
                {
                    Close();
                    // throw ex resets the stack trace of the original exception.
                    throw ex;
                }
            }
        }

     	//////////////////////////////////////////////////////////////////

        /// <span class='selflink'>
        /// Get the title of the selected tab + Restore_Message
        /// </span>
        private string GetHeaderText()
        {
            HeaderedContentControl selectedTab = null;
            // Returned when no tab is selected or the selected header has no TextBlock.
            String defaultString = LocaleSelector.Instance.Strings["Restore_Original"];
            

            // Loop through it to find the one selected.
            foreach (System.Windows.Controls.TabItem item in tcSettings.Items)
            {
                if (item.IsSelected)
                {
                    selectedTab = item;
                    break;
                }
            }

            // If none are selected, shouldn't be possible, but return default
            if (selectedTab == null)
            {
                return defaultString;
            }

            // Tab Headers are StackPanels
            StackPanel stackpanel = selectedTab.Header as StackPanel;

            // Headers

            if (stackpanel != null)
            {
                // Loop through the children, the first TextBlock will contain
                // The text we want.
                foreach (object child in stackpanel.Children)
                {
                    if (child is TextBlock)
                    {
                        // The first TextBlock in the header StackPanel holds the tab name that
                        // goes into the prompt.
                        return LocaleSelector.FormatString("Restore_Message", ((TextBlock) child).Text);
                    }
                }
            }
            
            return defaultString;
        }

     	//////////////////////////////////////////////////////////////////

        /// <span class='selflink'>
        /// Controls dispatched unhandled because the UI Thread will wipe out the exception
        /// Catch it here since we will have a better idea of how to handle it as a software author.
        /// </span>
        private void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            if (!e.Handled)
            {
                ReportException(e.Exception);
            }
            // Always marked handled, so no dispatcher exception from this window reaches the
            // application's handler.
            e.Handled = true;
        }

     	//////////////////////////////////////////////////////////////////

        /// <span class='selflink'>
        /// Restore Settings to its selected default
        /// </span>
        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            // Button index 1 is No; anything else counts as Yes and goes on to restore.
            if (Alert.ShowMessage(this,
                                  LocaleSelector.Instance.Strings["Restore_Defaults"],
                                  GetHeaderText(),
                                  "Yes", "No") == 1)
            {
                return;
            }

            if (DvdSettingsTab.IsSelected)
            {
                DVDTemplates deleteTemplate = null;
                DVDTemplates defaultTemplate = new DVDTemplates(LocaleSelector.Instance.Strings["Default"],
                                                                new UserDVDSettings());
                
                // Find the 'Default' setting and remove it
                foreach (DVDTemplates template in SystemData.DvdTemplates)
                {
                    // Matched by the fixed name or by the locale string the new template takes
                    // its name from.
                    if (template.Name == "Default" || template.Name == defaultTemplate.Name)
                    {
                        deleteTemplate = template;
                    }
                }

                // Remove and insert go through DvdTemplatesActual, while the search above walks
                // DvdTemplates.
                if (deleteTemplate != null && SystemData.DvdTemplatesActual.Contains(deleteTemplate))
                {
                    // Should always be true
                    SystemData.DvdTemplatesActual.Remove(deleteTemplate);
                }

                // Add it back in the first position
                SystemData.DvdTemplatesActual.Insert(0, defaultTemplate);

                // Reset the selection to our newly created setting.
                dvdSetup.SetSelectedItem(defaultTemplate);

                // Reset the default dvd type
                dvdSetup.cbDvdTvFormat.SelectedItem = DvdTvFormat.PAL;
            }
            else if (EmailTab.IsSelected)
            {
                // Populate the email settings with the defaults.
                SystemData.EmailSettings.SetDefaults();
            }
            else if (PreferenceTab.IsSelected)
            {
                // Populate the preferences with the defaults.
                SystemData.Preferences.SetDefaults();
                // An empty workspace list leaves ImportWorkSpace as it was.
                if (AppLauncher.Instance.WorkSpaceHelper.Workspaces.Count > 0)
                {
                    AppLauncher.Instance.WorkSpaceHelper.ImportWorkSpace = AppLauncher.Instance.WorkSpaceHelper.Workspaces[0];
                }

                generalSettings.SetDefaults();
            }
            else if (CaptureTab.IsSelected)
            {
                captureSettings.SetDefaults();
            }
            else if (VideoSettingsTab.IsSelected)
            {
                videoSettings.SetDefaults();
            }
            else if (EquipmentLockerTab.IsSelected)
            {
                equipLockerSetup.SetDefaults();
            }
            else if (ImportTab.IsSelected)
            {
                importSettings.SetDefaults();
            }
        }

     	//////////////////////////////////////////////////////////////////

        /// <span class='selflink'>
        /// Hide the window
        /// </span>
        private void Done_Click(object sender, RoutedEventArgs e)
        {
            OnHide();
        }

     	//////////////////////////////////////////////////////////////////

        /// <span class='selflink'>
        /// Cancel the current window, restore all settings to original
        /// valid settings
        /// </span>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Each control rolls back to the state taken by SaveState when the window was last
            // shown; OnHide then saves that restored state.
            videoSettings.CancelChanges();
            captureSettings.CancelChanges();
            generalSettings.CancelChanges();
            emailSetup.CancelChanges();
            dvdSetup.CancelChanges();
            equipLockerSetup.CancelChanges();
            importSettings.CancelChanges();

            OnHide();
        }

        /// <span class='selflink'>
        /// Save all the settings, so cancels will restore to this state.
        /// </span>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the hidden-to-shown change takes a snapshot, so Cancel returns to what was in
            // effect when the window opened.
            if ((bool)e.NewValue)
            {
                videoSettings.SaveState();
                captureSettings.SaveState();
                generalSettings.SaveState();
                emailSetup.SaveState();
                dvdSetup.SaveState();
                equipLockerSetup.SaveState();
                importSettings.SaveState();
            }
        }
    }
}

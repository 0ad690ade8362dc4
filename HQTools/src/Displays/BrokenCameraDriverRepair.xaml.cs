/*
 * A wizard page that repairs the camera driver once no devices are connected. While the page is
 * loaded, it watches HardwareManager's Squids collection, showing the unplug prompt and disabling
 * the repair button whenever any device is present. Clicking repair runs fixDrivers on a
 * thread-pool thread, which works in order: shut down any listed devices, uninstall the driver,
 * remove matching device entries, then reinstall, posting localized status text to the UI thread
 * before each step. Static fields let the static collection handlers reach the page and the
 * shutdown wait. Navigation is raised through the Back, Next and Restart events, and Back is also
 * raised after a successful reinstall.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ConnectLink.Hardware;
using TaldaVo.Common;
using TaldaVo.Squid;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Locale;
using ConnectLink.Windows;

namespace HQTools.Displays
{
    /// <summary>
    /// Prompts the user to disconnect their LT1000S, shuts it down, and removes and restores the drivers.
    /// </summary>
    public partial class BrokenCameraDriverRepair : UserControl
    {
        ///
        /// Event handler for a click on the "back" button
        ///
        public event EventHandler<EventArgs> Back;
        
        ///
        /// Event handler for a click on the "Next" button
        /// 
        public event EventHandler<EventArgs> Next;
 		
 		///
 		/// Event handler for a click on the "Restart" button
 		/// 
 		public event EventHandler<EventArgs> Restart;
 		
 		
 		/// <summary>
 		/// Path returned by TroubleshootingUtilities on load; whether the file exists decides if
 		/// the repair is offered at all.
 		/// </summary>
 		private string m_driverPath;
 		/// <summary>
 		/// Kept so Unloaded unsubscribes from the same collection instance that Loaded subscribed
 		/// to.
 		/// </summary>
 		private ObservableCollection<Squid> m_squids;
        /// <summary>
        /// Created fresh in each turnOffLt1000S call and set by squids_CollectionChanged when the
        /// collection empties; it is static because that handler is static.
        /// </summary>
        private static AutoResetEvent s_waitEvent;
        /// <summary>
        /// Lets the static squids_CollectionChangedDialog reach an instance; it holds whichever
        /// page was loaded most recently.
        /// </summary>
        private static BrokenCameraDriverRepair s_thisWindow;
 		
 		public BrokenCameraDriverRepair()
 		{
 			InitializeComponent();
 		}
 		
 		
 		///
 		/// Event handler for UserControl "Loaded"
 		/// 
 		void UserControl_Loaded(object sender, RoutedEventArgs e)
 		{
            // Must be assigned before subscribing below, because the handler dereferences it as
            // soon as the collection changes.
            s_thisWindow = this;
            m_squids = HardwareManager.Instance.Squids;
            m_squids.CollectionChanged += squids_CollectionChangedDialog;
 			new ClassLogger(LoggingLibrary.FullApplication, "BrokenCameraDriverRepair").CreateLogEntry(ErrorSeverity.Informational, "UserControl_Loaded", "Showing BrokenCameraDriverRepair wizard page", "");
 			
 			// reset visibilities
 			spRepairInstructions.Visibility = Visibility.Collapsed;
 			txtPowerOff.Visibility = Visibility.Collapsed;
            
            // When the driver file is missing, the not-found panel replaces the proceed text and
            // the repair button.
            m_driverPath = TroubleshootingUtilities.GetConexantDriverPath();
 			tbStatus.Text = string.Empty;
            if (File.Exists(m_driverPath))
            {
                spDriverNotFound.Visibility = Visibility.Collapsed;
                tbProceed.Visibility = Visibility.Visible;
                btnRepairDriver.Visibility = Visibility.Visible;
            }
            else
            {
                spDriverNotFound.Visibility = Visibility.Visible;
                tbProceed.Visibility = Visibility.Collapsed;
                btnRepairDriver.Visibility = Visibility.Collapsed;
            }
            
            // Sets the initial unplug and button state from the current device count; later
            // changes arrive through the collection handler.
            CheckLt1000Connected();
 			
 		}
 		
        private void CheckLt1000Connected()
        {
            // Collection change events may be raised off the UI thread, so the check re-posts
            // itself asynchronously to the dispatcher.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new System.Action(() => CheckLt1000Connected()));
            }
            else
            {
                // Repair is only allowed with nothing connected: with one device listed, the
                // unplug panel shows and the button is disabled.
                if (HardwareManager.Instance.Squids.Count == 0)
                {
                    spUnplug.Visibility = Visibility.Collapsed;
                    btnRepairDriver.IsEnabled = true;
                }
                else
                {
                    spUnplug.Visibility = Visibility.Visible;
                    btnRepairDriver.IsEnabled = false;
                }
            }
        }

 		/// 
 		/// Event handler for Unloaded - release event handlers
 		/// 
 		void UserControl_Unloaded(object sender, RoutedEventArgs e)
 		{
            // Stops the dialog handler; s_thisWindow still refers to this page afterwards.
            m_squids.CollectionChanged -= squids_CollectionChangedDialog;
 		}
 		
        ///
        /// Event handler for clicking "Repair Driver" button
        /// 
        void button_repairDriver_Click(object sender, RoutedEventArgs e)
        {
            // Runs on the thread pool so the UI thread stays free to process the queued status
            // updates and the collection events the shutdown wait depends on.
            ThreadPool.QueueUserWorkItem(fixDrivers);
        }
        
        void button_submitBugReport_Click(object sender, RoutedEventArgs e)
        {
            TicketSupport.SendTroubleTicket(null);
        }
 		
        /// <summary>
        /// Returns true when no devices remain listed, either immediately if none were present or
        /// after shutting them down and waiting.
        /// </summary>
        private static bool turnOffLt1000S()
        {
            if (HardwareManager.Instance.Squids.Count > 0)
            {
                s_waitEvent = new AutoResetEvent(false);
                var squids = HardwareManager.Instance.Squids;
                // Subscribes before any Shutdown call, so the collection emptying during the loop
                // still signals the event.
                squids.CollectionChanged += squids_CollectionChanged;

                var squidsCount = squids.Count;
                if (squidsCount > 0)
                {
                    // Walks from the last index down, so if Shutdown removes its item from the
                    // collection, the lower indexes still point at items not yet shut down.
                    for (int i = squidsCount - 1; i >= 0; i--)
                    {
                        squids[i].Shutdown();
                    }
                }

                // Waits at most 10 seconds; a timeout is not treated as an error, because the
                // result comes from recounting below.
                s_waitEvent.WaitOne(10000);
                squids.CollectionChanged -= squids_CollectionChanged;
                // For example, with two devices shut down but one still listed after 10 seconds,
                // this returns false and fixDrivers skips all driver steps.
                return HardwareManager.Instance.Squids.Count == 0;
            }
            else
            {
                return true;
            }
        }

        private static void squids_CollectionChangedDialog(object sender, NotifyCollectionChangedEventArgs e)
        {
            s_thisWindow.CheckLt1000Connected();
        }
        
        private static void squids_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Intermediate removals are ignored; the wait is released only when the count reaches
            // zero.
            if (HardwareManager.Instance.Squids.Count == 0)
            {
                if (s_waitEvent != null)
                {
                    s_waitEvent.Set();
                }
            }
        }

        /// <summary>
        /// Each BeginInvoke queues its UI update without waiting, so the worker moves on to the
        /// next step while the updates run in queue order on the UI thread.
        /// </summary>
        private void fixDrivers(object notUsed)
        {
            var logger = new ClassLogger(LoggingLibrary.FullApplication, "fixDrivers");
            // Locks navigation and the repair panel for the duration; the finally block undoes the
            // cursor and navigation changes.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                    txtPowerOff.Visibility = Visibility.Visible;
                    spRepairDriver.Visibility = Visibility.Visible;
                    this.Cursor = System.Windows.Input.Cursors.Wait;
                    spRepairInstructions.Visibility = Visibility.Visible;
                    spRepairButton.IsEnabled = false;
                    btnBack.IsEnabled = false;
                    btnStartOver.IsEnabled = false;

                    tbStatus.Text = LocaleSelector.Instance.Strings["Trouble_LT1000Shutdown"];
                    // Refresh forces a render pass inside this queued action, so the new text is
                    // drawn before the long step that follows it.
                    tbStatus.Refresh();
                    tbInstructions.Text = "";
                    tbInstructions.Refresh();
            }));

            try
            {
                // If devices could not be shut down, the driver steps are skipped and only the
                // repair button is re-enabled.
                if (turnOffLt1000S())
                {
                    this.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                            tbStatus.Text = LocaleSelector.Instance.Strings["Trouble_UninstallDrivers"];
                            tbStatus.Refresh();
                            tbInstructions.Text = LocaleSelector.Instance.Strings["Trouble_UninstallFollowPrompts"];
                            tbInstructions.Refresh();
                    }));

                    logger.CreateLogEntry(ErrorSeverity.Informational, "fixDrivers", "Calling UninstallConexantDrivers", "");
                    uint exitStatus;
                    TroubleshootingUtilities.UninstallConexantDrivers(out exitStatus);
                    // The exit status is logged as eight hexadecimal digits, for example
                    // 0x00000000.
                    logger.CreateLogEntry(ErrorSeverity.Informational, "fixDrivers", string.Format("UninstallConexantDrivers returned 0x{0:X8}", exitStatus), "");

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                            tbStatus.Text = LocaleSelector.Instance.Strings["Trouble_RemovingDevices"];
                            tbStatus.Refresh();
                            tbInstructions.Text = string.Empty;
                            tbInstructions.Refresh();
                    }));
                    logger.CreateLogEntry(ErrorSeverity.Informational, "fixDrivers", "Calling RemoveAllLt1000DeviceEntries", "");
                    // Returns the number of removed entries, which is only logged.
                    var num = TroubleshootingUtilities.RemoveAllDeviceEntriesWithHardwareIdsMatchingLt1000();
                    logger.CreateLogEntry(ErrorSeverity.Informational, "fixDrivers", string.Format("RemoveAllLt1000DeviceEntries removed {0} devices", num), "");

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                            tbStatus.Text = LocaleSelector.Instance.Strings["Trouble_ReinstallDrivers"];
                            tbStatus.Refresh();
                            tbInstructions.Text = LocaleSelector.Instance.Strings["Trouble_ReinstallFollowPrompts"];
                            tbInstructions.Refresh();
                    }));

                    logger.CreateLogEntry(ErrorSeverity.Informational, "fixDrivers", "Calling InstallConexantDrivers", "");
                    var succeeded = TroubleshootingUtilities.InstallConexantDrivers(out exitStatus);
                    // On success the page navigates back on the UI thread; on failure it stays put
                    // with the repair button re-enabled.
                    if (succeeded)
                    {
                        this.Dispatcher.BeginInvoke(new System.Action(onBack));
                    }
                    else
                    {
                        logger.CreateLogEntry(ErrorSeverity.Informational, "fixDrivers", "InstallConexantDrivers failed", "");
                    }
                    logger.CreateLogEntry(ErrorSeverity.Informational, "fixDrivers", string.Format("InstallConexantDrivers returned 0x{0:X8}", exitStatus), "");
                }

                // Reached only when no exception was thrown, including when the shutdown step
                // failed.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    spRepairButton.IsEnabled = true;

                }));
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, because an unhandled exception on a
                // thread-pool thread ends the process.
                logger.CreateLogEntry(ex, "fixDrivers", "FixDrivers encountered an exception", "");
            }
            finally
            {
                // Runs whether or not an exception occurred, restoring the cursor and navigation
                // and hiding the progress panel.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                    btnBack.IsEnabled = true;
                    btnStartOver.IsEnabled = true;
                    spRepairDriver.Visibility = Visibility.Collapsed;
                }));
            }
        }
 		
 		
 		///
 		/// Respond to the clicking of the "back" button on the parent control
 		/// 
 		private void onBack()
 		{
 			// Copying the delegate to a local first means a handler removed between the null check
 			// and the call cannot cause a null reference.
 			EventHandler<EventArgs> back = Back;
 			if (back != null)
 			{
 				back(this, EventArgs.Empty);
 			}
 		}
 		
 		///
 		/// Respond to the clicking of the "next" button on the parent control
 		/// 
 		private void onNext()
 		{
 			EventHandler<EventArgs> next = Next;
 			if (next != null)
 			{
 				next(this, EventArgs.Empty);
 			}
 		}
 		
 		///
 		/// Respond to the clicking of the "restart" button on the parent control
 		/// 
 		private void onRestart()
 		{
 			EventHandler<EventArgs> restart = Restart;
 			if (restart != null)
 			{
 				restart(this, EventArgs.Empty);
 			}
 		}
 		
 		///
 		/// Event handler for "back" button on the parent control
 		/// 
 		void button_back_Click(object sender, RoutedEventArgs e)
 		{
 			onBack();
 		}
 		
 		///
 		/// Event handler for "next" button on the parent control
 		/// 
 		void button_next_Click(object sender, RoutedEventArgs e)
 		{
 			onNext();
 		}
 		
 		///
 		/// Event handler for "restart" button on the parent control
 		/// 
 		void button_startover_Click(object sender, RoutedEventArgs e)
 		{
 			onRestart();
 		}
   }

    public static class ExtensionMethods
    {

        /// <summary>
        /// A shared no-op delegate passed to Invoke, so no new delegate is allocated on each call.
        /// </summary>
        private static readonly Action SEmptyDelegate = delegate { };

        public static void Refresh(this UIElement uiElement)
        {
            // Synchronous Invoke at Render priority returns only after the dispatcher has
            // processed pending work at that priority or higher, so layout and drawing of changed
            // elements happen first.
            uiElement.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, SEmptyDelegate);
        }
    }
}

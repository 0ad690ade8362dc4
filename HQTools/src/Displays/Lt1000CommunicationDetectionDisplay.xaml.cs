/*
 * Wizard page that finds the LT1000 device through HardwareManager, tries to connect to it, and
 * then shows one of three panels: success, not found, or failure with repair, firmware update and
 * bug report buttons. Loading hooks three sources of change: the Squids collection, generic device
 * add notifications and a watcher for the hardware wizard. Unloading undoes all three hooks, and
 * Dispose undoes the first and last. Whenever exactly one device is present, diagnose makes the
 * connection attempt, updates the page and raises DeviceConnected on success. A BrokenDriver flag
 * set before a driver repair makes the next load wait for both LT and camera driver notifications
 * before Proceed, Back and Start Over are enabled. Updates to the light and to the wizard notice
 * are sent to the UI thread through the Dispatcher.
 */
using System;
using System.Collections.Specialized;
using System.Threading;
using ConnectLink.Hardware;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using ConnectLink.Windows;
using TaldaVo.Squid;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common;

namespace HQTools.Displays
{
	/// <summary>
	/// Interaction logic for LT1000CommunicationDetectionDisplay.xaml
	/// </summary>
	public partial class Lt1000CommunicationDetectionDisplay : UserControl
	{
        #region Events
        public event EventHandler<EventArgs> Back;
        public event EventHandler<EventArgs> Next;
        public event EventHandler<EventArgs> Restart;
        public event EventHandler<EventArgs> DriverRepair;
        public event EventHandler<EventArgs> DeviceConnected;
        #endregion Events

        #region Fields
        /// <summary>
        /// Set once the Squids CollectionChanged handler is attached, so Unloaded and Dispose each
        /// detach it only while it is still attached.
        /// </summary>
        private bool m_eventHooked;
        /// <summary>
        /// Holds the one detected device, set only when the collection holds exactly one, and
        /// disposed and cleared when the collection empties.
        /// </summary>
        private Squid m_squid;
        /// <summary>
        /// Bit flags combined with |= and tested with &amp;. ConnectionFailed is set by a failed
        /// diagnose, and BrokenDriver is set by the driver repair button and consumed on the next
        /// load.
        /// </summary>
        [Flags]
        public enum DetectedErrors
        {
            ConnectionFailed = 0x00000001,
            BrokenDriver = 0x00000010,
        }

        /// <summary>
        /// Public, so code outside the control can read or set it; it starts with no bits set.
        /// </summary>
        public DetectedErrors m_detectedErrors = 0;
        /// <summary>
        /// Threading timer that drives Blink; its callbacks arrive off the UI thread, hence the
        /// Dispatcher step in LightSwitch.
        /// </summary>
        private Timer m_BlinkTimer;
        private HardwareWizardWatcher m_wizardWatcher;
        /// <summary>
        /// Both wait flags are set together when Loaded finds BrokenDriver, and each is cleared
        /// only by its own device notification.
        /// </summary>
        private bool m_waitingForCameraDriver;
        private bool m_waitingForLTDriver;
        private ClassLogger m_logger;

        #endregion Fields

        #region Constructors
        public Lt1000CommunicationDetectionDisplay()
		{
			InitializeComponent();
		}
		#endregion Constructors

		#region Methods
        private void button_submitBugReport_Click(object sender, RoutedEventArgs e)
        {
            // Opens the bug report flow for the LT1000 communication category, owned by the window
            // that hosts this control.
            TicketSupport.SendTroubleTicket(Window.GetWindow(this), TaldaVo.ConnectLink.Common.TroubleShootingCategory.Lt1000CommunicationIssue);
        }
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
            // The logger is created here, before NotifyGenericDevice is attached below, so the
            // handler always has it.
            m_logger = new ClassLogger(LoggingLibrary.Comm, "Lt1000CommunicationDetectionDisplay");
            m_logger.CreateLogEntry(ErrorSeverity.Debug, "UserControl_Loaded", "Showing Lt1000CommunicationDetectionDisplay wizard page", "");

            if ((m_detectedErrors & DetectedErrors.BrokenDriver) != 0)
            {
                m_waitingForCameraDriver = m_waitingForLTDriver = true;
                txtWaitingForDriver.Visibility = Visibility.Visible;
                // XOR clears the bit here only because this branch runs just when the bit is set;
                // outside this test it would toggle the bit back on.
                m_detectedErrors ^= Lt1000CommunicationDetectionDisplay.DetectedErrors.BrokenDriver;
            }

            // Attached on every load and detached again in UserControl_Unloaded.
            HardwareManager.Instance.NotifyGenericDevice += NotifyGenericDevice;
            lt1000DetailsText.Text = LocaleSelector.Instance.Strings["ConnectLink.Windows.SquidFirmwareUpdater.NoLt1000Connected"];
            TurnLightOn(false);
            // Next and Proceed start disabled; only the success path of diagnose enables them.
            btnNext.IsEnabled = false;
            btnProceed.IsEnabled = false;

            // Applies the hardware wizard's current state now, before the watcher started below
            // begins reporting changes.
            GuiReactToHardwareWizard(HardwareWizardWatcher.IsHardwareWizardPresent());

            HardwareManager.Instance.DetectSquids();
		    // With more than one device neither branch runs, so the panels keep their markup
		    // defaults until the collection changes.
		    if (HardwareManager.Instance.Squids.Count == 1)
		    {
		        m_squid = HardwareManager.Instance.Squids[0];
                panelNotFound.Visibility = Visibility.Hidden;
                btnDriverRepair.Visibility = Visibility.Hidden;
                btnFirmwareUpdate.Visibility = Visibility.Hidden;
		        gridSuccess.Visibility = Visibility.Hidden;
                gridFoundCommFailed.Visibility = Visibility.Hidden;
                // The wait flags are already set at this point, so diagnose keeps Proceed, Back
                // and Start Over disabled while a driver is pending.
                diagnose();
		    }
		    else if (HardwareManager.Instance.Squids.Count == 0)
		    {
                panelNotFound.Visibility = Visibility.Visible;
		        gridSuccess.Visibility = Visibility.Hidden;
                gridFoundCommFailed.Visibility = Visibility.Hidden;
                btnSubmitBugReport.Visibility = Visibility.Visible;
                btnDriverRepair.Visibility = Visibility.Hidden;
                btnFirmwareUpdate.Visibility = Visibility.Hidden;
		    }

		    // The collection handler is attached after the first detection, so the starting count
		    // is handled above rather than by squids_collectionChanged.
		    m_eventHooked = true;
			HardwareManager.Instance.Squids.CollectionChanged += squids_collectionChanged;

            //Create and start a watcher for the hardware wizard
            m_wizardWatcher = new HardwareWizardWatcher();
            m_wizardWatcher.HardwareWizardStatusChanged += watcher_HardwareWizardStatusChanged;
            m_wizardWatcher.StartWatching();
		}

        // If waiting for an LT1000 driver and the LT1000 shows up with a good driver, let them proceed...
        private void NotifyGenericDevice(object sender, GenericDeviceEventArgs e)
        {
            // Only Add notifications are handled; removals are ignored here.
            if (e.Notification == GenericDeviceEventArgs.NotificationType.Add)
            {
                m_logger.CreateLogEntry(ErrorSeverity.Debug, "LT1000CommunicationDisplay.NotifyGenericDevice", String.Format("Device Notification - ADD Path={0}, VID={1:X8}, PID=0x{2:X8}", e.DevicePath, e.VID, e.PID), "");

                // Driver arrivals count only while a device is connected; until then the flags
                // stay set, and diagnose reads them when it sets the buttons.
                if (m_squid != null && m_squid.IsConnected)
                {
                    bool disableProceedButton = false;
                    // The LT driver and the camera driver are checked independently, so either
                    // may arrive first.
                    if (m_waitingForLTDriver)
                    {
                        // Product ID 0x110 clears the LT driver wait and 0x111 clears the camera
                        // driver wait, each only for device paths that do not contain the listed
                        // identifier.
                        if (e.VID == 0x1C06 && e.PID == 0x110  // Sees LT1000
                            && !e.DevicePath.Contains("a5dcbf10-6530-11d2-901f-00c04fb951ed"))
                        {
                            m_waitingForLTDriver = false;
                            disableProceedButton = true;
                        }
                    }
                    if (m_waitingForCameraDriver)
                    {
                        if (e.VID == 0x1C06 && e.PID == 0x111         // Sees LT1000
                            && !e.DevicePath.Contains("a5dcbf10-6530-11d2-901f-00c04fb951ed"))
                        {
                            m_waitingForCameraDriver = false;
                            disableProceedButton = true;
                        }
                    }

                    // disableProceedButton only records that this notification cleared a wait
                    // flag; the buttons are then recomputed from both flags on the UI thread.
                    // Example: the LT driver arrives first, the camera flag is still true, so the
                    // buttons stay disabled and the waiting text stays visible. The camera arrival
                    // then enables the buttons and collapses the text.
                    if (disableProceedButton)
                    {
                        // Disable the Proceed Button until Both drivers have been detected
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            btnProceed.IsEnabled = btnBack.IsEnabled = btnStartOver.IsEnabled = (!m_waitingForCameraDriver && !m_waitingForLTDriver);
                            txtWaitingForDriver.Visibility = (m_waitingForCameraDriver || m_waitingForLTDriver) ? Visibility.Visible : Visibility.Collapsed;
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Handle when the LT1000 hardware wizard is brought up or taken down.
        /// </summary>
        void watcher_HardwareWizardStatusChanged(object sender, bool isOpen)
        {
            // The watcher's event can come from a non-UI thread, so this passes through
            // GuiReactToHardwareWizard, which sends the call to the UI thread.
            GuiReactToHardwareWizard(isOpen);
        }

        private delegate void GuiReactToHardwareWizardDelegate(bool wizardIsOpen);

        /// <summary>
        /// Make sure buttons agree about whether someone can proceed with the LT1000 wizard.
        /// </summary>
        private void GuiReactToHardwareWizard(bool wizardIsOpen)
        {
            // Called both from Loaded on the UI thread and from the watcher. Off the UI thread the
            // method posts itself through the Dispatcher with the same argument and returns at
            // once.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new GuiReactToHardwareWizardDelegate(GuiReactToHardwareWizard), wizardIsOpen);
            }
            else
            {
                // if the hardware wizard is running right now, make it hard to proceed.
                btnProceed.Visibility = wizardIsOpen ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

                // tell the user that the hardware wizard is up... oh yeh, do we want them to sit there and click next while the wizard is still up?  I think not....
                txtHardwareWizFound.Visibility = wizardIsOpen ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Recomputes the page when the device list changes. Exactly one device means diagnose
        /// again; none means drop the old device and show the not-found state with Next and Proceed
        /// disabled; any other count changes nothing.
        /// </summary>
        void squids_collectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (HardwareManager.Instance.Squids.Count == 1)
            {
                m_squid = HardwareManager.Instance.Squids[0];
                // The light is switched on first, and diagnose then blinks it while connecting or
                // turns it off on failure.
                TurnLightOn(true);
                panelNotFound.Visibility = Visibility.Hidden;
                btnDriverRepair.Visibility = Visibility.Hidden;
                btnFirmwareUpdate.Visibility = Visibility.Hidden;
                gridSuccess.Visibility = Visibility.Hidden;
                gridFoundCommFailed.Visibility = Visibility.Hidden;
                diagnose();
            }
            else if (HardwareManager.Instance.Squids.Count == 0)
            {
                if (m_squid != null)
                {
                    // The old device object is disposed before the reference is dropped, so a
                    // device found later is taken fresh from the collection.
                    m_squid.Dispose();
                    m_squid = null;
                }
                panelNotFound.Visibility = Visibility.Visible;
                gridSuccess.Visibility = Visibility.Hidden;
                gridFoundCommFailed.Visibility = Visibility.Hidden;
                btnNext.IsEnabled = false;
                btnProceed.IsEnabled = false;
                btnSubmitBugReport.Visibility = Visibility.Visible;
                btnDriverRepair.Visibility = Visibility.Hidden;
                btnFirmwareUpdate.Visibility = Visibility.Hidden;
                TurnLightOn(false);
                lt1000DetailsText.Text =
                      LocaleSelector.Instance.Strings["ConnectLink.Windows.SquidFirmwareUpdater.NoLt1000Connected"];
            }
        }

        private void StartBlink()
        {
            TimerCallback timerDelegate = Blink;
            // Due time and period are both 1000 ms, so the first toggle comes one second after the
            // start and then one every second.
            m_BlinkTimer = new Timer(timerDelegate, null, 1000, 1000);
        }

        private void StopBlink()
        {
            // The null check lets StopBlink run when no timer exists, as the success path of
            // diagnose can.
            if (m_BlinkTimer != null) m_BlinkTimer.Dispose();
            m_BlinkTimer = null;
        }

        /// <summary>
        /// A System.Threading.Timer callback runs on a thread-pool thread, so this only forwards to
        /// LightSwitch, which moves to the UI thread.
        /// </summary>
        public void Blink(Object stateInfo)
        {
            LightSwitch();
        }

        private delegate void LightSwitchDelegate();

        private void LightSwitch()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new LightSwitchDelegate(LightSwitch));
            }
            else
            {
                // Each image flips on its own, so On and Off alternate only if they start
                // opposite, as TurnLightOn leaves them.
                LightOn.Visibility = LightOn.Visibility != Visibility.Visible ? Visibility.Visible : Visibility.Hidden;
                LightOff.Visibility = LightOff.Visibility != Visibility.Visible ? Visibility.Visible : Visibility.Hidden;
            }
        }

        private delegate void TurnLightOnDelegate(bool turnOn);

        private void TurnLightOn(bool turnOn)
        {
            // Same Dispatcher pattern as GuiReactToHardwareWizard: off the UI thread the call is
            // posted with its argument and returns.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new TurnLightOnDelegate(TurnLightOn), turnOn);
            }
            else
            {
                LightOn.Visibility = turnOn ? Visibility.Visible : Visibility.Hidden;
                LightOff.Visibility = !turnOn ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Expects m_squid to be set, as both callers do just before. If not connected it connects
        /// up to twice, waiting one second after each try, then judges the result. A failed
        /// connection, or a firmware version read as UNKNOWN, shows the failure grid and sets
        /// ConnectionFailed. Otherwise it stops blinking, shows the serial number and raises
        /// DeviceConnected.
        /// </summary>
        private void diagnose()
        {
            if ((!m_squid.IsConnected))
            {
                lt1000DetailsText.Text =
                    LocaleSelector.Instance.Strings["Trouble_DetectionConnection"];
                // Blinking starts after the first try and keeps running through the retry; only
                // the success path stops it.
                m_squid.Connect();
                StartBlink();
                Thread.Sleep(1000);

                if ((!m_squid.IsConnected))
                {
                    lt1000DetailsText.Text =
                  LocaleSelector.Instance.Strings["Trouble_DetectionRetryConnection"];
                    m_squid.Connect();
                    Thread.Sleep(1000);
                }
            }

                // ToUpper makes the test ignore case, so "Unknown" counts as a failure even when
                // IsConnected is true.
                if ((!m_squid.IsConnected || m_squid.GetFirmwareVersion().ToUpper() == "UNKNOWN"))
                {
                    // Hide General Sentences
                    panelNotFound.Visibility = Visibility.Hidden;
                    gridFoundCommFailed.Visibility = Visibility.Visible;
                    gridSuccess.Visibility = Visibility.Hidden;
                    btnNext.IsEnabled = false;
                    btnProceed.IsEnabled = false;
                    btnProceed.Visibility = Visibility.Hidden;
                    txtContinueInstructions.Visibility = Visibility.Hidden;

                    TurnLightOn(false);
                    lt1000DetailsText.Text =
                        LocaleSelector.Instance.Strings["Trouble_DetectionConnectionFailed"];
                    // The flag builds up with |=, and nothing on this page clears
                    // ConnectionFailed.
                    m_detectedErrors |= DetectedErrors.ConnectionFailed;
                    btnSubmitBugReport.Visibility = Visibility.Visible;
                    btnDriverRepair.Visibility = Visibility.Visible;
                    btnFirmwareUpdate.Visibility = Visibility.Visible;
                }
                else
                {
                    StopBlink();
                    TurnLightOn(true);

                    // Hide General Sentences 
                    gridSuccess.Visibility = Visibility.Visible;
                    gridFoundCommFailed.Visibility = Visibility.Hidden;

                    // Enable Them Normally 
                    btnNext.IsEnabled = true;
                    // Next is enabled unconditionally, while Proceed, Back and Start Over wait for
                    // both driver flags; NotifyGenericDevice enables them once the last pending
                    // driver arrives.
                    btnProceed.IsEnabled = btnBack.IsEnabled = btnStartOver.IsEnabled = (!m_waitingForCameraDriver && !m_waitingForLTDriver);
                    btnProceed.Visibility = Visibility.Visible;
                    txtWaitingForDriver.Visibility = (m_waitingForCameraDriver || m_waitingForLTDriver) ? Visibility.Visible : Visibility.Collapsed;
                    txtContinueInstructions.Visibility = Visibility.Visible;

                    lt1000DetailsText.Text =
                        LocaleSelector.Instance.Strings["Trouble_DetectionConnected"] + Environment.NewLine +
                        LocaleSelector.Instance.Strings["Trouble_DetectionSerialNumber"] + " " + m_squid.DeviceSerialNumber;
                    btnSubmitBugReport.Visibility = Visibility.Hidden;
                    btnDriverRepair.Visibility = Visibility.Hidden;

                    // Raised last, after every control already shows the connected state.
                    onDeviceConnected();
                }
        }

        private void onDeviceConnected()
        {
            EventHandler<EventArgs> handler = DeviceConnected;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Detaches everything Loaded attached, so a later Loaded, which attaches again, does not
        /// add a second subscription. The device connection is left open here; only Dispose
        /// disconnects it.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			if(m_eventHooked)
			{
				HardwareManager.Instance.Squids.CollectionChanged -= squids_collectionChanged;
				m_eventHooked = false;
			}

            //Stop / Dispose of watcher
            if (m_wizardWatcher != null)
            {
                m_wizardWatcher.HardwareWizardStatusChanged -= watcher_HardwareWizardStatusChanged;
                m_wizardWatcher.StopWatching();
                m_wizardWatcher.Dispose();
                m_wizardWatcher = null;
            }

            HardwareManager.Instance.NotifyGenericDevice -= NotifyGenericDevice;
		}
        /// <summary>
        /// Cleanup for the host. It disconnects a connected device and detaches the collection
        /// handler and the watcher. Each step is guarded, so it can run after Unloaded without
        /// repeating work.
        /// </summary>
        public void Dispose()
        {

            if (m_squid != null && m_squid.IsConnected)
            {
                m_squid.Disconnect();
            }
            if (m_eventHooked)
            {
                HardwareManager.Instance.Squids.CollectionChanged -= squids_collectionChanged;
                m_eventHooked = false;
            }
            //Stop / Dispose of watcher
            if (m_wizardWatcher != null)
            {
                m_wizardWatcher.HardwareWizardStatusChanged -= watcher_HardwareWizardStatusChanged;
                m_wizardWatcher.StopWatching();
                m_wizardWatcher.Dispose();
                m_wizardWatcher = null;
            }
        }

		// Raise Back event.
		private void onBack()
		{
			EventHandler<EventArgs> handler = Back;
			if(handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		// Raise Next event.
		private void onNext()
		{
			EventHandler<EventArgs> handler = Next;
			if(handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		// Raise Restart event.
		private void onRestart()
		{
			EventHandler<EventArgs> handler = Restart;
			if(handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
        /// <summary>
        /// Raises DriverRepair; the repair button sets BrokenDriver first.
        /// </summary>
        private void onRepair()
        {
            EventHandler<EventArgs> handler = DriverRepair;
            if(handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

		private void button_back_Click(object sender, RoutedEventArgs e)
		{
			onBack();
		}

		private void button_next_Click(object sender, RoutedEventArgs e)
		{
			onNext();
		}

		private void button_startover_Click(object sender, RoutedEventArgs e)
		{
			onRestart();
		}

        private void button_driverRepair_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before raising DriverRepair, so that the next Loaded of this control
            // sees BrokenDriver and waits for both drivers.
            m_detectedErrors |= DetectedErrors.BrokenDriver;
            onRepair();
        }

        private void button_firmwareUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The updater gets the hosting window as owner and is shown modally only while at
            // least one device is listed; with none, it is created but never shown.
            var firmwareUpdater = new SquidFirmwareUpdater(TaldaVo.ConnectLink.Common.Utilities.GetApplicationDirectory("SyviVex", new string[] { "FirmwareData" }), true)
            {Owner = Window.GetWindow(this)};

            if (HardwareManager.Instance.Squids.Count > 0)
            {
                firmwareUpdater.ShowDialog();
            }

        }

		#endregion Methods
	}
}

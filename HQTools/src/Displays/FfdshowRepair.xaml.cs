/*
 * A WPF wizard page that silently launches the ffdshow installer from a folder next to the
 * application's install path. It then polls once a second on a thread-pool timer until that
 * process has exited. While the installer runs, the wait text stays visible and the repair button
 * is disabled. Once it has exited, the timer marshals to the UI thread, re-adds HQ to the ffdshow
 * whitelist, resets the page and raises Restart. A failed launch shows the error panel in place of
 * the repair button, and unloading stops the timer and releases the process handle.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using TaldaVo;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;

namespace HQTools.Displays
{
    // Inside HQTools the name Utilities finds the namespace HQTools.Utilities first.
    using Utilities = TaldaVo.ConnectLink.Common.Utilities;

   /// <summary>
   /// Interaction logic for FfdshowRepair.xaml
   /// </summary>
   public partial class FfdshowRepair : UserControl
   {

      #region Constructor

      public FfdshowRepair()
      {
         InitializeComponent();
      }

      #endregion


      #region Properties and fields

      public event EventHandler<EventArgs> Back;
      public event EventHandler<EventArgs> Next;
      public event EventHandler<EventArgs> Restart;

      /// <summary>
      /// Created on the first start and set back to null by StopReinstallCheckTimer, so null means
      /// no polling is active; its callback runs on a thread-pool thread.
      /// </summary>
      Timer m_watchdogTimer;
      /// <summary>
      /// Set when the repair is launched and cleared by ResetUI and Dispose; while null,
      /// CheckFfdshowInstallerRunning reports false.
      /// </summary>
      private Process m_installProcess;

      #endregion


      #region Event Handlers

      private void UserControl_Loaded(object sender, RoutedEventArgs e)
      {
         ClassLogger logger = new ClassLogger(LoggingLibrary.Squid, "FfdshowRepair");
         logger.CreateLogEntry(ErrorSeverity.Information, "UserControl_Loaded", "Showing FfdshowRepair wizard page", "");
         // ResetUI also stops any timer and disposes any process handle left over from an earlier
         // visit to this page.
         this.ResetUI();
      }

      private void UserControl_Unloaded(object sender, RoutedEventArgs e)
      {
         this.Dispose();
      }

      #endregion

	  /// <summary>
	  /// Called on Unload. It stops the watchdog timer and releases the process handle, and leaves
	  /// the installer itself running.
	  /// </summary>
	  public void Dispose()
	  {
		  // Polling is stopped before the process handle is released.
		  this.StopReinstallCheckTimer();
		  if (m_installProcess == null) {
			  return;
		  }
		  m_installProcess.Dispose();
		  m_installProcess = null;
	  }

      #region Button event handlers

      private void button_repairDriver_Click(object sender, RoutedEventArgs e)
      {
		  // For example, an InstallPath of C:\App\HQ.exe gives C:\App, so the installer is
		  // C:\App\Ffdshow Install\SyviVex_ffdshow.exe; an empty or root-only path gives an empty
		  // or null folder and goes to the catch block.
		  string programDir = Path.GetDirectoryName(Utilities.InstallPath);
		  string programFile = "";
         try
         {
			 if (String.IsNullOrEmpty(programDir)) {
				 throw new Exception();
			 }

			 programFile = Path.Combine(programDir, @"Ffdshow Install\SyviVex_ffdshow.exe");
			 m_installProcess = new Process
			 {
				 StartInfo = new ProcessStartInfo
				 {
					 FileName = programFile,
					 Arguments = "/silent /norestart /loadinf=ffdshow.inf",
				 }
			 };

			 // The working directory is the installer's own folder, which is where the relative
			 // ffdshow.inf named in the arguments is looked up.
			 string workingDir = Path.GetDirectoryName(programFile);
			 if (String.IsNullOrEmpty(workingDir))
			 {
				 throw new Exception();
			 }
			 m_installProcess.StartInfo.WorkingDirectory = workingDir;

			 new ClassLogger(LoggingLibrary.Squid, "FfdshowRepair").CreateLogEntry(ErrorSeverity.Information, "button_repairDriver_Click", string.Format("Launching {0} with args {1}", new Object[] { programFile, m_installProcess.StartInfo.Arguments }), "");
			 
			 // If Start throws, the catch block shows the error panel, and m_installProcess stays
			 // set until ResetUI or Dispose clears it.
			 m_installProcess.Start();

			 this.tbWait.Visibility = System.Windows.Visibility.Visible;
			 this.tbInProgress.Visibility = System.Windows.Visibility.Visible;
			 // Polling begins only after a successful Start.
			 this.StartReinstallCheckTimer();
			 this.btnRepairDriver.IsEnabled = false;
         }
		 catch (Exception ex)
		 {
			 new ClassLogger(LoggingLibrary.Squid, "FfdshowRepair").CreateLogEntry(ex, "button_repairDriver_Click", "caught exception attempting to launch ffdshow install.  file to launch is " + programFile, "");
			 onError();
		 }
      }

      private void button_submitBugReport_Click(object sender, RoutedEventArgs e)
      {
         // Opens the support ticket dialog owned by the window that hosts this page, filed under
         // the ffdshow configuration category.
         ConnectLink.Windows.TicketSupport.SendTroubleTicket(Window.GetWindow(this), TroubleShootingCategory.FfdshowConfigurationIssue);
      }

      private void onBack()
      {
         EventHandler<EventArgs> method = this.Back;
			if (method != null) {
			   method(this, EventArgs.Empty);
			}
      }

      private void onNext()
      {
         EventHandler<EventArgs> method = this.Next;
			if (method != null) {
			   method(this, EventArgs.Empty);
			}
      }

      private void onRestart()
      {
         EventHandler<EventArgs> method = this.Restart;
			if (method != null) {
				method(this, EventArgs.Empty);
			}
      }

      private void ResetUI()
      {
		   this.StopReinstallCheckTimer();
		   this.tbWait.Visibility = System.Windows.Visibility.Collapsed;
		   this.tbInProgress.Visibility = System.Windows.Visibility.Collapsed;
		   this.btnRepairDriver.Visibility = System.Windows.Visibility.Visible;
		   this.spError.Visibility = System.Windows.Visibility.Collapsed;
		   this.btnRepairDriver.IsEnabled = true;

		   if (m_installProcess != null) {
			   m_installProcess.Dispose();
			   m_installProcess = null;
		   }
      }

      private void button_back_Click(object sender, RoutedEventArgs e)
      {
         this.onBack();
      }

      private void button_next_Click(object sender, RoutedEventArgs e)
      {
         this.onNext();
      }


      private void button_startover_Click(object sender, RoutedEventArgs e)
      {
         this.onRestart();
      }
		#endregion

		#region Void Methods

		/// <summary>
		/// A due time of 0 and a period of 1000 ms run the first check at once and then every
		/// second; a second call while a timer exists keeps the existing one.
		/// </summary>
		private void StartReinstallCheckTimer()
		{
			if (this.m_watchdogTimer == null)
			{
				TimerCallback callback = new TimerCallback(timerFunction);
				this.m_watchdogTimer = new Timer(callback, null, 0, 1000);
			}
		}

		private void StopReinstallCheckTimer()
		{
			if (this.m_watchdogTimer != null)
			{
				this.m_watchdogTimer.Dispose();
				this.m_watchdogTimer = null;
			}
		}

		/// <summary>
		/// Both branches hand their UI work to the Dispatcher because this callback does not run on
		/// the UI thread.
		/// </summary>
		private void timerFunction(object state)
		{
			if (this.CheckFfdshowInstallerRunning())
			{
				this.Dispatcher.BeginInvoke(new Action(delegate()
				{
					this.tbWait.Visibility = System.Windows.Visibility.Visible;
					this.tbInProgress.Visibility = System.Windows.Visibility.Visible;
				}));
			}
			else
			{
				this.Dispatcher.BeginInvoke(new Action(delegate()
				{
					// Re-add HQ apps to whitelist
					Utilities.AddHQToFfdshowWhitelist();
					// ResetUI stops the timer and disposes the process before Restart is raised,
					// which ends the polling.
					this.ResetUI();
					this.onRestart();
				}));
			}
		} 

		private bool CheckFfdshowInstallerRunning()
		{
			// A missing process counts as not running, so a tick with no process follows the
			// finished path.
			return (m_installProcess == null || m_installProcess.HasExited) ? false : true;
		}

		#endregion

		#region Delegate Methods

		private delegate void onErrorDelegate();

		/// <summary>
		/// Can be called from any thread; off the UI thread it queues itself on the Dispatcher and
		/// returns, so the visibility changes run on the UI thread.
		/// </summary>
		private void onError()
		{
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.BeginInvoke(new onErrorDelegate(this.onError));
				return;
			}

			// ResetUI reverses this swap of the repair button for the error panel.
			this.spError.Visibility = System.Windows.Visibility.Visible;
			this.btnRepairDriver.Visibility = System.Windows.Visibility.Collapsed;
		}

		#endregion

	}
}

/*
 * Shows the intro page and watches the local process list while the step is alive. On construction
 * it stops any running updater process and starts a timer that polls every 500 ms for the watched
 * host process, updating the page's running indicator when the result changes. Dispose stops the
 * timer and then, using flags gathered along the way, starts the updater again if it was stopped
 * and starts the host process if it was ever seen running or the caller asked for it. Only Next is
 * forwarded from the page.
 */
using System;
using HQTools.Displays;
using System.Diagnostics;
using System.Windows.Controls;
using System.Threading;
using System.IO;
using System.Linq;
using TaldaVo.ConnectLink.Common;

namespace HQTools.Steps {
	// Inside HQTools the name Utilities finds the namespace HQTools.Utilities first.
	using Utilities = TaldaVo.ConnectLink.Common.Utilities;

	class IntroStep : IWizardStep {

		#region Private Members

		private Process m_hqProcess;
		private Process m_updaterProcess;

		private Thread m_closeThread;

		private bool m_hqRunning;

		private System.Threading.Timer m_hqCheckTimer;

		private bool m_restartUpdater;
		private string m_updaterPath;

		private bool m_restartHQ;
		/// <summary>
		/// Set from the constructor argument; makes Dispose start the host process even if it was
		/// never seen running.
		/// </summary>
		private bool m_alwaysRestartHqOnExit;

		private readonly IntroDisplay m_intro;

		#endregion //Private Members

		#region Constructor

		public IntroStep(string welcomeMsg, string descriptionMsg, bool startHqOnExit) {
			m_restartHQ = false;
			m_hqProcess = null;
			WelcomeMsg = welcomeMsg ?? String.Empty;
			DescriptionMsg = descriptionMsg ?? String.Empty;
			m_intro = new IntroDisplay(WelcomeMsg, DescriptionMsg);
			m_intro.Next += onNext;

			m_alwaysRestartHqOnExit = startHqOnExit;

			// The updater is stopped before polling starts, and m_restartUpdater records that
			// Dispose must bring it back.
			killUpdater();
			startHqCheckTimer();
		}

		#endregion //Constructor

		#region Public Properties

		public UserControl Display {
			get { return m_intro; }
		}

		public string WelcomeMsg;
		public string DescriptionMsg;

		#endregion //Public Properties

		#region Public Methods

		public void Reset() { }

		#endregion //Public Methods

		#region Public Disposing Methods

		public void Dispose() {
			stopHqCheckTimer();
			if(m_intro != null) {
				m_intro.Next -= onNext;
			}

			if(m_closeThread != null && m_closeThread.IsAlive) {
				m_closeThread.Join(2000);
				if(m_closeThread.IsAlive) {
					m_closeThread.Abort();
				}
				m_closeThread = null;
			}

			if(m_restartUpdater) {
				restartUpdater();
			}

			if(m_restartHQ || m_alwaysRestartHqOnExit) {
				restartHq();
			}			
		}

		#endregion //Public Disposing Methods

		#region Private Helpers

		/// <summary>
		/// Forces the first timer tick to push a state to the page, since m_hqRunning starts false
		/// and a first "not running" result would otherwise not differ from it.
		/// </summary>
		private bool m_firstRun = true;
		/// <summary>
		/// Takes the first process whose name contains the watched text. A match also sets
		/// m_restartHQ, and nothing here clears it, so one sighting at any point is enough for
		/// Dispose to restart the process.
		/// </summary>
		private bool checkHqRunning() {
			var pList = Process.GetProcesses().Where(p => p.ProcessName.Contains("SyviVex"));
			if(pList.Count() > 0) {
				m_hqProcess = pList.First();
                m_restartHQ = true;
			}
			else {
				m_hqProcess = null;
			}

			return m_hqProcess != null;
		}

		private bool checkUpdaterRunning() {
			var pList = Process.GetProcesses().Where(p => p.ProcessName.Contains("DraraRio.Updater"));
			var pArray = pList as Process[] ?? pList.ToArray();
			m_updaterProcess = pArray.Any() ? pArray.First() : null;

			return m_updaterProcess != null;
		}

		/// <summary>
		/// With a known install path the updater is asked to close by starting its executable with
		/// the argument "close"; otherwise its path is read before it is killed so restartUpdater
		/// can start it again from there.
		/// </summary>
		private void killUpdater() {
			checkUpdaterRunning();
			if(m_updaterProcess != null) {
				if(!string.IsNullOrEmpty(Utilities.InstallPath)) {
					Process.Start(Path.Combine(Utilities.InstallPath, "DraraRio.Updater.exe"), "close");
				}
				else {
					m_updaterPath = getProcessPath(m_updaterProcess);
					m_updaterProcess.Kill();
				}
				
				m_restartUpdater = true;
				m_updaterProcess = null;
			}
		}

		private void onHqRunning() {

			m_intro.SetHqRunningDisplay(true);
			m_hqRunning = true;
		}

		private void onHqNotRunning() {
			m_intro.SetHqRunningDisplay(false);
			m_hqRunning = false;
		}

		private void onNext(object sender, EventArgs e) {
			EventHandler<EventArgs> handler = Next;
			if(handler != null) { handler(sender, e); }
		}

		/// <summary>
		/// Does nothing if an updater is already running or no path is known; the install path
		/// takes precedence over the remembered one.
		/// </summary>
		private void restartUpdater() {
			if(checkUpdaterRunning()) {
				return;
			}

			string updaterPath = string.IsNullOrEmpty(Utilities.InstallPath)
				? m_updaterPath
				: Path.Combine(Utilities.InstallPath, "DraraRio.Updater.exe");
			if(string.IsNullOrEmpty(updaterPath)) {
				return;
			}

			m_updaterProcess = new Process {
				StartInfo = { FileName = updaterPath }
			};
			m_updaterProcess.Start();
		}

		/// <summary>
		/// Returns null when the module path cannot be read, for example if the process has exited,
		/// so callers must treat null as "path unknown".
		/// </summary>
		private static string getProcessPath(Process process) {
			try {
				return process.MainModule.FileName;
			}
			catch(System.ComponentModel.Win32Exception) {
				return null;
			}
			catch(InvalidOperationException) {
				return null;
			}
		}

		private void restartHq() {
			if(!checkHqRunning()) {
				m_updaterProcess = new Process();
				m_updaterProcess.StartInfo.FileName = Path.Combine(Utilities.InstallPath, "SyviVex.exe");
				m_updaterProcess.Start();
			}
		}

		private void startHqCheckTimer() {
			if(m_hqCheckTimer == null) {
				m_hqCheckTimer = new System.Threading.Timer(timerFunction, null, 0, 500);
			}
		}

		private void stopHqCheckTimer() {
			if(m_hqCheckTimer != null) {
				m_hqCheckTimer.Dispose();
				m_hqCheckTimer = null;
			}
		}

		/// <summary>
		/// checkHqRunning runs on every tick, keeping m_hqProcess current, but the page is updated
		/// only on a change or the first tick; for results false, true, true it is set to not
		/// running once, then running once.
		/// </summary>
		private void timerFunction(object state) {
			if(m_hqRunning != checkHqRunning() || m_firstRun) {
				m_firstRun = false;
				if(m_hqProcess != null) {
					onHqRunning();
				}
				else {
					onHqNotRunning();
				}
			}
		}

		#endregion //Private Helpers

		#region Public Events

		public event EventHandler<EventArgs> Back;

		public event EventHandler<EventArgs> DisplayChanged;

		public event EventHandler<EventArgs> Next;

		public event EventHandler<EventArgs> Restart;

		public event EventHandler<EventArgs> Finish;

		#endregion //Public Events

		#region Public Properties

		public bool ShowNext { get; set; }

		public bool ShowBack { get; set; }

		public bool ShowReset { get; set; }

		#endregion //Public Properties
	}
}

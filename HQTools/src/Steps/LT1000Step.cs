/*
 * Drives a troubleshooting flow across seven pages: an intro, a communication check, a
 * driver-repair page, a video check, a page each for blue and black video results, and a closing
 * page. Display holds the current page, and the shared onNext and onBack handlers choose the
 * following page by comparing Display with each field, raising DisplayChanged after every internal
 * move. The step is left only through Back on the intro page, Finish on the closing page, Restart
 * from any page, or Next from a page with no forward rule. The driver-repair route is remembered
 * in the detection page's error flags, and m_skipped records whether the closing page was reached
 * by Skip.
 */
using System;
using System.Windows.Controls;
using HQTools.Displays;
using TaldaVo.ConnectLink.Common;

namespace HQTools.Steps {
	class LT1000Step : IWizardStep {

		public bool ShowNext { get; set; }
		public bool ShowBack { get; set; }
		public bool ShowReset { get; set; }

		public UserControl Display { get; private set; }

		private readonly LT1000StepIntro m_intro;

		private readonly Lt1000CommunicationDetectionDisplay m_detectionStep;

		private readonly BrokenCameraDriverRepair m_brokenDriverDisplay;

		private readonly Lt1000VideoDetectionDisplay m_videoDetectDisplay;

		private readonly BlueVideo m_blueVideoDisplay;

        private readonly BlackVideo m_blackVideoDisplay;

        private readonly Finale m_final;
		/// <summary>
		/// True only while the closing page was reached by Skip, so Back from it returns to the
		/// intro instead of the video check.
		/// </summary>
		private bool m_skipped;

		public LT1000Step() {
			m_intro = new LT1000StepIntro();
			m_intro.Back += onBack;
			m_intro.Next += onNext;
			m_intro.Skip += onSkip;
			m_intro.Restart += onRestart;

			m_detectionStep = new Lt1000CommunicationDetectionDisplay();
			m_detectionStep.Back += onBack;
			m_detectionStep.Next += onNext;
			m_detectionStep.DriverRepair += onLt1000CameraCrash;
			m_detectionStep.Restart += onRestart;

			m_brokenDriverDisplay = new BrokenCameraDriverRepair();
			m_brokenDriverDisplay.Back += onBack;
			m_brokenDriverDisplay.Next += onNext;
			m_brokenDriverDisplay.Restart += onRestart;

			m_videoDetectDisplay = new Lt1000VideoDetectionDisplay();
			m_videoDetectDisplay.Back += onBack;
			m_videoDetectDisplay.Next += onNext;
			m_videoDetectDisplay.BlackVideo += onLt1000BlackVideo;
			m_videoDetectDisplay.BlueVideo += onLt1000BlueVideo;
			m_videoDetectDisplay.Lt1000CameraCrash += onLt1000CameraCrash;
			m_videoDetectDisplay.Restart += onRestart;

			m_blueVideoDisplay = new BlueVideo();
			m_blueVideoDisplay.Back += onBack;
			m_blueVideoDisplay.Next += onNext;
			m_blueVideoDisplay.Restart += onRestart;

			m_blackVideoDisplay = new BlackVideo();
			m_blackVideoDisplay.Back += onBack;
			m_blackVideoDisplay.Next += onNext;
			m_blackVideoDisplay.Restart += onRestart;

			m_final = new Finale(TaldaVo.ConnectLink.Common.Locale.LocaleSelector.Instance.Strings["Trouble_FinaleMsg"]);
			m_final.Back += onBack;
			m_final.Restart += onRestart;
			m_final.Finish += onFinish;

			Display = m_intro;
		}

		/// <summary>
		/// Raised by the video check; jumps straight to the matching result page, bypassing onNext.
		/// </summary>
		void onLt1000BlueVideo(object sender, EventArgs e) {
			Display = m_blueVideoDisplay;
			onDisplayChanged();
		}

		void onLt1000BlackVideo(object sender, EventArgs e) {
			Display = m_blackVideoDisplay;
			onDisplayChanged();
		}

		/// <summary>
		/// Sets the BrokenDriver flag on the detection page as well as showing the repair page, so
		/// a later Next from the detection page goes back to repair even when the driver check
		/// itself passes.
		/// </summary>
		void onLt1000CameraCrash(object sender, EventArgs e) {
			m_detectionStep.m_detectedErrors |= Lt1000CommunicationDetectionDisplay.DetectedErrors.BrokenDriver;
			Display = m_brokenDriverDisplay;
			onDisplayChanged();
		}

		public void Dispose() {
			if(m_intro != null) {
				m_intro.Back -= onBack;
				m_intro.Next -= onNext;
				m_intro.Skip -= onSkip;
				m_intro.Restart -= onRestart;
			}

			if(m_detectionStep != null) {
				m_detectionStep.Back -= onBack;
				m_detectionStep.Next -= onNext;
				m_detectionStep.Restart -= onRestart;
				m_detectionStep.Dispose();
			}

			if(m_brokenDriverDisplay != null) {
				m_brokenDriverDisplay.Back -= onBack;
				m_brokenDriverDisplay.Next -= onNext;
				m_brokenDriverDisplay.Restart -= onRestart;
			}

			if(m_videoDetectDisplay != null) {
				m_videoDetectDisplay.Back -= onBack;
				m_videoDetectDisplay.Next -= onNext;
				m_videoDetectDisplay.BlackVideo -= onLt1000BlackVideo;
				m_videoDetectDisplay.BlueVideo -= onLt1000BlueVideo;
				m_videoDetectDisplay.Lt1000CameraCrash -= onLt1000CameraCrash;
				m_videoDetectDisplay.Restart -= onRestart;
				m_videoDetectDisplay.Dispose();
			}

			if(m_blueVideoDisplay != null) {
				m_blueVideoDisplay.Back -= onBack;
				m_blueVideoDisplay.Next -= onNext;
				m_blueVideoDisplay.Restart -= onRestart;
				m_blueVideoDisplay.Dispose();
			}

			if(m_blackVideoDisplay != null) {
				m_blackVideoDisplay.Back -= onBack;
				m_blackVideoDisplay.Next -= onNext;
				m_blackVideoDisplay.Restart -= onRestart;
				m_blackVideoDisplay.Dispose();
			}

			if(m_final != null) {
				m_final.Back -= onBack;
				m_final.Finish -= onFinish;
				m_final.Restart -= onRestart;
			}
		}

		void onSkip(object sender, EventArgs e) {
			m_skipped = true;
			Display = m_final;
			onDisplayChanged();
		}

		public event EventHandler<EventArgs> Back;

        public event EventHandler<EventArgs> DisplayChanged;

		public event EventHandler<EventArgs> Next;

		public event EventHandler<EventArgs> Finish;
		public event EventHandler<EventArgs> Restart;

		/// <summary>
		/// Returns to the intro page without raising DisplayChanged and without clearing m_skipped
		/// or the detection page's error flags.
		/// </summary>
		public void Reset() {
			Display = m_intro;
		}

		/// <summary>
		/// Each page maps to a fixed previous page: repair and video check both go back to
		/// detection, the two result pages go back to the video check, and the closing page goes
		/// back to the intro or the video check depending on m_skipped. Only the intro page leaves
		/// the step.
		/// </summary>
		void onBack(object sender, EventArgs e) {
			if (Display == m_intro)
			{
				EventHandler<EventArgs> handler = Back;
				if (handler != null)
				{
					handler(sender, e);
				}
			}
			else if (Display == m_detectionStep)
			{
				Display = m_intro;
				onDisplayChanged();
			}
			else if (Display == m_brokenDriverDisplay)
			{
				Display = m_detectionStep;
				onDisplayChanged();
			}
			else if (Display == m_videoDetectDisplay)
			{
				Display = m_detectionStep;
				onDisplayChanged();
			}
			else if (Display == m_blueVideoDisplay)
			{
				Display = m_videoDetectDisplay;
				onDisplayChanged();
			}
			else if (Display == m_blackVideoDisplay)
			{
				Display = m_videoDetectDisplay;
				onDisplayChanged();
            }
            else if (Display == m_final)
			{
				// Clearing the flag here keeps a later normal visit to the closing page from
				// returning to the intro.
				if(m_skipped) {
					m_skipped = false;
					Display = m_intro;
					onDisplayChanged();
				}
				else {
					Display = m_videoDetectDisplay;
					onDisplayChanged();
				}
			}
		}

		void onDisplayChanged() {
			EventHandler<EventArgs> handler = DisplayChanged;
			if(handler != null) { handler(this, EventArgs.Empty); }
		}

		void onNext(object sender, EventArgs e)
		{
			if(Display == m_intro)
			{
				
				Display = m_detectionStep;
				onDisplayChanged();
			}
			else
				if(Display == m_detectionStep) {
					// The repair page is chosen when the driver check reports broken or the flag
					// was already set earlier; the flag is then set so the choice sticks on later
					// passes.
					if(TroubleshootingUtilities.IsConexantDriverBroken() || (m_detectionStep.m_detectedErrors & Lt1000CommunicationDetectionDisplay.DetectedErrors.BrokenDriver) != 0) {
						m_detectionStep.m_detectedErrors |= Lt1000CommunicationDetectionDisplay.DetectedErrors.BrokenDriver;
						Display = m_brokenDriverDisplay;
						onDisplayChanged();
					}
					else {
						Display = m_videoDetectDisplay;
						onDisplayChanged();
					}
				}
				else
					if(Display == m_videoDetectDisplay) {
						Display = m_final;
						onDisplayChanged();
					}
					else
						if(Display == m_blueVideoDisplay) {
							Display = m_final;
							onDisplayChanged();
						}
						else
							if(Display == m_blackVideoDisplay) {
								Display = m_final;
								onDisplayChanged();
							}
							else {
								EventHandler<EventArgs> handler = Next;
								if(handler != null) { handler(sender, e); }
							}
		}

		void onFinish(object sender, EventArgs e) {
			EventHandler<EventArgs> handler = Finish;
			if(handler != null) { handler(sender, e); }
		}

		void onRestart(object sender, EventArgs e) {
			EventHandler<EventArgs> handler = Restart;
			if(handler != null) { handler(sender, e); }
		}
	}
}

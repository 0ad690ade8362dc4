/*
 * Runs a video configuration wizard whose step is a VideoModeTest, which plays a test clip through
 * display-mode stages and reports which mode works. SetupSteps builds a shared results log,
 * creates the test, subscribes to its complete, failed and changed events, and adds it to Steps;
 * CleanUpSteps detaches those handlers. While the test is the current step, Back and Forward drive
 * its inner stages, and button states are recomputed from the test's current stage after every
 * move or change event. A completion records the mode and enables Finish, and Finish writes that
 * mode to the stored preferences only after a completion.
 */
using System;
using System.IO;
using System.Reflection;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Gui.Wizard;
using VideoModeTest = TaldaVo.ConnectLink.Gui.VideoConfigurationWizard.VideoModeTest;

namespace TaldaVo.ConnectLink.Gui.VideoConfigurationWizard
{
    public class VideoConfigurationWizard : WizardRunner
    {
        /// <summary>
        /// Set in SetupSteps and set to null in CleanUpSteps, so the null check there detaches the
        /// handlers at most once.
        /// </summary>
        private VideoModeTest m_modeTest;

        /// <summary>
        /// Meaningful only while m_modeSet is true; onVideoModeTestComplete sets both fields
        /// together.
        /// </summary>
        private MediaDisplayMode m_newMode;
        private bool m_modeSet;
        private VideoConfigurationLogDisplay m_resultsControl;

        public override string WizardName
        {
            get { return "Video Configuration Wizard"; }
        }

        protected override void SetupSteps()
        {
            string assemblyPath = Assembly.GetExecutingAssembly().Location;
            string appDir = Path.GetDirectoryName(assemblyPath);

            // The test clip is expected in VideoTools beside the executing assembly.
            string mediaFile = appDir + @"\VideoTools\mjpeg_alaw.avi";

            m_resultsControl = new VideoConfigurationLogDisplay();
            // The same log instance goes to the test below, so the test and this wizard's handlers
            // write to one log.
            this.SetDebugControl(m_resultsControl);
            // Finish stays off until a mode test completes.
            this.SetFinishEnabled(false);

            // The test receives the clip path and the shared log; the three handlers must be
            // attached before the step runs, or the wizard misses results.
            m_modeTest = new VideoModeTest(mediaFile, m_resultsControl);
            m_modeTest.VideoModeTestComplete += onVideoModeTestComplete;
            m_modeTest.VideoModeTestFailed += this.onVideoModeTestFailed;
            m_modeTest.VideoModeTestChanged += this.onVideoModeTestChanged;

            this.Steps.Add(m_modeTest);
        }

        protected override void Finish()
        {
            // A failed test never sets m_modeSet, so the stored preference stays as it was.
            if (m_modeSet)
            {
                Utilities.SystemData.Preferences.MediaDisplayMode = m_newMode;
            }
        }

        protected override void CleanUpSteps()
        {
            if (m_modeTest != null)
            {
                // Handlers are detached before base cleanup, so test events no longer reach this
                // wizard.
                m_modeTest.VideoModeTestComplete -= onVideoModeTestComplete;
                m_modeTest.VideoModeTestFailed -= this.onVideoModeTestFailed;
                m_modeTest.VideoModeTestChanged -= this.onVideoModeTestChanged;
                m_modeTest = null;
            }

            base.CleanUpSteps();
        }

        protected override bool EnableBack()
        {
            // CurrentStep here is the wizard's step, while step.CurrentStep below is the stage
            // inside the mode test.
            if (CurrentStep is VideoModeTest)
            {
                VideoModeTest step = (VideoModeTest)CurrentStep;
                switch (step.CurrentStep)
                {
                    // Within the mode test, Back is off at the Advanced stage.
                    case VideoModeTest.StepType.Advanced:
                        return false;
                    default:
                        return true;
                }
            }
            // Steps other than the mode test use the base rules.
            return base.EnableBack();
        }

        protected override bool EnableForward()
        {
            if (CurrentStep is VideoModeTest)
            {
                VideoModeTest step = (VideoModeTest)CurrentStep;
                switch (step.CurrentStep)
                {
                    // Forward is on only after the Advanced test fails.
                    case VideoModeTest.StepType.AdvancedFailed:
                        return true;
                    default:
                        return false;
                }
            }
            return base.EnableForward();
        }

        protected override void ProcessResponseInternal(WizardWindow.UserResponse response)
        {
            if (CurrentStep is VideoModeTest)
            {
                VideoModeTest step = (VideoModeTest)CurrentStep;
                // Back and Forward move between stages inside the mode test, not between wizard
                // steps. Button states are recomputed after each move.
                switch (response)
                {
                    case WizardWindow.UserResponse.Back:
                        step.Backup();
                        // Without this recompute, the buttons would keep the states of the
                        // previous stage, for example Forward left on after leaving
                        // AdvancedFailed.
                        this.SetBackForwardEnabled(this.EnableBack(), this.EnableForward());
                        break;
                    case WizardWindow.UserResponse.Forward:
                        step.Advance();
                        this.SetBackForwardEnabled(this.EnableBack(), this.EnableForward());
                        break;
                    default:
                        // Any other response, such as Cancel, goes to the base handling unchanged.
                        base.ProcessResponseInternal(response);
                        break;
                }
            }
            else
            {
                base.ProcessResponseInternal(response);
            }
        }

        private void onVideoModeTestComplete(object sender, VideoModeCompleteEventArgs e)
        {
            // Example: if e.Mode is HostedWindow, the log gets "Video mode set to Intermediate",
            // m_newMode becomes HostedWindow, and Finish is enabled; Finish then stores
            // HostedWindow as the preference.
            switch (e.Mode)
            {
                case MediaDisplayMode.D3dImage:
                    m_resultsControl.AddResult("Video mode set to Advanced");
                    break;
                case MediaDisplayMode.HostedWindow:
                    m_resultsControl.AddResult("Video mode set to Intermediate");
                    break;
                case MediaDisplayMode.SoftwareRendered:
                    m_resultsControl.AddResult("Video mode set to Basic");
                    break;
            }
            // The mode is recorded even if no log line matched it.
            m_newMode = e.Mode;
            m_modeSet = true;
            // A later failure does not turn Finish back off, so an earlier completed mode can
            // still be saved.
            this.SetFinishEnabled(true);
        }

        private void onVideoModeTestFailed(object sender, EventArgs e)
        {
            // Failure only logs; m_newMode and m_modeSet are left untouched.
            m_resultsControl.AddResult("No video on system.");
            m_resultsControl.AddResult("Not updating video mode.");
        }

        private void onVideoModeTestChanged(object sender, EventArgs e)
        {
            // Recomputes Back and Forward whenever the test reports a stage change, so reaching
            // AdvancedFailed turns Forward on without user input.
            this.SetBackForwardEnabled(this.EnableBack(), this.EnableForward());
        }
    }

    /// <summary>
    /// Carries the display mode that passed the test.
    /// </summary>
    public class VideoModeCompleteEventArgs : EventArgs
    {
        public VideoModeCompleteEventArgs(MediaDisplayMode mode)
        {
            this.Mode = mode;
        }

        /// <summary>
        /// The private setter limits assignment to the constructor, so handlers read the mode that
        /// the test passed in.
        /// </summary>
        public MediaDisplayMode Mode { get; private set; }
    }
}

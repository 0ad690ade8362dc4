/*
 * Runs the video-playback check as one wizard step. It starts on a PlaybackDisplayTest and
 * switches Display to a failure, intermediate-mode or ffdshow repair display as the test raises
 * events. Those extra displays are created lazily on first need and kept for reuse. Each is wired
 * to the same Back, Next and Restart handlers, so navigation from any of them flows through this
 * class to the wizard. Every switch of Display inside a handler is followed by DisplayChanged so
 * the host can show the new control, while Reset returns to the intro display without raising it.
 */
using System;
using HQTools.Displays;

namespace HQTools.Steps
{
    // Inside HQTools the name Utilities finds the namespace HQTools.Utilities first.
    using Utilities = TaldaVo.ConnectLink.Common.Utilities;

    internal class PlaybackStep : IWizardStep, IDisposable
    {
        #region Fields
        private PlaybackDisplayTest m_introTest;
        /// <summary>
        /// Created by createFailureDisplay and shared by load errors and the no-video case; the
        /// cause and details text is rewritten on it for each failure.
        /// </summary>
        private FailureDisplay m_failureDisplay;
        /// <summary>
        /// Created on the first black-video report and reused afterwards.
        /// </summary>
        private IntermediateModeDisplayTest m_intermediateDisplay;
        private FfdshowRepair m_ffdshowRepairDisplay;
        #endregion


        /// <summary>
        /// Kept so the intermediate-mode display, created later, tests the same video.
        /// </summary>
        private readonly string m_videoPath;


        public event EventHandler<EventArgs> Back;
        public event EventHandler<EventArgs> Next;
        public event EventHandler<EventArgs> Restart;
        public event EventHandler<EventArgs> Finish;
        public event EventHandler<EventArgs> DisplayChanged;


        /// <summary>
        /// The three show flags are passed only to the intro display.
        /// </summary>
        public PlaybackStep(string videoPath, bool showNext, bool showBack, bool showReset)
        {
            m_introTest = new PlaybackDisplayTest(videoPath, showNext, showBack, showReset);
            m_introTest.Back += onBack;
            m_introTest.Next += onNext;
            m_introTest.LoadError += onLoadError;
            m_introTest.BlackVideo += onBlackVideo;
            m_introTest.Restart += onRestart;
            m_introTest.FfdshowNotInstalled += onFfdshowNotInstalled;

            // Display starts on the intro test, so that is what the host shows first.
            Display = m_introTest;

            m_videoPath = videoPath;
        }


        #region IDisposable Members
        /// <summary>
        /// Unhooks and drops each display that was created and nulls its field, so a second call
        /// finds nothing left to release.
        /// </summary>
        public void Dispose()
        {
            if (m_introTest != null)
            {
                m_introTest.Back -= onBack;
                m_introTest.Next -= onNext;
                m_introTest.LoadError -= onLoadError;
                m_introTest.BlackVideo -= onBlackVideo;
                m_introTest.Restart -= onRestart;
                m_introTest.Dispose();
                m_introTest = null;
            }

            if (m_failureDisplay != null)
            {
                m_failureDisplay.Back -= onBack;
                m_failureDisplay.Next -= onNext;
                m_failureDisplay.Restart -= onRestart;
                m_failureDisplay = null;
            }

            if (m_intermediateDisplay != null)
            {
                m_intermediateDisplay.Back -= onBack;
                m_intermediateDisplay.Next -= onNext;
                m_intermediateDisplay.NoVideo -= noVideo;
                m_intermediateDisplay.LoadError -= onLoadError;
                m_intermediateDisplay.Restart -= onRestart;
                m_intermediateDisplay.Dispose();
                m_intermediateDisplay = null;
            }

            if (m_ffdshowRepairDisplay != null)
            {
                m_ffdshowRepairDisplay.Back -= onBack;
                m_ffdshowRepairDisplay.Next -= onNext;
                m_ffdshowRepairDisplay.Restart -= onRestart;
                m_ffdshowRepairDisplay.Dispose();
                m_ffdshowRepairDisplay = null;
            }
        }
        #endregion

        #region IWizardStep Members

        public System.Windows.Controls.UserControl Display { get; private set; }

        /// <summary>
        /// Switches back to the intro test without raising DisplayChanged; the sub-displays stay
        /// alive for reuse.
        /// </summary>
        public void Reset()
        {
            Display = m_introTest;
        }

        private void onBack(object sender, EventArgs e)
        {
            // Back from the intermediate or failure display stays inside this step and returns to
            // the intro test. From the intro or ffdshow repair display it leaves the step by
            // forwarding to the wizard's Back handler.
            if (Display is IntermediateModeDisplayTest || Display is FailureDisplay)
            {
                Display = m_introTest;
                onDisplayChanged();
            }
            else
            {
                // Copying the delegate first means a handler removed between the check and the
                // call can't cause a null reference.
                EventHandler<EventArgs> back = Back;
                if (back != null)
                    back(sender, e);
            }
        }

        private void onDisplayChanged()
        {
            EventHandler<EventArgs> displayChanged = DisplayChanged;
            if (displayChanged != null)
                displayChanged(this, EventArgs.Empty);
        }

        private void onLoadError(object sender, EventArgs e)
        {
            // Only MediaFailedEventArgs carries a failure mode; any other args leave the cause and
            // details text untouched, though the failure display is still shown.
            var args = e as TaldaVo.ConnectLink.MediaPlayer.MediaFailedEventArgs;

            // Must run before the text fields are written, since the failure display may not exist
            // yet.
            createFailureDisplay();

            if (args != null)
            {
                var details = Utilities.VideoDriverInspector.GetCurrentVideoDriverDetails();
                var mode = args.Mode;

                string explanation;

                // The two known failure modes each get their own message; any other mode gets the
                // generic unknown-error text.
                switch (mode)
                {
                    case TaldaVo.ConnectLink.MediaPlayer.MediaFailureMode.VideoRendererCreationFailed:
                        explanation = TaldaVo.ConnectLink.Common.Locale.LocaleSelector.Instance.Strings["Trouble_VideoRenderersNotCreated"];
                        break;
                    case TaldaVo.ConnectLink.MediaPlayer.MediaFailureMode.DirectDrawOverlayRenderingFailed:
                        explanation = TaldaVo.ConnectLink.Common.Locale.LocaleSelector.Instance.Strings["Trouble_IncompatibleVideoForDirectDraw"];
                        break;
                    default:
                        explanation = TaldaVo.ConnectLink.Common.Locale.LocaleSelector.Instance.Strings["Trouble_UnknownVideoError"];
                        break;
                }

                // When the current driver is the generic VGA adapter, the cause gains a VGA hint
                // naming the driver and the details turn red. For example,
                // DirectDrawOverlayRenderingFailed on that adapter gives: possible-cause heading
                // and colon, newline, DirectDraw text, newline, VGA hint, newline, report request.
                if (details.Name == "Standard VGA Graphics Adapter")
                {
                    m_failureDisplay.tbCause.Text =
                        TaldaVo.ConnectLink.Common.Locale.LocaleSelector.Instance.Strings["Trouble_PossibleCause"] +
                        ":" + Environment.NewLine + explanation + Environment.NewLine +
                               TaldaVo.ConnectLink.Common.Locale.LocaleSelector.FormatString("Trouble_PossibleCauseVGA", details.Name) + Environment.NewLine +
                               TaldaVo.ConnectLink.Common.Locale.LocaleSelector.Instance.Strings["Trouble_PleaseReportProblem"];

                    m_failureDisplay.tbDetails.Foreground = System.Windows.Media.Brushes.Red;
                    // The driver details are joined in through their string form, under a dashed
                    // heading.
                    m_failureDisplay.tbDetails.Text = "---- " + TaldaVo.ConnectLink.Common.Locale.LocaleSelector.Instance.Strings["Trouble_VideoDriverDetails"] +
                                                      " ----" + Environment.NewLine + details;
                }
                else
                {
                    m_failureDisplay.tbCause.Text =
                        TaldaVo.ConnectLink.Common.Locale.LocaleSelector.Instance.Strings["Trouble_PossibleCause"] +
                        ":" + Environment.NewLine + explanation + Environment.NewLine +
                               TaldaVo.ConnectLink.Common.Locale.LocaleSelector.Instance.Strings["Trouble_PleaseReportProblem"];
                    // The colour is set in both branches because the display is reused, so red
                    // from an earlier VGA failure would otherwise stay.
                    m_failureDisplay.tbDetails.Foreground = System.Windows.Media.Brushes.Black;

                    m_failureDisplay.tbDetails.Text = TaldaVo.ConnectLink.Common.Locale.LocaleSelector.Instance.Strings["Trouble_VideoDriverDetails"] + ":" +
                                                      Environment.NewLine + details;
                }
            }

            Display = m_failureDisplay;
            onDisplayChanged();
        }

        /// <summary>
        /// Builds the failure display only once; title and description are fixed here, and only
        /// cause and details change per failure.
        /// </summary>
        private void createFailureDisplay()
        {
            if (m_failureDisplay == null)
            {
                m_failureDisplay = new FailureDisplay();
                m_failureDisplay.Back += onBack;
                m_failureDisplay.Next += onNext;
                m_failureDisplay.Restart += onRestart;
                m_failureDisplay.tbTitle.Text = TaldaVo.ConnectLink.Common.Locale.LocaleSelector.GetValue("Trouble_PlaybackFailureTitle");
                m_failureDisplay.tbDescription.Text = TaldaVo.ConnectLink.Common.Locale.LocaleSelector.GetValue("Trouble_PlayVideoFailed");
            }
        }


        /// <summary>
        /// Moves to the intermediate-mode test of the same video. Its load errors reuse
        /// onLoadError, and its NoVideo event leads to the failure display.
        /// </summary>
        private void onBlackVideo(object sender, EventArgs e)
        {
            if (m_intermediateDisplay == null)
            {
                m_intermediateDisplay = new IntermediateModeDisplayTest(m_videoPath);
                m_intermediateDisplay.Back += onBack;
                m_intermediateDisplay.Next += onNext;
                m_intermediateDisplay.NoVideo += noVideo;
                m_intermediateDisplay.LoadError += onLoadError;
                m_intermediateDisplay.Restart += onRestart;
            }

            Display = m_intermediateDisplay;
            onDisplayChanged();
        }


        /// <summary>
        /// onBack doesn't treat this display as a sub-display, so Back here leaves the step instead
        /// of returning to the intro test.
        /// </summary>
        private void onFfdshowNotInstalled(object sender, EventArgs e)
        {
            if (m_ffdshowRepairDisplay == null)
            {
                m_ffdshowRepairDisplay = new FfdshowRepair();
                m_ffdshowRepairDisplay.Back += onBack;
                m_ffdshowRepairDisplay.Next += onNext;
                m_ffdshowRepairDisplay.Restart += onRestart;
            }

            Display = m_ffdshowRepairDisplay;
            onDisplayChanged();
        }


        /// <summary>
        /// Shows the failure display without touching cause or details, so text from an earlier
        /// load error, if any, remains.
        /// </summary>
        private void noVideo(object sender, EventArgs e)
        {
            createFailureDisplay();

            Display = m_failureDisplay;
            onDisplayChanged();
        }
        #endregion


        /// <summary>
        /// Passes the original sender through, so the wizard sees which display raised the event.
        /// </summary>
        private void onNext(object sender, EventArgs e)
        {
            EventHandler<EventArgs> next = Next;
            if (next != null)
                next(sender, e);
        }

        private void onRestart(object sender, EventArgs e)
        {
            EventHandler<EventArgs> restart = Restart;
            if (restart != null)
                restart(sender, e);
        }
    }
}

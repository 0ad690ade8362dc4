/*
 * Runs a three-step troubleshooting flow and exposes the page to show as CurrentDisplay. The
 * constructor builds each step, subscribes to its navigation events and resets to the intro. Steps
 * ask to move by raising Back, Next or Restart. The wizard locates itself by comparing
 * CurrentDisplay with each step's Display by reference, then raises DisplayChanged so the host can
 * swap pages. The third step's Finish is forwarded as the wizard's own Finish.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using HQTools.Steps;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Locale;

namespace HQTools.Wizards
{
    class HqWizard : IWizard
    {
          /// <summary>
          /// Assigned once in the constructor; each step's Display is what CurrentDisplay is
          /// matched against.
          /// </summary>
          readonly HQTools.Steps.IWizardStep m_introStep;
          readonly HQTools.Steps.IWizardStep m_playbackStep;
          readonly HQTools.Steps.IWizardStep m_lt1000Step;

        
        public HqWizard()
        {
            // Title and body come from the locale table by key; only Next is wired for the intro,
            // so it cannot go back or restart.
            m_introStep = new IntroStep(LocaleSelector.Instance.Strings["Trouble_Welcome"], LocaleSelector.Instance.Strings["Trouble_IntroText"], false);
            m_introStep.Next += next;

            m_playbackStep = new PlaybackStep(TroubleshootingUtilities.GetTestVideoFilePath(),true,true,false);
            m_playbackStep.Back += back;
            m_playbackStep.Next += next;
            m_playbackStep.Restart += restart;
            m_playbackStep.DisplayChanged += playback_displayChanged;
            
            m_lt1000Step = new LT1000Step();
            m_lt1000Step.Back += back;
            m_lt1000Step.Next += next;
            m_lt1000Step.Restart += restart;
            m_lt1000Step.DisplayChanged += lt1000_displayChanged;

           
            ((LT1000Step)m_lt1000Step).Finish += lt1000_finish;
           

            // Starts on the intro and raises DisplayChanged.
            Reset();
        }



        /// <summary>
        /// Forwards the step's sender, not the wizard, so a Finish handler sees the step.
        /// </summary>
        private void lt1000_finish(object sender, EventArgs e)
        {
            if(Finish != null)
                Finish(sender, e);
        }

        /// <summary>
        /// Keeps CurrentDisplay on the step's current Display; without this, the reference checks
        /// in LoadNextStep and LoadPreviousStep stop matching once the step swaps its display.
        /// </summary>
        void lt1000_displayChanged(object sender, EventArgs e)
        {
            CurrentDisplay = m_lt1000Step.Display;
            onDisplayChanged();
        }

        void playback_displayChanged(object sender, EventArgs e)
        {
            CurrentDisplay = m_playbackStep.Display;
            onDisplayChanged();
        }

        private void back(object sender, EventArgs e)
        {
                LoadPreviousStep();
        }

        private void next(object sender, EventArgs e)
        {
                LoadNextStep();
        }

        private void restart(object sender, EventArgs e)
        {
                Reset();
        }

        ~HqWizard()
        {

        }

        #region IWizard Members
        public System.Windows.Controls.Control CurrentDisplay { get; private set; }

        /// <summary>
        /// From the intro, the playback step is reset and shown; from playback, the third step is
        /// reset and shown. From the third step, or a display matching none, CurrentDisplay stays
        /// put, but DisplayChanged still fires.
        /// </summary>
        public void LoadNextStep()
        {
            if (CurrentDisplay == m_introStep.Display)
            {
                m_playbackStep.Reset();
                setDisplayToPlayback();
            }
            else if (CurrentDisplay == m_playbackStep.Display)
            {
                m_lt1000Step.Reset();
                setDisplayToLt1000();
            }
            onDisplayChanged();
        }

        
        

        /// <summary>
        /// Going back does not reset the step returned to, unlike LoadNextStep; on the intro
        /// nothing moves, but DisplayChanged still fires.
        /// </summary>
        public void LoadPreviousStep()
        {
            if (CurrentDisplay == m_playbackStep.Display)
            {
                setDisplayToIntro();

            }
            else if (CurrentDisplay == m_lt1000Step.Display)
            {
                setDisplayToPlayback();
            }
            
            onDisplayChanged();
        }

        /// <summary>
        /// Each step is unsubscribed before it is disposed, so its later events no longer reach the
        /// wizard; suppressing finalization then skips the empty finalizer.
        /// </summary>
        public void Dispose()
        {
            if (m_playbackStep != null)
            {
                m_playbackStep.DisplayChanged -= playback_displayChanged;
                m_playbackStep.Back -= back;
                m_playbackStep.Next -= next;
                m_playbackStep.Restart -= restart;
                m_playbackStep.Dispose();
            }

            if (m_lt1000Step != null)
            {
                m_lt1000Step.Back -= back;
                m_lt1000Step.Next -= next;
                m_lt1000Step.Restart -= restart;
                m_lt1000Step.DisplayChanged -= lt1000_displayChanged;
                m_lt1000Step.Dispose();
            }

            if (m_introStep != null)
            {
                m_introStep.Next -= next;
                m_introStep.Dispose();
            }

            GC.SuppressFinalize(this);
        }
        #endregion

        #region Events
        public event EventHandler<EventArgs> DisplayChanged;
        private void onDisplayChanged()
        {
            if (DisplayChanged != null)
                DisplayChanged(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> Finish;
       
        #endregion

        #region Private Methods
        /// <summary>
        /// Also the Restart handler, so restarting from any step returns to the intro; the other
        /// steps are reset only when LoadNextStep enters them.
        /// </summary>
        public void Reset()
        {
            setDisplayToIntro();
            onDisplayChanged();
        }

        private void setDisplayToIntro()
        {
            CurrentDisplay = m_introStep.Display;
        }

        private void setDisplayToLt1000()
        {
            CurrentDisplay = m_lt1000Step.Display;
        }

        private void setDisplayToPlayback()
        {
            CurrentDisplay = m_playbackStep.Display;
        }



        #endregion
    }
}

/*
 * Runs a two-step language wizard: regional settings first, then the finale, with no intro or
 * contact step. It uses the same pattern as the configuration wizard. Position is known by
 * comparing CurrentDisplay with each step's Display, step events drive LoadNextStep,
 * LoadPreviousStep and Reset, and every move raises DisplayChanged. The finale's Finish is passed
 * on to the host.
 */
using System;
using System.Windows.Controls;

using HQTools.Steps;

using TaldaVo.ConnectLink.Common.Locale;

namespace HQTools.Wizards
{
    class HqLanguageWizard : IWizard
    {
        readonly IWizardStep m_regionalSettingsStep;
        readonly IWizardStep m_finaleStep;
        public event EventHandler<EventArgs> DisplayChanged;

        public HqLanguageWizard()
        {
            // The step is marked First here rather than Middle, because nothing precedes it in
            // this wizard.
            m_regionalSettingsStep = new RegionalSettingsStep(WizardStepType.First);
            // Back is wired even on the first step. From here LoadPreviousStep matches nothing and
            // only re-raises DisplayChanged.
            m_regionalSettingsStep.Back += back;
            m_regionalSettingsStep.Next += next;
            m_regionalSettingsStep.Restart += restart;
            m_regionalSettingsStep.DisplayChanged += regionalsettings_displayChanged;

            m_finaleStep = new FinaleStep(LocaleSelector.Instance.Strings["Trouble_ConfigTool_FinaleMsg"]);
            m_finaleStep.Back += back;
            m_finaleStep.Restart += restart;
            m_finaleStep.Finish += finish;

            Reset();
        }

        public event EventHandler<EventArgs> Finish;
        private void finish(object sender, EventArgs e)
        {
            var handler = Finish;
            if (handler != null)
            {
                handler(sender, e);
            }
        }


        /// <summary>
        /// This adopts a replacement control from the step so the reference comparisons keep
        /// working.
        /// </summary>
        private void regionalsettings_displayChanged(object sender, EventArgs e)
        {
            CurrentDisplay = m_regionalSettingsStep.Display;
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

        ~HqLanguageWizard()
        {

        }

        #region IWizard Members

        public Control CurrentDisplay
        {
            get; private set;
        }

        public void LoadNextStep()
        {
            // Only regional settings can advance. On the finale this changes nothing, but it still
            // notifies the host.
            if (CurrentDisplay == m_regionalSettingsStep.Display)
            {
                m_finaleStep.Reset();
                CurrentDisplay = m_finaleStep.Display;
            }

            onDisplayChanged();
        }

        public void LoadPreviousStep()
        {
            // Going back does not reset the regional step, so its earlier selections remain.
            if (CurrentDisplay == m_finaleStep.Display)
            {
                CurrentDisplay = m_regionalSettingsStep.Display;
            }

            onDisplayChanged();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Both steps are detached, but only the regional settings step is disposed.
        /// </summary>
        public void Dispose()
        {
            if (m_regionalSettingsStep != null)
            {
                m_regionalSettingsStep.Back -= back;
                m_regionalSettingsStep.Next -= next;
                m_regionalSettingsStep.Restart -= restart;
                m_regionalSettingsStep.DisplayChanged -= regionalsettings_displayChanged;
                m_regionalSettingsStep.Dispose();
            }
            if (m_finaleStep != null)
            {
                m_finaleStep.Back -= back;
                m_finaleStep.Restart -= restart;
                m_finaleStep.Finish -= finish;
            }

            GC.SuppressFinalize(this);
        }

        #endregion

        private void onDisplayChanged()
        {
            var handler = DisplayChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// This returns to regional settings without resetting that step. LoadNextStep, by
        /// contrast, does reset the finale before showing it.
        /// </summary>
        public void Reset()
        {
            CurrentDisplay = m_regionalSettingsStep.Display;
            onDisplayChanged();
        }
    }
}

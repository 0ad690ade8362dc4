/*
 * Runs a linear four-step configuration wizard: intro, regional settings, contact info, finale.
 * The current position is tracked only by which step's Display control CurrentDisplay refers to,
 * compared by reference. Each step's Next, Back and Restart events route to LoadNextStep,
 * LoadPreviousStep and Reset. These move CurrentDisplay and raise DisplayChanged so the host can
 * swap controls. The finale's Finish is relayed outward, and Dispose detaches the handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using HQTools.Steps;

using TaldaVo.Common;
using TaldaVo.ConnectLink.Common.Locale;

namespace HQTools.Wizards
{
    internal class HqConfigWizard : IWizard
    {
        readonly IWizardStep m_introStep;
        readonly IWizardStep m_regionalSettingsStep;
        readonly IWizardStep m_contactInfoStep;
        readonly IWizardStep m_finaleStep;
        public event EventHandler<EventArgs> DisplayChanged;

        public HqConfigWizard()
        {
            // The Strings indexer is used directly here, so App.LocaleString's missing-key
            // fallback does not apply.
            m_introStep = new IntroStep(LocaleSelector.Instance.Strings["Trouble_Welcome"], LocaleSelector.Instance.Strings["Trouble_ConfigTool_IntroText"], true);
            m_introStep.Next += next;

            m_regionalSettingsStep = new RegionalSettingsStep(WizardStepType.Middle);
            m_regionalSettingsStep.Back += back;
            m_regionalSettingsStep.Next += next;
            m_regionalSettingsStep.Restart += restart;
            // A step can replace its own Display control. These handlers adopt the new control so
            // the reference comparisons in LoadNextStep and LoadPreviousStep still recognise the
            // position.
            m_regionalSettingsStep.DisplayChanged += regionalsettings_displayChanged;

            m_contactInfoStep = new ContactInfoStep();
            m_contactInfoStep.Back += back;
            m_contactInfoStep.Next += next;
            m_contactInfoStep.Restart += restart;
            m_contactInfoStep.DisplayChanged += contactInfo_DisplayChanged;

            m_finaleStep = new FinaleStep(LocaleSelector.Instance.Strings["Trouble_ConfigTool_FinaleMsg"]);
            m_finaleStep.Back += back;
            m_finaleStep.Restart += restart;
            m_finaleStep.Finish += finish;

            // The DisplayChanged raised here happens before any subscriber can attach, so a host
            // must read CurrentDisplay itself after construction.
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

        private void contactInfo_DisplayChanged(object sender, EventArgs e)
        {
            CurrentDisplay = m_contactInfoStep.Display;
            onDisplayChanged();
        }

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

        ~HqConfigWizard()
        {
            
        }

        #region IWizard Members

        public Control CurrentDisplay
        {
            get; private set;
        }

        public void LoadNextStep()
        {
            // Each step is reset before it is shown going forward, so revisiting it starts fresh.
            // On the finale no branch matches, but DisplayChanged is still raised with the display
            // unchanged.
            if (CurrentDisplay == m_introStep.Display)
            {
                m_regionalSettingsStep.Reset();
                CurrentDisplay = m_regionalSettingsStep.Display;
            } 
            else if (CurrentDisplay == m_regionalSettingsStep.Display)
            {
                m_contactInfoStep.Reset();
                CurrentDisplay = m_contactInfoStep.Display;
            }
            else if (CurrentDisplay == m_contactInfoStep.Display)
            {
                m_finaleStep.Reset();
                CurrentDisplay = m_finaleStep.Display;
            }

            onDisplayChanged();
        }

        public void LoadPreviousStep()
        {
            // This check is a separate if, not else-if. After moving to the intro, the contact and
            // finale checks below fail, so only one move happens. On the intro nothing changes.
            if(CurrentDisplay == m_regionalSettingsStep.Display)
            {
                setDisplayToIntro();
            }
            // Moving backward does not reset the earlier step, so any values entered there are
            // kept.
            if (CurrentDisplay == m_contactInfoStep.Display)
            {
                CurrentDisplay = m_regionalSettingsStep.Display;
            }
            else if (CurrentDisplay == m_finaleStep.Display) {
                CurrentDisplay = m_contactInfoStep.Display;
            }

            onDisplayChanged();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Handlers are detached from all four steps, but only the regional settings and intro
        /// steps have Dispose called.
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
            if (m_contactInfoStep != null)
            {
                m_contactInfoStep.Back -= back;
                m_contactInfoStep.Next -= next;
                m_contactInfoStep.Restart -= restart;
                m_contactInfoStep.DisplayChanged -= contactInfo_DisplayChanged;
            }
            if (m_introStep != null)
            {
                m_introStep.Next -= next;
                m_introStep.Dispose();
            }
            if (m_finaleStep != null)
            {
                m_finaleStep.Back -= back;
                m_finaleStep.Restart -= restart;
                m_finaleStep.Finish -= finish;
            }

            // The finalizer is empty, so suppressing it only skips a needless finalization pass.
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
        /// This shows the intro without calling its Reset, and it notifies the host even if the
        /// intro was already showing.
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
    }
}

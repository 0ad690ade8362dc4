using System;
using System.Windows.Controls;

using HQTools.Steps;

using TaldaVo.ConnectLink.Common.Locale;

namespace HQTools.Wizards
{
    /// <summary>
    /// The job index tool (mode DBTool): intro, which waits until HQ is closed, then the job index
    /// reset, then finale. HQ is started again on exit so it rebuilds the index.
    /// </summary>
    internal class HqDBResetWizard : IWizard
    {
        readonly IWizardStep m_introStep;
        readonly IWizardStep m_dbResetStep;
        readonly IWizardStep m_finaleStep;
        public event EventHandler<EventArgs> DisplayChanged;
        public event EventHandler<EventArgs> Finish;

        public HqDBResetWizard()
        {
            m_introStep = new IntroStep(LocaleSelector.Instance.Strings["Trouble_Welcome"], LocaleSelector.Instance.Strings["Trouble_ResetDBIntro"], true);
            m_introStep.Next += next;

            m_dbResetStep = new DBResetStep(WizardStepType.Middle);
            m_dbResetStep.Back += back;
            m_dbResetStep.Next += next;
            m_dbResetStep.Restart += restart;
            m_dbResetStep.DisplayChanged += dbReset_DisplayChanged;

            m_finaleStep = new FinaleStep(LocaleSelector.Instance.Strings["Trouble_ResetDBFinalMessage"]);
            m_finaleStep.Back += back;
            m_finaleStep.Restart += restart;
            m_finaleStep.Finish += finish;

            Reset();
        }

        private void finish(object sender, EventArgs e)
        {
            var handler = Finish;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        private void dbReset_DisplayChanged(object sender, EventArgs e)
        {
            CurrentDisplay = m_dbResetStep.Display;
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

        public Control CurrentDisplay { get; private set; }

        public void LoadNextStep()
        {
            if (CurrentDisplay == m_introStep.Display)
            {
                m_dbResetStep.Reset();
                CurrentDisplay = m_dbResetStep.Display;
            }
            else if (CurrentDisplay == m_dbResetStep.Display)
            {
                m_finaleStep.Reset();
                CurrentDisplay = m_finaleStep.Display;
            }

            onDisplayChanged();
        }

        public void LoadPreviousStep()
        {
            if (CurrentDisplay == m_dbResetStep.Display)
            {
                CurrentDisplay = m_introStep.Display;
            }
            else if (CurrentDisplay == m_finaleStep.Display)
            {
                CurrentDisplay = m_dbResetStep.Display;
            }

            onDisplayChanged();
        }

        public void Dispose()
        {
            m_dbResetStep.Back -= back;
            m_dbResetStep.Next -= next;
            m_dbResetStep.Restart -= restart;
            m_dbResetStep.DisplayChanged -= dbReset_DisplayChanged;
            m_dbResetStep.Dispose();

            m_finaleStep.Back -= back;
            m_finaleStep.Restart -= restart;
            m_finaleStep.Finish -= finish;
            m_finaleStep.Dispose();

            m_introStep.Next -= next;
            m_introStep.Dispose();
        }

        private void onDisplayChanged()
        {
            var handler = DisplayChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void Reset()
        {
            CurrentDisplay = m_introStep.Display;
            onDisplayChanged();
        }
    }
}

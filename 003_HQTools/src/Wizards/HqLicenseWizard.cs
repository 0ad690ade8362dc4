using System;
using System.Windows.Controls;

using HQTools.Steps;

namespace HQTools.Wizards
{
    /// <summary>
    /// Mode LicenseAndRegistration: the licence agreement page alone; the tool finishes when the
    /// page goes on with Next.
    /// </summary>
    internal class HqLicenseWizard : IWizard
    {
        readonly IWizardStep m_licenseStep;
        public event EventHandler<EventArgs> DisplayChanged;
        public event EventHandler<EventArgs> Finish;

        public HqLicenseWizard()
        {
            m_licenseStep = new LicenseAgreementStep();
            m_licenseStep.Next += next;
            Reset();
        }

        private void next(object sender, EventArgs e)
        {
            LoadNextStep();
        }

        public Control CurrentDisplay { get; private set; }

        public void LoadNextStep()
        {
            var handler = Finish;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void LoadPreviousStep()
        {
        }

        public void Dispose()
        {
            m_licenseStep.Next -= next;
            m_licenseStep.Dispose();
        }

        public void Reset()
        {
            CurrentDisplay = m_licenseStep.Display;
            var handler = DisplayChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}

/*
 * Wraps a RegionalSettingsDisplay as a wizard step that keeps one display for its whole life. It
 * relays the display's Next, Back, Restart and DisplayChanged events to the wizard under this
 * step's own events. The step type given at construction decides whether Back and Restart are
 * wired at all.
 */
using System;
using System.Windows.Controls;
using HQTools.Displays;

namespace HQTools.Steps
{
    internal class RegionalSettingsStep : IWizardStep, IDisposable
    {
        #region Fields
        private readonly RegionalSettingsDisplay m_display;
        #endregion

        public string WelcomeMsg;
        public string DescriptionMsg;

        public event EventHandler<EventArgs> Back;
        public event EventHandler<EventArgs> DisplayChanged;
        public event EventHandler<EventArgs> Next;
        public event EventHandler<EventArgs> Restart;
        public event EventHandler<EventArgs> Finish;


        #region Properties
        public bool ShowNext { get; set; }
        public bool ShowBack { get; set; }
        public bool ShowReset { get; set; }
        #endregion

        public RegionalSettingsStep(WizardStepType type)
        {
            m_display = new RegionalSettingsDisplay();
            m_display.Next += onNext;

            // For a First step, Back and Restart from the display are never relayed, so pressing
            // them has no effect through this step.
            if (type != WizardStepType.First)
            {
                m_display.Back += onPrevious;
                m_display.Restart += onRestart;
            }

            m_display.DisplayChanged += onDisplayChanged;
        }

        #region IWizardStep Members
        public UserControl Display
        {
            get { return m_display; }
        }

        /// <summary>
        /// Nothing to reset, since the step has only one display.
        /// </summary>
        public void Reset()
        {
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Removing the Back and Restart handlers is harmless even for a First step that never
        /// added them.
        /// </summary>
        public void Dispose()
        {
            m_display.Next -= onNext;
            m_display.Back -= onPrevious;
            m_display.Restart -= onRestart;
        }
        #endregion

        private void onNext(object sender, EventArgs e)
        {
            EventHandler<EventArgs> next = Next;
            if (next != null)
                next(sender, e);
        }

        private void onPrevious(object sender, EventArgs e)
        {
            EventHandler<EventArgs> back = Back;
            if (back != null)
                back(sender, e);
        }

        private void onRestart(object sender, EventArgs e)
        {
            EventHandler<EventArgs> restart = Restart;
            if (restart != null)
                restart(sender, e);
        }

        /// <summary>
        /// Forwards the display's own sender rather than this step.
        /// </summary>
        private void onDisplayChanged(object sender, EventArgs e)
        {
            EventHandler<EventArgs> displayChanged = DisplayChanged;
            if (displayChanged != null)
                displayChanged(sender, e);
        }

    }
}

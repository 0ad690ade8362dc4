/*
 * Wizard step that runs the given video through a VideoModeTestControl in SoftwareRendered mode
 * and asks the user, via Yes/No/Cancel, whether it displayed.
 */
using System.Windows.Controls;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Gui.Wizard;

namespace TaldaVo.ConnectLink.Gui.VideoConfigurationWizard
{
    public class SoftwareRenderedVideoTest : IWizardStep
    {
        private VideoModeTestControl m_control;

        public SoftwareRenderedVideoTest(string videoPath)
        {
            // Created only here, so the control and its state live as long as the step.
            m_control = new VideoModeTestControl(MediaDisplayMode.SoftwareRendered, videoPath);
        }

        public string Header
        {
            get { return "Basic Video Test"; }
        }

        public string Description
        {
            get { return "Checks your system to see if it can display video with the basic settings."; }
        }

        public Control Content
        {
            get { return this.m_control; }
        }

        /// <summary>
        /// Returns null, so there is no debug view for this step.
        /// </summary>
        public Control DebugContent { get { return null; } }

        public WizardWindow.ButtonContentDisplay ButtonDisplay
        {
            get { return WizardWindow.ButtonContentDisplay.YesNoCancel; }
        }
    }
}

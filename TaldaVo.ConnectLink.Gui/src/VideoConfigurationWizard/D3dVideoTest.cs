/*
 * Wizard step whose page is a VideoModeTestControl set to the D3dImage display mode for the given
 * video path, with Yes/No/Cancel buttons so the user can say whether playback worked.
 */
using System.Windows.Controls;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Gui.Wizard;

namespace TaldaVo.ConnectLink.Gui.VideoConfigurationWizard
{
    public class D3dVideoTest : IWizardStep
    {
        private VideoModeTestControl m_control;

        public D3dVideoTest(string videoPath)
        {
            // The control is created once here, so every read of Content returns this same
            // instance.
            m_control = new VideoModeTestControl(MediaDisplayMode.D3dImage, videoPath);
        }

        public string Header
        {
            get { return "Advanced Video Test"; }
        }

        public string Description
        {
            get { return "Checks your system to see if it can display video with the advanced settings."; }
        }

        public Control Content
        {
            get { return this.m_control; }
        }

        /// <summary>
        /// Null means this step has no debug panel.
        /// </summary>
        public Control DebugContent { get { return null; } }

        public WizardWindow.ButtonContentDisplay ButtonDisplay
        {
            get { return WizardWindow.ButtonContentDisplay.YesNoCancel; }
        }
    }
}

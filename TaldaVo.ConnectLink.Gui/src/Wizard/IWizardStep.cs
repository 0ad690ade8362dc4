using System.Windows.Controls;

namespace TaldaVo.ConnectLink.Gui.Wizard
{
    /// <summary>
    /// One page of a WizardRunner: WizardWindow shows its Header, Description and Content.
    /// </summary>
    public interface IWizardStep
    {
        string Header { get; }

        string Description { get; }

        Control Content { get; }

        Control DebugContent { get; }
    }
}

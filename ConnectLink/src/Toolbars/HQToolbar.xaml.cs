using System.Windows.Controls;

namespace ConnectLink.Toolbars
{
    /// <summary>
    /// Toolbar of the HQ inbox tab: each button sends an AppCommands command that AppLauncher handles.
    /// </summary>
    public partial class HQToolbar : ToolBar
    {
        public HQToolbar()
        {
            InitializeComponent();
        }
    }
}

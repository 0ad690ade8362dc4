using System.Windows.Controls;

namespace ConnectLink.Toolbars
{
    /// <summary>
    /// Toolbar of the import tabs (removable drives and Q-drives): each button sends an AppCommands command that AppLauncher handles.
    /// </summary>
    public partial class ImportToolbar : ToolBar
    {
        public ImportToolbar()
        {
            InitializeComponent();
        }
    }
}

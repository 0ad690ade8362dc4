using System.Windows.Controls;

namespace ConnectLink.Toolbars
{
    /// <summary>
    /// Toolbar of workspaces on an external location: each button sends an AppCommands command that AppLauncher handles.
    /// </summary>
    public partial class BackupToolbar : ToolBar
    {
        public BackupToolbar()
        {
            InitializeComponent();
        }
    }
}

using System.Windows.Controls;

namespace ConnectLink.Toolbars
{
    /// <summary>
    /// Toolbar of the equipment locker tabs: each button sends an AppCommands command that AppLauncher handles;
    /// adding and removing act on the product of the selected tab.
    /// </summary>
    public partial class EquipmentToolbar : ToolBar
    {
        public EquipmentToolbar()
        {
            InitializeComponent();
        }
    }
}

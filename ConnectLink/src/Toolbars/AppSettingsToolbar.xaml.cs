/*
 * Code-behind for a toolbar with two click handlers, both going through the shared AppLauncher
 * instance. One opens the settings window on its Preferences tab and the other opens the contacts
 * window, the same calls the File menu makes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ConnectLink.Windows;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Gui.Converters;
using TaldaVo.ConnectLink.Gui.Windows;
using Binding = System.Windows.Data.Binding;
using MenuItem = System.Windows.Controls.MenuItem;

namespace ConnectLink.Toolbars
{
    public partial class AppSettingsToolbar : ToolBar
    {
        public AppSettingsToolbar()
        {
            InitializeComponent();
        }

        private void setting_Click(object sender, RoutedEventArgs e)
        {
            AppLauncher.Instance.ShowSettingsWindow(SettingsWindow.TabItem.Preferences);
        }

        private void contacts_Click(object sender, RoutedEventArgs e)
        {
            AppLauncher.Instance.ShowContactsWindow();
        }
    }
}

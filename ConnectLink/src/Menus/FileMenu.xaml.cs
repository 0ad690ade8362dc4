/*
 * Code-behind for a menu whose items open the settings window on its preferences tab, show the
 * about dialog, and send trouble or feature requests through TicketSupport. Each handler finds its
 * host with Window.GetWindow, so the menu works in any window but attaches job data only when that
 * window is a JobWindow.
 */
using System.Windows;
using System.Windows.Controls;
using ConnectLink.Windows;
using Microsoft.Win32;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Gui.Controls;

namespace ConnectLink.Menus
{
    /// <summary>
    /// Interaction logic for FileMenu.xaml
    /// </summary>
    public partial class FileMenu : Menu
    {
        #region Constructor
        public FileMenu()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            AppLauncher.Instance.ShowSettingsWindow(SettingsWindow.TabItem.Preferences);
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            AppAbout about = new AppAbout { Owner = System.Windows.Window.GetWindow(this) as JobWindow };
            about.ShowDialog();
        }

        private void Ticket_Click(object sender, RoutedEventArgs e)
        {
            // The cast yields null outside a JobWindow, so job stays null and no job is passed
            // along.
            JobWindow window = System.Windows.Window.GetWindow(this) as JobWindow;
            Job job = null;
            if (window != null)
                job = window.Job;
            TicketSupport.SendTroubleTicket(System.Windows.Window.GetWindow(this), null, job);
        }

        private void SupportFeature_Click(object sender, RoutedEventArgs e)
        {
            TicketSupport.SendFeatureRequest(System.Windows.Window.GetWindow(this));
        }
        #endregion
    }
}

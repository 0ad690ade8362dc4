/*
 * Backs the application's File menu. Each click handler forwards to the shared AppLauncher
 * instance or to a support helper, and the menu's owning window is the parent of the dialogs it
 * raises. Opening a recent job is the only path with logic. The clicked item's RecentJobFile must
 * point to a folder that still holds the job database file and that matches a job already loaded
 * in a workspace. If either check fails, the user is offered removal of the entry.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ConnectLink.Windows;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Gui.Windows;
using Application = System.Windows.Application;
using Control = System.Windows.Controls.Control;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using RecentJobFile = TaldaVo.ConnectLink.Common.RecentFileList.RecentJobFile;

namespace ConnectLink.Menus
{
    /// <summary>
    /// Interaction logic for AppFileMenu.xaml
    /// </summary>
    public partial class AppFileMenu : Menu
    {
        public AppFileMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Scans every workspace's jobs in order and returns the first whose AbsoluteFolderPath
        /// equals path, or null when none match. The comparison is exact and case-sensitive, so an
        /// entry stored as C:\Jobs\A does not match a job loaded as c:\jobs\a.
        /// </summary>
        private Job GetJobByPath(string path)
        {
            foreach (var workSpace in AppLauncher.Instance.WorkSpaceHelper.Workspaces)
            {
                foreach (var job in workSpace.Jobs)
                {
                    if (job.AbsoluteFolderPath == path)
                    {
                        return job;
                    }
                }
            }
            return null;
        }

        private void PromptRemoveJob(RecentJobFile j)
        {
            // Removes the entry only when ShowMessage returns 0. The buttons are passed in the
            // order Yes, No, and the job name is inserted into the localized RemoveRecentMessage
            // text.
            if (Alert.ShowMessage(Window.GetWindow(this), "UnableToOpenJob",
                    string.Format(LocaleSelector.GetValue("RemoveRecentMessage"),
                        j.Name), "Yes", "No") == 0)
            {
                AppLauncher.Instance.RemoveRecentJob(j);
            }
        }

        private void Quit_Click(object sender, RoutedEventArgs e)
        {
            AppLauncher.Instance.Close();
        }

        private void RecentJob_Click(object sender, RoutedEventArgs e)
        {
            // OriginalSource is read rather than sender so that the specific recent-job item that
            // was clicked is found; anything other than a MenuItem bound to a RecentJobFile is
            // ignored.
            var r = e.OriginalSource as MenuItem;
            if (r != null)
            {
                var j = r.DataContext as RecentJobFile;

                if (j == null)
                {
                    return;
                }

                // A folder that exists on disk but is not loaded in any workspace gets the same
                // removal prompt as a missing database file.
                if (File.Exists(Path.Combine(j.FolderPath, WorkSpace.JobDbFileName)))
                {
                    var job = GetJobByPath(j.FolderPath);
                    if (job != null)
                    {
                        AppLauncher.Instance.OpenJobWindow(job);
                    }
                    else
                    {
                        PromptRemoveJob(j);
                    }
                }
                else
                {
                    PromptRemoveJob(j);
                }
            }
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            AppLauncher.Instance.ShowSettingsWindow(SettingsWindow.TabItem.Preferences);
        }

        private void Ticket_Click(object sender, RoutedEventArgs e)
        {
            TicketSupport.SendTroubleTicket(Window.GetWindow(this));
        }

        private void Contacts_Click(object sender, RoutedEventArgs e)
        {
            AppLauncher.Instance.ShowContactsWindow();
        }

        private void CheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            AppLauncher.Instance.CheckForUpdate(null, true);
        }

        private void MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Utilities.VersionHistoryUrl));
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            var aa = new AppAbout
            {
                Owner = AppLauncher.Instance
            };
            aa.ShowDialog();
        }

        private void SupportFeature_Click(object sender, RoutedEventArgs e)
        {
            TicketSupport.SendFeatureRequest(Window.GetWindow(this));
        }
    }
}

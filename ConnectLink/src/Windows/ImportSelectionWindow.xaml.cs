/*
 * Shows a modal list of workspaces to receive newly found jobs and returns the one the user picks.
 * ShowSelection builds the window over the caller's collection, picks a singular or plural title
 * and prompt from jobCount, blocks on ShowDialog, then returns the static m_selectedWorkspace that
 * Select_Click writes. Cancelling or closing the window leaves that field null, because the
 * constructor clears it. When the checkbox bound to the preferences is ticked, Select_Click also
 * stores the choice as the import workspace.
 */
using System.Windows;
using System.Windows.Controls;
using TaldaVo.ConnectLink.Common.Locale;
using static TaldaVo.ConnectLink.Common.Utilities;
using System.Collections.ObjectModel;
using TaldaVo.ConnectLink.Common.JobLocation;


namespace ConnectLink.Windows
{
    /// <span class='selflink'>
    /// Interaction logic for ImportSelectionWindow.xaml
    /// </span>
    public partial class ImportSelectionWindow : Window
    {
        /// <summary>
        /// Static, so the choice outlives the closed window instance and ShowSelection can read it
        /// after ShowDialog returns.
        /// </summary>
        private static WorkSpace m_selectedWorkspace;

        public ImportSelectionWindow()
        {
            InitializeComponent();
            this.SnapsToDevicePixels = true;
            ShowInTaskbar = true;
            cbImport.DataContext = SystemData.Preferences;
            // Clearing here means every dialog starts with null, so a cancelled dialog never
            // returns an earlier pick.
            m_selectedWorkspace = null;
        }

        public static WorkSpace ShowSelection(Window owner, ObservableCollection<WorkSpace> lbData, int jobCount)
        {
            ImportSelectionWindow importSelectionWindow = new ImportSelectionWindow
                                                              {
                                                                      Owner = owner,
                                                                      lbWorkspaces = { ItemsSource = lbData }
                                                              };

            // Only a count of exactly 1 uses the singular strings; any other value, including 0,
            // uses the plural ones.
            if (jobCount == 1)
            {
                importSelectionWindow.Title = string.Format(LocaleSelector.GetValue("NewJobFound"), jobCount);
                importSelectionWindow.tbSelectLocation.Text = LocaleSelector.GetValue("ImportJobLocation");
            }
            else
            {
                importSelectionWindow.Title = string.Format(LocaleSelector.GetValue("NewJobsFound"), jobCount);
                importSelectionWindow.tbSelectLocation.Text = LocaleSelector.GetValue("ImportJobsLocation");
            }
          
            // Blocks until one of the click handlers or the user closes the window.
            importSelectionWindow.ShowDialog();

            return m_selectedWorkspace;

         }
     
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Preselects the first workspace when nothing is selected, so Import can return a
            // workspace without the user clicking the list.
            if (lbWorkspaces.SelectedItem == null)
            {
                lbWorkspaces.SelectedIndex = 0;
            }

            System.Windows.Input.Keyboard.Focus(btnImport);
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            // With no selection this is null, and the caller gets the same result as a cancel.
            m_selectedWorkspace = (WorkSpace) lbWorkspaces.SelectedItem;
            if(cbImport.IsChecked == true)
            {
                AppLauncher.Instance.WorkSpaceHelper.ImportWorkSpace = m_selectedWorkspace;
            }

            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnAddJobSpace_Click(object sender, RoutedEventArgs e)
        {
            WorkSpace newWs  = AppLauncher.Instance.AddWorkspace(null);
            if (newWs != null)
            {
                lbWorkspaces.SelectedItem = newWs;
            }
        }
     }
}

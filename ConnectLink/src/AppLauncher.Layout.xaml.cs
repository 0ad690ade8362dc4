/*
 * Builds the launcher window in code: it binds the application commands to this class's handlers,
 * then assembles a header of file menu, user-info button, search box and toolbar tray above the
 * job selector.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.JobLocation;

namespace ConnectLink
{
    /// <summary>
    /// Interaction logic for AppLauncher.xaml
    /// </summary>
    public partial class AppLauncher : Window, IDatabaseSerializable, IWorkspaceLoadProgress
    {
        internal AppLauncher Self;
        internal Menus.AppFileMenu FileMenu;
        internal Button BtnUserInfo;
        internal Label LblLoggedInUserName;
        internal Label LblLoggedInAccount;
        internal ToolBarTray AppToolTray;
        internal TaldaVo.ConnectLink.Gui.Controls.SearchBox.SearchBox SearchBox;
        internal Controls.JobSelector MainContent;

        #region Layout

        /// <summary>
        /// In the header, BtnUserInfo is added before SearchBox so it sits furthest right, and
        /// AppToolTray, added last, fills whatever space remains.
        /// </summary>
        private void InitializeComponent()
        {
            Self = this;
            Self.Loaded += self_Loaded;

            AddCommandBinding(AppCommands.Open, OpenBinding_Executed, Open_CanExecute);
            AddCommandBinding(AppCommands.ArchiveJob, ArchiveJob_Executed, Archive_CanExecute);
            AddCommandBinding(AppCommands.DeleteJob, DeleteBinding_Executed, DeleteJob_CanExecute);
            AddCommandBinding(AppCommands.Restore, RestoreBinding_Executed, Restore_CanExecute);
            AddCommandBinding(AppCommands.Import, ImportBinding_Executed, ImportBinding_CanExecute);
            AddCommandBinding(AppCommands.ImportAll, ImportAllBinding_Executed, ImportBinding_CanExecute);
            AddCommandBinding(AppCommands.RemoveAllImported, RemoveAllImportedBinding_Executed, RemoveAllImportedBinding_CanExecute);
            AddCommandBinding(AppCommands.RemoveImported, RemoveImportedBinding_Executed, RemoveImportedBinding_CanExecute);
            AddCommandBinding(AppCommands.BrowseImport, BrowseImportBinding_Executed, BrowseImportBinding_CanExecute);
            AddCommandBinding(AppCommands.Execute, ExecuteBinding_Executed, Execute_CanExecute);
            AddCommandBinding(AppCommands.RefreshTabs, RefreshTabs_Executed, null);
            AddCommandBinding(AppCommands.Close, CloseBinding_Executed, CloseBinding_CanExecute);
            AddCommandBinding(AppCommands.Save, SaveBinding_Executed, SaveBinding_CanExecute);
            AddCommandBinding(AppCommands.Settings, SettingsBinding_Executed, SettingsBinding_CanExecute);
            AddCommandBinding(AppCommands.Eject, EjectBinding_Executed, EjectBinding_CanExecute);
            AddCommandBinding(AppCommands.AddWorkspace, AddWorkspaceBinding_Executed, AddWorkspaceBinding_CanExecute);
            AddCommandBinding(AppCommands.RemoveWorkspace, RemoveWorkspaceBinding_Executed, RemoveWorkspaceBinding_CanExecute);
            AddCommandBinding(AppCommands.RenameWorkspace, RenameWorkspaceBinding_Executed, RenameWorkspaceBinding_CanExecute);
            AddCommandBinding(AppCommands.ChangeLocation, ChangeLocationBinding_Executed, ChangeLocationBinding_CanExecute);
            AddCommandBinding(AppCommands.JobspaceProperties, JobspacePropertiesBinding_Executed, JobspacePropertiesBinding_CanExecute);
            AddCommandBinding(AppCommands.SetAsJobSpace, SetAsJobSpace_OnExecuted, SetAsJobSpace_OnCanExecute);
            AddCommandBinding(AppCommands.SetAsDrive, SetAsDrive_OnExecuted, SetAsDrive_OnCanExecute);
            AddCommandBinding(AppCommands.EmptyRecycle, EmptyRecycleBinding_Executed, EmptyRecycleBinding_CanExecute);
            AddCommandBinding(AppCommands.SearchJobs, SearchJobs_Executed, SearchJobs_CanExecute);
            AddCommandBinding(AppCommands.VideoConfiguration, VideoConfiguration_Executed, VideoConfiguration_CanExecute);
            AddCommandBinding(AppCommands.DdReset, DdReset_Executed, DdReset_CanExecute);
            AddCommandBinding(AppCommands.ConfigurationTool, ConfigurationTool_Executed, ConfigurationTool_CanExecute);
            AddCommandBinding(AppCommands.VideoWizard, VideoWizard_Executed, VideoWizard_CanExecute);
            AddCommandBinding(AppCommands.RestoreColumns, RestoreColumns_Executed, RestoreColumns_CanExecute);
            AddCommandBinding(AppCommands.CreateJob, CreateJob_Executed, CreateJob_CanExecute);
            AddCommandBinding(AppCommands.RecentJobs, null, RecentJobs_CanExecute);
            AddCommandBinding(AppCommands.SplitSessions, SplitSessions_Executed, SplitSessions_CanExecute);
            AddCommandBinding(AppCommands.JoinJobs, JoinJobs_Executed, JoinJobs_CanExecute);
            AddCommandBinding(AppCommands.Help, Help_Executed, Help_CanExecute);
            AddCommandBinding(AppCommands.GroupEdit, GroupEdit_Executed, null);
            AddCommandBinding(AppCommands.EquipmentCreate, EquipmentCreateBinding_Executed, EquipmentCreateBinding_CanExecute);
            AddCommandBinding(AppCommands.EquipmentLogin, EquipmentLoginBinding_Executed, EquipmentLoginBinding_CanExecute);
            AddCommandBinding(AppCommands.EquipmentUpdate, EquipmentUpdateBinding_Executed, EquipmentUpdateBinding_CanExecute);
            AddCommandBinding(AppCommands.EquipmentGetLatestVersion, EquipmentGetLatestVersionBinding_Executed, EquipmentGetLatestVersionBinding_CanExecute);
            AddCommandBinding(AppCommands.EquipmentAdd, EquipmentAddBinding_Executed, EquipmentAddBinding_CanExecute);
            AddCommandBinding(AppCommands.EquipmentRemove, EquipmentRemoveBinding_Executed, EquipmentRemoveBinding_CanExecute);
            AddCommandBinding(AppCommands.EquipmentAccount, EquipmentAccountBinding_Executed, EquipmentAccountBinding_CanExecute);
            AddCommandBinding(AppCommands.EquipmentAccountInfo, EquipmentAccountInfoBinding_Executed, EquipmentAccountInfoBinding_CanExecute);
            AddCommandBinding(AppCommands.EquipmentSignup, EquipmentSignupBinding_Executed, EquipmentSignupBinding_CanExecute);
            AddCommandBinding(AppCommands.EquipmentJobSearch, EquipmentJobSearchBinding_Executed, EquipmentJobSearchBinding_CanExecute);
            AddCommandBinding(AppCommands.EquipmentSupportWebsite, EquipmentSupportWebsiteBinding_Executed, EquipmentSupportWebsiteBinding_CanExecute);
            AddCommandBinding(AppCommands.EquipmentSupportEmail, EquipmentSupportEmailBinding_Executed, EquipmentSupportEmailBinding_CanExecute);
            AddCommandBinding(AppCommands.ManualUpdate, ManualUpdate_OnExecuted, ManualUpdate_CanExecute);
            AddCommandBinding(AppCommands.CancelUpload, CancelUpload_OnExecuted, CancelUpload_CanExecute);

            FileMenu = new Menus.AppFileMenu();

            LblLoggedInUserName = new Label();
            LblLoggedInAccount = new Label();
            var userInfoPanel = new StackPanel();
            userInfoPanel.Children.Add(LblLoggedInUserName);
            userInfoPanel.Children.Add(LblLoggedInAccount);
            BtnUserInfo = new Button { Content = userInfoPanel };

            AppToolTray = new ToolBarTray();

            SearchBox = new TaldaVo.ConnectLink.Gui.Controls.SearchBox.SearchBox();
            SearchBox.Search += SearchBox_Search;

            MainContent = new Controls.JobSelector();

            var header = new DockPanel();
            DockPanel.SetDock(FileMenu, Dock.Left);
            DockPanel.SetDock(BtnUserInfo, Dock.Right);
            DockPanel.SetDock(SearchBox, Dock.Right);
            header.Children.Add(FileMenu);
            header.Children.Add(BtnUserInfo);
            header.Children.Add(SearchBox);
            header.Children.Add(AppToolTray);

            var root = new DockPanel();
            DockPanel.SetDock(header, Dock.Top);
            root.Children.Add(header);
            root.Children.Add(MainContent);

            Content = root;
        }

        private void AddCommandBinding(ICommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute)
        {
            var binding = new CommandBinding(command);
            // A null handler is skipped, so RecentJobs gets only a can-execute check, and
            // RefreshTabs and GroupEdit get only execute handlers.
            if (executed != null)
            {
                binding.Executed += executed;
                binding.PreviewExecuted += executed;
            }
            if (canExecute != null)
            {
                binding.CanExecute += canExecute;
                binding.PreviewCanExecute += canExecute;
            }
            CommandBindings.Add(binding);
        }

        #endregion // Layout
    }
}

using System.Windows.Input;
using TaldaVo.ConnectLink.Common;

namespace ConnectLink
{
    /// <summary>
    /// The commands AppLauncher binds, under its own names: each is the shared command of
    /// CommandLibrary, so toolbars, menus and controls that send CommandLibrary commands reach
    /// AppLauncher's handlers.
    /// </summary>
    public static class AppCommands
    {
        public static RoutedUICommand AddWorkspace { get { return CommandLibrary.AddWorkspace; } }
        public static RoutedUICommand ArchiveJob { get { return CommandLibrary.Archive; } }
        public static RoutedUICommand BrowseImport { get { return CommandLibrary.BrowseImport; } }
        public static RoutedUICommand CancelUpload { get { return CommandLibrary.CancelUpdate; } }
        public static RoutedUICommand ChangeLocation { get { return CommandLibrary.ChangeWorkspaceLocation; } }
        public static RoutedUICommand Close { get { return CommandLibrary.CloseAll; } }
        public static RoutedUICommand ConfigurationTool { get { return CommandLibrary.ConfigurationTool; } }
        public static RoutedUICommand CreateJob { get { return CommandLibrary.CreateJob; } }
        public static RoutedUICommand DdReset { get { return CommandLibrary.DBReset; } }
        public static RoutedUICommand DeleteJob { get { return CommandLibrary.Delete; } }
        public static RoutedUICommand Eject { get { return CommandLibrary.Eject; } }
        public static RoutedUICommand EmptyRecycle { get { return CommandLibrary.Empty; } }
        public static RoutedUICommand EquipmentAccount { get { return CommandLibrary.EquipmentAccount; } }
        public static RoutedUICommand EquipmentAccountInfo { get { return CommandLibrary.EquipmentAccountInfo; } }
        public static RoutedUICommand EquipmentAdd { get { return CommandLibrary.EquipmentAdd; } }
        public static RoutedUICommand EquipmentCreate { get { return CommandLibrary.EquipmentCreate; } }
        public static RoutedUICommand EquipmentGetLatestVersion { get { return CommandLibrary.EquipmentGetLatestVersion; } }
        public static RoutedUICommand EquipmentJobSearch { get { return CommandLibrary.EquipmentJobSearch; } }
        public static RoutedUICommand EquipmentLogin { get { return CommandLibrary.EquipmentLogin; } }
        public static RoutedUICommand EquipmentRemove { get { return CommandLibrary.EquipmentRemove; } }
        public static RoutedUICommand EquipmentSignup { get { return CommandLibrary.EquipmentSignup; } }
        public static RoutedUICommand EquipmentSupportEmail { get { return CommandLibrary.SupportEmail; } }
        public static RoutedUICommand EquipmentSupportWebsite { get { return CommandLibrary.SupportWebsite; } }
        public static RoutedUICommand EquipmentUpdate { get { return CommandLibrary.EquipmentUpdate; } }
        public static RoutedUICommand Execute { get { return CommandLibrary.ExecuteRoutedCommand; } }
        public static RoutedUICommand GroupEdit { get { return CommandLibrary.GroupEdit; } }
        public static RoutedUICommand Help { get { return CommandLibrary.Help; } }
        public static RoutedUICommand Import { get { return CommandLibrary.Import; } }
        public static RoutedUICommand ImportAll { get { return CommandLibrary.ImportAll; } }
        public static RoutedUICommand JobspaceProperties { get { return CommandLibrary.JobspaceProperties; } }
        public static RoutedUICommand JoinJobs { get { return CommandLibrary.JoinJobs; } }
        public static RoutedUICommand ManualUpdate { get { return CommandLibrary.ManualUpdate; } }
        public static RoutedUICommand Open { get { return CommandLibrary.Open; } }
        public static RoutedUICommand RecentJobs { get { return CommandLibrary.RecentJobs; } }
        public static RoutedUICommand RefreshTabs { get { return CommandLibrary.Refresh; } }
        public static RoutedUICommand RemoveAllImported { get { return CommandLibrary.RemoveAllImported; } }
        public static RoutedUICommand RemoveImported { get { return CommandLibrary.RemoveImported; } }
        public static RoutedUICommand RemoveWorkspace { get { return CommandLibrary.RemoveWorkspace; } }
        public static RoutedUICommand RenameWorkspace { get { return CommandLibrary.RenameWorkspace; } }
        public static RoutedUICommand Restore { get { return CommandLibrary.Restore; } }
        public static RoutedUICommand RestoreColumns { get { return CommandLibrary.RestoreColumns; } }
        public static RoutedUICommand Save { get { return CommandLibrary.SaveAll; } }
        public static RoutedUICommand SearchJobs { get { return CommandLibrary.SearchJobs; } }
        public static RoutedUICommand SetAsDrive { get { return CommandLibrary.SetAsDrive; } }
        public static RoutedUICommand SetAsJobSpace { get { return CommandLibrary.SetAsJobSpace; } }
        public static RoutedUICommand Settings { get { return CommandLibrary.Settings; } }
        public static RoutedUICommand SplitSessions { get { return CommandLibrary.SplitSessionToMany; } }
        public static RoutedUICommand VideoConfiguration { get { return CommandLibrary.VideoConfiguration; } }
        public static RoutedUICommand VideoWizard { get { return CommandLibrary.VideoWizard; } }
    }
}

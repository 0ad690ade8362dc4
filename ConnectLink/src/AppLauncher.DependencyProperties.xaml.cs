/*
 * Registers two string dependency properties, SaveFolder and ArchiveFolder, on AppLauncher, and
 * declares the SubMenus enum naming the Main and JobFolderView submenus.
 */
using System.Windows;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.JobLocation;

namespace ConnectLink
{
    public partial class AppLauncher : IDatabaseSerializable, IWorkspaceLoadProgress
    {
        #region DependancyProperties

        /// <summary>
        /// Registered without metadata, so both properties default to null until set.
        /// </summary>
        public static readonly DependencyProperty SaveFolderProperty = DependencyProperty.Register("SaveFolder", typeof(string), typeof(AppLauncher));

        public static readonly DependencyProperty ArchiveFolderProperty = DependencyProperty.Register("ArchiveFolder", typeof(string), typeof(AppLauncher));

        #endregion

        #region Submenus

        public enum SubMenus
        {
            Main,
            JobFolderView
        }

        #endregion
    }
}

/*
 * A tree view of job and workspace tabs that takes drops of job folders from the file system and
 * copies, moves, imports or recycles them. While the pointer is over the control, Grid_DragOn
 * picks the target tab, scrolls near the edges and decides the drag effect. It stores the result
 * in mDropTarget and mOption, which Grid_DroppedOn then reads to run the action, and
 * Grid_DragOnLeave clears the target. Sort toggles are kept in a static dictionary that the
 * database settings calls write and read. The converters and the template selector choose a group,
 * a context menu and a data template for each tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaVo.ConnectLink.Common;
using System.Windows.Controls;
using TaldaVo.ConnectLink.Common.JobTabs;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.JobLocation;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Windows.Data;
using TaldaVo.ConnectLink.Gui.DragDrop;
using TaldaVo.ConnectLink.Gui.Windows;
using System.ComponentModel;
using ConnectLink.Hardware;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Products;
using System.IO;

namespace ConnectLink.Controls
{
    /// <summary>
    /// This control displays a list of jobs to be imported or workspaces to be used.
    /// </summary>
    public partial class JobItemList : TreeView, IDatabaseSerializable
    {

        /// <summary>
        /// Set by Grid_DragOn, read by Grid_DroppedOn and cleared by Grid_DragOnLeave, so a drop
        /// only acts if a drag-over event found a tab first.
        /// </summary>
        private JobTabView mDropTarget = null;

        /// <summary>
        /// Static, so every JobItemList shares one set of toggles; keys are ListSortPriority names
        /// stored by SetPropertyValue and returned by GetPropertyValues.
        /// </summary>
        public static Dictionary<string, string> groupToggles = new Dictionary<string, string>();
        /// <summary>
        /// name of group
        /// </summary>
        private const string mGroupName = "Controls.JobItemList";

        /// <summary>
        /// Holds the action chosen during the last drag-over; Grid_DroppedOn may replace it with
        /// Import, and leaving the control does not reset it.
        /// </summary>
        private ActionType mOption = ActionType.Copy;
        /// <summary>
        /// This default constructor creates a new JobItemList and initializes its
        /// component objects.
        /// </summary>
        public JobItemList()
        {
            // Any exception from loading the stored settings is swallowed, so construction still
            // reaches InitializeComponent; the settings call runs before the XAML components
            // exist.
            try
            {
                SqliteDatabaseConnection.Instance.SetApplicationSettings(this);
            }
            catch (System.Exception)
            {
            }
            InitializeComponent();
        }
        /// <summary>
        /// Tab mouse down event
        /// To rename workspace
        /// </summary>
        private void Tab_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left double-click triggers the rename, and marking it handled stops the event
            // routing further.
            if (e.ClickCount == 2 && e.ChangedButton == MouseButton.Left)
            {
                e.Handled = true;
                AppLauncher.Instance.EnableRenameWorkspace();
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first ScrollViewer found,
        /// including dp itself, or null when the subtree has none.
        /// </summary>
        private static ScrollViewer GetScroller(DependencyObject dp)
        {
            if (dp is ScrollViewer)
                return (ScrollViewer)dp;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dp); i++)
            {
                Object child = VisualTreeHelper.GetChild(dp, i);
                if (child is ScrollViewer)
                    return (ScrollViewer)child;
                ScrollViewer sub = GetScroller((DependencyObject)child);
                if (sub != null)
                    return sub;
            }
            return null;
        }

        private void Grid_DragOn(object sender, DragOnEventArgs args)
        {
            if (sender == null)
                return;

            if (!args.DragEventArgs.Data.GetDataPresent(DataFormats.FileDrop, true))
                return;

            if (sender is DependencyObject == false)
                return;

            // Walks up the visual tree from the sender until a TreeViewItem is reached; that
            // item's JobTabView becomes the drop target, and if none is found the loop ends with
            // tabParent null.
            DependencyObject parent = (DependencyObject)sender;
            DependencyObject tabParent = VisualTreeHelper.GetParent( parent );
            while ( tabParent != null )
            {
                tabParent = VisualTreeHelper.GetParent( parent );
                if ( tabParent is TreeViewItem )
                {
                    this.mDropTarget = ((TreeViewItem)tabParent).DataContext as JobTabView;
                    break;
                }
                parent = tabParent;
            }

            if (mDropTarget == null)
                return;

            // A collapsed tab is expanded while hovered so its contents show during the drag.
            if (tabParent != null && !((TreeViewItem)tabParent).IsExpanded)
                ((TreeViewItem)tabParent).IsExpanded = true;

            // Example: height 400 gives max 200; the pointer at Y=380 gives 0.9, so the view
            // scrolls down by 13.5, and Y=20 gives -0.9 and scrolls up; between Y=110 and Y=290
            // the value stays within 0.45 and no scrolling happens.
            double max = this.RenderSize.Height / 2;
            double progOfMax = (args.DragEventArgs.GetPosition(this).Y - max) / max; //Progress through control in range -1..1

            ScrollViewer sv;

            // The ScrollViewer is looked up once and cached in Tag, so later drag-over events skip
            // the tree search.
            if ( Tag is ScrollViewer ) 
                sv = (ScrollViewer)this.Tag;
            else
                Tag = sv = GetScroller(this); //Where we have to start to look for the scroll viewer (the grid may be inside stuff)
            if (sv != null && Math.Abs(progOfMax) > .45)
            { //If the scroll viewer is actually found, and we are near the top or bottom edge
                this.Tag = sv;
                double newPos = sv.VerticalOffset + progOfMax * 15; //Change the 15 to set speed
                sv.ScrollToVerticalOffset(newPos);
            }

            // The event is handled before the checks below, so each early return leaves Effects as
            // this method found it.
            args.Handled = true;

            // These tab types accept no drop at all.
            if (mDropTarget.Type == TabType.DVDImport || mDropTarget.Type == TabType.HQ || mDropTarget.Type == TabType.Media || mDropTarget.Type == TabType.Equipment)
                return;

            // A workspace target must be Online or LowSpace to take a drop.
            if (mDropTarget.ContentData is WorkSpace && ((WorkSpace)mDropTarget.ContentData).Status != WorkspaceStatus.Online && ((WorkSpace)mDropTarget.ContentData).Status != WorkspaceStatus.LowSpace)
                return;

            var dropFiles = (string[])args.DragEventArgs.Data.GetData(DataFormats.FileDrop);

            // The source folder comes from the first dropped path only, and dropping back onto the
            // workspace it came from is ignored.
            string dropLocation = System.IO.Path.GetDirectoryName(dropFiles[0]);
            var workspace = (this.mDropTarget.ContentData as WorkSpace);
            if (workspace != null && dropLocation == workspace.Location)
                return;

            // Every dropped path must be a job folder; a single non-job path rejects the whole
            // drop.
            foreach (string path in dropFiles)
            {
                if (!Utilities.IsTaldaVoJobFolder(path))
                    return;
            }

            // Jobs already under a "_recycle" folder cannot be dropped onto the recycling tab
            // again.
            if (dropLocation != null && dropLocation.ToLower().Contains("_recycle"))
            {
                if (mDropTarget.Type == TabType.RecyclingDirectory)
                    return;
            }

            // If any selected job lacks write access, it cannot be recycled and elsewhere can only
            // be copied; this checks the selector's selection, not the dropped paths.
            foreach (var job in AppLauncher.Instance.JobSelector.SelectedJobs)
			{
				if( !job.HasWriteAccess )
					{
					if(mDropTarget.Type == TabType.RecyclingDirectory)
					{
						return;
					}
					else
					{
						args.DragEventArgs.Effects = DragDropEffects.Copy;
						this.mOption = ActionType.Copy;
						return;   
					}
				}                   
			}

            // A read-only source workspace gets the same rule: no recycling, copy only.
            if (dropLocation != null && WorkSpace.FindWorkSpace(new System.IO.DirectoryInfo(dropLocation)).Status == WorkspaceStatus.ReadOnly)
            {
                if (mDropTarget.Type == TabType.RecyclingDirectory)
                    return;
                else
                {
                    args.DragEventArgs.Effects = DragDropEffects.Copy;
                    this.mOption = ActionType.Copy;
                    return;
                }
            }

            // Recycling is a move.
            if (mDropTarget.Type == TabType.RecyclingDirectory)
            {
                args.DragEventArgs.Effects = DragDropEffects.Move;
                this.mOption = ActionType.Move;
            }
            else
            {
                // Non recycle targets that are not a WorkSpace take no drop here.
                if (workspace == null)
                    return;
                // Across drives the default is copy and Ctrl+left button gives move; on the same
                // drive the default is move and Ctrl gives copy. KeyStates must match exactly, so
                // any other key held, such as Shift, falls to the default.
                if (!Utilities.CheckSameDrive(dropLocation, workspace.Location))
                {
                    if (args.DragEventArgs.KeyStates == (DragDropKeyStates.ControlKey | DragDropKeyStates.LeftMouseButton))
                    {
                        args.DragEventArgs.Effects = DragDropEffects.Move;
                        this.mOption = ActionType.Move;
                    }
                    else
                    {
                        args.DragEventArgs.Effects = DragDropEffects.Copy;
                        this.mOption = ActionType.Copy;
                    }
                }
                else
                {
                    if (args.DragEventArgs.KeyStates == (DragDropKeyStates.ControlKey | DragDropKeyStates.LeftMouseButton))
                    {
                        args.DragEventArgs.Effects = DragDropEffects.Copy;
                        this.mOption = ActionType.Copy;
                    }
                    else
                    {
                        args.DragEventArgs.Effects = DragDropEffects.Move;
                        this.mOption = ActionType.Move;
                    }
                }
            }

        }

        private void Grid_DroppedOn(object sender, DragOnEventArgs args)
        {
            // Relies on the target left by Grid_DragOn; after Grid_DragOnLeave it is null and the
            // drop is ignored.
            if (mDropTarget == null)
                return;

            if (!args.DragEventArgs.Data.GetDataPresent(DataFormats.FileDrop, true))
                return;

            args.Handled = true;

            var dropFiles = (string[])args.DragEventArgs.Data.GetData(DataFormats.FileDrop);

            var externalJobsList = new ObservableCollection<Job>();
            foreach (string path in dropFiles)
            {
                // Each path's parent folder is taken as its source workspace, and the job is
                // looked up by folder name; one missing job aborts the whole drop.
                DirectoryInfo jobFolder = new DirectoryInfo(path);
                DirectoryInfo workSpaceFolder = jobFolder.Parent;

                WorkSpace sourceWorkspace = WorkSpace.FindWorkSpace(workSpaceFolder);
                Job job = sourceWorkspace.TryFindJob(jobFolder.Name);
                if (job == null)
                    return;
                if (AppLauncher.Instance.IsJobFolderOpen(job))
                {
                    // Alert returns the index of the chosen button, so 0 is "Yes"; "No" skips this
                    // job but keeps the loop going, while a failed close aborts the whole drop.
                    if (Alert.ShowMessage(Window.GetWindow(this), "Job is open", "Do you want to close the job and continue the operation?", new string[] { "Yes", "No" }) == 0)
                    {
                        if (AppLauncher.Instance.CloseJobWindow(job))
                            externalJobsList.Add(job);
                        else
                            return;
                    }
                }
                else
                {
                    externalJobsList.Add(job);
                }
            }

            // Import mode depends only on the first job's workspace type; CheckExistingJobs may
            // return a shorter list, including an empty one when the user cancels.
            if (null != mDropTarget && mDropTarget.Type != TabType.RecyclingDirectory && 0 < externalJobsList.Count)
            {
                if (TaldaVo.ConnectLink.Common.WorkspaceType.Import == externalJobsList[0].WorkSpace.Type)
                {
                    //check existing
                    externalJobsList = AppLauncher.Instance.JobSelector.CheckExistingJobs(externalJobsList);
                    mOption = ActionType.Import;
                }
            }

            //if user cancelled, do nothing
            if (externalJobsList.Count <= 0)
                return;

            // A target that is not a workspace only takes recycling; any other such tab does
            // nothing.
            var targetWorkSpace = mDropTarget.ContentData as WorkSpace;
            if (targetWorkSpace == null)
            {
                if (mDropTarget.Type == TabType.RecyclingDirectory)
                    AppLauncher.Instance.JobSelector.RecycleJobs(new List<Job>(externalJobsList));
            }
            else
            {
                // The action and its history entry use the same option and job list, so the
                // recorded action matches what ran.
                JobAction.PerformJobAction(externalJobsList, targetWorkSpace.Location, mOption, AppLauncher.Instance);
                AppLauncher.Instance.ActionHistory.CreateCustomAction(new TaldaVo.ConnectLink.Common.ActionHistory.ActionItem(mOption, TaldaVo.ConnectLink.Common.ActionPriority.Normal, externalJobsList, null,
                    targetWorkSpace, null));

                // Only an import flags the jobs as new in the target workspace.
                if (ActionType.Import == mOption)
                {
                    //flag the newly imported jobs
                    AppLauncher.Instance.JobSelector.FlagNewItems(externalJobsList, targetWorkSpace);
                }

                // Both the recycled and the import lists are refreshed after any drop onto a
                // workspace, since jobs may have left either one.
                AppLauncher.Instance.JobSelector.RefreshRecycledItems();
                AppLauncher.Instance.JobSelector.RefreshImportItems();

            }
        }

        private void Grid_DragOnLeave(object sender, DragOnEventArgs args)
        {
            // Clearing the target makes a drop outside the list a no-op.
            mDropTarget = null;
        }

        public string GroupName
        {
            get { return mGroupName; }
        }

        /// <summary>
        /// Only the five ListSortPriority names are stored; any other property name is ignored, and
        /// a repeated name overwrites the earlier value.
        /// </summary>
        public void SetPropertyValue(string propertyName, string propertyValue)
        {
            if (propertyName == ListSortPriority.JobGroupSort.ToString())
            {
                groupToggles[ListSortPriority.JobGroupSort.ToString()] = propertyValue;
            }
            else if (propertyName == ListSortPriority.FlagSort.ToString())
            {
                groupToggles[ListSortPriority.FlagSort.ToString()] = propertyValue;
            }
            else if (propertyName == ListSortPriority.AlphaSort.ToString())
            {
                groupToggles[ListSortPriority.AlphaSort.ToString()] = propertyValue;
            }
            else if (propertyName == ListSortPriority.TimeSort.ToString())
            {
                groupToggles[ListSortPriority.TimeSort.ToString()] = propertyValue;
            }
            else if (propertyName == ListSortPriority.CurrentSort.ToString())
            {
                groupToggles[ListSortPriority.CurrentSort.ToString()] = propertyValue;
            }
        }

        /// <summary>
        /// Copies the pairs into a new list, so callers never hold the shared dictionary itself.
        /// </summary>
        public List<KeyValuePair<string, string>> GetPropertyValues()
        {
            List<KeyValuePair<string, string>> properties = new List<KeyValuePair<string, string>>();

            foreach (KeyValuePair<string, string> pair in groupToggles)
            {
                properties.Add(new KeyValuePair<string, string>(pair.Key, pair.Value));
            }
            return properties;
        }

    }

    /// <summary>
    /// Maps a JobGroup to the instance with the same GroupId in the selector's JobGroups, so the
    /// binding gets the current group object.
    /// </summary>
    public class ColorGroupConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
             System.Globalization.CultureInfo culture)
        {
            if (value is JobGroup)
            {
                foreach (JobGroup Group in AppLauncher.Instance.JobSelector.JobGroups)
                {
                    if (Group.GroupId == ((JobGroup)value).GroupId)
                        return Group;
                }
            }
            
            //if the job doesn't have a Group, return 
            if (AppLauncher.Instance.JobSelector.JobGroups.Count > 0)
                return AppLauncher.Instance.JobSelector.JobGroups[0];
            else
                return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            // Two-way bindings get the value back unchanged.
            return value;
        }
    }

    /// <summary>
    /// Converts the selected tab type to display the correct context menu
    /// </summary>
    public class ContextMenuConverter : IValueConverter
    {
        public ContextMenu RecycleContextMenu { set; get; }
        public ContextMenu ImportContextMenu { set; get; }
        public ContextMenu DVDContextMenu { set; get; }
        public ContextMenu EquipmentContextMenu { set; get; }
        public ContextMenu HQContextMenu { set; get; }
        public ContextMenu WorkspaceContextMenu { set; get; }
        public ContextMenu BackupContextMenu { set; get; }

        public object Convert(object value, Type targetType, object parameter,
             System.Globalization.CultureInfo culture)
        {
            // Media and Equipment share one menu, any TabType not listed gets the workspace menu,
            // and a value that is not a TabType gives no menu.
            if (value is TabType)
            {
                switch ((TabType)value)
                {
                    case TabType.RecyclingDirectory:
                        return this.RecycleContextMenu;
                    case TabType.Import:
                        return this.ImportContextMenu;
                    case TabType.DVDImport:
                        return this.DVDContextMenu;
                    case TabType.Media:
                    case TabType.Equipment:
                        return this.EquipmentContextMenu;
                    case TabType.HQ:
                        return this.HQContextMenu;
                    case TabType.Backup:
                        return this.BackupContextMenu;
                    default:
                        return this.WorkspaceContextMenu;
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // One-way only; a two-way binding through this converter throws.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Selects a datatemplate
    /// </summary>
    public class TabTemplateSelector : DataTemplateSelector
    {
        public DataTemplate WorkspaceTemplate { get; set; }
        public DataTemplate ProductTemplate { get; set; }
        public DataTemplate DVDTemplate { get; set; }
        public DataTemplate RecycleTemplate { get; set; }
        public DataTemplate SearchTemplate { get; set; }
        public DataTemplate UnknownTemplate { get; set; }
        public DataTemplate TempTemplate { get; set; }
        public DataTemplate ImportTemplate { get; set; }

        /// <summary>
        /// The order of checks matters: Product content wins first, and a Backup tab without
        /// workspace content still gets the workspace template.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is JobTabView)
            {
                JobTabView tab = (JobTabView)item;
                if (tab.ContentData is Product)
                {
                    return this.ProductTemplate;
                }
                else if (tab.ContentData is WorkSpace || tab.Type == TabType.Backup)
                {
                    // Import-type workspaces get their own template; every other workspace type,
                    // and Backup tabs, get WorkspaceTemplate.
                    if (!(tab.ContentData is WorkSpace) || ((WorkSpace)tab.ContentData).Type != TaldaVo.ConnectLink.Common.WorkspaceType.Import)
                        return this.WorkspaceTemplate;
                    else
                        return this.ImportTemplate;
                }
                else if (tab.ContentData is CdDvdDrive)
                {
                    return this.DVDTemplate;
                }
                else if (tab.Type == TabType.RecyclingDirectory)
                {
                    return this.RecycleTemplate;
                }
                else if (tab.Type == TabType.Search)
                {
                    return this.SearchTemplate;
                }
                else if (tab.Type == TabType.Import)
                {
                    // A TabType.Import tab whose content is not a workspace gets TempTemplate
                    // rather than ImportTemplate.
                    return this.TempTemplate;
                }
            }
            // Items that are not a JobTabView, or tabs matching no rule above, get
            // UnknownTemplate.
            return this.UnknownTemplate;
        }
    }
}

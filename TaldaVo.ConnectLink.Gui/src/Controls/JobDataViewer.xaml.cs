/*
 * Shows one Job in two tree views (JobTreeView and JobReportTreeView), keeps track of what the
 * user has selected, and reports changes through bubbling routed events. Setting the DataContext
 * loads the job into both trees. A selection from code (SelectItem) or from the user (the
 * OnSelected handlers) goes through SetSelectedData, which stores the chosen data object and
 * raises the matching event. A right-click records a focused item that overrides the selection
 * until its context menu closes, so the routed-command handlers act on that node. Dragged
 * bookmarks and media files are copied into a segment's folder, and then bookmarks are added for
 * them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.Media;
using TaldaVo.ConnectLink.Gui.ControlArgs;
using TaldaVo.ConnectLink.Gui.DragDrop;
using TaldaVo.ConnectLink.Gui.DragDrop.WpfExtensions;
using TaldaVo.ConnectLink.Gui.Windows;

namespace TaldaVo.ConnectLink.Gui.Controls
{
    /// <summary>
    /// Interaction logic for JobDataViewer.xaml
    /// </summary>
    public partial class JobDataViewer: IDisposable
    {
        /// <summary>
        /// Bubbling event raised with BookmarkChangedEventArgs when SetSelectedData lands on a
        /// Bookmark node.
        /// </summary>
        public static readonly RoutedEvent SelectedItemChangedEvent = EventManager.RegisterRoutedEvent("SelectedItemChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(JobDataViewer));

        /// <summary>
        /// Bubbling event raised with SegmentChangedEventArgs: the segment when a Segment node is
        /// selected, null when the Job root node is selected.
        /// </summary>
        public static readonly RoutedEvent SelectedDataChangedEvent = EventManager.RegisterRoutedEvent("SelectedDataChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(JobDataViewer));

        /// <summary>
        /// Raised with plain RoutedEventArgs on a left double-click over a job, segment or bookmark
        /// node.
        /// </summary>
        public static readonly RoutedEvent BookmarkDoubleClickedEvent = EventManager.RegisterRoutedEvent("BookmarkDoubleClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(JobDataViewer));

        /// <summary>
        /// Raised with DataViewerCommandEventArgs carrying the CommandRequest chosen by one of the
        /// playback command handlers.
        /// </summary>
        public static readonly RoutedEvent BookmarkCommandRequestedEvent = EventManager.RegisterRoutedEvent("BookmarkCommandRequested", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(JobDataViewer));

        /// <summary>
        /// The job being shown, taken from the DataContext and cleared by Dispose; most public
        /// methods and command handlers return early when it is null.
        /// </summary>
        private Job _job;

        /// <summary>
        /// At most one properties window exists at a time: SetupPropertiesWindow creates it and
        /// DestroyPropertiesWindow closes it and resets the field.
        /// </summary>
        private BookmarkPropertiesWindow _propertiesWindow;

        /// <summary>
        /// Only stored and returned by the Orientation property; nothing else in this class reads
        /// it.
        /// </summary>
        private Orientation _orientation = Orientation.Vertical;

        /// <summary>
        /// Data item under the last right-click. SelectedItem prefers it over _selectedItem. It is
        /// cleared when the context menu closes, when a new selection is applied, or by
        /// ClearSelected.
        /// </summary>
        private object _focusedItem;

        /// <summary>
        /// DataContext of the tree item last handled by SetSelectedData.
        /// </summary>
        private object _selectedItem;

        /// <summary>
        /// Re-entry guard. It is true only while SetSelectedData itself sets IsSelected, so the
        /// OnSelected handlers fired by that change do not call SetSelectedData a second time.
        /// </summary>
        private bool _selectedItemSet;

        public Orientation Orientation
        {
            get { return _orientation; }
            set { _orientation = value; }
        }

        /// <summary>
        /// Values sent out through BookmarkCommandRequested; each one is fixed to an explicit
        /// number.
        /// </summary>
        public enum CommandRequest
        {
            ToggleVideo = 0,
            CaptureImage = 1,
            StepForward = 2,
            StepBack = 3
        }

        public Job CurrentJob => _job;

        /// <summary>
        /// Returns the first segment flagged IsActiveSession, otherwise the first segment,
        /// otherwise null. It reads CurrentJob.Segments with no null check, so a job must be
        /// loaded.
        /// </summary>
        public Segment CurrentSegment
        {
            get
            {
                foreach (var segment in CurrentJob.Segments.Where(segment => segment.IsActiveSession))
                {
                    return segment;
                }

                return !CurrentJob.Segments.Any() ? null : CurrentJob.Segments[0];
            }
        }

        /// <summary>
        /// Reads _job directly, so it needs a loaded job.
        /// </summary>
        public int BookmarkCount
        {
            get { return _job.AllBookmarks.Count; }
        }

        /// <summary>
        /// The right-clicked item wins over the tree selection. The command CanExecute and Executed
        /// handlers read this, so a context-menu command acts on the node that was right-clicked
        /// even when another node is selected.
        /// </summary>
        public object SelectedItem
        {
            get
            {
                return _focusedItem ?? _selectedItem;
            }
        }

        public JobDataViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Priority is bookmarks, then segments, then the job itself. For example, a job with two
        /// segments and no bookmarks selects its first segment, and a job with no segments selects
        /// the job node.
        /// </summary>
        public void SelectFirstItem()
        {
            if (_job == null) return;
            if (_job.AllBookmarks.Count < 1)
            {
                if (_job.Segments.Count < 1)
                {
                    SelectJob();
                }
                else
                {
                    SelectFirstSegment();
                }
            }
            else
            {
                SelectFirstBookmark();
            }
        }
        /// <summary>
        /// Looks only at the first segment. If that segment has no bookmarks, the segment itself is
        /// selected, even when later segments do have bookmarks.
        /// </summary>
        public void SelectFirstBookmark()
        {
            if (_job == null || _job.Segments.Count < 1) return;

            if (_job.Segments[0].Bookmarks.Count < 1)
            {
                SelectItem(_job.Segments[0]);
            }
            else
            {
                SelectItem(_job.Segments[0].Bookmarks[0]);
            }
        }

        public void SelectFirstSegment()
        {
            if (_job == null || _job.Segments.Count < 1) return;

            SelectItem(_job.Segments[0]);
        }

        public void SelectJob()
        {
            if (_job == null) return;
            SelectItem(_job);
        }

        /// <summary>
        /// Finds the item's container in JobTreeView, focuses it and marks it selected, then forces
        /// selection, then stores the data and raises the selection event. A missing container
        /// makes Focus throw; the catch below swallows that, so selecting an item whose container
        /// is not generated yet does nothing.
        /// </summary>
        public void SelectItem(object item)
        {
            try
            {
                var treeViewItem = GetContainerFromItem(JobTreeView, item);
                treeViewItem.Focus();
                treeViewItem.IsSelected = true;

                //system way of forcing selection to happen
                var selectMethod = typeof(TreeViewItem).GetMethod("Select", BindingFlags.NonPublic | BindingFlags.Instance);
                // GetMethod returns null when TreeViewItem has no such non-public method, and then
                // this step is skipped.
                if (selectMethod != null)
                {
                    selectMethod.Invoke(treeViewItem, new object[] { true });
                }
                SetSelectedData(item, true);
            }
            catch
            {
                //do nothing, just means the item cannot fine a container and this item was not created yet
            }
        }

        /// <summary>
        /// Depth-first search for the TreeViewItem that wraps item. It first asks this level's
        /// generator; on a miss it recurses into each generated child container. For a bookmark,
        /// the root level holds only the Job container, that holds the Segment containers, and the
        /// bookmark is found inside its segment's container. Returns null when nothing is found.
        /// </summary>
        private TreeViewItem GetContainerFromItem(ItemsControl parent, object item)
        { 
            var itemContainer = parent.ItemContainerGenerator.ContainerFromItem(item); 

            if (itemContainer == null)
            { 
                // is probably not created yet
                for (var i = 0; i < parent.Items.Count; i++)
                {
                    // ContainerFromIndex yields null for items without a generated container, and
                    // those branches are skipped.
                    var childContainer = parent.ItemContainerGenerator.ContainerFromIndex(i) as ItemsControl;
                    if (childContainer == null) continue;

                    TreeViewItem childFound = null;

                    // When a child's generator has not finished, a StatusChanged handler is
                    // attached that repeats the search for that child later; within this call that
                    // child adds no result.
                    if (childContainer != null && childContainer.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                    {
                        childContainer.ItemContainerGenerator.StatusChanged += (o, e) =>
                        {
                            childFound = GetContainerFromItem(childContainer, item);
                        };

                    }
                    else
                    {
                        childFound = GetContainerFromItem(childContainer, item);
                    }

                    if (childFound != null)
                        return childFound;
                } 

            } 
            // Also yields null when the found container is not a TreeViewItem.
            return itemContainer as TreeViewItem; 
        }

        /// <summary>
        /// Used after drops to open the target segment. Items without a container are ignored
        /// quietly.
        /// </summary>
        public void ExpandNode(object item)
        {
            try
            {
                var treeViewItem = GetContainerFromItem(JobTreeView, item);
                if (treeViewItem == null) return;
                treeViewItem.IsExpanded = true;
            }
            catch (Exception)
            {
                //do nothing, just means the item cannot fine a container and this item was not created yet
            }
        }

        public void BringIntoView(object item)
        {
            try
            {
                var treeViewItem = GetContainerFromItem(JobTreeView, item);
                if (treeViewItem == null) return;
                treeViewItem.BringIntoView();
            }
            catch (Exception)
            {
                //do nothing, just means the item cannot fine a container and this item was not created yet
            }
        }

        /// <summary>
        /// Deselects in both trees and moves focus to JobTreeView. The stored selection fields are
        /// cleared only when a container was found. If the JobReportTreeView container is missing,
        /// the method returns after handling JobTreeView.
        /// </summary>
        public void ClearSelected()
        {
            if (JobTreeView.SelectedItem == null && JobReportTreeView.SelectedItem == null) return;

            try
            {
                var treeViewItem = GetContainerFromItem(JobTreeView, JobTreeView.SelectedItem);
                if (treeViewItem != null)
                {
                    treeViewItem.IsSelected = false;
                    JobTreeView.Focus();

                    _selectedItem = null;
                    _focusedItem = null;
                }
                treeViewItem = GetContainerFromItem(JobReportTreeView, JobReportTreeView.SelectedItem);
                if (treeViewItem == null) return;
                treeViewItem.IsSelected = false;
                JobTreeView.Focus();

                _selectedItem = null;
                _focusedItem = null;


            }
            catch (Exception)
            {
                //do nothing, just means the item cannot fine a container and this item was not created yet
            }
        }

        /// <summary>
        /// Deselects in one tree only, without touching focus or the stored fields. The OnSelected
        /// handlers use it to keep a selection in only one of the two trees.
        /// </summary>
        public void ClearSelected(TreeView tv)
        {
            if (tv.SelectedItem == null) return;

            try
            {
                var treeViewItem = GetContainerFromItem(tv, tv.SelectedItem);
                if (treeViewItem == null) return;
                treeViewItem.IsSelected = false;

                
            }
            catch (Exception)
            {
                //do nothing, just means the item cannot fine a container and this item was not created yet
            }
        }

        public void SetLiveContent(UIElement content)
        {
            // Clearing first leaves exactly one element in LiveStackPanel.
            LiveStackPanel.Children.Clear();
            LiveStackPanel.Children.Add(content);
        }

        public void ChangeBookmarkSort(BookmarkSortType sortMode)
        {
            // Assignment is skipped when there is no job or the mode is already set.
            if (_job == null || _job.SortType == sortMode) return;

            _job.SortType = sortMode;
        }

        /// <summary>
        /// Creates a segment with an empty name, makes it the only active session and selects it.
        /// Nothing changes if CreateSegment returns null.
        /// </summary>
        public void AddSession()
        {
            if (_job == null) return;

            var segment = _job.CreateSegment("");
            if (segment == null) return;
            segment.IsActiveSession = true;
            // The new segment is selected before the others are deactivated, so for the length of
            // this loop two segments carry IsActiveSession.
            SetSelectedData(segment, true);

            foreach (var sessionSegment in _job.Segments)
            {
                if (sessionSegment == segment) continue;
                sessionSegment.IsActiveSession = false;
            }
        }

        /// <summary>
        /// Closes the window, detaches the Done handler and drops the reference. A second call does
        /// nothing because the field is null by then.
        /// </summary>
        private void DestroyPropertiesWindow()
        {
            if (_propertiesWindow == null) return;
            _propertiesWindow.Close();
            _propertiesWindow.DoneClicked -= propertiesWindow_DoneClicked;
            _propertiesWindow = null;
        }

        /// <summary>
        /// Each tree gets a one-element list, so the job is the single root node and its segments
        /// and bookmarks sit below it. A non-Job DataContext sets _job to null but leaves both
        /// ItemsSource values as they were.
        /// </summary>
        private void OurDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _job = e.NewValue as Job;

            if (_job == null) return;

            JobTreeView.ItemsSource = new List<Job> { _job };
            JobReportTreeView.ItemsSource = new List<Job> { _job };
            
            if (_job.Segments.Any())
            {
                // Marks the first segment active without clearing the flag on the other segments.
                _job.Segments[0].IsActiveSession = true;
            }
        }

        /// <summary>
        /// Done closes the dialog through DestroyPropertiesWindow. ShowDialog then returns in
        /// ShowBookmarkProperties, where the second DestroyPropertiesWindow call finds the field
        /// null and does nothing.
        /// </summary>
        void propertiesWindow_DoneClicked(object sender, RoutedEventArgs e)
        {
            DestroyPropertiesWindow();
        }

        /// <summary>
        /// Replaces any existing window so only one instance is hooked to
        /// propertiesWindow_DoneClicked, and makes the window that hosts this control its owner.
        /// </summary>
        private void SetupPropertiesWindow()
        {
            if (_propertiesWindow != null)
            {
                DestroyPropertiesWindow();
            }

            _propertiesWindow = new BookmarkPropertiesWindow();
            _propertiesWindow.DoneClicked += propertiesWindow_DoneClicked;
            _propertiesWindow.Owner = Window.GetWindow(this);
        }

        /// <summary>
        /// Modal: ShowDialog blocks until the window closes, and then the window is torn down. A
        /// null bookmark opens nothing.
        /// </summary>
        public void ShowBookmarkProperties(Bookmark bookmark)
        {
            if (bookmark == null) return;
            SetupPropertiesWindow();
            _propertiesWindow.DataContext = bookmark;
            _propertiesWindow.Owner = Window.GetWindow(this);
            _propertiesWindow.ShowDialog();
            DestroyPropertiesWindow();
        }

        /// <summary>
        /// Walks visual parents starting with source itself. The type must match exactly, so
        /// subclasses of T are not returned. Returns null when source is not a DependencyObject or
        /// no match is found.
        /// </summary>
        private T GetPartentControl<T>(object source) where T : DependencyObject
        {
            for (var parentControl = source as DependencyObject; parentControl != null; parentControl = VisualTreeHelper.GetParent(parentControl))
            {
                if (parentControl.GetType() == typeof(T))
                {
                    return (T)parentControl;
                }
            }
            return null;
        }

        /// <summary>
        /// Accepts either a visual element inside a tree item or a data object. It finds the
        /// TreeViewItem, records its DataContext as the selection, scrolls it into view, makes sure
        /// it is selected, and raises an event chosen by type: Bookmark gives SelectedItemChanged;
        /// Segment gives SelectedDataChanged with that segment; Job gives SelectedDataChanged with
        /// null; any other type gives no event. Every caller in this class passes raiseEvent as
        /// true.
        /// </summary>
        private void SetSelectedData(object obj, bool raiseEvent)
        {
            if (obj == null) return;
            //make sure we are dealing with a treeviewitem
            var treeViewItem = GetPartentControl<TreeViewItem>(obj);
            // A plain data object yields null from GetPartentControl, so only JobTreeView is
            // searched for its container.
            if (treeViewItem == null)
            {
                //obj must be a datacontext object, find the associated tree view item
                treeViewItem = GetContainerFromItem(JobTreeView, obj);
                if (treeViewItem == null) return;
            }

            // Items without a DataContext are ignored, leaving the stored selection unchanged.
            if (treeViewItem.DataContext == null) return;
            _focusedItem = null;
            _selectedItem = treeViewItem.DataContext;
            treeViewItem.BringIntoView();

            if (!treeViewItem.IsSelected)
            {
                // The guard covers only this IsSelected change, so the Selected handlers it
                // triggers skip SetSelectedData.
                _selectedItemSet = true;
                treeViewItem.IsSelected = true;
            }

            var bookmark = treeViewItem.DataContext as Bookmark;
            if (bookmark != null && raiseEvent)
            {
                RaiseSelectedItemChangedEvent(bookmark);
            }
            else
            {
                var segment = treeViewItem.DataContext as Segment;
                if (segment != null && raiseEvent)
                {
                    RaiseSelectedDataChangedEvent(segment);
                }
                else
                {
                    var job = treeViewItem.DataContext as Job;
                    if (job != null && raiseEvent)
                    {
                        RaiseSelectedDataChangedEvent(null);
                    }
                }
            }

            _selectedItemSet = false;
        }

        /// <summary>
        /// Removes the segment, saves the job and clears HasChanged, then activates and selects a
        /// neighbour at the same index. For example, with three segments, removing index 0 selects
        /// the former second segment, now at index 0; removing index 2 leaves a count of 2, so the
        /// index steps back to 1. RemoveSessionCanExecute only allows this with more than one
        /// segment, so a neighbour remains.
        /// </summary>
        private void RemoveSession(Segment segment)
        {
            if (segment == null) return;
            var segmentIndex = _job.Segments.IndexOf(segment);
            _job.RemoveSegment(segment);
            _job.Save();
            _job.HasChanged = false;
            if (segmentIndex >= _job.Segments.Count) segmentIndex--;
            _job.Segments[segmentIndex].IsActiveSession = true;
            SetSelectedData(_job.Segments[segmentIndex], true);
        }

        public event RoutedEventHandler SelectedItemChanged
        {
            add { AddHandler(SelectedItemChangedEvent, value); }
            remove { RemoveHandler(SelectedItemChangedEvent, value); }
        }

        protected RoutedEventArgs RaiseSelectedItemChangedEvent(Bookmark bookmark)
        {
            return RaiseSelectedItemChangedEvent(this, bookmark);
        }

        /// <summary>
        /// Static form so other code can raise the event from any element. A null target raises
        /// nothing and returns null.
        /// </summary>
        internal static RoutedEventArgs RaiseSelectedItemChangedEvent(DependencyObject target, Bookmark bookmark)
        {
            if (target == null) return null;

            var args = new BookmarkChangedEventArgs(bookmark) { RoutedEvent = SelectedItemChangedEvent };
            RoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        public event RoutedEventHandler SelectedDataChanged
        {
            add { AddHandler(SelectedDataChangedEvent, value); }
            remove { RemoveHandler(SelectedDataChangedEvent, value); }
        }

        protected RoutedEventArgs RaiseSelectedDataChangedEvent(Segment segment)
        {
            return RaiseSelectedDataChangedEvent(this, segment);
        }

        /// <summary>
        /// A null segment is passed through unchanged and means the job root is selected. A null
        /// target raises nothing.
        /// </summary>
        internal static RoutedEventArgs RaiseSelectedDataChangedEvent(DependencyObject target, Segment segment)
        {
            if (target == null) return null;

            var args = new SegmentChangedEventArgs(segment) { RoutedEvent = SelectedDataChangedEvent };
            RoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        public event RoutedEventHandler BookmarkDoubleClicked
        {
            add { AddHandler(BookmarkDoubleClickedEvent, value); }
            remove { RemoveHandler(BookmarkDoubleClickedEvent, value); }
        }

        /// <summary>
        /// Raised directly on this control, with no payload besides the source.
        /// </summary>
        protected void OnBookmarkDoubleClicked()
        {
            RaiseEvent(new RoutedEventArgs(BookmarkDoubleClickedEvent, this));
        }

        void JobTreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        public event RoutedEventHandler BookmarkCommandRequested
        {
            add { AddHandler(BookmarkCommandRequestedEvent, value); }
            remove { RemoveHandler(BookmarkCommandRequestedEvent, value); }
        }

        protected RoutedEventArgs RaiseBookmarkCommandRequestedEvent(CommandRequest request)
        {
            return RaiseBookmarkCommandRequestedEvent(this, request);
        }

        /// <summary>
        /// A null target raises nothing and returns null.
        /// </summary>
        internal static RoutedEventArgs RaiseBookmarkCommandRequestedEvent(DependencyObject target, CommandRequest request)
        {
            if (target == null) return null;

            var args = new DataViewerCommandEventArgs(request) { RoutedEvent = BookmarkCommandRequestedEvent };
            RoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        /// <summary>
        /// Starts an outgoing file drag for a bookmark node. Video bookmarks offer their video
        /// file, and any other bookmark offers its image file. The file goes out as a one-entry
        /// FileDrop with the Copy effect. Senders outside a bookmark's TreeViewItem are ignored.
        /// </summary>
        void DragOff(object sender, RoutedEventArgs args)
        {
            var frameworkElement = sender as FrameworkElement;
            var element = sender as UIElement;
            if (frameworkElement == null) return;
            var treeViewItem = GetPartentControl<TreeViewItem>(sender);
            if (treeViewItem == null || !(treeViewItem.DataContext is Bookmark)) return;
            string[] fileList;
            if (treeViewItem.DataContext is Bookmark && ((Bookmark)treeViewItem.DataContext).IsVideoBookmark)
            {
                fileList = new[] { ((Bookmark)treeViewItem.DataContext).VideoFilePath };
            }
            else
            {
                fileList = new[] { ((Bookmark)treeViewItem.DataContext).ImageFilePath };
            }
            
            if (fileList.Length == 0) return;
            element.DoDragDrop(Mouse.GetPosition(element), DragDropEffects.Copy,
                new KeyValuePair<string, object>(DataFormats.FileDrop, fileList));
        }

        /// <summary>
        /// Decides the drag-over effect. It starts from None and marks the event handled. An
        /// in-control drag (DragStartObject set) is judged by source and target. Anything else is
        /// treated as an external file drag, and it is accepted only when all files are image or
        /// video files and a current segment exists.
        /// </summary>
        void MediaListDraggedOn(object sender, DragOnEventArgs args)
        {
            args.DragEventArgs.Effects = DragDropEffects.None;
            args.Handled = true;

            if (DragDropController.DragStartObject != null)
            {
                var bookmarkObject = DragDropController.DragStartObject as ContentPresenter;
                if (bookmarkObject == null) return;
                var d = bookmarkObject.DataContext;
                var bookmark = d as Bookmark;
                if (bookmark == null) return;
                //not sure how we are hitting or if we are hitting this function when we haven't sent it, but sending too many args.sender now
                if (!(sender is ContentPresenter)) return;
                // The target is a bookmark (use its segment) or a segment node. Dropping a
                // bookmark onto itself keeps None.
                Segment targetSegment = null;
                var targetBookmark = ((ContentPresenter)sender).DataContext as Bookmark;
                if (targetBookmark == bookmark) return;

                var isSession = false;
                if (targetBookmark != null)
                {
                    targetSegment = targetBookmark.Segment;
                }
                else
                {
                    var session = ((ContentPresenter) sender).DataContext as Segment;
                    if (session != null)
                    {
                        isSession = true;
                        targetSegment = session;
                    }
                }

                // A different target segment gives Copy. In the same segment, Copy is offered only
                // for file-sourced bookmarks dropped on another bookmark, not on the segment node.
                // Everything else keeps None.
                if (targetSegment != bookmark.Segment)
                {
                    if (targetSegment != null)
                    {
                        args.DragEventArgs.Effects = DragDropEffects.Copy;
                    }
                }
                else
                {
                    if (bookmark.Source == BookmarkSource.File && !isSession)
                    {
                        //move copy
                        args.DragEventArgs.Effects = DragDropEffects.Copy;
                    }
                }
                return;
            }

            if (CurrentSegment == null) return;
            var data = args.DragEventArgs.Data;

            if (data.GetDataPresent(DataFormats.FileDrop))
            {
                var fileList = (string[])data.GetData(DataFormats.FileDrop, true);

                var allMedia = fileList.Select(file => Path.GetExtension(file)).Where(extension => extension != null).Select(extension => extension.ToLowerInvariant());

                // A single file whose extension is in neither media list refuses the whole drop.
                if (allMedia.Any(ext => !MediaUtilities.ImageFileExtensions.Contains(ext) && !MediaUtilities.VideoFileExtensions.Contains(ext)))
                    return;


                args.DragEventArgs.Effects = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Works out the target segment: a segment node is used as is, a bookmark node gives its
        /// segment, and anything else falls back to CurrentSegment. It then reorders within a
        /// segment, copies a dragged bookmark's files into another segment, or copies external
        /// image and video files. After the copies, it adds the resulting bookmarks.
        /// </summary>
        void MediaListDroppedOn(object sender, DragOnEventArgs args)
        {
            args.Handled = true;
            try
            {
                var treeViewItem = GetPartentControl<TreeViewItem>(sender);
                if (treeViewItem == null || treeViewItem.DataContext == null) return;
                
                var targetSegment =  CurrentSegment;
                var targetSession = treeViewItem.DataContext as Segment;
                if (targetSession != null)
                {
                    targetSegment = targetSession;
                }
                else
                {
                    var targetBookmark = treeViewItem.DataContext as Bookmark;
                    if (targetBookmark != null)
                    {
                        targetSegment = targetBookmark.Segment;
                    }
                }

                if (targetSegment == null) return;
                var copyTasks = new List<GuiHelpers.CopyFileTask>();
                var data = args.DragEventArgs.Data;

                var audioFile = string.Empty;
                var dataFile = string.Empty;
                var imageFile = string.Empty;
                var mapFile = string.Empty;
                var videoFile = string.Empty;
                Bookmark newBookmark = null;

                if (DragDropController.DragStartObject is ContentPresenter && ((ContentPresenter)DragDropController.DragStartObject).DataContext is Bookmark)
                {
                    var bookmarkObject = (Bookmark)((ContentPresenter)DragDropController.DragStartObject).DataContext;

                    //see if we are moving on our list
                    if (sender is ContentPresenter && ((ContentPresenter)sender).Content is Bookmark && ((Bookmark)((ContentPresenter)sender).Content).Segment == bookmarkObject.Segment)
                    {
                        var marker = (Bookmark)((ContentPresenter)sender).Content;
                        bookmarkObject.Segment.MoveBookmarkPosition(bookmarkObject.Segment.Bookmarks.IndexOf(bookmarkObject), marker.Segment.Bookmarks.IndexOf(marker)); 
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(bookmarkObject.AudioFilePath))
                        {
                            var name = Path.GetFileName(bookmarkObject.AudioFilePath);
                            if (!string.IsNullOrEmpty(name))
                            {
                                // GetNextFileName receives the full target path. Its result is
                                // combined with the segment folder again, and the bookmark keeps
                                // only the file name of that path. The same steps repeat below for
                                // the data, image, map and video files.
                                var newName = Utilities.GetNextFileName(Path.Combine(targetSegment.Path, name));
                                var newPath = Path.Combine(targetSegment.Path, newName);
                                copyTasks.Add(new GuiHelpers.CopyFileTask(bookmarkObject.AudioFilePath, newPath));
                                audioFile = Path.GetFileName(newPath);
                            }
                        }

                        if (!string.IsNullOrEmpty(bookmarkObject.DataFilePath))
                        {
                            var name = Path.GetFileName(bookmarkObject.DataFilePath);
                            if (!string.IsNullOrEmpty(name))
                            {
                                var newName = Utilities.GetNextFileName(Path.Combine(targetSegment.Path, name));
                                var newPath = Path.Combine(targetSegment.Path, newName);
                                copyTasks.Add(new GuiHelpers.CopyFileTask(bookmarkObject.DataFilePath, newPath));
                                dataFile = Path.GetFileName(newPath);
                            }
                        }

                        if (!string.IsNullOrEmpty(bookmarkObject.ImageFilePath))
                        {
                            var name = Path.GetFileName(bookmarkObject.ImageFilePath);
                            if (!string.IsNullOrEmpty(name))
                            {
                                var newName = Utilities.GetNextFileName(Path.Combine(targetSegment.Path, name));
                                var newPath = Path.Combine(targetSegment.Path, newName);
                                copyTasks.Add(new GuiHelpers.CopyFileTask(bookmarkObject.ImageFilePath, newPath));
                                imageFile = Path.GetFileName(newPath);
                            }
                        }

                        if (!string.IsNullOrEmpty(bookmarkObject.MapFilePath))
                        {
                            var name = Path.GetFileName(bookmarkObject.MapFilePath);
                            if (!string.IsNullOrEmpty(name))
                            {
                                var newName = Utilities.GetNextFileName(Path.Combine(targetSegment.Path, name));
                                var newPath = Path.Combine(targetSegment.Path, newName);
                                copyTasks.Add(new GuiHelpers.CopyFileTask(bookmarkObject.MapFilePath, newPath));
                                mapFile = Path.GetFileName(newPath);
                            }
                        }

                        if (!string.IsNullOrEmpty(bookmarkObject.VideoFilePath))
                        {
                            var name = Path.GetFileName(bookmarkObject.VideoFilePath);
                            if (!string.IsNullOrEmpty(name))
                            {
                                var newName = Utilities.GetNextFileName(Path.Combine(targetSegment.Path, name));
                                var newPath = Path.Combine(targetSegment.Path, newName);
                                copyTasks.Add(new GuiHelpers.CopyFileTask(bookmarkObject.VideoFilePath, newPath));
                                videoFile = Path.GetFileName(newPath);
                            }
                        }

                        // InvalidId and a fresh Guid make this a new record. Type, flags, notes,
                        // metadata text, timestamp and count come from the source. The media
                        // fields hold names relative to targetSegment. If the source had no media
                        // files, no copy tasks exist and this bookmark is never added.
                        newBookmark = new Bookmark(
                            DatabaseItem.InvalidId,
                            Guid.NewGuid(),
                            bookmarkObject.Type,
                            bookmarkObject.IsSelected,
                            bookmarkObject.Note,
                            bookmarkObject.PrivateNote,
                            videoFile,
                            imageFile,
                            audioFile,
                            dataFile,
                            bookmarkObject.MetaData.ToString(),
                            bookmarkObject.TimeStamp,
                            bookmarkObject.CountInCentimeters,
                            targetSegment
                        ) { Source = bookmarkObject.Source, RelativeMapFilePath = mapFile };
                    }
                }
                else if (data.GetDataPresent(DataFormats.FileDrop))
                {
                    //see if the dragged path is a folder or file
                    var filesToCopy = (string[])data.GetData(DataFormats.FileDrop, true);
                    // Each file is checked again here. Non-media files are skipped rather than
                    // refusing the drop.
                    if (filesToCopy != null)
                    {
                        foreach (var fileToCopy in filesToCopy)
                        {
                            var extension = Path.GetExtension(fileToCopy);
                            if (extension == null) continue;
                            var lowerCaseExt = extension.ToLowerInvariant();
                            if (!MediaUtilities.ImageFileExtensions.Contains(lowerCaseExt) &&
                                !MediaUtilities.VideoFileExtensions.Contains(lowerCaseExt))
                                continue;

                            // A .bmp is first saved as a JPEG under a GUID name in the app temp
                            // folder, and that temp file is the one copied. The segment therefore
                            // receives the GUID name, not the original name.
                            if (extension.ToLowerInvariant() == ".bmp")
                            {
                                //we need to make this a jpg
                                var tempTarget = Utilities.GetAppTempDirectoryPath() + @"\" + Guid.NewGuid() + ".jpg";
                                var image = System.Drawing.Image.FromFile(fileToCopy);
                                image.Save(tempTarget, ImageFormat.Jpeg);
                                var newImageName = Utilities.GetNextFileName(Path.Combine(targetSegment.Path,
                                                        Path.GetFileName(tempTarget)));
                                var newImageDestination = Path.Combine(targetSegment.Path, newImageName);
                                copyTasks.Add(new GuiHelpers.CopyFileTask(tempTarget, newImageDestination));
                            }
                            else
                            {
                                var name = Path.GetFileName(fileToCopy);
                                if (!string.IsNullOrEmpty(name))
                                {
                                    var newName = Utilities.GetNextFileName(Path.Combine(targetSegment.Path, name));
                                    var newPath = Path.Combine(targetSegment.Path, newName);
                                    copyTasks.Add(new GuiHelpers.CopyFileTask(fileToCopy, newPath));
                                }
                            }
                        }
                    }
                }

                // With nothing queued, which covers a reorder or no usable files, the job is left
                // unchanged.
                if (copyTasks.Count <= 0) return;

                // Each task's Completed flag, read in the loop below, shows which copies went
                // through.
                GuiHelpers.TryCopyFilesWithProgress(Window.GetWindow(this), copyTasks);

                //if is a bookmark drag and drop from one session to another, there will no need to create a new bookmark
                if (newBookmark != null)
                {
                    newBookmark.SetMediaInfo();

                    // When dropped on a bookmark, the new one asks for that bookmark's container
                    // index, so it lands at the drop position.
                    if (sender is ContentPresenter && ((ContentPresenter)sender).Content is Bookmark)
                    {
                        newBookmark.PreferredIndex = ((Bookmark)((ContentPresenter)sender).Content).BookmarkContainerIndex;
                    }

                    targetSegment.AddBookmark(newBookmark, true, true);
                    ExpandNode(targetSegment);
                }
                //create new bookmarks, we are dragging in one or more new media items
                else
                {
                    // One bookmark per completed copy. TimeStamp is the creation time of the
                    // copy's source, which for a converted .bmp is the temp JPEG. Images set only
                    // the image path and Type "Image". Videos also get a thumbnail and Type
                    // "Video".
                    foreach (var task in copyTasks)
                    {
                        if (task.Completed)
                        {
                            var newBookmark2 = new Bookmark {Segment = targetSegment, TimeStamp = File.GetCreationTime(task.Source), Source = BookmarkSource.File};
                            var newFileExt = Path.GetExtension(task.Destination);
                            if ((newFileExt != null) && MediaUtilities.ImageFileExtensions.Contains(newFileExt.ToLowerInvariant())){
                                newBookmark2.RelativeImageFilePath = Path.GetFileName(task.Destination);
                                newBookmark2.Type = "Image";
                            }else{
                                var ext = Path.GetExtension(task.Destination);
                                if ((ext != null) && MediaUtilities.VideoFileExtensions.Contains(ext.ToLowerInvariant()))
                                {
                                    // The thumbnail name comes from the destination plus ".jpg",
                                    // for example clip.mp4 gives clip.mp4.jpg before
                                    // GetNextFileName makes it unique.
                                    var newImageName = Utilities.GetNextFileName(task.Destination + ".jpg");
                                    var newImageDestination = Path.Combine(targetSegment.Path, newImageName);
                                    Utilities.CreateImageFromVideo(newImageDestination, task.Destination);

                                    newBookmark2.RelativeImageFilePath = newImageName;
                                    newBookmark2.RelativeVideoFilePath = Path.GetFileName(task.Destination);
                                    newBookmark2.Type = "Video";
                                }
                            }

                            newBookmark2.SetMediaInfo();

                            if (sender is ContentPresenter && ((ContentPresenter)sender).Content is Bookmark)
                            {
                                newBookmark2.PreferredIndex = ((Bookmark)((ContentPresenter)sender).Content).BookmarkContainerIndex;
                            }

                            targetSegment.AddBookmark(newBookmark2, true, true);
                            ExpandNode(targetSegment);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is only traced. Files already copied and bookmarks already added
                // stay in place.
                Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Stores the selected element in the tree's Tag, which Include and Exclude read to expand
        /// or collapse. It applies the selection unless SetSelectedData caused this event, then
        /// clears the report tree so only one tree holds a selection.
        /// </summary>
        void JobTreeView_OnSelected(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource != null && sender is TreeView)
            {
                var tv = (TreeView)sender;
                tv.Tag = e.OriginalSource;
            }
            if (!_selectedItemSet) SetSelectedData(e.OriginalSource, true);
            ClearSelected(JobReportTreeView);
        }

        /// <summary>
        /// Mirror of JobTreeView_OnSelected. Here JobTreeView is the tree cleared, so only one tree
        /// keeps a selection.
        /// </summary>
        void JobReportTreeView_OnSelected(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource != null && sender is TreeView)
            {
                var tv = (TreeView)sender;
                tv.Tag = e.OriginalSource;
            }
            if (!_selectedItemSet) SetSelectedData(e.OriginalSource, true);
            ClearSelected(JobTreeView);
        }

        /// <summary>
        /// Marked handled so the tree does not process the press further. It records the
        /// right-clicked data as _focusedItem, which context-menu commands then target, and stores
        /// the item in the tree's Tag.
        /// </summary>
        void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            var treeViewItem = GetPartentControl<TreeViewItem>(sender);
            var treeView = GetPartentControl<TreeView>(sender);
            if (treeViewItem == null || treeViewItem.DataContext == null) return;
            _focusedItem = treeViewItem.DataContext;
            if (treeView != null)
            {
                treeView.Tag = treeViewItem;
            }
        }

        /// <summary>
        /// The playback commands only forward a CommandRequest; the element that handles
        /// BookmarkCommandRequested does the actual work.
        /// </summary>
        void CaptureImageExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            RaiseBookmarkCommandRequestedEvent(CommandRequest.CaptureImage);
        }

        void stepBack_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RaiseBookmarkCommandRequestedEvent(CommandRequest.StepBack);
        }

        void StepForwardExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            RaiseBookmarkCommandRequestedEvent(CommandRequest.StepForward);
        }

        void ToggleVideoExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            RaiseBookmarkCommandRequestedEvent(CommandRequest.ToggleVideo);
        }

        /// <summary>
        /// CanExecute stays false unless the effective item is a video bookmark. Stopping routing
        /// here keeps outer command bindings from enabling the command.
        /// </summary>
        void BookmarkCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var bookmark = SelectedItem as Bookmark;
            if (bookmark != null && bookmark.IsVideoBookmark)
            {
                e.CanExecute = true;
            }
            e.ContinueRouting = false;
            e.Handled = true;
        }

        /// <summary>
        /// Enabled when the segment has at least one unselected bookmark. An empty segment leaves
        /// it disabled.
        /// </summary>
        void IncludeSegmentCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            var session = SelectedItem as Segment;
            if (session == null) return;
            foreach (var bookmark in session.Bookmarks)
            {
                if (!bookmark.IsSelected)
                {
                    e.CanExecute = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Enabled when the segment has at least one selected bookmark.
        /// </summary>
        void ExcludeSegmentCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            var session = SelectedItem as Segment;
            if (session == null) return;
            foreach (var bookmark in session.Bookmarks)
            {
                if (bookmark.IsSelected)
                {
                    e.CanExecute = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Marks the segment and every bookmark in it as selected, and opens the node stored in Tag
        /// when that node holds a segment.
        /// </summary>
        void IncludeSegmentExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            var segment = SelectedItem as Segment;
            if (segment == null) return;

            segment.IsSelected = true;
            foreach (var bookmark in segment.Bookmarks)
            {
                bookmark.IsSelected = true;
            }

            if (JobTreeView.Tag is TreeViewItem && ((TreeViewItem)JobTreeView.Tag).DataContext is Segment)
            {
                ((TreeViewItem)JobTreeView.Tag).IsExpanded = true;
            }
        }

        /// <summary>
        /// Clears every bookmark's IsSelected and closes the node stored in Tag when it holds a
        /// segment. The segment's own IsSelected is left as it is.
        /// </summary>
        void ExcludeSegmentExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            var segment = SelectedItem as Segment;
            if (segment == null) return;
            foreach (var bookmark in segment.Bookmarks)
            {
                bookmark.IsSelected = false;
            }

            if (JobTreeView.Tag is TreeViewItem && ((TreeViewItem)JobTreeView.Tag).DataContext is Segment)
            {
                ((TreeViewItem)JobTreeView.Tag).IsExpanded = false;
            }
        }

        void ToggleBookmarkCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Acts on the clicked element's bookmark, not on SelectedItem. The flag flips only when
        /// the bookmark's file exists. The segment flag is then synced: it is set when this
        /// bookmark is selected, and cleared once no bookmark in the segment is selected. For
        /// example, with A selected and B not, toggling A off clears the segment.
        /// </summary>
        void ToggleBookmarkExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            var frameworkElement = e.OriginalSource as FrameworkElement;
            if (frameworkElement == null) return;
            var bookmark = frameworkElement.DataContext as Bookmark;
            if (bookmark == null) return;
            if (bookmark.FileExists)
            {
                bookmark.IsSelected = !bookmark.IsSelected;
            }

            if (bookmark.IsSelected && !bookmark.Segment.IsSelected)
            {
                bookmark.Segment.IsSelected = true;
            }
            else if (!bookmark.IsSelected && bookmark.Segment.IsSelected)
            {
                var selectedBookmarks = bookmark.Segment.Bookmarks.Where(b => b.IsSelected).ToArray();
                if (selectedBookmarks.Length == 0)
                {
                    bookmark.Segment.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Enabled only for a segment that is not already the active session.
        /// </summary>
        void SetPrimarySessionCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            if (SelectedItem is Segment && !((Segment)SelectedItem).IsActiveSession)
            {
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Makes the chosen segment the only one flagged IsActiveSession.
        /// </summary>
        void SetPrimarySessionExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            var selectedSession = SelectedItem as Segment;
            if (selectedSession != null)
            {
                selectedSession.IsActiveSession = true;
                foreach (var sessionSegment in _job.Segments)
                {
                    if (sessionSegment == selectedSession) continue;
                    sessionSegment.IsActiveSession = false;
                }
            }

        }

        /// <summary>
        /// Enabled only with a loaded job, write access, a selected segment, more than one segment
        /// in the job, and no bookmarks in the selected segment.
        /// </summary>
        void RemoveSessionCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;

            if (_job == null) return;

            if (!_job.HasWriteAccess) return;

            if (!(SelectedItem is Segment)) return;
            var selectedSession = (Segment)SelectedItem;

            if (_job.Segments.Count <= 1) return;

            if (selectedSession.Bookmarks.Count > 0)
            {
                return;
            }

            e.CanExecute = true;

        }

        /// <summary>
        /// Checks the bookmarks again and shows a warning instead of removing. It does not re-check
        /// the segment count or write access.
        /// </summary>
        void RemoveSessionExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            if (_job == null || _job.Segments == null) return;

            if (!(SelectedItem is Segment)) return;

            var selectedSession = (Segment) SelectedItem;

            if (selectedSession.Bookmarks.Any())
            {
                Alert.ShowMessage(Window.GetWindow(this),"Warning", "UnableRemoveSessionMedia");
                return;
            }
 
            RemoveSession(selectedSession);
        }

        /// <summary>
        /// Mirrors the job's write access. With no job, CanExecute keeps its default of false.
        /// </summary>
        void AddSessionCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (_job != null)
            {
                e.CanExecute = _job.HasWriteAccess;
            }

            e.Handled = true;
        }

        void AddSessionExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            AddSession();
        }

        /// <summary>
        /// Closes any properties window and detaches both trees from the job before dropping the
        /// reference.
        /// </summary>
        public void Dispose()
        {
            DestroyPropertiesWindow();
            JobTreeView.ItemsSource = null;
            JobReportTreeView.ItemsSource = null;
            _job = null;
        }

        /// <summary>
        /// With _focusedItem cleared, SelectedItem falls back to the real tree selection.
        /// </summary>
        void EventSetter_OnContextClosing(object sender, ContextMenuEventArgs e)
        {
            _focusedItem = null;

            e.Handled = true;
        }

        /// <summary>
        /// Unlike the other CanExecute handlers, this leaves Handled unset, so the query keeps
        /// routing.
        /// </summary>
        void SortTypeCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (_job != null)
            {
                e.CanExecute = true;
            }
        }

        void SortTypeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (_job == null) return;

            // Toggles between the two modes: Created becomes Time, and any other value becomes
            // Created.
            ChangeBookmarkSort(_job.SortType == BookmarkSortType.Created ? BookmarkSortType.Time : BookmarkSortType.Created);
        }

        /// <summary>
        /// Always marked handled. It ignores buttons other than the left one and clicks inside a
        /// CheckBox. It walks up to the nearest TreeViewItem, and this `is` test also accepts
        /// subclasses. It raises the event only for job, segment or bookmark nodes.
        /// </summary>
        void JobTreeView_OnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (e.ChangedButton != MouseButton.Left) return;
            if (GetPartentControl<CheckBox>(e.OriginalSource) != null) return;

            DependencyObject tvi = e.OriginalSource as DependencyObject;
            while (tvi != null && !(tvi is TreeViewItem))
            {
                tvi = VisualTreeHelper.GetParent(tvi);
            }

            if (!(tvi is TreeViewItem)) return;

            var parent = (TreeViewItem)tvi;
            if (parent.DataContext is Job || parent.DataContext is Segment || parent.DataContext is Bookmark)
            {
                OnBookmarkDoubleClicked();
            }
        }
    } 
}

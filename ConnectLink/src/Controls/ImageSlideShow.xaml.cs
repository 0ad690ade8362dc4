/*
 * Shows a job's bookmarks as a scrolling list of image thumbnails and offers commands on the
 * selected ones. Setting Job starts a BackgroundWorker that clones the job and loads the clone for
 * display. When that finishes, and the job is still current, the clone becomes Cloned and
 * ResetImages picks the empty, offline or image template. For the image template, a
 * DispatcherTimer then adds one thumbnail per tick, walking segments and bookmarks through a
 * two-index cursor. Each added frame's ToString() maps back to its Bookmark in _bookmarksKeys,
 * which the drag, copy, email, export, upload and properties handlers use to resolve selected list
 * items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ConnectLink.Email;
using ConnectLink.Windows;
using Microsoft.Win32;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Email;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;
using static TaldaVo.ConnectLink.Common.Utilities;
using TaldaVo.ConnectLink.Gui;
using TaldaVo.ConnectLink.Gui.Controls;
using TaldaVo.ConnectLink.Gui.DragDrop;
using TaldaVo.ConnectLink.Gui.DragDrop.WpfExtensions;
using TaldaVo.ConnectLink.Gui.Dialogs;
using TaldaVo.ConnectLink.Gui.Windows;

namespace ConnectLink.Controls
{
    public partial class ImageSlideShow
    {
        #region Private Fields
        /// <summary>
        /// Created disabled in the constructor; it starts only from ResetImages or the Loaded
        /// handler, and stops itself when loading ends or fails.
        /// </summary>
        private readonly DispatcherTimer _itemLoadTimer;
        private BookmarkPropertiesWindow _propertiesWindow;
        private BackgroundWorker _backgroundWorker;
        private ContentControl _imageTemplate;
        private ContentControl _offlineTemplate;
        private ContentControl _emptyTemplate;
        /// <summary>
        /// Cursor into Cloned.Segments; together with _lastBookmark it records the next bookmark
        /// LoadTimerCallback will examine.
        /// </summary>
        private int _lastSegment;
        private int _lastBookmark;
        private readonly ObservableCollection<BitmapFrame> _imageThumbs = new ObservableCollection<BitmapFrame>();
        /// <summary>
        /// Maps a thumbnail frame's ToString() to its bookmark; lookups elsewhere use the indexer,
        /// so a selected item whose string is not a key throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, Bookmark> _bookmarksKeys = new Dictionary<string, Bookmark>();

        /// <summary>
        /// Seconds before the first thumbnail tick after a reset.
        /// </summary>
        private const double LoadStartDelay = 1f;
        /// <summary>
        /// Seconds between later ticks; LoadTimerCallback switches the interval to this on every
        /// tick.
        /// </summary>
        private const double LoadForEachDelay = 0.3;
        #endregion

        #region Job Definition and Members
        /// <summary>
        /// Directly using Register call directly to allow us to use the Binding object directly, specify the Property Type
        /// explicity and provide a callback handler
        /// </summary>
        /// <remarks>
        /// When updating DP calls, DP names must match the property identifiers and the property must be of the
        /// correct type.  Example:
        /// [NewProperty]Property = DependencyProperty.Register("[NewProperty]",typeof(NewProperty),typeof(ImageSlideShow), ...
        /// </remarks>
        public static readonly DependencyProperty JobProperty
            = DependencyProperty.Register("Job", 
            typeof(Job), 
            typeof(ImageSlideShow), 
            new UIPropertyMetadata(null, JobChanged));

        public Job Job
        {
            get { return (Job)GetValue(JobProperty); }
            set { SetValue(JobProperty, value); }
        }

        /// <summary>
        /// The loaded display copy of Job that the thumbnails are read from; null means nothing to
        /// show.
        /// </summary>
        public Job Cloned { get; set; }

        /// <summary>
        /// Rewinds the cursor and stops loading, then chooses the content for Cp: empty template
        /// with no clone, offline template when the clone does not exist, otherwise the image
        /// template bound to ImageThumbs.
        /// </summary>
        private void ResetImages()
        {
            _lastSegment = 0;
            _lastBookmark = 0;
            _itemLoadTimer.Stop();

            if (Cloned == null)
            {
                Cp.Content = _emptyTemplate;
                return;
            }

            if (!Cloned.Exists)
            {
                _offlineTemplate.DataContext = Cloned;
                Cp.Content = _offlineTemplate;
                return;
            }

            _imageTemplate.DataContext = ImageThumbs;
            Cp.Content = _imageTemplate;

            // If the image template has no content yet, this returns before clearing the old
            // thumbnails or starting the timer.
            if (_imageTemplate.Content == null)
                return;

            var dli = _imageTemplate.Content as DraggableListView;

            // Selection is cleared before the thumbnails and keys are removed below.
            if (dli != null)
                dli.SelectedIndex = -1;

            _imageThumbs.Clear();
            _bookmarksKeys.Clear();

            // Restarts with the longer first delay; each tick then shortens it.
            _itemLoadTimer.Interval = TimeSpan.FromSeconds(LoadStartDelay);
            _itemLoadTimer.Start();
        }
        #endregion

        #region Initialization, Destruction and Event handlers

        public ImageSlideShow()
        {
            InitializeComponent();

            _imageTemplate = (ContentControl)FindResource("detailsTemplate");
            _offlineTemplate = (ContentControl)FindResource("offlineTemplate");
            _emptyTemplate = (ContentControl)FindResource("emptyTemplate");

            // Input priority and this control's Dispatcher make the callback run on the UI thread,
            // where _imageThumbs and the list view can be touched.
            _itemLoadTimer = new DispatcherTimer(TimeSpan.FromSeconds(LoadStartDelay), DispatcherPriority.Input,
                LoadTimerCallback, Dispatcher) { IsEnabled = false };
            _backgroundWorker = new BackgroundWorker {WorkerReportsProgress = false,WorkerSupportsCancellation = true}; 
        }

        /// <summary>
        /// Only stops the timer and drops the worker reference; a worker already running is not
        /// cancelled and its completion handler still runs.
        /// </summary>
        private void ImageSlideShow_Unloaded(object sender, RoutedEventArgs e)
        {
            _itemLoadTimer.Stop();
            _backgroundWorker = null;
        }

        private void ImageSlideShow_Loaded(object sender, RoutedEventArgs e)
        {
            // Resumes thumbnail loading when the control is shown again, using whatever interval
            // the timer last had and the saved cursor.
            if (AppLauncher.Instance == null || Job == null)
                return;

            if (!_itemLoadTimer.IsEnabled)
                _itemLoadTimer.Start();
        }
        #endregion

        #region Properties
        public ObservableCollection<BitmapFrame> ImageThumbs
        {
            get { return _imageThumbs; }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Static DependencyProperty callback, so the instance is recovered from obj.
        /// </summary>
        private static void JobChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var _this = obj as ImageSlideShow;

            if (_this == null)
                return;

            // A null Job shows the empty template here, but execution continues: the worker runs
            // with a null argument, DoWork returns no result, and completion sets Cloned to null
            // and resets again.
            if (_this.Job == null)
            {
                _this.Cloned = null;
                _this.ResetImages();
            }

            // A new worker per change; the previous one is not cancelled, but a completion for a
            // job that is no longer current is ignored.
            var job = _this.Job;
            _this._backgroundWorker = new BackgroundWorker { WorkerReportsProgress = false };
            _this._backgroundWorker.DoWork += (s, e) =>
                                                 {
                                                     if (!(e.Argument is Job))
                                                         return;
                                                     // Clone and LoadForDisplay run on the worker thread,
                                                     // so the bound Job is not itself loaded and the UI
                                                     // stays responsive.
                                                     var clone = ((Job) e.Argument).Clone();
                                                     clone.LoadForDisplay();
                                                     e.Result = clone;
                                                 };
            _this._backgroundWorker.RunWorkerCompleted += (a, b) =>
                                                             {
                                                                 // Compares with the job captured when this worker
                                                                 // started, so results from an earlier, still-running
                                                                 // worker are dropped once Job has changed.
                                                                 if (!ReferenceEquals(job, _this.Job))
                                                                     return;
                                                                 // A failed load leaves Cloned null, which
                                                                 // ResetImages shows as the empty template.
                                                                 _this.Cloned = b.Error == null ? b.Result as Job : null;
                                                                 _this.ResetImages();
                                                                 _this._backgroundWorker = null;
                                                             };
            _this._backgroundWorker.RunWorkerAsync(_this.Job);
        }

        /// <summary>
        /// return a list of the file names for the selected image.
        /// </summary>
        /// <returns></returns>
        private List<string> GetFiles()
        {
            List<string> fileList = new List<string>();
            DraggableListView dli = _imageTemplate.Content as DraggableListView;
            if (dli == null) { return fileList; }

            var selectedItems = dli.SelectedItems;

            List<string> selectedfiles = new List<string>();
            foreach (var selectedItem in selectedItems)
            {
                string key = selectedItem.ToString();
                Bookmark bm = _bookmarksKeys[key];
                if (bm != null)
                {
                    string val = string.Empty;
                    // Video bookmarks give their video file; others, or videos with no video path,
                    // give the image file.
                    if (bm.IsVideoBookmark && !string.IsNullOrEmpty(bm.VideoFilePath))
                    {
                        val = bm.VideoFilePath;
                    }
                    else if (!string.IsNullOrEmpty(bm.ImageFilePath))
                    {
                        val = bm.ImageFilePath;
                    }
                    if (!string.IsNullOrEmpty(val))
                        selectedfiles.Add(val);
                }
            }
            foreach (string file in selectedfiles)
            {
                if (File.Exists(file))
                {
                    fileList.Add(file);
                }
            }
            return fileList;
        }

        private void SetupPropertiesWindow()
        {
            if (_propertiesWindow != null)
                DestroyPropertiesWindow();

            _propertiesWindow = new BookmarkPropertiesWindow();
            _propertiesWindow.DoneClicked += propertiesWindow_DoneClicked;

            _propertiesWindow.Owner = Window.GetWindow(this);
        }

        private void DestroyPropertiesWindow()
        {
            if (_propertiesWindow == null)
                return;

            _propertiesWindow.Close();
            _propertiesWindow.DoneClicked -= propertiesWindow_DoneClicked;
            _propertiesWindow = null;
        }

        private void propertiesWindow_DoneClicked(object sender, RoutedEventArgs e)
        {
            DestroyPropertiesWindow();
        }

        /// <summary>
        /// Each tick does one step: adds at most one thumbnail, or moves to the next segment, or
        /// stops. Example: segments with 2 and 0 bookmarks take five ticks (add, add, advance,
        /// advance, stop).
        /// </summary>
        private void LoadTimerCallback(object sender, EventArgs args)
        {
            // The first tick fires after LoadStartDelay; from here on the timer repeats every
            // LoadForEachDelay.
            _itemLoadTimer.Interval = TimeSpan.FromSeconds(LoadForEachDelay);

            if (Cloned == null)
            {
                _itemLoadTimer.Stop();
                return;
            }

            try
            {
                // Stops once the clone reports it is loaded.
                if (Cloned.IsCurrentlyLoaded)
                {
                    _itemLoadTimer.Stop();
                    return;
                }

                if (Cloned.Segments.Count > _lastSegment)
                {
                    if (Cloned.Segments[_lastSegment].Bookmarks.Count > _lastBookmark)
                    {
                        Bookmark bm = Cloned.Segments[_lastSegment].Bookmarks[_lastBookmark];
                        // A bookmark qualifies if either its thumbnail or its full image exists;
                        // the thumbnail is preferred.
                        if ((!string.IsNullOrEmpty(bm.ThumbImageFilePath) && File.Exists(bm.ThumbImageFilePath)) ||
                            (!string.IsNullOrEmpty(bm.ImageFilePath) && File.Exists(bm.ImageFilePath)))
                        {
                            string filename = bm.ThumbImageFilePath;
                            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
                                filename = bm.ImageFilePath;
                            if (!String.IsNullOrEmpty(filename) && File.Exists(filename))
                            {
                                // OnLoad decodes the whole image now and IgnoreImageCache skips
                                // WPF's image cache, so each tick reads the file from disk.
                                BitmapDecoder bmd = BitmapDecoder.Create(new Uri(filename), BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad);
                                var thumbFrame = bmd.Frames[0];
                                _imageThumbs.Add(thumbFrame);
                                // Dictionary.Add throws on a repeated key; the catch below then
                                // stops the timer and no further thumbnails load.
                                _bookmarksKeys.Add(thumbFrame.ToString(), bm);
                                if (_imageTemplate.Content != null)
                                {
                                    DraggableListView dli = _imageTemplate.Content as DraggableListView;
                                    if (dli != null)
                                    {
                                        // The container can be null if not yet generated; the type
                                        // test skips it, otherwise the newest thumbnail is
                                        // scrolled into view.
                                        var itemCont = dli.ItemContainerGenerator.ContainerFromIndex(_imageThumbs.Count -1);
                                        if (itemCont is ListViewItem)
                                            ((ListViewItem) itemCont).BringIntoView();
                                    }
                                }
                            }

                        }

                        // Advances even when no file was found, so bookmarks without images still
                        // cost one tick.
                        _lastBookmark++;
                    }
                    else
                    {
                        // Past the last bookmark of this segment: move to the next segment's first
                        // bookmark on the next tick.
                        _lastBookmark = 0;
                        _lastSegment++;
                    }
                }
                else
                {
                    _itemLoadTimer.Stop();
                }
            }
            catch
            {
                // Any failure, such as an unreadable image, ends loading with the thumbnails added
                // so far.
                _itemLoadTimer.Stop();
            }
        }

        /// <summary>
        /// Builds the drag list differently from GetFiles: only bookmarks with an image path are
        /// included, video ones then use their video path, and no file existence is checked.
        /// </summary>
        private void DragOff(object sender, RoutedEventArgs e)
        {

            if (_imageTemplate.Content == null) { return; }
            DraggableListView dli = _imageTemplate.Content as DraggableListView;
            if (dli == null) { return; }

            var selectedItems = dli.SelectedItems;

            List<string> selectedfiles = new List<string>();
            var uiElem = sender as UIElement;
            foreach (var selectedItem in selectedItems)
            {
                string key = selectedItem.ToString();
                Bookmark bm = _bookmarksKeys[key];
                if (bm != null)
                {
                    if (!string.IsNullOrEmpty(bm.ImageFilePath))
                    {
                        string val = bm.ImageFilePath;
                        if (bm.IsVideoBookmark)
                        {
                            val = bm.VideoFilePath;
                        }
                        selectedfiles.Add(val);
                    }
                }
            }
            if (selectedfiles.Count > 0)
            {
                // Offers the paths as a FileDrop copy, starting from the current mouse position
                // over the sender.
                DragSourceHelper.DoDragDrop(uiElem, Mouse.GetPosition(uiElem), DragDropEffects.Copy, new[]
            {
                new KeyValuePair<string,object>(DataFormats.FileDrop, selectedfiles.ToArray())
            });
            }
        }

        private void EmailBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Needs a selection and at least one existing file among all selected items, yet composes
        /// the message only from SelectedItem.
        /// </summary>
        private void EmailBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // pull up the messaging client...
            if (_imageTemplate.Content == null) { return; }
            DraggableListView dli = _imageTemplate.Content as DraggableListView;
            if (dli == null) { return; }
            if (dli.SelectedItem == null)
            { return; }

            if (GetFiles().ToList().Count <= 0) { return; }

            EmailMessage mailMessage = new EmailMessage();
            var attachments = new ObservableCollection<string>();
            var bodyText = string.Empty;
            string key = dli.SelectedItem.ToString();
            Bookmark bm = _bookmarksKeys[key];
            if (bm.IsVideoBookmark)
            {
                // An unuploaded video is attached; an uploaded one is sent as a localized caption
                // followed by its upload path in the body.
                if (string.IsNullOrEmpty(bm.UploadPath))
                {
                    attachments.Add(bm.VideoFilePath);
                }
                else
                {
                    bodyText += LocaleSelector.GetValue("EmailYouTube_Caption");
                    bodyText += bm.UploadPath;
                }
            }
            else
            {
                attachments.Add(bm.ImageFilePath);
            }
            EmailContent content = new EmailContent(string.Empty, bodyText, string.Empty, attachments);
            // Subscribed before Open so the completion of this send is reported.
            mailMessage.SendComplete += MailMessage_SendComplete;
            mailMessage.Open(SystemData.EmailSettings, content, Window.GetWindow(this));
        }

        /// <summary>
        /// May be raised off the UI thread; it re-posts itself to the Dispatcher and returns, so
        /// the alerts below run on the UI thread.
        /// </summary>
        private void MailMessage_SendComplete(object sender, EventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => MailMessage_SendComplete(sender, e)));
                return;
            }

            EmailMessage.SendCompleteEventArgs args = e as EmailMessage.SendCompleteEventArgs;
            if (args != null)
            {
                if (!args.Success)
                {
                    // A failure whose text contains the localized setup message offers to open
                    // settings; other failures show a severe error.
                    if (args.Result.Contains(LocaleSelector.GetValue("Email_Setup")))
                    {
                        int response = Alert.ShowMessage(Window.GetWindow(this), args.Result, "Setup_Now",
                        new[] { "OK", "Cancel" });
                        // Response 0 is the first button, OK, which opens the email tab of the
                        // settings window.
                        if (response == 0)
                        {
                            AppLauncher.Instance.ShowSettingsWindow(SettingsWindow.TabItem.Email);
                        }
                        return;
                    }
                    else
                    {
                        Alert.ShowSevereMessage(Window.GetWindow(this), LocaleSelector.GetValue("Email_SendErrorTitle"),
                            args.Result, new[] { "Ok" });
                    }
                }
            }
        }

        /// <summary>
        /// Copies the existing files from GetFiles to the clipboard as a file drop list; the
        /// clipboard is left untouched when none exist.
        /// </summary>
        private void CopyFile_Executed(object sender, ExecutedRoutedEventArgs e)
        {

            if (_imageTemplate.Content == null) { return; }
            var selectedfiles = new System.Collections.Specialized.StringCollection();
            selectedfiles.AddRange(GetFiles().ToArray());

            if (selectedfiles.Count > 0)
            {
                Clipboard.SetFileDropList(selectedfiles);
            }
        }

        private void CopyFile_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void ExportBookmark_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Asks for a folder, copies the selected existing files into a destination derived from
        /// the folder and job name, then opens it.
        /// </summary>
        private void ExportBookmark_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (_imageTemplate.Content == null) { return; }
            var selectedfiles = GetFiles();

            Window win = Window.GetWindow(this);
            if (win != null)
            {
                var helper = new System.Windows.Interop.WindowInteropHelper(win);
                string selectedFolder = FolderSelectDialog.ShowFolderSelectDialog(helper.Handle, LocaleSelector.Instance.Strings["SelectExportFolder"]);
                // The destination is computed before the checks below, so it is built even when no
                // folder was chosen.
                string destpath = Utilities.GetCopyFolderName(Path.Combine(selectedFolder,Utilities.CleanupFileName(Job.JobName,"-")),"_");

                if (selectedfiles.Count > 0 && !string.IsNullOrEmpty(selectedFolder))
                {
                    JobAction.PerformFileAction(selectedfiles, destpath, Job.JobName,
                     ActionType.File, Window.GetWindow(this));
                    try
                    {
                        // Opens the destination through the shell; any failure to open it is
                        // ignored.
                        Process.Start(destpath);
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Enabled only for a selected video bookmark that is not an audio image and has no upload
        /// path yet.
        /// </summary>
        private void YouTubeBookmark_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (_imageTemplate.Content == null)
            {
                e.CanExecute = false;
            }
            else
            {
                DraggableListView dli = _imageTemplate.Content as DraggableListView;
                if (dli != null && dli.SelectedItem != null)
                {
                    Bookmark bm = _bookmarksKeys[dli.SelectedItem.ToString()];
                    if (bm.IsAudioImage)
                    {
                        e.CanExecute = false;
                    }
                    else
                    {
                        e.CanExecute = (bm.IsVideoBookmark && string.IsNullOrEmpty(bm.UploadPath));
                    }
                }
                else
                {
                    e.CanExecute = false;
                }
            }
            e.Handled = true;
        }

        private void YouTubeBookmark_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (_imageTemplate.Content == null) { return; }
            DraggableListView dli = _imageTemplate.Content as DraggableListView;
            if (dli == null || dli.SelectedItem == null)
            { return; }
            Bookmark bm = _bookmarksKeys[dli.SelectedItem.ToString()];

            // With no upload path the video is queued for upload under the job and bookmark ids;
            // otherwise the upload path is opened through the shell.
            if (string.IsNullOrEmpty(bm.UploadPath))
            {
                AppLauncher.Instance.QueueYouTubeUpload(bm.VideoFilePath,
                bm.Segment.Job.UniqueId.ToString(), bm.UniqueId.ToString());

            }
            else
            {
                var psInfo = new ProcessStartInfo(bm.UploadPath);
                Process.Start(psInfo);
            }
        }

        private void ShowBookmarkProperties_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Refreshes the bookmark's media info, then shows it in a modal properties window owned by
        /// this control's window.
        /// </summary>
        private void ShowBookmarkProperties_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (_imageTemplate.Content == null) { return; }
            DraggableListView dli = _imageTemplate.Content as DraggableListView;
            if (dli == null || dli.SelectedItem == null)
            { return; }
            Bookmark bm = _bookmarksKeys[dli.SelectedItem.ToString()];
            bm.SetMediaInfo();


            // Any earlier window is closed first, so only one properties window exists at a time.
            SetupPropertiesWindow();
            _propertiesWindow.DataContext = bm;

            _propertiesWindow.Owner = Window.GetWindow(this);
            _propertiesWindow.ShowDialog();
            // Runs after ShowDialog returns; if DoneClicked already destroyed the window, the null
            // check makes this a no-op.
            DestroyPropertiesWindow();
        }

        #endregion
    }
}

/*
 * Displays a workspace's properties and, each time a non-null workspace is assigned, measures its
 * directory size and free disk space off the UI thread. Assigning Jobspace fires JobspaceChanged,
 * which clears the shown data and starts a BackgroundWorker on the workspace location. On
 * completion, SetData copies the size into the workspace and binds the window. Closing normally
 * only hides the window so it can be reused; ForceClose is the only path that lets it actually
 * close.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Threading;

using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.Locale;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for JobspacePropertiesWindow.xaml
    /// </summary>
    public partial class JobspacePropertiesWindow : Window
    {
        public static readonly DependencyProperty JobspaceProperty = DependencyProperty.Register("Jobspace", typeof(WorkSpace), typeof(JobspacePropertiesWindow), new UIPropertyMetadata(null, JobspaceChanged));

        /// <summary>
        /// Set only by ForceClose; while false, OnClosing cancels every close and hides the window
        /// instead.
        /// </summary>
        private bool forceClose;

        private BackgroundWorker mBackgroundWorker;

        public WorkSpace Jobspace
        {
            get { return (WorkSpace)GetValue(JobspaceProperty); }
            set { SetValue(JobspaceProperty, value); }
        }

        public long Size { get; set; }

        public long Free { get; set; }

        public JobspacePropertiesWindow()
        {
            InitializeComponent();

            mBackgroundWorker = new BackgroundWorker() { WorkerReportsProgress = false, WorkerSupportsCancellation = true };
        }

        public void ForceClose()
        {
            forceClose = true;
            Close();
        }

        #region Internal voids
        private void OnHide()
        {
            Hide();
        }

        /// <summary>
        /// Size and Free raise no change notifications, so their values reach the UI only when the
        /// data contexts are assigned here after measuring; tbFree binds to this window rather than
        /// to the workspace.
        /// </summary>
        private void SetData()
        {
            Jobspace.Size = Size;
            DataContext = Jobspace;
            tbFree.DataContext = this;
        }

        private void ClearData()
        {
            // Empties the bindings while measuring so stale values of the previous workspace are
            // not shown, and makes the later assignment in SetData a real change.
            DataContext = null;
            tbFree.DataContext = null;
            Size = 0;
            Free = 0;
        }
        #endregion

        #region Window Controler Event Call Backs
        protected override void OnClosing(CancelEventArgs e)
        {
            if(!forceClose)
            {
                e.Cancel = true;
                OnHide();
            }

            base.OnClosing(e);
        }
        #endregion

        #region Property Change Notification Call Backs
        private static void JobspaceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var _this = obj as JobspacePropertiesWindow;

            if(_this == null || _this.Jobspace == null)
            {
                return;
            }

            _this.ClearData();

            //Jobspace has changed so start the background worker.
            _this.mBackgroundWorker = new BackgroundWorker() {WorkerReportsProgress = false};
            _this.mBackgroundWorker.DoWork += (s, e) =>
                {
                    // A non-string location skips the measurement, leaving Size and Free at the
                    // zeros set by ClearData, and SetData still runs afterwards.
                    if(e.Argument is string)
                    {
                        _this.Size = Utilities.GetDirSize((string)e.Argument);
                        _this.Free = Utilities.GetFreeSpace(new DirectoryInfo((string)e.Argument));
                    }
                };
            _this.mBackgroundWorker.RunWorkerCompleted += (a, b) =>
                {
                    // RunWorkerCompleted is raised on the thread that started the worker, here the
                    // UI thread, so touching controls is allowed.
                    _this.SetData();
                    _this.mBackgroundWorker = null;
                };
            _this.mBackgroundWorker.RunWorkerAsync(_this.Jobspace.Location);
        } 
        #endregion

        private void Done_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Hyperlink link = sender as Hyperlink;
            if(link != null && link.NavigateUri != null)
            {
                var uri = link.NavigateUri.ToString();
                try
                {
                    // Opens the link through the shell; any failure is ignored, and the event is
                    // marked handled either way.
                    System.Diagnostics.Process.Start(uri);
                }
                catch(Exception)
                {
                    //Nothing to do
                }
            }
            e.Handled = true;
        }
    }
}

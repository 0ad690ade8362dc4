/*
 * A WPF window that shows a job's properties and is reused rather than destroyed: closing only
 * hides it until ForceClose is called. Assigning the Job dependency property runs JobChanged. If
 * the job is not fully loaded, a background worker clones it and loads the clone. Otherwise the
 * job itself is used. Either way, SetData then builds a new JobPropertiesWindowData with the
 * source product's nickname and sets it as the DataContext, leaving PropertiesData untouched.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for JobPropertiesWindow.xaml
    /// </summary>
    public partial class JobPropertiesWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by ForceClose; while false, OnClosing turns every close into a hide.
        /// </summary>
        private bool forceClose;
        BackgroundWorker mBackgroundWorker;

        public TaldaVo.ConnectLink.Common.Jobs.Job Job
        {
            get { return (TaldaVo.ConnectLink.Common.Jobs.Job)GetValue(JobProperty); }
            set
            {
                SetValue(JobProperty, value);
            }
        }

        /// <summary>
        /// The job actually displayed: the same instance as Job when it was already fully loaded,
        /// otherwise a clone loaded on the worker thread.
        /// </summary>
        public TaldaVo.ConnectLink.Common.Jobs.Job Cloned { get; set; }

        private JobPropertiesWindowData mPropertiesWindowData;

        public JobPropertiesWindowData PropertiesData
        {
            get { return mPropertiesWindowData; }
            set 
            { 
                mPropertiesWindowData = value;
                OnPropertyChanged("PropertiesData");
            }
        }

        public JobPropertiesWindow()
        {
            InitializeComponent();
            // JobChanged creates its own worker whenever it must load a job, replacing this one.
            mBackgroundWorker = new BackgroundWorker() { WorkerReportsProgress = false, WorkerSupportsCancellation = true };
            PropertiesData = new JobPropertiesWindowData();
        }

        public void ForceClose()
        {
            forceClose = true;
            Close();
        }

        private void OnHide()
        {
            Hide();
        }

        private void SetData()
        {
            JobPropertiesWindowData vm = new JobPropertiesWindowData() { Job = this.Cloned };
            // The product is looked up by the job's serial and source; when none is found, the
            // nickname shown is an empty string.
            var source = AppLauncher.Instance.Registration.FindProduct(Cloned.Serial, Cloned.Source);
            vm.SourceNickname = source == null ? string.Empty : source.Nickname;
            DataContext = vm;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (!forceClose)
            {
                // Cancelling keeps the window alive so the same instance can be shown again for
                // another job.
                e.Cancel = true;
                OnHide();
            }
            base.OnClosing(e);
        }

        private static void JobChanged(DependencyObject obj,DependencyPropertyChangedEventArgs args)
        {
            var _this = obj as JobPropertiesWindow;
            if (_this == null || _this.Job == null)
                return;

            // Loading runs on a BackgroundWorker so the UI thread is not blocked. SetData runs in
            // RunWorkerCompleted, which is raised on the UI thread when the worker is started from
            // it, as it is from this property callback.
            if (!_this.Job.FullyLoaded)
            {
                _this.mBackgroundWorker = new BackgroundWorker() { WorkerReportsProgress = false };
                _this.mBackgroundWorker.DoWork += new DoWorkEventHandler((s, e) =>
                    {
                        if(e.Argument is TaldaVo.ConnectLink.Common.Jobs.Job)
                        {
                            // The clone, not the bound Job, receives LoadForDisplay.
                            _this.Cloned = ((TaldaVo.ConnectLink.Common.Jobs.Job)e.Argument).Clone();
                            _this.Cloned.LoadForDisplay();
                        }
                    });
                _this.mBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((a, b) =>
                    { 
                        _this.SetData();
                        _this.mBackgroundWorker = null;
                    });
                _this.mBackgroundWorker.RunWorkerAsync(_this.Job);
            }
            else
            {
                // Already loaded, so nothing is cloned and Cloned and Job refer to the same
                // object.
                _this.Cloned = _this.Job;
                _this.SetData();
            }
        }

        private void Done_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var hyperlink = sender as Hyperlink;
            if(hyperlink != null)
            {
                if (hyperlink.NavigateUri != null)
                {
                    var uri = hyperlink.NavigateUri.ToString();
                    try
                    {
                        // Any failure to launch the link's target is swallowed, and the event is
                        // marked handled either way, so the window itself never navigates.
                        Process.Start(uri);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            e.Handled = true;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// Default value null; JobChanged runs on each change of the value.
        /// </summary>
        public static readonly DependencyProperty JobProperty =
            DependencyProperty.Register("Job", typeof(TaldaVo.ConnectLink.Common.Jobs.Job), typeof(JobPropertiesWindow), new UIPropertyMetadata(null, JobChanged));
    }
}

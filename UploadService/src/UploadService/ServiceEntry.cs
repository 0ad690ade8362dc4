/*
 * Hosts the upload service both as a Windows service and inside Program's loop. StartRunning
 * checks the database, then starts the queue manager and then the communication manager;
 * StopRunning stops communication first and the queue manager after it. OnStart and OnStop route
 * to these two methods. A static field holds the last constructed instance, so other code can
 * reach both managers through Instance.
 */
namespace UploadService
{
    using System;
    using System.ServiceProcess;
    using UploadService.Uploading;
    using UploadService.Database;

    public class ServiceEntry : ServiceBase
    {
        private bool mRunning;
        private CommunicationManager mCommunicationManager;
        private QueueManager mQueueManager;

        /// <summary>
        /// Every constructor call sets this field, so Instance returns the most recently
        /// constructed ServiceEntry.
        /// </summary>
        private static ServiceEntry msInstance;

        private System.ComponentModel.IContainer components;

        public ServiceEntry()
        {
            msInstance = this;
            this.CanHandlePowerEvent = true;
            this.CanShutdown = true;
            this.CanStop = true;
            InitializeComponent();
            mCommunicationManager = new CommunicationManager();
            mQueueManager = new QueueManager();
        }

        public bool IsRunning
        {
            get { return mRunning; }
        }

        public bool IsService
        {
            // ServiceHandle stays IntPtr.Zero when the service control manager is not running this
            // object, as in Program's loop.
            get { return this.ServiceHandle != IntPtr.Zero; }
        }

        public void StartRunning()
        {
            // If CheckDatabase throws, mRunning is still false and neither manager has started.
            if (mRunning)
                return;

            DatabaseConnection db = new DatabaseConnection();
            db.CheckDatabase();

            mRunning = true;
            mQueueManager.Start();
            mCommunicationManager.Start();
        }

        /// <summary>
        /// Clearing mRunning first is what ends Program's wait loop on IsRunning; communication
        /// stops before the queue manager.
        /// </summary>
        public void StopRunning()
        {
            mRunning = false;
            if (mCommunicationManager != null)
                mCommunicationManager.Stop();
            if (mQueueManager != null)
                mQueueManager.Stop();
        }

        public CommunicationManager CommunicationManager
        {
            get { return mCommunicationManager; }
        }

        public QueueManager QueueManager
        {
            get { return mQueueManager; }
        }

        public static ServiceEntry Instance
        {
            get { return msInstance; }
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            return base.OnPowerEvent(powerStatus);
        }

        protected override void OnShutdown()
        {
            base.OnShutdown();
        }

        protected override void OnStart(string[] args)
        {
            this.StartRunning();
            base.OnStart(args);
        }

        protected override void OnStop()
        {
            this.StopRunning();
            base.OnStop();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            // 
            // ServiceEntry
            // 
            this.ServiceName = "SyviVex.UploadService";
        }

        #endregion
    }
}

/*
 * A wizard step that resets the job database by moving the jobs.jdb3 index to a backup file. It
 * can first run a background pass that copies customer, inspector and location from index entries
 * into each job's own joblog.jdb3. The display's Next event picks the path: DBResetEventArgs with
 * SyncContacts set runs the worker, and anything else resets at once. The sender and args of that
 * Next are kept and re-raised as this step's Next after a successful move. A failed move swaps
 * Display to a failure page and raises DisplayChanged instead. Display stays null until Reset is
 * called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.ComponentModel;

using HQTools.Displays;
using HQTools.Utilities;

using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common.JobLocation;

namespace HQTools.Steps
{
    public class DBResetStep : IWizardStep, IDisposable
    {
        private DBResetStepDisplay m_resetDisplay;
        private FailureDisplay m_failureDisplay;

        /// <summary>
        /// Filled by onNext and reused by ResetDatabase, possibly after the worker finishes, so
        /// subscribers to Next receive the original sender and args.
        /// </summary>
        private object mSender = null;
        private EventArgs mArgs = null;

        public event EventHandler<EventArgs> Back;
        public event EventHandler<EventArgs> DisplayChanged;
        public event EventHandler<EventArgs> Next;
        public event EventHandler<EventArgs> Restart;
        public event EventHandler<EventArgs> Finish;

        public bool ShowNext { get; set; }
        public bool ShowBack { get; set; }
        public bool ShowReset { get; set; }

        /// <summary>
        /// For the SyncContacts wizard type only Next and DisplayChanged are wired, so the
        /// display's Back and Restart events reach nothing.
        /// </summary>
        public DBResetStep(WizardStepType type)
        {
            this.m_resetDisplay = new DBResetStepDisplay();
            this.m_resetDisplay.Next += new EventHandler<EventArgs>(onNext);

            // Back and restart are only offered outside the sync wizard.
            if (type != WizardStepType.SyncContacts)
            {
                this.m_resetDisplay.Back += new EventHandler<EventArgs>(onPrevious);
                this.m_resetDisplay.Restart += new EventHandler<EventArgs>(onRestart);
            }

            this.m_resetDisplay.DisplayChanged += onDisplayChanged;
        }

        public UserControl Display { get; private set; }

        public void Reset()
        {
            Display = m_resetDisplay;
        }

        public void Dispose()
        {
            // Removing handlers that were never added, as in the SyncContacts case, is a no-op, so
            // this is safe for every type.
            this.m_resetDisplay.Next -= new EventHandler<EventArgs>(onNext);
            this.m_resetDisplay.Back -= new EventHandler<EventArgs>(onPrevious);
            this.m_resetDisplay.Restart -= new EventHandler<EventArgs>(onRestart);

            if (m_failureDisplay != null)
            {
                m_failureDisplay.Back -= new EventHandler<EventArgs>(onPrevious);
                m_failureDisplay.Next -= new EventHandler<EventArgs>(onNext);
                m_failureDisplay.Restart -= new EventHandler<EventArgs>(onRestart);
                m_failureDisplay = null;
            }

        }

        /// <summary>
        /// If the index file does not exist, nothing is moved and Next is still raised.
        /// </summary>
        private void ResetDatabase()
        {
            try
            {
                string jobsPath = System.IO.Path.Combine(TaldaVo.ConnectLink.Common.Utilities.GetAppStoragePath(), "jobs.jdb3");
                if (File.Exists(jobsPath))
                {
                    // The backup name comes from GetNextFileName applied to the .bak variant of
                    // the path, and the index is then moved to it.
                    string baseFileName = TaldaVo.ConnectLink.Common.Utilities.GetNextFileName(Path.ChangeExtension(jobsPath, ".bak"));
                    string backupFile = System.IO.Path.Combine(TaldaVo.ConnectLink.Common.Utilities.GetAppStoragePath(), baseFileName);
                    File.Move(jobsPath, backupFile);
                }
            }
            catch (Exception ex)
            {
                // On failure the failure page replaces the display, and Next is not raised.
                CreateFailureDisplay();
                m_failureDisplay.tbCause.Text = LocaleSelector.Instance.Strings["Trouble_PleaseReportProblem"];
                m_failureDisplay.tbDetails.Foreground = System.Windows.Media.Brushes.Black;
                m_failureDisplay.tbDetails.Text = LocaleSelector.Instance.Strings["Trouble_ResetDBErrorDetails"] + ":\r\n" + ex.Message;
                this.Display = m_failureDisplay;
                FireDisplayChanged();
                return;
            }

            // Next carries the sender and args of the display event that started the reset, not
            // this step.
            if (this.Next != null)
            {
                Next(this.mSender, this.mArgs);
            }
        }

        private void RunSyncWorker()
        {
            // DoWork runs SyncContacts on a pool thread. RunWorkerCompleted runs ResetDatabase, on
            // the starting thread when it has a synchronization context. The completion args are
            // not checked, so the reset runs even if the sync threw.
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                SyncContacts();
            };

            worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                ResetDatabase();
            };

            worker.RunWorkerAsync();
        }

        private void SyncContacts()
        {
            DirectoryInfo appStoragePath = new DirectoryInfo(TaldaVo.ConnectLink.Common.Utilities.GetAppStoragePath());

            // The += applies only after the whole Sum finishes, so one unreadable index file
            // leaves the total at 0 rather than a partial count.
            int totalJobCount = 0;
            try
            {
                totalJobCount += appStoragePath.GetFiles("jobs*.*").Select(file => new JobConnector(file.FullName, false, true)).Select(countConnector => countConnector.GetJobs().Count).Sum();
            }
            catch (Exception e)
            {
                ClassLogger logger = new ClassLogger(LoggingLibrary.HQTools, "DBResetStep");
                logger.CreateLogEntry(e, "SyncContacts", "Error reading job index files", "");
            }

            int currentCount = 0;

            // The files are enumerated again. An unreadable file is logged and skipped, so its
            // jobs never advance currentCount.
            foreach (var file in appStoragePath.GetFiles("jobs*.*"))
            {
                List<Job> jobsToSync;
                try
                {
                    JobConnector jobConnector = new JobConnector(file.FullName, false, true);
                    jobsToSync = jobConnector.GetJobs();
                }
                catch (Exception ex)
                {
                    ClassLogger logger = new ClassLogger(LoggingLibrary.HQTools, "DBResetStep");
                    logger.CreateLogEntry(ex, "SyncContacts", "Error reading job file", "");
                    continue;
                }

                foreach (Job job in jobsToSync)
                {
                    currentCount++;
                    // Progress is counted per job across all files, for example the third job of
                    // 10 gives (3, 10). It is reported straight from the worker thread, and with a
                    // failed count the total is 0.
                    m_resetDisplay.SetProgress(currentCount, totalJobCount);

                    try
                    {
                        // Jobs with no joblog.jdb3 in their folder are skipped after a 50 ms
                        // pause.
                        if (!File.Exists(Path.Combine(job.AbsoluteFolderPath, "joblog.jdb3")))
                        {
                            Thread.Sleep(50);
                            continue;
                        }

                        JobConnector jobDbConnector = new JobConnector(Path.Combine(job.AbsoluteFolderPath, "joblog.jdb3"), false, false);
                        List<Job> dbJobList = jobDbConnector.GetJobs();
                        bool jobNeedsUpdate = false;

                        // Set customer, inspector, & location for job
                        if (dbJobList[0].Customer.EqualsEmpty() && !job.Customer.EqualsEmpty())
                        {
                            dbJobList[0].Customer = job.Customer;
                            dbJobList[0].Customer.UniqueId = Guid.NewGuid();
                            jobNeedsUpdate = true;
                        }

                        if (dbJobList[0].Inspector.EqualsEmpty() && !job.Inspector.EqualsEmpty())
                        {
                            dbJobList[0].Inspector = job.Inspector;
                            dbJobList[0].Inspector.UniqueId = Guid.NewGuid();
                            jobNeedsUpdate = true;
                        }

                        if (dbJobList[0].Location.EqualsEmpty() && !job.Location.EqualsEmpty())
                        {
                            dbJobList[0].Location = job.Location;
                            dbJobList[0].Location.UniqueId = Guid.NewGuid();
                            jobNeedsUpdate = true;
                        }

                        // Set customer, inspector, & location for segments
                        int index = 0;
                        // Segments are paired by position: the n-th index segment with the n-th
                        // log segment. Null log entries are skipped, but index still advances.
                        foreach (Segment segment in job.Segments)
                        {
                            if (dbJobList[0].Segments[index] != null)
                            {
                                if (dbJobList[0].Segments[index].Customer.EqualsEmpty() && !segment.Customer.EqualsEmpty())
                                {
                                    dbJobList[0].Segments[index].Customer = segment.Customer;
                                    dbJobList[0].Segments[index].Customer.UniqueId = Guid.NewGuid();
                                    jobNeedsUpdate = true;
                                }

                                if (dbJobList[0].Segments[index].Inspector.EqualsEmpty() && !segment.Inspector.EqualsEmpty())
                                {
                                    dbJobList[0].Segments[index].Inspector = segment.Inspector;
                                    dbJobList[0].Segments[index].Inspector.UniqueId = Guid.NewGuid();
                                    jobNeedsUpdate = true;
                                }

                                if (dbJobList[0].Segments[index].Location.EqualsEmpty() && !segment.Location.EqualsEmpty())
                                {
                                    dbJobList[0].Segments[index].Location = segment.Location;
                                    dbJobList[0].Segments[index].Location.UniqueId = Guid.NewGuid();
                                    jobNeedsUpdate = true;
                                }
                            }
                            ++index;
                        }

                        if (jobNeedsUpdate)
                        {
                            String jobDataFile = Path.Combine(job.AbsoluteFolderPath, "joblog.jdb3");
                            String backupJobDataFile = Path.ChangeExtension(jobDataFile, ".bak");
                            // The backup is made only once, so repeated runs keep the earliest
                            // pre-sync copy of joblog.jdb3.
                            if (!File.Exists(backupJobDataFile))
                            {
                                File.Copy(jobDataFile, backupJobDataFile);
                            }

                            DirectoryInfo jobDirInfo = new DirectoryInfo(job.AbsoluteFolderPath);
                            // The workspace is rebuilt from the job folder's parent directory,
                            // both its full path and its name, before saving.
                            dbJobList[0].WorkSpace = new WorkSpace(jobDirInfo.Parent.FullName, jobDirInfo.Parent.Name,
                                WorkspaceType.Jobs);
                            dbJobList[0].SaveWithoutModify();
                        }
                        else
                        {
                            // Unchanged jobs pause 50 ms each, so 200 of them add at least 10
                            // seconds.
                            Thread.Sleep(50);
                        }
                    }
                    catch (Exception jobEx)
                    {
                        // A failure on one job is logged and the loop moves on to the next job.
                        ClassLogger logger = new ClassLogger(LoggingLibrary.HQTools, "DBResetStep");
                        logger.CreateLogEntry(jobEx, "SyncContacts", "Error setting job contacts", "");
                    }
                }
            }
        }

        /// <summary>
        /// Built once, with handlers attached once; later failures reuse the same page and only
        /// refresh its text fields.
        /// </summary>
        private void CreateFailureDisplay()
        {
            if (m_failureDisplay != null)
                return;

            m_failureDisplay = new FailureDisplay();
            m_failureDisplay.tbTitle.Text = LocaleSelector.GetValue("Trouble_ResetDBErrorTitle");
            m_failureDisplay.tbDescription.Text = LocaleSelector.GetValue("Trouble_ResetDBErrorDescription");

            m_failureDisplay.Back += new EventHandler<EventArgs>(onPrevious);
            // Next on the failure page runs onNext again, so it retries with whatever args that
            // page sends.
            m_failureDisplay.Next += new EventHandler<EventArgs>(onNext);
            m_failureDisplay.Restart += new EventHandler<EventArgs>(onRestart);
        }

        private void FireDisplayChanged()
        {
            if (DisplayChanged != null)
            {
                DisplayChanged(this, EventArgs.Empty);
            }
        }

        #region Form Events

        private void onNext(object sender, EventArgs e)
        {           
            this.mSender = sender;
            this.mArgs = e;
            bool syncContacts = false;

            // Any args that are not DBResetEventArgs take the plain reset path, running on the
            // calling thread.
            if (e is DBResetEventArgs)
            {
                syncContacts = ((DBResetEventArgs)e).SyncContacts;
            }

            if (syncContacts)
            {
                RunSyncWorker();
            }
            else
            {
                ResetDatabase();
            }
        }

        private void onPrevious(object sender, EventArgs e)
        {
            // Relayed with the original sender and args unchanged.
            if (Back != null)
                Back(sender, e);
        }

        private void onRestart(object sender, EventArgs e)
        {
            if (Restart != null)
                Restart(sender, e);
        }

        private void onDisplayChanged(object sender, EventArgs e)
        {
            // Relayed with this step as sender, whichever display raised it.
            if (DisplayChanged != null)
                DisplayChanged(this, EventArgs.Empty);
        }

        #endregion
    }
}

/*
 * Plays an audio file by sending Windows MCI command strings to winmm, with every MCI call made on
 * one background worker. The public methods only store values and set events. The worker's loop
 * wakes on those events, or every 50 ms, and runs the matching MCI command against an alias made
 * for each open. Open has to come before Play, Pause or Resume, because it starts the worker,
 * which opens the file first and then sets m_openCompleteEvent. Each pass also reads the MCI mode
 * and raises OnPlayComplete once per change to "stopped". Close signals and cancels the worker,
 * then blocks until m_workerExitedEvent shows it has exited.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.ComponentModel;


namespace TaldaVo.Sound
{
    public class SoundPlayer : IDisposable
    {
        /// <summary>
        /// Each auto-reset event wakes the worker for one request, and its place in the worker's
        /// event array decides which handler runs.
        /// </summary>
        private AutoResetEvent m_playEvent = new AutoResetEvent(false);
        private AutoResetEvent m_pauseEvent = new AutoResetEvent(false);
        private AutoResetEvent m_resumeEvent = new AutoResetEvent(false);
        private AutoResetEvent m_closeEvent = new AutoResetEvent(false);
        /// <summary>
        /// Manual-reset, so it stays set for every waiter until CloseInternal or the next
        /// OpenInternal resets it.
        /// </summary>
        private ManualResetEvent m_openCompleteEvent = new ManualResetEvent(false);
        /// <summary>
        /// Starts set so Close returns at once when no worker has ever run; CreateWorker resets it
        /// and the worker sets it when it ends.
        /// </summary>
        private ManualResetEvent m_workerExitedEvent = new ManualResetEvent(true);
                
        private string m_command;
        /// <summary>
        /// Receives MCI status replies; its capacity of 256 is passed as the reply length.
        /// </summary>
        private StringBuilder m_returnValue = new StringBuilder(256);
        [DllImport("winmm.dll")]
        private static extern long mciSendString(string strCommand, StringBuilder strReturn, int iReturnLength, IntPtr hwndCallback);
        private bool m_isOpen;
        private string m_alias;
        private BackgroundWorker m_worker;

        private string m_fileName;
        private bool m_loop;
        private bool m_isPaused;
        public bool IsPaused { get { return m_isPaused; } }
        /// <summary>
        /// Stays 0 when the length reply doesn't parse as an unsigned number.
        /// </summary>
        private uint m_length;        

            ~SoundPlayer()
            {
                this.Dispose();
            }
            public delegate void PlayCompletedEvent(object sender);
            public event PlayCompletedEvent OnPlayComplete;
            /// <summary>
            /// The close event is set only when a worker exists. The worker runs CloseInternal in
            /// the loop or after it, and it exits on the cancellation check that follows.
            /// </summary>
            public void Close()
            {
                if (m_worker != null)
                { m_closeEvent.Set(); }
                CancelWorker();
                m_workerExitedEvent.WaitOne();
                DestroyWorker();
            }
       
            private void CloseInternal()
            {
                m_command = "close " + m_alias;
                mciSendString(m_command, null, 0, IntPtr.Zero);
                m_isOpen = false;

                // A later wait on this event then blocks until the next OpenInternal finishes.
                m_openCompleteEvent.Reset();
            }  

            /// <summary>
            /// The previous worker is closed and awaited before a new worker is started to open
            /// sFileName.
            /// </summary>
            public void Open(string sFileName)
            {
                this.Close();
                this.m_fileName = sFileName;
                this.m_isPaused = false;
                this.m_isOpen = false;
                CreateWorker();
            }

            private void OpenInternal(string sFileName)
            {
                m_openCompleteEvent.Reset();
                Random oRandomAlias = new Random(System.DateTime.Now.Millisecond);
                // Combines the first group of a new GUID with a number from 1 to 998, giving this
                // open its own alias.
                this.m_alias = Guid.NewGuid().ToString().Split('-')[0] + oRandomAlias.Next(1, 999);
                this.m_command = "open \"" + sFileName + "\" alias " + this.m_alias;
                mciSendString(m_command, null, 0, IntPtr.Zero);
                this.m_isOpen = true;
                // Millisecond format makes the length query below return milliseconds.
                this.m_command = "set " + this.m_alias + " time format milliseconds";
                mciSendString(this.m_command, null, 0, IntPtr.Zero);
                this.m_command = "set " + this.m_alias + " seek exactly on";
                mciSendString(this.m_command, null, 0, IntPtr.Zero);
                this.m_command = "status " + this.m_alias + " length";
                m_returnValue = new StringBuilder(256);
                mciSendString(this.m_command, m_returnValue, m_returnValue.Capacity, IntPtr.Zero);
                uint.TryParse(m_returnValue.ToString(), out m_length);
                m_openCompleteEvent.Set();
            }

            public void Play(string sFileName, bool loop)
            {
                Open(sFileName);
                // Waits at most 500 ms. If the open takes longer, the play event stays set, and
                // the worker handles it once OpenInternal returns and the loop starts.
                m_openCompleteEvent.WaitOne(500);
                Play(loop);
            }

            /// <summary>
            /// Only stores the loop flag; the worker reads m_loop when it takes the play event.
            /// </summary>
            public void Play(bool loop)
            {
                this.m_loop = loop;
                this.m_playEvent.Set();
            }

            private void PlayInternal()
            {
                // Drops the request when no file is open, e.g. after CloseInternal.
                if (m_isOpen == true)
                {
                    this.m_command = "play " + this.m_alias;
                    if (this.m_loop) { this.m_command += " REPEAT";}
                    mciSendString(this.m_command, null, 0, IntPtr.Zero);
                    this.m_isPaused = false;
                }
                
            }           

            /// <summary>
            /// Returns the MCI mode text, which the worker compares with "stopped".
            /// </summary>
            private string GetStatus()
            {
                this.m_command = "status " + this.m_alias + " mode";
                m_returnValue = new StringBuilder(256);
                mciSendString(this.m_command, m_returnValue, m_returnValue.Capacity, IntPtr.Zero);
                return m_returnValue.ToString();
            }

            public uint LengthInMilliseconds { get { return this.m_length; } }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            bool isExiting = false;
            BackgroundWorker worker1 = sender as BackgroundWorker;
            // WaitAny's index follows this order: 0 play, 1 close, 2 pause, 3 resume. A 50 ms
            // timeout matches no case, so the pass only checks cancellation and status.
            AutoResetEvent[] eventArray = new AutoResetEvent[]{m_playEvent, m_closeEvent, m_pauseEvent, m_resumeEvent };
            // Cleared after OnPlayComplete is raised and set again by any other mode, so a run of
            // "stopped" passes raises the event only once.
            bool stoppedSignaled = true;

            try
            {
            this.OpenInternal(this.m_fileName);
          
            while (!isExiting)
            {              
                int returnMessage = AutoResetEvent.WaitAny(eventArray, 50);
                switch(returnMessage)
                {
                    case 0:
                        this.PlayInternal();
                        break;
                    case 1:
                        this.CloseInternal();
                        break;
                    case 2:
                        this.PauseInternal();
                        break;
                    case 3:
                        this.ResumeInternal();
                        break;
                }

                if ((worker1 != null) && (worker1.CancellationPending == true))
                { isExiting = true; }

                if (this.GetStatus().ToLower() == "stopped")
                {
                    if ((this.OnPlayComplete != null) && (stoppedSignaled == true))
                    {
                        // BeginInvoke runs the handlers asynchronously, so they don't hold up the
                        // loop.
                        this.OnPlayComplete.BeginInvoke(this, null, null);
                        stoppedSignaled = false;
                    }
                }
                else
                {
                    stoppedSignaled = true;
                }
            }
            // A close signalled after the last wait is still carried out before the loop ends.
            if (m_closeEvent.WaitOne(0))
            { this.CloseInternal(); }
            }
            finally
            {
                // Set even when an MCI call throws, so Close never waits for a worker that is gone.
                m_workerExitedEvent.Set();
            }
        }


            /// <summary>
            /// Only signals the worker; m_isPaused changes once the worker handles the request.
            /// </summary>
            public void Pause()
            {
                this.m_pauseEvent.Set();
            }

            private void PauseInternal()
            {
                this.m_command = "pause " + this.m_alias;
                mciSendString(this.m_command, null, 0, IntPtr.Zero);
                this.m_isPaused = true;
            }           
     
            public void Resume()
            {
                this.m_resumeEvent.Set();
            }

            private void ResumeInternal()
            {
                this.m_command = "resume " + this.m_alias;
                mciSendString(this.m_command, null, 0, IntPtr.Zero);
                this.m_isPaused = false;
            }

        /// <summary>
        /// Closes only while a file is open.
        /// </summary>
        public void Dispose()
        {
            if (m_isOpen == true)
            { this.Close();} 
        }

        private void CreateWorker()
        {
            // A new worker is created for each Open and dropped by DestroyWorker.
            m_worker = new BackgroundWorker();
            m_worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            m_worker.WorkerSupportsCancellation = true;
            // A close left from a worker that ended early must not close the file this worker opens.
            m_closeEvent.Reset();
            // Reset before starting, so Close waits for this worker's exit.
            m_workerExitedEvent.Reset();
            m_worker.RunWorkerAsync(this);
        }

        private void DestroyWorker()
        {
            if (m_worker != null)
            {
                // Unhooks the handler before the reference is dropped.
                m_worker.DoWork -= new DoWorkEventHandler(worker_DoWork); 
                // Close has already waited for the loop to exit, so only the reference is dropped.
                m_worker = null;
            }
        }

        /// <summary>
        /// CancelAsync only sets CancellationPending, which the loop checks once per pass.
        /// </summary>
        private void CancelWorker()
        {
            if ((m_worker != null) && (m_worker.IsBusy == true))
            { m_worker.CancelAsync();}
        }    
    }
}

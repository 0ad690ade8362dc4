/*
 * Simulates a long-running job by counting items up to a total in fixed steps, waiting between
 * steps and raising a progress event before the loop and after each step. Run checks the start
 * data, starts from the saved count when resuming, and on exit either saves the count for a later
 * run (when paused) or builds output holding a new GUID and the elapsed milliseconds.
 */
using System;
using System.Threading.Tasks;

namespace TorveZo.Hqx.Service.Engine.Tasks.Web.Dummy
{
    public class DummyUploadStartData
    {
        public int MillisecondsPerJump = 1000;
        public int ItemsPerJump = 1;
        public int TotalItems = 100;
    }

    public class DummyUploadResumeData : ThreadTaskResumeData
    {
        public int ItemsDone;
    }

    public class DummyUploadOutputData : ThreadTaskOutputData
    {
        public ushort TotalTicks;
        public String Guid;
    }

    public class DummyUploadTask : ThreadTask
    {
        private DummyUploadStartData _startData = new DummyUploadStartData();
        private DummyUploadResumeData _resumeData = new DummyUploadResumeData();
        private DummyUploadOutputData _outputData = new DummyUploadOutputData();
        
        #region Properties

        public DummyUploadStartData StartData
        {
            get
            {
                return _startData;
            }
            set
            {
                _startData = value;
            }
        }

        public override ThreadTaskResumeData ResumeData
        {
            get { return _resumeData; }
            // The `as` cast stores null when the assigned object is not a DummyUploadResumeData.
            set { _resumeData = value as DummyUploadResumeData; }
        }

        public override ThreadTaskOutputData OutputData
        {
            get { return _outputData; }
            set { _outputData = value as DummyUploadOutputData; }
        }

        #endregion Properties

        protected DummyUploadTask()
        {
        }

        public DummyUploadTask(DummyUploadStartData startData)
        {
            _startData = startData;
        }

        public async Task GoForever()
        {
            while (true)
            {
            }
        }

        protected async override Task Run()
        {
            var start = DateTime.Now;

            // Initialize operations
            if ((_startData.ItemsPerJump < 1)
                || (_startData.TotalItems < _startData.ItemsPerJump)
                || (_startData.MillisecondsPerJump <= 0))
            {
                // The defaults (1000 ms, 1 item, 100 total) pass; ItemsPerJump 0, a total below
                // one jump, or a zero or negative delay all fail here before any progress is
                // reported.
                throw new ArgumentException("One of the arguments is invalid");
            }

            // A resumed run continues from the count saved when the earlier run paused; a fresh
            // run starts at zero.
            var itemsDone = ResumeFromLastRun ? _resumeData.ItemsDone : 0;

            InvokeProgressEvent(new ThreadTaskProgress
            {
                TaskId = Id,
                ItemsDone = (uint)itemsDone,
                ItemsTotal = (uint)_startData.TotalItems
            });

            // The loop ends when the count reaches the total or when WaitForCancellationRequest,
            // called with the per-jump delay, returns true.
            while ((itemsDone < _startData.TotalItems) && (!WaitForCancellationRequest(_startData.MillisecondsPerJump)))
            {
                itemsDone += _startData.ItemsPerJump;

                // The last jump can overshoot, so the count is clamped: with 30 per jump and 100
                // total it goes 30, 60, 90, 120, and 120 becomes 100.
                if (itemsDone > _startData.TotalItems)
                {
                    itemsDone = _startData.TotalItems;
                }

                InvokeProgressEvent(new ThreadTaskProgress
                {
                    TaskId = Id,
                    ItemsDone = (uint)itemsDone,
                    ItemsTotal = (uint)_startData.TotalItems
                });
            }

            // When paused, only the count is stored so a later resumed run can pick it up;
            // otherwise a fresh output object replaces the current one.
            if (IsPaused)
            {
                _resumeData.ItemsDone = itemsDone;
            }
            else
            {
                OutputData = new DummyUploadOutputData
                {
                    Guid = System.Guid.NewGuid().ToString(),
                    TotalTicks = (ushort)(DateTime.Now - start).TotalMilliseconds,
                };
            }
        }
    }
}

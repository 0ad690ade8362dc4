namespace TaldaVo.Sound
{
    /// <summary>
    /// Links an asynchronous WAV operation with its caller: the caller sets Cancel to stop it and
    /// hears of its progress (0 to 100) and completion. A cancelled operation does not complete.
    /// </summary>
    public class WAVAsyncReporter
    {
        public delegate void WAVCompleteEvent(object sender);
        public delegate void WAVProgressEvent(object sender, int percentDone);

        public event WAVCompleteEvent OnComplete;
        public event WAVProgressEvent OnProgress;

        public bool Cancel { get; set; }

        internal void ReportProgress(int percentDone)
        {
            WAVProgressEvent handler = OnProgress;
            if (handler != null)
            {
                handler(this, percentDone);
            }
        }

        internal void ReportComplete()
        {
            WAVCompleteEvent handler = OnComplete;
            if (handler != null)
            {
                handler(this);
            }
        }
    }
}

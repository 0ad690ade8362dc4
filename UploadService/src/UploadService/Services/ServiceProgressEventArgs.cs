/*
 * Two immutable event argument types. One carries bytes transferred against the total; the other
 * carries whether an upload succeeded, whether it was canceled, and any exception. All values are
 * fixed by the constructors and only read back through getters.
 */
using System;

namespace UploadService.Services
{
    public class ProgressEventArgs : EventArgs
    {
        long mBytesTransferred;
        long mTotalBytes;

        public ProgressEventArgs(long transferred, long total)
        {
            mBytesTransferred = transferred;
            mTotalBytes = total;
        }

        public long BytesTransferred 
        {
            get { return mBytesTransferred; }
        }

        public long TotalBytes
        {
            get { return mTotalBytes; }
        }
    }

    public class CompletedEventArgs : EventArgs
    {
        bool mSuccessfullyUploaded;
        bool mCanceled;
        Exception mException;

        /// <summary>
        /// The exception may be null, and the two flags are stored as given, with no check between
        /// them.
        /// </summary>
        public CompletedEventArgs (bool uploaded, bool canceled, Exception ex) {
            mSuccessfullyUploaded = uploaded;
            mCanceled = canceled;
            mException = ex;
        }

        public bool SuccessfullyUploaded
        {
            get { return mSuccessfullyUploaded; }
        }

        public bool Canceled
        {
            get { return mCanceled; }
        }

        public Exception Exception
        {
            get { return mException; }
        }
    }
}

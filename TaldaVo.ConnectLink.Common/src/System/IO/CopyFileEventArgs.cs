/*
 * Carries the progress of a file copy to event handlers: the source and destination files, a
 * caller tag, the total size and the bytes transferred so far, all fixed at construction. Only
 * CopyFileAction can be changed, by a handler on the instance it receives.
 */
using System;

namespace System.IO
{
    public class CopyFileEventArgs : EventArgs
    {
        readonly FileInfo mSource;
        readonly FileInfo mDestination;
        readonly object mTag;
        readonly long mTotalFileSize;
        readonly long mTotalBytesTransferred;

        CopyFileAction mCopyAction;

        /// <summary>
        /// Stores each argument as given without checks, so null files or a transferred count above
        /// total pass through unchanged.
        /// </summary>
        public CopyFileEventArgs(
            FileInfo src, FileInfo dst, object tag, long total, long transferred)
        {
            mSource = src;
            mDestination = dst;
            mTag = tag;
            mTotalFileSize = total;
            mTotalBytesTransferred = transferred;
        }

        public FileInfo Source { get { return mSource; } }

        public FileInfo Destination { get { return mDestination; } }

        public object Tag { get { return mTag; } }

        public long TotalFileSize { get { return mTotalFileSize; } }

        public long TotalBytesTransferred { get { return mTotalBytesTransferred; } }

        public CopyFileAction CopyFileAction
        {
            get { return mCopyAction; }
            set { mCopyAction = value; }
        }
    }
}

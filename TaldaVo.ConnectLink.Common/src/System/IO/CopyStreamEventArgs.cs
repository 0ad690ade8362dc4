/*
 * Carries the same progress values as the file-copy arguments, but names the stream with a string
 * instead of source and destination files. The values are fixed at construction, and
 * CopyFileAction alone can be set by a handler.
 */
using System;

namespace System.IO
{
    public class CopyStreamEventArgs : EventArgs
    {
        readonly string mName;
        readonly object mTag;
        readonly long mTotalFileSize;
        readonly long mTotalBytesTransferred;

        /// <summary>
        /// Holds the enum's default value until a handler sets it.
        /// </summary>
        CopyFileAction mCopyAction;

        public CopyStreamEventArgs(
            string name, object tag, long total, long transferred)
        {
            mName = name;
            mTag = tag;
            mTotalFileSize = total;
            mTotalBytesTransferred = transferred;
        }

        public string Name { get { return mName; } }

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

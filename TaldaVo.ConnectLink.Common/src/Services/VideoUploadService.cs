/*
 * Carries the metadata for one video clip, along with event arguments that report transfer
 * progress and the final outcome for that clip. When built from a path, VideoClipDescription
 * checks that the local file exists and records its size. It holds an editable title, description,
 * keywords, category, privacy setting and location. It records the access URL and web id once
 * SetUploadDetails marks it uploaded. ProgressEventArgs and CompletedEventArgs are immutable
 * snapshots, and each has a constructor that leaves the clip null.
 */
using System;
using System.Collections.Generic;

namespace TaldaVo.ConnectLink.Common.Services
{
    /// <summary>
    /// Immutable progress snapshot; BytesTransferred against TotalBytes gives the fraction done,
    /// e.g. 25 of 100 is a quarter.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        VideoClipDescription mVideoClipDescription;
        long mBytesTransferred;
        long mTotalBytes;

        public ProgressEventArgs(VideoClipDescription vid, long transferred, long total)
        {
            mVideoClipDescription = vid;
            mBytesTransferred = transferred;
            mTotalBytes = total;
        }

        /// <summary>
        /// Leaves VideoClipDescription null, so handlers must not assume a clip is attached.
        /// </summary>
        public ProgressEventArgs(long transferred, long total)
        {
            mBytesTransferred = transferred;
            mTotalBytes = total;
        }

        public VideoClipDescription VideoClipDescription
        {
            get
            {
                return mVideoClipDescription;
            }
        }

        public long BytesTransferred
        {
            get
            {
                return mBytesTransferred;
            }
        }

        public long TotalBytes
        {
            get
            {
                return mTotalBytes;
            }
        }
    }

    /// <summary>
    /// Immutable outcome of a transfer: the success and cancellation flags and the Exception are
    /// set independently by whoever constructs it.
    /// </summary>
    public class CompletedEventArgs : EventArgs
    {
        VideoClipDescription mVideoClipDescription;
        bool mSuccessfullyUploaded;
        bool mCanceled;
        Exception mException;

        public CompletedEventArgs(VideoClipDescription vid, bool uploaded, bool canceled, Exception ex)
        {
            mVideoClipDescription = vid;
            mSuccessfullyUploaded = uploaded;
            mCanceled = canceled;
            mException = ex;
        }

        /// <summary>
        /// As with ProgressEventArgs, this overload leaves VideoClipDescription null.
        /// </summary>
        public CompletedEventArgs(bool uploaded, bool canceled, Exception ex)
        {
            mSuccessfullyUploaded = uploaded;
            mCanceled = canceled;
            mException = ex;
        }

        public VideoClipDescription VideoClipDescription
        {
            get
            {
                return mVideoClipDescription;
            }
        }

        public bool SuccessfullyUploaded
        {
            get
            {
                return mSuccessfullyUploaded;
            }
        }

        public bool Canceled
        {
            get
            {
                return mCanceled;
            }
        }

        public Exception Exception
        {
            get
            {
                return mException;
            }
        }
    }

    public class VideoClipDescription
    {
        string mCategory;
        bool mUploaded;
        string mAddress;
        long mFileSize;

        string mVideoFile = "";
        string mTitle = "No Title";
        string mDescription = "No Description";
        /// <summary>
        /// Keywords returns this same list, so callers add or remove keywords by changing it
        /// directly.
        /// </summary>
        List<string> mKeywords = new List<string>();
        bool mPrivate = true;
        DateTime mUploadedDate = DateTime.MinValue;
        /// <summary>
        /// NaN marks a coordinate that has not been set; test it with double.IsNaN, because NaN
        /// never equals itself.
        /// </summary>
        double mLatitude = double.NaN;
        double mLongitude = double.NaN;

        string mAccessUrl = "";
        string mWebId = "";

        public VideoClipDescription(string videoFile)
        {
            // Null or empty paths are rejected before the file system is touched, and a missing
            // file raises FileNotFoundException.
            if (String.IsNullOrEmpty(videoFile))
            {
                throw new ArgumentNullException("Filename cannot be null");
            }

            System.IO.FileInfo fi = new System.IO.FileInfo(videoFile);
            if (!fi.Exists)
            {
                throw new System.IO.FileNotFoundException(String.Format("No file exists with the name: {0}", videoFile));
            }

            // FileSize is read once, here, from the file's length and is not refreshed if the file
            // later changes.
            mFileSize = fi.Length;

            mVideoFile = videoFile;
            // Every clip created from a path starts with the keyword Job.
            mKeywords.Add("Job");
        }

        /// <summary>
        /// Builds the description without checking the file, so FileSize stays 0 and Keywords
        /// starts empty.
        /// </summary>
        public VideoClipDescription(long videoFileId, string videoFile)
        {
            mVideoFile = videoFile;
        }

        /// <summary>
        /// This is the only place Uploaded becomes true; it sets the flag together with the given
        /// access URL and web id.
        /// </summary>
        public void SetUploadDetails(string accessUrl, string webId)
        {
            mUploaded = true;
            mAccessUrl = accessUrl;
            mWebId = webId;
        }

        public string AccessUrl
        {
            get
            {
                return mAccessUrl;
            }
        }

        public string WebId
        {
            get
            {
                return mWebId;
            }
        }

        public string VideoFile
        {
            get
            {
                return mVideoFile;
            }
        }

        public long FileSize
        {
            get
            {
                return mFileSize;
            }
        }

        public string Title
        {
            get
            {
                return mTitle;
            }
            set
            {
                // Title and Description refuse null or empty text, so each always holds either its
                // default placeholder or a real value.
                if (String.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("Title");
                }
                mTitle = value;
            }
        }

        public string Description
        {
            get
            {
                return mDescription;
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("mDescription");
                }
                mDescription = value;
            }
        }

        public List<string> Keywords
        {
            get
            {
                return mKeywords;
            }
        }

        public string Category
        {
            get
            {
                return mCategory;
            }
            set
            {
                mCategory = value;
            }
        }

        public bool Private
        {
            get
            {
                return mPrivate;
            }
            set
            {
                mPrivate = value;
            }
        }

        public bool Uploaded
        {
            get
            {
                return mUploaded;
            }
        }

        public DateTime UploadedDate
        {
            get
            {
                return mUploadedDate;
            }
        }

        public double Latitude
        {
            get
            {
                return mLatitude;
            }
            set
            {
                mLatitude = value;
            }
        }

        public double Longitude
        {
            get
            {
                return mLongitude;
            }
            set
            {
                mLongitude = value;
            }
        }

        public string Address
        {
            get
            {
                return mAddress;
            }
            set
            {
                mAddress = value;
            }
        }
    }
}

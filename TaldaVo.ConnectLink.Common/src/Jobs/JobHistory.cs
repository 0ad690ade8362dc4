/*
 * A job history record built on DatabaseItem: it ties a job id to a numeric type, a timestamp and
 * a revision Guid, and raises property-change notifications from its setters.
 */
using System;

namespace TaldaVo.ConnectLink.Common.Jobs
{
    public class JobHistory : DatabaseItem
    {
        public JobHistory(long itemId, long jobId, DateTime timestamp, long type, Guid revisionId)
            : base(itemId, revisionId)
        {
            JobId = jobId;
            TimeStamp = timestamp;
            Type = type;
            RevisionId = revisionId;
        }

        #region Data Members
        private long mJobId;
        public long JobId
        {
            get
            {
                return mJobId;
            }
            set
            {
                // JobId and Type notify only on a real change; TimeStamp and RevisionId notify on
                // every set.
                if (value == mJobId)
                    return;
                mJobId = value;
                OnPropertyChanged("JobId");
            }
        }

        private long mType;
        public long Type
        {
            get { return mType; }
            set
            {
                if (value == mType)
                    return;
                mType = value;
                OnPropertyChanged("Type");
            }
        }

        /// <summary>
        /// The DateTime.Now initializer is always overwritten by the constructor's timestamp.
        /// </summary>
        private DateTime mTimeStamp = DateTime.Now;
        public DateTime TimeStamp
        {
            get { return mTimeStamp; }
            set
            {
                mTimeStamp = value;
                OnPropertyChanged("TimeStamp");
            }
        }

        private Guid mRevisionId;
        public Guid RevisionId
        {
            get { return mRevisionId; }
            set
            {
                mRevisionId = value;
                OnPropertyChanged("RevisionId");
            }
        }
        #endregion Data Members 
    }
}

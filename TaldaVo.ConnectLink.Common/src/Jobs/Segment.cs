/*
 * Holds one segment of a job: its text fields, start and end times, customer, inspector and
 * location, and the bookmarks recorded in it. Bookmarks come in through AddBookmark, either
 * directly or through the AddNew factory methods. AddBookmark widens the segment's count and time
 * ranges, re-sorts the main list, and files each bookmark into filtered lists by its type.
 * DeleteBookmark undoes that filing and keeps the removed item. The current sort type decides
 * whether the start and end markers show times or counts, and SetSortType re-sorts and rebuilds
 * both markers. Changes inside the owned contacts, address and bookmarks are raised again as
 * change notifications on the segment itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Windows.Threading;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common.Data;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Video;

namespace TaldaVo.ConnectLink.Common.Jobs
{
    /// <NewDocPath>\Classes\CL_Seg_Segment</NewDocPath>
    public class Segment : DatabaseItem
    {
        #region SegmentKeys
        /// <summary>
        /// Key names under which values are stored in the segment's MetaData rather than in fields.
        /// </summary>
        public static class Keys
        {
            #region Fields
            public static readonly string IsSelected = "IsSelected";
            #endregion
        }
        #endregion

        #region Fields
        /// <summary>
        /// Path of the segment relative to the job folder; the Path property joins it to the job's
        /// absolute folder.
        /// </summary>
        private string mPath = string.Empty;
        private string mName = string.Empty;
        private string mPurpose = string.Empty;
        private string mQuote = string.Empty;
        private string mReasonForCall = string.Empty;
        private string mDescription = string.Empty;
        private string mPrivateNote = string.Empty;
        private string mSource = string.Empty;
        private string mAction = string.Empty;
        private string mSummary = string.Empty;

        /// <summary>
        /// Identifier of the owning job, kept apart from the weak Job reference; it is only read
        /// and written through JobId and is not kept in step with Job.
        /// </summary>
        private long mJobId = InvalidId;

        /// <summary>
        /// Start and end widen through updateRanges as bookmarks are added; until then both hold
        /// the construction time.
        /// </summary>
        private DateTime mStartTime = DateTime.Now;
        private DateTime mEndTime = DateTime.Now;
        private DateTime mLastModifiedTime = DateTime.Now;
        /// <summary>
        /// These three instances are never replaced: their setters copy values in, so the change
        /// handlers attached in the parameterized constructors stay attached.
        /// </summary>
        private Contact mCustomer = new Contact();
        private Contact mInspector = new Contact();
        private Address mLocation = new Address();
        /// <summary>
        /// Time or Distance; it picks the key used by sortBookmarks and whether the markers show
        /// clock times or counts.
        /// </summary>
        private BookmarkSortType mSortType = BookmarkSortType.Time;
        /// <summary>
        /// Display text for the two ends of the segment's range, refreshed by the time setters, by
        /// updateRanges and by SetSortType, depending on the sort type.
        /// </summary>
        private string mStartMarker = string.Empty;
        private string mEndMarker = string.Empty;

        private bool mIsActiveSession;

        private MetaData mMetaData;
        /// <summary>
        /// Main list of every bookmark, kept sorted. The four lists that follow are filtered views
        /// that AddBookmark, DeleteBookmark and bookmark_PropertyChanged keep in step with it.
        /// </summary>
        private ObservableCollection<Bookmark> mBookmarks = new ObservableCollection<Bookmark>();
        private ObservableCollection<Bookmark> m_autologBookmarks = new ObservableCollection<Bookmark>();
        private ObservableCollection<Bookmark> m_imageBookmarks = new ObservableCollection<Bookmark>();
        private ObservableCollection<Bookmark> m_selectedBookmarks = new ObservableCollection<Bookmark>();
        private ObservableCollection<Bookmark> m_videoBookmarks = new ObservableCollection<Bookmark>();
        /// <summary>
        /// Bookmarks passed to DeleteBookmark, whether or not they were still in the main list.
        /// </summary>
        private List<Bookmark> mDeletedBookmarks = new List<Bookmark>();
        /// <summary>
        /// Bookmarks added with isUnsavedData set to true.
        /// </summary>
        private List<Bookmark> mUnsavedBookmarks = new List<Bookmark>();
        /// <summary>
        /// Weak reference, so the segment does not keep its job alive.
        /// </summary>
        private WeakReference mJob;
        /// <summary>
        /// Running count range over all added bookmarks; both start at 0, so the maximum only grows
        /// past 0 and the minimum only drops below 0.
        /// </summary>
        private float mMaxCount;
        private float mMinCount;
        private bool mIsSorting;
        private DecimalPointPrecision mDistanceDisplayPrecision = DecimalPointPrecision.Mixed;
        private bool mUseCustomerAddress;
        private DistanceDisplayUnits mDistanceDisplayUnits;
        #endregion

        #region Constructors
        /// <NewDocPath>\Members\CL_Seg_Segment_Constructor(x4520000x)</NewDocPath>
        public Segment() : base(InvalidId, Guid.NewGuid())
        {
            // Only the metadata is set up here; unlike the other constructors, no change handlers
            // are attached to the customer, inspector or location.
            mMetaData = new MetaData();
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_Constructor(x6060000x)</NewDocPath>
        public Segment(long itemId, Guid uniqueId,
            Job job, string path, string name,
            string purpose, string quote, string action,
            string summary, DateTime start, DateTime end,
            string metadata) : base(itemId, uniqueId)
        {
            UpdateProperty(ref mPath, path);
            UpdateProperty(ref mName, name);
            UpdateProperty(ref mPurpose, purpose);
            UpdateProperty(ref mQuote, quote);
            UpdateProperty(ref mAction, action);
            UpdateProperty(ref mSummary, summary);
            UpdateProperty(ref mStartTime, start);
            UpdateProperty(ref mEndTime, end);
            // The metadata is rebuilt from its stored string form, so IsSelected and other keyed
            // values come back from that string.
            mMetaData = new MetaData(metadata);

            // Set through the property so that the job is wrapped in a weak reference and a Job
            // change is raised.
            Job = job;

            // Forward inner changes of the owned objects as Customer, Inspector and Location
            // notifications on the segment.
            mCustomer.PropertyChanged += customer_PropertyChanged;
            mInspector.PropertyChanged += inspector_PropertyChanged;
            mLocation.PropertyChanged += location_PropertyChanged;
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_Constructor(x033D0000x)</NewDocPath>
        public Segment(long itemId, Guid uniqueId,
            Job job, string path, string name,
            string purpose, string quote, string reasonForCall,
            string description, string privateNote, string source,
            string action,
            string summary, DateTime start, DateTime end, DateTime lastModifiedTime,
            string metadata) : base(itemId, uniqueId)
        {
            UpdateProperty(ref mPath, path);
            UpdateProperty(ref mName, name);
            UpdateProperty(ref mPurpose, purpose);
            UpdateProperty(ref mQuote, quote);
            UpdateProperty(ref mReasonForCall, reasonForCall);
            UpdateProperty(ref mDescription, description);
            UpdateProperty(ref mPrivateNote, privateNote);
            UpdateProperty(ref mSource, source);
            UpdateProperty(ref mAction, action);
            UpdateProperty(ref mSummary, summary);
            UpdateProperty(ref mStartTime, start);
            UpdateProperty(ref mEndTime, end);
            UpdateProperty(ref mLastModifiedTime, lastModifiedTime);
            // Same steps as the shorter constructor, plus reason for call, description, private
            // note, source and last modified time.
            mMetaData = new MetaData(metadata);

            Job = job;

            mCustomer.PropertyChanged += customer_PropertyChanged;
            mInspector.PropertyChanged += inspector_PropertyChanged;
            mLocation.PropertyChanged += location_PropertyChanged;
        }
        #endregion

        #region Public and Internal Properties
        /// <NewDocPath>\Members\CL_Seg_Segment_DeletedBookmarks</NewDocPath>
        public List<Bookmark> DeletedBookmarks
        {
            get { return mDeletedBookmarks; }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_UnsavedBookmarks</NewDocPath>
        public List<Bookmark> UnsavedBookmarks
        {
            get { return mUnsavedBookmarks; }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_Path</NewDocPath>
        public string Path
        {
            // Rebuilt on each read from the current job folder, so moving the job folder changes
            // this result without touching mPath.
            get { return System.IO.Path.Combine(Job.AbsoluteFolderPath, mPath); }
        }

        /// <summary>
        /// Gets/Sets the path that this segment defines relative to the job folder.
        /// </summary>
        /// <NewDocPath>\Members\CL_Seg_Segment_RelativePath</NewDocPath>
        public string RelativePath
        {
            get { return mPath; }
            // Both names are raised because Path is derived from mPath.
            set { UpdateProperty(ref mPath, value, "Path", "RelativePath"); }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_SegmentTitle</NewDocPath>
        public string SegmentTitle
        {
            get
            {
                // With no name, the title falls back to the start time formatted in the invariant
                // culture, so it reads the same on every machine.
                if (string.IsNullOrEmpty(mName))
                    return mStartTime.ToString((IFormatProvider)System.Globalization.CultureInfo.InvariantCulture);
                else
                    return mName;
            }
            set { UpdateProperty(ref mName, value, "SegmentTitle"); }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_SegmentPurpose</NewDocPath>
        public string SegmentPurpose
        {
            get { return mPurpose; }
            set { UpdateProperty(ref mPurpose, value, "SegmentPurpose"); }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_SegmentQuote</NewDocPath>
        public string SegmentQuote
        {
            get { return mQuote; }
            set { UpdateProperty(ref mQuote, value, "SegmentQuote"); }
        }
        
        /// <NewDocPath>\Members\CL_Seg_Segment_SegmentReasonForCall</NewDocPath>
        public string SegmentReasonForCall
        {
            get { return mReasonForCall; }
            set { UpdateProperty(ref mReasonForCall, value, "SegmentReasonForCall"); }
        }
        
        /// <NewDocPath>\Members\CL_Seg_Segment_SegmentDescription</NewDocPath>
        public string SegmentDescription
        {
            get { return mDescription; }
            set { UpdateProperty(ref mDescription, value, "SegmentDescription"); }
        }
        
        /// <NewDocPath>\Members\CL_Seg_Segment_SegmentPrivateNote</NewDocPath>
        public string SegmentPrivateNote
        {
            get { return mPrivateNote; }
            set { UpdateProperty(ref mPrivateNote, value, "SegmentPrivateNote"); }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_SegmentSource</NewDocPath>
        public string SegmentSource
        {
            get { return mSource; }
            set { UpdateProperty(ref mSource, value, "SegmentSource"); }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_SegmentRecommendedAction</NewDocPath>
        public string SegmentRecommendedAction
        {
            get { return mAction; }
            set { UpdateProperty(ref mAction, value, "SegmentRecommendedAction"); }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_SegmentSummary</NewDocPath>
        public string SegmentSummary
        {
            get { return mSummary; }
            set { UpdateProperty(ref mSummary, value, "SegmentSummary"); }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_StartTime</NewDocPath>
        public DateTime StartTime
        {
            get { return mStartTime; }
            set
            {
                // UpdateProperty reports whether the value changed; the marker is refreshed only
                // then and only under time sorting, since under distance sorting the marker shows
                // a count.
                bool updated = UpdateProperty(ref mStartTime, value, "StartTime");
                if ((updated) && (mSortType == BookmarkSortType.Time))
                {
                    mStartMarker = mStartTime.ToShortTimeString();
                    OnPropertyChanged("StartMarker");
                }
            }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_EndTime</NewDocPath>
        public DateTime EndTime
        {
            get { return mEndTime; }
            set
            {
                // Mirrors StartTime: the end marker follows EndTime only while bookmarks are
                // sorted by time.
                bool updated = UpdateProperty(ref mEndTime, value, "EndTime");
                if ((updated) && (mSortType == BookmarkSortType.Time))
                {
                    mEndMarker = mEndTime.ToShortTimeString();
                    OnPropertyChanged("EndMarker");
                }
            }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_LastModifiedTime</NewDocPath>
        public DateTime LastModifiedTime
        {
            get { return mLastModifiedTime; }
            set
            {
                UpdateProperty(ref mLastModifiedTime, value, "LastModifiedTime");
            }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_Customer</NewDocPath>
        public Contact Customer
        {
            get { return mCustomer; }
            // Copies into the existing contact instead of replacing it, which keeps the
            // PropertyChanged subscription made in the constructor working.
            set { mCustomer.CopyValuesFrom(value); }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_Inspector</NewDocPath>
        public Contact Inspector
        {
            get { return mInspector; }
            set { mInspector.CopyValuesFrom(value); }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_Location</NewDocPath>
        public Address Location
        {
            get { return mLocation; }
            set { mLocation.CopyValuesFrom(value); }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_IsSelected</NewDocPath>
        public bool IsSelected
        {
            // Kept in the metadata rather than in a field, so it is saved and restored together
            // with the metadata string.
            get { return GetValue<bool>(mMetaData, Keys.IsSelected, true); }
            set { UpdateDataItemValue(mMetaData, Keys.IsSelected, value); }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_MetaData</NewDocPath>
        public MetaData MetaData
        {
            get { return mMetaData; }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_Job</NewDocPath>
        public Job Job
        {
            get
            {
                // Returns null when no job was set, or when the job has been collected; in the
                // latter case the dead reference is also dropped.
                if (mJob == null)
                    return null;
                var tempJob = mJob.Target as Job;
                if (tempJob == null)
                    mJob = null;
                return tempJob;
            }
            set
            {
                // A null job clears the reference, and Job is raised in both cases.
                mJob = value != null ? new WeakReference(value) : null;
                OnPropertyChanged("Job");
            }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_JobId</NewDocPath>
        public long JobId
        {
            get { return mJobId; }
            set { mJobId = value; }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_Bookmarks</NewDocPath>
        public ObservableCollection<Bookmark> Bookmarks
        {
            get { return mBookmarks; }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_SelectedBookmarks</NewDocPath>
        public ObservableCollection<Bookmark> SelectedBookmarks
        {
            get { return m_selectedBookmarks; }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_ImageBookmarks</NewDocPath>
        public ObservableCollection<Bookmark> ImageBookmarks
        {
            get { return m_imageBookmarks; }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_VideoBookmarks</NewDocPath>
        public ObservableCollection<Bookmark> VideoBookmarks
        {
            get { return m_videoBookmarks; }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_AutologBookmarks</NewDocPath>
        public ObservableCollection<Bookmark> AutologBookmarks
        {
            get { return m_autologBookmarks; }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_SortType</NewDocPath>
        public BookmarkSortType SortType
        {
            get { return mSortType; }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_IsSorting</NewDocPath>
        public bool IsSorting
        {
            get { return mIsSorting; }
            set { UpdateProperty(ref mIsSorting, value, "IsSorting"); }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_EndMarker</NewDocPath>
        public string EndMarker
        {
            get { return mEndMarker; }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_MaximumCount</NewDocPath>
        public float MaximumCount
        {
            get { return mMaxCount; }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_MinimumCount</NewDocPath>
        public float MinimumCount
        {
            get { return mMinCount; }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_StartMarker</NewDocPath>
        public string StartMarker
        {
            get { return mStartMarker; }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_DistanceDisplayUnits</NewDocPath>
        public DistanceDisplayUnits DistanceDisplayUnits
        {
            get { return mDistanceDisplayUnits; }
            set
            {
                // Nothing happens when the units are unchanged. Otherwise the new units go to
                // every bookmark in the main list.
                if (mDistanceDisplayUnits == value)
                    return;
                mDistanceDisplayUnits = value;
                OnPropertyChanged("DistanceDisplayUnits");

                foreach (Bookmark bookmark in mBookmarks)
                {
                    bookmark.DistanceDisplayUnits = mDistanceDisplayUnits;
                }
                // Mixed precision is kept only for centimeters. Any other unit switches precision
                // to Two through the property, which also pushes it to every bookmark. For
                // example, going from Centimeters to another unit while precision is Mixed ends
                // with both units and precision updated on each bookmark.
                if (mDistanceDisplayPrecision == DecimalPointPrecision.Mixed && mDistanceDisplayUnits != DistanceDisplayUnits.Centimeters)
                    this.DistanceDisplayPrecision = DecimalPointPrecision.Two;
            }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_DistanceDisplayPrecision</NewDocPath>
        public DecimalPointPrecision DistanceDisplayPrecision
        {
            get { return mDistanceDisplayPrecision; }
            set
            {
                // Changes are pushed to the bookmarks in the main list only; the filtered lists
                // hold the same instances.
                if (mDistanceDisplayPrecision != value)
                {
                    mDistanceDisplayPrecision = value;
                    OnPropertyChanged("DistanceDisplayPrecision");
                    foreach (var bmk in mBookmarks)
                    {
                        bmk.DistanceDisplayPrecision = mDistanceDisplayPrecision;
                    }
                }
            }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_UseCustomerAddress</NewDocPath>
        public bool UseCustomerAddress
        {
            get { return mUseCustomerAddress; }
            set
            {
                if (mUseCustomerAddress == value)
                    return;
                mUseCustomerAddress = value;
                // The customer's DefaultAddress picks which of its addresses the location syncs
                // to. Business, Billing and Other map to their own addresses, and any other value
                // uses the customer's main Address.
                if (value)
                {
                    switch (mCustomer.DefaultAddress)
                    {
                        case AddressType.Business:
                            mLocation.SyncAddress = mCustomer.BusinessAddress;
                            break;

                        case AddressType.Billing:
                            mLocation.SyncAddress = mCustomer.BillingAddress;
                            break;

                        case AddressType.Other:
                            mLocation.SyncAddress = mCustomer.OtherAddress;
                            break;

                        default:
                            mLocation.SyncAddress = mCustomer.Address;
                            break;
                    }
                }
                else
                    mLocation.SyncAddress = null;
                // Raised only after SyncAddress has been set, so listeners see the location
                // already switched.
                OnPropertyChanged("UseCustomerAddress");
            }
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_IsActiveSession</NewDocPath>
        public bool IsActiveSession
        {
            get
            {
                return mIsActiveSession;
            }
            set
            {
                mIsActiveSession = value;
                OnPropertyChanged("IsActiveSession");
            }
        }

        public bool NeedsMerge { get; set; }
        public string MergeDestination { get; set; }
        #endregion
        #region Event Handlers
        /// <summary>
        /// Any inner change of the customer is reported as a change of the segment's Customer
        /// property; the inspector and location handlers below work the same way.
        /// </summary>
        private void customer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged("Customer");
        }

        private void inspector_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged("Inspector");
        }

        private void location_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged("Location");
        }

        /// <summary>
        /// Keeps SelectedBookmarks matching each bookmark's IsSelected flag, and skips the add or
        /// remove when the list already agrees. Any property change of any bookmark also raises
        /// Bookmarks.
        /// </summary>
        private void bookmark_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                var bmk = (Bookmark)sender;
                if (bmk != null)
                {
                    if (bmk.IsSelected && !m_selectedBookmarks.Contains(bmk))
                    {
                        m_selectedBookmarks.Add(bmk);
                        OnPropertyChanged("SelectedBookmarks");
                    }
                    else if (!bmk.IsSelected && m_selectedBookmarks.Contains(bmk))
                    {
                        m_selectedBookmarks.Remove(bmk);
                        OnPropertyChanged("SelectedBookmarks");
                    }
                }
            }
            OnPropertyChanged("Bookmarks");
        }
        #endregion
        #region Public Methods
        /// <NewDocPath>\Members\CL_Seg_Segment_AddNewImageBookmark(string,string,int,float,CL_Bkm_BookmarkSource,DateTime)</NewDocPath>
        public Bookmark AddNewImageBookmark(string imagePath, string videoPath, int videoFrameNumber, float count, BookmarkSource source, DateTime imageTime)
        {
            // Units and precision come from the job, not from the segment. SetDistances receives
            // the segment's current start and end times with zero counts.
            var bookmark = new Bookmark(InvalidId, Guid.NewGuid(), "Image", true, "", "", videoPath, imagePath, "", "", "", imageTime, count, this) { DistanceDisplayUnits = this.Job.DistanceDisplayUnits, DistanceDisplayPrecision = this.Job.DistanceDisplayPrecision, VideoFrameNumber = videoFrameNumber, Source = source };
            bookmark.SetDistances(StartTime, EndTime, 0, 0);
            // Media info is filled in before AddBookmark, which then widens the ranges, sorts the
            // bookmark in and marks it unsaved.
            processImageBookmark(bookmark);
            AddBookmark(bookmark, true, true);
            return bookmark;
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_AddNewVideoClip(CL_Bkm_Bookmark,MediaFileInfo,string,DateTime,float)</NewDocPath>
        public Bookmark AddNewVideoClip(Bookmark videoClipBookmark, MediaFileInfo parentVideoFileInfo, string type, DateTime startTime, float count)
        {
            // The new clip takes its video and data paths, source, parent video path, image path
            // and media info from the given clip bookmark, and is flagged as a video clip.
            var bookmark = new Bookmark(InvalidId, Guid.NewGuid(), type, true, "", "", videoClipBookmark.RelativeVideoFilePath, "", "", videoClipBookmark.RelativeDataFilePath, "", startTime, count, this) { DistanceDisplayUnits = this.Job.DistanceDisplayUnits, DistanceDisplayPrecision = this.Job.DistanceDisplayPrecision, Source = videoClipBookmark.Source, IsVideoClip = true, RelativeParentVideoFilePath = videoClipBookmark.RelativeParentVideoFilePath, RelativeImageFilePath = videoClipBookmark.RelativeImageFilePath, MediaFileInfo = videoClipBookmark.MediaFileInfo };
            bookmark.SetDistances(StartTime, EndTime, 0, 0);
            // Metadata values are copied from the source clip, so the new bookmark starts with the
            // same keyed settings.
            bookmark.MetaData.CopyValuesFrom(videoClipBookmark.MetaData);
            // Motion optimization settings come from the parent video's file info, cast to
            // VideoFileInfo.
            Utilities.TransferMotionOptimizationSettings(parentVideoFileInfo as VideoFileInfo, bookmark);
            AddBookmark(bookmark, true, true);
            return bookmark;
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_AddNewMapBookmark(string,CL_Bkm_BookmarkSource,DateTime)</NewDocPath>
        public Bookmark AddNewMapBookmark(string dataLogPath, BookmarkSource source, DateTime time)
        {
            // A map bookmark has count 0 and keeps the data log path in RelativeMapFilePath. Its
            // type "MAP" matches none of the filtered lists in AddBookmark, so it appears only in
            // the main list.
            var bookmark = new Bookmark(InvalidId, Guid.NewGuid(), "MAP", true, "", "", "", "", "", "", "", time, 0, this) { DistanceDisplayUnits = this.Job.DistanceDisplayUnits, DistanceDisplayPrecision = this.Job.DistanceDisplayPrecision, RelativeMapFilePath = dataLogPath, Source = source };
            bookmark.SetDistances(StartTime, EndTime, 0, 0);
            processImageBookmark(bookmark);
            AddBookmark(bookmark, true, true);
            return bookmark;
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_DeleteBookmark(CL_Bkm_Bookmark)</NewDocPath>
        public void DeleteBookmark(Bookmark bmk)
        {
            // Null bookmarks and bookmarks owned by another segment are ignored and are not
            // recorded as deleted.
            if ((bmk == null) || (bmk.Segment != this))
                return;

            // Each filtered list is checked on its own and raises its own notification only if it
            // held the bookmark. AutoLogVideoPaths is raised together with AutologBookmarks.
            if (m_autologBookmarks.Contains(bmk))
            {
                m_autologBookmarks.Remove(bmk);
                OnPropertyChanged("AutologBookmarks");
                OnPropertyChanged("AutoLogVideoPaths");
            }
            if (m_imageBookmarks.Contains(bmk))
            {
                m_imageBookmarks.Remove(bmk);
                OnPropertyChanged("ImageBookmarks");
            }
            if (m_videoBookmarks.Contains(bmk))
            {
                m_videoBookmarks.Remove(bmk);
                OnPropertyChanged("VideoBookmarks");
            }
            if (m_selectedBookmarks.Contains(bmk))
            {
                m_selectedBookmarks.Remove(bmk);
                OnPropertyChanged("SelectedBookmarks");
            }

            if (mBookmarks.Contains(bmk))
            {
                // The handler is detached before removal so later changes on the removed bookmark
                // no longer affect this segment's lists.
                bmk.PropertyChanged -= bookmark_PropertyChanged;
                mBookmarks.Remove(bmk);
                OnPropertyChanged("Bookmarks");
            }

            // Recorded even when the bookmark was not in the main list, as long as it belongs to
            // this segment.
            mDeletedBookmarks.Add(bmk);
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_AddBookmark(CL_Bkm_Bookmark,bool,bool)</NewDocPath>
        public void AddBookmark(Bookmark bookmark, bool updateDistanceRanges, bool isUnsavedData)
        {
            // The type is compared in upper case, so "Image" from AddNewImageBookmark matches
            // "IMAGE".
            var uType = bookmark.Type.ToUpperInvariant();
            // The ranges are widened before the bookmark joins the list; this can change
            // StartTime, EndTime and the markers.
            if (updateDistanceRanges)
                updateRanges(bookmark);

            mBookmarks.Add(bookmark);
            // The list is sorted right after each add, so Bookmarks stays in order by the current
            // sort type and preferred indexes.
            sortBookmarks();

            if (uType == "AUTOLOG")
            {
                m_autologBookmarks.Add(bookmark);
                OnPropertyChanged("AutologBookmarks");
                OnPropertyChanged("AutoLogVideoPaths");
            }
            else if (((uType == "IMAGE") || (uType == "TEXT")) && (System.IO.File.Exists(bookmark.ImageFilePath)))
            {
                m_imageBookmarks.Add(bookmark);
                OnPropertyChanged("ImageBookmarks");
            }
            else if ((uType == "VIDEO") && (System.IO.File.Exists(bookmark.VideoFilePath)))
            {
                m_videoBookmarks.Add(bookmark);
                OnPropertyChanged("VideoBookmarks");
            }

            // A bookmark that arrives already selected goes straight into SelectedBookmarks; later
            // changes are tracked by bookmark_PropertyChanged through the subscription made below.
            if (bookmark.IsSelected)
            {
                m_selectedBookmarks.Add(bookmark);
                OnPropertyChanged("SelectedBookmarks");
            }

            bookmark.PropertyChanged += bookmark_PropertyChanged;
            OnPropertyChanged("Bookmarks");
            OnPropertyChanged("SortedBookmarks");

            if (isUnsavedData)
                mUnsavedBookmarks.Add(bookmark);

            // BookmarkAdded is raised as a property name so listeners can react to each addition.
            OnPropertyChanged("BookmarkAdded");
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_SetSortType(CL_Seg_BookmarkSortType)</NewDocPath>
        public void SetSortType(BookmarkSortType sortType)
        {
            // Setting the same sort type again does nothing, which avoids a needless re-sort.
            if (mSortType == sortType)
                return;

            // IsSorting stays true while the list is re-sorted and the markers are rebuilt, and is
            // cleared before the final notifications.
            IsSorting = true;
            mSortType = sortType;
            sortBookmarks();
            OnPropertyChanged("Bookmarks");

            foreach (Bookmark bookmark in mBookmarks)
            {
                bookmark.SetSortType(mSortType);
            }

            if (mSortType == BookmarkSortType.Time)
            {
                mEndMarker = mEndTime.ToShortTimeString();
                mStartMarker = mStartTime.ToShortTimeString();
            }
            else
            {
                // Under distance sorting the markers show the count range with three decimals, for
                // example 12.5 becomes "12.500".
                mEndMarker = mMaxCount.ToString("0.000");
                mStartMarker = mMinCount.ToString("0.000");
            }
            IsSorting = false;
            OnPropertyChanged("EndMarker");
            OnPropertyChanged("SortedBookmarks");
            OnPropertyChanged("StartMarker");
            OnPropertyChanged("SortType");
        }

        /// <NewDocPath>\Members\CL_Seg_Segment_MoveBookmarkPosition(int,int)</NewDocPath>
        public void MoveBookmarkPosition(int index, int targetIndex)
        {
            // An empty list is left alone.
            if (mBookmarks == null || mBookmarks.Count <= 0)
                return;

            // The moved bookmark keeps targetIndex as its preferred position, so later sorts place
            // it there again.
            mBookmarks[index].PreferredIndex = targetIndex;

            // The move happens only when both indexes lie within the list.
            if (index > -1 && index <= mBookmarks.Count - 1 && targetIndex > -1 && targetIndex <= mBookmarks.Count - 1)
                mBookmarks.Move(index, targetIndex);
            
            int i = 0;
            // Every container index is renumbered from 0. User-added bookmarks also take their new
            // position as their preferred index, so they stay where they now are. Other bookmarks
            // keep their earlier preferred index.
            foreach (Bookmark bookmark in mBookmarks)
            {
                bookmark.BookmarkContainerIndex = i;
                if (bookmark.Source == BookmarkSource.UserAdded)
                    bookmark.PreferredIndex = i;
                i++;
            }
        }
        #endregion
        #region Protected and Private Methods
        /// <summary>
        /// Sorts the main list in place with Move, so bound views receive moves instead of a reset.
        /// Pass one orders by the sort key, pass two places bookmarks that have a preferred index,
        /// and a final loop renumbers container indexes.
        /// </summary>
        private void sortBookmarks()
        {
            if (mBookmarks == null || mBookmarks.Count == 0)
                return;

            bool sorted = false;

            // Each pass stops at the first bookmark that is smaller than the one before it, moves
            // it one step left, and starts again from the front, until a pass makes no move. For
            // example, times 10,5,7 become 5,10,7 and then 5,7,10. Ties use strict less-than, so
            // equal keys keep their order. A sort type other than Distance or Time never moves
            // anything.
            while (!sorted)
            {
                sorted = true;
                for (int i = 1; i < mBookmarks.Count; i++)
                {
                    Bookmark x = mBookmarks[i];
                    bool go = true;
                    for (int j = i - 1; j >= 0; j--)
                    {
                        switch (mSortType)
                        {
                            case BookmarkSortType.Distance:
                                if (x.CountInCentimeters < mBookmarks[j].CountInCentimeters)
                                {
                                    mBookmarks.Move(i, j);
                                    sorted = false;
                                    go = false;
                                }
                                break;
                            case BookmarkSortType.Time:
                                if (x.TimeStamp < mBookmarks[j].TimeStamp)
                                {
                                    mBookmarks.Move(i, j);
                                    sorted = false;
                                    go = false;
                                }
                                break;
                        }
                        if (!go)
                            break;
                    }
                    if (!sorted)
                        break;
                }
            }

            //re order the ones that have custom index numbers
            bool retry = true;
            int atry = 0;
            // Attempts are capped at 200, so conflicting preferred indexes cannot loop forever.
            while (retry)
            {
                atry++;
                if (atry > 200)
                    break;

                // Moves the first bookmark that has a preferred index (not -1) and is away from
                // it, then starts over. Preferred indexes beyond the end of the list are ignored.
                for (int i = 0; i < mBookmarks.Count; i++)
                {
                    retry = false;
                    if (mBookmarks[i].PreferredIndex != -1 && mBookmarks.IndexOf(mBookmarks[i]) != mBookmarks[i].PreferredIndex)
                    {
                        int newIdx = mBookmarks[i].PreferredIndex;
                        if (newIdx <= mBookmarks.Count - 1)
                        {
                            //possibly change the index of the one we are moving to, if it was in the place just moved
                            if (mBookmarks[newIdx].PreferredIndex == mBookmarks.IndexOf(mBookmarks[newIdx]))
                                mBookmarks[newIdx].PreferredIndex += 1;
                            if (mBookmarks[newIdx].PreferredIndex > mBookmarks.Count - 1)
                                mBookmarks[newIdx].PreferredIndex = mBookmarks.Count - 1;
                            mBookmarks.Move(i, newIdx);
                            retry = true;                       
                            break;
                        }
                    }
                }
            }

            //update the index of the right margin labels
            int m = 0;
            // Container indexes are renumbered 0 to n-1 to match the final order.
            foreach (var bmk in mBookmarks)
            {
                bmk.BookmarkContainerIndex = m;
                m++;
            }
        }

        /// <summary>
        /// Widens the segment's count and time ranges to include one bookmark. Video and autolog
        /// bookmarks cover a span read from their data file and media duration; every other type is
        /// a single point at its count and timestamp.
        /// </summary>
        private void updateRanges(Bookmark bookmark)
        {
            var uType = bookmark.Type.ToUpperInvariant();
            double minCount;
            double maxCount;

            var time = bookmark.TimeStamp;
            DateTime endTime;
            switch (uType)
            {
                case "VIDEO":
                    getVideoRanges(bookmark, time, out minCount, out maxCount, out endTime);
                    break;
                case "AUTOLOG":
                    getVideoRanges(bookmark, time, out minCount, out maxCount, out endTime);
                    break;
                default:
                    maxCount = bookmark.CountInCentimeters;
                    minCount = bookmark.CountInCentimeters;
                    endTime = bookmark.TimeStamp;
                    break;
            }

            // The markers change here only under distance sorting; under time sorting the
            // StartTime and EndTime setters below refresh them.
            if (maxCount > mMaxCount)
            {
                mMaxCount = (float)maxCount;
                OnPropertyChanged("MaximumCount");
                if (mSortType == BookmarkSortType.Distance)
                {
                    mEndMarker = mMaxCount.ToString("0.000");
                    OnPropertyChanged("EndMarker");
                }
            }
            if (minCount < mMinCount)
            {
                mMinCount = (float)minCount;
                OnPropertyChanged("MinimumCount");
                if (mSortType == BookmarkSortType.Distance)
                {
                    mStartMarker = mMinCount.ToString("0.000");
                    OnPropertyChanged("StartMarker");
                }
            }

            // An invalid start date is replaced by the first bookmark's time. After that, start
            // only moves earlier and end only moves later, through the setters so that their
            // notifications fire.
            if (mStartTime == GeneralUtilities.InvalidDate)
                StartTime = time;
            else if (time < mStartTime)
                StartTime = time;

            if (endTime > mEndTime)
                EndTime = endTime;
        }

        /// <summary>
        /// Every path, including the catch, assigns all three out values, so callers always get a
        /// range. A missing data file gives counts of 0, and missing media info gives an end equal
        /// to the start.
        /// </summary>
        private void getVideoRanges(Bookmark videoBookmark, DateTime startTime, out double minCount, out double maxCount, out DateTime endTime)
        {
            try
            {
                var path = videoBookmark.DataFilePath;
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    var dataFile = new VideoDataFile(path);
                    dataFile.Load();
                    dataFile.GetCountRange(out minCount, out maxCount);
                }
                else
                {
                    maxCount = 0;
                    minCount = 0;
                }
                var mediaFileInfo = (VideoFileInfo)videoBookmark.MediaFileInfo;
                // Media info read from the video file is stored back on the bookmark, so it is
                // read only once.
                if (mediaFileInfo == null)
                {
                    Utilities.GetVideoMediaInfo(videoBookmark.VideoFilePath, ref mediaFileInfo, videoBookmark.MetaData);
                    videoBookmark.MediaFileInfo = mediaFileInfo;
                }

                // The end time is the start plus the video's duration; for example, a start of
                // 10:00:00 and a duration of 90 seconds give 10:01:30.
                if (videoBookmark.MediaFileInfo != null)
                    endTime = startTime + ((VideoFileInfo)videoBookmark.MediaFileInfo).Duration;
                else
                    endTime = startTime;
            }
            catch (Exception e)
            {
                // Any failure is logged with the data file path and the message, and the bookmark
                // then counts as a zero-length point.
                var logger = new ClassLogger(LoggingLibrary.ConnectLink, "JobSegmentData");
                logger.CreateLogEntry(TaldaVo.Common.ErrorSeverity.Error,
                "getVideoRanges", string.Format("Unable to load video data file {0}.  Message = {1}.", videoBookmark.DataFilePath, e.Message), "");
                minCount = 0;
                maxCount = 0;
                endTime = startTime;
            }
        }

        /// <summary>
        /// Reads media info from the image file only when the bookmark has none yet, and stores the
        /// result on the bookmark.
        /// </summary>
        private void processImageBookmark(Bookmark imageBookmark)
        {
           MediaFileInfo fileInfo = imageBookmark.MediaFileInfo;
            if (fileInfo != null)
                return;
            Utilities.GetImageMediaInfo(imageBookmark.ImageFilePath, ref fileInfo);
            imageBookmark.MediaFileInfo = fileInfo;
        }
        #endregion

    }
}

using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Media.Imaging;
using TaldaVo.ConnectLink.Common.Data;
using TaldaVo.ConnectLink.Common.FaultCodes;

namespace TaldaVo.ConnectLink.Common.Jobs
{
    /// <summary>
    /// One marked point of a session: an image, a video or auto-log clip, a text note or a map
    /// (data log). Media paths are kept relative to the session folder; the columns of the
    /// Bookmarks table hold the main fields and the metadata holds the rest.
    /// </summary>
    public class Bookmark : DatabaseItem
    {
        public static class Keys
        {
            public const string ThumbImagePath = "ThumbImagePath";
            public const string AutoLogFilePath = "AutoLogFilePath";
            public const string ParentVideoFilePath = "ParentVideoFilePath";
            public const string ParentImageFilePath = "ParentImageFilePath";
            public const string StaticReportImagePath = "StaticReportImagePath";
            public const string MapFilePath = "MapFilePath";
            public const string UploadPath = "UploadPath";
            public const string AutoLogFrameNumber = "AutoLogFrameNumber";
            public const string VideoFrameNumber = "VideoFrameNumber";
            public const string IsVideoClip = "IsVideoClip";
            public const string Priority = "Priority";
            public const string Source = "Source";
            public const string PreferredIndex = "PreferredIndex";
            public const string FaultCodes = "FaultCodes";
        }

        private string mType;
        private bool mIsSelected;
        private string mNote;
        private string mPrivateNote;
        private string mVideoPath;
        private string mImagePath;
        private string mAudioPath;
        private string mDataPath;
        private DateTime mTimeStamp;
        private float mCount;
        private Segment mSegment;
        private MetaData mMetaData;
        private MediaFileInfo mMediaFileInfo;
        private object mThumbImageFileSource;
        private DistanceDisplayUnits mDistanceDisplayUnits = DistanceDisplayUnits.Feet;
        private DecimalPointPrecision mDistanceDisplayPrecision = DecimalPointPrecision.Mixed;
        private BookmarkSortType mSortType = BookmarkSortType.Time;
        private int mBookmarkContainerIndex;
        private double mTimePosition;
        private double mDistancePosition;
        private readonly ObservableCollection<FaultSubCode> mFaultCodes = new ObservableCollection<FaultSubCode>();

        public Bookmark()
            : this(InvalidId, Guid.NewGuid(), "Image", true, "", "", "", "", "", "", "", DateTime.Now, 0, null)
        {
        }

        public Bookmark(long itemId, Guid uniqueId, string type, bool isSelected, string note, string privateNote,
            string videoPath, string imagePath, string audioPath, string dataPath, string metaData, DateTime timeStamp,
            float count, Segment segment)
            : base(itemId, uniqueId)
        {
            mType = type ?? "";
            mIsSelected = isSelected;
            mNote = note ?? "";
            mPrivateNote = privateNote ?? "";
            mVideoPath = videoPath ?? "";
            mImagePath = imagePath ?? "";
            mAudioPath = audioPath ?? "";
            mDataPath = dataPath ?? "";
            mTimeStamp = timeStamp;
            mCount = count;
            mSegment = segment;
            mMetaData = new MetaData(metaData);
            // Fault codes travel in the metadata in the fault-code manager's XML form; they are
            // matched against the loaded definitions, which exist once the image path is set.
            var faults = mMetaData[Keys.FaultCodes] as System.Xml.XmlDocument;
            if (faults != null && FaultCodeManager.ImagePath != null)
            {
                foreach (FaultSubCode code in FaultCodeManager.ParseFaultCodes(faults))
                    mFaultCodes.Add(code);
            }
            mFaultCodes.CollectionChanged += (s, e) => StoreFaultCodes();
        }

        #region Stored fields
        public string Type { get { return mType; } set { if (UpdateProperty(ref mType, value ?? "", "Type")) OnPropertyChanged("IsVideoBookmark"); } }
        public bool IsSelected { get { return mIsSelected; } set { UpdateProperty(ref mIsSelected, value, "IsSelected"); } }
        public string Note { get { return mNote; } set { UpdateProperty(ref mNote, value ?? "", "Note"); } }
        public string PrivateNote { get { return mPrivateNote; } set { UpdateProperty(ref mPrivateNote, value ?? "", "PrivateNote"); } }
        public DateTime TimeStamp { get { return mTimeStamp; } set { UpdateProperty(ref mTimeStamp, value, "TimeStamp"); } }

        public string RelativeVideoFilePath { get { return mVideoPath; } set { UpdateProperty(ref mVideoPath, value ?? "", "RelativeVideoFilePath", "VideoFilePath"); } }
        public string RelativeImageFilePath { get { return mImagePath; } set { UpdateProperty(ref mImagePath, value ?? "", "RelativeImageFilePath", "ImageFilePath"); } }
        public string RelativeAudioFilePath { get { return mAudioPath; } set { UpdateProperty(ref mAudioPath, value ?? "", "RelativeAudioFilePath", "AudioFilePath"); } }
        public string RelativeDataFilePath { get { return mDataPath; } set { UpdateProperty(ref mDataPath, value ?? "", "RelativeDataFilePath", "DataFilePath"); } }

        public float CountInCentimeters
        {
            get { return mCount; }
            set
            {
                if (mCount == value)
                    return;
                mCount = value;
                OnPropertyChanged("CountInCentimeters");
            }
        }

        public double CountAsDouble
        {
            get { return mCount; }
        }

        /// <summary>
        /// False when no distance was read: the count is unset (Int32.MaxValue), infinite or NaN.
        /// </summary>
        public bool IsCountValid()
        {
            return !float.IsNaN(mCount) && !float.IsInfinity(mCount) && mCount != Int32.MaxValue;
        }

        public MetaData MetaData
        {
            get { return mMetaData; }
        }

        public Segment Segment
        {
            get { return mSegment; }
            set { mSegment = value; OnPropertyChanged("Segment"); }
        }
        #endregion

        #region Metadata fields
        public string RelativeThumbImageFilePath { get { return GetValue(mMetaData, Keys.ThumbImagePath, ""); } set { UpdateDataItemValue(mMetaData, Keys.ThumbImagePath, value ?? ""); } }
        public string RelativeAutoLogFilePath { get { return GetValue(mMetaData, Keys.AutoLogFilePath, ""); } set { UpdateDataItemValue(mMetaData, Keys.AutoLogFilePath, value ?? ""); } }
        public string RelativeParentVideoFilePath { get { return GetValue(mMetaData, Keys.ParentVideoFilePath, ""); } set { UpdateDataItemValue(mMetaData, Keys.ParentVideoFilePath, value ?? ""); } }
        public string RelativeParentImageFilePath { get { return GetValue(mMetaData, Keys.ParentImageFilePath, ""); } set { UpdateDataItemValue(mMetaData, Keys.ParentImageFilePath, value ?? ""); } }
        public string RelativeStaticReportImagePath { get { return GetValue(mMetaData, Keys.StaticReportImagePath, ""); } set { UpdateDataItemValue(mMetaData, Keys.StaticReportImagePath, value ?? ""); } }
        public string RelativeMapFilePath { get { return GetValue(mMetaData, Keys.MapFilePath, ""); } set { UpdateDataItemValue(mMetaData, Keys.MapFilePath, value ?? ""); } }
        public string UploadPath { get { return GetValue(mMetaData, Keys.UploadPath, ""); } set { UpdateDataItemValue(mMetaData, Keys.UploadPath, value ?? ""); } }
        public int AutoLogFrameNumber { get { return GetValue(mMetaData, Keys.AutoLogFrameNumber, 0); } set { UpdateDataItemValue(mMetaData, Keys.AutoLogFrameNumber, value); } }
        public int VideoFrameNumber { get { return GetValue(mMetaData, Keys.VideoFrameNumber, 0); } set { UpdateDataItemValue(mMetaData, Keys.VideoFrameNumber, value); } }
        public bool IsVideoClip { get { return GetValue(mMetaData, Keys.IsVideoClip, false); } set { UpdateDataItemValue(mMetaData, Keys.IsVideoClip, value); } }
        public string Priority { get { return GetValue(mMetaData, Keys.Priority, "Normal"); } set { UpdateDataItemValue(mMetaData, Keys.Priority, value ?? "Normal"); } }
        public BookmarkSource Source { get { return GetValue(mMetaData, Keys.Source, BookmarkSource.Unknown); } set { UpdateDataItemValue(mMetaData, Keys.Source, value); } }

        /// <summary>
        /// A position the user pinned the bookmark to in its session, or -1.
        /// </summary>
        public int PreferredIndex { get { return GetValue(mMetaData, Keys.PreferredIndex, -1); } set { UpdateDataItemValue(mMetaData, Keys.PreferredIndex, value); } }

        public ObservableCollection<FaultSubCode> FaultCodes
        {
            get { return mFaultCodes; }
        }
        #endregion

        #region Absolute paths
        public string VideoFilePath { get { return ToAbsolute(mVideoPath); } }
        public string ImageFilePath { get { return ToAbsolute(mImagePath); } }
        public string AudioFilePath { get { return ToAbsolute(mAudioPath); } }
        public string DataFilePath { get { return ToAbsolute(mDataPath); } }
        public string ThumbImageFilePath { get { return ToAbsolute(RelativeThumbImageFilePath); } }
        public string AutoLogFilePath { get { return ToAbsolute(RelativeAutoLogFilePath); } }
        public string ParentVideoFilePath { get { return ToAbsolute(RelativeParentVideoFilePath); } }
        public string StaticReportImagePath { get { return ToAbsolute(RelativeStaticReportImagePath); } }
        public string MapFilePath { get { return ToAbsolute(RelativeMapFilePath); } }
        #endregion

        #region State
        public bool IsVideoBookmark
        {
            get
            {
                string type = mType.ToUpperInvariant();
                return type == "VIDEO" || type == "AUTOLOG";
            }
        }

        public bool IsMapBookmark
        {
            get { return mType.ToUpperInvariant() == "MAP"; }
        }

        /// <summary>
        /// An image bookmark with a recorded sound (shown as a picture with audio).
        /// </summary>
        public bool IsAudioImage
        {
            get { return !IsVideoBookmark && !IsMapBookmark && !string.IsNullOrEmpty(mAudioPath); }
        }

        /// <summary>
        /// True when the bookmark's main media file (video, map data or image) is on disk.
        /// </summary>
        public bool FileExists
        {
            get { return File.Exists(IsVideoBookmark ? VideoFilePath : IsMapBookmark ? MapFilePath : ImageFilePath); }
        }

        /// <summary>
        /// Reads the media information of the bookmark's video or image file.
        /// </summary>
        public void SetMediaInfo()
        {
            if (IsVideoBookmark)
            {
                Video.VideoFileInfo info = null;
                Utilities.GetVideoMediaInfo(VideoFilePath, ref info, mMetaData);
                MediaFileInfo = info;
            }
            else
            {
                MediaFileInfo info = null;
                Utilities.GetImageMediaInfo(ImageFilePath, ref info);
                MediaFileInfo = info;
            }
        }

        public MediaFileInfo MediaFileInfo
        {
            get { return mMediaFileInfo; }
            set { mMediaFileInfo = value; OnPropertyChanged("MediaFileInfo"); }
        }

        public BitmapSource ThumbImageFileSource
        {
            get { return (BitmapSource)mThumbImageFileSource; }
            set { mThumbImageFileSource = value; OnPropertyChanged("ThumbImageFileSource"); }
        }

        /// <summary>
        /// Drops the cached thumbnail so it is loaded again; usable where WPF imaging is absent.
        /// </summary>
        public void ClearThumbImageFileSource()
        {
            mThumbImageFileSource = null;
            OnPropertyChanged("ThumbImageFileSource");
        }

        public DistanceDisplayUnits DistanceDisplayUnits
        {
            get { return mDistanceDisplayUnits; }
            set { mDistanceDisplayUnits = value; OnPropertyChanged("DistanceDisplayUnits"); }
        }

        public DecimalPointPrecision DistanceDisplayPrecision
        {
            get { return mDistanceDisplayPrecision; }
            set { mDistanceDisplayPrecision = value; OnPropertyChanged("DistanceDisplayPrecision"); }
        }

        public int BookmarkContainerIndex
        {
            get { return mBookmarkContainerIndex; }
            set { mBookmarkContainerIndex = value; OnPropertyChanged("BookmarkContainerIndex"); }
        }

        /// <summary>
        /// Where the bookmark sits between the session's start and end (0..1), by time or by
        /// distance depending on the sort type.
        /// </summary>
        public double Position
        {
            get { return mSortType == BookmarkSortType.Distance ? mDistancePosition : mTimePosition; }
        }
        #endregion

        /// <summary>
        /// Works out the bookmark's place within the session range (0..1) by time and by count.
        /// </summary>
        public void SetDistances(DateTime startTime, DateTime endTime, float minCount, float maxCount)
        {
            double span = (endTime - startTime).TotalMilliseconds;
            mTimePosition = span > 0 ? Clamp((mTimeStamp - startTime).TotalMilliseconds / span) : 0;
            double countSpan = maxCount - minCount;
            mDistancePosition = countSpan > 0 ? Clamp((mCount - minCount) / countSpan) : 0;
            OnPropertyChanged("Position");
        }

        public void SetSortType(BookmarkSortType sortType)
        {
            mSortType = sortType;
            OnPropertyChanged("Position");
        }

        private static double Clamp(double value)
        {
            return Math.Max(0, Math.Min(1, value));
        }

        private string ToAbsolute(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
                return string.Empty;
            if (Path.IsPathRooted(relativePath) || mSegment == null || mSegment.Job == null)
                return relativePath;
            return Path.Combine(mSegment.Path, relativePath);
        }

        private void StoreFaultCodes()
        {
            mMetaData[Keys.FaultCodes] = FaultCodeManager.GenerateFaultStringList(new System.Collections.Generic.List<FaultSubCode>(mFaultCodes));
            OnPropertyChanged("FaultCodes");
        }
    }
}

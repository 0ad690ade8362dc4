/*
 * Holds the video capture options: where the count, date and time overlays sit, the codec and
 * camera format, quality and frame-rate values, and flags for dropping, rotating and stamping text
 * on autolog and user frames. Each property setter writes a backing field and raises a change
 * notification, and the rectangle setters first pass the value through ValidateRect. The
 * IDatabaseSerializable members store the fields as name and string pairs, keyed by field name
 * under one group name, and read them back from the same pairs. SetPropertyValue writes fields
 * directly, so loading raises no notifications, while SetDefaults goes through the setters and
 * raises one notification per property it resets.
 */
using TaldaVo.ConnectLink.Common.Database;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace TaldaVo.ConnectLink.Common.Data
{
    /// <summary>
    /// Notifications go through PropertyChangedBase.OnPropertyChanged with the public property
    /// name, which differs from the field name used for storage, so a stored "mRotateUser" shows up
    /// to listeners as "RotateUserFrames".
    /// </summary>
    public class CaptureSettings : PropertyChangedBase, IDatabaseSerializable
    {
        /// <summary>
        /// Arguments are X, Y, Width, Height; all three defaults keep X and Y inside the 0 to 1
        /// range ValidateRect allows and heights of 0.0699 or 0.0833 above its 0.01 minimum, while
        /// width is 0 and never checked.
        /// </summary>
        public static readonly Rect DefaultCount = new Rect(0.7913, 0.8666, 0, 0.0699);
        public static readonly Rect DefaultDate = new Rect(0.0425, 0.0699, 0, 0.0833);
        public static readonly Rect DefaultTime = new Rect(0.6681, 0.0699, 0, 0.0833);
        /// <summary>
        /// These values seed both the field initializers below and SetDefaults, so changing one
        /// affects a new object and a reset alike.
        /// </summary>
        public static readonly VideoCodec DefaultCodec = VideoCodec.Mpeg4;
        public static readonly int DefaultAutologQuality = 65;
        public static readonly int DefaultUserMpeg4Quality = 24;
        public static readonly int DefaultUserMjpegQuality = 24;
        public static readonly int DefaultUserFrameRate = 20;
        public static readonly DvdTvFormat DefaultCameraType = DvdTvFormat.NTSC;

        /// <summary>
        /// The three show-overlay flags and mRestartRecordingWhenFull start true here, but
        /// SetDefaults does not assign them, so a reset keeps whatever they currently hold.
        /// </summary>
        private bool mShowCountOverlay = true;
        private bool mShowDateOverlay = true;
        private bool mShowTimeOverlay = true;
        private bool mApplyTextToAutolog = false;

        /// <summary>
        /// Initializers copy the default rectangles straight into the fields without going through
        /// ValidateRect; Rect is a struct, so later changes to a field leave the static defaults
        /// untouched.
        /// </summary>
        private Rect mCountRect = DefaultCount;
        private Rect mTimeRect = DefaultTime;
        private Rect mDateRect = DefaultDate;

        private VideoCodec mVideoCodec = DefaultCodec;
        private int mAutologQuality = DefaultAutologQuality;
        private int mUserMpeg4Quality = DefaultUserMpeg4Quality;
        private int mUserMjpegQuality = DefaultUserMjpegQuality;
        private int mUserFrameRate = DefaultUserFrameRate;
        /// <summary>
        /// DvdTvFormat and VideoCodec fields are stored by enum name through ToString and read back
        /// with Enum.Parse.
        /// </summary>
        private DvdTvFormat mCameraType = DefaultCameraType;

        private bool mDropAutologFrames = true;
        private bool mDropUserFrames = true;
        private bool mRotateAutolog = true;
        private bool mRotateUser = true;
        private bool mApplyTextToUser = true;

        private bool mRestartRecordingWhenFull = true;
        
        /// <summary>
        /// Each assignment goes through a public setter, so the rectangles are revalidated and
        /// every listed property raises PropertyChanged, fifteen notifications in all, even where
        /// the value was already the default.
        /// </summary>
        public void SetDefaults()
        {
            CountRect = DefaultCount;
            TimeRect = DefaultTime;
            DateRect = DefaultDate;

            CameraType = DefaultCameraType;
            Codec = DefaultCodec;
            AutologQualitySetting = DefaultAutologQuality;
            UserMpeg4QualitySetting = DefaultUserMpeg4Quality;
            UserMjpegQualitySetting = DefaultUserMjpegQuality;
            UserFrameRate = DefaultUserFrameRate;

            DropAutologFrames = true;
            DropUserFrames = true;
            RotateAutologFrames = true;
            RotateUserFrames = true;
            // Autolog text is off and user text is on, matching the field initializers.
            ApplyTextToAutologFrames = false;
            ApplyTextToUserFrames = true;
        }

        /// <summary>
        /// Builds a new list on every read, in descending order 30, 25, 20, 15, 10, 5, so a caller
        /// may change its copy without affecting later reads; UserFrameRate itself is not limited
        /// to these values.
        /// </summary>
        public IList<Int32> FrameRates
        {
            get
            {
                return new List<Int32>(new Int32[] {30, 25, 20, 15, 10, 5});
            }
        }

        /// <summary>
        /// Picks the stored user quality for the given codec: Mpeg4 returns mUserMpeg4Quality,
        /// MJPEG returns mUserMjpegQuality, and any other value falls to the default branch.
        /// </summary>
        public Int32 GetUserVideoQualitySetting(VideoCodec codec)
        {
            switch (codec)
            {
                case VideoCodec.Mpeg4:
                    return mUserMpeg4Quality;

                case VideoCodec.MJPEG:
                    return mUserMjpegQuality;

                default:
                    // no real answer...wish the enum could give an easy default value
                    return 100;
            }
        }

        /// <summary>
        /// Writes the field directly rather than through UserMpeg4QualitySetting or
        /// UserMjpegQualitySetting, so no PropertyChanged is raised; a codec other than Mpeg4 or
        /// MJPEG is silently ignored.
        /// </summary>
        public void SetUserVideoQualitySetting(VideoCodec codec, Int32 qualitySetting)
        {
            switch (codec)
            {
                case VideoCodec.Mpeg4:
                    mUserMpeg4Quality = qualitySetting;
                    break;

                case VideoCodec.MJPEG:
                    mUserMjpegQuality = qualitySetting;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Checks that X and Y lie in [0, 1) and that the height is at least 0.01, then copies the
        /// new rectangle into the field passed by reference; width and the far edges are not
        /// checked, so X 0.9 with width 0.5 passes.
        /// </summary>
        private void ValidateRect(ref Rect src, Rect newRect)
        {
	        // Rect(0.5, 0.5, 0, 0.005) throws here because its height is below 0.01, and Rect(1,
	        // 0, 0, 0.1) throws because X reaches 1; a throw leaves the field unchanged.
	        if(newRect.X < 0 || newRect.Y < 0 || newRect.Height < 0.01 || newRect.Y >= 1 || newRect.X >= 1)
		        throw new ArgumentOutOfRangeException();
	        
            src = newRect;
        }

        #region IDatabaseSerialzable Members
        /// <summary>
        /// The fixed group under which all pairs from GetPropertyValues are kept; it must match on
        /// save and load for the pairs to find this object.
        /// </summary>
        public String GroupName
        {
            get
            {
                return "Data.CaptureSettings";
            }
        }

        /// <summary>
        /// Matches the stored field name exactly, with case counting, parses the string into that
        /// field and returns; a name not listed is ignored without error, and a string the parser
        /// rejects throws, leaving the field as it was.
        /// </summary>
        public void SetPropertyValue(String propertyName, String propertyValue)
        {
            if (propertyName == "mShowCountOverlay")
            {
                mShowCountOverlay = Boolean.Parse(propertyValue);
                return;
            }

            if (propertyName == "mShowDateOverlay")
            {
                mShowDateOverlay = Boolean.Parse(propertyValue);
                return;
            }

            if (propertyName == "mShowTimeOverlay")
            {
                mShowTimeOverlay = Boolean.Parse(propertyValue);
                return;
            }

            // Rect.Parse reads invariant-culture text, which matches the invariant ToString in
            // GetPropertyValues, and the parsed rectangle still has to pass ValidateRect, so a
            // stored rectangle outside the range throws here.
            if (propertyName == "mCountRect")
            {
                ValidateRect(ref mCountRect, Rect.Parse(propertyValue));
                return;
            }

            if (propertyName == "mDateRect")
            {
                ValidateRect(ref mDateRect, Rect.Parse(propertyValue));
                return;
            }

            if (propertyName == "mTimeRect")
            {
                ValidateRect(ref mTimeRect, Rect.Parse(propertyValue));
                return;
            }

            if (propertyName == "mCameraType")
            {
                // Enum.Parse takes the name written by ToString, such as "NTSC", and also accepts
                // a numeric string.
                mCameraType = (DvdTvFormat)Enum.Parse(typeof(DvdTvFormat), propertyValue);
                return;
            }

            if (propertyName == "mVideoCodec")
            {
                mVideoCodec = (VideoCodec)Enum.Parse(typeof(VideoCodec), propertyValue);
                return;
            }

            if (propertyName == "mAutologQuality")
            {
                // Int32.Parse uses the current culture; no range check is applied to qualities or
                // frame rate on load.
                mAutologQuality = Int32.Parse(propertyValue);
                return;
            }

            if (propertyName == "mUserMpeg4Quality")
            {
                mUserMpeg4Quality = Int32.Parse(propertyValue);
                return;
            }

            if (propertyName == "mUserMjpegQuality")
            {
                mUserMjpegQuality = Int32.Parse(propertyValue);
                return;
            }

            if (propertyName == "mUserFrameRate")
            {
                mUserFrameRate = Int32.Parse(propertyValue);
                return;
            }

            if (propertyName == "mApplyTextToAutolog")
            {
                mApplyTextToAutolog = Boolean.Parse(propertyValue);
                return;
            }

            if (propertyName == "mApplyTextToUser")
            {
                mApplyTextToUser = Boolean.Parse(propertyValue);
                return;
            }

            if (propertyName == "mDropAutologFrames")
            {
                mDropAutologFrames = Boolean.Parse(propertyValue);
                return;
            }

            if (propertyName == "mDropUserFrames")
            {
                mDropUserFrames = Boolean.Parse(propertyValue);
                return;
            }

            if (propertyName == "mRotateAutolog")
            {
                mRotateAutolog = Boolean.Parse(propertyValue);
                return;
            }

            if (propertyName == "mRotateUser")
            {
                mRotateUser = Boolean.Parse(propertyValue);
                return;
            }

            // The last of the nineteen names; each one here has a matching entry in
            // GetPropertyValues.
            if (propertyName == "mRestartRecordingWhenFull")
            {
                mRestartRecordingWhenFull = Boolean.Parse(propertyValue);
                return;
            }
        }

        /// <summary>
        /// Produces nineteen pairs, one for each name SetPropertyValue reads back; values use the
        /// ToString of each type, with rectangles written in the invariant culture.
        /// </summary>
        public List<KeyValuePair<String, String>> GetPropertyValues()
        {
            List<KeyValuePair<String, String>> pairList = new List<KeyValuePair<String,string>>(12);
            pairList.Add(new KeyValuePair<String, String>("mShowCountOverlay", mShowCountOverlay.ToString()));
            pairList.Add(new KeyValuePair<String, String>("mShowDateOverlay", mShowDateOverlay.ToString()));
            pairList.Add(new KeyValuePair<String, String>("mShowTimeOverlay", mShowTimeOverlay.ToString()));

            pairList.Add(new KeyValuePair<String, String>("mCountRect", mCountRect.ToString(CultureInfo.InvariantCulture)));
            pairList.Add(new KeyValuePair<String, String>("mDateRect", mDateRect.ToString(CultureInfo.InvariantCulture)));
            pairList.Add(new KeyValuePair<String, String>("mTimeRect", mTimeRect.ToString(CultureInfo.InvariantCulture)));

            pairList.Add(new KeyValuePair<String, String>("mCameraType", mCameraType.ToString()));
            pairList.Add(new KeyValuePair<String, String>("mVideoCodec", mVideoCodec.ToString()));
            pairList.Add(new KeyValuePair<String, String>("mAutologQuality", mAutologQuality.ToString()));
            pairList.Add(new KeyValuePair<String, String>("mUserMpeg4Quality", mUserMpeg4Quality.ToString()));
            pairList.Add(new KeyValuePair<String, String>("mUserMjpegQuality", mUserMjpegQuality.ToString()));
            pairList.Add(new KeyValuePair<String, String>("mUserFrameRate", mUserFrameRate.ToString()));

            pairList.Add(new KeyValuePair<String, String>("mApplyTextToAutolog", mApplyTextToAutolog.ToString()));
            pairList.Add(new KeyValuePair<String, String>("mApplyTextToUser", mApplyTextToUser.ToString()));
            pairList.Add(new KeyValuePair<String, String>("mDropAutologFrames", mDropAutologFrames.ToString()));
            pairList.Add(new KeyValuePair<String, String>("mDropUserFrames", mDropUserFrames.ToString()));
            pairList.Add(new KeyValuePair<String, String>("mRotateAutolog", mRotateAutolog.ToString()));
            pairList.Add(new KeyValuePair<String, String>("mRotateUser", mRotateUser.ToString()));
            pairList.Add(new KeyValuePair<String, String>("mRestartRecordingWhenFull", mRestartRecordingWhenFull.ToString()));

            return pairList;
        }
        #endregion

        #region "Properties"

        /// <summary>
        /// Returns early when the value is unchanged, so listeners hear only real changes; the
        /// three show-overlay setters follow the same pattern, while the setters further down raise
        /// on every assignment.
        /// </summary>
        public Boolean RestartRecordingWhenFull
        {
            get { return mRestartRecordingWhenFull; }
            set
            {
                if (mRestartRecordingWhenFull == value)
                    return;

                mRestartRecordingWhenFull = value;
                OnPropertyChanged("RestartRecordingWhenFull");
            }
        }

        public Boolean ShowCountOverlay
        {
            get { return mShowCountOverlay; }
            set
            {
                if (mShowCountOverlay == value)
                    return;

                mShowCountOverlay = value;
                OnPropertyChanged("ShowCountOverlay");
            }
        }

        public Boolean ShowDateOverlay
        {
            get { return mShowDateOverlay; }
            set
            {
                if (mShowDateOverlay == value)
                    return;

                mShowDateOverlay = value;
                OnPropertyChanged("ShowDateOverlay");
            }
        }

        public Boolean ShowTimeOverlay
        {
            get { return mShowTimeOverlay; }
            set
            {
                if (mShowTimeOverlay == value)
                    return;

                mShowTimeOverlay = value;
                OnPropertyChanged("ShowTimeOverlay");
            }
        }

        /// <summary>
        /// ValidateRect runs before the notification, so an out-of-range value throws and raises
        /// nothing; a valid value raises CountRect even when it equals the current rectangle.
        /// </summary>
        public Rect CountRect
        {
            get { return mCountRect; }
            set
            {
                ValidateRect(ref mCountRect, value);
                OnPropertyChanged("CountRect");
             }
        }

        /// <summary>
        /// Returns the static default through an instance member, so code holding only an instance
        /// can read it; DefaultDateRect and DefaultTimeRect do the same.
        /// </summary>
        public Rect DefaultCountRect
        {
            get { return DefaultCount; }
        }

        public Rect DateRect
        {
            get { return mDateRect; }
            set
            {
                ValidateRect(ref mDateRect, value);
                OnPropertyChanged("DateRect");
            }
        }

        public Rect DefaultDateRect
        {
            get { return DefaultDate; }
        }

        public Rect TimeRect
        {
            get { return mTimeRect; }
            set
            {
                ValidateRect(ref mTimeRect, value);
                OnPropertyChanged("TimeRect");
            }
        }

        public Rect DefaultTimeRect
        {
            get{ return DefaultTime; }
        }

        /// <summary>
        /// Any enum value is accepted and a notification is raised even when the codec is
        /// unchanged; changing the codec does not alter either stored user quality, which
        /// GetUserVideoQualitySetting picks by codec.
        /// </summary>
        public VideoCodec Codec
        {
            get { return mVideoCodec; }
            set
            {
                mVideoCodec = value;
                OnPropertyChanged("Codec");
            }
        }

        public DvdTvFormat CameraType
        {
            get { return mCameraType; }
            set
            {
                mCameraType = value;
                OnPropertyChanged("CameraType");
            }
        }

        /// <summary>
        /// No range is enforced on the value; it is stored and announced as given.
        /// </summary>
        public Int32 AutologQualitySetting
        {
            get { return mAutologQuality; }
            set
            {
                mAutologQuality = value;
                OnPropertyChanged("AutologQualitySetting");
            }
        }

        public Int32 UserMpeg4QualitySetting
        {
            get { return mUserMpeg4Quality; }
            set
            {
                mUserMpeg4Quality = value;
                OnPropertyChanged("UserMpeg4QualitySetting");
            }
        }

        public Int32 UserMjpegQualitySetting
        {
            get { return mUserMjpegQuality; }
            set
            {
                mUserMjpegQuality = value;
                OnPropertyChanged("UserMjpegQualitySetting");
            }
        }

        /// <summary>
        /// Accepts any integer, including values outside FrameRates, zero or negative numbers.
        /// </summary>
        public Int32 UserFrameRate
        {
            get { return mUserFrameRate; }
            set
            {
                mUserFrameRate = value;
                OnPropertyChanged("UserFrameRate");
            }
        }

        public Boolean DropAutologFrames
        {
            get { return mDropAutologFrames; }
            set
            {
                mDropAutologFrames = value;
                OnPropertyChanged("DropAutologFrames");
            }
        }

        public Boolean DropUserFrames
        {
            get { return mDropUserFrames; }
            set
            {
                mDropUserFrames = value;
                OnPropertyChanged("DropUserFrames");
            }
        }

        public Boolean RotateAutologFrames
        {
            get { return mRotateAutolog; }
            set
            {
                mRotateAutolog = value;
                OnPropertyChanged("RotateAutologFrames");
            }
        }

        public Boolean RotateUserFrames
        {
            get { return mRotateUser; }
            set
            {
                mRotateUser = value;
                OnPropertyChanged("RotateUserFrames");
            }
        }
        
        public Boolean ApplyTextToAutologFrames
        {
            get { return mApplyTextToAutolog; }
            set
            {
                mApplyTextToAutolog = value;
                OnPropertyChanged("ApplyTextToAutologFrames");
            }
        }

        public Boolean ApplyTextToUserFrames
        {
            get { return mApplyTextToUser; }
            set
            {
                mApplyTextToUser = value;
                OnPropertyChanged("ApplyTextToUserFrames");
            }
        }

        #endregion
    }
}

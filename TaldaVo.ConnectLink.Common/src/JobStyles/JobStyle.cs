/*
 * Describes the look of a job report: colors as #AARRGGBB strings, border and alignment flags, a
 * header logo, and nested styles for the job name, address, date, description, reason for call,
 * bookmarks and each segment. The constructor sets defaults and then calls BindEvents, which
 * subscribes InternalStyle_PropertyChanged to the nested styles, so a nested change is re-raised
 * from this object. WriteStyle and Deserialize move a style to and from an XML file with
 * XmlSerializer, and Clone makes a deep copy through an in-memory XML round trip. Each of these
 * logs failures instead of throwing. Because event subscriptions do not survive that round trip,
 * Deserialize and Clone run BindEvents again. Clone also copies BindingObject references across
 * from the active style by hand.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using TaldaVo.Common;

namespace TaldaVo.ConnectLink.Common.JobStyles
{
	public class JobStyle : INotifyPropertyChanged
	{
		#region Private Members

		/// <summary>
		/// StyleName has no default and stays null until it is set or read from XML; every other
		/// field's initializer here is replaced by the constructor.
		/// </summary>
		private String mStyleName = null;
		private String mReportBackgroundColor;
		private String mTextColor = null;
		private String mTitleColor = null;
		private String mHeaderColor = null;
		private Boolean mBookmarkBorderVisible = false;
		private Boolean mMapBorderVisible = false;
		private TaldaVo.ConnectLink.Common.Data.UserMedia mHeaderLogo = null;
		private ObservableCollection<SegmentStyle> mSegmentStyles = null;
		private HorizontalAlignment mMapHorAlignStyle;

		private ImageStyle mHeaderLogoStyle = null;
		private HeaderStyle mJobNameStyle = null;
		private AddressStyle mJobAddressStyle = null;
		private DateStyle mJobReportDateStyle = null;
		private TextStyle mJobDescriptionStyle = null;
		private TextStyle mJobReasonForCallStyle = null;
		private BookmarkStyle mBookmarkStyle = null;
		private string mBorderColor = null;
		private string mBorderFillColor = null;

		#endregion
		#region Public Members

		public String StyleName
		{
			get
			{
				return mStyleName;
			}
			set
			{
				mStyleName = value;
				OnPropertyChanged("StyleName");
			}
		}
		public ImageStyle HeaderLogoStyle
		{
			get
			{
				return mHeaderLogoStyle;
			}
			set
			{
				mHeaderLogoStyle = value;
				OnPropertyChanged("HeaderLogoStyle");
			}
		}
		public TaldaVo.ConnectLink.Common.Data.UserMedia HeaderLogo
		{
			get
			{
				return mHeaderLogo;
			}
			set
			{
				mHeaderLogo = value;
				OnPropertyChanged("HeaderLogo");
			}
		}
		public HeaderStyle JobNameStyle
		{
			get
			{
				return mJobNameStyle;
			}
			set
			{
				mJobNameStyle = value;
				OnPropertyChanged("JobNameStyle");
			}
		}
		public AddressStyle JobAddressStyle
		{
			get
			{
				return mJobAddressStyle;
			}
			set
			{
				mJobAddressStyle = value;
				OnPropertyChanged("JobAddressStyle");
			}
		}
		public DateStyle JobReportDateStyle
		{
			get
			{
				return mJobReportDateStyle;
			}
			set
			{
				mJobReportDateStyle = value;
				OnPropertyChanged("JobReportDateStyle");
			}
		}
		public TextStyle JobDescriptionStyle
		{
			get
			{
				return mJobDescriptionStyle;
			}
			set
			{
				mJobDescriptionStyle = value;
				OnPropertyChanged("JobDescriptionStyle");
			}
		}
		public TextStyle JobReasonForCallStyle
		{
			get
			{
				return mJobReasonForCallStyle;
			}
			set
			{
				mJobReasonForCallStyle = value;
				OnPropertyChanged("JobReasonForCallStyle");
			}
		}
		public BookmarkStyle BookmarkStyle
		{
			get
			{
				return mBookmarkStyle;
			}
			set
			{
				mBookmarkStyle = value;
				OnPropertyChanged("BookmarkStyle");
			}
		}
		public ObservableCollection<SegmentStyle> SegmentStyles
		{
			get
			{
				return mSegmentStyles;
			}
			set
			{
				mSegmentStyles = value;
				OnPropertyChanged("SegmentStyles");
			}
		}
		public String ReportBackgroundColor
		{
			get
			{
				return mReportBackgroundColor;
			}
			set
			{
				mReportBackgroundColor = value;
				OnPropertyChanged("ReportBackgroundColor");
			}
		}
		public HorizontalAlignment MapHorAlignStyle
		{
			get
			{
				return mMapHorAlignStyle;
			}
			set
			{
				mMapHorAlignStyle = value;
				OnPropertyChanged("MapHorAlignStyle");
			}
		}
		public Boolean BookmarkBorderVisible
		{
			get
			{
				return mBookmarkBorderVisible;
			}
			set
			{
				mBookmarkBorderVisible = value;
				OnPropertyChanged("BookmarkBorderVisible");
			}
		}
		public Boolean MapBorderVisible
		{
			get
			{
				return mMapBorderVisible;
			}
			set
			{
				mMapBorderVisible = value;
				OnPropertyChanged("MapBorderVisible");
			}
		}
		public String HeaderColor
		{
			get
			{
				return mHeaderColor;
			}
			set
			{
				mHeaderColor = value;
				OnPropertyChanged("HeaderColor");
			}
		}
		public String TextColor
		{
			get
			{
				return mTextColor;
			}
			set
			{
				mTextColor = value;
				OnPropertyChanged("TextColor");
			}
		}
		public String TitleColor
		{
			get
			{
				return mTitleColor;
			}
			set
			{
				mTitleColor = value;
				OnPropertyChanged("TitleColor");
			}
		}

		public String BorderColor
		{
			get
			{
				return mBorderColor;
			}
			set
			{
				mBorderColor = value;
				OnPropertyChanged("BorderColor");
			}
		}
		public String BorderFillColor
		{
			get
			{
				return mBorderFillColor;
			}
			set
			{
				mBorderFillColor = value;
				OnPropertyChanged("BorderFillColor");
			}
		}

		#endregion

		#region Constructor
		public JobStyle()
		{
			// Defaults are an opaque white background and border fill, with opaque black text,
			// title, header and border.
			mReportBackgroundColor = "#FFFFFFFF";
			mTextColor = "#FF000000";
			mTitleColor = "#FF000000";
			mHeaderColor = "#FF000000";
			mBorderColor = "#FF000000";
			mBorderFillColor = "#FFFFFFFF";

			mBookmarkBorderVisible = false;
			mMapBorderVisible = false;

			// The segment list starts empty, so at construction BindEvents subscribes to no
			// segments.
			mSegmentStyles = new ObservableCollection<SegmentStyle>();

			mMapHorAlignStyle = HorizontalAlignment.Center;

			// Every nested style must exist before BindEvents runs, because it dereferences each
			// one and its address sub-styles without null checks.
			mHeaderLogoStyle = new ImageStyle();
			mJobNameStyle = new HeaderStyle();
			mJobReportDateStyle = new DateStyle();
			mJobAddressStyle = new AddressStyle();
			mJobDescriptionStyle = new TextStyle();
			mJobReasonForCallStyle = new TextStyle();
			mBookmarkStyle = new BookmarkStyle();

			mHeaderLogo = new TaldaVo.ConnectLink.Common.Data.UserMedia();
			mHeaderLogo.SetDefaults(TaldaVo.ConnectLink.Common.Data.UserMedia.Type.Logo);

			// Must come last, after all nested styles have been created.
			BindEvents();
		}
		#endregion

		#region Serialization

		/// <summary>
		/// Serializes this instance to the given path. The serializer is built from the runtime
		/// type, so a derived class is written with its own members. Any exception is logged
		/// through ClassLogger and then swallowed, so the caller cannot tell whether the file was
		/// written.
		/// </summary>
		public void WriteStyle(String location)
		{
			Stream mFile = null;
			try 
			{
				System.Xml.Serialization.XmlSerializer Serializer = new System.Xml.Serialization.XmlSerializer(this.GetType());

				FileInfo fileInfo = new FileInfo(location);
				// An existing file is opened with Truncate, so older and longer content cannot
				// remain after the new XML.
				if (!fileInfo.Exists)
					mFile = fileInfo.Create();
				else
					mFile = fileInfo.Open(FileMode.Truncate);

				Serializer.Serialize(mFile, this);

			}
			catch(Exception ex)
			{
				ClassLogger logger = new ClassLogger(LoggingLibrary.LocalLog, "JobStyle");
				logger.CreateLogEntry(ex.GetBaseException(), "Serialize", "Error serializing Job Style", ex.Message);
			}
			finally
			{
				// Closing in finally releases the file handle whether serialization succeeded or
				// failed.
				if (mFile != null)
					mFile.Close();
			}
		}
		/// <summary>
		/// Reads a JobStyle from the given path. A missing file, a failed read or a null result all
		/// fall back to a default style, so the method always returns a non-null, bound instance.
		/// Errors are logged, not thrown.
		/// </summary>
		public static JobStyle Deserialize(String location)
		{
			Stream Reader = null;
			JobStyle style = new JobStyle();

			try
			{
				System.Xml.Serialization.XmlSerializer Serializer = new System.Xml.Serialization.XmlSerializer(typeof(JobStyle));

				FileInfo fileInfo = new FileInfo(location);
				if (fileInfo.Exists)
				{
					Reader = fileInfo.OpenRead();
					// The as-cast yields null if the XML holds some other type; the check below
					// replaces that null with defaults.
					style = Serializer.Deserialize(Reader) as JobStyle;
				}
			}
			catch (Exception ex)
			{
				ClassLogger logger = new ClassLogger(LoggingLibrary.LocalLog, "JobStyle");
				logger.CreateLogEntry(ex.GetBaseException(), "Deserialize", "Error deserializing Job Style", ex.Message);
			}
			finally
			{
				if (Reader != null)
					Reader.Close();
			}
			if (style == null)
				style = new JobStyle();

			// Must rebind the property events since the serializer replaces
			// The style with a new instance
			style.BindEvents();

			// Return the deserialized style
			return style;
		}
		/// <summary>
		/// Deep-copies this style by writing it to XML in memory and reading it back. Bound objects
		/// are then taken from activeStyle, which must not be null, and are shared by reference,
		/// not copied. If either step fails, the error is logged and a default style is used as the
		/// base.
		/// </summary>
		public JobStyle Clone(JobStyle activeStyle)
		{
			Stream Memory = new MemoryStream();

			try
			{
				XmlSerializer Serializer = new XmlSerializer(this.GetType());
				Serializer.Serialize(Memory, this);
			}
			catch (Exception ex)
			{
				ClassLogger logger = new ClassLogger(LoggingLibrary.LocalLog, "JobStyle");
				logger.CreateLogEntry(ex.GetBaseException(), "Serialize", "Error serializing Job Style", ex.Message);
			}

			// Unserize the stream to create a deep copy
			JobStyle Cloned = new JobStyle();
			try
			{
				XmlSerializer Serializer = new XmlSerializer(typeof(JobStyle));
				// Serialize leaves the stream positioned at its end, so it must be rewound before
				// reading back.
				Memory.Seek(0, SeekOrigin.Begin);
				Cloned = Serializer.Deserialize(Memory) as JobStyle;
			}
			catch (Exception ex)
			{
				ClassLogger logger = new ClassLogger(LoggingLibrary.LocalLog, "JobStyle");
				logger.CreateLogEntry(ex.GetBaseException(), "Deserialize", "Error deserializing Job Style", ex.Message);
			}
			finally
			{
				Memory.Close();
			}
			if (Cloned == null)
				Cloned = new JobStyle();

			// Shares the active style's bound objects with the copy by reference; the copy's
			// nested styles point at the same objects.
			Cloned.HeaderLogoStyle.BindingObject = activeStyle.HeaderLogoStyle.BindingObject;

			Cloned.JobAddressStyle.CustomerStyle.BindingObject = activeStyle.JobAddressStyle.CustomerStyle.BindingObject;
			Cloned.JobAddressStyle.InspectorStyle.BindingObject = activeStyle.JobAddressStyle.InspectorStyle.BindingObject;
			Cloned.JobAddressStyle.LocationStyle.BindingObject = activeStyle.JobAddressStyle.LocationStyle.BindingObject;

			Cloned.JobDescriptionStyle.BindingObject = activeStyle.JobDescriptionStyle.BindingObject;
			Cloned.JobNameStyle.BindingObject = activeStyle.JobNameStyle.BindingObject;
			Cloned.JobReasonForCallStyle.BindingObject = activeStyle.JobReasonForCallStyle.BindingObject;
			Cloned.JobReportDateStyle.BindingObject = activeStyle.JobReportDateStyle.BindingObject;
			Int32 Cnt = 0;
			// Pairs segments by index. Example: active has 3 segments and the clone has 2; then
			// indexes 0 and 1 reuse the cloned segments, and index 2 gets a new SegmentStyle that
			// is appended. Cloned segments past activeStyle's count keep no bound object.
			foreach (SegmentStyle Segment in activeStyle.SegmentStyles)
			{
				SegmentStyle CloneSegment;
				if (Cloned.SegmentStyles.Count <= Cnt)
					CloneSegment = new SegmentStyle();
				else
					CloneSegment = Cloned.SegmentStyles[Cnt];

				CloneSegment.SegmentActionStyle.BindingObject = Segment.SegmentActionStyle.BindingObject;
				CloneSegment.SegmentAddressStyle.CustomerStyle.BindingObject = Segment.SegmentAddressStyle.CustomerStyle.BindingObject;
				CloneSegment.SegmentAddressStyle.InspectorStyle.BindingObject = Segment.SegmentAddressStyle.InspectorStyle.BindingObject;
				CloneSegment.SegmentAddressStyle.LocationStyle.BindingObject = Segment.SegmentAddressStyle.LocationStyle.BindingObject;
				CloneSegment.SegmentNameStyle.BindingObject = Segment.SegmentNameStyle.BindingObject;
				CloneSegment.SegmentPurposeStyle.BindingObject = Segment.SegmentPurposeStyle.BindingObject;
				CloneSegment.SegmentQuoteStyle.BindingObject = Segment.SegmentQuoteStyle.BindingObject;
				CloneSegment.SegmentSummaryStyle.BindingObject = Segment.SegmentSummaryStyle.BindingObject;

				// Appends only the segments created above; a reused segment is already in the
				// list.
				if (Cloned.SegmentStyles.Count <= Cnt)
					Cloned.SegmentStyles.Add(CloneSegment);

				Cnt++;
			}

			// Runs after the appends so that newly added segments are subscribed too.
			Cloned.BindEvents();

			// Return the deserialized style
			return Cloned;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Subscribes to the nested styles, the address sub-styles and each segment's nine
		/// sub-styles, but not to HeaderLogo or to the SegmentStyle objects themselves. Only the
		/// instances present at the time of the call are covered. Nested styles or segments
		/// assigned later report nothing through this object until BindEvents runs again. Each call
		/// adds another handler to any instance already bound.
		/// </summary>
		private void BindEvents()
		{
			// Let the properties know that their contents changes when the property changes 
			HeaderLogoStyle.PropertyChanged += new PropertyChangedEventHandler(InternalStyle_PropertyChanged);
			JobNameStyle.PropertyChanged += new PropertyChangedEventHandler(InternalStyle_PropertyChanged);
			JobReportDateStyle.PropertyChanged += new PropertyChangedEventHandler(InternalStyle_PropertyChanged);
			JobAddressStyle.PropertyChanged += new PropertyChangedEventHandler(InternalStyle_PropertyChanged);
			JobAddressStyle.CustomerStyle.PropertyChanged += new PropertyChangedEventHandler(InternalStyle_PropertyChanged);
			JobAddressStyle.InspectorStyle.PropertyChanged += new PropertyChangedEventHandler(InternalStyle_PropertyChanged);
			JobAddressStyle.LocationStyle.PropertyChanged += new PropertyChangedEventHandler(InternalStyle_PropertyChanged);
			JobDescriptionStyle.PropertyChanged += new PropertyChangedEventHandler(InternalStyle_PropertyChanged);
			JobReasonForCallStyle.PropertyChanged += new PropertyChangedEventHandler(InternalStyle_PropertyChanged);

			foreach (SegmentStyle Segment in SegmentStyles)
			{
				Segment.SegmentNameStyle.PropertyChanged += new PropertyChangedEventHandler(InternalStyle_PropertyChanged);
				Segment.SegmentAddressStyle.PropertyChanged += new PropertyChangedEventHandler(InternalStyle_PropertyChanged);
				Segment.SegmentAddressStyle.CustomerStyle.PropertyChanged += new PropertyChangedEventHandler(InternalStyle_PropertyChanged);
				Segment.SegmentAddressStyle.InspectorStyle.PropertyChanged += new PropertyChangedEventHandler(InternalStyle_PropertyChanged);
				Segment.SegmentAddressStyle.LocationStyle.PropertyChanged += new PropertyChangedEventHandler(InternalStyle_PropertyChanged);
				Segment.SegmentPurposeStyle.PropertyChanged += new PropertyChangedEventHandler(InternalStyle_PropertyChanged);
				Segment.SegmentQuoteStyle.PropertyChanged += new PropertyChangedEventHandler(InternalStyle_PropertyChanged);
				Segment.SegmentSummaryStyle.PropertyChanged += new PropertyChangedEventHandler(InternalStyle_PropertyChanged);
				Segment.SegmentActionStyle.PropertyChanged += new PropertyChangedEventHandler(InternalStyle_PropertyChanged);
			}
			
			BookmarkStyle.PropertyChanged += new PropertyChangedEventHandler(InternalStyle_PropertyChanged);
		}
		#endregion

		#region Events
		/// <summary>
		/// Re-raises a nested change from this JobStyle under the nested property's own name.
		/// Example: setting JobNameStyle.Bold raises "Bold" here, so listeners cannot tell which
		/// nested style changed.
		/// </summary>
		private void InternalStyle_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Notify the style of the change
			OnPropertyChanged(e.PropertyName);
		}

		#region INotifyPropertyChanged Members

		/// <summary>
		/// Keeps attached handlers out of runtime serialization; XmlSerializer does not write
		/// events.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(String propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
		#endregion
	}
}

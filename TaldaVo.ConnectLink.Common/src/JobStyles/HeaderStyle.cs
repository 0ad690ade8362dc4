/*
 * Holds the display settings for one header item of a job style: text style, horizontal alignment,
 * bold, and whether the item, its title and its border show. Each property with a backing field
 * raises PropertyChanged under its own name on every set, even when the value is unchanged, so a
 * JobStyle subscribed to it can pass the change on. Title, HiddenText, ToolTipText and
 * BindingObject carry XmlIgnore, so XmlSerializer saves only the layout settings.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Xml.Serialization;

namespace TaldaVo.ConnectLink.Common.JobStyles
{
	public class HeaderStyle : INotifyPropertyChanged
	{
		#region Private Members
		private HeaderTextStyle mStyle;
		private HorizontalAlignment mHorAlignStyle;
		/// <summary>
		/// The false initializer is replaced by the constructor, so a new HeaderStyle starts out
		/// bold.
		/// </summary>
		private Boolean mBold = false;
		private Boolean mVisible;
        private Boolean mBorderVisible;
        private Object mBindingObject;
		private Boolean mTitleVisible;
        private String mTitle;
		#endregion

		#region Public Members
		public HeaderTextStyle Style
		{
			get
			{
				return mStyle;
			}
			set
			{
				mStyle = value;
				OnPropertyChanged("Style");
			}
		}
        public HorizontalAlignment HorAlignStyle
		{
			get
			{
				return mHorAlignStyle;
			}
			set
			{
				mHorAlignStyle = value;
				OnPropertyChanged("HorAlignStyle");
			}
		}
		public Boolean Bold
		{
			get
			{
				return mBold;
			}
			set
			{
				mBold = value;
				OnPropertyChanged("Bold");
			}
		}
		public Boolean Visible
		{
			get
			{
				return mVisible;
			}
			set
			{
				mVisible = value;
				OnPropertyChanged("Visible");
			}
		}
		public Boolean TitleVisible
		{
			get
			{
				return mTitleVisible;
			}
			set
			{
				mTitleVisible = value;
				OnPropertyChanged("TitleVisible");
			}
		}
        public Boolean BorderVisible
        {
			get
			{
                return mBorderVisible;
			}
			set
			{
                mBorderVisible = value;
				OnPropertyChanged("BorderVisible");
			}
		}
		/// <summary>
		/// XmlIgnore keeps the title out of saved XML, so a style read back from XML has a null
		/// Title until it is set again.
		/// </summary>
		[XmlIgnore]
		public String Title
		{
			get
			{
				return mTitle;
			}
			set
			{
				mTitle = value;
				OnPropertyChanged("Title");
			}
		}
		/// <summary>
		/// These are plain auto-properties: unlike the other setters they raise no PropertyChanged,
		/// and neither is written to XML.
		/// </summary>
		[XmlIgnore]
		public String HiddenText { get; set; }
		[XmlIgnore]
		public String ToolTipText { get; set; }

		[XmlIgnore]
		public Object BindingObject
		{
			get
			{
				return mBindingObject;
			}
			set
			{
				mBindingObject = value;
				OnPropertyChanged("BindingObject");
			}
		}
		#endregion

        public HeaderStyle()
		{
			mStyle = HeaderTextStyle.Normal;
			mBold = true;
			mVisible = true;
			mTitleVisible = false;
            mBorderVisible = false;
			mHorAlignStyle = HorizontalAlignment.Center;
		}

        #region INotifyPropertyChanged Members
        /// <summary>
        /// The attribute targets the event's backing delegate field, so attached handlers are left
        /// out of runtime serialization; XmlSerializer does not write events either way.
        /// </summary>
        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached; with none, the call
        /// does nothing.
        /// </summary>
        protected void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}

/*
 * Describes how a date field is rendered: its text format, alignment, boldness, visibility, title
 * and border, each raising PropertyChanged when set. The defaults are day-month-year, left
 * aligned, not bold and visible, with the title and border hidden. Title, HiddenText, ToolTipText
 * and BindingObject are excluded from XML. Unlike Title, HiddenText and ToolTipText raise no
 * notification, so views bound to them will not refresh when they change.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows;

namespace TaldaVo.ConnectLink.Common.JobStyles
{
    public class DateStyle : INotifyPropertyChanged
    {
        /// <summary>
        /// Keeps the handler's backing field out of binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so that a concurrent unsubscribe cannot make it null between the
            // check and the call.
            var handler = PropertyChanged;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private DateTextStyle mStyle;
        private HorizontalAlignment mHorAlignStyle;
        private bool mBold;
        private bool mVisible;
        private bool mBorderVisible;
        private object mBindingObject;

        private bool mTitleVisible;
        /// <summary>
        /// Never set by the constructor, so Title is null until something assigns it.
        /// </summary>
        private string mTitle;

        public DateTextStyle Style
        {
            get { return mStyle; }
            set
            {
                mStyle = value;
                OnPropertyChanged("Style");
            }
        }

        public HorizontalAlignment HorAlignStyle
        {
            get { return mHorAlignStyle; }
            set
            {
                mHorAlignStyle = value;
                OnPropertyChanged("HorAlignStyle");
            }
        }

        public bool Bold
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

        public bool Visible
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

        public bool TitleVisible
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

        public bool BorderVisible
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
        /// Backs HiddenText; it is set and read without any notification.
        /// </summary>
        string hiddenText;

        [XmlIgnore]
        public string Title
        {
            get { return mTitle; }
            set
            {
                mTitle = value;
                OnPropertyChanged("Title");
            }
        }

        [XmlIgnore]
        public string HiddenText
        {
            get { return hiddenText; }
            set
            {
                hiddenText = value;
            }
        }

        /// <summary>
        /// Backs ToolTipText and, like HiddenText, changes silently.
        /// </summary>
        string toolTipText;
        [XmlIgnore]
        public string ToolTipText
        {
            get { return toolTipText; }
            set
            {
                toolTipText = value;
            }
        }

        [XmlIgnore]
        public object BindingObject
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
        
        public DateStyle()
        {
            // Day-month-year is the default here, while BookmarkStyle defaults its date to
            // month-day-year.
            mStyle = DateTextStyle.DayMonthYear;
            mBold = false;
            mVisible = true;
            mTitleVisible = false;
            mBorderVisible = false;
            mHorAlignStyle = HorizontalAlignment.Left;
        }
    }
}

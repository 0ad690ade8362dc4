/*
 * Holds how a media item is laid out: media style, size, horizontal alignment and visibility, plus
 * a link type and texts for hidden and tooltip use. The setters of the persisted properties, and
 * of LinkType and BindingObject, raise PropertyChanged; HiddenText and ToolTipText do not. By
 * default no media style is chosen, the size is 100, and the item is centred and visible.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows;

namespace TaldaVo.ConnectLink.Common.JobStyles
{
    public class ImageStyle : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        object mBindingObject;
        private MediaStyle mStyle;
        /// <summary>
        /// Stored as given, because the setter applies no range check, so zero or negative sizes
        /// pass through.
        /// </summary>
        private double mMediaSize;
        private HorizontalAlignment mHorAlignStyle;
        private string mLinkType;
        /// <summary>
        /// Also set in the constructor; the initializer runs first, and both give true.
        /// </summary>
        private bool mVisible = true;

        public MediaStyle Style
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

        public double MediaSize
        {
            get { return mMediaSize; }
            set
            {
                mMediaSize = value;
                OnPropertyChanged("MediaSize");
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

        public HorizontalAlignment HorAlignStyle
        {
            get { return mHorAlignStyle; }
            set
            {
                mHorAlignStyle = value;
                OnPropertyChanged("HorAlignStyle");
            }
        }

        /// <summary>
        /// Excluded from XML even though it raises notifications, so it is lost on reload and
        /// starts as null.
        /// </summary>
        [XmlIgnore]
        public string LinkType
        {
            get
            {
                return mLinkType;
            }
            set
            {
                mLinkType = value;
                OnPropertyChanged("LinkType");
            }
        }

        /// <summary>
        /// Both of these auto-properties are skipped by XML and change without notification.
        /// </summary>
        [XmlIgnore]
        public string HiddenText { get; set; }
        [XmlIgnore]
        public string ToolTipText { get; set; }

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
        
        public ImageStyle()
        {
            mStyle = MediaStyle.None;
            mMediaSize = 100;
            mVisible = true;
            mHorAlignStyle = HorizontalAlignment.Center;
        }
    }
}

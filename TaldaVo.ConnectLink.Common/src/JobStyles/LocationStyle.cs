/*
 * Keeps the visibility settings for a location block: whether the block is shown, whether its
 * title is shown and whether the country is included, with change notification on each. The
 * defaults show the block and its title but not the country. The title comes from the locale table
 * under the key "Location". Title and BindingObject are not stored in XML.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Xml.Serialization;
using TaldaVo.ConnectLink.Common.Locale;

namespace TaldaVo.ConnectLink.Common.JobStyles
{
    public class LocationStyle : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        bool mVisible;
        bool mTitleVisible;
        bool mShowCountry;
        object mBindingObject;

        /// <summary>
        /// An auto-property without notification, so later changes do not reach bound views.
        /// </summary>
        [XmlIgnore]
        public string Title { get; set; }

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

        public bool ShowCountry
        {
            get
            {
                return mShowCountry;
            }
            set
            {
                mShowCountry = value;
                OnPropertyChanged("ShowCountry");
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

        public LocationStyle()
        {
            mVisible = true;
            mTitleVisible = true;
            mShowCountry = false;
            // Set on every construction, so a deserialized style carries the current localized
            // title rather than a stored one.
            Title = LocaleSelector.GetValue("Location");
        }
    }
}

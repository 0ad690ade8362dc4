/*
 * Holds the display settings for one address block, apparently for WPF data binding, since it uses
 * the WPF HorizontalAlignment type and raises property-change notifications. Settings cover text
 * style, bold, visibility, border, alignment, and nested customer, inspector and location styles.
 * Each property setter stores the value and then calls OnPropertyChanged with the property's own
 * name, which notifies any bound listeners. The public parameterless constructor and public
 * read/write properties suit XmlSerializer.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Xml.Serialization;


namespace TaldaVo.ConnectLink.Common.JobStyles
{
    public class AddressStyle : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields start with the defaults set in the constructor.
        /// </summary>
        private AddressTextStyle mStyle;
        private HorizontalAlignment mHorAlignStyle;
        private bool mBold;
        private bool mVisible;
        private bool mBorderVisible;
        private CustomerStyle mCustomerStyle;
        private InspectorStyle mInspectorStyle;
        private LocationStyle mLocationStyle;


        public AddressTextStyle Style
        {
            get { return mStyle; }
            // Notification is raised on every assignment, even when the new value equals the old
            // one; the other setters behave the same way.
            set
            {
                mStyle = value;
                OnPropertyChanged("Style");
            }
        }

        public bool Bold
        {
            get { return mBold; }
            set
            {
                mBold = value;
                OnPropertyChanged("Bold");
            }
        }

        public bool Visible
        {
            get { return mVisible; }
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

        public CustomerStyle CustomerStyle
        {
            get { return mCustomerStyle; }
            set
            {
                mCustomerStyle = value;
                OnPropertyChanged("CustomerStyle");
            }
        }

        public InspectorStyle InspectorStyle
        {
            get { return mInspectorStyle; }
            set
            {
                mInspectorStyle = value;
                OnPropertyChanged("InspectorStyle");
            }
        }

        public LocationStyle LocationStyle
        {
            get { return mLocationStyle; }
            set
            {
                mLocationStyle = value;
                OnPropertyChanged("LocationStyle");
            }
        }

        /// <summary>
        /// Left out of XML output, so it never round-trips, and assigning it raises no change
        /// notification.
        /// </summary>
        [XmlIgnore]
        public string HiddenText { get; set; }

        public bool BorderVisible
        {
            get { return mBorderVisible; }
            set
            {
                mBorderVisible = value;
                OnPropertyChanged("BorderVisible");
            }
        }

        /// <summary>
        /// XmlSerializer runs this before reading elements, so any element absent from the XML
        /// keeps these defaults. The nested styles start non-null unless a caller later assigns
        /// null.
        /// </summary>
        public AddressStyle()
        {
            mStyle = AddressTextStyle.FirstLast;
            mBold = false;
            mVisible = true;
            mBorderVisible = false;
            mCustomerStyle = new CustomerStyle();
            mInspectorStyle = new InspectorStyle();
            mLocationStyle = new LocationStyle();
            mHorAlignStyle = HorizontalAlignment.Center;
        }


        #region INotifyPropertyChanged Members

        /// <summary>
        /// Applies to the event's backing delegate field so runtime serialization skips
        /// subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers, nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}

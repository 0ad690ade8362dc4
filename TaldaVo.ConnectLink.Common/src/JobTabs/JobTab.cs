/*
 * Holds the state of one tab as settable properties and reports every change through
 * PropertyChanged, so a bound view can refresh. Each setter stores the new value and then raises
 * the event with that property's name, even when the value is the same as before. Children starts
 * as an empty collection, so readers get a non-null list unless a caller assigns null.
 */
using TaldaVo.ConnectLink.Common.Jobs;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TaldaVo.ConnectLink.Common.JobTabs
{
    public class JobTab : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as Unknown until a caller assigns a type; the title starts as an empty string,
        /// while DevicePath, ContentData and Connection start as null.
        /// </summary>
        TabType mType = TabType.Unknown;
        string mInternalTitle = string.Empty;
        ObservableCollection<JobTabView> mChildren;
        TabConnection mConnection;
        string mDevicePath;
        object mContentData;

        public JobTab()
        {
            mChildren = new ObservableCollection<JobTabView>();
        }

        public string InternalTitle
        {
            get
            {
                return mInternalTitle;
            }
            set
            {
                mInternalTitle = value;
                OnPropertyChanged("InternalTitle");
            }
        }
        

        public string DevicePath
        {
            get
            {
                return mDevicePath;
            }
            set
            {
                mDevicePath = value;
                OnPropertyChanged("DevicePath");
            }
        }

        public object ContentData
        {
            get
            {
                return mContentData;
            }
            set
            {
                mContentData = value;
                OnPropertyChanged("ContentData");
            }
        }

        public TabType Type
        {
            get
            {
                return mType;
            }
            set
            {
                mType = value;
                OnPropertyChanged("Type");
            }
        }

        public TabConnection Connection
        {
            get
            {
                return mConnection;
            }
            set
            {
                mConnection = value;
                OnPropertyChanged("Connection");
            }
        }
      
        public ObservableCollection<JobTabView> Children
        {
            get
            {
                return mChildren;
            }
            // Replacing the collection raises Children, so bindings move to the new instance;
            // handlers attached to the old collection's CollectionChanged do not follow it.
            set
            {
                mChildren = value;
                OnPropertyChanged("Children");
            }
        }
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Without this check, raising the event with no subscribers would throw
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

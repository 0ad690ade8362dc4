/*
 * Stores which customer fields a view shows (company, name, email and phone), together with
 * whether the block and its title are visible. Bound views are notified whenever one of these
 * flags or the bound object changes. The constructor turns on only the name and the title, and
 * fills Title from the locale table under the key "Customer". Title and BindingObject are left out
 * of XML, so a loaded style gets a fresh localized title and no bound object.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Xml.Serialization;
using TaldaVo.ConnectLink.Common.Locale;

namespace TaldaVo.ConnectLink.Common.JobStyles
{
    public class CustomerStyle : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The local copy guards against the last subscriber unsubscribing between the null
            // check and the call.
            var handler = PropertyChanged;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        
        bool mVisible;

        bool mShowCompany;
        bool mShowName;
        bool mShowEmail;
        bool mShowPhone;
        bool mTitleVisible;
        object mBindingObject;

        /// <summary>
        /// A plain auto-property with no change notification, so changing it after binding will not
        /// refresh views.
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

        public bool ShowCompany
        {
            get
            {
                return mShowCompany;
            }
            set
            {
                mShowCompany = value;
                OnPropertyChanged("ShowCompany");
            }
        }

        public bool ShowName
        {
            get
            {
                return mShowName;
            }
            set
            {
                mShowName = value;
                OnPropertyChanged("ShowName");
            }
        }

        public bool ShowEmail
        {
            get
            {
                return mShowEmail;
            }
            set
            {
                mShowEmail = value;
                OnPropertyChanged("ShowEmail");
            }
        }

        public bool ShowPhone
        {
            get
            {
                return mShowPhone;
            }
            set
            {
                mShowPhone = value;
                OnPropertyChanged("ShowPhone");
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

        /// <summary>
        /// Holds the object the view binds the customer fields to; it is not persisted and starts
        /// as null.
        /// </summary>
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

        public CustomerStyle()
        {
            mVisible = true;
            mShowCompany = false;
            mShowPhone = false;
            mShowName = true;
            mShowEmail = false;
            mTitleVisible = true;
            // Looked up on each construction, including XML deserialization, so the title follows
            // the current language rather than a saved value.
            Title = LocaleSelector.GetValue("Customer");
        }
    }
}

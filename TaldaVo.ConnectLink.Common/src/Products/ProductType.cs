/*
 * Describes a product model: its name, model, description, links, support contact, image, beta and
 * software flags, category, creation date and the published software version. Each SoftwareVersion
 * set is also offered to DisplaySoftwareVersion, which Product writes to as well. That property
 * only moves forward by ordinal string comparison, so it holds the ordinally highest version
 * either side has reported.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using TaldaVo.Common;

namespace TaldaVo.ConnectLink.Common.Products
{

    public class ProductType : INotifyPropertyChanged
    {
        /// <summary>
        /// Links start empty rather than null, while the other strings start null.
        /// </summary>
        private string mProductUrl = string.Empty;
        private string mSupportUrl = string.Empty;
        private string mManualUrl = string.Empty;

        private string mImageLocation;
        private string mSupportEmail;
        private string mModel;
        private string mName;
        private string mDescription;
        private bool mHasBeta;
        private bool mHasSoftware;
        private string mSoftwareVersion;
        private string mDisplaySoftwareVersion;
        private ProductCategory mCategory;
        private DateTime mDateCreated;

        public string Name
        {
            get { return mName; }
            set { mName = value; OnPropertyChanged("Name"); }
        }

        public string Model
        {
            get { return mModel; }
            set { mModel = value; OnPropertyChanged("Model"); }
        }

        public string Description
        {
            get { return mDescription; }
            set { mDescription = value; OnPropertyChanged("Description"); }
        }

        public string ProductUrl
        {
            get { return mProductUrl; }
            set { mProductUrl = value; OnPropertyChanged("ProductUrl"); }
        }

        public string SupportUrl
        {
            get { return mSupportUrl; }
            set { mSupportUrl = value; OnPropertyChanged("SupportUrl"); }
        }

        public string ManualUrl
        {
            get { return mManualUrl; }
            set { mManualUrl = value; OnPropertyChanged("ManualUrl"); }
        }

        public string SupportEmail
        {
            get { return mSupportEmail; }
            set { mSupportEmail = value; OnPropertyChanged("SupportEmail"); }
        }

        public string SoftwareVersion
        {
            get { return mSoftwareVersion; }
            set
            {
                mSoftwareVersion = value;
                // Routing through DisplaySoftwareVersion means a published version that is
                // ordinally lower leaves the display value unchanged.
                DisplaySoftwareVersion = value;
                OnPropertyChanged("SoftwareVersion");
            }
        }
        
        public string DisplaySoftwareVersion
        {
            get { return mDisplaySoftwareVersion; }
            set
            {
                // A null value is compared as "0" but stored as null. Ordinally lower values are
                // ignored: with "1.9" stored, "1.10" is rejected because '1' sorts before '9',
                // while "2.0" is accepted. Any value is accepted while the stored one is null.
                var updatevalue = value ?? "0";                

                int nComp = string.CompareOrdinal(updatevalue, mDisplaySoftwareVersion);
                if (nComp >= 0)
                {
                    mDisplaySoftwareVersion = value;
                    OnPropertyChanged("DisplaySoftwareVersion");
                }
            }
        }

        public bool HasSoftware
        {
            get { return mHasSoftware; }
            set { mHasSoftware = value; OnPropertyChanged("HasSoftware"); }
        }

        public string ImageLocation
        {
            get { return mImageLocation; }
            set { mImageLocation = value; OnPropertyChanged("ImageLocation"); }
        }

        public bool HasBeta
        {
            get { return mHasBeta; }
            set { mHasBeta = value; OnPropertyChanged("HasBeta"); }
        }
        
        public ProductCategory Category
        {
            get { return mCategory; }
            set { mCategory = value; OnPropertyChanged("Category"); }
        }

        public DateTime DateCreated
        {
            get { return mDateCreated; }
            set { mDateCreated = value; OnPropertyChanged("DateCreated"); }
        }

        /// <summary>
        /// Without a category given, the type gets a new "Unknown" category abbreviated "UNK".
        /// </summary>
        public ProductType(string name, string model)
        {
            mName = name;
            mModel = model;
            mCategory = new ProductCategory("Unknown", "UNK");
            mDateCreated = DateTime.MinValue;
        }

        public ProductType(string name, string model, ProductCategory category)
        {
            mName = name;
            mModel = model;
            mCategory = category;
            mDateCreated = DateTime.MinValue;
        }

        public ProductType(ProductCategory category)
        {
            mCategory = category;
            mDateCreated = DateTime.MinValue;
        }

        /// <summary>
        /// Leaves Category and every other unset field null, apart from the three links, which
        /// start empty.
        /// </summary>
        public ProductType()
        { }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

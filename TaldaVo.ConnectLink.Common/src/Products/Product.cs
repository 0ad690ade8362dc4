/*
 * Holds one device: its serial, nickname, registration and beta flags, its installed, latest,
 * pending and intermediate software versions, and its ProductType. The version values are combined
 * through ProductVersion.CompareVersions into UpdatePending, SoftwareUpToDate and
 * SoftwareVersionStatus, and setters also raise change events for those derived properties.
 * LatestSoftwareVersion fills itself lazily from the ProductType and pushes each value back into
 * the type's DisplaySoftwareVersion. Setting Nickname, Registered or Beta marks a flag that stays
 * true until ResetChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Xml.Serialization;

namespace TaldaVo.ConnectLink.Common.Products
{
    public class Product : INotifyPropertyChanged
    {
        private string mSerial;
        private string mNickname;
        private bool mRegistered;
        private bool mBeta;
        private string mSoftwareVersion;
        private string mLatestSoftwareVersion;
        private string mIntermediateSoftwareVersion;
        private ProductType mType;
        private bool mBetaChanged;
        /// <summary>
        /// These flags are set by the Nickname, Registered and Beta setters even when the value is
        /// unchanged, and cleared only by ResetChanged.
        /// </summary>
        private bool mRegisteredChanged;
        private bool mNicknameChanged;
        private string mPendingVersion;

        private DateTime mRegisteredDate;
        private DateTime mLastUseDate;

        public string UniqueName
        {
            // The type's model plus the serial, so model "X1" and serial "123" give "X1 123".
            // ProductType must be set before this is read.
            get { return string.Format("{0} {1}", ProductType.Model, Serial); }
        }

        public DateTime DateRegistered
        {
            get { return mRegisteredDate; }
            set { mRegisteredDate = value; OnPropertyChanged("DateRegistered"); }
        }

        public DateTime DateLastUsed
        {
            get { return mLastUseDate; }
            set { mLastUseDate = value; OnPropertyChanged("DateLastUsed"); }
        }

        public string Serial
        {
            get { return mSerial; }
            set { mSerial = value; OnPropertyChanged("Serial"); }
        }

        public string Nickname
        {
            get { return mNickname; }
            set { mNickname = value; mNicknameChanged = true; OnPropertyChanged("Nickname"); }
        }

        public string SoftwareVersion
        {
            get
            {
                return mSoftwareVersion;
            }
            set
            {
                mSoftwareVersion = value;
                OnPropertyChanged("SoftwareVersion");
                OnPropertyChanged("SoftwareUpToDate");
            }
        }

        public string LatestSoftwareVersion
        {
            get
            {
                // When no latest version is stored, the getter copies the type's version in
                // through the setter. So the first read can raise change events and update the
                // type's DisplaySoftwareVersion.
                if (string.IsNullOrEmpty(mLatestSoftwareVersion) && ProductType != null && !string.IsNullOrEmpty(ProductType.SoftwareVersion))
                {
                    LatestSoftwareVersion = ProductType.SoftwareVersion;
                }
                return mLatestSoftwareVersion;
            }
            set
            {
                mLatestSoftwareVersion = value;
                if (ProductType != null)
                {
                    // Forwarded to the type, whose DisplaySoftwareVersion setter keeps a value
                    // only if it is not ordinally lower than the one it holds.
                    ProductType.DisplaySoftwareVersion = value;
                }
                OnPropertyChanged("LatestSoftwareVersion");
                OnPropertyChanged("SoftwareUpToDate");
                OnPropertyChanged("NextSoftwareVersion");
            }
        }

        public string PendingVersion
        {
            get { return mPendingVersion; }
            set
            {
                mPendingVersion = value;
                OnPropertyChanged("PendingVersion");
                // A new pending version can change UpdatePending, so the status and next-version
                // bindings are refreshed as well.
                OnPropertyChanged("SoftwareVersionStatus");
                OnPropertyChanged("NextSoftwareVersion");
            }
        }

        public string IntermediateSoftwareVersion
        {
            get { return mIntermediateSoftwareVersion; }
            set
            {
                mIntermediateSoftwareVersion = value;
                OnPropertyChanged("IntermediateVersion");
                OnPropertyChanged("SoftwareVersionStatus");
            }
        }

        public string NextSoftwareVersion
        {
            get
            {
                if (UpdatePending)
                {
                    return mPendingVersion;
                }

                // Reads the field directly, so unlike LatestSoftwareVersion this does not trigger
                // the lazy fill from the type.
                return mLatestSoftwareVersion;
            }
        }

        public bool UpdatePending
        {
            get
            {
                // Pending when a pending version is set and CompareVersions(pending, latest) does
                // not return SecondIsGreater.
                return !string.IsNullOrEmpty(mPendingVersion) &&
                        !(ProductVersion.CompareVersions(PendingVersion, LatestSoftwareVersion) == ProductVersion.VersionCompareResult.SecondIsGreater);
            }
        }

        public bool HasUpdate
        {
            // Reading LatestSoftwareVersion here can trigger its lazy fill from the type.
            get { return !string.IsNullOrEmpty(LatestSoftwareVersion); }
        }

        public bool SoftwareUpToDate
        {
            get
            {
                bool bValue = false;
                // True unless CompareVersions(installed, latest) returns SecondIsGreater. How
                // empty versions compare is decided inside ProductVersion.
                if (ProductVersion.CompareVersions(SoftwareVersion, LatestSoftwareVersion) != ProductVersion.VersionCompareResult.SecondIsGreater)
                {
                    bValue = true;
                }

                return bValue;
            }
        }

        public SoftwareStatus SoftwareVersionStatus
        {
            get
            {                
                // Checked in order: pending, then out of date, then current. With an update
                // pending and intermediate "1.5", the result is PendingIntermediate whatever is
                // installed. With nothing pending, an out-of-date install and intermediate "1.5"
                // against latest "2.0", it is OutOfDateAndIntermediate, while intermediate "2.0"
                // against latest "2.0" gives plain OutOfDate.
                if (UpdatePending)
                {
                    if (!string.IsNullOrEmpty(IntermediateSoftwareVersion))
                    {
                        return SoftwareStatus.PendingIntermediate;
                    }

                    return SoftwareStatus.Pending;
                }

                if (!SoftwareUpToDate)
                {
                    if (!string.IsNullOrEmpty(IntermediateSoftwareVersion) &&
                        (IntermediateSoftwareVersion.ToLower() != LatestSoftwareVersion.ToLower()))
                    {
                        return SoftwareStatus.OutOfDateAndIntermediate;
                    }

                    return SoftwareStatus.OutOfDate;
                }

                return SoftwareStatus.Current;
            }
        }

        public bool Registered
        {
            get { return mRegistered; }
            set { mRegistered = value; mRegisteredChanged = true; OnPropertyChanged("Registered"); }
        }

        public bool Beta
        {
            get { return mBeta; }
            set { mBeta = value; mBetaChanged = true; OnPropertyChanged("Beta"); }
        }

        public ProductType ProductType
        {
            get { return mType; }
            set { mType = value; OnPropertyChanged("ProductType"); }
        }

        public bool BetaChanged
        {
            get { return mBetaChanged; }
        }

        public bool RegisteredChanged
        {
            get { return mRegisteredChanged; }
        }

        public bool NicknameChanged
        {
            get { return mNicknameChanged; }
        }
        

        /// <summary>
        /// Takes the latest version from the type, so type must not be null. Installed and
        /// intermediate versions start empty and both dates start at DateTime.MinValue.
        /// </summary>
        public Product(string serial, string nick, ProductType type)
        {
            mSerial = serial;
            mNickname = nick;
            mType = type;

            mBeta = false;
            mRegistered = false;

            mSoftwareVersion = String.Empty;
            mIntermediateSoftwareVersion = String.Empty;

            mLatestSoftwareVersion = type.SoftwareVersion;
            mRegisteredDate = DateTime.MinValue;
            mLastUseDate = DateTime.MinValue;

            ResetChanged();
        }

        public Product(string serial, string nick, string softwareversion, 
            string latestswversion, ProductType type)
        {
            mSerial = serial;
            mNickname = nick;
            mType = type;

            mBeta = false;
            mRegistered = false;
            mRegisteredDate = DateTime.MinValue;
            mLastUseDate = DateTime.MinValue;

            mSoftwareVersion = softwareversion;
            mLatestSoftwareVersion = latestswversion;

            mIntermediateSoftwareVersion = String.Empty;

            ResetChanged();
        }  

        /// <summary>
        /// Serial, nickname and latest version stay null here, and LatestSoftwareVersion fills
        /// itself from the type on first read.
        /// </summary>
        public Product(ProductType type)
        {
            mType = type;

            mBeta = false;
            mRegistered = false;
            mSoftwareVersion = String.Empty;
            mRegisteredDate = DateTime.MinValue;
            mIntermediateSoftwareVersion = String.Empty;
            mLastUseDate = DateTime.MinValue;
            ResetChanged();
        }

        /// <summary>
        /// Leaves every field at its default, including a null ProductType, so UniqueName needs
        /// ProductType set first.
        /// </summary>
        public Product()
        { }

        /// <summary>
        /// Starts change tracking afresh. The constructors call it after assigning fields directly,
        /// which never sets the flags.
        /// </summary>
        public void ResetChanged()
        {
            mBetaChanged = false;
            mRegisteredChanged = false;
            mNicknameChanged = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

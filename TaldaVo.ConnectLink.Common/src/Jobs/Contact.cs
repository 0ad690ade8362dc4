using System;
using System.Text;

namespace TaldaVo.ConnectLink.Common.Jobs
{
    /// <summary>
    /// A person or company (customer, inspector or the registered user), with four addresses.
    /// The contact type and default address are kept in the metadata.
    /// </summary>
    public class Contact : DatabaseItem
    {
        public static class Keys
        {
            public const string ContactType = "ContactType";
            public const string DefaultAddress = "DefaultAddress";
        }

        private string mTitle = "";
        private string mFirstName = "";
        private string mLastName = "";
        private string mCompany = "";
        private string mEmailAddress = "";
        private string mWebAddress = "";
        private string mHomeNumber = "";
        private string mBusinessNumber = "";
        private string mMobileNumber = "";
        private string mFaxNumber = "";
        private Address mAddress;
        private Address mBusinessAddress;
        private Address mBillingAddress;
        private Address mOtherAddress;
        private MetaData mMetaData;
        private string mHash = string.Empty;

        public Contact()
            : this(InvalidId, Guid.NewGuid(), "", "", "", "", "", "", "", "", "", "", new Address(), new Address(), new Address(), new Address(), "")
        {
        }

        public Contact(long itemId, Guid uniqueId, string title, string firstName, string lastName, string company,
            string emailAddress, string webAddress, string homeNumber, string businessNumber, string mobileNumber,
            string faxNumber, Address address, Address businessAddress, Address billingAddress, Address otherAddress,
            string metaData)
            : base(itemId, uniqueId)
        {
            mTitle = title ?? "";
            mFirstName = firstName ?? "";
            mLastName = lastName ?? "";
            mCompany = company ?? "";
            mEmailAddress = emailAddress ?? "";
            mWebAddress = webAddress ?? "";
            mHomeNumber = homeNumber ?? "";
            mBusinessNumber = businessNumber ?? "";
            mMobileNumber = mobileNumber ?? "";
            mFaxNumber = faxNumber ?? "";
            mMetaData = new MetaData(metaData);
            Address = address ?? new Address();
            BusinessAddress = businessAddress ?? new Address();
            BillingAddress = billingAddress ?? new Address();
            OtherAddress = otherAddress ?? new Address();
            mAddress.AddressType = AddressType.Home;
            mBusinessAddress.AddressType = AddressType.Business;
            mBillingAddress.AddressType = AddressType.Billing;
            mOtherAddress.AddressType = AddressType.Other;
        }

        public string Title { get { return mTitle; } set { Set(ref mTitle, value, "Title"); } }
        public string FirstName { get { return mFirstName; } set { Set(ref mFirstName, value, "FirstName", "FullName", "SortFullName"); } }
        public string LastName { get { return mLastName; } set { Set(ref mLastName, value, "LastName", "FullName", "SortFullName"); } }
        public string Company { get { return mCompany; } set { Set(ref mCompany, value, "Company", "FullName", "SortFullName"); } }
        public string EmailAddress { get { return mEmailAddress; } set { Set(ref mEmailAddress, value, "EmailAddress"); } }
        public string WebAddress { get { return mWebAddress; } set { Set(ref mWebAddress, value, "WebAddress"); } }
        public string HomeNumber { get { return mHomeNumber; } set { Set(ref mHomeNumber, value, "HomeNumber"); } }
        public string BusinessNumber { get { return mBusinessNumber; } set { Set(ref mBusinessNumber, value, "BusinessNumber"); } }
        public string MobileNumber { get { return mMobileNumber; } set { Set(ref mMobileNumber, value, "MobileNumber"); } }
        public string FaxNumber { get { return mFaxNumber; } set { Set(ref mFaxNumber, value, "FaxNumber"); } }

        public Address Address { get { return mAddress; } set { SetAddress(ref mAddress, value, "Address"); } }
        public Address BusinessAddress { get { return mBusinessAddress; } set { SetAddress(ref mBusinessAddress, value, "BusinessAddress"); } }
        public Address BillingAddress { get { return mBillingAddress; } set { SetAddress(ref mBillingAddress, value, "BillingAddress"); } }
        public Address OtherAddress { get { return mOtherAddress; } set { SetAddress(ref mOtherAddress, value, "OtherAddress"); } }

        public MetaData MetaData
        {
            get { return mMetaData; }
        }

        public string HashString
        {
            get { return mHash; }
        }

        public ContactType ContactType
        {
            get { return GetValue(mMetaData, Keys.ContactType, ContactType.Residential); }
            set { UpdateDataItemValue(mMetaData, Keys.ContactType, value); }
        }

        /// <summary>
        /// Which of the four addresses is the contact's main one (Home unless set).
        /// </summary>
        public AddressType DefaultAddress
        {
            get { return GetValue(mMetaData, Keys.DefaultAddress, AddressType.Home); }
            set
            {
                UpdateDataItemValue(mMetaData, Keys.DefaultAddress, value);
                OnPropertyChanged("SelectedAddress");
            }
        }

        public Address SelectedAddress
        {
            get
            {
                switch (DefaultAddress)
                {
                    case AddressType.Business:
                        return mBusinessAddress;
                    case AddressType.Billing:
                        return mBillingAddress;
                    case AddressType.Other:
                        return mOtherAddress;
                    default:
                        return mAddress;
                }
            }
        }

        /// <summary>
        /// The selected address as one line (street, city, state, postal code, country), as a map
        /// looks a place up.
        /// </summary>
        public string AddressString
        {
            get { return SelectedAddress.ToString("{1}, {2}, {3} {4}, {5}"); }
        }

        /// <summary>
        /// True for the default contact: the one that the preferences name (DefaultUserGuid).
        /// </summary>
        public bool IsDefault
        {
            get { return UniqueId != Guid.Empty && UniqueId == Utilities.SystemData.Preferences.DefaultUserGuid; }
        }

        /// <summary>
        /// "First Last", or the company when both names are empty.
        /// </summary>
        public string FullName
        {
            get
            {
                string name = string.Format("{0} {1}", mFirstName, mLastName).Trim();
                return name.Length > 0 ? name : mCompany;
            }
        }

        /// <summary>
        /// "Last, First" for sorted lists, or the company when both names are empty.
        /// </summary>
        public string SortFullName
        {
            get
            {
                if (string.IsNullOrEmpty(mLastName))
                    return string.IsNullOrEmpty(mFirstName) ? mCompany : mFirstName;
                return string.IsNullOrEmpty(mFirstName) ? mLastName : string.Format("{0}, {1}", mLastName, mFirstName);
            }
        }

        public void GetHash()
        {
            mHash = HashGenerator.GetSHA1Hash(HashGenerator.GetMD5Hash(ToHashString()));
        }

        public string ToHashString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}", mTitle, mFirstName, mLastName, mCompany,
                mEmailAddress, mWebAddress, mHomeNumber, mBusinessNumber, mMobileNumber, mFaxNumber);
            foreach (Address address in new[] { mAddress, mBusinessAddress, mBillingAddress, mOtherAddress })
                sb.Append(';').Append(address.ToHashString());
            return sb.ToString();
        }

        /// <summary>
        /// True when every text field and every address is blank.
        /// </summary>
        public bool EqualsEmpty()
        {
            return mTitle == "" && mFirstName == "" && mLastName == "" && mCompany == "" && mEmailAddress == "" &&
                   mWebAddress == "" && mHomeNumber == "" && mBusinessNumber == "" && mMobileNumber == "" &&
                   mFaxNumber == "" && mAddress.EqualsEmpty() && mBusinessAddress.EqualsEmpty() &&
                   mBillingAddress.EqualsEmpty() && mOtherAddress.EqualsEmpty();
        }

        public bool IsNullOrEmpty()
        {
            return IsNullOrEmpty(this);
        }

        public static bool IsNullOrEmpty(Contact contact)
        {
            return contact == null || contact.EqualsEmpty();
        }

        /// <summary>
        /// Copies the values (not the ids) of another contact and of its addresses into this one,
        /// keeping this contact's address instances.
        /// </summary>
        public void CopyValuesFrom(Contact other)
        {
            if (other == null)
                return;

            Title = other.mTitle;
            FirstName = other.mFirstName;
            LastName = other.mLastName;
            Company = other.mCompany;
            EmailAddress = other.mEmailAddress;
            WebAddress = other.mWebAddress;
            HomeNumber = other.mHomeNumber;
            BusinessNumber = other.mBusinessNumber;
            MobileNumber = other.mMobileNumber;
            FaxNumber = other.mFaxNumber;
            mAddress.CopyValuesFrom(other.mAddress);
            mBusinessAddress.CopyValuesFrom(other.mBusinessAddress);
            mBillingAddress.CopyValuesFrom(other.mBillingAddress);
            mOtherAddress.CopyValuesFrom(other.mOtherAddress);
            mMetaData.CopyValuesFrom(other.mMetaData);
            mHash = other.mHash;
            OnPropertyChanged("MetaData");
        }

        public override string ToString()
        {
            return FullName;
        }

        private void Set(ref string field, string value, params string[] names)
        {
            UpdateProperty(ref field, value ?? "", names);
        }

        private void SetAddress(ref Address field, Address value, string name)
        {
            if (field == value)
                return;
            if (field != null)
                field.PropertyChanged -= address_PropertyChanged;
            field = value;
            if (field != null)
                field.PropertyChanged += address_PropertyChanged;
            OnPropertyChanged(name);
        }

        private void address_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(sender == mAddress ? "Address" : sender == mBusinessAddress ? "BusinessAddress" :
                sender == mBillingAddress ? "BillingAddress" : "OtherAddress");
        }
    }
}

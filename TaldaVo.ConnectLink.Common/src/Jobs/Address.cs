/*
 * Holds one postal address (type, street, city, state, postal code, country, latitude, longitude)
 * plus a metadata bag that also stores the static map settings, and announces property changes
 * through the base class's OnPropertyChanged. Values enter either through the property setters,
 * which raise notifications, or through the all-values constructor, which writes fields directly
 * and raises none. SyncAddress links two instances so an edit to either is mirrored to the other,
 * with mSyncing stopping the echo. Equality and emptiness look only at the type and text fields,
 * while the hash covers all eight core values joined by commas.
 */
using System;
using System.Text;
using TaldaVo.ConnectLink.Common.Mapping;

namespace TaldaVo.ConnectLink.Common.Jobs
{
    /// <summary>
    /// Address data class.
    /// </summary>
    public class Address : DatabaseItem
    {
        /// <summary>
        /// Names of entries in the metadata bag; Map is the entry the Map property writes the
        /// StaticMap under and reads it back from.
        /// </summary>
        public static class Keys
        {
            public const string Map = "Map";
        }

        /// <summary>
        /// Starts as InvalidId; only the all-values constructor or the ContactId setter changes it.
        /// </summary>
        private long mContactId = InvalidId;
        private Guid mContactUniqueId = Guid.Empty;

        private AddressType mAddressType;
        private string mStreet;
        private string mCity;
        private string mState;
        private string mPostalCode;
        private string mCountry;
        private double mLatitude;
        private double mLongitude;

        /// <summary>
        /// Cached hash text, recomputed only by GetHash, so after edits HashString keeps the old
        /// value until GetHash runs again.
        /// </summary>
        private string mHash;
        /// <summary>
        /// Linked partner for two-way syncing; mSyncing is set while one side is being pushed into
        /// the other so the resulting change event does not bounce back.
        /// </summary>
        private Address mSyncAddress;
        private bool mSyncing;
        private MetaData mMetaData;
        /// <summary>
        /// Built lazily from metadata by the Map getter; null means the next read reloads it.
        /// </summary>
        private StaticMap mStaticMap;

        /// <summary>
        /// Creates a new Address object.
        /// </summary>
        public Address() : base(InvalidId, Guid.NewGuid())
        {
            mMetaData = new MetaData();
            SetDefaults();
        }

        /// <summary>
        /// Copy cstor
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="uniqueId"></param>
        public Address(Int64 itemId, Guid uniqueId)
            : base(itemId, uniqueId)
        {
            mMetaData = new MetaData();
            SetDefaults();
        }

        /// <summary>
        /// CTor takes all values
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="uniqueId"></param>
        /// <param name="contactId"></param>
        /// <param name="addressType"></param>
        /// <param name="street"></param>
        /// <param name="city"></param>
        /// <param name="state"></param>
        /// <param name="postalCode"></param>
        /// <param name="country"></param>
        /// <param name="latitude"></param>
        /// <param name="longitude"></param>
        /// <param name="metaData"></param>
        public Address(Int64 itemId, Guid uniqueId,
            Int64 contactId, AddressType addressType,
            String street, String city, String state,
            String postalCode, String country,
            Double latitude, Double longitude,
            string metaData)
            : base(itemId, uniqueId)
        {
            // Fields are assigned directly, so no notifications fire, mHash stays null rather than
            // empty, and the map is not loaded until Map is first read.
            mContactId = contactId;
            mAddressType = addressType;
            mStreet = street;
            mCity = city;
            mState = state;
            mPostalCode = postalCode;
            mCountry = country;
            mLatitude = latitude;
            mLongitude = longitude;
            mMetaData = new MetaData(metaData);
        }

        public void SetDefaults()
        {
            // Each value goes through its property, so each one that differs raises a
            // notification; the country comes from the user's region rather than being left empty.
            AddressType = AddressType.Home;

            Street = "";
            City = "";
            State = "";
            PostalCode = "";
            Country = Utilities.GetUserRegion();
            Latitude = 0.0;
            Longitude = 0.0;
            Map = new StaticMap();
            mMetaData.Clear();
            mHash = string.Empty;
        }

        public bool IsNullOrEmpty()
        {
            return IsNullOrEmpty(this);
        }

        public string HashString
        {
            get
            {
                return mHash;
            }
        }

        /// <summary>
        /// This must be rethought.  You should be able to have an address that only has a meta data or latitude/longitude, at least.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static bool IsNullOrEmpty(Address address)
        {
            if (address == null)
            {
                return true; // fails.
            }

            // Builds a default address of the same type and compares with Equals, so any address
            // whose street, city, state and postal code are empty and whose country equals the
            // user region counts as empty, whatever its coordinates or metadata; an address with
            // only coordinates set returns true.
            Address a = new Address()
            {
                AddressType = address.AddressType
            };
            if (address.Equals(a))
            {
                return true;
            }

            return false;
        }

        public void GetHash()
        {
            // The MD5 result of ToHashString is fed to SHA-1, and that result is cached for
            // HashString.
            mHash = HashGenerator.GetSHA1Hash(HashGenerator.GetMD5Hash(ToHashString()));
        }

        /// <summary>
        /// Copies values from other MemberAddress.
        /// </summary>
        /// <param name="other"></param>
        public void CopyValuesFrom(Address other)
        {
            if (other == null)
            {
                return;
            }

            // Goes through the setters, so each differing value raises a notification and, while a
            // sync partner is attached, is also pushed on to that partner.
            AddressType = other.mAddressType;
            Street = other.mStreet;
            City = other.mCity;
            State = other.mState;
            PostalCode = other.mPostalCode;
            Country = other.mCountry;
            Latitude = other.mLatitude;
            Longitude = other.mLongitude;
            // Values are copied into this address's own MetaData object, since MetaData has no
            // setter to replace the reference.
            MetaData.CopyValuesFrom(other.mMetaData);
            Map = other.Map;
            // Copied rather than recomputed, so HashString matches the other address's cached
            // value.
            mHash = other.HashString;
            // Raised by hand because the metadata changed in place and no setter announces it.
            OnPropertyChanged("MetaData");
        }

        /// <summary>
        /// Compares the this instance with address fields passed in and returns true if they are equal
        /// </summary>
        public bool Equals(Address a)
        {
            if (a == null)
            {
                return false;
            }

            // Compares type and the five text fields with ordinal string equality; latitude,
            // longitude, metadata, map and ids are ignored, so two addresses with the same text at
            // different coordinates are equal. This overload does not override object.Equals.
            if (a.mAddressType != mAddressType)
            {
                return false;
            }

            if (a.mStreet != mStreet)
            {
                return false;
            }

            if (a.mCity != mCity)
            {
                return false;
            }

            if (a.mState != mState)
            {
                return false;
            }

            if (a.mPostalCode != mPostalCode)
            {
                return false;
            }

            if (a.mCountry != mCountry)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares the this instance with address fields passed in and returns true if they are all empty.
        /// </summary>
        public bool EqualsEmpty()
        {
            // Only street, city, state and postal code are checked; country and type are ignored.
            // A null field is not equal to string.Empty, so text left null by the all-values
            // constructor makes this return false.
            if (mStreet != string.Empty)
            {
                return false;
            }
            if (mCity != string.Empty)
            {
                return false;
            }
            if (mState != string.Empty)
            {
                return false;
            }
            if (mPostalCode != string.Empty)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Standard ToString for an Address object.
        /// </summary>
        /// <returns>Returns the string version of an address object.</returns>
        public override String ToString()
        {
            // Layout follows the format string in the user's preferences.
            return ToString(Utilities.SystemData.Preferences.AddressFormatString);
        }

        /// <summary>
        /// Returns a formatted address given the format string passed in.
        /// </summary>
        /// <param name="addressFormat"></param>
        /// <returns></returns>
        public String ToString(String addressFormat)
        {
            try
            {
                // Only a capacity estimate for the builder; a longer result still formats. A null
                // format throws here and is reported by the catch below.
                int size = addressFormat.Length + GetLength(mAddressType.ToString()) +
                           GetLength(mStreet) + GetLength(mCity) + GetLength(mState) + GetLength(mPostalCode) +
                           GetLength(mCountry) + 10;

                StringBuilder sb = new StringBuilder(size * 2);
                // Placeholder indices: {0} type, {1} street, {2} city, {3} state, {4} postal code,
                // {5} country, {6} latitude, {7} longitude.
                sb.AppendFormat(addressFormat, mAddressType, mStreet, mCity, mState, mPostalCode, mCountry,
                    mLatitude, mLongitude);
                string ret = sb.ToString();
                // A result made only of separators and whitespace means every field used was
                // empty, so it collapses to an empty string.
                if (ret.Trim(' ', ',', '\r', '\n', '\t').Length == 0)
                {
                    ret = String.Empty;
                }

                // Only trailing separators are removed: format "{1}, {2}, {3}" with street "",
                // city "Oslo" and state "" gives ", Oslo, ", which becomes ", Oslo", keeping the
                // leading comma.
                ret = ret.TrimEnd(',', ' ', '\r', '\n');
                return ret;
            }
            catch (Exception e)
            {
                // A malformed format, such as an index above {7}, yields the exception message in
                // angle brackets instead of throwing.
                return string.Format("<{0}>", e.Message);
            }
        }

        public String ToHashString()
        {
            int size = GetLength(mStreet) + GetLength(mAddressType.ToString()) +
                       GetLength(mStreet) + GetLength(mCity) + GetLength(mState) + GetLength(mPostalCode) +
                       GetLength(mCountry) + 10;

            StringBuilder sb = new StringBuilder(size * 2);
            // Fixed layout of all eight values, so coordinates affect the hash even though Equals
            // ignores them; a Home address with only city "Oslo", empty country and zero
            // coordinates gives "Home,,Oslo,,,,0,0".
            sb.AppendFormat("{0},{1},{2},{3},{4},{5},{6},{7}",
                mAddressType, mStreet, mCity,
                mState, mPostalCode, mCountry,
                mLatitude, mLongitude);
            string ret = sb.ToString();
            if (ret.Trim(' ', ',', '\r', '\n', '\t').Length == 0)
            {
                ret = String.Empty;
            }

            ret = ret.TrimEnd(',', ' ', '\r', '\n');
            return ret;
        }

        private Int32 GetLength(string st)
        {
            // Treats null like empty so the capacity sums never dereference null.
            if (!string.IsNullOrEmpty(st))
            {
                return st.Length;
            }

            return 0;
        }

        #region Syncing code

        public Address SyncAddress
        {
            get
            {
                return mSyncAddress;
            }
            set
            {
                // Reassigning the same partner does nothing, avoiding a second copy and double
                // subscription.
                if (mSyncAddress == value)
                {
                    return;
                }

                // Both handlers are detached from the old partner first, otherwise it would keep
                // sending and receiving edits.
                if (mSyncAddress != null)
                {
                    PropertyChanged -= m_syncThem_PropertyChanged;
                    mSyncAddress.PropertyChanged -= mSyncAddress_PropertyChanged;
                }

                mSyncAddress = value;
                if (mSyncAddress != null)
                {
                    // Values are copied before the handlers are attached, so this initial copy is
                    // not echoed back to the partner.
                    CopyValuesFrom(mSyncAddress);
                    PropertyChanged += m_syncThem_PropertyChanged;
                    mSyncAddress.PropertyChanged += mSyncAddress_PropertyChanged;
                }
            }
        }

        private void UpdateAddressFromAddress(Address changed, Address update, string propName)
        {
            // Only these eight properties are mirrored; changes to Map, MetaData or ContactId are
            // not passed between partners. Each assignment goes through the target's setter and so
            // raises the target's change event, which the mSyncing check absorbs.
            if (propName == nameof(AddressType))
            {
                update.AddressType = changed.AddressType;
            }

            else if (propName == nameof(Street))
            {
                update.Street = changed.Street;
            }

            else if (propName == nameof(City))
            {
                update.City = changed.City;
            }

            else if (propName == nameof(State))
            {
                update.State = changed.State;
            }

            else if (propName == nameof(PostalCode))
            {
                update.PostalCode = changed.PostalCode;
            }

            else if (propName == nameof(Country))
            {
                update.Country = changed.Country;
            }

            else if (propName == nameof(Latitude))
            {
                update.Latitude = changed.Latitude;
            }

            else if (propName == nameof(Longitude))
            {
                update.Longitude = changed.Longitude;
            }
        }

        private void m_syncThem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Pushing into the partner raises the partner's PropertyChanged, whose handler on this
            // instance sees the flag and returns, so one edit crosses exactly once.
            if (mSyncing)
            {
                return;
            }

            mSyncing = true;
            UpdateAddressFromAddress(this, mSyncAddress, e.PropertyName);
            mSyncing = false;
        }

        private void mSyncAddress_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (mSyncing)
            {
                return;
            }

            mSyncing = true;
            UpdateAddressFromAddress(mSyncAddress, this, e.PropertyName);
            mSyncing = false;
        }

        #endregion Syncing code

        private void mStaticMap_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Relays these four map settings as a change of Map on this address, so bindings on
            // Map refresh when the map display options change.
            if (e.PropertyName == nameof(StaticMap.Type) || e.PropertyName == "ShowMap" ||
                e.PropertyName == "ZoomLevel" || e.PropertyName == nameof(StaticMap.ShowDetails))
            {
                OnPropertyChanged("Map");
            }
        }

        public Int64 ContactId
        {
            get { return mContactId; }
            set
            {
                if (value == mContactId)
                {
                    return;
                }

                mContactId = value;
                OnPropertyChanged("ContactId");
            }
        }

        /// <summary>
        /// Unlike the other properties, no equality check and no change notification.
        /// </summary>
        public Guid ContactUniqueId
        {
            get { return mContactUniqueId; }
            set
            {
                mContactUniqueId = value;
            }
        }

        public AddressType AddressType
        {
            get { return mAddressType; }
            set
            {
                if (value == mAddressType)
                {
                    return;
                }

                mAddressType = value;
                OnPropertyChanged("AddressType");
            }
        }

        public string Street
        {
            get { return mStreet; }
            set
            {
                if (value == mStreet)
                {
                    return;
                }

                // Null is stored as an empty string.
                mStreet = value ?? "";
                OnPropertyChanged("Street");
            }
        }

        public string City
        {
            get { return mCity; }
            set
            {
                if (value == mCity)
                {
                    return;
                }

                mCity = value ?? "";
                OnPropertyChanged("City");
            }
        }

        public string State
        {
            get { return mState; }
            set
            {
                if (value == mState)
                {
                    return;
                }

                mState = value ?? "";
                OnPropertyChanged("State");
            }
        }

        public string PostalCode
        {
            get { return mPostalCode; }
            set
            {
                if (value == mPostalCode)
                {
                    return;
                }

                mPostalCode = value ?? "";
                OnPropertyChanged("PostalCode");
            }
        }

        public string Country
        {
            get { return mCountry; }
            set
            {
                if (value == mCountry)
                {
                    return;
                }

                mCountry = value ?? "";
                OnPropertyChanged("Country");
            }
        }

        public Double Latitude
        {
            get { return mLatitude; }
            set
            {
                if (value == mLatitude)
                {
                    return;
                }

                mLatitude = value;
                OnPropertyChanged(nameof(Latitude));
            }
        }

        public Double Longitude
        {
            get { return mLongitude; }
            set
            {
                if (value == mLongitude)
                {
                    return;
                }

                mLongitude = value;
                OnPropertyChanged(nameof(Longitude));
            }
        }

        public StaticMap Map
        {
            get
            {
                if (mStaticMap == null)
                {
                    // Lazily read from metadata, and the change handler is hooked on the read
                    // that loads it.
                    mStaticMap = GetValue(mMetaData, Keys.Map, new StaticMap());
                    mStaticMap.PropertyChanged += mStaticMap_PropertyChanged;
                }

                return mStaticMap;
            }
            set
            {
                // The cached instance is dropped, so the next read loads the assigned map.
                if (mStaticMap != null)
                {
                    mStaticMap.PropertyChanged -= mStaticMap_PropertyChanged;
                    mStaticMap = null;
                }

                // The map is stored in the metadata bag under Keys.Map instead of in a field of
                // its own.
                UpdateDataItemValue(mMetaData, Keys.Map, value);
                OnPropertyChanged("Map");
            }
        }

        public MetaData MetaData
        {
            // Read-only reference; callers change the metadata in place, and this class raises no
            // notification for that on its own.
            get { return mMetaData; }
        }
    }
}

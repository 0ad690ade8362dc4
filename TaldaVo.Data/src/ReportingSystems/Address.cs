using System;
using System.Runtime.Serialization;
using TaldaVo.Common;

namespace TaldaVo.Data.ReportingSystems
{
    /// <summary>
    ///     A type that specifies an address.
    /// </summary>
    [Serializable]
    public class Address : ISerializable, IValidation
    {
        /// <summary>
        /// Street lines allow up to 100 characters; city, state and country allow up to 50.
        /// Validate enforces these limits.
        /// </summary>
        private const int MAX_ADDRESS_LENGTH = 100;
        private const int MAX_CITY_STATE_COUNTRY_LENGTH = 50;

        /// <summary>
        ///     The version of this class.
        /// </summary>
        private const int VERSION = 1;

        /// <summary>
        ///     The name of the city.
        /// </summary>
        private string m_city;

        /// <summary>
        ///     The name of the country.
        /// </summary>
        private string m_country;

        /// <summary>
        ///     The state or territory.
        /// </summary>
        private string m_state;

        /// <summary>
        ///     The first line of the street address.
        /// </summary>
        private string m_streetAddress1;

        /// <summary>
        ///     The second line of the street address.
        /// </summary>
        private string m_streetAddress2;

        #region Constructors

        /// <summary>
        ///     Instantiates an <see cref="Address" />.
        /// </summary>
        public Address()
        {
            // Every field starts at the InvalidString marker. Validate treats that value as "not
            // set" for City, Country and StreetAddress1.
            m_city = GeneralUtilities.InvalidString;
            m_state = GeneralUtilities.InvalidString;
            m_country = GeneralUtilities.InvalidString;
            m_streetAddress1 = GeneralUtilities.InvalidString;
            m_streetAddress2 = GeneralUtilities.InvalidString;
        }

        /// <summary>
        ///     Instantiates an <see cref="Address" />.
        /// </summary>
        /// <param name="streetAddress1">The first line of the street address.</param>
        /// <param name="streetAddress2">The second line of the street address.</param>
        /// <param name="city">The name of the city.</param>
        /// <param name="state">The name of the state.</param>
        /// <param name="country">The name of the country.</param>
        public Address(string streetAddress1, string streetAddress2, string city, string state, string country)
        {
            // Arguments go through GetStringValue, just as the property setters do, so values from
            // the constructor and from the setters are normalised the same way.
            m_streetAddress1 = GeneralUtilities.GetStringValue(streetAddress1);
            m_streetAddress2 = GeneralUtilities.GetStringValue(streetAddress2);
            m_city = GeneralUtilities.GetStringValue(city);
            m_state = GeneralUtilities.GetStringValue(state);
            m_country = GeneralUtilities.GetStringValue(country);
        }

        /// <summary>
        ///     Instantiates an Address.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" />.</param>
        /// <param name="context">The <see cref="StreamingContext" />.</param>
        public Address(SerializationInfo info, StreamingContext context)
        {
            // The version is read but not yet used to branch. Every field is read from version 1
            // names, so renaming a key breaks data that was already serialised.
            int version = info.GetInt32("AddressVersion");
            m_streetAddress1 = info.GetString("StreetAddress1");
            m_streetAddress2 = info.GetString("StreetAddress2");
            m_city = info.GetString("City");
            m_state = info.GetString("State");
            m_country = info.GetString("Country");
        }

        #endregion

        /// <summary>
        ///     Gets the maximum length of a street address line.
        /// </summary>
        public static int MaximumStreetAddressLength => MAX_ADDRESS_LENGTH;

        /// <summary>
        /// Returns the shared 50-character limit for city, state and country.
        /// </summary>
        public static int Length => MAX_CITY_STATE_COUNTRY_LENGTH;

        /// <summary>
        ///     Gets the maximum length of a country name.
        /// </summary>
        public static int MaximumCountryLength => MAX_CITY_STATE_COUNTRY_LENGTH;

        /// <summary>
        /// Same 50-character limit as City and Country.
        /// </summary>
        public static int MaximumStateLength => MAX_CITY_STATE_COUNTRY_LENGTH;

        /// <summary>
        ///     Gets or sets the name of the city.
        /// </summary>
        public string City
        {
            get => m_city;
            set => m_city = GeneralUtilities.GetStringValue(value);
        }

        /// <summary>
        ///     Gets or sets the name of the country.
        /// </summary>
        public string Country
        {
            get => m_country;
            set => m_country = GeneralUtilities.GetStringValue(value);
        }

        /// <summary>
        ///     Gets or sets the state or territory.
        /// </summary>
        public string State
        {
            get => m_state;
            set => m_state = GeneralUtilities.GetStringValue(value);
        }

        /// <summary>
        ///     Gets or sets the first line of the street address.
        /// </summary>
        public string StreetAddress1
        {
            get => m_streetAddress1;
            set => m_streetAddress1 = GeneralUtilities.GetStringValue(value);
        }

        /// <summary>
        ///     Gets or sets the second line of the street address.
        /// </summary>
        public string StreetAddress2
        {
            get => m_streetAddress2;
            set => m_streetAddress2 = GeneralUtilities.GetStringValue(value);
        }

        /// <summary>
        /// Returns a new instance on each access, so callers can change it without affecting one
        /// another.
        /// </summary>
        public static Address Empty => new Address();

        /// <summary>
        ///     The method called when serializing a <see cref="Address" />.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" />.</param>
        /// <param name="context">The <see cref="StreamingContext" />.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The version number is written first so the deserialising constructor can tell
            // layouts apart. Raise VERSION whenever the set of keys changes.
            info.AddValue("AddressVersion", VERSION);

            info.AddValue("StreetAddress1", m_streetAddress1);
            info.AddValue("StreetAddress2", m_streetAddress2);
            info.AddValue("City", m_city);
            info.AddValue("State", m_state);
            info.AddValue("Country", m_country);
        }

        /// <summary>
        ///     Validates this address.
        /// </summary>
        /// <returns>A <see cref="ValidationResult" /> with the result.</returns>
        public ValidationResult Validate()
        {
            // City, Country and StreetAddress1 are required: the InvalidString marker counts as an
            // error, and the length check only runs once a value is set. StreetAddress2 and State
            // are optional and only have their length checked. All errors are Recoverable, and
            // every problem is collected rather than stopping at the first one.
            ValidationResult result = new ValidationResult("Address", "A type that specifies an address.");
            if (m_city == GeneralUtilities.InvalidString)
            {
                ValidationError error = new ValidationError("City", m_city, "The City is set to the default.")
                {
                    Severity = ErrorSeverity.Recoverable,
                    DeveloperMessage = "The City value has not been set.",
                    UserMessage = "The City value has not been set."
                };
                result.AddError(error);
            }
            else
            {
                if (m_city.Length > MAX_CITY_STATE_COUNTRY_LENGTH)
                {
                    ValidationError error = new ValidationError("City", m_city, "The maximum City length has been exceeded.")
                    {
                        Severity = ErrorSeverity.Recoverable,
                        DeveloperMessage = $"The City {m_city} exceeds the maximum allowable length of {MAX_CITY_STATE_COUNTRY_LENGTH} characters.",
                        UserMessage = $"The City {m_city} exceeds the maximum allowable length of {MAX_CITY_STATE_COUNTRY_LENGTH} characters."
                    };
                    result.AddError(error);
                }
            }

            if (m_country == GeneralUtilities.InvalidString)
            {
                ValidationError error = new ValidationError("Country", m_country, "The Country is set to the default.")
                {
                    Severity = ErrorSeverity.Recoverable,
                    DeveloperMessage = "The Country value has not been set.",
                    UserMessage = "The Country value has not been set."
                };
                result.AddError(error);
            }
            else
            {
                if (m_country.Length > MAX_CITY_STATE_COUNTRY_LENGTH)
                {
                    ValidationError error = new ValidationError("Country", m_country, "The maximum Country length has been exceeded.")
                    {
                        Severity = ErrorSeverity.Recoverable,
                        DeveloperMessage = $"The Country {m_country} exceeds the maximum allowable length of {MAX_CITY_STATE_COUNTRY_LENGTH} characters.",
                        UserMessage = $"The Country {m_country} exceeds the maximum allowable length of {MAX_CITY_STATE_COUNTRY_LENGTH} characters."
                    };
                    result.AddError(error);
                }
            }

            if (m_streetAddress1 == GeneralUtilities.InvalidString)
            {
                ValidationError error = new ValidationError("StreetAddress1", m_streetAddress1, "The StreetAddress1 value is set to the default.")
                {
                    Severity = ErrorSeverity.Recoverable,
                    DeveloperMessage = "The StreetAddress1 value has not been set.",
                    UserMessage = "The StreetAddress1 value has not been set."
                };
                result.AddError(error);
            }
            else
            {
                if (m_streetAddress1.Length > MAX_ADDRESS_LENGTH)
                {
                    ValidationError error = new ValidationError("StreetAddress1", m_streetAddress1, "The maximum StreetAddress1 length has been exceeded.")
                    {
                        Severity = ErrorSeverity.Recoverable,
                        DeveloperMessage = $"The StreetAddress1 {m_streetAddress1} exceeds the maximum allowable length of {MAX_ADDRESS_LENGTH} characters.",
                        UserMessage = $"The StreetAddress1 {m_streetAddress1} exceeds the maximum allowable length of {MAX_ADDRESS_LENGTH} characters."
                    };
                    result.AddError(error);
                }
            }

            // There is no default check here, so the InvalidString marker must fit within 100
            // characters or an untouched address would fail this check.
            if (m_streetAddress2.Length > MAX_ADDRESS_LENGTH)
            {
                ValidationError error = new ValidationError("StreetAddress2", m_streetAddress2, "The maximum StreetAddress2 length has been exceeded.")
                {
                    Severity = ErrorSeverity.Recoverable,
                    DeveloperMessage = $"The StreetAddress2 {m_streetAddress2} exceeds the maximum allowable length of {MAX_ADDRESS_LENGTH} characters.",
                    UserMessage = $"The StreetAddress2 {m_streetAddress2} exceeds the maximum allowable length of {MAX_ADDRESS_LENGTH} characters."
                };
                result.AddError(error);
            }

            // State is optional, so only its length is checked against the 50-character limit.
            if (m_state.Length > MAX_CITY_STATE_COUNTRY_LENGTH)
            {
                ValidationError error = new ValidationError("State", m_state, "The maximum State length has been exceeded.")
                {
                    Severity = ErrorSeverity.Recoverable,
                    DeveloperMessage = $"The State {m_state} exceeds the maximum allowable length of {MAX_CITY_STATE_COUNTRY_LENGTH} characters.",
                    UserMessage = $"The State {m_state} exceeds the maximum allowable length of {MAX_CITY_STATE_COUNTRY_LENGTH} characters."
                };
                result.AddError(error);
            }

            return result;
        }

        /// <summary>
        /// Gets a copy of this instance.
        /// </summary>
        /// <returns>A copy of this instance.</returns>
        public Address Copy()
        {
            // Returns a separate instance from GetCopy, so edits to the copy do not change this
            // one.
            return GeneralUtilities.GetCopy(this);
        }
    }
}

/*
 * Holds a location made of a Company, an Address and a free-text description, with a database id
 * from DatabaseItem. Company and address are checked for null on construction; later the setters
 * replace a null with Company.Empty or Address.Empty. Validation merges the address and company
 * results and limits the description length, and serialization writes the three fields after the
 * base data.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using TaldaVo.Common;
using TaldaVo.Data.Base;
using TaldaVo.Data.Properties;
namespace TaldaVo.Data.ReportingSystems
{
    [Serializable]
    public class Location : DatabaseItem
    {
        #region Member Variables
        /// <summary>
        /// Exposed as MaximumDescriptionLength and enforced only in ValidateInternal, not in the
        /// constructor or the Description setter.
        /// </summary>
        private const Int32 MAX_DESCRIPTION_LENGTH = 100;
        private const Int32 VERSION = 1;
        private Address m_address;
        private Company m_company;
        private String m_description;
        #endregion // Member Variables


        #region Constructors
        public Location(Int32 id, Company company, Address address, String description)
            : base(id)
        {
            GeneralUtilities.VerifyNotNull(address, "Address", LoggingLibrary.DataObject);
            GeneralUtilities.VerifyNotNull(company, "Company", LoggingLibrary.DataObject);
            ClassName = "Location";
            m_company = company;
            m_address = address;
            // The description passes through GeneralUtilities.GetStringValue both here and in the
            // setter, so both paths treat the value the same way.
            m_description = GeneralUtilities.GetStringValue(description);
        }

        /// <summary>
        /// Serialization uses this constructor instead of the public one, so the null checks on
        /// company and address do not run here.
        /// </summary>
        protected Location(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            ClassName = "Location";
            Int32 version = info.GetInt32("LocationVersion");
            m_company = (Company)info.GetValue("Company", typeof(Company));
            m_address = (Address)info.GetValue("Address", typeof(Address));
            m_description = info.GetString("LocationDescription");
        }
        #endregion // Constructors

        #region Properties
        public Address Address
        {
            get { return m_address; }
        }

        public Company Company
        {
            get { return m_company; }
        }

        public String Description
        {
            get { return m_description; }
            set { m_description = GeneralUtilities.GetStringValue(value); }
        }

        public static Int32 MaximumDescriptionLength
        {
            get { return MAX_DESCRIPTION_LENGTH; }
        }

        public override String Key
        {
            // Joins the company name with the address city and country. For example, company
            // North, city Oslo and country Norway give "North-Oslo,Norway", so two locations of
            // one company in the same city share a key.
            get { return String.Format("{0}-{1},{2}", this.m_company.Name, this.m_address.City, this.m_address.Country); }
        }

        public static Location Empty
        {
            // Each access builds a new instance with an invalid id and empty company and address,
            // so a change to one result does not affect the next.
            get { return new Location(GeneralUtilities.InvalidInt, Company.Empty, Address.Empty, GeneralUtilities.InvalidString); }
        }

        #endregion // Properties

        #region Public Methods

        /// <summary>
        /// A null address is replaced by Address.Empty, and SetCompany below does the same with
        /// Company.Empty.
        /// </summary>
        public void SetAddress(Address address)
        {
            if (address != null)
            {
                m_address = address;
            }
            else
            {
                m_address = Address.Empty;
            }
        }

        public void SetCompany(Company company)
        {
            if (company != null)
            {
                m_company = company;
            }
            else
            {
                m_company = Company.Empty;
            }
        }

        /// <summary>
        /// Creates a copy of the location.
        /// </summary>
        /// <returns>Copy of Location.</returns>
        public Location Copy()
        {
            return GeneralUtilities.GetCopy(this);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is written first. The four keys added after it must match those read by
            // the protected constructor.
            base.GetObjectData(info, context);
            info.AddValue("LocationVersion", VERSION.ToString(CultureInfo.InvariantCulture));
            info.AddValue("Company", m_company);
            info.AddValue("Address", m_address);
            info.AddValue("LocationDescription", m_description);
        }
        #endregion //Public Methods

        #region Protected Methods
        protected override ValidationResult ValidateInternal()
        {
            ValidationResult result = new ValidationResult(ClassName, "Information about a location");
            // Only invalid address and company results are merged into this one, so a single
            // ValidationResult reports every failing part.
            ValidationResult tempResult = m_address.Validate();
            if (tempResult.IsInvalid)
            {
                ValidationResult.CombineResults(result, tempResult);
            }

            tempResult = m_company.Validate();
            if (tempResult.IsInvalid)
            {
                ValidationResult.CombineResults(result, tempResult);
            }

            // A 101-character description exceeds the limit of 100 and adds an Exception-severity
            // error; a description of exactly 100 characters passes.
            if (m_description.Length > MAX_DESCRIPTION_LENGTH)
            {
                ValidationError error = new ValidationError("Description", m_description, String.Format("The Description is too long.  The maximum allowed length is {0}.", MAX_DESCRIPTION_LENGTH))
                {
                    Severity = ErrorSeverity.Exception,
                    DeveloperMessage = "This error will cause an exception when saving the location information to the database",
                    UserMessage = Resources.DataValidationError
                };

                result.AddError(error);
            }

            return result;
        }
        #endregion
    }
}

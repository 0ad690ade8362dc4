using System;
using System.Data;
using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;
using TaldaVo.Data.Properties;

namespace TaldaVo.Data.ReportingSystems
{
    /// <summary>
    /// Class for mapping data for a Location.
    /// </summary>
    public class LocationMapper : ObjectMapperBase<Location>
    {
        /// <summary>
        /// Initialize the mapping object.
        /// </summary>
        public LocationMapper()
            : base()
        {
        }

        /// <summary>
        /// Read a DataRow into object.
        /// </summary>
        /// <param name="row">Row containing data for this object.</param>
        /// <returns></returns>
        public override Location Read(DataRow row)
        {
            Int32 locationId;
            String locationDescription;

            CompanyMapper companyMapper;
            Company company;

            AddressMapper addressMapper;
            Address insertAddress;

            Location location;

            try
            {
                //Create the needed sub-classes.
                companyMapper = new CompanyMapper();
                // Company and address are read from the same row, so the row must also carry the
                // columns those mappers expect.
                company = companyMapper.Read(row);

                addressMapper = new AddressMapper();
                insertAddress = addressMapper.Read(row);

                //Retrieve the required values for this object.
                locationId = (DBNull.Value == row["LocationId"]) ? GeneralUtilities.InvalidInt : (Int32)row["LocationId"];
                // Database nulls become the invalid int or string instead of throwing; any other
                // value must already be Int32 or String, or the cast throws InvalidCastException,
                // which the catch below does not handle.
                locationDescription = (DBNull.Value == row["LocationDescription"]) ? GeneralUtilities.InvalidString : (String)row["LocationDescription"];

                location = new Location(locationId, company, insertAddress, locationDescription);

                return location;
            }
            catch (DataException dataException)
            {
                // Only a DataException, such as a missing column, is logged and turned into a
                // mapping exception; other exception types pass through unchanged.
                DatabaseMappingException mappingException = DataUtilities.CreateMappingException("Location", "LocationMapper", dataException);

                CreateLogEntry(ErrorSeverity.Development, "Read", dataException.Message, Resources.MappingError);

                throw mappingException;
            }
        }


    }
}

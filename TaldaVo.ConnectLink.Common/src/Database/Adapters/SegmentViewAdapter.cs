/*
 * Reads every segment together with its customer, inspector and location in a single joined query
 * and maps each row into a Segment. Prefixed column aliases let one DataRow carry the segment,
 * both contacts and the address. GetSegments builds temporary Contact and Address objects from
 * those columns and copies them into the objects the Segment already owns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace TaldaVo.ConnectLink.Common.Database.Adapters
{    
    class SegmentViewAdapter : AdapterBase
    {
        private string mQueryString = "";

        public SegmentViewAdapter(DatabaseType type, string connectionString, DbConnection connection)
            : base(type, connectionString, connection)
        {
            // string.Format is called with no arguments, so the SQL acts as a format string and
            // any literal brace added to it must be doubled. The WHERE clause is an inner join: a
            // segment is returned only when its CustomerId, InspectorId and LocationId all match
            // existing rows. No other filter applies, so every such segment comes back.
            this.mQueryString = string.Format(
@"SELECT 
    Segments.*, 
    c.Id AS CustomerId,
    c.UniqueId AS CustomerUniqueId,
    c.Title AS CustomerTitle,
    c.FirstName AS CustomerFirstName,
    c.LastName AS CustomerLastName,
    c.Company AS CustomerCompany,
    c.EmailAddress AS CustomerEmailAddress,
    c.WebAddress AS CustomerWebAddress,
    c.HomeNumber AS CustomerHomeNumber,
    c.BusinessNumber AS CustomerBusinessNumber,
    c.MobileNumber AS CustomerMobileNumber,
    c.FaxNumber AS CustomerFaxNumber,
    c.MetaData AS CustomerMetaData,

    ci.Id AS InspectorId,
    ci.UniqueId AS InspectorUniqueId,
    ci.Title AS InspectorTitle,
    ci.FirstName AS InspectorFirstName,
    ci.LastName AS InspectorLastName,
    ci.Company AS InspectorCompany,
    ci.EmailAddress AS InspectorEmailAddress,
    ci.WebAddress AS InspectorWebAddress,
    ci.HomeNumber AS InspectorHomeNumber,
    ci.BusinessNumber AS InspectorBusinessNumber,
    ci.MobileNumber AS InspectorMobileNumber,
    ci.FaxNumber AS InspectorFaxNumber,
    ci.MetaData AS InspectorMetaData,

    Addresses.Id AS LocationId,
    Addresses.ContactId AS LocationContactId,
    Addresses.UniqueId AS LocationUniqueId,
    Addresses.AddressType as LocationAddressType,
    Addresses.Street AS LocationStreet,
    Addresses.City AS LocationCity,
    Addresses.State AS LocationState,
    Addresses.PostalCode AS LocationPostalCode,
    Addresses.Country AS LocationCountry,
    Addresses.Latitude AS LocationLatitude,
    Addresses.Longitude AS LocationLongitude,
    Addresses.MetaData AS LocationMetaData
    FROM
    Segments,
    Contacts AS c,
    Contacts AS ci,
    Addresses
    WHERE
    Segments.CustomerId = c.Id AND
    Segments.InspectorId = ci.Id AND
    Addresses.Id = Segments.LocationId"
            );
        }

        protected override System.Data.CommandType CommandType
        {
            get
            {
                return CommandType.Text;
            }
        }

        protected override string CommandText
        {
            get
            {
                return this.mQueryString;
            }
        }

        public List<TaldaVo.ConnectLink.Common.Jobs.Segment> GetSegments()
        {
            List<TaldaVo.ConnectLink.Common.Jobs.Segment> returnList = new List<TaldaVo.ConnectLink.Common.Jobs.Segment>();

            DataRow[] rows = this.ResultsTable.Select();

            foreach (DataRow row in rows)
            {
                TaldaVo.ConnectLink.Common.Jobs.Segment item = new TaldaVo.ConnectLink.Common.Jobs.Segment();

                // Id, the time columns and the prefixed id columns are cast directly, so a NULL in
                // any of them throws instead of yielding a default.
                item.ItemId = (long)row["Id"];
                // Each UniqueId column must hold a 16-byte blob, since the Guid constructor throws
                // for any other length.
                item.UniqueId = new Guid((byte[])row["UniqueId"]);
                item.RelativePath = row["RelativePath"] as string;
                item.SegmentTitle = row["Name"] as string;
                item.SegmentPurpose = row["Purpose"] as string;
                item.SegmentQuote = row["Quote"] as string;
                item.SegmentReasonForCall = row["ReasonForCall"] as string;
                item.SegmentDescription = row["Description"] as string;
                item.SegmentPrivateNote = row["PrivateNote"] as string;
                item.SegmentSource = row["Source"] as string;
                item.SegmentRecommendedAction = row["Action"] as string;
                item.SegmentSummary = row["Summary"] as string;
                item.StartTime = (DateTime)row["StartTime"];
                item.EndTime = (DateTime)row["EndTime"];
                item.LastModifiedTime = (DateTime)row["LastModifiedTime"];
                item.MetaData.FromString(row["MetaData"] as string);

                // JobId links the segment back to its row in Jobs.
                item.JobId = (long)row["JobId"];

                // Each contact is built with four empty addresses and with fields from its
                // prefixed columns, then copied into item.Customer. The next line handles the
                // inspector the same way from its own prefixed columns.
                this.SetContact(new Jobs.Contact((long)row["CustomerId"], new Guid((byte[])row["CustomerUniqueId"]), row["CustomerTitle"] as string, row["CustomerFirstName"] as string, row["CustomerLastName"] as string, row["CustomerCompany"] as string, row["CustomerEmailAddress"] as string, row["CustomerWebAddress"] as string, row["CustomerHomeNumber"] as string, row["CustomerBusinessNumber"] as string, row["CustomerMobileNumber"] as string, row["CustomerFaxNumber"] as string, new TaldaVo.ConnectLink.Common.Jobs.Address(), new TaldaVo.ConnectLink.Common.Jobs.Address(), new TaldaVo.ConnectLink.Common.Jobs.Address(), new TaldaVo.ConnectLink.Common.Jobs.Address(), row["CustomerMetaData"] as string), item.Customer);
                this.SetContact(new Jobs.Contact((long)row["InspectorId"], new Guid((byte[])row["InspectorUniqueId"]), row["InspectorTitle"] as string, row["InspectorFirstName"] as string, row["InspectorLastName"] as string, row["InspectorCompany"] as string, row["InspectorEmailAddress"] as string, row["InspectorWebAddress"] as string, row["InspectorHomeNumber"] as string, row["InspectorBusinessNumber"] as string, row["InspectorMobileNumber"] as string, row["InspectorFaxNumber"] as string, new TaldaVo.ConnectLink.Common.Jobs.Address(), new TaldaVo.ConnectLink.Common.Jobs.Address(), new TaldaVo.ConnectLink.Common.Jobs.Address(), new TaldaVo.ConnectLink.Common.Jobs.Address(), row["InspectorMetaData"] as string), item.Inspector);
                // The address type is read from LocationAddressType; an empty or unknown value
                // keeps Home, as in AddressesAdapter.
                // Latitude and Longitude are cast to double, so a NULL coordinate throws.
                this.SetAddress(new Jobs.Address((long)row["LocationId"], new Guid((byte[])row["LocationUniqueId"]), (long)row["LocationContactId"], row["LocationAddressType"] is string && Enum.IsDefined(typeof(AddressType), row["LocationAddressType"]) ? (AddressType)Enum.Parse(typeof(AddressType), (string)row["LocationAddressType"]) : AddressType.Home, row["LocationStreet"] as string, row["LocationCity"] as string, row["LocationState"] as string, row["LocationPostalCode"] as string, row["LocationCountry"] as string, (double)row["LocationLatitude"], (double)row["LocationLongitude"], row["LocationMetaData"] as string), item.Location);

                returnList.Add(item);
            }

            return returnList;
        }

        /// <summary>
        /// Unlike the JobAdapter version, this copies only the main Address. The three other
        /// addresses built above are new and empty, so copying them would add nothing.
        /// </summary>
        private void SetContact(TaldaVo.ConnectLink.Common.Jobs.Contact source, TaldaVo.ConnectLink.Common.Jobs.Contact dest)
        {
            dest.CopyValuesFrom(source);
            dest.ItemId = source.ItemId;
            dest.UniqueId = source.UniqueId;
            this.SetAddress(source.Address, dest.Address);
        }

        /// <summary>
        /// Copies the values and then the ids into the existing dest, so anything already holding
        /// item.Location keeps the same object.
        /// </summary>
        private void SetAddress(TaldaVo.ConnectLink.Common.Jobs.Address source, TaldaVo.ConnectLink.Common.Jobs.Address dest)
        {
            dest.CopyValuesFrom(source);
            dest.ItemId = source.ItemId;
            dest.UniqueId = source.UniqueId;
        }
    }
}

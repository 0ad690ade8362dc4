/*
 * Reads location rows for the usp_GetLocations stored procedure from the base class's ResultsTable
 * and maps each row to a Location with LocationMapper. Callers can take every row or only the rows
 * for a set of company ids.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;
using TaldaVo.Data.Properties;

namespace TaldaVo.Data.ReportingSystems
{
	public class LocationAdapter : ObjectAdapterBase
	{
        public LocationAdapter(String connectionString)
            : base(connectionString)
		{
		}
				
        protected override String CommandText
		{
			get
			{
				return "usp_GetLocations";
			}
		}

        internal ReadOnlyCollection<Location> GetLocations()
        {
            List<Location> locationList = new List<Location>();

            DataRow[] rows = ResultsTable.Select();
            LocationMapper mapper = new LocationMapper();
            foreach (DataRow row in rows)
            {
                Location location = mapper.Read(row);
                locationList.Add(location);
            }
            return new ReadOnlyCollection<Location>(locationList);
        }

        internal ReadOnlyCollection<Location> GetLocations(IList<int> companyIds)
		{
			List<Location> locationList = new List<Location>();
			LocationMapper mapper = new LocationMapper();
			foreach (int companyId in companyIds) {
				// Filters ResultsTable once per id, so results are grouped in the order of
				// companyIds, and an id listed twice adds its locations twice. For id 7, the
				// filter text is "CompanyId = 7".
				DataRow[] rows = ResultsTable.Select ("CompanyId = " + companyId);
				foreach (DataRow row in rows) {
					Location location = mapper.Read (row);
					locationList.Add (location);
				}
            }
			return new ReadOnlyCollection<Location> (locationList);
		}
	}
}

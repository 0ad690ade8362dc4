/*
 * Supplies "usp_GetRegions" as the command to the base class and reads every row of its
 * ResultsTable. Each row becomes a Region through one RegionMapper, and the regions come back as a
 * read-only collection in table order.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;

using TaldaVo.Data.Base;

namespace TaldaVo.Data.General
{
    public class RegionAdapter : ObjectAdapterBase
    {
        public RegionAdapter(string connectionString) : base(connectionString)
        {
        }

        protected override string CommandText
        {
            get
            {
                return "usp_GetRegions";
            }
        }

        /// <summary>
        /// An empty table gives an empty collection. Being internal, this method is reachable only
        /// from within this assembly.
        /// </summary>
        internal ReadOnlyCollection<Region> GetRegions()
        {
            List<Region> regionsList = new List<Region>();
            DataRow[] foundRows;
            RegionMapper mapper;
            Region currentRegion;

            foundRows = ResultsTable.Select();

            mapper = new RegionMapper();

            foreach (DataRow row in foundRows)
            {
                currentRegion = mapper.Read(row);

                regionsList.Add(currentRegion);
            }

            return new ReadOnlyCollection<Region>(regionsList);
        }
    }
}

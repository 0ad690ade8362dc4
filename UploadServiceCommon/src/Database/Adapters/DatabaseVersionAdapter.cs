/*
 * Reads the DatabaseVersion table through the AdapterBase query pipeline, whose command text lists
 * rows highest Id first. It reports either the latest version or every version number held in the
 * loaded results.
 */
using System.Collections.Generic;
using System;
using System.Data;
using System.Data.Common;

namespace UploadServiceCommon.Database.Adapters
{
    public class DatabaseVersionAdapter : AdapterBase
    {
        public DatabaseVersionAdapter(DatabaseType type, string connectionString)
            :base(type, connectionString)
        {
        }

        protected override CommandType CommandType => CommandType.Text;
        protected override string CommandText => "SELECT * FROM DatabaseVersion ORDER BY Id DESC;";

        public long GetLatestVersion()
        {
            // The table list is checked first so that a database without a DatabaseVersion table
            // reports version 0 instead of running a query against a missing table.
            var tables = Connection.GetSchema("Tables").Select("Table_Name = 'DatabaseVersion'");
            if (tables == null || tables.Length == 0)
            {
                return 0;
            }

            Execute();
            var versionRows = ResultsTable.Select();
            // An existing but empty table also counts as version 0.
            if (versionRows.Length == 0)
            {
                return 0;
            }
            // Because of the descending Id order, row 0 is the row with the largest Id. For Ids 1,
            // 2 and 3, the Version of row 3 is returned. The unboxing cast needs the column to
            // hold a 64-bit integer.
            return (long)versionRows[0]["Version"];
        }

        public List<long> GetAllVersionNumbers()
        {
            List<long> ids = new List<long>();
            // This reads whatever ResultsTable currently holds and does not call Execute itself.
            var versionRows = ResultsTable.Select();
            foreach(var version in versionRows)
            {
                var id = (long) version["Id"];
                var versionNumber = (long) version["Version"];
                ids.Add(versionNumber);
            }

            return ids;
        }
    }
}

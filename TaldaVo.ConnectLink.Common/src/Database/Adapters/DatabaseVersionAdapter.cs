/*
 * Reads schema version numbers from a DatabaseVersion table using the base adapter's connection,
 * query and results table. GetLatestVersion executes the query, while GetAllVersionNumbers reads
 * rows left by an earlier execution.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace TaldaVo.ConnectLink.Common.Database.Adapters
{
    public class DatabaseVersionAdapter:AdapterBase
    {
        public DatabaseVersionAdapter(DatabaseType type, string connectionString): base(type, connectionString)
        {

        }

        protected override string CommandText
        {
            get
            {
                return @"SELECT * FROM DatabaseVersion ORDER BY Id DESC;";
            }
        }

        protected override CommandType CommandType
        {
            get {return CommandType.Text; }
        }

        public long GetLatestVersion()
        {
            DataTable tables = null;
            tables = Connection.GetSchema("Tables");
            //// check to see if the database version table exists
            DataRow[] result = tables.Select("Table_Name = 'DatabaseVersion'");
            // A database without the DatabaseVersion table counts as version 0, so no query runs
            // against a missing table.
            if (result == null || result.Length == 0) return 0;

            Execute();
            DataRow[] dbRow = ResultsTable.Select();
            if (dbRow.Length == 0) return 0;
            // The query sorts by Id descending, so with rows Id 3 and Id 5 the Id 5 row comes
            // first and its Version is returned.
            DataRow aRow = dbRow[0];
            return (long)aRow["Version"];
        }

        public List<long> GetAllVersionNumbers()
        {
            var listOfVersions = new List<long>();
            // No Execute call here, so the list reflects the last executed query, newest Id first.
            DataRow[] dbRow = ResultsTable.Select();
            foreach (DataRow aRow in dbRow)
            {
                long id = (long)aRow["Id"];
                long version = (long)aRow["Version"];
                listOfVersions.Add(version);
            }
            return listOfVersions;
        }
    }
}

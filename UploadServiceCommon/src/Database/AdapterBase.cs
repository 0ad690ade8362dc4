/*
 * Runs one database command, built from the text, type and parameters a subclass supplies, on the
 * inherited connection, and keeps the resulting table for the subclass to read. Execute builds the
 * command, adds whatever GetParameters returns, and stores the table from GetDataTable in a field
 * that ResultsTable exposes. ResultsTable is null until Execute has run. Dispose releases that
 * table before the base class disposes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace UploadServiceCommon.Database
{
    public abstract class AdapterBase : DatabaseInteractionObject
    {
        private DataTable m_resultTable = null;

        protected AdapterBase(DatabaseType type, string connectionString)
            : base(type, connectionString)
        {
        }

        protected AdapterBase(DatabaseType type, string connectionString, DbConnection connection)
            : base(type, connectionString, connection)
        {
        }


        protected DataTable ResultsTable { get { return this.m_resultTable; } }

        protected abstract CommandType CommandType { get; }
        protected abstract string CommandText { get; }

        public virtual void Execute()
        {
            var con = this.Connection;

            var cmd = con.CreateCommand();
            cmd.Connection = con;
            cmd.CommandText = this.CommandText;
            cmd.CommandType = this.CommandType;

            // The default GetParameters returns null, which means the command has no parameters.
            // Subclasses override it to supply a collection, and each of its items is added to the
            // command.
            var parameters = this.GetParameters(cmd);

            if (parameters != null)
            {
                foreach (IDataParameter param in parameters)
                {
                    cmd.Parameters.Add(param);
                }
            }

            this.m_resultTable = this.GetDataTable(cmd);
        }

        protected virtual DbParameterCollection GetParameters(IDbCommand command)
        {
            return null;
        }

        /// <summary>
        /// Keeps the first row for each distinct value in the column, in input order. DBNull is
        /// mapped to default(T), so for an int column the values 5, DBNull, 5, 0 keep only the
        /// first two rows, because 0 then matches the DBNull key. The (T) cast unboxes, so T must
        /// be the column's exact stored type or it throws InvalidCastException.
        /// </summary>
        protected static DataRow[] GetDistinctRows<T>(IEnumerable<DataRow> rowsOfInterest, string distinctColumnName)
        {
            var results = new List<DataRow>();

            var keys = new List<T>();

            foreach (var row in rowsOfInterest)
            {
                var val = (DBNull.Value != row[distinctColumnName]) ? (T)row[distinctColumnName] : default(T);
                if (!keys.Contains(val))
                {
                    keys.Add(val);
                    results.Add(row);
                }
            }

            return results.ToArray();
        }

        /// <summary>
        /// Disposes the cached result table and clears the field before the base disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.m_resultTable != null)
            {
                this.m_resultTable.Dispose();
            }
            this.m_resultTable = null;

            base.Dispose(disposing);
        }
    }
}

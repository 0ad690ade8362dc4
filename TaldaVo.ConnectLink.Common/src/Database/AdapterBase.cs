/*
 * Base for database adapters: subclasses supply the command text, command type and optional
 * parameters, and Execute builds a command on the inherited Connection, fills ResultsTable through
 * the inherited GetDataTable, and converts provider failures into one exception type. Subclasses
 * read their records from ResultsTable after Execute returns. GetDistinctRows is a helper for
 * filtering those rows. Dispose releases the table before handing off to the base class.
 */
using System.Collections.Generic;
using System;
using System.Data;
using System.Data.Common;

using TaldaVo.Common.Exceptions;

namespace TaldaVo.ConnectLink.Common.Database
{
    //*********************************************************

    // AdapterBase class

    // This base class defines the behavior of an
    // adapter class.
    //
    // *********************************************************
    public abstract class AdapterBase : DatabaseInteractionObject
    {
        /// <summary>
        /// Null until Execute succeeds, and null again after Dispose.
        /// </summary>
        protected DataTable m_resultTable;

        protected AdapterBase(DatabaseType type, string connectionString) : base(type, connectionString)
        {
        }

        protected AdapterBase(DatabaseType type, string connectionString, DbConnection connection) : base(type, connectionString, connection)
        {
        }

        // *********************************************************
        // AdapterBase.ResultsTable
        //
        // The DataTable that stores the records that were returned
        // after calling Execute.
        //
        // *********************************************************
        protected DataTable ResultsTable
        {
            get { return m_resultTable; }
        }

        protected abstract CommandType CommandType { get; }
        protected abstract string CommandText { get; }


        /// <summary>
        /// Keeps the first row for each distinct value of the column, preserving input order.
        /// DBNull maps to default(T), so nulls and default values merge: for int values 5, DBNull,
        /// 5, 0 only the first two rows are kept. The cast is an unboxing, so T must exactly match
        /// the column's stored type or an InvalidCastException is thrown. Lookups are linear,
        /// giving quadratic cost on large inputs.
        /// </summary>
        protected static DataRow[] GetDistinctRows<T>(IEnumerable<DataRow> rowsOfInterest, string distinctColumnName)
        {
            var rows = new List<DataRow>();
            var examinedValues = new List<T>();

            foreach (DataRow row in rowsOfInterest)
            {
                T value = (DBNull.Value != row[distinctColumnName]) ? (T)row[distinctColumnName] : default(T);
                if (!examinedValues.Contains(value))
                {
                    examinedValues.Add(value);
                    rows.Add(row);
                }
            }

            return rows.ToArray();
        }

        // **********************************************************
        // AdapterBase.Dispose() [protected]
        // 
        // Dispose called by public Dispose(). Disposes the
        // m_resultTable object, if one exists.
        //
        // **********************************************************
        protected override void Dispose(bool disposing)
        {
            // Nulling the field afterwards makes a repeated Dispose skip the table and keeps
            // ResultsTable from exposing a disposed object.
            if (m_resultTable != null)
            {
                m_resultTable.Dispose();
            }

            m_resultTable = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// The default adds no parameters. Overrides receive the command being built and return a
        /// collection whose items Execute copies onto it.
        /// </summary>
        protected virtual DbParameterCollection GetParameters(IDbCommand command)
        {
            return null;
        }


        // *********************************************************
        // AdapterBase.Execute()
        // 
        // Executes the configured command (CommandText and
        // CommandType) on the connection, adding any parameters
        // provided by GetParameters, and stores the returned
        // records in ResultsTable. DbExceptions and
        // InvalidOperationExceptions are logged and rethrown as
        // a DatabaseCommandExecutionException.
        //
        // *********************************************************
        public virtual void Execute()
        {
            // Command creation and parameter setup sit outside the try, so failures there
            // propagate unwrapped.
            var connection = Connection;
            var command = connection.CreateCommand();
            command.Connection = connection;
            command.CommandText = CommandText;
            command.CommandType = CommandType;
            DbParameterCollection parameters = GetParameters(command);
            if (parameters != null)
            {
                foreach (IDataParameter param in parameters)
                {
                    command.Parameters.Add(param);
                }
            }

            try
            {
                // If this throws, m_resultTable keeps whatever an earlier Execute stored.
                m_resultTable = GetDataTable(command);
            }
            catch (DbException e)
            {
                // The original exception is passed as the inner cause, so provider details remain
                // available to callers.
                var commandException = new DatabaseCommandExecutionException("An error occurred executing a database command.", CommandText, CommandType, "", e);
                LogException("Execute", commandException, commandException.Message, commandException.Message);
                throw commandException;
            }
            catch (InvalidOperationException e)
            {
                var commandException = new DatabaseCommandExecutionException("An error occurred executing a database command.", CommandText, CommandType, "", e);
                LogException("Execute", commandException, commandException.Message, commandException.Message);
                throw commandException;
            }
        }
    }
}

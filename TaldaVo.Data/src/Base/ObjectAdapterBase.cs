using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;

using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Properties;

namespace TaldaVo.Data.Base
{
    /// <summary>
    /// Abstract class that represents a database adapter.  The adapter is part of the Data Layer in layered architectures.
    /// It is the union of the interface layer in that it actually interfaces with the database and the database access layer
    /// in that it returns data objects rather than just contacting the database.
    /// </summary>
    public abstract class ObjectAdapterBase
        : DatabaseInteractionObject, IDisposable
    {
        /// <summary>
        /// Instance constructor.
        /// </summary>
        /// <param name="connectionString">Connection string used to connect to a database.</param>
        protected ObjectAdapterBase(string connectionString)
            : base(connectionString) { }

        /// <summary>
        /// Gets the <see cref="string"/> representing the command to execute.
        /// </summary>
        /// <remarks>It is assumed that the Command Type is StoredProcedure.</remarks>
        protected abstract string CommandText { get; }

        /// <summary>Returns whether the Command Type is StoredProcedure.</summary>
        /// <returns>Returns the <see cref="CommandType"/> for executing the data query.</returns>
        protected static CommandType CommandType
        {
            get
            {
                return CommandType.StoredProcedure;
            }
        }

        /// <summary>Gets the Results table of the command.</summary>
        protected DataTable ResultsTable
        {
            get
            {
                return m_resultTable;
            }
        }

        /// <summary>
        /// Dispose of unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            //only perform the dispose action once.
            if (!m_currentlyDisposed)
            {
                // The flag is set before disposing so a repeated or reentrant call does nothing.
                m_currentlyDisposed = true;

                Dispose(true);

                // Finalization is skipped because the result table has already been released.
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Executes the query.
        /// </summary>
		/// <remarks>Will clear the result table before populating it with the new results.</remarks>
        public void Execute()
        {
            // The using block disposes the connection even when the command throws, after the
            // exception has been logged.
            using (IDbConnection connection = GetConnection())
            {
                IDbCommand command = connection.CreateCommand();

                command.Connection = connection;
                command.CommandText = CommandText;
                command.CommandType = CommandType;

                // Parameters are built from this command so each is created by the matching
                // provider.
                Collection<IDataParameter> parameters = GetParameters(command);

                //add all the parameters to the command
                foreach (IDataParameter parameter in parameters)
                {
                    command.Parameters.Add(parameter);
                }

                try
                {
                    // The field is only replaced on success; after a failure the previous result
                    // table stays in place.
                    m_resultTable = GetDataTable(command);
                }
                catch (DbException ex) //Catch database exception
                {
                    //create a custom exception with additional information and call LogException.
                    DatabaseCommandExecutionException exception = new DatabaseCommandExecutionException(
                        "An error occurred executing a database command.",
                        CommandText,
                        CommandType,
                        GetParameterString(parameters),
                        ex);
                    // The wrapper carries the command text, command type and parameters so the log
                    // shows which call failed.
                    LogException("Execute", exception, exception.Message, exception.Message);
                    // The wrapper is rethrown after logging, so callers must still handle
                    // DatabaseCommandExecutionException.
                    throw exception;
                }
                catch (InvalidOperationException ex) //Catch a bad connection string?
                {
                    //create a custom exception with additional information and call LogException.
                    DatabaseCommandExecutionException exception = new DatabaseCommandExecutionException(
                        "An error occurred executing a database command.",
                        CommandText,
                        CommandType,
                        GetParameterString(parameters),
                        ex);
                    LogException("Execute", exception, exception.Message, exception.Message);
                    throw exception;
                }
            }
        }

        /// <summary>
        /// Keeps the first row for each distinct value of the column, in input order; DBNull counts
        /// as default(T), so null and default values share one entry.
        /// </summary>
        protected static DataRow[] GetDistinctRows<T>(IEnumerable<DataRow> rowsOfInterest, string distinctColumnName)
        {
            List<DataRow> distinctRows = new List<DataRow>();
            List<T> distinctItems = new List<T>();

            foreach (DataRow row in rowsOfInterest)
            {
                // The cast needs the column's stored type to match T exactly, or it throws
                // InvalidCastException.
                T item = DBNull.Value != row[distinctColumnName] ? (T)row[distinctColumnName] : default(T);

                // List.Contains makes this quadratic in the number of distinct values.
                if (!distinctItems.Contains(item))
                {
                    distinctItems.Add(item);
                    distinctRows.Add(row);
                }
            }
            return distinctRows.ToArray();
        }

        /// <summary>
        /// Only the result table is released; connections live inside Execute and are already
        /// closed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_resultTable != null)
            {
                m_resultTable.Dispose();
            }
        }

        /// <summary>
        /// Returns the parameters for issuing the command.  The returned <see cref="Collection{T}">parameter collection</see>
        /// does not contain any parameters.
        /// </summary>
        /// <returns>Returns an empty <see cref="Collection{T}">parameter collection</see>.</returns>
        protected virtual Collection<IDataParameter> GetParameters(IDbCommand command)
        {
            // The base command takes no parameters; derived adapters override this to add theirs.
            Collection<IDataParameter> queryParameters = new Collection<IDataParameter>();
            return queryParameters;
        }

        private bool m_currentlyDisposed;
        private DataTable m_resultTable;
    }
}

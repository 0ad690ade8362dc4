using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;

using TaldaVo.Common;
using TaldaVo.Common.Exceptions;



namespace TaldaVo.Data.Base
{
    /// <summary>
    /// An abstract class implementing most of the functionality for retrieving data from a database resident stored procedure.
    /// </summary>
    /// <remarks>
    /// This class does not return objects of a particular type.  That logic is intended to be established and implemented in derived classes.
    /// </remarks>
    public abstract class ObjectAdapterBase : DatabaseInteractionObject
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ObjectAdapterBase class.
        /// </summary>
        /// <param name="connectionString">The connection string used to access and query the database.</param>
        protected ObjectAdapterBase(string connectionString)
            : base(connectionString)
        {
            // A single results table is kept for the life of the adapter and refilled by every
            // ExecuteCommand call, so rows from the previous call are lost.
            m_resultsTable = new DataTable();
        }

        #endregion


        #region Public Members

        /// <summary>
        /// Gets the results from the last database query.
        /// </summary>
        public DataTable ResultsTable
        {
            // The same DataTable instance is returned every time. Callers that keep it will see
            // its contents change on the next ExecuteCommand.
            get { return m_resultsTable; }
        }

        /// <summary>
        /// A method to execute the stored procedure.
        /// </summary>
        public void ExecuteCommand()
        {
            // Create the connection
            using (IDbConnection connection = GetConnection())
            {
                // A fresh connection and command are created for each call; only the results table
                // is kept between calls.
                IDbCommand command = connection.CreateCommand();
                command.Connection = connection;
                command.CommandText = CommandText;
                command.CommandType = CommandType;

                // Setup parameters.
                foreach (IDataParameter dataParameter in GetParameters(command))
                {
                    // Derived adapters supply their parameters by overriding GetParameters; the
                    // base version adds only the error return parameter.
                    command.Parameters.Add(dataParameter);
                }

                // Clearing happens inside the try block, so a failed call can leave the results
                // table empty rather than holding the previous results.
                try
                {
                    // Clear the existing results table.
                    switch (m_resultsTable.Rows.Count)
                    {
                        case 0:
                            // Do nothing.
                            break;
                        default:
                            // Clear removes the rows but keeps the columns. Load then merges the
                            // schema of the new reader into the existing columns.
                            m_resultsTable.Clear();
                            break;
                    }
                    
                    // Open the connection.
                    OpenConnection(connection);

                    // Log event.
                    LogEvent("ExecuteCommand", string.Format("Calling {0}.", CommandText), string.Format("Calling {0}.", CommandText));

                    // Load the results.
                    m_resultsTable.Load(command.ExecuteReader());

                    // Check the output parameters.
                    foreach (IDataParameter dataParameter in command.Parameters)
                    {
                        // Output and return values are only filled in after the reader has been
                        // consumed, which Load does above, so this check must stay after Load.
                        switch (dataParameter.Direction)
                        {
                            case ParameterDirection.Input:
                                break;
                            case ParameterDirection.InputOutput:
                                CommandOutParameter(dataParameter.ParameterName, dataParameter.Value);
                                break;
                            case ParameterDirection.Output:
                                CommandOutParameter(dataParameter.ParameterName, dataParameter.Value);
                                break;
                            case ParameterDirection.ReturnValue:
                                // A nonzero error return throws ArgumentOutOfRangeException after
                                // the results are already loaded into ResultsTable.
                                CommandReturnParameter(dataParameter.ParameterName, dataParameter.Value);
                                break;
                        }
                    }                    
                }
                catch (DbException dbException)
                {
                    // Wrap the exception.
                    DatabaseCommandExecutionException databaseCommandExecutionException = new DatabaseCommandExecutionException("An error occurred executing a database command.", CommandText, CommandType, GetParameterString(command.Parameters), dbException);

                    // Log the exception.
                    LogException("GetMetamorphicResults", dbException, databaseCommandExecutionException.Message, databaseCommandExecutionException.Message);

                    // Rethrow the exception to the caller.
                    throw databaseCommandExecutionException;
                }
                finally
                {
                    // Closing here runs whether or not the call failed; the using block then
                    // disposes the connection.
                    command.Connection.Close();                    
                }
            }
        }

        #endregion


        #region Private member variables

        /// <summary>
        /// A DataTable containing the downloaded results.
        /// </summary>
        private readonly DataTable m_resultsTable;

        #endregion


        #region Protected members

        /// <summary>
        /// Gets the command text of the stored procedure being executed.
        /// </summary>
        protected abstract string CommandText
        { get; }

        /// <summary>
        /// Gets the command type of the stored procedure being executed.
        /// </summary>
        protected static CommandType CommandType
        {
            // Static, so every derived adapter runs its CommandText as a stored procedure.
            get { return CommandType.StoredProcedure; }
        }

        /// <summary>
        /// A helper method to create a return parameter.
        /// </summary>
        /// <param name="command">An IDbCommand used to create the parameter.</param>
        /// <returns>An IDataParameter with the ParameterName and Direction set as a return value.</returns>
        protected IDataParameter CreateErrorReturnParameter(IDbCommand command)
        {
            IDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = GeneralUtilities.ErrorReturnParameter;
            parameter.Direction = ParameterDirection.ReturnValue;

            return parameter;
        }

        /// <summary>
        /// A method to check a parameter for an error condition.
        /// </summary>
        /// <param name="parameterName">The name of the parameter to check.</param>
        /// <param name="returnValue">The value of the parameter to check.</param>
        /// <remarks>If the parameter is the ErrorReturnParameter and the value is not 0, this method will throw an ArgumentOutOfRangeException.  This method has no return value.</remarks>
        protected void CommandReturnParameter(string parameterName, object returnValue)
        {
            // Check for null return value.
            if (returnValue == null)
                return;

            // Check value.
            int returnValueInt = Convert.ToInt32(returnValue);

            // Check specific parameters.
            if ((returnValueInt != 0) && (GeneralUtilities.ErrorReturnParameter == parameterName))
                throw new ArgumentOutOfRangeException(parameterName, CommandText + " returned error result: " + returnValue);

        }

        /// <summary>
        /// A method to check out parameters for a failure condition.
        /// </summary>
        /// <param name="parameterName">The name of the parameter to check.</param>
        /// <param name="paramValue">The value of the out parameter.</param>
        /// <remarks>Currently unimplemented.</remarks>
        protected void CommandOutParameter(string parameterName, object paramValue)
        {
        }

        /// <summary>
        /// A method to get the parameters associated with an object being read.
        /// </summary>
        /// <param name="command">An IDbCommand used to create the parameter.</param>
        /// <returns>A collection of IDataParameters used by the stored procedure to read data from the database.</returns>
        protected virtual Collection<IDataParameter> GetParameters(IDbCommand command)
        {
            // Create the collection.
            Collection<IDataParameter> parameters = new Collection<IDataParameter>();

            // Build and define the parameter collection.
            IDataParameter parameter = command.CreateParameter();
            // Derived adapters that override this method need to add this parameter themselves if
            // they want the error return check.
            parameter.ParameterName = GeneralUtilities.ErrorReturnParameter;
            parameter.Direction = ParameterDirection.ReturnValue;
            parameters.Add(parameter);

            return parameters;
        }

        #endregion
    }
}

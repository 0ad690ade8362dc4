using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Properties;

namespace TaldaVo.Data.Base
{
    /// <summary>
    /// A base class for all data objects that need to interface with a database.  This class provides some static helper methods
    /// for common database tasks and verifies that a database connection string has been set.
    /// </summary>
    public abstract class DatabaseInteractionObject
        : ClassLogger, IValidation
    {
        /// <summary>
        /// Constructs the object using the specified <see cref="string">connection string</see>.
        /// </summary>
        /// <param name="connectionString">A <see cref="string"/> used for connecting to an SQL database.</param>
        protected DatabaseInteractionObject(string connectionString)
            : base(LoggingLibrary.Data, "DatabaseInteractionObject")
        {
            // The check runs before the field is stored, so a blank connection string never
            // reaches GetConnection.
            GeneralUtilities.VerifyStringNotNullOrBlank(connectionString, "ConnectionString", LoggingLibrary.Data);
            m_connectionString = connectionString;
        }

        /// <summary>
        /// Validates the data object.
        /// </summary>
        /// <returns></returns>
        public ValidationResult Validate()
        {
            //create a new validation result that starts out assuming the object is valid
            ValidationResult result = new ValidationResult(ClassName, GeneralUtilities.InvalidString);

            //if the connection string is null or empty that is bad.  Object is invalid.
            if (string.IsNullOrEmpty(m_connectionString))
            {
                // The value recorded with the error is left empty because there is no connection
                // string to show.
                ValidationError error = new ValidationError("ConnectionString", String.Empty, "The connection string is null or empty")
                { DeveloperMessage = "The connection string is null or empty for a DatabaseInteractionObject" };
                result.AddError(error);
            }

            // With a non-empty connection string the result carries no errors.
            return result;
        }

        /// <summary>
        /// Returns the <see cref="DataTable">result table</see> associated with the <paramref name="command">Command</paramref>.
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        protected static DataTable GetDataTable(IDbCommand command)
        {
            // The table is created fresh on each call, so rows from an earlier command are never
            // mixed in.
            DataTable resultTable = new DataTable();
            // The cast requires a SqlCommand; any other IDbCommand implementation fails here with
            // an InvalidCastException.
            SqlDataAdapter adapter = new SqlDataAdapter((SqlCommand)command);
            // Fill opens and closes the command's connection itself if it is closed, so callers
            // need not open it first.
            adapter.Fill(resultTable);
            return resultTable;
        }

        /// <summary>
        /// Builds a log text such as "Parameters: FunctionalTestId-42." from the name and value of
        /// each parameter.
        /// </summary>
        protected static string GetParameterString(IList<IDataParameter> parameters)
        {
            int parameterCount = parameters.Count;
            IDataParameter parameter;

            string parameterString;
            if (parameterCount > 0)
            {
                parameterString = "Parameters: ";
            }
            else
            {
                parameterString = "No Parameters";
            }

            // Entries are appended with no separator, so two parameters read as "A-1B-2".
            for (int i = 0; i < parameterCount; i++)
            {
                parameter = parameters[i];
                parameterString += parameter.ParameterName + "-" + parameter.Value;
            }
            return parameterString + ".";
        }

        /// <summary>
        /// Attempts to open the passed in <see cref="connection">connection.</see>
        /// </summary>
        /// <param name="connection">A <see cref="IDbConnection">database connection</see> to open.</param>
        protected static void OpenConnection(IDbConnection connection)
        {
            //only attempt to open the connection if it is not open.
            if (connection.State != System.Data.ConnectionState.Open)
            {
                // Both failure kinds are wrapped in DatabaseConnectionException so callers catch
                // one type for any failure to open.
                try
                {
                    connection.Open();
                }
                catch (System.InvalidOperationException i)
                {
                    DatabaseConnectionException ex = new DatabaseConnectionException("Connection string error or connection already open.", i);
                    throw ex;
                }
                catch (System.Data.Common.DbException d)
                {
                    DatabaseConnectionException ex = new DatabaseConnectionException("Unknown error opening database.", d);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Each call returns a new, unopened connection that the caller owns and must dispose.
        /// </summary>
        protected IDbConnection GetConnection()
        {
            IDbConnection connection = new SqlConnection(m_connectionString);
            return connection;
        }

        #region Private Data

        private readonly string m_connectionString;

        #endregion Private Data

        /// <summary>
        /// The developerMessage argument is replaced for the two wrapped exception types and used
        /// as given only for other exceptions.
        /// </summary>
        protected void LogException(string methodName, Exception ex, string developerMessage, string userMessage)
        {
            if (ex is DatabaseCommandExecutionException)
            {
                DatabaseCommandExecutionException exception = (DatabaseCommandExecutionException)ex;
                // These wrapped exceptions are expected to carry an inner exception, since its
                // Message is read without a null check.
                string parameters = exception.Parameters;
                developerMessage = string.Format(
                    "{0} CommandType = {1} CommandText = {2} {3} ExceptionMessage = {4}",
                    exception.Message,
                    exception.CommandType,
                    exception.CommandText,
                    parameters,
                    exception.InnerException.Message);

                CreateLogEntry(ErrorSeverity.Exception, methodName, developerMessage, userMessage);
            }
            else if (ex is DatabaseMappingException)
            {
                DatabaseMappingException exception = (DatabaseMappingException)ex;

                // Records which mapper and which class failed, plus the underlying data error
                // message.
                developerMessage = string.Format(
                    "{0} MapperName = {1} MappedClass = {2} ExceptionMessage = {3}",
                    exception.Message,
                    exception.MapperName,
                    exception.ClassBeingMapped,
                    exception.InnerException.Message);

                CreateLogEntry(ErrorSeverity.Exception, methodName, developerMessage, userMessage);
            }
            else
            {
                CreateLogEntry(ErrorSeverity.Exception, methodName, developerMessage, userMessage);
            }
        }
    }
}

/*
 * Base class for data-access objects that run ADO.NET commands against SQL Server through the
 * System.Data.SqlClient types, or against SQLite through a provider factory looked up at
 * construction. A subclass builds commands with CreateCommand and CreateParameter, usually keeps
 * them in CommandList, gets an open connection from the Connection property, and reads results
 * with GetDataTable. The connection is created on first use and then reused. Dispose releases the
 * stored commands, and it also releases the connection unless the caller supplied it. Fill errors
 * are logged and collected in FillErrors instead of stopping the read, and LogException formats
 * database exceptions for the log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using ConnectionState = System.Data.ConnectionState;


namespace TaldaVo.ConnectLink.Common.Database
{
    public abstract class DatabaseInteractionObject : ClassLogger, IValidation, IDisposable
    {
        /// <summary>
        /// Collects the error from each row that failed during GetDataTable. It is never cleared
        /// here, so entries from every earlier fill on this object stay in the list.
        /// </summary>
        public List<Exception> FillErrors = new List<Exception>();
        private readonly string mConnectionString;
        private DatabaseType mDatabaseType;
        private DbProviderFactory mProviderFactory;

        /// <summary>
        /// Commands stored here are owned by this object and disposed by Dispose. Subclasses choose
        /// the keys.
        /// </summary>
        protected Dictionary<string, DbCommand> CommandList = new Dictionary<string, DbCommand>();

        /// <summary>
        /// No connection is opened yet; the Connection property creates one from the connection
        /// string on first use.
        /// </summary>
        protected DatabaseInteractionObject(DatabaseType type, string connectionString)
            : base(LoggingLibrary.ConsoleLibrary, "DatabaseInteractionObject")
        {
            GeneralUtilities.VerifyStringNotNullOrBlank(connectionString, "ConnectionString", LoggingLibrary.ConsoleLibrary);

            mConnectionString = connectionString;
            mDatabaseType = type;

            Setup();
        }

        /// <summary>
        /// Lets several objects share one connection. A non-null connection is marked external, so
        /// Dispose drops the reference without closing it. Passing null makes this behave like the
        /// other constructor.
        /// </summary>
        protected DatabaseInteractionObject(DatabaseType type, string connectionString, DbConnection connection)
            : base(LoggingLibrary.ConsoleLibrary, "DatabaseInteractionObject")
        {
            GeneralUtilities.VerifyStringNotNullOrBlank(connectionString, "ConnectionString", LoggingLibrary.ConsoleLibrary);

            mConnection = connection;
            if (mConnection != null)
            {
                mExternalConnection = true;
            }
            
            mConnectionString = connectionString;
            mDatabaseType = type;

            Setup();
        }

        /// <summary>
        /// Decides how commands, adapters and connections get made. SqlClient needs no factory
        /// because the SqlClient types are built directly. SqliteClient loads its factory from the
        /// provider name registered in configuration. Any other type ends up with no factory and
        /// throws. After this returns, every non-SqlClient instance has a non-null factory, which
        /// CreateCommand and GetDataTable rely on.
        /// </summary>
        private void Setup()
        {
            if (mDatabaseType == DatabaseType.SqliteClient)
            {
                try
                {
                    mProviderFactory = DbProviderFactories.GetFactory("TaldaVo_System.Data.SQLite");
                }
                catch
                {
                    // The lookup failure is replaced by this message, so the original exception is
                    // not kept.
                    throw new Exception("Invalid or missing config file. Could not load database provider.");
                }
            }

            if (mDatabaseType != DatabaseType.SqlClient && mProviderFactory == null)
            {
                throw new Exception("No database provider could be found.");
            }
        }

        private DbConnection mConnection;
        /// <summary>
        /// True only when the second constructor received a non-null connection.
        /// </summary>
        private bool mExternalConnection;

        #region IDisposable
        private bool m_currentlyDisposed;

        public void Dispose()
        {
            // The flag makes a second Dispose call do nothing, so the commands and the connection
            // are released only once.
            if (!m_currentlyDisposed)
            {
                m_currentlyDisposed = true;
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Commands in CommandList are disposed and the list is set to null, so a subclass must not
        /// use CommandList after this. An owned connection is closed if it is open and then
        /// disposed. An external one is left open for its owner. In both cases the field is
        /// cleared.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (CommandList != null)
            {
                foreach (var pair in CommandList)
                {//Make sure all commands get disposed
                    pair.Value.Dispose();
                }
                CommandList.Clear();
                CommandList = null;
            }

            if (mConnection != null && !mExternalConnection)
            {
                if (mConnection.State == ConnectionState.Open)
                {
                    mConnection.Close();
                }
                mConnection.Dispose();
            }

            mConnection = null;
        }
        #endregion //IDisposable

        #region IValidation
        public ValidationResult Validate()
        {
            // The result is built the same way on every call. An error is added only for an empty
            // connection string; the constructors have already passed that string to
            // VerifyStringNotNullOrBlank.
            ValidationResult result = new ValidationResult(ClassName, GeneralUtilities.InvalidString);

            if (string.IsNullOrEmpty(mConnectionString))
            {
                ValidationError connString = new ValidationError("ConnectionString", string.Empty, "The connection string is null or empty")
                {
                    DeveloperMessage = "The connection string is null or empty for a DatabaseInteractionObject"
                };

                result.AddError(connString);
            }

            return result;
        }
        #endregion //IValidation

        #region Properties
        protected DatabaseType DataBaseType
        {
            get { return mDatabaseType; }
        }

        protected string ConnectionString
        {
            get { return mConnectionString; }
        }
        #endregion //Properties

        #region Database Access Functions

        /// <summary>
        /// This function creates a command of the appropriate type. It's nothing more than a convenience. 
        /// Note that you MUST dispose of the datbase command appropriately. Typically you'll save the return to the DbCommand List
        /// so it gets automatically disposed.
        /// </summary>
        protected DbCommand CreateCommand()
        {
            if (mDatabaseType == DatabaseType.SqlClient)
            {
                return new SqlCommand();
            }
            // For every non-SqlClient type, Setup either set this factory or threw in the
            // constructor, so it is not null here.
            return mProviderFactory.CreateCommand();
        }

        /// <summary>
        /// Asks the command itself for the parameter so its type matches the command's provider.
        /// The caller still sets Value and adds the parameter to the command's Parameters.
        /// </summary>
        protected DbParameter CreateParameter(DbCommand cmd, string name)
        {
            DbParameter param = cmd.CreateParameter();
            param.ParameterName = name;
            return param;
        }

        /// <summary>
        /// The command must already carry its connection (for example, from Connection), because
        /// only the adapter is set up here. Each call makes a fresh adapter and a new table, and
        /// fill errors go to adapter_FillError instead of ending the fill.
        /// </summary>
        protected DataTable GetDataTable(DbCommand command)
        {
            DataTable  dt = new DataTable();

            DbDataAdapter da = null;

            if (mDatabaseType == DatabaseType.SqlClient)
            {
                da = new SqlDataAdapter();
            }
            else
            {
                da = mProviderFactory.CreateDataAdapter();
            }

            da.SelectCommand = command;
            da.ContinueUpdateOnError = true;
            da.FillError += adapter_FillError;
            da.Fill(dt);

            return dt;
        }

        /// <summary>
        /// Logs the failing table's name and the error to the event log, keeps the error in
        /// FillErrors, and sets Continue so the adapter skips that row and fills the rest.
        /// </summary>
        void adapter_FillError(object sender, FillErrorEventArgs e)
        {
            ClassLogger logger = new ClassLogger(LoggingLibrary.EventLogLibrary, "DatabaseInteractionObject");
            logger.CreateLogEntry(ErrorSeverity.Error, "GetDataTable", string.Format("Error filling table {1} - {0}.", e.Errors.ToString(), e.DataTable.TableName), string.Empty);

            FillErrors.Add(e.Errors);

            e.Continue = true;
        }

        /// <summary>
        /// Builds log text of name-value pairs with no separator between them. For parameters a=1
        /// and b=2 the result is "Parameters: a-1b-2."; for an empty list it is "No Parameters.".
        /// </summary>
        protected string GetParameterString(IList<IDataParameter> parameters)
        {
            int paramCount = parameters.Count;
            string paramString = paramCount > 0 ? "Parameters: " : "No Parameters";

            for (int i = 0; i < paramCount; i++)
            {
                IDataParameter param = parameters[i];
                paramString += param.ParameterName + "-" + param.Value;
            }

            return paramString + ".";
        }

        /// <summary>
        /// Does nothing if the connection is already open. InvalidOperationException and
        /// DbException from Open become DatabaseConnectionException; other exceptions pass through
        /// unchanged.
        /// </summary>
        protected void OpenConnection(DbConnection connection)
        {
            if (connection.State != ConnectionState.Open)
            {
                try
                {
                    connection.Open();
                }
                catch (InvalidOperationException ex)
                {
                    throw new DatabaseConnectionException("Connection string error or connection already open.", ex);
                }
                catch (DbException ex)
                {
                    throw new DatabaseConnectionException("Unknown error opening database.", ex);
                }
            }
        }
        /// <summary>
        /// Returns the same connection on every call, creating it on first use and opening it if it
        /// is not open. Any failure is logged and retried once: on the first failure attempt
        /// becomes 1 and the field is cleared; on the second it becomes 2 and the exception is
        /// rethrown. That makes at most two tries per access.
        /// </summary>
        public DbConnection Connection
        {
            get
            {
                int attempt = 0;
                bool bTry = true;

                while (bTry)
                {
                    try
                    {
                        if (mConnection == null)
                        {
                            if (mDatabaseType == DatabaseType.SqlClient)
                            {
                                mConnection = new SqlConnection(mConnectionString);
                            }
                            else if (mProviderFactory != null)
                            {
                                mConnection = mProviderFactory.CreateConnection();
                                mConnection.ConnectionString = mConnectionString;
                            }
                            else
                            {
                                throw new Exception("Unknown Database Type");
                            }
                        }
                        OpenConnection(mConnection);
                        bTry = false;
                    }
                    catch (Exception ex)
                    {
                        ClassLogger logger = new ClassLogger(LoggingLibrary.EventLogLibrary, "DatabaseInteractionObject");
                        logger.CreateLogEntry(ex, "Connection accessor", "an exception was caught accessing connection object", string.Empty);
                        if (++attempt >= 2)
                        {
                            logger.CreateLogEntry(ErrorSeverity.Error, "Connection accessor", "tried twice...bailing out and throwing exception", string.Empty);
                            throw ex;
                        }
                        else
                        {
                            // Clearing the field makes the next pass through the loop build a new
                            // connection object from the stored connection string.
                            mConnection = null;
                        }
                    }
                }

                return mConnection;
            }
        }

        /// <summary>
        /// Logs an exception, adding command or mapping details when the exception carries them.
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="ex"></param>
        /// <param name="developerMessage"></param>
        /// <param name="userMessage"></param>
        protected void LogException(string methodName, Exception ex, string developerMessage, string userMessage)
        {
            // Log the proper information based on the type of exception

            //Some silliness here with casting across a number of Exception types, but this verbosity shouldn't be
            //necessary elsewhere, so I didn't pull this into a function.
            string logMsg;
            // The two special branches log a message built from the exception's own details and
            // ignore developerMessage. Every other exception is logged with developerMessage only,
            // and the exception object itself is not passed to the log.
            if (ex is DatabaseCommandExecutionException)
            {
                DatabaseCommandExecutionException cmdEx = ex as DatabaseCommandExecutionException;

                string parameters = cmdEx.Parameters;

                logMsg = string.Format("{0} CommandType = {1} CommandText = {2} {3} ExceptionMessage = {4}",
                    cmdEx.Message,
                    cmdEx.CommandType,
                    cmdEx.CommandText,
                    parameters,
                    cmdEx.InnerException.Message);
                CreateLogEntry(ErrorSeverity.Error, methodName, logMsg, userMessage);
            }
            else if (ex is DatabaseMappingException)
            {
                DatabaseMappingException rEx = ex as DatabaseMappingException;

                logMsg = string.Format("{0} MapperName = {1} MappedClass = {2} ExceptionMessage = {3}",
                    rEx.Message,
                    rEx.MapperName,
                    rEx.ClassBeingMapped,
                    rEx.InnerException.Message);
                CreateLogEntry(ErrorSeverity.Error, methodName, logMsg, userMessage);
            }
            else
            {
                CreateLogEntry(ErrorSeverity.Error, methodName, developerMessage, userMessage);
            }
        }
        #endregion //Database Access Functions
    }
}

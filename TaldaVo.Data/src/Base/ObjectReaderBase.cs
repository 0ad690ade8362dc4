using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;

using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Base
{
    /// <summary>
    /// Abstract base class for all DataObject readers.
    /// </summary>
    /// <typeparam name="T">The class of object passed to the class.</typeparam>
    public abstract class ObjectReaderBase<T> : DatabaseInteractionObject where T : DatabaseItem
    {
        #region Properties

        /// <summary>
        /// The text of the command to run.
        /// </summary>
        protected abstract string CommandText { get; }

        /// <summary>
        /// Type of the command being executed. There should be no instances in which this value changes for the class.
        /// </summary>
        protected static CommandType CommandType
        {
            // Every reader runs a stored procedure, so CommandText holds only the procedure name
            // and the parameters are bound by name.
            get { return CommandType.StoredProcedure; }
        }

        #endregion

        #region Construction

        protected ObjectReaderBase( string connectionString )
            : base( connectionString )
        {
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Executes the reader against the database.
        /// </summary>
        /// <returns>A read-only collection of items read from the database.</returns>
        public virtual ReadOnlyCollection<T> Execute()
        {
            ReadOnlyCollection<T> results;
            // The connection is disposed when this block exits, on success or failure, so the
            // reader and its results must be fully consumed inside it.
            using ( IDbConnection connection = GetConnection() )
            {
                IDbCommand command = connection.CreateCommand();
                command.Connection = connection;
                command.CommandText = CommandText;
                command.CommandType = CommandType;

                // Parameters are built before the connection opens, so the same collection can be
                // written into the exception text if execution fails.
                Collection<IDataParameter> parameters = GetParameters( command );
                for ( int count = parameters.Count, i = 0; i < count; i++ )
                {
                    command.Parameters.Add( parameters[ i ] );
                }

                // Opening happens after the command is fully set up, which keeps the connection
                // open only for the execution itself.
                OpenConnection( connection );

                try
                {
                    using ( IDataReader reader = command.ExecuteReader() )
                    {
                        try
                        {
                            // The mapper reads every row while the reader is still open; the
                            // returned collection holds only materialized objects, so it stays
                            // usable after the connection closes.
                            MapperBase<T> mapper = GetMapper();
                            results = mapper.ReadAll( reader );
                        }
                        finally
                        {
                            // The explicit Close runs before the using block disposes the reader,
                            // so it is closed even if mapping throws partway through the rows.
                            reader.Close();
                        }
                    }
                }
                catch ( DbException exception )
                {
                    // Provider errors are wrapped with the procedure name, command type and
                    // parameter values, logged, and rethrown so callers see a single exception
                    // type.
                    DatabaseCommandExecutionException dataException = new DatabaseCommandExecutionException( "An error occurred executing a database command.", CommandText, CommandType, GetParameterString( parameters ), exception );

                    LogException( "Execute", dataException,
                                  dataException.Message, GeneralUtilities.GetLocalizedProgrammingError() );
                    throw dataException;
                }
                catch ( InvalidOperationException exception )
                {
                    DatabaseCommandExecutionException dataException = new DatabaseCommandExecutionException( "An error occurred executing a database command.", CommandText, CommandType, GetParameterString( parameters ), exception );

                    LogException( "Execute", dataException,
                                  dataException.Message, GeneralUtilities.GetLocalizedProgrammingError() );
                    throw dataException;
                }
            }
            return results;
        }

        #endregion

        #region Protected Functions

        /// <summary>
        /// Retrieves the mapper appropriate for this reader. The mapper controls how the data is read from the database and
        /// transformed in to objects.
        /// </summary>
        /// <returns>The <see cref="MapperBase{T}"/> for the reader.</returns>
        protected abstract MapperBase<T> GetMapper();

        /// <summary>
        /// Constructs the collection of parameters to pass to the command.
        /// </summary>
        /// <param name="command">The command to which the parameters will be added.</param>
        /// <returns>The collection of parameters.</returns>
        protected virtual Collection<IDataParameter> GetParameters( IDbCommand command )
        {
            // The default binds no parameters, for procedures that take none; overrides add their
            // own.
            Collection<IDataParameter> parameters = new Collection<IDataParameter>();
            return parameters;
        }

        #endregion
    }
}

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;

using TaldaVo.Common.Exceptions;

namespace TaldaVo.Data.Base
{
    /// <summary>
    ///     Generic class for deleting an object in the database.
    /// </summary>
    /// <typeparam name="T">The type of object to delete in the database.</typeparam>
    public abstract class ObjectDeleterBase< T > : DatabaseInteractionObject
    {
        #region Properties

        /// <summary>
        ///     Gets the name of the command to execute.
        /// </summary>
        /// <value>The name of the command to execute.</value>
        protected abstract string CommandText { get; }

        /// <summary>
        ///     The type of command.
        /// </summary>
        /// <value>The type of command.</value>
        protected abstract CommandType CommandType { get; }

        #endregion

        /// <summary>
        ///     Creates and initializes a new instance of the ObjectDeleterBase class.
        /// </summary>
        /// <param name="connectionString">The connection string identifying the database.</param>
        protected ObjectDeleterBase( string connectionString ) : base( connectionString )
        {
        }

        #region Methods

        /// <summary>
        ///     Constructs an instance of the CommandParameter given the specified data command.
        /// </summary>
        /// <param name="command">The data command the CommandParameter will be utilized with.</param>
        /// <param name="item">The item to construct the CommandParameter with.</param>
        /// <returns>
        ///     An instance of the CommandParameter given the specified item.
        /// </returns>
        protected abstract Collection< IDataParameter > GetParameters( IDbCommand command, T item );

        /// <summary>
        ///     Deletes an objects in the collection.
        /// </summary>
        /// <param name="collection">A collection of objects to be deleted in the database.</param>
        public void Execute( IList< T > collection )
        {
            // An empty collection returns without opening a connection. A null collection throws a
            // NullReferenceException here.
            int collectionCount = collection.Count;
            if( collectionCount > 0 )
            {
                using( IDbConnection conn = GetConnection() )
                {
                    // One command and one connection are reused for every item. The parameters are
                    // rebuilt for each item.
                    IDbCommand command = conn.CreateCommand();
                    command.Connection = conn;
                    command.CommandText = CommandText;
                    command.CommandType = CommandType;
                    OpenConnection( conn );

                    try
                    {
                        for( int i = 0; i < collectionCount; i++ )
                        {
                            T item = collection[ i ];

                            // Clearing is required because the parameters from the previous item
                            // would otherwise be sent again.
                            command.Parameters.Clear();

                            Collection< IDataParameter > parameters = GetParameters( command, item );
                            int paramCount = parameters.Count;
                            for( int paramIndex = 0; paramIndex < paramCount; paramIndex++ )
                            {
                                command.Parameters.Add( parameters[ paramIndex ] );
                            }

                            // Each item runs in its own call, with no transaction. If a later item
                            // fails, the items already deleted stay deleted.
                            try
                            {
                                command.ExecuteNonQuery();
                            }
                            catch( DbException dEx )
                            {
                                // The parameter values are captured in the exception so the
                                // failing item can be identified. The message calls it a scalar
                                // command although ExecuteNonQuery was used.
                                DatabaseCommandExecutionException dataEx =
                                    new DatabaseCommandExecutionException(
                                        "An error occurred executing a scalar database command.", CommandText,
                                        CommandType, GetParameterString( parameters ), dEx );

                                LogException( "Execute", dataEx, dataEx.Message, dataEx.Message );
                                // The first failure stops the loop, so the items after it are not
                                // attempted.
                                throw dataEx;
                            }
                        }
                    }
                    finally
                    {
                        // Close runs on failure as well, before the using block disposes the
                        // connection.
                        conn.Close();
                    }
                }
            }
        }

        #endregion
    }
}

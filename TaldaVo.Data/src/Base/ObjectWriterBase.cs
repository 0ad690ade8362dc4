using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;

using TaldaVo.Common;
using TaldaVo.Common.Exceptions;



namespace TaldaVo.Data.Base
{
    /// <summary>
    /// A class used to write or update one or more objects into the database.
    /// </summary>
    /// <typeparam name="T">The type of object that the writer will create.</typeparam>
    public abstract class ObjectWriterBase<T> : DatabaseInteractionObject where T : DatabaseItem
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ObjectWriterBase class.
        /// </summary>
        /// <param name="connectionString">The connection string used to access the database</param>
        protected ObjectWriterBase(string connectionString)
            : base(connectionString)
        { }

        #endregion

        #region Public members

        /// <summary>
        /// Writes all items into the database.
        /// </summary>
        /// <param name="collection">List of objects to be written.</param>
        /// <returns>A read only collection of objects written to the database.</returns>
        public ReadOnlyCollection<T> Execute(IList<T> collection)
        {
            // Create size adjusted collection to be returned at the end of the method.
            Collection<T> newCollection = new Collection<T>();

            // Create count variable to make the remainder of the code cleaner and easier to understand.
            int count = collection.Count;

            // Only do something if the collection is not empty.
            if (count > 0)
            {
                // Create connection.
                using (IDbConnection connection = GetConnection())
                {
                    // Create command.
                    IDbCommand command = connection.CreateCommand();
                    // The command is bound to the connection before the loop, and the same command
                    // object is reused for every item in the collection.
                    command.Connection = connection;
                    command.CommandText = CommandText;
                    // CommandType is always StoredProcedure here, so CommandText must name a
                    // stored procedure, not a SQL statement.
                    command.CommandType = CommandType;

                    // Open the connection.
                    OpenConnection(connection);

                    // The finally closes the connection even when an item throws partway through,
                    // so items before the failing one stay written and are not rolled back.
                    try
                    {
                        // Iterate over all the items to be created.
                        for (int i = 0; i < count; i++)
                        {
                            // Get the next item to be created.
                            T item = collection[i];

                            // Clear the command parameters.
                            command.Parameters.Clear();

                            // Add parameters for that object to the command.
                            Collection<IDataParameter> parameters = GetParameters(command, item);

                            // Parameters are rebuilt for each item because the collection is
                            // cleared above; adding the same parameter objects to two commands
                            // would not be valid.
                            int parameterCount = parameters.Count;
                            for (int j = 0; j < parameterCount; j++)
                                command.Parameters.Add(parameters[j]);

                            // Execute the command.
                            // While sometimes the return of this command appears unnecessary as a result of the output parameter, it also combines error checking and database changes into one location.  This is important because we can generate events for database errors and them throw exceptions which can in turn replicated to the user.
                            Int32 databaseItemId;
                            try
                            {
                                // ExecuteScalar returns the first column of the first row; the
                                // stored procedure is expected to select the new item ID there. A
                                // null result converts to 0, and DBNull makes Convert.ToInt32
                                // throw an InvalidCastException, which the DbException handler
                                // does not catch.
                                object obj = command.ExecuteScalar();
                                // The item passed in is changed in place: its ItemId becomes the
                                // database ID, and the same instance is added to the returned
                                // collection.
                                databaseItemId = Convert.ToInt32(obj);

                                // Asign the parameter.
                                item.ItemId = databaseItemId;

                                // Add the item to the collection to be returned.
                                newCollection.Add(item);

                                // Check return and out parameters.
                                foreach (IDataParameter dataParameter in command.Parameters)
                                {
                                    // Return and output values are only checked after
                                    // ExecuteScalar, so a nonzero error return throws after the
                                    // item was already given an ID and added to the result list.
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
                                            // Throws ArgumentOutOfRangeException when the error
                                            // return parameter is nonzero. That exception is not a
                                            // DbException, so it is neither wrapped nor logged
                                            // here.
                                            CommandReturnParameter(dataParameter.ParameterName, dataParameter.Value);
                                            break;
                                    }
                                }
                            }
                            catch (DbException dbException)
                            {
                                // Wrap the exception.
                                DatabaseCommandExecutionException databaseCommandExecutionException = new DatabaseCommandExecutionException("An error occurred executing a scalar database command.", CommandText, CommandType, GetParameterString(parameters), dbException);

                                // Log the exception.
                                LogException("Execute", databaseCommandExecutionException, databaseCommandExecutionException.Message, databaseCommandExecutionException.Message);

                                // Rethrow the exception to the caller.
                                throw databaseCommandExecutionException;
                            }
                        }
                    }
                    finally
                    {
                        // Close the connection.
                        connection.Close();
                    }
                }
            }

            // For an empty input list, no connection is opened and an empty read-only collection
            // is returned.
            return new ReadOnlyCollection<T>(newCollection);
        }

        #endregion


        #region Protected members

        /// <summary>
        /// Gets the command tect to be executed in the database.
        /// </summary>
        protected abstract string CommandText
        { get; }

        /// <summary>
        /// Gets the command type to be executed in the database.
        /// </summary>
        protected static CommandType CommandType
        {
            // Static, so every derived writer runs its CommandText as a stored procedure.
            get { return CommandType.StoredProcedure; }
        }

        /// <summary>
        /// A helper method to create a return parameter.
        /// </summary>
        /// <param name="command">An IDbCommand used to create the parameter.</param>
        /// <returns>An IDataParameter with the ParameterName and Direction set as a return value.</returns>
        protected IDataParameter CreateErrorReturnParameter(IDbCommand command)
        {
            // A return-value parameter receives the procedure's RETURN code, and
            // CommandReturnParameter checks it against zero.
            IDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = GeneralUtilities.ErrorReturnParameter;
            parameter.Direction = ParameterDirection.ReturnValue;

            return parameter;
        }

        /// <summary>
        /// An abstract method to get the parameters associated with an object being created.
        /// </summary>
        /// <param name="command">An IDbCommand used to create the parameter.</param>
        /// <param name="item">The item associated with the parameters.</param>
        /// <returns>A collection of IDataParameters associated with the passed in DatabaseItem.</returns>
        protected abstract Collection<IDataParameter> GetParameters(IDbCommand command, T item);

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

        #endregion
    }
}

using System.Data;
using System.Collections.ObjectModel;

using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// A class used to write single results results to the database.
    /// </summary>
    public class SingleResultsWriter : ObjectWriterBase<SingleResultsValue>
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the SingleResultsWriter class.
        /// </summary>
        /// <param name="connectionString">The connection string used to access the database.</param>
        public SingleResultsWriter(string connectionString)
            : base(connectionString)
        { }

        #endregion


        #region ObjectReader members

        /// <summary>
        /// Gets the command type to be executed in the database, in this case "usp_CreateSingleListResult".
        /// </summary>
        protected override string CommandText
        {
            // The parameter names below must match the parameters of this stored procedure. No
            // parameter is given an explicit type, so the provider infers each type from its
            // value.
            get { return "usp_CreateSingleListResult"; }
        }

        /// <summary>
        /// A method to get the parameters associated with an object being created and that can be passed to the database.
        /// </summary>
        /// <param name="command">An IDbCommand used to create the parameter.</param>
        /// <param name="item">The object to get the parameters associated for that object.</param>
        /// <returns>A collection of IDataParameters associated with the passed in object.</returns>
        protected override Collection<IDataParameter> GetParameters(IDbCommand command, SingleResultsValue item)
        {
            // Create a collection to hold the return parameters.
            Collection<IDataParameter> parameters = new Collection<IDataParameter>();

            // Build and define the parameter collection.
            IDataParameter parameter = command.CreateParameter();
            // No error return parameter is added, so a nonzero return code from the procedure is
            // not checked for these writes.
            parameter.ParameterName = "TestCommandResultsId";
            parameter.Value = item.TestCommandResultsId;
            parameters.Add(parameter);

            parameter = command.CreateParameter();
            parameter.ParameterName = "ExpectedResultsId";
            parameter.Value = item.ExpectedResultsId;
            parameters.Add(parameter);

            parameter = command.CreateParameter();
            parameter.ParameterName = "Value";
            // Value is passed as it stands; a null value is not converted to DBNull here.
            parameter.Value = item.Value;
            parameters.Add(parameter);

            parameter = command.CreateParameter();
            parameter.ParameterName = "ItemNumber";
            parameter.Value = item.ItemNumber;
            parameters.Add(parameter);

            return parameters;
        }

        #endregion
    }
}

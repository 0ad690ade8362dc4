using System.Data;
using System.Collections.ObjectModel;

using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
    /// <summary>
    /// A class used to write HardwareVersionResult results to the database.
    /// </summary>
    public class HardwareVersionWriter : ObjectWriterBase<HardwareVersion>
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the HardwareVersionWriter class.
        /// </summary>
        /// <param name="connectionString">The connection string used to access the databsae.</param>
        public HardwareVersionWriter(string connectionString)
            : base(connectionString)
        { }

        #endregion


        #region ObjectReader members

        /// <summary>
        /// Gets the command type to be executed in the database, in this case "usp_CreateHardwareVersion".
        /// </summary>
        protected override string CommandText
        {
            get { return "usp_CreateHardwareVersion"; }
        }

        /// <summary>
        /// A method to get the parameters associated with an object being created and that can be passed to the database.
        /// </summary>
        /// <param name="command">An IDbCommand used to create the parameter.</param>
        /// <param name="item">The object to get the parameters associated for that object.</param>
        /// <returns>A collection of IDataParameters associated with the passed in object.</returns>
        protected override Collection<IDataParameter> GetParameters(IDbCommand command, HardwareVersion item)
        {
            // Create a collection to hold the return parameters.
            Collection<IDataParameter> parameters = new Collection<IDataParameter>();

            // Build and define the parameter collection.
            IDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = "HardwareId";
            parameter.Value = item.HardwareId;
            parameters.Add(parameter);

            parameter = command.CreateParameter();
            parameter.ParameterName = "VersionNumber";
            parameter.Value = item.VersionNumber;
            parameters.Add(parameter);

            parameter = command.CreateParameter();
            parameter.ParameterName = "Name";
            parameter.Value = item.Name;
            parameters.Add(parameter);

            parameter = command.CreateParameter();
            parameter.ParameterName = "Description";
            parameter.Value = item.Description;
            parameters.Add(parameter);

            return parameters;
        }

        #endregion
    }
}

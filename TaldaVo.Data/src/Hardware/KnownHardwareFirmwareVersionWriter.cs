using System.Collections.ObjectModel;
using System.Data;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
    /// <summary>
    /// Encapsulates a mechanism for updating known hardware with the current 
    /// firmware information.
    /// </summary>
    public class KnownHardwareFirmwareVersionWriter : ObjectWriterBase<KnownHardwareFirmwareVersion>
    {
        /// <summary>
        /// Constructs and initializes a new instance of the 
        /// <see cref="KnownHardwareFirmwareVersionWriter"/> class
        /// The constructor requires one argument, the database connection
        /// string.
        /// </summary>
        /// <param name="connectionString">specifies the database connection
        /// string to use when connecting to and from the database.</param>
        public KnownHardwareFirmwareVersionWriter (string connectionString) 
            : base(connectionString)
        {

        }

        /// <summary>
        /// Specifies the stored procedure that will be used to execute the 
        /// update to the database.
        /// </summary>
        protected override string CommandText
        {
            get { return "usp_UpdateKnownHardwareFirmwareVersion"; }
        }

        /// <summary>
        /// Gets a collection containing the configured parameters for the
        /// stored procedure that updates the firmware versions of known hardware.
        /// </summary>
        /// <param name="command">specifies the database command used for 
        /// retrieving the parameters from ( <see cref="IDataParameter"/>).</param>
        /// <param name="item">specifies the known hardware firmware version object as a source
        /// of information for specifying the parameter values.</param>
        /// <returns>
        /// A collection of database parameters <see cref="Collection<IDataParameter>"/>
        /// to be used when executing the stored procedure that will update
        /// the firmware versions of known hardware.
        /// </returns>
        protected override Collection<IDataParameter> GetParameters(IDbCommand command, KnownHardwareFirmwareVersion item)
        {
            Collection<IDataParameter> parameters = new Collection<IDataParameter>();

            // pass the known hardware id as part of the update
            IDataParameter parameter = command.CreateParameter();
            // Parameter names must match usp_UpdateKnownHardwareFirmwareVersion; both the
            // production and current firmware are always sent together.
            parameter.ParameterName = "KnownHardwareId";
            parameter.Value = item.KnownHardwareId;
            parameters.Add(parameter);

            // extract the information from the firmware version
            parameter = command.CreateParameter();
            parameter.ParameterName = "ProductionFirmwareVersionId";
            parameter.Value = item.ProductionFirmwareVersionId;
            parameters.Add(parameter);

            parameter = command.CreateParameter();
            parameter.ParameterName = "ProductionFirmwareDate";
            parameter.Value = item.ProductionFirmwareDate;
            parameters.Add(parameter);

            parameter = command.CreateParameter();
            parameter.ParameterName = "CurrentFirmwareVersionId";
            parameter.Value = item.CurrentFirmwareVersionId;
            parameters.Add(parameter);

            parameter = command.CreateParameter();
            parameter.ParameterName = "CurrentFirmwareDate";
            parameter.Value = item.CurrentFirmwareDate;
            parameters.Add(parameter);

            return parameters;
        }
    }
}

/*
 * Supplies the parameters for usp_CreateLocation from a Location: the company's ItemId, the five
 * address fields and the description. ObjectWriterBase provides the command, and this class only
 * names the procedure and fills the parameters. Each parameter name has to match the procedure's
 * parameter names.
 */
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.ReportingSystems
{
    /// <summary>
    /// Saves an Location to the underlying data source.
    /// </summary>
    public class LocationWriter : ObjectWriterBase<Location>
    {
        #region Constructors

        /// <summary>
        /// Instantiates a <see cref="LocationWriter"/>.
        /// </summary>
        /// <param name="connectionString">The connection string used to connect to the data source.</param>
        public LocationWriter(string connectionString) :
            base(connectionString)
        {
        }
        #endregion

        #region Properties

        protected override string CommandText => "usp_CreateLocation";

        #endregion

        #region Methods

        /// <summary>
        /// The collection holds seven parameters in a fixed order: company, the five address
        /// fields, then description.
        /// </summary>
        protected override Collection<IDataParameter> GetParameters(IDbCommand command, Location item)
        {
            Collection<IDataParameter> parameters = new Collection<IDataParameter>();
            
            IDataParameter param = command.CreateParameter();
            param.ParameterName = "CompanyId";
            // Company and Address are dereferenced without checks, so a null value for either
            // throws NullReferenceException here.
            param.Value = item.Company.ItemId;
            parameters.Add(param);

            param = command.CreateParameter();
            param.ParameterName = "StreetAddress1";
            // Address values are passed as stored. A field never set still holds
            // GeneralUtilities.InvalidString and is written as that value.
            param.Value = item.Address.StreetAddress1;
            parameters.Add(param);

            param = command.CreateParameter();
            param.ParameterName = "StreetAddress2";
            param.Value = item.Address.StreetAddress2;
            parameters.Add(param);

            param = command.CreateParameter();
            param.ParameterName = "City";
            param.Value = item.Address.City;
            parameters.Add(param);

            param = command.CreateParameter();
            param.ParameterName = "State";
            param.Value = item.Address.State;
            parameters.Add(param);

            param = command.CreateParameter();
            param.ParameterName = "Country";
            param.Value = item.Address.Country;
            parameters.Add(param);

            param = command.CreateParameter();
            param.ParameterName = "Description";
            param.Value = item.Description;
            parameters.Add(param);

            return parameters;
        }

        #endregion
    }
}

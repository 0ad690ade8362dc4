/*
 * Supplies the stored procedure name and the parameters the writer base uses to create a company
 * record.
 */
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.ReportingSystems
{
	public class CompanyWriter : ObjectWriterBase<Company>
	{

		public CompanyWriter(string connectionString) : base(connectionString)
		{
		}

        protected override string CommandText
        {
            get { return "usp_CreateCompany"; }
        }

        /// <summary>
        /// Creates the parameters through the given command so they match its provider; the names
        /// carry no prefix, and the values come from Name and Description as they are, in that
        /// order.
        /// </summary>
        protected override Collection<IDataParameter> GetParameters(IDbCommand command, Company item)
        {
	        Collection<IDataParameter> parameters;
	        
	        IDataParameter parameter;

			parameters = new Collection<IDataParameter>();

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
    }
}

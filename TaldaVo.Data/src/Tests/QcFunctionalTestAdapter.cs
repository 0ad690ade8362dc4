/*
 * Runs the usp_GetQcFunctionalTest stored procedure for one functional test id. Execute in the
 * base class creates the command, adds the single FunctionalTestId parameter built here and fills
 * ResultsTable with the rows returned.
 */
using System.Collections.ObjectModel;
using System.Data;

using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    public class QcFunctionalTestAdapter : ObjectAdapterBase
    {
        public QcFunctionalTestAdapter(string connectionString, int id)
            : base(connectionString)
        {
            m_connectionString = connectionString;
            m_databaseId = id;
        }

        protected override string CommandText
        {
            get { return "usp_GetQcFunctionalTest"; }
        }

        protected override Collection<IDataParameter> GetParameters(IDbCommand command)
        {
            Collection<IDataParameter> parameters = new Collection<IDataParameter>();
            // The parameter is created from the command that Execute passes in, so it belongs to
            // that command's provider; the id given at construction is sent unchanged.
            IDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = "FunctionalTestId";
            parameter.Value = m_databaseId;
            parameters.Add(parameter);

            return parameters;
        }

        private readonly string m_connectionString;
        private int m_databaseId;
    }
}

/*
 * Reads one QC functional test suite. ObjectReaderBase.Execute runs usp_GetQcFunctionalTestSuite
 * as a stored procedure, with the id given to the constructor passed as FunctionalTestSuiteId,
 * then hands the reader to a QcFunctionalTestSuiteMapper, which maps every row into the returned
 * read-only collection.
 */
#region namespace using

using System.Collections.ObjectModel;
using System.Data;

using TaldaVo.Data.Base;

#endregion

namespace TaldaVo.Data.Tests
{
    #region Public Classes

    public class QcFunctionalTestSuiteReader : ObjectReaderBase<QcFunctionalTestSuite>
    {
        #region Protected Members
        /// <summary>
        /// Protected and not readonly, so a subclass can change which suite a later Execute asks
        /// for.
        /// </summary>
        protected int m_databaseid;
        #endregion

        #region Construction

        public QcFunctionalTestSuiteReader( string connectionString, int id ) : base( connectionString )
        {
            m_databaseid = id;
        }

        #endregion

        #region Protected Functions
        protected override string CommandText { get { return "usp_GetQcFunctionalTestSuite"; } }

        protected override Collection<IDataParameter> GetParameters( IDbCommand command )
        {
            Collection<IDataParameter> parameters = new Collection<IDataParameter>();
            IDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = "FunctionalTestSuiteId";
            parameter.Value = m_databaseid;
            parameters.Add( parameter );
            return parameters;
        }

        protected override MapperBase<QcFunctionalTestSuite> GetMapper()
        {
            // A new mapper is created on each call, so each Execute reads through its own
            // instance.
            MapperBase<QcFunctionalTestSuite> mapper = new QcFunctionalTestSuiteMapper();
            return mapper;
        }
        #endregion
    }

    #endregion
}

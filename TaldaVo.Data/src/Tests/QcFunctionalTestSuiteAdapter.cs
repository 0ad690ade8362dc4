using System.Collections.ObjectModel;
using System.Data;

using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// Runs the same procedure as QcFunctionalTestSuiteReader, but through the adapter base, which
    /// keeps the results as a table rather than mapped objects.
    /// </summary>
    public class QcFunctionalTestSuiteAdapter : ObjectAdapterBase
    {
        #region Protected Members

        private readonly string m_connectionString;
        private int m_databaseId;

        #endregion

         #region Construction

        /// <summary>
        ///	Initializes a new instance of the <see cref="QcFunctionalTestSuiteAdapter"/> class.
        /// </summary>
        /// <param name="connectionString"> The connection string used to read test suite information from the database. </param>
        /// <param name="databaseId"> The database id of the functional test suite. </param>
        public QcFunctionalTestSuiteAdapter( string connectionString, int databaseId )
            : base( connectionString )
        {
            // The connection string is also kept here; the base class receives a copy too.
            m_connectionString = connectionString;
            m_databaseId = databaseId;
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// The text of the command to run.
        /// </summary>
        protected override string CommandText { get { return "usp_GetQcFunctionalTestSuite"; } }
        #endregion

        #region Protected Functions

       
        /// <summary>
        /// Constructs the collection of parameters to pass to the command.
        /// </summary>
        /// <param name="command">The command to which the parameters will be added.</param>
        /// <returns>The collection of parameters.</returns>
        protected override Collection<IDataParameter> GetParameters( IDbCommand command )
        {
            Collection<IDataParameter> parameters = new Collection<IDataParameter>();
            IDataParameter parameter = command.CreateParameter();

            // Must match the parameter name used by the reader for the same procedure, or the two
            // paths would bind differently.
            parameter.ParameterName = "FunctionalTestSuiteId";
            parameter.Value = m_databaseId;
            parameters.Add( parameter );

            return parameters;
        }

        #endregion
    }
}

/*
 * Names usp_CreateQcFunctionalTestSuite as the command for ObjectWriterBase and turns a
 * QcFunctionalTestSuite into its four parameters: the suite id, the inspector name, the locator
 * serial number and the notes.
 */
using System.Collections.ObjectModel;
using System.Data;
using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    public class QcFunctionalTestSuiteWriter : ObjectWriterBase<QcFunctionalTestSuite>
    {
        public QcFunctionalTestSuiteWriter( string connectionString ) : base( connectionString )
        {

        }

        #region Protected Properties

        protected override string CommandText
        {
            get
            {
                return "usp_CreateQcFunctionalTestSuite";
            }
        }

        protected override Collection<IDataParameter> GetParameters( IDbCommand command, QcFunctionalTestSuite item )
        {
            Collection<IDataParameter> parameters = new Collection<IDataParameter>();
            // Parameters are created from the passed command so they suit its provider; each
            // ParameterName has to match a parameter of the stored procedure.
            IDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = "QcFunctionalTestSuiteId";
            parameter.Value = item.ItemId;
            parameters.Add( parameter );

            parameter = command.CreateParameter();
            parameter.ParameterName = "QcInspectorName";
            // The Inspector property feeds QcInspectorName, the only parameter here whose name
            // differs from the property it comes from.
            parameter.Value = item.Inspector;
            parameters.Add( parameter );
            
            parameter = command.CreateParameter();
            parameter.ParameterName = "LocatorSerialNumber";
            parameter.Value = item.LocatorSerialNumber;
            parameters.Add( parameter );
            
            parameter = command.CreateParameter();
            parameter.ParameterName = "Notes";
            parameter.Value = item.Notes;
            parameters.Add( parameter );

            return parameters;
        }
        #endregion


    }
}

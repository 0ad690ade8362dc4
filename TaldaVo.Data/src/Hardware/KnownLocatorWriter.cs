/*
 * Names usp_CreateKnownLocator as the command for ObjectWriterBase and turns a KnownLocator into
 * the four parameters it takes: the hardware version id, the locator id, the antenna id and the
 * reporting system id.
 */
using System.Collections.ObjectModel;
using System.Data;
using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
    public class KnownLocatorWriter : ObjectWriterBase<KnownLocator>
    {
        public KnownLocatorWriter( string connectionString ) : base( connectionString )
        {

        }

        protected override string CommandText
        {
            get
            {
                return "usp_CreateKnownLocator";
            }
        }

        protected override Collection<IDataParameter> GetParameters( IDbCommand command, KnownLocator item )
        {
            Collection<IDataParameter> parameters = new Collection<IDataParameter>();
            // Each parameter is created from the passed command so it is of that command's
            // provider type; the names must match the stored procedure's parameter names.
            IDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = "HardwareVersionId";
            parameter.Value = item.HardwareVersionId;
            parameters.Add( parameter );

            parameter = command.CreateParameter();
            parameter.ParameterName = "KnownLocatorId";
            // Only the ids of the nested locator and antenna objects are sent; a null Locator or
            // Antenna throws NullReferenceException here.
            parameter.Value = item.Locator.ItemId;
            parameters.Add( parameter );

            parameter = command.CreateParameter();
            parameter.ParameterName = "KnownAntennaId";
            parameter.Value = item.Antenna.ItemId;
            parameters.Add( parameter );

            parameter = command.CreateParameter();
            parameter.ParameterName = "ReportingSystemId";
            parameter.Value = item.ReportingSystemId;
            parameters.Add( parameter );
            return parameters;
        }
    }
}

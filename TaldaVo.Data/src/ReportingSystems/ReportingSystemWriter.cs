/*
 * Supplies the usp_CreateReportingSystem stored procedure name and its four input parameters for
 * ObjectWriterBase to run when writing a ReportingSystem. The parameters are location id, serial
 * number, creation date and description.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.ReportingSystems
{
	public class ReportingSystemWriter : ObjectWriterBase<ReportingSystem>
	{
        public ReportingSystemWriter(String connectionString)
            : base(connectionString)
        {
        }

		protected override String CommandText {
			get
			{
				return "usp_CreateReportingSystem";
			}
		}

		protected override Collection<IDataParameter> GetParameters (IDbCommand command, ReportingSystem item)
		{
			Collection<IDataParameter> parameters = new Collection<IDataParameter>();
			// Parameter names follow the procedure's argument names, so SystemSerial carries
			// SystemSerialNumber.
			IDataParameter param = command.CreateParameter();
			param.ParameterName = "LocationId";
			param.Value = item.LocationId;
			parameters.Add(param);

			param = command.CreateParameter();
			param.ParameterName = "SystemSerial";
			param.Value = item.SystemSerialNumber;
			parameters.Add(param);

			param = command.CreateParameter();
			param.ParameterName = "CreationDate";
			// The creation date is passed as the DateTime value itself, with no UTC or timestamp
			// conversion here.
			param.Value = item.CreationDate;
			parameters.Add(param);

			param = command.CreateParameter();
			param.ParameterName = "Description";
			param.Value = item.Description;
			parameters.Add(param);

			return parameters;
		}
	}
}

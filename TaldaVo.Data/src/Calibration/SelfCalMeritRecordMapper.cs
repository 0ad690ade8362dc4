/*
 * Builds a SelfCalMeritRecord from one result row. It combines the row's ids, serial number,
 * timestamp and antenna position with the merit data list given to this mapper's constructor. The
 * same merit entries go into every record this mapper reads, whatever the row holds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;
using TaldaVo.Data.Properties;

namespace TaldaVo.Data.Calibration
{
	public class SelfCalMeritRecordMapper : ObjectMapperBase<SelfCalMeritRecord>
	{
		private readonly ReadOnlyCollection<SelfCalMeritData> mMeritList;

		public SelfCalMeritRecordMapper(ReadOnlyCollection<SelfCalMeritData> meritList)
		{
			mMeritList = meritList;
		}

		public override SelfCalMeritRecord Read (DataRow row)
		{
			try {
				int databaseId = (int)row ["SelfCalResultId"];
				int reportingSystemId = (int)row ["ReportingSystemId"];
				int knownHardwareId = (int)row ["KnownHardwareId"];
				int goldHardwareVersionId = (int)row ["GoldHardwareVersionId"];
				string serialNumber = (string)row ["SerialNumber"];
				// The stored timestamp is read as a long and converted to a DateTime marked as
				// UTC.
				DateTime date = GeneralUtilities.GetDateTimeFromTimeStamp ((long)row ["TimeStamp"], DateTimeKind.Utc);
				int antennaPosition = (int)row ["AntennaSwitchPosition"];
				
				// A fresh dictionary per row keeps records from sharing one. A null list gives an
				// empty dictionary. Two entries with the same FrequencyId make Add throw
				// ArgumentException, which the DataException handler does not catch.
				Dictionary<int, SelfCalMeritData> meritDict = new Dictionary<int, SelfCalMeritData> ();
				if (mMeritList != null) {
					foreach (SelfCalMeritData item in mMeritList) {
						meritDict.Add (item.FrequencyId, item);
					}
				}

				SelfCalMeritRecord record = new SelfCalMeritRecord (databaseId, reportingSystemId, knownHardwareId, date, antennaPosition, goldHardwareVersionId, serialNumber, meritDict);
				return record;
			} catch (DataException sqlEx) {
				DatabaseMappingException dmEx = DataUtilities.CreateMappingException("SelfCalMeritRecord", "SelfCalMeritRecordMapper", sqlEx);
				CreateLogEntry(ErrorSeverity.High, "Read", sqlEx.Message, Resources.MappingError);
				throw dmEx;
			}
		}
	}
}

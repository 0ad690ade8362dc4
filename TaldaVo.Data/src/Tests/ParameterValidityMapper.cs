/*
 * Builds a ParameterValidity from one database row. It first reads the validity type from the same
 * row with MeasurementValidityTypeMapper, then creates the subclass that type calls for. Read owns
 * the error handling and sets ValidityType on the result, while GetValidity only picks and
 * constructs the subclass.
 */
using System;
using System.Data;
using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;
using TaldaVo.Data.Properties;

namespace TaldaVo.Data.Tests
{
	public class ParameterValidityMapper : ObjectMapperBase<ParameterValidity>
	{
		public override ParameterValidity Read (DataRow row)
		{
			ParameterValidity validity = null;
			try { 
				MeasurementValidityTypeMapper validityTypeMapper = new MeasurementValidityTypeMapper ();
				MeasurementValidityType validityType = validityTypeMapper.Read (row);
				validity = GetValidity(row, validityType);
				validity.ValidityType = validityType;
				return validity;
			} catch (DataException sqlEx) {
				DatabaseMappingException dmEx = DataUtilities.CreateMappingException("MeasurementValidity", "MeasurementValidityMapper", sqlEx);
				CreateLogEntry(ErrorSeverity.High, "Read", sqlEx.Message, Resources.MappingError);
				throw dmEx;
			}
		}

		private static ParameterValidity GetValidity (DataRow row, MeasurementValidityType validityType)
		{
			ParameterValidity validity = null;
			// All five columns are read whatever the type, and DBNull becomes the matching invalid
			// sentinel. The unboxing casts need the stored values to be exactly int, float
			// (Single) and string, or they throw InvalidCastException.
			int validityId = (DBNull.Value == row ["ValidityId"]) ? GeneralUtilities.InvalidInt : (int)row ["ValidityId"];
			float rangedValMin = (DBNull.Value == row ["RangedValidityMin"]) ? GeneralUtilities.InvalidFloat : (float)row ["RangedValidityMin"];
			float rangedValMax = (DBNull.Value == row ["RangedValidityMax"]) ? GeneralUtilities.InvalidFloat : (float)row ["RangedValidityMax"];
			string singleValidityValue = (DBNull.Value == row ["SingleValidityValue"]) ? GeneralUtilities.InvalidString : (string)row ["SingleValidityValue"];
			string fixedListValueStr = (DBNull.Value == row ["FixedListValidityValue"]) ? GeneralUtilities.InvalidString : (string)row ["FixedListValidityValue"];

			// RangedValidity uses both bounds, MaxValidity only the maximum and MinValidity only
			// the minimum. SingleValidity and FixedList use their text columns, and AnyValue uses
			// only the id. A FixedList row, for example, ignores both range columns.
			switch (validityType.ValidityType) {
			case MeasurementValiditySpecification.RangedValidity:
				validity = new FloatRangeParameterValidity (validityId, rangedValMin, rangedValMax);
				break;

			case MeasurementValiditySpecification.MaxValidity:
				validity = new FloatMaxParameterValidity (validityId, rangedValMax);
				break;

			case MeasurementValiditySpecification.MinValidity:
				validity = new FloatMinParameterValidity (validityId, rangedValMin);
				break;

			case MeasurementValiditySpecification.SingleValidity:
				validity = new SingleValueParameterValidity (validityId, singleValidityValue);
				break;

			case MeasurementValiditySpecification.FixedList:
				validity = new FixedListParameterValidity (validityId, fixedListValueStr);
				break;

			case MeasurementValiditySpecification.AnyValue:
				validity = new AnyValueParameterValidity (validityId);
				break;
			}
			return validity;
		}
	}
}

/*
 * Base for mappers of versioned items: MapVersionData combines the id, name and description read
 * by MapItemData with a version number from the column each subclass names, and turns data errors
 * into a logged mapping exception.
 */
using System;
using System.Data;
using TaldaVo.Common;
using TaldaVo.Common.Exceptions;

namespace TaldaVo.Data.Base
{
	public abstract class VersionedItemMapper<T> : ItemTypeMapper<T> where T : VersionedItem
	{
		protected VersionedItem MapVersionData(DataRow row)
		{
			VersionedItem toReturn;

			int versionNumber;

			ItemType itemType;

            DatabaseMappingException mappingError;
			
			try
			{
				itemType = MapItemData(row);

				// A NULL version column becomes GeneralUtilities.InvalidInt.
				versionNumber = (DBNull.Value == row[VersionColumnName]) ? GeneralUtilities.InvalidInt : (int) row[VersionColumnName];

				toReturn = new VersionedItem(itemType, versionNumber);

				return toReturn;
			}
			catch (DataException programmingError)
			{
				// Only DataException is wrapped and logged; any other exception from reading the
				// row passes out unchanged.
				mappingError = DataUtilities.CreateMappingException(MappedClassName, MappedClassName + "Mapper", programmingError);

				CreateLogEntry(ErrorSeverity.Development, "MapVersionData", programmingError.Message,
					Properties.Resources.MappingError);

				throw mappingError;
			}
		}

		protected abstract string VersionColumnName { get;  }
	}
}

/*
 * Builds FirmwareVersion objects from data rows. The base mapper reads the id, name, description
 * and version number from the firmware-specific column names declared here, and Read adds the
 * file, folder, documentation, visibility and date columns.
 */
using System;
using System.Data;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
    public class FirmwareVersionMapper : VersionedItemMapper<FirmwareVersion>
    {
        #region FirmwareVersion members
        protected override string IdColumnName
        {
            get { return "FirmwareVersionId"; }
        }

        protected override string DescriptionColumnName
        {
            get { return "FirmwareVersionDescription"; }
        }

        protected override string NameColumnName
        {
            get { return "FirmwareVersionName"; }
        }

        protected override string VersionColumnName
        {
            get { return "FirmwareVersionNumber"; }
        }

        protected override string MappedClassName
        {
            get { return "FirmwareVersion"; }
        }

		/// <summary>
		/// Reads every extra column first, then builds the object from MapVersionData and sets the
		/// optional properties; a column missing from the row makes the indexer throw before any
		/// object is created.
		/// </summary>
		public override FirmwareVersion Read(DataRow row)
        {
            FirmwareVersion toReturn;
            string fileName;
            string networkFolder;
            string hardwareCompatibility;
            string userManualName;
            string versionInfoFileRtf;
            string versionInfoFilePdf;
            string visilibity = null;
            long dateTimeStamp = 0;

            // NULL text columns map to GeneralUtilities.InvalidString, which matches the defaults
            // FirmwareVersion uses.
            fileName = (DBNull.Value == row["FileName"]) ? GeneralUtilities.InvalidString : (string) row["FileName"];

            networkFolder = (DBNull.Value == row["NetworkFolderPath"])
                                ? GeneralUtilities.InvalidString
                                : (string) row["NetworkFolderPath"];

            hardwareCompatibility = (DBNull.Value == row["HardwareCompatibility"])
                                 ? GeneralUtilities.InvalidString
                                 : (string) row["HardwareCompatibility"];

            userManualName = (DBNull.Value == row["UserManualName"])
                                 ? GeneralUtilities.InvalidString
                                 : (string) row["UserManualName"];

            versionInfoFileRtf = (DBNull.Value == row["VersionInfoFileRtf"])
                                 ? GeneralUtilities.InvalidString
                                 : (string) row["VersionInfoFileRtf"];


            versionInfoFilePdf = (DBNull.Value == row["VersionInfoFilePdf"])
                                 ? GeneralUtilities.InvalidString
                                 : (string) row["VersionInfoFilePdf"];

            // Unlike the other text columns, a NULL visibility becomes an empty string.
            visilibity = (DBNull.Value == row["Visibility"]) ? string.Empty : (string)row["Visibility"];


            // The Date column is unboxed directly to long, so it must hold a 64-bit integer; NULL
            // becomes timestamp 0.
            dateTimeStamp = (DBNull.Value == row["Date"]) ? 0 : (long)row["Date"];


			// MapVersionData wraps any DataException in a logged mapping exception.
			toReturn = new FirmwareVersion(MapVersionData(row), fileName, networkFolder);

			toReturn.CompatibleHardware = hardwareCompatibility;

            toReturn.UserManualName = userManualName;

            toReturn.VersionInfoFilePdf = versionInfoFilePdf;

            toReturn.VersionInfoFileRtf = versionInfoFileRtf;

            toReturn.Visibility = visilibity;

            // The raw value is assigned through TimeStamp, so no DateTime conversion happens here.
            toReturn.TimeStamp = dateTimeStamp;

			return toReturn;
            
        } 
        #endregion

    }
}

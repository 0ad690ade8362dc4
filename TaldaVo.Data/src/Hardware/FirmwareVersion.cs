/*
 * Holds a firmware release as a versioned item. The file name and network folder are fixed at
 * construction, while hardware compatibility, local path, manual and version-info file names,
 * visibility and a timestamp can be set later. The string setters pass values through
 * GetStringValue, but Visibility and TimeStamp store values as given. Custom serialization writes
 * a format number of 2, and the deserializing constructor reads visibility and timestamp only from
 * data written with a number above 1.
 */
using System;
using System.Runtime.Serialization;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
	[Serializable]
	public class FirmwareVersion : VersionedItem
	{
		/// <summary>
		/// Format number stored with the serialized data and checked in the deserializing
		/// constructor.
		/// </summary>
		private const int VERSION = 2;

		private readonly string m_fileName;

		private readonly string m_networkFolder;

		private string m_compatibleHardware;

		private string m_localFilePath;

		private string m_userManualName;

		private string m_versionInfoFilePdf;
		
		private string m_versionInfoFileRtf;

        private string mVisibility;

        /// <summary>
        /// Raw timestamp; DateTime and TimeStamp both read and write this one field, so setting
        /// either changes the other.
        /// </summary>
        private long mDateTimeStamp;

		public FirmwareVersion(int databaseId, string name, string description, int versionNumber, string fileName, string networkFolder)
			: base(databaseId, name, description, versionNumber)
		{
			ClassName = "FirmwareVersion";

			m_fileName = fileName.GetStringValue();

			m_networkFolder = networkFolder.GetStringValue();

			// The optional fields start as GeneralUtilities.InvalidString until their setters are
			// called; visibility stays null and the timestamp stays 0.
			m_localFilePath = GeneralUtilities.InvalidString;
			
			m_compatibleHardware = GeneralUtilities.InvalidString;

			m_userManualName = GeneralUtilities.InvalidString;

			m_versionInfoFileRtf = GeneralUtilities.InvalidString;

			m_versionInfoFilePdf = GeneralUtilities.InvalidString;

		}

        /// <summary>
        /// Takes the id, name, description and version number from an already mapped VersionedItem,
        /// as FirmwareVersionMapper does.
        /// </summary>
        public FirmwareVersion(VersionedItem versionInfo, string fileName, string networkFolder)
            : this(versionInfo.ItemId, versionInfo.Name, versionInfo.Description, versionInfo.VersionNumber, fileName, networkFolder)
        {
        }

		protected FirmwareVersion(SerializationInfo info, StreamingContext context): base(info, context)
		{
            int version;

			version = info.GetInt32("FirmwareVersionVersion");

			m_fileName = info.GetString("FileName");

			m_networkFolder = info.GetString("NetworkFolder");

			m_localFilePath = info.GetString("LocalFilePath");

			m_compatibleHardware = info.GetString("CompatibleHardware");

			m_userManualName = info.GetString("UserManualName");

			m_versionInfoFileRtf = info.GetString("VersionInfoFileRtf");
			
			m_versionInfoFilePdf = info.GetString("VersionInfoFilePdf");

		    // Data written with format 1 has no visibility or timestamp entries, so those fields
		    // keep null and 0.
		    if(version > 1)
		    {
                mVisibility = info.GetString("Visibility");

                mDateTimeStamp = info.GetInt64("DateTimeStamp");
		    }
		}

	    public string Visibility
	    {
	        get { return mVisibility; }
	        set { mVisibility = value; }
	    }

        public DateTime DateTime
	    {
            // The stored timestamp is interpreted as UTC.
            get{ return GeneralUtilities.GetDateTimeFromTimeStamp(mDateTimeStamp, DateTimeKind.Utc);}
	        set { mDateTimeStamp = GeneralUtilities.GetTimeStampFromDateTime(value); }
	    }

        public long TimeStamp
		{
			get { return mDateTimeStamp; }
		    set { mDateTimeStamp = value; }
		}

        public string CompatibleHardware
		{
			get { return m_compatibleHardware; }
			set { m_compatibleHardware = value.GetStringValue();}
		}

		public string FileName
		{
			get { return m_fileName; }
		}

		public string LocalFilePath
		{
			get { return m_localFilePath; }
			set { m_localFilePath = value.GetStringValue(); }
		}

		public string NetworkFolder
		{
			get { return m_networkFolder; }
		}

        public string UserManualName
		{
			get { return m_userManualName; }
			set { m_userManualName = value.GetStringValue();}
		}

        public string VersionInfoFilePdf
		{
			get { return m_versionInfoFilePdf; }
			set { m_versionInfoFilePdf = value.GetStringValue();}
		}

        public string VersionInfoFileRtf
		{
			get { return m_versionInfoFileRtf; }
			set { m_versionInfoFileRtf = value.GetStringValue();}
		}

		public FirmwareVersion Copy()
		{
			return GeneralUtilities.GetCopy(this);
		}

		/// <summary>
		/// Returns a new placeholder instance on each call, with every constructor argument set to
		/// the invalid int or string.
		/// </summary>
		public static FirmwareVersion Empty
		{
			get { 
				return new FirmwareVersion(GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString, 
                    GeneralUtilities.InvalidString, GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString, GeneralUtilities.InvalidString);}
		}

		/// <summary>
		/// Writes the format 2 fields before the base entries; the key names must match those read
		/// in the deserializing constructor.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("FirmwareVersionVersion",VERSION);
			info.AddValue("FileName",m_fileName);
			info.AddValue("NetworkFolder",m_networkFolder);
			info.AddValue("LocalFilePath",m_localFilePath);
			info.AddValue("CompatibleHardware",m_compatibleHardware);
			info.AddValue("UserManualName",m_userManualName);
			info.AddValue("VersionInfoFileRtf",m_versionInfoFileRtf);
			info.AddValue("VersionInfoFilePdf",m_versionInfoFilePdf);
		    info.AddValue("Visibility", mVisibility);
		    info.AddValue("DateTimeStamp", mDateTimeStamp);

			base.GetObjectData(info, context);
		}

	}
}

/*
 * Defines a device kind as an ItemType subtype, built from raw fields, another ItemType, or
 * serialized data.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
	[Serializable]
	public class DeviceType : ItemType
	{
		#region Constructors

		public DeviceType(int databaseId, string name, string description)
			: base(databaseId, name, description)
		{ }

		/// <summary>
		/// Copies only the id, name and description from the given ItemType.
		/// </summary>
		public DeviceType(ItemType itemType)
			: base(itemType.ItemId, itemType.Name, itemType.Description)
		{ }

		public DeviceType(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }

		public static DeviceType Empty
		{
			// Each read builds a new instance from the invalid-value markers.
			get { return new DeviceType(GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString, GeneralUtilities.InvalidString); }
		}
		
		#endregion


	}
}

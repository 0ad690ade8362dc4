using System;

namespace UploadServiceCommon
{
	public class QueueItem 
	{
		/// <summary>
		/// Key strings for queue item fields; readers match on the exact text.
		/// </summary>
		public static class Keys
		{
			public static readonly string Item = "Item";
			public static readonly string ItemId = "ItemId";
			public static readonly string ItemIds = "ItemIds";

			public static readonly string TempFile = "TempFile";
			public static readonly string Hash = "Hash";
			public static readonly string TempThumbFile = "TempThumbFile";
			public static readonly string OriginalFile = "OriginalFile";
			public static readonly string Status = "Status";

			public static readonly string BytesTotal = "BytesTotal";
			public static readonly string BytesTransferred = "BytesTransferred";

			public static readonly string Date = "Date";
			public static readonly string Title = "Title";
			public static readonly string Caption = "Caption";
			public static readonly string Errors = "Errors";
			public static readonly string ErrorType = "ErrorType";

			public static readonly string ConnectJobId = "ConnectJobId";
		};

		/// <summary>
		/// -1 means the item is not yet stored; QueueId -1 means it belongs to no stored queue.
		/// </summary>
		public long Id = -1;
		public long QueueId = -1;
		public string ItemId = "";
		public Status Status;
		public string OriginalFileName;
		public string Hash;
		public string TempFileName;
		
		public MetaData MetaData = new MetaData();

		public long BytesTotal;
		public long BytesTransferred;

		public string Errors;
		/// <summary>
		/// Stored in MetaData so it travels with the saved XML; empty means ErrorType.None and
		/// unknown names make Enum.Parse throw.
		/// </summary>
		public ErrorType ErrorType
		{
			get 
			{
				return String.IsNullOrEmpty((string)MetaData[ Keys.ErrorType] ) ? ErrorType.None : (ErrorType)Enum.Parse(typeof(ErrorType), (string)MetaData[Keys.ErrorType]); 
			}
			set
			{
				MetaData[Keys.ErrorType] = value.ToString(); 
			}
		}

		public override string ToString( )
		{
			// Includes MetaData, which prints as its XML form, or nothing when empty.
			return String.Format("QueueItem [ Id={0}, QueueId={1}, ItemId={2}, Status={3}, OriginalFileName={4}, TempFileName={5}, Hash={6}, BytesTotal={7}, BytesTransferred={8}, Errors={9}, ErrorType={10}, MetaData={11} ]", Id, QueueId, ItemId, Status, OriginalFileName, TempFileName, Hash, BytesTotal, BytesTransferred, Errors, ErrorType, MetaData );
		}
	}
}

using System;
using System.Collections.Generic;

namespace UploadServiceCommon
{
	/// <summary>
	/// A Queue as stored in the Queue Database
	/// </summary>
	public class Queue 
	{
		/// <summary>
		/// Names used as keys when queue fields are passed around, e.g. in status messages;
		/// renaming a value breaks any reader that looks it up by the old string.
		/// </summary>
		public static class Keys
		{
			public static readonly string MessageId = "MessageId";
			public static readonly string QueueId = "QueueId";
			public static readonly string QueueIds = "QueueIds";
			public static readonly string AllHistory = "AllHistory";
			public static readonly string QueueType = "QueueType";
			public static readonly string ConnectJobId = "ConnectJobId";
			public static readonly string Action = "Action";
			public static readonly string Status = "Status";
			public static readonly string Items = "Items";
			public static readonly string Username = "Username";
			public static readonly string Password = "Password";
			public static readonly string ScheduledDate = "ScheduledDate";
			public static readonly string LastStatusDate = "LastStatusDate";
			public static readonly string Description = "Description";
			public static readonly string Errors = "Errors";
			public static readonly string ReasonForCall= "ReasonForCall";
			public static readonly string Name = "Name";
			public static readonly string ErrorType = "ErrorType";
			public static readonly string ContactId = "ContactId";
			public static readonly string PrivateNotes = "PrivateNotes";
			public static readonly string RecommendedAction = "RecommendedAction";
			public static readonly string JobAddress = "JobAddress";
			public static readonly string JobCity = "JobCity";
			public static readonly string JobRegion = "JobRegion";
			public static readonly string JobPostalCode = "JobPostalCode";
		};

		/// <summary>
		/// -1 marks a queue that has no database row yet.
		/// </summary>
		public long Id = -1;
		public string QueueId = "";
		public QueueType QueueType;
		public DateTime ScheduledDate = DateTime.Now;
		public DateTime LastStatusDate = DateTime.Now;
		public Status Status;
		public MetaData MetaData = new MetaData();
		public string Name = string.Empty;
		public string Errors;
		public List<QueueItem> Items;
		public int ContactId;

		/// <summary>
		/// Kept in MetaData rather than a field, so it is saved with the metadata XML. A missing or
		/// empty entry reads as ErrorType.None; any other text must match an ErrorType name or
		/// Enum.Parse throws.
		/// </summary>
		public ErrorType ErrorType
		{
			get 
			{
				// Reads through the string cast, so an entry holding a non-string value throws an
				// InvalidCastException.
				return String.IsNullOrEmpty((string)MetaData[ Keys.ErrorType] ) ? ErrorType.None : (ErrorType)Enum.Parse(typeof(ErrorType), (string)MetaData[Keys.ErrorType]); 
			}
			set
			{
				MetaData[Keys.ErrorType] = value.ToString(); 
			}
		}

		public override string ToString( )
		{
			// Placeholders are out of order on purpose: ContactId is argument 9, after Errors (7)
			// and ErrorType (8). Items may be null, which prints as 0 items.
			return String.Format("Queue [ Id={0}, QueueId={1}, Name={2}, QueueType={3}, Status={4}, MetaData={5}, NumItems={6}, ContactId={9}, Errors={7}, ErrorType={8} ]", Id, QueueId, Name, QueueType, Status, MetaData, Items != null ? Items.Count : 0, Errors, ErrorType, ContactId );
		}
	}
}

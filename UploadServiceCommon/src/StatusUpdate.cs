namespace UploadServiceCommon
{
	public class StatusUpdate
	{	
		/// <summary>
		/// Key strings used in status update messages; senders and receivers must agree on the
		/// exact text.
		/// </summary>
		public static class Keys
		{
			public static readonly string Error = "Error";
			public static readonly string Message = "Message";
			public static readonly string ErrorType = "ErrorType";

			public static readonly string Progress = "Progress";

			public static readonly string BytesTotal = "BytesTotal";
			public static readonly string BytesTransferred = "BytesTransferred";
		};
	}
}

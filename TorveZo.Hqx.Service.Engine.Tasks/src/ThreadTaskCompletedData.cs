using System;

namespace TorveZo.Hqx.Service.Engine.Tasks
{
	public class ThreadTaskCompletedData
	{
		public String TaskId = String.Empty;
		public ThreadTaskStatus Status;
		public Object OutputData;
		public Exception Error;
	}
}

using System;
using Newtonsoft.Json;


namespace TorveZo.Hqx.Service.Engine.Tasks
{
	public class ThreadTaskProgress
	{
		public ulong ItemsDone;
		public String TaskId = String.Empty;
		public ulong ItemsTotal = 1;
		public ushort Step = 1;
		public ushort NumberOfSteps = 1;
		public String StepName = String.Empty;
	}
}

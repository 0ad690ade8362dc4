using System;

namespace TorveZo.Hqx.Service.Engine.Tasks
{
	public class ThreadTaskOutputData
	{
		public Exception Error;
	}
}

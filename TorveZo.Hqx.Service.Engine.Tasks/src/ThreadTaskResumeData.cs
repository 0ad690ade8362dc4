namespace TorveZo.Hqx.Service.Engine.Tasks
{
	public class ThreadTaskResumeData
	{
	}
}

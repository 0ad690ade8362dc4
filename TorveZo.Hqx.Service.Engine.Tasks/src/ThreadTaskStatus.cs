namespace TorveZo.Hqx.Service.Engine.Tasks
{
	public enum ThreadTaskStatus
	{
		Success = 0,
		Failed = 1,
		Cancelled = 2,
		Aborted = 3,
		TimedOut = 4,
		Idle = 5,
		Scheduled = 6,
		WaitingForResource = 7,
		Running = 8,
		Paused = 9,
		Ready = 10,
		FailedToStart = 11,
		Pausing = 12,
		Warning = 13
	}
}

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TorveZo.Hqx.Service.Engine.Tasks;

namespace TorveZo.Hqx.Service.Engine
{
	public class ProgressThrottleEntry
	{
		public ThreadTaskProgress Progress;
		public string TaskId => Progress?.TaskId ?? string.Empty;
		public DateTime LastSent = DateTime.Now;
	}

	public class ProgressThrottle
	{
		private Dictionary<string, ProgressThrottleEntry> _lastProgress = new Dictionary<string, ProgressThrottleEntry>();
		public double TimeThrottleInSeconds = 2;
		public double PercentThrottle = 1;

		// Tasks report from threads of their own.
		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool IsAllowed(ThreadTaskProgress progress)
		{
			ProgressThrottleEntry lastEntry;
			// A task's first report always passes and starts its entry.
			if (_lastProgress.TryGetValue(progress.TaskId, out lastEntry))
			{
				// Skip only if every check holds. With PercentThrottle 1 and 500 items, fewer than
				// 5 new items within 2 seconds is skipped.
				if (lastEntry.Progress.Step == progress.Step &&  //Progress must be the same step
				    progress.ItemsDone != progress.ItemsTotal && //Always let the last one come through
				    (progress.ItemsDone - lastEntry.Progress.ItemsDone) < (progress.ItemsTotal/(100/PercentThrottle)) &&  //Percent throttle
				    DateTime.Now - lastEntry.LastSent <= TimeSpan.FromMilliseconds(TimeThrottleInSeconds * 1000)  //Time throttle
				    )
				{
					return false; //Skip this one
				}

				// Removing before the Add below avoids a duplicate-key exception and records this
				// report as the last one sent.
				_lastProgress.Remove(lastEntry.Progress.TaskId); //So we get the last good one after if skipping starts
			}

			_lastProgress.Add(progress.TaskId, new ProgressThrottleEntry { Progress = progress });

			return true;
		}
		/// <summary>
		/// A null id clears every task, and an unknown id changes nothing.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Clear(string taskId = null)
		{
			if (taskId != null)
			{
				ProgressThrottleEntry lastEntry;
				if (_lastProgress.TryGetValue(taskId, out lastEntry))
				{
					_lastProgress.Remove(taskId);
					return;
				}
			}
			else
			{
				_lastProgress.Clear();
			}
		}
	}
}

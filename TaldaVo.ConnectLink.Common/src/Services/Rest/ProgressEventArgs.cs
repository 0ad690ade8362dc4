using System;

namespace TaldaVo.ConnectLink.Common.Services.Rest
{
	/// <summary>
	/// Container for the progress event.
	/// </summary>
	public class ProgressEventArgs : EventArgs
	{
		ITask mTask;
		ProgressStatus mStatus;
		long mTotalSize;
		long mTransferred;

		/// <summary>
		/// Initializing constructor.
		/// </summary>
		/// <param name="task">Task that issued the progress message.</param>
		/// <param name="status">Progress status.</param>
		/// <param name="totalSize">Total size of the operiation.</param>
		/// <param name="transferred">How far into the transfer we are.</param>
		public ProgressEventArgs(ITask task, ProgressStatus status, long totalSize, long transferred)
		{
			mTask = task;
			mStatus = status;
			mTotalSize = totalSize;
			mTransferred = transferred;
		}

		/// <summary>
		/// Which task is this status message coming from.
		/// </summary>
		public ITask Task
		{
			get { return mTask; }
		}

		/// <summary>
		/// What's happening.
		/// </summary>
		public ProgressStatus Status
		{
			get { return mStatus; }
		}

		/// <summary>
		/// Ultimate goal size of the operation.
		/// </summary>
		public long TotalSize
		{
			get { return mTotalSize; }
		}

		/// <summary>
		/// How much of the transfer has occured.
		/// </summary>
		public long Transferred
		{
			get { return mTransferred; }
		}
	}
}

using System;
using System.Threading;
using Newtonsoft.Json;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorveZo.Hqx.Service.Engine.Tasks
{
	public class ThreadTask
	{

		protected Thread _thread = null;
		protected CancellationTokenSource _cancellationTokenSource = null;
		protected CancellationTokenSource _timeoutTokenSource = null;
		protected CancellationTokenSource _userCancelTokenSource = null;
		protected CancellationTokenSource _pauseTokenSource = null;

		public Exception Error;

		protected DateTime _schedDateTime = DateTime.MinValue;
		[JsonProperty]
		protected DateTime _createDateTime = DateTime.UtcNow;
		[JsonProperty]
		protected DateTime _startDateTime = DateTime.MinValue;
		[JsonProperty]
		protected DateTime _endDateTime = DateTime.MaxValue;
		[JsonProperty]
		protected TimeSpan _totalRunTime = TimeSpan.Zero;
		[JsonProperty]
		protected TimeSpan _recurrence = TimeSpan.MinValue;
		[JsonProperty]
		protected TimeSpan _timeout = TimeSpan.MaxValue;
		[JsonProperty]
		protected Dictionary<String,Object> _customProperties = new Dictionary<String, Object>();

		[JsonProperty]
		public String Id = String.Empty;
		public virtual ThreadTaskResumeData ResumeData { get; set; }
		protected bool ResumeFromLastRun = false;


		private ThreadTaskStatus _status = ThreadTaskStatus.Idle;

		public virtual ThreadTaskOutputData OutputData { get; set; }

		[JsonIgnore]
		protected TimeSpan Timeout { get { return _timeout; } set { _timeout = value; } }
		[JsonIgnore]
		public Boolean IsRunning { get { return _thread != null && _thread.IsAlive; } }
		[JsonIgnore]
		public Boolean IsComplete { get { return _endDateTime < DateTime.MaxValue; } }
		[JsonIgnore]
		public Boolean Recurs { get { return _recurrence > TimeSpan.MinValue; } }
		[JsonIgnore]
		public DateTime CreateDateTime { get { return _createDateTime; } set { _createDateTime = value;} }
		[JsonIgnore]
		public DateTime ScheduledDateTime { get { return _schedDateTime; } set { _schedDateTime = value; } }
		[JsonIgnore]
		public DateTime StartDateTime { get { return _startDateTime; } set { _startDateTime = value; } }
		[JsonIgnore]
		public DateTime EndDateTime { get { return _endDateTime; } set { _endDateTime = value; } }
		[JsonProperty]
		public TimeSpan Recurrence { get { return _recurrence; } set { _recurrence = value; } }
		[JsonProperty]
		public TimeSpan TotalRunTime { get { return _totalRunTime; } set { _totalRunTime = value; } }

		[JsonIgnore]
		protected CancellationToken CancelToken { get { return _cancellationTokenSource.Token; } }
		[JsonIgnore]
		protected Boolean IsCancellationRequested { get { return _cancellationTokenSource != null && _cancellationTokenSource.IsCancellationRequested; } }
		[JsonIgnore]
		protected Boolean IsUserCancelled { get { return _userCancelTokenSource != null && _userCancelTokenSource.IsCancellationRequested; } }
		[JsonIgnore]
		protected Boolean IsTimedOut { get { return _timeoutTokenSource != null && _timeoutTokenSource.IsCancellationRequested; } }
		[JsonIgnore]
		protected Boolean IsPaused { get { return _pauseTokenSource != null && _pauseTokenSource.IsCancellationRequested; } }

		[JsonProperty]
		public Boolean WriteToArchive = true;

		[JsonIgnore]
		public ThreadTaskStatus Status { get { return _status; } set { _status = value; InvokeStatusUpdatedEvent(); } }

		[JsonProperty]
		public Dictionary<String,Object> CustomProperties
		{
			get { return _customProperties; }
			set { _customProperties = value; }
		}

		public delegate void ProgressChangedHandler(ThreadTask sender, ThreadTaskProgress progress);
		public delegate void CompletedHandler(ThreadTask sender, ThreadTaskCompletedData data);
		public delegate void StatusChangedHandler(ThreadTask sender, ThreadTaskStatus status);

		public event ProgressChangedHandler ProgressChanged = null;
		public event CompletedHandler Completed = null;
		public event StatusChangedHandler StatusChanged = null;

		public void Start()
		{
			Error = null;
			if (Status != ThreadTaskStatus.Running && Status != ThreadTaskStatus.Scheduled)
			{
				_thread = new Thread(EntryPoint);
				_thread.Start();
			}
		}

		public void Stop()
		{
			if (_userCancelTokenSource != null)
			{
				_userCancelTokenSource.Cancel();
			}
		}

		public void Pause()
		{
			if (_pauseTokenSource != null)
			{
				_pauseTokenSource.Cancel();
			}
		}

		public void Schedule(TimeSpan timeSpan)
		{
			ScheduledDateTime = DateTime.UtcNow + timeSpan;
		}

		public void Schedule(TimeSpan timeSpan, TimeSpan recurrence)
		{
			ScheduledDateTime = DateTime.UtcNow + timeSpan;
			Recurrence = recurrence;
		}

		public void DisableRecurrance()
		{
			Recurrence = TimeSpan.MinValue;
		}

		private void EntryPoint()
		{
			DateTime localStart = DateTime.UtcNow;
			if (Status != ThreadTaskStatus.Paused)
			{
				_startDateTime = localStart;
			}
			else
			{
				ResumeFromLastRun = true;
			}

			try
			{
				_timeoutTokenSource = new CancellationTokenSource();
				_userCancelTokenSource = new CancellationTokenSource();
				_pauseTokenSource = new CancellationTokenSource();
				_cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
                    _userCancelTokenSource.Token,
                    _timeoutTokenSource.Token,
                    _pauseTokenSource.Token
                );

                if (_schedDateTime > DateTime.UtcNow)
                {
                    Status = ThreadTaskStatus.Scheduled;
                    WaitHandle.WaitAny(new WaitHandle[] { CancelToken.WaitHandle }, _schedDateTime - DateTime.UtcNow);
                    ThrowIfCancellationRequested();
                }

				Status = ThreadTaskStatus.Running;

				if (Timeout != TimeSpan.MaxValue)
				{
					_timeoutTokenSource.CancelAfter((int)Timeout.TotalMilliseconds);
				}

				var runTask = Run();
				runTask.Wait(_cancellationTokenSource.Token);
				if (runTask.IsFaulted && runTask.Exception != null)
				{
					throw runTask.Exception;
				}
			}
			catch (OperationCanceledException e)
			{
				Error = e;

				if (IsTimedOut)
				{
					Status = ThreadTaskStatus.TimedOut;
				}
				else if(IsPaused)
				{
					Status = ThreadTaskStatus.Paused;
				}
				else
				{
					Status = ThreadTaskStatus.Cancelled;
				}
			}
			catch (TimeoutException e)
			{
				Error = e;
				Status = ThreadTaskStatus.TimedOut;
			}
			catch (ThreadAbortException e)
			{
				Error = e;
				Status = ThreadTaskStatus.Aborted;
			}
			catch (System.Net.WebException e)
			{
				Error = e;
				Status = ThreadTaskStatus.WaitingForResource;
			}
			catch (Exception e)
			{
				Error = e;

				if (e is AggregateException && e.InnerException is System.Net.WebException)
				{
					Status = ThreadTaskStatus.WaitingForResource;
				}
				else
				{
					Status = ThreadTaskStatus.Failed;
				}
			}
			finally
			{
				DateTime localEnd = DateTime.UtcNow;
				_totalRunTime += (localEnd - localStart);

				if (Status == ThreadTaskStatus.Running)
				{
					if (IsTimedOut)
					{
						Status = ThreadTaskStatus.TimedOut;
					}
					else if (IsUserCancelled)
					{
						Status = ThreadTaskStatus.Cancelled;
					}
					else if (IsPaused)
					{
						Status = ThreadTaskStatus.Paused;
					}
					else
					{
						Status = ThreadTaskStatus.Success;
					}
				}


				if (Status != ThreadTaskStatus.Paused && 
					Status != ThreadTaskStatus.WaitingForResource && 
					Status != ThreadTaskStatus.Scheduled)
				{
					_endDateTime = localEnd;
				}
			

				if (_cancellationTokenSource != null)
				{
					_cancellationTokenSource.Dispose();
					_cancellationTokenSource = null;
				}

				if (_userCancelTokenSource != null)
				{
					_userCancelTokenSource.Dispose();
					_userCancelTokenSource = null;
				}

				if (_pauseTokenSource != null)
				{
					_pauseTokenSource.Dispose();
					_pauseTokenSource = null;
				}

				if (_timeoutTokenSource != null)
				{
					_timeoutTokenSource.Dispose();
					_timeoutTokenSource = null;
				}

				InvokeCompletedEvent(new ThreadTaskCompletedData
				{
					TaskId = Id,
					Error = Error,
					Status = Status,
					OutputData = OutputData
				});

				if (!IsPaused && Recurrence > TimeSpan.MinValue)
				{
					Schedule(Recurrence);
					Start();
				}
			}
		}

		public virtual void Abort()
		{
			if (IsRunning)
			{
				Status = ThreadTaskStatus.Aborted;
				_thread.Abort();
			}
		}

		protected virtual async Task Run() { }

		protected Boolean AwaitWithAbortTimeout(Task taskToRun, TimeSpan timeout)
		{
			Thread taskThread = new Thread(taskToRun.RunSynchronously);
			Thread abortThread = new Thread(() =>
				{
					DateTime localStart = DateTime.Now;
					do
					{
						Thread.Sleep(1);
					}
					while (IsCancellationRequested == false && DateTime.Now - localStart < timeout);
				}
			);

			taskThread.Start();
			abortThread.Start();

			do
			{
				Thread.Sleep(1);
			}
			while (taskThread.IsAlive && abortThread.IsAlive);

			if (taskThread.IsAlive)
			{
				try { taskThread.Abort(); }
				catch (Exception e) { Console.WriteLine(e.Message); }
				ThrowIfCancellationRequested();
				return false;
			}
			else if (abortThread.IsAlive)
			{
				try { abortThread.Abort(); }
				catch (Exception e) { Console.WriteLine(e.Message); }
				return true;
			}

			return true;
		}

		public void InvokeProgressEvent(ThreadTaskProgress progress)
		{
			if (ProgressChanged != null) { ProgressChanged(this, progress); }
		}

		public void InvokeCompletedEvent(ThreadTaskCompletedData data)
		{
			if (Completed != null) { Completed(this, data); }
		}

		public void InvokeStatusUpdatedEvent()
		{
			if (StatusChanged != null) { StatusChanged(this, Status); }
		}

		protected Boolean WaitForCancellationRequest(Int32 millisecondsToWait = System.Threading.Timeout.Infinite)
		{
			return _cancellationTokenSource.Token.WaitHandle.WaitOne(millisecondsToWait);
		}

		protected void ThrowIfCancellationRequested()
		{
			_cancellationTokenSource.Token.ThrowIfCancellationRequested();
		}

		public String Serialize(String baseFolder)
		{
			String filename = String.Format("{0}.task", Id);

			DeleteSerialization(baseFolder);

			JsonSerializer serializer = new JsonSerializer();
			serializer.TypeNameHandling = TypeNameHandling.Objects;

			using (StreamWriter sw = new StreamWriter(Path.Combine(baseFolder, filename)))
			{
				serializer.Serialize(sw, this);
			}

			return filename;
		}

		public static Object Deserialize(String filename)
		{
			JsonSerializer serializer = new JsonSerializer();
			serializer.TypeNameHandling = TypeNameHandling.Objects;

			using (TextReader fs = new StreamReader(filename))
			{
				using (JsonReader r = new JsonTextReader(fs))
				{
					return serializer.Deserialize(r);
				}
			}
		}

		public void DeleteSerialization(String baseFolder)
		{
			try
			{
				String filename = String.Format("{0}.task", Id);

				File.Delete(Path.Combine(baseFolder, filename));
			}
			catch(Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}
	}
}

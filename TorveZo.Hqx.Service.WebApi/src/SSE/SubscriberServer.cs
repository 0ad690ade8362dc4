/*
 * Broadcasts server-sent events to connected HTTP clients. Invoke registers each request on the
 * route as a Subscriber and leaves its task pending. WriteDataToSubscribers queues numbered
 * messages and signals a background thread started by Start, which dequeues one message at a time
 * and writes it to a snapshot of the subscribers. The queue and the subscriber list are guarded by
 * separate locks. Stop cancels the loop, which then drops queued messages and disposes every
 * subscriber, ending their requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Owin;

namespace TorveZo.Hqx.Service.WebApi.SSE
{
    public class SubscriberServer
	{
        protected uint MessageId;
        protected Thread Thread;
        protected CancellationTokenSource CancellationTokenSource;

		protected List<Subscriber> Subscribers = new List<Subscriber>();
		protected Queue<SubscriberMessage> Messages = new Queue<SubscriberMessage>();
        protected string Route = "events";
        
		protected object QueueLock = new object();
		protected object SubscriberLock = new object();

        protected ManualResetEvent DataAvailable = new ManualResetEvent(false);

		protected SubscriberServer()
		{
		}

		public SubscriberServer(string route)
        {
			if (string.IsNullOrEmpty(route))
				throw new ArgumentException("route cannot be empty or null");

		    Route = route;
        }

		public void Start()
		{
            Thread = new Thread(Run);
            Thread.Start();
		}

		public void Stop()
		{
			if (CancellationTokenSource != null)
				CancellationTokenSource.Cancel();
			// Wakes the loop if it is blocked on WaitOne, so it rechecks cancellation instead of
			// sleeping until the next message arrives.
			DataAvailable.Set();
		}

		// task that waits for data on a seperate thread.  
		// when data is available send it to all the subscribers and then 
		// wait for more data
		private void Run()
		{
			CancellationTokenSource = new CancellationTokenSource();
			while (!CancellationTokenSource.IsCancellationRequested)
			{
				SubscriberMessage messageToSend = null;

				// Reset comes before the queue check: a message enqueued after this point sets the
				// event again, so the WaitOne below returns at once instead of missing it.
				DataAvailable.Reset();

				lock (QueueLock)
				{
					// pull the message 
					if (Messages.Any())
					{
						messageToSend = Messages.Dequeue();
					}
				}
				if (messageToSend != null)
				{
					var failedSubscribers = new List<Subscriber>();
					// The list is copied under the lock so that slow network writes run without
					// holding SubscriberLock, and new subscribers can join in the meantime.
					var currentSubscribers = new List<Subscriber>();
					lock (SubscriberLock)
					{
						foreach (var subscriber in Subscribers)
						{
							currentSubscribers.Add(subscriber);
						}
					}

					foreach (var subscriber in currentSubscribers)
					{
						try
						{
							subscriber.Write(messageToSend.FormattedOutput);

						}
						catch
						{
							failedSubscribers.Add(subscriber);
						}
					}

					lock (SubscriberLock)
					{
						foreach (var subscriber in failedSubscribers)
						{
							// Disposing completes the subscriber's task, which ends its HTTP
							// request.
							Subscribers.Remove(subscriber);
							try
							{
								subscriber.Dispose();
							}
							catch
							{
								// do nothing
							}
							Console.WriteLine("Removed subscriber. Now have {0}", Subscribers.Count);
						}
					}
				}
				else
				{
					// wait until the data is available
					DataAvailable.WaitOne();
				}

			}

			lock (QueueLock)
			{
				Messages.Clear();
			}

			lock (SubscriberLock)
			{
				foreach (var subscriber in Subscribers)
				{
					try
					{
						subscriber.Dispose();
					}
					catch
					{
						// do nothing
					}
				}

				Subscribers.Clear();
			}

			CancellationTokenSource.Dispose();
			CancellationTokenSource = null;
		}

		public void WriteDataToSubscribers(object obj, SubscriberEventTypes eventType = SubscriberEventTypes.Message)
		{
			// add the messages to the queue and signal that the data is available
			lock (QueueLock)
			{
				// this will be serialized to JSON when written onto the stream
				Messages.Enqueue(new SubscriberMessage(eventType, ++MessageId, obj));
			}
			DataAvailable.Set();
		}

		protected bool VerifyRoute(PathString path)
		{
			var p = path.ToString();
			// Matches only when the route's last occurrence starts right after the leading slash.
			// For example, "/API/Events" lowercases to "/api/events", giving index 1, so true;
			// "/x/api/events" gives 3, so false.
			return 1 == p.ToLower().LastIndexOf(Route.ToLower(), StringComparison.Ordinal);
		}

		public Task Invoke(IOwinContext context)
		{
			var tcs = new TaskCompletionSource<bool>();
			
			if ( VerifyRoute(context.Request.Path))
			{
				SetEventHeaders(context);

				var body = context.Environment["owin.ResponseBody"] as Stream;
				// The returned task stays incomplete after this, which keeps the response open
				// until the subscriber is disposed.
				CreateSubscriber(body, tcs);

			}
			else
			{
				context.Response.StatusCode = 404;
				tcs.SetResult(true);
			}
			return tcs.Task;
		}

		private void CreateSubscriber(Stream responseStream, TaskCompletionSource<bool> tcs)
		{
			var subscriber = new Subscriber(responseStream, tcs);
			lock (SubscriberLock)
			{
				Subscribers.Add(subscriber);
			}
			// An initial named event lets the client see that the stream is live before any data
			// is sent.
			subscriber.Write("event: connected\n\n");
			Console.WriteLine("Add subscriber. Now have {0}", Subscribers.Count);
		}

		private static void SetEventHeaders(IOwinContext context)
		{
			context.Response.ContentType = "text/event-stream";
            context.Response.Headers["Transfer-Encoding"] = "chunked";
            context.Response.Headers["cache-control"] = "no-cache";
		}
	}
}

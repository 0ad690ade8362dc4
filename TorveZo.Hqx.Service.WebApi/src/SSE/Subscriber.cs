/*
 * Wraps one client's response stream: Write sends text and flushes it at once, and Dispose closes
 * the writer and completes the task that keeps the request open.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace TorveZo.Hqx.Service.WebApi.SSE
{
	public class Subscriber : IDisposable
	{
		private readonly StreamWriter _writer;
		private readonly TaskCompletionSource<bool> _tcs;

		public void Dispose()
		{
			_writer.Dispose();
			// close http connection
			_tcs.TrySetResult(true);
		}

		public Subscriber(Stream body, TaskCompletionSource<bool> tcs)
		{
			_writer = new StreamWriter(body);
			_tcs = tcs;
		}

		public void Write(string message)
		{
			_writer.Write(message);
			_writer.Flush();
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;

namespace TaldaVo.ConnectLink.Common.Services.Rest
{
	/// <summary>
	/// Base class for all the servise that has a REST interface. 
	/// </summary>
	public abstract class RestServiceBase : IServiceAccount
	{
		public delegate void ProgressEventHandler(object sender, ProgressEventArgs args);

		/// <summary>
		/// A boundary to use when building multi part data for transfer.
		/// </summary>
		protected const string Boundary = "----------------------273874837434343BOUNDARY";
		/// <summary>
		/// A header for multipart form data.
		/// </summary>
		protected const string Multipart = "multipart/form-data; boundary=" + Boundary;
		/// <summary>
		/// Content type string for text with utf-8 encoding.
		/// </summary>
		protected const string TextContentTypeUtf8 = "text/plain; charset=utf-8";
		/// <summary>
		/// Content type string for text with utf-16 encoding.
		/// </summary>
		protected const string TextContentTypeUtf16 = "text/plain; charset=utf-16";
		/// <summary>
		/// Content type string for binary data.
		/// </summary>
		protected const string BinaryContentType = "application/octet-stream";

		/// <summary>
		/// A place to store the REST service url.
		/// </summary>
		private string mUrl;

		/// <summary>
		/// Base constructor for http servise.
		/// </summary>
		/// <param name="serviceUrl">The base service url.</param>
		protected RestServiceBase(string serviceUrl)
		{
			if (string.IsNullOrEmpty(serviceUrl))
				throw new ArgumentNullException("Service URL");

			mUrl = serviceUrl;
		}

		/// <summary>
		/// Is the service enabled.
		/// </summary>
		public abstract bool IsServiceEnabled { get; set; }

		/// <summary>
		/// Name of the service.
		/// </summary>
		public abstract string ServiceName { get; }

		/// <summary>
		/// Check the REST service url to see if I can reach it.
		/// </summary>
		/// <returns>The reachability status of the service host.</returns>
		public ServiceStatus QueryIsReachable()
        {
			var urlString = this.mUrl;
            try
			{
				Uri uri = new Uri(this.mUrl);
                urlString = uri.Host;
			}
			catch								// url required a Uri;
			{
			}

            try
            {
                int successCount = 0;
                double pingSuccessRoundTime = 0;

                using (System.Net.NetworkInformation.Ping pinger = new System.Net.NetworkInformation.Ping())
                {
                    //try to ping up to 3 times.
                    for (int n = 0; n < 3; ++n)
                    {
                        var reply = pinger.Send(urlString, 1000);               //1 second time out on ping.
                        if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                        {
                            successCount++;
                            pingSuccessRoundTime += reply.RoundtripTime;
                        }
                    }
                }

                if(successCount == 0)
                {
                    return ServiceStatus.Unreachable;
                }
                if(successCount == 3)
                {
                    //3 out of 3 confirms, check the average round trip time.
                    if (pingSuccessRoundTime / 3 < 300)
                        return ServiceStatus.Alive;
                    else
                        return ServiceStatus.AliveHighLatency;
                }

                return ServiceStatus.AliveIntermittent;
            }
            catch
            {
                return ServiceStatus.HostNotFound;
            }
        }

		/// <summary>
		/// This event gets fired when data is coming back from server.
		/// </summary>
		public event ProgressEventHandler ProgressReport;

		/// <summary>
		/// Event forwarding function.
		/// </summary>
		/// <param name="sender">Object throwing the event.</param>
		/// <param name="args">Arguments for the event.</param>
		protected void OnProgressReport(object sender, ProgressEventArgs args)
		{
			if (ProgressReport != null)
				ProgressReport(sender, args);
		}

		/// <summary>
		/// Access to the url.
		/// </summary>
		protected string Url { get { return mUrl; } }

		/// <summary>
		/// Create a MIME acceptable form data string.
		/// </summary>
		/// <param name="w">Current streamwriter intance.</param>
		/// <param name="name">Name for the data field.</param>
		/// <param name="value">Value for the data field.</param>
		protected void CreateFormData(StreamWriter w, string name, string value)
		{
			w.WriteLine("--" + Boundary);
			w.WriteLine("Content-Disposition: form-data; name=\"{0}\"", name);
			w.WriteLine("Content-Type: {0}", TextContentTypeUtf8);
			w.WriteLine();
			w.WriteLine(value);
		}

		/// <summary>
		/// Create a file header for the mime file transfer.
		/// </summary>
		/// <param name="w">Current streamwriter instance.</param>
		/// <param name="contentType">Content type for the file.  Accepts mime headers.</param>
		/// <param name="name">Name for the data POST.</param>
		/// <param name="fileName">Full file path of file being sent.</param>
		protected void CreateFileAttachment(StreamWriter w, string contentType, string name, string fileName)
		{
			w.WriteLine("--" + Boundary);
			w.WriteLine("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"", name, fileName);
			w.WriteLine("Content-Type: {0}", contentType);
			w.WriteLine();
		}

		/// <summary>
		/// Trigger the request for the data.  Call back functions have been hooked up for data streaming.
		/// </summary>
		/// <param name="task">Task to be done.</param>
		protected void StartQueryRequest(GeneralTask task)
		{
			System.Threading.ThreadPool.QueueUserWorkItem(UploadThreadRequest, task);
		}

		#region Mime Sending Thread Processing

		/// <summary>
		/// Process the submitted task.
		/// </summary>
		/// <param name="data">Task to process.</param>
		private void UploadThreadRequest(object data)
		{
			GeneralTask task = (GeneralTask)data;
			long dataLength = 0;
			long[] formDataOffsets = null;

			try
			{
				// The request body is built in two passes: every multipart header is first written
				// into an in-memory template so the exact ContentLength is known before the upload
				// starts, then the template is replayed with each attachment's bytes spliced in
				// after its header.
				task.HttpWebRequest = (HttpWebRequest)WebRequest.Create(Url);

				//basic request settings.
				task.HttpWebRequest.Method = "POST";
				task.HttpWebRequest.UserAgent = Assembly.GetEntryAssembly().GetName().ToString();
				task.HttpWebRequest.Timeout = 300000;                           // 5 Mins should be enough to send the stream.
				// With write buffering off, HttpWebRequest streams straight to the socket, so
				// ContentLength must be set and must match the bytes actually written or the
				// request fails.
				task.HttpWebRequest.AllowWriteStreamBuffering = false;

				// buffer to be used around form data and file data.
				task.HttpWebRequest.ContentType = Multipart;

				//Estimate the total length of the data stream
				MemoryStream mimeTemplate = new MemoryStream(5000);

				StreamWriter templateWriter = new StreamWriter(mimeTemplate);
				// The template writer's NewLine is written as raw bytes after each attachment
				// body, so its length counts toward ContentLength once per attachment.
				byte[] lineEndingBytes = Encoding.ASCII.GetBytes(templateWriter.NewLine);

				//write form data
				if (task.FormData != null)
				{
					foreach (FormData data1 in task.FormData)
					{
						CreateFormData(templateWriter, data1.Name, data1.Value);
					}
					templateWriter.Flush();
					// dataLength marks where the form fields end and the first attachment header
					// begins; it stays 0 when there is no form data.
					dataLength = mimeTemplate.Position;			// what's the offset of where the form data is done and the attachments begins.
				}

				//write attachments
				long attachmentLength = 0;
				int attachmentsCount = (task.Attachments != null) ? task.Attachments.Count : 0;
				// Each entry records the template position just past an attachment's header, which
				// is where that attachment's bytes are inserted.
				formDataOffsets = new long[task.Attachments.Count];
				for (int n = 0; n < attachmentsCount; n++)							// write the form part out, making lists as I go.
				{
					Attachment attachment = task.Attachments[n];
					CreateFileAttachment(templateWriter, attachment.ContentType, string.Format("fileAttach{0}", n + 1), attachment.FileName);
					attachmentLength += attachment.DataLength;

					//write to the template and redo the form offsets.
					templateWriter.Flush();
					formDataOffsets[n] = mimeTemplate.Position;
				}

				//write out end handler.
				templateWriter.WriteLine("--" + Boundary + "--");
				templateWriter.Flush();

				// Total length is the attachment bytes, plus the whole template, plus one line
				// ending per attachment. For example, a 900 byte template with two attachments of
				// 100 and 50 bytes and a two byte line ending gives 900 + 150 + 4 = 1054.
				task.HttpWebRequest.ContentLength = attachmentLength + mimeTemplate.Position +
																	lineEndingBytes.Length * attachmentsCount;		//all the new lines after each boundoray.
				// The template is rewound so it can be replayed in order while the attachments are
				// interleaved.
				mimeTemplate.Seek(0, SeekOrigin.Begin);

				//request content length.  Uploading binary data with proper headers.
				BeginRequest(task);

				if (dataLength > 0)													// form data is greater than 0
					WriteData(task.StreamRequest, mimeTemplate, dataLength, task.HttpWebRequest.ContentLength, 0, task);

				//transfer additional data.
				for (int n = 0; n < formDataOffsets.Length; n++)
				{
					var attachmentSize = task.Attachments[n].DataLength;
					var formDataOffset = formDataOffsets[n];

					// formOffset is the length of the template slice still to send, meaning this
					// attachment's header, before its body goes out.
					long formOffset = formDataOffset - dataLength;
					WriteData(task.StreamRequest, mimeTemplate, formOffset, task.HttpWebRequest.ContentLength, dataLength, task);		// send any form data before the attachment.
					WriteData(task.StreamRequest, task.Attachments[n].DataStream, attachmentSize, task.HttpWebRequest.ContentLength, dataLength + formOffset, task);	// send the attachment
					task.StreamRequest.Write(lineEndingBytes, 0, lineEndingBytes.Length);								// and send the multipart boundary

					// dataLength now tracks bytes sent, template and bodies together, so it also
					// serves as the progress start position for the next slice.
					dataLength += formOffset + attachmentSize + lineEndingBytes.Length;										// advance the position for the paerse
					// The stored offsets are template positions, yet the later subtraction from
					// dataLength mixes in attachment bytes, so each following offset is advanced
					// by this attachment's size plus its line ending to keep the difference equal
					// to the header length.
					//update the form data offsets.
					for (int k = n + 1; k < formDataOffsets.Length; k++)
						formDataOffsets[k] = formDataOffsets[k] + attachmentSize + lineEndingBytes.Length;
				}

				//clean up any the left over data in stream writer.
				if (mimeTemplate.Position < mimeTemplate.Length)							
					WriteData(task.StreamRequest, mimeTemplate, mimeTemplate.Length - mimeTemplate.Position, task.HttpWebRequest.ContentLength, 0, task);		// send any form data before the attachment.

				//close request to start response and begin.
				task.StreamRequest.Dispose();
				// The request stream has to be closed before the response is requested, which is
				// why it is disposed here before BeginResponse.
				task.StreamRequest = null;
				templateWriter.Dispose();

				//wait for response data.
				OnProgressReport(this, new ProgressEventArgs(task, ProgressStatus.WaitingForResponse, 100, 0));

				//Request has been made we'll now begin data pull.
				BeginResponse(task);
			}
			catch (Exception ex)
			{
				task.IsCompleted = true;
				task.Error = ex;
				// Aborting also releases the request stream and connection, which Dispose leaves held.
				if (task.HttpWebRequest != null)
					task.HttpWebRequest.Abort();

				//if the upload was aborted
				if (ex.Message == "ABORT")
				{
					OnProgressReport(this, new ProgressEventArgs(task, ProgressStatus.Canceled, 100, 100));		//fire message for cancel
				}
				else
				{
					OnProgressReport(this, new ProgressEventArgs(task, ProgressStatus.Error, 100, 100));		// fire an event to stop the progress spinner.
				}
			}
			finally
			{
				// dispose of the task, calling it from here means we can dispose of the task without worrying if this was the correct task manager to do the disposing.
				// and allows parts of the ui to use retain the task object for longer than the lifetime of the service object when the task completes.
				if (task != null)
					task.Dispose();
			}
		}

		/// <summary>
		/// Begin uploading the data to the server.  Starts and end async write operations.
		/// </summary>
		/// <param name="task"></param>
		private void BeginRequest(GeneralTask task)
		{
			//Open the request so the callback will fire getting the stream.
			IAsyncResult iasync = task.HttpWebRequest.BeginGetRequestStream(ReqCallback, task);
			// The connect wait has no real measure, so progress creeps by 0.5 per 300 ms tick and
			// is capped at 450 of 500, so the bar never shows done.
			double progress = 0;

			//wait for the connections, and for ReqCallback, which runs after IsCompleted is set.
			while (!iasync.IsCompleted || (task.StreamRequest == null && task.Error == null))
			{
				Thread.Sleep(300);
				// The lock keeps cancellation from racing ReqCallback, which checks IsCompleted
				// and IsCanceled under the same lock before taking the stream.
				lock (task.HttpResponseLock)
				{
					if (!task.IsCompleted)
					{
						OnProgressReport(this, new ProgressEventArgs(task, ProgressStatus.WaitingForResponse, 500, (long)progress));
						if (progress < 450)
							progress += 0.5;

						if (task.IsCanceled)
						{
							task.IsCompleted = true;
							try
							{
								task.HttpWebRequest.Abort();
							}
							catch
							{
							}
							throw new Exception("ABORT");
						}
					}
				}
			}

			// ReqCallback reports a failure only through task.Error, so it is rethrown here on the
			// worker thread.
			if (task.Error != null)
				throw task.Error;

			if (task.StreamRequest == null)
				throw new ArgumentNullException("task.StreamRequest");
		}

		/// <summary>
		/// Finishes the Begin Upload command
		/// </summary>
		/// <param name="asynchronousResult">Handle to the data transfer.</param>
		private void ReqCallback(IAsyncResult asynchronousResult)
		{
			GeneralTask task = (GeneralTask)asynchronousResult.AsyncState;
			try
			{
				lock (task.HttpResponseLock)
				{
					// After a cancel or an earlier failure, the callback leaves the stream
					// unclaimed so the aborted request is not touched again.
					if (task.IsCompleted || task.IsCanceled || task.HttpWebRequest == null)
					{
						return;
					}
					task.StreamRequest = task.HttpWebRequest.EndGetRequestStream(asynchronousResult);
				}
			}
			catch (Exception error)
			{
				task.IsCompleted = true;
				task.Error = error;
			}
		}

		/// <summary>
		/// Start grabbing response codes.  
		/// </summary>
		/// <param name="task">Task to retrieve data for.</param>
		private void BeginResponse(GeneralTask task)
		{
			//open the request so the callback will fire.
			task.HttpWebRequest.BeginGetResponse(RespCallback, task);
			double progress = 0;

			//wait for the connections.
			while (!task.IsCompleted)
			{
				Thread.Sleep(300);
				if (task.IsCompleted)
					break;

				OnProgressReport(this, new ProgressEventArgs(task, ProgressStatus.WaitingForResponse, 500, (long)progress));
				if (progress < 450)
					progress += 0.5;

				if (task.IsCanceled)
				{
					task.IsCompleted = true;
					try
					{
						task.HttpWebRequest.Abort();
					}
					catch
					{
					}
					OnProgressReport(this, new ProgressEventArgs(task, ProgressStatus.Canceled, 100, 100));
					break;
				}
			}

			if (task.Error != null)
				throw task.Error;
		}

		/// <summary>
		/// Callback to get the requests stream.
		/// </summary>
		/// <param name="asynchronousResult">Handle to the request transfer.</param>
		private void RespCallback(IAsyncResult asynchronousResult)
		{
			GeneralTask task = (GeneralTask)asynchronousResult.AsyncState;
			try
			{
				lock (task.HttpResponseLock)
				{
					if (task.IsCompleted || task.IsCanceled || task.HttpWebRequest == null)
					{
						return;
					}
					task.HttpWebResponse = (HttpWebResponse)task.HttpWebRequest.EndGetResponse(asynchronousResult);

					//Get response stream.
					task.StreamResponse = task.HttpWebResponse.GetResponseStream();

					// Checked again because obtaining the response may block while Cancel is set,
					// and Cancel does not take the lock.
					if (task.IsCanceled || task.IsCompleted)					// do not process events if canceled or complete.
						return;

					task.StreamResponse.BeginRead(task.ReadBuffer, 0, task.ReadBuffer.Length, ReadCallBack, task);
				}
			}
			catch (Exception error)
			{
				task.IsCompleted = true;
				task.Error = error;
			}
		}

		/// <summary>
		/// Grab the response data in buffer sized chunks.
		/// </summary>
		/// <param name="asynchronousResult">Handle to read data.</param>
		private void ReadCallBack(IAsyncResult asynchronousResult)
		{
			GeneralTask task = (GeneralTask)asynchronousResult.AsyncState;
			try
			{
				lock (task.HttpResponseLock)
				{
					if (task.IsCompleted || task.IsCanceled || task.HttpWebRequest == null || task.HttpWebResponse == null)
					{
						return;
					}
					// EndRead returns 0 only at end of stream, and that is the single point where
					// the response is judged.
					int read = task.StreamResponse.EndRead(asynchronousResult); // returns actual position when stream is done.

					if (read > 0)
					{
						//update our progress
						task.ResultData.Append(Encoding.UTF8.GetString(task.ReadBuffer, 0, read));

						//more data to receive
						task.StreamResponse.BeginRead(task.ReadBuffer, 0, task.ReadBuffer.Length, ReadCallBack, task);
					}
					else
					{
						//All data is complete, complete the task.
						task.IsCompleted = true;

						//check the completion.
						if (ParseResult(task.ResultData.ToString()))
							OnProgressReport(this, new ProgressEventArgs(task, ProgressStatus.Success, 100, 100));
						else
							OnProgressReport(this, new ProgressEventArgs(task, ProgressStatus.Error, 100, 100));

						//don't need closing code, the service that fired of the task object will take care of it.
					}
				}
			}
			catch (Exception error)
			{
				task.IsCompleted = true;
				task.Error = error;
			}
		}

		/// <summary>
		/// Writer to send a file to the stream.
		/// </summary>
		/// <param name="output">Output stream</param>
		/// <param name="input">Input stream</param>
		/// <param name="numberOfBytesToWrite">Number of bytess to write.</param>
		/// <param name="totalSize">Total size of data</param>
		/// <param name="startPosition">Staring point, used for reporting progress.</param>
		/// <param name="task">task up for the call.</param>
		/// <returns></returns>
		private long WriteData(Stream output, Stream input, long numberOfBytesToWrite,
		                       long totalSize, long startPosition, ITask task)
		{
			// Nothing is written when either stream is null, the count is zero or less, or the
			// stream is already at its end.
			if (output == null || input == null || numberOfBytesToWrite <= 0 || input.Position == input.Length)
				return 0;

			// The count is clamped to what the input still holds, so a shorter stream sends fewer
			// bytes than ContentLength promised.
			if (numberOfBytesToWrite > (input.Length - input.Position))
				numberOfBytesToWrite = input.Length - input.Position;

			const int bufferSize = 4096;
			byte[] buffer = new byte[bufferSize];
			long totalBytesWritten = 0;


			while (true)
			{
				int writeBytes = bufferSize;
				if (writeBytes > numberOfBytesToWrite)
					writeBytes = (int)numberOfBytesToWrite;

				int bytesRead = input.Read(buffer, 0, writeBytes);
				if (bytesRead <= 0)
					break;

				totalBytesWritten += bytesRead;
				numberOfBytesToWrite -= bytesRead;
				output.Write(buffer, 0, bytesRead);

				// The last chunk returns before the cancel check and before progress is reported,
				// so a cancel set during the final chunk is only noticed later.
				if (numberOfBytesToWrite <= 0)
					break;

				//update our progress as we go.
				if (task != null)
				{
					if (task.IsCanceled)
					{
						// The "ABORT" message is matched by text in UploadThreadRequest, so both
						// places must use the same string.
						throw new Exception("ABORT");
					}

					long currentAmount = startPosition + totalBytesWritten;
					ProgressEventArgs args =
						new ProgressEventArgs(task, ProgressStatus.Uploading, totalSize, currentAmount);
					OnProgressReport(this, args);
				}
			}

			return totalBytesWritten;
		}

		/// <summary>
		/// Success only when the response is well-formed XML whose first Result element, at any
		/// depth, holds exactly "Success". Empty, malformed or other text counts as failure.
		/// </summary>
		private bool ParseResult(string data)
		{
			if (string.IsNullOrEmpty(data))
				return false;

			//we are posolutly counting on OTRS for xml data back, so I'm calling this good.
			try
			{
				var doc = new XmlDocument();
				doc.LoadXml(data);
				XmlElement resultNode = doc.SelectSingleNode("//Result") as XmlElement;
				if (resultNode == null)
					return false;

				if (resultNode.InnerText == "Success")
					return true;
			}
			catch
			{
			}

			return false;
		}

		#endregion

		#region IServiceAccount Defaults

		/// <summary>
		/// Url to sign up for the service.
		/// </summary>
		public virtual string ServiceSignUpUrl
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// Verify the credentials, by default no credentials are needed.
		/// </summary>
		/// <param name="needsUserName">Set if a user name is needed.</param>
		/// <param name="needsPassword">Set if a password is needed.</param>
		/// <returns>true if the credentials are good.</returns>
		public virtual bool TryVerifyCredentials(out bool needsUserName, out bool needsPassword)
		{
			needsUserName = false;
			needsPassword = false;
			return true;
		}

		/// <summary>
		/// Clear any stored credentials.
		/// </summary>
		public virtual void ClearCredentials()
		{
		}

		/// <summary>
		/// Are the credentials valid.
		/// </summary>
		public virtual bool CredentialsValid
		{
			get { return true; }
		}

		/// <summary>
		/// User name for the service.
		/// </summary>
		public virtual string UserName
		{
			get { return string.Empty; }
			set { }
		}

		/// <summary>
		/// Password for the service.
		/// </summary>
		public virtual string Password
		{
			get { return string.Empty; }
			set { }
		}

		#endregion

		#region Task Definition

		/// <summary>
		/// Mime data entry
		/// </summary>
		protected class FormData
		{
			private string mName;
			private string mValue;

			public FormData(string name, string value)
			{
				mName = name;
				mValue = value;
			}

			public override string ToString()
			{
				return string.Format("Name = {0}, Value = {1}", mName, mValue);
			}

			/// <summary>
			/// The name field we are POSTing to.
			/// </summary>
			public string Name { get { return mName; } }

			/// <summary>
			/// Value fo rthe data.
			/// </summary>
			public string Value { get { return mValue; } }
		}

		/// <summary>
		/// Binary attachment of mime data.
		/// </summary>
		protected class Attachment : IDisposable
		{
			private string mFileName;
			private Stream mDataStream;
			private string mContentType;
			private long mDataLength;

			/// <summary>
			/// Simple initlization constructor.
			/// </summary>
			/// <param name="fileName">File name to tell the server.</param>
			/// <param name="dataStream">Stream to send off.</param>
			/// <param name="contentType">Contantype to send is in, may choose  RestServicBase.BinaryContentType for normal transmits.</param>
			public Attachment(string fileName, Stream dataStream, string contentType)
			{
				mFileName = fileName;
				mDataStream = dataStream;
				mContentType = contentType;
				// The length is read once here, so the stream has to be seekable and must not grow
				// or shrink before the upload.
				mDataLength = dataStream.Length;
			}

			/// <summary>
			/// Name of file.
			/// </summary>
			public string FileName { get { return mFileName; } }

			/// <summary>
			/// Stream to send to server.
			/// </summary>
			public Stream DataStream { get { return mDataStream; } }

			/// <summary>
			/// Content-Type string
			/// </summary>
			public string ContentType { get { return mContentType; } }

			/// <summary>
			/// How long the file is in bytes.
			/// </summary>
			public long DataLength { get { return mDataLength; } }

			public override string ToString()
			{
				if (mDataStream != null)
				{
					return string.Format("FileName = {0}, DataStream Type = {1}, Type = {2}", mFileName, mDataStream.GetType().Name, mContentType);
				}
				return string.Format("FileName = {0}, DataStream Type = <null>, Type = {1}", mFileName, mContentType);
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			private void Dispose(bool disposing)
			{
				try
				{
					mFileName = null;
					mContentType = null;

					if (mDataStream != null)
					{
						mDataStream.Dispose();
					}

					mDataStream = null;
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Container for generalized task that can maintain it's own lifetime independent of the service object that started it.
		/// </summary>
		protected abstract class Task : ITask, IDisposable
		{
			public abstract void Cancel();
			public abstract bool IsCanceled { get; }
			public abstract bool IsCompleted { get; set; }
			public abstract Exception Error { get; set; }

			public void Dispose()
			{
				try
				{
					Dispose(true);
				}
				catch
				{
				}
				GC.SuppressFinalize(this);
			}

			protected virtual void Dispose(bool disposing)
			{
			}
		}

		/// <summary>
		/// Container for generalized task that can maintain it's own lifetime independent of the service object that started it.
		/// </summary>
		protected class GeneralTask : Task
		{
			private bool mIsCanceled;
			private bool mIsCompleted;
			private List<FormData> mFormData = new List<FormData>();
			private List<Attachment> mAttachments = new List<Attachment>();
			private Exception mErrorData;
			public HttpWebRequest HttpWebRequest;
			public HttpWebResponse HttpWebResponse;
			public Stream StreamRequest;
			public Stream StreamResponse;
			/// <summary>
			/// Guards the HTTP objects and the completion checks shared by the worker thread and
			/// the async callbacks, and disposal takes it too.
			/// </summary>
			public object HttpResponseLock = new object();
			public byte[] ReadBuffer = new byte[2048];
			public StringBuilder ResultData = new StringBuilder(1024);

			/// <summary>
			/// List of values to send to the server.
			/// </summary>
			public List<FormData> FormData
			{
				get { return mFormData; }
			}

			/// <summary>
			/// List of attachments to send to the server.
			/// </summary>
			public List<Attachment> Attachments
			{
				get { return mAttachments; }
			}

			/// <summary>
			/// Cancel the task.
			/// </summary>
			public override void Cancel()
			{
				mIsCanceled = true;
			}

			/// <summary>
			/// Return the current cancel flag.
			/// </summary>
			public override bool IsCanceled
			{
				get { return mIsCanceled; }
			}

			/// <summary>
			/// Returned is the task we were doing has completed.
			/// </summary>
			public override bool IsCompleted
			{
				get { return mIsCompleted; }
				set { mIsCompleted = value; }
			}

			/// <summary>
			/// If the task did not complete this is why.
			/// </summary>
			public override Exception Error
			{
				get { return mErrorData; }
				set { mErrorData = value; }
			}

			/// <summary>
			/// The service controlling this task died.  We need to clean up after the object.
			/// </summary>
			/// <param name="disposing">True if the object is being disposed, false when the finalizer runs.</param>
			protected override void Dispose(bool disposing)
			{
				//clean up the managed side of things.
				try
				{
					mFormData = null;
					if (mAttachments != null)
						mAttachments.ForEach(i => i.Dispose());
					mAttachments = null;

					// The lock keeps a callback still running from using the response while it is
					// being closed.
					lock (HttpResponseLock)
					{
						if (HttpWebResponse != null)
						{
							HttpWebResponse.Close();
						}

						HttpWebResponse = null;
						HttpWebRequest = null;
					}
				}
				catch
				{
					//do nothing, we are just trying to clean up.
				}

				base.Dispose(disposing);
			}
		}

		#endregion
	}
}

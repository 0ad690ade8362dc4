/*
 * Uploads a local file to an FTP server, first creating any missing folders in the destination
 * subfolder path. Each segment is probed with a directory listing; a protocol error leads to a
 * MakeDirectory request, and other web errors propagate. The upload request (an append when
 * resuming) is then opened, reporting "Authenticating" progress before and after, and the file is
 * sent in buffered chunks from the saved offset, each one counted, saved for resumption, reported
 * and followed by a cancellation check. The output finally holds the byte count and the target
 * URL.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace TorveZo.Hqx.Service.Engine.Tasks.Web.Ftp
{
	public class FtpUploadStartData
	{
		public String Url;
		public String LocalFilePath;
		public String Username;
		public String Password;
		public String DestinationSubfolder;
	}

	public class FtpUploadResumeData : ThreadTaskResumeData
	{
		public long BytesUploaded;
	}

	public class FtpUploadOutputData : ThreadTaskOutputData
	{
		public long BytesUploaded;
		public String Url;
	}

	public class FtpUploadTask : ThreadTask
	{
		private FtpUploadStartData _startData = new FtpUploadStartData();
		private FtpUploadResumeData _resumeData = new FtpUploadResumeData();
		private FtpUploadOutputData _outputData = new FtpUploadOutputData();

	    /// <summary>
	    /// 1024*3 gives 3072 bytes per chunk.
	    /// </summary>
	    private int _bufferSize = 1024*3; //BUFFER KB;

		#region Properties

		public FtpUploadStartData StartData
		{
			get { return _startData; }
			set { _startData = value; }
		}

		public override ThreadTaskResumeData ResumeData
		{
			get { return _resumeData; }
			set { _resumeData = value as FtpUploadResumeData; }
		}

		public override ThreadTaskOutputData OutputData
		{
			get { return _outputData; }
			set { _outputData = value as FtpUploadOutputData; }
		}

		#endregion Properties

		protected FtpUploadTask()
		{
		}

		public FtpUploadTask(FtpUploadStartData parameters)
		{
			_startData = parameters;
		}

		protected async override Task Run()
		{
			// For demo mode only
			if (String.IsNullOrEmpty(_startData.LocalFilePath))
			{
				_startData.LocalFilePath = @"c:\windows\DPINST.LOG";
			}

			var fileInfo = new FileInfo(_startData.LocalFilePath);
			long totalBytes = fileInfo.Length;

			string destinationDirectory = string.Empty;
			if (!String.IsNullOrEmpty(_startData.DestinationSubfolder))
			{
				// Both slash kinds split the path, and blank segments are skipped, so "/a//b/"
				// probes "a" and then "a/b".
				var subfolders = _startData.DestinationSubfolder.Split(new char[] { '\\', '/' });
				foreach (var subfolder in subfolders)
				{
					if (!String.IsNullOrEmpty(subfolder.Trim()))
					{
						Exception folderListingException = null;

						// The segment is added before the URI is built and the slash after, so
						// each probed path has no trailing slash while the next segment and the
						// file name are joined correctly.
						destinationDirectory += subfolder;
						var uri = new UriBuilder("ftp", _startData.Url)
						{
							Path = destinationDirectory
						};
						destinationDirectory += "/";

						try
						{
							var browseRequest = (FtpWebRequest)WebRequest.Create(uri.Uri.ToString());
							browseRequest.Method = WebRequestMethods.Ftp.ListDirectory;
							browseRequest.Credentials = new NetworkCredential(_startData.Username, _startData.Password);
							browseRequest.Timeout = 10000;

							var browseResponse = (FtpWebResponse)browseRequest.GetResponse();
							browseResponse.Close();
						}
						catch (WebException exc)
						{
							// A protocol error means the server replied with an error status,
							// which is taken to mean the folder is missing; timeouts and
							// connection failures are rethrown.
							if (exc.Status == WebExceptionStatus.ProtocolError)
							{
								folderListingException = exc;
							}
							else
							{
								throw;
							}
						}

						if (folderListingException != null)
						{
							var createDirRequest = (FtpWebRequest)WebRequest.Create(uri.Uri.ToString());
							createDirRequest.Method = WebRequestMethods.Ftp.MakeDirectory;
							createDirRequest.Credentials = new NetworkCredential(_startData.Username, _startData.Password);
							createDirRequest.Timeout = 10000;

							var resp =(FtpWebResponse) createDirRequest.GetResponse();
							resp.Close();
						}
					}

					// Cancellation is checked after every segment, including blank ones.
					ThrowIfCancellationRequested();
				}
			}

			// Construct the FTP upload Request
			var uriBuilder = new UriBuilder("ftp", _startData.Url)
			{
				Path = destinationDirectory + Path.GetFileName(_startData.LocalFilePath),
			};

			var request = (FtpWebRequest)WebRequest.Create(uriBuilder.Uri);
			// A resumed run appends to the remote file, and the local read below starts at the
			// saved offset, so the two stay aligned.
			request.Method = ResumeFromLastRun ? WebRequestMethods.Ftp.AppendFile : WebRequestMethods.Ftp.UploadFile;
			request.Credentials = new NetworkCredential(_startData.Username, _startData.Password);
			request.UsePassive = true;
			request.UseBinary = true;
			request.KeepAlive = false;
			request.Timeout = 10000;

			/* create buffer */
			var buffer = new byte[_bufferSize];
			int readCount;

			using (var fs = File.OpenRead(_startData.LocalFilePath))
			{
				InvokeProgressEvent(new ThreadTaskProgress
				{
					ItemsDone = 0,
					ItemsTotal = 1,
					NumberOfSteps = 2,
					Step = 1,
					StepName = @"Authenticating",
					TaskId = Id
				});

				long totalReadBytesCount;

				using (var stream = request.GetRequestStream())
				{
					var offset = 0;
					if (ResumeFromLastRun)
					{
						// The saved byte count is cast to int before it is used as the file
						// position.
						offset = (int) _resumeData.BytesUploaded;
					}

					ThrowIfCancellationRequested();

					InvokeProgressEvent(new ThreadTaskProgress
					{
						ItemsDone = 1,
						ItemsTotal = 1,
						NumberOfSteps = 2,
						Step = 1,
						StepName = @"Authenticating",
						TaskId = Id
					});

					fs.Position = offset;

					// Counting starts at the offset, so progress and BytesUploaded are absolute:
					// resuming at 6144 of 10,000 bytes gives 9216 after one chunk and 10,000 after
					// the next 784 bytes.
					totalReadBytesCount = offset;


					while ((readCount = fs.Read(buffer, 0, buffer.Length)) > 0)
					{
                        stream.Write(buffer, 0, readCount);
						totalReadBytesCount += readCount;
					    _resumeData.BytesUploaded = totalReadBytesCount;

						InvokeProgressEvent(new ThreadTaskProgress
						{
							ItemsDone = (ulong)totalReadBytesCount,
							ItemsTotal = (ulong)totalBytes,
							NumberOfSteps = 2,
							Step = 2,
							StepName = @"Uploading",
							TaskId = Id
						});

						ThrowIfCancellationRequested();
					}
				}

				// A new output object replaces the current one, holding the absolute byte count
				// and the full FTP URL of the uploaded file.
				_outputData = new FtpUploadOutputData
				{
					BytesUploaded = totalReadBytesCount,
					Url = uriBuilder.ToString()
				};
			}
		}
	}
}

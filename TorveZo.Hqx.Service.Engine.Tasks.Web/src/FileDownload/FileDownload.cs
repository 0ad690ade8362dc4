/*
 * Downloads a file over HTTP to a local path, with resume support and an optional CRC check. Run
 * first reads the remote size with a HEAD request, then either continues from the saved byte count
 * when resuming and the size is unchanged, or, on a fresh run, records the size and skips the
 * transfer when the destination already has that length. Otherwise it sends a ranged GET and
 * writes the response in chunks, updating the saved byte count and reporting progress after each
 * chunk. SetComplete reports the final progress, checks the CRC and fills the output; any
 * exception marks the task Failed and is rethrown.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using TorveZo.Hqx.Common.Utilities;

namespace TorveZo.Hqx.Service.Engine.Tasks.Web.FileDownload
{
    public class FileDownloadStartData
    {
        public string DownloadPath { get; set; }
        public string DestinationPath { get; set; }
        public string DisplayName { get; set; }
        public string CRC { get; set; }
    }

    public class FileDownloadResumeData : ThreadTaskResumeData
    {
        public long BytesDownloaded;
        public long FileTotalBytes;
    }

    public class FileDownloadOutputData : ThreadTaskOutputData
    {
        public string FilePath { get; set; }
        public string DisplayName { get; set; }
    }

    public class FileDownloadTask : ThreadTask
    {
        /// <summary>
        /// Each read takes at most 4096 bytes, so progress and the saved byte count advance at most
        /// 4 KB at a time.
        /// </summary>
        private const int BufferSize = 4096;
         
        public FileDownloadStartData StartData
        {
            get
            {
                return _startData;
            }
            set
            {
                _startData = value;
            }
        }

        public override ThreadTaskResumeData ResumeData
        {
            get { return _resumeData; }
            set { _resumeData = value as FileDownloadResumeData; }
        }

        public override ThreadTaskOutputData OutputData
        {
            get { return _outputData; }
            set { _outputData = value as FileDownloadOutputData; }
        }


        private FileDownloadResumeData _resumeData = new FileDownloadResumeData();
        private FileDownloadStartData _startData = new FileDownloadStartData();
        private FileDownloadOutputData _outputData = new FileDownloadOutputData();

        protected FileDownloadTask()
        {
        }

        public FileDownloadTask(FileDownloadStartData startData)
        {
            _startData = startData;
        }

        protected async override Task Run()
        {
            try
            {
                var fileData = new byte[BufferSize];
                long totalReadBytesCount = 0;
                long offset = 0;
                FileMode fileMode = FileMode.Create;

                // get the file size
                var fileSize = GetFileSize(_startData.DownloadPath);

                if (ResumeFromLastRun)
                {
                    // If the remote size changed since the pause, offset stays 0 and mode stays
                    // Create, so the file is downloaded again from the start; with 10,000 of
                    // 50,000 bytes saved and the size still 50,000, the download appends from byte
                    // 10,000.
                    if (_resumeData.FileTotalBytes == fileSize)
                    {
                        totalReadBytesCount = _resumeData.BytesDownloaded;
                        offset = _resumeData.BytesDownloaded;
                        fileMode = FileMode.Append;
                    }
                }
                else
                {
                    // The size is recorded so that a later resumed run can detect whether the
                    // remote file changed.
                    _resumeData.FileTotalBytes = fileSize;

                    if (File.Exists(_startData.DestinationPath))
                    {
                        var file = new FileInfo(_startData.DestinationPath);

                        // Only the length is compared; a matching file passes the CRC check here
                        // (when a CRC is given) and is reported complete without a GET.
                        // SetComplete then checks the CRC again.
                        if (fileSize == file.Length)
                        {
                            if (_startData.CRC != null)
                            {
                                if (HashGenerator.FileCRC32(_startData.DestinationPath) != _startData.CRC)
                                {
                                    throw new Exception("CRC does not match");
                                }
                            }

                            SetComplete((ulong)file.Length, (ulong)fileSize);

                            return;
                        }
                    }
                }

                var request = (HttpWebRequest)WebRequest.Create(_startData.DownloadPath);
                request.Method = "GET";
                // On a fresh run the offset is 0, so the range covers the whole file.
                request.AddRange(offset);

                using (System.Net.WebResponse response = request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var fileStream = File.Open(_startData.DestinationPath, fileMode))
                {
                    int bytesRead;
                    // A null response stream ends the loop at once, and the download is then
                    // reported complete with zero bytes.
                    while (stream != null && (bytesRead = stream.Read(fileData, 0, fileData.Length)) != 0)
                    {
                        fileStream.Write(fileData, 0, bytesRead);
                        totalReadBytesCount += bytesRead;

                        // The count is updated after each write, so a pause leaves it equal to the
                        // bytes already handed to the file stream.
                        _resumeData.BytesDownloaded = totalReadBytesCount;

                        InvokeProgressEvent(new ThreadTaskProgress
                        {
                            ItemsDone = (ulong)totalReadBytesCount,
                            ItemsTotal = (ulong)fileSize,
                            NumberOfSteps = 2,
                            Step = 2,
                            StepName = "Downloading",
                            TaskId = Id
                        });

                        // Cancellation is checked only after the chunk is written and counted, so
                        // the saved count includes that chunk.
                        ThrowIfCancellationRequested();
                    }
                }

                SetComplete((ulong)totalReadBytesCount, (ulong)fileSize);
            }
            catch (Exception)
            {
                // Any exception, including a CRC mismatch, marks the task Failed before it reaches
                // the caller.
                Status = ThreadTaskStatus.Failed;

                throw;
            }
        }

        /// <summary>
        /// Issues a HEAD request and returns the Content-Length header as parsed by
        /// HttpWebResponse, which gives -1 when the server sends no length.
        /// </summary>
        private long GetFileSize(string sourcePath)
        {
            var httpRequest = (HttpWebRequest)WebRequest.Create(sourcePath);
            httpRequest.Method = "HEAD";

            var httpResponse = (HttpWebResponse)httpRequest.GetResponse();
            long fileSize = httpResponse.ContentLength;
            httpResponse.Close();

            return fileSize;
        }

        /// <summary>
        /// Reports step 2 of 2 with the given counts, checks the CRC of the local file when one is
        /// given, and sets the output path. The display name comes from the start data, or else
        /// from the file name when the file exists; if neither applies, the output keeps its
        /// previous display name.
        /// </summary>
        private void SetComplete(ulong done, ulong total)
        {
            InvokeProgressEvent(new ThreadTaskProgress
            {
                ItemsDone = done,
                ItemsTotal = total,
                NumberOfSteps = 2,
                Step = 2,
                StepName = "Downloading",
                TaskId = Id
            });

            if (_startData.CRC != null)
            {
                if (HashGenerator.FileCRC32(_startData.DestinationPath) != _startData.CRC)
                {
                    throw new Exception("CRC does not match");
                }
            }

            _outputData.FilePath = _startData.DestinationPath;

            if (!string.IsNullOrEmpty(_startData.DisplayName))
            {
                _outputData.DisplayName = _startData.DisplayName;
            }
            else
            {
                if (File.Exists(_startData.DestinationPath))
                {
                    _outputData.DisplayName = Path.GetFileName(_startData.DestinationPath);
                }
            }
        }
    }
}

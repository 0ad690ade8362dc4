using System;
using System.IO;
using System.Net;
using System.Threading;

namespace TaldaVo.Common
{
    /// <summary>
    /// Uploads one file at a time to an FTP server on a background thread, reporting progress and
    /// completion through events. Cancel stops the transfer between blocks.
    /// </summary>
    public class FtpAgent : LoggingClassBase
    {
        public enum FtpAgentStatus
        {
            Idle,
            Opening,
            InProgress,
            Complete,
            Cancelled,
            Error
        }

        public class FtpAgentTransferProgressArgs : System.EventArgs
        {
            public FtpAgentTransferProgressArgs(FtpAgentStatus status, long bytesTransferred)
            {
                Status = status;
                BytesTransferred = bytesTransferred;
            }

            public FtpAgentStatus Status { get; private set; }

            public long BytesTransferred { get; private set; }
        }

        public class FtpAgentTransferCompleteArgs : System.EventArgs
        {
            public FtpAgentTransferCompleteArgs(FtpAgentStatus status, Exception exception)
            {
                Status = status;
                Exception = exception;
            }

            public FtpAgentStatus Status { get; private set; }

            /// <summary>
            /// The failure when Status is Error, otherwise null.
            /// </summary>
            public Exception Exception { get; private set; }
        }

        private const int BlockSize = 0x8000;
        private readonly string m_host;
        private readonly int m_port;
        private readonly NetworkCredential m_credential;
        private volatile bool m_cancel;
        private volatile FtpWebRequest m_request;

        public FtpAgent(string host, int port, string userName, string password)
            : base(LoggingLibrary.Common, "FtpAgent")
        {
            GeneralUtilities.VerifyStringNotNullOrBlank(host, "host", LoggingLibrary.Common);
            m_host = host;
            m_port = port;
            m_credential = new NetworkCredential(userName, password);
        }

        public event EventHandler<FtpAgentTransferProgressArgs> OnTransferProgress;

        public event EventHandler<FtpAgentTransferCompleteArgs> OnTransferComplete;

        /// <summary>
        /// Starts uploading localPath as remoteName into remoteDir (empty for the login folder) and
        /// returns at once. OnTransferComplete is always raised at the end.
        /// </summary>
        public void UploadAsync(string localPath, string remoteName, string remoteDir, bool usePassive)
        {
            m_cancel = false;
            var thread = new Thread(() => Upload(localPath, remoteName, remoteDir, usePassive));
            thread.IsBackground = true;
            thread.Start();
        }

        public void Cancel()
        {
            m_cancel = true;
            var request = m_request;
            if (request != null)
            {
                request.Abort();
            }
        }

        private void Upload(string localPath, string remoteName, string remoteDir, bool usePassive)
        {
            long bytesTransferred = 0;
            FtpAgentStatus status = FtpAgentStatus.Complete;
            Exception error = null;
            try
            {
                RaiseProgress(FtpAgentStatus.Opening, 0);
                string remotePath = string.IsNullOrEmpty(remoteDir) ? remoteName : remoteDir.Trim('/') + "/" + remoteName;
                var request = (FtpWebRequest)WebRequest.Create(new UriBuilder(Uri.UriSchemeFtp, m_host, m_port, remotePath).Uri);
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.Credentials = m_credential;
                request.UseBinary = true;
                request.UsePassive = usePassive;
                m_request = request;

                using (var source = File.OpenRead(localPath))
                using (var target = request.GetRequestStream())
                {
                    var buffer = new byte[BlockSize];
                    int read;
                    while (!m_cancel && (read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        target.Write(buffer, 0, read);
                        bytesTransferred += read;
                        RaiseProgress(FtpAgentStatus.InProgress, bytesTransferred);
                    }
                }

                if (m_cancel)
                {
                    request.Abort();
                    status = FtpAgentStatus.Cancelled;
                }
                else
                {
                    request.GetResponse().Close();
                }
            }
            catch (Exception ex)
            {
                if (m_cancel)
                {
                    status = FtpAgentStatus.Cancelled;
                }
                else
                {
                    status = FtpAgentStatus.Error;
                    error = ex;
                    CreateLogEntry(ex, "Upload", string.Format("Uploading {0} to {1} failed.", localPath, m_host), string.Empty);
                }
            }
            finally
            {
                m_request = null;
            }

            var handler = OnTransferComplete;
            if (handler != null)
            {
                handler(this, new FtpAgentTransferCompleteArgs(status, error));
            }
        }

        private void RaiseProgress(FtpAgentStatus status, long bytesTransferred)
        {
            var handler = OnTransferProgress;
            if (handler != null)
            {
                handler(this, new FtpAgentTransferProgressArgs(status, bytesTransferred));
            }
        }
    }
}

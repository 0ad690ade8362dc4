using System;
using System.Net;

using TaldaVo.Common;

namespace UploadService.Services.Ftp
{
    /// <summary>
    /// Account of the FTP upload service. The queue's Username names the server too, as
    /// "user@host" or "user@host:port"; FtpUpload sends each file into that user's login folder.
    /// </summary>
    public class FtpBase : IServiceAccount
    {
        string mUserName = "";
        string mPassword = "";
        FtpAgent mAgent;

        public FtpBase() { }

        #region IServiceAccount Members

        public string ServiceName { get { return "Ftp"; } }
        public string ServiceSignUpUrl
        {
            get { return ""; }
        }

        public void ClearCredentials()
        {
            mUserName = "";
            mPassword = "";
            mAgent = null;
        }

        /// <summary>
        /// Logs on to the server once; a refused login returns false, an unreachable server throws.
        /// </summary>
        public bool TryVerifyCredentials(out bool needsUserName,
                                         out bool needsPassword,
                                         out bool expired)
        {
            needsUserName = false;
            needsPassword = false;
            expired = false;

            if (CredentialsValid) return true;

            int at = mUserName.LastIndexOf('@');
            if (at <= 0 || at == mUserName.Length - 1) needsUserName = true;
            if (string.IsNullOrEmpty(mPassword)) needsPassword = true;
            if (needsUserName | needsPassword) return false;

            string user = mUserName.Substring(0, at);
            var server = new Uri(Uri.UriSchemeFtp + "://" + mUserName.Substring(at + 1));
            var request = (FtpWebRequest)WebRequest.Create(server);
            request.Method = WebRequestMethods.Ftp.PrintWorkingDirectory;
            request.Credentials = new NetworkCredential(user, mPassword);
            try
            {
                request.GetResponse().Close();
            }
            catch (WebException ex)
            {
                var response = ex.Response as FtpWebResponse;
                if (response != null && response.StatusCode == FtpStatusCode.NotLoggedIn)
                    return false;
                throw;
            }
            mAgent = new FtpAgent(server.Host, server.Port, user, mPassword);
            return true;
        }

        public bool CredentialsValid
        {
            get { return mAgent != null; }
        }

        public string UserName
        {
            get { return mUserName; }
            set
            {
                if (mUserName == value) return;
                mUserName = value ?? "";
                mAgent = null;
            }
        }

        public string Password
        {
            get { return mPassword; }
            set
            {
                if (mPassword == value) return;
                mPassword = value;
                mAgent = null;
            }
        }
        #endregion

        /// <summary>
        /// The agent for the verified server and login; null until TryVerifyCredentials succeeds.
        /// </summary>
        protected FtpAgent Agent
        {
            get { return mAgent; }
        }
    } // end class
} // end namespace

// Stand-in for the GALBERIX Connect web service. It answers on 127.0.0.1: it signs in the one
// account it was given, hands out tokens, assembles chunked uploads into files in its folder
// (a file of job N goes into the subfolder "job N") and saves jobs under new ids.
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;

namespace GalberixConnect
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public partial class ConnectServer : IAccount, IFile, IJob, IDisposable
    {
        public const string BaseAddress = "http://127.0.0.1:12923/Connect/";

        readonly string mUserName;
        readonly string mPassword;
        readonly string mFolder;
        readonly HashSet<string> mKeys = new HashSet<string>();
        readonly Dictionary<string, DateTime> mTokens = new Dictionary<string, DateTime>();
        readonly Dictionary<int, SimpleJob> mJobs = new Dictionary<int, SimpleJob>();
        readonly List<ServiceHost> mHosts = new List<ServiceHost>();

        public ConnectServer(string userName, string password, string folder)
        {
            mUserName = userName;
            mPassword = password;
            mFolder = folder;
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Saved jobs by id.
        /// </summary>
        public Dictionary<int, SimpleJob> Jobs { get { return mJobs; } }

        /// <summary>
        /// One host per contract: Mono's HTTP transport answers only one endpoint of a host.
        /// </summary>
        public void Start()
        {
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = 4 * 1024 * 1024 };
            binding.ReaderQuotas.MaxArrayLength = 4 * 1024 * 1024;
            foreach (var contract in new[] { typeof(IAccount), typeof(IFile), typeof(IJob) })
            {
                var host = new ServiceHost(this);
                host.AddServiceEndpoint(contract, binding, BaseAddress + contract.Name.Substring(1));
                host.Open();
                mHosts.Add(host);
            }
        }

        public void Dispose()
        {
            foreach (var host in mHosts)
                host.Close();
            mHosts.Clear();
        }

        #region IAccount
        public CurrentUserImplUserStatuses GetAuthorizationKey(out string authorizationKey, string username, string password, string application)
        {
            authorizationKey = null;
            if (username != mUserName || password != mPassword || string.IsNullOrEmpty(application))
                return CurrentUserImplUserStatuses.Failed;
            lock (mKeys)
            {
                authorizationKey = Guid.NewGuid().ToString("N");
                mKeys.Add(authorizationKey);
            }
            return CurrentUserImplUserStatuses.Successful;
        }

        public AuthorizationToken GetAuthorizationToken(string authorizationKey, string application)
        {
            lock (mKeys)
            {
                if (authorizationKey == null || !mKeys.Remove(authorizationKey))
                    throw new FaultException("Unknown authorization key");
                var token = new AuthorizationToken { Token = Guid.NewGuid().ToString("N"), ExpirationDate = DateTime.Now.AddHours(1) };
                mTokens[token.Token] = token.ExpirationDate;
                return token;
            }
        }
        #endregion

        #region IFile
        public RTCFile SetupUpload(string fileName, AuthorizationToken token)
        {
            CheckToken(token);
            var file = new RTCFile { Name = Guid.NewGuid().ToString("N") + ".part" };
            File.Create(PartPath(file)).Close();
            return file;
        }

        public void AppendChunk(RTCFile file, byte[] buffer, long Offset, AuthorizationToken token)
        {
            CheckToken(token);
            using (var fs = new FileStream(PartPath(file), FileMode.Open, FileAccess.Write))
            {
                fs.Seek(Offset, SeekOrigin.Begin);
                fs.Write(buffer, 0, buffer.Length);
            }
        }

        public void CompleteUpload(RTCFile uploadedFile, string originalFileName, DateTime originalCreateDate, int? jobID, string title, string description, AuthorizationToken token)
        {
            CheckToken(token);
            string folder = mFolder;
            if (jobID.HasValue)
            {
                lock (mJobs)
                    if (!mJobs.ContainsKey(jobID.Value)) throw new FaultException("Unknown job " + jobID);
                folder = Path.Combine(mFolder, "job " + jobID);
                Directory.CreateDirectory(folder);
            }
            string target = Path.Combine(folder, Path.GetFileName(originalFileName));
            File.Delete(target);
            File.Move(PartPath(uploadedFile), target);
        }

        public void RemoveFile(RTCFile fileToRemove, AuthorizationToken token)
        {
            CheckToken(token);
            File.Delete(PartPath(fileToRemove));
        }
        #endregion

        #region IJob
        public SimpleJob Save(SimpleJob job, AuthorizationToken token)
        {
            CheckToken(token);
            lock (mJobs)
            {
                if (job.JobID == 0)
                    job.JobID = mJobs.Count + 1;
                else if (!mJobs.ContainsKey(job.JobID))
                    throw new FaultException("Unknown job " + job.JobID);
                mJobs[job.JobID] = job;
            }
            return job;
        }
        #endregion

        void CheckToken(AuthorizationToken token)
        {
            DateTime expires;
            lock (mKeys)
            {
                if (token == null || token.Token == null || !mTokens.TryGetValue(token.Token, out expires) || expires < DateTime.Now)
                    throw new FaultException("Not logged on, or token expired");
            }
        }

        string PartPath(RTCFile file)
        {
            if (file == null || string.IsNullOrEmpty(file.Name)) throw new FaultException("No upload");
            return Path.Combine(mFolder, Path.GetFileName(file.Name));
        }
    }
}

// Stand-in for the rapid report web service. It holds the jobs of one account; login (form POST)
// opens a session cookie and returns the jobs not yet flagged as JSON, flag marks a job of the
// session's account as taken, logout closes the session.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;

namespace HqSupportServer
{
    public class RapidReportServer : HttpServer
    {
        public class ReportJob
        {
            public Guid Uuid;
            public string Name;
            public bool Flagged;
        }

        private readonly string mAccountId = Guid.NewGuid().ToString("N");
        private readonly string mEmail;
        private readonly string mPassword;
        private readonly List<ReportJob> mJobs;
        private readonly HashSet<string> mSessions = new HashSet<string>();

        /// <param name="prefix">Base address, e.g. "http://127.0.0.1:12932/rapid/"; login, flag
        /// and logout lie below it.</param>
        public RapidReportServer(string prefix, string email, string password, IEnumerable<ReportJob> jobs) : base(prefix)
        {
            mEmail = email;
            mPassword = password;
            mJobs = jobs.ToList();
        }

        public IList<ReportJob> Jobs
        {
            get { lock (mJobs) return mJobs.ToList(); }
        }

        protected override void Handle(string path, HttpListenerRequest request, HttpListenerResponse response)
        {
            Cookie cookie = request.Cookies["session"];
            bool inSession;
            lock (mSessions)
                inSession = cookie != null && mSessions.Contains(cookie.Value);

            if (path == "login" && request.HttpMethod == "POST")
            {
                var form = ReadForm(request);
                if (form["email"] != mEmail || form["pass"] != mPassword)
                {
                    Reply(response, 200, "application/json", "{\"status\":\"login fail\"}");
                    return;
                }
                string session = Guid.NewGuid().ToString("N");
                lock (mSessions)
                    mSessions.Add(session);
                response.SetCookie(new Cookie("session", session, "/"));
                string jobs;
                lock (mJobs)
                    jobs = string.Join(",", mJobs.Where(j => !j.Flagged).Select(j =>
                        string.Format("{{\"name\":\"{0}\",\"uuid\":\"{1}\"}}", HttpUtility.JavaScriptStringEncode(j.Name), j.Uuid)));
                Reply(response, 200, "application/json", string.Format("{{\"suruId\":\"{0}\",\"jobs\":[{1}]}}", mAccountId, jobs));
            }
            else if (path == "flag" && request.HttpMethod == "POST")
            {
                string uuid = ReadForm(request)["uuid"];
                ReportJob job;
                lock (mJobs)
                {
                    job = inSession ? mJobs.FirstOrDefault(j => j.Uuid.ToString().Equals(uuid, StringComparison.OrdinalIgnoreCase)) : null;
                    if (job != null)
                        job.Flagged = true;
                }
                Reply(response, 200, "application/json", job != null ? "{\"status\":\"update success\"}" : "{\"status\":\"update fail\"}");
            }
            else if (path == "logout")
            {
                if (inSession)
                    lock (mSessions)
                        mSessions.Remove(cookie.Value);
                Reply(response, 200, "application/json", "{\"status\":\"successfully logged out\"}");
            }
            else
                Reply(response, 404, "text/plain", "Not found");
        }
    }
}

/*
 * Talks to a report web service over HTTP to log in and fetch a job list, flag a job by its uuid,
 * and log out, all asynchronously. Each public call sets the shared request method. BeginRequest
 * then rewrites the shared connection URL to that call's endpoint and builds a request on one
 * shared cookie container, so the login session carries over to later calls. It then either writes
 * a body first or reads the response directly. Callbacks run on thread-pool threads, and a wait
 * registration aborts any step slower than the timeout. Every outcome is raised through
 * OnResponseComplete as a status plus optional data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common.Jobs;


namespace TaldaVo.ConnectLink.Common.RapidReports
{
    /// <summary>
    /// Target type for a successful login reply; the reply only counts as a success when it starts
    /// with the suruId key (see GETJOBSSUCCESS).
    /// </summary>
    public class JsonJobObject
    {
        public string suruId { get; set; }
        public List<Job> jobs { get; private set; } 
		/// <summary>
		/// The list is created here so jobs is never null on a fresh object, including the empty
		/// object ParseJobInfo returns when parsing throws.
		/// </summary>
		public JsonJobObject()
        {
            jobs = new List<Job>();
        }
    }

    /// <summary>
    /// Event payload: Message holds the parsed status, and Data holds a JsonJobObject after a
    /// successful login, the raw reply text for flag and logout, the request's info object on
    /// timeout, and null otherwise.
    /// </summary>
    public class RapidReportArgs
    {
        public RapidReportArgs(RapidApiStatus status, object data)
        {
            Message = status;
            Data = data;
        }

        public object Data { get; private set; }

        public RapidApiStatus Message { get; private set; }
    }

    /// <summary>
    /// State handed through the async callbacks and the timeout wait: the request to finish or
    /// abort, the encoded body to write, the endpoint name that selects how the reply is parsed,
    /// and an object passed back on timeout.
    /// </summary>
    class ReportRequest
    {
        public HttpWebRequest request;
        public byte[] data;
        public string type;
        public object info;

        public ReportRequest()
        {
            request = null;
            data = null;
            type = null;
            info = null;
        }
    }


    public class ReportConnection
    {
        #region Constants

        /// <summary>
        /// Every request is sent with this form content type, including the GET used for logout.
        /// </summary>
        const string CONTENTTYPE = "application/x-www-form-urlencoded";
        const string GETUSERJOBS = "login";
        const string FLAGJOBS = "flag";
        const string LOGOUT = "logout";

        /// <summary>
        /// Login body; GetJobList URL-encodes both values before they are inserted here.
        /// </summary>
        const string GETJOBLISTSTRING = "&email={0}&pass={1}&return=joblist";
        /// <summary>
        /// Flag body; the job id is inserted as given, without encoding.
        /// </summary>
        const string FLAGJOBSSTRING = "&uuid={0}";

        /// <summary>
        /// Matched only as a prefix, so any login reply that starts with this text counts as
        /// success whatever follows.
        /// </summary>
        const string GETJOBSSUCCESS = "{\"suruId\":";
        /// <summary>
        /// The login failure text is also matched as a prefix, while the three texts below must
        /// equal the reply exactly after leading newlines are trimmed.
        /// </summary>
        const string GETJOBSFAIL = "{\"status\":\"login fail\"}";
        const string FLAGJOBSFAIL = "{\"status\":\"update fail\"}";
        const string FLAGJOBSSUCCESS = "{\"status\":\"update success\"}";
        const string LOGOUTSUCCESS = "{\"status\":\"successfully logged out\"}";

        /// <summary>
        /// Milliseconds, used both as the HttpWebRequest timeout and as the wait limit for each
        /// async step.
        /// </summary>
        const int TIMEOUT = 15000;

        #endregion

        #region Private variables

        /// <summary>
        /// Requests started and not yet finished; IsWaiting reads this, CancelRequests empties it,
        /// and an entry is removed when its response is handled or its timeout fires.
        /// </summary>
        List<HttpWebRequest> mRequests = null;
        /// <summary>
        /// Overwritten by every BeginRequest, so each endpoint name is resolved against the
        /// previous endpoint's URL rather than the one passed to the constructor.
        /// </summary>
        string mConnectionString = null;
        /// <summary>
        /// Shared across calls: each public method sets it just before BeginRequest, and
        /// CreateWebRequest reads it.
        /// </summary>
        string mRequestMethod = "POST";
        Encoding mEncoding = Encoding.ASCII;
        /// <summary>
        /// One cookie jar for all requests, so cookies set by the login reply are sent with later
        /// flag and logout calls.
        /// </summary>
        CookieContainer mCookieJar = new CookieContainer();

        #endregion
        
        #region Public properties

        public bool IsWaiting
        {
            get { return mRequests != null && mRequests.Count > 0; }
        }

        #endregion
        
        #region Public methods
        
        public delegate void ResponseHandler(object obj, RapidReportArgs args);

        public event ResponseHandler OnResponseComplete;

        public ReportConnection(string connectionString)
        {
            mConnectionString = connectionString;
            mRequests = new List<HttpWebRequest>();
        }

        /// <summary>
        /// Walks the list from the end so removing index i does not shift entries not yet visited.
        /// If an Abort throws, that entry stays in the list, so the list is replaced afterwards to
        /// leave it empty either way.
        /// </summary>
        public void CancelRequests()
        {
            for (int i = mRequests.Count - 1; i > -1; i--)
            {
                try
                {
                    mRequests[i].Abort();
                    mRequests.Remove(mRequests[i]);
                }
                catch (Exception ex)
                {
                    var log = new ClassLogger(LoggingLibrary.Updater, "ReportConnection");
                    log.CreateLogEntry(ex.GetBaseException(), "CancelRequest", "Error aborting request", ex.Message);
                }
            }
            if (mRequests.Count > 0)
            {
                mRequests = new List<HttpWebRequest>();
            }
        }

        public void GetJobList(string username, string password)
        {
            mRequestMethod = "POST";
            BeginRequest(String.Format(
                GETJOBLISTSTRING,
                HttpUtility.UrlEncode(username),
                HttpUtility.UrlEncode(password)
                ), GETUSERJOBS, null);
        }

        public void FlagJob(string jobId)
        {
            mRequestMethod = "POST";
            BeginRequest(String.Format(
                FLAGJOBSSTRING,
                jobId
                ), FLAGJOBS, null);
        }

        /// <summary>
        /// A GET with an empty body, so BeginRequest skips the request stream and goes straight to
        /// the response.
        /// </summary>
        public void Logout()
        {
            mRequestMethod = "GET";
            BeginRequest(string.Empty, LOGOUT, null);
        }

        #endregion

        #region Private methods
        
        /// <summary>
        /// Uses the URL BeginRequest has just set. Returns null when the scheme does not yield an
        /// HttpWebRequest; only a returned request is added to mRequests.
        /// </summary>
        private HttpWebRequest CreateWebRequest()
        {
            var webRequest = WebRequest.Create(mConnectionString);
            webRequest.Method = mRequestMethod;
            webRequest.ContentType = CONTENTTYPE;
            webRequest.Timeout = TIMEOUT;

            var httpWebRequest = webRequest as HttpWebRequest;
            if (httpWebRequest == null)
            {
                return null;
            }

            httpWebRequest.CookieContainer = mCookieJar;
            mRequests.Add(httpWebRequest);
            return httpWebRequest;
        }

        private void BeginRequest(String requestString, string type, object info)
        {
            switch (type)
            {
                case GETUSERJOBS:
                    // Relative resolution replaces the last path segment: a base path /api/ gives
                    // /api/login, and a later flag call resolves against /api/login to /api/flag.
                    // Without the trailing slash, /api would give /login.
                    Uri loginUri = new Uri(new Uri(mConnectionString), GETUSERJOBS);
                    mConnectionString = loginUri.AbsoluteUri;
                    break;
                case FLAGJOBS:
                    Uri flagUri = new Uri(new Uri(mConnectionString), FLAGJOBS);
                    mConnectionString = flagUri.AbsoluteUri;
                    break;
                case LOGOUT:
                    Uri logoutUri = new Uri(new Uri(mConnectionString), LOGOUT);
                    mConnectionString = logoutUri.AbsoluteUri;
                    break;
            }

            var webRequest = CreateWebRequest();
            var state = new ReportRequest
            {
                request = webRequest,
                type = type,
                info = info
            };

            // A non-empty body is written through the request stream first, and GetRequestStream
            // then asks for the response; an empty body goes straight to the response.
            if (!String.IsNullOrEmpty(requestString))
            {
                state.data = mEncoding.GetBytes(requestString);

                // The wait runs once (last argument true), and TimeoutCallback acts only if the
                // handle is not signalled within TIMEOUT. Each async step gets its own
                // registration.
                var asyncResult = webRequest.BeginGetRequestStream(GetRequestStream, state);

                // utility call back to time out the request
                ThreadPool.RegisterWaitForSingleObject(asyncResult.AsyncWaitHandle, TimeoutCallback, state, TIMEOUT, true);
            }
            else
            {
                var asyncResult = webRequest.BeginGetResponse(GetResponse, state);

                // utility call back to timeout the request
                ThreadPool.RegisterWaitForSingleObject(asyncResult.AsyncWaitHandle, TimeoutCallback, state, TIMEOUT, true);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread once the stream is ready: writes the whole encoded body,
        /// then chains the response read with a fresh timeout registration. Any failure is logged
        /// and reported as UNKNOWN_FAIL.
        /// </summary>
        private void GetRequestStream(IAsyncResult asyncResult)
        {
            try
            {
                var state = (ReportRequest)asyncResult.AsyncState;
                var webRequest = state.request;
                var data = state.data;

                using (var stream = webRequest.EndGetRequestStream(asyncResult))
                {
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }

                var resultAsync = webRequest.BeginGetResponse(GetResponse, state);

                // utility call back to timeout the request
                ThreadPool.RegisterWaitForSingleObject(resultAsync.AsyncWaitHandle, TimeoutCallback, state, TIMEOUT, true);
            }
            catch (Exception ex)
            {
                var log = new ClassLogger(LoggingLibrary.Updater, "ReportConnection");
                log.CreateLogEntry(ex.GetBaseException(), "GetRequestStream", "Error in request stream callback", ex.Message);
                if (OnResponseComplete != null)
                {
                    OnResponseComplete(this, new RapidReportArgs(RapidApiStatus.UNKNOWN_FAIL, null));
                }
            }
        }

        /// <summary>
        /// Reads the whole reply with the same ASCII encoding used for requests and parses it by
        /// request type. The event is raised before the request is removed from mRequests.
        /// </summary>
        private void GetResponse(IAsyncResult asyncResult)
        {
            try
            {
                var state = (ReportRequest)asyncResult.AsyncState;
                var webRequest = state.request;

                var response = webRequest.EndGetResponse(asyncResult);
                var objResponse = (HttpWebResponse)response;

                using (var stream = objResponse.GetResponseStream())
                {
                    // A null stream returns without raising the event.
                    if (stream == null)
                        return;

                    using (var sReader = new StreamReader(stream, mEncoding))
                    {
                        var resultContent = sReader.ReadToEnd();

                        if (OnResponseComplete != null)
                        {
                            OnResponseComplete(this, ParseResponse(resultContent, state.type));
                        }
                    }
                }
                mRequests.Remove(webRequest);
            }
            catch(WebException ex)
            {
                // Any HTTP error status arrives as ProtocolError and is reported as GETJOBS_FAIL
                // whatever the request type; other web failures become UNKNOWN_FAIL without a log
                // entry.
                if(ex.Status == WebExceptionStatus.ProtocolError)
                {
                    var log = new ClassLogger(LoggingLibrary.Updater, "ReportConnection");
                    log.CreateLogEntry(ex.GetBaseException(), "GetResponse", "Protocol error, login failure", ex.Message);
                    if (OnResponseComplete != null)
                    {
                        OnResponseComplete(this, new RapidReportArgs(RapidApiStatus.GETJOBS_FAIL, null));
                    }
                } 
                else if (OnResponseComplete != null)
                {
                    OnResponseComplete(this, new RapidReportArgs(RapidApiStatus.UNKNOWN_FAIL, null));
                }
            }
            catch (Exception ex)
            {
                var log = new ClassLogger(LoggingLibrary.Updater, "ReportConnection");
                log.CreateLogEntry(ex.GetBaseException(), "GetResponse", "Error in response callback", ex.Message);
                if (OnResponseComplete != null)
                {
                    OnResponseComplete(this, new RapidReportArgs(RapidApiStatus.UNKNOWN_FAIL, null));
                }
            }
        }

        /// <summary>
        /// timedOut is false when the async step finished in time, and then nothing happens. On a
        /// timeout the request is aborted and untracked, and TIMEOUT is raised with the request's
        /// info object.
        /// </summary>
        private void TimeoutCallback (object state, bool timedOut)
        {
            if (!timedOut)
            {
                return;
            }

            var reportRequest = (ReportRequest)state;
            if (reportRequest == null)
            {
                return;
            }

            reportRequest.request.Abort();
            mRequests.Remove(reportRequest.request);

            if (OnResponseComplete != null)
            {
                OnResponseComplete(this, new RapidReportArgs(RapidApiStatus.TIMEOUT, reportRequest.info));
            }
        }

        private RapidReportArgs ParseResponse(string responseString, string type)
        {
            RapidApiStatus status = RapidApiStatus.UNKNOWN_STATUS;
            object info = null;

            if (!String.IsNullOrEmpty(responseString))
            {
                // Only leading newlines are removed, so a reply starting with a space or a
                // carriage return matches none of the status texts.
                responseString = responseString.TrimStart(new[] { '\n' });
                status = ParseReturnInfo(responseString);
    
                if (status == RapidApiStatus.GETJOBS_SUCCESS)
                {
                    info = ParseJobInfo(responseString);
                }
                // For flag and logout the raw reply text becomes the data whatever status was
                // matched.
                if (type == FLAGJOBS || type == LOGOUT)
                {
                    info = responseString;
                }
            }

            return new RapidReportArgs( status, info );
        }

        private static RapidApiStatus ParseReturnInfo( string jsonString )
        {
            if(string.IsNullOrEmpty(jsonString)) 
			{
				return RapidApiStatus.UNKNOWN_STATUS;
			}

			// Checked in order: login success prefix, login failure prefix, then exact flag
			// failure, flag success and logout texts; anything else is UNKNOWN_STATUS.
			if (jsonString.StartsWith(GETJOBSSUCCESS))
            {
                return RapidApiStatus.GETJOBS_SUCCESS;
            }
            if (jsonString.StartsWith(GETJOBSFAIL))
            {
                return RapidApiStatus.GETJOBS_FAIL;
            }
            if (jsonString == FLAGJOBSFAIL)
            {
                return RapidApiStatus.FLAGJOBS_FAIL;
            }
            if (jsonString == FLAGJOBSSUCCESS)
            {
                return RapidApiStatus.FLAGJOBS_SUCCESS;
            }
            if (jsonString == LOGOUTSUCCESS)
            {
                return RapidApiStatus.LOGOUT_SUCCESS;
            }

            return RapidApiStatus.UNKNOWN_STATUS;
        }
        /// <summary>
        /// Applied as plain text replacement over the whole reply, keys and values alike. For
        /// example "uuid":"x" becomes "uniqueid":"x". Entries run in enumeration order, each on the
        /// output of the earlier ones. Only name is matched together with its quotes, so keys that
        /// merely contain name are left alone.
        /// </summary>
        private static readonly Dictionary<string, string> ReplaceStrings = new Dictionary<string, string>()
             {
                    {"mediaElements", "bookmarks"},
                    {"segmentPath", "relativepath"},
                    {"JobFolder", "absolutefolderpath"},
                    {"uuid", "uniqueid"},
                    {"objectid", "renamestring"},
                    {"\"name\"", "\"jobname\""},
                    {"imagePath", "RelativeImageFilePath"},
                    {"videoPath", "RelativeVideoFilePath"},
                    {"mapPath", "RelativeMapFilePath" },
                    {"audioPath", "RelativeAudioFilePath"},
                    {"dataPath", "RelativeDataFilePath" }

             };

        //Deserialize Newtonsoft JSon objects method.  newtonsoft.json.dll
        private static JsonJobObject ParseJobInfo(string jsonString)
        {
            // Returned as this empty object, with no suruId, if renaming or deserialization
            // throws; the error is only logged.
            var retVal = new JsonJobObject();

            try
            {
                // DateParseHandling.None keeps date-like strings as text, so only the converter
                // below turns numeric values into DateTime members.
                var settings = new JsonSerializerSettings
                {
                    Converters = new List<JsonConverter> { new EpochDateTimeConverter() },
                    DateParseHandling = DateParseHandling.None
                };

                jsonString = ReplaceStrings.Aggregate(jsonString,
                    (current, entry) => current.Replace(entry.Key, entry.Value));

                retVal = JsonConvert.DeserializeObject<JsonJobObject>(jsonString, settings);

            }
            catch (Exception ex)
            {
                var log = new ClassLogger(LoggingLibrary.Updater, "ReportConnection");
                log.CreateLogEntry(ex.GetBaseException(), "ParseJobInfo", "Error parsing job information", ex.Message);
            }
            return retVal;
        }
        
        #endregion

        /// <summary>
        /// Reads DateTime and DateTime? members from integer microseconds since the Unix epoch in
        /// UTC; writing is not supported.
        /// </summary>
        private class EpochDateTimeConverter : JsonConverter
        {
            static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(DateTime) || objectType == typeof(DateTime?);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // The token is unboxed to long, so it must be an integer. Dividing by 1000.0 turns
                // microseconds into milliseconds: 1,500,000 becomes 1500 ms, which is 1.5 seconds
                // after the epoch. A JSON null gives null.
                return reader.Value == null ? null : (object)Epoch.AddMilliseconds((long)reader.Value / 1000.0);
            }

            public override bool CanWrite
            {
                get { return false; }
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }

    }

}

/*
 * Uploads a local file to Dropbox as a thread task and returns a shared link to it. Run takes the
 * stored access token. When none is stored, it gets one through a browser OAuth flow that a
 * loopback HttpListener answers. Run then checks whether the destination already exists. If that
 * lookup throws, the file is sent in chunks through an upload session, with a progress event after
 * each chunk, and CreateShareLink puts the link's URL into OutputData. Errors and an existing
 * destination are reported through OutputData's Error field and the task Status.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Dropbox.Api;
using Dropbox.Api.Files;
using Dropbox.Api.Sharing;
using TorveZo.Hqx.Service.Engine.Tasks.DropBox.Properties;
using TorveZo.Hqx.Service.Engine.Tasks;
namespace TorveZo.Hqx.Service.Engine.Tasks.DropBox
{
    /// <summary>
    /// StartData must hold the local path, the destination folder and, for the OAuth flow, the app
    /// key before Run starts.
    /// </summary>
    public class UploadTask: ThreadTask
    {
        /// <summary>
        /// All three data objects start non-null, so the properties return usable values before Run
        /// replaces OutputData.
        /// </summary>
        private UploadStartData _startData = new UploadStartData();
        private UploadResumeData _resumeData = new UploadResumeData();
        private UploadOutputData _outputData = new UploadOutputData();

        public UploadStartData StartData
        {
            get { return _startData; }
            set { _startData = value; }
        }
        public override ThreadTaskResumeData ResumeData
        {
            get { return _resumeData; }
            // The as-cast stores null when a value of another data type is assigned.
            set { _resumeData = value as UploadResumeData; }
        }
        public override ThreadTaskOutputData OutputData
        {
            get { return _outputData; }
            set { _outputData = value as UploadOutputData; }
        }

        /// <summary>
        /// Both redirect URIs share the listener's loopback prefix, and the handlers tell them
        /// apart only by path.
        /// </summary>
        private readonly Uri RedirectUri = new Uri(Settings.Default.LoopbackHost + "authorize");
        private readonly Uri JSRedirectUri = new Uri(Settings.Default.LoopbackHost + "token");

        /// <summary>
        /// Run sets this client, and CreateShareLink uses it, so a share link can only be made
        /// after Run has created it.
        /// </summary>
        private DropboxClient _dropboxClient;
        SharedLinkMetadata shareLinkMetaData;

        protected UploadTask()
        {

        }

        public UploadTask(UploadStartData parameters)
        {
            _startData = parameters;
        }

        protected override async Task Run()
        {
          
            // An empty stored token starts the interactive OAuth flow, which returns null if it
            // throws or the state does not match.
            string accessToken = Settings.Default.AccessToken;
            if (accessToken == "")
            {


                accessToken = await GetAccessToken();
            }


            _dropboxClient = new DropboxClient(accessToken);

            // The destination is the folder plus the local file name. For example, folder
            // "/Reports" and local path "data/a.txt" give "/Reports/a.txt".
            string fileDestination = _startData.UploadDestination + "/" + Path.GetFileName(_startData.LocalFilePath);


            // The stream stays open for the whole run, and the upload loop reads it sequentially
            // from the start.
            using (var fileStream = new FileStream(_startData.LocalFilePath, FileMode.Open, FileAccess.Read))
            {
                long fileSize = fileStream.Length;
                int chunkSizeMb = 1;
                // Files of at least one MiB are read in one-MiB chunks. Smaller files use chunks
                // of a tenth of their size in KiB, with a minimum of 1 KiB. For example, a 500 KiB
                // file gives 50 KiB chunks, which makes 10 chunks.
                int BufferChunkSize = chunkSizeMb * 1024 * 1024;

                var fileSizeMB = fileSize / (1024 * 1024);
                if (fileSizeMB > 10)
                {
                    chunkSizeMb = (int)(fileSizeMB / 10);

                }
                if(fileSizeMB < 1)
                {
                    int chunkSizeKb = 1;
                    var fileSizeKB = fileSize / (1024);
                    if (fileSizeKB > 10)
                    {
                        chunkSizeKb = (int)(fileSizeKB / 10);

                    }
                    BufferChunkSize = chunkSizeKb * 1024;
                }

                // The count is rounded up so a partial last chunk still counts. A 3.5 MiB file
                // gives 4 chunks, and an empty file gives 0, so the read loop never runs.
                UInt64 _numChunks = (UInt64)Math.Ceiling((double)fileSize / BufferChunkSize);
                byte[] _buffer = new byte[BufferChunkSize];

                try
                {

                    // A successful lookup means the destination name is taken. The task then ends
                    // as Success with an Error message and zero progress, and nothing is uploaded.
                    var metadata = await _dropboxClient.Files.GetMetadataAsync(fileDestination);
                    Status = ThreadTaskStatus.Success;
                    _outputData = new UploadOutputData() { Error = "File's name is exist." };
                    InvokeProgressEvent(new ThreadTaskProgress()
                    {
                        TaskId = Id,
                        ItemsDone = 0,
                        ItemsTotal = (ulong)fileSize
                    });
                }
                catch (Exception )
                {
                    // Any exception from the lookup, not only a not-found error, leads to the
                    // upload path.
                    try
                    {


                        // The first chunk's start call returns the session id, and every later
                        // append and finish call reuses it; i counts the chunks sent.
                        string _sessionId = null;
                        UInt64 i = 0;
                        int _byteRead;
                        while ((_byteRead = fileStream.Read(_buffer, 0, BufferChunkSize)) > 0)
                        {
                            // Cancellation is checked before each chunk is sent.
                            CancelToken.ThrowIfCancellationRequested();

                            using (var _memStream = new MemoryStream(_buffer, 0, _byteRead))
                            {
                                // The first chunk opens the session. If it is also the only chunk,
                                // the session is finished with an empty stream at an offset equal
                                // to the bytes already sent.
                                if (i == 0)
                                {

                                    var result = await _dropboxClient.Files.UploadSessionStartAsync(false, _memStream);
                                    _sessionId = result.SessionId;
                                    if (_numChunks == 1)
                                    {
                                        using (var emptyStream = new MemoryStream())
                                        {
                                            await _dropboxClient.Files.UploadSessionFinishAsync(new UploadSessionCursor(_sessionId, (UInt64)_byteRead), new CommitInfo(fileDestination), emptyStream);
                                        }
                                    }

                                }
                                else
                                {
                                    // The offset is the chunk size times the index. For example,
                                    // with 1 MiB chunks, index 3 of a 3.5 MiB file starts at 3 MiB
                                    // and finishes the session with the last 0.5 MiB.
                                    UploadSessionCursor cursor = new Dropbox.Api.Files.UploadSessionCursor(_sessionId, (UInt64)BufferChunkSize * i);
                                    CommitInfo _commitInfo = new CommitInfo(fileDestination);
                                    // Only the last chunk commits the file to fileDestination;
                                    // middle chunks are appended and leave the session open.
                                    if (i == _numChunks - 1)
                                    {

                                        await _dropboxClient.Files.UploadSessionFinishAsync(cursor, _commitInfo, _memStream);
                                    }
                                    else
                                    {
                                        await _dropboxClient.Files.UploadSessionAppendV2Async(cursor, false, _memStream);
                                    }
                                }
                                // Progress is reported after each chunk is sent, before the
                                // cancellation check that follows.
                                CalculatePercentage(i, _numChunks, BufferChunkSize, fileSize);

                            }
                            i++;
                            // A second cancellation check, through the base task, runs after each
                            // chunk.
                            ThrowIfCancellationRequested();
                        }

                        // The link is made only after the whole file is committed. Waiting on
                        // Result wraps any failure in an AggregateException, which the general
                        // handler below catches.
                        var shareTask = this.CreateShareLink();
                        _outputData = new UploadOutputData() { Url = shareTask.Result };

                        using (BinaryReader br = new BinaryReader(fileStream))
                        {

                            var fileContent = br.ReadBytes((int)(fileStream.Length - fileStream.Position));


                        }
                    }
                    catch (TaskCanceledException )
                    {
                        // A TaskCanceledException marks the task Cancelled; other
                        // OperationCanceledExceptions fall through to the next handler.
                        Status = ThreadTaskStatus.Cancelled;

                        return;
                    }
                    catch(Exception e)
                    {
                        Console.WriteLine(e.ToString());
                        // A cancel, pause or timeout ends the run quietly; the engine sets its status.
                        if (e is OperationCanceledException)
                            return;
                        // Any other failure ends the task as Failed, with the exception message in
                        // OutputData.
                        _outputData = new UploadOutputData() { Error = e.Message };
                        Status = ThreadTaskStatus.Failed;
                        return;
                    }

                }
            }




        }

        /// <summary>
        /// Returns the URL of a shared link for the uploaded file, built from the same path Run
        /// used. If a link already exists, it takes the first direct link listed for the
        /// destination folder path. Any other API error is rethrown to Run.
        /// </summary>
        async Task<string> CreateShareLink()
        {
            try
            {
                string file = _startData.UploadDestination + "/" + Path.GetFileName(_startData.LocalFilePath);

                this.shareLinkMetaData = await this._dropboxClient.Sharing.CreateSharedLinkWithSettingsAsync(file);
            }
            catch (ApiException<CreateSharedLinkWithSettingsError> err)
            {

                if (err.ErrorResponse.IsSharedLinkAlreadyExists)
                {
                    var listSharedLinks = await _dropboxClient.Sharing.ListSharedLinksAsync(_startData.UploadDestination, null, true);
                    this.shareLinkMetaData = listSharedLinks.Links.First();
                }
                else
                {
                    throw err;
                }
            }
            return this.shareLinkMetaData.Url;


        }
        /// <summary>
        /// Runs the OAuth token flow. A random state goes out with the authorize URI, the URI is
        /// opened, and the loopback listener receives the redirect and then the fragment sent back
        /// by the served page. The token and user id are saved to settings only when the returned
        /// state matches. A mismatch or any exception returns null, and the listener is closed in
        /// every case.
        /// </summary>
        async Task<String> GetAccessToken()
        {
            HttpListener http = null;
            try
            {


                // This gives 32 hex digits without dashes. The value comes back in the response
                // and is compared so that a response to a different request is rejected.
                var state = Guid.NewGuid().ToString("N");
                var authorizeUri = DropboxOAuth2Helper.GetAuthorizeUri(OAuthResponseType.Token, _startData.AppKey, RedirectUri,state);


                // The listener starts before the authorize URI is opened, so it is already
                // listening when the redirect arrives.
                http = new HttpListener();
                http.Prefixes.Add(Settings.Default.LoopbackHost);
                http.Start();

                System.Diagnostics.Process.Start(authorizeUri.ToString());

                // Handle OAuth redirect and send URL fragment to local server using JS.
                await HandleOAuth2Redirect(http);

                // Handle redirect from JS and process OAuth response.
                var result = await HandleJSRedirect(http);

                if (result.State != state)
                {
                   
                    return null;
                }
                Settings.Default.AccessToken = result.AccessToken;
                Settings.Default.Uid = result.Uid;
                Settings.Default.Save();

            }
            catch (Exception e)
            {
                Console.WriteLine("Error: {0}", e.Message);
                return null;
            }
            finally
            {
                if (http != null)
                {
                    http.Close();
                }
            }

            // This line is reached only after a matching state, so it returns the token just
            // saved.
            return Settings.Default.AccessToken;
        }
        /// <summary>
        /// Waits for the first request to the authorize path. Requests to other paths are skipped
        /// and get no response.
        /// </summary>
        private async Task HandleOAuth2Redirect(HttpListener http)
        {
            var context = await http.GetContextAsync();

            // We only care about request to RedirectUri endpoint.
            while (context.Request.Url.AbsolutePath != RedirectUri.AbsolutePath)
            {
                context = await http.GetContextAsync();
            }

            context.Response.ContentType = "text/html";

            // Respond with a page which runs JS and sends URL fragment as query string
            // to JSRedirectUri.
            using (var file = File.OpenRead("index.html"))
            {
                // index.html is opened relative to the process's current directory.
                file.CopyTo(context.Response.OutputStream);
            }

            // Closing the output stream completes the response to the browser.
            context.Response.OutputStream.Close();
        }

        /// <summary>
        /// Skips requests until one reaches the token path, then parses its url_with_fragment query
        /// value. It must run after HandleOAuth2Redirect has served the page that sends that
        /// request.
        /// </summary>
        private async Task<OAuth2Response> HandleJSRedirect(HttpListener http)
        {
            var context = await http.GetContextAsync();

            while (context.Request.Url.AbsolutePath != JSRedirectUri.AbsolutePath)
            {
                context = await http.GetContextAsync();
            }

            // Extracts URL fragment from query string and parses into
            // an OAuth2 response.
            return DropboxOAuth2Helper.ParseTokenFragment(new Uri(context.Request.QueryString["url_with_fragment"]));
        }

        /// <summary>
        /// Reports bytes sent as ItemsDone. The last chunk reports the full size; other chunks
        /// report the chunk size times the chunks sent. For example, after index 1 with 1 MiB
        /// chunks of a 3.5 MiB file, it reports 2 MiB of 3.5 MiB.
        /// </summary>
        private void CalculatePercentage(UInt64 index, UInt64 numChunk, int chunkSize, long total)
        {
            if (index == numChunk - 1)
            {
                InvokeProgressEvent(new ThreadTaskProgress()
                {
                    TaskId = Id,
                    ItemsDone = (ulong)total,
                    ItemsTotal = (ulong)total
                });
            }
            else
            {
                InvokeProgressEvent(new ThreadTaskProgress()
                {
                    TaskId=Id,
                    ItemsDone = (index + 1) * (UInt64)chunkSize,
                    ItemsTotal = (ulong)total
                });


            }

        }
        private static object locker = new object();
    }
}

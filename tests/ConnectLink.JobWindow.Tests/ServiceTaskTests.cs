using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Google.Apis.Auth.OAuth2.Responses;
using TaldaVo.ConnectLink.Common;
using TorveZo.Hqx.Service.Engine;
using TorveZo.Hqx.Service.WebApi.Client;
using TorveZo.Hqx.Service.WebApi.DataModels;
using Xunit;

namespace ConnectLink.JobWindow.Tests
{
    /// <summary>
    /// The uploads and the update check go through the local service: the tasks and start data that
    /// AppLauncher builds (UploadFtpFile, CreateUploadTask, CheckForUpdate) are sent by the client, run
    /// by the service's engine, and their completion comes back to the client as AppLauncher reads it.
    /// </summary>
    public class ServiceTaskTests : IDisposable
    {
        /// <summary>
        /// The service runs in an application domain of its own, as in its own program: Web API looks
        /// through every loaded assembly for controllers, and under Mono TaldaVo.ConnectLink.Common's
        /// WPF commands (loaded here by the other tests) then fail to load.
        /// </summary>
        public class LocalService : MarshalByRefObject
        {
            private ServiceEngine _engine;

            public void Start(string port)
            {
                _engine = new ServiceEngine();
                _engine.Start(port);
            }

            public void Stop()
            {
                _engine.Stop();
            }
        }

        private const string Port = "16990";
        private readonly AppDomain _domain = AppDomain.CreateDomain("service", null, AppDomain.CurrentDomain.SetupInformation);
        private readonly LocalService _service;
        private readonly Client _client = new Client("http://localhost:" + Port + "/");

        public ServiceTaskTests()
        {
            _service = (LocalService)_domain.CreateInstanceAndUnwrap(typeof(LocalService).Assembly.FullName, typeof(LocalService).FullName);
            _service.Start(Port);
            _client.Start();
        }

        public void Dispose()
        {
            _client.DeleteAllTasks();
            _client.Stop();
            _service.Stop();
            AppDomain.Unload(_domain);
        }

        private TaskCompletionData Run(TorveZo.Hqx.Service.WebApi.DataModels.Task task, out ClientTask clientTask)
        {
            TaskCompletionData completion = null;
            ClientTask added = null;
            var done = new ManualResetEventSlim();
            _client.OnTaskAdded += (sender, t) => { added = t; t.OnCompletion += (ct, c) => { completion = c; done.Set(); }; };
            _client.AddTask(task);
            Assert.True(done.Wait(30000), "the task did not complete");
            clientTask = added;
            return completion;
        }

        private TaskCompletionData Run(TorveZo.Hqx.Service.WebApi.DataModels.Task task)
        {
            ClientTask clientTask;
            return Run(task, out clientTask);
        }

        private static string NewFile(string extension, int size)
        {
            string path = Path.Combine(Tools.NewTempFolder(), "clip" + extension);
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i % 251)).ToArray());
            return path;
        }

        /// <summary>UploadFtpFile: the file goes to the folder on the server that Utilities.FtpAddress names.</summary>
        [Fact]
        public void UploadsAFileToTheFtpServer()
        {
            string folder = "jw" + Guid.NewGuid().ToString("N");
            string file = NewFile(".zip", 20000);
            var completion = Run(new FtpUploadTask
            {
                StartData = { LocalFilePath = file, DestinationSubfolder = folder, Url = Utilities.FtpAddress, Username = "ftptest", Password = "ftptest" }
            });

            Assert.Equal(TaskStatusCode.Success, completion.Status);
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine("/tmp/ftptest", folder, "clip.zip")));
        }

        /// <summary>QueueYouTubeUpload: the video is uploaded and the link comes back for the bookmark "job,bookmark".</summary>
        [Fact]
        public void UploadsAVideoToYouTubeAndReturnsItsLink()
        {
            string video = NewFile(".mp4", 15000);
            var token = new TokenResponse { AccessToken = "jw-account", TokenType = "Bearer", ExpiresInSeconds = 3600, RefreshToken = "r", IssuedUtc = DateTime.UtcNow };
            using (new GoogleApiServer.GoogleApiServer(Tools.NewTempFolder()))
            {
                var completion = Run(new YouTubeUploadTask
                {
                    StartData = new YouTubeUploadTaskStartData
                    {
                        FilePath = video,
                        UploadId = Guid.NewGuid() + "," + Guid.NewGuid(),
                        CredentialToken = JsonConvert.SerializeObject(token)
                    }
                });

                Assert.Equal(TaskStatusCode.Success, completion.Status);
                Assert.StartsWith("https://www.youtube.com/watch?v=", ((YouTubeUploadTaskOutputData)completion.OutputData).Url);
            }
        }

        /// <summary>
        /// CheckForUpdate, asked by the user: the update server's newer version comes back, and the
        /// ManualCheck mark with it, which decides that the result is shown.
        /// </summary>
        [Fact]
        public void ChecksForASoftwareUpdate()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/update/check/");
            listener.Start();
            new Thread(() =>
            {
                var ctx = listener.GetContext();
                string form = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                string product = WebUtility.UrlDecode(form.Split('&').First(f => f.StartsWith("product=")).Substring(8));
                var xml = Encoding.UTF8.GetBytes("<services><service name='" + product + "' version='2.1.0.7' date='2024-03-10' " +
                    "productcode='5A1D0C7E-0000-4000-8000-00000000E005' basesite='http://127.0.0.1/u' update='setup.msi'/></services>");
                ctx.Response.OutputStream.Write(xml, 0, xml.Length);
                ctx.Response.Close();
            }) { IsBackground = true }.Start();

            var task = new UpdateCheckTask
            {
                StartData = new UpdateCheckTaskStartData
                {
                    SourceUrl = "http://127.0.0.1:" + port + "/update/check/", Product = "syvivex", Version = "2.0.0.1", Sn = "SN-7", Language = "en", Locale = "en-US"
                }
            };
            task.Properties["ManualCheck"] = true;
            ClientTask clientTask;
            var completion = Run(task, out clientTask);
            listener.Stop();

            Assert.Equal(TaskStatusCode.Success, completion.Status);
            Assert.Equal(true, clientTask.GetProperty("ManualCheck"));
            var update = ((UpdateCheckTaskOutputData)completion.OutputData).UpdateList.Single();
            Assert.Equal("syvivex", update.ProductName);
            Assert.Equal("2.1.0.7", update.LatestVersion);
        }
    }
}

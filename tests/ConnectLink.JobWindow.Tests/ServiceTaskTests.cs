using System;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Google.Apis.Auth.OAuth2.Responses;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Products;
using TaldaVo.ConnectLink.Common.Video;
using TorveZo.Hqx.Service.Engine;
using TorveZo.Hqx.Service.WebApi.Client;
using TorveZo.Hqx.Service.WebApi.DataModels;
using Xunit;

namespace ConnectLink.JobWindow.Tests
{
    /// <summary>
    /// The uploads and the update check go through the local service: the tasks that AppLauncher (a WPF
    /// window) builds in UploadFtpFile, CreateUploadTask and CheckForUpdate, with the values it fills in,
    /// are sent by the client, run by the service's engine, and their completion comes back to the
    /// client as AppLauncher reads it.
    /// </summary>
    public class ServiceTaskTests : IDisposable
    {
        /// <summary>
        /// The service runs in an application domain of its own, with its own config, as in its own
        /// program: Web API looks through every loaded assembly for controllers, and under Mono
        /// TaldaVo.ConnectLink.Common's WPF commands (loaded here by the other tests) then fail to load.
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
        private readonly AppDomain _domain = AppDomain.CreateDomain("service", null, new AppDomainSetup
        {
            ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
            ConfigurationFile = typeof(ServiceEngine).Assembly.Location + ".config"
        });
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

        /// <summary>
        /// UploadFtpFile: the file goes to the folder on the server that Utilities.FtpAddress names (with the
        /// account of the FTP server here; UploadFtpFile's own is a placeholder that no server here knows).
        /// </summary>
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
        /// CheckForUpdate, asked by the user: the newer version of the HQ program on the update server
        /// (the stand-in at the address of SyviVex.exe's config) comes back, and the ManualCheck mark with
        /// it, which decides that the result is shown.
        /// </summary>
        [Fact]
        public void ChecksForASoftwareUpdate()
        {
            string folder = Tools.NewTempFolder();
            File.WriteAllText(Path.Combine(folder, "products.xml"), "<Registration/>");
            Directory.CreateDirectory(Path.Combine(folder, "updates", Utilities.HqProductModel));
            File.WriteAllBytes(Path.Combine(folder, "updates", Utilities.HqProductModel, "9.1.0.2.zip"), new byte[2000]);
            if (Utilities.SystemData == null)
            {
                Utilities.LoadSystemData();
            }
            using (new SupportServer(folder))
            {
                var task = new UpdateCheckTask
                {
                    StartData = new UpdateCheckTaskStartData
                    {
                        SourceUrl = Utilities.SoftwareUpdaterDefaultAddress,
                        Language = LocaleSelector.Instance.Locale.Language,
                        Locale = Utilities.SystemData.Preferences.SelectedLocale,
                        // The entry assembly's version: SyviVex.exe's.
                        Version = typeof(DvdRipper).Assembly.GetName().Version.ToString(),
                        Devmode = Utilities.IsAllowedDevelopmentBuilds().ToString(),
                        Devrole = Utilities.GetDevelopmentBuildDeveloperRole(),
                        Sn = Utilities.SystemData.SerialNumber.Serial,
                        Product = Utilities.HqProductModel.ToLowerInvariant()
                    }
                };
                task.Properties["ManualCheck"] = true;
                ClientTask clientTask;
                var completion = Run(task, out clientTask);

                Assert.Equal(TaskStatusCode.Success, completion.Status);
                Assert.Equal(true, clientTask.GetProperty("ManualCheck"));
                var update = ((UpdateCheckTaskOutputData)completion.OutputData).UpdateList.Single();
                Assert.Equal("9.1.0.2", update.LatestVersion);
                Assert.Equal(ProductVersion.VersionCompareResult.SecondIsGreater, ProductVersion.CompareVersions(task.StartData.Version, update.LatestVersion));
            }
        }
    }
}

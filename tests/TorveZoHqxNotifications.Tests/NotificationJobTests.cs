using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Caliburn.Micro;
using HqSupportServer;
using TorveZo.Hqx.Notifications.ViewModels;
using TorveZo.Hqx.Service.Engine;
using TorveZo.Hqx.Service.WebApi.Client;
using TorveZo.Hqx.Service.WebApi.DataModels;
using Xunit;
using SyviVex = TorveZo.Hqx.Common.Path.SyviVex;

namespace TorveZoHqxNotifications.Tests
{
    /// <summary>
    /// The tray's task window view model, activated as the tray activates it, against the local
    /// service run in this process on the address its client names. Its toasts and windows are WPF,
    /// so what they show is checked on the client's events that the view model reads.
    /// </summary>
    public class NotificationJobTests : IDisposable
    {
        /// <summary>
        /// The service runs in an application domain of its own, as in its own program: Web API looks
        /// through every loaded assembly for controllers, and under Mono the tray's WPF types fail to
        /// load. That domain loads this assembly too, so no field here has a type of the tray's.
        /// </summary>
        public class LocalService : MarshalByRefObject
        {
            private readonly ServiceEngine _engine = new ServiceEngine();

            public void Start(string port)
            {
                _engine.Start(port);
            }

            public void Stop()
            {
                _engine.Stop();
            }
        }

        private const string Port = "6988";
        private readonly AppDomain _domain = AppDomain.CreateDomain("service", null, AppDomain.CurrentDomain.SetupInformation);
        private LocalService _service;
        private RegistrationServer _updates;
        private readonly Client _client = new Client("http://localhost:" + Port + "/");
        private readonly HttpListener _web = new HttpListener();
        private readonly string _webUrl;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly byte[] _payload = Enumerable.Range(0, 30000).Select(i => (byte)(i % 249)).ToArray();
        private readonly ConcurrentDictionary<string, ClientTask> _added = new ConcurrentDictionary<string, ClientTask>();
        private readonly ConcurrentDictionary<string, TaskCompletionData> _done = new ConcurrentDictionary<string, TaskCompletionData>();

        public NotificationJobTests()
        {
            Directory.CreateDirectory(_folder);
            _webUrl = "http://127.0.0.1:" + FreePort() + "/";
            _web.Prefixes.Add(_webUrl);
            _web.Start();
            new Thread(Serve) { IsBackground = true }.Start();

            // The tray and the HQ program each hold an event stream to the service from a process of
            // their own; here both are in one, past the two connections a host gets by default.
            ServicePointManager.DefaultConnectionLimit = 8;
            _service = (LocalService)_domain.CreateInstanceAndUnwrap(typeof(LocalService).Assembly.FullName, typeof(LocalService).FullName);
            _service.Start(Port);
            _client.Start();
            _client.OnTaskAdded += (sender, task) =>
            {
                _client.RefreshTaskList();
                task.OnCompletion += (t, data) => _done[t.Id] = data;
                _added[task.Id] = task;
            };
        }

        public void Dispose()
        {
            foreach (var id in _added.Keys)
            {
                _client.Delete("api/task/" + id);
                foreach (var file in Directory.GetFiles(SyviVex.TaskData, id + ".task", SearchOption.AllDirectories))
                    File.Delete(file);
            }
            _client.Stop();
            _service.Stop();
            AppDomain.Unload(_domain);
            _web.Close();
            if (_updates != null)
                _updates.Dispose();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// File server: "files/setup.msi" is the payload, "files/slow.bin" trickles.
        /// </summary>
        private void Serve()
        {
            while (_web.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _web.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        var response = ctx.Response;
                        var path = ctx.Request.Url.AbsolutePath;
                        if (path == "/files/setup.msi")
                        {
                            Write(response, _payload);
                        }
                        else if (path == "/files/slow.bin")
                        {
                            response.ContentLength64 = 1000000;
                            if (ctx.Request.HttpMethod == "GET")
                                for (var i = 0; i < 400; i++)
                                {
                                    response.OutputStream.Write(_payload, 0, 2500);
                                    Thread.Sleep(50);
                                }
                            response.Close();
                        }
                        else
                        {
                            response.StatusCode = 404;
                            response.Close();
                        }
                    }
                    catch (Exception)
                    {
                        // the client went away, as a cancelled download does
                    }
                });
            }
        }

        /// <summary>
        /// Runs the job with the task window's view model activated as the tray activates it.
        /// </summary>
        private static void WithTaskWindow(Action<TaskWindowViewModel> job)
        {
            var taskWindow = new TaskWindowViewModel(null);
            taskWindow.ActivateAsync().Wait();
            try
            {
                job(taskWindow);
            }
            finally
            {
                taskWindow.DeactivateAsync(true).Wait();
            }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static void Write(HttpListenerResponse response, byte[] body)
        {
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        private static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "Timed out waiting");
                Thread.Sleep(100);
            }
        }

        private string AddDownload(string file, string displayName, string crc = null)
        {
            return _client.AddTask(new FileDownloadTask
            {
                StartData =
                {
                    DownloadPath = _webUrl + "files/" + file,
                    DestinationPath = Path.Combine(_folder, displayName),
                    DisplayName = displayName,
                    CRC = crc
                }
            });
        }

        [Fact]
        public void DownloadToastsFollowAddCompletionFailureAndCancel()
        {
            var ok = AddDownload("setup.msi", "Setup");
            var corrupt = AddDownload("setup.msi", "Corrupt", "00000000");
            var slow = AddDownload("slow.bin", "Slow");
            WaitFor(() => _added.ContainsKey(ok) && _added.ContainsKey(corrupt) && _added.ContainsKey(slow));

            // The "started" toast reads the typed start data of the added task.
            Assert.Equal("FileDownloadTask", _added[ok].Type);
            Assert.Equal("Setup", ((FileDownloadTask)_added[ok].Task).StartData.DisplayName);

            WaitFor(() => _done.ContainsKey(ok) && _done.ContainsKey(corrupt));
            Assert.Equal(TaskStatusCode.Success, _done[ok].Status);
            var output = (FileDownloadTaskOutputData)_done[ok].OutputData;
            Assert.Equal(_payload, File.ReadAllBytes(output.FilePath));
            Assert.Equal(TaskStatusCode.Failed, _done[corrupt].Status);
            Assert.Contains("CRC", _done[corrupt].Error);

            WaitFor(() => File.Exists(Path.Combine(_folder, "Slow")));
            // The task window lists the tasks that have not completed.
            WithTaskWindow(taskWindow => Assert.Equal(new[] { slow }, taskWindow.Tasks.Select(t => t.Id)));
            _added[slow].Cancel();
            WaitFor(() => _done.ContainsKey(slow));
            Assert.Contains(_done[slow].Status, new[] { TaskStatusCode.Cancelled, TaskStatusCode.Aborted });
        }

        /// <summary>
        /// The tray's "Check updates" checks again with the HQ program's update check at the given
        /// version, marked as asked for by the user; returns the one entry of the update server's reply.
        /// </summary>
        private UpdateInfo CheckUpdatesAt(string version)
        {
            string server = Path.Combine(_folder, "server");
            Directory.CreateDirectory(Path.Combine(server, "updates", "hq"));
            File.WriteAllText(Path.Combine(server, "products.xml"),
                "<Registration><ProductCategory name=\"Software\"><ProductType name=\"" + SyviVex.ProductName + "\" model=\"hq\" /></ProductCategory></Registration>");
            File.WriteAllBytes(Path.Combine(server, "updates", "hq", "9.1.0.2.zip"), _payload);
            File.WriteAllText(Path.Combine(server, "updates", "hq", "9.1.0.2.txt"), "Faster uploads\r\nFixes");
            _updates = new RegistrationServer("http://127.0.0.1:" + FreePort() + "/", server);
            _updates.Start();
            // The HQ program's own check, which it adds to the service at its start.
            var recurring = new UpdateCheckTask { StartData = { SourceUrl = _updates.Prefix + "update/check", Product = "hq", Version = version }, Recurrence = TimeSpan.FromDays(1) };
            var recurringId = _client.AddTask(recurring);

            WithTaskWindow(taskWindow => taskWindow.CheckForUpdate());

            WaitFor(() => _added.Values.Any(t => t.Id != recurringId && t.Type == "UpdateCheckTask" && _done.ContainsKey(t.Id)));
            var check = _added.Values.Single(t => t.Id != recurringId && t.Type == "UpdateCheckTask");
            Assert.True((bool)check.GetProperty("ManualCheck"));
            Assert.Equal(version, ((UpdateCheckTask)check.Task).StartData.Version);
            Assert.Equal(TaskStatusCode.Success, _done[check.Id].Status);
            return ((UpdateCheckTaskOutputData)_done[check.Id].OutputData).UpdateList.Single();
        }

        /// <summary>
        /// The reply gives the update's product name, which the completion compares with the
        /// product's, its version and its changes.
        /// </summary>
        [Fact]
        public void CheckUpdatesFindsTheUpdateWithItsNameVersionAndChanges()
        {
            var update = CheckUpdatesAt("2.0.0.0");
            Assert.Equal(SyviVex.ProductName, update.ProductName);
            Assert.Equal("9.1.0.2", update.LatestVersion);
            Assert.Equal(new[] { "Faster uploads", "Fixes" }, update.Changes);
        }

        /// <summary>
        /// At the latest version the reply names that version, which the completion tells the
        /// user is up to date.
        /// </summary>
        [Fact]
        public void CheckUpdatesAtTheLatestVersionFindsItInstalled()
        {
            Assert.Equal("9.1.0.2", CheckUpdatesAt("9.1.0.2").LatestVersion);
        }
    }
}

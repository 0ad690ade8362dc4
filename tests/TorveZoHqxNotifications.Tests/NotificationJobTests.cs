using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TorveZo.Hqx.Common.Utilities;
using TorveZo.Hqx.Service.Engine;
using TorveZo.Hqx.Service.WebApi.Client;
using TorveZo.Hqx.Service.WebApi.DataModels;
using Xunit;
using SyviVex = TorveZo.Hqx.Common.Path.SyviVex;

namespace TorveZoHqxNotifications.Tests
{
    /// <summary>
    /// The tray's task window view model reacts to the client's events of the local service. Its
    /// toasts and windows are WPF, so each test runs the service in this process, subscribes to the
    /// client as the view model does (refreshing the list on each added task) and checks what the
    /// view model reads from those events.
    /// </summary>
    public class NotificationJobTests : IDisposable
    {
        private const string Port = "16990";
        private readonly ServiceEngine _engine = new ServiceEngine();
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
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _webUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _web.Prefixes.Add(_webUrl);
            _web.Start();
            new Thread(Serve) { IsBackground = true }.Start();

            _engine.Start(Port);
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
            _engine.Stop();
            _web.Close();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Update server and file server: a POST answers with one newer version of the product,
        /// "files/setup.msi" is the payload, "files/slow.bin" trickles.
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
                        if (ctx.Request.HttpMethod == "POST")
                        {
                            var source = Path.Combine(_folder, "source.bin");
                            File.WriteAllBytes(source, _payload);
                            Write(response, Encoding.UTF8.GetBytes("<services><service name='" + SyviVex.ProductName +
                                "' version='9.1.0.2' date='2030-01-02' productcode='5A1D0C7E-0000-4000-8000-00000000D004' basesite='" +
                                _webUrl + "files' update='setup.msi' update_cmd='msiexec' update_cmdline='/i \"{0}\" /q' update_crc='" +
                                HashGenerator.FileCRC32(source) + "'><changes><change>fixes</change></changes></service></services>"));
                        }
                        else if (path == "/files/setup.msi")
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
            _added[slow].Cancel();
            WaitFor(() => _done.ContainsKey(slow));
            Assert.Contains(_done[slow].Status, new[] { TaskStatusCode.Cancelled, TaskStatusCode.Aborted });
        }

        [Fact]
        public void UpdateCheckLeadsToADownloadThatCarriesItsUpdateInfo()
        {
            var check = new UpdateCheckTask { StartData = { SourceUrl = _webUrl + "check/", Product = SyviVex.ProductName, Version = "2.0.0.0" } };
            check.Properties["ManualCheck"] = true;
            var checkId = _client.AddTask(check);
            WaitFor(() => _done.ContainsKey(checkId));

            // What the view model does with a completed update check.
            Assert.Equal(TaskStatusCode.Success, _done[checkId].Status);
            var updateInfo = ((UpdateCheckTaskOutputData)_done[checkId].OutputData).UpdateList.Single();
            Assert.True((bool)_added[checkId].GetProperty("ManualCheck"));
            Assert.Equal(ProductVersion.VersionCompareResult.LatestVersionNewer,
                ProductVersion.CompareVersions(((UpdateCheckTask)_added[checkId].Task).StartData.Version, updateInfo.LatestVersion));
            var download = new FileDownloadTask
            {
                StartData =
                {
                    DestinationPath = Path.Combine(_folder, updateInfo.DestinationFileName),
                    DownloadPath = updateInfo.SourceUrl,
                    DisplayName = updateInfo.ProductName + " update " + updateInfo.LatestVersion,
                    CRC = updateInfo.CRC
                }
            };
            download.Properties["ManualCheck"] = true;
            download.Properties["UpdateInfo"] = updateInfo;
            var downloadId = _client.AddTask(download);
            WaitFor(() => _done.ContainsKey(downloadId));

            // What the view model reads to open the update window and run the installer.
            Assert.Equal(TaskStatusCode.Success, _done[downloadId].Status);
            var carried = Assert.IsType<UpdateInfo>(_added[downloadId].GetProperty("UpdateInfo"));
            Assert.Equal(SyviVex.ProductName, carried.ProductName);
            Assert.Equal("msiexec", carried.Command);
            Assert.Equal(new[] { "fixes" }, carried.Changes);
            var output = (FileDownloadTaskOutputData)_done[downloadId].OutputData;
            Assert.Equal(updateInfo.CRC, HashGenerator.FileCRC32(output.FilePath));
        }
    }
}

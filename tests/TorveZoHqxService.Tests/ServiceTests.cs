using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TorveZo.Hqx.Service.Engine;
using TorveZo.Hqx.Service.Engine.Data;
using TorveZo.Hqx.Service.WebApi.Client;
using TorveZo.Hqx.Service.WebApi.DataModels;
using Xunit;

namespace TorveZoHqxService.Tests
{
    /// <summary>
    /// Each test starts the service in this process and drives it over HTTP through the client.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        private const string Port = "16988";
        private ServiceEngine _engine = new ServiceEngine();
        private readonly Client _client = new Client("http://localhost:" + Port + "/");
        private readonly List<string> _taskIds = new List<string>();

        public ServiceTests()
        {
            _engine.Start(Port);
            _client.Start();
        }

        public void Dispose()
        {
            _client.DeleteAllTasks();
            _client.Stop();
            _engine.Stop();
            foreach (var id in _taskIds)
            {
                foreach (var file in Directory.GetFiles(TorveZo.Hqx.Common.Path.SyviVex.TaskData, id + ".task", SearchOption.AllDirectories))
                {
                    File.Delete(file);
                }
            }
        }

        private static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "Timed out waiting");
                Thread.Sleep(100);
            }
        }

        private string AddDummy(bool autoStart, int totalItems, int millisecondsPerJump)
        {
            var id = _client.AddTask(new DummyTask
            {
                AutoStart = autoStart,
                StartData = { ItemsPerJump = 1, TotalItems = totalItems, MillisecondsPerJump = millisecondsPerJump }
            });
            _taskIds.Add(id);
            return id;
        }

        private ClientTask ClientTaskOf(string id)
        {
            ClientTask task = null;
            WaitFor(() => (task = _client.Tasks.ToList().FirstOrDefault(t => t.Id == id)) != null);
            return task;
        }

        [Fact]
        public void DummyTaskProgressesAndCompletesThroughEventStream()
        {
            var progress = new List<TaskProgress>();
            TaskCompletionData completion = null;
            _client.OnTaskAdded += (sender, task) =>
            {
                task.OnProgress += (t, p) => { lock (progress) progress.Add(p); };
                task.OnCompletion += (t, c) => completion = c;
            };

            var id = AddDummy(true, 20, 100);

            WaitFor(() => completion != null, 15);
            Assert.Equal(id, completion.TaskId);
            Assert.Equal(TaskStatusCode.Success, completion.Status);
            Assert.IsType<DummyTaskOutputData>(completion.OutputData);
            lock (progress)
            {
                Assert.Contains(progress, p => p.TaskId == id && p.ItemsDone == 20 && p.ItemsTotal == 20);
            }
        }

        [Fact]
        public void TasksAreStartedPausedCancelledRemovedAndQueried()
        {
            var id = AddDummy(false, 1000, 200);
            var task = ClientTaskOf(id);
            Func<TaskStatusCode> status = () => _client.LookupTask(id).Status;
            Assert.IsType<DummyTask>(_client.LookupTask(id));
            Assert.Contains(id, _client.GetJson("api/task"));

            task.Start();
            WaitFor(() => status() == TaskStatusCode.Running);
            task.Pause();
            WaitFor(() => status() == TaskStatusCode.Paused);
            task.Start();
            WaitFor(() => status() == TaskStatusCode.Running);
            task.Cancel();
            WaitFor(() => status() == TaskStatusCode.Cancelled);

            task.Remove();
            WaitFor(() => _client.Tasks.ToList().All(t => t.Id != id));
            Assert.DoesNotContain(id, _client.GetJson("api/task"));
        }

        [Fact]
        public void TasksAreSavedOnStopAndReloadedOnStart()
        {
            var id = AddDummy(false, 7, 100);
            _engine.Stop();
            Assert.True(File.Exists(Path.Combine(TorveZo.Hqx.Common.Path.SyviVex.TaskData, id + ".task")));

            _engine = new ServiceEngine();
            _engine.Start(Port);

            var task = Assert.IsType<DummyTask>(_client.LookupTask(id));
            Assert.Equal(7, task.StartData.TotalItems);
        }

        [Fact]
        public void TaskPausedByStopSendsEventsWhenStartedAfterRestart()
        {
            var id = AddDummy(false, 20, 100);
            var task = ClientTaskOf(id);
            task.Start();
            WaitFor(() => _client.LookupTask(id).Status == TaskStatusCode.Running);
            _engine.Stop();

            _engine = new ServiceEngine();
            _engine.Start(Port);
            // The client reconnects 3 s after its event stream has ended, then lists the restored task.
            Thread.Sleep(4000);
            _client.RefreshTaskList();
            task = ClientTaskOf(id);
            TaskCompletionData completion = null;
            task.OnCompletion += (t, c) => completion = c;

            task.Start();
            WaitFor(() => completion != null, 15);
            Assert.Equal(TaskStatusCode.Success, completion.Status);
        }

        [Fact]
        public void ClientEventsResumeAfterServiceRestart()
        {
            _engine.Stop();
            _engine = new ServiceEngine();
            _engine.Start(Port);
            // The client reconnects 3 s after its event stream has ended.
            Thread.Sleep(4000);
            TaskCompletionData completion = null;
            _client.OnTaskAdded += (sender, task) => task.OnCompletion += (t, c) => completion = c;

            var id = AddDummy(true, 3, 100);

            WaitFor(() => completion != null && completion.TaskId == id);
        }

        [Fact]
        public void TaskPropertyIsSetAndRead()
        {
            var id = AddDummy(false, 10, 100);
            var task = ClientTaskOf(id);

            task.SetProperty("Colour", "red");
            WaitFor(() => _client.LookupTask(id).Properties.ContainsKey("Colour"));
            Assert.Equal("red", _client.LookupTask(id).Properties["Colour"]);

            task.UnsetProperty("Colour");
            WaitFor(() => !_client.LookupTask(id).Properties.ContainsKey("Colour"));
        }

        [Fact]
        public void TaskBodyTypeNamesOutsideTheDataModelAreNotInstantiated()
        {
            var json = "{\"AutoStart\":false,\"Properties\":{\"Tags\":{\"$type\":\"System.Collections.Generic.List`1[[System.String, mscorlib]], mscorlib\",\"$values\":[\"a\"]}}}";
            var id = JsonConvert.DeserializeObject<string>(_client.PostJson("api/task/dummytask", json));
            _taskIds.Add(id);
            object tags;
            EngineData.Instance.Tasks.First(t => t.Id == id).CustomProperties.TryGetValue("Tags", out tags);
            Assert.IsNotType<List<string>>(tags);

            // A type of the data model assembly, as the tray notifier sends it, is still read.
            var task = new DummyTask { AutoStart = false };
            task.Properties["UpdateInfo"] = new UpdateInfo { ProductName = "HQ" };
            id = _client.AddTask(task);
            _taskIds.Add(id);
            Assert.IsType<UpdateInfo>(EngineData.Instance.Tasks.First(t => t.Id == id).CustomProperties["UpdateInfo"]);
        }

        [Fact]
        public void BodiesPostedToTheDeviceAndTaskCollectionsAreAccepted()
        {
            _client.AddDevice(new Device { Name = "Camera" });
            _client.AddTask(new Task { AutoStart = false });
        }

        [Fact]
        public void SsdpDeviceAnnouncedOnLoopbackAppearsAndGoes()
        {
            ClientDevice added = null, removed = null;
            _client.OnDeviceAdded += (sender, device) => added = device;
            _client.OnDeviceRemoved += (sender, device) => removed = device;
            var announcement = Encoding.UTF8.GetBytes("{\"model\":\"HQ-1\",\"name\":\"Camera\",\"sn\":\"SN-42\",\"swver\":\"1.2\",\"ip4addr\":\"127.0.0.1\"}");

            using (var responder = new UdpClient())
            {
                responder.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
                var group = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);
                for (var i = 0; i < 20 && added == null; i++)
                {
                    responder.Send(announcement, announcement.Length, group);
                    Thread.Sleep(500);
                }
            }

            WaitFor(() => added != null);
            var ssdp = Assert.IsType<SSDPDevice>(added.Device);
            Assert.Equal("SN-42", ssdp.Serial);
            Assert.Equal("Camera", _client.RefreshDeviceList().Single(d => d.Id == added.Id).Device.Name);

            WaitFor(() => removed != null, 15);
            Assert.Equal(added.Id, removed.Id);
            Assert.DoesNotContain(added.Id, _client.GetJson("api/device"));
        }

        [Fact]
        public void SuruEndpointsReachTheAccountServer()
        {
            using (new SuruAccountServer.SuruAccountServer(16989))
            {
                string token = null;
                EngineData.OnAuthTokenReceivedHandler onToken = (sender, t) => token = t;
                EngineData.Instance.OnTokenReceived += onToken;
                try
                {
                    _client.PostJson("api/suru/Signup", new { Email = "a@b.c", Nickname = "A", Password = "pw" });
                    WaitFor(() => token != null);

                    _client.PostJson("api/suru/RegisterProduct", new { Email = "a@b.c", Nickname = "Cam", Product = "HQ", Serial = "1", Version = "1.0" });
                    WaitFor(() => JArray.Parse(_client.GetJson("api/suru/GetAllProducts")).Any(c => (string)c["Name"] == "HQ"));
                }
                finally
                {
                    EngineData.Instance.OnTokenReceived -= onToken;
                }
            }
        }

        [Fact]
        public void SuruLoginOfAnUnknownDeviceIsRefused()
        {
            using (new SuruAccountServer.SuruAccountServer(16989))
            {
                var e = Assert.Throws<WebException>(() => _client.PostJson("api/suru/Login", new { Identifier = "unknown-device" }));
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)e.Response).StatusCode);
            }
        }
    }
}

using System;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using TorveZo.Hqx.Service.Engine.Data;
using TorveZo.Hqx.Service.Engine.Tasks;
using TorveZo.Hqx.Service.Engine.Tasks.Web.Dummy;
using TorveZo.Hqx.Service.WebApi.DataModels;
using TorveZo.SuruDeviceAuthentication;
using Xunit;

public class EngineDataTests
{
    [Fact]
    public void CompletedTaskConvertsToItsModelWithItsStatus()
    {
        var task = new DummyUploadTask(new DummyUploadStartData { MillisecondsPerJump = 1, ItemsPerJump = 5, TotalItems = 10 }) { Id = "t1" };
        ThreadTaskCompletedData done = null;
        var finished = new ManualResetEventSlim();
        task.Completed += (s, d) => { done = d; finished.Set(); };
        task.Start();
        Assert.True(finished.Wait(10000));

        var completion = DataModelConverter.ThreadTaskCompletedConverter(done);
        Assert.Equal(TaskStatusCode.Success, completion.Status);
        Assert.Equal(((DummyUploadOutputData)done.OutputData).Guid, ((DummyTaskOutputData)completion.OutputData).Guid);
        var model = (DummyTask)DataModelConverter.Convert(task);
        Assert.Equal(TaskStatusCode.Success, model.Status);
        Assert.Equal(10, model.StartData.TotalItems);
        Assert.True(model.IsComplete);

        // Every state that a task reaches has its own name on the wire.
        foreach (var status in new[] { ThreadTaskStatus.Failed, ThreadTaskStatus.Cancelled, ThreadTaskStatus.Aborted, ThreadTaskStatus.TimedOut,
                     ThreadTaskStatus.Idle, ThreadTaskStatus.Scheduled, ThreadTaskStatus.WaitingForResource, ThreadTaskStatus.Running, ThreadTaskStatus.Paused })
            Assert.Equal(status.ToString(), DataModelConverter.ThreadTaskStatusConverter(status).ToString());
    }

    [Fact]
    public void SuruAccountRegistersAndManagesProducts()
    {
        var probe = new TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start(); var port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
        using (var server = new SuruAccountServer.SuruAccountServer(port))
        {
            var auth = new DeviceAuthentication(server.Url);
            Assert.NotEmpty(auth.SignUp(new SuruSignupInfo { Email = "a@b.c", Password = "pw" }).Result);
            auth.RegisterDevice("a@b.c", "HQX", "phone-1", "SN1", "1.0", "Phone", "android").Wait();

            var device = new DeviceAuthentication(server.Url);
            device.Login("phone-1").Wait();
            device.RegisterProduct("a@b.c", "Desk", "HQX", "SN9", "2.0").Wait();
            var id = device.GetAllProducts().Result.Single(c => c.Name == "HQX").Products.Single();
            device.UpdateRegisteredProduct(id, "Office", "2.1").Wait();
            device.UnregisterProduct(id).Wait();
            Assert.Empty(device.GetAllProducts().Result);

            device.Logout().Wait();
            Assert.IsType<HttpRequestException>(Assert.Throws<AggregateException>(() => device.GetAllProducts().Wait()).InnerException);
            Assert.Throws<AggregateException>(() => new DeviceAuthentication(server.Url).Login("unknown").Wait());
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using TorveZo.Hqx.Service.Engine.Tasks;
using TorveZo.Hqx.Service.Engine.Tasks.Suru;
using Xunit;

public class UpdateCheckTaskTests
{
    const string InstalledCode = "5A1D0C7E-0000-4000-8000-00000000A001";
    const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{" + InstalledCode + "}";

    [Fact]
    public void PostsTheFormAndReturnsTheUpdatesOfTheReply()
    {
        int port;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start(); port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/check/");
        listener.Start();
        string form = null;
        var server = new Thread(() =>
        {
            var ctx = listener.GetContext();
            using (var reader = new StreamReader(ctx.Request.InputStream)) form = reader.ReadToEnd();
            var fields = form.Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => WebUtility.UrlDecode(p[1]));
            // One installed product that is up to date, one newer product named by the posted form,
            // and one more that the task never reaches.
            var xml = "<services>" +
                "<service name='Viewer' version='1.0.5.3' date='2024-01-02' productcode='" + InstalledCode + "' basesite='http://127.0.0.1/v' update='viewer.msi'/>" +
                "<service name='" + fields["product"] + "' version='2.1.0.7' date='2024-03-10' productcode='5A1D0C7E-0000-4000-8000-00000000B002' " +
                "basesite='http://127.0.0.1/u' update='setup.msi' update_cmdline='/q' update_crc='1C291CA3'><changes><change>one\r\ntwo</change></changes></service>" +
                "<service name='Later' version='3.0.0.1' date='2024-03-11' productcode='5A1D0C7E-0000-4000-8000-00000000C003' basesite='http://127.0.0.1/l' update='l.msi'/>" +
                "</services>";
            var bytes = Encoding.UTF8.GetBytes(xml);
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        });
        server.Start();

        using (var key = Registry.CurrentUser.CreateSubKey(UninstallKey))
        {
            key.SetValue("Version", (1 << 24) | 5, RegistryValueKind.DWord);
            key.SetValue("DisplayVersion", "1.0.5.3");
            key.SetValue("InstallDate", "20240101");
        }
        try
        {
            var task = new UpdateCheckTask(new UpdateCheckStartData
            {
                SourceUrl = "http://127.0.0.1:" + port + "/check/",
                Product = "HQX", Version = "2.0.0.1", Sn = "SN-7", Language = "en", Locale = "en-US"
            }) { Id = "u1" };
            ThreadTaskCompletedData done = null;
            var finished = new ManualResetEventSlim();
            task.Completed += (s, d) => { done = d; finished.Set(); };
            task.Start();
            Assert.True(finished.Wait(20000));

            Assert.Equal(ThreadTaskStatus.Success, done.Status);
            Assert.Contains("product=HQX", form);
            Assert.Contains("sn=SN-7", form);
            var updates = ((UpdateCheckOutputData)done.OutputData).Updates;
            Assert.Equal(new[] { "Viewer", "HQX" }, updates.Select(u => u.ProductName));
            var update = updates[1];
            Assert.Equal("http://127.0.0.1/u/setup.msi", update.SourceUrl);
            Assert.Equal("2.1.0.7", update.LatestVersion);
            Assert.Equal(new DateTime(2024, 3, 10), update.UpdateDateTime);
            Assert.Equal("/q", update.CommandLine);
            Assert.Equal("1C291CA3", update.CRC);
            Assert.Equal(new[] { "one", "two" }, update.Changes);
        }
        finally
        {
            Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);
            listener.Close();
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using HqSupportServer;
using TaldaVo.ConnectLink.Common.Services.Rest;
using Xunit;

namespace TaldaVo.ConnectLink.Common.Services.Tests
{
    [Collection("Servers")]
    public class SupportTests
    {
        private readonly Servers mServers;

        public SupportTests(Servers servers)
        {
            mServers = servers;
        }

        /// <summary>
        /// A proxy for every address, loopback ones too, which Mono's WebProxy leaves out.
        /// </summary>
        private class Proxy : IWebProxy
        {
            public Uri Address;
            public ICredentials Credentials { get; set; }
            public Uri GetProxy(Uri destination) { return Address; }
            public bool IsBypassed(Uri host) { return false; }
        }

        /// <summary>
        /// Starts a request and waits for its last progress report.
        /// </summary>
        private static ProgressStatus Send(RestServiceBase service, Func<ITask> start)
        {
            ProgressStatus status = ProgressStatus.Uploading;
            var done = new ManualResetEventSlim();
            service.ProgressReport += (sender, args) =>
            {
                if (args.Status == ProgressStatus.Success || args.Status == ProgressStatus.Error || args.Status == ProgressStatus.Canceled)
                {
                    status = args.Status;
                    done.Set();
                }
            };
            ITask task = start();
            Assert.True(done.Wait(30000), "no reply");
            Assert.True(status != ProgressStatus.Error || task.Error == null, task.Error == null ? "" : task.Error.ToString());
            return status;
        }

        [Fact]
        public void SendTicketAndFeatureRequest()
        {
            string log = mServers.NewFile("hq.log", 5000);
            string picture = mServers.NewFile("screen.png", 70000);
            var ticket = new Ticket("Ann Lee <ann@hq.example>", "Capture stops", "Crash", "NullReferenceException", log) { Attachment = picture };
            var otrs = new OtrsTicket();
            Assert.Equal(ProgressStatus.Success, Send(otrs, () => otrs.SendAsync(ticket, "en-US")));

            OtrsServer.Ticket sent = mServers.Otrs.Tickets.Last();
            Assert.Equal("ann@hq.example", sent.Fields["login"]);
            Assert.Equal("Crash", sent.Fields["title"]);
            Assert.Equal(new[] { "Error.txt", "hq.log", "screen.png" }, sent.Files.Select(f => f.Key));
            Assert.Equal("NullReferenceException", Encoding.UTF8.GetString(sent.Files[0].Value));
            Assert.Equal(File.ReadAllBytes(log), sent.Files[1].Value);
            Assert.Equal(File.ReadAllBytes(picture), sent.Files[2].Value);

            // One-byte attachments go up whole too.
            var shortTicket = new OtrsTicket();
            Assert.Equal(ProgressStatus.Success, Send(shortTicket, () => shortTicket.SendAsync(new Ticket("Ann Lee <ann@hq.example>", "Short", "Crash", "X", mServers.NewFile("one.log", 1)), "en-US")));
            Assert.Equal(new[] { 1, 1 }, mServers.Otrs.Tickets.Last().Files.Select(f => f.Value.Length));

            var feature = new OtrsFeature();
            Assert.Equal(ProgressStatus.Success, Send(feature, () => feature.SendAsync(new Feature("", "Dark mode", "Please", null), "en-US")));
            Assert.Equal("anonymous", mServers.Otrs.Tickets.Last().Fields["login"]);
            Assert.Equal("hq", mServers.Otrs.Tickets.Last().Fields["operation"]);

            // Now that a ticket came from the address, the customer exists.
            var user = new OtrsUser();
            Assert.Equal(ProgressStatus.Success, Send(user, () => user.QueryUserExistsAsync("ann@hq.example", "en-US")));
            var other = new OtrsUser();
            Assert.Equal(ProgressStatus.Error, Send(other, () => other.QueryUserExistsAsync("nobody@hq.example", "en-US")));
        }

        /// <summary>
        /// An upload cancelled part way closes its connection, so the server is not left waiting
        /// for the rest of the body.
        /// </summary>
        [Fact]
        public void CancelledUploadClosesTheConnection()
        {
            // The ticket still goes to the OTRS address of the settings, but through a proxy that only reads it.
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            IWebProxy systemProxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new Proxy { Address = new Uri("http://" + proxy.LocalEndpoint) };
            try
            {
                var otrs = new OtrsTicket();
                otrs.ProgressReport += (sender, args) => { if (args.Status == ProgressStatus.Uploading) args.Task.Cancel(); };
                otrs.SendAsync(new Ticket("", "Long log", "Slow", null, mServers.NewFile("long.log", 1 << 20)), "en-US");
                Task<TcpClient> accepted = proxy.AcceptTcpClientAsync();
                Assert.True(accepted.Wait(30000), "no connection");
                using (TcpClient client = accepted.Result)
                {
                    var closed = Task.Run(() => { try { while (client.GetStream().Read(new byte[4096], 0, 4096) > 0) { } } catch (IOException) { } });
                    Assert.True(closed.Wait(5000), "the connection was left open");
                }
            }
            finally
            {
                WebRequest.DefaultWebProxy = systemProxy;
                proxy.Stop();
            }
        }
    }
}

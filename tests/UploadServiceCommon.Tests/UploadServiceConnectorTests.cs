using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UploadServiceCommon.Service;
using Xunit;

namespace UploadServiceCommon.Tests
{
    public class UploadServiceConnectorTests
    {
        static int Count(List<object> list)
        {
            lock (list) return list.Count;
        }

        [Fact]
        public void ConnectedAndDisconnectedTellWhichServerChanged()
        {
            var first = new TcpListener(IPAddress.Loopback, 0);
            var second = new TcpListener(IPAddress.Loopback, 0);
            first.Start();
            second.Start();
            var connector = new UploadServiceConnector();
            var connected = new List<object>();
            var disconnected = new List<object>();
            connector.Connected += (sender, e) => { lock (connected) connected.Add(sender); };
            connector.Disconnected += (sender, e) => { lock (disconnected) disconnected.Add(sender); };
            try
            {
                Server a = connector.ConectToServer(IPAddress.Loopback, ((IPEndPoint)first.LocalEndpoint).Port);
                Server b = connector.ConectToServer(IPAddress.Loopback, ((IPEndPoint)second.LocalEndpoint).Port);
                // Connected is raised after the state is set, so the wait is on the events.
                for (int i = 0; i < 100 && Count(connected) < 2; i++)
                    Thread.Sleep(50);

                connector.StopServer(b);

                lock (connected) Assert.Equal(new HashSet<object> { a, b }, new HashSet<object>(connected));
                lock (disconnected) Assert.Equal(new object[] { b }, disconnected.ToArray());
            }
            finally
            {
                connector.Shutdown();
                first.Stop();
                second.Stop();
            }
        }
    }
}

/*
 * Finds devices on the network by multicasting an SSDP M-SEARCH and collecting JSON replies into
 * an SSDPDeviceList. Start runs FindDevices as a long-running task, and Stop cancels the token
 * that the loop checks between polls. Each pass sleeps, reads one datagram if one is waiting,
 * resends the search after half the timeout of silence, and drops devices not heard from within
 * the full timeout.
 */
namespace TorveZo.Hqx.Service.Engine.SSDP
{
    using System;
    using System.Configuration;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json;

    public class SSDPDeviceDetection
    {
        private static readonly string SSDP_ST = "ssdp:all";
        private static string SSDP_MSEARCH = "M-SEARCH * HTTP/1.1";
        /// <summary>
        /// Any datagram containing this text is skipped, which covers the looped-back M-SEARCH
        /// itself and HTTP-style SSDP responses; only other payloads are parsed as JSON.
        /// </summary>
        private static string SSDP_IGNORE = "HTTP/1.1";
        private static readonly string SSDP_MAN = "ssdp:discover";

        /// <summary>
        /// Milliseconds of silence before the search is resent; with the default timeout of 5
        /// seconds this is 5 * 1000 / 2 = 2500.
        /// </summary>
        private double _halfTimeout;

        public SSDPDeviceList Devices
        {
            get { return _devices; }
            set { _devices = value; }
        }

        // Detection Properties
        private string _address = "239.255.255.250";
        private int _port = 1900;
        /// <summary>
        /// Seconds; also used as the multicast time-to-live and as the age at which a device
        /// expires.
        /// </summary>
        private int _timeout = 5;
        /// <summary>
        /// Milliseconds slept on each loop pass, which also bounds how late Stop takes effect.
        /// </summary>
        private int _sleepTime = 500;
        // Local interface of the multicast traffic; the setting SSDPInterface (127.0.0.1 in the
        // runs and tests here) keeps it on one interface, unset lets the system choose.
        private IPAddress _interface = IPAddress.Parse(ConfigurationManager.AppSettings["SSDPInterface"] ?? "0.0.0.0");

        // Internal Properties
        private CancellationTokenSource _cancellationToken = new CancellationTokenSource();
        private SSDPDeviceList _devices = new SSDPDeviceList();

        public SSDPDeviceDetection()
        {
            _halfTimeout = ((double) _timeout) * 1000.0 / 2.0;
        }

        /// <summary>
        /// The interface address still comes from configuration with this constructor.
        /// </summary>
        public SSDPDeviceDetection(string address, int port, int timeout, int sleep)
        {
            _address = address;
            _port = port;
            _timeout = timeout;
            _halfTimeout = ((double) _timeout) * 1000.0 / 2.0;
            _sleepTime = sleep;
        }

        public void Start()
        {
            var task = new Task(FindDevices, _cancellationToken.Token, TaskCreationOptions.LongRunning);
            task.Start();
        }

        public void Stop()
        {
            // The token is never renewed, so a later Start runs no search loop.
            _cancellationToken.Cancel();
        }

        private void FindDevices()
        {
            var localEndPoint = new IPEndPoint(IPAddress.Any, _port);
            var multicastEndPoint = new IPEndPoint(IPAddress.Parse(_address), _port);

            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Address reuse must be set before Bind so the socket can share the SSDP port with
            // other listeners on this machine.
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Bind(localEndPoint);
            socket.SetSocketOption(SocketOptionLevel.IP,
                                     SocketOptionName.AddMembership,
                                     new MulticastOption(multicastEndPoint.Address, _interface));
            socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, _interface.GetAddressBytes());

            socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, _timeout);
            // Loopback lets the machine see its own multicast, so local devices can answer; the
            // request itself also comes back and is then filtered out by SSDP_IGNORE.
            socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastLoopback, true);

            // MX is fixed at 3 seconds whatever _timeout is.
            string requestdata = string.Format("{0}\r\nHOST:{1}:{2}\r\nMAN:\"{3}\"\r\nST:{4}\r\nMX:3\r\n\r\n", SSDP_MSEARCH, _address, _port, SSDP_MAN, SSDP_ST);
            socket.SendTo(Encoding.UTF8.GetBytes(requestdata), SocketFlags.None, multicastEndPoint);

            var buffer = new byte[64000];
            var timeOut = DateTime.Now;

            while (!_cancellationToken.IsCancellationRequested)
            {
                Thread.Sleep(_sleepTime);

                // Receiving only when data is waiting keeps Receive from blocking, so cancellation
                // is noticed on each pass.
                if (socket.Available > 0)
                {
                    // RESET TIMEOUT
                    timeOut = DateTime.Now;

                    string data = string.Empty;
                    int count = socket.Receive(buffer, SocketFlags.None);
                    if (count > 0)
                    {
                        try
                        {
                            data = Encoding.UTF8.GetString(buffer, 0, count);

                            if (!data.Contains(SSDP_IGNORE))
                            {
                                var device = JsonConvert.DeserializeObject<SSDPDevice>(data);
                                if (device != null)
                                {
                                    Console.WriteLine("{0} {1}", DateTime.Now, device.IpAddress);
                                    // Runs on the background task, so list events fire on that
                                    // thread.
                                    Devices.AddDevice(device);
                                }
                            }                       
                        }
                        catch(Exception e)
                        {
                            // A payload that fails to parse is printed with its text, and the loop
                            // continues.
                            Console.WriteLine(e);
                            Console.WriteLine(data);
                        }
                    }
                }
                else if ((DateTime.Now - timeOut).TotalMilliseconds > _halfTimeout)
                {
                    // Each received datagram resets timeOut, so a steady stream of replies does
                    // not trigger repeated searches.
                    socket.SendTo(Encoding.UTF8.GetBytes(requestdata), SocketFlags.None, multicastEndPoint);
                }

                // Runs on every pass; with a timeout of 5, a device last seen 6 seconds ago is
                // removed.
                Devices.RefreshDevices(TimeSpan.FromSeconds(_timeout));
            }
        }
    }
}

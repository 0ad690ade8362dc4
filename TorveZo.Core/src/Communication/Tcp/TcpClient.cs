/*
 * Connects to a TCP server at a fixed host and port and hands the connection's single
 * NetworkStream to the base class as both its reading and writing side.
 */
using System.Net.Sockets;

namespace TorveZo.Core.Communication.Tcp
{
    /// <summary>
    /// Implements a TcpClient
    /// </summary>
    public class TcpClient<TReceive, TSend> : ClientBase<TReceive, TSend> where TReceive : class where TSend : class
    {
        private readonly string _host;
        private readonly int _port;
        private System.Net.Sockets.TcpClient _tcpClient;

        public TcpClient(string host, int portNum, IMessageSerializer serializer, IMessageDeserializer<TReceive> deserializer) : base(serializer, deserializer)
        {
            _host = host;
            _port = portNum;
        }

        public TcpClient(string host, int portNum, IMessageSerializer serializer, IMessageDeserializer<TReceive> deserializer, TorveZo.Logging.ITorveZoLogger logger) : base(serializer, deserializer, logger)
        {
            _host = host;
            _port = portNum;
        }

        public override bool Connect()
        {
            // This constructor resolves the host and connects synchronously, throwing
            // SocketException if the connection cannot be made.
            _tcpClient = new System.Net.Sockets.TcpClient(_host, _port);
            if (!_tcpClient.Connected)
                return false;
            
            var stream = _tcpClient.GetStream();

            // The same stream is passed twice because a TCP stream both reads and writes.
            CreateChannel(stream, stream);
            IsConnected = true;
            return true;
        }

        public override void Stop()
        {
            // The base class stops first, before the socket and its stream are closed underneath
            // it.
            base.Stop();
            _tcpClient.Close();
            _tcpClient = null;
        }
    }
}

/*
 * Accepts TCP connections on a given address and port and gives each accepted connection to the
 * base class as a channel whose NetworkStream serves as both input and output. Accepts are
 * chained: each completed accept begins the next one, so only one accept is pending at a time. The
 * channel for each client is set up on the thread pool, leaving the accept loop free.
 * Cancellation, checked through the base class's token, ends the chain.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using TorveZo.Logging;

namespace TorveZo.Core.Communication.Tcp
{
    /// <summary>
    /// Implements a TCP Server
    /// </summary>
    public class TcpServer<TReceive, TSend> : ServerBase<TReceive, TSend> where TReceive : class where TSend : class
    {
        private readonly TcpListener _tcpListener;
        
        public TcpServer(IPAddress serverIp, int port, IMessageDeserializer<TReceive> deserializer, IMessageSerializer serializer) : base(serializer, deserializer)
        {
            _tcpListener = new TcpListener(serverIp, port);
        }

        public TcpServer(IPAddress serverIp, int port, IMessageDeserializer<TReceive> deserializer, IMessageSerializer serializer, ITorveZoLogger logger) : base(serializer, deserializer, logger)
        {
            _tcpListener = new TcpListener(serverIp, port);
        }

        public EndPoint LocalEndpoint
        {
            get { return _tcpListener.LocalEndpoint; }
        }

        public int Port
        {
            get
            {
                var local = LocalEndpoint as IPEndPoint;
                // Returns -1 when the local endpoint is not an IPEndPoint; with port 0 the real
                // port is known only after the listener starts.
                if (local == null) return -1;
                return local.Port;
            }
        }

        public override void Start()
        {
            // BeginAcceptTcpClient throws unless the listener has started, so it is started before
            // the base class starts.
            _tcpListener.Start();
            base.Start();
        }

        public override void Stop()
        {
            Logger.WriteToLog<TcpServer<TReceive, TSend>>(LoggingLevel.Debug, "Stopping TcpServer serving port {0}", Port);
            base.Stop();
            // Stopping the listener after the base class closes the socket that the pending accept
            // is waiting on.
            _tcpListener.Stop();
        }

        protected override void WaitForClients()
        {
            Logger.WriteToLog<TcpServer<TReceive, TSend>>(LoggingLevel.Trace, "Entering WaitForClients() on port {0}", Port);
            StartWaitForClient();
        }

        private void StartWaitForClient()
        {
            // The listener travels as the async state so the callback can end the accept it began.
            _tcpListener.BeginAcceptTcpClient(ClientWaiting, _tcpListener);
        }

        private void ClientWaiting(IAsyncResult ar)
        {
            // Once cancellation has been requested, the callback returns without ending the accept
            // or starting another, which ends the loop.
            if(CancellationToken.IsCancellationRequested)
                return;
            
            Logger.WriteToLog<TcpServer<TReceive, TSend>>(LoggingLevel.Trace, "WaitForClients() - client waiting on port {0}!", Port);
            var listener = (TcpListener)ar.AsyncState;
            var client = listener.EndAcceptTcpClient(ar);
            Logger.WriteToLog<TcpServer<TReceive, TSend>>(LoggingLevel.Debug, "New client Accepted on port {0}", Port);
            
            // Setting up the channel runs on the thread pool, so a slow setup does not hold up the
            // next accept.
            Task.Run(()=> CreateChannel(client));

            // The token is checked again because cancellation may be requested while this client
            // is being handed off.
            if (!CancellationToken.IsCancellationRequested)
                StartWaitForClient();
        }

        private void CreateChannel(TcpClient client)
        {
            var stream = client.GetStream();
            CreateChannel(stream, stream);
        }
    }
}

/*
 * Holds the shared machinery for a server that accepts clients in a background task and keeps one
 * channel per client. A derived class implements WaitForClients, which Start runs on the thread
 * pool, and calls CreateChannel for each connection; the channel is subscribed, started, added to
 * the list and announced through NewClientConnected. Messages read on any channel are forwarded
 * through MessageReceived, while SendMessage serializes once and writes to every channel. A
 * channel that closes or fails on send is removed and unsubscribed, and Stop cancels the token and
 * drains the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TorveZo.Logging;

namespace TorveZo.Core.Communication
{
    /// <summary>
    /// Base class for establishing a server to communicate with. 
    /// </summary>
    /// <typeparam name="TReceive">The type that the server can read</typeparam>
    /// <typeparam name="TSend">The type that the server can send</typeparam>
    public abstract class ServerBase<TReceive, TSend> : IServer<TReceive, TSend> where TReceive : class where TSend : class
    {
        /// <summary>
        /// Holds one entry per connected client, and changes to it lock this collection because the
        /// accept task and outside callers both touch it.
        /// </summary>
        private readonly Collection<IChannel<TReceive, TSend>> _channels;
        private readonly IMessageDeserializer<TReceive> _deserializer;
        private readonly IMessageSerializer _serializer;
        /// <summary>
        /// This is created in Start, so CancellationToken and Stop have no source to use until
        /// Start has been called.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <inheritdoc />
        public event MessageReceivedHandler<TReceive, TSend> MessageReceived;

        /// <inheritdoc />
        public event NewClientConnectedHandler<TReceive, TSend> NewClientConnected;

        /// <summary>
        /// List of channels available on the server
        /// </summary>
        protected Collection<IChannel<TReceive, TSend>> Channels => _channels;

        /// <summary>
        /// Cancellation token passed to the background task running the server
        /// </summary>
        public CancellationToken CancellationToken => _cancellationTokenSource.Token;

        /// <inheritdoc />
        public int NumberOfClients
        {
            get
            {
                lock (_channels)
                {
                    return _channels.Count;
                }
            }
        }

        /// <summary>
        /// Logger instance to use.
        /// </summary>
        protected ITorveZoLogger Logger { get; private set; }

        /// <summary>
        /// Deserializer to use.
        /// </summary>
        protected IMessageDeserializer<TReceive> Deserializer => _deserializer;

        /// <summary>
        /// Serializer to use.
        /// </summary>
        protected IMessageSerializer Serializer => _serializer;

        /// <summary>
        /// Create a new instance of base server
        /// </summary>
        protected ServerBase(IMessageSerializer serializer, IMessageDeserializer<TReceive> deserializer, ITorveZoLogger logger)
        {
            Logger = logger;
            _serializer = serializer;
            _deserializer = deserializer;
            _channels = new Collection<IChannel<TReceive, TSend>>();
        }

        /// <summary>
        /// Create a new instance of base server with null logger
        /// </summary>
        protected ServerBase(IMessageSerializer serializer, IMessageDeserializer<TReceive> deserializer)
        {
            Logger = new NullWrapper();
            _serializer = serializer;
            _deserializer = deserializer;
            _channels = new Collection<IChannel<TReceive, TSend>>();
        }

        /// <inheritdoc />
        public virtual void Start()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            // The token is also passed to Task.Run, so a source cancelled before the task starts
            // keeps it from running.
            Task.Run(() => WaitForClients(), CancellationToken);
        }

        /// <inheritdoc />
        public virtual void SendMessage(TSend message)
        {
            lock (_channels)
            {
                // The message is serialized once, and the same stream goes to every channel.
                var serializedMessage = Serializer.SerializeToStream(message);
                // ToList takes a copy because a failed send calls ChannelClosedHandler, which
                // removes from _channels during the loop. That nested lock is taken on the same
                // thread and is re-entrant, so it does not block.
                foreach (var channel in _channels.ToList())
                {
                    SendMessage(channel, serializedMessage);
                }
            }
        }

        /// <inheritdoc />
        public virtual void Stop()
        {
            // Cancelling first lets any WaitForClients that checks the token stop accepting new
            // clients.
            _cancellationTokenSource.Cancel();
            lock (_channels)
            {
                // Each pass takes the first entry and removes index 0 until the list is empty,
                // unsubscribing each channel so it no longer calls back into this server.
                while (_channels.Any())
                {
                    var channel = _channels.First();
                    channel.StopReading();
                    channel.ChannelClosed -= ChannelClosedHandler;
                    channel.MessageReceived -= ChannelMessageReceivedHandler;
                    _channels.RemoveAt(0);
                }
            }
        }
        
        /// <summary>
        /// Handle the OnNewChannelAvailable Event
        /// </summary>
        protected virtual void OnNewChannelAvailable(IChannel<TReceive, TSend> channel)
        {
            NewClientConnected?.Invoke(channel);
        }

        /// <summary>
        /// Handle the OnMessageReceived Event
        /// </summary>
        protected virtual void OnMessageReceived(IChannel<TReceive, TSend> channel, TReceive message)
        {
            MessageReceived?.Invoke(channel, message);
        }

        /// <summary>
        /// Create a channel using a input and output stream
        /// </summary>
        protected void CreateChannel(Stream inputStream, Stream outputStream)
        {
            // Each channel gets its own serializer and deserializer from GetNewInstance instead of
            // the server's shared ones.
            var channel = new Channel<TReceive, TSend>(inputStream, outputStream, Serializer.GetNewInstance(), Deserializer.GetNewInstance(), Logger);
            try
            {
                InitializeChannel(channel);
            }
            catch (Exception e)
            {
                // When initialization throws, the handlers are detached and the error is only
                // logged, so the caller's accept loop keeps running. A channel whose StartReading
                // threw never reached the list.
                channel.ChannelClosed -= ChannelClosedHandler;
                channel.MessageReceived -= ChannelMessageReceivedHandler;
                Logger.WriteToLog<ClientBase<TReceive, TSend>>(LoggingLevel.Standard, "CreateChannel : " + e.Message);
            }
        }

        /// <summary>
        /// Initialize a channel and add it to the list of channels
        /// </summary>
        protected void InitializeChannel(IChannel<TReceive, TSend> channel)
        {
            // Handlers are attached before StartReading so the server is already listening when
            // the first message or close event is raised.
            channel.ChannelClosed += ChannelClosedHandler;
            channel.MessageReceived += ChannelMessageReceivedHandler;
            channel.StartReading();
            lock (_channels)
            {
                // The channel is added before NewClientConnected fires, so subscribers already see
                // it counted in NumberOfClients.
                _channels.Add(channel);
            }
            Logger.WriteToLog<ServerBase<TReceive, TSend>>(LoggingLevel.Verbose, "Channel Initialized - there are now {0} channels", _channels.Count);

            OnNewChannelAvailable(channel);
        }

        /// <summary>
        /// Send a message and handle the exceptions that occur
        /// </summary>
        private void SendMessage(IChannel<TReceive, TSend> channel, MemoryStream message)
        {
            try
            {
                // Only InvalidStreamException is handled here; any other exception propagates to
                // the public SendMessage and stops delivery to the remaining channels.
                channel.SendMessage(message);
            }
            catch (InvalidStreamException e)
            {
                Logger.WriteToLog<ServerBase<TReceive, TSend>>(LoggingLevel.Standard, "Exception thrown while sending message - closing channel." + e.Message);
                // With three clients and one dead stream, the other two still get the message and
                // NumberOfClients drops to 2.
                channel.Shutdown();
                ChannelClosedHandler(channel);
            }
        }

        /// <summary>
        /// Channel message received Handler
        /// </summary>
        private void ChannelMessageReceivedHandler(IChannel<TReceive, TSend> channel, TReceive message)
        {
            OnMessageReceived(channel, message);
        }

        /// <summary>
        /// Channel closed Handler
        /// </summary>
        private void ChannelClosedHandler(IChannel<TReceive, TSend> channel)
        {
            Logger.WriteToLog<ServerBase<TReceive, TSend>>(LoggingLevel.Verbose, "Channel closed - removing from collection.");
            bool isChannelRemoved;
            lock (_channels)
            {
                // Remove returns false when the channel is already gone, for example after Stop,
                // and that result is only logged.
                isChannelRemoved = _channels.Remove(channel);
            }
            Logger.WriteToLog<ServerBase<TReceive, TSend>>(LoggingLevel.Verbose, "Channel removed = " + isChannelRemoved);

            channel.ChannelClosed -= ChannelClosedHandler;
            channel.MessageReceived -= ChannelMessageReceivedHandler;
        }

        /// <summary>
        /// Method responsible for waiting for a client to connect. This is also responsible for creating a channel with
        /// the inputStream and outputStream when a client connects.
        /// </summary>
        protected abstract void WaitForClients();
    }
}

/*
 * Base for a client that owns at most one Channel. A subclass's Connect opens streams and calls
 * CreateChannel, which builds the channel from this client's serializer and deserializer,
 * subscribes to its events and starts reading. Received messages are forwarded as MessageReceived
 * with the channel as sender. When the channel reports closure, or a send fails with
 * InvalidStreamException, the handlers are removed, the channel is dropped, IsConnected is cleared
 * and Disconnected is raised. The subclass sets IsConnected after CreateChannel returns.
 */
using System.IO;
using TorveZo.Logging;

namespace TorveZo.Core.Communication
{
    /// <summary>
    /// Represents the client pipe connection
    /// </summary>
    public abstract class ClientBase<TReceive, TSend> : IClient<TReceive, TSend>
        where TReceive : class
        where TSend : class 
    {
        /// <summary>
        /// Null before connecting and after Stop or closure, so SendMessage and Stop check it
        /// before use.
        /// </summary>
        private IChannel<TReceive, TSend> _channel;

        /// <summary>
        /// CreateChannel gives the channel the result of GetNewInstance rather than this object
        /// itself.
        /// </summary>
        protected readonly IMessageDeserializer<TReceive> Deserializer;
        protected readonly IMessageSerializer Serializer;
        protected ITorveZoLogger Logger;


        /// <summary>
        /// Message received event
        /// </summary>
        public event MessageReceivedHandler<TReceive, TSend> MessageReceived;
        
        /// <summary>
        /// DisconnectedHandler event
        /// </summary>
        public event DisconnectedHandler Disconnected;

        /// <summary>
        /// Indicates whether the client is connected
        /// </summary>
        public bool IsConnected { get; protected set; }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serializer">The serialization algorithm to use when sending messages</param>
        /// <param name="deserializer">The deserialization algorithm to use when receiving messages</param>
        protected ClientBase(IMessageSerializer serializer, IMessageDeserializer<TReceive> deserializer)
        {
            Serializer = serializer;
            Deserializer = deserializer;
            // NullWrapper stands in when no logger is supplied; NamedPipeClient uses this
            // constructor.
            Logger = new NullWrapper();
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serializer">The serialization algorithm to use when sending messages</param>
        /// <param name="deserializer">The deserialization algorithm to use when receiving messages</param>
        /// <param name="logger">the torvezo logger</param>
        protected ClientBase(IMessageSerializer serializer, IMessageDeserializer<TReceive> deserializer, ITorveZoLogger logger)
        {
            Serializer = serializer;
            Deserializer = deserializer;
            Logger = logger;
        }


        #region Public Functions
        /// <summary>
        /// Connect to the pipe synchronously
        /// </summary>
        /// <returns>True if the connection is successful</returns>
        public abstract bool Connect();

        /// <summary>
        /// Send a message to the server
        /// </summary>
        /// <param name="message"></param>
        public virtual void SendMessage(TSend message)
        {
            // Messages are silently dropped while disconnected.
            if (!IsConnected || _channel == null) return;
            // Locking the channel serializes this client's sends and the shutdown that may follow
            // a failure. The channel separately locks its output stream.
            lock (_channel)
            {
                try
                {
                    _channel.SendMessage(message);
                }
                catch (InvalidStreamException e)
                {
                    // Connection is broken for some reason - 
                    //     connection failed
                    //     connection closed
                    //     server died
                    //     etc.

                    Logger.WriteToLog<ServerBase<TReceive, TSend>>(LoggingLevel.ERROR, "Exception thrown while sending message - closing channel." + e.Message);
                    // Shutdown closes the streams but does not raise ChannelClosed, so the handler
                    // is called directly to clear the channel and raise Disconnected.
                    _channel.Shutdown();
                    ChannelClosedHandler(_channel);
                }
            }
        }

        /// <summary>
        /// Closes the connection to the pipe synchronously
        /// </summary>
        public virtual void Stop()
        {
            // Clearing the flag first makes concurrent SendMessage calls return early. This stops
            // reading but does not close the streams or raise Disconnected.
            IsConnected = false;
            if (_channel == null) return;
            _channel.StopReading();
            _channel = null;
        }
        #endregion

        #region Protected Functions
        /// <summary>
        /// Message received. Trigger the MessageReceived event in client code
        /// </summary>
        /// <param name="channel">The channel that this message was received on</param>
        /// <param name="message">Message received</param>
        protected virtual void OnMessageReceived(IChannel<TReceive, TSend> channel, TReceive message)
        {
            // The local copy keeps the invoke from racing with an unsubscribe on another thread.
            var handler = MessageReceived;
            handler?.Invoke(channel, message);
        }


        protected void CreateChannel(Stream inputStream, Stream outputStream)
        {
            // The channel is created before the try block so the catch can unsubscribe from it.
            _channel = new Channel<TReceive, TSend>(inputStream, outputStream, Serializer.GetNewInstance(), Deserializer.GetNewInstance(), Logger);
            try
            {
                _channel.ChannelClosed += ChannelClosedHandler;
                _channel.MessageReceived += ChannelMessageReceivedHandler;
                // StartReading throws InvalidStreamException when the input stream is null. The
                // failure is logged and the handlers are removed, but the exception is not
                // rethrown to Connect.
                _channel.StartReading();
            }
            catch(System.Exception ex)
            {
                Logger.WriteToLog<ClientBase<TReceive, TSend>>(LoggingLevel.ERROR, "CreateChannel : " + ex.Message);
                _channel.ChannelClosed -= ChannelClosedHandler;
                _channel.MessageReceived -= ChannelMessageReceivedHandler;
            }
        }

        /// <summary>
        /// Disconnection notification - trigger the disconnected event in the client code
        /// </summary>
        protected virtual void OnDisconnected()
        {
            var handler = Disconnected;
            handler?.Invoke();
        }
        #endregion

        #region private methods
        private void ChannelMessageReceivedHandler(IChannel<TReceive, TSend> channel, TReceive message)
        {
            OnMessageReceived(channel, message);
        }

        /// <summary>
        /// Runs either from the channel's thread-pool task or directly from SendMessage.
        /// Unsubscribing first means a later close notification from the same channel cannot reach
        /// this client again.
        /// </summary>
        private void ChannelClosedHandler(IChannel<TReceive, TSend> channel)
        {
            // Remove the event handlers from the channel then remove the channel
            channel.ChannelClosed -= ChannelClosedHandler;
            channel.MessageReceived -= ChannelMessageReceivedHandler;
            // Nulling the channel makes later SendMessage and Stop calls return without touching
            // it.
            _channel = null;
            IsConnected = false;

            OnDisconnected();
        }
        #endregion
    }
}

namespace TorveZo.Core.Communication
{
    /// <summary>
    /// A server that accepts clients and exchanges messages with them.
    /// </summary>
    public interface IServer<TReceive, TSend>
    {
        /// <summary>
        /// A message arrived from a client.
        /// </summary>
        event MessageReceivedHandler<TReceive, TSend> MessageReceived;

        /// <summary>
        /// A client connected.
        /// </summary>
        event NewClientConnectedHandler<TReceive, TSend> NewClientConnected;

        /// <summary>
        /// Number of connected clients.
        /// </summary>
        int NumberOfClients { get; }

        /// <summary>
        /// Start waiting for clients.
        /// </summary>
        void Start();

        /// <summary>
        /// Send a message to every connected client.
        /// </summary>
        void SendMessage(TSend message);

        /// <summary>
        /// Stop the server and close its channels.
        /// </summary>
        void Stop();
    }
}

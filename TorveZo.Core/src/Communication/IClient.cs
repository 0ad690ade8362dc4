namespace TorveZo.Core.Communication
{
    /// <summary>
    /// A client that connects to a server and exchanges messages with it.
    /// </summary>
    public interface IClient<TReceive, TSend>
    {
        event MessageReceivedHandler<TReceive, TSend> MessageReceived;

        event DisconnectedHandler Disconnected;

        bool IsConnected { get; }

        bool Connect();

        void SendMessage(TSend message);

        void Stop();
    }
}

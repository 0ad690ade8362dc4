namespace TorveZo.Core.Communication
{
    /// <summary>
    /// Raised by a deserializer when a complete message has been read.
    /// </summary>
    public delegate void MessageReceivedHandler<T>(T message);

    /// <summary>
    /// Raised when a message arrives on a channel.
    /// </summary>
    public delegate void MessageReceivedHandler<TReceive, TSend>(IChannel<TReceive, TSend> channel, TReceive message);

    /// <summary>
    /// Raised when a channel has been closed.
    /// </summary>
    public delegate void ChannelClosedHandler<TReceive, TSend>(IChannel<TReceive, TSend> channel);

    /// <summary>
    /// Raised by a server when a client has connected and its channel is reading.
    /// </summary>
    public delegate void NewClientConnectedHandler<TReceive, TSend>(IChannel<TReceive, TSend> channel);

    /// <summary>
    /// Raised by a client when its connection to the server is lost.
    /// </summary>
    public delegate void DisconnectedHandler();
}

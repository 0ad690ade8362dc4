using System.IO;

namespace TorveZo.Core.Communication
{
    /// <summary>
    /// One connection: reads incoming messages and sends outgoing ones.
    /// </summary>
    public interface IChannel<TReceive, TSend>
    {
        event ChannelClosedHandler<TReceive, TSend> ChannelClosed;

        event MessageReceivedHandler<TReceive, TSend> MessageReceived;

        void SendMessage(TSend message);

        void SendMessage(MemoryStream stream);

        void StartReading();

        void StopReading();

        void Shutdown();
    }
}

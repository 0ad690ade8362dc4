using System.IO;

namespace TorveZo.Core.Communication
{
    /// <summary>
    /// Turns a message into a packet: an 8 byte header (length, type id) followed by the message.
    /// </summary>
    public interface IMessageSerializer
    {
        byte[] Serialize<T>(T message);

        MemoryStream SerializeToStream<T>(T message);

        IMessageSerializer GetNewInstance();
    }
}

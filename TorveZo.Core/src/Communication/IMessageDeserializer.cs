namespace TorveZo.Core.Communication
{
    /// <summary>
    /// Reads packets one at a time (header, then message) and raises MessageAvailable for each message.
    /// </summary>
    public interface IMessageDeserializer<T>
    {
        event MessageReceivedHandler<T> MessageAvailable;

        /// <summary>
        /// Number of bytes the next packet holds.
        /// </summary>
        int NextPacketLength { get; }

        void Deserialize(byte[] message);

        IMessageDeserializer<T> GetNewInstance();
    }
}

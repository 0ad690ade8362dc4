/*
 * Frames XML-serialized objects as an 8-byte header followed by the XML body, and parses such
 * frames back in two alternating steps. The header holds the body length in bytes 0–3 and an
 * integer type ID in bytes 4–7, both written with BitConverter. Outgoing types are looked up in a
 * type-to-ID map, which is built by inverting the ID-to-type map passed to the constructor.
 * Incoming data is read header first, then the announced number of body bytes, which are resolved
 * to a type, deserialized with a cached XmlSerializer and raised through MessageAvailable. Because
 * _packetToRead and _header carry state between calls, each instance must be fed one connection's
 * packets in order.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using TorveZo.Logging;

#endregion

namespace TorveZo.Core.Communication.Xml
{
    /// <summary>
    /// Every deserialized result is cast to TReceived, so each type in the map must be assignable
    /// to it; a failed cast is caught and logged, not raised.
    /// </summary>
    public class ObjectSerializer<TReceived>:IMessageSerializer,IMessageDeserializer<TReceived>
        where TReceived : class
    {
        #region types

        /// <summary>
        /// Says which half of a frame the next Deserialize call expects; it flips after each
        /// successful call.
        /// </summary>
        private enum PacketType
        {
            Header,
            Message
        }
        #endregion
        #region private fields

        //length of message header
        private const int HeaderSize = 8;

        //largest message body a header may announce
        private const int MaxMessageSize = 16 * 1024 * 1024;

        //first we have to read message header
        private PacketType _packetToRead;
        /// <summary>
        /// Holds the length and type ID from the last header until the matching body arrives.
        /// </summary>
        private Header _header;
        private readonly Dictionary<int, Type> _deserializationDictionary;
        /// <summary>
        /// ToDictionary throws if two IDs map to the same type, so the constructor rejects such
        /// maps.
        /// </summary>
        private readonly Dictionary<Type, int> _serializationDictionary;
        private readonly Dictionary<Type, XmlSerializer> _serializers;
        /// <summary>
        /// Reused by every SerializeToStream call, so a returned stream is overwritten by the next
        /// call and must be consumed first.
        /// </summary>
        private readonly MemoryStream _serializationStream;

        #endregion

        #region events and delegates

        public event MessageReceivedHandler<TReceived> MessageAvailable;
        #endregion

        #region properties

        protected ITorveZoLogger Logger;
        #endregion
        #region ctor

        public ObjectSerializer(Dictionary<int, Type> deserializationDictionary)
        {
            Logger = new NullWrapper();

            _deserializationDictionary = deserializationDictionary;
            _packetToRead = PacketType.Header;
            _header=new Header();
            // Inverting the map here lets GetIDFromType do a single lookup when serializing.
            _serializationDictionary = deserializationDictionary.ToDictionary(x => (x.Value), x => x.Key);
            _serializers = new Dictionary<Type, XmlSerializer>();
            _serializationStream = new MemoryStream();
        }
        /// <summary>
        /// Same setup as the other constructor, but log output goes to the given logger.
        /// </summary>
        public ObjectSerializer(ITorveZoLogger logger, Dictionary<int, Type> deserializationDictionary)
        {
            Logger = logger;

            _deserializationDictionary = deserializationDictionary;
            _packetToRead = PacketType.Header;
            _header = new Header();
            _serializationDictionary = deserializationDictionary.ToDictionary(x => (x.Value), x => x.Key);
            _serializers = new Dictionary<Type, XmlSerializer>();
            _serializationStream = new MemoryStream();
        }

        #endregion
        #region private methods

        /// <summary>
        /// Raises the event only when at least one handler is subscribed.
        /// </summary>
        private void OnMessageAvailable(TReceived data)
        {
            MessageReceivedHandler<TReceived> handler = MessageAvailable;
            if (handler != null)
            {
                MessageAvailable(data);
            }
        }

        #endregion
     
         #region IMessage
         
        //we need to know number of bytes we have to read based on previous readings

        public void Deserialize(Stream message)
        {
            // Read may return fewer bytes than asked, so the loop repeats until exactly
            // NextPacketLength bytes are read. A zero-byte read throws before the state flips, so
            // a retry still expects the same packet. For example, after a header announcing 120,
            // the next call reads 120 bytes.
            var buffer = new byte[NextPacketLength];
            var offset = 0;
            while (offset < buffer.Length)
            {
                var read = message.Read(buffer, offset, buffer.Length - offset);
                if (read == 0) throw new EndOfStreamException();
                offset += read;
            }

            if (_packetToRead == PacketType.Header)
            {
                DeserializeHeader(buffer);
                _packetToRead = PacketType.Message;
            }
            else
            {
                DeserializeMessage(buffer);
                _packetToRead = PacketType.Header;
            }
        }


        #endregion

        #region IMessageDeserializer<TReceived>

        /// <summary>
        /// Returns an instance with fresh read state that shares the same ID map; it uses the
        /// logger-free constructor, so it logs nothing.
        /// </summary>
        IMessageDeserializer<TReceived> IMessageDeserializer<TReceived>.GetNewInstance()
        {
            return new ObjectSerializer<TReceived>(_deserializationDictionary);
        }

        #endregion

        #region IMessageSerializer

        /// <summary>
        /// Returns 8 while a header is expected, otherwise the body length, which DeserializeHeader
        /// has already limited to 0–16 MiB.
        /// </summary>
        public int NextPacketLength
        {
            get
            {
                //messageType, length
                if (_packetToRead == PacketType.Header) return HeaderSize;
                return _header.BytesToReadNext;
            }
        }

        /// <summary>
        /// SerializeObject leaves an 8-byte gap and writes the XML after it; this method then
        /// rewinds and fills the gap with the length and the ID. On return the stream's Position is
        /// 8, not 0. An unmapped type throws here after the XML has already been written.
        /// </summary>
        public MemoryStream SerializeToStream<T>(T message)
        {
            var length = (int) SerializeObject(message);
            byte[] lenBytes = BitConverter.GetBytes(length);
            _serializationStream.Position = 0;
            _serializationStream.Write(lenBytes, 0, 4);
            var id = GetIDFromType(message.GetType());
            byte[] idBytes = BitConverter.GetBytes(id);
            _serializationStream.Write(idBytes, 0, 4);

            return _serializationStream;
        }

        /// <summary>
        /// Builds a fresh array with the same layout as SerializeToStream. For example, a 200-byte
        /// XML body gives a 208-byte array with 200 in bytes 0–3.
        /// </summary>
        public byte[] Serialize<T>(T data)
        {
            var bytes = SerializeObjectToByteArray(data);
            var output = new byte[HeaderSize + bytes.Length];
            var lenBytes = BitConverter.GetBytes(bytes.Count());

            lenBytes.CopyTo(output, 0);

            var idBytes = BitConverter.GetBytes(GetIDFromType(data.GetType()));

            idBytes.CopyTo(output, 4);

            bytes.CopyTo(output, HeaderSize);

            return output;
        }

        IMessageSerializer IMessageSerializer.GetNewInstance()
        {
            return new ObjectSerializer<TReceived>(_deserializationDictionary);
        }
        /// <summary>
        /// The caller must pass exactly one packet; a header array shorter than 8 bytes makes
        /// BitConverter.ToInt32 throw.
        /// </summary>
        public void Deserialize(byte[] message)
        {
            if (_packetToRead == PacketType.Header)
            {
                DeserializeHeader(message);
                _packetToRead = PacketType.Message;
            }
            else
            {
                DeserializeMessage(message);
                _packetToRead = PacketType.Header;
            }
        }

        #endregion

        #region Serialization

        private long SerializeObject<T>(T obj)
        {
            // Truncating to 8 discards bytes left over from a longer earlier message, so Length
            // minus 8 is exactly this message's XML size.
            _serializationStream.SetLength(HeaderSize);
            _serializationStream.Position = HeaderSize;

            XmlSerializer serializer = GetSerializer(obj.GetType());
            serializer.Serialize(_serializationStream, obj);
            return (_serializationStream.Length - HeaderSize);
        }

        #endregion

        #region Deserialization

        /// <summary>
        /// An out-of-range length throws before any state changes, so the caller does not flip
        /// _packetToRead and the instance still expects a header.
        /// </summary>
        private void DeserializeHeader(byte[] header)
        {
            var length = BitConverter.ToInt32(header, 0);
            if (length < 0 || length > MaxMessageSize)
            {
                throw new InvalidMessageException(string.Format("Invalid Mesage: message has invalid length {0}", length));
            }
            _header.BytesToReadNext = length;
            _header.MessageType = BitConverter.ToInt32(header, 4);
        }

        /// <summary>
        /// A body with an unmapped type ID is dropped without notice; the caller still flips back
        /// to expecting a header.
        /// </summary>
        private void DeserializeMessage(byte[] message)
        {
            Type type = GetTypeFromID(_header.MessageType);
            if (type != null)
            {
                DeserializeMessage(message, type);
            }
        }

        /// <summary>
        /// DTDs are prohibited and no resolver is set, so XML with a DOCTYPE fails. Any exception,
        /// including a bad cast or one thrown by an event handler, is caught and logged as Fatal
        /// rather than passed on.
        /// </summary>
        private void DeserializeMessage(Stream stream, Type type)
        {
            try
            {
                XmlSerializer deserializer = GetSerializer(type);

                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (var reader = XmlReader.Create(stream, settings))
                {
                    var result = deserializer.Deserialize(reader);
                    if (result != null)
                        OnMessageAvailable((TReceived) result);
                }
            }
            catch (Exception)
            {
                Logger.WriteToLog<ObjectSerializer<TReceived>>(LoggingLevel.Fatal, "StartReading() : Invalid Input Stream: unable to start reading");
            }
        }

        private void DeserializeMessage(byte[] message, Type type)
        {
            // This runs before the caller flips the state, so NextPacketLength is still the body
            // length. Surplus bytes are ignored: with a header of 100 and a 150-byte array, only
            // the first 100 bytes are parsed.
            var length = Math.Min(NextPacketLength, message.Length);
            try
            {
                using (var stream = new MemoryStream(message, 0, length))
                {
                    DeserializeMessage(stream, type);
                }
            }
            catch (Exception)
            {
                string msg = Encoding.ASCII.GetString(message, 0, length);
                Logger.WriteToLog<ObjectSerializer<TReceived>>(LoggingLevel.Fatal, "StartReading() : Invalid Input Stream: unable to start reading");
            }
        }

        private struct Header
        {
            public int BytesToReadNext;
            public int MessageType;
        }

        #endregion

        #region Dictionary

        private XmlSerializer GetSerializer(Type type)
        {
            XmlSerializer serializer;
            // The lock lets concurrent calls on one instance share the cache without corrupting
            // the dictionary.
            lock (_serializers)
            {
                if (!_serializers.TryGetValue(type, out serializer))
                {
                    serializer = new XmlSerializer(type);
                    _serializers.Add(type, serializer);
                }
            }
            return serializer;
        }

       private  Type GetTypeFromID(int typeID)
       {
            Type type;
            // Yields null for an unknown ID, which DeserializeMessage treats as a message to skip.
            _deserializationDictionary.TryGetValue(typeID, out type);
            return type;
        }

        private int GetIDFromType(Type type)
        {
            int result;
            // Unmapped types cannot be framed, so they are rejected with InvalidMessageException.
            if (!_serializationDictionary.TryGetValue(type, out result))
            {
                throw new InvalidMessageException(string.Format("Invalid Mesage: message has unknown type {0}", type.FullName));
            }
                return result ;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Uses its own stream, so Serialize does not disturb the shared _serializationStream.
        /// </summary>
        private byte[] SerializeObjectToByteArray<T>(T obj)
        {
            XmlSerializer serializer = GetSerializer(obj.GetType());

            byte[] result;
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, obj);
                result = stream.ToArray();
            }
            return result;
        }

        #endregion
    }
}

/*
 * Frames protobuf messages behind an 8-byte header and unpacks such frames. The header holds the
 * body length and a type ID, both as 4-byte integers from BitConverter. Serializing writes the
 * body past a reserved 8-byte gap in one shared stream, then writes the length and ID into that
 * gap. Deserializing is a two-state loop: the caller feeds NextPacketLength bytes, first the
 * header, which sets the length and type of the next read, then the body, which is decoded and
 * raised through MessageAvailable. The ID-to-type map given to the constructor drives both
 * directions, and its inverse is built for sending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using ProtoBuf;
using TorveZo.Logging;

namespace TorveZo.Core.Communication.Serializers
{
    /// <summary>
    /// This is an IMessegeSerializer implemented for protobuf communication
    /// </summary>
    /// <typeparam name="TReceived">The type of the received data structure</typeparam>
    public class ProtobufSerializer<TReceived> : IMessageSerializer, IMessageDeserializer<TReceived>
        where TReceived : class
    {
        private const int InitialBufferSize = 1024;
        private const int HeaderSize = 8;
        /// <summary>
        /// Header lengths below zero or above 16 * 1024 * 1024 = 16,777,216 bytes are rejected in
        /// DeserializeHeader.
        /// </summary>
        private const int MaxMessageSize = 16 * 1024 * 1024;
        /// <summary>
        /// Which half of a frame the next Deserialize call expects; it starts at Header and flips
        /// after each call that does not throw.
        /// </summary>
        private PacketType _packetToRead;
        /// <summary>
        /// Holds the length and type ID from the last header; being a struct field, its members are
        /// updated in place.
        /// </summary>
        private Header _header;
        private readonly Dictionary<int, Type> _deserializationDictionary;
        private readonly Dictionary<Type, int> _serializationDictionary;
        protected ITorveZoLogger Logger;

        /// <summary>
        /// Shared by both serialize methods: each call truncates it and rebuilds one frame, so a
        /// returned stream's content lasts only until the next serialize call.
        /// </summary>
        MemoryStream _serializationStream;
        /// <summary>
        /// An event to be fired upon a successful deserialization of a message.
        /// </summary>
        public event MessageReceivedHandler<TReceived> MessageAvailable;

        public ProtobufSerializer(Dictionary<int, Type> deserializationDictionary)
        {
            Logger = new NullWrapper();
            _deserializationDictionary = deserializationDictionary;
            _packetToRead = PacketType.Header;
            _header = new Header() { };
            // Inverts the map for sending; ToDictionary throws if two IDs map to the same type.
            _serializationDictionary = _deserializationDictionary.ToDictionary(x => x.Value, x => x.Key);
            _serializationStream = new MemoryStream();
        }
        
        public ProtobufSerializer(ITorveZoLogger logger, Dictionary<int, Type> deserializationDictionary)
        {
            Logger = logger;
            _deserializationDictionary = deserializationDictionary;
            _packetToRead = PacketType.Header;
            _header = new Header() { };
            _serializationDictionary = _deserializationDictionary.ToDictionary(x => x.Value, x => x.Key);
            _serializationStream = new MemoryStream();
        }

        private void OnMessageAvailable(TReceived data)
        {
            var handler = MessageAvailable;
            if (handler != null) MessageAvailable(data);
        }

        /// <summary>
        /// Informs the data-stream writer of the size of the next packet.
        /// </summary>
        public int NextPacketLength
        {
            // Gives 8 while a header is expected, otherwise the body length from the last header,
            // e.g. 20 after a header declaring 20 bytes.
            get { return _packetToRead == PacketType.Header ? HeaderSize : _header.BytesToReadNext; }
        }

        /// <summary> 
        ///   Writes The Given Struct into a Memory Stream 
        /// </summary> 
        public MemoryStream SerializeToStream<T>(T message)
        {
            // SerializeObject leaves the body from position 8 onward and returns its length; the
            // length and ID then overwrite bytes 0 to 7, so the stream comes back positioned at 8,
            // just past the header.
            var size = (int)SerializeObject(message);
            var sizebytes = BitConverter.GetBytes(size);
            _serializationStream.Position = 0;
            _serializationStream.Write(sizebytes, 0, 4);
            // Throws InvalidMessageException if the type is not in the map, after the body has
            // already been written.
            var typebytes = BitConverter.GetBytes(GetIDFromType(message.GetType()));
            _serializationStream.Write(typebytes, 0, 4);
            return _serializationStream;
        }

        /// <summary> 
        ///   Converts A Struct Into An Array Of Bytes
        /// </summary> 
        public Byte[] Serialize<T>(T message)
        {
            var size = (int)SerializeObject(message);
            byte[] sizebytes = BitConverter.GetBytes(size);
            _serializationStream.Position = 0;
            _serializationStream.Write(sizebytes, 0, 4);
            byte[] typebytes = BitConverter.GetBytes(GetIDFromType(message.GetType()));
            _serializationStream.Write(typebytes, 0, 4);
            // ToArray copies the whole frame regardless of position, e.g. a 20-byte body gives a
            // 28-byte array.
            return _serializationStream.ToArray();
        }
        /// <summary> 
        ///  Reads the next packet (header or message) from the stream.
        /// </summary> 
        /// <param name="message"> A Stream Containing The Next Packet.</param> 
        public void Deserialize(Stream message)
        {
            // Reads exactly as many bytes as the current state wants, so the stream must sit at a
            // frame boundary when reading begins.
            byte[] msg = ReadPacket(message, NextPacketLength);

            if (_packetToRead == PacketType.Header)
            {
                DeserializeHeader(msg);
                // The state only flips after a header passes the length check; a throw leaves it
                // expecting a header again.
                _packetToRead = PacketType.Message;
            }
            else
            {
                DeserializeMessage(msg);
                // Returns to the header state even when the body's type was unknown or decoding
                // failed, since those cases are skipped or logged without throwing.
                _packetToRead = PacketType.Header;
            }
        }
        /// <summary>
        /// Loops because Stream.Read may return fewer bytes than asked. If the source ends early,
        /// lengths up to 81920 give a full-size array with zeros at the end, while larger lengths
        /// give a shorter array.
        /// </summary>
        private static byte[] ReadPacket(Stream source, int length)
        {
            const int chunkSize = 81920;
            if (length <= chunkSize)
            {
                var packet = new byte[length];
                int offset = 0;
                while (offset < length)
                {
                    int count = source.Read(packet, offset, length - offset);
                    if (count <= 0) break;
                    offset += count;
                }
                return packet;
            }
            using (var buffer = new MemoryStream())
            {
                var chunk = new byte[chunkSize];
                int remaining = length;
                while (remaining > 0)
                {
                    // For example, a 100,000-byte body is read as 81,920 and then 18,080 bytes.
                    int read = source.Read(chunk, 0, Math.Min(chunkSize, remaining));
                    if (read <= 0) break;
                    buffer.Write(chunk, 0, read);
                    remaining -= read;
                }
                return buffer.ToArray();
            }
        }

        /// <summary>
        /// Same state machine as the stream overload, but the caller must pass arrays already split
        /// at NextPacketLength; a header array needs at least 8 bytes.
        /// </summary>
        public void Deserialize(Byte[] message)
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

        private void DeserializeHeader(Byte[] header)
        {
            // Both fields are read in the machine's byte order via BitConverter, matching how the
            // serialize methods write them.
            int length = BitConverter.ToInt32(header, 0);
            if (length < 0 || length > MaxMessageSize)
            {
                throw new InvalidMessageException(
                    string.Format("Invalid Mesage: header has invalid length {0}", length));
            }
            _header.BytesToReadNext = length;
            _header.MessageType = BitConverter.ToInt32(header, 4);
        }

        private void DeserializeMessage(Byte[] message)
        {
            // An ID missing from the map yields null, and the body is dropped without notice.
            Type type = GetTypeFromID(_header.MessageType);
            if (type != null)
            {
                DeserializeMessage(message, type);
            }
        }
        private void DeserializeMessage(Byte[] message, Type type)
        {
            // Called while the state is still Message, so NextPacketLength is the header's length;
            // e.g. a header of 20 with a 25-byte array decodes only the first 20 bytes.
            int length = Math.Min(NextPacketLength, message.Length);
            try
            {
                
                using (var stream = new MemoryStream(message, 0, length))
                {
                    var obj = ProtoBuf.Serializer.NonGeneric.Deserialize(type, stream);
                    if (obj != null)
                    {
                        // A failed cast here lands in the catch below like any decoding error.
                        OnMessageAvailable((TReceived)obj);
                    }
                }
            }
            catch (Exception)
            {
                String s = System.Text.Encoding.ASCII.GetString(message, 0, length);
                // Failures are logged at Warn and swallowed, so no exception reaches the caller.
                Logger.WriteToLog<ProtobufSerializer<TReceived>>(LoggingLevel.Warn, "StartReading() : Invalid Input Stream: unable to start reading");
            }
        }

        IMessageDeserializer<TReceived> IMessageDeserializer<TReceived>.GetNewInstance()
        {
            // The copy shares the type map but gets fresh header state and the one-argument
            // constructor's logger rather than this instance's.
            return new ProtobufSerializer<TReceived>(_deserializationDictionary);
        }

        IMessageSerializer IMessageSerializer.GetNewInstance()
        {
            return new ProtobufSerializer<TReceived>(_deserializationDictionary);
        }

        private long SerializeObject<T>(T obj)
        {
            // SetLength drops any earlier frame while keeping 8 bytes at the front for the header.
            _serializationStream.SetLength(HeaderSize);
            _serializationStream.Position = HeaderSize;
            ProtoBuf.Serializer.Serialize(_serializationStream, obj);
            // For example, a 20-byte body makes the stream 28 bytes long and returns 20.
            return _serializationStream.Length - HeaderSize;
        }

        private byte[] SerializeObjectToByteArray<T>(T obj)
        {
            byte[] res;
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.Serialize(ms, obj);
                res = ms.ToArray();
            }
            return res;
        }

        private Type GetTypeFromID(int typeID)
        {
            Type v;
            // TryGetValue leaves null for unknown IDs, which DeserializeMessage treats as a
            // message to skip.
            _deserializationDictionary.TryGetValue(typeID, out v);
            return v;
        }

        private int GetIDFromType(Type type)
        {
            int id;
            if (!_serializationDictionary.TryGetValue(type, out id))
            {
                throw new InvalidMessageException(
                    string.Format("Invalid Mesage: message has unknown type {0}", type.FullName));
            }
            return id;
        }

        private struct Header
        {
            /// <summary>
            /// Body length in bytes, already checked to lie between 0 and MaxMessageSize.
            /// </summary>
            public int BytesToReadNext;
            public int MessageType;
        }

        private enum PacketType
        {
            Header,
            Message
        }
    }
}

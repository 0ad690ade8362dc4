using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using ProtoBuf;
using TorveZo.Core.Communication;
using TorveZo.Core.Communication.Serializers;
using TorveZo.Core.Communication.Tcp;
using TorveZo.Core.Communication.Xml;
using Xunit;

namespace TorveZoCore.Tests
{
    [ProtoContract]
    public class Note
    {
        [ProtoMember(1)]
        public string Text { get; set; }
    }

    public class CommunicationTests
    {
        private static readonly Dictionary<int, Type> Types = new Dictionary<int, Type> { { 7, typeof(Note) } };

        private static IMessageSerializer NewSerializer(string kind)
        {
            if (kind == "xml") return new ObjectSerializer<Note>(Types);
            return new ProtobufSerializer<Note>(Types);
        }

        // Over TCP only: the named-pipe server asks for PipeTransmissionMode.Message, which Mono on Linux
        // refuses (PlatformNotSupportedException), so NamedPipeServer/NamedPipeClient can't run here.
        [Theory]
        [InlineData("xml")]
        [InlineData("protobuf")]
        public void TcpClientAndServerExchangeMessages(string kind)
        {
            var serverSerializer = NewSerializer(kind);
            var clientSerializer = NewSerializer(kind);
            var server = new TcpServer<Note, Note>(IPAddress.Loopback, 0, (IMessageDeserializer<Note>)serverSerializer, serverSerializer);
            server.Start();
            var client = new TcpClient<Note, Note>("127.0.0.1", server.Port, clientSerializer, (IMessageDeserializer<Note>)clientSerializer);

            // The request is longer than the channel's first read buffer (1024 bytes), which must grow.
            var request = new string('r', 5000);
            string received = null, answer = null;
            var answered = new ManualResetEventSlim();
            server.MessageReceived += (channel, note) =>
            {
                received = note.Text;
                channel.SendMessage(new Note { Text = "echo " + note.Text.Length });
            };
            client.MessageReceived += (channel, note) =>
            {
                answer = note.Text;
                answered.Set();
            };

            Assert.True(client.Connect());
            client.SendMessage(new Note { Text = request });
            Assert.True(answered.Wait(10000), "no answer from the server");
            Assert.Equal(request, received);
            Assert.Equal("echo 5000", answer);

            // A broadcast from the server reaches the connected client too.
            answered.Reset();
            server.SendMessage(new Note { Text = "to all" });
            Assert.True(answered.Wait(10000), "no broadcast from the server");
            Assert.Equal("to all", answer);
            Assert.Equal(1, server.NumberOfClients);

            client.Stop();
            server.Stop();
        }
    
        // The reader takes a header, then a body. A body of an unknown type id or one that doesn't parse
        // is dropped without an event, and the next packet is still read from its header.
        [Theory]
        [InlineData("xml")]
        [InlineData("protobuf")]
        public void DeserializerDropsBadMessagesAndKeepsReading(string kind)
        {
            var serializer = NewSerializer(kind);
            var deserializer = (IMessageDeserializer<Note>)serializer;
            var texts = new List<string>();
            deserializer.MessageAvailable += note => texts.Add(note.Text);

            byte[] good = serializer.Serialize(new Note { Text = "kept" });
            byte[] unknownType = (byte[])good.Clone();
            BitConverter.GetBytes(99).CopyTo(unknownType, 4);
            byte[] garbage = { 3, 0, 0, 0, 7, 0, 0, 0, 0xFF, 0xFF, 0xFF };
            foreach (var packet in new[] { unknownType, garbage, good })
            {
                deserializer.Deserialize(packet);
                Assert.Equal(BitConverter.ToInt32(packet, 0), deserializer.NextPacketLength);
                var body = new byte[packet.Length - 8];
                Array.Copy(packet, 8, body, 0, body.Length);
                deserializer.Deserialize(body);
                Assert.Equal(8, deserializer.NextPacketLength);
            }
            Assert.Equal(new[] { "kept" }, texts);

            Assert.ThrowsAny<Exception>(() => deserializer.Deserialize(BitConverter.GetBytes(-1L)));
            Assert.ThrowsAny<Exception>(() => serializer.Serialize("not registered"));
        }

        // A header announcing a body far beyond any message is refused before a buffer of that size is made.
        [Theory]
        [InlineData("xml")]
        [InlineData("protobuf")]
        public void DeserializerRefusesAHeaderOfAnOversizedLength(string kind)
        {
            var deserializer = (IMessageDeserializer<Note>)NewSerializer(kind);
            var header = new byte[8];
            BitConverter.GetBytes(int.MaxValue).CopyTo(header, 0);
            BitConverter.GetBytes(7).CopyTo(header, 4);
            Assert.ThrowsAny<Exception>(() => deserializer.Deserialize(header));
        }
}
}

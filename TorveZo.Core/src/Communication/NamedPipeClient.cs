/*
 * Connects to a named pipe on the local machine for two-way asynchronous I/O and hands the single
 * pipe stream to CreateChannel as both input and output. Connect blocks the caller until the
 * server accepts. ConnectAsync runs the same blocking connect and channel creation on a
 * thread-pool task. Both methods set IsConnected only after CreateChannel returns.
 */
using System.IO.Pipes;
using System.Threading.Tasks;

namespace TorveZo.Core.Communication
{
    /// <summary>
    /// Named Pipe Client
    /// </summary>
    /// <typeparam name="TReceive">Type of the message that will be read from the pipe</typeparam>
    /// <typeparam name="TSend">Type of the message that will be sent to the pipe</typeparam>
    public class NamedPipeClient<TReceive, TSend> : ClientBase<TReceive, TSend>
        where TReceive : class
        where TSend : class
    {
        /// <summary>
        /// The same name is used for every connection attempt.
        /// </summary>
        private readonly string _pipeName;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pipeName">The name of the pipe to connect to</param>
        /// <param name="serializer">The serialization algorithm to use when sending messages</param>
        /// <param name="deserializer">The deserialization algorithm to use when receiving messages</param>
        public NamedPipeClient(string pipeName, IMessageSerializer serializer, IMessageDeserializer<TReceive> deserializer)
            : base(serializer, deserializer)
        {
            _pipeName = pipeName;
        }


        /// <summary>
        /// Connects to the named pipe server
        /// </summary>
        /// <returns>True if a successful connection was made otherwise false</returns>
        public override bool Connect()
        {
            // "." names the local machine. PipeOptions.Asynchronous lets the channel's ReadAsync
            // loop wait without holding a thread.
            var streamConnection = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);

            //Create the channel on the client side too - otherwise messages go out but no msg received events are triggered
            streamConnection.Connect();
            // Because one stream serves both directions, the channel's reads and its locked writes
            // all act on this object.
            CreateChannel(streamConnection, streamConnection);
            // Set only after CreateChannel returns; until then SendMessage drops messages.
            IsConnected = true;
            return IsConnected;
        }

        /// <summary>
        /// Connects to the named pipe server as an asynchronous operation
        /// </summary>
        /// <returns>Returns a task representing the operation</returns>
        public async Task<bool> ConnectAsync()
        {
            var stream =
                new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);

            //connecting to pipe takes time but should only be done once
            var task = Task.Run(() => ConnectionStuffThatTakesTime(stream));
            // Awaiting rethrows any connect failure to the caller, and IsConnected is then left
            // unchanged.
            await task;

            IsConnected = true;
            return IsConnected;
        }

        /// <summary>
        /// Blocks its pool thread until the server accepts, because Connect without a timeout waits
        /// indefinitely.
        /// </summary>
        private void ConnectionStuffThatTakesTime(NamedPipeClientStream stream)
        {
            stream.Connect();
            CreateChannel(stream, stream);
        }
    }
}

/*
 * Wraps an input and an output stream as a message channel. A background loop asks the
 * deserializer how many bytes the next packet needs, grows the shared buffer if required, reads
 * exactly that many bytes and hands the buffer to the deserializer. Its MessageAvailable event is
 * relayed as MessageReceived. Sends either serialize a message into a MemoryStream or take raw
 * bytes, and write under a lock on the output stream. A failed read, a disposed stream or a broken
 * send disposes and nulls both streams, then raises ChannelClosed on a thread-pool task. Nothing
 * is received until StartReading is called, and StopReading or Shutdown cancels the loop.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TorveZo.Logging;

namespace TorveZo.Core.Communication
{
    /// <summary>
    /// Reads incoming data asynchronously from the input stream
    /// </summary>
    public class Channel<TReceive, TSend> : IChannel<TReceive, TSend>
        where TReceive : class
        where TSend : class
    {
        // Size of the buffer used to read the incoming message in bytes
        // The buffer may be increased to accomodate larger packets
        private const int InitialBufferSize = 1024;

        /// <summary>
        /// Used only by SendMessage(TSend); whatever MemoryStream it returns is written to the
        /// output stream unchanged.
        /// </summary>
        private readonly IMessageSerializer _serializer;
        /// <summary>
        /// Drives the read loop: NextPacketLength sets how many bytes each read must collect, and
        /// Deserialize turns a filled buffer into a message. Each constructor subscribes to its
        /// MessageAvailable event exactly once.
        /// </summary>
        private readonly IMessageDeserializer<TReceive> _deserializer;

        // Buffer used to read incoming messages - used to hold each complete packet
        private byte[] _buffer;

        // Stream that is read to receive messages to read them into the _buffer
        private Stream _inputStream;

        // Stream that is written to when messages are sent to the other end of the pipe
        private Stream _outputStream;

        /// <summary>
        /// Falls back to NullWrapper in the two constructors that take no logger, so calls to
        /// Logger never need a null check.
        /// </summary>
        protected ITorveZoLogger Logger;

        
        /// <summary>
        /// Hooking MessageAvailable here means every message the deserializer later produces
        /// reaches MessageReceived. Both streams may be the same object; NamedPipeClient passes one
        /// pipe stream for both.
        /// </summary>
        public Channel(Stream inputStream, Stream outputStream, IMessageSerializer serializer, IMessageDeserializer<TReceive> deserializer, ITorveZoLogger logger)
        {
            Logger = logger;
            _buffer = new byte[InitialBufferSize];
            _inputStream = inputStream;
            _outputStream = outputStream;

            _serializer = serializer;
            _deserializer = deserializer;
            _deserializer.MessageAvailable += DeserializerMessageAvailable;
        }


        public Channel(Stream inputStream, Stream outputStream, IMessageSerializer serializer, IMessageDeserializer<TReceive> deserializer)
        {
            Logger = new NullWrapper();
            _buffer = new byte[InitialBufferSize];
            _inputStream = inputStream;
            _outputStream = outputStream;

            _serializer = serializer;
            _deserializer = deserializer;
            _deserializer.MessageAvailable += DeserializerMessageAvailable;
        }

        /// <summary>
        /// bufferSize only sets the starting size, because CheckBufferLength still grows the buffer
        /// on demand. A size of 0 just forces a reallocation before the first read, while a
        /// negative size throws when the array is created.
        /// </summary>
        public Channel(Stream inputStream, Stream outputStream, IMessageSerializer serializer, IMessageDeserializer<TReceive> deserializer, int bufferSize)
        {
            Logger = new NullWrapper();
            _buffer = new byte[bufferSize];
            _inputStream = inputStream;
            _outputStream = outputStream;

            _serializer = serializer;
            _deserializer = deserializer;
            _deserializer.MessageAvailable += DeserializerMessageAvailable;
        }

        /// <summary>
        /// Channel closed event
        /// </summary>
        public event ChannelClosedHandler<TReceive, TSend> ChannelClosed;

        /// <summary>
        /// Message recevied event
        /// </summary>
        public event MessageReceivedHandler<TReceive, TSend> MessageReceived;

        // Used to stop reading the channel if it is no longer needed
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Prevents the channel from reading incoming messages
        /// </summary>
        public void StopReading()
        {
            // Calling this before StartReading does nothing, because no token source exists yet.
            if (_cancellationTokenSource == null) return;
            // The loop sees the cancellation at its next check. If the pending ReadAsync honours
            // the token, its exception is caught in ReadBytesAsync, which returns false, and the
            // loop then closes the channel.
            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Starts the channel reading in seperate task
        /// </summary>
        public void StartReading()
        {
            // The input stream is null when none was given or after CloseChannel has run. In
            // either case the method logs and throws InvalidStreamException, which
            // ClientBase.CreateChannel catches.
            if (_inputStream != null)
            {
                // Each call replaces the source, so StopReading cancels only the loop started most
                // recently.
                _cancellationTokenSource = new CancellationTokenSource();
                // Don't return a task because the channel will keep reading until the application exits
                Task.Run(() => ReadMessages(_cancellationTokenSource.Token));
            }
            else
            {
                Logger.WriteToLog<Channel<TReceive, TSend>>(LoggingLevel.ERROR, "StartReading() : Invalid Input Stream: unable to start reading");
                throw new InvalidStreamException("Invalid Input Stream: unable to start reading");
            }
        }

        /// <summary>
        /// Sends a message to the other end of the pipe
        /// </summary>
        /// <param name="message">The message to send</param>
        public void SendMessage(TSend message)
        {
            // InvalidStreamException from the write is rethrown so ClientBase.SendMessage can shut
            // the channel down. Any other failure, such as a serialization error, is only logged,
            // and the message is dropped.
            try
            {
                SendMessage(_serializer.Serialize(message));
            }
            catch (InvalidStreamException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.WriteToLog<Channel<TReceive, TSend>>(LoggingLevel.ERROR, "Sendmessage : " + ex.Message);
            }
            
        }

        /// <summary>
        /// Sends a message to the other end of the pipe
        /// </summary>
        /// <param name="stream">The data stream containing the message to send</param>
        public void SendMessage(MemoryStream stream)
        {
            // MemoryStream.WriteTo copies the stream's whole contents whatever its Position, so
            // the serializer does not need to rewind it.
            try
            {
                // Once CloseChannel has nulled the stream, every later send is a silent no-op.
                if (_outputStream == null) return;
                // Both raw-send overloads lock the same stream object, so frames written from
                // different threads are never interleaved.
                lock (_outputStream)
                {
                    // Write the serialized message to the output stream
                    stream.WriteTo(_outputStream);
                }
            }
            catch (NullReferenceException)
            {
                // No more output stream - connection is broken for some reason:
                //     connection failed
                //     connection closed
                //     server died
                //     etc.
                Logger.WriteToLog<Channel<TReceive, TSend>>(LoggingLevel.WARNING, "Output Stream is null - closing channel.");
                // Closing here also disposes the input stream, which ends the read loop, and
                // ChannelClosed is raised.
                CloseChannel();
            }
            catch (ObjectDisposedException)
            {
                // Stream was disposed already - nothing to do - close the channel to prevent more attempts to send messages
                Logger.WriteToLog<Channel<TReceive, TSend>>(LoggingLevel.WARNING, "Stream no longer valid - closing channel.");
                CloseChannel();
            }
            catch (Exception ex)
            {
                // Any other write error is converted to InvalidStreamException, and the channel is
                // left open for the caller to handle.
                Logger.WriteToLog<Channel<TReceive, TSend>>(LoggingLevel.ERROR, "SendMessage() : Output Stream: unable to send message. {0}:{1}.", ex.GetType(), ex.Message);
                throw new InvalidStreamException("Invalid Output Stream: unable to send message");
            }

        }

        /// <summary>
        /// Sends a message to the other end of the channel
        /// </summary>
        /// <param name="data">The message as a byte array</param>
        public void SendMessage(byte[] data)
        {
            try
            {
                // A null data array fails at data.Length with NullReferenceException, which the
                // handler below treats as a broken connection and closes the channel.
                if (_outputStream == null) return;
                lock (_outputStream)
                {
                    // Write the serialized message to the output stream
                    _outputStream.Write(data, 0, data.Length);
                }
            }
            catch (NullReferenceException)
            {
                // No more output stream - connection is broken for some reason:
                //     connection failed
                //     connection closed
                //     server died
                //     etc.
                Logger.WriteToLog<Channel<TReceive, TSend>>(LoggingLevel.WARNING, "Output Stream is null - closing channel.");
                CloseChannel();
            }
            catch (ObjectDisposedException)
            {
                // Stream was disposed already - nothing to do - close the channel to prevent more attempts to send messages
                Logger.WriteToLog<Channel<TReceive, TSend>>(LoggingLevel.WARNING, "Stream no longer valid - closing channel.");
                CloseChannel();
            }
            catch (Exception ex)
            {
                Logger.WriteToLog<Channel<TReceive, TSend>>(LoggingLevel.ERROR, "SendMessage() : Output Stream: unable to send message. {0}:{1}.", ex.GetType(), ex.Message);
                throw new InvalidStreamException("Invalid Output Stream: unable to send message");
            }
        }

        /// <summary>
        /// Shutdown the channel reading and close input and output streams
        /// </summary>
        public void Shutdown()
        {
            // Unlike CloseChannel, this leaves the fields set and raises no ChannelClosed event.
            // For that reason ClientBase.SendMessage calls its own closed handler after calling
            // Shutdown.
            StopReading();
            _inputStream?.Close();
            _outputStream?.Close();
        }

        /// <summary>
        /// The buffer only grows and never shrinks. For example, with a 1024-byte buffer and a next
        /// packet of 4096 bytes, a 4096-byte array replaces it, and later smaller packets reuse
        /// that array. The old contents are discarded, which is harmless because this runs before
        /// every read.
        /// </summary>
        private void CheckBufferLength(int lengthofMessage)
        {
            if (_buffer.Length < lengthofMessage)
            {
                Logger.WriteToLog<Channel<TReceive, TSend>>(LoggingLevel.WARNING, "Increasing message buffer size to {0}", lengthofMessage);
                _buffer = new byte[lengthofMessage];
            }
        }

        /// <summary>
        /// Reads the specified number of bytes from the input stream
        /// </summary>
        /// <param name="numBytes">The number of bytes to read</param>
        /// <param name="cancellationToken">Used to stop reading if the channel is no longer valid</param>
        /// <returns>true if the requested number of bytes were read and placed in 
        /// the buffer, false if the connection failed or was closed.</returns>
        private async Task<bool> ReadBytesAsync(int numBytes, CancellationToken cancellationToken)
        {
            // A zero-length request succeeds without touching the stream. Deserialize then
            // receives the buffer exactly as it was left.
            if (numBytes == 0) return true;
            var byteOffset = 0;
            try
            {
                int numBytesJustRead;
                do
                {
                    // ReadAsync may return fewer bytes than requested, so the loop accumulates
                    // them. Asking for 100 bytes and getting 60 then 40 moves numBytes 100→40→0
                    // and the offset 0→60→100. A return of 0 means end of stream and stops the
                    // loop early.
                    numBytesJustRead = await _inputStream.ReadAsync(_buffer, byteOffset, numBytes, cancellationToken);
                    numBytes -= numBytesJustRead;
                    byteOffset += numBytesJustRead;
                } while (numBytes > 0 && numBytesJustRead > 0);
            }
            catch (ObjectDisposedException)
            {
                // This happens when CloseChannel or Shutdown disposed the stream on another thread
                // while a read was pending.
                Logger.WriteToLog<Channel<TReceive, TSend>>(LoggingLevel.ERROR, "ReadBytesAsync() : Input Stream disposed, closing channel.");
                return false;
            }
            catch(Exception ex)
            {
                Logger.WriteToLog<Channel<TReceive, TSend>>(LoggingLevel.ERROR, "ReadBytesAsync() : Input Stream: unable to read message. {0}:{1}.", ex.GetType(), ex.Message);
                Logger.WriteToLog<Channel<TReceive, TSend>>(LoggingLevel.ERROR, "");
                return false;
            }
            // Returns true only when every requested byte arrived. A stream that ended mid-packet
            // leaves numBytes above zero, and the caller then closes the channel.
            return numBytes == 0;
        }

        /// <summary>
        /// Continually read messages from the stream passing each complete one to any interested parties
        /// </summary>
        /// <param name="cancellationToken">Used to stop reading if the channel is no longer valid</param>
        private async void ReadMessages(CancellationToken cancellationToken)
        {
            // Handles one packet per iteration. NextPacketLength is read twice, once to size the
            // buffer and once to read, so the deserializer must report the same value both times.
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    // Each message should start with the length of the serialized message (int)
                    //...but first we must check the buffer is the correct size to read the next packet
                    CheckBufferLength(_deserializer.NextPacketLength);

                    // Read from the channel into the buffer
                    // Channel will have been closed if read returns false
                    if (!await ReadBytesAsync(_deserializer.NextPacketLength, cancellationToken))
                    {
                        // A false result means the stream ended, failed or was cancelled, so the
                        // streams are released and listeners told before the loop exits.
                        CloseChannel();
                        break;
                    }

                    // Deserialize the data in the buffer - one complete message
                    _deserializer.Deserialize(_buffer);
                }
            }
            catch (Exception ex)
            {
                // An exception thrown by Deserialize also ends here, so one bad packet stops
                // reading and closes the channel.
                Logger.WriteToLog<Channel<TReceive, TSend>>(LoggingLevel.ERROR, "ReadMessages() : " + ex.Message);
                CloseChannel();
            }
        }

        private void OnMessageAvailable(TReceive data)
        {
            // Copying the delegate first means an unsubscribe on another thread between the null
            // check and the call cannot turn it into a null invoke.
            var handler = MessageReceived;
            handler?.Invoke(this, data);
        }

        private void OnChannelClosed()
        {
            var handler = ChannelClosed;
            handler?.Invoke(this);
        }

        /// <summary>
        /// Passes the deserialized message on with this channel as the sender, which ClientBase
        /// forwards to its own listeners.
        /// </summary>
        private void DeserializerMessageAvailable(TReceive message)
        {
            OnMessageAvailable(message);
        }

        private void CloseChannel()
        {
            // Nulling each stream after disposing it makes later sends no-ops and makes
            // StartReading throw. Every call queues ChannelClosed on the thread pool, even when
            // the streams were already closed, so the failing reader or sender does not wait for
            // the handlers.
            if (_inputStream != null)
            {
                _inputStream.Dispose();
                _inputStream = null;
            }
            if (_outputStream != null)
            {
                _outputStream.Dispose();
                _outputStream = null;
            }

            // Tell any interested parties that the channel has closed
            Task.Run(() => OnChannelClosed());
        }
    }
}

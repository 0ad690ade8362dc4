/*
 * Accepts clients over a named pipe on a background loop started by ServerBase.Start, passing each
 * connected pipe to CreateChannel as both its input and its output stream. A new pipe instance is
 * created after every connection, so several clients can be served at once.
 */
using System.IO.Pipes;
using System.Security.AccessControl;

namespace TorveZo.Core.Communication
{
    /// <summary>
    /// Server that uses named pipes to communicate.
    /// </summary>
    /// <typeparam name="TReceive">Type to receive</typeparam>
    /// <typeparam name="TSend">Type to send</typeparam>
    public class NamedPipeServer<TReceive, TSend> : ServerBase<TReceive, TSend> where TReceive : class where TSend : class
    {
        private readonly string _pipeName;

        public NamedPipeServer(string pipeName, IMessageSerializer serializer, IMessageDeserializer<TReceive> deserializer)
            : base(serializer, deserializer)
        {
            _pipeName = pipeName;
        }

        protected override void WaitForClients()
        {
            while (true)
            {
                // The token is checked only between connections, so cancellation does not
                // interrupt a WaitForConnection that is already blocking.
                if (CancellationToken.IsCancellationRequested)
                {
                    return;
                } 
                // Give all users access
                var pipeSecurity = new PipeSecurity();
                pipeSecurity.AddAccessRule(new PipeAccessRule("Everyone", PipeAccessRights.ReadWrite, AccessControlType.Allow));
                // Setup named-pipe
                var pipe = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, -1, PipeTransmissionMode.Message, PipeOptions.Asynchronous, 512, 512, pipeSecurity);
                pipe.WaitForConnection();
                CreateChannel(pipe, pipe);
            }
        }
    }
}

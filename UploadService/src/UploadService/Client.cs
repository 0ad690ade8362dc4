/*
 * Holds the per-connection state that CommunicationManager keeps for each accepted socket. The
 * 1024-byte buffer is filled by each asynchronous receive and then fed to the client's own
 * GenericParser, which keeps partial input between reads. State is set to Closed by Stop. While
 * IsSending is true, the send thread leaves this client's queue alone.
 */
namespace UploadService
{
    using System;
    using System.Net.Sockets;
    using UploadServiceCommon.Parsers;

    public class Client
    {
        private Socket mSocket;
        private byte[] mReceiveBuffer;
        private GenericParser mParser;
        private ClientState mState;
        private bool mIsSending;

        public enum ClientState
        {
            AlreadySetup,
            Closed
        }

        public Client(Socket socket)
        {
            // The socket is the key in the manager's client table and the target of every receive
            // and send, so a null one is refused here.
            if (socket == null) throw new Exception("Socket cannot be null");

            mSocket = socket;
            mReceiveBuffer = new byte[1024];
            mParser = new GenericParser();
            mState = ClientState.AlreadySetup;
        }

        public Socket Socket
        {
            get { return mSocket; }
        }
        public byte[] ReceiveBuffer
        {
            get { return mReceiveBuffer; }
        }
        public ClientState State
        {
            get { return mState; }
            set { mState = value; }
        }
        public GenericParser Parser
        {
            get { return mParser; }
        }
        public bool IsSending
        {
            get { return mIsSending; }
            set { mIsSending = value; }
        }
    }
}

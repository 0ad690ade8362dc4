/*
 * Per-connection state for one TCP peer: the TcpClient, a 1024-byte receive buffer, a name, a
 * lifecycle state and a sending flag. Each Server owns its own GenericParser, so partially
 * received commands from one connection never mix with another's.
 */
using System;
using System.Net.Sockets;
using UploadServiceCommon.Parsers;

namespace UploadServiceCommon.Service {
    public class Server {
        private TcpClient mClient;
        private byte[] mReceiveBuffer;
        private GenericParser mParser;
        private ServerState mState;
        private bool mIsSending;
        private string mName = "";

        public enum ServerState {
            Connecting,
            Connected,
            Disconnecting,
            Closed
        }

        public Server(TcpClient client, string name) {
            mClient = client;
            if (mClient == null) {
                throw new Exception("TcpClient cannot be null");
            }
            mReceiveBuffer = new byte[1024];
            mParser = new GenericParser();
            // New connections start in Connecting, and the State setter accepts any value, so
            // callers drive the lifecycle themselves.
            mState = ServerState.Connecting;
            mName = name;
        }

        public TcpClient TcpClient {
            get {
                return mClient;
            }
        }

        public byte[] ReceiveBuffer {
            get {
                return mReceiveBuffer;
            }
        }

        public ServerState State {
            get {
                return mState;
            }
            set {
                mState = value;
            }
        }

        public string Name {
            get {
                return mName;
            }
        }

        public GenericParser Parser {
            get {
                return mParser;
            }
        }

        public bool IsSending {
            get {
                return mIsSending;
            }
            set {
                mIsSending = value;
            }
        }
    }
}

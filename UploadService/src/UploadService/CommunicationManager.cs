/*
 * Runs a TCP server on the loopback address. It accepts connections, keeps one Client per socket,
 * parses incoming bytes into commands for IncomingCommunication subscribers and sends queued
 * commands back. Accepts chain through SocketIncoming, which calls SetupConnection to register the
 * socket, queue the Info command and start the receive loop in SocketReceive. Outgoing commands go
 * into a per-client queue under mSendLockObject; a dedicated thread hands at most one item per
 * client per pass to BeginSend, and clientSendComplete clears IsSending. Where both locks are
 * held, mClients is taken before mSendLockObject.
 */
namespace UploadService
{
    using System;
    using System.Text;
    using System.Threading;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Diagnostics;

    public class CommunicationManager
    {
        /// <summary>
        /// Volatile because the send thread reads it on every pass and inside its loops; Start sets
        /// it and Stop clears it, which ends SendQueueThread.
        /// </summary>
        private volatile bool mRunning;
        /// <summary>
        /// Guards mTcpServer between the accept callback and Stop, so Stop cannot null the listener
        /// while SocketIncoming is using it.
        /// </summary>
        Object mTcpServerLock = new Object();
        TcpListener mTcpServer;
        Encoding mEncoding = new UTF8Encoding();
        /// <summary>
        /// Client table keyed by socket; the dictionary itself is the lock object for every access,
        /// and receive callbacks find their client here by the socket passed as state.
        /// </summary>
        Dictionary<Socket, Client> mClients = new Dictionary<Socket, Client>();
        Thread mSendThread;
        Object mSendLockObject = new Object();
        /// <summary>
        /// One FIFO queue per client, created on first send, so each client's commands go out in
        /// the order they were queued; RemoveClient drops the queue together with the client.
        /// </summary>
        Dictionary<Client, Queue<SendQueueItem>> mSendQueue = new Dictionary<Client, Queue<SendQueueItem>>();
        /// <summary>
        /// Built once in the constructor and queued to every new connection as its first outgoing
        /// message.
        /// </summary>
        UploadServiceCommon.Parsers.Command mVersionCommand;

        /// <summary>
        /// Fills the Info reply with the entry assembly's name and version, the time this manager
        /// was constructed and a protocol version string, then freezes it before it is shared.
        /// </summary>
        public CommunicationManager()
        {
            mVersionCommand = new UploadServiceCommon.Parsers.Command();
            mVersionCommand.CommandText = "Info";
            mVersionCommand.PrimaryScope.Commands.AddCmdScopeChild("ServiceName", new UploadServiceCommon.Parsers.CommandScope() { Text = System.Reflection.Assembly.GetEntryAssembly().GetName().Name });
            mVersionCommand.PrimaryScope.Commands.AddCmdScopeChild("ServiceVersion", new UploadServiceCommon.Parsers.CommandScope() { Text = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString() });
            mVersionCommand.PrimaryScope.Commands.AddCmdScopeChild("ServiceStarted", new UploadServiceCommon.Parsers.CommandScope() { Text = DateTime.Now.ToString() });
            mVersionCommand.PrimaryScope.Commands.AddCmdScopeChild("ProtocalVersion", new UploadServiceCommon.Parsers.CommandScope() { Text = "1.0" });
            mVersionCommand.Freeze();
        }

        public void Start()
        {
            // A second Start while running does nothing.
            if (mRunning)
                return;

            // Listening only on the loopback address means only processes on this machine can
            // connect.
            mTcpServer = new TcpListener(IPAddress.Loopback, 12922);
            mTcpServer.Start();
            mTcpServer.BeginAcceptSocket(SocketIncoming, null);

            mSendThread = new Thread(SendQueueThread);
            // Set before the thread starts, because SendQueueThread exits as soon as it finds
            // mRunning false.
            mRunning = true;
            mSendThread.Name = "Send Queue Thread";
            mSendThread.Priority = ThreadPriority.Normal;
            mSendThread.Start();
        }

        /// <summary>
        /// Clears mRunning first so the send thread stops at its next check, then empties the
        /// queues and waits for the thread. Clients are closed next and the listener last.
        /// </summary>
        public void Stop()
        {
            mRunning = false;

            lock (mSendLockObject)
                mSendQueue.Clear();

            if (mSendThread != null)
            {
                // Waits up to 5000 ms for the thread to return, and aborts it otherwise.
                if (!mSendThread.Join(5000))
                    mSendThread.Abort();
                mSendThread = null;
            }

            lock (mClients)
            {
                foreach (var kvp in mClients)
                {
                    // Marking each Client Closed makes SendToClient and the send thread skip it
                    // from now on.
                    if (kvp.Key.Connected)
                        kvp.Key.Close();
                    kvp.Value.State = Client.ClientState.Closed;
                }
                mClients.Clear();
            }

            // Taking the lock lets a running accept callback finish first; any later
            // SocketIncoming sees the null listener and returns without posting another accept.
            lock (mTcpServerLock)
            {
                mTcpServer.Stop();
                mTcpServer = null;
            }
        }

        /// <summary>
        /// Queues a command to be sent to the client.
        /// </summary>
        /// <param name="client">The client.</param>
        /// <param name="cmd">The cmd.</param>
        /// <exception cref="System.Exception">
        /// Thrown when the command or the client is null.
        /// </exception>
        public void SendToClient(Client client, UploadServiceCommon.Parsers.Command cmd)
        {
            if (cmd == null)
                throw new Exception("Cannot send null command");
            // The command is frozen before the client is checked, so it is frozen even when the
            // call then throws.
            cmd.Freeze();

            if (client == null)
                throw new Exception("Cannot send to null client");

            // A client that is Closed or no longer connected is skipped without an exception and
            // nothing is queued.
            if (client.State == Client.ClientState.Closed || client.Socket == null || !client.Socket.Connected)
                return;

            lock (mSendLockObject)
            {
                Queue<SendQueueItem> queue = null;
                // The client's queue is created on first use, so there is one queue per client.
                if (!mSendQueue.TryGetValue(client, out queue))
                    mSendQueue[client] = queue = new Queue<SendQueueItem>();
                queue.Enqueue(new SendQueueItem(client, cmd));
            }
        }

        /// <summary>
        /// Queues cmd to every registered client. The wait for mClients is at most 500 ms; if it
        /// times out, nothing is queued and no error is raised.
        /// </summary>
        public void Broadcast(UploadServiceCommon.Parsers.Command cmd)
        {
            if (cmd == null)
                throw new Exception("Cannot send null command");
            cmd.Freeze();

            if (Monitor.TryEnter(mClients, 500))
            {
                try
                {
                    foreach (var c in mClients.Values)
                        SendToClient(c, cmd);
                }
                finally
                {
                    Monitor.Exit(mClients);
                }
            }
        }

        /// <summary>
        /// Works like Broadcast but skips the one client equal by reference to ignored; a null
        /// ignored skips none.
        /// </summary>
        public void BroadcastOthers(UploadServiceCommon.Parsers.Command cmd, Client ignored)
        {
            if (cmd == null)
                throw new Exception("Cannot send null command");
            cmd.Freeze();

            if (Monitor.TryEnter(mClients, 500))
            {
                try
                {
                    foreach (var c in mClients.Values)
                    {
                        if (c != ignored)
                            SendToClient(c, cmd);
                    }
                }
                finally
                {
                    Monitor.Exit(mClients);
                }
            }
        }

        /// <summary>
        /// Accept callback: it completes the accept and registers the socket. A failed accept is
        /// written to Trace, and the next accept is still posted, so one bad connection does not
        /// end the accept loop.
        /// </summary>
        private void SocketIncoming(IAsyncResult ar)
        {
            lock (mTcpServerLock)
            {
                try
                {
                    // Stop sets the listener to null under this same lock; returning here ends the
                    // accept chain.
                    if (mTcpServer == null)
                        return;

                    SetupConnection(mTcpServer.EndAcceptSocket(ar));
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e.ToString());
                }

                mTcpServer.BeginAcceptSocket(SocketIncoming, null);
            }
        }

        /// <summary>
        /// Adds a Client unless the socket is already known and queues the Info command as its
        /// first message. It then starts the first receive, passing the socket as state so
        /// SocketReceive can find the client again.
        /// </summary>
        private void SetupConnection(Socket socket)
        {
            Client client;
            lock (mClients)
            {
                if (!mClients.ContainsKey(socket))
                    mClients.Add(socket, new Client(socket));
                client = mClients[socket];
            }
            SendToClient(client, mVersionCommand);
            socket.BeginReceive(client.ReceiveBuffer, 0, client.ReceiveBuffer.Length, SocketFlags.None, SocketReceive, socket);
        }

        public event CommunicationEventHandler IncomingCommunication;

        /// <summary>
        /// All handlers get the same event args object, and each is called on its own with its
        /// exception swallowed, so one failing subscriber stops neither the others nor the receive
        /// loop. This runs on the receive callback, so the next receive for the client is posted
        /// only after every handler returns.
        /// </summary>
        protected virtual void OnIncomingCommunication(Client client, UploadServiceCommon.Parsers.Command cmd)
        {
            if (IncomingCommunication != null)
            {
                CommunicationEventArgs e = new CommunicationEventArgs(client, cmd);
                foreach (CommunicationEventHandler h in IncomingCommunication.GetInvocationList())
                {
                    try
                    {
                        h.Invoke(this, e);
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Removes the client and its send queue if still registered, then closes the socket either
        /// way; a second call for the same socket finds no entry and only closes it again.
        /// </summary>
        private void RemoveClient(Socket socket)
        {
            lock (mClients)
            {
                // The client's send queue is removed with it, under mSendLockObject taken inside
                // mClients as Broadcast does, so no queue is left behind for a gone client.
                if (mClients.ContainsKey(socket))
                {
                    lock (mSendLockObject)
                        mSendQueue.Remove(mClients[socket]);
                    mClients.Remove(socket);
                }
            }
            socket.Close();
        }

        /// <summary>
        /// Under mSendLockObject, each pass takes at most the head item of every queue whose client
        /// has no send in flight, and it empties the queues of closed or disconnected clients. The
        /// items are sent after the lock is released, so callers of SendToClient are not held up by
        /// BeginSend. The thread sleeps 100 ms after a pass unless some queue held more than one
        /// item.
        /// </summary>
        private void SendQueueThread()
        {
            // Reused on every pass and cleared after the items are sent.
            List<SendQueueItem> sendingItems = new List<SendQueueItem>();
            while (mRunning)
            {
                bool sleep = true;

                lock (mSendLockObject)
                {
                    foreach (var s in mSendQueue.Values)
                    {
                        if (!mRunning)
                            return;

                        if (s.Count == 0)
                            continue;
                        // With two or more items, work remains after this pass, so the loop runs
                        // again without sleeping.
                        if (s.Count > 1)
                            sleep = false;

                        SendQueueItem item = s.Peek();
                        // A dead client's queue is only emptied here; RemoveClient is what removes
                        // it from the table.
                        if (item.Client.State == Client.ClientState.Closed
                            || !item.Client.Socket.Connected)
                        {
                            s.Clear();
                            continue;
                        }
                        // Only the head is taken, and only while no send is pending, so each
                        // client has at most one send outstanding and its commands stay in order.
                        if (!item.Client.IsSending)
                            sendingItems.Add(s.Dequeue());
                    }
                }

                foreach (var item in sendingItems)
                {
                    try
                    {
                        if (!mRunning)
                            return;

                        Client client = item.Client;
                        UploadServiceCommon.Parsers.Command cmd = item.Command;
                        // Set before BeginSend so the next pass picks nothing more for this
                        // client; clientSendComplete or the error paths below clear it.
                        client.IsSending = true;
                        // The client's own parser turns the command data into the bytes that are
                        // sent.
                        byte[] buffer = client.Parser.GetBytes(cmd.Data);

                        SocketError err;
                        client.Socket.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, out err, clientSendComplete, item);

                        // This BeginSend overload reports a failed start through err, and the flag
                        // is cleared so the client is not left marked busy.
                        if (err != SocketError.Success)
                            item.Client.IsSending = false;
                    }
                    catch
                    {
                        // Any exception also clears the flag; the item was already dequeued, so it
                        // is not sent.
                        item.Client.IsSending = false;
                    }
                }
                sendingItems.Clear();

                if (sleep)
                    Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Send completion: an EndSend error is ignored and IsSending is cleared either way, which
        /// lets the send thread pick this client's next item on its next pass.
        /// </summary>
        private void clientSendComplete(IAsyncResult ar)
        {
            SendQueueItem item = (SendQueueItem)ar.AsyncState;
            try
            {
                item.Client.Socket.EndSend(ar);
            }
            catch (Exception) { }
            item.Client.IsSending = false;
        }

        /// <summary>
        /// Receive callback, with the socket as state. A lost connection, a socket error or a
        /// zero-byte read removes the client. Otherwise each complete command the parser yields
        /// goes to the subscribers, and a parse exception is answered with an UnknownParseError
        /// command carrying its message. The next receive is then posted, so the loop runs until
        /// the client is removed.
        /// </summary>
        private void SocketReceive(IAsyncResult ar)
        {
            Socket socket = (Socket)ar.AsyncState;

            SocketError err;
            int read;
            try
            {
                read = socket.EndReceive(ar, out err);
            }
            catch (ObjectDisposedException)
            {
                // Stop closed the socket while this receive was pending.
                RemoveClient(socket);
                return;
            }

            // A read of 0 bytes means the peer has closed its side of the connection.
            if (!socket.Connected || err != SocketError.Success || read == 0)
            {
                RemoveClient(socket);
                return;
            }

            Client client;
            lock (mClients)
            {
                // The client may already have been removed by Stop or RemoveClient; then no
                // further receive is posted.
                if (!mClients.TryGetValue(socket, out client))
                    return;
            }

            if (client == null)
                return;

            try
            {
                // Only the first read bytes of the buffer are new data, because the same buffer is
                // reused for every receive of this client.
                var cmd = client.Parser.Feed(client.ReceiveBuffer, read);
                while (cmd != null)
                {
                    OnIncomingCommunication(client, cmd);
                    // One read can hold several commands; the parser keeps the rest, fed out here.
                    cmd = client.Parser.Feed(client.ReceiveBuffer, 0);
                }
            }
            catch (Exception e)
            {
                // A parse failure is reported back to the same client instead of closing the
                // connection, and receiving continues below.
                UploadServiceCommon.Parsers.Command cmd = new UploadServiceCommon.Parsers.Command();
                cmd.CommandText = "UnknownParseError";
                cmd.PrimaryScope.Commands.AddCmdScopeChild("Msg", new UploadServiceCommon.Parsers.CommandScope() { Text = e.Message });
                SendToClient(client, cmd);
            }

            try
            {
                // Posted only after parsing is done, because this receive fills the same buffer
                // again.
                socket.BeginReceive(client.ReceiveBuffer, 0, client.ReceiveBuffer.Length, SocketFlags.None, SocketReceive, socket);
            }
            catch
            {
                // If the socket was closed in the meantime, BeginReceive throws and the client is
                // removed.
                RemoveClient(socket);
            }
        }

        /// <summary>
        /// Pairs a command with its target client; the send callback gets the item as its state and
        /// reaches the socket and the IsSending flag through it.
        /// </summary>
        private class SendQueueItem
        {
            private Client mClient;
            private UploadServiceCommon.Parsers.Command mCommand;

            public SendQueueItem(Client client, UploadServiceCommon.Parsers.Command command)
            {
                mClient = client;
                mCommand = command;
            }

            public Client Client
            {
                get { return mClient; }
            }

            public UploadServiceCommon.Parsers.Command Command
            {
                get { return mCommand; }
            }
        }

    }

    public delegate void CommunicationEventHandler(
        object sender, CommunicationEventArgs e);

    /// <summary>
    /// Passes the client that sent a command, together with the parsed command, to
    /// IncomingCommunication handlers.
    /// </summary>
    public class CommunicationEventArgs : EventArgs
    {
        private Client mClient;
        private UploadServiceCommon.Parsers.Command mCommand;

        public CommunicationEventArgs(Client client, UploadServiceCommon.Parsers.Command cmd)
        {
            mClient = client;
            mCommand = cmd;
        }

        public Client Client
        {
            get { return mClient; }
        }

        public UploadServiceCommon.Parsers.Command Command
        {
            get { return mCommand; }
        }
    }
}

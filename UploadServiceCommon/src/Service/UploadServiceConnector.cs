/*
 * Keeps outgoing TCP connections to servers, queues commands per server and sends them from one
 * background thread. It raises events when a server connects, disconnects or sends a command.
 * ConectToServer registers a Server, starts the send thread if it is not running, and connects
 * asynchronously; SocketIncoming then starts the receive loop in SocketReceive, which feeds bytes
 * to the server's Parser. SendToServer enqueues under mSendLockObject, and SendQueueThread takes
 * an item only for a server whose IsSending flag is clear; serverSendComplete clears that flag, so
 * each server has one send in flight. StopServer and Shutdown close sockets, drop queues and stop
 * the thread once no servers remain.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UploadServiceCommon.Parsers;

namespace UploadServiceCommon.Service
{
public class UploadServiceConnector
{

    public UploadServiceConnector()
    {
        
    }

    /// <summary>
    /// Guards mSendQueue. mServers is locked on the list itself, and mSendThread is changed under
    /// that lock too.
    /// </summary>
    private object mSendLockObject = new object();
    /// <summary>
    /// Holds a FIFO queue per server. SendToServer creates it on first use, StopServer removes it,
    /// and Shutdown clears all of them.
    /// </summary>
    private Dictionary<Server, Queue<SendQueueItem>> mSendQueue = new Dictionary<Server, Queue<SendQueueItem>>();
    /// <summary>
    /// Volatile because the send thread reads it while callers write it. Setting it to false makes
    /// SendQueueThread return at its next check.
    /// </summary>
    private volatile bool mRunning = false;
    private Thread mSendThread = null;
    private List<Server> mServers = new List<Server>();

    /// <summary>
    /// mRunning is cleared first so the send thread exits. Disconnected is raised only after the
    /// mServers lock is released, so handlers do not run while holding it. The send thread gets one
    /// second to finish before it is aborted.
    /// </summary>
    public void Shutdown()
    {
        mRunning = false;

        lock (mSendLockObject)
        {
            mSendQueue.Clear();
        }

        var disconnectedServers = new List<Server>();

        lock (mServers)
        {
            // Close and disconnect the server connection
            foreach (var server in mServers)
            {
                server.State = Server.ServerState.Disconnecting;
                server.TcpClient.Close();
                disconnectedServers.Add(server);
            }

            mServers.Clear();

            if (mSendThread != null)
            {
                if (!mSendThread.Join(1000))
                {
                    mSendThread.Abort();
                }

                mSendThread = null;
            }
        }

        // Post the disconnected events
        if (disconnectedServers.Count > 0)
        {
            foreach (var server in disconnectedServers)
            {
                OnDisconnected(server);
            }
        }
    }

    public Server ConectToServer(IPAddress address, int port)
    {
        return StartServer(address, port);
    }

    private Server StartServer(IPAddress address, int port)
    {
        // The TcpClient is not connected yet; the server stays in its initial state until
        // SocketIncoming sets Connected.
        Server server = new Server(new TcpClient(), address.ToString());

        // Add the server to the lists and start the connection
        lock (mServers)
        {
            mServers.Add(server);

            // Checking and setting mRunning under the mServers lock means only one send thread is
            // started, however many servers connect.
            if (!mRunning)
            {
                mRunning = true;
                mSendThread = new Thread(SendQueueThread);
                mSendThread.Name = "Send Queue Thread";
                mSendThread.Priority = ThreadPriority.Normal;
                mSendThread.Start();
            }
        }
        // Returns before the connection completes. Commands sent before SocketIncoming runs are
        // dropped by SendToServer's Connected check.
        server.TcpClient.BeginConnect(address, port, SocketIncoming, server);

        return server;
    }

    /// <summary>
    /// Errors while closing are ignored. Disconnected is raised on every call, even for a server
    /// that was already removed, so calling this twice raises it twice. Stopping the last server
    /// also stops the send thread.
    /// </summary>
    public void StopServer(Server server)
    {
        if (server == null || server.TcpClient == null)
        {
            throw new Exception("Invalid Server Object");
        }

        try
        {
            server.State = Server.ServerState.Disconnecting;
            server.TcpClient.Close();
        }
        catch { }

        lock (mSendLockObject)
        {
            if (mSendQueue.ContainsKey(server))
            {
                mSendQueue.Remove(server);
            }
        }

        lock (mServers)
        {
            if (mServers.Contains(server))
            {
                mServers.Remove(server);
            }

            if (mServers.Count == 0)
            {
                mRunning = false;
                if (mSendThread != null)
                {
                    if (!mSendThread.Join(1000))
                    {
                        mSendThread.Abort();
                    }

                    mSendThread = null;
                }
            }
        }

        OnDisconnected(server);
    }

    /// <summary>
    /// This event will be raised when a client (server) connects; the server is the sender
    /// </summary>
    public event EventHandler Connected;
    /// <summary>
    /// Event raiser for when a client(server) connects
    /// </summary>
    /// <param name="s">Client that connected</param>
    private void OnConnected(Server s)
    {
        // Each handler is called on its own, so one that throws does not keep the rest from
        // running. The sender is the Server.
        try
        {
            if (this.Connected != null)
            {
                EventArgs args = EventArgs.Empty;
                Delegate[] list = this.Connected.GetInvocationList();

                foreach (EventHandler handler in list)
                {
                    try
                    {
                        handler(s, args);
                    }
                    catch { /* consume it */ }
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// This event will be raised when a client (server) disconnects; the server is the sender
    /// </summary>
    public event EventHandler Disconnected;
    /// <summary>
    /// Event raiser for when a client(server) disconnects
    /// </summary>
    /// <param name="s">Client that disconnected</param>
    private void OnDisconnected(Server s)
    {
        try
        {
            if (this.Disconnected != null)
            {
                EventArgs args = EventArgs.Empty;
                Delegate[] list = this.Disconnected.GetInvocationList();

                foreach (EventHandler handler in list)
                {
                    try
                    {
                        handler(s, args);
                    }
                    catch { /* consume it */ }
                }
            }
        }
        catch { }
    }


    /// <summary>
    /// This event will be raised when communication is sent from a client
    /// </summary>
    public event CommunicationEventHandler IncomingCommunication;
    /// <summary>
    /// Event raiser for when a client(server) sends data.
    /// </summary>
    /// <param name="client">The server sending the communication</param>
    /// <param name="cmd">Received Command Object</param>
    protected virtual void OnIncomingCommunication(Server client, Command cmd)
    {
        // Unlike Connected and Disconnected, the sender here is the connector, and the server
        // travels in the args.
        if (this.IncomingCommunication != null)
        {
            CommunicationEventArgs args = new CommunicationEventArgs(client, cmd);
            Delegate[] list = this.IncomingCommunication.GetInvocationList();

            foreach (CommunicationEventHandler handler in list)
            {
                try
                {
                    handler(this, args);
                }
                catch (Exception) { /* consume it */ }
            }
        }
    }

    /// <summary>
    /// Sends a command to a specific server
    /// </summary>
    /// <param name="client">Client to send the data to</param>
    /// <param name="cmd">Command to send to the client</param>
    public void SendToServer(Server client, Command cmd)
    {
        if (cmd == null)
        {
            throw new Exception("Cannot send null command");
        }
        // Freeze runs before the client checks, so the command is frozen even when it is then
        // dropped.
        cmd.Freeze();

        if (client == null)
        {
            throw new Exception("Cannot send to null client");
        }
        // Commands for a closed or unconnected server are dropped silently rather than queued.
        if (client.State == Server.ServerState.Closed || client.TcpClient == null || !client.TcpClient.Connected)
        {
            return;
        }

        lock (mSendLockObject)
        {
            Queue<SendQueueItem> toSend = null;

            if (!mSendQueue.TryGetValue(client, out toSend))
            {
                mSendQueue[client] = toSend = new Queue<SendQueueItem>();
            }

            toSend.Enqueue(new SendQueueItem(client, cmd));
        }
    }

    /// <summary>
    /// Loops while mRunning is true. Each pass takes at most one ready item per server under the
    /// lock, then sends them outside the lock.
    /// </summary>
    private void SendQueueThread()
    {
        List<SendQueueItem> toSend = new List<SendQueueItem>();

        while (mRunning)
        {
            // Stays true unless some queue held more than one item. A queue of 3 items therefore
            // sends one and starts the next pass right away, without the 100 ms pause.
            bool sleep = true;

            lock (mSendLockObject)
            {
                foreach (var queue in mSendQueue.Values)
                {
                    if (!mRunning) { return; }

                    // Check to see if there is anything in the queue
                    if (queue.Count == 0) { continue; }

                    if (queue.Count > 1)
                    {
                        sleep = false;
                    }
                    var item = queue.Peek();
                    // A closed or disconnected server loses its whole backlog here.
                    if (item.Server.State == Server.ServerState.Closed || !item.Server.TcpClient.Connected)
                    {
                        queue.Clear();
                    }
                    else
                    {
                        // While the previous send is still pending, the item stays at the head of
                        // the queue for a later pass.
                        if (!item.Server.IsSending)
                        {
                            toSend.Add(queue.Dequeue());
                        }
                    }
                }
            } // End Lock

            // Loop through all the client communications to send
            foreach (var item in toSend)
            {
                try
                {
                    if (!mRunning) { return; }

                    var client = item.Server;
                    var command = item.Command;

                    // Set before BeginSend so later passes skip this server until
                    // serverSendComplete clears the flag.
                    client.IsSending = true;
                    var msgToSend = client.Parser.GetBytes(command.Data);

                    SocketError error;
                    client.TcpClient.Client.BeginSend(msgToSend, 0, msgToSend.Length,
                        SocketFlags.None, out error, serverSendComplete, item);

                    // On an immediate error the flag is cleared here, so the next queued command
                    // for this server can be tried.
                    if (error != SocketError.Success)
                    {
                        item.Server.IsSending = false;
                    }
                }
                catch
                {
                    item.Server.IsSending = false;
                }
            }
            // The list is reused across passes, so it must be emptied before the next collection.
            toSend.Clear();

            if (sleep)
            {
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>
    /// Runs on an I/O thread. The flag is cleared even when EndSend throws, so a failed send does
    /// not block the server's queue.
    /// </summary>
    private void serverSendComplete(IAsyncResult ar)
    {
        var sendItem = (SendQueueItem)ar.AsyncState;

        try
        {
            sendItem.Server.TcpClient.Client.EndSend(ar);
        }
        catch (Exception) { /* consume it */ }

        sendItem.Server.IsSending = false;
    }


    /// <summary>
    /// Runs when BeginConnect completes. If connecting or starting the receive fails, StopServer
    /// raises Disconnected even though Connected was never raised.
    /// </summary>
    private void SocketIncoming(IAsyncResult ar)
    {
        var newClient = (Server)ar.AsyncState;

        try
        {
            newClient.TcpClient.EndConnect(ar);

            newClient.State = Server.ServerState.Connected;

            OnConnected(newClient);

            // The same ReceiveBuffer is reused for every read of this server.
            newClient.TcpClient.Client.BeginReceive(newClient.ReceiveBuffer, 0,
                newClient.ReceiveBuffer.Length, SocketFlags.None, SocketReceive, newClient);
        }
        catch
        {
            StopServer(newClient);
        }
    }

    private void SocketReceive(IAsyncResult ar)
    {
        var client = (Server)ar.AsyncState;
        try
        {
            // Returning here skips EndReceive and does not post a new read, which ends the receive
            // loop for this server.
            if (client.TcpClient == null || !client.TcpClient.Connected || client.TcpClient.Client == null)
            {
                return;
            }
        }
        catch
        {
            return;
        }

        SocketError error;
        int rcvLen = client.TcpClient.Client.EndReceive(ar, out error);

        // A zero-length read means the peer closed the connection.
        if (!client.TcpClient.Client.Connected || error != SocketError.Success || rcvLen == 0)
        {
            StopServer(client);
            return;
        }

        try
        {
            // Feed yields one command at a time, and null until a full command has been read.
            var cmd = client.Parser.Feed(client.ReceiveBuffer, rcvLen);
            while (cmd != null)
            {
                OnIncomingCommunication(client, cmd);
                // One read can hold several commands; the parser keeps the rest, fed out here.
                cmd = client.Parser.Feed(client.ReceiveBuffer, 0);
            }
        }
        catch (Exception) { /* Consume the error */ }

        // The next read is posted only after every handler has returned, so slow
        // IncomingCommunication handlers delay reading from this server.
        client.TcpClient.Client.BeginReceive(client.ReceiveBuffer, 0, client.ReceiveBuffer.Length,
            SocketFlags.None, SocketReceive, client);
    }

    /// <summary>
    /// Pairs a command with its target server and is passed as the async state to BeginSend, so
    /// serverSendComplete knows whose IsSending flag to clear.
    /// </summary>
    private class SendQueueItem
    {
        public SendQueueItem(Server server, Command command)
        {
            this.mServer = server;
            this.mCommand = command;
        }

        private Server mServer;
        private Command mCommand;

        public Server Server { get { return mServer; } }
        public Command Command { get { return mCommand; } }
    }
}
}

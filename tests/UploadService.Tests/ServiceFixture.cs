using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GalberixConnect;
using UploadService;
using UploadServiceCommon;
using UploadServiceCommon.Parsers;
using UploadServiceCommon.Service;
using Xunit;

namespace UploadService.Tests
{
    /// <summary>
    /// Runs UploadService.exe's Main in its own AppDomain (so it has its entry assembly and its
    /// app.config) on a new database, beside the Connect stand-in, with one client connected
    /// through UploadServiceConnector.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public const string ConnectUser = "connect.user", ConnectPassword = "connect-secret";
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "UploadServiceTests-" + Guid.NewGuid().ToString("N"));
        public readonly ConnectServer Connect;
        readonly AppDomain mServiceDomain;
        readonly Thread mServiceMain;
        readonly UploadServiceConnector mConnector = new UploadServiceConnector();
        Server mServer;
        readonly List<Command> mReceived = new List<Command>();
        int mMessageId;

        public ServiceFixture()
        {
            // Under Mono the database lives in /usr/share/DraraRio/SyviVex; each run starts on a new one.
            DeleteDatabase();
            Directory.CreateDirectory(Folder);
            Connect = new ConnectServer(ConnectUser, ConnectPassword, Path.Combine(Folder, "connect"));
            Connect.Start();
            string exe = typeof(ServiceEntry).Assembly.Location;
            mServiceDomain = AppDomain.CreateDomain("UploadService", null,
                new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(exe), ConfigurationFile = exe + ".config" });
            mServiceMain = new Thread(() => mServiceDomain.ExecuteAssembly(exe)) { IsBackground = true };
            mServiceMain.Start();

            mConnector.IncomingCommunication += (sender, e) => { lock (mReceived) mReceived.Add(e.Command); };
            WaitUntil(() =>
            {
                var server = mConnector.ConectToServer(IPAddress.Loopback, 12922);
                WaitUntil(() => server.State != Server.ServerState.Connecting, null, 2000);
                return (mServer = server).State == Server.ServerState.Connected;
            }, "no connection to the service");
        }

        public void Dispose()
        {
            mConnector.Shutdown();
            // Main calls StopRunning again as soon as it sees the service stopped; when the two
            // calls meet, the later one finds the listener gone. Either call ends the service.
            try { mServiceDomain.DoCallBack(() => ServiceEntry.Instance.StopRunning()); }
            catch (NullReferenceException) { }
            mServiceMain.Join(15000);
            AppDomain.Unload(mServiceDomain);
            Connect.Dispose();
            DeleteDatabase();
            Directory.Delete(Folder, true);
        }

        static void DeleteDatabase()
        {
            string db = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DraraRio", "SyviVex", "Uploader.db3");
            File.Delete(db);
            File.Delete(db + ".backup");
        }

        public string NewFile(string name, int size)
        {
            var data = new byte[size];
            new Random(size).NextBytes(data);
            string path = Path.Combine(Folder, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// Makes a file whose FTP upload fails and asks for a retry: the FTP server holds a folder
        /// of its name, returned in folder.
        /// </summary>
        public string NewFileRefusedByFtp(out string folder)
        {
            string path = NewFile("retry-" + Guid.NewGuid().ToString("N") + ".bin", 1000);
            folder = Path.Combine("/tmp/ftptest", Path.GetFileName(path));
            Directory.CreateDirectory(folder);
            return path;
        }

        /// <summary>
        /// Counts the clients the service's CommunicationManager holds a send queue for.
        /// </summary>
        public int SendQueueCount()
        {
            mServiceDomain.DoCallBack(() => AppDomain.CurrentDomain.SetData("SendQueueCount", ((System.Collections.IDictionary)typeof(CommunicationManager)
                .GetField("mSendQueue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(ServiceEntry.Instance.CommunicationManager)).Count));
            return (int)mServiceDomain.GetData("SendQueueCount");
        }

        /// <summary>
        /// Makes a named pipe: an upload that reads it waits until OpenPipe lets it go on.
        /// </summary>
        public string NewPipe(string name)
        {
            string path = Path.Combine(Folder, name);
            System.Diagnostics.Process.Start("mkfifo", path).WaitForExit();
            return path;
        }

        public static void OpenPipe(string path)
        {
            File.OpenWrite(path).Dispose();
        }

        /// <summary>
        /// Sends a command built as the SyviVex client builds its "Queue" command; returns its MessageId.
        /// </summary>
        public string Send(string commandText, IDictionary<string, string> fields, params IDictionary<string, string>[] items)
        {
            var cmd = new Command { CommandText = commandText };
            string messageId = Interlocked.Increment(ref mMessageId).ToString();
            cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.MessageId, new CommandScope { Text = messageId });
            foreach (var f in fields)
                cmd.PrimaryScope.Commands.AddCmdScopeChild(f.Key, new CommandScope { Text = f.Value });
            if (items.Length > 0)
            {
                var itemsScope = new CommandScope();
                cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.Items, itemsScope);
                foreach (var item in items)
                {
                    var itemScope = new CommandScope();
                    foreach (var f in item)
                        itemScope.Commands.AddCmdScopeChild(f.Key, new CommandScope { Text = f.Value });
                    itemsScope.Commands.AddCmdScopeChild(QueueItem.Keys.Item, itemScope);
                }
            }
            mConnector.SendToServer(mServer, cmd);
            return messageId;
        }

        /// <summary>
        /// Queues the files (Action Add) and returns the queue id; item ids are the file names.
        /// </summary>
        public string QueueFiles(QueueType type, string user, string password, Dictionary<string, string> extra, params string[] files)
        {
            string queueId = Guid.NewGuid().ToString();
            var fields = new Dictionary<string, string>(extra ?? new Dictionary<string, string>())
            {
                { Queue.Keys.QueueId, queueId }, { Queue.Keys.QueueType, type.ToString() }, { Queue.Keys.Action, QueueAction.Add.ToString() },
                { Queue.Keys.Username, user }, { Queue.Keys.Password, password },
            };
            var items = files.Select(f => (IDictionary<string, string>)new Dictionary<string, string>
            {
                { QueueItem.Keys.ItemId, Path.GetFileName(f) }, { QueueItem.Keys.OriginalFile, Path.GetFileName(f) }, { QueueItem.Keys.TempFile, f },
                { QueueItem.Keys.Title, "Title " + Path.GetFileName(f) }, { QueueItem.Keys.Caption, "Caption" }, { QueueItem.Keys.Date, "2024-05-01" },
            }).ToArray();
            string messageId = Send("Queue", fields, items);
            WaitFor(c => c.CommandText == "Acknowledged" && Text(c, "MessageId") == messageId);
            return queueId;
        }

        /// <summary>
        /// Holds the upload worker: an FTP queue to a closed port fails to log on as if offline, so
        /// it stays in progress and is tried first on every pass. Disposing deletes it.
        /// </summary>
        public IDisposable HoldWorker()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string queueId = QueueFiles(QueueType.Ftp, "nobody@127.0.0.1:" + closedPort, "x", null, NewFile("hold.bin", 10));
            WaitForQueue(queueId, Status.Active);
            return new Release(() => Send("Queue", new Dictionary<string, string> { { Queue.Keys.QueueId, queueId }, { Queue.Keys.Action, QueueAction.Delete.ToString() } }));
        }

        class Release : IDisposable
        {
            readonly Action mAction;
            public Release(Action action) { mAction = action; }
            public void Dispose() { mAction(); }
        }

        /// <summary>
        /// Asks for the queue until it reaches one of the statuses; returns that QueueEntry.
        /// </summary>
        public Command WaitForQueue(string queueId, params Status[] statuses)
        {
            Command entry = null;
            WaitUntil(() =>
            {
                string messageId = Send("QueryQueue", new Dictionary<string, string> { { Queue.Keys.QueueIds, queueId }, { Queue.Keys.AllHistory, "True" } });
                entry = TryWaitFor(c => c.CommandText == "QueueEntry" && Text(c, "MessageId") == messageId, 2000);
                return entry != null && statuses.Any(s => Text(entry, Queue.Keys.Status) == s.ToString());
            }, "queue " + queueId + " did not reach " + string.Join("/", statuses));
            return entry;
        }

        public Command WaitFor(Func<Command, bool> match)
        {
            var cmd = TryWaitFor(match, 30000);
            Assert.True(cmd != null, "no matching reply from the service");
            return cmd;
        }

        public Command TryWaitFor(Func<Command, bool> match, int milliseconds)
        {
            Command found = null;
            WaitUntil(() => { lock (mReceived) found = mReceived.FirstOrDefault(match); return found != null; }, null, milliseconds);
            return found;
        }

        public List<Command> Received(Func<Command, bool> match)
        {
            lock (mReceived) return mReceived.Where(match).ToList();
        }

        public static string Text(Command cmd, string key)
        {
            return cmd.PrimaryScope.Commands.GetFirstCmdItemText(key, false);
        }

        public static CommandScope Item(Command queueEntry, string itemId)
        {
            return queueEntry.PrimaryScope.Commands.GetCmdKeyList(Queue.Keys.Items)[0].Commands.GetCmdKeyList(QueueItem.Keys.Item)
                .First(i => i.Commands.GetFirstCmdItemText(QueueItem.Keys.ItemId, false) == itemId);
        }

        public static void WaitUntil(Func<bool> condition, string failure, int milliseconds = 60000)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    if (failure != null) Assert.Fail(failure);
                    return;
                }
                Thread.Sleep(100);
            }
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture> { }
}

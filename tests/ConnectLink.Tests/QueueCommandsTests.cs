using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using SyviVex.Uploader;
using UploadService.Tests;
using UploadServiceCommon;
using UploadServiceCommon.Service;
using Xunit;
using static UploadService.Tests.ServiceFixture;

namespace ConnectLink.Tests
{
    /// <summary>
    /// The HQ program's upload commands (SyviVex.Uploader QueueCommands through ServiceInterface.Connector)
    /// against the running upload service and its GALBERIX Connect stand-in.
    /// </summary>
    [Collection("Service")]
    public class QueueCommandsTests
    {
        static Server sServer;
        readonly ServiceFixture mService;

        public QueueCommandsTests(ServiceFixture service)
        {
            mService = service;
            if (sServer == null)
            {
                sServer = ServiceInterface.Connector.ConectToServer(IPAddress.Loopback, 12922);
                WaitUntil(() => sServer.State == Server.ServerState.Connected, "the program did not connect to the upload service", 10000);
            }
        }

        /// <summary>
        /// Queues the file as the program does and returns the id of the queue that the service made.
        /// </summary>
        string QueueFile(string file)
        {
            var known = QueueIds();
            QueueCommands.AddFileToQueue(sServer, ConnectUser, ConnectPassword, file, "Caption", "Title", DateTime.Now, "", 7);
            string queueId = null;
            WaitUntil(() => (queueId = QueueIds().Except(known).FirstOrDefault()) != null, "the service made no queue");
            return queueId;
        }

        string[] QueueIds()
        {
            return mService.Received(c => c.CommandText == "StatusUpdate" || c.CommandText == "QueueEntry")
                           .Select(c => Text(c, UploadServiceCommon.Queue.Keys.QueueId)).Distinct().ToArray();
        }

        [Fact]
        public void AddFileToQueue_UploadsEachFileInItsOwnQueue()
        {
            string a = mService.NewFile("hq-a.bin", 120000), b = mService.NewFile("hq-b.bin", 3000);
            string queueA = QueueFile(a), queueB = QueueFile(b);

            Assert.NotEqual(queueA, queueB);
            foreach (var queue in new[] { queueA, queueB })
                Assert.Equal(Status.WaitingForReview.ToString(),
                             Text(mService.WaitForQueue(queue, Status.WaitingForReview, Status.Failed, Status.Errored), UploadServiceCommon.Queue.Keys.Status));
            Assert.Equal(File.ReadAllBytes(a), File.ReadAllBytes(Path.Combine(mService.Folder, "connect", "hq-a.bin")));
            Assert.Equal(File.ReadAllBytes(b), File.ReadAllBytes(Path.Combine(mService.Folder, "connect", "hq-b.bin")));
        }

        [Fact]
        public void CancelQueue_StopsTheUpload()
        {
            string queueId = QueueFile(mService.NewFile("hq-cancel.bin", 40000000));
            mService.WaitFor(c => c.CommandText == "StatusUpdate" && Text(c, UploadServiceCommon.Queue.Keys.QueueId) == queueId);

            QueueCommands.CancelQueue(new ServerQueue { Server = sServer, QueueId = queueId });

            var entry = mService.WaitForQueue(queueId, Status.Canceled, Status.WaitingForReview);
            Assert.Equal(Status.Canceled.ToString(), Text(entry, UploadServiceCommon.Queue.Keys.Status));
            Assert.False(File.Exists(Path.Combine(mService.Folder, "connect", "hq-cancel.bin")));
        }

        [Fact]
        public void CancelQueueItem_StopsThatItem()
        {
            string queueId = QueueFile(mService.NewFile("hq-cancel-item.bin", 40000000));
            var progress = mService.WaitFor(c => c.CommandText == "StatusUpdate" && Text(c, UploadServiceCommon.Queue.Keys.QueueId) == queueId
                                                 && !string.IsNullOrEmpty(Text(c, QueueItem.Keys.ItemId)));
            string itemId = Text(progress, QueueItem.Keys.ItemId);

            QueueCommands.CancelQueueItem(new ServerQueueItem { ItemId = itemId, ParentQueue = new ServerQueue { Server = sServer, QueueId = queueId } });

            var entry = mService.WaitForQueue(queueId, Status.WaitingForReview, Status.Failed, Status.Canceled);
            Assert.Equal(Status.Canceled.ToString(), Item(entry, itemId).Commands.GetFirstCmdItemText(QueueItem.Keys.Status, false));
        }

        [Fact]
        public void EachCommandHasItsOwnMessageId()
        {
            var acknowledged = new List<string>();
            CommunicationEventHandler record = (sender, e) =>
            {
                if (e.Command.CommandText == "Acknowledged")
                    lock (acknowledged) acknowledged.Add(Text(e.Command, UploadServiceCommon.Queue.Keys.MessageId));
            };
            ServiceInterface.Connector.IncomingCommunication += record;
            try
            {
                QueueFile(mService.NewFile("hq-id-a.bin", 1000));
                QueueFile(mService.NewFile("hq-id-b.bin", 1000));
                WaitUntil(() => { lock (acknowledged) return acknowledged.Count >= 2; }, "the service did not acknowledge both commands");
                lock (acknowledged) Assert.Equal(acknowledged.Count, acknowledged.Distinct().Count());
            }
            finally
            {
                ServiceInterface.Connector.IncomingCommunication -= record;
            }
        }

        [Fact]
        public void DeleteQueue_MarksItDeleted()
        {
            string queueId = QueueFile(mService.NewFile("hq-delete.bin", 1000));
            mService.WaitForQueue(queueId, Status.WaitingForReview);

            QueueCommands.DeleteQueue(new ServerQueue { Server = sServer, QueueId = queueId });

            mService.WaitForQueue(queueId, Status.Deleted);
        }
    }
}

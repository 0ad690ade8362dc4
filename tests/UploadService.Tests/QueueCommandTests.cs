using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using UploadServiceCommon;
using UploadServiceCommon.Service;
using Xunit;
using static UploadService.Tests.ServiceFixture;

namespace UploadService.Tests
{
    [Collection("Service")]
    public class QueueCommandTests
    {
        readonly ServiceFixture mService;

        public QueueCommandTests(ServiceFixture service)
        {
            mService = service;
        }

        string Cancel(string command, string id)
        {
            // For an item the SyviVex client sends its id under the key QueueId.
            return mService.Send(command, new Dictionary<string, string> { { Queue.Keys.QueueId, id }, { Queue.Keys.Action, QueueAction.Cancel.ToString() } });
        }

        [Fact]
        public void Greeting_NamesTheServiceAndItsVersion()
        {
            var info = mService.WaitFor(c => c.CommandText == "Info");
            Assert.Equal("UploadService", Text(info, "ServiceName"));
            Assert.Equal(typeof(ServiceEntry).Assembly.GetName().Version.ToString(), Text(info, "ServiceVersion"));
        }

        [Fact]
        public void ClosedClients_LeaveNoSendQueueBehind()
        {
            int before = mService.SendQueueCount();
            for (int i = 0; i < 3; i++)
            {
                var connector = new UploadServiceConnector();
                bool greeted = false;
                connector.IncomingCommunication += (sender, e) => greeted |= e.Command.CommandText == "Info";
                connector.ConectToServer(IPAddress.Loopback, 12922);
                WaitUntil(() => greeted, "no greeting from the service");
                connector.Shutdown();
            }

            WaitUntil(() => mService.SendQueueCount() == before, "send queues of closed clients are kept", 10000);
        }

        [Fact]
        public void CancelQueue_IsNeverUploaded()
        {
            string file = mService.NewFile("cancel-queue.bin", 1000);
            string queueId;
            using (mService.HoldWorker())
            {
                queueId = mService.QueueFiles(QueueType.NullService, "", "", null, file);
                Cancel("Queue", queueId);
                mService.WaitForQueue(queueId, Status.Canceled);
            }
            string next = mService.QueueFiles(QueueType.NullService, "", "", null, mService.NewFile("after-cancel.bin", 1000));
            mService.WaitForQueue(next, Status.WaitingForReview);

            var entry = mService.WaitForQueue(queueId, Status.Canceled);
            Assert.Equal(Status.Canceled.ToString(), Item(entry, "cancel-queue.bin").Commands.GetFirstCmdItemText(QueueItem.Keys.Status, false));
            Assert.False(File.Exists(file + ".test"));
        }

        [Fact]
        public void CancelItem_SkipsThatItem()
        {
            string a = mService.NewFile("cancel-item-a.bin", 1000), b = mService.NewFile("cancel-item-b.bin", 1000);
            string queueId;
            using (mService.HoldWorker())
            {
                queueId = mService.QueueFiles(QueueType.NullService, "", "", null, a, b);
                Cancel("QueueItem", "cancel-item-b.bin");
                mService.WaitFor(c => c.CommandText == "Acknowledged" && Text(c, "Message") == "QueueItem");
            }

            var entry = mService.WaitForQueue(queueId, Status.WaitingForReview, Status.Failed, Status.Canceled);
            Assert.Equal(Status.Completed.ToString(), Item(entry, "cancel-item-a.bin").Commands.GetFirstCmdItemText(QueueItem.Keys.Status, false));
            Assert.Equal(Status.Canceled.ToString(), Item(entry, "cancel-item-b.bin").Commands.GetFirstCmdItemText(QueueItem.Keys.Status, false));
            Assert.True(File.Exists(a + ".test"));
            Assert.False(File.Exists(b + ".test"));
        }

        [Fact]
        public void CancelQueue_WhileAnItemAwaitsRetry_EndsCanceled()
        {
            // The server has a folder of the first file's name, so that item fails and asks for a retry.
            string folder;
            string retry = mService.NewFileRefusedByFtp(out folder);
            string pipe = mService.NewPipe("cancel-retry-pipe.bin");
            string queueId = mService.QueueFiles(QueueType.Ftp, "ftptest@127.0.0.1", "ftptest", null, retry, pipe);
            mService.WaitFor(c => c.CommandText == "StatusUpdate" && Text(c, Queue.Keys.QueueId) == queueId && Text(c, StatusUpdate.Keys.Error) == "True");

            string cancel = Cancel("Queue", queueId);
            mService.WaitFor(c => c.CommandText == "Acknowledged" && Text(c, "MessageId") == cancel);
            OpenPipe(pipe);
            string next = mService.QueueFiles(QueueType.NullService, "", "", null, mService.NewFile("after-cancel-retry.bin", 1000));
            mService.WaitForQueue(next, Status.WaitingForReview);

            mService.WaitForQueue(queueId, Status.Canceled);
            Directory.Delete(folder);
        }

        [Fact]
        public void CancelQueue_AwaitingRetry_IsCanceled()
        {
            // The first file goes up. The server has a folder of the second file's name, so that upload fails and the queue waits for a retry.
            string done = mService.NewFile("done-" + Guid.NewGuid().ToString("N") + ".bin", 1000);
            string folder;
            string file = mService.NewFileRefusedByFtp(out folder);
            string queueId = mService.QueueFiles(QueueType.Ftp, "ftptest@127.0.0.1", "ftptest", null, done, file);
            mService.WaitForQueue(queueId, Status.AwaitingRetry);

            Cancel("Queue", queueId);

            var entry = mService.WaitForQueue(queueId, Status.Canceled);
            Assert.Equal(Status.Completed.ToString(), Item(entry, Path.GetFileName(done)).Commands.GetFirstCmdItemText(QueueItem.Keys.Status, false));
            Directory.Delete(folder);
            File.Delete(Path.Combine("/tmp/ftptest", Path.GetFileName(done)));
        }

        [Fact]
        public void CancelItem_AwaitingRetry_IsNotUploaded()
        {
            // The server has a folder of the file's name, so the upload fails and the queue waits for a retry.
            string folder;
            string file = mService.NewFileRefusedByFtp(out folder);
            string queueId = mService.QueueFiles(QueueType.Ftp, "ftptest@127.0.0.1", "ftptest", null, file);
            mService.WaitForQueue(queueId, Status.AwaitingRetry);
            // Without the folder the retry, which the cancel starts, would upload the file.
            Directory.Delete(folder);

            Cancel("QueueItem", Path.GetFileName(file));

            var entry = mService.WaitForQueue(queueId, Status.WaitingForReview);
            Assert.Equal(Status.Canceled.ToString(), Item(entry, Path.GetFileName(file)).Commands.GetFirstCmdItemText(QueueItem.Keys.Status, false));
            Assert.False(File.Exists(folder));
        }

        [Fact]
        public void DeleteQueue_WhileUploading_StaysDeleted()
        {
            string pipe = mService.NewPipe("delete-running-pipe.bin");
            string queueId = mService.QueueFiles(QueueType.NullService, "", "", null, pipe);
            mService.WaitForQueue(queueId, Status.Active);

            string delete = mService.Send("Queue", new Dictionary<string, string> { { Queue.Keys.QueueId, queueId }, { Queue.Keys.Action, QueueAction.Delete.ToString() } });
            mService.WaitFor(c => c.CommandText == "Acknowledged" && Text(c, "MessageId") == delete);
            OpenPipe(pipe);
            string next = mService.QueueFiles(QueueType.NullService, "", "", null, mService.NewFile("after-delete.bin", 1000));
            mService.WaitForQueue(next, Status.WaitingForReview);

            var entry = mService.WaitForQueue(queueId, Status.Deleted, Status.Canceled);
            Assert.Equal(Status.Deleted.ToString(), Text(entry, Queue.Keys.Status));
        }

        [Fact]
        public void DeleteQueue_MarksItDeleted()
        {
            string queueId = mService.QueueFiles(QueueType.NullService, "", "", null, mService.NewFile("delete.bin", 1000));
            mService.WaitForQueue(queueId, Status.WaitingForReview);

            mService.Send("Queue", new Dictionary<string, string> { { Queue.Keys.QueueId, queueId }, { Queue.Keys.Action, QueueAction.Delete.ToString() } });

            mService.WaitForQueue(queueId, Status.Deleted);
        }

        [Fact]
        public void QueryQueueItem_ReportsStoredItem()
        {
            string file = mService.NewFile("query.bin", 1234);
            string queueId = mService.QueueFiles(QueueType.NullService, "", "", null, file);
            mService.WaitForQueue(queueId, Status.WaitingForReview);

            string messageId = mService.Send("QueryQueueItem", new Dictionary<string, string> { { QueueItem.Keys.ItemIds, "query.bin" } });

            var reply = mService.WaitFor(c => c.CommandText == "QueueItemEntry" && Text(c, "MessageId") == messageId);
            var item = reply.PrimaryScope.Commands.GetCmdKeyList(QueueItem.Keys.Item)[0].Commands;
            Assert.Equal(new[] { Status.Completed.ToString(), "1234", file },
                         new[] { item.GetFirstCmdItemText(QueueItem.Keys.Status, false), item.GetFirstCmdItemText(QueueItem.Keys.BytesTransferred, false), item.GetFirstCmdItemText(QueueItem.Keys.TempFile, false) });
        }

        [Fact]
        public void Queue_MissingFile_RepliesException()
        {
            string messageId = mService.Send("Queue", new Dictionary<string, string>
            {
                { Queue.Keys.QueueId, "missing" }, { Queue.Keys.QueueType, QueueType.NullService.ToString() }, { Queue.Keys.Action, QueueAction.Add.ToString() },
                { Queue.Keys.Username, "" }, { Queue.Keys.Password, "" },
            }, new Dictionary<string, string> { { QueueItem.Keys.ItemId, "x" }, { QueueItem.Keys.OriginalFile, "x" }, { QueueItem.Keys.TempFile, "/nonexistent/x.bin" } });

            var reply = mService.WaitFor(c => Text(c, "MessageId") == messageId);
            Assert.Equal("Exception", reply.CommandText);
            Assert.Contains("does not exists", Text(reply, "Message"));
        }
    }
}

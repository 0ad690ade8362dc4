using System.Collections.Generic;
using System.IO;
using System.Linq;
using UploadServiceCommon;
using Xunit;
using static UploadService.Tests.ServiceFixture;

namespace UploadService.Tests
{
    [Collection("Service")]
    public class UploadJobTests
    {
        readonly ServiceFixture mService;

        public UploadJobTests(ServiceFixture service)
        {
            mService = service;
        }

        [Fact]
        public void NullService_UploadsQueuedFilesWithProgress()
        {
            string a = mService.NewFile("null-a.bin", 250000), b = mService.NewFile("null-b.bin", 1000);
            string queueId = mService.QueueFiles(QueueType.NullService, "", "", null, a, b);

            var entry = mService.WaitForQueue(queueId, Status.WaitingForReview, Status.Failed, Status.Errored);
            Assert.Equal(Status.WaitingForReview.ToString(), Text(entry, Queue.Keys.Status));
            Assert.Equal(File.ReadAllBytes(a), File.ReadAllBytes(a + ".test"));
            Assert.Equal(File.ReadAllBytes(b), File.ReadAllBytes(b + ".test"));
            Assert.Equal(Status.Completed.ToString(), Item(entry, "null-a.bin").Commands.GetFirstCmdItemText(QueueItem.Keys.Status, false));
            mService.WaitFor(c => c.CommandText == "StatusUpdate" && Text(c, Queue.Keys.QueueId) == queueId
                                  && Text(c, QueueItem.Keys.ItemId) == "null-a.bin" && Text(c, StatusUpdate.Keys.Progress) == "100");
        }

        [Fact]
        public void StatusUpdates_EachHaveTheirOwnMessageId()
        {
            string queueId = mService.QueueFiles(QueueType.NullService, "", "", null, mService.NewFile("null-ids.bin", 250000));

            mService.WaitForQueue(queueId, Status.WaitingForReview, Status.Failed, Status.Errored);
            var ids = mService.Received(c => c.CommandText == "StatusUpdate" && Text(c, Queue.Keys.QueueId) == queueId)
                              .Select(c => Text(c, Queue.Keys.MessageId)).ToList();
            Assert.True(ids.Count > 1, "fewer than two status updates");
            Assert.Equal(ids.Count, ids.Distinct().Count());
        }

        [Fact]
        public void Ftp_UploadsQueuedFile()
        {
            string file = mService.NewFile("ftp-" + System.Guid.NewGuid().ToString("N") + ".bin", 300000);
            string queueId = mService.QueueFiles(QueueType.Ftp, "ftptest@127.0.0.1", "ftptest", null, file);

            var entry = mService.WaitForQueue(queueId, Status.WaitingForReview, Status.Failed, Status.Errored, Status.AwaitingRetry);
            Assert.Equal(Status.WaitingForReview.ToString(), Text(entry, Queue.Keys.Status));
            string uploaded = Path.Combine("/tmp/ftptest", Path.GetFileName(file));
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(uploaded));
            File.Delete(uploaded);
        }

        [Fact]
        public void Ftp_BadCredentials_EndInBadCredentialsError()
        {
            string file = mService.NewFile("ftp-bad.bin", 1000);
            string queueId = mService.QueueFiles(QueueType.Ftp, "ftptest@127.0.0.1", "wrong", null, file);

            var entry = mService.WaitForQueue(queueId, Status.WaitingForReview, Status.Failed, Status.Errored, Status.AwaitingRetry);
            Assert.Equal(Status.Errored.ToString(), Text(entry, Queue.Keys.Status));
            Assert.Equal(ErrorType.BadCredentials.ToString(), Text(entry, Queue.Keys.ErrorType));
            mService.WaitFor(c => c.CommandText == "StatusUpdate" && Text(c, Queue.Keys.QueueId) == queueId
                                  && Text(c, StatusUpdate.Keys.Error) == "True" && Text(c, StatusUpdate.Keys.ErrorType) == ErrorType.BadCredentials.ToString());
        }

        [Fact]
        public void Connect_UploadsQueuedFile()
        {
            string file = mService.NewFile("connect-media.bin", 250000);
            string queueId = mService.QueueFiles(QueueType.Connect, ConnectUser, ConnectPassword, null, file);

            var entry = mService.WaitForQueue(queueId, Status.WaitingForReview, Status.Failed, Status.Errored, Status.AwaitingRetry);
            Assert.Equal(Status.WaitingForReview.ToString(), Text(entry, Queue.Keys.Status));
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(mService.Folder, "connect", "connect-media.bin")));
        }

        [Fact]
        public void ConnectJob_CreatesJobAndUploadsIntoIt()
        {
            string file = mService.NewFile("connect-job.bin", 5000);
            var job = new Dictionary<string, string>
            {
                { Queue.Keys.Description, "Sewer inspection" }, { Queue.Keys.ReasonForCall, "Blocked drain" }, { Queue.Keys.PrivateNotes, "Gate code 12" },
                { Queue.Keys.JobAddress, "1 Main St" }, { Queue.Keys.JobCity, "Springfield" }, { Queue.Keys.JobRegion, "OH" },
                { Queue.Keys.JobPostalCode, "44101" }, { Queue.Keys.ScheduledDate, "2024-05-01" }, { Queue.Keys.ContactId, "7" },
            };
            string queueId = mService.QueueFiles(QueueType.ConnectJob, ConnectUser, ConnectPassword, job, file);

            var entry = mService.WaitForQueue(queueId, Status.WaitingForReview, Status.Failed, Status.Errored, Status.AwaitingRetry);
            Assert.Equal(Status.WaitingForReview.ToString(), Text(entry, Queue.Keys.Status));
            string jobId = Text(entry, Queue.Keys.ConnectJobId);
            var saved = mService.Connect.Jobs[int.Parse(jobId)];
            Assert.Equal(new object[] { "Sewer inspection", "Blocked drain", "Gate code 12", "Springfield", 7 },
                         new object[] { saved.Description, saved.ReasonForCall, saved.Note, saved.City, saved.ContactID });
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(mService.Folder, "connect", "job " + jobId, "connect-job.bin")));
        }

        [Fact]
        public void Connect_BadCredentials_EndInBadCredentialsError()
        {
            string file = mService.NewFile("connect-bad.bin", 1000);
            string queueId = mService.QueueFiles(QueueType.Connect, ConnectUser, "wrong", null, file);

            var entry = mService.WaitForQueue(queueId, Status.WaitingForReview, Status.Failed, Status.Errored, Status.AwaitingRetry);
            Assert.Equal(Status.Errored.ToString(), Text(entry, Queue.Keys.Status));
            Assert.Equal(ErrorType.BadCredentials.ToString(), Text(entry, Queue.Keys.ErrorType));
        }
    }
}

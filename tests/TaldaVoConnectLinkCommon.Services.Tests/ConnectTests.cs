using System;
using System.IO;
using System.Linq;
using System.Threading;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Services.Galberix;
using Xunit;

namespace TaldaVo.ConnectLink.Common.Services.Tests
{
    [Collection("Servers")]
    public class ConnectTests
    {
        private readonly Servers mServers;

        public ConnectTests(Servers servers)
        {
            mServers = servers;
        }

        private static ConnectBase SignedIn()
        {
            var connect = new ConnectBase { UserName = "inspector@hq.example", Password = "connect-pass" };
            bool needsUserName, needsPassword;
            Assert.True(connect.TryVerifyCredentials(out needsUserName, out needsPassword));
            return connect;
        }

        [Fact]
        public void VerifyCredentials()
        {
            bool needsUserName, needsPassword;
            var connect = new ConnectBase { UserName = "inspector@hq.example", Password = "" };
            Assert.False(connect.TryVerifyCredentials(out needsUserName, out needsPassword));
            Assert.True(needsPassword);
            Assert.False(needsUserName);
            connect.Password = "wrong";
            Assert.False(connect.TryVerifyCredentials(out needsUserName, out needsPassword));
            Assert.False(needsPassword);

            SignedIn();
            // The token is kept in the settings, so a new account object is signed in at once.
            var stored = new ConnectBase();
            Assert.Equal("inspector@hq.example", stored.UserName);
            Assert.True(stored.TryVerifyCredentials(out needsUserName, out needsPassword));
        }

        [Fact]
        public void SaveJobAndUploadBookmarkInChunks()
        {
            ConnectBase connect = SignedIn();
            int? jobId = null;
            new ConnectJob(connect).UpdateJob(ref jobId, null, DateTime.Now, "Sewer line", "Backup", "Roots", "1 Main St", "Leeds", "OH", "44101");
            Assert.Equal("Roots", mServers.Connect.Jobs[jobId.Value].Note);

            string video = mServers.NewFile("bookmark.mp4", 250 * 1024);
            long lastProgress = 0;
            CompletedEventArgs result = null;
            var done = new ManualResetEventSlim();
            new ConnectBookmark(connect).UploadBookmarkAsync(video, "Root intrusion", "at 12 m", jobId,
                (sender, args) => lastProgress = args.BytesTransferred, (sender, args) => { result = args; done.Set(); });
            Assert.True(done.Wait(30000), "upload did not end");
            Assert.True(result.SuccessfullyUploaded, result.Exception == null ? "failed" : result.Exception.ToString());
            Assert.Equal(250 * 1024, lastProgress);
            Assert.Equal(File.ReadAllBytes(video), File.ReadAllBytes(Path.Combine(mServers.Root, "connect", "job " + jobId, "bookmark.mp4")));
        }

        [Fact]
        public void BookmarkUploadToAnUnknownJobIsReportedAsFailed()
        {
            string video = mServers.NewFile("unfiled.mp4", 1024);
            CompletedEventArgs result = null;
            var done = new ManualResetEventSlim();
            new ConnectBookmark(SignedIn()).UploadBookmarkAsync(video, "Root intrusion", "at 12 m", 999,
                (sender, args) => { }, (sender, args) => { result = args; done.Set(); });
            Assert.True(done.Wait(30000), "upload did not end");
            Assert.False(result.SuccessfullyUploaded);
            Assert.NotNull(result.Exception);
        }

        [Fact]
        public void SaveAndListContacts()
        {
            var contacts = new ConnectContact(SignedIn());
            var contact = new Contact { FirstName = "Mia", LastName = "Berg", Company = "Berg Plumbing", BusinessNumber = "(555) 123-4567 ext. 89" };
            contact.BusinessAddress.Street = "2 Elm St";
            contact.BusinessAddress.State = "Ohio";
            contact.DefaultAddress = AddressType.Business;
            int? id = null;
            contacts.UpdateContact(ref id, contact);

            int total;
            Contact listed = contacts.GetContacts(0, 10, out total).Single(c => c.ItemId == id);
            Assert.Equal(1, total);
            Assert.Equal("Berg", listed.LastName);
            Assert.Equal("5551234567", listed.BusinessNumber);
            Assert.Equal("89", mServers.Connect.Contacts.Single().PhoneExtension);
            Assert.Equal("OH", listed.Address.State);
        }
    }
}

using System;
using System.IO;
using System.Threading;
using TaldaVo.ConnectLink.Common.Products;
using TaldaVo.ConnectLink.Common.Registration;
using Xunit;

namespace TaldaVo.ConnectLink.Common.Services.Tests
{
    [Collection("Servers")]
    public class UpdateTests
    {
        private readonly Servers mServers;

        public UpdateTests(Servers servers)
        {
            mServers = servers;
        }

        private static Exception Download(UpdateCheck check, UpdateCheckVersionInfo info, string destination)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            check.OnProgress += (sender, downloaded, total, isDone, ex) => { if (isDone) { error = ex; done.Set(); } };
            check.StartDownload(info.url, destination, info.updateCRC);
            Assert.True(done.Wait(20000), "download did not end");
            return error;
        }

        [Fact]
        public void CheckForUpdateAndDownloadIt()
        {
            string packages = Path.Combine(mServers.Root, "server", "updates", "HQ");
            File.Copy(mServers.NewFile("old.zip", 1000), Path.Combine(packages, "1.9.0.zip"), true);
            File.Copy(mServers.NewFile("new.zip", 300 * 1024), Path.Combine(packages, "2.1.0.zip"), true);
            File.WriteAllText(Path.Combine(packages, "2.1.0.txt"), "Faster capture\nFixes");
            var product = new Product("12345678", "Van", new ProductType("HQ Camera", "HQ")) { SoftwareVersion = "2.0.0" };

            var check = new UpdateCheck(product);
            UpdateCheckVersionInfo info = check.CheckForUpdate("ann@hq.example");
            Assert.Equal("2.1.0", info.version);
            Assert.Equal("Faster capture\nFixes", info.releaseNotes);
            string destination = Path.Combine(mServers.Root, info.rename_filename);
            Assert.Null(Download(check, info, destination));
            Assert.Equal(File.ReadAllBytes(Path.Combine(packages, "2.1.0.zip")), File.ReadAllBytes(destination));
            Assert.Equal(info.updateCRC, HashGenerator.FileCRC32(destination));

            // A package already there with the right CRC is kept; a damaged one is fetched again.
            DateTime written = File.GetLastWriteTimeUtc(destination);
            Thread.Sleep(1100);
            Assert.Null(Download(new UpdateCheck(product), info, destination));
            Assert.Equal(written, File.GetLastWriteTimeUtc(destination));
            File.WriteAllText(destination, "damaged");
            Assert.Null(Download(new UpdateCheck(product), info, destination));
            Assert.Equal(info.updateCRC, HashGenerator.FileCRC32(destination));

            // At the newest version the reply names that version, which the programs count as up to date.
            product.SoftwareVersion = "2.1.0";
            Assert.Equal("2.1.0", new UpdateCheck(product).CheckForUpdate("ann@hq.example").version);
        }

        /// <summary>
        /// A logged-in check sends the account's email and password, as the programs pass them.
        /// </summary>
        [Fact]
        public void LoggedInCheckWithAPasswordHoldingAnAmpersand()
        {
            const string email = "cy+vans@hq.example";
            var account = new RegistrationInformation { Password = "s3cret&pass" };
            account.Contact.EmailAddress = email;
            var created = new ManualResetEventSlim();
            var connection = new RegistrationConnection(Utilities.RegistrationAddress);
            connection.OnResponseComplete += (sender, args) => created.Set();
            connection.UserCreate(account);
            Assert.True(created.Wait(20000), "no reply");

            string packages = Directory.CreateDirectory(Path.Combine(mServers.Root, "server", "updates", "CAM")).FullName;
            File.Copy(mServers.NewFile("cam.zip", 1000), Path.Combine(packages, "1.0.1.zip"), true);
            var product = new Product("12345678", "Van", new ProductType("Camera", "CAM")) { SoftwareVersion = "1.0.0" };
            Assert.Equal("1.0.1", new UpdateCheck(product).CheckForUpdate(email, "s3cret&pass").version);
        }
    }
}

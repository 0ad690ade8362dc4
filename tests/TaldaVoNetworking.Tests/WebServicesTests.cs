using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using TaldaVo.Common;
using TaldaVo.Common.EventArgs;
using TaldaVo.Data;
using TaldaVo.Data.General;
using TaldaVo.Data.Hardware;
using TaldaVo.Networking.Services;
using TaldaVo.WebServiceInterfaces;
using TaldaVo.WebServices;
using Xunit;

namespace TaldaVo.Networking.Tests
{
    /// <summary>Starts the web services stand-in on the address that TaldaVo.Networking's app.config names.</summary>
    public sealed class ServerFixture : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "taldavo-ws-" + Guid.NewGuid().ToString("N"));
        public readonly byte[] Firmware = new byte[300000];
        private readonly TaldaVoWebServicesHost m_host;

        public ServerFixture()
        {
            new Random(4).NextBytes(Firmware);
            Directory.CreateDirectory(Path.Combine(Root, "firmware", "7", "2"));
            Directory.CreateDirectory(Path.Combine(Root, "firmware", "7", "3"));
            Directory.CreateDirectory(Path.Combine(Root, "firmware", "8", "1"));
            File.WriteAllBytes(Path.Combine(Root, "firmware", "7", "2", "lt1000-2.pkg"), new byte[10]);
            File.WriteAllBytes(Path.Combine(Root, "firmware", "7", "3", "lt1000-3.pkg"), Firmware);
            File.WriteAllText(Path.Combine(Root, "firmware", "7", "3", "manual.pdf"), "manual");
            File.WriteAllBytes(Path.Combine(Root, "firmware", "8", "1", "other.pkg"), new byte[10]);
            m_host = new TaldaVoWebServicesHost(new Uri("http://127.0.0.1:8733/TaldaVo/"), Path.Combine(Root, "firmware"), Path.Combine(Root, "store"));
        }

        public void Dispose()
        {
            m_host.Dispose();
            Directory.Delete(Root, true);
        }
    }

    public class WebServicesTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture m_server;

        public WebServicesTests(ServerFixture server)
        {
            m_server = server;
        }

        [Fact]
        public void ClientsPingFetchTheCatalogueAndDownloadTheFirmwareFile()
        {
            FirmwareVersion latest;
            using (TaldaVoDataServices dataClient = new TaldaVoDataServices())
            {
                Assert.Equal(int.MinValue, dataClient.Ping());
                var catalogue = (FirmwareCollection)GeneralUtilities.DeserializeObjectFromByteArray(dataClient.GetSpecificFirmwareInformation(new[] { 7 }));
                Assert.Equal(new[] { 7 }, catalogue.Select(f => f.ItemId));
                latest = catalogue[7].Versions.OrderBy(v => v.VersionNumber).Last();
                Assert.Equal("lt1000-3.pkg", latest.FileName);
                Assert.Equal("manual.pdf", latest.UserManualName);
                Assert.Equal("public", latest.Visibility);
            }

            using (TaldaVoDownloadServices downloadClient = new TaldaVoDownloadServices())
            {
                Assert.Equal(int.MinValue, downloadClient.Ping());
                string hash = downloadClient.ComputeFileHash(latest.FileName);
                Assert.Equal(m_server.Firmware.Length, downloadClient.GetFileSizeInBytes(latest.FileName));

                using (RemoteFileInfo remoteFile = downloadClient.DownloadFile(new DownloadRequest { FileName = latest.FileName }))
                using (MemoryStream received = new MemoryStream())
                using (MD5 md5 = MD5.Create())
                {
                    remoteFile.FileByteStream.CopyTo(received);
                    Assert.Equal(m_server.Firmware.Length, remoteFile.Length);
                    Assert.Equal(hash, BitConverter.ToString(md5.ComputeHash(received.ToArray())).Replace("-", "").ToLowerInvariant());
                }
            }
        }

        [Fact]
        public void FirmwareManagerSyncsTheOnlineFirmwaresIntoTheLocalProvider()
        {
            var provider = new MemoryFirmwareProvider();
            FirmwareCollection online = new FirmwareManager(provider, false, 0).GetOnlineFirmwares(new[] { 7, 8 });

            Assert.Equal(new[] { 7, 8 }, online.Select(f => f.ItemId).OrderBy(id => id));
            Assert.Same(online, provider.Synced);
            Assert.Equal(new[] { 2, 3 }, provider.Synced[7].VersionNumbers.OrderBy(n => n));
        }

        [Fact]
        public void FirmwareManagerDownloadsTheVersionsFilesWithCompression()
        {
            var provider = new MemoryFirmwareProvider();
            var manager = new FirmwareManager(provider, false, 0);
            FirmwareVersion latest = manager.GetOnlineFirmwares(new[] { 7 })[7].Versions.OrderBy(v => v.VersionNumber).Last();
            manager.DownloadFirmwareAssociatedFiles(latest);

            Assert.Equal(new[] { "lt1000-3.pkg", "manual.pdf" }, provider.Stored.Select(f => f.FileName));
            DownloadedFileInfo firmware = provider.Stored[0];
            Assert.Equal(DownloadedFileInfo.CompressionType.GZip, firmware.Compression);
            using (var gzip = new GZipStream(new MemoryStream(firmware.FileData), CompressionMode.Decompress))
            using (var content = new MemoryStream())
            {
                gzip.CopyTo(content);
                Assert.Equal(m_server.Firmware, content.ToArray());
            }
        }

        [Fact]
        public void ErrorReportManagerSendsTheReport()
        {
            var sent = new ErrorReportMessage(DateTime.UtcNow, "001122334455", "camera froze", new InvalidOperationException("boom"));
            new ErrorReportManager().SendErrorReport(sent);

            string stored = Directory.GetFiles(Path.Combine(m_server.Root, "store"), "001122334455_*.report").Single();
            var received = (ErrorReportMessage)GeneralUtilities.DeserializeObjectFromByteArray(File.ReadAllBytes(stored));
            Assert.Equal("camera froze", received.UserComments);
            Assert.Equal(sent.UtcTimeStamp, received.UtcTimeStamp);
            Assert.Equal("boom", received.ExceptionData.Message);
        }

        [Fact]
        public void PollingMonitorReportsTheDataServicesComingUp()
        {
            ConnectionStateChangedEventArgs change = null;
            var changed = new ManualResetEvent(false);
            using (var monitor = new PollingConnectionStateMonitor(50, TimeUnits.Milliseconds))
            {
                monitor.AddItemToMonitor(new ConnectedItem(new TaldaVoDataServicesConnection()));
                monitor.ItemConnectionStateChanged += (sender, e) => { change = e; changed.Set(); };
                monitor.StartPolling();

                Assert.True(changed.WaitOne(10000));
            }

            Assert.Equal("TaldaVo Data Services", change.Name);
            Assert.Equal(ConnectionState.Connected, change.NewConnectionState);
        }

        /// <summary>The local firmware store that FirmwareManager's caller hands in.</summary>
        private class MemoryFirmwareProvider : IFirmwareProvider
        {
            public FirmwareCollection Synced;
            public readonly System.Collections.Generic.List<DownloadedFileInfo> Stored = new System.Collections.Generic.List<DownloadedFileInfo>();

            public FirmwareCollection GetMultipleFirmwares(int[] firmwareIds) { return Synced ?? new FirmwareCollection(); }
            public void SyncFirmware(FirmwareCollection firmwareItems) { Synced = firmwareItems; }
            public Firmware GetFirmware(int firmwareId) { return Synced[firmwareId]; }
            public FirmwareCollection GetAllFirmwares() { return GetMultipleFirmwares(null); }
            public bool FirmwareFileExists(string filename) { return false; }
            public bool ManualFileFileExists(string filename) { return false; }
            public bool VersionInfoFileExists(string filename) { return false; }
            public string GetFirmwareFile(string filename) { return null; }
            public string GetManualFile(string filename) { return null; }
            public string GetVersionInfoFile(string filename) { return null; }
            public void StoreFirmwareFile(DownloadedFileInfo fileInfo) { Stored.Add(fileInfo); }
            public void StoreManualFile(DownloadedFileInfo fileInfo) { Stored.Add(fileInfo); }
            public void StoreVersionFile(DownloadedFileInfo fileInfo) { }
            public void Dispose() { }
        }
    }
}

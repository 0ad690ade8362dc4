using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Dropbox.Api;
using TorveZo.Hqx.Service.Engine.Tasks;
using TorveZo.Hqx.Service.Engine.Tasks.DropBox;
using TorveZo.Hqx.Service.Engine.Tasks.DropBox.Properties;
using Xunit;

public class DropBoxUploadTaskTests
{
    static ThreadTaskCompletedData RunToCompletion(ThreadTask task, out ulong lastDone)
    {
        ThreadTaskCompletedData done = null;
        ulong last = 0;
        var finished = new ManualResetEventSlim();
        task.ProgressChanged += (s, p) => last = p.ItemsDone;
        task.Completed += (s, d) => { done = d; finished.Set(); };
        task.Start();
        Assert.True(finished.Wait(30000));
        lastDone = last;
        return done;
    }

    [Fact]
    public void UploadsInChunksSharesTheFileAndRefusesATakenName()
    {
        var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var local = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mp4");
        var payload = Enumerable.Range(0, 30000).Select(i => (byte)(i % 241)).ToArray();
        File.WriteAllBytes(local, payload);
        using (new DropboxServer.DropboxServer(root))
        {
            // Sign in as the browser would, and keep the token where the task looks for it.
            var signIn = (HttpWebRequest)WebRequest.Create(DropboxOAuth2Helper.GetAuthorizeUri(OAuthResponseType.Token, "key", new Uri(Settings.Default.LoopbackHost + "authorize"), "s"));
            signIn.AllowAutoRedirect = false;
            using (var response = signIn.GetResponse())
                Settings.Default.AccessToken = DropboxOAuth2Helper.ParseTokenFragment(new Uri(response.Headers["Location"])).AccessToken;

            var start = new UploadStartData { LocalFilePath = local, UploadDestination = "/HQX" };
            ulong lastDone;
            var done = RunToCompletion(new UploadTask(start) { Id = "x1" }, out lastDone);

            Assert.Equal(ThreadTaskStatus.Success, done.Status);
            var url = ((UploadOutputData)done.OutputData).Url;
            Assert.StartsWith("http://127.0.0.1:6993/s/", url);
            Assert.EndsWith("/" + Path.GetFileName(local), url);
            Assert.Equal(payload, File.ReadAllBytes(Path.Combine(root, "uid1", "HQX", Path.GetFileName(local))));
            Assert.Equal(30000UL, lastDone);

            var again = RunToCompletion(new UploadTask(start) { Id = "x2" }, out lastDone);
            Assert.Equal("File's name is exist.", ((UploadOutputData)again.OutputData).Error);
            Assert.Null(((UploadOutputData)again.OutputData).Url);
        }
        File.Delete(local);
        Directory.Delete(root, true);
    }

    [Fact]
    public void UploadThatCannotReachDropboxFails()
    {
        var local = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mp4");
        File.WriteAllBytes(local, new byte[3000]);
        Settings.Default.AccessToken = "token";
        try
        {
            // No Dropbox service is running, so every call fails.
            ulong lastDone;
            var done = RunToCompletion(new UploadTask(new UploadStartData { LocalFilePath = local, UploadDestination = "/HQX" }) { Id = "x3" }, out lastDone);

            Assert.Equal(ThreadTaskStatus.Failed, done.Status);
            Assert.NotNull(((UploadOutputData)done.OutputData).Error);
            Assert.Null(((UploadOutputData)done.OutputData).Url);
        }
        finally
        {
            File.Delete(local);
        }
    }
}

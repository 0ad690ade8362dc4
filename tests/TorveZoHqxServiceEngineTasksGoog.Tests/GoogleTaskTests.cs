using System;
using System.IO;
using System.Linq;
using System.Threading;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Json;
using TorveZo.Hqx.Service.Engine.Tasks;
using TorveZo.Hqx.Service.Engine.Tasks.Google;
using Xunit;

public class GoogleTaskTests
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

    static string Token(string accessToken)
    {
        return NewtonsoftJsonSerializer.Instance.Serialize(new TokenResponse
        {
            AccessToken = accessToken, TokenType = "Bearer", ExpiresInSeconds = 3600, RefreshToken = "refresh-" + accessToken, IssuedUtc = DateTime.UtcNow
        });
    }

    static string TempFile(string extension, int size)
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray());
        return path;
    }

    [Fact]
    public void DriveUploadStoresTheFileAndReturnsItsLink()
    {
        var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var local = TempFile(".pdf", 20000);
        // The task signs in through the stored credential of user "user" in the Personal folder.
        var stored = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Google.Apis.Auth.OAuth2.Responses.TokenResponse-user");
        File.WriteAllText(stored, Token("drive-account"));
        try
        {
            using (new GoogleApiServer.GoogleApiServer(root))
            {
                ulong lastDone;
                var done = RunToCompletion(new GoogleDriveUploadTask(new GoogleDriveUploadStartData { FilePath = local, CredentialToken = "refresh" }) { Id = "gd" }, out lastDone);

                Assert.Equal(ThreadTaskStatus.Success, done.Status);
                var url = ((GoogleDriveUploadOutputData)done.OutputData).Url;
                Assert.StartsWith("http://127.0.0.1:6994/file/d/", url);
                var id = url.Split('/')[5];
                var file = Directory.GetFiles(Path.Combine(root, "drive"), id + "_*", SearchOption.AllDirectories).Single();
                Assert.Equal(id + "_" + Path.GetFileNameWithoutExtension(local), Path.GetFileName(file));
                Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(file));
                Assert.Equal(20000UL, lastDone);
            }
        }
        finally
        {
            File.Delete(stored);
            File.Delete(local);
        }
    }

    [Fact]
    public void YouTubeUploadsAreListedByTheRetrieveTask()
    {
        var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var first = TempFile(".mp4", 15000);
        var second = TempFile(".mp4", 3000);
        using (new GoogleApiServer.GoogleApiServer(root))
        {
            ulong lastDone;
            var urls = new[] { first, second }.Select(f =>
            {
                var done = RunToCompletion(new YouTubeUploadTask(new YouTubeUploadStartData { FilePath = f, Description = "clip", CredentialToken = Token("yt-account") }) { Id = f }, out lastDone);
                Assert.Equal(ThreadTaskStatus.Success, done.Status);
                Assert.Equal((ulong)new FileInfo(f).Length, lastDone);
                return ((YouTubeUploadOutputData)done.OutputData).Url;
            }).ToList();
            Assert.All(urls, u => Assert.StartsWith("https://www.youtube.com/watch?v=", u));

            var retrieved = RunToCompletion(new YouTubeRetrieveTask(new YouTubeRetrieveStartData { CredentialToken = Token("yt-account") }) { Id = "yr" }, out lastDone);
            Assert.Equal(ThreadTaskStatus.Success, retrieved.Status);
            var videos = ((YouTubeRetrieveOutputData)retrieved.OutputData).Videos;
            Assert.Equal(urls, videos.Select(v => v.URL));
            Assert.Equal(new[] { Path.GetFileName(first), Path.GetFileName(second) }, videos.Select(v => v.Title));
            Assert.Equal(new long[] { 0, 1 }, videos.Select(v => v.Position));
            Assert.All(videos, v => Assert.Equal("clip", v.Description));

            // Another account sees none of them.
            var other = RunToCompletion(new YouTubeRetrieveTask(new YouTubeRetrieveStartData { CredentialToken = Token("other-account") }) { Id = "yo" }, out lastDone);
            Assert.Empty(((YouTubeRetrieveOutputData)other.OutputData).Videos);
        }
        File.Delete(first);
        File.Delete(second);
    }
}

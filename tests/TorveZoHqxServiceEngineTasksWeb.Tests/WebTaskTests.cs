using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TorveZo.Hqx.Service.Engine.Tasks;
using TorveZo.Hqx.Service.Engine.Tasks.Web.Dummy;
using TorveZo.Hqx.Service.Engine.Tasks.Web.FileDownload;
using TorveZo.Hqx.Service.Engine.Tasks.Web.Ftp;
using Xunit;

public class WebTaskTests
{
    // Starts the task on its thread as the engine does and waits for its completion event.
    static ThreadTaskCompletedData RunToCompletion(ThreadTask task, List<ThreadTaskProgress> progress)
    {
        ThreadTaskCompletedData done = null;
        var finished = new ManualResetEventSlim();
        ThreadTask.CompletedHandler onDone = (s, d) => { done = d; finished.Set(); };
        ThreadTask.ProgressChangedHandler onProgress = (s, p) => progress.Add(p);
        task.Completed += onDone;
        task.ProgressChanged += onProgress;
        task.Start();
        Assert.True(finished.Wait(30000));
        task.Completed -= onDone;
        task.ProgressChanged -= onProgress;
        return done;
    }

    [Fact]
    public void DummyTaskTicksToItsTotal()
    {
        var progress = new List<ThreadTaskProgress>();
        var task = new DummyUploadTask(new DummyUploadStartData { MillisecondsPerJump = 5, ItemsPerJump = 3, TotalItems = 10 }) { Id = "d1" };

        var done = RunToCompletion(task, progress);

        Assert.Equal(ThreadTaskStatus.Success, done.Status);
        Assert.Equal(new ulong[] { 0, 3, 6, 9, 10 }, progress.Select(p => p.ItemsDone));
        Assert.NotNull(((DummyUploadOutputData)done.OutputData).Guid);
    }

    [Fact]
    public void FtpUploadCreatesTheFoldersAndStoresTheFile()
    {
        var folder = "ut/" + Guid.NewGuid().ToString("N");
        var local = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");
        var payload = Enumerable.Range(0, 10000).Select(i => (byte)(i % 253)).ToArray();
        File.WriteAllBytes(local, payload);
        var task = new FtpUploadTask(new FtpUploadStartData
        {
            Url = "127.0.0.1", Username = "ftptest", Password = "ftptest", LocalFilePath = local, DestinationSubfolder = folder + "/a"
        }) { Id = "f1" };
        var progress = new List<ThreadTaskProgress>();

        var done = RunToCompletion(task, progress);

        Assert.Equal(ThreadTaskStatus.Success, done.Status);
        var output = (FtpUploadOutputData)done.OutputData;
        Assert.Equal(10000, output.BytesUploaded);
        Assert.Equal(payload, File.ReadAllBytes("/tmp/ftptest/" + folder + "/a/" + Path.GetFileName(local)));
        Assert.Equal(10000UL, progress.Last().ItemsDone);
        File.Delete(local);
    }

    [Fact]
    public void FileDownloadResumesAfterPauseAndChecksTheCrc()
    {
        var payload = Enumerable.Range(0, 50000).Select(i => (byte)(i % 251)).ToArray();
        var ranges = new List<string>();
        int port;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start(); port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var ctx = listener.GetContext();
                    long from = 0;
                    var range = ctx.Request.Headers["Range"];
                    if (ctx.Request.HttpMethod == "GET") lock (ranges) ranges.Add(range);
                    if (range != null)
                    {
                        from = long.Parse(range.Substring(6).TrimEnd('-'));
                        ctx.Response.StatusCode = 206;
                        ctx.Response.AddHeader("Content-Range", "bytes " + from + "-" + (payload.Length - 1) + "/" + payload.Length);
                    }
                    ctx.Response.ContentLength64 = payload.Length - from;
                    if (ctx.Request.HttpMethod == "GET") ctx.Response.OutputStream.Write(payload, (int)from, payload.Length - (int)from);
                    ctx.Response.Close();
                }
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();

        var destination = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".msi");
        var url = "http://127.0.0.1:" + port + "/update.msi";
        try
        {
            var task = new FileDownloadTask(new FileDownloadStartData { DownloadPath = url, DestinationPath = destination, CRC = "C9F4364D" }) { Id = "g1" };
            var progress = new List<ThreadTaskProgress>();
            var pauses = 0;
            task.ProgressChanged += (s, p) => { if (pauses++ == 0) task.Pause(); };

            var paused = RunToCompletion(task, progress);
            Assert.Equal(ThreadTaskStatus.Paused, paused.Status);
            var kept = new FileInfo(destination).Length;
            Assert.InRange(kept, 1, payload.Length - 1);

            var done = RunToCompletion(task, progress);
            Assert.Equal(ThreadTaskStatus.Success, done.Status);
            Assert.Equal(new[] { "bytes=0-", "bytes=" + kept + "-" }, ranges);
            Assert.Equal(payload, File.ReadAllBytes(destination));
            Assert.Equal(destination, ((FileDownloadOutputData)done.OutputData).FilePath);
            Assert.Equal(Path.GetFileName(destination), ((FileDownloadOutputData)done.OutputData).DisplayName);

            // The file is already there in full, so a wrong CRC fails the task without a download.
            var wrong = new FileDownloadTask(new FileDownloadStartData { DownloadPath = url, DestinationPath = destination, CRC = "00000000" }) { Id = "g2" };
            var failed = RunToCompletion(wrong, progress);
            Assert.Equal(ThreadTaskStatus.Failed, failed.Status);
            Assert.Contains("CRC does not match", failed.Error.ToString());
            Assert.Equal(2, ranges.Count);
        }
        finally
        {
            listener.Close();
            File.Delete(destination);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TaldaVo.ConnectLink.Common.Streams;

namespace TaldaVo.ConnectLink.Common
{
    /// <summary>
    /// Unpacks an update package into a folder (a USB drive's root for a thumb-drive update) on a
    /// thread of its own, reporting the file being written and the share of bytes done.
    /// </summary>
    public class ZipTask
    {
        public delegate void ZipProgressHandler(object sender, int fileNumber, int numFiles, long pctDone);

        public delegate void ZipCompleteHandler(object sender, Exception ex);

        public event ZipProgressHandler OnProgress;

        public event ZipCompleteHandler OnComplete;

        private volatile bool _cancel;

        public bool IsRunning { get; private set; }

        public void Unzip(string zipFile, string destinationFolder)
        {
            _cancel = false;
            IsRunning = true;
            new Thread(() => Run(zipFile, destinationFolder)) { IsBackground = true, Name = "ZipTask" }.Start();
        }

        public void Cancel()
        {
            _cancel = true;
        }

        private void Run(string zipFile, string destinationFolder)
        {
            Exception error = null;
            try
            {
                var zip = new ZipCompressedStream(zipFile, FileMode.Open);
                List<string> files = zip.GetEntries().Where(e => !e.EndsWith("/")).ToList();
                CopyStreamEventHandler progress = (s, args) =>
                {
                    if (_cancel)
                    {
                        args.CopyFileAction = CopyFileAction.Cancel;
                        return;
                    }
                    var handler = OnProgress;
                    if (handler != null)
                    {
                        handler(this, files.IndexOf(args.Name) + 1, files.Count,
                                args.TotalFileSize > 0 ? args.TotalBytesTransferred * 100 / args.TotalFileSize : 100);
                    }
                };
                if (!zip.ExtractToExistingFolder(new DirectoryInfo(destinationFolder), true, progress, null))
                {
                    error = new OperationCanceledException("Unzip cancelled");
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            IsRunning = false;
            var complete = OnComplete;
            if (complete != null)
            {
                complete(this, error);
            }
        }
    }
}

/*
 * Runs file copies, zip compression, zip extraction and recursive directory copies on a worker
 * thread while a modal ProgressPopup blocks the calling window, then reports success as a bool.
 * Each operation starts its worker before calling ShowDialog, because ShowDialog blocks until the
 * worker side closes the popup. The thread-pool paths share a CopyWrapper between the UI thread,
 * the worker and the progress callbacks, reached through the popup's Tag or the callback's tag.
 * CopyDirectory keeps its state in static fields instead, so every call resets and reuses the same
 * fields.
 */
using System;
using System.Collections.Generic;
using TaldaVo.ConnectLink.Gui.Windows;
using TaldaVo.ConnectLink.Common.Jobs;
using System.Windows;
using System.IO;
using TaldaVo.ConnectLink.Common;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common.Streams;
using System.Threading;
using Alert = TaldaVo.ConnectLink.Gui.Windows.Alert;
using JobLocation = TaldaVo.ConnectLink.Common.JobLocation;

namespace TaldaVo.ConnectLink.Gui
{
    public class GuiHelpers
    {
        /// <summary>
        /// Per-operation state: Cancel is set on the UI thread by the cancel handlers and polled by
        /// the progress callbacks on the worker.
        /// </summary>
        private class CopyWrapper
        {
            public IList<CopyFileTask> Files;
            public ProgressPopup Progress;
            public bool Cancel;
            /// <summary>
            /// Sum of all source lengths. It is raised to 1 when every file is empty, so the
            /// division in fileCopyCallback never divides by zero.
            /// </summary>
            public long TotalBytes;
            /// <summary>
            /// Bytes of files already finished, taken from each destination's length after its
            /// copy. It is the base that the current file's progress is added to.
            /// </summary>
            public long BytesSoFar;
        }
        
        /// <summary>
        /// One source and destination pair. The worker sets Completed from FileEx.Copy's result and
        /// stores in Error the exception that stopped the batch.
        /// </summary>
        public class CopyFileTask
        {
            private string mSrc;
            private string mDest;
            private bool mCompleted;
            private Exception mError;

            public CopyFileTask(string src, string dst)
            {
                this.mSrc = src;
                this.mDest = dst;
                this.mCompleted = false;
            }

            public string Source
            {
                get { return this.mSrc; }
            }

            public string Destination
            {
                get { return this.mDest; }
            }

            public bool Completed
            {
                get { return mCompleted; }
                internal set { mCompleted = value; }
            }

            public Exception Error
            {
                get { return mError; }
                set { mError = value; }
            }
        }

        /// <summary>
        /// Returns false, before anything is copied, on null or empty input or when any source file
        /// is missing. Otherwise it blocks in ShowDialog until ExecuteCopy closes the popup. It
        /// returns true only if every task reports Completed, and tasks after an exception are
        /// never attempted.
        /// </summary>
        public static bool TryCopyFilesWithProgress(Window owner, IList<CopyFileTask> filesToCopy)
        {
            if (filesToCopy == null || filesToCopy.Count == 0)
                return false;

            CopyWrapper wrapper = new CopyWrapper();

            //
            // Calculate total bytes
            //
            foreach (CopyFileTask task in filesToCopy)
            {
                FileInfo info = new FileInfo(task.Source);
                if (!info.Exists)
                    return false;
                
                // Example: sources of 300 and 700 bytes give TotalBytes 1000, the denominator for
                // the overall percentage.
                wrapper.TotalBytes += info.Length;
            }

            //
            // Avoid divide by zero errors
            //
            if (wrapper.TotalBytes == 0)
                wrapper.TotalBytes = 1;


            //
            // Initialize popup dialog
            //
            ProgressPopup popup = new ProgressPopup(owner);
            popup.Title = "Copying";
            popup.ShowCancelButton = true;
            popup.CancelButtonClicked += new EventHandler(popup_CancelButtonClicked);

            wrapper.Files = filesToCopy;
            wrapper.Progress = popup;
            // popup_CancelButtonClicked finds the wrapper through Tag, so Tag must be set before
            // ShowDialog lets the user press Cancel.
            popup.Tag = wrapper;

            // Queued before ShowDialog because ShowDialog blocks this thread until the worker
            // closes the popup.
            ThreadPool.QueueUserWorkItem(new WaitCallback(ExecuteCopy), wrapper);

            popup.ShowDialog();

            //
            // return false if any completed files are false
            //
            foreach (CopyFileTask task in filesToCopy)
            {
                if (task.Completed == false)
                    return false;
            }

            return true;
        }
        
        /// <summary>
        /// Copies the tasks in order on a thread-pool thread and passes the wrapper as the tag that
        /// fileCopyCallback reads. A false result from FileEx.Copy does not stop the loop, but the
        /// first exception is stored on its task and ends it.
        /// </summary>
        private static void ExecuteCopy(object state)
        {
            CopyWrapper cw = (CopyWrapper)state;
            foreach (CopyFileTask task in cw.Files)
            {
                task.Completed = false;
                cw.Progress.SetText("Copying: " + Path.GetFileName(task.Source));
                try
                {
                    task.Completed = FileEx.Copy(task.Source, task.Destination,
                        CopyFileOptions.None, fileCopyCallback, cw);

                    // If the destination does not exist, reading Length throws, and the catch
                    // below records that as this task's error.
                    cw.BytesSoFar += (new FileInfo(task.Destination).Length);
                }
                catch (Exception ex)
                {
                    task.Error = ex;
                    break;
                }
            }

            // The window can only be closed on its own thread, hence Dispatcher.Invoke. Closing it
            // ends ShowDialog in TryCopyFilesWithProgress, and the handler is removed first so
            // later clicks find nothing to act on.
            cw.Progress.Dispatcher.Invoke(
                new Action(() =>
                {
                    cw.Progress.Tag = null;
                    cw.Progress.CancelButtonClicked -= popup_CancelButtonClicked;
                    cw.Progress.Close();
                }));

            cw.Files = null;
            cw.Progress = null;
        }
        
        /// <summary>
        /// Runs on the UI thread and only sets the flag. The copy stops at the next
        /// fileCopyCallback.
        /// </summary>
        static void popup_CancelButtonClicked(object sender, EventArgs e)
        {
            ProgressPopup popup = (ProgressPopup)sender;
            CopyWrapper wrapper = (CopyWrapper)popup.Tag;
            wrapper.Cancel = true;
        }
        
        /// <summary>
        /// Called by FileEx.Copy with the wrapper as Tag. It cancels the copy when Cancel is set
        /// and otherwise reports overall progress.
        /// </summary>
        static void fileCopyCallback(object sender, CopyFileEventArgs args)
        {
            CopyWrapper cw = (CopyWrapper)args.Tag;
            ProgressPopup popup = cw.Progress;

            if (cw.Cancel)
            {
                args.CopyFileAction = CopyFileAction.Cancel;
                return;
            }

            long totalTransferred = cw.BytesSoFar + args.TotalBytesTransferred;
            // Example: BytesSoFar 300, current file 350 transferred and TotalBytes 1000 give 0.65,
            // shown as 65 percent.
            double percentDone = ((double)totalTransferred) / ((double)cw.TotalBytes);
            double percent = (percentDone * 100.0);
            popup.SetPercentDone((int)percent);
        }

        /// <summary>
        /// Returns false for empty names or a missing input directory. It returns false, after
        /// showing the message, when the worker threw, and false when the user cancelled. On cancel
        /// the output file is deleted and any failure to delete is ignored.
        /// </summary>
        public static bool TryCompressDirectory(Window owner, string inputDirectory, string outputFileName, bool useCompression)
        {
            if (string.IsNullOrEmpty(inputDirectory) || string.IsNullOrEmpty(outputFileName))
                return false;

            if (Directory.Exists(inputDirectory) == false)
                return false;

            ProgressPopup popup = new ProgressPopup(owner);
            popup.Title = "Compressing...";
            popup.ShowCancelButton = true;
            popup.CancelButtonClicked += new EventHandler(CopyStreamCancelButton);

            CopyWrapper cw = new CopyWrapper();
            popup.Tag = cw;
            cw.Progress = popup;
            
            // Captured by the lambda: written on the worker before the popup is closed and read
            // here only after ShowDialog returns.
            Exception exception = null;

            ThreadPool.QueueUserWorkItem(
                new WaitCallback(ExecuteAction),
                new Action(
                    delegate
                    {
                        try
                        {
                            using (ZipCompressedStream stream = new ZipCompressedStream(outputFileName, FileMode.OpenOrCreate))
                            {
                                stream.ReplaceWithDirectoryContents(
                                    new DirectoryInfo(inputDirectory), CopyStreamProgress, cw, useCompression);
                            }
                        }
                        catch (Exception ex)
                        {
                            exception = ex;
                        }

                        // Runs after the using block has disposed the stream, so the partial
                        // archive is closed before it is deleted.
                        if (cw.Cancel)
                        {
                            try
                            {
                                File.Delete(outputFileName);
                            }
                            catch { }
                        }

                        popup.Dispatcher.Invoke(
                        new Action(() =>
                        {
                            popup.Tag = null;
                            popup.CancelButtonClicked -= CopyStreamCancelButton;
                            popup.Close();
                        }));
                    }));

            popup.ShowDialog();

            // Read after the dialog has closed, when the worker has finished. An exception takes
            // precedence over cancellation in the result.
            bool cancel = cw.Cancel;
            cw.Progress = null;
            cw = null;

            if (exception != null)
            {
                Alert.ShowMessage(owner, "Error", exception.Message);
                return false;
            }

            return cancel == false;
        }

        /// <summary>
        /// Returns true without work for an uncompressed job. Otherwise it extracts the archive
        /// into a new subfolder of destinationFolder, named from the job's start time, and on
        /// success points the job at that folder.
        /// </summary>
        public static bool TryExtractJob(Window owner, CompressedJob job, string destinationFolder)
        {
            if (job == null || owner == null || string.IsNullOrEmpty(destinationFolder))
                return false;

            if (job.IsCompressed == false)
                return true;

            DirectoryInfo directory = new DirectoryInfo(destinationFolder);
            if (directory.Exists == false)
                return false;

            string folderName = 
                Utilities.GetCopyFolderName(job.StartTime.ToString("yyyy-MM-dd@hh-mm-ss").Replace('/', '-'), "_");
            
            directory = new DirectoryInfo(Path.Combine(directory.FullName, folderName));
            // An existing folder throws instead of returning false, so callers must handle the
            // exception.
            if (directory.Exists)
                throw new Exception("Folder already exists");

            DirectoryEx.CreateDirectory(directory.FullName);

            // overwrite is false because the folder was just created and holds nothing.
            if (TryUnCompressContents(owner, job.ArchiveFileName, directory.FullName, false))
            {
                // The job is changed only after a successful extraction. A failed or cancelled
                // extraction leaves it marked compressed.
                job.AbsoluteFolderPath = directory.FullName;
                job.IsCompressed = false;
                job.DatabaseFilePath = Path.Combine(job.AbsoluteFolderPath, JobLocation.WorkSpace.JobDbFileName);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same flow as TryCompressDirectory, but the output directory must already exist and
        /// nothing is deleted on cancel.
        /// </summary>
        public static bool TryUnCompressContents(Window owner, string inputFileName, string outputDirectory, bool overwrite)
        {
            if (string.IsNullOrEmpty(inputFileName) || string.IsNullOrEmpty(outputDirectory))
                return false;

            if (Directory.Exists(outputDirectory) == false)
                return false;

            ProgressPopup popup = new ProgressPopup(owner);
            popup.Title = "Decompressing...";
            popup.ShowCancelButton = true;
            popup.CancelButtonClicked += new EventHandler(CopyStreamCancelButton);

            CopyWrapper cw = new CopyWrapper();
            popup.Tag = cw;
            cw.Progress = popup;

            Exception exception = null;

            ThreadPool.QueueUserWorkItem(
                new WaitCallback(ExecuteAction),
                new Action(
                delegate
                {
                    try
                    {
                        // FileMode.Open makes a missing archive throw. The catch records it and it
                        // is shown as an error after the dialog closes.
                        using (ZipCompressedStream stream = new ZipCompressedStream(inputFileName, FileMode.Open))
                        {
                            stream.ExtractToExistingFolder(new DirectoryInfo(outputDirectory),
                                overwrite, CopyStreamProgress, cw);
                        }
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                    }

                    popup.Dispatcher.Invoke(
                    new Action(() =>
                    {
                        popup.Tag = null;
                        popup.CancelButtonClicked -= CopyStreamCancelButton;
                        popup.Close();
                    }));
                }));

            popup.ShowDialog();

            bool cancel = cw.Cancel;
            cw.Progress = null;
            cw = null;

            if (exception != null)
            {
                Alert.ShowMessage(owner, "Error", exception.Message);
                return false;
            }

            return cancel == false;
        }

        /// <summary>
        /// Adapts an Action to WaitCallback: the work is passed as the state object and run on the
        /// pool thread.
        /// </summary>
        private static void ExecuteAction(object state)
        {
            Action action = (Action)state;
            action.Invoke();
        }

        /// <summary>
        /// Shared by compression and extraction, so the text says "Compressing" for both. The
        /// percentage is per entry, not overall: 512 of 2048 bytes shows 25 percent.
        /// </summary>
        private static void CopyStreamProgress(object sender, CopyStreamEventArgs args)
        {
            CopyWrapper cw = (CopyWrapper)args.Tag;
            if (cw.Cancel)
            {
                args.CopyFileAction = CopyFileAction.Cancel;
                return;
            }

            cw.Progress.SetText("Compressing " + Path.GetFileName(args.Name));
            cw.Progress.SetPercentDone((int)((((double)args.TotalBytesTransferred) / ((double)args.TotalFileSize)) * 100.0));
        }

        /// <summary>
        /// Sets only the flag. The archive operation stops at the next CopyStreamProgress call.
        /// </summary>
        private static void CopyStreamCancelButton(object sender, EventArgs args)
        {
            ProgressPopup popup = (ProgressPopup)sender;
            CopyWrapper cw = (CopyWrapper)popup.Tag;
            cw.Cancel = true;
        }

        /// <summary>
        /// Source and destination folder pair for CopyDirectory.Copy.
        /// </summary>
        public struct DirectoryList
        {
            public string source;
            public string dest;
        }

        public class CopyDirectory
        {
            #region Class Members

            /// <summary>
            /// Combined source size from Utilities.GetDirSize, the denominator in
            /// DirectoryCopyCallback.
            /// </summary>
            private static long m_totalSize;
            private static Window parentWindow;
            private static System.ComponentModel.BackgroundWorker backgroundWorker;
            private static ProgressPopup mProgressWindow;
            private static DirectoryInfo m_currentDirectory;
            private static List<DirectoryList> m_dlist;
            private static string m_windowText;
            /// <summary>
            /// Bytes of files already copied, added after each file so the callback's percentage
            /// covers the whole run.
            /// </summary>
            private static long m_bytes;
            private static bool m_removeOriginal;

            #endregion

            #region Public Interfaces

            /// <summary>
            /// Totals the size of every source, then blocks in ShowProgressBar until the worker
            /// finishes. It returns the m_success value the worker stored before the window closed.
            /// </summary>
            public static bool Copy(List<DirectoryList> dlist, bool remove, string windowText, Window owner)
            {
                parentWindow = owner;
                m_totalSize = 0;
                m_bytes = 0;
                m_removeOriginal = remove;
                m_windowText = windowText;

                backgroundWorker = new System.ComponentModel.BackgroundWorker();
                backgroundWorker.DoWork += backgroundWorker_CopyDir;
                backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
                backgroundWorker.ProgressChanged += backgroundWorker_ProgressChanged;
                // Cancellation is off and the popup hides its cancel button, so the
                // CancellationPending check in DirectoryCopyCallback never fires.
                backgroundWorker.WorkerSupportsCancellation = false;
                backgroundWorker.WorkerReportsProgress = true;

                foreach (DirectoryList lst in dlist)
                    m_totalSize += Utilities.GetDirSize(lst.source);

                m_dlist = dlist;
                ShowProgressBar();
                return m_success;
            }

            /// <summary>
            /// Copies directory recursively 
            /// </summary>
            public static bool Copy(DirectoryInfo src, DirectoryInfo dst, bool remove, string windowText, Window owner)
            {
                parentWindow = owner;
                m_totalSize = 0;
                m_bytes = 0;
                m_removeOriginal = remove;
                m_windowText = windowText;

                backgroundWorker = new System.ComponentModel.BackgroundWorker();
                backgroundWorker.DoWork += backgroundWorker_CopyDir;
                backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
                backgroundWorker.ProgressChanged += backgroundWorker_ProgressChanged;
                backgroundWorker.WorkerSupportsCancellation = false;
                backgroundWorker.WorkerReportsProgress = true;

                // Single-pair form: builds a one-entry list so WalkDirs handles both overloads
                // alike.
                m_totalSize = Utilities.GetDirSize(src.FullName);
                m_dlist = new List<DirectoryList>();

                DirectoryList lst = new DirectoryList();
                lst.source = src.FullName;
                lst.dest = dst.FullName;
                m_dlist.Add(lst);
                ShowProgressBar();
                return m_success;
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// RunWorkerAsync captures the calling thread's synchronization context. Called from
            /// the UI thread, RunWorkerCompleted then runs inside ShowDialog's message loop, after
            /// mProgressWindow has been assigned.
            /// </summary>
            private static void ShowProgressBar()
            {
                //
                // Initialize/start worker thread
                // Initialize UI and starting ShowDialog()
                //
                backgroundWorker.RunWorkerAsync();
                mProgressWindow = new ProgressPopup(parentWindow);
                mProgressWindow.ShowCancelButton = false;
                mProgressWindow.SetText(m_windowText);
                mProgressWindow.ShowDialog();
            }
                        
            /// <summary>
            /// Copies each pair in order and deletes a source only after its copy returned true and
            /// removal was requested. It stops at the first failure, so earlier pairs stay copied
            /// or removed. Exceptions, including a failed delete, are logged here.
            /// </summary>
            private static bool WalkDirs()
            {
                foreach (DirectoryList lst in m_dlist)
                {
                    // source directory
                    DirectoryInfo src = new DirectoryInfo(lst.source);

                    //destination directory
                    DirectoryInfo dst = new DirectoryInfo(lst.dest);
                    // Kept so the catch can name the directory in the log entry.
                    m_currentDirectory = dst;

                    try
                    {
                        if (DirectoryCopy(src, dst))
                        {
                            if (m_removeOriginal == true)
                                Directory.Delete(src.FullName, true);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        ClassLogger logger = new ClassLogger(LoggingLibrary.ConnectLinkGui, "DirectoryCopy");
                        logger.CreateLogEntry(ex, "WalkDirs", 
                            "Error during copy-delete process in directory" + m_currentDirectory.FullName, "");
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Depth-first: creates the destination, copies this directory's files, then recurses
            /// into each subdirectory. It logs and returns false at the first failure. An exception
            /// from GetDirectories propagates to the catch in WalkDirs.
            /// </summary>
            private static bool DirectoryCopy(DirectoryInfo dir, FileSystemInfo dst)
            {
                ClassLogger logger = new ClassLogger(LoggingLibrary.ConnectLinkGui, "DirectoryCopy");

                FileInfo[] files;
                DirectoryInfo[] subDirs;

                try
                {
                    // Create the destination directory if it does not exist and list the source files.
                    if (!dst.Exists)
                        DirectoryEx.CreateDirectory(dst.FullName);

                    files = dir.GetFiles("*.*");
                }
                catch (Exception ex)
                {
                    string msg = string.Format("Error creating directory.  Message = {0}.", ex.Message);
                    logger.CreateLogEntry(ex, "DirectoryCopy", msg, msg);
                    return false;
                }

                foreach (FileInfo fi in files)
                {
                    try
                    {
                        FileInfo destFile = new FileInfo(Path.Combine(dst.FullName, fi.Name));
                        // No tag is passed because the callback reads the static fields.
                        FileEx.Copy(fi.FullName, destFile.FullName, CopyFileOptions.DontRaiseFullException,
                            DirectoryCopyCallback);
                    }
                    catch (Exception ex)
                    {
                        string msg = string.Format("Error copying file.  Message = {0}.", ex.Message);
                        logger.CreateLogEntry(ex, "DirectoryCopy", msg, msg);
                        return false;
                    }

                    // A fresh FileInfo, so Exists and Length describe the file after the copy.
                    // Bytes are counted only when it exists.
                    FileInfo file = new FileInfo(Path.Combine(dst.FullName, fi.Name));

                    Utilities.RemoveReadOnly(file.FullName);

                    if (file.Exists)
                        m_bytes += file.Length;

                }

                subDirs = dir.GetDirectories();

                foreach (DirectoryInfo subDir in subDirs)
                {
                    DirectoryInfo destSubDir = new DirectoryInfo(Path.Combine(dst.FullName, subDir.Name));

                    if (!DirectoryCopy(subDir, destSubDir))
                        return false;
                }

                return true;
            }
            #endregion

            #region Callbacks

            /// <summary>
            /// Background worker thread - progress
            /// </summary>
            private static void backgroundWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
            {
                mProgressWindow.SetPercentDone(e.ProgressPercentage);
            }

            /// <summary>
            /// Background worker thread - processing
            /// </summary>
            private static void backgroundWorker_CopyDir(object sender, System.ComponentModel.DoWorkEventArgs e)
            {
                // Also stored statically because Copy reads m_success after ShowDialog returns,
                // not e.Result.
                e.Result = WalkDirs();
                m_success = (bool)e.Result;
            }

            /// <summary>
            /// Backround worker thread - complete
            /// </summary>
            private static void backgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
            {
                // Closing the window ends ShowDialog in ShowProgressBar, which lets Copy return.
                mProgressWindow.Close();
            }
            
            private static bool m_success = true;

            /// <summary>
            /// Example: m_bytes 4000 plus 1000 transferred over m_totalSize 10000 gives 0.5, shown
            /// as 50 percent.
            /// </summary>
            private static void DirectoryCopyCallback(object sender, CopyFileEventArgs args)
            {
                double percentDone = (((double)m_bytes) + ((double)args.TotalBytesTransferred)) / m_totalSize;

                if (backgroundWorker.CancellationPending == true)
                {
                    args.CopyFileAction = CopyFileAction.Cancel;
                    return;
                }

                // Needed because the worker starts before ShowProgressBar assigns the window.
                if (mProgressWindow != null)
                {
                    mProgressWindow.SetPercentDone((int)(percentDone * 100.0));
                }

            }
            #endregion
        }
    }
}

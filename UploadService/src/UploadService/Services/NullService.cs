/*
 * Implements the account, upload and job interfaces without contacting any server. Credentials
 * always verify, UpdateJob returns no job id, and an upload copies the item's temp file in 100 KB
 * chunks to a local file with ".test" added to its full name. The upload loop keeps the same order
 * as the Connect upload: save the item Active, check for cancellation, read, write at the running
 * offset, save progress, and report when the whole percent rises. Cancelling deletes the partial
 * copy. It catches no exceptions, so file errors reach the caller.
 */
using System;
using System.IO;
using UploadServiceCommon;
using UploadService.Uploading;


namespace UploadService.Services
{
    public class NullService : IServiceAccount, IServiceUpload, IServiceJobReport
    {
        string mUserName;
        string mPassword;
        /// <summary>
        /// Set only by the one-argument constructor. The parameterless one leaves it null.
        /// </summary>
        Queue mQueue;
        /// <summary>
        /// Set at the start of each upload. AppendChunk reads it to see cancellation.
        /// </summary>
        ThreadedQueueTask mTaskHandler;

        public NullService() { }

        public NullService(Queue queue) {
            mQueue = queue;
        }
        #region IServiceAccount Members

        public string ServiceName { get { return "NullService"; } }
        public string ServiceSignUpUrl 
        {
            get { return "http://nowhere.com/"; }
        }

        public void ClearCredentials() { }
        public bool TryVerifyCredentials(out bool needsUserName,
                                         out bool needsPassword,
                                         out bool expired)
        {
            needsUserName = false;
            needsPassword = false;
            expired = false;
            return true;
        }
        /// <summary>
        /// Always true, so the credential check in UploadQueueItem never throws.
        /// </summary>
        public bool CredentialsValid { get { return true; } }

        public string UserName
        {
            get { return mUserName; }
            set
            {
                // Null becomes an empty string here, while Password below keeps null as given.
                if (mUserName == value) return;
                if (value != null) mUserName = value;
                else mUserName = "";
            }
        }

        public string Password
        {
            get { return mPassword; }
            set
            {
                if (mPassword == value) return;
                mPassword = value;
            }
        }
        #endregion

        #region IServiceUpload Members
        public Status UploadQueueItem(QueueItem queueItem, ThreadedQueueTask queueTask) 
        {
            mTaskHandler = queueTask;
            if (mTaskHandler == null) throw new Exception("No task handler for upload");

            var file = new FileInfo(queueItem.TempFileName);
            if (!file.Exists) throw new FileNotFoundException("Could not find media element", file.FullName);

            bool needsUserName, needsPassword, expired;
            if (!CredentialsValid && !TryVerifyCredentials(out needsUserName, out needsPassword, out expired))
            {
                if (expired) throw new ExpiredCredentialsException("Credentials not valid current date and time");
                throw new InvalidCredentialsException("Invalid Credentials");
            }

            int lastPercent = 0;
            queueItem.Status = Status.Active;
            mTaskHandler.WriteQueueItem(mQueue, queueItem);   // update status obj on disk 
            // Besides the disk write, this path also sends an item update before the transfer
            // starts.
            mTaskHandler.SendQueueItemUpdate(mQueue, queueItem);

            const int ChunkSize = 1024*100;
            var fileLength = file.Length;
            // The copy goes next to the source, so a temp file a.tmp is written to a.tmp.test in
            // the same folder.
            var fileName = file.FullName + ".test";

            using (var fileStream = file.OpenRead())
            {
                var buffer = new byte[ChunkSize];
                long uploaded = 0;

                while (true)
                {
                    if (mTaskHandler.IsCancelSet || mTaskHandler.IsCancelSetForCurrentItem)
                    {
                        RemoveFile(fileName);
                        queueItem.Status = Status.Canceled;
                        mTaskHandler.WriteQueueItem(mQueue, queueItem);
                        return Status.Canceled;
                    }
                    int nBytes = fileStream.Read(buffer, 0, ChunkSize);
                    // End of file, including an empty file on the first pass, completes the item
                    // and keeps the copy.
                    if (nBytes == 0)
                    {
                        queueItem.Status = Status.Completed;
                        mTaskHandler.WriteQueueItem(mQueue, queueItem);
                        mTaskHandler.SendProgressReport(mQueue, queueItem);
                        return Status.Completed;
                    }
                    // False means a cancel flag was set after the chunk was written. The loop then
                    // breaks to the cancel handling below.
                    if (!AppendChunk(fileName, buffer, nBytes, uploaded)) break;
                    uploaded += nBytes;
                    queueItem.BytesTransferred = uploaded;
                    mTaskHandler.WriteQueueItem(mQueue, queueItem);   // update status obj on disk 
                    // don't tell anything if the percent hasn't changed by a whole percent value
                    var percent = (int)(((double)uploaded / fileLength) * 100);
                    // Uses the same whole-percent throttle as the Connect upload. For a
                    // 204800-byte file, 102400 bytes gives 50, so reports go out at 50 and again
                    // at 100.
                    if (percent > lastPercent)
                    {
                        mTaskHandler.SendProgressReport(mQueue, queueItem);
                        lastPercent = percent;
                    }
                }
                if (mTaskHandler.IsCancelSet || mTaskHandler.IsCancelSetForCurrentItem)
                {
                    RemoveFile(fileName);
                    queueItem.Status = Status.Canceled;
                    mTaskHandler.WriteQueueItem(mQueue, queueItem);
                    return Status.Canceled;
                }
        
                // Any other exit leaves the item as Active so it can be picked up again.
                queueItem.Status = Status.Active;
                mTaskHandler.WriteQueueItem(mQueue, queueItem);
                return Status.Active;
            }
        } // end upload queue item
        #endregion

        #region IServiceJobController
        public void UpdateJob(
            ref int? jobId, DateTime startTime,
            string description, string reasonForCall, int contactId,
            string privateNotes, string jobStreet, string jobCity,
            string jobRegion, string JobPostalCode)
        {
            // Always writes back null, whatever id was passed in.
            jobId = null;
        } // end update job
        #endregion

        #region Util
        void RemoveFile(string file)
        {
            // Errors while deleting are only written to trace output, so a cancel still completes.
            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
        }
        bool AppendChunk(string destName, byte[] buffer, int length, long fileOffset)
        {
            // OpenOrCreate with an explicit seek writes each chunk at its source offset, so a
            // rerun overwrites the earlier copy from the start instead of appending to it.
            using (var fs = new FileStream(destName, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                fs.Seek(fileOffset, SeekOrigin.Begin);
                fs.Write(buffer, 0, length);
            }
            // Cancellation is checked after writing, so the chunk just written stays in the copy
            // until RemoveFile deletes it.
            if (mTaskHandler.IsCancelSet || mTaskHandler.IsCancelSetForCurrentItem)
                return false;
            return true;
        }

        #endregion
    } // end class
} // end namespace 

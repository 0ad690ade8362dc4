/*
 * Sends one queue item's temp file to the Connect file service in chunks and records every change
 * of state on the item. UploadQueueItem checks the file and credentials, then opens one WcfCall
 * session. Inside it, SetupUpload opens an upload, AppendChunk sends 100 KB chunks at rising
 * offsets, and CompleteUpload finishes by attaching the date, job id, title and caption. After
 * each step the item is written back through the task handler so its progress is kept on disk, and
 * cancellation is checked before every chunk. Communication, timeout and other errors become the
 * item's status and error type instead of being thrown.
 */
using System;
using System.IO;
using System.Threading;
using System.ServiceModel;
using System.Reflection;


using UploadServiceCommon;
using TaldaVo.Common;
using UploadService.Uploading;

namespace UploadService.Services.Galberix
{
    public class ConnectUpload : ConnectBase, IServiceUpload
    {
        #region Members
        /// <summary>
        /// The owning queue, passed with the item to every task-handler write and report.
        /// </summary>
        readonly Queue mQueue;
        /// <summary>
        /// Set at the start of each UploadQueueItem so AppendChunk can see cancellation, and reset
        /// to null at the end of that call.
        /// </summary>
        ThreadedQueueTask mTaskHandler;
        #endregion

        #region Constructors
        public ConnectUpload(Queue queue)
        {
            if (queue == null) throw new Exception("Queue cannot be null");
            mQueue = queue; 
        }

        #endregion

        #region IServiceUpload Members
        public Status UploadQueueItem(QueueItem queueItem, ThreadedQueueTask queueTask)
        {
            // don't go further if not actually trying to upload something!
            if (queueItem == null)
                return Status.Completed;

            // Failures from here up to the credential check are thrown to the caller, because they
            // happen before the try block below.
            mTaskHandler = queueTask;
            if (mTaskHandler == null) throw new Exception("No task handler for upload");

            var file = new FileInfo(queueItem.TempFileName);
            if (!file.Exists) throw new FileNotFoundException("Could not find media element", file.FullName);

            bool needsUserName, needsPassword, expired;
            // Uses the cached token while it is valid. Only otherwise does it log in, turning a
            // failure into the expired or invalid exception.
            if (!CredentialsValid && !TryVerifyCredentials(out needsUserName, out needsPassword, out expired))
            {
                if (expired) throw new ExpiredCredentialsException("Credentials not valid current date and time");
                throw new InvalidCredentialsException("Invalid Credentials");
            }

            int lastPercent = 0;
            ClassLogger cl = new ClassLogger (LoggingLibrary.ActionOriented, "UploadService.ServicesGalberix.ConnectUpload");
            cl.CreateLogEntry(ErrorSeverity.Debug, MethodBase.GetCurrentMethod().Name, "Uploading QueueItem " + queueItem.ToString(), "");
            queueItem.Status = Status.Active;
            // The item is saved as Active before any transfer, so the state on disk shows it in
            // progress.
            mTaskHandler.WriteQueueItem(mQueue, queueItem);   // update status obj on disk 

            try
            {
                WcfCall<FileClient>.Use(fc =>
                {
                    // With 100 KB chunks, a 250 KB file goes as 102400, 102400 and 51200 bytes at
                    // offsets 0, 102400 and 204800.
                    const int chunkSize = 1024*100;
                    var fileLength = file.Length;

                    var rtcFile = SetupUpload(fc, file.Name);
                    using (var fileStream = file.OpenRead())
                    {
                        byte[] buffer = new byte[chunkSize];
                        long uploaded = 0;

                        while (true)
                        {
                            // Checked before each read. On cancellation the partial file is
                            // removed from the server and the lambda returns, so the method ends
                            // with status Canceled.
                            if (mTaskHandler.IsCancelSet || mTaskHandler.IsCancelSetForCurrentItem)
                            {
                                fc.RemoveFile(rtcFile, Token);
                                queueItem.Status = Status.Canceled;
                                mTaskHandler.WriteQueueItem(mQueue, queueItem);
                                return;
                            }
                            int nBytes = fileStream.Read(buffer, 0, chunkSize);
                            // Zero bytes means end of file. An empty file reaches this on the
                            // first pass, before any percent is computed from its length.
                            if (nBytes == 0)
                            {
                                // The server completes the upload before the status is saved, so a
                                // failure here is caught below and the item is not marked
                                // Completed.
                                CompleteUpload(queueItem, fc, rtcFile);
                                queueItem.Status = Status.Completed;
                                mTaskHandler.WriteQueueItem(mQueue, queueItem);             // update status obj on disk 
                                mTaskHandler.SendProgressReport(mQueue, queueItem);
                                return;
                            }
                            // A false result means cancellation was seen before the chunk was
                            // sent. The loop then breaks to the cancel check below.
                            if (!AppendChunk(fc, rtcFile, buffer, nBytes, uploaded)) break;
                            uploaded += nBytes;
                            queueItem.BytesTransferred = uploaded;
                            mTaskHandler.WriteQueueItem(mQueue, queueItem);   // update status obj on disk 
                            // don't tell anything if the percent hasn't changed by a whole percent value
                            var percent = (int)((uploaded * 100.0) / fileLength);
                            // Reports only when the whole percent rises. With a 1,000,000-byte
                            // file the first chunk gives (102400*100.0)/1000000 = 10, so a report
                            // goes out, and the next one waits for a value above 10.
                            if (percent > lastPercent)
                            {
                                mTaskHandler.SendProgressReport(mQueue, queueItem);
                                lastPercent = percent;
                            }
                        }
                        // After a break the cancel flags are checked again, because AppendChunk
                        // looks only at IsCancelSet.
                        if (mTaskHandler.IsCancelSet || mTaskHandler.IsCancelSetForCurrentItem)
                        {
                            fc.RemoveFile(rtcFile, Token);
                            queueItem.Status = Status.Canceled;
                            mTaskHandler.WriteQueueItem(mQueue, queueItem);
                            return;
                        }
                        queueItem.Status = Status.Active;
                        mTaskHandler.WriteQueueItem(mQueue, queueItem);
                    }
                });
            }
            catch (CommunicationException ex)
            {
                // Endpoint-not-found and server-busy errors leave the item Stopped with a specific
                // error type, and other communication errors mark it Errored. This branch appends
                // to Errors, while the two branches below replace it.
                if (ex is EndpointNotFoundException)
                {
                    queueItem.ErrorType = ErrorType.ServiceUnavailable;
                    queueItem.Status = Status.Stopped;
                }
                else if (ex is ServerTooBusyException)
                {
                    queueItem.ErrorType = ErrorType.ServerTooBusy;
                    queueItem.Status = Status.Stopped;
                }
                else
                {
                    queueItem.ErrorType = ErrorType.CommunicationError;
                    queueItem.Status = Status.Errored;
                }
                queueItem.Errors += ex.ToString();
                mTaskHandler.WriteQueueItem(mQueue, queueItem);             // update status obj on disk
                mTaskHandler.SendProgressReport(mQueue, queueItem);
                mTaskHandler.SendQueueItemErrorReport (mQueue, queueItem, ex.ToString());
                cl.CreateLogEntry(ex, MethodBase.GetCurrentMethod().Name, "UploadQueueItem caught exception", "");
            }
            catch (TimeoutException ex)
            {
                // A timeout also stops the item instead of marking it Errored.
                queueItem.Status = Status.Stopped;
                queueItem.ErrorType = ErrorType.Timeout;
                queueItem.Errors = ex.ToString();
                mTaskHandler.WriteQueueItem(mQueue, queueItem);             // update status obj on disk
                mTaskHandler.SendProgressReport(mQueue, queueItem);
                mTaskHandler.SendQueueItemErrorReport (mQueue, queueItem, ex.ToString());
                cl.CreateLogEntry(ex, MethodBase.GetCurrentMethod().Name, "UploadQueueItem caught exception", "");
            }
            catch (Exception ex)
            {
                // Anything else, including a failed Token check or an exception from SetupUpload,
                // AppendChunk or CompleteUpload, marks the item Errored with ErrorType.Unknown.
                queueItem.Status = Status.Errored;
                queueItem.ErrorType = ErrorType.Unknown;
                queueItem.Errors = ex.ToString();
                mTaskHandler.WriteQueueItem(mQueue, queueItem);             // update status obj on disk
                mTaskHandler.SendProgressReport(mQueue, queueItem);
                mTaskHandler.SendQueueItemErrorReport (mQueue, queueItem, ex.ToString());
                cl.CreateLogEntry(ex, MethodBase.GetCurrentMethod().Name, "UploadQueueItem caught exception", "");

            }

            mTaskHandler = null;
            cl.CreateLogEntry(ErrorSeverity.Debug, MethodBase.GetCurrentMethod().Name, "CompletedUpload of QueueItem " + queueItem.ToString(), "");
            // Returns whatever status the item ended with: Completed, Canceled, Active, Stopped or
            // Errored.
            return queueItem.Status;
        } // end upload queue item
        #endregion

        #region Private Mechanics
        AuthorizationToken Token
        {
            get
            {
                // Every server call reads the token here. A token that enters the five-minute
                // margin during a long upload makes the next call throw
                // InvalidCredentialsException.
                if (!CredentialsValid) throw new InvalidCredentialsException("Not logged on, or credentials expired.");
                return BaseToken;
            }
        }
        RTCFile SetupUpload(FileClient fc, string name)
        {
            if (fc == null) throw new ArgumentNullException("FileClient");
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("FileName");

            // Two attempts; a failure re-verifies credentials first, and the second failure
            // rethrows the original exception.
            for (int i = 0; i < 2; i++)	// retry for authentication issue 
            {
                try
                {
                    // The Token check can throw inside this try, so a token about to expire also
                    // leads to a re-verification.
                    return fc.SetupUpload(name, Token);
                }
                catch
                {
                    bool needsUserName, needsPassword, expired;
                    var success = TryVerifyCredentials(out needsUserName, out needsPassword, out expired);
                    if (!success)
                    {
                        if (needsUserName || needsPassword)
                            throw new Exception("Could not authenticate");
                        if (expired)
                            throw new Exception("Credentials expired");
                        // The short pause applies only when verification failed without a missing
                        // or expired credential, for example an unsuccessful login status or an
                        // exception during login.
                        Thread.Sleep(10);
                    }
                    // On the second attempt the original exception is rethrown, even if the
                    // re-verification succeeded.
                    if (i == 1) throw;
                }
            }
            throw new Exception("Unable to begin file upload");
        }
        bool AppendChunk(FileClient fc, RTCFile file, byte[] buffer, int length, long fileOffset)
        {
            if (fc == null) throw new ArgumentNullException("FileClient");
            if (file == null) throw new ArgumentNullException("RTCFile");
            // A null or empty buffer and a length of zero or less are all rejected with
            // ArgumentNullException.
            if (buffer == null || buffer.Length == 0 || length <= 0) throw new ArgumentNullException("UploadBuffer");

            // copy the buffer down if we don't need all the trailing bytes
            if (buffer.Length != length)
            {
                var newBuffer = new byte[length];
               Array.Copy(buffer, newBuffer, length);
                buffer = newBuffer;
            }
            // Returning false skips sending this chunk. Only the overall cancel flag is checked
            // here, and the per-item flag is left to the caller.
            if (mTaskHandler.IsCancelSet) 
                return false;
            fc.AppendChunk(file, buffer, fileOffset, Token);
            return true;
        }
        void CompleteUpload(QueueItem item, FileClient fc, RTCFile file)
        {
            if (fc == null) throw new ArgumentNullException("FileClient");
            if (file == null) throw new ArgumentNullException("RTCFile");

            DateTime date;
            // A missing or unparsable Date entry falls back to the current local time.
            if (!DateTime.TryParse(item.MetaData["Date"] as string, out date))
            {
                date = DateTime.Now;
            }

            int? jobId = null;
            string jId = item.MetaData.GetValue<string>("ConnectJobId", "");
            int tempId;
            // An empty or non-numeric ConnectJobId sends a null job id.
            if (!string.IsNullOrEmpty(jId) && int.TryParse(jId, out tempId))
            {
                jobId = tempId;
            }


            // Passes "" as the GetValue default for both title and caption.
            fc.CompleteUpload(file,
                              item.OriginalFileName,
                              date,
                              jobId,
                              item.MetaData.GetValue<string>("Title", ""),
                              item.MetaData.GetValue<string>("Caption", ""),
                              Token);

        }
        #endregion
    } // end class
} // end namespace 

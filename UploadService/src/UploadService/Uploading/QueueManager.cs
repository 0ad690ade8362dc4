/*
 * Uploads stored queues one at a time on a background worker thread. QueueManager's loop reads
 * every queue from the database and hands the first one to its single ThreadedQueueTask. It then
 * blocks in WaitForCompletion while that object runs the mapped upload service over the queue's
 * items, writes statuses to the database and broadcasts status commands to clients. When no queue
 * is loaded, the loop sleeps on a ManualResetEvent that PokeQueueThread sets, which the
 * communication handler triggers through QueueModified. Cancel and delete calls from other threads
 * update the database and raise volatile flags on the task, which the service receives in
 * UploadQueueItem and which also decide the queue's final status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Reflection;
using TaldaVo.Common;
using UploadServiceCommon.Parsers;
using UploadServiceCommon;
using UploadServiceCommon.Database;
using UploadService.Services;
using UploadService.Utils;

namespace UploadService.Uploading
{
    /// <summary>
    /// Owns the worker thread, the communication handler and the one task slot. The
    /// IDatabaseSerializable members report a fixed group name and no properties, and accept no
    /// settings.
    /// </summary>
    public class QueueManager : IDatabaseSerializable
    {
        /// <summary>
        /// Written by Start and Stop on the caller's thread and read by the worker loop on each
        /// pass; volatile makes the loop see Stop's write without a lock.
        /// </summary>
        private volatile bool mRunning;
        private Thread mThread;
        /// <summary>
        /// Manual-reset event that wakes the worker. The loop resets it at the top of each pass and
        /// PokeQueueThread sets it. Because it stays set until the next reset, a poke that arrives
        /// while the loop is reading the database is not lost.
        /// </summary>
        private ManualResetEvent mThreadWait = new ManualResetEvent(false);

        /// <summary>
        /// The only task slot, so at most one queue uploads at a time. The same instance is exposed
        /// through the ThreadedQueueTask property, so other code can cancel, delete or report on
        /// the running queue.
        /// </summary>
        ThreadedQueueTask mCurrentThreadTask = new ThreadedQueueTask();
        QueueCommunicationHandler mCommHandler = new QueueCommunicationHandler();

        #region Public API

        public QueueManager()
        {
        }

        /// <summary>
        /// Creates the worker and then subscribes to queue-change events, so a change can wake the
        /// loop as soon as the handler starts.
        /// </summary>
        public void Start()
        {
            // A second call returns here, so it neither creates a second worker nor adds the event
            // handler twice.
            if (mRunning)
                return;
            mRunning = true;

            mThread = new Thread(new ThreadStart(ProcessQueueThread));
            mThread.Name = "Process Upload Queues";
            // A background thread does not keep the process alive if Stop is never called.
            mThread.IsBackground = true;
            mThread.Priority = ThreadPriority.Normal;
            mThread.Start();

            // Each QueueModified event pokes the worker, so a new or changed queue is picked up
            // without waiting for a timeout.
            mCommHandler.QueueModified += new EventHandler(mCommHandler_QueueModified);
            mCommHandler.Start();

            ClassLogger log = new ClassLogger(LoggingLibrary.UploadService, "UploadService.Uploading.QueueManager");
            log.CreateLogEntry(ErrorSeverity.Information, MethodBase.GetCurrentMethod().Name, "QueueManager Started", "");
        }

        /// <summary>
        /// Logs the stop even when the manager is not running. It then stops the handler before it
        /// clears mRunning, so no further pokes arrive while the worker shuts down.
        /// </summary>
        public void Stop()
        {
            ClassLogger log = new ClassLogger(LoggingLibrary.UploadService, "UploadService.Uploading.QueueManager");
            log.CreateLogEntry(ErrorSeverity.Information, MethodBase.GetCurrentMethod().Name, "QueueManager Stopped", "");

            if (mRunning == false)
                return;

            mCommHandler.Stop();
            // Removing a new delegate instance works because delegates compare equal by target and
            // method.
            mCommHandler.QueueModified -= new EventHandler(mCommHandler_QueueModified);

            // The loop sees this only at its next while check. A worker blocked in the untimed
            // WaitOne on an empty queue list is not woken here, so it is the Join timeout below
            // that decides how it ends.
            mRunning = false;

            if (mThread != null)
            {
                // Join waits at most 5 * 1000 = 5000 ms and returns false if the worker is still
                // running, in which case the thread is aborted. The field is cleared in both
                // cases, so a later Start creates a fresh thread.
                if (!mThread.Join(5 * 1000))
                    mThread.Abort();
                mThread = null;
            }
        }

        /// <summary>
        /// Returns the same object on every call. Callers use it to cancel, delete or broadcast for
        /// the queue being uploaded.
        /// </summary>
        public ThreadedQueueTask ThreadedQueueTask
        {
            get
            {
                return mCurrentThreadTask;
            }
        }

        /// <summary>
        /// Runs on whatever thread the communication handler raises the event on, and only sets the
        /// wait event.
        /// </summary>
        void mCommHandler_QueueModified(object sender, EventArgs e)
        {
            PokeQueueThread();
        }

        /// <summary>
        /// Locking on the event object orders this Set against the loop's Reset, which takes the
        /// same lock, so the two never interleave.
        /// </summary>
        public void PokeQueueThread()
        {
            lock (mThreadWait)
            {
                mThreadWait.Set();
            }
        }

        /// <summary>
        /// Worker loop that repeats until mRunning is false. Each pass resets the wait event, reads
        /// all queues and tries the first one. It then waits according to the outcome: untimed when
        /// there are no queues, up to a minute when the queue is still pending, active or awaiting
        /// retry, and 50 ms otherwise.
        /// </summary>
        void ProcessQueueThread()
        {
            // Pass counter for the forced garbage collection. It starts at 500 and drops by one
            // each pass, so the collection runs on the 500th pass and the counter goes back to
            // 500.
            int adjustedFrequency = 500;
            while (mRunning)
            {
                adjustedFrequency--;

                // Reset happens before the database read on purpose. A poke during the read then
                // leaves the event set, and the following WaitOne returns at once.
                lock (mThreadWait)
                {
                    mThreadWait.Reset();
                }
                
                try
                {
                    if (adjustedFrequency <= 0)
                    {
                        System.GC.Collect();
                        System.GC.WaitForPendingFinalizers();
                        adjustedFrequency = 500;
                    }

                    List<Queue> queues = null;
                    // The adapter is disposed by the using block before the queue is processed, so
                    // no database connection stays open during the upload.
                    using (UploadService.Database.Adapters.QueuesAdapter adapter = new UploadService.Database.Adapters.QueuesAdapter(
                        UploadService.Database.DatabaseConnection.Instance.DatabaseType,
                        UploadService.Database.DatabaseConnection.Instance.ConnectionString, 
                        true))
                    {
                        adapter.Execute();
                        queues = adapter.GetAllQueues();
                    }

                    // With nothing to upload, the worker sleeps until it is poked. The 50 ms pause
                    // after waking gives a burst of changes time to settle before the next read.
                    if (queues == null || queues.Count == 0)
                    {
                        mThreadWait.WaitOne();
                        Thread.Sleep(50);
                    }
                    else
                    {
                        // Only queues[0] is offered. If TrySetCurrentTask rejects it, because of
                        // its status, an invalid service type or a busy slot, the loop starts the
                        // next pass at once without any wait.
                        if (mCurrentThreadTask.TrySetCurrentTask(queues[0]))
                        {
                            // Blocks this thread for the whole upload. WaitForCompletion frees the
                            // slot in its finally block before it returns.
                            Status status = mCurrentThreadTask.WaitForCompletion();
                            // These statuses mean the queue is not finished: credential checks
                            // threw, or items or the connection need a retry. Waiting up to one
                            // minute, or until poked, spaces out the next attempt.
                            if (status == Status.Pending || status == Status.Active || status == Status.AwaitingRetry)
                            {
                                mThreadWait.WaitOne(TimeSpan.FromMinutes(1));
                                Thread.Sleep(50);
                            }
                            else
                            {
                                // For any other status the finished queue object goes to the
                                // communication handler, and the loop reads the queues again after
                                // 50 ms. WaitForCompletion updated this object's Status in place
                                // through WriteQueueStatus.
                                mCommHandler.SignalQueueChanged(queues[0]);
                                Thread.Sleep(50);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure anywhere in the pass, including the database read, is logged. The
                    // 500 ms pause keeps a repeating failure from looping without rest.
                    ClassLogger log = new ClassLogger(LoggingLibrary.UploadService, "UploadService.Uploading.QueueManager");
                    log.CreateLogEntry(ex, MethodBase.GetCurrentMethod().Name, "QueueManager caught exception", "");
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Constant key that identifies this object's group to the database serialization.
        /// </summary>
        public string GroupName
        {
            get { return "UploadService.QueueManager"; }
        }

        /// <summary>
        /// Ignores every name and value it receives.
        /// </summary>
        public void SetPropertyValue(string propertyName, string propertyValue)
        {
            // client shouldn't be setting anything 
        }

        /// <summary>
        /// A new empty list is returned on each call, so callers may change it freely.
        /// </summary>
        public List<KeyValuePair<string, string>> GetPropertyValues()
        {
            // currently there are no details we need to get
            return new List<KeyValuePair<string, string>>();
        }
        #endregion
    }


    /// <summary>
    /// Holds at most one queue and runs it on the thread that calls WaitForCompletion. Other
    /// threads call the Cancel and Delete methods, which share lock(this) with the slot's claim and
    /// release. The flags are volatile so the upload code sees a cancel raised from another thread
    /// without taking the lock.
    /// </summary>
    public class ThreadedQueueTask
    {
        /// <summary>
        /// Null means the slot is free. TrySetCurrentTask sets it and only the finally block of
        /// WaitForCompletion clears it.
        /// </summary>
        Queue mCurrentQueueTask;
        volatile bool mActive;
        /// <summary>
        /// Set by CancelQueueId and DeleteQueueId when their id matches the running queue. It is
        /// cleared when a queue is claimed and again when the run ends.
        /// </summary>
        volatile bool mCancelSet;
        /// <summary>
        /// Cleared before each item's upload and raised by CancelQueueItem only for the item being
        /// uploaded, so it never outlives that item.
        /// </summary>
        volatile bool mCancelSetCurrentItemOnly;

        #region Public API

        /// <summary>
        /// True from a successful TrySetCurrentTask until WaitForCompletion's finally block runs.
        /// </summary>
        public bool IsThreadActive()
        {
            lock (this)
            {
                return mActive;
            }
        }

        /// <summary>
        /// False whenever the slot is empty; otherwise an ordinal string comparison against the
        /// running queue's id.
        /// </summary>
        public bool IsQueueIdActive(string queueId)
        {
            lock (this)
            {
                if (mCurrentQueueTask == null || mCurrentQueueTask.QueueId != queueId)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Rejects null and Canceled, WaitingForReview or Errored queues; any other status, such as
        /// Failed or AwaitingRetry, is accepted. These checks and the service check read only the
        /// argument, so they run outside the lock. The lock makes the test-and-claim of the slot
        /// atomic, so two callers can never both claim it.
        /// </summary>
        public bool TrySetCurrentTask(Queue queue)
        {
            if (queue == null || queue.Status == Status.Canceled || queue.Status == Status.WaitingForReview || queue.Status == Status.Errored)
                return false;

            // A queue type with no valid service mapping is refused before the slot is claimed, so
            // GetServiceUpload in WaitForCompletion gets a mapped type.
            if (UploadService.Services.ServiceMapper.IsServiceValid(queue.QueueType) == false)
                return false;

            lock (this)
            {
                // A busy slot returns false at once; the caller does not wait for it to free.
                if (mCurrentQueueTask != null)
                    return false;
                mCurrentQueueTask = queue;
                mActive = true;
                // Clears a cancel flag that could be left from a cancel request made after the
                // previous run ended.
                mCancelSet = false;
            }

            return true;
        }

        /// <summary>
        /// Runs the claimed queue on the caller's thread and returns its final status. It marks the
        /// queue Active, broadcasts it, resolves the service and checks credentials. Then it
        /// uploads the items, marks the queue for retry, or errors the queue and every item. The
        /// finally block frees the slot on every path, including the early returns.
        /// </summary>
        public Status WaitForCompletion()
        {
            // Stays Initializing only when no queue was claimed; every other path assigns a status
            // or returns Pending.
            Status status = Status.Initializing;
            ClassLogger log = new ClassLogger(LoggingLibrary.UploadService, "UploadService.Uploading.QueueManager");
            try
            {
                lock (this)
                {
                    // Returning inside the lock is fine; the finally block still runs and clears
                    // fields that are already clear.
                    if (mCurrentQueueTask == null)
                        return status;
                }

                // The Active status is stored and broadcast before any network work, so clients
                // see the queue start even if the credential check blocks.
                WriteQueueStatus(mCurrentQueueTask, Status.Active);
                SendQueueUpdate(mCurrentQueueTask);

                // A service that does not implement IServiceAccount becomes null in the cast
                // below, and CheckCredentials then returns true, which skips verification.
                IServiceUpload service = UploadService.Services.ServiceMapper.GetServiceUpload(mCurrentQueueTask);
                
                // Check credentials.  True can be set here only if the account verification is successful.
                bool needsUser;
                bool needsPass;
                // After a false result, expired decides whether the queue gets SessionExpired or
                // BadCredentials.
                bool expired;
                // Three outcomes: null when verification threw, true when it passed or the service
                // has no account interface, and false when both attempts were rejected.
                bool? checkResult = CheckCredentials(service as IServiceAccount, out needsUser, out needsPass, out expired);
                if (checkResult == null)
                {
                    // The queue stays Active in the database. The finally block still frees
                    // the slot, and the manager waits before trying again.
                    return Status.Pending;
                }
                else if (checkResult.Value == true)
                {
                    // success starts true and any errored item clears it; p2pRetry is raised by
                    // any item the service leaves as AwaitingRetry.
                    bool success = true;
                    bool p2pRetry = false;
                    // A queue with a null or empty item list still calls the service once, with a
                    // null item. With no cancel, success stays true and the queue ends
                    // WaitingForReview.
                    if (mCurrentQueueTask.Items == null || mCurrentQueueTask.Items.Count == 0)
                    {
                        // Handle an upload request for an empty queue.
                        service.UploadQueueItem(null, this);
                    }
                    else
                    {
                        foreach (QueueItem item in mCurrentQueueTask.Items)
                        {
                            // Items that are Canceled, Errored or already done are skipped, so a
                            // retried queue uploads only what is left. An item that
                            // CancelQueueItem marked Canceled in memory before its turn is skipped
                            // here as well.
                            if (item.Status == Status.Pending ||
                                item.Status == Status.Active ||
                                item.Status == Status.AwaitingRetry)
                            {
                                try
                                {
                                    // Status and error type are reset before the upload, so stale
                                    // values from an earlier attempt are not broadcast. Clearing
                                    // the item-only flag drops a cancel meant for the previous
                                    // item.
                                    item.Status = Status.Active;
                                    item.ErrorType = ErrorType.None;
                                    mCancelSetCurrentItemOnly = false;
                                    // Broadcasts the Active state before the upload; the second
                                    // broadcast below carries the status the service left on the
                                    // item.
                                    SendQueueItemUpdate(mCurrentQueueTask, item);

                                    service.UploadQueueItem(item, this);
                                    // The service reports its result through item.Status. Errored
                                    // makes the queue fail, and AwaitingRetry makes the whole
                                    // queue retry unless it was cancelled or deleted.
                                    if (item.Status == Status.Errored)
                                        success = false;
                                    else if (item.Status == Status.AwaitingRetry)
                                        p2pRetry = true;

                                    SendQueueItemUpdate(mCurrentQueueTask, item);
                                }
                                catch (InvalidCredentialsException ex)
                                {
                                    // Bad credentials mark only this item Errored with
                                    // BadCredentials. The message is appended to Errors, the item
                                    // is written and reported, and the loop goes on to the next
                                    // item.
                                    log.CreateLogEntry(ex, MethodBase.GetCurrentMethod().Name, "Caught InvalidCredentialsException processing item.  Queue=" + ((mCurrentQueueTask == null) ? "" : mCurrentQueueTask.ToString()), "");
                                    item.Status = Status.Errored;
                                    item.Errors += ex.Message;
                                    item.ErrorType = ErrorType.BadCredentials;
                                    WriteQueueItem(mCurrentQueueTask, item);
                                    success = false;
                                    SendQueueItemErrorReport(mCurrentQueueTask, item, ex.Message);
                                }
                                catch (ExpiredCredentialsException ex)
                                {
                                    // An expired session is handled like bad credentials but
                                    // recorded as SessionExpired; the remaining items are still
                                    // tried.
                                    log.CreateLogEntry(ex, MethodBase.GetCurrentMethod().Name, "Caught ExpiredCredentialsException processing item.  Queue=" + ((mCurrentQueueTask == null) ? "" : mCurrentQueueTask.ToString()), "");
                                    item.Status = Status.Errored;
                                    item.Errors += ex.Message;
                                    item.ErrorType = ErrorType.SessionExpired;
                                    WriteQueueItem(mCurrentQueueTask, item);
                                    success = false;
                                    SendQueueItemErrorReport(mCurrentQueueTask, item, ex.Message);
                                }
                                catch (Exception ex)
                                {
                                    // Any other exception errors just this item with the General
                                    // type, so one failing item does not stop the rest of the
                                    // queue.
                                    log.CreateLogEntry(ex, MethodBase.GetCurrentMethod().Name, "Caught exception processing item.  Queue=" + ((mCurrentQueueTask == null) ? "" : mCurrentQueueTask.ToString()), "");
                                    item.Status = Status.Errored;
                                    item.Errors += ex.Message;
                                    item.ErrorType = ErrorType.General;
                                    WriteQueueItem(mCurrentQueueTask, item);
                                    success = false;
                                    SendQueueItemErrorReport(mCurrentQueueTask, item, ex.Message);
                                }
                            }
                        }
                    }

                    // Set queue status to final state. A cancel wins over a retry, and a queue
                    // that DeleteQueueId marked Deleted stays Deleted.
                    status = (mCancelSet == true)  ? ((mCurrentQueueTask.Status == Status.Deleted) ? Status.Deleted : Status.Canceled) :
                           ((p2pRetry)             ? Status.AwaitingRetry :
                           ((success)              ? Status.WaitingForReview :
                                                     Status.Failed));
                    // Example: with no cancel, one item AwaitingRetry and one Errored give
                    // AwaitingRetry, because p2pRetry is tested before success. All items
                    // succeeding gives WaitingForReview, which TrySetCurrentTask refuses, so the
                    // worker does not pick that queue up again.
                    WriteQueueStatus(mCurrentQueueTask, status);
                    log.CreateLogEntry(ErrorSeverity.Information, MethodBase.GetCurrentMethod().Name, string.Format("Done.  Returning {0}  Queue={1}", status, ((mCurrentQueueTask == null) ? "" : mCurrentQueueTask.ToString())), "");
                }
                else
                {
                    // credential verification failed
                    if (CheckInternet.IsConnectedToInternet() == false)
                    {
                        // A rejected check with no internet connection is treated as temporary.
                        // The queue and its Active or Pending items become AwaitingRetry, and the
                        // manager then waits up to a minute.
                        log.CreateLogEntry(ErrorSeverity.Warning, MethodBase.GetCurrentMethod().Name, "Not connected to internet.  Marking queue for retry.  Queue=" + ((mCurrentQueueTask == null) ? "" : mCurrentQueueTask.ToString()), "");
                        MarkQueueForRetry(mCurrentQueueTask);
                        status = Status.AwaitingRetry;
                    }
                    else
                    {
                        // With a working connection the rejection is final, and expired only
                        // chooses the error type and text.
                        if (expired)
                        {
                            log.CreateLogEntry(ErrorSeverity.Warning, MethodBase.GetCurrentMethod().Name, "Session date time is not value.  Marking queue as errored.  Queue=" + ((mCurrentQueueTask == null) ? "" : mCurrentQueueTask.ToString()), "");
                            mCurrentQueueTask.ErrorType = ErrorType.SessionExpired;
                            mCurrentQueueTask.Errors += "Session has expired";
                        }
                        else
                        {
                            log.CreateLogEntry(ErrorSeverity.Warning, MethodBase.GetCurrentMethod().Name, "Login failed.  Marking queue as errored.  Queue=" + ((mCurrentQueueTask == null) ? "" : mCurrentQueueTask.ToString()), "");
                            mCurrentQueueTask.ErrorType = ErrorType.BadCredentials;
                            mCurrentQueueTask.Errors += "Failed to log into account";
                        }

                        // something wrong with the session
                        WriteQueueStatus(mCurrentQueueTask, Status.Errored);
                        // Every item is marked Errored whatever its current status. Each item's
                        // Errors gains the queue's full Errors text, and the item is written to
                        // the database.
                        foreach (QueueItem item in mCurrentQueueTask.Items)
                        {
                            item.Status = Status.Errored;
                            item.Errors += mCurrentQueueTask.Errors;
                            item.ErrorType = mCurrentQueueTask.ErrorType;
                            WriteQueueItem(mCurrentQueueTask, item);
                        }
                        status = Status.Errored;

                        // The broadcast error type is BadCredentials in both branches; the stored
                        // per-item ErrorType keeps the SessionExpired case apart.
                        SendQueueErrorReport(mCurrentQueueTask, mCurrentQueueTask.Errors, ErrorType.BadCredentials);
                    }
                }

                // The closing broadcast carries the final queue status. It runs after the upload,
                // retry and error branches, but not after the Pending return.
                SendQueueUpdate(mCurrentQueueTask);
            }
            catch (Exception ex)
            {
                // Here the queue's Errors is replaced, not appended, and the queue is stored as
                // Errored. Item statuses are left as they were when the exception happened.
                mCurrentQueueTask.Errors = ex.Message;
                WriteQueueStatus(mCurrentQueueTask, Status.Errored);
                status = Status.Errored;

                log.CreateLogEntry(ex, MethodBase.GetCurrentMethod().Name, "Caught exception processing item.  Queue=" + ((mCurrentQueueTask == null) ? "" : mCurrentQueueTask.ToString()), "");
                SendQueueErrorReport(mCurrentQueueTask, ex.Message, ErrorType.General);
            }
            finally
            {
                // Clearing under the same lock as TrySetCurrentTask means that afterwards
                // IsQueueIdActive returns false and the cancel methods no longer raise flags for
                // this queue.
                lock (this)
                {
                    mCurrentQueueTask = null;
                    mActive = false;
                    mCancelSet = false;
                }
            }

            return status;
        }
        #endregion

        #region Logic

        /// <summary>
        /// Same check as below, with the three out results discarded.
        /// </summary>
        private bool? CheckCredentials(IServiceAccount acct)
        {
            bool dummy1;
            bool dummy2;
            bool dummy3;
            return CheckCredentials(acct, out dummy1, out dummy2, out dummy3);
        }

        /// <summary>
        /// The outs are set to false first, so they hold defined values on the null-account and
        /// exception paths. A rejected first attempt is retried once, after any missing username or
        /// password is copied from the queue's metadata. Any exception, including a failed metadata
        /// lookup or cast, gives null.
        /// </summary>
        private bool? CheckCredentials(IServiceAccount acct, out bool needsUser, out bool needsPass, out bool expired)
        {
            needsUser = needsPass = expired = false;

            if (acct == null)
                return true;

            try
            {
                if (acct.TryVerifyCredentials(out needsUser, out needsPass, out expired))
                    return true;

                // Reads the running queue's metadata, so this only works while a queue is claimed.
                if (needsUser)
                    acct.UserName = (string)mCurrentQueueTask.MetaData["Username"];
                if (needsPass)
                    acct.Password = (string)mCurrentQueueTask.MetaData["Password"];

                // The second attempt overwrites all three outs, so expired reflects the later
                // result.
                return acct.TryVerifyCredentials(out needsUser, out needsPass, out expired);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Sends a notification to the client program that changes have been made to the queue item.
        /// </summary>
        public void SendQueueItemUpdate(Queue owner, QueueItem item)
        {
            // The message id comes from a Random seeded with a fresh Guid's hash. Next(0,
            // int.MaxValue) gives 0 to int.MaxValue - 1, which always fits in uint. A Guid seed
            // keeps ids from repeating when several Random objects are created at nearly the same
            // moment.
            Command command = QueueCommunicationHandler.CreateQueueItemEntryResponse((uint)new Random(Guid.NewGuid().GetHashCode()).Next(0, int.MaxValue), owner, item);
            ServiceEntry.Instance.CommunicationManager.Broadcast(command);

            ClassLogger log = new ClassLogger(LoggingLibrary.UploadService, "UploadService.Uploading.QueueManager");
            log.CreateLogEntry(ErrorSeverity.Information, MethodBase.GetCurrentMethod().Name, "Sending QueueItemUpdate " + owner.ToString() + " " + item.ToString(), "");
        }

        /// <summary>
        /// Broadcasts the queue's current state to every connected client and logs it.
        /// </summary>
        public void SendQueueUpdate(Queue queue)
        {
            Command command = QueueCommunicationHandler.CreateQueueCommand((uint)new Random(Guid.NewGuid().GetHashCode()).Next(0, int.MaxValue), queue);
            ServiceEntry.Instance.CommunicationManager.Broadcast(command);

            ClassLogger log = new ClassLogger(LoggingLibrary.UploadService, "UploadService.Uploading.QueueManager");
            log.CreateLogEntry(ErrorSeverity.Information, MethodBase.GetCurrentMethod().Name, "Sending QueueUpdate " + queue.ToString(), "");
        }

        /// <summary>
        /// Progress is computed in double and truncated: 250 of 1000 bytes gives 25, and 999 of
        /// 1000 gives 99.9, which becomes 99. Error is always reported as false. Unlike the other
        /// Send methods, this one writes no log entry.
        /// </summary>
        public void SendProgressReport(Queue owner, QueueItem item)
        {
            int percentage = (int)(item.BytesTransferred * 100d / item.BytesTotal);

            Command command = new Command();
            command.CommandText = "StatusUpdate";

            command.PrimaryScope.Commands.AddCmdScopeChild("MessageId", new CommandScope { Text = new Random(Guid.NewGuid().GetHashCode()).Next(0, int.MaxValue).ToString() });
            command.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.QueueId, new CommandScope { Text = owner.QueueId });
            command.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.QueueType, new CommandScope { Text = owner.QueueType.ToString() });
            command.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.Status, new CommandScope { Text = owner.Status.ToString() });
            command.PrimaryScope.Commands.AddCmdScopeChild(StatusUpdate.Keys.Error, new CommandScope { Text = false.ToString() });
            command.PrimaryScope.Commands.AddCmdScopeChild(StatusUpdate.Keys.ErrorType, new CommandScope { Text = item.ErrorType.ToString() });
            command.PrimaryScope.Commands.AddCmdScopeChild(QueueItem.Keys.ItemId, new CommandScope { Text = item.ItemId });
            command.PrimaryScope.Commands.AddCmdScopeChild(StatusUpdate.Keys.Progress, new CommandScope { Text = percentage.ToString() });
            command.PrimaryScope.Commands.AddCmdScopeChild(StatusUpdate.Keys.BytesTransferred, new CommandScope { Text = item.BytesTransferred.ToString() });
            command.PrimaryScope.Commands.AddCmdScopeChild(StatusUpdate.Keys.BytesTotal, new CommandScope { Text = item.BytesTotal.ToString() });

            ServiceEntry.Instance.CommunicationManager.Broadcast(command);
        }

        /// <summary>
        /// Queue-level error report: Error is true, and the caller picks the error type and
        /// message. The queue's current Status is included.
        /// </summary>
        public void SendQueueErrorReport(Queue owner, string message, ErrorType errType)
        {
            Command command = new Command();
            command.CommandText = "StatusUpdate";

            command.PrimaryScope.Commands.AddCmdScopeChild("MessageId", new CommandScope { Text = new Random(Guid.NewGuid().GetHashCode()).Next(0, int.MaxValue).ToString() });
            command.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.QueueId, new CommandScope { Text = owner.QueueId });
            command.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.QueueType, new CommandScope { Text = owner.QueueType.ToString() });
            command.PrimaryScope.Commands.AddCmdScopeChild(StatusUpdate.Keys.Error, new CommandScope { Text = true.ToString() });
            command.PrimaryScope.Commands.AddCmdScopeChild(StatusUpdate.Keys.ErrorType, new CommandScope { Text = errType.ToString() });
            command.PrimaryScope.Commands.AddCmdScopeChild(StatusUpdate.Keys.Message, new CommandScope { Text = message });
            command.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.Status, new CommandScope { Text = owner.Status.ToString() });

            ServiceEntry.Instance.CommunicationManager.Broadcast(command);

            ClassLogger log = new ClassLogger(LoggingLibrary.UploadService, "UploadService.Uploading.QueueManager");
            log.CreateLogEntry(ErrorSeverity.Information, MethodBase.GetCurrentMethod().Name, "Sending QueueErrorReport " + owner.ToString(), "");
        }

        /// <summary>
        /// Item-level error report: the error type comes from the item itself, and the item id is
        /// included in place of a queue status.
        /// </summary>
        public void SendQueueItemErrorReport(Queue owner, QueueItem item, string message)
        {
            Command command = new Command();
            command.CommandText = "StatusUpdate";

            command.PrimaryScope.Commands.AddCmdScopeChild("MessageId", new CommandScope { Text = new Random(Guid.NewGuid().GetHashCode()).Next(0, int.MaxValue).ToString() });
            command.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.QueueId, new CommandScope { Text = owner.QueueId });
            command.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.QueueType, new CommandScope { Text = owner.QueueType.ToString() });
            command.PrimaryScope.Commands.AddCmdScopeChild(StatusUpdate.Keys.Error, new CommandScope { Text = true.ToString() });
            command.PrimaryScope.Commands.AddCmdScopeChild(StatusUpdate.Keys.ErrorType, new CommandScope { Text = item.ErrorType.ToString() });
            command.PrimaryScope.Commands.AddCmdScopeChild(StatusUpdate.Keys.Message, new CommandScope { Text = message });
            command.PrimaryScope.Commands.AddCmdScopeChild(QueueItem.Keys.ItemId, new CommandScope { Text = item.ItemId });

            ServiceEntry.Instance.CommunicationManager.Broadcast(command);

            ClassLogger log = new ClassLogger(LoggingLibrary.UploadService, "UploadService.Uploading.QueueManager");
            log.CreateLogEntry(ErrorSeverity.Information, MethodBase.GetCurrentMethod().Name, "Sending QueueItemErrorReport " + owner.ToString() + " " + item.ToString(), "");
        }

        /// <summary>
        /// Changes the caller's object in place, setting Status and a local-time LastStatusDate,
        /// and then stores the whole queue. The manager's queues[0] therefore shows the final
        /// status once the run returns.
        /// </summary>
        private void WriteQueueStatus(Queue queue, Status status)
        {
            queue.Status = status;
            queue.LastStatusDate = DateTime.Now;

            using (UploadService.Database.Writers.QueueWriter writer = 
                new UploadService.Database.Writers.QueueWriter(
                    UploadService.Database.DatabaseConnection.Instance.DatabaseType,
                    UploadService.Database.DatabaseConnection.Instance.ConnectionString,
                    null))
            {
                writer.Execute(queue);
            }
        }

        /// <summary>
        /// Stores one item together with its owning queue; the item's status is not changed here.
        /// </summary>
        public void WriteQueueItem(Queue owner, QueueItem item)
        {
            using (UploadService.Database.Writers.QueueItemWriter writer =
                new UploadService.Database.Writers.QueueItemWriter(
                    UploadService.Database.DatabaseConnection.Instance.DatabaseType,
                    UploadService.Database.DatabaseConnection.Instance.ConnectionString,
                    null))
            {
                writer.Execute(item, owner);
            }
        }

        /// <summary>
        /// Marks the queue and its pending items (Active or Pending) for retry. Items in
        /// any other state keep their status.
        /// </summary>
        public void MarkQueueForRetry(Queue queue)
        {
            queue.Status = Status.AwaitingRetry;
            WriteQueueStatus(queue, Status.AwaitingRetry);

            foreach (QueueItem item in queue.Items)
            {
                if (item.Status == Status.Active || item.Status == Status.Pending)
                {
                    item.Status = Status.AwaitingRetry;
                    WriteQueueItem(queue, item);
                }
            }
        }

        /// <summary>
        /// Runs under lock(this), so it cannot interleave with a queue being claimed or released.
        /// It reads the matching queues from the database and writes back those still running,
        /// pending or awaiting retry as Canceled. It reaches the running task only through
        /// mCancelSet.
        /// </summary>
        public void CancelQueueId(string queueId)
        {
            if (string.IsNullOrEmpty(queueId))
                return;

            lock (this)
            {
                List<Queue> queues = null;

                using (UploadService.Database.Adapters.QueuesAdapter adapter = new UploadService.Database.Adapters.QueuesAdapter(
                    UploadService.Database.DatabaseConnection.Instance.DatabaseType,
                    UploadService.Database.DatabaseConnection.Instance.ConnectionString, 
                    queueId))
                {
                    adapter.Execute();
                    queues = adapter.GetAllQueues();
                    // When no queue matches, nothing is written and no flag is raised.
                    if (queues.Count == 0)
                        return;
                }

                // reset any non completed items
                List<Queue> updated = new List<Queue>(queues.Count);
                foreach (Queue queue in queues)
                {
                    foreach (QueueItem item in queue.Items)
                    {
                        if (item.Status == Status.Active || item.Status == Status.Pending || item.Status == Status.AwaitingRetry)
                            item.Status = Status.Canceled;
                    }

                    // Only queues that are still running, waiting for a connection or marked for
                    // retry are written back. Item statuses are changed in memory only, and only
                    // the listed queues are passed to the writer.
                    if (queue.Status == Status.Active || queue.Status == Status.Pending || queue.Status == Status.AwaitingRetry)
                    {
                        queue.Status = Status.Canceled;
                        queue.LastStatusDate = DateTime.Now;
                        updated.Add(queue);
                    }
                }

                // The writer is called even when no queue qualified and the list is empty.
                using (UploadService.Database.Writers.QueueWriter writer = new UploadService.Database.Writers.QueueWriter(
                    UploadService.Database.DatabaseConnection.Instance.DatabaseType,
                    UploadService.Database.DatabaseConnection.Instance.ConnectionString,
                    null))
                {
                    writer.Execute(updated);
                }

                // signal the cancel in the thread
                if (mCurrentQueueTask != null && mCurrentQueueTask.QueueId == queueId)
                    mCancelSet = true;
            }
        }

        /// <summary>
        /// Cancels one item by id, under the same lock as the queue methods. The database copy of
        /// the item is written as Canceled if it still had work to do. Then, if the running queue
        /// is Active, the matching in-memory item is updated so the upload loop sees the cancel.
        /// </summary>
        public void CancelQueueItem(string itemId)
        {
            if (string.IsNullOrEmpty(itemId))
                return;

            lock (this)
            {
                List<QueueItem> items = null;

                using (UploadService.Database.Adapters.QueueItemsAdapter adapter = new UploadService.Database.Adapters.QueueItemsAdapter(
                    UploadService.Database.DatabaseConnection.Instance.DatabaseType,
                    UploadService.Database.DatabaseConnection.Instance.ConnectionString, 
                    null,
                    itemId))
                {
                    adapter.Execute();
                    items = adapter.GetAllQueueItems();
                    // No matching item means no write and no change to the running queue.
                    if (items.Count == 0)
                        return;
                }

                // reset any non completed items
                List<QueueItem> updated = new List<QueueItem>(items.Count);
                foreach (QueueItem item in items)
                {
                    // Only items still to do, including one awaiting a retry, are written as
                    // Canceled. Finished or errored items keep their status.
                    if (item.Status == Status.Active || item.Status == Status.Pending || item.Status == Status.AwaitingRetry)
                    {
                        item.Status = Status.Canceled;
                        updated.Add(item);
                    }
                }

                using (UploadService.Database.Writers.QueueItemWriter writer = new UploadService.Database.Writers.QueueItemWriter(
                    UploadService.Database.DatabaseConnection.Instance.DatabaseType,
                    UploadService.Database.DatabaseConnection.Instance.ConnectionString,
                    null))
                {
                    // The writer is called even when every matching item was already finished and
                    // the list is empty.
                    writer.Execute(updated);
                }

                // signal the cancel in the thread
                if (mCurrentQueueTask != null && mCurrentQueueTask.Status == Status.Active)
                {
                    // Items are matched by id, so every in-memory item with that id is marked
                    // Canceled.
                    foreach (QueueItem item in mCurrentQueueTask.Items)
                    {
                        if (item.ItemId == itemId)
                        {
                            // The item-only flag is raised only if the item is in progress. A
                            // pending item that has not started yet is just marked Canceled, so
                            // the upload loop skips it.
                            if (item.Status == Status.Active)
                                mCancelSetCurrentItemOnly = true;
                            item.Status = Status.Canceled;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks every matching queue Deleted, whatever its status, and stops the running upload
        /// through the same cancel flag as CancelQueueId; the running queue then ends Deleted.
        /// </summary>
        public void DeleteQueueId(string queueId)
        {
            if (string.IsNullOrEmpty(queueId))
                return;

            lock (this)
            {
                List<Queue> queues = null;

                using (UploadService.Database.Adapters.QueuesAdapter adapter = new UploadService.Database.Adapters.QueuesAdapter(
                    UploadService.Database.DatabaseConnection.Instance.DatabaseType,
                    UploadService.Database.DatabaseConnection.Instance.ConnectionString, 
                    queueId))
                {
                    adapter.Execute();
                    queues = adapter.GetAllQueues();
                    if (queues.Count == 0)
                        return;
                }

                // Every matching queue becomes Deleted whatever its status; its items are not
                // changed or written.
                List<Queue> updated = new List<Queue>(queues.Count);
                foreach (Queue queue in queues)
                {
                    queue.Status = Status.Deleted;
                    queue.LastStatusDate = DateTime.Now;
                    updated.Add(queue);
                }

                using (UploadService.Database.Writers.QueueWriter writer = new UploadService.Database.Writers.QueueWriter(
                    UploadService.Database.DatabaseConnection.Instance.DatabaseType,
                    UploadService.Database.DatabaseConnection.Instance.ConnectionString,
                    null))
                {
                    // The Deleted status is stored before the running task is signalled, so the
                    // database already shows the deletion when the upload stops.
                    writer.Execute(updated);
                }

                // signal the cancel in the thread; Deleted is set first, so it is seen with the flag
                if (mCurrentQueueTask != null && mCurrentQueueTask.QueueId == queueId)
                {
                    mCurrentQueueTask.Status = Status.Deleted;
                    mCancelSet = true;
                }
            }
        }

        /// <summary>
        /// Read without the lock; the volatile field still gives the latest value written by
        /// CancelQueueId or DeleteQueueId.
        /// </summary>
        public bool IsCancelSet
        {
            get
            {
                return mCancelSet;
            }
        }

        /// <summary>
        /// True only while the item being uploaded has been cancelled by CancelQueueItem; it is
        /// cleared before each item starts.
        /// </summary>
        public bool IsCancelSetForCurrentItem
        {
            get
            {
                return mCancelSetCurrentItemOnly;
            }
        }
        #endregion

    }
}

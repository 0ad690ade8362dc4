/*
 * Receives queue commands from connected clients through the service's communication manager and
 * answers them. Start subscribes the incoming-command handler and Stop removes it. Each command is
 * logged, its MessageId is parsed, and its CommandText picks a parser that creates, cancels or
 * deletes a queue, cancels an item, or queries stored queues and items. Parsers that change a
 * queue write to the database or call the queue manager's threaded task, then notify local
 * subscribers and every client, and then acknowledge the request under its own MessageId. Any
 * exception is returned to the sender as an "Exception" command, and public static builders expose
 * the same wire layout for queues and items to other code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TaldaVo.Common;
using UploadService.Database;
using UploadService.Database.Adapters;
using UploadService.Database.Writers;
using UploadService.Services;
using UploadServiceCommon;
using UploadServiceCommon.Parsers;

namespace UploadService.Uploading
{
    /// <summary>
    /// Keeps no state of its own apart from the QueueModified event; everything else goes through
    /// ServiceEntry.Instance, so its communication manager must exist before Start or any send
    /// runs.
    /// </summary>
    public class QueueCommunicationHandler
    {
        /// <summary>
        /// Raised when a queue is updated. Clients will need to reload any queue-specific information
        /// </summary>
        public event EventHandler QueueModified;
        
        /// <summary>
        /// Notifies in two steps: local QueueModified subscribers first, then a bare
        /// "QueueModified" command whose only child is a random MessageId. The command carries no
        /// queue details, so receivers must query again to learn what changed.
        /// </summary>
        private void OnQueueModified(Client srcClient)
        {
            // The null check keeps the raise from throwing a NullReferenceException when nobody
            // has subscribed.
            if (QueueModified != null)
                QueueModified(this, EventArgs.Empty);

            Command cmd = new Command();
            cmd.CommandText = "QueueModified";
            // Random.Next(0, int.MaxValue) returns a value from 0 to int.MaxValue - 1, so the id
            // is never negative and always fits in a uint on the receiving side.
            cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.MessageId, new CommandScope() { Text = new Random().Next(0, int.MaxValue).ToString() });

            // The originating client is addressed directly and also passed to BroadcastOthers as
            // the client to leave out, so the sender is handled by its own call.
            ServiceEntry.Instance.CommunicationManager.SendToClient(srcClient, cmd);
            ServiceEntry.Instance.CommunicationManager.BroadcastOthers(cmd, srcClient);
        }

        /// <summary>
        /// Builds the same "Acknowledged" reply as SendAck: the request's MessageId plus a
        /// free-text Message.
        /// </summary>
        private void SendAck2(Client client, uint messageId, string messageText)
        {
            Command ackCmd = new Command();
            ackCmd.CommandText = "Acknowledged";
            ackCmd.PrimaryScope.Commands.AddCmdScopeChild("MessageId", new CommandScope() { Text = messageId.ToString() });
            ackCmd.PrimaryScope.Commands.AddCmdScopeChild("Message", new CommandScope() { Text = messageText });

            ServiceEntry.Instance.CommunicationManager.SendToClient(client, ackCmd);
        }

        /// <summary>
        /// Runs for every incoming command, including command texts this class does not handle.
        /// Those commands still have their MessageId parsed, and when none of the cases match, no
        /// reply is sent.
        /// </summary>
        private void CommunicationManager_IncomingCommunication(object sender, CommunicationEventArgs args)
        {
            // Nullable so the catch block can tell whether parsing reached the MessageId before
            // the failure.
            uint? messageId = null;
            try
            {
                // Logs the full text of every incoming command at Information level before
                // anything is parsed.
                new ClassLogger(LoggingLibrary.UploadService, "UploadService.Uploading.QueueCommunicationHandler").CreateLogEntry(ErrorSeverity.Information, MethodBase.GetCurrentMethod().Name, args.Command.ToString());

                // If MessageId is missing or is not an unsigned number, the lookup or uint.Parse
                // throws, and the sender gets an Exception reply that has no MessageId.
                messageId = uint.Parse(args.Command.PrimaryScope.Commands.GetFirstCmdItemText("MessageId", true));
                switch (args.Command.CommandText)
                {
                    case "Queue":
                        ParseQueue(args.Client, args.Command, messageId.Value);
                        break;
                    case "QueryQueue":
                        ParseQueryQueue(args.Client, args.Command, messageId.Value);
                        break;
                }
                // The texts in the two switches differ, so at most one parser runs for any
                // command.
                switch (args.Command.CommandText)
                {
                    case "QueueItem":
                        ParseQueueItem(args.Client, args.Command, messageId.Value);
                        break;
                    case "QueryQueueItem":
                        ParseQueryQueueItem(args.Client, args.Command, messageId.Value);
                        break;
                }
            }
            catch(Exception e)
            {
                // Exceptions from any parser end up here. The reply carries the MessageId only if
                // it was parsed, plus the exception message and stack trace, and the same
                // exception is then logged.
                Command exceptionCmd = new Command();
                exceptionCmd.CommandText = "Exception";
                if (messageId.HasValue)
                    exceptionCmd.PrimaryScope.Commands.AddCmdScopeChild("MessageId", new CommandScope() { Text = messageId.Value.ToString() });
                exceptionCmd.PrimaryScope.Commands.AddCmdScopeChild("Message", new CommandScope() { Text = e.Message });
                exceptionCmd.PrimaryScope.Commands.AddCmdScopeChild("StackTrace", new CommandScope() { Text = e.StackTrace });
                ServiceEntry.Instance.CommunicationManager.SendToClient(args.Client, exceptionCmd);
                new ClassLogger(LoggingLibrary.UploadService, "UploadService.Uploading.QueueCommunicationHandler").CreateLogEntry(e, MethodBase.GetCurrentMethod().Name, "QueueCommunicationHandler caught exception processing incoming communication");
            }
        }
        /// <summary>
        /// Reads QueueId and Action for every action. Enum.Parse is case-sensitive and throws on an
        /// unknown name, which turns into an Exception reply; it also accepts a numeric string. Add
        /// builds and stores a new queue, while Cancel and Delete hand only the id to the threaded
        /// queue task. Each of the three actions notifies and then acknowledges with Message
        /// "Queue". Any other action falls through and sends nothing.
        /// </summary>
        private void ParseQueue(Client client, Command command, uint messageId)
        {
            Queue q = new Queue();
            q.QueueId = command.PrimaryScope.Commands.GetFirstCmdItemText(Queue.Keys.QueueId, true);
            QueueAction action = (QueueAction)Enum.Parse(typeof(QueueAction), command.PrimaryScope.Commands.GetFirstCmdItemText(Queue.Keys.Action, true));
            switch(action)
            {
                case QueueAction.Add:
                    // Both dates take the same local DateTime.Now, so a new queue is scheduled at
                    // once. A ConnectJob's own ScheduledDate is kept separately as metadata text.
                    q.ScheduledDate = q.LastStatusDate = DateTime.Now;
                    q.Status = Status.Pending;
                    // QueueType goes through the same case-sensitive Enum.Parse. A bad value
                    // throws before anything is stored.
                    q.QueueType = (QueueType)Enum.Parse(typeof(QueueType), command.PrimaryScope.Commands.GetFirstCmdItemText(Queue.Keys.QueueType, true));
                    q.MetaData[Queue.Keys.Name] = command.PrimaryScope.Commands.GetFirstCmdItemText(Queue.Keys.Name, false);
                    // The credentials given with the request are stored in the queue's metadata
                    // beside its name.
                    q.MetaData[Queue.Keys.Username] = command.PrimaryScope.Commands.GetFirstCmdItemText(Queue.Keys.Username, true);
                    q.MetaData[Queue.Keys.Password] = command.PrimaryScope.Commands.GetFirstCmdItemText(Queue.Keys.Password, true);
                    // Only ConnectJob queues get the job, contact and schedule fields; other queue
                    // types store none of these keys.
                    if (q.QueueType == QueueType.ConnectJob)
                    {
                        q.MetaData[Queue.Keys.Description] = command.PrimaryScope.Commands.GetFirstCmdItemText(Queue.Keys.Description, true);
                        q.MetaData[Queue.Keys.ReasonForCall] = command.PrimaryScope.Commands.GetFirstCmdItemText(Queue.Keys.ReasonForCall, true);
                        q.MetaData[Queue.Keys.PrivateNotes] = command.PrimaryScope.Commands.GetFirstCmdItemText(Queue.Keys.PrivateNotes, true);
                        q.MetaData[Queue.Keys.JobAddress] = command.PrimaryScope.Commands.GetFirstCmdItemText(Queue.Keys.JobAddress, true);
                        q.MetaData[Queue.Keys.JobCity] = command.PrimaryScope.Commands.GetFirstCmdItemText(Queue.Keys.JobCity, true);
                        q.MetaData[Queue.Keys.JobRegion] = command.PrimaryScope.Commands.GetFirstCmdItemText(Queue.Keys.JobRegion, true);
                        q.MetaData[Queue.Keys.JobPostalCode] = command.PrimaryScope.Commands.GetFirstCmdItemText(Queue.Keys.JobPostalCode, true);
                        q.MetaData[Queue.Keys.ScheduledDate] = command.PrimaryScope.Commands.GetFirstCmdItemText(Queue.Keys.ScheduledDate, true);
                        q.MetaData[Queue.Keys.ContactId] = command.PrimaryScope.Commands.GetFirstCmdItemText(Queue.Keys.ContactId, true);
                    }
                    
                    q.MetaData[Queue.Keys.ErrorType] = command.PrimaryScope.Commands.GetFirstCmdItemText(Queue.Keys.ErrorType, false);
                    q.MetaData[Queue.Keys.Errors] = command.PrimaryScope.Commands.GetFirstCmdItemText(Queue.Keys.Errors, false);
                    // GetItems throws if any item's temp file is missing, so in that case nothing
                    // is written and the client gets an Exception reply instead of an ack.
                    q.Items = GetItems(command);
                    if (q.Status == Status.Completed)
                    {
                        foreach (QueueItem qi in q.Items)
                            qi.Status = Status.Completed;
                    }

                    // The writer is disposed right after Execute. Writing before the notification
                    // means clients that query again on "QueueModified" already see the new queue.
                    using (QueueWriter writer = new QueueWriter(DatabaseConnection.Instance.DatabaseType, DatabaseConnection.Instance.ConnectionString, null))
                        writer.Execute(q);

                    // Notification goes out before the acknowledgement, so the sender receives
                    // "QueueModified" ahead of its "Acknowledged".
                    OnQueueModified(client);

                    SendAck(client, messageId, command.CommandText);
                    break;
                case QueueAction.Cancel:
                    // Cancel and Delete use only QueueId and Action; the other fields in the
                    // command are ignored.
                    ServiceEntry.Instance.QueueManager.ThreadedQueueTask.CancelQueueId(q.QueueId);
                    OnQueueModified(client);
                    SendAck(client, messageId, command.CommandText);
                    break;
                case QueueAction.Delete:
                    ServiceEntry.Instance.QueueManager.ThreadedQueueTask.DeleteQueueId(q.QueueId);
                    OnQueueModified(client);
                    SendAck(client, messageId, command.CommandText);
                    break;
            }
        }

        /// <summary>
        /// Handles only the Cancel action; any other action sends no reply. The id passed to
        /// CancelQueueItem is the text stored under Queue.Keys.QueueId, not an item-id key.
        /// </summary>
        private void ParseQueueItem(Client client, Command command, uint messageId)
        {
            string queueId = command.PrimaryScope.Commands.GetFirstCmdItemText(Queue.Keys.QueueId, true);
            QueueAction action = (QueueAction)Enum.Parse(typeof(QueueAction), command.PrimaryScope.Commands.GetFirstCmdItemText(Queue.Keys.Action, true));
            switch (action)
            {
                case QueueAction.Cancel:
                    ServiceEntry.Instance.QueueManager.ThreadedQueueTask.CancelQueueItem(queueId);
                    OnQueueModified(client);
                    SendAck(client, messageId, command.CommandText);
                    break;
            }
        }
        
        /// <summary>
        /// Replies with one "QueueEntry" per matching queue, all carrying the request's MessageId.
        /// "NoMatch" is sent only when the database returns no queues at all. If the id filter or
        /// the empty-items rule removes every queue, no message is sent.
        /// </summary>
        private void ParseQueryQueue(Client client, Command command, uint messageId)
        {
            string queueList = command.PrimaryScope.Commands.GetFirstCmdItemText(Queue.Keys.QueueIds, false);
            string[] queueIds = null;
            if (string.IsNullOrEmpty(queueList) == false)
                queueIds = queueList.Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);

            string allHistoryFlag = command.PrimaryScope.Commands.GetFirstCmdItemText(Queue.Keys.AllHistory, false);
            List<Queue> results = null;
            // The comparison is ordinal and case-sensitive, so only the exact text "True" (what
            // bool.ToString gives for true) selects the full history. "true", an empty string or a
            // missing flag all use the constructor that takes the extra true argument.
            if (allHistoryFlag == "True")
            {
                using (QueuesAdapter adapter = new QueuesAdapter(DatabaseConnection.Instance.DatabaseType, DatabaseConnection.Instance.ConnectionString))
                {
                    adapter.Execute();
                    results = adapter.GetAllQueues();
                }
            }
            else
            {
                using (QueuesAdapter adapter = new QueuesAdapter(DatabaseConnection.Instance.DatabaseType, DatabaseConnection.Instance.ConnectionString, true))
                {
                    adapter.Execute();
                    results = adapter.GetAllQueues();
                }
            }

            // Checks only the unfiltered database result, before the id filter is applied.
            if(results.Count == 0)
            {
                SendNoMatchingItem(client, messageId);
                return;
            }

            foreach (Queue q in results)
            {
                if (queueIds != null)
                {
                    // Enumerable.Contains on the array does an exact, linear string match against
                    // each requested id.
                    if (queueIds.Contains(q.QueueId) == false)
                        continue;
                }

                // Queues with a null or empty item list are never reported, even when they are
                // named in the filter.
                if (q.Items == null || q.Items.Count == 0)
                    continue;
                
                SendQueueToCommand(client, q, messageId);
            }
        }

        /// <summary>
        /// Works like ParseQueryQueue but for items: an optional comma-separated ItemIds filter,
        /// "NoMatch" only when the database holds no items, and one "QueueItemEntry" per matching
        /// item.
        /// </summary>
        private void ParseQueryQueueItem(Client client, Command command, uint messageId)
        {
            string idsList = command.PrimaryScope.Commands.GetFirstCmdItemText(QueueItem.Keys.ItemIds, false);
            string[] itemIds = null;
            if (string.IsNullOrEmpty(idsList) == false)
                itemIds = idsList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            List<QueueItem> results;
            using (QueueItemsAdapter adapter = new QueueItemsAdapter(DatabaseConnection.Instance.DatabaseType, DatabaseConnection.Instance.ConnectionString, null, null))
            {
                adapter.Execute();
                results = adapter.GetAllQueueItems();
            }

            if (results.Count == 0)
            {
                SendNoMatchingItem(client, messageId);
                return;
            }

            foreach (QueueItem qi in results)
            {
                if (itemIds != null)
                {
                    if (itemIds.Contains(qi.ItemId) == false)
                        continue;
                }
                // The owner is passed as null, so these replies never include a QueueId.
                ServiceEntry.Instance.CommunicationManager.SendToClient(client, CreateQueueItemEntryResponse(messageId, null, qi));
            }
        }

        /// <summary>
        /// The QueueId child is added only when an owning queue is given; the item's fields always
        /// follow as a single "Item" child.
        /// </summary>
        public static Command CreateQueueItemEntryResponse(uint messageId, Queue owner, QueueItem qi)
        {
            Command cmd = new Command();
            cmd.CommandText = "QueueItemEntry";
            cmd.PrimaryScope.Commands.AddCmdScopeChild("MessageId", new CommandScope() { Text = messageId.ToString()});
            if (owner != null)
                cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.QueueId, new CommandScope() { Text = owner.QueueId });
            AddQueueItemToCommand(cmd.PrimaryScope, qi);
            return cmd;
        }
        /// <summary>
        /// Has the same fields as CreateQueueCommand but uses the command text "QueueModified" and
        /// the Queue.Keys.MessageId key. Items is enumerated without a null check, so a queue whose
        /// Items is null throws NullReferenceException here.
        /// </summary>
        public static Command CreateQueueModifiedNotification(uint messageid, Queue q)
        {
            Command cmd = new Command();
            cmd.CommandText = "QueueModified";
            cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.MessageId, new CommandScope() { Text = messageid.ToString() });


            cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.QueueId, new CommandScope() { Text = q.QueueId });
            cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.Status, new CommandScope() { Text = q.Status.ToString() });
            cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.QueueType, new CommandScope() { Text = q.QueueType.ToString() });
            // DateTime.ToString() formats with the service's current culture, so receivers must
            // parse these dates with a matching culture.
            cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.ScheduledDate, new CommandScope() { Text = q.ScheduledDate.ToString() });
            cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.LastStatusDate, new CommandScope() { Text = q.LastStatusDate.ToString() });
            cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.Name, new CommandScope() { Text = (string)q.MetaData[Queue.Keys.Name] });
            cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.ConnectJobId, new CommandScope() { Text = (string)q.MetaData[Queue.Keys.ConnectJobId] });
            cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.ErrorType, new CommandScope() { Text = q.ErrorType.ToString() });
            cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.Errors, new CommandScope() { Text = q.Errors });
            CommandScope itemsScope = new CommandScope();
            cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.Items, itemsScope);
            foreach (QueueItem qi in q.Items)
            {
                AddQueueItemToCommand(itemsScope, qi);
            }
            return cmd;
        }
        
        /// <summary>
        /// Throws for a QueueType that ServiceMapper does not recognise, and returns true when the
        /// type has no service account. Otherwise it copies the command's credentials into both the
        /// account and the queue metadata and verifies them. On failure it sends an error command
        /// to the client and returns false. An exception thrown during verification is logged and
        /// the method still returns true.
        /// </summary>
        private bool CheckCredentials(Client client, Command command, Queue queue, uint messageId)
        {
            if (ServiceMapper.IsServiceValid(queue.QueueType) == false)
                throw new Exception("Unknown QueueType");

            IServiceAccount serviceAccount = ServiceMapper.GetServiceAccount(queue.QueueType);
            if (serviceAccount == null)
                return true; //no account type

            // The chained assignment stores the same request text in the account property and in
            // the queue metadata.
            queue.MetaData[Queue.Keys.Username] = serviceAccount.UserName = command.PrimaryScope.Commands.GetFirstCmdItemText(Queue.Keys.Username, true);
            queue.MetaData[Queue.Keys.Password] = serviceAccount.Password = command.PrimaryScope.Commands.GetFirstCmdItemText(Queue.Keys.Password, true);

            try
            {
                bool userMissing, passwordMissing, expiredPassword;
                if (serviceAccount.TryVerifyCredentials(out userMissing, out passwordMissing, out expiredPassword) == false)
                {
                    string cmdName;
                    // The expired flag alone picks the command name. The missing-user and
                    // missing-password flags are sent separately as "True"/"False" text.
                    if (expiredPassword)
                        cmdName = "CredentialsExpired";
                    else
                        cmdName = "InvalidCredentials";
                    Command err = new Command() { CommandText = cmdName };
                    err.PrimaryScope.Commands.AddCmdScopeChild("MessageId", new CommandScope() { Text = messageId.ToString() });
                    err.PrimaryScope.Commands.AddCmdScopeChild("NeedsUserName", new CommandScope() { Text = userMissing.ToString() });
                    err.PrimaryScope.Commands.AddCmdScopeChild("NeedsPassword", new CommandScope() { Text = passwordMissing.ToString() });
                    err.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.QueueType, new CommandScope() { Text = queue.QueueType.ToString() });
                    ServiceEntry.Instance.CommunicationManager.SendToClient(client, err);
                    return false;
                }
            }
            catch(Exception e)
            {
                new ClassLogger(LoggingLibrary.UploadService, "UploadService.Uploading.QueueCommunicationHandler").CreateLogEntry(e, MethodBase.GetCurrentMethod().Name, "QueueCommunicationHandler ignoring exception");
            }
            return true; //it's all good
        }

        /// <summary>
        /// Returns an empty list when there is no Items key or no Item children; the queue is then
        /// stored with no items.
        /// </summary>
        private List<QueueItem> GetItems(Command cmd)
        {
            List<QueueItem> items = new List<QueueItem>();
            if(cmd.PrimaryScope.Commands.HasCmdKey(Queue.Keys.Items))
            {
                // Only the first Items scope is read; any later Items scopes are ignored.
                CommandScope itemsScope= cmd.PrimaryScope.Commands.GetCmdKeyList(Queue.Keys.Items)[0];
                if (itemsScope.Commands.HasCmdKey(QueueItem.Keys.Item))
                {
                    foreach (CommandScope itemScope in itemsScope.Commands.GetCmdKeyList(QueueItem.Keys.Item))
                    {
                        QueueItem qi = new QueueItem();
                        qi.ItemId = itemScope.Commands.GetFirstCmdItemText(QueueItem.Keys.ItemId, true);
                        qi.OriginalFileName = itemScope.Commands.GetFirstCmdItemText(QueueItem.Keys.OriginalFile, true);
                        qi.TempFileName = itemScope.Commands.GetFirstCmdItemText(QueueItem.Keys.TempFile, true);
                        // The path is checked from the service process, so it must be valid on the
                        // service's machine. A relative path resolves against the service's
                        // current directory.
                        FileInfo fi = new System.IO.FileInfo(qi.TempFileName);
                        if (fi.Exists == false)
                            throw new Exception(string.Format("{0} does not exists", qi.TempFileName));
                        qi.Hash = "";
                        // Size comes from the file on disk, not from the client. For example, a
                        // 2048-byte temp file gives BytesTotal 2048 and BytesTransferred 0.
                        qi.BytesTotal = fi.Length;
                        qi.BytesTransferred = 0;
                        qi.Status = Status.Pending;
                        qi.MetaData[QueueItem.Keys.Caption] = itemScope.Commands.GetFirstCmdItemText(QueueItem.Keys.Caption, false);
                        qi.MetaData[QueueItem.Keys.Title] = itemScope.Commands.GetFirstCmdItemText(QueueItem.Keys.Title, false);
                        qi.MetaData[QueueItem.Keys.Date] = itemScope.Commands.GetFirstCmdItemText(QueueItem.Keys.Date, false);
                        qi.MetaData[QueueItem.Keys.TempThumbFile] = itemScope.Commands.GetFirstCmdItemText(QueueItem.Keys.TempThumbFile, false);
                        qi.MetaData[QueueItem.Keys.ConnectJobId] = itemScope.Commands.GetFirstCmdItemText(QueueItem.Keys.ConnectJobId, false);
                        qi.MetaData[QueueItem.Keys.ErrorType] = itemScope.Commands.GetFirstCmdItemText(QueueItem.Keys.ErrorType, false);
                        items.Add(qi);
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// A null queue is skipped without any reply.
        /// </summary>
        private void SendQueueToCommand(Client client, Queue q, uint messageId)
        {
            if (q == null)
                return;

            Command cmd = CreateQueueCommand(messageId, q);
            ServiceEntry.Instance.CommunicationManager.SendToClient(client, cmd);
        }
        /// <summary>
        /// Always adds an Items scope, even an empty one, so receivers can rely on that key being
        /// present.
        /// </summary>
        public static Command CreateQueueCommand(uint messageId, Queue q)
        {
            Command cmd = new Command();
            cmd.CommandText = "QueueEntry";
            cmd.PrimaryScope.Commands.AddCmdScopeChild("MessageId", new CommandScope() { Text = messageId.ToString() });

            cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.QueueId, new CommandScope() { Text = q.QueueId });
            cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.Status, new CommandScope() { Text = q.Status.ToString() });
            cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.QueueType, new CommandScope() { Text = q.QueueType.ToString() });
            cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.ScheduledDate, new CommandScope() { Text = q.ScheduledDate.ToString() });
            cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.LastStatusDate, new CommandScope() { Text = q.LastStatusDate.ToString() });
            cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.Name, new CommandScope() { Text = (string)q.MetaData[Queue.Keys.Name] });
            cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.ConnectJobId, new CommandScope() { Text = (string)q.MetaData[Queue.Keys.ConnectJobId] });
            cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.ErrorType, new CommandScope() { Text = q.ErrorType.ToString() });
            cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.Errors, new CommandScope() { Text = q.Errors });

            CommandScope itemsScope = new CommandScope();
            cmd.PrimaryScope.Commands.AddCmdScopeChild(Queue.Keys.Items, itemsScope);
            if (q.Items != null && q.Items.Count > 0)
            {
                foreach (QueueItem qi in q.Items)
                {
                    AddQueueItemToCommand(itemsScope, qi);
                }
            }
            return cmd;
        }

        /// <summary>
        /// Wraps one item in its own scope and appends it to the parent as an "Item" child.
        /// TempThumbFile falls back to an empty string when it is missing, while ConnectJobId is
        /// read through the indexer.
        /// </summary>
        private static void AddQueueItemToCommand(CommandScope parent, QueueItem i)
        {
            CommandScope s = new CommandScope();
            s.Commands.AddCmdScopeChild(QueueItem.Keys.ItemId, new CommandScope() { Text = i.ItemId });
            s.Commands.AddCmdScopeChild(QueueItem.Keys.TempFile, new CommandScope() { Text = i.TempFileName });
            s.Commands.AddCmdScopeChild(QueueItem.Keys.TempThumbFile, new CommandScope() { Text = i.MetaData.GetValue(QueueItem.Keys.TempThumbFile, "") });
            s.Commands.AddCmdScopeChild(QueueItem.Keys.OriginalFile, new CommandScope() { Text = i.OriginalFileName });
            s.Commands.AddCmdScopeChild(QueueItem.Keys.Status, new CommandScope() { Text = i.Status.ToString() });
            s.Commands.AddCmdScopeChild(QueueItem.Keys.BytesTotal, new CommandScope() { Text = i.BytesTotal.ToString() });
            s.Commands.AddCmdScopeChild(QueueItem.Keys.BytesTransferred, new CommandScope() { Text = i.BytesTransferred.ToString() });
            s.Commands.AddCmdScopeChild(QueueItem.Keys.ConnectJobId, new CommandScope() { Text = (string)i.MetaData[QueueItem.Keys.ConnectJobId] });
            s.Commands.AddCmdScopeChild(QueueItem.Keys.ErrorType, new CommandScope() { Text = i.ErrorType.ToString() });
            s.Commands.AddCmdScopeChild(QueueItem.Keys.Errors, new CommandScope() { Text = i.Errors });
            
            parent.Commands.AddCmdScopeChild("Item", s);
        }

        /// <summary>
        /// Message echoes the request's CommandText, for example "Queue" or "QueueItem", which lets
        /// the client match the ack to both the id and the kind of request.
        /// </summary>
        private void SendAck(Client client, uint messageId, string messageText)
        {
            Command ackCmd = new Command();
            ackCmd.CommandText = "Acknowledged";
            ackCmd.PrimaryScope.Commands.AddCmdScopeChild("MessageId", new CommandScope() { Text = messageId.ToString() });
            ackCmd.PrimaryScope.Commands.AddCmdScopeChild("Message", new CommandScope() { Text = messageText});

            ServiceEntry.Instance.CommunicationManager.SendToClient(client, ackCmd);
        }
        
        /// <summary>
        /// Carries only the MessageId, so the client can tell that an empty result set ended its
        /// query.
        /// </summary>
        private void SendNoMatchingItem(Client client, uint messageId)
        {
            Command cmd = new Command();
            cmd.CommandText = "NoMatch";
            cmd.PrimaryScope.Commands.AddCmdScopeChild("MessageId", new CommandScope() { Text = messageId.ToString() });
            ServiceEntry.Instance.CommunicationManager.SendToClient(client, cmd);
        }

        /// <summary>
        /// Delegate subscription adds one more handler on every call, so calling Start twice would
        /// process each command twice; each Stop removes one subscription.
        /// </summary>
        public void Start()
        {
            ServiceEntry.Instance.CommunicationManager.IncomingCommunication += CommunicationManager_IncomingCommunication;
            new ClassLogger(LoggingLibrary.UploadService, "UploadService.Uploading.QueueCommunicationHandler").CreateLogEntry(ErrorSeverity.Information, MethodBase.GetCurrentMethod().Name, "QueueCommunicationHandler Started");
        }
        public void Stop()
        {
            ServiceEntry.Instance.CommunicationManager.IncomingCommunication -= CommunicationManager_IncomingCommunication;
            new ClassLogger(LoggingLibrary.UploadService, "UploadService.Uploading.QueueCommunicationHandler").CreateLogEntry(ErrorSeverity.Information, MethodBase.GetCurrentMethod().Name, "QueueCommunicationHandler Stopped");
        }

        /// <summary>
        /// Broadcasts the queue's full state to every client, the same content as a QueryQueue
        /// reply. Any failure while building or sending is swallowed without logging, so the caller
        /// is never interrupted.
        /// </summary>
        public void SignalQueueChanged(Queue queue)
        {
            try
            {
                Random r = new Random();
                uint messageId = (uint)r.Next(0, int.MaxValue);
                //this will send over all that we know about this queue. This is same command 
                //the client sends us when doing a QueryQueue, but we need some unique value
                //since the client might have been the one that caused this (and its MessageId is already in use)
                ServiceEntry.Instance.CommunicationManager.Broadcast(CreateQueueCommand(messageId, queue));

            }
            catch
            {
            }
        }
    }
}

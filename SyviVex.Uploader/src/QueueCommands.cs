/*
 * Builds "Queue" and "QueueItem" command trees and passes them to ServiceInterface.Connector for a
 * server that is connected. Each method first checks the connection and does nothing otherwise. It
 * then fills the command's primary scope with keyed child scopes: a random message id, a queue id,
 * an action, and fields that depend on the method. Adding a file creates a new queue id and nests
 * a single item under an Items scope. Delete and cancel reuse the id of an existing ServerQueue,
 * while cancelling an item sends that item's own id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UploadServiceCommon;
using UploadServiceCommon.Parsers;
using static UploadServiceCommon.Queue;
using UploadServiceCommon.Service;

namespace SyviVex.Uploader
{

    /// <summary>
    /// Holds no state; every call builds a fresh Command, so calls do not depend on each other or
    /// on any order.
    /// </summary>
    public class QueueCommands
    {

        /// <summary>
        /// Each call generates a new queue id, so every file sent this way goes into its own new
        /// Connect queue. The username and password are written into the command exactly as given.
        /// </summary>
        public static void AddFileToQueue(Server server, string username, string password, string filename, string caption, string title, DateTime date, string thumbFileName, int contactId)
        {
            if (server is not null && server.State == Server.ServerState.Connected)
            {
                Command command = new Command();
                command.CommandText = "Queue";
                // The message id comes from a Random seeded with a new Guid's hash, and Next(0,
                // int.MaxValue) yields 0 to int.MaxValue - 1. It is random rather than guaranteed
                // unique.
                command.PrimaryScope.Commands.AddCmdScopeChild(Keys.MessageId, new CommandScope()
                {
                    Text = new Random(Guid.NewGuid().GetHashCode()).Next(0, int.MaxValue).ToString()
                });
                command.PrimaryScope.Commands.AddCmdScopeChild(Keys.QueueId, new CommandScope()
                {
                    Text = Guid.NewGuid().ToString()
                });
                command.PrimaryScope.Commands.AddCmdScopeChild(Keys.QueueType, new CommandScope()
                {
                    Text = QueueType.Connect.ToString()
                });
                command.PrimaryScope.Commands.AddCmdScopeChild(Keys.Action, new CommandScope()
                {
                    Text = QueueAction.Add.ToString()
                });
                command.PrimaryScope.Commands.AddCmdScopeChild(Keys.Username, new CommandScope()
                {
                    Text = username
                });
                command.PrimaryScope.Commands.AddCmdScopeChild(Keys.Password, new CommandScope()
                {
                    Text = password
                });
                command.PrimaryScope.Commands.AddCmdScopeChild(Keys.ContactId, new CommandScope()
                {
                    Text = contactId.ToString()
                });
                command.PrimaryScope.Commands.AddCmdScopeChild(Keys.Items, new CommandScope());
                // The empty Items scope is read back by key at index 0. This works because this
                // fresh command has exactly one Items child, added just above.
                CommandScope commandScope = command.PrimaryScope.Commands.GetCmdKeyList(Keys.Items)[0];
                commandScope.Commands.AddCmdScopeChild(QueueItem.Keys.Item, new CommandScope());
                // The item scope is fetched the same way and receives all the per-file fields that
                // follow.
                CommandScope commandScope2 = commandScope.Commands.GetCmdKeyList(QueueItem.Keys.Item)[0];
                commandScope2.Commands.AddCmdScopeChild(QueueItem.Keys.Caption, new CommandScope()
                {
                    Text = caption
                });
                // The date is shifted to UTC before only its date part is formatted, using the
                // current culture. A local time just after midnight in a zone ahead of UTC
                // therefore comes out as the previous day.
                commandScope2.Commands.AddCmdScopeChild(QueueItem.Keys.Date, new CommandScope()
                {
                    Text = date.ToUniversalTime().ToLongDateString()
                });
                commandScope2.Commands.AddCmdScopeChild(QueueItem.Keys.ItemId, new CommandScope()
                {
                    Text = Guid.NewGuid().ToString()
                });
                // OriginalFile holds only the name part of the path, while TempFile keeps the full
                // path exactly as passed in.
                commandScope2.Commands.AddCmdScopeChild(QueueItem.Keys.OriginalFile, new CommandScope()
                {
                    Text = Path.GetFileName(filename)
                });
                commandScope2.Commands.AddCmdScopeChild(QueueItem.Keys.TempFile, new CommandScope()
                {
                    Text = filename
                });
                commandScope2.Commands.AddCmdScopeChild(QueueItem.Keys.TempThumbFile, new CommandScope()
                {
                    Text = thumbFileName
                });
                commandScope2.Commands.AddCmdScopeChild(QueueItem.Keys.Title, new CommandScope()
                {
                    Text = title
                });
                ServiceInterface.Connector.SendToServer(server, command);
            }
        }

        /// <summary>
        /// Only queue.Server is null-checked, so the queue argument itself must not be null. The
        /// command carries just the message id, queue id and action, with no credentials or queue
        /// type.
        /// </summary>
        public static void DeleteQueue(ServerQueue queue)
        {
            if (queue.Server is not null && queue.Server.State == Server.ServerState.Connected)
            {
                Command command = new Command();
                command.CommandText = "Queue";
                command.PrimaryScope.Commands.AddCmdScopeChild(Keys.MessageId, new CommandScope()
                {
                    Text = new Random(Guid.NewGuid().GetHashCode()).Next(0, int.MaxValue).ToString()
                });
                command.PrimaryScope.Commands.AddCmdScopeChild(Keys.QueueId, new CommandScope()
                {
                    Text = queue.QueueId
                });
                command.PrimaryScope.Commands.AddCmdScopeChild(Keys.Action, new CommandScope()
                {
                    Text = QueueAction.Delete.ToString()
                });
                ServiceInterface.Connector.SendToServer(queue.Server, command);
            }
        }

        /// <summary>
        /// Has the same shape as DeleteQueue and differs only in the action text it sends.
        /// </summary>
        public static void CancelQueue(ServerQueue queue)
        {
            if (queue.Server is not null && queue.Server.State == Server.ServerState.Connected)
            {
                Command command = new Command();
                command.CommandText = "Queue";
                command.PrimaryScope.Commands.AddCmdScopeChild(Keys.MessageId, new CommandScope()
                {
                    Text = new Random(Guid.NewGuid().GetHashCode()).Next(0, int.MaxValue).ToString()
                });
                command.PrimaryScope.Commands.AddCmdScopeChild(Keys.QueueId, new CommandScope()
                {
                    Text = queue.QueueId
                });
                command.PrimaryScope.Commands.AddCmdScopeChild(Keys.Action, new CommandScope()
                {
                    Text = QueueAction.Cancel.ToString()
                });
                ServiceInterface.Connector.SendToServer(queue.Server, command);
            }
        }

        /// <summary>
        /// A null item is skipped, but ParentQueue and its Server are dereferenced without checks,
        /// so both must be set.
        /// </summary>
        public static void CancelQueueItem(ServerQueueItem serverQueueItem)
        {
            if (serverQueueItem is not null && serverQueueItem.ParentQueue.Server.State == Server.ServerState.Connected)
            {
                Command command = new Command();
                command.CommandText = "QueueItem";
                command.PrimaryScope.Commands.AddCmdScopeChild(Keys.MessageId, new CommandScope()
                {
                    Text = new Random(Guid.NewGuid().GetHashCode()).Next(0, int.MaxValue).ToString()
                });
                // The item's ItemId is sent under the QueueId key rather than under an
                // item-specific key.
                command.PrimaryScope.Commands.AddCmdScopeChild(Keys.QueueId, new CommandScope()
                {
                    Text = serverQueueItem.ItemId
                });
                command.PrimaryScope.Commands.AddCmdScopeChild(Keys.QueueType, new CommandScope()
                {
                    Text = QueueType.Connect.ToString()
                });
                command.PrimaryScope.Commands.AddCmdScopeChild(Keys.Action, new CommandScope()
                {
                    Text = QueueAction.Cancel.ToString()
                });
                ServiceInterface.Connector.SendToServer(serverQueueItem.ParentQueue.Server, command);
            }
        }


    }
}

/*
 * Saves Queue objects and the items they hold to the Queue and QueueItem tables. Update and Insert
 * commands are prepared once in the constructor. For each queue, Execute begins a transaction,
 * updates or inserts the queue row, hands queue.Items to a QueueItemWriter on the same Connection,
 * and commits. Saving the queue first gives it the Id that its items store as their QueueId.
 */
using System.Collections.Generic;using System.Data.Common;using UploadServiceCommon;using UploadServiceCommon.Database;namespace UploadService.Database.Writers{public class QueueWriter:DatabaseInteractionObject{
#region Construction
public QueueWriter(DatabaseType type,string connectionString,DbConnection connection):base(type,connectionString,connection){CreateCommands();}
#endregion
#region Private Methods
void CreateCommands(){
var updateCommand=CreateCommand();updateCommand.CommandText=
"UPDATE Queue SET Status=@Status, LastStatusDate=@LastStatusDate, Errors=@Errors, MetaData=@MetaData WHERE Id=@Id;";updateCommand.Parameters.Add(CreateParameter(updateCommand,"@Id"));updateCommand.Parameters.Add(CreateParameter(updateCommand,"@Status"));updateCommand.Parameters.Add(CreateParameter(updateCommand,"@LastStatusDate"));updateCommand.Parameters.Add(CreateParameter(updateCommand,"@Errors"));updateCommand.Parameters.Add(CreateParameter(updateCommand,"@MetaData"));CommandList.Add("Update",updateCommand);
var insertCommand=CreateCommand();insertCommand.CommandText=
"INSERT INTO Queue (QueueId, ScheduledDate, QueueType, Status, LastStatusDate, Errors, MetaData) VALUES (@QueueId, @ScheduledDate, @QueueType, @Status, @LastStatusDate, @Errors, @MetaData); SELECT last_insert_rowid() AS Id;";insertCommand.Parameters.Add(CreateParameter(insertCommand,"@QueueId"));insertCommand.Parameters.Add(CreateParameter(insertCommand,"@ScheduledDate"));insertCommand.Parameters.Add(CreateParameter(insertCommand,"@QueueType"));insertCommand.Parameters.Add(CreateParameter(insertCommand,"@Status"));insertCommand.Parameters.Add(CreateParameter(insertCommand,"@LastStatusDate"));insertCommand.Parameters.Add(CreateParameter(insertCommand,"@Errors"));insertCommand.Parameters.Add(CreateParameter(insertCommand,"@MetaData"));CommandList.Add("Insert",insertCommand);}void UpdateCommands(Queue queue){var updateCommand=CommandList["Update"];var insertCommand=CommandList["Insert"];//-- immutable values go into the insert but not into the update
// QueueId, ScheduledDate and QueueType are written only on insert. Changing them on a queue that
// is already saved has no effect on the table.
insertCommand.Parameters["@QueueId"].Value=queue.QueueId;insertCommand.Parameters["@ScheduledDate"].Value=queue.ScheduledDate;insertCommand.Parameters["@QueueType"].Value=queue.QueueType;//-- the rest go into both
updateCommand.Parameters["@Id"].Value=queue.Id;updateCommand.Parameters["@Status"].Value=insertCommand.Parameters["@Status"].Value=queue.Status;updateCommand.Parameters["@LastStatusDate"].Value=insertCommand.Parameters["@LastStatusDate"].Value=queue.LastStatusDate;updateCommand.Parameters["@Errors"].Value=insertCommand.Parameters["@Errors"].Value=queue.Errors;updateCommand.Parameters["@MetaData"].Value=insertCommand.Parameters["@MetaData"].Value=queue.MetaData;}
#endregion
#region Public Methods

/// <summary>
/// The list form runs each queue in its own transaction, so a failure partway leaves the queues
/// before it committed.
/// </summary>
public new void Execute(List<Queue> queues){foreach(Queue queue in queues){Execute(queue);}}public new void Execute(Queue queue){
var cn=Connection;using(
var trans=cn.BeginTransaction()){UpdateQueue(cn,queue);//-- With queue then write the QueueItems
if(queue.Items!=null&&queue.Items.Count>0){
// Items are written only after UpdateQueue has set queue.Id, since QueueItemWriter copies that Id
// into each inserted item.
using(var queueItemWriter=new QueueItemWriter(DataBaseType,ConnectionString,Connection)){queueItemWriter.Execute(queue.Items,queue);}}trans.Commit();}}
#endregion
#region Private Methods
/// <summary>
/// transactions must be handled by the caller
/// </summary>
void UpdateQueue(DbConnection connection,Queue queue){UpdateCommands(queue);
// Id >= 0 marks a queue already in the table. A negative Id means a new queue, and the insert
// below fills Id from last_insert_rowid().
if(queue.Id>=0){var updateCommand=CommandList["Update"];updateCommand.Connection=connection;updateCommand.ExecuteNonQuery();return;}
var insertCommand=CommandList["Insert"];insertCommand.Connection=connection;var result=insertCommand.ExecuteScalar();if(result==null){throw new System.Exception("Unable to insert Queue into database");}queue.Id=(long)result;}
#endregion
}}

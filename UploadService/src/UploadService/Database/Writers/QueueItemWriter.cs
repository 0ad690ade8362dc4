/*
 * Saves QueueItem objects to the QueueItem table using two parameterised commands, prepared once
 * in the constructor and kept in CommandList under "Update" and "Insert". Each Execute overload
 * begins a transaction on the shared Connection, fills the parameters for each item, runs a
 * command, and commits after all items are written. An item with Id zero or more is updated by
 * key. With an owner Queue, an item with a negative Id is inserted and gets its new row id.
 * Without an owner only updates run, so negative-Id items are not written.
 */
using System.Collections.Generic;using System.Data.Common;using UploadServiceCommon;using UploadServiceCommon.Database;namespace UploadService.Database.Writers{public class QueueItemWriter:DatabaseInteractionObject{
#region Construction
public QueueItemWriter(DatabaseType type,string connectionString,DbConnection connection):base(type,connectionString,connection){CreateCommands();}
#endregion
#region Private Methods
void CreateCommands(){
var updateCommand=CreateCommand();updateCommand.CommandText=
"UPDATE QueueItem SET Status=@Status, BytesTotal=@BytesTotal, BytesTransferred=@BytesTransferred, Errors=@Errors, MetaData=@MetaData WHERE Id=@Id;";updateCommand.Parameters.Add(CreateParameter(updateCommand,"@Id"));updateCommand.Parameters.Add(CreateParameter(updateCommand,"@Status"));updateCommand.Parameters.Add(CreateParameter(updateCommand,"@BytesTotal"));updateCommand.Parameters.Add(CreateParameter(updateCommand,"@BytesTransferred"));updateCommand.Parameters.Add(CreateParameter(updateCommand,"@Errors"));updateCommand.Parameters.Add(CreateParameter(updateCommand,"@MetaData"));CommandList.Add("Update",updateCommand);
// The trailing SELECT last_insert_rowid() makes ExecuteScalar return the Id of the row just
// inserted on this connection.
var insertCommand=CreateCommand();insertCommand.CommandText=
"INSERT INTO QueueItem (ItemId, QueueId, Status, OriginalFileName, Hash, TempFileName, BytesTotal, BytesTransferred, Errors, MetaData) VALUES (@ItemId, @QueueId, @Status, @OriginalFileName, @Hash, @TempFileName, @BytesTotal, @BytesTransferred, @Errors, @MetaData); SELECT last_insert_rowid() AS Id;";insertCommand.Parameters.Add(CreateParameter(insertCommand,"@ItemId"));insertCommand.Parameters.Add(CreateParameter(insertCommand,"@QueueId"));insertCommand.Parameters.Add(CreateParameter(insertCommand,"@Status"));insertCommand.Parameters.Add(CreateParameter(insertCommand,"@OriginalFileName"));insertCommand.Parameters.Add(CreateParameter(insertCommand,"@Hash"));insertCommand.Parameters.Add(CreateParameter(insertCommand,"@TempFileName"));insertCommand.Parameters.Add(CreateParameter(insertCommand,"@BytesTotal"));insertCommand.Parameters.Add(CreateParameter(insertCommand,"@BytesTransferred"));insertCommand.Parameters.Add(CreateParameter(insertCommand,"@Errors"));insertCommand.Parameters.Add(CreateParameter(insertCommand,"@MetaData"));CommandList.Add("Insert",insertCommand);}void UpdateCommands(QueueItem qi,Queue owner){var updateCommand=CommandList["Update"];var insertCommand=CommandList["Insert"];//-- immutable values go into the insert but not into the update
// owner.Id, not owner.QueueId, is stored, so the owner must already have its row Id. QueueWriter
// saves the queue before its items for this reason.
insertCommand.Parameters["@ItemId"].Value=qi.ItemId;insertCommand.Parameters["@QueueId"].Value=owner.Id;insertCommand.Parameters["@OriginalFileName"].Value=qi.OriginalFileName;insertCommand.Parameters["@Hash"].Value=qi.Hash;insertCommand.Parameters["@TempFileName"].Value=qi.TempFileName;//-- the rest go into both
// Chained assignments put the same value on both commands, so whichever command runs sees the
// current item data.
updateCommand.Parameters["@Id"].Value=qi.Id;updateCommand.Parameters["@Status"].Value=insertCommand.Parameters["@Status"].Value=qi.Status;updateCommand.Parameters["@BytesTotal"].Value=insertCommand.Parameters["@BytesTotal"].Value=qi.BytesTotal;updateCommand.Parameters["@BytesTransferred"].Value=insertCommand.Parameters["@BytesTransferred"].Value=qi.BytesTransferred;updateCommand.Parameters["@Errors"].Value=insertCommand.Parameters["@Errors"].Value=qi.Errors;updateCommand.Parameters["@MetaData"].Value=insertCommand.Parameters["@MetaData"].Value=qi.MetaData;}void UpdateCommands(QueueItem qi){var updateCommand=CommandList["Update"];
// Only the update command is filled, because the owner-less path never inserts.
updateCommand.Parameters["@Id"].Value=qi.Id;updateCommand.Parameters["@Status"].Value=qi.Status;updateCommand.Parameters["@BytesTotal"].Value=qi.BytesTotal;updateCommand.Parameters["@BytesTransferred"].Value=qi.BytesTransferred;updateCommand.Parameters["@Errors"].Value=qi.Errors;updateCommand.Parameters["@MetaData"].Value=qi.MetaData;}
#endregion
#region Public Methods
/// <summary>
/// One transaction covers the whole list. If any item throws, Commit is never reached and disposing
/// the transaction ends it without committing.
/// </summary>
public new void Execute(List<QueueItem> queueItems,Queue owner){
var cn=Connection;using(
var trans=cn.BeginTransaction()){foreach(QueueItem queueItem in queueItems){UpdateQueueItem(cn,queueItem,owner);}trans.Commit();}}public new void Execute(QueueItem queueItem,Queue owner){
var cn=Connection;using(
var trans=cn.BeginTransaction()){UpdateQueueItem(cn,queueItem,owner);trans.Commit();}}public new void Execute(List<QueueItem> queueItems){
// Items without an owner can only be updated, so this overload suits items already saved.
var cn=Connection;using(
var trans=cn.BeginTransaction()){foreach(QueueItem queueItem in queueItems){UpdateQueueItem(cn,queueItem);}trans.Commit();}}
#endregion
#region Private Methods
void UpdateQueueItem(DbConnection connection,QueueItem qi){UpdateCommands(qi);
// With an owner, Id >= 0 means the row already exists, so it is updated and the method returns
// before the insert.
if(qi.Id>=0){var updateCommand=CommandList["Update"];updateCommand.Connection=connection;updateCommand.ExecuteNonQuery();}}void UpdateQueueItem(DbConnection connection,QueueItem qi,Queue owner){UpdateCommands(qi,owner);if(qi.Id>=0){var updateCommand=CommandList["Update"];updateCommand.Connection=connection;updateCommand.ExecuteNonQuery();return;}
// The scalar is cast straight to long. For example, a new row given id 3 sets qi.Id to 3, so the
// next save of this item updates instead of inserting again.
var insertCommand=CommandList["Insert"];insertCommand.Connection=connection;var result=insertCommand.ExecuteScalar();if(result==null){throw new System.Exception("Unable to insert QueueItem into database");}qi.Id=(long)result;}
#endregion
}}

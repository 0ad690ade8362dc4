using System;using System.Collections.Generic;using System.Data;using System.Data.Common;using UploadServiceCommon;using UploadServiceCommon.Database;using UploadServiceCommon.Database.Adapters;namespace UploadService.Database.Adapters{public class QueuesAdapter:AdapterBase{
#region Construction
/// <summary>
/// The first form lists every queue. With activeOrPending true it returns Active, Pending and
/// AwaitingRetry queues ordered by descending Status. With false it returns every queue that is
/// neither Active nor Pending, so AwaitingRetry queues appear in both lists.
/// </summary>
public QueuesAdapter(DatabaseType type,string connectionString):base(type,connectionString){CommandText="SELECT * FROM Queue;";}public QueuesAdapter(DatabaseType type,string connectionString,bool activeOrPending):base(type,connectionString){CommandText=activeOrPending?string.Format("SELECT * FROM Queue WHERE Status = {0} OR Status = {1} OR Status = {2} ORDER BY Status DESC;",
(int)Status.Active,(int)Status.Pending,(int)Status.AwaitingRetry):string.Format("SELECT * FROM Queue WHERE Status <> {0} AND Status <> {1};",
(int)Status.Active,(int)Status.Pending);}/// <summary>
/// This constructor is used to match up one queue.
/// </summary>
/// <param name="queueId">if null or empty an exception is thrown</param>
public QueuesAdapter(DatabaseType type,string connectionString,string queueId):base(type,connectionString){if(String.IsNullOrEmpty(queueId)){throw new Exception("QueueId is empty");}CommandText=string.Format("SELECT * FROM Queue WHERE QueueId = '{0}';",queueId.Replace("'","''"));}
#endregion
#region Properties
protected override string CommandText{get;}protected override CommandType CommandType{get{return CommandType.Text;}}
#endregion
#region Public Methods
/// <summary>
/// This gets all the queues from the database
/// </summary>
public List<Queue>GetAllQueues(){var queues=new List<Queue>();
// A NULL LastStatusDate is replaced with the current time at read, so it is never null in memory.
foreach(DataRow queueRow in ResultsTable.Select()){queues.Add(new Queue {Id=(long)queueRow["Id"],ScheduledDate=(DateTime)queueRow["ScheduledDate"],QueueType=(QueueType)(int)(long)queueRow["QueueType"],Status=(Status)(int)(long)queueRow["Status"],QueueId=(string)queueRow["QueueId"],LastStatusDate=queueRow["LastStatusDate"]!=DBNull.Value?(DateTime)queueRow["LastStatusDate"]:DateTime.Now,Errors=queueRow["Errors"]!=DBNull.Value?(string)queueRow["Errors"]:string.Empty,MetaData=new MetaData(queueRow["MetaData"]!=DBNull.Value?(string)queueRow["MetaData"]:string.Empty),});}
// Now with the queue items
List<QueueItem> qies;
// Reuses this adapter's Connection. All items are loaded in one query and matched here instead of
// one query per queue.
using(var qiAdapt=
  new QueueItemsAdapter(DataBaseType,ConnectionString,Connection,null)){qiAdapt.Execute();qies=
qiAdapt.GetAllQueueItems();}
// A queue with no items keeps Items as null, never an empty list. An item whose QueueId matches no
// loaded queue is dropped.
if(qies!=null&&qies.Count>0){
foreach(QueueItem qie in qies){
foreach(Queue queue in queues){
// Find the queue for this item
if(queue.Id==qie.QueueId){// Add this item
if(queue.Items==null){queue.Items=new List<QueueItem>();}queue.Items.Add(qie);break;}}}}return queues;}
#endregion
}}

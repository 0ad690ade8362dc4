/*
 * Reads rows of the QueueItem table into QueueItem objects. The constructor sets the SELECT text:
 * all rows when itemId is null or empty, otherwise only rows with that ItemId, with single quotes
 * doubled. After Execute has filled ResultsTable, GetAllQueueItems turns each row into an object.
 * Null BytesTotal and BytesTransferred become 0, and null Errors and MetaData become empty
 * strings.
 */
using System;using System.Collections.Generic;using System.Data;using System.Data.Common;using UploadServiceCommon;using UploadServiceCommon.Database;using UploadServiceCommon.Database.Adapters;namespace UploadService.Database.Adapters{public class QueueItemsAdapter:AdapterBase{
#region Construction
public QueueItemsAdapter(DatabaseType type,string connectionString,DbConnection connection,string itemId):base(type,connectionString,connection){CommandText=string.IsNullOrEmpty(itemId)?
"SELECT * FROM QueueItem;":string.Format("SELECT * FROM QueueItem WHERE ItemId = '{0}';",itemId.Replace("'","''"));}
#endregion
#region Properties
protected override string CommandText{get;}protected override CommandType CommandType{get{return CommandType.Text;}}
#endregion
#region Public Methods
/// <summary>
/// Get all queue items
/// </summary>
public List<QueueItem>GetAllQueueItems(){var qies=new List<QueueItem>();
// Status is unboxed as long and then narrowed to int, because an unboxing cast must name the exact
// boxed type.
foreach(DataRow qieRow in ResultsTable.Select()){qies.Add(new QueueItem {Id=(long)qieRow["Id"],QueueId=(long)qieRow["QueueId"],ItemId=(string)qieRow["ItemId"],Status=(Status)(int)(long)qieRow["Status"],OriginalFileName=(string)qieRow["OriginalFileName"],Hash=(string)qieRow["Hash"],TempFileName=(string)qieRow["TempFileName"],BytesTotal=(qieRow["BytesTotal"]!=DBNull.Value)?(long)qieRow["BytesTotal"]:0,BytesTransferred=(qieRow["BytesTransferred"]!=DBNull.Value)?(long)qieRow["BytesTransferred"]:0,Errors=(qieRow["Errors"]!=DBNull.Value)?(string)qieRow["Errors"]:string.Empty,MetaData=new MetaData((qieRow["MetaData"]!=DBNull.Value)?(string)qieRow["MetaData"]:string.Empty),});}
return qies;}
#endregion
}}

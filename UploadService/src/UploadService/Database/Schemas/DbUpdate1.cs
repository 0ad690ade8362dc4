/*
 * Creates the version-1 schema: the DatabaseVersion table with its first row, the settings tables
 * and a view joining them, and the Queue and QueueItem tables. RunUpdate opens a RawSqlExecuter
 * and passes StartUpdating as the action to ExecuteTransactionalAction. StartUpdating then sends
 * two multi-statement SQL batches through ExecuteNoTransaction.
 */
using System;using TaldaVo.Common;using UploadServiceCommon;using UploadServiceCommon.Database;using System.Data.Common;namespace UploadService.Database.Schemas{public class DbUpdate1{
#region Public Methods
public static void RunUpdate(DatabaseType type,string connectionString){
using(var raw=new RawSqlExecuter(type,connectionString)){
raw.ExecuteTransactionalAction(delegate(){
StartUpdating(raw);});}
}
#endregion
#region Private Methods
/// <summary>
/// DatabaseConnection.CheckDatabase later reads the version row inserted here. Its Version value,
/// 1, equals DatabaseConnection.DatabaseVersion, so after this update the database counts as
/// current.
/// </summary>
static void StartUpdating(RawSqlExecuter raw){string command=
@"
                CREATE TABLE [DatabaseVersion] (
                    [Id] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
                    [Version] integer NOT NULL,
                    [UpdateDate] datetime NOT NULL,
                    [Description] varchar NOT NULL
                );

                INSERT INTO [DatabaseVersion]  ([Version], [UpdateDate], [Description])
                VALUES (1, '2010-03-25 12:00:00.0000000', 'Initial');

                CREATE TABLE [SettingsGroup] (
                    [Id] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
                    [Name] varchar NOT NULL
                );

                CREATE TABLE [Settings] (
                    [SettingsGroupId] integer NOT NULL,
                    [SettingName] varchar NOT NULL,
                    [SettingValue] varchar NOT NULL
                );

                CREATE VIEW [vw_SettingsList] AS
                    SELECT Settings.SettingsGroupId, SettingsGroup.Name, Settings.SettingValue, Settings.SettingName
                        FROM SettingsGroup INNER JOIN
                            Settings ON SettingsGroup.Id = Settings.SettingsGroupId;
                ";
raw.ExecuteNoTransaction(command);command=
@"
                CREATE TABLE [Queue] (
                    [Id] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
                    [QueueId] varchar NOT NULL,
                    [ScheduledDate] datetime NOT NULL,
                    [QueueType] integer NOT NULL,
                    [Status] integer NOT NULL,
                    [LastStatusDate] datetime,
                    [Errors] varchar,
                    [MetaData] varchar
                );

                CREATE TABLE [QueueItem] (
                    [Id] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
                    [ItemId] varchar NOT NULL,
                    [QueueId] integer NOT NULL,
                    [Status] integer NOT NULL,
                    [OriginalFileName] varchar NOT NULL,
                    [Hash] varchar NOT NULL,
                    [TempFileName] varchar NOT NULL,
                    [BytesTotal] integer,
                    [BytesTransferred] integer,
                    [Errors] varchar,
                    [MetaData] varchar
                );
                ";
raw.ExecuteNoTransaction(command);}
#endregion
}}

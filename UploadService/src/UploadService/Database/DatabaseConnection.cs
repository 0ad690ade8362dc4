/*
 * Finds the uploader's SQLite database file under the common application-data folder and brings
 * its schema up to date. The constructor creates the two nested folders if they are missing,
 * builds the file path and connection string, and stores itself as the static Instance, so the
 * most recently constructed object is the one returned. CheckDatabase reads the stored version,
 * then returns, rejects it, or backs up the file and applies DbUpdate1.
 */
using System;using System.IO;using TaldaVo.Common;using TaldaVo.Common;using UploadService.Database.Schemas;using UploadServiceCommon;using UploadServiceCommon.Database;using UploadServiceCommon.Database.Adapters;using UploadServiceCommon.Utilities;namespace UploadService.Database{/// <summary>
/// Handles the db in %PROGRAMDATA%
/// </summary>
public class DatabaseConnection{public static DatabaseConnection Instance{get{return msInstance;}}public string DatabaseFileName{get{return mDatabase;}}public string ConnectionString{get{return mConnectionString;}}public DatabaseType DatabaseType{get{return DatabaseType.SqliteClient;}}
#region Version Constants
/// <summary>
/// This is the schema version the code expects, and CheckDatabase compares the stored version
/// against it.
/// </summary>
public static long DatabaseVersion{get{return 1;}}
#endregion
string mDatabase="";string mConnectionString="";static DatabaseConnection msInstance;public DatabaseConnection(){msInstance=this;// Set database directory
// failifmissing=False lets the SQLite provider create the database file if it does not exist yet.
var rootFolder=Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);rootFolder=Path.Combine(rootFolder,"DraraRio");if(!Directory.Exists(rootFolder)){DirectoryEx.CreatePublicDirectory(rootFolder);}rootFolder=Path.Combine(rootFolder,"SyviVex");if(!Directory.Exists(rootFolder)){DirectoryEx.CreatePublicDirectory(rootFolder);}msInstance.mDatabase=Path.Combine(rootFolder,"Uploader.db3");msInstance.mConnectionString=
String.Format("data source=\"{0}\";failifmissing=False",msInstance.mDatabase);}/// <summary>
/// Checks the database version, backs up an outdated
/// database and runs the needed updates.
/// </summary>
public void CheckDatabase(){var currentDatabaseVersion=(long)(-1);using(
var dbVersion=new DatabaseVersionAdapter(DatabaseType.SqliteClient,ConnectionString)){
currentDatabaseVersion=dbVersion.GetLatestVersion();if(currentDatabaseVersion>DatabaseVersion){
throw new DatabaseVersionException
("Database version is newer than this version of software supports.");}if(currentDatabaseVersion==DatabaseVersion){return;// All is good!
}

// A negative version is rejected. Values from 0 up to one below DatabaseVersion fall through to
// the update steps.
if(currentDatabaseVersion<0){
throw new DatabaseVersionException("Version number invalid");}}if(currentDatabaseVersion!=0){
// Version 0 means no schema yet, so there is nothing to back up. For other older versions the file
// is copied to "<name>.backup", overwriting any earlier backup. run records the last version
// applied so the error message shows how far the update got.
var backupFileName=DatabaseFileName+".backup";File.Copy(DatabaseFileName,backupFileName,true);}int run=(int)currentDatabaseVersion;try{if(run==0){DbUpdate1.RunUpdate(DatabaseType.SqliteClient,ConnectionString);run=1;}}catch(Exception ex){throw new Exception
(String.Format(
  "Database Update Failed. Start Version: {0}. CurrentVersion: {1}.",currentDatabaseVersion,run),
ex);}}}}

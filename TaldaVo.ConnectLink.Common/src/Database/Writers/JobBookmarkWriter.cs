/*
 * Saves Bookmark objects into a Bookmarks table and deletes them, using parameterized commands
 * built once in the constructor and kept in the inherited CommandList. For each bookmark,
 * UpdateCommands loads its fields into the Update, Insert and Find parameters, and WriteBookmarks
 * then decides between update and insert. When the connection's DataSource is "jobs", rows are
 * matched by the bookmark's ItemId. Otherwise both the bookmark and its segment are looked up by
 * UniqueId, and the segment Id found there replaces the one copied from the bookmark. Execute and
 * ExecuteDelete each run inside a single transaction, committed after all of their statements have
 * run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace TaldaVo.ConnectLink.Common.Database.Writers
{
    public class JobBookmarkWriter : DatabaseInteractionObject
    {
        /// <summary>
        /// Bookmarks handled by Execute and ExecuteDelete; set only by the constructor, which
        /// refuses a null or empty list.
        /// </summary>
        private List<Jobs.Bookmark> mBookmarks;
        /// <summary>
        /// Format string for the DELETE; {0} is filled on each ExecuteDelete call with the
        /// comma-separated ids, because the length of the IN list changes from call to call.
        /// </summary>
        private string mDeleteSql = "";
       

        public JobBookmarkWriter(DatabaseType type, string connectionString, List<Jobs.Bookmark> bookmarks, DbConnection connection)
            : base(type, connectionString, connection)
        {
            if (bookmarks == null || bookmarks.Count == 0)
            {
                throw new ArgumentNullException("type");
            }

            mBookmarks = bookmarks;

            CreateCommands();
        }

        /// <summary>
        /// Commands are created once and reused for every bookmark, with parameter values replaced
        /// per row; the Delete command receives its text only when ExecuteDelete builds the id
        /// list.
        /// </summary>
        private void CreateCommands()
        {           
            DbCommand sqlUpdateCommand = CreateCommand();
            sqlUpdateCommand.CommandText =  "UPDATE Bookmarks SET SegmentId=@SegmentId, UniqueId=@UniqueId, Type=@Type, Count=@Count, TimeStamp=@TimeStamp, IsSelected=@IsSelected, Note=@Note, PrivateNote=@PrivateNote, VideoPath=@VideoPath, ImagePath=@ImagePath, AudioPath=@AudioPath, DataPath=@DataPath, MetaData=@MetaData WHERE Id = @Id;";
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@SegmentId"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@UniqueId"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@Type"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@Count"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@TimeStamp"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@IsSelected"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@Note"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@PrivateNote"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@VideoPath"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@ImagePath"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@AudioPath"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@DataPath"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@MetaData"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@Id"));

            CommandList.Add("Update", sqlUpdateCommand);

            DbCommand sqlDeleteCommand = CreateCommand();
            mDeleteSql = "DELETE FROM Bookmarks WHERE Id IN( {0} );";

            CommandList.Add("Delete", sqlDeleteCommand);


            DbCommand sqlInsertCommand = CreateCommand();
            // The trailing SELECT returns the rowid SQLite gave the inserted row, so ExecuteScalar
            // on this command returns the new Id.
            sqlInsertCommand.CommandText = "INSERT INTO Bookmarks (SegmentId, UniqueId, Type, Count, TimeStamp, IsSelected, Note, PrivateNote, VideoPath, ImagePath, AudioPath, DataPath, MetaData) VALUES " +
                                           "(@SegmentId,@UniqueId,@Type,@Count,@TimeStamp,@IsSelected,@Note,@PrivateNote,@VideoPath,@ImagePath, @AudioPath, @DataPath, @MetaData); SELECT last_insert_rowid() AS Id;";
                                            

            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@SegmentId"));
            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@UniqueId"));
            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@Type"));
            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@Count"));
            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@TimeStamp"));
            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@IsSelected"));
            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@Note"));
            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@PrivateNote"));
            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@VideoPath"));
            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@ImagePath"));
            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@AudioPath"));
            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@DataPath"));
            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@MetaData"));

            CommandList.Add("Insert", sqlInsertCommand);


            DbCommand sqlFindCommand = CreateCommand();
            sqlFindCommand.CommandText = "SELECT Id FROM Bookmarks WHERE Id = @Id";
            sqlFindCommand.Parameters.Add(CreateParameter(sqlFindCommand, "@Id"));

            CommandList.Add("Find", sqlFindCommand);

            DbCommand sqlFindUniqueCommand = CreateCommand();
            sqlFindUniqueCommand.CommandText = "SELECT Id FROM Bookmarks WHERE UniqueId = @guid";
            sqlFindUniqueCommand.Parameters.Add(CreateParameter(sqlFindUniqueCommand, "@guid"));
            CommandList.Add("FindUnique", sqlFindUniqueCommand);

            // Resolves a segment's row Id from its UniqueId, so a bookmark can point at its
            // segment in a database where segment Ids differ.
            DbCommand sqlFindSegmentIdCommand = CreateCommand();
            sqlFindSegmentIdCommand.CommandText = "SELECT Id FROM Segments WHERE UniqueId = @guid";
            sqlFindSegmentIdCommand.Parameters.Add(CreateParameter(sqlFindSegmentIdCommand, "@guid"));
            CommandList.Add("FindSegmentId", sqlFindSegmentIdCommand);
        }

        private void UpdateCommands(Jobs.Bookmark e)
        {
            DbCommand sqlFindCommand = CommandList["Find"];
            DbCommand sqlUpdateCommand = CommandList["Update"];
            DbCommand sqlInsertCommand = CommandList["Insert"];
            
            sqlFindCommand.Parameters["@Id"].Value = sqlUpdateCommand.Parameters["@Id"].Value = e.ItemId;

            // This segment Id is used as written only on the jobs path; on the other path
            // WriteBookmarks overwrites it with the Id looked up by the segment's UniqueId.
            sqlUpdateCommand.Parameters["@SegmentId"].Value = sqlInsertCommand.Parameters["@SegmentId"].Value = e.Segment.ItemId;
            sqlUpdateCommand.Parameters["@UniqueId"].Value = sqlInsertCommand.Parameters["@UniqueId"].Value = e.UniqueId;
            // Both UniqueId parameters are typed as Guid so the value is bound as a GUID.
            sqlInsertCommand.Parameters["@UniqueId"].DbType = sqlUpdateCommand.Parameters["@UniqueId"].DbType = DbType.Guid;
            // Type is always stored in upper case; e.g. "note" is written as "NOTE".
            sqlUpdateCommand.Parameters["@Type"].Value = sqlInsertCommand.Parameters["@Type"].Value = e.Type.ToUpper();
            // Count is written through its double form.
            sqlUpdateCommand.Parameters["@Count"].Value = sqlInsertCommand.Parameters["@Count"].Value = e.CountAsDouble;
            sqlUpdateCommand.Parameters["@TimeStamp"].Value = sqlInsertCommand.Parameters["@TimeStamp"].Value = e.TimeStamp;
            sqlUpdateCommand.Parameters["@IsSelected"].Value = sqlInsertCommand.Parameters["@IsSelected"].Value = e.IsSelected;
            sqlUpdateCommand.Parameters["@Note"].Value = sqlInsertCommand.Parameters["@Note"].Value = e.Note;
            sqlUpdateCommand.Parameters["@PrivateNote"].Value = sqlInsertCommand.Parameters["@PrivateNote"].Value = e.PrivateNote;
            sqlUpdateCommand.Parameters["@VideoPath"].Value = sqlInsertCommand.Parameters["@VideoPath"].Value = e.RelativeVideoFilePath;
            sqlUpdateCommand.Parameters["@ImagePath"].Value = sqlInsertCommand.Parameters["@ImagePath"].Value = e.RelativeImageFilePath;
            sqlUpdateCommand.Parameters["@AudioPath"].Value = sqlInsertCommand.Parameters["@AudioPath"].Value = e.RelativeAudioFilePath;
            sqlUpdateCommand.Parameters["@DataPath"].Value = sqlInsertCommand.Parameters["@DataPath"].Value = e.RelativeDataFilePath;
            sqlUpdateCommand.Parameters["@MetaData"].Value = sqlInsertCommand.Parameters["@MetaData"].Value = e.MetaData;
        }


        public void Execute()
        {
            DbConnection connection = Connection;

            // An exception from any bookmark leaves the block before Commit, so the transaction is
            // disposed without committing that batch.
            using (DbTransaction transaction = connection.BeginTransaction())
            {
                foreach (Jobs.Bookmark e in mBookmarks)
                {
                    WriteBookmarks(connection, e);
                }

                transaction.Commit();
            }
        }

        public void ExecuteDelete()
        {
            DbConnection connection = Connection;

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                string[] bookmarkIds;

                DbCommand sqlCommand = CommandList["Delete"];

                // Outside the jobs database the bookmarks' ItemIds are not used for deletion; each
                // bookmark's row Id is looked up by UniqueId instead.
                if (connection.DataSource != "jobs")
                {
                    List<string> ids = new List<string>();

                    foreach (Jobs.Bookmark e in mBookmarks)
                    {
                        // sqlCommand is reassigned to the find-unique command here. It is set back
                        // to the delete command before the DELETE text is applied further down.
                        sqlCommand = CommandList["FindUnique"];
                        sqlCommand.Connection = connection;
                        sqlCommand.Parameters["@guid"].Value = e.UniqueId;
                        sqlCommand.Parameters["@guid"].DbType = DbType.Guid;
                        object id = sqlCommand.ExecuteScalar();
                        // Bookmarks with no matching row are skipped, so only rows that were found
                        // are named in the DELETE.
                        if (id != null)
                        {
                            ids.Add(id.ToString());
                        }
                    }

                    bookmarkIds = ids.ToArray();
                }
                else
                {
                    // In the jobs database ItemIds are used directly, dropping any still equal to
                    // InvalidId; e.g. ItemIds 8 and 15 give DELETE FROM Bookmarks WHERE Id IN(
                    // 8,15 );.
                    bookmarkIds = mBookmarks.Select(i=>i.ItemId).Where(i=>i != Jobs.DatabaseItem.InvalidId).Select(i=>i.ToString()).ToArray();
                }

                sqlCommand = CommandList["Delete"];
                // The ids are joined into the statement text itself; the Delete command carries no
                // parameters.
                sqlCommand.CommandText = string.Format(mDeleteSql,string.Join(",",bookmarkIds));
                sqlCommand.Connection = connection;

                sqlCommand.ExecuteNonQuery();

                transaction.Commit();
            }
        }

        /// <summary>
        /// Writes one bookmark as an update or an insert; how existing rows and the segment are
        /// matched depends on whether the connection's DataSource is "jobs".
        /// </summary>
        private void WriteBookmarks(DbConnection connection, Jobs.Bookmark e)
        {
            UpdateCommands(e);
                       
            DbCommand command;
            if (connection.DataSource != "jobs")
            {
                command = CommandList["FindSegmentId"];
                command.Connection = connection;
                command.Parameters["@guid"].Value = e.Segment.UniqueId;
                command.Parameters["@guid"].DbType = DbType.Guid;

                object segmentId = command.ExecuteScalar();
                // If the bookmark's segment has no row in this database, the bookmark is skipped
                // without error and nothing is written for it.
                if (!(segmentId is long))
                {
                    return;
                }

                command = CommandList["FindUnique"];
                command.Connection = connection;
                command.Parameters["@guid"].Value = e.UniqueId;
                command.Parameters["@guid"].DbType = DbType.Guid;
                object result = command.ExecuteScalar();
                // ExecuteScalar returns null when no bookmark has this UniqueId, which sends the
                // bookmark to the insert path.
                if (result is long)
                {
                    command = CommandList["Update"];
                    // Both the row Id and the segment Id from the lookups replace the values
                    // UpdateCommands copied from the bookmark; e.g. a bookmark with ItemId 5 whose
                    // UniqueId matches row 40 and whose segment resolves to 9 is written with
                    // SegmentId=9 WHERE Id=40.
                    command.Parameters["@Id"].Value = (long)result;
                    command.Parameters["@SegmentId"].Value = (long)segmentId;
                    command.Connection = connection;

                    command.ExecuteNonQuery();
                }
                else
                {
                    command = CommandList["Insert"];
                    command.Parameters["@SegmentId"].Value = (long)segmentId;
                    command.Connection = connection;

                    // On this path the returned Id is checked for null but not stored in e.ItemId.
                    object insertResult = command.ExecuteScalar();

                    if (insertResult == null)
                    {
                        throw new TaldaVo.Common.Exceptions.DatabaseException(TaldaVo.Common.DataConnectionMode.Write, "Unable to insert bookmark into database", null);
                    }
                }
            }
            else
            {
                // Jobs DB
                if (e.ItemId != Jobs.DatabaseItem.InvalidId)
                {
                    // A bookmark with a valid ItemId is updated when that Id exists; one without a
                    // valid ItemId goes straight to insert. The Find command already holds
                    // e.ItemId as @Id from UpdateCommands.
                    command = CommandList["Find"];
                    command.Connection = connection;

                    object findResult = command.ExecuteScalar();
                    if (findResult != null)
                    {
                        command = CommandList["Update"];
                        command.Connection = connection;

                        command.ExecuteNonQuery();
                    }
                    else
                    {
                        // The INSERT supplies no Id, so the row gets a newly assigned Id rather
                        // than the bookmark's old ItemId.
                        command = CommandList["Insert"];
                        command.Connection = connection;

                        object insertResult = command.ExecuteScalar();

                        if (insertResult == null)
                        {
                            throw new TaldaVo.Common.Exceptions.DatabaseException(TaldaVo.Common.DataConnectionMode.Write, "Unable to insert bookmark into database", null);
                        }

                        // e.g. a bookmark with ItemId 12 and no row 12 ends up holding the Id the
                        // insert returned.
                        e.ItemId = (long)insertResult;
                    
                    }
                }
                else
                {
                    command = CommandList["Insert"];
                    command.Connection = connection;

                    object result = command.ExecuteScalar();
                    if (result == null)
                    {
                        throw new TaldaVo.Common.Exceptions.DatabaseException(TaldaVo.Common.DataConnectionMode.Write, "Unable to insert bookmark into database", null);
                    }

                    // Storing the new Id lets later updates and deletes by ItemId reach this row.
                    e.ItemId = (long)result;
                }
            }
        }
    }
}

/*
 * Writes a list of JobHistory entries into the History table and deletes rows from it, through
 * commands that CreateCommands builds once and keeps in CommandList. Execute runs WriteJobHistory
 * for each entry inside one transaction. WriteJobHistory has UpdateCommands copy the entry into
 * the shared Find, Update, Insert and ManualInsert parameters. It then updates a row found by
 * ItemId, recreates a missing row under that same id, or inserts a new row when ItemId is
 * InvalidId. Deletes bind each id to the Delete command's @Id parameter one at a time.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Common.Database.Writers
{
    public class JobHistoryWriter : DatabaseInteractionObject
    {
        #region Constructor
        /// <summary>
        /// A null or empty list throws before any command is built, so every writer holds at least
        /// one entry.
        /// </summary>
        public JobHistoryWriter(DatabaseType type, string connectionString,
            List<JobHistory> jobHistory,DbConnection connection)
            : base(type, connectionString, connection)
        {
            if (jobHistory == null || jobHistory.Count == 0)
            {
                throw new ArgumentNullException("type");
            }

            mJobHistory = jobHistory;

            CreateCommands();
        }
        #endregion

        #region Member Variables

        /// <summary>
        /// The caller's list is kept by reference, so ids assigned by WriteJobHistory to newly
        /// inserted entries are visible in the caller's own JobHistory objects.
        /// </summary>
        private List<JobHistory> mJobHistory;

        /// <summary>
        /// The delete command; both delete methods run it once for each id to delete.
        /// </summary>
        private const string mDeleteSql = "DELETE FROM History WHERE Id = @Id;";
        #endregion

        #region Methods
        /// <summary>
        /// Builds each command once. The keys given to CommandList.Add are the names
        /// UpdateCommands, WriteJobHistory and the delete methods use to fetch them.
        /// </summary>
        private void CreateCommands()
        {
            //
            // Updates History
            //
            DbCommand updateCommand = CreateCommand();

            updateCommand.CommandText =
                "UPDATE History set " +
                "JobId=@JobId, " +
                "Revision=@Revision, " +
                "TimeStamp=@TimeStamp, " +
                "Type=@Type " +
                "WHERE Id=@Id";

            updateCommand.Parameters.Add(CreateParameter(updateCommand, "@JobId"));
            updateCommand.Parameters.Add(CreateParameter(updateCommand, "@Revision"));
            updateCommand.Parameters.Add(CreateParameter(updateCommand, "@TimeStamp"));
            updateCommand.Parameters.Add(CreateParameter(updateCommand, "@Type"));
            updateCommand.Parameters.Add(CreateParameter(updateCommand, "@Id"));

            CommandList.Add("Update", updateCommand);

            //
            // Inserts rows
            //
            DbCommand insertCommand = CreateCommand();

            // The trailing SELECT returns the rowid SQLite gave the new row, which WriteJobHistory
            // reads through ExecuteScalar and stores in ItemId.
            insertCommand.CommandText =
                "INSERT INTO History " +
                "(JobId, Revision, TimeStamp, Type) " +
                "VALUES(@JobId, @Revision, @TimeStamp, @Type); " +
                "SELECT last_insert_rowid() AS Id;";

            insertCommand.Parameters.Add(CreateParameter(insertCommand, "@JobId"));
            insertCommand.Parameters.Add(CreateParameter(insertCommand, "@Revision"));
            insertCommand.Parameters.Add(CreateParameter(insertCommand, "@TimeStamp"));
            insertCommand.Parameters.Add(CreateParameter(insertCommand, "@Type"));
            insertCommand.Parameters.Add(CreateParameter(insertCommand, "@Id"));

            CommandList.Add("Insert", insertCommand);

            //
            // Manual insert command
            //
            DbCommand manualInsert = CreateCommand();

            // Writes the row under the caller's @Id, so an entry whose row is missing keeps its
            // ItemId. WriteJobHistory runs it with ExecuteNonQuery, so the trailing SELECT's
            // result is not read.
            manualInsert.CommandText =
                "INSERT INTO History (Id, JobId, Revision, TimeStamp, Type) " +
                "VALUES(@Id, @JobId, @Revision, @TimeStamp, @Type); " +
                "SELECT last_insert_rowid() AS Id;";

            manualInsert.Parameters.Add(CreateParameter(manualInsert, "@Id"));
            manualInsert.Parameters.Add(CreateParameter(manualInsert, "@JobId"));
            manualInsert.Parameters.Add(CreateParameter(manualInsert, "@Revision"));
            manualInsert.Parameters.Add(CreateParameter(manualInsert, "@TimeStamp"));
            manualInsert.Parameters.Add(CreateParameter(manualInsert, "@Type"));

            CommandList.Add("ManualInsert", manualInsert);

            //
            // Finds History
            //
            DbCommand findCommand = CreateCommand();

            // Returns null when no row has this Id. @Id is set from ItemId by UpdateCommands.
            findCommand.CommandText =
                "SELECT Id FROM History WHERE Id = @Id";

            findCommand.Parameters.Add(CreateParameter(findCommand, "@Id"));

            CommandList.Add("Find", findCommand);

            //
            // Deletes History
            //
            DbCommand deleteCommand = CreateCommand();

            // UpdateCommands never sets this command's @Id. Each delete method sets it for every
            // id it deletes.
            deleteCommand.CommandText = mDeleteSql;

            deleteCommand.Parameters.Add(CreateParameter(deleteCommand, "@Id"));

            CommandList.Add("Delete", deleteCommand);
        }

        /// <summary>
        /// Copies one entry into the Find, Update, Insert and ManualInsert parameters so that
        /// whichever command WriteJobHistory picks runs with this entry's values. The commands are
        /// shared, so each field is overwritten for every entry.
        /// </summary>
        private void UpdateCommands(JobHistory jobHistory)
        {
            DbCommand find = CommandList["Find"];
            DbCommand update = CommandList["Update"];
            DbCommand insert = CommandList["Insert"];
            DbCommand manual = CommandList["ManualInsert"];

            find.Parameters["@Id"].Value = 
                update.Parameters["@Id"].Value =
                manual.Parameters["@Id"].Value = jobHistory.ItemId;

            insert.Parameters["@JobId"].Value = 
                manual.Parameters["@JobId"].Value = 
                update.Parameters["@JobId"].Value = jobHistory.JobId;

            insert.Parameters["@Revision"].Value =
                manual.Parameters["@Revision"].Value =
                update.Parameters["@Revision"].Value = jobHistory.RevisionId;

            insert.Parameters["@TimeStamp"].Value =
                manual.Parameters["@TimeStamp"].Value =
                update.Parameters["@TimeStamp"].Value = jobHistory.TimeStamp;

            insert.Parameters["@Type"].Value =
                manual.Parameters["@Type"].Value =
                update.Parameters["@Type"].Value = jobHistory.Type;


        }

        /// <summary>
        /// All entries are written in one transaction. An exception from WriteJobHistory leaves the
        /// loop before Commit, so the transaction is disposed without being committed.
        /// </summary>
        public void Execute()
        {
            DbConnection database = Connection;
            using (DbTransaction transaction = database.BeginTransaction())
            {
                foreach (JobHistory jobHistory in mJobHistory)
                {
                    WriteJobHistory(database, jobHistory);

                }

                //
                // If we got here without exception then commit
                //
                transaction.Commit();
            }
        }

        /// <summary>
        /// Deletes the rows of the entries in the list.
        /// </summary>
        public void ExecuteDelete()
        {
            DbConnection database = Connection;
            using (DbTransaction transaction = database.BeginTransaction())
            {
                //
                // Get the command to be used
                //
                DbCommand deleteCommand = CommandList["Delete"];

                deleteCommand.Connection = database;

                // Each entry gets its own DELETE, all inside the same transaction. An entry whose
                // ItemId matches no row, InvalidId included, deletes nothing.
                foreach (JobHistory jobHistory in mJobHistory)
                {
                    deleteCommand.Parameters["@Id"].Value = jobHistory.ItemId;
                    deleteCommand.ExecuteNonQuery();
                }
                transaction.Commit();

            }
        }

        public void ExecuteDeleteById(List<string> jobHistoryIds)
        {
            DbConnection database = Connection;
            using (DbTransaction transaction = database.BeginTransaction())
            {
                //
                // Get the command to be used
                //
                DbCommand deleteCommand = CommandList["Delete"];

                deleteCommand.Connection = database;
                foreach (string jobHistoryId in jobHistoryIds)
                {
                    deleteCommand.Parameters["@Id"].Value = jobHistoryId;
                    deleteCommand.ExecuteNonQuery();
                }
                transaction.Commit();

            }
        }

        /// <summary>
        /// For example, an entry with ItemId 8 and no row 8 is written back as row 8 by
        /// ManualInsert. An entry with InvalidId instead gets whatever id the database assigns.
        /// </summary>
        private void WriteJobHistory(DbConnection connection, JobHistory jobHistory)
        {
            //
            // Update the commands
            //
            UpdateCommands(jobHistory);


            if (jobHistory.ItemId != DatabaseItem.InvalidId)
            {
                //
                // We can go get it
                //
                DbCommand findCommand = CommandList["Find"];
                findCommand.Connection = connection;
                // A non-null scalar means a row with ItemId exists, and it is updated in place
                // with the values from UpdateCommands.
                if (findCommand.ExecuteScalar() != null)
                {
                    //
                    // Found row, so update
                    //
                    DbCommand updateCommand = CommandList["Update"];

                    updateCommand.Connection = connection;
                    updateCommand.ExecuteNonQuery();

                }
                else
                {
                    //
                    // Something is wrong
                    //
                    DbCommand insertCommand = CommandList["ManualInsert"];
                    //
                    // Insert it
                    //
                    insertCommand.Connection = connection;
                    insertCommand.ExecuteNonQuery();
                }
            }
            else
            {
                //
                // Insert it
                //
                DbCommand insertCommand = CommandList["Insert"];
                insertCommand.Connection = connection;
                // The new id comes back from the trailing SELECT. A null result throws, which ends
                // Execute before Commit.
                object obj = insertCommand.ExecuteScalar();
                if (obj == null)
                {
                    throw new DatabaseException(DataConnectionMode.InProgress, "Unable to write job history into database", null);
                }
                //
                // Get the Id from the database
                //
                jobHistory.ItemId = (System.Int64)obj;
            }
        }
        #endregion
    }
}

/*
 * Saves an IDatabaseSerializable's values as rows under its group in the SettingsGroup and
 * Settings tables. The constructor builds four parameterized commands and stores them in
 * CommandList by key. Execute and GetGroupId fetch them again by those keys and bind them to the
 * current connection. Inside one transaction, Execute finds or creates the group id, deletes every
 * existing setting of that group, inserts each non-null pair and then commits.
 */
using UploadServiceCommon.Database;
using System;
using System.Data.Common;
using System.Collections.Generic;
using System.Diagnostics;

namespace UploadServiceCommon.Database.Writers
{
    public class GenericSettingsWriter : DatabaseInteractionObject
    {
        private IDatabaseSerializable mSettings = null;

        public GenericSettingsWriter(DatabaseType type, string connectionString, IDatabaseSerializable settings) :
            base(type, connectionString)
        {
            mSettings = settings;
            // Must run here, because Execute and GetGroupId look up the commands by key and would
            // fail if they were absent.
            CreateCommands();
        }

        private void CreateCommands()
        {
            var cmd = CreateCommand();
            // last_insert_rowid() is a SQLite function, so this command returns the new group's Id
            // in the same call as the insert.
            cmd.CommandText = "INSERT INTO SettingsGroup (Name) VALUES (@Name); SELECT last_insert_rowid() AS Id;";
            cmd.Parameters.Add(CreateParameter(cmd, "@Name"));
            CommandList.Add("InsertGroup", cmd);

            cmd = CreateCommand();
            cmd.CommandText = "SELECT Id FROM SettingsGroup WHERE Name=@Name;";
            cmd.Parameters.Add(CreateParameter(cmd, "@Name"));
            CommandList.Add("SelectGroup", cmd);

            cmd = CreateCommand();
            cmd.CommandText = "INSERT INTO Settings (SettingsGroupId, SettingName, SettingValue) VALUES (@SettingsGroupId, @SettingName, @SettingValue);";
            cmd.Parameters.Add(CreateParameter(cmd, "@SettingsGroupId"));
            cmd.Parameters.Add(CreateParameter(cmd, "@SettingName"));
            cmd.Parameters.Add(CreateParameter(cmd, "@SettingValue"));
            CommandList.Add("InsertSetting", cmd);

            cmd = CreateCommand();
            cmd.CommandText = "DELETE FROM Settings WHERE SettingsGroupId=@SettingsGroupId;";
            cmd.Parameters.Add(CreateParameter(cmd, "@SettingsGroupId"));
            CommandList.Add("DeleteSetting", cmd);
        }

        public void Execute()
        {
            string groupName = mSettings.GroupName;

            DbConnection conn = Connection;

            using (DbTransaction tran = conn.BeginTransaction())
            {
                long groupId = GetGroupId(conn, groupName);

                // Deleting first makes a save replace the group's settings instead of adding
                // duplicate rows for the same names.
                DbCommand deleteGroupCommand = CommandList["DeleteSetting"];
                deleteGroupCommand.Connection = conn;
                deleteGroupCommand.Parameters["@SettingsGroupId"].Value = groupId;
                deleteGroupCommand.ExecuteNonQuery();

                DbCommand insertSettingCommand = CommandList["InsertSetting"];
                insertSettingCommand.Connection = conn;

                foreach (KeyValuePair<string, string> pair in mSettings.GetPropertyValues())
                {
                    // The old row for this key was already deleted above, so a null value removes
                    // the setting from the group.
                    if (pair.Value == null)
                    {
                        Trace.WriteLine(pair.Key + " Value should not be null! Ignore Database write");
                        continue;
                    }
                    
                    insertSettingCommand.Parameters["@SettingsGroupId"].Value = groupId;
                    insertSettingCommand.Parameters["@SettingName"].Value = pair.Key;
                    insertSettingCommand.Parameters["@SettingValue"].Value = pair.Value;
                    insertSettingCommand.ExecuteNonQuery();
                }

                // Commit is reached only when every statement succeeded. An exception leaves the
                // using block with the transaction uncommitted.
                tran.Commit();
            }
                
        }

        /// <summary>
        /// Looks the group up by name first and inserts it only when the select returns no row. For
        /// example, a new name misses the select, and the insert then returns the new rowid, such
        /// as 5.
        /// </summary>
        private long GetGroupId(DbConnection connection, string groupName)
        {
            DbCommand selectGroupCommand = CommandList["SelectGroup"];
            DbCommand insertGroupCommand = CommandList["InsertGroup"];

            object returnObject = null;

            selectGroupCommand.Connection = insertGroupCommand.Connection = connection;
            DbParameter selectParameter = selectGroupCommand.Parameters["@Name"];
            DbParameter insertParameter = insertGroupCommand.Parameters["@Name"];
            // Both commands carry the same name, so a missing group is created under exactly the
            // name that was searched for.
            insertParameter.Value = selectParameter.Value = groupName;

            returnObject = selectGroupCommand.ExecuteScalar();

            if (returnObject == null)
            {
                returnObject = insertGroupCommand.ExecuteScalar();

                if (returnObject == null)
                    throw new Exception("Unable to insert group id for setting");
            }

            // Unboxing needs the provider to return a boxed Int64; any other numeric type throws
            // InvalidCastException.
            long groupId = (long) returnObject;

            if (groupId < 0)
                throw new Exception("Invalid group id for setting");

            return groupId;
        }
    }
}

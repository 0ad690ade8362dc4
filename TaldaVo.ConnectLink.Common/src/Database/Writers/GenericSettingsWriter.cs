using System;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Common.Database.Writers
{
    public class GenericSettingsWriter : DatabaseInteractionObject
    {
        #region Class/Objects/Enums

        /// <summary>
        /// The object containing the properties and values we need
        /// </summary>
        private IDatabaseSerializable mSettings;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializing constructor
        /// </summary>
        /// <param name="type">Layout of the database</param>
        /// <param name="connectionString">Connection string of the database</param>
        /// <param name="settings">Object containing the data we need</param>
        public GenericSettingsWriter(DatabaseType type, string connectionString, IDatabaseSerializable settings) : base(type, connectionString)
        {
            mSettings = settings;
            CreateCommands();
        }

        #endregion

        #region Methods

        private void CreateCommands()
        {
            DbCommand insertGroup = CreateCommand();
            insertGroup.CommandText = "INSERT INTO SettingsGroup (Name) VALUES (@Name); SELECT last_insert_rowid() AS Id;";
            insertGroup.Parameters.Add(CreateParameter(insertGroup, "@Name"));
            CommandList.Add("InsertGroup", insertGroup);

            DbCommand selectGroup = CreateCommand();
            selectGroup.CommandText = "SELECT Id FROM SettingsGroup WHERE Name=@Name;";
            selectGroup.Parameters.Add(CreateParameter(selectGroup, "@Name"));
            CommandList.Add("SelectGroup", selectGroup);

            DbCommand insertSetting = CreateCommand();
            insertSetting.CommandText = "INSERT INTO Settings (SettingsGroupId, SettingName, SettingValue) VALUES (@SettingsGroupId, @SettingName, @SettingValue);";
            insertSetting.Parameters.Add(CreateParameter(insertSetting, "@SettingsGroupId"));
            insertSetting.Parameters.Add(CreateParameter(insertSetting, "@SettingName"));
            insertSetting.Parameters.Add(CreateParameter(insertSetting, "@SettingValue"));
            CommandList.Add("InsertSetting", insertSetting);

            DbCommand deleteSetting = CreateCommand();
            deleteSetting.CommandText = "DELETE FROM Settings WHERE SettingsGroupId=@SettingsGroupId;";
            deleteSetting.Parameters.Add(CreateParameter(deleteSetting, "@SettingsGroupId"));
            CommandList.Add("DeleteSetting", deleteSetting);
        }

        /// <summary>
        /// Executes the SQL INSERT statement on the database for the current values
        /// </summary>
        public void Execute()
        {
            string groupName = mSettings.GroupName;

            //open our connection
            DbConnection connection = Connection;

                using (DbTransaction transaction = connection.BeginTransaction())
                {
                    //get the id of the grouping for the settings
                    long groupId = GetGroupId(connection, groupName);

                    //delete the current settings for that group
                    DbCommand delete = CommandList["DeleteSetting"];
                    delete.Connection = connection;
                    delete.Parameters["@SettingsGroupId"].Value = groupId;
                    delete.ExecuteNonQuery();

                    //now insert our new settings
                    DbCommand insert = CommandList["InsertSetting"];
                    insert.Connection = connection;
                    CultureInfo cultureToUse = CultureInfo.CurrentCulture;
                    // The thread culture is switched to invariant while values are bound, so any
                    // culture-sensitive conversion of numbers or dates during the insert does not
                    // depend on the user's locale. For example, 1.5 stays "1.5" rather than "1,5".
                    Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

                    //cycle through all our keys and settings and insert them into the database
                    foreach (var pair in mSettings.GetPropertyValues())
                    {
                        //null settings are not allowed!
                        if (pair.Value == null)
                        {
                            Trace.WriteLine(pair.Key + " Value should not be null! Ignore Database write");
                            continue;
                        }

                        //insert the setting
                        insert.Parameters["@SettingsGroupId"].Value = groupId;
                        insert.Parameters["@SettingName"].Value = pair.Key;
                        insert.Parameters["@SettingValue"].Value = pair.Value;
                        insert.ExecuteNonQuery();
                    }

                    // The caller's culture is put back before the commit.
                    Thread.CurrentThread.CurrentCulture = cultureToUse;
                    transaction.Commit();
                }
        }

        /// <summary>
        /// Returns the id of the grouping returned from the select statement
        /// </summary>
        /// <param name="connection">A reference to the connection to the database</param>
        /// <param name="groupName">The name of the grouping to get</param>
        private long GetGroupId(DbConnection connection, string groupName)
        {
            DbCommand select = CommandList["SelectGroup"];
            DbCommand insert = CommandList["InsertGroup"];
            //set parameters
            select.Connection = insert.Connection = connection;
            // Select and insert share the name, so a newly created group matches what the select
            // would have found.
            select.Parameters["@Name"].Value = insert.Parameters["@Name"].Value = groupName;
            //attempt to get group (if not exists, create it; else return the id)
            object value = select.ExecuteScalar();

            // A null result means no group has this name. The insert returns the new Id through
            // last_insert_rowid().
            if (value == null)
            {
                value = insert.ExecuteScalar();
                if (value == null)
                {
                    throw new DatabaseException(DataConnectionMode.Write, "Unable to insert group id for setting");
                }
            }

            long groupId = (long)value;

            // A group id equal to InvalidId is treated as a failed write rather than used as a
            // key.
            if (groupId == DatabaseItem.InvalidId)
            {
                throw new DatabaseException(DataConnectionMode.Write, "Invalid group id for setting");
            }

            return groupId;
        }

        #endregion
    }
}

/*
 * Reads the settings of one named group from the vw_SettingsList view and copies them into an
 * IDatabaseSerializable object. The constructor fixes the query text, which the base class
 * receives through the CommandType and CommandText overrides. GetSettings then walks ResultsTable,
 * which the base class supplies, and passes each SettingName/SettingValue pair to
 * SetPropertyValue.
 */
using UploadServiceCommon.Database;
using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;

namespace UploadServiceCommon.Database.Adapters
{
    public class GenericSettingsAdapter : AdapterBase
    {
        private string mQueryString = "";

        public GenericSettingsAdapter(DatabaseType type, string connectionString, string groupName) : 
            base(type, connectionString)
        {
            // A null group name becomes empty, and single quotes are doubled to stay inside the
            // literal, e.g. O'Brien becomes 'O''Brien'.
            mQueryString = String.Format("SELECT * FROM vw_SettingsList WHERE Name = '{0}';", (groupName ?? String.Empty).Replace("'", "''"));
        }

        protected override CommandType CommandType
        {
            get { return CommandType.Text; }
        }

        protected override string CommandText
        {
            get { return mQueryString; }
        }

        public T GetSettings<T>() where T : IDatabaseSerializable, new()
        {
            // Fills a freshly constructed T, so T needs a public parameterless constructor.
            return GetSettings<T>(new T());
        }

        public T GetSettings<T>(T returnObject) where T : IDatabaseSerializable
        {
            // A row fails on its own if a column is missing or not a string, or if the setter
            // throws. That row is traced and skipped, and later rows still apply.
            foreach (DataRow row in ResultsTable.Select())
            {
                try
                {
                    string propertyName = (string)row["SettingName"];
                    string propertyValue = (string)row["SettingValue"];

                    returnObject.SetPropertyValue(propertyName, propertyValue);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Deserialization error: " + e.Message);
                }
            }

            return returnObject;
        }
    }
}

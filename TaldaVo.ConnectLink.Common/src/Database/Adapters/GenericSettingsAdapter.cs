/*
 * Loads one named group of settings into an IDatabaseSerializable object. The query selects the
 * vw_SettingsList rows whose Name equals the object's GroupName. GetSettings then passes each
 * SettingName/SettingValue pair to SetPropertyValue and returns the filled object.
 */
using System;
using System.Diagnostics;
using System.Data;
using System.Globalization;
using System.Threading;

namespace TaldaVo.ConnectLink.Common.Database.Adapters
{
    public class GenericSettingsAdapter<T> : AdapterBase where T : IDatabaseSerializable, new()
    {
        private T mReturnObject;
        private string mQueryString = "";

        public GenericSettingsAdapter(T returnObject, DatabaseType type, string connectionString)
            : base(type, connectionString)
        {
            this.mReturnObject = returnObject;
            // Single quotes in GroupName are doubled, so a'b becomes 'a''b' inside the literal. A
            // null name queries for the empty string.
            mQueryString = string.Format("SELECT * FROM vw_SettingsList WHERE Name = '{0}';", (this.mReturnObject.GroupName ?? "").Replace("'", "''"));
        }

        public GenericSettingsAdapter(DatabaseType type, string connectionString)
            : base(type, connectionString)
        {
            this.mReturnObject = new T();
            mQueryString = string.Format("SELECT * FROM vw_SettingsList WHERE Name = '{0}';", (this.mReturnObject.GroupName ?? "").Replace("'", "''"));
        }

        protected override System.Data.CommandType CommandType
        {
            get
            {
                return CommandType.Text;
            }
        }

        protected override string CommandText
        {
            get
            {
                return this.mQueryString;
            }
        }

        public T GetSettings()
        {
            DataRow[] rows = ResultsTable.Select();
            var oldInvariant = CultureInfo.CurrentCulture; 
            // The thread's culture is invariant while values are applied and restored afterwards,
            // so culture-sensitive conversions do not depend on locale. A failing row, such as a
            // NULL that fails the string cast, is traced and skipped. Every call fills and returns
            // the same instance.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            foreach (DataRow row in rows)
            {
                try
                {
                    string settingName = (string)row["SettingName"];
                    string settingValue = (string)row["SettingValue"];

                    this.mReturnObject.SetPropertyValue(settingName, settingValue);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Deserialization error: " + e.Message);
                }
            }

            Thread.CurrentThread.CurrentCulture = oldInvariant;

            return this.mReturnObject;
        }
    }    
}

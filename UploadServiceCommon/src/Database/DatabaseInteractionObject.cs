/*
 * Base class for data-access objects that share one lazily opened ADO.NET connection. SQL Server
 * goes through SqlClient types directly, and SQLite goes through a provider factory resolved from
 * configuration. Both constructors require a non-empty connection string and then call Setup,
 * which either picks a way to create connections, commands and adapters or throws. Subclasses
 * create commands with CreateCommand, may keep them in CommandList so they are disposed, and run
 * queries through GetDataTable against Connection. Disposal releases stored commands, and also the
 * connection unless the caller supplied it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Resources;

namespace UploadServiceCommon.Database {
    public abstract class DatabaseInteractionObject : IDisposable {
        #region Members

        private readonly string mConnectionString;
        private DatabaseType mDatabaseType;
        private DbProviderFactory mProviderFactory;
        private DbConnection mConnection;
        /// <summary>
        /// True when the connection came from the caller; Dispose then leaves it undisposed so its
        /// owner keeps control of it.
        /// </summary>
        private bool mExternalConnection;
        /// <summary>
        /// Guards the public Dispose so that a second call does nothing.
        /// </summary>
        private bool m_currentlyDisposed;

        /// <summary>
        /// Commands stored here by subclasses under any name they choose; Dispose disposes each one
        /// and then sets the field to null.
        /// </summary>
        protected Dictionary<string, DbCommand> CommandList = new Dictionary<string, DbCommand>();

        #endregion Members

        protected DatabaseInteractionObject(DatabaseType type, string connectionString) {
            if (string.IsNullOrEmpty(connectionString)) {
                throw new Exception("Connection is null");
            }
            mConnectionString = connectionString;
            mDatabaseType = type;
            Setup();
        }

        /// <summary>
        /// A non-null connection is marked external, so Dispose will not dispose it. A null
        /// connection behaves like the other constructor, and a connection is created on first use
        /// of Connection. The connection string is required in both cases.
        /// </summary>
        protected DatabaseInteractionObject(DatabaseType type, string connectionString, DbConnection connection) {
            if (string.IsNullOrEmpty(connectionString)) {
                throw new Exception("Connection is null");
            }
            mConnection = connection;
            if (mConnection != null) {
                mExternalConnection = true;
            }
            mConnectionString = connectionString;
            mDatabaseType = type;
            Setup();
        }

        /// <summary>
        /// SqliteClient resolves its factory by invariant name from the provider configuration, and
        /// any failure there is rethrown as a config error. SqlClient needs no factory. Any other
        /// DatabaseType leaves the factory null and fails the second check.
        /// </summary>
        private void Setup() {
            if (mDatabaseType == DatabaseType.SqliteClient) {
                try {
                    mProviderFactory = DbProviderFactories.GetFactory("TaldaVo_System.Data.SQLite");
                } catch {
                    throw new Exception("Invalid or missing config file. Could not load database provider.");
                }
            }
            if (mDatabaseType != DatabaseType.SqlClient && mProviderFactory == null) {
                throw new Exception("No database provider could be found.");
            }
        }

        public void Dispose() {
            if (!m_currentlyDisposed) {
                m_currentlyDisposed = true;
                Dispose(true);
                // Resources were released just above, so the runtime need not run a finalizer for
                // this object.
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Overrides should call the base so that stored commands and an owned connection are
        /// released. The connection field is cleared even when the connection is external; only the
        /// reference is dropped.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (CommandList != null) {
                foreach (DbCommand command in CommandList.Values) {
                    command.Dispose();
                }
                CommandList.Clear();
                CommandList = null;
            }
            if (mConnection != null && !mExternalConnection) {
                mConnection.Dispose();
            }
            mConnection = null;
        }

        #region Property Members

        protected DatabaseType DataBaseType {
            get {
                return mDatabaseType;
            }
        }

        protected string ConnectionString {
            get {
                return mConnectionString;
            }
        }

        #endregion Property Members

        #region ADO.Net Helpers

        /// <summary>
        /// SqlClient bypasses the factory, while SQLite takes its command from the factory. The
        /// returned command has no connection set, so the caller must assign one, for example
        /// Connection, before executing it.
        /// </summary>
        protected DbCommand CreateCommand() {
            if (mDatabaseType == DatabaseType.SqlClient) {
                return new SqlCommand();
            }
            return mProviderFactory.CreateCommand();
        }

        protected DbParameter CreateParameter(DbCommand cmd, string name) {
            DbParameter parameter = cmd.CreateParameter();
            parameter.ParameterName = name;
            return parameter;
        }

        /// <summary>
        /// Fills a new DataTable from the command's results, using the adapter that matches the
        /// database type. The command must already carry its connection and parameters.
        /// </summary>
        protected DataTable GetDataTable(DbCommand command) {
            DbDataAdapter adapter;
            DataTable table = new DataTable();
            if (mDatabaseType == DatabaseType.SqlClient) {
                adapter = new SqlDataAdapter();
            } else {
                adapter = mProviderFactory.CreateDataAdapter();
            }
            adapter.SelectCommand = command;
            adapter.Fill(table);
            return table;
        }

        protected string GetParameterString(IList<IDataParameter> parameters) {
            int count = parameters.Count;
            string result = count > 0 ? "Parameters: " : "No Parameters";
            for (int i = 0; i < count; i++) {
                IDataParameter parameter = parameters[i];
                result = string.Concat(result, parameter.ParameterName, "-", parameter.Value);
            }
            return result + ".";
        }

        /// <summary>
        /// Opens only when the connection is not already open, so repeated calls are harmless. Open
        /// failures are wrapped in plain Exceptions that keep the original as the inner exception.
        /// </summary>
        protected void OpenConnection(DbConnection connection) {
            if (connection.State != ConnectionState.Open) {
                try {
                    connection.Open();
                } catch (InvalidOperationException ex) {
                    throw new Exception("Connection string error or connection already open.", ex);
                } catch (DbException ex) {
                    throw new Exception("Unknown error opening database.", ex);
                }
            }
        }

        /// <summary>
        /// Creates the connection on first access and opens it again on any later access that finds
        /// it closed, so callers receive an open connection. Setup has already rejected types with
        /// no factory, so the final else is not reached after a successful construction.
        /// </summary>
        public DbConnection Connection {
            get {
                if (mConnection == null) {
                    if (mDatabaseType == DatabaseType.SqlClient) {
                        mConnection = new SqlConnection(mConnectionString);
                    } else if (mProviderFactory != null) {
                        mConnection = mProviderFactory.CreateConnection();
                        mConnection.ConnectionString = mConnectionString;
                    } else {
                        throw new Exception("Unknown Database Type");
                    }
                }
                OpenConnection(mConnection);
                return mConnection;
            }
        }

        #endregion ADO.Net Helpers

        #region Exception helper

        protected void LogException(string methodName, Exception ex, string developerMessage, string userMessage) {
        }

        #endregion Exception helper
    }
}

/*
 * Runs stored SQL text, a caller-supplied action, or both inside one transaction on the connection
 * taken from the base class, committing only once every step has returned. Each method begins its
 * own transaction, so separate calls commit separately.
 */
using System;
using System.Data.Common;

namespace TaldaVo.ConnectLink.Common.Database
{
    public sealed class RawSqlExecuter: DatabaseInteractionObject
    {
        /// <summary>
        /// Set only by the three-argument constructor. The two-argument constructor leaves it null,
        /// so Execute and ExecuteQueryWithTransactionalAction then throw before touching the
        /// connection.
        /// </summary>
        private string mCommandText;

        public RawSqlExecuter(DatabaseType type, string connectionString, string sql) : base(type, connectionString)
        {
            this.mCommandText = sql;
        }

        public RawSqlExecuter(DatabaseType type, string connectionString) : base(type, connectionString)
        { }

        /// <summary>
        /// Returns the count that ExecuteNonQuery reports, after committing.
        /// </summary>
        public int Execute()
        {
            if (String.IsNullOrEmpty(this.mCommandText))
            {
                throw new ArgumentNullException("SQL Cannot be empty");
            }

            DbConnection connection = this.Connection;
            using (DbTransaction transaction = connection.BeginTransaction())
            {
                DbCommand command    = connection.CreateCommand();
                command.Connection   = connection;
                command.Transaction  = transaction;
                command.CommandText  = this.mCommandText;

                // If this throws, Commit is skipped and the using block disposes the transaction
                // uncommitted.
                var result = command.ExecuteNonQuery();
                transaction.Commit();
                return result;
            }
        }

        public void ExecuteQueryWithTransactionalAction(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("No action to execute");
            }

            if (String.IsNullOrEmpty(this.mCommandText))
            {
                throw new ArgumentNullException("SQL Cannot be empty");
            }

            DbConnection connection = this.Connection;
            using (DbTransaction transaction = connection.BeginTransaction())
            {
                DbCommand command = connection.CreateCommand();
                command.Connection = connection;
                command.Transaction = transaction;
                command.CommandText = this.mCommandText;

                // The SQL runs before the action, so the action sees its effects inside the same
                // uncommitted transaction.
                command.ExecuteNonQuery();

                // An exception here skips Commit, so the SQL's changes are left uncommitted as
                // well.
                action.Invoke();

                transaction.Commit();
            }
        }

        /// <summary>
        /// Needs no SQL text, so it works after either constructor.
        /// </summary>
        public void ExecuteTransactionalAction(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("No action to execute");
            }

            DbConnection connection = this.Connection;
            using (DbTransaction transaction = connection.BeginTransaction())
            {
                action.Invoke();

                transaction.Commit();
            }
        }
    }
}

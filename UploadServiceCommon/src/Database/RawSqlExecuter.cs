/*
 * Runs SQL text or caller code against the inherited Connection, mostly inside a transaction that
 * is committed only after the work returns without throwing. Execute and
 * ExecuteQueryWithTransactionalAction use the SQL stored by the three-argument constructor. With
 * the two-argument constructor, both of them throw, which leaves ExecuteNoTransaction and
 * ExecuteTransactionalAction. If any step throws before Commit, the using block disposes the
 * transaction uncommitted.
 */
using System;
using System.Data.Common;

namespace UploadServiceCommon.Database
{
    public sealed class RawSqlExecuter : DatabaseInteractionObject
    {
        private string mCommandText;

        public RawSqlExecuter(DatabaseType type, string connectionString, string sql)
            : base(type, connectionString)
        {
            mCommandText = sql;
        }
        public RawSqlExecuter(DatabaseType type, string connectionString)
            : base(type, connectionString)
        {

        }

        public int Execute()
        {
            // A null or empty stored text is rejected before a transaction is opened.
            if (string.IsNullOrEmpty(mCommandText))
            {
                throw new ArgumentNullException("SQL Cannot be empty");
            }
            DbConnection cnn = Connection;
            using (DbTransaction transaction = cnn.BeginTransaction())
            {
                var command = cnn.CreateCommand();
                command.Connection = cnn;
                command.CommandText = mCommandText;
                // The command must be bound to the open transaction, or providers that require it
                // refuse to run the command on that connection.
                command.Transaction = transaction;

                // The count of affected rows is the value reported by the provider.
                int i = command.ExecuteNonQuery();
                transaction.Commit();
                return i;
            }

        }

        /// <summary>
        /// Takes its SQL as an argument instead of the stored text. It opens no transaction and
        /// returns no row count.
        /// </summary>
        public void ExecuteNoTransaction(string sql)
        {

          
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("SQL Cannot be empty");
            }

            DbConnection cnn = Connection;                 
            var command = cnn.CreateCommand();
            command.Connection = cnn;
            command.CommandText = sql;
            command.ExecuteNonQuery();
        }

        public void ExecuteQueryWithTransactionalAction(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("No action to execute");
            }
            if (string.IsNullOrEmpty(mCommandText))
            {
                throw new ArgumentNullException("SQL Cannot be empty");
            }
            DbConnection cnn = Connection;
            using (DbTransaction transaction = cnn.BeginTransaction())
            {
                var command = cnn.CreateCommand();
                command.Connection = cnn;
                command.CommandText = mCommandText;
                command.Transaction = transaction;
                command.ExecuteNonQuery();

                // The action runs after the SQL and before Commit, so an exception from it leaves
                // the SQL's changes uncommitted.
                action();

                transaction.Commit();
            }
        }

        public void ExecuteTransactionalAction(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("No action to execute");
            }
            DbConnection cnn = Connection;
            using (DbTransaction transaction = cnn.BeginTransaction())
            {
                // The transaction object is not passed to the action. Only the action runs between
                // BeginTransaction and Commit.
                action();

                transaction.Commit();
            }
        }
    }
}

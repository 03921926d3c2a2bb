using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using Zalvavia.Data.ORMapper;

namespace ZALVAVIA.eValidator.SubmissionCache.DAL
{
    /// <summary>
    /// One open connection to the submission cache database. The provider is the ADO.NET factory
    /// registered under system.data/DbProviderFactories with the invariant name the settings give
    /// as ProviderName (e.g. "Npgsql"). Values always go in as parameters @p0, @p1, ...
    /// </summary>
    public class SubmissionCacheDatabase : IDisposable
    {
        private readonly DbConnection _connection;
        private readonly IInterceptCommand _interceptor;
        private DbTransaction _transaction;
        private Guid _transactionId;

        public SubmissionCacheDatabase(ConnectionStringSettings settings, IInterceptCommand interceptor = null)
        {
            _connection = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection();
            _connection.ConnectionString = settings.ConnectionString;
            _connection.Open();
            _interceptor = interceptor;
        }

        /// <summary>
        /// Runs the action in one transaction: committed when it returns, rolled back when it throws.
        /// Nested calls join the outer transaction.
        /// </summary>
        public void InTransaction(Action action)
        {
            if (_transaction != null)
            {
                action();
                return;
            }

            _transaction = _connection.BeginTransaction();
            _transactionId = Guid.NewGuid();
            try
            {
                action();
                _transaction.Commit();
            }
            catch
            {
                _transaction.Rollback();
                throw;
            }
            finally
            {
                _transaction.Dispose();
                _transaction = null;
            }
        }

        public int Execute(Type entityType, string commandInfo, string sql, params object[] values)
        {
            using (var command = CreateCommand(entityType, commandInfo, sql, values))
                return command.ExecuteNonQuery();
        }

        public object Scalar(Type entityType, string commandInfo, string sql, params object[] values)
        {
            using (var command = CreateCommand(entityType, commandInfo, sql, values))
                return command.ExecuteScalar();
        }

        /// <summary>
        /// The rows of a query, each as its column values (DBNull read as null).
        /// </summary>
        public List<object[]> Query(Type entityType, string commandInfo, string sql, params object[] values)
        {
            var rows = new List<object[]>();
            using (var command = CreateCommand(entityType, commandInfo, sql, values))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    for (var i = 0; i < row.Length; i++)
                        if (row[i] is DBNull)
                            row[i] = null;
                    rows.Add(row);
                }
            }
            return rows;
        }

        private DbCommand CreateCommand(Type entityType, string commandInfo, string sql, object[] values)
        {
            var command = _connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = _transaction;
            for (var i = 0; i < values.Length; i++)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "p" + i;
                parameter.Value = values[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            _interceptor?.InterceptCommand(_transactionId, entityType, new CommandInfo(commandInfo), command);
            return command;
        }

        public void Dispose()
        {
            _connection.Dispose();
        }
    }
}

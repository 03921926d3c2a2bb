using System;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace Zalvavia.Data
{
    /// <summary>
    /// One open database connection of the ADO.NET provider that the settings name
    /// (ProviderName is the invariant name registered under system.data/DbProviderFactories,
    /// e.g. "Npgsql" or "System.Data.SQLite"). The connection is opened on construction, so a bad
    /// connection string or an unknown provider throws here; Dispose closes it.
    /// </summary>
    public class DbConnector : IDisposable
    {
        private readonly DbProviderFactory _factory;
        private readonly DbConnection _connection;

        public DbConnector(ConnectionStringSettings settings)
        {
            _factory = DbProviderFactories.GetFactory(settings.ProviderName);
            _connection = _factory.CreateConnection();
            try
            {
                _connection.ConnectionString = settings.ConnectionString;
                _connection.Open();
            }
            catch
            {
                _connection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Seconds each command may run; the ADO.NET default is 30.
        /// </summary>
        public int CommandTimeout { get; set; } = 30;

        private DbCommand CreateCommand(string sql)
        {
            var command = _connection.CreateCommand();
            command.CommandText = sql;
            command.CommandTimeout = CommandTimeout;
            return command;
        }

        /// <summary>
        /// Runs a statement that returns no rows; gives the number of affected rows (-1 where the
        /// provider reports none).
        /// </summary>
        public int ExecuteCommand(string sql)
        {
            using (var command = CreateCommand(sql))
                return command.ExecuteNonQuery();
        }

        /// <summary>
        /// The first column of the first row, null when there is no row.
        /// </summary>
        public object GetScalarValue(string sql)
        {
            using (var command = CreateCommand(sql))
                return command.ExecuteScalar();
        }

        /// <summary>
        /// The rows of the query as the first table of a new DataSet (DataTable.DataSet is set).
        /// </summary>
        public DataTable GetDataTable(string sql)
        {
            var dataSet = new DataSet();
            using (var command = CreateCommand(sql))
            using (var adapter = _factory.CreateDataAdapter())
            {
                adapter.SelectCommand = command;
                adapter.Fill(dataSet);
            }
            return dataSet.Tables.Count > 0 ? dataSet.Tables[0] : dataSet.Tables.Add();
        }

        public void Dispose()
        {
            _connection.Dispose();
        }
    }
}

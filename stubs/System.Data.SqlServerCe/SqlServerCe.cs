// Stand-in for System.Data.SqlServerCe (SQL Server Compact 4.0): engine, connection, command and
// data adapter as 048 calls them. Each one hands its work on to SQLite: the database file named by
// "Data Source" is a SQLite file; other keys of the connection string (e.g. Password) are not used.
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;

namespace System.Data.SqlServerCe
{
    public class SqlCeEngine
    {
        private readonly string _connectionString;

        public SqlCeEngine(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Creates the database file; like SQL Server Compact, fails if it exists already.
        /// </summary>
        public void CreateDatabase()
        {
            var path = SqlCeConnection.DataSource(_connectionString);
            if (File.Exists(path))
                throw new IOException("The database file already exists: " + path);
            SQLiteConnection.CreateFile(path);
        }
    }

    public class SqlCeConnection : IDisposable
    {
        internal SQLiteConnection Inner;

        public string ConnectionString { get; set; }

        internal static string DataSource(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            if (!builder.TryGetValue("Data Source", out var dataSource) || string.IsNullOrEmpty(dataSource as string))
                throw new ArgumentException("The connection string names no Data Source.");
            return (string)dataSource;
        }

        /// <summary>
        /// Opens the existing database file (SQL Server Compact does not create one on open).
        /// </summary>
        public void Open()
        {
            var builder = new SQLiteConnectionStringBuilder { DataSource = DataSource(ConnectionString), FailIfMissing = true };
            Inner = new SQLiteConnection(builder.ConnectionString);
            Inner.Open();
        }

        public void Close() => Inner?.Close();

        public void Dispose() => Inner?.Dispose();
    }

    public class SqlCeCommand
    {
        private readonly string _commandText;

        public SqlCeCommand(string commandText)
        {
            _commandText = commandText;
        }

        public SqlCeConnection Connection { get; set; }

        internal SQLiteCommand Create() => new SQLiteCommand(_commandText, Connection.Inner);

        public object ExecuteScalar()
        {
            using (var command = Create())
                return command.ExecuteScalar();
        }

        public int ExecuteNonQuery()
        {
            using (var command = Create())
                return command.ExecuteNonQuery();
        }
    }

    public class SqlCeDataAdapter
    {
        private readonly string _selectCommandText;
        private readonly SqlCeConnection _connection;

        public SqlCeDataAdapter(string selectCommandText, SqlCeConnection connection)
        {
            _selectCommandText = selectCommandText;
            _connection = connection;
        }

        public int Fill(DataSet dataSet)
        {
            using (var adapter = new SQLiteDataAdapter(_selectCommandText, _connection.Inner))
                return adapter.Fill(dataSet);
        }
    }
}

// Stand-in for Oracle.ManagedDataAccess.Client (ODP.NET): connection, command, parameters and
// data adapter as 048 calls them. Each one hands its work on to PostgreSQL through Npgsql, so the
// connection string is a PostgreSQL one (Host, Username or User Id, Password, Database).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Npgsql;
using NpgsqlTypes;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// The Oracle type names a profile can give for stored procedure parameters, each with the
    /// PostgreSQL type and the CLR type a text value is converted to.
    /// </summary>
    public enum OracleDbType
    {
        /// <summary>
        /// Only these names exist, numbered from 0 upward. ODP.NET's enum has more members and
        /// numbers them from 101, so a stored or exchanged number does not match between the two.
        /// </summary>
        Int16, Int32, Int64, Single, Double, Decimal, Varchar2, NVarchar2, Char, NChar, Clob, NClob, Date, TimeStamp, Boolean, RefCursor
    }

    public class OracleConnection : IDisposable
    {
        internal readonly NpgsqlConnection Inner = new NpgsqlConnection();

        public string ConnectionString
        {
            get { return Inner.ConnectionString; }
            set { Inner.ConnectionString = value; }
        }

        /// <summary>
        /// Gives the PostgreSQL server's version string, not an Oracle version.
        /// </summary>
        public string ServerVersion => Inner.ServerVersion;

        public void Open() => Inner.Open();

        public void Close() => Inner.Close();

        public void Dispose() => Inner.Dispose();
    }

    /// <summary>
    /// Not disposable, unlike ODP.NET's OracleCommand, so a using block over it does not compile
    /// and the wrapped NpgsqlCommand is never disposed by this class.
    /// </summary>
    public class OracleCommand
    {
        internal readonly NpgsqlCommand Inner;
        private OracleConnection _connection;

        public OracleCommand() : this(null)
        {
        }

        public OracleCommand(string commandText)
        {
            Inner = new NpgsqlCommand(commandText);
            Parameters = new OracleParameterCollection(Inner.Parameters);
        }

        public OracleConnection Connection
        {
            get { return _connection; }
            set { _connection = value; Inner.Connection = value?.Inner; }
        }

        public string CommandText
        {
            get { return Inner.CommandText; }
            set { Inner.CommandText = value; }
        }

        public CommandType CommandType
        {
            get { return Inner.CommandType; }
            set { Inner.CommandType = value; }
        }

        public OracleParameterCollection Parameters { get; }

        public object ExecuteScalar() => Inner.ExecuteScalar();

        public int ExecuteNonQuery() => Inner.ExecuteNonQuery();
    }

    public class OracleParameter
    {
        /// <summary>
        /// A RefCursor output parameter comes back through Npgsql as the cursor's name in a string,
        /// whereas ODP.NET gives an OracleRefCursor to read rows from.
        /// </summary>
        private static readonly Dictionary<OracleDbType, Tuple<NpgsqlDbType, Type>> Types = new Dictionary<OracleDbType, Tuple<NpgsqlDbType, Type>>
        {
            { OracleDbType.Int16, Tuple.Create(NpgsqlDbType.Smallint, typeof(short)) },
            { OracleDbType.Int32, Tuple.Create(NpgsqlDbType.Integer, typeof(int)) },
            { OracleDbType.Int64, Tuple.Create(NpgsqlDbType.Bigint, typeof(long)) },
            { OracleDbType.Single, Tuple.Create(NpgsqlDbType.Real, typeof(float)) },
            { OracleDbType.Double, Tuple.Create(NpgsqlDbType.Double, typeof(double)) },
            { OracleDbType.Decimal, Tuple.Create(NpgsqlDbType.Numeric, typeof(decimal)) },
            { OracleDbType.Varchar2, Tuple.Create(NpgsqlDbType.Varchar, typeof(string)) },
            { OracleDbType.NVarchar2, Tuple.Create(NpgsqlDbType.Varchar, typeof(string)) },
            { OracleDbType.Char, Tuple.Create(NpgsqlDbType.Char, typeof(string)) },
            { OracleDbType.NChar, Tuple.Create(NpgsqlDbType.Char, typeof(string)) },
            { OracleDbType.Clob, Tuple.Create(NpgsqlDbType.Text, typeof(string)) },
            { OracleDbType.NClob, Tuple.Create(NpgsqlDbType.Text, typeof(string)) },
            { OracleDbType.Date, Tuple.Create(NpgsqlDbType.Timestamp, typeof(DateTime)) },
            { OracleDbType.TimeStamp, Tuple.Create(NpgsqlDbType.Timestamp, typeof(DateTime)) },
            { OracleDbType.Boolean, Tuple.Create(NpgsqlDbType.Boolean, typeof(bool)) },
            { OracleDbType.RefCursor, Tuple.Create(NpgsqlDbType.Refcursor, typeof(string)) },
        };

        internal readonly NpgsqlParameter Inner;
        private readonly Type _clrType;

        internal OracleParameter(string name, OracleDbType type)
        {
            Inner = new NpgsqlParameter(name, Types[type].Item1);
            _clrType = Types[type].Item2;
        }

        /// <summary>
        /// Text values are converted to the parameter's type (invariant culture), as ODP.NET does.
        /// </summary>
        public object Value
        {
            get { return Inner.Value; }
            set { Inner.Value = value is string text && _clrType != typeof(string) ? Convert.ChangeType(text, _clrType, CultureInfo.InvariantCulture) : value; }
        }

        public ParameterDirection Direction
        {
            get { return Inner.Direction; }
            set { Inner.Direction = value; }
        }
    }

    public class OracleParameterCollection
    {
        private readonly NpgsqlParameterCollection _inner;
        private readonly Dictionary<string, OracleParameter> _byName = new Dictionary<string, OracleParameter>();

        internal OracleParameterCollection(NpgsqlParameterCollection inner)
        {
            _inner = inner;
        }

        public OracleParameter Add(string name, OracleDbType type)
        {
            var parameter = new OracleParameter(name, type);
            _inner.Add(parameter.Inner);
            _byName[name] = parameter;
            return parameter;
        }

        public bool Contains(string name) => _byName.ContainsKey(name);

        public OracleParameter this[string name] => _byName[name];
    }

    public class OracleDataAdapter
    {
        private readonly NpgsqlDataAdapter _inner;

        public OracleDataAdapter(string selectCommandText, OracleConnection connection)
        {
            _inner = new NpgsqlDataAdapter(selectCommandText, connection.Inner);
        }

        public OracleDataAdapter(OracleCommand selectCommand)
        {
            _inner = new NpgsqlDataAdapter(selectCommand.Inner);
        }

        public int Fill(DataSet dataSet) => _inner.Fill(dataSet);
    }
}

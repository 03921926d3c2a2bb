/*
 * Runs the database actions through the engine against SQLite files in temp folders and a
 * PostgreSQL server. The server's connection string comes from ENTERPRISE_PG or a local default.
 * Reading Pg first makes sure something listens on the server's port, and Table gives each test a
 * new random table name so runs on the shared server do not collide. Tests that create a table and
 * function drop them in their last rule. Row results arrive through a second variable: the result
 * variable holds the name of a variable ending in _pointer, and that variable holds the rows as
 * XML.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Xunit;
using ZALVAVIA.Automator;
using static Enterprise.Tests.EngineTestHost;
using static Enterprise.Tests.ActionRule;

namespace Enterprise.Tests
{
    /// <summary>
    /// 048 through the engine: SQLite (System.Data.SQLite), PostgreSQL (Npgsql, server from
    /// ENTERPRISE_PG), ZALVAVIA.Data (DbConnector), and the Oracle and SQL Compact stand-ins.
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// Action identifiers passed to Act, grouped by the backend each test drives.
        /// </summary>
        private const string SqliteSelect = "{A0F39A5E-EF74-4910-A434-ED5D4454C1A4}";
        private const string SqliteQuery = "{D4A02B13-D165-4D2F-AE5B-51CA35C6B3EE}";
        private const string SqliteCreate = "{E9E996AC-7C81-4889-A306-065262CA840F}";
        private const string PgSelect = "{40789223-B6D3-4492-B373-617FBBA10D21}";
        private const string PgQuery = "{CE972598-EA6D-47CB-9B9E-EA0F4374DC92}";
        private const string PgProcedure = "{C5CBF8E5-3AE4-47BD-8F0F-5991789B6EC1}";
        private const string DataQuery = "{9068A65B-0D54-48DA-986E-B0FA2C2705E1}";
        private const string DataSelect = "{D6414D3A-AECF-4C5B-95B8-850666AF6973}";
        private const string OracleSelect = "{3B71680F-38B5-468F-B8B8-36217C7CED84}";
        private const string OracleProcedure = "{9A87E3C7-532C-46FC-980F-CB5AD5D11156}";
        private const string OracleQuery = "{897862EE-3381-45C1-94D5-709D1D8DC4CE}";
        private const string SsceSelect = "{D0BF6C3E-AF76-494E-AD18-1EE3BC98D1D3}";
        private const string SsceQuery = "{63601C9C-3F72-46A6-848A-812A9456401C}";
        private const string SsceCreate = "{F56D8492-13FB-44AF-9772-9C73873F21D5}";

        /// <summary>
        /// The PostgreSQL the tests use (README: install, start, role and database "enterprise");
        /// fails with a clear message when nothing listens there.
        /// </summary>
        private static string Pg
        {
            get
            {
                // The environment variable, when set, replaces the whole default connection
                // string.
                var connectionString = Environment.GetEnvironmentVariable("ENTERPRISE_PG") ?? "Host=127.0.0.1;Username=enterprise;Password=enterprise;Database=enterprise";
                // DbConnectionStringBuilder parses the keys case-insensitively, so a host or port
                // written in any letter case is still found.
                var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                var host = builder.TryGetValue("Host", out var h) ? (string)h : "127.0.0.1";
                // A missing Port falls back to 5432, and a non-numeric value makes Convert throw a
                // FormatException, which is not caught below.
                var port = builder.TryGetValue("Port", out var p) ? Convert.ToInt32(p) : 5432;
                try
                {
                    // A plain TCP connect that is closed right away. It only proves something
                    // listens on the port, not that login or the database are valid.
                    using (var client = new TcpClient())
                        client.Connect(host, port);
                }
                catch (SocketException ex)
                {
                    // Only a refused or unreachable socket is turned into this message, and the
                    // original exception is kept as the inner exception.
                    throw new InvalidOperationException("PostgreSQL is not reachable at " + host + ":" + port + " (ENTERPRISE_PG); start it as the README says.", ex);
                }
                // Every read of Pg parses the string and probes the port again, so tests read it
                // once into a local.
                return connectionString;
            }
        }

        /// <summary>
        /// "t_" plus 32 hex digits without hyphens is a valid unquoted identifier. Each read yields
        /// a new name, so tests copy it into t once and build the function name as "f" plus the
        /// same value.
        /// </summary>
        private static string Table => "t_" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// Joins the rule strings into one profile, starts an engine on it and runs the profile to
        /// the end before returning, so the caller can inspect variables and findings.
        /// </summary>
        private static EngineContainer Run(params string[] rules)
        {
            var engine = StartWithProfile(Profile(string.Concat(rules)));
            engine.RunProfile();
            return engine;
        }

        /// <summary>
        /// An unset variable gives null. Any other value is compared as its ToString text, which is
        /// why counts are checked as strings like "2".
        /// </summary>
        private static string Var(EngineContainer engine, string name) => engine.RuntimeData.Get<object>(name, null)?.ToString();

        /// <summary>
        /// The cast throws InvalidCastException if the engine's reporting object is not a
        /// FindingsReport.
        /// </summary>
        private static FindingsReport Report(EngineContainer engine) => (FindingsReport)engine.RuntimeData.Reporting;

        [Fact]
        public void SqliteCreateQueryAndSelect()
        {
            var db = Path.Combine(NewTempFolder("sqlite"), "test.db");
            var cs = "Data Source=" + db;
            // R2 runs several statements in one query string. Both the insert and the final count
            // give 2, so r_count does not tell them apart.
            var engine = Run(
                Act("R1", SqliteCreate, "database_path", db, "save_success_to", "r_created"),
                Act("R2", SqliteQuery, "connection_string", cs, "sql_query", "CREATE TABLE t(id INTEGER, name TEXT); INSERT INTO t VALUES (1, 'a'), (2, 'b'); SELECT count(*) FROM t", "save_result_to_variable", "r_count"),
                Act("R3", SqliteSelect, "connection_string", cs, "sql_query", "SELECT id, name FROM t ORDER BY id", "save_result_to_variable", "r_rows", "save_success_to", "r_ok"));

            Assert.Equal("true", Var(engine, "r_created"));
            Assert.Equal("2", Var(engine, "r_count"));
            Assert.Equal("true", Var(engine, "r_ok"));
            // Without use_scalar, the result variable holds only the pointer name, and the data
            // sits under r_rows_pointer.
            Assert.Equal("r_rows_pointer", Var(engine, "r_rows"));
            // Each row becomes a Table element with one child per column, indented on new lines,
            // so the expected text is normalised to Environment.NewLine.
            Assert.Contains("<Table>\r\n    <id>2</id>\r\n    <name>b</name>".Replace("\r\n", Environment.NewLine), Var(engine, "r_rows_pointer"));
        }

        [Fact]
        public void PostgreSqlQuerySelectAndCallProcedure()
        {
            var cs = Pg;
            var t = Table;
            // R2 defines a SQL function with an OUT parameter. R4 calls it with parameters written
            // as type;name=value for input and type;name for output. R5 drops both objects so the
            // shared server is left as it was.
            var engine = Run(
                Act("R1", PgQuery, "connection_string", cs, "sql_query", "CREATE TABLE " + t + " (id int, name text); INSERT INTO " + t + " VALUES (1, 'a'), (2, 'b')", "save_result_to_variable", "r_count"),
                Act("R2", PgQuery, "connection_string", cs, "sql_query", "CREATE FUNCTION f" + t + "(p_id integer, OUT p_name text) AS $$ SELECT name FROM " + t + " WHERE id = p_id $$ LANGUAGE sql"),
                Act("R3", PgSelect, "connection_string", cs, "sql_query", "SELECT id, name FROM " + t + " ORDER BY id", "save_result_to_variable", "r_rows"),
                Act("R4", PgProcedure, "connection_string", cs, "procedure_name", "f" + t, "input_parameter", "Integer;p_id=2", "output_parameter", "Text;p_name", "save_result_to_variable", "r_proc", "save_error_to", "r_error"),
                Act("R5", PgQuery, "connection_string", cs, "sql_query", "DROP FUNCTION f" + t + "; DROP TABLE " + t));

            Assert.Equal("2", Var(engine, "r_count"));
            Assert.Contains("<name>b</name>", Var(engine, "r_rows_pointer"));
            Assert.Null(Var(engine, "r_error"));
            // The output parameter comes back as an XML element named after it, holding the name
            // for id 2.
            Assert.Contains("<p_name>b</p_name>", Var(engine, "r_proc"));
            // Findings() without a rule id covers every rule, so no rule in the profile may report
            // anything.
            Assert.Empty(Report(engine).Findings());
        }

        [Fact]
        public void PasswordPlaceholderIsReplacedByThePasswordParameter()
        {
            // The real password is moved out of the connection string and replaced by the literal
            // {password}, so the query can only connect if the action substitutes the password
            // parameter.
            var builder = new DbConnectionStringBuilder { ConnectionString = Pg };
            var password = (string)builder["Password"];
            builder["Password"] = "{password}";
            // use_scalar saves the first value itself instead of a pointer, so r_user can be
            // compared directly with the user name.
            var engine = Run(Act("R1", PgSelect, "connection_string", builder.ConnectionString, "password", password, "sql_query", "SELECT current_user", "use_scalar", "true", "save_result_to_variable", "r_user", "report_findings", "true"));

            Assert.Empty(Report(engine).Findings());
            Assert.Equal((string)builder["Username"], Var(engine, "r_user"));
        }

        [Fact]
        public void ZalvaviaDataQueriesSqliteAndPostgreSqlThroughDbConnector()
        {
            // The provider names choose the ADO.NET provider, so the same two actions reach both
            // SQLite and PostgreSQL.
            var cs = "Data Source=" + Path.Combine(NewTempFolder("dbconnector"), "test.db");
            var engine = Run(
                Act("R1", DataQuery, "provider", "System.Data.SQLite", "connection_string", cs, "sql_query", "CREATE TABLE t(a INTEGER); INSERT INTO t VALUES (5), (6)", "save_result_to_variable", "r_count"),
                Act("R2", DataSelect, "provider", "System.Data.SQLite", "connection_string", cs, "sql_query", "SELECT sum(a) FROM t", "use_scalar", "true", "save_result_to_variable", "r_sum"),
                Act("R3", DataSelect, "provider", "Npgsql", "connection_string", Pg, "sql_query", "SELECT 40 + 2 AS answer", "save_result_to_variable", "r_pg", "report_findings", "true"));

            // With no SELECT in the query, 2 here can only be the number of inserted rows.
            Assert.Equal("2", Var(engine, "r_count"));
            // The scalar sum is 5 + 6 = 11.
            Assert.Equal("11", Var(engine, "r_sum"));
            // Without use_scalar the row XML uses the column alias, and 40 + 2 appears as 42.
            Assert.Contains("<answer>42</answer>", Var(engine, "r_pg_pointer"));
            Assert.Empty(Report(engine).Findings());
        }

        [Fact]
        public void OracleActionsRunOnTheStandInOverPostgreSql()
        {
            // The Oracle actions are given the PostgreSQL connection string, and the procedure
            // parameters use the type names Int32 and Varchar2.
            var cs = Pg;
            var t = Table;
            var engine = Run(
                Act("R1", OracleQuery, "connection_string", cs, "sql_query", "CREATE TABLE " + t + " (id int, name text); INSERT INTO " + t + " VALUES (7, 'x')", "save_result_to_variable", "r_count"),
                Act("R2", OracleQuery, "connection_string", cs, "sql_query", "CREATE FUNCTION f" + t + "(p_id integer, OUT p_name text) AS $$ SELECT name FROM " + t + " WHERE id = p_id $$ LANGUAGE sql"),
                Act("R3", OracleSelect, "connection_string", cs, "sql_query", "SELECT name FROM " + t, "save_result_to_variable", "r_rows"),
                Act("R4", OracleProcedure, "connection_string", cs, "procedure_name", "f" + t, "input_parameter", "Int32;p_id=7", "output_parameter", "Varchar2;p_name", "save_result_to_variable", "r_proc", "save_error_to", "r_error"),
                Act("R5", OracleQuery, "connection_string", cs, "sql_query", "DROP FUNCTION f" + t + "; DROP TABLE " + t));

            // One inserted row gives an affected count of 1.
            Assert.Equal("1", Var(engine, "r_count"));
            Assert.Contains("<name>x</name>", Var(engine, "r_rows_pointer"));
            Assert.Null(Var(engine, "r_error"));
            Assert.Contains("<p_name>x</p_name>", Var(engine, "r_proc"));
        }

        [Fact]
        public void SqlCompactActionsRunOnTheStandInOverSqlite()
        {
            // The connection string carries the {password} placeholder, which each rule fills from
            // its password parameter.
            var cs = "Data Source=" + Path.Combine(NewTempFolder("ssce"), "test.sdf") + ";Password={password}";
            // R5 tries to create the database file a second time and must fail because it already
            // exists.
            var engine = Run(
                Act("R1", SsceCreate, "connection_string", cs, "password", "secret", "save_success_to", "r_created"),
                Act("R2", SsceQuery, "connection_string", cs, "password", "secret", "sql_query", "CREATE TABLE t(a TEXT)"),
                Act("R3", SsceQuery, "connection_string", cs, "password", "secret", "sql_query", "INSERT INTO t VALUES ('one')", "save_result_to_variable", "r_count"),
                Act("R4", SsceSelect, "connection_string", cs, "password", "secret", "sql_query", "SELECT a FROM t", "save_result_to_variable", "r_rows"),
                Act("R5", SsceCreate, "connection_string", cs, "save_success_to", "r_again", "save_error_to", "r_again_error"));

            Assert.Equal("true", Var(engine, "r_created"));
            Assert.Equal("1", Var(engine, "r_count"));
            Assert.Contains("<a>one</a>", Var(engine, "r_rows_pointer"));
            Assert.Equal("false", Var(engine, "r_again"));
            Assert.Contains("already exists", Var(engine, "r_again_error"));
        }

        [Fact]
        public void BadConnectionStringGivesFinding()
        {
            // None of the folders below the temp folder exist, so opening the database cannot
            // succeed.
            var cs = "Data Source=" + Path.Combine(NewTempFolder("missing"), "no", "such", "dir", "test.db");
            var engine = Run(Act("R1", SqliteSelect, "connection_string", cs, "sql_query", "SELECT 1", "report_findings", "true", "save_success_to", "r_ok", "save_error_to", "r_error"));

            Assert.Equal("false", Var(engine, "r_ok"));
            // The error variable and the finding subject carry the same fixed message, not the
            // provider's exception text.
            Assert.Equal("Error connecting to the database", Var(engine, "r_error"));
            Assert.Contains(Report(engine).Findings("R1"), f => f.Subject == "Error connecting to the database");
        }

        [Fact]
        public void StatementWithoutResultAndProcedureWithTextParameterSucceed()
        {
            var db = Path.Combine(NewTempFolder("sqlite-statement"), "test.db");
            var cs = Pg;
            var t = Table;
            // R2 runs a statement that returns no rows. R4 defines a function with a text input
            // and an integer output, the reverse of the other procedure test, and R5 calls it.
            var engine = Run(
                Act("R1", SqliteCreate, "database_path", db),
                Act("R2", SqliteQuery, "connection_string", "Data Source=" + db, "sql_query", "CREATE TABLE t(id INTEGER)", "save_result_to_variable", "r_result", "save_success_to", "r_created", "save_error_to", "r_created_error"),
                Act("R3", PgQuery, "connection_string", cs, "sql_query", "CREATE TABLE " + t + " (id int, name text); INSERT INTO " + t + " VALUES (1, 'a'), (2, 'b')"),
                Act("R4", PgQuery, "connection_string", cs, "sql_query", "CREATE FUNCTION f" + t + "(p_name text, OUT p_id integer) AS $$ SELECT id FROM " + t + " WHERE name = p_name $$ LANGUAGE sql"),
                Act("R5", PgProcedure, "connection_string", cs, "procedure_name", "f" + t, "input_parameter", "Text;p_name=b", "output_parameter", "Integer;p_id", "save_result_to_variable", "r_proc", "save_error_to", "r_proc_error"),
                Act("R6", PgQuery, "connection_string", cs, "sql_query", "DROP FUNCTION f" + t + "; DROP TABLE " + t));

            Assert.Equal("true", Var(engine, "r_created"));
            Assert.Null(Var(engine, "r_created_error"));
            // A statement with no result saves an empty string rather than leaving r_result unset,
            // while the error variable stays unset.
            Assert.Equal("", Var(engine, "r_result"));
            Assert.Null(Var(engine, "r_proc_error"));
            // The text input b selects the row whose id is 2.
            Assert.Contains("<p_id>2</p_id>", Var(engine, "r_proc"));
        }
    }
}

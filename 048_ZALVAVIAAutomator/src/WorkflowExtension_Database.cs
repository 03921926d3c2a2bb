/*
 * Provides the database actions of the workflow runtime as MEF exports. Each public action reads
 * its settings from the activity's action parameters, opens or reuses a connection, and runs a
 * query, a command or a stored procedure. It then reports the outcome through workflow variables,
 * findings and the log. Initialize must run first, because it builds the Extension helper that
 * every action dereferences to resolve parameters and to write variables. One instance field per
 * database kind (SQL Server, SQL Compact, Oracle, SQLite, PostgreSQL and the DbConnector wrapper)
 * can hold a connection that one action keeps with keep_connection and a later action picks up
 * with use_existing_connection. Row results become DataSet XML in variables and optionally in a
 * file, while scalar and non-query results are stored as text.
 */
#region

using Common.Logging;
using Zalvavia.Data;
using ZALVAVIA.Automator.Globals;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Data.SQLite;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

#endregion

namespace ZALVAVIA.Automator
{

    /// <summary>
    /// The WorkflowExtension contains all the methods exported as available actions
    /// in the ZALVAVIA Workflow Designer.
    /// </summary>
    public class WorkflowExtension_Database
    {

        [Import]
        CompositionContainer _myCC;

        /// <summary>
        /// Filled by MEF composition, like the other imports. Initialize passes this object and
        /// _runtimeData to the Extension helper, so both must already be satisfied when Initialize
        /// runs.
        /// </summary>
        [Import]
        IProfileData _profileData;

        [Import]
        IWorkflowRuntimeData _runtimeData;

        [Import]
        ILicenseData _licenseData;

        public static CompositionContainer _debugCC = null;

        /// <summary>
        /// Typed custom workflow methods.
        /// </summary>
        private ZALVAVIA.Automator.Globals.Extension Extension;

        /// <summary>
        /// Static, so every instance of this class shares one dictionary. Initialize creates it on
        /// the first call and empties it on each later call, which also drops entries added through
        /// any other instance.
        /// </summary>
        static Dictionary<string, int> _maxFileSize;

        /// <summary>
        /// Constants are used for convenience so that category names can be changed easily.
        /// </summary>
        private const string CATEGORY = "Database";

        /// <summary>
        /// These texts are the keys looked up in each activity's action parameters. They match the
        /// names listed in the Parameters strings of the export attributes below, so a change to
        /// one spelling has to be made in both places for the action to find its value.
        /// </summary>
        private const string P_CONNECTION_STRING = "connection_string";
        private const string P_DATABASE_PATH = "database_path";
        private const string P_PASSWORD = "password";
        private const string P_SQL_QUERY = "sql_query";
        private const string P_KEEP_CONNECTION = "keep_connection";
        private const string P_USE_EXISTING = "use_existing_connection";
        private const string P_USE_NEW_IF_NECESSARY = "use_new_connection_if_necessary";
        private const string P_USE_SCALAR = "use_scalar";
        private const string P_COMMAND_TIMEOUT = "command_timeout";
        private const string P_PROCEDURE_NAME = "procedure_name";
        /// <summary>
        /// Used as a prefix, not as an exact key. The stored-procedure actions treat every action
        /// parameter whose key starts with this text as one input, so one activity can declare
        /// several inputs under different keys.
        /// </summary>
        private const string P_INPUT_PARAMETER = "input_parameter";
        /// <summary>
        /// Also a prefix. Each action parameter whose key begins with this text declares one output
        /// parameter of the stored procedure.
        /// </summary>
        private const string P_OUTPUT_PARAMETER = "output_parameter";
        private const string P_SAVE_SUCCESS_TO = "save_success_to";
        private const string P_SAVE_TO_FILE = "save_result_to_file";
        private const string P_SAVE_TO_VARIABLE = "save_result_to_variable";
        private const string P_REPORT_FINDINGS = "report_findings";
        private const string P_SAVE_ERROR_TO = "save_error_to";
        private const string P_PROVIDER = "provider";

        // Define Connections
        System.Data.SqlClient.SqlConnection _conn_SQL;
        /// <summary>
        /// Each of these fields holds the connection that the last action of that kind stored
        /// because keep_connection was true. Actions with use_existing_connection read it back, and
        /// any action that closes its connection sets the matching field to null. They are instance
        /// fields, so a connection is shared only between calls on the same object.
        /// </summary>
        System.Data.SqlServerCe.SqlCeConnection _conn_SSCE;
        Oracle.ManagedDataAccess.Client.OracleConnection _conn_ORACLE;
        System.Data.SQLite.SQLiteConnection _conn_Sqlite;
        Npgsql.NpgsqlConnection _conn_PostgreSQL;

        // --- Routines for ZALVAVIA Data

        private const string ZALVAVIA_DATA_SUBJECT = "ZALVAVIA.Data";

        /// <summary>
        /// Connection instanctiated by ZALVAVIA.Data
        /// </summary>
        DbConnector _connection;

        /// <summary>
        /// Lazy defers creating the Common.Logging logger until the first log call. Because the
        /// field is static, every instance writes through the same logger.
        /// </summary>
        static readonly Lazy<ILog> LoggerLazy
                = new Lazy<ILog>(LogManager.GetLogger<WorkflowExtension_Database>);

        static ILog Logger { get { return LoggerLazy.Value; } }


        #region | Private Support Methods |

        /// <summary>
        /// Make a connection to a SQL server database.
        /// </summary>  
        SqlConnection SQLServer_Connect(string connectionString, string password)
        {

            // Any failure is logged and turned into a null return, from a null connection string
            // (Contains throws) to a refused login in Open. The callers treat null as "could not
            // connect".
            try
            {

                SqlConnection conn = new SqlConnection();
                string connString = connectionString;

                // Only the literal token "{password}" is replaced. For example, "Server=db1;User
                // Id=app;Password={password}" with an encrypted password gets the decrypted text
                // in place of the token. A string without the token ignores the password argument
                // entirely.
                if (connString.Contains("{password}"))
                {
                    connString = connString.Replace("{password}", DecryptPassword(password));
                } 

                conn.ConnectionString = connString;
                // The connection is opened here, so callers receive either an open connection or
                // null and never call Open themselves.
                conn.Open();
                string s = conn.ServerVersion;

                return conn;

            }
            catch (Exception e)
            {
                // The log entry uses the connectionString argument, not connString, so the text
                // written to the log still shows the "{password}" token and not the substituted
                // password.
                Logger.Error(handler => handler("Error connecting database: {0}", connectionString), e);
                return null;
            }

        }  // SQLServer_Connect


        /// <summary>
        /// Make a connection to a sqlite database.
        /// </summary>  
        SQLiteConnection Sqlite_Connect(string connectionString)
        {

            // This helper takes no password and does no placeholder substitution; the SQLite
            // connection string is used exactly as given. Errors from the constructor or from Open
            // are caught below and become a null return.
            try
            {

                SQLiteConnection conn = new SQLiteConnection(connectionString);
                conn.Open();

                return conn;

            }
            catch (Exception e)
            {
                Logger.Error(handler => handler("Error connecting to the database: {0}", connectionString), e);
                return null;
            }

        }  // SqLite_Connect 


        /// <summary>
        /// Make a connection to a SQL Compact (SSCE) server databse.
        /// </summary>  
        SqlCeConnection SSCE_Connect(string connectionString, string password)
        {

            // Password handling is the same as in the SQL Server helper: the token is replaced
            // only when it is present, and a failing Open is logged and turned into null.
            try
            {


                SqlCeConnection conn = new SqlCeConnection();
                string connString = connectionString;

                if (connString.Contains("{password}"))
                {
                    connString = connString.Replace("{password}", DecryptPassword(password));
                }

                conn.ConnectionString = connString;
                conn.Open();

                return conn;

            }
            catch (Exception e)
            {
                // As in the other helpers, the log receives the unsubstituted connection string.
                Logger.Error(handler => handler("Error connecting to the database: {0}", connectionString), e);
                return null;
            }

        }  // SSCE_Connect


        /// <summary>
        /// Make a connection to a Oracle database.
        /// </summary>  
        Oracle.ManagedDataAccess.Client.OracleConnection Oracle_Connect(string connectionString, string password)
        {

            // Same placeholder handling as the SQL Server helper, using the managed Oracle
            // provider. An exception anywhere in the block becomes a null return that the Oracle
            // actions report as a connection error.
            try
            {

                Oracle.ManagedDataAccess.Client.OracleConnection conn = new Oracle.ManagedDataAccess.Client.OracleConnection();
                string connString = connectionString;

                if (connString.Contains("{password}"))
                {
                    // The token is replaced with whatever DecryptPassword returns. That is the
                    // clear text of an encrypted password, or the argument itself when it cannot
                    // be decrypted.
                    connString = connString.Replace("{password}", DecryptPassword(password));
                }

                conn.ConnectionString = connString;
                conn.Open();
                string s = conn.ServerVersion;

                return conn;

            }
            catch (Exception e)
            {
                Logger.Error(handler => handler("Error connecting database: {0}", connectionString), e);
                return null;
            }

        }  // OracleServerConnect

        /// <summary>
        /// Make a connection to a PostgreSQL database.
        /// </summary>  
        Npgsql.NpgsqlConnection PostgreSQL_Connect(string connectionString, string password)
        {

            // Same placeholder handling for Npgsql. Both assigning the connection string and
            // calling Open can throw, and either failure is caught below.
            try
            {

                Npgsql.NpgsqlConnection conn = new Npgsql.NpgsqlConnection();
                string connString = connectionString;

                if (connString.Contains("{password}"))
                {
                    connString = connString.Replace("{password}", DecryptPassword(password));
                }
                conn.ConnectionString = connString;
                conn.Open();
                string s = conn.ServerVersion;

                return conn;

            }
            catch (Exception e)
            {
                // The template string is logged here, not the string with the password filled in.
                Logger.Error(handler => handler("Error connecting database: {0}", connectionString), e);
                return null;
            }

        }  // PostgreSQL_Connect


        /// <summary>
        /// Helpper function for XML conversion upon stored procedure calling.
        /// Checks, which type the provided variable has in input XML and converts it into the ToDb type.
        /// </summary>  
        void AddConvertedNpgsqlParameter(Npgsql.NpgsqlCommand cmd, string inputParamName, string inputParamValue, NpgsqlTypes.NpgsqlDbType inputTypeResolved)
        {
            // These eight types get a converted value; any other NpgsqlDbType gets the text as it
            // is, which Npgsql rejects with an error when the type cannot take it. Convert uses
            // the current culture, so "1,5" and "1.5" for Double or Numeric depend on the
            // machine's locale settings.
            if (inputTypeResolved == NpgsqlDbType.Integer)
                cmd.Parameters.Add(inputParamName, inputTypeResolved).Value = Convert.ToInt32(inputParamValue); // Int
            else if (inputTypeResolved == NpgsqlDbType.Smallint)
                cmd.Parameters.Add(inputParamName, inputTypeResolved).Value = Convert.ToInt16(inputParamValue); // Short
            else if (inputTypeResolved == NpgsqlDbType.Bigint)
                cmd.Parameters.Add(inputParamName, inputTypeResolved).Value = Convert.ToInt64(inputParamValue); // Long
            else if (inputTypeResolved == NpgsqlDbType.Real)
                cmd.Parameters.Add(inputParamName, inputTypeResolved).Value = Convert.ToSingle(inputParamValue); // Single
            else if (inputTypeResolved == NpgsqlDbType.Double)
                cmd.Parameters.Add(inputParamName, inputTypeResolved).Value = Convert.ToDouble(inputParamValue); // Double
            else if (inputTypeResolved == NpgsqlDbType.Numeric)
                cmd.Parameters.Add(inputParamName, inputTypeResolved).Value = Convert.ToDecimal(inputParamValue); // Decimal
            else if (inputTypeResolved == NpgsqlDbType.Date || inputTypeResolved == NpgsqlDbType.Timestamp)
                cmd.Parameters.Add(inputParamName, inputTypeResolved).Value = Convert.ToDateTime(inputParamValue); // DateTime
            else
                cmd.Parameters.Add(inputParamName, inputTypeResolved).Value = inputParamValue; // String and other types
        }

        /// <summary>
        /// Returns the plain text of a certificate-encrypted password. It returns the input
        /// unchanged when it cannot decrypt: when the input is empty, when no thumbprint is set,
        /// when no certificate matches, and when any step throws (for example, text that is not
        /// Base64 fails in FromBase64String). This fallback is what lets a clear-text password pass
        /// straight through into the connection string.
        /// </summary>
        string DecryptPassword(string encrypted)
        {
            // decrypted starts as the input, so every early return and the catch path yield the
            // original text.
            string decrypted = encrypted;

            try
            {

                // With an empty password the callers still replace the token, so
                // "Password={password}" becomes "Password=".
                if (string.IsNullOrEmpty(encrypted))
                {
                    return decrypted;
                }

                // The thumbprint comes from the workflow variable p_password_certificate_thumb,
                // with an empty default. Setting or leaving out that variable switches decryption
                // on or off for a whole workflow.
                string thumb = Extension.GetVariable<String>("p_password_certificate_thumb", "");
                // Without a thumbprint the password is taken as clear text and returned as it is.
                if (string.IsNullOrEmpty(thumb))
                {
                    return decrypted;
                }

                // Only the personal ("MY") store of the local machine is searched.
                // OpenExistingOnly makes Open throw if the store is missing instead of creating
                // it, and that exception is handled by the catch below.
                X509Store cert = new System.Security.Cryptography.X509Certificates.X509Store("MY", System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);
                cert.Open(OpenFlags.OpenExistingOnly);
                // validOnly is false, so an expired certificate or one whose chain does not
                // validate is still found. The thumbprint match alone decides.
                X509Certificate2Collection certificates = cert.Certificates.Find(X509FindType.FindByThumbprint, thumb, false);

                // Find returns an empty collection rather than null when nothing matches, so the
                // count decides between decrypting and logging the missing certificate.
                if (certificates.Count > 0)
                {
                    EnvelopedCms envelopedCms = new EnvelopedCms();
                    // The input must be the Base64 text of a CMS EnvelopedData message. Decode
                    // throws for any other content, and that lands in the catch.
                    envelopedCms.Decode(Convert.FromBase64String(encrypted));
                    // Decrypt also searches the found certificates for a recipient it can decrypt
                    // with, so the process needs read access to that certificate's private key.
                    envelopedCms.Decrypt(certificates);
                    // The decrypted bytes are read as UTF-8, so the password must have been UTF-8
                    // encoded before encryption, or non-ASCII characters come out altered.
                    decrypted = System.Text.Encoding.UTF8.GetString(envelopedCms.ContentInfo.Content);
                }
                else
                {
                    // A missing certificate is logged as an error, yet the method still returns
                    // the input unchanged.
                    Logger.Error(handler => handler("Certificate not found:{0}", thumb));
                }

                cert.Close();

            }
            catch (Exception ex)
            {
                // Written at Info level. After logging, the method returns the input text
                // unchanged, so the caller goes on with it as the password.
                Logger.Info("Password decryption failed. Possible reason: A clear text password has been provided?", ex);
            }

            return decrypted;
        }

        #endregion


        /// <summary>
        /// This is an example of a method that is required for every extension.
        /// This method will be run when a workflow is started.  Any global or shared data
        /// can be initialized from here.  This method is especially important when using
        /// background threads in your extension to work with long-running tasks.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "", Category = CATEGORY, Subject = "", Check = "", Parameters = "", LicKey = "General")]
        public void Initialize(string context = null)
        {

            // Every action dereferences Extension, which is created only here, so Initialize has
            // to run before any action is called. On repeated calls the static dictionary is
            // emptied instead of replaced, so every instance keeps referring to the same object.
            if (_maxFileSize == null)
            {
                _maxFileSize = new System.Collections.Generic.Dictionary<string, int>();
            }
            else
            {
                _maxFileSize.Clear();
            }

            // Initialize Extension helper
            Extension = new ZALVAVIA.Automator.Globals.Extension(_profileData, _runtimeData);

        }  // Initialize


        #region | SQLServer Actions |


        /// <summary>
        /// SQLserver: Execute a SQL query where rows are returned or retrieved.
        /// </summary>  
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{E41D946F-5794-4059-B1A9-0F1AF3DFF384}", Category = CATEGORY, Subject = "SQL Server", Check = "Select", Parameters = "connection_string,password,sql_query,save_result_to_file,save_result_to_variable,report_findings,save_success_to,keep_connection,use_existing_connection,use_scalar,use_new_connection_if_necessary,save_error_to,command_timeout", LicKey = "General")]
        public void SQLServer_Query(IWorkflowActivity activity,
            Dictionary<string, ActionParam> modParams)
        {

            //--- Basic variables
            int implIndex = Extension.GetActionParamsIndex(activity, modParams);
            // implIndex selects which implementation of the activity supplies the stored action
            // parameters. Each GetParamResolved call receives those parameters together with
            // modParams.
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implIndex].ActionParameters;

            //--- Parameters
            string pServerString = Extension.GetParamResolved(P_CONNECTION_STRING, actionParams, modParams);
            // Passed on to SQLServer_Connect, which uses it only when the connection string
            // contains "{password}".
            string pServerPassword = Extension.GetParamResolved(P_PASSWORD, actionParams, modParams);
            string pSqlQuery = Extension.GetParamResolved(P_SQL_QUERY, actionParams, modParams);
            string pResultFile = Extension.GetParamResolved(P_SAVE_TO_FILE, actionParams, modParams);
            // Variable names are trimmed, so surrounding spaces in the designer do not produce a
            // differently named variable. An empty name means that output is not written at all.
            string pResultVariable = Extension.GetParamResolved(P_SAVE_TO_VARIABLE, actionParams, modParams).Trim();
            bool pReportFindings = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_FINDINGS, actionParams, modParams, false, "false"));
            string pSuccessVariable = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            string pErrorVariable = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            bool pKeepConnection = Misc.BoolFromString(Extension.GetParamResolved(P_KEEP_CONNECTION, actionParams, modParams, false, "false"));
            // The connection flags combine as traced at the connection step below. keep_connection
            // then decides, after the query, whether this connection is stored or closed.
            bool pUseExisting = Misc.BoolFromString(Extension.GetParamResolved(P_USE_EXISTING, actionParams, modParams, false, "false"));
            bool pUseNewIfNecessary = Misc.BoolFromString(Extension.GetParamResolved(P_USE_NEW_IF_NECESSARY, actionParams, modParams, false, "false"));
            bool pUseScalar = Misc.BoolFromString(Extension.GetParamResolved(P_USE_SCALAR, actionParams, modParams, false, "false"));
            // The timeout arrives as text and is trimmed before the numeric check below.
            string pCommandTimeout = Extension.GetParamResolved(P_COMMAND_TIMEOUT, actionParams, modParams).Trim();

            // -1 means no timeout was given, and the command keeps the provider default.
            // Int32.TryParse sets its out value to 0 when it fails, so resetting to -1 stops a
            // failed parse, such as "3000000000" which exceeds Int32, from setting a timeout of 0,
            // which SqlCommand treats as no limit. "45" sets 45 seconds.
            int iCommandTimout = -1;
            if (Misc.IsNumeric(pCommandTimeout))
            {
                if (!Int32.TryParse(pCommandTimeout, out iCommandTimout))
                {
                    iCommandTimout = -1;
                }
            }

            // No execution in modeling / activity test
            if (activity.IsTest)
            {
                // This returns before any connection is made or any variable is written, so a
                // modeling test run leaves the success and error variables unchanged.
                return;
            }

            // Get and connect to database
            SqlConnection conn = null;

            // With use_existing_connection the stored field is taken as it is; its state is not
            // checked before it is used.
            if (pUseExisting)
            {
                conn = _conn_SQL;
            }

            // Trace: with use_existing false, a new connection is opened whatever the other flag
            // says. With use_existing true and a stored _conn_SQL, that connection is reused. With
            // use_existing true and nothing stored, use_new_connection_if_necessary true opens a
            // new connection, while false leaves conn null and leads into the error branch below.
            if (((conn == null) && pUseNewIfNecessary) || (!pUseExisting))
            {
                conn = SQLServer_Connect(pServerString, pServerPassword);
            }

            // Test if connection is valid
            if (conn == null)
            {
                // A missing connection is reported and the method returns. Nothing after this
                // point runs, so the keep-or-close step never sees a null conn.
                if (pReportFindings)
                {
                    Extension.Finding(activity, implIndex, "Error connecting database", false, pServerString);
                }

                if (pSuccessVariable != "")
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

                if (pErrorVariable != "")
                {
                    Extension.SetVariable<string>(pErrorVariable, "Error connecting to database");
                }

                return;
            }
            else
            {
                // Success is set to "true" as soon as a connection exists. The query step below
                // overwrites it with "false" if the query throws or if a scalar query returns no
                // row.
                if (pSuccessVariable != "")
                {
                    Extension.SetVariable<string>(pSuccessVariable, "true");
                }
                
            }

            // Execute query and save result either to a file or to a variable
            try
            {

                // use_scalar chooses between one value stored as text and the full result
                // serialised as XML. The file option is honoured only on the XML path.
                if (pUseScalar)
                {

                    // The timeout is applied on this scalar path only; the data adapter below
                    // builds its own command.
                    SqlCommand sqlCmd = new SqlCommand(pSqlQuery);
                    sqlCmd.Connection = conn;

                    if (iCommandTimout != -1)
                    {
                        sqlCmd.CommandTimeout = iCommandTimout;
                    }

                    // ExecuteScalar returns the first column of the first row. It returns null
                    // only when there is no row. A SQL NULL comes back as DBNull, whose ToString
                    // is empty, so that case stores "" and leaves success at "true".
                    Object result = sqlCmd.ExecuteScalar();

                    if (result != null)
                    {

                        // Save Result to Variable
                        if (!string.IsNullOrEmpty(pResultVariable))
                        {
                            Extension.SetVariable<string>(pResultVariable, result.ToString());
                        }

                        if (!string.IsNullOrEmpty(pSuccessVariable))
                        {
                            Extension.SetVariable<string>(pSuccessVariable, "true");
                        }

                    }
                    else
                    {
                        // No row: success becomes "false", but the result variable keeps whatever
                        // value it had before.
                        if (!string.IsNullOrEmpty(pSuccessVariable))
                        {
                            Extension.SetVariable<string>(pSuccessVariable, "false");
                        }
                    } 

                }
                else
                {

                    // Execute Query
                    SqlDataAdapter dataAdapter = new SqlDataAdapter(pSqlQuery, conn);
                    // With a result variable named, for example, "rows", the XML is stored three
                    // ways: "rows_" and "rows_pointer" both receive the XML, and "rows" receives
                    // the text "rows_pointer", which is the name of the variable holding the data.
                    DataSet ds = new DataSet();
                    // Fill puts each result set into its own table, named Table, Table1 and so on.
                    // A batch with two SELECT statements therefore yields two tables under the
                    // DataSet's root element in the XML.
                    dataAdapter.Fill(ds);

                    // Convert to XML
                    string sXml = ds.GetXml();

                    // Save Result to Variable
                    if (!string.IsNullOrEmpty(pResultVariable))
                    {

                        // XML
                        Extension.SetVariable<string>(pResultVariable + "_", sXml);

                        // Pointer to XML
                        Extension.SetVariable<string>(pResultVariable + "_pointer", sXml);

                        // Variable
                        Extension.SetVariable<string>(pResultVariable, pResultVariable + "_pointer");

                    }

                    // Save Result to File
                    if (!string.IsNullOrEmpty(pResultFile))
                    {
                        // The XML is parsed again only so XmlDocument.Save can write it to the
                        // path, replacing any existing file. A bad path or missing access throws
                        // here, after the variables are already set, and the catch then turns
                        // success to "false".
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(sXml);
                        xmlDoc.Save(pResultFile);
                    }

                }

            }
            catch (Exception e)
            {

                // After this handler the method still continues to the keep-or-close step, so the
                // connection is handled the same way whether or not the query failed.
                Logger.Error(handler => handler("Error retrieving or saving XML result from SQL query: {0}", pSqlQuery), e);

                if (pReportFindings)
                {
                    Extension.Finding(activity, implIndex, "Error executing command: ", false, pSqlQuery + " " + e.Message);
                }

                if (!string.IsNullOrEmpty(pSuccessVariable))
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

            }

            // Keep the connection alive or close it
            try
            {

                // With keep_connection, conn is stored for later actions. Otherwise it is closed
                // and the field cleared, even when conn was the stored connection reused through
                // use_existing_connection, so a later action with use_existing finds null.
                if (pKeepConnection)
                {
                    _conn_SQL = conn;
                }
                else
                {
                    conn.Close();
                    conn.Dispose();
                    _conn_SQL = null;
                }

            }
            catch (Exception e)
            {

                // A failure while closing is logged and written to the error variable, but the
                // success variable keeps the value the query step gave it.
                Logger.Error("Error closing database", e);

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

            }

        }  // SQLServer_Query


        /// <summary>
        /// Sqlserver: Execute a SQL query that doesn't return any values.
        /// </summary>  
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{DF803C0E-1C1F-48AC-9F2E-73894D8B33CC}", Category = CATEGORY, Subject = "SQL Server", Check = "Query", Parameters = "connection_string,password,sql_query,save_result_to_variable,report_findings,save_success_to,keep_connection,use_existing_connection,use_new_connection_if_necessary,save_error_to,command_timeout", LicKey = "General")]
        public void SQLServer_Update(IWorkflowActivity activity,
            Dictionary<string, ActionParam> modParams)
        {

            //--- Basic variables
            int implIndex = Extension.GetActionParamsIndex(activity, modParams);
            // Reads the same parameters as SQLServer_Query except the file and scalar options. The
            // value stored in the result variable is the number of affected rows.
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implIndex].ActionParameters;

            //--- Parameters
            string pServerString = Extension.GetParamResolved(P_CONNECTION_STRING, actionParams, modParams);
            // Used only if the connection string contains the "{password}" token.
            string pServerPassword = Extension.GetParamResolved(P_PASSWORD, actionParams, modParams);
            string pSqlQuery = Extension.GetParamResolved(P_SQL_QUERY, actionParams, modParams);
            string pResultVariable = Extension.GetParamResolved(P_SAVE_TO_VARIABLE, actionParams, modParams).Trim();
            bool pReportFindings = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_FINDINGS, actionParams, modParams, false, "false"));
            string pErrorVariable = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            string pSuccessVariable = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            bool pKeepConnection = Misc.BoolFromString(Extension.GetParamResolved(P_KEEP_CONNECTION, actionParams, modParams, false, "false"));
            bool pUseExisting = Misc.BoolFromString(Extension.GetParamResolved(P_USE_EXISTING, actionParams, modParams, false, "false"));
            bool pUseNewIfNecessary = Misc.BoolFromString(Extension.GetParamResolved(P_USE_NEW_IF_NECESSARY, actionParams, modParams, false, "false"));
            string pCommandTimeout = Extension.GetParamResolved(P_COMMAND_TIMEOUT, actionParams, modParams).Trim();

            // -1 leaves the provider default. A failed parse is reset from TryParse's 0 back to
            // -1: "abc" and "3000000000" both end as -1, while "120" sets 120 seconds.
            int iCommandTimout = -1;
            if (Misc.IsNumeric(pCommandTimeout))
            {
                if (!Int32.TryParse(pCommandTimeout, out iCommandTimout))
                {
                    iCommandTimout = -1;
                }
            }

            // No execution in modeling / activity test
            if (activity.IsTest)
            {
                // A test run stops here, before any connection or variable is touched.
                return;
            }

            // Get and connect to database
            SqlConnection conn = null;

            if (pUseExisting)
            {
                conn = _conn_SQL;
            }

            // Same selection rule as the query action: a reused connection is taken from
            // _conn_SQL, and a new one is opened unless use_existing is set without a fallback.
            if (((conn == null) && pUseNewIfNecessary) || (!pUseExisting))
            {
                conn = SQLServer_Connect(pServerString, pServerPassword);
            }

            // Test if connection is valid
            if (conn == null)
            {
                // Unlike SQLServer_Query, success is not set to "true" right after connecting. It
                // is written only once the command has run.
                if (pReportFindings)
                {
                    Extension.Finding(activity, implIndex, "Error connecting database", false, pServerString);
                }

                if (pSuccessVariable != "")
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

                if (pErrorVariable != "")
                {
                    Extension.SetVariable<string>(pErrorVariable, "Error connecting to database");
                }

                return;
            }

            // Execute non-query
            try
            {

                // This command runs with the connection from the selection step above. Only a
                // timeout that parsed sets CommandTimeout; otherwise the default stays in effect.
                SqlCommand sqlCmd = new SqlCommand(pSqlQuery);
                sqlCmd.Connection = conn;

                if (iCommandTimout != -1)
                {
                    sqlCmd.CommandTimeout = iCommandTimout;
                }

                // ExecuteNonQuery returns the rows affected by INSERT, UPDATE and DELETE, and -1
                // for other statements. An UPDATE that touches 3 rows stores "3", and a CREATE
                // TABLE stores "-1".
                int iResult = sqlCmd.ExecuteNonQuery();

                // Save result to variable
                if (!string.IsNullOrEmpty(pResultVariable))
                {
                    Extension.SetVariable<string>(pResultVariable, iResult.ToString());
                }

                if (!string.IsNullOrEmpty(pSuccessVariable))
                {
                    Extension.SetVariable<string>(pSuccessVariable, "true");
                }

            }
            catch (Exception e)
            {

                // The log entry includes the SQL text. The finding below adds the exception
                // message to it.
                Logger.Error(handler => handler("Error executing SQL command: {0}", pSqlQuery), e);

                if (pReportFindings)
                {
                    Extension.Finding(activity, implIndex, "Error executing command: ", false, pSqlQuery + " " + e.Message);
                }

                if (!string.IsNullOrEmpty(pSuccessVariable))
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

            }

            // Keep the connection alive or close it
            try
            {

                // Keeping stores conn in _conn_SQL for the next SQL Server action; closing also
                // clears that field.
                if (pKeepConnection)
                {
                    _conn_SQL = conn;
                }
                else
                {
                    conn.Close();
                    conn.Dispose();
                    _conn_SQL = null;
                }

            }
            catch (Exception e)
            {

                // A close failure overwrites the error variable with the close message but leaves
                // success as the command step set it.
                Logger.Error("Error closing database", e);

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

            }

        }  // SQLServer_Update


        #endregion


        #region | SSCE Actions |


        /// <summary>
        /// SSCE: Execute a SQL query where rows are returned or retrieved.
        /// </summary>  
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{D0BF6C3E-AF76-494E-AD18-1EE3BC98D1D3}", Category = CATEGORY, Subject = "SQL Compact (SSCE)", Check = "Select", Parameters = "connection_string,password,sql_query,save_result_to_file,save_result_to_variable,report_findings,save_success_to,keep_connection,use_existing_connection,use_scalar,use_new_connection_if_necessary,save_error_to", LicKey = "General")]
        public void SSCE_Query(IWorkflowActivity activity,
            Dictionary<string, ActionParam> modParams)
        {

            //--- Basic variables
            int implIndex = Extension.GetActionParamsIndex(activity, modParams);
            // SQL Compact version of the select action. It has no command_timeout option, so its
            // commands always use the provider default.
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implIndex].ActionParameters;

            //--- Parameters
            string pServerString = Extension.GetParamResolved(P_CONNECTION_STRING, actionParams, modParams);
            // Substituted by SSCE_Connect into a "{password}" token if the connection string has
            // one.
            string pServerPassword = Extension.GetParamResolved(P_PASSWORD, actionParams, modParams);
            string pSqlQuery = Extension.GetParamResolved(P_SQL_QUERY, actionParams, modParams);
            string pResultFile = Extension.GetParamResolved(P_SAVE_TO_FILE, actionParams, modParams);
            string pResultVariable = Extension.GetParamResolved(P_SAVE_TO_VARIABLE, actionParams, modParams).Trim();
            string pErrorVariable = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            bool pReportFindings = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_FINDINGS, actionParams, modParams, false, "false"));
            string pSuccessVariable = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            bool pKeepConnection = Misc.BoolFromString(Extension.GetParamResolved(P_KEEP_CONNECTION, actionParams, modParams, false, "false"));
            bool pUseExisting = Misc.BoolFromString(Extension.GetParamResolved(P_USE_EXISTING, actionParams, modParams, false, "false"));
            bool pUseNewIfNecessary = Misc.BoolFromString(Extension.GetParamResolved(P_USE_NEW_IF_NECESSARY, actionParams, modParams, false, "false"));
            bool pUseScalar = Misc.BoolFromString(Extension.GetParamResolved(P_USE_SCALAR, actionParams, modParams, false, "false"));

            // No execution in modeling / activity test
            if (activity.IsTest)
            {
                // A modeling test run returns before connecting.
                return;
            }

            // Get and connect to database
            SqlCeConnection conn = null;

            if (pUseExisting)
            {
                conn = _conn_SSCE;
            }

            // Trace as in the SQL Server actions: a stored _conn_SSCE is reused only with
            // use_existing_connection, and a new connection is opened when that flag is off, or
            // when nothing is stored and use_new_connection_if_necessary is on.
            if (((conn == null) && pUseNewIfNecessary) || (!pUseExisting))
            {
                conn = SSCE_Connect(pServerString, pServerPassword);
            }

            // Test if connection is valid
            if (conn == null)
            {
                // Connection failure: the action writes "false" and a fixed message, then returns
                // without running the query.
                if (pReportFindings)
                {
                    Extension.Finding(activity, implIndex, "Error connecting database", false, pServerString);
                }

                if (pSuccessVariable != "")
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

                if (pErrorVariable != "")
                {
                    Extension.SetVariable<string>(pErrorVariable, "Error connecting to database");
                }

                return;
            }
            else
            {

                // Success starts as "true" here and is lowered later only by a failed query or an
                // empty scalar result.
                if (pSuccessVariable != "")
                {
                    Extension.SetVariable<string>(pSuccessVariable, "true");
                }

            }

            // Execute query and save result either to a file or to a variable
            try
            {

                if (pUseScalar)
                {

                    // Result handling matches the SQL Server scalar path: null means no row and
                    // gives success "false", while a DBNull value stores an empty string.
                    SqlCeCommand sqlCmd = new SqlCeCommand(pSqlQuery);
                    sqlCmd.Connection = conn;

                    Object result = sqlCmd.ExecuteScalar();

                    if (result != null)
                    {

                        // Save Result to Variable
                        if (!string.IsNullOrEmpty(pResultVariable))
                        {
                            Extension.SetVariable<string>(pResultVariable, result.ToString());
                        }

                        if (!string.IsNullOrEmpty(pSuccessVariable))
                        {
                            Extension.SetVariable<string>(pSuccessVariable, "true");
                        }

                    }
                    else
                    {

                        // The result variable is left as it was when no row comes back.
                        if (!string.IsNullOrEmpty(pSuccessVariable))
                        {
                            Extension.SetVariable<string>(pSuccessVariable, "false");
                        }

                    } 

                }
                else
                {

                    // Execute Query
                    SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter(pSqlQuery, conn);
                    // Fill creates one table per result set. The XML built from the DataSet is
                    // stored through the "_" and "_pointer" variables, as in the other select
                    // actions.
                    DataSet ds = new DataSet();
                    dataAdapter.Fill(ds);

                    // Convert to XML
                    string sXml = ds.GetXml();

                    // Save Result to Variable
                    if (!string.IsNullOrEmpty(pResultVariable))
                    {

                        // XML
                        Extension.SetVariable<string>(pResultVariable + "_", sXml);

                        // Pointer to XML
                        Extension.SetVariable<string>(pResultVariable + "_pointer", sXml);

                        // Variable
                        Extension.SetVariable<string>(pResultVariable, pResultVariable + "_pointer");

                    }

                    // Save Result to File
                    if (!string.IsNullOrEmpty(pResultFile))
                    {
                        // The file is written only after the variables are set. A save error still
                        // reaches the catch, which sets success to "false".
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(sXml);
                        xmlDoc.Save(pResultFile);
                    }

                }

            }
            catch (Exception e)
            {

                // In this handler the error variable is written before success. Both end with the
                // values of a failed query.
                Logger.Error(handler => handler("Error retrieving or saving XML result from SQL query: {0}", pSqlQuery), e);

                if (pReportFindings)
                {
                    Extension.Finding(activity, implIndex, "Error executing command: ", false, pSqlQuery + " " + e.Message);
                }

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

                if (!string.IsNullOrEmpty(pSuccessVariable))
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

            }

            // Keep the connection alive or close it
            try
            {

                // A kept connection replaces _conn_SSCE for later SQL Compact actions; closing
                // also resets the field to null.
                if (pKeepConnection)
                {
                    _conn_SSCE = conn;
                }
                else
                {
                    conn.Close();
                    conn.Dispose();
                    _conn_SSCE = null;
                }

            }
            catch (Exception e)
            {

                Logger.Error("Error closing database", e);

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    // This action and the SQLite actions prefix the close error with "Error
                    // closing database: ", while the others store the bare exception message.
                    Extension.SetVariable<string>(pErrorVariable, "Error closing database: " + e.Message);
                }

            }

        }  // SSCE_Query


        /// <summary>
        /// SSCE: Execute a SQL command where no rows are returned or retrieved.
        /// </summary>  
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{63601C9C-3F72-46A6-848A-812A9456401C}", Category = CATEGORY, Subject = "SQL Compact (SSCE)", Check = "Query", Parameters = "connection_string,password,sql_query,save_result_to_variable,report_findings,save_success_to,keep_connection,use_existing_connection,use_new_connection_if_necessary,save_error_to", LicKey = "General")]
        public void SSCE_Update(IWorkflowActivity activity,
            Dictionary<string, ActionParam> modParams)
        {

            //--- Basic variables
            int implIndex = Extension.GetActionParamsIndex(activity, modParams);
            // SQL Compact non-query action. It stores the affected-row count and has no timeout
            // option.
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implIndex].ActionParameters;

            //--- Parameters
            string pServerString = Extension.GetParamResolved(P_CONNECTION_STRING, actionParams, modParams);
            string pServerPassword = Extension.GetParamResolved(P_PASSWORD, actionParams, modParams);
            string pSqlQuery = Extension.GetParamResolved(P_SQL_QUERY, actionParams, modParams);
            string pResultVariable = Extension.GetParamResolved(P_SAVE_TO_VARIABLE, actionParams, modParams).Trim();
            bool pReportFindings = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_FINDINGS, actionParams, modParams, false, "false"));
            string pErrorVariable = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            string pSuccessVariable = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            bool pKeepConnection = Misc.BoolFromString(Extension.GetParamResolved(P_KEEP_CONNECTION, actionParams, modParams, false, "false"));
            bool pUseExisting = Misc.BoolFromString(Extension.GetParamResolved(P_USE_EXISTING, actionParams, modParams, false, "false"));
            // The three connection flags follow the same rules as in SSCE_Query.
            bool pUseNewIfNecessary = Misc.BoolFromString(Extension.GetParamResolved(P_USE_NEW_IF_NECESSARY, actionParams, modParams, false, "false"));


            // No execution in modeling / activity test
            if (activity.IsTest)
            {
                // No connection is opened in a modeling test run.
                return;
            }

            // Get and connect to database
            SqlCeConnection conn = null;

            if (pUseExisting)
            {
                conn = _conn_SSCE;
            }

            // Selects between the stored _conn_SSCE and a new connection by the same rule as the
            // other actions.
            if (((conn == null) && pUseNewIfNecessary) || (!pUseExisting))
            {
                conn = SSCE_Connect(pServerString, pServerPassword);
            }

            // Test if connection is valid
            if (conn == null)
            {
                // Success is written only on failure here and after the command, never right after
                // connecting.
                if (pReportFindings)
                {
                    Extension.Finding(activity, implIndex, "Error connecting database", false, pServerString);
                }

                if (pSuccessVariable != "")
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

                if (pErrorVariable != "")
                {
                    Extension.SetVariable<string>(pErrorVariable, "Error connecting to database" );
                }

                return;
            }

            // Execute query and save result either to a file or to a variable
            try
            {

                // The statement is run without parameters, exactly as resolved from sql_query.
                SqlCeCommand sqlCmd = new SqlCeCommand(pSqlQuery);
                sqlCmd.Connection = conn;

                // The count from ExecuteNonQuery is converted to text for the result variable.
                int iCount = sqlCmd.ExecuteNonQuery();

                // Save result to variable
                if (!string.IsNullOrEmpty(pResultVariable))
                {
                    Extension.SetVariable<string>(pResultVariable, iCount.ToString());
                }

                if (!string.IsNullOrEmpty(pSuccessVariable))
                {
                    Extension.SetVariable<string>(pSuccessVariable, "true");
                }

            }
            catch (Exception e)
            {

                // Both the log entry and the finding include the statement text.
                Logger.Error(handler => handler("Error executing SQL command: {0}", pSqlQuery), e);

                if (pReportFindings)
                {
                    Extension.Finding(activity, implIndex, "Error executing command: ", false, pSqlQuery + " " + e.Message);
                }

                if (!string.IsNullOrEmpty(pSuccessVariable))
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

            }

            // Keep the connection alive or close it
            try
            {

                // Storing or closing happens whether or not the command succeeded.
                if (pKeepConnection)
                {
                    _conn_SSCE = conn;
                }
                else
                {
                    conn.Close();
                    conn.Dispose();
                    _conn_SSCE = null;
                }

            }
            catch (Exception e)
            {

                // A close failure writes the bare message to the error variable.
                Logger.Error("Error closing database", e);

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

            }

        }  // SSCE_Update


        /// <summary>
        /// SSCE: Create a Database
        /// </summary>  
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{F56D8492-13FB-44AF-9772-9C73873F21D5}", Category = CATEGORY, Subject = "SQL Compact (SSCE)", Check = "Create", Parameters = "connection_string,password,report_findings,save_success_to,save_error_to", LicKey = "General")]
        public void SSCE_Create(IWorkflowActivity activity,
            Dictionary<string, ActionParam> modParams)
        {

            //--- Basic variables
            int implIndex = Extension.GetActionParamsIndex(activity, modParams);
            // Creates a new SQL Compact database file from the connection string. Unlike the query
            // actions it keeps no connection, and it offers no reuse options.
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implIndex].ActionParameters;

            //--- Parameters
            string pServerString = Extension.GetParamResolved(P_CONNECTION_STRING, actionParams, modParams);
            string pServerPassword = Extension.GetParamResolved(P_PASSWORD, actionParams, modParams);
            bool pReportFindings = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_FINDINGS, actionParams, modParams, false, "false"));
            string pErrorVariable = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            string pSuccessVariable = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();

            // Reset Variables
            if (!string.IsNullOrEmpty(pSuccessVariable))
            {
                // Success and error are reset first. Every failure path below therefore starts
                // from success "false", and the error variable is cleared of any earlier message.
                Extension.SetVariable<string>(pSuccessVariable, "false");
            }

            if (!string.IsNullOrEmpty(pErrorVariable))
            {
                Extension.SetVariable<string>(pErrorVariable, "");
            }

            // An empty connection string is reported through Extension.HandleError with a
            // translatable message, looked up by key with the given English default.
            if (string.IsNullOrEmpty(pServerString))
            {
                Extension.HandleError(activity, implIndex, pSuccessVariable, pErrorVariable, pReportFindings, ZALVAVIA.Automator.Globals.I18N.AddWrapperWithDefault("i18n_txt_rpt_database_connection_string_empty", "Connection string is empty."));
                return;
            }

            // Here the password is substituted only when it is non-empty. With an empty password
            // the "{password}" token stays in the string exactly as typed.
            if ((pServerString.Contains("{password}")) && (!string.IsNullOrEmpty(pServerPassword)))
            {
                pServerString = pServerString.Replace("{password}", DecryptPassword(pServerPassword));
            }

            try
            {
                // SqlCeEngine.CreateDatabase creates the file named by the connection string and
                // throws if that file already exists. The exception is passed to HandleError
                // below.
                SqlCeEngine en = new SqlCeEngine(pServerString);
                en.CreateDatabase();
            }
            catch (Exception e)
            {
                Extension.HandleError(activity, implIndex, pSuccessVariable, pErrorVariable, pReportFindings, ZALVAVIA.Automator.Globals.I18N.AddWrapperWithDefault("i18n_txt_rpt_database_error_creating_database", "Error creating the database." ), e);
                return;
            }

            // Success becomes "true" only after CreateDatabase returned without an exception.
            if (!string.IsNullOrEmpty(pSuccessVariable))
            {
                Extension.SetVariable<string>(pSuccessVariable, "true");
            }

        }  // SSCE_Create


        #endregion


        #region | SQLite Actions |


        /// <summary>
        /// Sqlite: Execute a SQL query where rows are returned or retrieved.
        /// </summary>  
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{A0F39A5E-EF74-4910-A434-ED5D4454C1A4}", Category = CATEGORY, Subject = "SQLite", Check = "Select", Parameters = "connection_string,sql_query,save_result_to_file,save_result_to_variable,report_findings,save_success_to,keep_connection,use_existing_connection,use_scalar,use_new_connection_if_necessary,save_error_to", LicKey = "General")]
        public void Sqlite_Select(IWorkflowActivity activity,
            Dictionary<string, ActionParam> modParams)
        {

            //--- Basic variables
            int implIndex = Extension.GetActionParamsIndex(activity, modParams);
            // SQLite select action. It has no password or timeout options, so the connection
            // string must hold everything SQLite needs.
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implIndex].ActionParameters;

            //--- Parameters
            string pConnectionString = Extension.GetParamResolved(P_CONNECTION_STRING, actionParams, modParams);
            // The query text is passed unchanged to the command or to the data adapter.
            string pSqlQuery = Extension.GetParamResolved(P_SQL_QUERY, actionParams, modParams);
            string pResultFile = Extension.GetParamResolved(P_SAVE_TO_FILE, actionParams, modParams);
            string pResultVariable = Extension.GetParamResolved(P_SAVE_TO_VARIABLE, actionParams, modParams).Trim();
            string pErrorVariable = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            bool pReportFindings = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_FINDINGS, actionParams, modParams, false, "false"));
            string pSuccessVariable = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            bool pKeepConnection = Misc.BoolFromString(Extension.GetParamResolved(P_KEEP_CONNECTION, actionParams, modParams, false, "false"));
            bool pUseExisting = Misc.BoolFromString(Extension.GetParamResolved(P_USE_EXISTING, actionParams, modParams, false, "false"));
            bool pUseNewIfNecessary = Misc.BoolFromString(Extension.GetParamResolved(P_USE_NEW_IF_NECESSARY, actionParams, modParams, false, "false"));
            bool pUseScalar = Misc.BoolFromString(Extension.GetParamResolved(P_USE_SCALAR, actionParams, modParams, false, "false"));

            // No execution in modeling / activity test
            if (activity.IsTest)
            {
                // A test run returns before opening the database.
                return;
            }

            // Get and connect to database
            SQLiteConnection conn = null;

            // A stored _conn_Sqlite is used as it is when use_existing_connection is set.
            if (pUseExisting)
            {
                conn = _conn_Sqlite;
            }

            // A new connection is opened when use_existing is off, or when nothing is stored and
            // the fallback flag is on.
            if (((conn == null) && pUseNewIfNecessary) || (!pUseExisting))
            {
                conn = Sqlite_Connect(pConnectionString);
            }

            // Test if connection is valid
            if (conn == null)
            {

                // This failure branch checks the variable names with IsNullOrEmpty, which matches
                // the != "" checks of the other actions for the trimmed names they hold.
                if (pReportFindings)
                {
                    Extension.Finding(activity, implIndex, "Error connecting to the database", false, pConnectionString);
                }

                if ( !string.IsNullOrEmpty(pSuccessVariable) )
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

                if ( !string.IsNullOrEmpty(pErrorVariable) )
                {
                    Extension.SetVariable<string>(pErrorVariable, "Error connecting to the database");
                }

                return;
            }
            else
            {

                // Success starts as "true" once a connection exists.
                if (!string.IsNullOrEmpty(pSuccessVariable))
                {
                    Extension.SetVariable<string>(pSuccessVariable, "true");
                }

            }

            // Execute query and save result either to a file or to a variable
            try
            {

                if (pUseScalar)
                {

                    // The command is disposed right after ExecuteScalar; the value returned stays
                    // usable because it no longer depends on the command.
                    SQLiteCommand cmd = new SQLiteCommand(pSqlQuery);
                    cmd.Connection = conn;

                    // null means the query returned no row, and that case sets success to "false".
                    // A value such as the result of SELECT COUNT(*) FROM t is stored as its text.
                    Object result = cmd.ExecuteScalar();
                    cmd.Dispose();

                    if (result != null)
                    {

                        // Save Result to Variable
                        if (!string.IsNullOrEmpty(pResultVariable))
                        {
                            Extension.SetVariable<string>(pResultVariable, result.ToString());
                        }

                        if (!string.IsNullOrEmpty(pSuccessVariable))
                        {
                            Extension.SetVariable<string>(pSuccessVariable, "true");
                        }

                    }
                    else
                    {

                        if (!string.IsNullOrEmpty(pSuccessVariable))
                        {
                            Extension.SetVariable<string>(pSuccessVariable, "false");
                        }

                    } 

                }
                else
                {

                    // Execute Query
                    SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter(pSqlQuery, conn);
                    DataSet ds = new DataSet();
                    dataAdapter.Fill(ds);
                    // The adapter is disposed once Fill has copied the rows into the DataSet,
                    // which keeps its own copy for the XML conversion below.
                    dataAdapter.Dispose();

                    // Convert to XML
                    string sXml = ds.GetXml();

                    // Save Result to Variable
                    if (!string.IsNullOrEmpty(pResultVariable))
                    {

                        // XML
                        Extension.SetVariable<string>(pResultVariable + "_", sXml);

                        // Pointer to XML
                        Extension.SetVariable<string>(pResultVariable + "_pointer", sXml);

                        // Variable
                        Extension.SetVariable<string>(pResultVariable, pResultVariable + "_pointer");

                    }

                    // Save Result to File
                    if (!string.IsNullOrEmpty(pResultFile))
                    {
                        // The file receives the same XML as the variables, replacing any existing
                        // file at that path.
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(sXml);
                        xmlDoc.Save(pResultFile);
                    }

                }

            }
            catch (Exception e)
            {

                // The SQL text is logged with the exception. The error variable gets the message
                // before success is set to "false".
                Logger.Error(handler => handler("Error retrieving or saving XML result from SQL query: {0}", pSqlQuery), e);

                if (pReportFindings)
                {
                    Extension.Finding(activity, implIndex, "Error executing command: ", false, pSqlQuery + " " + e.Message);
                }

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

                if (!string.IsNullOrEmpty(pSuccessVariable))
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

            }

            // Keep the connection alive or close it
            try
            {

                // The connection is kept in _conn_Sqlite for later SQLite actions, or closed and
                // the field cleared.
                if (pKeepConnection)
                {
                    _conn_Sqlite = conn;
                }
                else
                {
                    conn.Close();
                    conn.Dispose();
                    _conn_Sqlite = null;
                }

            }
            catch (Exception e)
            {

                // The close error is stored with the "Error closing database: " prefix.
                Logger.Error("Error closing database", e);

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, "Error closing database: " + e.Message);
                }

            }

        }  // Sqlite_Select


        /// <summary>
        /// Sqlite: Execute a SQL query that doesn't return any values.
        /// </summary>  
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{D4A02B13-D165-4D2F-AE5B-51CA35C6B3EE}", Category = CATEGORY, Subject = "SQLite", Check = "Query", Parameters = "connection_string,sql_query,save_result_to_variable,report_findings,save_success_to,keep_connection,use_existing_connection,use_new_connection_if_necessary,save_error_to", LicKey = "General")]
        public void Sqlite_Query(IWorkflowActivity activity,
            Dictionary<string, ActionParam> modParams)
        {

            //--- Basic variables
            int implIndex = Extension.GetActionParamsIndex(activity, modParams);
            // Non-query SQLite action. It runs the statement through ExecuteScalar rather than
            // ExecuteNonQuery, so the stored result is the first column of the first row, not a
            // row count.
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implIndex].ActionParameters;

            //--- Parameters
            string pConnectionString = Extension.GetParamResolved(P_CONNECTION_STRING, actionParams, modParams);
            // The statement is executed as given, without parameters.
            string pSqlQuery = Extension.GetParamResolved(P_SQL_QUERY, actionParams, modParams);
            string pResultVariable = Extension.GetParamResolved(P_SAVE_TO_VARIABLE, actionParams, modParams).Trim();
            string pErrorVariable = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            bool pReportFindings = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_FINDINGS, actionParams, modParams, false, "false"));
            string pSuccessVariable = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            bool pKeepConnection = Misc.BoolFromString(Extension.GetParamResolved(P_KEEP_CONNECTION, actionParams, modParams, false, "false"));
            bool pUseExisting = Misc.BoolFromString(Extension.GetParamResolved(P_USE_EXISTING, actionParams, modParams, false, "false"));
            bool pUseNewIfNecessary = Misc.BoolFromString(Extension.GetParamResolved(P_USE_NEW_IF_NECESSARY, actionParams, modParams, false, "false"));

            // No execution in modeling / activity test
            if (activity.IsTest)
            {
                // Nothing is opened or written in a modeling test run.
                return;
            }

            // Get and connect to database
            SQLiteConnection conn = null;

            if (pUseExisting)
            {
                conn = _conn_Sqlite;
            }

            // Same connection selection rule as Sqlite_Select, sharing the _conn_Sqlite field.
            if (((conn == null) && pUseNewIfNecessary) || (!pUseExisting))
            {
                conn = Sqlite_Connect(pConnectionString);
            }

            // Test if connection is valid
            if (conn == null)
            {
                // The finding receives the connection string as its detail text.
                if (pReportFindings)
                {
                    Extension.Finding(activity, implIndex, "Error connecting to the database", false, pConnectionString);
                }

                if (!string.IsNullOrEmpty(pSuccessVariable))
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, "Error connecting to the database");
                }

                return;
            }
            else
            {

                // Unlike the other non-query actions, this one sets success to "true" right after
                // connecting.
                if (!string.IsNullOrEmpty(pSuccessVariable))
                {
                    Extension.SetVariable<string>(pSuccessVariable, "true");
                }

            }

            // Execute query and save result either to a file or to a variable
            try
            {

                // Built without a connection and assigned one afterwards; it is disposed as soon
                // as the value has been read.
                SQLiteCommand cmd = new SQLiteCommand(pSqlQuery);
                cmd.Connection = conn;

                // For a plain UPDATE or INSERT there is no result row, so ExecuteScalar returns
                // null.
                Object result = cmd.ExecuteScalar();
                cmd.Dispose();

                // Save Result to Variable
                if (!string.IsNullOrEmpty(pResultVariable))
                {
                    // Convert.ToString turns null into an empty string. An UPDATE therefore stores
                    // "", while a statement such as SELECT COUNT(*) FROM t stores the count as
                    // text.
                    Extension.SetVariable<string>(pResultVariable, Convert.ToString(result));
                }

                if (!string.IsNullOrEmpty(pSuccessVariable))
                {
                    Extension.SetVariable<string>(pSuccessVariable, "true");
                }

            }
            catch (Exception e)
            {

                // The log entry and the finding both include the statement.
                Logger.Error(handler => handler("Error running the SQL query: {0}", pSqlQuery), e);

                if (pReportFindings)
                {
                    Extension.Finding(activity, implIndex, "Error executing command: ", false, pSqlQuery + " " + e.Message);
                }

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

                if (!string.IsNullOrEmpty(pSuccessVariable))
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

            }

            // Keep the connection alive or close it
            try
            {

                // Keep-or-close works as in Sqlite_Select, so either action can reuse a connection
                // the other one kept.
                if (pKeepConnection)
                {
                    _conn_Sqlite = conn;
                }
                else
                {
                    conn.Close();
                    conn.Dispose();
                    _conn_Sqlite = null;
                }

            }
            catch (Exception e)
            {

                // The stored message carries the "Error closing database: " prefix.
                Logger.Error("Error closing database", e);

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, "Error closing database: " + e.Message);
                }

            }

        }  // Sqlite_Query


        /// <summary>
        /// SQLite: Create a Database
        /// </summary>  
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{E9E996AC-7C81-4889-A306-065262CA840F}", Category = CATEGORY, Subject = "SQLite", Check = "Create", Parameters = "database_path,report_findings,save_success_to,save_error_to", LicKey = "General")]
        public void Sqlite_Create(IWorkflowActivity activity,
            Dictionary<string, ActionParam> modParams)
        {

            //--- Basic variables
            int implIndex = Extension.GetActionParamsIndex(activity, modParams);
            // Creates an empty database file at database_path. It takes a file path, not a
            // connection string, and opens no connection.
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implIndex].ActionParameters;

            //--- Parameters
            string pDatabasePath = Extension.GetParamResolved(P_DATABASE_PATH, actionParams, modParams);
            bool pReportFindings = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_FINDINGS, actionParams, modParams, false, "false"));
            string pErrorVariable = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            string pSuccessVariable = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();

            // Reset Variables
            if (!string.IsNullOrEmpty(pSuccessVariable))
            {
                // Resetting first means every early return leaves success at "false" unless
                // creation completes.
                Extension.SetVariable<string>(pSuccessVariable, "false");
            }

            if (!string.IsNullOrEmpty(pErrorVariable))
            {
                Extension.SetVariable<string>(pErrorVariable, "");
            }

            // An empty path reuses the message key of the connection-string check, with its own
            // English default text.
            if (string.IsNullOrEmpty(pDatabasePath))
            {
                Extension.HandleError(activity, implIndex, pSuccessVariable, pErrorVariable, pReportFindings, ZALVAVIA.Automator.Globals.I18N.AddWrapperWithDefault("i18n_txt_rpt_database_connection_string_empty", "Database path is empty."));
                return;
            }

            try
            {
                // SQLiteConnection.CreateFile writes a zero-byte file, and SQLite fills in the
                // database structure the first time the file is opened through a connection.
                SQLiteConnection.CreateFile(pDatabasePath);
            }
            catch(Exception e)
            {
                // The exception is passed along to HandleError together with the translatable
                // message.
                Extension.HandleError(activity, implIndex, pSuccessVariable, pErrorVariable, pReportFindings, ZALVAVIA.Automator.Globals.I18N.AddWrapperWithDefault("i18n_txt_rpt_database_error_creating_database", "Error creating the database."), e);
                return;
            }

            // Success becomes "true" only after CreateFile returned.
            if (!string.IsNullOrEmpty(pSuccessVariable))
            {
                Extension.SetVariable<string>(pSuccessVariable, "true");
            }

        }  // Sqlite_Create


        #endregion


        #region | Oracle Actions |


        /// <summary>
        /// Oracle: Execute a SQL command where rows are returned or retrieved.
        /// </summary>  
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{3B71680F-38B5-468F-B8B8-36217C7CED84}", Category = CATEGORY, Subject = "ORACLE", Check = "Select", Parameters = "connection_string,password,sql_query,save_result_to_file,save_result_to_variable,report_findings,save_success_to,keep_connection,use_existing_connection,use_scalar,use_new_connection_if_necessary,save_error_to", LicKey = "General")]
        public void Oracle_Query(IWorkflowActivity activity,
            Dictionary<string, ActionParam> modParams)
        {

            //--- Basic variables
            int implIndex = Extension.GetActionParamsIndex(activity, modParams);
            // Oracle select action. It has no command_timeout option, so its commands run with the
            // provider default.
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implIndex].ActionParameters;

            //--- Parameters
            string pServerString = Extension.GetParamResolved(P_CONNECTION_STRING, actionParams, modParams);
            // Substituted into a "{password}" token by Oracle_Connect.
            string pServerPassword = Extension.GetParamResolved(P_PASSWORD, actionParams, modParams);
            string pSqlQuery = Extension.GetParamResolved(P_SQL_QUERY, actionParams, modParams);
            string pResultFile = Extension.GetParamResolved(P_SAVE_TO_FILE, actionParams, modParams);
            string pResultVariable = Extension.GetParamResolved(P_SAVE_TO_VARIABLE, actionParams, modParams).Trim();
            bool pReportFindings = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_FINDINGS, actionParams, modParams, false, "false"));
            string pErrorVariable = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            string pSuccessVariable = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            bool pKeepConnection = Misc.BoolFromString(Extension.GetParamResolved(P_KEEP_CONNECTION, actionParams, modParams, false, "false"));
            bool pUseExisting = Misc.BoolFromString(Extension.GetParamResolved(P_USE_EXISTING, actionParams, modParams, false, "false"));
            bool pUseNewIfNecessary = Misc.BoolFromString(Extension.GetParamResolved(P_USE_NEW_IF_NECESSARY, actionParams, modParams, false, "false"));
            bool pUseScalar = Misc.BoolFromString(Extension.GetParamResolved(P_USE_SCALAR, actionParams, modParams, false, "false"));

            // No execution in modeling / activity test
            if (activity.IsTest)
            {
                // A test run returns before connecting.
                return;
            }

            // Get and connect to database
            Oracle.ManagedDataAccess.Client.OracleConnection conn = null;

            if (pUseExisting)
            {
                conn = _conn_ORACLE;
            }

            // A stored _conn_ORACLE is reused only with use_existing_connection. A new one is
            // opened when that flag is off, or when nothing is stored and the fallback flag is on.
            if (((conn == null) && pUseNewIfNecessary) || (!pUseExisting))
            {
                conn = Oracle_Connect(pServerString, pServerPassword);
            }

            // Test if connection is valid
            if (conn == null)
            {
                // On failure the finding carries the connection string, and the success and error
                // variables get fixed texts.
                if (pReportFindings)
                {
                    Extension.Finding(activity, implIndex, "Error connecting database", false, pServerString);
                }

                if (pSuccessVariable != "")
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

                if (pErrorVariable != "")
                {
                    Extension.SetVariable<string>(pErrorVariable, "Error connecting to database");
                }

                return;
            }
            else
            {

                // Success is "true" once connected; a failed query or an empty scalar result
                // lowers it below.
                if (pSuccessVariable != "")
                {
                    Extension.SetVariable<string>(pSuccessVariable, "true");
                }

            }

            // Execute query and save result either to a file or to a variable
            try
            {

                if (pUseScalar)
                {

                    // The scalar path runs the statement with a command built only for this call.
                    Oracle.ManagedDataAccess.Client.OracleCommand sqlCmd = new Oracle.ManagedDataAccess.Client.OracleCommand(pSqlQuery);
                    sqlCmd.Connection = conn;

                    // null means no row and sets success to "false". Any other value, DBNull
                    // included, is stored through ToString.
                    Object result = sqlCmd.ExecuteScalar();

                    if (result != null)
                    {

                        // Save Result to Variable
                        if (!string.IsNullOrEmpty(pResultVariable))
                        {
                            Extension.SetVariable<string>(pResultVariable, result.ToString());
                        }

                        if (!string.IsNullOrEmpty(pSuccessVariable))
                        {
                            Extension.SetVariable<string>(pSuccessVariable, "true");
                        }

                    }
                    else
                    {

                        if (!string.IsNullOrEmpty(pSuccessVariable))
                        {
                            Extension.SetVariable<string>(pSuccessVariable, "false");
                        }

                    } 

                }
                else
                {

                    // Execute Query
                    Oracle.ManagedDataAccess.Client.OracleDataAdapter dataAdapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(pSqlQuery, conn);
                    DataSet ds = new DataSet();
                    // Fill executes the statement once and places each result set in its own table
                    // for the XML below.
                    dataAdapter.Fill(ds);

                    // Convert to XML
                    string sXml = ds.GetXml();

                    // Save Result to Variable
                    if (!string.IsNullOrEmpty(pResultVariable))
                    {

                        // XML
                        Extension.SetVariable<string>(pResultVariable + "_", sXml);

                        // Pointer to XML
                        Extension.SetVariable<string>(pResultVariable + "_pointer", sXml);

                        // Variable
                        Extension.SetVariable<string>(pResultVariable, pResultVariable + "_pointer");

                    }

                    // Save Result to File
                    if (!string.IsNullOrEmpty(pResultFile))
                    {
                        // The XML is parsed again only so it can be saved to the file.
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(sXml);
                        xmlDoc.Save(pResultFile);
                    }

                }

            }
            catch (Exception e)
            {

                // This log entry leaves out the query text; the finding below still includes it.
                Logger.Error("Error retrieving or saving XML result from SQL query", e);

                if (pReportFindings)
                {
                    Extension.Finding(activity, implIndex, "Error executing command: ", false, pSqlQuery + " " + e.Message);
                }

                if (!string.IsNullOrEmpty(pSuccessVariable))
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

            }

            // Keep the connection alive or close it
            try
            {

                // All three Oracle actions share _conn_ORACLE, so a connection kept here can be
                // reused by the stored-procedure and update actions.
                if (pKeepConnection)
                {
                    _conn_ORACLE = conn;
                }
                else
                {
                    conn.Close();
                    conn.Dispose();
                    _conn_ORACLE = null;
                }

            }
            catch (Exception e)
            {

                // The bare close message goes to the error variable.
                Logger.Error("Error closing database", e);

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

            }

        }  // Oracle_Query


        /// <summary>
        /// Oracle: Execute a stored procedure.
        /// </summary>  
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{9A87E3C7-532C-46FC-980F-CB5AD5D11156}", Category = CATEGORY, Subject = "ORACLE", Check = "Call Stored Procedure", Parameters = "connection_string,password,procedure_name,save_result_to_file,save_result_to_variable,report_findings,save_success_to,keep_connection,use_existing_connection,use_new_connection_if_necessary,save_error_to,input_parameter,output_parameter,use_scalar", LicKey = "General")]
        public void Oracle_CallStoredProcedure(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {

            //--- Basic variables
            int implIndex = Extension.GetActionParamsIndex(activity, modParams);
            // Calls a stored procedure whose inputs and outputs are declared in action parameters
            // with keys starting with input_parameter or output_parameter. It then stores either
            // one scalar value, or an XML document holding every RefCursor result set plus the
            // other output values.
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implIndex].ActionParameters;

            //--- Parameters
            string pServerString = Extension.GetParamResolved(P_CONNECTION_STRING, actionParams, modParams);
            string pServerPassword = Extension.GetParamResolved(P_PASSWORD, actionParams, modParams);
            // The procedure name becomes the CommandText of a StoredProcedure command below.
            string pProcedureName = Extension.GetParamResolved(P_PROCEDURE_NAME, actionParams, modParams);
            string pResultFile = Extension.GetParamResolved(P_SAVE_TO_FILE, actionParams, modParams);
            string pResultVariable = Extension.GetParamResolved(P_SAVE_TO_VARIABLE, actionParams, modParams).Trim();
            bool pReportFindings = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_FINDINGS, actionParams, modParams, false, "false"));
            string pErrorVariable = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            string pSuccessVariable = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            bool pKeepConnection = Misc.BoolFromString(Extension.GetParamResolved(P_KEEP_CONNECTION, actionParams, modParams, false, "false"));
            bool pUseExisting = Misc.BoolFromString(Extension.GetParamResolved(P_USE_EXISTING, actionParams, modParams, false, "false"));
            bool pUseNewIfNecessary = Misc.BoolFromString(Extension.GetParamResolved(P_USE_NEW_IF_NECESSARY, actionParams, modParams, false, "false"));
            bool pUseScalar = Misc.BoolFromString(Extension.GetParamResolved(P_USE_SCALAR, actionParams, modParams, false, "false"));
            // outputParams records each output name with its type text, in declaration order. It
            // decides both how result tables are named and which output values are appended to the
            // XML.
            List<Tuple<string, string>> outputParams = new List<Tuple<string, string>>();


            // No execution in modeling / activity test
            if (activity.IsTest)
            {
                // A test run returns before connecting or parsing any parameter.
                return;
            }

            // Get and connect to database
            Oracle.ManagedDataAccess.Client.OracleConnection conn = null;

            if (pUseExisting)
            {
                conn = _conn_ORACLE;
            }

            // Same connection selection rule as the other Oracle actions.
            if (((conn == null) && pUseNewIfNecessary) || (!pUseExisting))
            {
                conn = Oracle_Connect(pServerString, pServerPassword);
            }

            // Test if connection is valid
            if (conn == null)
            {
                // A connection failure goes through Extension.HandleError here, rather than
                // through the separate Finding and SetVariable calls the query actions use.
                Extension.HandleError(activity, implIndex, pSuccessVariable, pErrorVariable, pReportFindings, ZALVAVIA.Automator.Globals.I18N.AddWrapperWithDefault("i18n_txt_rpt_database_error_connecting", "Error connecting to the database."));
                return;
            }
            else
            {

                // Success is "true" once connected, and is lowered only by a failing call or an
                // empty scalar result.
                if (pSuccessVariable != "")
                {
                    Extension.SetVariable<string>(pSuccessVariable, "true");
                }

            }

            // Execute query and save result either to a file or to a variable
            try
            {

                // With CommandType.StoredProcedure the CommandText is just the procedure name, and
                // arguments come only from parameters. OracleCommand binds parameters by position
                // unless BindByName is set, so the procedure receives them in the order
                // actionParams is enumerated, with inputs and outputs interleaved as their keys
                // appear.
                Oracle.ManagedDataAccess.Client.OracleCommand sqlCmd = new Oracle.ManagedDataAccess.Client.OracleCommand()
                {
                    Connection = conn,
                    CommandText = pProcedureName,
                    CommandType = CommandType.StoredProcedure
                };

                // Parse the input and output parameters
                foreach (var pair in actionParams)
                {

                    // Check if the key starts with the desired text
                    if (pair.Key.StartsWith(P_INPUT_PARAMETER))
                    {

                        // Parse the input parameters from the ActionParameter dictionary received from the workflow
                        string inputParam = Extension.GetParamResolved(pair.Key, actionParams, modParams);

                        // Check if provided parameter contains "=" and ";", if not skip parameter
                        if (inputParam.Contains("=") && inputParam.Contains(";"))
                        {

                            // Split Parameter at ";" first
                            string[] paramSplit = inputParam.Split(';');

                            // Split in 2 parts at "=" to get Parameter Name and Value
                            string inputType = paramSplit[0];
                            // Input text has the form "Type;name=value". For "Int32;p_id=42", the
                            // split at ';' gives "Int32" and "p_id=42", and the split at '=' gives
                            // the name "p_id" and the value "42". Only these parts are read, so
                            // "Varchar2;p_note=a=b" passes just "a" as the value.
                            string inputParamName = paramSplit[1].Split('=')[0];
                            // If the '=' appears only before the ';', as in "p_id=42;Int32", the
                            // second part has no '='. Index 1 then throws
                            // IndexOutOfRangeException, which reaches the catch below and sets
                            // success to "false".
                            string inputParamValue = paramSplit[1].Split('=')[1];

                            // Resolve input type string like "Int" to OracleDbType.Integer for correct adding
                            Oracle.ManagedDataAccess.Client.OracleDbType inputTypeResolved;
                            // Enum.TryParse is case-sensitive here, so the type must match an
                            // OracleDbType member name exactly, such as "Int32" or "Varchar2";
                            // "int32" fails. A numeric text also parses, as the enum's underlying
                            // value. The value itself is handed to the parameter as text and left
                            // to the provider to convert.
                            bool success = Enum.TryParse(inputType, out inputTypeResolved);

                            // If type is not valid, abort & set Error Message
                            if (!success)
                            {
                                // An unknown input type stops the action before the procedure
                                // runs, and the error text names the rejected type through
                                // string.Format.
                                Extension.HandleError(activity, implIndex, pSuccessVariable, pErrorVariable, pReportFindings, string.Format(ZALVAVIA.Automator.Globals.I18N.AddWrapperWithDefault("i18n_txt_rpt_database_invalid_input_type", "Invalid input type \"{0}\" provided."), inputType));
                                return;
                            }
                            else
                            {
                                // Add OracleDbParameter to Command
                                sqlCmd.Parameters.Add(inputParamName, inputTypeResolved).Value = inputParamValue;
                            }

                        }

                    }

                    // Check if the key starts with the desired text
                    if (pair.Key.StartsWith(P_OUTPUT_PARAMETER))
                    {

                        // Parse the output parameters from the ActionParameter dictionary received from the workflow
                        string outputParam = Extension.GetParamResolved(pair.Key, actionParams, modParams);

                        // Check if provided parameter contains ";", if not skip parameter
                        if (outputParam.Contains(";"))
                        {

                            // Split Parameter at ";" first
                            string[] paramSplit = outputParam.Split(';');

                            // Split in 2 parts to get Parameter Name and Value
                            string outputType = paramSplit[0];
                            // Output text has the form "Type;name", for example
                            // "RefCursor;c_orders" or "Int32;p_total". Anything after a second ';'
                            // is ignored.
                            string outputParamName = paramSplit[1];

                            // Resolve output type string like "Int" to OracleDbType.Integer for correct adding/declaration
                            Oracle.ManagedDataAccess.Client.OracleDbType outputTypeResolved;
                            // The same case-sensitive OracleDbType name matching as for inputs.
                            bool success = Enum.TryParse(outputType, out outputTypeResolved);

                            // If type is not valid, abort & set Error Message
                            if (!success)
                            {
                                // An invalid output type stops the action before execution, with
                                // the type passed as a message argument.
                                Extension.HandleError(activity, implIndex, pSuccessVariable, pErrorVariable, pReportFindings, ZALVAVIA.Automator.Globals.I18N.AddWrapperWithDefault("i18n_txt_rpt_database_invalid_output_type", "Invalid output type \"{0}\" provided.", new string[] { outputType }));
                                return;
                            }
                            else
                            {
                                // Save name and type for late output conversion
                                if (!outputParams.Exists(tuple => tuple.Item1 == outputParamName))
                                {
                                    // A name already recorded is not added to the list again,
                                    // although the command still receives another parameter with
                                    // that name.
                                    outputParams.Add(new Tuple<string, string>(outputParamName, outputType));
                                }

                                // Add OracleDbParameter to Command
                                sqlCmd.Parameters.Add(outputParamName, outputTypeResolved).Direction = ParameterDirection.Output;
                            }

                        }

                    }


                }


                // With use_scalar set, ExecuteScalar runs the procedure and only the first column
                // of its first row is stored. Output parameters are not written to any variable on
                // this path.
                if (pUseScalar)
                {

                    Object result = sqlCmd.ExecuteScalar();

                    // null leaves the result variable as it was and sets success to "false".
                    if (result != null)
                    {

                        // Save Result to Variable
                        if (!string.IsNullOrEmpty(pResultVariable))
                        {
                            Extension.SetVariable<string>(pResultVariable, result.ToString());
                        }

                        if (!string.IsNullOrEmpty(pSuccessVariable))
                        {
                            Extension.SetVariable<string>(pSuccessVariable, "true");
                        }

                    }
                    else
                    {

                        if (!string.IsNullOrEmpty(pSuccessVariable))
                        {
                            Extension.SetVariable<string>(pSuccessVariable, "false");
                        }

                    } 

                }
                else
                {

                    // Execute Proc
                    Oracle.ManagedDataAccess.Client.OracleDataAdapter dataAdapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(sqlCmd);
                    DataSet ds = new DataSet();
                    // Fill through an adapter wrapping sqlCmd executes the procedure once. Each
                    // RefCursor output comes back as one table, in the order the provider returns
                    // them.
                    dataAdapter.Fill(ds);

                    // Tables are renamed by counting RefCursor entries. With outputs
                    // "RefCursor;c_orders", "Int32;p_count", "RefCursor;c_items", table 0 becomes
                    // c_orders and table 1 becomes c_items. If fewer tables came back than
                    // RefCursor outputs, ds.Tables[k] throws and the catch reports the failure.
                    int refCursorCount = 0;
                    // Loop over saved output types and check for refcursor. If found set the datatables name from the saved tuple name.
                    foreach (var (pName, pType) in outputParams)
                    {
                        // The comparison is with the exact text as typed, which TryParse has
                        // already restricted to the member name "RefCursor" unless a number was
                        // given.
                        if (pType == "RefCursor")
                        {
                            ds.Tables[refCursorCount].TableName = pName;
                            refCursorCount++;
                        }
                    }

                    // Convert to XML
                    string sXml = ds.GetXml();

                    // Load XML and add other outputs to Document if provided
                    XmlDocument xmlDoc = new XmlDocument();
                    // Loading the XML into a document lets the non-cursor output values be added
                    // next to the table rows.
                    xmlDoc.LoadXml(sXml);

                    // Check if outputParamName from tuples exists in Sproc Command, and check if the type provided is not RefCursor.
                    // Add any non-RefCursor to the Xml Document.
                    foreach (var (pName, pType) in outputParams)
                    {
                        var outputParamName = pName;
                        var outputType = pType;

                        // Non-cursor outputs are read from the command after execution and passed
                        // to XmlHelper.Append with the root element, the parameter name and the
                        // value text, for example p_count and its number.
                        if (sqlCmd.Parameters.Contains(outputParamName) && (outputType != "RefCursor"))
                        {
                            XmlHelper.Append(xmlDoc, xmlDoc.DocumentElement, outputParamName, sqlCmd.Parameters[outputParamName].Value.ToString());
                        }
                    }

                    // Save Result to Variable
                    if (!string.IsNullOrEmpty(pResultVariable))
                    {
                        // This action stores the whole document in the result variable directly,
                        // not through the "_pointer" variables the query actions use.
                        Extension.SetVariable<string>(pResultVariable, xmlDoc.OuterXml);
                    }

                    if (!string.IsNullOrEmpty(pSuccessVariable))
                    {
                        Extension.SetVariable<string>(pSuccessVariable, "true");
                    }

                    // Save Result to File
                    if (!string.IsNullOrEmpty(pResultFile))
                    {
                        // The file is written after the variables, so a save failure leaves the
                        // variables set but turns success to "false" in the catch.
                        xmlDoc.Save(pResultFile);
                    }

                }

            }
            catch (Exception e)
            {

                Logger.Error("Error retrieving or saving XML result from SQL query", e);

                if (pReportFindings)
                {
                    // The finding names the procedure, because this action has no SQL text.
                    Extension.Finding(activity, implIndex, "Error executing command: ", false, pProcedureName + " " + e.Message);
                }

                if (!string.IsNullOrEmpty(pSuccessVariable))
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

            }

            // Keep the connection alive or close it
            try
            {

                // Keep-or-close runs after both the scalar and the XML paths, whether or not they
                // succeeded.
                if (pKeepConnection)
                {
                    _conn_ORACLE = conn;
                }
                else
                {
                    conn.Close();
                    conn.Dispose();
                    _conn_ORACLE = null;
                }

            }
            catch (Exception e)
            {

                // The error variable receives the bare close message.
                Logger.Error("Error closing database", e);

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

            }

        }  // Oracle_CallStoredProcedure


        /// <summary>
        /// Oracle: Execute a SQL command where no rows are returned or retrieved.
        /// </summary>  
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{897862EE-3381-45C1-94D5-709D1D8DC4CE}", Category = CATEGORY, Subject = "ORACLE", Check = "Query", Parameters = "connection_string,password,sql_query,save_result_to_variable,report_findings,save_success_to,keep_connection,use_existing_connection,use_new_connection_if_necessary,save_error_to", LicKey = "General")]
        public void Oracle_Update(IWorkflowActivity activity,
            Dictionary<string, ActionParam> modParams)
        {

            //--- Basic variables
            int implIndex = Extension.GetActionParamsIndex(activity, modParams);
            // Oracle non-query action. It stores the affected-row count, and it has neither a
            // timeout nor a scalar option.
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implIndex].ActionParameters;

            //--- Parameters
            string pServerString = Extension.GetParamResolved(P_CONNECTION_STRING, actionParams, modParams);
            // Used only if the connection string contains the "{password}" token.
            string pServerPassword = Extension.GetParamResolved(P_PASSWORD, actionParams, modParams);
            string pSqlQuery = Extension.GetParamResolved(P_SQL_QUERY, actionParams, modParams);
            string pResultVariable = Extension.GetParamResolved(P_SAVE_TO_VARIABLE, actionParams, modParams).Trim();
            bool pReportFindings = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_FINDINGS, actionParams, modParams, false, "false"));
            string pErrorVariable = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            string pSuccessVariable = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            bool pKeepConnection = Misc.BoolFromString(Extension.GetParamResolved(P_KEEP_CONNECTION, actionParams, modParams, false, "false"));
            bool pUseExisting = Misc.BoolFromString(Extension.GetParamResolved(P_USE_EXISTING, actionParams, modParams, false, "false"));
            bool pUseNewIfNecessary = Misc.BoolFromString(Extension.GetParamResolved(P_USE_NEW_IF_NECESSARY, actionParams, modParams, false, "false"));

            // No execution in modeling / activity test
            if (activity.IsTest)
            {
                // A test run returns before connecting.
                return;
            }

            // Get and connect to database
            Oracle.ManagedDataAccess.Client.OracleConnection conn = null;

            if (pUseExisting)
            {
                conn = _conn_ORACLE;
            }

            // A stored _conn_ORACLE is reused or a new connection opened by the shared rule.
            if (((conn == null) && pUseNewIfNecessary) || (!pUseExisting))
            {
                conn = Oracle_Connect(pServerString, pServerPassword);
            }

            // Test if connection is valid
            if (conn == null)
            {
                // On this path success is written only on failure; it is not set to "true" after
                // connecting.
                if (pReportFindings)
                {
                    Extension.Finding(activity, implIndex, "Error connecting database", false, pServerString);
                }

                if (pSuccessVariable != "")
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

                if (pErrorVariable != "")
                {
                    Extension.SetVariable<string>(pErrorVariable, "Error connecting to database");
                }

                return;
            }

            // Execute query and save result either to a file or to a variable
            try
            {

                // The statement is executed without parameters, exactly as resolved.
                Oracle.ManagedDataAccess.Client.OracleCommand sqlCmd = new Oracle.ManagedDataAccess.Client.OracleCommand(pSqlQuery);
                sqlCmd.Connection = conn;

                // ExecuteNonQuery gives the affected-row count, for example "5" for an UPDATE of
                // five rows, which is stored as text.
                int iCount = sqlCmd.ExecuteNonQuery();

                // Save result to variable
                if (!string.IsNullOrEmpty(pResultVariable))
                {
                    Extension.SetVariable<string>(pResultVariable, iCount.ToString());
                }

                if (!string.IsNullOrEmpty(pSuccessVariable))
                {
                    Extension.SetVariable<string>(pSuccessVariable, "true");
                }

            }
            catch (Exception e)
            {

                // The log entry includes the SQL text, and the finding adds the exception message.
                Logger.Error(handler => handler("Error executing SQL command: {0}", pSqlQuery), e);

                if (pReportFindings)
                {
                    Extension.Finding(activity, implIndex, "Error executing command: ", false, pSqlQuery + " " + e.Message);
                }

                if (!string.IsNullOrEmpty(pSuccessVariable))
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

            }

            // Keep the connection alive or close it
            try
            {

                // A kept connection replaces _conn_ORACLE; closing also clears it.
                if (pKeepConnection)
                {
                    _conn_ORACLE = conn;
                }
                else
                {
                    conn.Close();
                    conn.Dispose();
                    _conn_ORACLE = null;
                }

            }
            catch (Exception e)
            {

                // The close message overwrites any earlier error text.
                Logger.Error("Error closing database", e);

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

            }

        }  // Oracle_Update


        #endregion

        #region | PostgreSQL Actions |

        /// <summary>
        /// PostgreSQL: Execute a SQL command where rows are returned or retrieved.
        /// </summary>  
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{40789223-B6D3-4492-B373-617FBBA10D21}", Category = CATEGORY, Subject = "PostgreSQL", Check = "Select", Parameters = "connection_string,password,sql_query,save_result_to_file,save_result_to_variable,report_findings,save_success_to,keep_connection,use_existing_connection,use_scalar,use_new_connection_if_necessary,save_error_to", LicKey = "General")]
        public void PostgreSQL_Select(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {

            //--- Basic variables
            int implIndex = Extension.GetActionParamsIndex(activity, modParams);
            // PostgreSQL select action. It has no timeout option, and its connection is held in
            // _conn_PostgreSQL.
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implIndex].ActionParameters;

            //--- Parameters
            string pConnectionString = Extension.GetParamResolved(P_CONNECTION_STRING, actionParams, modParams);
            // Named pConnectionPassword here, but used the same way: only when the connection
            // string contains "{password}".
            string pConnectionPassword = Extension.GetParamResolved(P_PASSWORD, actionParams, modParams);
            string pSqlQuery = Extension.GetParamResolved(P_SQL_QUERY, actionParams, modParams);
            string pResultFile = Extension.GetParamResolved(P_SAVE_TO_FILE, actionParams, modParams);
            string pResultVariable = Extension.GetParamResolved(P_SAVE_TO_VARIABLE, actionParams, modParams).Trim();
            bool pReportFindings = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_FINDINGS, actionParams, modParams, false, "false"));
            string pErrorVariable = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            string pSuccessVariable = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            bool pKeepConnection = Misc.BoolFromString(Extension.GetParamResolved(P_KEEP_CONNECTION, actionParams, modParams, false, "false"));
            bool pUseExisting = Misc.BoolFromString(Extension.GetParamResolved(P_USE_EXISTING, actionParams, modParams, false, "false"));
            bool pUseNewIfNecessary = Misc.BoolFromString(Extension.GetParamResolved(P_USE_NEW_IF_NECESSARY, actionParams, modParams, false, "false"));
            bool pUseScalar = Misc.BoolFromString(Extension.GetParamResolved(P_USE_SCALAR, actionParams, modParams, false, "false"));

            // No execution in modeling / activity test
            if (activity.IsTest){
                // A test run returns before connecting.
                return;
            }

            // Get and connect to database
            Npgsql.NpgsqlConnection conn = null;

            if (pUseExisting){
                conn = _conn_PostgreSQL;
            }

            // The shared rule applies: reuse the stored connection with use_existing, and open a
            // new one when that flag is off or the fallback applies.
            if (((conn == null) && pUseNewIfNecessary) || (!pUseExisting))
            {
                conn = PostgreSQL_Connect(pConnectionString, pConnectionPassword);
            }

            // Test if connection is valid
            if (conn == null)
            {
                // On failure the finding gets the connection string, and the variables get fixed
                // failure texts.
                if (pReportFindings)
                {
                    Extension.Finding(activity, implIndex, "Error connecting database", false, pConnectionString);
                }

                if (pSuccessVariable != "")
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

                if (pErrorVariable != "")
                {
                    Extension.SetVariable<string>(pErrorVariable, "Error connecting to database");
                }

                return;
            }
            else
            {

                // Success is "true" once a connection exists.
                if (pSuccessVariable != "")
                {
                    Extension.SetVariable<string>(pSuccessVariable, "true");
                }

            }

            // Execute query and save result either to a file or to a variable
            try
            {

                if (pUseScalar)
                {

                    // The scalar path builds its own command and assigns the connection
                    // afterwards.
                    Npgsql.NpgsqlCommand sqlCmd = new Npgsql.NpgsqlCommand(pSqlQuery);
                    sqlCmd.Connection = conn;

                    // null means no row and sets success to "false". DBNull or any other value is
                    // stored as its ToString text.
                    Object result = sqlCmd.ExecuteScalar();

                    if (result != null)
                    {

                        // Save Result to Variable
                        if (!string.IsNullOrEmpty(pResultVariable))
                        {
                            Extension.SetVariable<string>(pResultVariable, result.ToString());
                        }

                        if (!string.IsNullOrEmpty(pSuccessVariable))
                        {
                            Extension.SetVariable<string>(pSuccessVariable, "true");
                        }

                    }
                    else
                    {

                        if (!string.IsNullOrEmpty(pSuccessVariable))
                        {
                            Extension.SetVariable<string>(pSuccessVariable, "false");
                        }

                    } 

                }
                else
                {

                    // Execute Query
                    Npgsql.NpgsqlDataAdapter dataAdapter = new Npgsql.NpgsqlDataAdapter(pSqlQuery, conn);
                    DataSet ds = new DataSet();
                    // Fill creates one table per result set, serialised below through the "_" and
                    // "_pointer" variables.
                    dataAdapter.Fill(ds);

                    // Convert to XML
                    string sXml = ds.GetXml();

                    // Save Result to Variable
                    if (!string.IsNullOrEmpty(pResultVariable))
                    {

                        // XML
                        Extension.SetVariable<string>(pResultVariable + "_", sXml);

                        // Pointer to XML
                        Extension.SetVariable<string>(pResultVariable + "_pointer", sXml);

                        // Variable
                        Extension.SetVariable<string>(pResultVariable, pResultVariable + "_pointer");

                    }

                    // Save Result to File
                    if (!string.IsNullOrEmpty(pResultFile))
                    {
                        // The file receives the same XML as the variables.
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(sXml);
                        xmlDoc.Save(pResultFile);
                    }

                }

            }
            catch (Exception e)
            {

                // The query text goes only into the finding, not into this log entry.
                Logger.Error("Error retrieving or saving XML result from SQL query", e);

                if (pReportFindings)
                {
                    Extension.Finding(activity, implIndex, "Error executing command: ", false, pSqlQuery + " " + e.Message);
                }

                if (!string.IsNullOrEmpty(pSuccessVariable))
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

            }

            // Keep the connection alive or close it
            try
            {

                // The connection is kept for the other PostgreSQL actions, or closed and the field
                // reset.
                if (pKeepConnection)
                {
                    _conn_PostgreSQL = conn;
                }
                else
                {
                    conn.Close();
                    conn.Dispose();
                    _conn_PostgreSQL = null;
                }

            }
            catch (Exception e)
            {

                // A close failure writes the bare message to the error variable.
                Logger.Error("Error closing database", e);

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

            }

        }  // PostgreSQL_Select

        /// <summary>
        /// PostgreSQL: Execute a SQL command where no rows are returned or retrieved.
        /// </summary>  
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{CE972598-EA6D-47CB-9B9E-EA0F4374DC92}", Category = CATEGORY, Subject = "PostgreSQL", Check = "Query", Parameters = "connection_string,password,sql_query,save_result_to_variable,report_findings,save_success_to,keep_connection,use_existing_connection,use_new_connection_if_necessary,save_error_to", LicKey = "General")]
        public void PostgreSQL_Query(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {

            //--- Basic variables
            int implIndex = Extension.GetActionParamsIndex(activity, modParams);
            // PostgreSQL non-query action. It stores the affected-row count.
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implIndex].ActionParameters;

            //--- Parameters
            string pConnectionString = Extension.GetParamResolved(P_CONNECTION_STRING, actionParams, modParams);
            // Substituted into a "{password}" token by PostgreSQL_Connect.
            string pConnectionPassword = Extension.GetParamResolved(P_PASSWORD, actionParams, modParams);
            string pSqlQuery = Extension.GetParamResolved(P_SQL_QUERY, actionParams, modParams);
            string pResultVariable = Extension.GetParamResolved(P_SAVE_TO_VARIABLE, actionParams, modParams).Trim();
            bool pReportFindings = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_FINDINGS, actionParams, modParams, false, "false"));
            string pErrorVariable = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            string pSuccessVariable = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            bool pKeepConnection = Misc.BoolFromString(Extension.GetParamResolved(P_KEEP_CONNECTION, actionParams, modParams, false, "false"));
            bool pUseExisting = Misc.BoolFromString(Extension.GetParamResolved(P_USE_EXISTING, actionParams, modParams, false, "false"));
            bool pUseNewIfNecessary = Misc.BoolFromString(Extension.GetParamResolved(P_USE_NEW_IF_NECESSARY, actionParams, modParams, false, "false"));

            // No execution in modeling / activity test
            if (activity.IsTest){
                // A modeling test run does nothing.
                return;
            }

            // Get and connect to database
            Npgsql.NpgsqlConnection conn = null;

            if (pUseExisting){
                conn = _conn_PostgreSQL;
            }

            // The same connection selection as PostgreSQL_Select, sharing _conn_PostgreSQL.
            if (((conn == null) && pUseNewIfNecessary) || (!pUseExisting))
            {
                conn = PostgreSQL_Connect(pConnectionString, pConnectionPassword);
            }

            // Test if connection is valid
            if (conn == null)
            {
                // Success is written only on failure here, not right after connecting.
                if (pReportFindings)
                {
                    Extension.Finding(activity, implIndex, "Error connecting database", false, pConnectionString);
                }

                if (pSuccessVariable != "")
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

                if (pErrorVariable != "")
                {
                    Extension.SetVariable<string>(pErrorVariable, "Error connecting to database");
                }

                return;
            }

            // Execute query and save result either to a file or to a variable
            try
            {

                // The statement runs without parameters, as resolved from sql_query.
                Npgsql.NpgsqlCommand sqlCmd = new Npgsql.NpgsqlCommand(pSqlQuery);
                sqlCmd.Connection = conn;

                // The integer from ExecuteNonQuery is stored as text in the result variable.
                int iCount = sqlCmd.ExecuteNonQuery();

                // Save result to variable
                if (!string.IsNullOrEmpty(pResultVariable))
                {
                    Extension.SetVariable<string>(pResultVariable, iCount.ToString());
                }

                if (!string.IsNullOrEmpty(pSuccessVariable))
                {
                    Extension.SetVariable<string>(pSuccessVariable, "true");
                }

            }
            catch (Exception e)
            {

                // The log entry includes the statement text.
                Logger.Error(handler => handler("Error executing SQL command: {0}", pSqlQuery), e);

                if (pReportFindings)
                {
                    Extension.Finding(activity, implIndex, "Error executing command: ", false, pSqlQuery + " " + e.Message);
                }

                if (!string.IsNullOrEmpty(pSuccessVariable))
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

            }

            // Keep the connection alive or close it
            try
            {

                // A kept connection replaces _conn_PostgreSQL; closing also clears it.
                if (pKeepConnection)
                {
                    _conn_PostgreSQL = conn;
                }
                else
                {
                    conn.Close();
                    conn.Dispose();
                    _conn_PostgreSQL = null;
                }

            }
            catch (Exception e)
            {

                // The error variable receives the bare close message.
                Logger.Error("Error closing database", e);

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

            }

        }  // PostgreSQL_Query

        /// <summary>
        /// PostgreSQL: Execute a stored procedure.
        /// </summary>  
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{C5CBF8E5-3AE4-47BD-8F0F-5991789B6EC1}", Category = CATEGORY, Subject = "PostgreSQL", Check = "Call Stored Procedure", Parameters = "connection_string,password,procedure_name,save_result_to_file,save_result_to_variable,report_findings,save_success_to,keep_connection,use_existing_connection,use_new_connection_if_necessary,save_error_to,input_parameter,output_parameter,use_scalar", LicKey = "General")]
        public void PostgreSQL_CallStoredProcedure(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {

            //--- Basic variables
            int implIndex = Extension.GetActionParamsIndex(activity, modParams);
            // PostgreSQL version of the stored-procedure action. It declares inputs and outputs
            // through prefixed keys, as the Oracle version does, but converts input values to
            // typed objects before adding them.
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implIndex].ActionParameters;

            //--- Parameters
            string pServerString = Extension.GetParamResolved(P_CONNECTION_STRING, actionParams, modParams);
            string pServerPassword = Extension.GetParamResolved(P_PASSWORD, actionParams, modParams);
            string pProcedureName = Extension.GetParamResolved(P_PROCEDURE_NAME, actionParams, modParams);
            string pResultFile = Extension.GetParamResolved(P_SAVE_TO_FILE, actionParams, modParams);
            string pResultVariable = Extension.GetParamResolved(P_SAVE_TO_VARIABLE, actionParams, modParams).Trim();
            bool pReportFindings = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_FINDINGS, actionParams, modParams, false, "false"));
            string pErrorVariable = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            string pSuccessVariable = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            bool pKeepConnection = Misc.BoolFromString(Extension.GetParamResolved(P_KEEP_CONNECTION, actionParams, modParams, false, "false"));
            bool pUseExisting = Misc.BoolFromString(Extension.GetParamResolved(P_USE_EXISTING, actionParams, modParams, false, "false"));
            bool pUseNewIfNecessary = Misc.BoolFromString(Extension.GetParamResolved(P_USE_NEW_IF_NECESSARY, actionParams, modParams, false, "false"));
            bool pUseScalar = Misc.BoolFromString(Extension.GetParamResolved(P_USE_SCALAR, actionParams, modParams, false, "false"));
            // Records output names and type texts in declaration order, used for naming RefCursor
            // tables and for appending other outputs.
            List<Tuple<string, string>> outputParams = new List<Tuple<string, string>>();


            // No execution in modeling / activity test
            if (activity.IsTest){
                // A test run returns before connecting or parsing any parameter.
                return;
            }

            // Get and connect to database
            Npgsql.NpgsqlConnection conn = null;

            if (pUseExisting){
                conn = _conn_PostgreSQL;
            }

            // The shared connection selection rule, using _conn_PostgreSQL.
            if (((conn == null) && pUseNewIfNecessary) || (!pUseExisting))
            {
                conn = PostgreSQL_Connect(pServerString, pServerPassword);
            }

            // Test if connection is valid
            if (conn == null)
            {
                // A connection failure is reported through HandleError with a translatable
                // message.
                Extension.HandleError(activity, implIndex, pSuccessVariable, pErrorVariable, pReportFindings, ZALVAVIA.Automator.Globals.I18N.AddWrapperWithDefault("i18n_txt_rpt_database_error_connecting", "Error connecting to the database."));
                return;
            }
            else
            {

                // Success is "true" once connected, and is lowered only by a failing call or an
                // empty scalar result.
                if (pSuccessVariable != "")
                {
                    Extension.SetVariable<string>(pSuccessVariable, "true");
                }

            }

            // Execute query and save result either to a file or to a variable
            try
            {

                // The command is set up as a stored-procedure call; its parameters are added while
                // the action parameters are walked below.
                Npgsql.NpgsqlCommand sqlCmd = new Npgsql.NpgsqlCommand()
                {
                    Connection = conn,
                    CommandText = pProcedureName,
                    CommandType = CommandType.StoredProcedure
                };

                // Parse the input and output parameters
                foreach (var pair in actionParams)
                {

                    // Check if the key starts with the desired text
                    if (pair.Key.StartsWith(P_INPUT_PARAMETER))
                    {

                        // Parse the input parameters from the ActionParameter dictionary received from the workflow
                        string inputParam = Extension.GetParamResolved(pair.Key, actionParams, modParams);

                        // Check if provided parameter contains "=" and ";", if not skip parameter
                        if (inputParam.Contains("=") && inputParam.Contains(";"))
                        {

                            // Split Parameter at ";" first
                            string[] paramSplit = inputParam.Split(';');

                            // Split in 2 parts at "=" to get Parameter Name and Value
                            string inputType = paramSplit[0];
                            // Input text has the form "Type;name=value". For "Integer;p_id=42",
                            // the type is "Integer", the name "p_id" and the value "42". Only the
                            // first '=' part after the name is read, so "Text;p_note=a=b" passes
                            // just "a".
                            string inputParamName = paramSplit[1].Split('=')[0];
                            // If the '=' appears only before the ';', the second part has no '=',
                            // and index 1 throws. That exception reaches the catch and sets
                            // success to "false".
                            string inputParamValue = paramSplit[1].Split('=')[1];

                            // Resolve input type string like "Integer" to NpgsqlDbType.Integer for correct adding
                            NpgsqlTypes.NpgsqlDbType inputTypeResolved;
                            // Enum.TryParse is case-sensitive here, so "Integer" or "Timestamp"
                            // must match NpgsqlDbType member names exactly; "integer" fails. A
                            // numeric text also parses, as the underlying value.
                            bool success = Enum.TryParse(inputType, out inputTypeResolved);

                            // If type is not valid, abort & set Error Message
                            if (!success)
                            {
                                // An unknown type stops the action before execution, and the
                                // rejected text is passed as a message argument.
                                Extension.HandleError(activity, implIndex, pSuccessVariable, pErrorVariable, pReportFindings, ZALVAVIA.Automator.Globals.I18N.AddWrapperWithDefault("i18n_txt_rpt_database_invalid_input_type", "Invalid input type \"{0}\" provided. Allowed types: Integer, Smallint, Bigint, Real, Double, Numeric, Date, Timestamp.", new string[] { inputType } ));
                                return;
                            }
                            else
                            {

                                // Add dynamic Parameter to Command, because not every type uses Value, some use NpgsqlValue.
                                AddConvertedNpgsqlParameter(sqlCmd, inputParamName, inputParamValue, inputTypeResolved);

                            }

                        }

                    }

                    // Check if the key starts with the desired text
                    if (pair.Key.StartsWith(P_OUTPUT_PARAMETER))
                    {

                        // Parse the output parameters from the ActionParameter dictionary received from the workflow
                        string outputParam = Extension.GetParamResolved(pair.Key, actionParams, modParams);

                        // Check if provided parameter contains ";", if not skip parameter
                        if (outputParam.Contains(";"))
                        {

                            // Split Parameter at ";" first
                            string[] paramSplit = outputParam.Split(';');

                            // Split in 2 parts to get Parameter Name and Value
                            string outputType = paramSplit[0];
                            // Output uses the same "Type;name" form as the Oracle action.
                            // "Refcursor" is the NpgsqlDbType member name, and it is the
                            // text compared below.
                            string outputParamName = paramSplit[1];

                            // Resolve output type string like "Integer" to NpgsqlDbType.Integer for correct adding/declaration
                            NpgsqlTypes.NpgsqlDbType outputTypeResolved;
                            // The same case-sensitive NpgsqlDbType name matching as for inputs,
                            // for example "Refcursor" or "Integer".
                            bool success = Enum.TryParse(outputType, out outputTypeResolved);

                            // If type is not valid, abort & set Error Message
                            if (!success)
                            {
                                // An invalid output type stops the action before the procedure
                                // runs.
                                Extension.HandleError(activity, implIndex, pSuccessVariable, pErrorVariable, pReportFindings, ZALVAVIA.Automator.Globals.I18N.AddWrapperWithDefault("i18n_txt_rpt_database_invalid_output_type", "Invalid output type \"{0}\" provided.", new string[] { outputType } ));
                                return;
                            }
                            else
                            {

                                // Save name and type for late output conversion
                                if (!outputParams.Exists(tuple => tuple.Item1 == outputParamName))
                                {
                                    // A duplicate name is recorded only once, although the command
                                    // still receives another parameter with that name.
                                    outputParams.Add(new Tuple<string, string>(outputParamName, outputType));
                                }

                                // Add output NpgsqlParameter to Command
                                sqlCmd.Parameters.Add(outputParamName, outputTypeResolved).Direction = ParameterDirection.Output;
                            }

                        }

                    }


                }


                // With use_scalar set, only the first column of the first row is stored, and
                // output parameters are not written to any variable.
                if (pUseScalar)
                {

                    Object result = sqlCmd.ExecuteScalar();

                    // null means no row, which leaves the result variable unchanged and sets
                    // success to "false".
                    if (result != null)
                    {

                        // Save Result to Variable
                        if (!string.IsNullOrEmpty(pResultVariable))
                        {
                            Extension.SetVariable<string>(pResultVariable, result.ToString());
                        }

                        if (!string.IsNullOrEmpty(pSuccessVariable))
                        {
                            Extension.SetVariable<string>(pSuccessVariable, "true");
                        }

                    }
                    else
                    {

                        if (!string.IsNullOrEmpty(pSuccessVariable))
                        {
                            Extension.SetVariable<string>(pSuccessVariable, "false");
                        }

                    } 

                }
                else
                {

                    // Execute Proc
                    Npgsql.NpgsqlDataAdapter dataAdapter = new Npgsql.NpgsqlDataAdapter(sqlCmd);
                    DataSet ds = new DataSet();
                    // Fill runs the procedure once through an adapter wrapping sqlCmd and places
                    // its result sets in tables.
                    dataAdapter.Fill(ds);

                    // Tables are named in RefCursor declaration order, the same way as in the
                    // Oracle action. A table is renamed only when the recorded type text is
                    // exactly "Refcursor".
                    int refCursorCount = 0;
                    // Loop over saved output types and check for refcursor. If found set the datatables name from the saved tuple name.
                    foreach (var (pName, pType) in outputParams)
                    {
                        // For example, with outputs "Refcursor;c_orders", "Integer;p_count",
                        // "Refcursor;c_items", table 0 becomes c_orders and table 1 becomes
                        // c_items. If fewer tables came back, ds.Tables[k] throws and the catch
                        // reports it.
                        if (pType == "Refcursor")
                        {
                            ds.Tables[refCursorCount].TableName = pName;
                            refCursorCount++;
                        }
                    }

                    // Convert to XML
                    string sXml = ds.GetXml();

                    // Load XML and add other outputs to Document if provided
                    XmlDocument xmlDoc = new XmlDocument();
                    // The document gives the non-cursor output values a place next to the table
                    // rows.
                    xmlDoc.LoadXml(sXml);

                    // Check if outputParamName from tuples exists in Sproc Command, and check if the type provided is not RefCursor.
                    // Add any non-RefCursor to the Xml Document.
                    foreach (var (pName, pType) in outputParams)
                    {
                        string outputParamName = pName;
                        string outputType = pType;

                        // Values of non-cursor outputs are read from the command after execution
                        // and passed to XmlHelper.Append with the root element and the parameter
                        // name.
                        if (sqlCmd.Parameters.Contains(outputParamName) && outputType != "Refcursor")
                        {
                            XmlHelper.Append(xmlDoc, xmlDoc.DocumentElement, outputParamName, sqlCmd.Parameters[outputParamName].Value.ToString());
                        }
                    }


                    // Save Result to Variable
                    if (!string.IsNullOrEmpty(pResultVariable))
                    {
                        // The full document goes straight into the result variable, without the
                        // "_pointer" variables of the select actions.
                        Extension.SetVariable<string>(pResultVariable, xmlDoc.OuterXml);
                    }

                    if (!string.IsNullOrEmpty(pSuccessVariable))
                    {
                        Extension.SetVariable<string>(pSuccessVariable, "true");
                    }

                    // Save Result to File
                    if (!string.IsNullOrEmpty(pResultFile))
                    {
                        // The file is saved after the variables are set, so a save error leaves
                        // them set while success becomes "false".
                        xmlDoc.Save(pResultFile);
                    }

                }

            }
            catch (Exception e)
            {

                Logger.Error("Error retrieving or saving XML result from SQL query", e);

                if (pReportFindings)
                {
                    // The finding names the procedure together with the exception message.
                    Extension.Finding(activity, implIndex, "Error executing command: ", false, pProcedureName + " " + e.Message);
                }

                if (!string.IsNullOrEmpty(pSuccessVariable))
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

            }

            // Keep the connection alive or close it
            try
            {

                // Keep-or-close runs for both the scalar and the XML paths.
                if (pKeepConnection)
                {
                    _conn_PostgreSQL = conn;
                }
                else
                {
                    conn.Close();
                    conn.Dispose();
                    _conn_PostgreSQL = null;
                }

            }
            catch (Exception e)
            {

                // The bare close message is stored in the error variable.
                Logger.Error("Error closing database", e);

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

            }

        }  // PostgreSQL_CallStoredProcedure

        #endregion

        #region | ZALVAVIA.Data


        /// <summary>
        /// Execute a SQL command where no rows are returned or retrieved.
        /// </summary>  
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{9068A65B-0D54-48DA-986E-B0FA2C2705E1}", Category = CATEGORY, Subject = ZALVAVIA_DATA_SUBJECT, Check = "Query", Parameters = "connection_string,password,sql_query,save_result_to_variable,report_findings,save_success_to,keep_connection,use_existing_connection,use_new_connection_if_necessary,save_error_to,command_timeout,provider", LicKey = "General")]
        public void ZalvaviaData_Query(IWorkflowActivity activity,
            Dictionary<string, ActionParam> modParams)
        {

            //--- Basic variables
            int implIndex = Extension.GetActionParamsIndex(activity, modParams);
            // Non-query action on the DbConnector wrapper. The provider parameter picks the
            // database provider, so this single action works with whatever providers DbConnector
            // accepts.
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implIndex].ActionParameters;

            //--- Parameters
            string pServerString = Extension.GetParamResolved(P_CONNECTION_STRING, actionParams, modParams);
            string pServerPassword = Extension.GetParamResolved(P_PASSWORD, actionParams, modParams);
            string pSqlQuery = Extension.GetParamResolved(P_SQL_QUERY, actionParams, modParams);
            string pResultVariable = Extension.GetParamResolved(P_SAVE_TO_VARIABLE, actionParams, modParams).Trim();
            bool pReportFindings = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_FINDINGS, actionParams, modParams, false, "false"));
            string pSuccessVariable = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            string pErrorVariable = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            bool pKeepConnection = Misc.BoolFromString(Extension.GetParamResolved(P_KEEP_CONNECTION, actionParams, modParams, false, "false"));
            bool pUseExisting = Misc.BoolFromString(Extension.GetParamResolved(P_USE_EXISTING, actionParams, modParams, false, "false"));
            bool pUseNewIfNecessary = Misc.BoolFromString(Extension.GetParamResolved(P_USE_NEW_IF_NECESSARY, actionParams, modParams, false, "false"));
            string pCommandTimeout = Extension.GetParamResolved(P_COMMAND_TIMEOUT, actionParams, modParams).Trim();
            // The provider text is the value Connect uses as both the name and the provider name
            // of the connection settings, for example "System.Data.SqlClient". It is trimmed here.
            string pProvider = Extension.GetParamResolved(P_PROVIDER, actionParams, modParams).Trim();

            // -1 leaves the DbConnector default in place. A failed parse is reset from TryParse's
            // 0 back to -1, so "3000000000" or "abc" changes nothing, while "60" sets 60.
            int iCommandTimout = -1;
            if (Misc.IsNumeric(pCommandTimeout))
            {
                if (!Int32.TryParse(pCommandTimeout, out iCommandTimout))
                {
                    iCommandTimout = -1;
                }
            }

            // No execution in modeling / activity test
            if (activity.IsTest)
            {
                // A test run returns before anything is built.
                return;
            }

            // Get and connect to database
            DbConnector conn = null;

            if (pUseExisting)
            {
                conn = _connection;
            }

            // The same selection rule as the typed actions, using the _connection field.
            if (((conn == null) && pUseNewIfNecessary) || (!pUseExisting))
            {
                // Connect returns null only when building the DbConnector or filling the password
                // throws, and null leads into the error branch below.
                conn = Connect(pServerString, pServerPassword, pProvider);
            }

            // Test if connection is valid
            if (conn == null)
            {
                // Success is not set to "true" on connecting here; it is written only after the
                // command.
                if (pReportFindings)
                {
                    Extension.Finding(activity, implIndex, "Error connecting database", false, pServerString);
                }
                if (pSuccessVariable != "")
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

                if (pErrorVariable != "")
                {
                    Extension.SetVariable<string>(pErrorVariable, "Error connecting to database");
                }

                return;
            }

            // Execute query and save result either to a file or to a variable
            try
            {

                // The timeout is set on the DbConnector object itself, so when that object is
                // kept, the value stays set for later actions that reuse it.
                if (iCommandTimout != -1)
                {
                    conn.CommandTimeout = iCommandTimout;
                }

                // The integer returned by ExecuteCommand is stored as text.
                int iResult = conn.ExecuteCommand(pSqlQuery);
                
                // Save result to variable
                if (!string.IsNullOrEmpty(pResultVariable))
                {
                    Extension.SetVariable<string>(pResultVariable, iResult.ToString());
                }

                if (!string.IsNullOrEmpty(pSuccessVariable))
                {
                    Extension.SetVariable<string>(pSuccessVariable, "true");
                }

            }
            catch (Exception e)
            {

                // The SQL text is logged with the exception.
                Logger.Error(handler => handler("Error executing SQL command: {0}", pSqlQuery), e);

                if (pReportFindings)
                {
                    Extension.Finding(activity, implIndex, "Error executing command: ", false, pSqlQuery + " " + e.Message);
                }

                if (!string.IsNullOrEmpty(pSuccessVariable))
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

            }

            // Keep the connection alive or close it
            try
            {

                // DbConnector is only disposed, not closed first. Keeping stores it in _connection
                // for the next DbConnector action.
                if (pKeepConnection)
                {
                    _connection = conn;
                }
                else
                {
                    conn.Dispose();
                    _connection = null;
                }

            }
            catch (Exception e)
            {

                // A dispose failure writes the bare message to the error variable.
                Logger.Error("Error closing database", e);

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

            }

        }  // ZalvaviaData_Query


        /// <summary>
        /// Execute a SQL command where rows are returned or retrieved.
        /// </summary>  
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{D6414D3A-AECF-4C5B-95B8-850666AF6973}", Category = CATEGORY, Subject = ZALVAVIA_DATA_SUBJECT, Check = "Select", Parameters = "connection_string,password,sql_query,save_result_to_file,save_result_to_variable,report_findings,save_success_to,keep_connection,use_existing_connection,use_scalar,use_new_connection_if_necessary,save_error_to,provider", LicKey = "General")]
        public void ZalvaviaData_Select(IWorkflowActivity activity,
            Dictionary<string, ActionParam> modParams)
        {

            //--- Basic variables
            int implIndex = Extension.GetActionParamsIndex(activity, modParams);
            // Select action on the DbConnector wrapper. It returns either one scalar value or the
            // table as DataSet XML, and it has no timeout option.
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implIndex].ActionParameters;

            //--- Parameters
            string pServerString = Extension.GetParamResolved(P_CONNECTION_STRING, actionParams, modParams);
            string pServerPassword = Extension.GetParamResolved(P_PASSWORD, actionParams, modParams);
            string pSqlQuery = Extension.GetParamResolved(P_SQL_QUERY, actionParams, modParams);
            string pResultFile = Extension.GetParamResolved(P_SAVE_TO_FILE, actionParams, modParams);
            string pResultVariable = Extension.GetParamResolved(P_SAVE_TO_VARIABLE, actionParams, modParams).Trim();
            bool pReportFindings = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_FINDINGS, actionParams, modParams, false, "false"));
            string pErrorVariable = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            string pSuccessVariable = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            bool pKeepConnection = Misc.BoolFromString(Extension.GetParamResolved(P_KEEP_CONNECTION, actionParams, modParams, false, "false"));
            bool pUseExisting = Misc.BoolFromString(Extension.GetParamResolved(P_USE_EXISTING, actionParams, modParams, false, "false"));
            bool pUseNewIfNecessary = Misc.BoolFromString(Extension.GetParamResolved(P_USE_NEW_IF_NECESSARY, actionParams, modParams, false, "false"));
            bool pUseScalar = Misc.BoolFromString(Extension.GetParamResolved(P_USE_SCALAR, actionParams, modParams, false, "false"));
            // Unlike in ZalvaviaData_Query, the provider text is passed to Connect without
            // trimming.
            string pProvider = Extension.GetParamResolved(P_PROVIDER, actionParams, modParams);

            // No execution in modeling / activity test
            if (activity.IsTest)
            {
                // A test run returns before connecting.
                return;
            }

            // Get and connect to database
            DbConnector conn = null;

            if (pUseExisting)
            {
                conn = _connection;
            }

            // The shared connection selection rule, using _connection.
            if (((conn == null) && pUseNewIfNecessary) || (!pUseExisting))
            {
                conn = Connect(pServerString, pServerPassword, pProvider);
            }

            // Test if connection is valid
            if (conn == null)
            {
                // On failure the finding gets the connection string, and the variables get fixed
                // failure texts.
                if (pReportFindings)
                {
                    Extension.Finding(activity, implIndex, "Error connecting database", false, pServerString);
                }

                if (pSuccessVariable != "")
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

                if (pErrorVariable != "")
                {
                    Extension.SetVariable<string>(pErrorVariable, "Error connecting to database");
                }

                return;
            }
            else
            {

                // Success is "true" once a DbConnector exists.
                if (pSuccessVariable != "")
                {
                    Extension.SetVariable<string>(pSuccessVariable, "true");
                }

            }

            //--- Execute query and save result either to a file or to a variable
            try
            {

                if (pUseScalar)
                {

                    // A null result sets success to "false"; any other object is stored through
                    // ToString.
                    Object result = conn.GetScalarValue(pSqlQuery);

                    if (result != null)
                    {

                        // Save Result to Variable
                        if (!string.IsNullOrEmpty(pResultVariable))
                        {
                            Extension.SetVariable<string>(pResultVariable, result.ToString());
                        }

                        if (!string.IsNullOrEmpty(pSuccessVariable))
                        {
                            Extension.SetVariable<string>(pSuccessVariable, "true");
                        }

                    }
                    else
                    {

                        if (!string.IsNullOrEmpty(pSuccessVariable))
                        {
                            Extension.SetVariable<string>(pSuccessVariable, "false");
                        }
                    }

                }
                else
                {

                    // GetDataTable returns one table, and its XML is taken from the DataSet that
                    // owns it, so the XML covers every table in that DataSet. If the table belongs
                    // to no DataSet, DataSet is null and the exception goes to the catch.
                    DataTable result = conn.GetDataTable(pSqlQuery);

                    // Convert to XML
                    string sXml = result.DataSet.GetXml();

                    // Save Result to Variable
                    if (!string.IsNullOrEmpty(pResultVariable))
                    {

                        // XML
                        Extension.SetVariable<string>(pResultVariable + "_", sXml);

                        // Pointer to XML
                        Extension.SetVariable<string>(pResultVariable + "_pointer", sXml);

                        // Variable
                        Extension.SetVariable<string>(pResultVariable, pResultVariable + "_pointer");

                    }

                    // Save Result to File
                    if (!string.IsNullOrEmpty(pResultFile))
                    {

                        // The XML is reloaded only so that it can be saved to the file.
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(sXml);
                        xmlDoc.Save(pResultFile);

                    }

                }

            }
            catch (Exception e)
            {

                // The query text appears in the finding but not in this log entry.
                Logger.Error("Error retrieving or saving XML result from SQL query", e);

                if (pReportFindings)
                {
                    Extension.Finding(activity, implIndex, "Error executing command: ", false, pSqlQuery + " " + e.Message);
                }

                if (!string.IsNullOrEmpty(pSuccessVariable))
                {
                    Extension.SetVariable<string>(pSuccessVariable, "false");
                }

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

            }

            //--- Keep the connection alive or close it
            try
            {

                // Keep stores the DbConnector in _connection; otherwise it is disposed and the
                // field cleared.
                if (pKeepConnection)
                {
                    _connection = conn;
                }
                else
                {
                    conn.Dispose();
                    _connection = null;
                }

            }
            catch (Exception e)
            {

                // The bare message is written to the error variable.
                Logger.Error("Error closing database", e);

                if (!string.IsNullOrEmpty(pErrorVariable))
                {
                    Extension.SetVariable<string>(pErrorVariable, e.Message);
                }

            }

        }  // ZalvaviaData_Select

        
        /// <summary>
        /// Builds a DbConnector from connection settings whose name and provider name are both the
        /// provider text: provider "Npgsql" gives the name "Npgsql" and the ProviderName "Npgsql".
        /// Any exception while filling the password or constructing the DbConnector is logged with
        /// the unsubstituted string and turned into null.
        /// </summary>
        private DbConnector Connect(string connectionString, string password, string provider)
        {

            try
            {

                string _connectionString = connectionString;
                // The same "{password}" substitution as the typed connect helpers: the token is
                // replaced only when it is present, with the result of DecryptPassword.
                if (_connectionString.Contains("{password}"))
                {
                    _connectionString = _connectionString.Replace("{password}", DecryptPassword(password));
                }

                DbConnector connection = new DbConnector(new ConnectionStringSettings(provider, _connectionString, provider));

                return connection;

            }
            catch (Exception e)
            {
                Logger.Error(handler => handler("Error connecting database: {0}", connectionString), e);
                return null;
            }

        }


        #endregion

    }

}

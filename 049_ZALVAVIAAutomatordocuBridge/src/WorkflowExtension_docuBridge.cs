/*
 * Provides the shared state and helpers behind every workflow action of this extension: the
 * parameter-key constants, a connector created once per instance, and two caches of open
 * connections keyed by base address and user, one for user-mode logons and one for service-mode
 * logons. An Initialize method has to run first. It builds the Extension helper that every action
 * uses for parameters, variables and errors, and the connector that Connect needs. A typical
 * action resolves its parameters, calls Connect, stores the returned connection in DoB and then
 * calls the remote API, using SetError and ResetErrors to report results. The cleanup actions,
 * Dispose and the Close Connections action all end in the private CloseConnections, which disposes
 * every cached connection and empties both caches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Xml;
using ZALVAVIA.Automator.Globals;
using Common.Logging;

namespace ZALVAVIA.Automator.docuBridge
{
    public partial class WorkflowExtension_docuBridge : IDisposable
    {
        // services
        private const string SUBJECT_SYSTEM = "System";
        /// <summary>
        /// Subject labels referenced by export attributes of actions in the other partial files of
        /// this class.
        /// </summary>
        private const string SUBJECT_USER_MANAGEMENT = "User Management";

        // actions
        private const string CATEGORY = "docuBridge";

        /// <summary>
        /// Second category; it has its own Initialize and Cleanup pair. Both categories share one
        /// connector and one pair of connection caches, so cleanup in either category closes
        /// connections opened by actions of the other.
        /// </summary>
        private const string CATEGORY_FOUNDATION = "Foundation";

        #region license key uids

        /// <summary>
        /// License key id repeated in every export attribute of this class.
        /// </summary>
        private const string LICKEY = "General";

        #endregion license key uids

        #region common parameter key uids

        /// <summary>
        /// Keys read by the Connect overload that takes parameter dictionaries. Together with
        /// P_FOUNDATION_URL they are the five inputs of a connection: user, password, user-mode
        /// flag, new-connection flag and base-address override.
        /// </summary>
        private const string P_DB_USER = "docubridge_user";
        private const string P_DB_PW = "docubridge_password";
        private const string P_DB_USER_LOGON = "docubridge_user_mode_connection";
        private const string P_DB_NEW_CONNECTION = "docubridge_use_new_connection";

        /// <summary>
        /// Reporting keys shared by nearly all actions. save_error_to names a variable for the
        /// message, save_errorcode_to names one for the i18n key of the message, and
        /// save_success_to names one that is set to False at the start and to True on success.
        /// </summary>
        private const string P_REPORT_ERROR = "report_error";
        private const string P_SAVE_ERROR_TO = "save_error_to";
        private const string P_SAVE_ERRORCODE_TO = "save_errorcode_to";
        private const string P_SAVE_SUCCESS_TO = "save_success_to";

        /// <summary>
        /// Keys for result output, progress text and the base address override, which becomes part
        /// of the connection cache key.
        /// </summary>
        private const string P_SAVE_RESULT_TO = "save_result_to";
        private const string P_PROGRESS_TEXT = "progress_text";
        private const string P_FOUNDATION_URL = "foundation_url";

        /// <summary>
        /// User lookup inputs used by the user-management actions in other partial files.
        /// </summary>
        private const string P_USER_NAME = "user_name";
        private const string P_USER_ID = "user_id";

        /// <summary>
        /// Comma-joined list advertised as CommonParams. ExecuteCustomProcedure and Publish also
        /// skip every action parameter whose key appears in this text according to string.Contains.
        /// That is a substring test, so a key such as "progress" is skipped as well as
        /// "progress_text".
        /// </summary>
        private const string P_COMMON_PARAMS = P_DB_USER + "," +
                                               P_DB_PW + "," +
                                               P_REPORT_ERROR + "," +
                                               P_SAVE_ERROR_TO + "," +
                                               P_SAVE_ERRORCODE_TO + "," +
                                               P_SAVE_SUCCESS_TO + "," +
                                               P_DB_USER_LOGON + "," +
                                               P_PROGRESS_TEXT + "," +
                                               P_DB_NEW_CONNECTION + "," +
                                               P_FOUNDATION_URL;

        /// <summary>
        /// Reduced common list for actions that always connect without user auto-detection; it
        /// leaves out the user, password and user-mode keys.
        /// </summary>
        private const string P_COMMON_PARAMS_AS_SERVICE = P_DB_NEW_CONNECTION + "," +
                                                          P_REPORT_ERROR + "," +
                                                          P_SAVE_ERROR_TO + "," +
                                                          P_PROGRESS_TEXT + "," +
                                                          P_SAVE_SUCCESS_TO;

        #endregion common parameter key uids

        #region DI imports

        /// <summary>
        /// MEF fills both imported fields during composition, before any exported method can run.
        /// Initialize passes both to the Extension helper, and _profileData also supplies the
        /// connector version.
        /// </summary>
        [Import]
        IProfileData _profileData;

        [Import]
        IWorkflowRuntimeData _runtimeData;

        #endregion DI imports

        /// <summary>
        /// Logger
        /// </summary>
        private static ILog Logger => LoggerLazy.Value;

        /// <summary>
        /// The logger is created on first access and shared by all instances. Lazy uses its default
        /// thread-safe mode, so concurrent first calls still create only one logger.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowExtension_docuBridge>);

        /// <summary>
        /// Service-mode connections by cache key "baseAddressOverride#user". The dictionary is
        /// created lazily by Connect or CloseConnections, filled by Connect and emptied only by
        /// CloseConnections.
        /// </summary>
        private Dictionary<string, IDocuBridge> ConnectionsAsService { get; set; }

        /// <summary>
        /// User-mode connections, keyed exactly like the service cache. The same key can exist in
        /// both dictionaries and refer to two separate connections.
        /// </summary>
        private Dictionary<string, IDocuBridge> ConnectionsAsUser { get; set; }

        private Extension Extension { get; set; }

        /// <summary>
        /// The connector creates every connection. It stays null until an Initialize method runs,
        /// and a non-null value also tells Initialize that setup has already been done for this
        /// instance.
        /// </summary>
        private Connector _connector;

        /// <summary>
        /// Connection of the most recent action. Every action overwrites it with Connect's result
        /// before calling the API. Helpers such as GetAttribute, AutoImport, ToJobXml and
        /// WaitForJobCompletion read it, so they only work after that assignment.
        /// </summary>
        private IDocuBridge DoB { get; set; }

        //====================
        //===== CATEGORY =====
        //====================
        #region docuBridge: category

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "", Category = CATEGORY, Subject = CATEGORY, Check = "", Parameters = "", LicKey = LICKEY)]
        public void Initialize_docuBridge(string context = null)
        {
            // Later calls return here, so repeated initialization keeps the existing Extension
            // instance and the cached connections.
            if (_connector != null) return;
            Extension = new Extension(_profileData, _runtimeData);
            // The connector version is looked up in order: the profile key, then the app setting,
            // then the literal default. The second argument tells the connector whether it runs
            // inside the automator context.
            if (_connector == null) _connector = new Connector(_profileData.Get("p_docubridge_connector_version", Config.GetAppSetting("jobhandler_svc_docubridge_connector_version", "22.2")), Misc.IsAutomatorContext());
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "", Category = CATEGORY_FOUNDATION, Subject = CATEGORY_FOUNDATION, Check = "", Parameters = "", LicKey = LICKEY)]
        public void Initialize_Foundation(string context = null)
        {
            // This body is identical to Initialize_docuBridge. Whichever initializer runs first
            // sets up the shared state, and the other one then returns at once.
            if (_connector != null) return;
            Extension = new Extension(_profileData, _runtimeData);
            if (_connector == null) _connector = new Connector(_profileData.Get("p_docubridge_connector_version", Config.GetAppSetting("jobhandler_svc_docubridge_connector_version", "22.2")), Misc.IsAutomatorContext());
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        /// <param name="dummy"></param>
        /// <param name="context">cleanup context; only a context of this category closes the connections</param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{F7B562E2-91E1-4F2C-AA07-45C1F775110A}", Category = CATEGORY, Subject = CATEGORY, Check = "AutomaticCleanup", Parameters = "", LicKey = LICKEY)]
        public void Cleanup_docuBridge(bool dummy, string context = null)
        {
            // Only a context that starts with CATEGORY followed by "/" closes connections; a null
            // context or a context of another category does nothing. The dummy flag is never read.
            if (context != null && context.StartsWith(CATEGORY + "/"))
            {
                Logger.Info($"{CATEGORY}: AutomaticCleanup invoked");
                CloseConnections();
            }
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        /// <param name="dummy"></param>
        /// <param name="context">cleanup context; only a context of this category closes the connections</param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{1D598316-5532-41D2-8AE2-551D479CC008}", Category = CATEGORY, Subject = CATEGORY_FOUNDATION, Check = "AutomaticCleanup", Parameters = "", LicKey = LICKEY)]
        public void Cleanup_Foundation(bool dummy, string context = null)
        {
            // A context of CATEGORY_FOUNDATION followed by "/" triggers the same full close. That
            // close also disposes connections that CATEGORY actions opened, because both
            // categories share the caches.
            if (context != null && context.StartsWith(CATEGORY_FOUNDATION + "/"))
            {
                Logger.Info($"{CATEGORY_FOUNDATION}: AutomaticCleanup invoked");
                CloseConnections();
            }
        }

        #endregion docuBridge: category

        #region closing connections

        /// <summary>
        /// Close connection
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>CloseConnections(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{851457AE-30AA-4B7D-8117-6EC0E8B10520}", Category = CATEGORY_FOUNDATION, Subject = "Other", Check = "Close Connections", Parameters = P_REPORT_ERROR + "," +
                         P_SAVE_ERROR_TO + "," +
                         P_SAVE_SUCCESS_TO, CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void CloseConnections(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation of the activity that fits these modParams. Its
            // ActionParameters hold the static values that GetParamResolved uses when the dynamic
            // parameter has no value.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;

            // Defaults to false, so failures are recorded as findings only when the workflow asks
            // for it.
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();

            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            #region business logic

            try
            {
                // Success is written as True before the close is attempted. On failure,
                // HandleError receives the same variable name, so any reset of that flag is up to
                // that helper.
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);

                // close all connections
                if (!CloseConnections())
                {
                    // CloseConnections returns false when at least one Dispose threw. The
                    // individual exceptions were already logged by key, so only this summary
                    // message is reported.
                    Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, "At least one open connection could not be closed. See log file.");
                }
            }
            catch (Exception e)
            {
                // An exception that escapes CloseConnections is passed on with "?" as the message
                // text and the exception attached.
                Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, "?", e);
            }

            #endregion business logic
        }

        /// <summary>
        /// Resolves the five connection parameters of an action and delegates to the main overload.
        /// Actions that do not read credentials themselves use this overload. Passing
        /// autoDetectUser false keeps an empty user empty instead of filling it from workflow
        /// variables.
        /// </summary>
        private IDocuBridge Connect(Dictionary<string, ActionParam> actionParams, Dictionary<string, ActionParam> modParams, bool autoDetectUser = true)
        {
            string user = Extension.GetParamResolved(P_DB_USER, actionParams, modParams, false, string.Empty);
            string password = Extension.GetParamResolved(P_DB_PW, actionParams, modParams, false, string.Empty);
            bool userLogon = Misc.BoolFromString(Extension.GetParamResolved(P_DB_USER_LOGON, actionParams, modParams, false, "false"));
            bool useNewConnection = Misc.BoolFromString(Extension.GetParamResolved(P_DB_NEW_CONNECTION, actionParams, modParams, false, "false"));
            string baseAddressOverride = Extension.GetParamResolved(P_FOUNDATION_URL, actionParams, modParams, false, string.Empty);
            return Connect(user, password, userLogon, useNewConnection, baseAddressOverride, autoDetectUser);
        }

        private IDocuBridge Connect(string user, string password, bool userLogon, bool useNewConnection, string baseAddressOverride, bool autoDetectUser = true)
        {
            // The user is taken from the first source that is not empty: the parameter, then the
            // variable p_docubridge_user, then r_user_name, whose own fallback is the
            // operating-system account name. Example: with an empty parameter and neither variable
            // set, the cache key uses Environment.UserName.
            if (autoDetectUser && string.IsNullOrEmpty(user)) user = Extension.GetVariable("p_docubridge_user", "");
            if (autoDetectUser && string.IsNullOrEmpty(user)) user = Extension.GetVariable("r_user_name", System.Environment.UserName);
            // A null user becomes empty so that the settings and the cache key concatenation below
            // always get a string.
            if (user == null) user = string.Empty;
            // The password fallback to p_docubridge_password applies regardless of autoDetectUser.
            if (string.IsNullOrEmpty(password)) password = Extension.GetVariable("p_docubridge_password", "");

            // The caches are created on demand, so Connect works even when CloseConnections has
            // never run.
            if (ConnectionsAsUser == null) ConnectionsAsUser = new Dictionary<string, IDocuBridge>();
            if (ConnectionsAsService == null) ConnectionsAsService = new Dictionary<string, IDocuBridge>();
            if (baseAddressOverride == null) baseAddressOverride = string.Empty;
            // With the new-connection flag set, every cached connection of both modes and all keys
            // is disposed and the caches are cleared first. Other actions' connections are then
            // recreated on their next use.
            if (useNewConnection) CloseConnections();

            var connSettings = new ConnectionSettings
            {
                Password = password,
                UserName = user,
                BaseAddressOverride = baseAddressOverride
            };
            // The cache key joins base address and user. With no override and user "u1" the key is
            // "#u1", and with override "X" it is "X#u1". The password is not part of the key, so a
            // cached connection is reused even if a later call supplies different credentials.
            string connectionKey = baseAddressOverride + "#" + user;
            if (userLogon)
            {
                connSettings.Mode = ConnectMode.User;
                // User mode needs both credentials after the fallbacks above. The check uses the
                // value as resolved, before DecryptPassword runs.
                if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(user)) throw new Exception("i18n_txt_rpt_docubridge_error_connection_credentials");
                // Only user mode decrypts the password; service mode hands the resolved value to
                // the connector unchanged.
                if (!string.IsNullOrEmpty(connSettings.Password)) connSettings.Password = Extension.DecryptPassword(password);
                // A connection is opened only the first time a key is seen; later calls with the
                // same key get the cached instance.
                if (!ConnectionsAsUser.ContainsKey(connectionKey))
                {
                    ConnectionsAsUser.Add(connectionKey, _connector.Connect(connSettings));
                }
                var userConnection = ConnectionsAsUser[connectionKey];
                // check if connection still works
                // if not reconnect
                try
                {
                    // A throwing CheckConnection marks the cached connection as unusable. The
                    // catch stores a freshly connected instance under the same key and checks it
                    // once. If that check fails too, the exception reaches the calling action's
                    // catch and SetError.
                    userConnection.CheckConnection();
                    return userConnection;
                }
                catch (Exception e)
                {
                    Logger.Error("Reconnecting to docuBridge (user mode).", e);
                    ConnectionsAsUser[connectionKey] = _connector.Connect(connSettings);
                    userConnection = ConnectionsAsUser[connectionKey];
                    userConnection.CheckConnection();
                    return userConnection;
                }
            }
            else
            {
                // Service mode skips the credential check and decryption and caches in
                // ConnectionsAsService.
                connSettings.Mode = ConnectMode.Service;
                if (!ConnectionsAsService.ContainsKey(connectionKey))
                {
                    ConnectionsAsService.Add(connectionKey, _connector.Connect(connSettings));
                }
                // Same check-and-reconnect pattern as user mode: one retry with a new connection,
                // and a second failure propagates to the caller.
                try
                {
                    var serviceConnection = ConnectionsAsService[connectionKey];
                    serviceConnection.CheckConnection();
                    return serviceConnection;
                }
                catch (Exception e)
                {
                    Logger.Error("Reconnecting to docuBridge (service mode).", e);
                    ConnectionsAsService[connectionKey] = _connector.Connect(connSettings);
                    var serviceConnection = ConnectionsAsService[connectionKey];
                    serviceConnection.CheckConnection();
                    return serviceConnection;
                }
            }
        }

        /// <summary>
        /// Disposes every cached connection, service mode first and user mode second. Each failed
        /// Dispose is logged with its key, and the loop continues with the next connection. Both
        /// caches are then cleared whatever happened, so a connection that failed to dispose is
        /// dropped from the cache anyway. Returns false if any step threw.
        /// </summary>
        private bool CloseConnections()
        {
            // Creating empty caches here lets cleanup run before any Connect without a null check
            // on each loop.
            if (ConnectionsAsUser == null) ConnectionsAsUser = new Dictionary<string, IDocuBridge>();
            if (ConnectionsAsService == null) ConnectionsAsService = new Dictionary<string, IDocuBridge>();
            bool success = true;
            try
            {
                // service mode
                foreach (var kvp in ConnectionsAsService)
                {
                    // close docuBridge service object
                    try
                    {
                        kvp.Value.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(handler => handler("Error closing docuBridge connection {0}", kvp.Key), ex);
                        success = false;
                    }
                }
                // user mode
                foreach (var kvp in ConnectionsAsUser)
                {
                    // close docuBridge service object
                    try
                    {
                        kvp.Value.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(handler => handler("Error closing docuBridge connection {0}", kvp.Key), ex);
                        success = false;
                    }
                }
            }
            catch (Exception e)
            {
                // This outer catch covers failures outside the individual Dispose calls, such as a
                // failure while enumerating a cache.
                Logger.Error("Error closing docuBridge connection", e);
                success = false;
            }
            // The caches are cleared after the try, so the next Connect always opens fresh
            // connections, even after a partial failure.
            ConnectionsAsService?.Clear();
            ConnectionsAsUser?.Clear();
            return success;
        }

        #endregion closing connections

        #region helpers

        /// <summary>
        /// Reports one failure on up to three channels, a finding, the error variable and the
        /// error-code variable, and always logs it. A subject starting with "i18n" is treated as a
        /// key: it is localized for display and wrapped for the finding. Example: subject
        /// "i18n_txt_rpt_a" with message "i18n_txt_rpt_b" stores L10N(a) + " / " + L10N(b) as the
        /// error and "i18n_txt_rpt_b" as the code. A plain message such as "Missing object id"
        /// leaves the code empty.
        /// </summary>
        private void SetError(IWorkflowActivity activity, int implementationIndex, Exception exc, string subject, bool reportError, string saveErrorTo, string saveErrorCodeTo)
        {
            var displaySubject = string.IsNullOrEmpty(subject) ? "Error" : subject;

            var reportSubject = displaySubject;

            // The subject must not be null; every caller passes a literal. An empty subject is
            // shown as "Error" and skips localization.
            if (subject.StartsWith("i18n"))
            {
                displaySubject = displaySubject.L10N();
                reportSubject = subject.AddWrapper();
            }

            var displayMesssage = exc.Message.L10N();

            // report error thru metadata.xml
            if (reportError) Extension.Finding(activity, implementationIndex, reportSubject, false, exc.Message.AddWrapper());

            if (!string.IsNullOrEmpty(saveErrorTo))
            {
                // The test uses the original subject, so an empty subject stores the localized
                // message alone, without the "Error / " prefix.
                if (string.IsNullOrEmpty(subject))
                {
                    Extension.SetVariable(saveErrorTo, displayMesssage);
                }
                else
                {
                    Extension.SetVariable(saveErrorTo, displaySubject + " / " + displayMesssage);
                }
            }

            if (!string.IsNullOrEmpty(saveErrorCodeTo))
            {
                // Only i18n keys count as error codes. Other messages clear the code variable, so
                // it never keeps a code from an earlier failure.
                if (exc.Message.StartsWith("i18n"))
                {
                    Extension.SetVariable(saveErrorCodeTo, exc.Message);
                }
                else
                {
                    Extension.SetVariable(saveErrorCodeTo, "");
                }
            }

            // The log uses the localized display subject and the full exception, stack included.
            Logger.Error(displaySubject, exc);
        }

        /// <summary>
        /// Called at the start of each action so that messages and codes from an earlier run do not
        /// remain after a run that succeeds.
        /// </summary>
        private void ResetErrors(string saveErrorTo, string saveErrorCodeTo)
        {
            if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, "");
            if (!string.IsNullOrEmpty(saveErrorCodeTo)) Extension.SetVariable(saveErrorCodeTo, "");
        }

        /// <summary>
        /// Returns the live cache rather than a copy. The result is null until Connect or
        /// CloseConnections has run once.
        /// </summary>
        public Dictionary<string, IDocuBridge> GetConnectionsDebug(bool isUserMode)
        {
            return isUserMode ? ConnectionsAsUser : ConnectionsAsService;
        }

        /// <summary>
        /// Builds a &lt;job&gt; document from the job dictionary plus the results and log that DoB
        /// returns for the job id. The dictionary must contain _comment, application, _error_count,
        /// _warnings_count, _user_id and _status, because a missing key makes the indexer throw.
        /// Done is written as True whatever the job state.
        /// </summary>
        public XmlDocument ToJobXml(string jobId, Dictionary<string, string> job, bool includeLog, int skipLog, int takeLog)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.AppendChild(xDoc.CreateElement("job"));
            xDoc.DocumentElement.AppendChild(xDoc.Child("JobId", jobId));
            xDoc.DocumentElement.AppendChild(xDoc.Child("Annotation", job["_comment"]));
            xDoc.DocumentElement.AppendChild(xDoc.Child("Description", job["application"]));
            xDoc.DocumentElement.AppendChild(xDoc.Child("Done", bool.TrueString));
            xDoc.DocumentElement.AppendChild(xDoc.Child("ErrorCount", job["_error_count"]));
            xDoc.DocumentElement.AppendChild(xDoc.Child("WarningCount", job["_warnings_count"]));
            xDoc.DocumentElement.AppendChild(xDoc.Child("Owner", job["_user_id"]));
            xDoc.DocumentElement.AppendChild(xDoc.Child("State", job["_status"]));

            // Each job result becomes <setting name="key">; its values are joined with commas,
            // e.g. values a and b give "a,b".
            foreach (var jobResult in DoB.GetJobResults(jobId))
            {
                xDoc.DocumentElement.AppendChild(xDoc.Child("setting", string.Join(",", jobResult.Value), xDoc.Attr("name", jobResult.Key)));
            }

            // Log entries are requested in "en" within the caller's skip/take window. For each
            // entry, a LogError and a LogMessage element are attempted separately, and a failure
            // on either is logged and skipped so the rest of the document is still returned.
            if (includeLog)
            {
                foreach (var jobLog in DoB.GetJobLog(jobId, "en", skipLog, takeLog))
                {
                    try
                    {
                        xDoc.DocumentElement.AppendChild(xDoc.Child("LogError", jobLog.Error));
                    }
                    catch
                    {
                        Logger.Info("Could not get LogError from activity engine Job");
                    }
                    try
                    {
                        xDoc.DocumentElement.AppendChild(xDoc.Child("LogMessage", jobLog.Message));
                    }
                    catch
                    {
                        Logger.Info("Could not get LogMessage from activity engine Job");
                    }
                }
            }
            return xDoc;
        }

        #endregion helpers

        #region dispose

        /// <summary>
        /// Disposing the extension closes all cached connections; the connector and the Extension
        /// helper are left as they are.
        /// </summary>
        public void Dispose()
        {
            CloseConnections();
        }

        #endregion dispose
    }
}

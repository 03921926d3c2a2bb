/*
 * Collects the remaining actions against the remote system: version lookup, pool listing, custom
 * procedures, job queries, deletion, content download, object copy, a "current view" report built
 * from a local index.xml, and application sequence listing. Each action resolves its parameters,
 * resets the error and success variables, connects into DoB and writes results to variables or
 * files, sending exceptions to SetError. QueryJob reuses ToJobXml from the main partial file.
 * GetCurrentView combines a local XML file, a server query and two repository XML files under the
 * configuration path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml;
using Common.Logging;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator.docuBridge
{
    public partial class WorkflowExtension_docuBridge
    {
        /// <summary>
        /// GetVersion
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>GetVersion(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{606B0C2B-CE3E-44E8-B542-C32DE65F9D94}", Category = CATEGORY, Subject = "Other", Check = "Get docuBridge Version", Parameters = P_COMMON_PARAMS
                         + ",component"
                         + ",save_version_to", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void GetVersion(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters are used when a dynamic value is
            // missing.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;

            string user = Extension.GetParamResolved(P_DB_USER, actionParams, modParams, false, "");
            string password = Extension.GetParamResolved(P_DB_PW, actionParams, modParams, false, "");
            bool userLogon = Misc.BoolFromString(Extension.GetParamResolved(P_DB_USER_LOGON, actionParams, modParams, false, "false"));
            bool useNewConnection = Misc.BoolFromString(Extension.GetParamResolved(P_DB_NEW_CONNECTION, actionParams, modParams, false, "false"));
            string baseAddressOverride = Extension.GetParamResolved(P_FOUNDATION_URL, actionParams, modParams, false, string.Empty);
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();
            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");
            // The component defaults to CATEGORY, and a resolved empty value is set back to it
            // just below.
            string component = Extension.GetParamResolved("component", actionParams, modParams, false, CATEGORY);
            string saveVersionTo = Extension.GetParamResolved("save_version_to", actionParams, modParams, false, "").Trim();

            if (string.IsNullOrEmpty(component)) component = CATEGORY;

            // Error variables are cleared and success is set to False before connecting.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            try
            {
                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                DoB = Connect(user, password, userLogon, useNewConnection, baseAddressOverride);

                // Only the first component whose name matches ignoring case is used. With no
                // match, neither the version variable nor success is written, and no error is
                // recorded.
                var version = DoB.GetVersionInformation();
                foreach (var s in version)
                {
                    if (s.ComponentName.Equals(component, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (!string.IsNullOrEmpty(saveVersionTo)) Extension.SetVariable(saveVersionTo, s.VersionActual);
                        if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_getting_version", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }

        /// <summary>
        /// GetPools
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>GetPools(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{2FE896E5-CAB4-43A5-95A9-4705968AA1AD}", Category = CATEGORY, Subject = "Other", Check = "Get docuBridge data pools", Parameters = P_COMMON_PARAMS
                         + ",save_pools_to_variable"
                         + ",save_pools_to_file", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void GetPools(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters are used when a dynamic value is
            // missing.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;

            string user = Extension.GetParamResolved(P_DB_USER, actionParams, modParams, false, "");
            string password = Extension.GetParamResolved(P_DB_PW, actionParams, modParams, false, "");
            bool userLogon = Misc.BoolFromString(Extension.GetParamResolved(P_DB_USER_LOGON, actionParams, modParams, false, "false"));
            bool useNewConnection = Misc.BoolFromString(Extension.GetParamResolved(P_DB_NEW_CONNECTION, actionParams, modParams, false, "false"));
            string baseAddressOverride = Extension.GetParamResolved(P_FOUNDATION_URL, actionParams, modParams, false, string.Empty);
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();
            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");
            string saveResultToVariable = Extension.GetParamResolved("save_pools_to_variable", actionParams, modParams, false, "").Trim();
            string saveResultToFile = Extension.GetParamResolved("save_pools_to_file", actionParams, modParams, false, "");

            // Error variables are cleared and success is set to False before connecting.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            // The <pools> root is created before the try, but it is written out only after every
            // pool type has been queried.
            XmlDocument xResult = new XmlDocument();
            XmlNode xRoot = xResult.AppendChild(xResult.CreateElement("pools"));
            try
            {
                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                DoB = Connect(user, password, userLogon, useNewConnection, baseAddressOverride);

                // Queries every PoolType value in enum order and appends one <pool name type path>
                // element per pool returned.
                var pools = Enum.GetValues(typeof(PoolType)).Cast<PoolType>().ToList();
                foreach (var poolType in pools)
                {
                    var response = DoB.GetPools(poolType);
                    foreach (var pool in response)
                    {
                        XmlNode xItem = xRoot.AppendChild(xResult.Child("pool", ""));
                        xItem.Attributes.Append(xResult.Attr("name", pool.Name));
                        xItem.Attributes.Append(xResult.Attr("type", pool.Type.ToString()));
                        xItem.Attributes.Append(xResult.Attr("path", pool.Path));
                    }
                }

                // The file is written first, then the data variable "<name>_" and the pointer
                // variable.
                if (!string.IsNullOrEmpty(saveResultToFile)) xResult.Save(saveResultToFile);
                if (!string.IsNullOrEmpty(saveResultToVariable))
                {
                    Extension.SetVariable(saveResultToVariable + "_", xResult.OuterXml);
                    Extension.SetVariable(saveResultToVariable, saveResultToVariable + "_");
                }
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
                
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_getting_pools", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }


        /// <summary>
        /// ExecuteCustomProcedure
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>ExecuteCustomProcedure(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{CB271724-C459-4BB0-9486-5FECF87380A2}", Category = CATEGORY, Subject = "Other", Check = "Execute Custom Procedure", Parameters = P_COMMON_PARAMS
                         + ",dvo_ids"
                         + ",custom_procedure", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void ExecuteCustomProcedure(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose parameters are also forwarded to the procedure
            // below.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;
            string user = Extension.GetParamResolved(P_DB_USER, actionParams, modParams, false, "");
            string password = Extension.GetParamResolved(P_DB_PW, actionParams, modParams, false, "");
            bool userLogon = Misc.BoolFromString(Extension.GetParamResolved(P_DB_USER_LOGON, actionParams, modParams, false, "false"));
            bool useNewConnection = Misc.BoolFromString(Extension.GetParamResolved(P_DB_NEW_CONNECTION, actionParams, modParams, false, "false"));
            string baseAddressOverride = Extension.GetParamResolved(P_FOUNDATION_URL, actionParams, modParams, false, string.Empty);
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();
            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");

            string dvoIds = Extension.GetParamResolved("dvo_ids", actionParams, modParams, false, "");
            string customProcedure = Extension.GetParamResolved("custom_procedure", actionParams, modParams, false, "");

            // Error variables are cleared and success is set to False before the arguments are
            // built.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            // dvo_ids is split on commas without trimming. An empty parameter still yields one
            // empty id, because "".Split(',') returns [""].
            string[] final_dvoId = dvoIds.Split(',');

            // Builds the procedure arguments from the implementation's parameters. Common keys (by
            // substring test against P_COMMON_PARAMS), dvo_ids and custom_procedure are skipped.
            // named_param_ entries contribute name/value pairs, and every other key is forwarded
            // under its own name with its resolved value.
            var paramDictionary = new Dictionary<string, object>();
            foreach (var param in actionParams)
            {
                if (P_COMMON_PARAMS.Contains(param.Key)) continue;
                if (param.Key.Equals("dvo_ids")) continue;
                if (param.Key.Equals("custom_procedure")) continue;
                // "named_param_" values use the form "name=value" and are passed under the part
                // before the first "="; for "a=b=c" the value is "b=c". Values without "=" are
                // dropped.
                if (param.Key.StartsWith("named_param_"))
                {
                    string namedParam = Extension.GetParamResolved(param.Key, actionParams, modParams, false, "");
                    if (namedParam.Contains("="))
                    {
                        // Splitting with a limit of 2 keeps any further "=" in the value.
                        // Dictionary.Add throws if the same name appears twice, including a named
                        // parameter that matches a plain key.
                        paramDictionary.Add(namedParam.Split(new[] { '=' }, 2)[0], namedParam.Split(new[] { '=' }, 2)[1]);
                    }
                }
                else
                {
                    // resolve all but excluded ones
                    paramDictionary.Add(param.Key, Extension.GetParamResolved(param.Key, actionParams, modParams, false, ""));
                }
            }

            try
            {
                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                // Connects only after the arguments are built, so an argument error happens
                // without a connection.
                DoB = Connect(user, password, userLogon, useNewConnection, baseAddressOverride);

                // Success becomes True only when the procedure returns true. A false result leaves
                // it False without an error.
                bool response = DoB.ExecuteProcedure(final_dvoId, customProcedure, paramDictionary);

                // report results
                if (response) if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_executing_custom_proc", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }

        /// <summary>
        /// QueryJob
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>QueryJob(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{4F904232-C978-4624-89C4-875767FCAFF2}", Category = CATEGORY, Subject = "Other", Check = "Query Job", Parameters = P_COMMON_PARAMS
                         + ",job_id"
                         + ",save_result_to_variable"
                         + ",save_result_to_file"
                         + ",log_included"
                         + ",log_skip_count"
                         + ",log_take_count", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void QueryJob(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters are used when a dynamic value is
            // missing.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;

            string user = Extension.GetParamResolved(P_DB_USER, actionParams, modParams, false, "");
            string password = Extension.GetParamResolved(P_DB_PW, actionParams, modParams, false, "");
            bool userLogon = Misc.BoolFromString(Extension.GetParamResolved(P_DB_USER_LOGON, actionParams, modParams, false, "false"));
            bool useNewConnection = Misc.BoolFromString(Extension.GetParamResolved(P_DB_NEW_CONNECTION, actionParams, modParams, false, "false"));
            string baseAddressOverride = Extension.GetParamResolved(P_FOUNDATION_URL, actionParams, modParams, false, string.Empty);
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();
            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");

            // Job id as returned by an import, export or publish started earlier, e.g. in async
            // mode.
            string jobId = Extension.GetParamResolved("job_id", actionParams, modParams, false, "");
            string saveResultToVariable = Extension.GetParamResolved("save_result_to_variable", actionParams, modParams, false, "").Trim();
            string saveResultToFile = Extension.GetParamResolved("save_result_to_file", actionParams, modParams, false, "");
            bool includeLog = Misc.BoolFromString(Extension.GetParamResolved("log_included", actionParams, modParams, false, "false"));
            // Skip and take counts arrive as text and are parsed only if output is requested.
            string skipLogString = Extension.GetParamResolved("log_skip_count", actionParams, modParams, false, "");
            string takeLogString = Extension.GetParamResolved("log_take_count", actionParams, modParams, false, "");

            // Error variables are cleared and success is set to False before connecting.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            try
            {
                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                DoB = Connect(user, password, userLogon, useNewConnection, baseAddressOverride);

                // save result to variable or file?
                if (!string.IsNullOrEmpty(saveResultToVariable) || !string.IsNullOrEmpty(saveResultToFile))
                {
                    // The job is fetched only when a result variable or file is named; otherwise
                    // the action ends with success False. int.Parse throws on empty or invalid
                    // text, which falls back to skip 0 and take 100, e.g. "" gives 0 and "all"
                    // gives 100.
                    int skipLog;
                    try { skipLog = int.Parse(skipLogString); }
                    catch { skipLog = 0; }

                    int takeLog;
                    try { takeLog = int.Parse(takeLogString); }
                    catch { takeLog = 100; }

                    // The connection is cast to IFoundationConnector to reach the job service
                    // client. GetJob returns the job as a key/value dictionary in the form that
                    // ToJobXml reads.
                    var job = ((IFoundationConnector)DoB).Get<IJobManagementServicesClient>().GetJob(jobId);
                    // ToJobXml adds the job's results and, when requested, its log entries in the
                    // skip/take window.
                    var xDoc = ToJobXml(jobId, job, includeLog, skipLog, takeLog);

                    if (xDoc.DocumentElement != null)
                    {
                        if (!string.IsNullOrEmpty(saveResultToVariable))
                        {
                            // The pointer variable is written before the data variable "<name>_".
                            Extension.SetVariable(saveResultToVariable, saveResultToVariable + "_");
                            Extension.SetVariable(saveResultToVariable + "_", xDoc.OuterXml);
                        }
                        if (!string.IsNullOrEmpty(saveResultToFile)) xDoc.Save(saveResultToFile);

                        if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
                    }
                    else
                    {
                        throw new Exception("i18n_txt_rpt_docubridge_error_not_found");
                    }
                }

            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_job_info", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }

        /// <summary>
        /// Delete
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>Delete(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{4772F90C-8107-4DE3-A561-1D0355BD827E}", Category = CATEGORY, Subject = "Other", Check = "Delete Item", Parameters = P_COMMON_PARAMS
                         + ",item_id"
                         + ",save_document_count_to"
                         + ",,save_version_count_to"
                         + ",save_object_count_to", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void Delete(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters are used when a dynamic value is
            // missing.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();
            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");

            // item_id is not validated; an empty id is sent to the server as it is.
            string itemId = Extension.GetParamResolved("item_id", actionParams, modParams, false, "").Trim();
            string saveDocumentCountTo = Extension.GetParamResolved("save_document_count_to", actionParams, modParams, false, "").Trim();
            // save_version_count_to feeds saveSequenceCountTo and save_object_count_to feeds
            // saveFileCountTo; the counts are read by position below.
            string saveSequenceCountTo = Extension.GetParamResolved("save_version_count_to", actionParams, modParams, false, "").Trim();
            string saveFileCountTo = Extension.GetParamResolved("save_object_count_to", actionParams, modParams, false, "").Trim();

            // Error variables are cleared and success is set to False before connecting.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            try
            {
                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                DoB = Connect(actionParams, modParams);

                // The response is read as deletion counts in the order [documents, versions,
                // objects]; it needs at least three entries.
                var response = DoB.Delete(itemId);

                // report results
                if (!string.IsNullOrEmpty(saveDocumentCountTo)) Extension.SetVariable(saveDocumentCountTo, response[0]);
                if (!string.IsNullOrEmpty(saveSequenceCountTo)) Extension.SetVariable(saveSequenceCountTo, response[1]);
                if (!string.IsNullOrEmpty(saveFileCountTo)) Extension.SetVariable(saveFileCountTo, response[2]);

                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
            }
            catch (Exception e)
            {
                // The subject is plain text, so it is shown without localization.
                SetError(activity, implementationIndex, e, "Error deleting item", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }

        /// <summary>
        /// GetContent
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>GetContent(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{B42D4E33-041C-4E74-A361-79CA2E62A0CB}", Category = CATEGORY, Subject = "Other", Check = "Get Content", Parameters = P_COMMON_PARAMS
                         + ",object_id"
                         + ",save_content_to"
                         + ",auto_file_type", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void GetContent(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters are used when a dynamic value is
            // missing.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();
            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");

            string objectId = Extension.GetParamResolved("object_id", actionParams, modParams, false, "").Trim();
            string saveFileTo = Extension.GetParamResolved("save_content_to", actionParams, modParams, false, "").Trim();
            bool autoFileType = Misc.BoolFromString(Extension.GetParamResolved("auto_file_type", actionParams, modParams, false, "false"));

            // Error variables are cleared and success is set to False before validation.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            try
            {
                // Object id and destination path are both required, and their messages are plain
                // text.
                if (string.IsNullOrEmpty(objectId)) throw new Exception("Missing object id");
                if (string.IsNullOrEmpty(saveFileTo)) throw new Exception("Missing destination path");

                // Path.GetDirectoryName of a bare file name returns "", and Directory.Exists("")
                // is false. A destination without a folder part is therefore rejected, as is one
                // in a folder that does not exist.
                string destinationFolder = Path.GetDirectoryName(saveFileTo);
                if (!Directory.Exists(destinationFolder)) throw new Exception("Destination folder does not exist.");

                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                DoB = Connect(actionParams, modParams);

                // The content is written to saveFileTo by the server call; auto_file_type is
                // forwarded unchanged.
                DoB.GetContent(objectId, saveFileTo, autoFileType);

                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "Error getting content", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }

        /// <summary>
        /// Copy
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>Copy(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{44045709-287B-4A17-A835-D6AA14B731E4}", Category = CATEGORY, Subject = "Other", Check = "Copy Object (to create new Document, Application or Version)", Parameters = P_COMMON_PARAMS
                         + ",source_object_id"
                         + ",create_as_template"
                         + ",create_as_plan"
                         + ",save_result_as"
                         + ",description"
                         + ",version"
                         + ",document_type_key"
                         + ",create_as_new_version", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void Copy(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters are used when a dynamic value is
            // missing.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();
            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");

            string sourceObjectId = Extension.GetParamResolved("source_object_id", actionParams, modParams, false, "").Trim();
            bool createAsTemplate = Misc.BoolFromString(Extension.GetParamResolved("create_as_template", actionParams, modParams, false, "false"));
            bool createAsPlan = Misc.BoolFromString(Extension.GetParamResolved("create_as_plan", actionParams, modParams, false, "false"));
            bool createAsNewVersion = Misc.BoolFromString(Extension.GetParamResolved("create_as_new_version", actionParams, modParams, false, "false"));
            string version = Extension.GetParamResolved("version", actionParams, modParams, false, "").Trim();
            string description = Extension.GetParamResolved("description", actionParams, modParams, false, "").Trim();
            string saveResultAs = Extension.GetParamResolved("save_result_as", actionParams, modParams, false, "").Trim();
            string documentTypeKey = Extension.GetParamResolved("document_type_key", actionParams, modParams, false, "").Trim();

            // Error variables are cleared and success is set to False before validation.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            try
            {
                if (string.IsNullOrEmpty(sourceObjectId)) throw new Exception("Missing source object id");
                // A copy that creates a new document needs a description and a document type key.
                // A copy made as a new version of an existing document needs neither.
                if (!createAsNewVersion)
                {
                    if (string.IsNullOrEmpty(description)) throw new Exception("Missing description for the new object's document");
                    if (string.IsNullOrEmpty(documentTypeKey)) throw new Exception("Missing document type key for the new object's document");
                }

                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                DoB = Connect(actionParams, modParams);

                // All flags and texts are forwarded; the returned string is stored as the result
                // below.
                string response = DoB.Copy(sourceObjectId, version, description, documentTypeKey, createAsTemplate, createAsPlan, createAsNewVersion);

                // Success is written before the result variable.
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);

                if (!string.IsNullOrEmpty(saveResultAs)) Extension.SetVariable(saveResultAs, response);
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "Error copying object", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }

        /// <summary>
        /// GetCurrentView
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>GetCurrentView(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{5F9BA025-0272-446F-9FDF-34B52B9484C7}", Category = CATEGORY, Subject = "Other", Check = "Get Current View", Parameters = P_COMMON_PARAMS
                         + ",stf_leaf_ids"
                         + ",app_name"
                         + ",sequence"
                         + ",toc_sections"
                         + ",save_result_to_var"
                         + ",save_result_to_file"
                         + ",search_app_attribute"
                         + ",grouping_app"
                         + ",grouping_seq"
                         + ",parse_dtd", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void GetCurrentView(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters are used when a dynamic value is
            // missing.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();
            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");

            string appName = Extension.GetParamResolved("app_name", actionParams, modParams, false, "").Trim();
            string sequence = Extension.GetParamResolved("sequence", actionParams, modParams, false, "").Trim();
            string leafIds = Extension.GetParamResolved("stf_leaf_ids", actionParams, modParams, false, "").Trim();
            string tocSections = Extension.GetParamResolved("toc_sections", actionParams, modParams, false, "").Trim();
            string saveResultToVar = Extension.GetParamResolved("save_result_to_var", actionParams, modParams, false, "").Trim();
            string saveResultToFile = Extension.GetParamResolved("save_result_to_file", actionParams, modParams, false, "").Trim();
            string searchAppAttribute = Extension.GetParamResolved("search_app_attribute", actionParams, modParams, false, "").Trim();
            string groupingApp = Extension.GetParamResolved("grouping_app", actionParams, modParams, false, "").Trim();
            string groupingSeq = Extension.GetParamResolved("grouping_seq", actionParams, modParams, false, "").Trim();
            // parse_dtd is read with GetParam rather than GetParamResolved, unlike the other
            // parameters of this action.
            bool parseDtd = Misc.BoolFromString(Extension.GetParam("parse_dtd", actionParams, modParams, "false"));

            // "XAF" is the default attribute handed to the previous-sequence search further down.
            if (string.IsNullOrEmpty(searchAppAttribute)) searchAppAttribute = "XAF";

            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            // Leaf ids default to the r_stf_leaf_ids variable and are separated by colons, e.g.
            // "id1:id2".
            if (string.IsNullOrEmpty(leafIds)) leafIds = Extension.GetVariable("r_stf_leaf_ids", "");

            // The default XPath selects leaf elements that lie under a fixed set of module 4 and
            // module 5 study-report sections of the index.xml.
            if (string.IsNullOrEmpty(tocSections)) tocSections = @"//leaf[ancestor::m4-2-3-1-single-dose-toxicity or ancestor::m4-2-3-2-repeat-dose-toxicity or ancestor::m4-2-3-4-carcinogenicity or ancestor::m5-3-1-1-bioavailability-study-reports or ancestor::m5-3-1-2-comparative-ba-and-bioequivalence-study-reports or ancestor::m5-3-3-1-healthy-subject-pk-and-initial-tolerability-study-reports or ancestor::m5-3-3-2-patient-pk-and-initial-tolerability-study-reports or ancestor::m5-3-3-3-intrinsic-factor-pk-study-reports or ancestor::m5-3-3-4-extrinsic-factor-pk-study-reports or ancestor::m5-3-4-reports-of-human-pharmacodynamics-pd-studies or ancestor::m5-3-5-1-study-reports-of-controlled-clinical-studies-pertinent-to-the-claimed-indication or ancestor::m5-3-5-2-study-reports-of-uncontrolled-clinical-studies]";
                    
            try
            {
                // The output folder is checked before connecting, so a bad destination fails
                // without any server call.
                if (!string.IsNullOrEmpty(saveResultToFile))
                {
                    string saveResultToFolder = Path.GetDirectoryName(saveResultToFile);
                    if (!Directory.Exists(saveResultToFolder)) throw new Exception("Destination folder does not exist.");
                }

                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                // Connects with user auto-detection.
                DoB = Connect(actionParams, modParams);
                
                List<string> desiredLeafIds = new List<string>();
                List<string> desiredDtdLeafPaths = new List<string>();
                // Split on ":" as it is; an empty list yields one empty id, which matches no leaf.
                desiredLeafIds.AddRange(leafIds.Split(':'));

                // The folder read is "sequence", unless both grouping parameters are set, in which
                // case the grouping sequence is used.
                string currentView = sequence;
                if (!string.IsNullOrEmpty(groupingApp) && !string.IsNullOrEmpty(groupingSeq))
                {
                    // we need to check since grouped-child submissions have no index.xml in their application folder
                    // however, in their original context, there is (!?)
                    currentView = groupingSeq;
                }

                // reconstruct submission path from index.xml path since we do not have server paths
                string indexFile = Path.Combine(Extension.GetVariable("r_app_path", ""), currentView, "index.xml");

                // process index.xml in automator context
                // prepare for 2.2 replacements
                XmlDocument xml = Extension.GetXmlDocument(indexFile, parseDtd, activity);
                // build correct namespace for reading XML
                XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(indexFile, parseDtd);
                // The index file is r_app_path\currentView\index.xml. Both the document and its
                // namespace manager must load, otherwise the action fails with the file path in
                // the message.
                if (xml == null || nsmgr == null)
                {
                    // L10NEx provides fallback text, so the message is not an i18n key and the
                    // code variable is cleared.
                    throw new Exception("i18n_txt_rpt_error_loading_xml_file".L10NEx("XML file could not be loaded") + ":" + Extension.GetVariable("r_app_path", "") + "\\" + currentView + "\\index.xml");
                }

                // ===== 1. get tracking data from index.xml =========================
                string currentAppFolderName = Path.Combine(Extension.GetVariable("r_app_path_parent", ""), appName);

                // get the changes within this submission from the "local" index.xml
                foreach (XmlNode xItem in xml.SelectNodes(tocSections, nsmgr))
                {
                    // Only leaves whose ID is in the requested list are used.
                    if (desiredLeafIds.Contains(xItem.Attributes["ID"].Value))
                    {
                        string itemOperation = XmlHelper.GetXmlValue(xItem, "@operation", nsmgr, "");
                        string modifiedFile = XmlHelper.GetXmlValue(xItem, "@modified-file", nsmgr, "");
                        string id = XmlHelper.GetXmlValue(xItem, "@ID", nsmgr, "");

                        // Only replace or append operations with an ID and a modified-file
                        // reference count. The part of modified-file before its last "#" is
                        // resolved against the application folder plus the sequence and reduced to
                        // a sequence name. The part after it becomes the leaf path. Example:
                        // "x/index.xml#leaf7" gives the sequence of that file plus
                        // "\ectd:ectd\leaf7".
                        if (!string.IsNullOrEmpty(id) && (itemOperation.Equals("replace") || itemOperation.Equals("append")) && !string.IsNullOrEmpty(modifiedFile))
                        {
                            string source = Extension.BuildFullPath(currentAppFolderName + "\\" + sequence, modifiedFile.Substring(0, modifiedFile.LastIndexOf("#")), false);

                           // get the short dtd leaf paths
                            desiredDtdLeafPaths.Add(Extension.GetSequenceFromFilePath(source.ToLower()) + @"\ectd:ectd\" + modifiedFile.Substring(modifiedFile.LastIndexOf("#") + 1));
                        }
                    }
                }

                // ===== 2. get tracking data from other submissions =========================

                // search for (potential) other submissions in terms of seq-no and submitted dates

                var xPreviousSearchResult = DoB.GetPreviousSequenceAndFolderId(appName, currentView, searchAppAttribute);
                // If no previous sequence is found, the action ends here: an info entry is logged,
                // nothing is written, and success stays False without an error.
                if (xPreviousSearchResult.Item1 == null)
                {
                    Logger.Info("No previous sequence in docuBridge for " + appName + "/" + currentView);
                    return;
                }

                // Asks the server for the current state of the collected leaf paths, starting from
                // the previous sequence and its folder id.
                var xDoc = DoB.GetCurrentView(xPreviousSearchResult.Item1, xPreviousSearchResult.Item2, desiredDtdLeafPaths);

                // ===== 3. create consolidated structure =========================

                // as we know sections that were seen to change we can get the current version of each
                var path = Path.Combine(Config.ConfigPath, "Repositories", CATEGORY, "ectd_3.2.xml");
                // Two repository files under the configuration path map section codes to element
                // names and file-tag codes to display names; either one missing makes Load throw
                // into the catch.
                var ectdXml = new XmlDocument();
                ectdXml.Load(path);

                var path2 = Path.Combine(Config.ConfigPath, "Repositories", CATEGORY, "study_2.2.xml");
                var ectdXml2 = new XmlDocument();
                ectdXml2.Load(path2);

                foreach (XmlNode node in xDoc.SelectNodes("//document"))
                {
                    // Any failure on a node, such as a missing element or an unmatched code, is
                    // ignored, and that node may be left partly rewritten.
                    try
                    {
                        // file_name includes replace sequence
                        var dtdPath = node.SelectSingleNode("file_path").InnerText;
                        // The part of file_path before "::" is resolved against r_app_path_parent.
                        // The remainder, skipping the "::" and the character after it, is appended
                        // as a subpath.
                        var sourceDir = Extension.BuildFullPath(Extension.GetVariable("r_app_path_parent", ""), dtdPath.Substring(0, dtdPath.IndexOf("::")), false);
                        // exclude "ectd:ectd"
                        sourceDir = Path.Combine(sourceDir, dtdPath.Substring(dtdPath.IndexOf("::") + 3));
                        node.SelectSingleNode("file_path").InnerText = sourceDir;

                        // section code
                        XmlNode xTargetCode = node.SelectSingleNode("study/section");
                        var code = xTargetCode.InnerText;
                        var origCode = code;
                        // relative path
                        code = code.Substring(code.LastIndexOf("ectd:ectd#3.2"));
                        // exclude document from path
                        code = code.Substring(0, code.IndexOf("/ectd:study"));
                        // The code is cut from its last "ectd:ectd#3.2" up to "/ectd:study" and
                        // looked up as an @code attribute in the section repository.
                        xTargetCode.InnerText = ectdXml.SelectSingleNode("//*[@code='" + code + "']").Name;

                        // xlink title
                        XmlNode xTargetTitle = node.SelectSingleNode("study/file-tag");
                        if (xTargetTitle != null)
                        {
                            code = xTargetTitle.InnerText;
                            code = code.Substring(code.LastIndexOf("ectd:study"));
                            // The file-tag code is cut from its last "ectd:study" and replaced by
                            // the @name of the matching file-tag.
                            xTargetTitle.InnerText = ectdXml2.SelectSingleNode("//file-tag[@code='" + code + "']/@name").Value;
                        }
                    }
                    catch
                    {
                    }
                }

                // The file is written first, then the data variable "<name>_" and the pointer
                // variable.
                if (!string.IsNullOrEmpty(saveResultToFile)) xDoc.Save(saveResultToFile);
                if (!string.IsNullOrEmpty(saveResultToVar))
                {
                    Extension.SetVariable(saveResultToVar + "_", xDoc.OuterXml);
                    Extension.SetVariable(saveResultToVar, saveResultToVar + "_");
                }
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "Error getting current view", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }

        /// <summary>
        /// GetApplicationSequencesFromRepository
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>GetApplicationSequencesFromRepository(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{429FCA29-98DD-47B3-B7B7-A445BA91AB9A}", Category = CATEGORY, Subject = "Other", Check = "Get Application Sequences from Repository Service", Parameters = P_COMMON_PARAMS
                         + ",application_folder_name"
                         + ",save_result_to_var"
                         + ",save_result_to_file", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void GetApplicationSequencesFromRepository(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters are used when a dynamic value is
            // missing.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;

            // mandatory parameters
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();
            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");

            // local parameters
            string appFolderName = Extension.GetParamResolved("application_folder_name", actionParams, modParams, false, "").Trim();
            string saveResultToVar = Extension.GetParamResolved("save_result_to_var", actionParams, modParams, false, "").Trim();
            string saveResultToFile = Extension.GetParamResolved("save_result_to_file", actionParams, modParams, false, "").Trim();

            // set variables for success and error result
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);
            
            // business logic
            try
            {
                // As in GetCurrentView, the output folder must exist before any server call is
                // made.
                if (!string.IsNullOrEmpty(saveResultToFile))
                {
                    string saveResultToFolder = Path.GetDirectoryName(saveResultToFile);
                    if (!Directory.Exists(saveResultToFolder)) throw new Exception("Destination folder does not exist.");
                }

                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                // Connects with user auto-detection.
                DoB = Connect(actionParams, modParams);
                
                // application_folder_name is passed as resolved and not validated; the server
                // returns the sequences as an XML document.
                var xDoc = DoB.GetApplicationSequencesFromRepository(appFolderName);

                // report results
                if (!string.IsNullOrEmpty(saveResultToVar))
                {
                    // The pointer variable is written first, then "<name>_" with the XML, then the
                    // optional file.
                    Extension.SetVariable(saveResultToVar, saveResultToVar + "_");
                    Extension.SetVariable(saveResultToVar + "_", xDoc.OuterXml);
                }
                if (!string.IsNullOrEmpty(saveResultToFile)) xDoc.Save(saveResultToFile);

                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "Error getting application sequences", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }

    }
}

/*
 * Brings content into the remote system: whole application sequences from a pool folder, single
 * files checked in as new documents, versions or objects, and automatic compilation into a folder.
 * The Import action passes its settings to ManagedImport, which maps the local path to a pool,
 * lists index files, filters them by the requested sequences and calls AutoImport. AutoImport
 * chooses the target container and either only previews (test mode) or calls Import, which keeps
 * the importable previews and starts the job. In sync mode, outside test mode, ManagedImport waits
 * for the job and returns its XML through a ref parameter. The check-in actions each call one DoB
 * method and store the returned id array.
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
        /// Import
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>Import(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{FEE6A2D3-3185-4F16-B33D-0E74DDB19890}", Category = CATEGORY, Subject = "Import", Check = "Import Application", Parameters = P_COMMON_PARAMS
                         + ",application_path"
                         + ",application_sequences"
                         + ",use_async_mode"
                         + ",container_id"
                         + ",import_as_new_application"
                         + ",job_query_millisecs"
                         + ",set_as_current_version"
                         + ",import_hyperlinks"
                         + ",import_bookmarks"
                         + ",save_docubridge_jobid_to"
                         + ",is_test_mode"
                         + ",grouped_child_application"
                         + ",grouped_child_sequence"
                         + ",save_job_result_to_file"
                         + ",save_job_result_to_var"
                         + ",format", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void Import(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters back the long list of import
            // options below.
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

            // application_path is a full local path; ManagedImport finds the pool whose path is
            // its prefix.
            string appPath = Extension.GetParamResolved("application_path", actionParams, modParams, false, "");
            // Comma-separated sequence folder names; an empty value or "*" imports every index
            // file found under the application.
            string appSequences = Extension.GetParamResolved("application_sequences", actionParams, modParams, false, "");
            bool useAsyncMode = Misc.BoolFromString(Extension.GetParamResolved("use_async_mode", actionParams, modParams, false, "false"));
            string saveDoBJobIdTo = Extension.GetParamResolved("save_docubridge_jobid_to", actionParams, modParams, false, "");
            string containerId = Extension.GetParamResolved("container_id", actionParams, modParams, false, "");
            bool asNewApplication = Misc.BoolFromString(Extension.GetParamResolved("import_as_new_application", actionParams, modParams, false, "false"));
            bool importHyperlinks = Misc.BoolFromString(Extension.GetParamResolved("import_hyperlinks", actionParams, modParams, false, "false"));
            bool importBookmarks = Misc.BoolFromString(Extension.GetParamResolved("import_bookmarks", actionParams, modParams, false, "false"));
            bool setAsCurrentVersion = Misc.BoolFromString(Extension.GetParamResolved("set_as_current_version", actionParams, modParams, false, "false"));
            bool isTestMode = Misc.BoolFromString(Extension.GetParamResolved("is_test_mode", actionParams, modParams, false, "false"));
            string format = Extension.GetParamResolved("format", actionParams, modParams, false, "");
            string groupedChildApp = Extension.GetParamResolved("grouped_child_application", actionParams, modParams, false, "");
            string groupedChildSeq = Extension.GetParamResolved("grouped_child_sequence", actionParams, modParams, false, "");
            string saveJobResultToVar = Extension.GetParamResolved("save_job_result_to_var", actionParams, modParams, false, "");
            string saveJobResultToFile = Extension.GetParamResolved("save_job_result_to_file", actionParams, modParams, false, "");
            // Polling interval: default 1000 ms, non-numeric values become 5000, and values below
            // 1000 are raised to 1000.
            string jobQueryTimerStr = Extension.GetParamResolved("job_query_millisecs", actionParams, modParams, false, "1000");
            if (!Misc.IsNumeric(jobQueryTimerStr)) jobQueryTimerStr = "5000";
            int jobQueryTimer = int.Parse(jobQueryTimerStr);
            if (jobQueryTimer < 1000) jobQueryTimer = 1000;

            // Error variables are cleared and success is set to False before validation.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            #region business logic

            try
            {
                // Only the application path is required; every other option has a default.
                if (string.IsNullOrEmpty(appPath))
                {
                    throw new Exception("i18n_txt_rpt_docubridge_error_in_import_app_path_missing");
                }

                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                // DoB is set here and then used by ManagedImport, AutoImport and Import.
                DoB = Connect(user, password, userLogon, useNewConnection, baseAddressOverride);

                // Passed by ref. ManagedImport replaces it with the job XML only for a real import
                // in sync mode, so in async or test mode it stays an empty document.
                XmlDocument xJobResult = new XmlDocument();
                // In test mode the returned string is "true" or "false" rather than a job id.
                string jobId = ManagedImport(activity, appPath, appSequences, useAsyncMode, progressText, containerId, asNewApplication, jobQueryTimer, importHyperlinks, importBookmarks, setAsCurrentVersion, groupedChildApp, groupedChildSeq, ref xJobResult, isTestMode, format);

                // in test mode the result tells whether an import would be possible
                if (isTestMode)
                {
                    // The outcome string is compared case-insensitively and stored via
                    // bool.ToString, so the variable gets "True" or "False". The job id variable
                    // is cleared because no job was started.
                    if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, jobId.Equals("true", StringComparison.InvariantCultureIgnoreCase).ToString());
                    if (!string.IsNullOrEmpty(saveDoBJobIdTo)) Extension.SetVariable(saveDoBJobIdTo, "");
                    return;
                }

                // Applies only to real imports; an empty id counts as a failure, in addition to
                // ManagedImport's own null check.
                if (string.IsNullOrEmpty(jobId))
                {
                    throw new Exception("i18n_txt_rpt_docubridge_error_import_no_jobid");
                }
                // Job id and success are stored before the result XML. In sync mode the job has
                // already completed at this point.
                if (!string.IsNullOrEmpty(saveDoBJobIdTo)) Extension.SetVariable(saveDoBJobIdTo, jobId);
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);

                if (!useAsyncMode)
                {
                    // Only sync mode has job XML; in async mode xJobResult is still empty, so
                    // nothing is stored.
                    if (!string.IsNullOrEmpty(saveJobResultToVar))
                    {
                        // The data variable "<name>_" gets the job XML and the named variable
                        // points to it.
                        Extension.SetVariable(saveJobResultToVar + "_", xJobResult.OuterXml);
                        Extension.SetVariable(saveJobResultToVar, saveJobResultToVar + "_");
                    }
                    if (!string.IsNullOrEmpty(saveJobResultToFile))
                    {
                        // A failed file save goes to HandleError instead of SetError and does not
                        // end the action; the variables written above stay as they are.
                        try
                        {
                            xJobResult.Save(saveJobResultToFile);
                        }
                        catch (Exception f)
                        {
                            Extension.HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, "Error saving result to file " + saveJobResultToFile, f);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Pool, index-file, preview and job failures, each carrying its own i18n key, are
                // reported under the import subject.
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_in_import", reportError, saveErrorTo, saveErrorCodeTo);
            }

            #endregion business logic
        }

        /// <summary>
        /// CheckInFile
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>CheckInFile(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{AB36DF8E-788F-48E3-BBCB-63061761A765}", Category = CATEGORY, Subject = "Import", Check = "Check in single File", Parameters = P_COMMON_PARAMS
                         + ",file_path"
                         + ",document_type"
                         + ",description"
                         + ",version"
                         + ",set_current_version"
                         + ",save_document_id_to"
                         + ",save_version_id_to"
                         + ",save_object_id_to", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void CheckInFile(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters back the check-in options below.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;

            string user = Extension.GetParamResolved(P_DB_USER, actionParams, modParams, false, "");
            string password = Extension.GetParamResolved(P_DB_PW, actionParams, modParams, false, "");
            bool userLogon = Misc.BoolFromString(Extension.GetParamResolved(P_DB_USER_LOGON, actionParams, modParams, false, "false"));
            bool useNewConnection = Misc.BoolFromString(Extension.GetParamResolved(P_DB_NEW_CONNECTION, actionParams, modParams, false, "false"));
            string baseAddressOverride = Extension.GetParamResolved(P_FOUNDATION_URL, actionParams, modParams, false, string.Empty);

            // Path of the local file to check in; it is required below.
            string filePath = Extension.GetParamResolved("file_path", actionParams, modParams, false, "");
            string version = Extension.GetParamResolved("version", actionParams, modParams, false, "").Trim();
            string description = Extension.GetParamResolved("description", actionParams, modParams, false, "").Trim();
            // Description and document type describe the new document and are passed on trimmed.
            string documentType = Extension.GetParamResolved("document_type", actionParams, modParams, false, "").Trim();
            bool setCurrentVersion = Misc.BoolFromString(Extension.GetParamResolved("set_current_version", actionParams, modParams, false, "false"));
            string saveDocumentIdTo = Extension.GetParamResolved("save_document_id_to", actionParams, modParams, false, "").Trim();
            string saveVersionIdTo = Extension.GetParamResolved("save_version_id_to", actionParams, modParams, false, "").Trim();
            string saveObjectIdTo = Extension.GetParamResolved("save_object_id_to", actionParams, modParams, false, "").Trim();

            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();
            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");

            // Error variables are cleared and success is set to False before validation.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            try
            {
                // A missing file path reuses the "app path missing" key of the Import action.
                if (string.IsNullOrEmpty(filePath))
                {
                    throw new Exception("i18n_txt_rpt_docubridge_error_in_import_app_path_missing");
                }

                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                // Connects with the resolved credentials, without the parameter-dictionary
                // overload.
                DoB = Connect(user, password, userLogon, useNewConnection, baseAddressOverride);

                // The returned ids are read as [document, version, object]; the indexes require at
                // least three entries.
                var ids = DoB.ImportSingleDocument(filePath, setCurrentVersion, documentType, version, description);

                // report results
                if (!string.IsNullOrEmpty(saveDocumentIdTo)) Extension.SetVariable(saveDocumentIdTo, ids[0]);
                if (!string.IsNullOrEmpty(saveVersionIdTo)) Extension.SetVariable(saveVersionIdTo, ids[1]);
                if (!string.IsNullOrEmpty(saveObjectIdTo)) Extension.SetVariable(saveObjectIdTo, ids[2]);
                // Success is written after all requested ids are stored.
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_in_import", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }

        /// <summary>
        /// CheckInFile2
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>CheckInFile2(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{AE985E5D-7C62-4AB9-BD90-4D2B3CDE8DA2}", Category = CATEGORY, Subject = "Import", Check = "Check in single file as new Version to existing Document", Parameters = P_COMMON_PARAMS
                         + ",file_path"
                         + ",dvo_document_id"
                         + ",dvo_version_id"
                         + ",version"
                         + ",set_current_version"
                         + ",save_document_id_to"
                         + ",save_version_id_to"
                         + ",save_object_id_to", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void CheckInFile2(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters back the check-in options below.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;

            string user = Extension.GetParamResolved(P_DB_USER, actionParams, modParams, false, "");
            string password = Extension.GetParamResolved(P_DB_PW, actionParams, modParams, false, "");
            bool userLogon = Misc.BoolFromString(Extension.GetParamResolved(P_DB_USER_LOGON, actionParams, modParams, false, "false"));
            bool useNewConnection = Misc.BoolFromString(Extension.GetParamResolved(P_DB_NEW_CONNECTION, actionParams, modParams, false, "false"));
            string baseAddressOverride = Extension.GetParamResolved(P_FOUNDATION_URL, actionParams, modParams, false, string.Empty);

            string filePath = Extension.GetParamResolved("file_path", actionParams, modParams, false, "");
            string version = Extension.GetParamResolved("version", actionParams, modParams, false, "").Trim();
            // Ids of the existing document and version that the file is added to as a new version.
            string documentId = Extension.GetParamResolved("dvo_document_id", actionParams, modParams, false, "").Trim();
            string versionId = Extension.GetParamResolved("dvo_version_id", actionParams, modParams, false, "").Trim();
            bool setCurrentVersion = Misc.BoolFromString(Extension.GetParamResolved("set_current_version", actionParams, modParams, false, "false"));
            string saveDocumentIdTo = Extension.GetParamResolved("save_document_id_to", actionParams, modParams, false, "").Trim();
            string saveVersionIdTo = Extension.GetParamResolved("save_version_id_to", actionParams, modParams, false, "").Trim();
            string saveObjectIdTo = Extension.GetParamResolved("save_object_id_to", actionParams, modParams, false, "").Trim();

            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();
            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");

            // Error variables are cleared and success is set to False before validation.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            try
            {
                // A missing file path reuses the same key as Import.
                if (string.IsNullOrEmpty(filePath))
                {
                    throw new Exception("i18n_txt_rpt_docubridge_error_in_import_app_path_missing");
                }

                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                DoB = Connect(user, password, userLogon, useNewConnection, baseAddressOverride);

                // Adds the file as a new version of the existing document. The ids are read in the
                // same [document, version, object] order as in CheckInFile.
                var ids = DoB.AddSingleDocumentAsNewVersion(filePath, documentId, versionId, setCurrentVersion, version);

                // report results
                if (!string.IsNullOrEmpty(saveDocumentIdTo)) Extension.SetVariable(saveDocumentIdTo, ids[0]);
                if (!string.IsNullOrEmpty(saveVersionIdTo)) Extension.SetVariable(saveVersionIdTo, ids[1]);
                if (!string.IsNullOrEmpty(saveObjectIdTo)) Extension.SetVariable(saveObjectIdTo, ids[2]);
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_in_import", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }

        /// <summary>
        /// CheckInFile3
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>CheckInFile3(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{8A3B6D8D-0A7B-4CB7-BFC5-A8CB2D0B37CA}", Category = CATEGORY, Subject = "Import", Check = "Check in single file as new Object to existing Version", Parameters = P_COMMON_PARAMS
                         + ",file_path"
                         + ",dvo_document_id"
                         + ",dvo_version_id"
                         + ",set_current_version"
                         + ",save_object_id_to", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void CheckInFile3(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters back the check-in options below.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;

            string user = Extension.GetParamResolved(P_DB_USER, actionParams, modParams, false, "");
            string password = Extension.GetParamResolved(P_DB_PW, actionParams, modParams, false, "");
            bool userLogon = Misc.BoolFromString(Extension.GetParamResolved(P_DB_USER_LOGON, actionParams, modParams, false, "false"));
            bool useNewConnection = Misc.BoolFromString(Extension.GetParamResolved(P_DB_NEW_CONNECTION, actionParams, modParams, false, "false"));
            string baseAddressOverride = Extension.GetParamResolved(P_FOUNDATION_URL, actionParams, modParams, false, string.Empty);

            string filePath = Extension.GetParamResolved("file_path", actionParams, modParams, false, "");
            // Ids of the existing document and version that receive the file as an additional
            // object.
            string documentId = Extension.GetParamResolved("dvo_document_id", actionParams, modParams, false, "").Trim();
            string versionId = Extension.GetParamResolved("dvo_version_id", actionParams, modParams, false, "").Trim();
            bool setCurrentVersion = Misc.BoolFromString(Extension.GetParamResolved("set_current_version", actionParams, modParams, false, "false"));
            string saveObjectIdTo = Extension.GetParamResolved("save_object_id_to", actionParams, modParams, false, "").Trim();

            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();
            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");

            // Error variables are cleared and success is set to False before validation.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            try
            {
                // A missing file path reuses the same key as Import.
                if (string.IsNullOrEmpty(filePath))
                {
                    throw new Exception("i18n_txt_rpt_docubridge_error_in_import_app_path_missing");
                }

                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                DoB = Connect(user, password, userLogon, useNewConnection, baseAddressOverride);

                // Only the third id, the new object, is stored; the document and version already
                // exist.
                var ids = DoB.AddSingleDocumentAsNewObjectToExistingVersion(filePath, documentId, versionId, setCurrentVersion);

                // report results
                if (!string.IsNullOrEmpty(saveObjectIdTo)) Extension.SetVariable(saveObjectIdTo, ids[2]);
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_in_import", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }

        /// <summary>
        /// AssistedCompilation
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>AssistedCompilation(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{16FAA674-009A-4CC9-9F09-ED79897D76C3}", Category = CATEGORY, Subject = "Import", Check = "Auto Compilation", Parameters = P_COMMON_PARAMS
                         + ",cms_type"
                         + ",cms_specific_params"
                         + ",dvo_folder_id"
                         + ",operation"
                         + ",docubridge_specific_params"
                         + "," + P_SAVE_RESULT_TO, CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void AssistedCompilation(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters back the compilation options
            // below.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;

            string user = Extension.GetParamResolved(P_DB_USER, actionParams, modParams, false, "");
            string password = Extension.GetParamResolved(P_DB_PW, actionParams, modParams, false, "");
            bool userLogon = Misc.BoolFromString(Extension.GetParamResolved(P_DB_USER_LOGON, actionParams, modParams, false, "false"));
            bool useNewConnection = Misc.BoolFromString(Extension.GetParamResolved(P_DB_NEW_CONNECTION, actionParams, modParams, false, "false"));
            string baseAddressOverride = Extension.GetParamResolved(P_FOUNDATION_URL, actionParams, modParams, false, string.Empty);

            // Target folder id; it is passed on without validation.
            string folderId = Extension.GetParamResolved("dvo_folder_id", actionParams, modParams, false, "").Trim();
            string cmsType = Extension.GetParamResolved("cms_type", actionParams, modParams, false, "").Trim();
            string operation = Extension.GetParamResolved("operation", actionParams, modParams, false, "").Trim();
            string cmsSpecificParams = Extension.GetParamResolved("cms_specific_params", actionParams, modParams, false, "").Trim();
            string docuBridgeSpecificParams = Extension.GetParamResolved("docubridge_specific_params", actionParams, modParams, false, "").Trim();
            string saveResultTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams, false, "").Trim();

            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();
            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");

            // Error variables are cleared and success is set to False before validation.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            try
            {
                // The CMS type is the only required text parameter.
                if (string.IsNullOrEmpty(cmsType))
                {
                    throw new Exception("i18n_txt_rpt_docubridge_error_in_assistedcomp_no_cmstype");
                }

                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                // cms_specific_params is loaded through GetXmlDocument and must yield a document.
                // docubridge_specific_params is not checked and may be passed on as null.
                XmlDocument xCmsParams = Extension.GetXmlDocument(cmsSpecificParams, false, activity, null);
                if (xCmsParams == null) throw new Exception("i18n_txt_rpt_docubridge_error_in_assistedcomp_no_cmsparams");
                XmlDocument xDocuBridgeParams = Extension.GetXmlDocument(docuBridgeSpecificParams, false, activity, null);

                DoB = Connect(user, password, userLogon, useNewConnection, baseAddressOverride);

                // The server assigns content to the folder according to the type, operation and
                // both parameter documents.
                XmlDocument xResult = DoB.AutoAssign(folderId, cmsType, operation, xCmsParams, xDocuBridgeParams);

                // Success is set before the result is stored. A null result still counts as
                // success and only skips the result variables.
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
                if (!string.IsNullOrEmpty(saveResultTo) && xResult != null)
                {
                    // The pointer variable is written first, then the data variable "<name>_" with
                    // the result XML.
                    Extension.SetVariable(saveResultTo, saveResultTo + "_");
                    Extension.SetVariable(saveResultTo + "_", xResult.OuterXml);
                }
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_in_assistedcomp", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }

        #region helpers

        /// <summary>
        /// Chooses the target container in priority order: none when importing as a new
        /// application, then the object fetched by containerId, then the single application whose
        /// name matches the grouped child application or else the relative folder name. More than
        /// one match throws, and no match leaves the container null. Test mode returns "true" if
        /// any previewed index file could be imported into that container, otherwise "false";
        /// outside test mode Import starts the job.
        /// </summary>
        public string AutoImport(string poolName, string relativeApplicationFolder, string containerId, bool asNewApplication, string[] indexFiles, bool importHyperlinks, bool importBookmarks, bool setAsCurrentVersion, string groupedChildApp, string groupedChildSeq, bool isTest, string importFormat)
        {
            Document container;
            if (asNewApplication)
            {
                container = null;
            }
            else if (!string.IsNullOrEmpty(containerId))
            {
                // Get receives one id and First takes its result. An object that is not a Document
                // becomes null through "as", which then means importing as a new application.
                container = DoB.Get(new string[] { containerId }).First() as Document;
            }
            else
            {
                string applicationName = relativeApplicationFolder;
                // A grouped child application name replaces the folder name for the application
                // lookup.
                if (!string.IsNullOrEmpty(groupedChildApp)) applicationName = groupedChildApp;
                Document[] applications = DoB.GetRelatedApplications(applicationName).ToArray();
                if (applications.Length > 1) throw new InvalidOperationException("i18n_txt_rpt_docubridge_error_more_than_one_app_match");
                container = applications.FirstOrDefault();
            }

            if (isTest)
            {
                var previews = DoB.GetSubmissionImportPreview(poolName, indexFiles).ToArray();
                // A preview qualifies if it has no error, can be imported into the container and,
                // when a format is given, has a GeneralFormat equal to it ignoring case. Example:
                // an empty format accepts any format.
                var importable = previews.Where(p => !p.HasError() && p.CanImportTo(container) && (string.IsNullOrEmpty(importFormat) || p.GeneralFormat.Equals(importFormat, StringComparison.CurrentCultureIgnoreCase))).ToArray();
                return importable.Any() ? "true" : "false";
            }

            return Import(poolName, indexFiles, container, importHyperlinks, importBookmarks, setAsCurrentVersion, groupedChildApp, groupedChildSeq, importFormat);
        }

        /// <summary>
        /// Applies the same filter as the test preview. If nothing qualifies, one of two keys is
        /// thrown: several index files means their sequences already exist, a single file means no
        /// format matched. Otherwise all qualifying previews become import DTOs with the given
        /// flags and are sent as one job. The container id is null when there is no container.
        /// </summary>
        public string Import(string poolName, string[] indexFiles, Document container, bool importHyperlinks, bool importBookmarks, bool setAsCurrentVersion, string groupedChildApp, string groupedChildSeq, string format = null)
        {
            var previews = DoB.GetSubmissionImportPreview(poolName, indexFiles).ToArray();
            var importable = previews.Where(p => !p.HasError() && p.CanImportTo(container) && (string.IsNullOrEmpty(format) || p.GeneralFormat.Equals(format, StringComparison.CurrentCultureIgnoreCase))).ToArray();
            if (!importable.Any())
            {
                throw new InvalidOperationException(indexFiles.Count() > 1 ? "i18n_txt_rpt_docubridge_error_seqs_already_exist" : "i18n_txt_rpt_docubridge_error_no_matching_import_format");
            }
            return DoB.ImportSubmissions(poolName, container?.Id, importable.Select(p => p.ToImportDTO(setAsCurrentVersion, importHyperlinks, importBookmarks, groupedChildApp, groupedChildSeq)));
        }

        private string ManagedImport(IWorkflowActivity activity, string appPath, string appSequences, bool isAsnycMode, string progressText, string containerId, bool asNewApplication, int queryTimer, bool importHyperlinks, bool importBookmarks, bool setAsCurrentVersion, string groupedChildApp, string groupedChildSeq, ref XmlDocument xResult, bool isTest, string importFormat)
        {
            // Pools are listed for default(PoolType) only.
            Pool[] pools = DoB.GetPools(default(PoolType)).ToArray();
            // The first pool whose path is a case-insensitive prefix of appPath wins. Example:
            // pool path "D:\p" and appPath "D:\p\app1" give the relative path "app1". With nested
            // pool paths, the order GetPools returns decides.
            Pool pool = pools.FirstOrDefault(p => appPath.StartsWith(p.Path, StringComparison.OrdinalIgnoreCase));
            if (pool == null)
            {
                throw new Exception("i18n_txt_rpt_docubridge_error_pool_path_invalid");
            }

            // Every occurrence of the pool path is removed, ignoring case, and then one leading
            // backslash is dropped.
            string relativeAppPath = appPath.Replace(pool.Path, "", StringComparison.OrdinalIgnoreCase);
            if (relativeAppPath.StartsWith("\\")) relativeAppPath = relativeAppPath.Substring(1);

            // Lists the index files under the relative application folder; an empty list is an
            // error before any sequence check.
            IndexFile[] indexFiles = DoB.GetImportLocationInfo(pool.Name, relativeAppPath, false).ToArray();
            if (!indexFiles.Any())
            {
                throw new Exception("i18n_txt_rpt_docubridge_error_no_index_files");
            }

            // restrict import to the given sequences
            var seqPaths = new List<string>();
            // Each requested sequence needs at least one index file directly in its folder,
            // comparing lowercased relative directory names. Example: application "app1" with
            // sequence "0001" gives "app1\0001", which "App1\0001\index.xml" matches. One missing
            // sequence throws before anything is imported.
            if (!string.IsNullOrEmpty(appSequences) && !appSequences.Equals("*"))
            {
                foreach (string seq in appSequences.Split(','))
                {
                    // This Replace is case-insensitive, like the one above, so a path differing
                    // only in case from the pool path is still made relative here.
                    string seqPath = Path.Combine(appPath.Replace(pool.Path, "", StringComparison.OrdinalIgnoreCase), seq).ToLower();
                    if (seqPath.StartsWith("\\")) seqPath = seqPath.Substring(1);
                    bool isMissing = true;
                    foreach (IndexFile indexFile in indexFiles)
                    {
                        if (Path.GetDirectoryName(indexFile.Path.ToLower()).Equals(seqPath))
                        {
                            isMissing = false;
                            break;
                        }
                    }
                    if (isMissing)
                    {
                        throw new Exception("i18n_txt_rpt_docubridge_error_no_index_files_for_seqs");
                    }
                    // seqPaths keeps the lowercased forms so the filter below can compare
                    // directory names directly.
                    seqPaths.Add(seqPath);
                }
            }

            string jobId;
            try
            {
                // With sequences given, only their index files are passed on; each file's
                // directory is lowercased so it can match seqPaths. Without sequences, every index
                // file is passed.
                if (seqPaths.Count > 0)
                {
                    jobId = AutoImport(pool.Name, relativeAppPath, containerId, asNewApplication, indexFiles.Where(f => seqPaths.Contains(Path.GetDirectoryName(f.Path).ToLower())).Select(f => f.Path).ToArray(), importHyperlinks, importBookmarks, setAsCurrentVersion, groupedChildApp, groupedChildSeq, isTest, importFormat);
                }
                else
                {
                    jobId = AutoImport(pool.Name, relativeAppPath, containerId, asNewApplication, indexFiles.Select(f => f.Path).ToArray(), importHyperlinks, importBookmarks, setAsCurrentVersion, groupedChildApp, groupedChildSeq, isTest, importFormat);
                }
            }
            catch (Exception e)
            {
                // The failure is logged with its stack and rethrown as a plain Exception carrying
                // only the message, so an i18n key from AutoImport or Import is what SetError
                // sees.
                Logger.Error(e.Message, e);
                throw new Exception(e.Message);
            }

            // A null id from the server is turned into its own i18n key.
            if (jobId == null)
            {
                throw new Exception("i18n_txt_rpt_docubridge_error_starting_import_job");
            }

            // Only real imports in sync mode wait. The job XML from polling replaces xResult for
            // the caller.
            if (!isTest && !isAsnycMode)
            {
                xResult = WaitForJobCompletion(activity, jobId, progressText, queryTimer);
            }
            return jobId;
        }

        #endregion helpers
    }
}

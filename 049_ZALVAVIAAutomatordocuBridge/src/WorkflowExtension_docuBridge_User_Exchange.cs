/*
 * Starts import and export jobs for exchange packages in a pool on the remote system. Unless async
 * mode is requested, the action blocks until the job finishes by polling through
 * WaitForJobCompletion. Both actions follow the same steps: resolve parameters, normalize the
 * polling interval, reset the error and success variables, connect into DoB, start the job, and
 * store the job id and success. Any exception, including a null job id or a failed job state
 * reported by the poller, goes to SetError with the exchange error subject.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Common.Logging;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator.docuBridge
{
    public partial class WorkflowExtension_docuBridge
    {
        /// <summary>
        /// ExchangeImport
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>ExchangeImport(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{8CDB3EB1-7DBB-4319-991E-A7C0A7B94011}", Category = CATEGORY, Subject="Exchange", Check = "Import", Parameters = P_COMMON_PARAMS
                         + ",pool_name"
                         + ",package_name"
                         + ",save_docubridge_jobid_to"
                         + ",use_async_mode"
                         + ",job_query_millisecs", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void ExchangeImport(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters back the resolution below.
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

            // pool_name and package_name are not trimmed or validated here; empty values go to the
            // server as they are.
            string poolName = Extension.GetParamResolved("pool_name", actionParams, modParams, false, "");
            string packageName = Extension.GetParamResolved("package_name", actionParams, modParams, false, "");
            // Name of the variable that receives the remote job id; it is written only after the
            // job has been started and, in sync mode, completed.
            string saveDoBJobIdTo = Extension.GetParamResolved("save_docubridge_jobid_to", actionParams, modParams, false, "").Trim();
            bool useAsyncMode = Misc.BoolFromString(Extension.GetParamResolved("use_async_mode", actionParams, modParams, false, "false"));
            // Polling interval rules: an unset parameter defaults to 1000 ms, a non-numeric value
            // becomes 5000, and anything below 1000 is raised to 1000. Examples: "fast" gives
            // 5000, "250" gives 1000 and "3000" gives 3000.
            string jobQueryTimerStr = Extension.GetParamResolved("job_query_millisecs", actionParams, modParams, false, "1000");
            if (!Misc.IsNumeric(jobQueryTimerStr)) jobQueryTimerStr = "5000";
            int jobQueryTimer = int.Parse(jobQueryTimerStr);
            if (jobQueryTimer < 1000) jobQueryTimer = 1000;

            // Error variables are cleared and success is set to False before the job starts, so a
            // failure leaves a defined False.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            #region business logic

            try
            {
                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                // Connect reuses a cached connection for the same base address and user unless a
                // new connection was requested.
                DoB = Connect(user, password, userLogon, useNewConnection, baseAddressOverride);

                // Returns the id of the started job; null means the job could not be started and
                // is turned into an i18n error.
                string jobId = DoB.ExchangeImport(poolName, packageName);

                if (jobId == null)
                {
                    throw new Exception("i18n_txt_rpt_docubridge_cannot_start_exchange_job");
                }
                // In sync mode the action returns only after the job reports completion, and the
                // job XML returned by the wait is discarded. An Aborted or Faulted job throws, so
                // neither the job id nor success is written in that case.
                if (!useAsyncMode)
                {
                    WaitForJobCompletion(activity, jobId, progressText, jobQueryTimer);
                }
                // In async mode the id is stored right away, so a later QueryJob can follow the
                // job.
                if (!string.IsNullOrEmpty(saveDoBJobIdTo)) Extension.SetVariable(saveDoBJobIdTo, jobId);
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
                
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_in_exchange", reportError, saveErrorTo, saveErrorCodeTo);
            }

            #endregion business logic
        }

        /// <summary>
        /// ExchangeExport
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>ExchangeExport(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{A8142863-0BF4-40E4-B2B5-6B5DB03821D3}", Category = CATEGORY, Subject = "Exchange", Check = "Export", Parameters = P_COMMON_PARAMS
                         + ",pool_name"
                         + ",package_name"
                         + ",folder_ids"
                         + ",is_recursive_mode"
                         + ",save_docubridge_jobid_to"
                         + ",use_async_mode"
                         + ",job_query_millisecs", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void ExchangeExport(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose static parameters back the resolution below.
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

            string poolName = Extension.GetParamResolved("pool_name", actionParams, modParams, false, "");
            string packageName = Extension.GetParamResolved("package_name", actionParams, modParams, false, "");
            // Comma-separated folder ids limiting what is exported; see the split further down.
            string folderIds = Extension.GetParamResolved("folder_ids", actionParams, modParams, false, "");
            // Unlike the other flags, this one is resolved with an empty default, which is handed
            // to BoolFromString as it is.
            bool recursiveMode = Misc.BoolFromString(Extension.GetParamResolved("is_recursive_mode", actionParams, modParams, false, ""));
            string saveDoBJobIdTo = Extension.GetParamResolved("save_docubridge_jobid_to", actionParams, modParams, false, "").Trim();
            bool useAsyncMode = Misc.BoolFromString(Extension.GetParamResolved("use_async_mode", actionParams, modParams, false, "false"));
            // Same interval normalization as the import: default 1000, non-numeric 5000, minimum
            // 1000.
            string jobQueryTimerStr = Extension.GetParamResolved("job_query_millisecs", actionParams, modParams, false, "1000");
            if (!Misc.IsNumeric(jobQueryTimerStr)) jobQueryTimerStr = "5000";
            int jobQueryTimer = int.Parse(jobQueryTimerStr);
            if (jobQueryTimer < 1000) jobQueryTimer = 1000;

            // Error variables are cleared and success is set to False before the job starts.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            #region business logic

            try
            {
                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                DoB = Connect(user, password, userLogon, useNewConnection, baseAddressOverride);

                // folder_ids is split on commas as it is, without trimming or removing empty
                // parts. Example: "1, 2" gives ["1", " 2"]. An empty parameter gives an empty
                // list.
                var folders = new List<string>();
                if (!string.IsNullOrEmpty(folderIds))
                    folders.AddRange(folderIds.Split(','));

                // The recursive flag is forwarded unchanged with the folder list; a null job id
                // means the export was not started.
                string jobId = DoB.ExchangeExport(poolName, packageName, folders, recursiveMode);

                if (jobId == null)
                {
                    throw new Exception("i18n_txt_rpt_docubridge_cannot_start_exchange_job");
                }
                // Sync mode waits for completion, and a failed job state throws before the job id
                // and success are stored.
                if (!useAsyncMode)
                {
                    WaitForJobCompletion(activity, jobId, progressText, jobQueryTimer);
                }
                if (!string.IsNullOrEmpty(saveDoBJobIdTo)) Extension.SetVariable(saveDoBJobIdTo, jobId);
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);

            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_in_exchange", reportError, saveErrorTo, saveErrorCodeTo);
            }

            #endregion business logic
        }
    }
}

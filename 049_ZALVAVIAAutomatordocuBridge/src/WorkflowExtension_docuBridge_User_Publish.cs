/*
 * Starts a publishing job and optionally waits for it. Publish forwards every action parameter not
 * listed among the common keys as a publishing parameter, parses the pool type and calls
 * DoB.Publish. In sync mode it hands the job id to WaitForJobCompletion, which polls the job
 * service until the job reports completion and converts it to XML through ToJobXml. An aborted or
 * faulted job makes the poller throw, and Publish reports that through SetError.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Xml;
using Common.Logging;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator.docuBridge
{
    public partial class WorkflowExtension_docuBridge
    {
        /// <summary>
        /// Publish
        /// </summary>
        /// <param name="activity">Hosting workflow activity.</param>
        /// <param name="modParams">Dynamic parameters as variable or config value if the corresponding dynamic parameter has a value, otherwise defaults to static params.</param>
        /// <example>Publish(report.xml)</example>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{DEA09E0E-D1DE-4718-BB49-4552D60200E7}", Category = CATEGORY, Subject = "Publish", Check = "Publish", Parameters = P_COMMON_PARAMS
                         + ",pool_type"
                         + ",pool_name"
                         + ",application_name"
                         + ",folder_id"
                         + ",format"
                         + ",save_docubridge_jobid_to"
                         + ",job_query_millisecs"
                         + ",use_async_mode"
                         + ",named_param_validate"
                         + ",named_param_links", CommonParams = P_COMMON_PARAMS, LicKey = LICKEY)]
        public void Publish(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects the implementation whose parameters are also forwarded to the publishing
            // options.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;

            bool reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));

            // setting or resetting variables holding error code and message
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams, false, "").Trim();
            string saveErrorCodeTo = Extension.GetParamResolved(P_SAVE_ERRORCODE_TO, actionParams, modParams, false, "").Trim();
            // setting or resetting variable holding success flag
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();

            string progressText = Extension.GetParamResolved(P_PROGRESS_TEXT, actionParams, modParams, false, "");

            // The pool type is kept as text until it is parsed into PoolType inside the try.
            string poolType = Extension.GetParamResolved("pool_type", actionParams, modParams, false, "");
            string poolName = Extension.GetParamResolved("pool_name", actionParams, modParams, false, "");
            string applicationName = Extension.GetParamResolved("application_name", actionParams, modParams, false, "");
            string folderId = Extension.GetParamResolved("folder_id", actionParams, modParams, false, "");
            string format = Extension.GetParamResolved("format", actionParams, modParams, false, "");
            string saveDoBJobIdTo = Extension.GetParamResolved("save_docubridge_jobid_to", actionParams, modParams, false, "").Trim();
            bool useAsyncMode = Misc.BoolFromString(Extension.GetParamResolved("use_async_mode", actionParams, modParams, false, "false"));
            // Polling interval: default 1000 ms, non-numeric values become 5000, and values below
            // 1000 are raised to 1000.
            string jobQueryTimerStr = Extension.GetParamResolved("job_query_millisecs", actionParams, modParams, false, "1000");
            if (!Misc.IsNumeric(jobQueryTimerStr)) jobQueryTimerStr = "5000";
            int jobQueryTimer = int.Parse(jobQueryTimerStr);
            if (jobQueryTimer < 1000) jobQueryTimer = 1000;

            // Error variables are cleared and success is set to False before connecting.
            ResetErrors(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            #region business logic

            try
            {
                if (!string.IsNullOrEmpty(progressText)) Extension.SetProgressText(activity, progressText, Extension.GetVariable("r_job_id", ""));

                // Connects with user auto-detection.
                DoB = Connect(actionParams, modParams);

                // The format parameter becomes the publishing format name; its parameter
                // dictionary is filled below.
                var options = new PublishingFormat
                {
                    FormatName = format
                };
                var parameters = new Dictionary<string, string>();

                // As in ExecuteCustomProcedure, credentials and the other common parameters are not
                // forwarded; all other non-named parameters are forwarded as publish parameters.
                foreach (var p in actionParams)
                {
                    if (P_COMMON_PARAMS.Contains(p.Key)) continue;
                    // add parameters with named_param_ prefix
                    if (p.Key.StartsWith("named_param_"))
                    {
                        string namedParam = Extension.GetParamResolved(p.Key, actionParams, modParams, false, "");
                        if (namedParam.Contains("="))
                        {
                            // The split keeps any further "=" in the value. A repeated name makes
                            // Add throw into the outer catch.
                            parameters.Add(namedParam.Split(new[] { '=' }, 2)[0], namedParam.Split(new[] { '=' }, 2)[1]);
                        }
                    }
                    else
                    {
                        // resolve all but excluded ones
                        parameters.Add(p.Key, Extension.GetParamResolved(p.Key, actionParams, modParams, false, ""));
                    }
                }
                options.Parameters = parameters;

                PoolType poolTypeEnum;
                try
                {
                    // Enum.Parse is case-sensitive here and also accepts numeric text. A bad pool
                    // type is reported with its own subject and ends the action without reaching
                    // the outer catch.
                    poolTypeEnum = (PoolType)Enum.Parse(typeof(PoolType), poolType);
                }
                catch (Exception e)
                {
                    SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_in_publish_pooltype_param", reportError, saveErrorTo, saveErrorCodeTo);
                    return;
                }

                // A null job id means the job was not started and becomes an i18n error.
                var jobId = DoB.Publish(poolTypeEnum, poolName, applicationName, folderId, null, null, options);

                if (jobId == null)
                {
                    throw new Exception("i18n_txt_rpt_docubridge_error_starting_publishing_job");
                }
                // Unlike the exchange actions, the job id is stored before waiting, so it is still
                // available if the job then fails.
                if (!string.IsNullOrEmpty(saveDoBJobIdTo)) Extension.SetVariable(saveDoBJobIdTo, jobId);
                if (!useAsyncMode)
                {
                    // In sync mode an aborted or faulted job throws here, so success is not set.
                    WaitForJobCompletion(activity, jobId, progressText, jobQueryTimer);
                }
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
                
            }
            catch (Exception e)
            {
                SetError(activity, implementationIndex, e, "i18n_txt_rpt_docubridge_error_in_publish", reportError, saveErrorTo, saveErrorCodeTo);
            }

            #endregion business logic
        }

        /// <summary>
        /// Polls the job until it is completed and returns the job information.
        /// </summary>
        private XmlDocument WaitForJobCompletion(IWorkflowActivity activity, string jobId, string progressText, int queryTimer)
        {
            // Starts as an empty document, which is what the caller gets if building the job XML
            // fails.
            XmlDocument xJob = new XmlDocument();
            try
            {
                // Progress is reported once, before polling starts.
                if (!string.IsNullOrEmpty(progressText)) activity.ReportProgress("[OOB!]" + progressText, -1d, -1d);

                // Needs DoB to implement IFoundationConnector; a failed cast is rethrown like any
                // other failure.
                var jobClient = ((IFoundationConnector)DoB).Get<IJobManagementServicesClient>();
                bool isCompleted = false;
                while (true)
                {
                    var job = jobClient.GetJob(jobId);
                    // A job counts as finished once _completed is non-empty. Its _status is then
                    // checked ignoring case, and Aborted or Faulted throws "Job State: <status>".
                    // The wait has no time limit of its own: it returns only on completion or an
                    // exception.
                    if (!string.IsNullOrEmpty(job["_completed"]))
                    {
                        isCompleted = true;
                        string state = job["_status"];
                        if ("Aborted".Equals(state, StringComparison.OrdinalIgnoreCase) || "Faulted".Equals(state, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new Exception("Job State: " + state);
                        }
                        try
                        {
                            // The finished job is converted with its log window 0 to 100; a
                            // failure here is swallowed and leaves the empty document.
                            xJob = ToJobXml(jobId, job, true, 0, 100);
                        }
                        catch
                        {
                        }
                    }
                    if (isCompleted) break;
                    // Sleeps queryTimer ms between polls, which the callers keep at no less than
                    // 1000.
                    Thread.Sleep(queryTimer);
                }
                return xJob;
            }
            catch (Exception e)
            {
                // Rethrown with only the message, e.g. "Job State: Faulted", which the calling
                // action passes to SetError.
                throw new Exception(e.Message);
            }
        }

    }
}

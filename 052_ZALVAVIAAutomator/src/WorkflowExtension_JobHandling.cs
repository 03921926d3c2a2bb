/*
 * Exposes job-management actions to the workflow engine, one exported method per action. Each
 * action follows the same path: it resolves its parameters from the activity's chosen
 * implementation and modParams through the shared Extension helper, then calls a job management
 * service client, a workflow engine listener or local reporting data. Outcomes go back only
 * through workflow variables (success flag, error text, results) and optional findings, and most
 * failures are caught and logged rather than thrown. Initialize must run before any action,
 * because it builds the Extension from the imported profile and runtime data. Many actions fall
 * back to the current job's r_job_id when job_id is empty, and to r_user_id or r_user_name when
 * the user is not given.
 */
using System;
using System.Globalization;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.IO;
using ZALVAVIA.Automator.docuBridge;
using System.Xml;
using Common.Logging;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.Automator.Models;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// A MEF-composed set of workflow actions. Every public method tagged MethodExport is one
    /// action, identified to the engine by its WorkflowExtensionExport Id, with Parameters listing
    /// the parameter names it offers. Each action takes the activity and modParams and returns
    /// nothing, so callers read its effects from variables.
    /// </summary>
    public class WorkflowExtension_JobHandling
    {
        /// <summary>
        /// Filled by MEF composition. Initialize hands it to the Extension helper, and
        /// GetResultsOnTheFly also reads root groups and severity names from it directly.
        /// </summary>
        [Import] private IProfileData _profileData;
        /// <summary>
        /// Also injected by MEF. Besides feeding Extension, GetResultsOnTheFly uses its Reporting
        /// object to evaluate and read the local job's results.
        /// </summary>
        [Import] private IWorkflowRuntimeData _runtimeData;
        /// <summary>
        /// Shared helper for parameter resolution, variables, findings, error handling and service
        /// clients. It stays null until Initialize runs, so an action invoked earlier fails on its
        /// first line.
        /// </summary>
        private Extension _extension;

        /// <summary>
        /// The logger is created on first use rather than at type load, and the Lazy wrapper gives
        /// every call one shared instance.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowExtension_JobHandling>);
        /// <summary>
        /// Building an XmlSerializer is costly, so one instance for JobTemplateList is created per
        /// type and reused by every GetAllowedJobTemplates call.
        /// </summary>
        private static readonly XmlSerializer JobTemplateListSerializer = new XmlSerializer(typeof(JobTemplateList));

        private static ILog Logger => LoggerLazy.Value;

        #region Constants

        /// <summary>
        /// Attribute arguments must be compile-time constants, so the category and subject strings
        /// shared by every export are declared as const.
        /// </summary>
        private const string Category = "Internal";
        private const string JobControl = "Job Control";

        /// <summary>
        /// Parameter keys read through GetParamResolved by several actions. Renaming one changes
        /// which parameter every user of the constant reads.
        /// </summary>
        private const string P_USER_NAME = "user_name";
        private const string P_USER_ID = "user_id";
        private const string P_REPORT_ERROR = "report_error";
        private const string P_SAVE_ERROR_TO = "save_error_to";
        private const string P_SAVE_SUCCESS_TO = "save_success_to";
        private const string P_SAVE_RESULT_TO = "save_result_to";

        #endregion

        /// <summary>
        /// Exported with an empty Id and no parameters. It builds the Extension from the two
        /// imported objects, and it must be called before any action below. The context argument is
        /// not used.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "", Category = Category, Subject = "", Check = "", Parameters = "", LicKey = "General")]
        public void Initialize(string context = null)
        {
            _extension = new Extension(_profileData, _runtimeData);
        }

        #region JobHandling methods

        /// <summary>
        /// Reads a job's results into a variable. A remote job is asked through the service, and
        /// the service text is cut at the first '|'. The running job is evaluated locally into a
        /// "Name:count;" summary per severity.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{C49B28E8-1382-478A-A22E-6BF579E5B28E}", Category = Category,
            Subject = JobControl, Check = "Get Job Results (on the fly)", Parameters = "job_id,save_result_to,report_errors,save_success_to", LicKey = "General")]
        public void GetResultsOnTheFly(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Every action starts this way: GetActionParamsIndex picks the entry of
            // activity.Implementations that applies to this call, and that entry's
            // ActionParameters are resolved together with modParams. The same index is passed to
            // Finding, so findings attach to that implementation.
            int menuItemIndex = _extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[menuItemIndex].ActionParameters;

            // job_id selects the source. A value different from the current r_job_id is fetched
            // remotely. An empty value, or the current job's own id, is evaluated from local
            // reporting data.
            var jobId = _extension.GetParamResolved("job_id", actionParams, modParams);
            var resultTo = _extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams).Trim();
            var reportErrors = Misc.BoolFromString(_extension.GetParamResolved("report_errors", actionParams, modParams, false, "false"));
            var successTo = _extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams);

            // Test runs leave before any variable is written, so successTo keeps whatever value it
            // had before.
            if (activity.IsTest) { return; }
            // successTo is pre-set to false, so every exit that does not reach a success
            // assignment below leaves it false.
            if (!string.IsNullOrEmpty(successTo))
            {
                _extension.SetVariable(successTo, "false");
            }

            //get job results from remote job if job id is given
            if (!string.IsNullOrEmpty(jobId) && !jobId.Equals(_extension.GetVariable("r_job_id", "")))
            {
                try
                {
                    IJobManagementServicesClient client = _extension.GetJobManagementServicesClient();
                    var results = client.GetJobResults(jobId);
                    if (!string.IsNullOrEmpty(resultTo))
                    {
                        // Only the text before the first '|' of the service answer is stored: for
                        // a reply "A|B|C", resultTo receives "A". If the reply has no '|', IndexOf
                        // returns -1, Substring throws, and the catch below clears resultTo.
                        _extension.SetVariable(resultTo, results.Substring(0, results.IndexOf("|", StringComparison.Ordinal)));
                    }

                    if (!string.IsNullOrEmpty(successTo))
                    {
                        _extension.SetVariable(successTo, "true");
                    }
                }
                catch (Exception e)
                {
                    // On failure a finding is raised only when report_errors is true. The
                    // exception is always logged, and resultTo is blanked so a value from an
                    // earlier run is not read as current. successTo stays false from the pre-set.
                    if (reportErrors)
                    {
                        _extension.Finding(activity, menuItemIndex, "Could not get job results", false, e.Message);
                    }
                    Logger.Error("Could not get job results.", e);
                    if (!string.IsNullOrEmpty(resultTo))
                    {
                        _extension.SetVariable(resultTo, "");
                    }
                }
            }
            //otherwise get job results from database in local job
            else
            {
                try
                {
                    // The local path asks Reporting to evaluate results before it reads any group
                    // results for the root groups.
                    _runtimeData.Reporting.EvaluateResults();

                    // Counters are summed per severity level across every root group. Example:
                    // group one reports level 1 twice and level 3 once, group two reports level 1
                    // four times, and the map becomes {1:6, 3:1}.
                    Dictionary<int, int> results = new Dictionary<int, int>();

                    foreach (IWorkflowCompositeItem rootGroup in _profileData.GetRootGroups())
                    {
                        foreach (Severity severity in _runtimeData.Reporting.GetGroupResults(rootGroup.GUID))
                        {
                            if (!results.ContainsKey(severity.Level))
                            {
                                results.Add(severity.Level, 0);
                            }
                            results[severity.Level] += severity.Counter;
                        }
                    }

                    // Builds one "Name:count;" pair per level in the map's enumeration order, each
                    // ending with a semicolon. With level names A and B for the map above, the
                    // text is "A:6;B:1;". No groups or no severities give an empty string.
                    string severityStr = "";
                    foreach (KeyValuePair<int, int> entry in results)
                    {
                        severityStr = severityStr + _profileData.GetSeverity(entry.Key).Name + ":" + entry.Value + ";";
                    }

                    if (!string.IsNullOrEmpty(resultTo))
                    {
                        _extension.SetVariable(resultTo, severityStr);
                    }

                    if (!string.IsNullOrEmpty(successTo))
                    {
                        _extension.SetVariable(successTo, "true");
                    }
                }
                catch (Exception e)
                {
                    if (reportErrors)
                    {
                        // Same failure handling as the remote branch: optional finding, log entry,
                        // blank resultTo, successTo left false.
                        _extension.Finding(activity, menuItemIndex, "Could not get job results", false, e.Message);
                    }
                    Logger.Error("Could not get job results.", e);
                    if (!string.IsNullOrEmpty(resultTo))
                    {
                        _extension.SetVariable(resultTo, "");
                    }
                }
            }
        }

        /// <summary>
        /// Sets or appends a job's comment. It reads the job's settings first, so appending is done
        /// here by string concatenation before a single SetComment call.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{3C4C600C-2C95-4879-A404-D88CFAB129B5}", Category = Category,
            Subject = JobControl, Check = "Set Job Comment", Parameters = "job_id,text,is_append,report_finding,save_success_to", LicKey = "General")]
        public void SetJobComment(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int menuitemIndex = _extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[menuitemIndex].ActionParameters;

            string jobId = _extension.GetParamResolved("job_id", actionParams, modParams);
            var text = _extension.GetParamResolved("text", actionParams, modParams);
            var isAppend = Misc.BoolFromString(_extension.GetParamResolved("is_append", actionParams, modParams, false, "false"));
            var reportFinding = Misc.BoolFromString(_extension.GetParamResolved("report_finding", actionParams, modParams, false, "false"));
            string successTo = _extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();

            // The current job's id, used when job_id is empty.
            string profileJobId = _extension.GetVariable<string>("r_job_id");

            // With neither an explicit nor a current job id there is nothing to address, so the
            // action fails early without contacting the service.
            if (string.IsNullOrEmpty(jobId) && string.IsNullOrEmpty(profileJobId))
            {
                Logger.Error("Job Id not available.");
                if (reportFinding)
                {
                    _extension.Finding(activity, menuitemIndex, "Could not set comment!", false, "Job Id not available.");
                }
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "false");
                }
                return;
            }

            try
            {
                IJobManagementServicesClient client = _extension.GetJobManagementServicesClient();
                //if not jobId is given, use current jobId
                if (string.IsNullOrEmpty(jobId))
                {
                    jobId = profileJobId;
                }
                Dictionary<string, string> settings = client.GetJob(jobId);
                // When appending, the existing _comment value is put in front of the new text with
                // no separator: existing "abc" plus text "def" stores "abcdef". If is_append is
                // false or the job has no _comment, the comment becomes text as given.
                if (settings.ContainsKey(@"_comment") & isAppend)
                {
                    text = settings[@"_comment"] + text;
                }

                client.SetComment(jobId, text);

                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "true");
                }
            }
            catch (Exception e)
            {
                // Any exception from client creation, GetJob or SetComment lands here. successTo
                // is explicitly written false because this action does not pre-set it.
                if (reportFinding)
                {
                    _extension.Finding(activity, menuitemIndex, "Could not set comment for job " + jobId, false, e.Message);
                }
                Logger.Error(handler => handler("Could not set comment for job {0}", jobId), e);
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "false");
                }
            }
        }

        /// <summary>
        /// Assigns a user to a job, identified by a numeric id, a name, or both.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{044141F3-1A8D-426E-8313-D7C658F42C8D}", Category = Category,
            Subject = JobControl, Check = "Set Job User", Parameters = "job_id,user_id,report_finding,save_success_to", LicKey = "General")]
        public void SetJobUser(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int menuitemIndex = _extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[menuitemIndex].ActionParameters;


            var jobId = _extension.GetParamResolved("job_id", actionParams, modParams);
            var userId = _extension.GetParamResolved(P_USER_ID, actionParams, modParams);
            var userName = _extension.GetParamResolved(P_USER_NAME, actionParams, modParams);
            var reportFinding = Misc.BoolFromString(_extension.GetParamResolved("report_finding", actionParams, modParams, false, "false"));
            var successTo = _extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();

            var jobIdInProfile = _extension.GetVariable<string>("r_job_id");
            // Only when user id and user name are both empty is the current user's r_user_id used.
            // The name then stays empty.
            if (string.IsNullOrEmpty(userId) && string.IsNullOrEmpty(userName))
            {
                userId = _extension.GetVariable<string>("r_user_id");
            }

            // Empty or non-numeric text becomes a null id, so SetUser may receive a null id with
            // only a name.
            int? intUserId = int.TryParse(userId, out int outUserId) ? outUserId : (int?)null;

            try
            {
                IJobManagementServicesClient client = _extension.GetJobManagementServicesClient();

                //if not jobId is given, use current jobId
                if (string.IsNullOrEmpty(jobId))
                {
                    jobId = jobIdInProfile;
                }
                // This check sits inside the try, after the client is created. A failure to create
                // the client therefore reaches the catch before an empty job id is noticed.
                if (string.IsNullOrEmpty(jobId))
                {
                    Logger.Error("Job id is empty!");
                    if (reportFinding)
                    {
                        _extension.Finding(activity, menuitemIndex, "Could not set user for job " + jobId, false, "Job id is empty!");
                    }
                    if (!string.IsNullOrEmpty(successTo))
                    {
                        _extension.SetVariable(successTo, "false");
                    }
                    return;
                }

                client.SetUser(jobId, intUserId, userName);
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "true");
                }
            }
            catch (Exception e)
            {
                Logger.Error(@"Could not set user", e);

                if (reportFinding)
                {
                    _extension.Finding(activity, menuitemIndex, @"Could not set user", false, e.Message);
                }
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, @"false");
                }
            }
        }

        /// <summary>
        /// Reads one setting of a job into a variable. It fetches the job's whole settings
        /// dictionary and looks up the key here.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{2192E9BB-07BD-4277-AA94-77B1165AE5A7}", Category = Category,
            Subject = JobControl, Check = "Get Job Setting", Parameters = "job_id,key,save_to,report_finding,save_success_to", LicKey = "General")]
        public void GetJobSetting(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int menuitemIndex = _extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[menuitemIndex].ActionParameters;

            string jobId = _extension.GetParamResolved("job_id", actionParams, modParams);
            string key = _extension.GetParamResolved("key", actionParams, modParams);
            string saveTo = _extension.GetParamResolved("save_to", actionParams, modParams).Trim();
            var reportFinding = Misc.BoolFromString(_extension.GetParamResolved("report_finding", actionParams, modParams, false, "false"));
            var successTo = _extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();

            string profilejobId = _extension.GetVariable<string>("r_job_id");

            // A job (explicit or current) and a key are both required. If either is missing, the
            // action fails before the service is called.
            if ((string.IsNullOrEmpty(jobId) && string.IsNullOrEmpty(profilejobId)) || string.IsNullOrEmpty(key))
            {
                Logger.Error("Job id and/or key not available.");
                if (reportFinding)
                {
                    _extension.Finding(activity, menuitemIndex, "Could not get job setting!", false, "Job Id and/or key not provided.");
                }
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "false");
                }

                return;
            }
            try
            {
                IJobManagementServicesClient client = _extension.GetJobManagementServicesClient();
                //if no job is is given, use current job
                if (string.IsNullOrEmpty(jobId))
                {
                    jobId = profilejobId;
                }
                Dictionary<string, string> settings = client.GetJob(jobId);
                if (settings.ContainsKey(key))
                {
                    // When the key is found, saveTo is optional: an empty saveTo still sets
                    // success to true, so the action can serve as a pure existence check.
                    if (!string.IsNullOrEmpty(saveTo))
                    {
                        _extension.SetVariable(saveTo, settings[key]);
                    }
                    if (!string.IsNullOrEmpty(successTo))
                    {
                        _extension.SetVariable(successTo, "true");
                    }
                }
                else
                {
                    // A missing key is not an exception. It is logged, followed by every setting
                    // the job does have at info level, which helps spot a misspelt key, and
                    // success is set to false.
                    Logger.Error(handler => handler("Key not found:{0}", key));
                    foreach (var kvp in settings)
                    {
                        Logger.Info(handler => handler("{0}:{1}", kvp.Key, kvp.Value));
                    }
                    if (reportFinding)
                    {
                        _extension.Finding(activity, menuitemIndex, "Could not get job setting from job " + jobId, false, "Key not found.");
                    }
                    if (!string.IsNullOrEmpty(successTo))
                    {
                        _extension.SetVariable(successTo, "false");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(handler => handler("Could not get job setting for job {0}", jobId), e);

                if (reportFinding)
                {
                    _extension.Finding(activity, menuitemIndex, "Could not get setting from job " + jobId, false, e.Message);
                }
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "false");
                }
            }
        }

        /// <summary>
        /// Writes one setting of a job through the service. It validates its input the same way
        /// GetJobSetting does.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{7AB8727E-FDB2-427F-BA37-14B2DD5301A5}", Category = Category,
            Subject = JobControl, Check = "Update Job Setting", Parameters = "job_id,key,value,report_finding,save_success_to", LicKey = "General")]
        public void UpdateJobSetting(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int menuitemIndex = _extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[menuitemIndex].ActionParameters;

            string jobId = _extension.GetParamResolved("job_id", actionParams, modParams);
            string key = _extension.GetParamResolved("key", actionParams, modParams);
            string value = _extension.GetParamResolved("value", actionParams, modParams);
            var reportFinding = Misc.BoolFromString(_extension.GetParamResolved("report_finding", actionParams, modParams, false, "false"));
            var successTo = _extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();

            string profilejobId = _extension.GetVariable<string>("r_job_id");
            if ((string.IsNullOrEmpty(jobId) && string.IsNullOrEmpty(profilejobId)) || string.IsNullOrEmpty(key))
            {
                Logger.Error("Job id and/or key not given.");
                if (reportFinding)
                {
                    _extension.Finding(activity, menuitemIndex, "Could not update setting", false, "Job Id and/or key not provided.");
                }
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "false");
                }
                return;
            }
            try
            {
                //if no job is is given, use current job
                if (string.IsNullOrEmpty(jobId))
                {
                    jobId = profilejobId;
                }

                IJobManagementServicesClient client = _extension.GetJobManagementServicesClient();
                // Only jobId and key are validated. The value is passed exactly as resolved,
                // untrimmed and possibly empty.
                client.UpdateJobSetting(jobId, key, value);

                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "true");
                }
            }
            catch (Exception e)
            {
                Logger.Error(handler => handler("Could not update job setting for job {0}", jobId), e);
                if (reportFinding)
                {
                    _extension.Finding(activity, menuitemIndex, "Could not update setting for job " + jobId, false, e.Message);
                }
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "false");
                }
            }
        }

        /// <summary>
        /// Reads a job's progress string from the service into a variable.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{EF2B33D5-61AA-4448-A65E-61F506DF9D3C}", Category = Category,
            Subject = JobControl, Check = "Get Job Progress", Parameters = "job_id,save_to,report_finding,save_success_to", LicKey = "General")]
        public void GetJobProgress(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int menuitemIndex = _extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[menuitemIndex].ActionParameters;

            string jobId = _extension.GetParamResolved("job_id", actionParams, modParams);
            string saveTo = _extension.GetParamResolved("save_to", actionParams, modParams).Trim();
            var reportFinding = Misc.BoolFromString(_extension.GetParamResolved("report_finding", actionParams, modParams, false, "false"));
            var successTo = _extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();

            string profileJobId = _extension.GetVariable<string>("r_job_id");

            if (string.IsNullOrEmpty(jobId) && string.IsNullOrEmpty(profileJobId))
            {
                Logger.Error("Job id and/or key not available.");
                if (reportFinding)
                {
                    _extension.Finding(activity, menuitemIndex, "Could not get job progress!", false, "Job Id not provided.");
                }
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "false");
                }
                return;
            }

            try
            {
                IJobManagementServicesClient client = _extension.GetJobManagementServicesClient();
                //if no job is is given, use current job
                if (string.IsNullOrEmpty(jobId))
                {
                    jobId = profileJobId;
                }
                // The service's progress string is stored unchanged in saveTo, and no format is
                // checked.
                var settings = client.GetJobProgress(jobId);
                if (!string.IsNullOrEmpty(saveTo))
                {
                    _extension.SetVariable(saveTo, settings);
                }
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "true");
                }
            }
            catch (Exception e)
            {
                Logger.Error(handler => handler("Could not get job progress for job {0}", jobId), e);

                if (reportFinding)
                {
                    _extension.Finding(activity, menuitemIndex, "Could not get progress from job " + jobId, false, e.Message);
                }
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "false");
                }
            }
        }

        /// <summary>
        /// Reports progress for the current job. In the Adam context it only writes local
        /// variables. Otherwise it sends the progress string to the job service.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{46EEA4EC-81F9-4D46-961F-F1FD81436F17}", Category = Category,
            Subject = JobControl, Check = "Update Job Progress", Parameters = "progress_message,message_is_text,report_finding,save_success_to", LicKey = "General")]
        public void UpdateJobProgress(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int menuitemIndex = _extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[menuitemIndex].ActionParameters;

            // This action has no job_id parameter. It always targets the current job given by
            // r_job_id.
            string jobId = _extension.GetVariable<string>("r_job_id");
            string progressValue = _extension.GetParamResolved("progress_message", actionParams, modParams);
            // message_is_text falls back to "true", so progress_message is treated as free text
            // unless the parameter says otherwise.
            bool progressIsText = Misc.BoolFromString(_extension.GetParamResolved("message_is_text", actionParams, modParams, fallback: "true"));
            Boolean reportFinding = Misc.BoolFromString(_extension.GetParamResolved("report_finding", actionParams, modParams, false, "false"));
            var successTo = _extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();

            // Decided once, up front. The Adam branch below only writes variables and never calls
            // the job service.
            bool isAdam = IsInAdamContext();

            // Without a current job id the action logs, optionally reports, and returns. successTo
            // is neither pre-set nor written on this path, so it keeps its earlier value.
            if (string.IsNullOrEmpty(jobId))
            {
                Logger.Error("Job id and/or key not available.");
                if (reportFinding)
                {
                    _extension.Finding(activity, menuitemIndex, "Could not update setting", false, "Job Id and/or key not available.");
                }
                return;
            }
            if (isAdam)
            {
                if (!progressIsText)
                {
                    // Numeric progress may carry extra ';'-separated fields, and only the part
                    // before the first ';' is parsed. "42.5;step" and "42.5" both store 42.5. Text
                    // that does not parse as a double under the current culture stores nothing.
                    if (progressValue.Contains(";"))
                    {
                        if (double.TryParse(progressValue.Substring(0, progressValue.IndexOf(";", StringComparison.Ordinal)),
                            out double outValue))
                        {
                            _extension.SetVariable("r_adam_progress_percentage", outValue);
                        }
                    }
                    else
                    {
                        if (double.TryParse(progressValue, out double outValue))
                        {
                            _extension.SetVariable("r_adam_progress_percentage", outValue);
                        }
                    }
                }
                else
                {
                    // In this context, text progress goes to its own variable and leaves
                    // r_adam_progress_percentage unchanged.
                    _extension.SetVariable("r_adam_progress_text", progressValue);
                }
            }

            // Written in both contexts whenever a job id exists, so p_progress_custom always holds
            // the latest progress_message.
            _extension.SetVariable("p_progress_custom", progressValue);

            // In the Adam context the action ends here. Success is written as a boolean true, not
            // the string "true" used on the service path.
            if (isAdam)
            {
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, true);
                }
                return;
            }
            try
            {
                IJobManagementServicesClient client = _extension.GetJobManagementServicesClient();
                // Free text is wrapped in a fixed prefix and suffix to form the progress string
                // the service receives. A numeric value is sent exactly as given, including any
                // ';'-separated parts.
                if (progressIsText)
                {
                    client.SetProgress(jobId, "-1.00 %;" + progressValue + ";100;111");
                }
                else
                {
                    client.SetProgress(jobId, progressValue);
                }
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "true");
                }
            }
            catch (Exception e)
            {
                Logger.Error("Could not update job progress", e);
                if (reportFinding)
                {
                    _extension.Finding(activity, menuitemIndex, "Could not update progress", false, e.Message);
                }
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "false");
                }
            }
        }
        /// <summary>
        /// Any non-empty r_adam_systemversion marks the Adam context. A missing variable yields the
        /// empty default, so the result is false.
        /// </summary>
        private bool IsInAdamContext()
        {
            return !string.IsNullOrEmpty(_extension.GetVariable("r_adam_systemversion", String.Empty));
        }

        /// <summary>
        /// Starts a new job, or schedules one, from a profile. It builds a settings dictionary from
        /// fixed parameters, values inherited from the parent job, and every other action parameter
        /// that passes the filter below. Then it stores the returned id.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{420E82EF-382F-4CAB-A1ED-CCF10F18C033}", Category = Category,
            Subject = JobControl, Check = "Start Job",
            Parameters =
                "r_keep_raw_xml_reports,r_baseline_optimization_enabled,p_report_description,p_report_branding_text,p_report_show_user,p_report_title,job__profile,job__name_or_application_path,job_id,job_run_as_user_id,job_run_as_user,job_omit_datetime_report_subfolder,job_application_pool,job_application_pool_url,job_application_pool_path,job_script_when_aborted,job_comment,report_finding,var_save_jobid_to,var_save_error_to,var_save_success_to,job_culture,job_initial_sequence,job_alternative_root_folder,job_use_baseline_optimization,job_priority,job_max_threads,job_report_path,job_report_url,job_report_compress,job_schedule,job_start_at,suppress_parent_id",
            LicKey = "General")]
        // Do NOT START ADDING NEW FIXED PARAMETERS HERE! They will be mapped to { job_name, job_applicationpath, job_fapath }
        // Instead, simply provide them with an "_" (underscore) character in front of their name. For example: start_job_report_pool, start_job_report_url
        // Additionally: the first three parameters define actions parameters with which URL parameters are mapped in the GUI.
        public void StartJob(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int menuitemIndex = _extension.GetActionParamsIndex(activity, modParams); // E.g. 0
            var actionParams = activity.Implementations[menuitemIndex].ActionParameters;

            var profileName = _extension.GetParamResolved("job__profile", actionParams, modParams); //job__profile // aka "job._profil"
            string applicationName = _extension.GetParamResolved("job__name_or_application_path", actionParams, modParams); //job__name_or_application_path
            var jobId = _extension.GetParamResolved("job_id", actionParams, modParams); //job_id
            var userId = _extension.GetParamResolved("job_run_as_user_id", actionParams, modParams); //job_run_as_user_id
            var userName = _extension.GetParamResolved("job_run_as_user", actionParams, modParams); //job_run_as_user
            var noDateTimeReportSubfolders = Misc.BoolFromString(_extension.GetParamResolved("job_omit_datetime_report_subfolder", actionParams, modParams, false, "false")); //job_omit_datetime_report_subfolder
            var applicationPath = _extension.GetParamResolved("job_application_folder_relative", actionParams, modParams, false); //job_application_folder_relative
            var reportCompress = _extension.GetParamResolved("job_report_compress", actionParams, modParams, false, "false"); //job_report_compress
            var scriptAborted = _extension.GetParamResolved("job_script_when_aborted", actionParams, modParams, false); //job_script_when_aborted
            var comment = _extension.GetParamResolved("job_comment", actionParams, modParams, false); //job_comment
            var culture = _extension.GetParamResolved("job_culture", actionParams, modParams, false); //job_culture
            var initialSequence = _extension.GetParamResolved("job_initial_sequence", actionParams, modParams, false); //job_initial_sequence
            var alternativeRootFolder = _extension.GetParamResolved("job_alternative_root_folder", actionParams, modParams, false); //job_alternative_root_folder
            var priority = _extension.GetParamResolved("job_priority", actionParams, modParams, false); //job_priority
            var maxThreads = _extension.GetParamResolved("job_max_threads", actionParams, modParams, false); //job_max_threads
            var reportPool = _extension.GetParamResolved("job_report_path", actionParams, modParams, false); //job_report_path

            // Both default to empty. When both stay empty the job is added immediately; otherwise
            // it goes through the scheduling branch.
            var scheduleCron = _extension.GetParamResolved("job_schedule", actionParams, modParams, false, string.Empty); // job_schedule
            var startAt = _extension.GetParamResolved("job_start_at", actionParams, modParams, false, string.Empty); // job_start_at

            // When true, the new job is not given r_parent_job_id, so it carries no link to the
            // running job.
            var suppressParentId = Misc.BoolFromString(_extension.GetParamResolved("suppress_parent_id", actionParams, modParams, false, string.Empty)); // suppress_parent_id

            var jobIdSaveTo = _extension.GetParamResolved("var_save_jobid_to", actionParams, modParams).Trim();
            var reportFinding = Misc.BoolFromString(_extension.GetParamResolved("report_finding", actionParams, modParams, false, "false"));
            string successTo = _extension.GetParamResolved("var_save_success_to", actionParams, modParams).Trim();
            string errorTo = _extension.GetParamResolved("var_save_error_to", actionParams, modParams).Trim();

            // successTo is pre-set to false. An empty job__profile then returns at once with that
            // value, and with no finding, error text or log entry.
            if (!string.IsNullOrEmpty(successTo))
            {
                _extension.SetVariable(successTo, "false");
            }

            if (string.IsNullOrEmpty(profileName))
            {
                return;
            }

            try
            {
                // Run-as identity. Only when both user id and name are empty are the current
                // user's r_user_id and r_user_name used. Giving just one of them leaves the other
                // empty.
                if (string.IsNullOrEmpty(userId) && string.IsNullOrEmpty(userName))
                {
                    userId = _extension.GetVariable<string>("r_user_id");
                    userName = _extension.GetVariable<string>("r_user_name");
                }
                int? intUserId = int.TryParse(userId, out int outUserId) ? outUserId : (int?) null;

                // The client is built with the resolved user id and name, and this same client
                // serves the parent lookup and the add or schedule call.
                IJobManagementServicesClient client = _extension.GetJobManagementServicesClient(intUserId, userName);
                // profile is the first entry. The fixed settings below are added with Add, each
                // under its own literal key. The parameter loop later uses the indexer and may
                // overwrite any of them.
                Dictionary<string, string> settings = new Dictionary<string, string> {{"profile", profileName}};
                Dictionary<string, string> parentSettings = null;

                // get the settings of the parent
                try
                {
                    // Parent settings are read only when there is a current job and
                    // r_rest_request_url is empty. Any failure here is logged and ignored, so
                    // parentSettings stays null and the new job still starts, without inherited
                    // values.
                    if (!string.IsNullOrEmpty(_extension.GetVariable<string>("r_job_id")) && string.IsNullOrEmpty(_extension.GetVariable<string>("r_rest_request_url")))
                    {
                        parentSettings = client.GetJob(_extension.GetVariable<string>("r_job_id"));
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("Error getting job settings from parent job", e);
                }

                // Surrounding whitespace is removed from the application name before it is stored
                // under "application".
                applicationName = applicationName.Trim(); //AUTO-1058
                settings.Add("application", applicationName);

                // Grab it from the parent
                if (string.IsNullOrEmpty(reportPool) && parentSettings != null && parentSettings.ContainsKey("_report_pool"))
                {
                    // An empty job_report_path inherits the parent's _report_pool. If there is
                    // neither, _report_pool is not added at all.
                    reportPool = parentSettings["_report_pool"];
                }
                if (!string.IsNullOrEmpty(jobId))
                { 
                    // An empty job_id adds no _jobid on the immediate path.
                    settings.Add(@"_jobid", jobId);
                }
                if (!string.IsNullOrEmpty(reportPool))
                {
                    //AUTO-1281 override _report_pool parameter only if a report_path provided
                    settings.Add(@"_report_pool", reportPool);
                }
                // culture and _comment are added even when empty, unlike the optional settings
                // below, which are skipped on empty values.
                settings.Add(@"culture", culture);
                // job_report_compress is normalised through BoolFromString and stored as "True" or
                // "False", the text bool.ToString produces.
                settings.Add(@"report_compress", Misc.BoolFromString(reportCompress).ToString());
                if (!suppressParentId)
                {
                    // Takes the current r_job_id, which may be empty when there is no running job.
                    settings.Add(@"r_parent_job_id", _extension.GetVariable<string>("r_job_id"));
                }

                settings.Add(@"_comment", comment);
                if (!string.IsNullOrEmpty(priority))
                {
                    settings.Add(@"_priority", priority);
                }
                if (!string.IsNullOrEmpty(scriptAborted))
                { 
                    settings.Add(@"_execute_script_when_aborted", scriptAborted);
                }
                if (!string.IsNullOrEmpty(initialSequence))
                { 
                    settings.Add(@"initial_sequence_number", initialSequence);
                }
                if (!string.IsNullOrEmpty(alternativeRootFolder))
                {
                    settings.Add(@"alt_root_folder", alternativeRootFolder);
                }
                if (!string.IsNullOrEmpty(applicationPath))
                {
                    settings.Add(@"_app_relative", applicationPath);
                }
                if (!string.IsNullOrEmpty(maxThreads))
                {
                    settings.Add(@"max_threads", maxThreads);
                }

                // The parameter is phrased negatively and is inverted here:
                // job_omit_datetime_report_subfolder true stores "False".
                settings.Add("report_create_date_time_folder", (!noDateTimeReportSubfolders).ToString());

                // Loop through all params and determine the unknown parameters to pass to new job
                foreach (var actionParam in actionParams)
                {
                    // Pass-through filter. A key is forwarded unless it is "..." or starts with
                    // job_, var_ or report_ (the last two ignoring case). r_ and p_ keys are
                    // forwarded only when their raw value is non-empty. So a filled p_report_title
                    // is forwarded, an empty r_keep_raw_xml_reports is not, and a custom key such
                    // as my_flag always is.
                    if (!actionParam.Key.Equals("...")
                        && !actionParam.Key.StartsWith("job_")
                        && !actionParam.Key.StartsWith("var_", StringComparison.InvariantCultureIgnoreCase)
                        && !actionParam.Key.StartsWith("report_", StringComparison.InvariantCultureIgnoreCase)
                        && ((!actionParam.Key.StartsWith("r_") && !actionParam.Key.StartsWith("p_")) || !string.IsNullOrEmpty(actionParam.Value.Value?.ToString())))
                    {
                        // The emptiness test above checks the stored raw value, but the value
                        // forwarded is the one resolved here. The indexer lets a forwarded key
                        // replace an earlier fixed setting of the same name instead of throwing.
                        var rawValue = _extension.GetParamResolved(actionParam.Key, actionParams, modParams);
                        settings[actionParam.Key] = rawValue;
                    }
                }

                string idInRuntimeEnvironment;

                if (string.IsNullOrEmpty(scheduleCron) && string.IsNullOrEmpty(startAt))
                {
                    // Immediate start: AddJob returns the id of the new job, which is stored at
                    // the end.
                    idInRuntimeEnvironment = client.AddJob(settings);
                }
                else
                {
                    try
                    {
                        // job_start_at must match the sortable "s" pattern, for example
                        // yyyy-MM-ddTHH:mm:ss, under the invariant culture. date records whether
                        // parsing succeeded.
                        var date = DateTimeOffset.TryParseExact(startAt, "s", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate);
                        if (date)
                        {
                            // If not provided, create the cron-string from the date
                            if (string.IsNullOrWhiteSpace(scheduleCron))
                            {
                                // Without an explicit cron string, a one-off schedule is built
                                // from the date with the fields seconds, minutes, hours, day,
                                // month, '?' and year. A start on day 2 of month 1 at 03:04:05 in
                                // year Y gives "5 4 3 2 1 ? Y", with no zero padding.
                                scheduleCron = $"{parsedDate.Second} {parsedDate.Minute} {parsedDate.Hour} {parsedDate.Day} {parsedDate.Month} ? {parsedDate.Year}";
                            }
                        }
                        else if (!string.IsNullOrEmpty(startAt))
                        {
                            // A non-empty start time that does not parse stops the action here. An
                            // empty start time with a cron string is accepted and schedules with
                            // no start date.
                            _extension.HandleError(activity, menuitemIndex, successTo, errorTo, reportFinding,
                                "Could not schedule job: The provided job_start_at date (\"" + startAt + "\") was not in the expected format");
                            return;
                        }

                        // Unlike on the immediate path, _jobid is always written here, even when
                        // job_id is empty.
                        settings[@"_jobid"] = jobId;
                        // When no run-as user name was resolved, the creator is taken from the
                        // parent job's "_user" setting. If no parent settings were read, the
                        // resolved user name is kept as it is.
                        settings[@"r_ticket_created_by"] = string.IsNullOrEmpty(userName) && parentSettings != null ? parentSettings["_user"] : userName;
                        // The creation time comes from the local clock, in the same "s" pattern
                        // that job_start_at uses.
                        settings["r_ticket_created_date"] = DateTime.Now.ToString("s");

                        // The parsed start date is passed only when parsing succeeded. Otherwise
                        // null is passed, so timing comes from the cron string alone.
                        idInRuntimeEnvironment = client.AddScheduledJob(scheduleCron, settings, date ? (DateTimeOffset?) parsedDate : null);
                    }
                    catch (Exception e)
                    {
                        // Scheduling errors are reported through HandleError and return here, so
                        // they never reach the outer catch.
                        _extension.HandleError(activity, menuitemIndex, successTo, errorTo, reportFinding, "Could not schedule job.", e);
                        return;
                    }
                }

                // The immediate and scheduled paths both end here, storing the id returned by
                // AddJob or AddScheduledJob.
                if (!string.IsNullOrEmpty(jobIdSaveTo))
                {
                    _extension.SetVariable(jobIdSaveTo, idInRuntimeEnvironment);
                }
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "true");
                }
            }
            catch (Exception e)
            {
                Logger.Error("Could not start job", e);
                // Errors outside the scheduling branch, including client creation and Add on the
                // fixed settings, are logged and passed to HandleError with successTo and errorTo.
                _extension.HandleError(activity, menuitemIndex, successTo, errorTo, reportFinding, "Could not start job. ", e);
            }
        }

        /// <summary>
        /// Resumes a job, optionally rewriting its snapshot variable files first from this action's
        /// p_ and r_ parameters. If that rewrite fails, the job is not resumed.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{A1808278-E1FC-4453-8A2E-3FC9812E0D61}", Category = Category,
            Subject = JobControl, Check = "Resume Job", Parameters = "job_id,user_name,user_id,data,report_finding,save_success_to", LicKey = "General")]
        public void ResumeJob(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int menuitemIndex = _extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[menuitemIndex].ActionParameters;

            var jobId = _extension.GetParamResolved("job_id", actionParams, modParams);
            var userId = _extension.GetParamResolved(P_USER_ID, actionParams, modParams);
            var userName = _extension.GetParamResolved(P_USER_NAME, actionParams, modParams);
            var resumeData = _extension.GetParamResolved("data", actionParams, modParams);
            var reportFinding = Misc.BoolFromString(_extension.GetParamResolved("report_finding", actionParams, modParams, false, "false"));
            string successTo = _extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();

            var jobIdInProfile = _extension.GetVariable<string>("r_job_id");
            // Only the user name falls back to r_user_name. An empty user_id stays empty and
            // becomes a null id.
            if (string.IsNullOrEmpty(userName))
            {
                userName = _extension.GetVariable<string>("r_user_name");
            }

            int? intUserId = int.TryParse(userId, out int outUserId) ? outUserId : (int?)null;

            // Pre-set to false, so any path that throws leaves success false.
            if (!string.IsNullOrEmpty(successTo))
            {
                _extension.SetVariable(successTo, "false");
            }

            try
            {
                // The client is created before the job id fallback, using the resolved user.
                IJobManagementServicesClient client = _extension.GetJobManagementServicesClient(intUserId, userName);

                //if no job is is given, use current job
                if (string.IsNullOrEmpty(jobId))
                {
                    jobId = jobIdInProfile;
                }

                Dictionary<string, string> snapshotVariables = new Dictionary<string, string>(); //key = variable name, value = variable value

                // Every action parameter starting with p_ or r_ is collected with its resolved
                // value, to be written into the job's snapshot. The keys are unique because they
                // come from one dictionary.
                foreach (var actionParam in actionParams)
                {
                    if (actionParam.Key.StartsWith("p_") || actionParam.Key.StartsWith("r_"))
                    {
                        var rawValue = _extension.GetParamResolved(actionParam.Key, actionParams, modParams);
                        snapshotVariables.Add(actionParam.Key, rawValue);
                    }
                }

                bool success = true;
                // With no such parameters, the snapshot files are left alone and success stays
                // true, so the job is resumed directly.
                if (snapshotVariables.Count > 0)
                {
                    string reportLocation;
                    try
                    {
                        //get report location
                        var settings = client.GetJob(jobId);
                        // The report folder is derived from the job settings. The pool URL prefix
                        // is swapped for the local report root, slashes are turned into
                        // backslashes, and the directory is taken. Example: _report_file
                        // "POOL/a/b.xml", _report_pool_url "POOL", report "D:\R" gives
                        // "D:\R/a/b.xml", then "D:\R\a\b.xml", and finally the folder "D:\R\a".
                        reportLocation = settings["_report_file"];
                        reportLocation = reportLocation.Replace(settings["_report_pool_url"], settings["report"]).Replace("/", "\\");
                        reportLocation = System.IO.Path.GetDirectoryName(reportLocation);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(handler => handler("Could not get report location for job {0}", jobId), e);
                        // A failed lookup leaves the location empty. Path.Combine then yields bare
                        // file names, which are resolved against the process's current directory.
                        reportLocation = "";
                    }
                    success = UpdateSnapshotData(reportLocation, snapshotVariables);
                }

                // The resume call is made only after the snapshot update succeeded. A false result
                // throws into the catch below, so ResumeJob is not called and success stays false.
                if (success)
                {
                    // resumeData is passed to the service unchanged.
                    client.ResumeJob(jobId, resumeData);

                    if (!string.IsNullOrEmpty(successTo))
                    {
                        _extension.SetVariable(successTo, "true");
                    }
                }
                else
                {
                    throw new Exception("Could not set variables in snapshot data before resuming the job."); //AUTO-1151
                }
            }
            catch (Exception e)
            {
                Logger.Error(handler => handler("Could not resume job {0}. ", jobId), e);
                if (reportFinding)
                {
                    _extension.Finding(activity, menuitemIndex, "Could not resume job " + jobId + ".", false, e.Message);
                }
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "false");
                }
            }
        }

        /// <summary>
        /// Aborts a job through a client created for the resolved user.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{31BD87D4-2A04-4784-98A8-C8BF746CC690}", Category = Category,
            Subject = JobControl, Check = "Abort Job", Parameters = "job_id,user_id,user_name,report_finding,save_success_to", LicKey = "General")]
        public void AbortJob(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int menuitemIndex = _extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[menuitemIndex].ActionParameters;

            var jobId = _extension.GetParamResolved("job_id", actionParams, modParams);
            var userId = _extension.GetParamResolved(P_USER_ID, actionParams, modParams, fallback: _extension.GetVariable<string>("r_user_name"));
            var userName = _extension.GetParamResolved(P_USER_NAME, actionParams, modParams, fallback: _extension.GetVariable<string>("r_user_name"));
            var reportFinding = Misc.BoolFromString(_extension.GetParamResolved("report_finding", actionParams, modParams, false, "false"));
            string successTo = _extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            var jobIdInProfile = _extension.GetVariable<string>("r_job_id");
            // Empty values after resolution fall back to the current user's r_user_id and
            // r_user_name.
            if (string.IsNullOrEmpty(userId))
            {
                userId = _extension.GetVariable<string>("r_user_id");
            }
            if (string.IsNullOrEmpty(userName))
            {
                userName = _extension.GetVariable<string>("r_user_name");
            }

            int? intUserId = int.TryParse(userId, out int outUserId) ? outUserId : (int?) null;

            try
            {
                IJobManagementServicesClient client = _extension.GetJobManagementServicesClient(intUserId, userName);
                //if no job is is given, use current job
                if (string.IsNullOrEmpty(jobId))
                {
                    jobId = jobIdInProfile;
                }
                // The id is sent after the r_job_id fallback without further checks. Any exception
                // from the service is logged, optionally reported and turns success false.
                client.AbortJob(jobId);
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "true");
                }
            }
            catch (Exception e)
            {
                Logger.Error(handler => handler("Could not abort job {0}", jobId), e);
                if (reportFinding)
                {
                    _extension.Finding(activity, menuitemIndex, "Could not abort job " + jobId, false, e.Message);
                }
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "false");
                }
            }
        }

        /// <summary>
        /// Archives a job. It takes no user parameters.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{EE1CAAF8-AE05-45EE-82E8-460BDC8BDE3D}", Category = Category,
            Subject = JobControl, Check = "Archive Job", Parameters = "job_id,report_finding,save_success_to", LicKey = "General")]
        public void ArchiveJob(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int menuitemIndex = _extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[menuitemIndex].ActionParameters;

            var jobId = _extension.GetParamResolved("job_id", actionParams, modParams);
            var reportFinding = Misc.BoolFromString(_extension.GetParamResolved("report_finding", actionParams, modParams, false, "false"));
            string successTo = _extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();


            var jobIdInProfile = _extension.GetVariable<string>("r_job_id");
            // The client is always created for the current user, from r_user_id and r_user_name.
            var userId = _extension.GetVariable<string>("r_user_id");

            int? intUserId = int.TryParse(userId, out int outUserId) ? outUserId : (int?)null;

            try
            {
                IJobManagementServicesClient client = _extension.GetJobManagementServicesClient(intUserId, _extension.GetVariable<string>("r_user_name"));
                //if no job is is given, use current job
                if (string.IsNullOrEmpty(jobId))
                {
                    jobId = jobIdInProfile;
                }
                client.ArchiveJob(jobId);

                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "true");
                }
            }
            catch (Exception e)
            {
                Logger.Error(handler => handler("Could not archive job {0}", jobId), e);
                if (reportFinding)
                {
                    _extension.Finding(activity, menuitemIndex, "Could not archive job " + jobId, false, e.Message);
                }
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "false");
                }
            }
        }

        /// <summary>
        /// Removes either a scheduled job or a regular job, chosen by job_is_scheduled. Failures in
        /// both branches go through HandleError, which receives successTo and errorTo.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{D826A926-63A1-4BA3-87CE-95299EC6E6D3}", Category = Category,
            Subject = JobControl, Check = "Remove Job", Parameters = "job_id,user_id,user_name,report_finding,save_success_to,job_is_scheduled,save_error_to", LicKey = "General")]
        public void RemoveJob(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int menuitemIndex = _extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[menuitemIndex].ActionParameters;

            var jobId = _extension.GetParamResolved("job_id", actionParams, modParams);
            var userId = _extension.GetParamResolved(P_USER_ID, actionParams, modParams);
            var userName = _extension.GetParamResolved(P_USER_NAME, actionParams, modParams);
            var reportFinding = Misc.BoolFromString(_extension.GetParamResolved("report_finding", actionParams, modParams, false, "false"));
            string successTo = _extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            string errorTo = _extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams);
            var jobIsScheduled = Misc.BoolFromString(_extension.GetParamResolved("job_is_scheduled", actionParams, modParams, false, "false"));

            var jobIdInProfile = _extension.GetVariable<string>("r_job_id");
            // An empty user name or user id falls back to the current user's r_user_name or
            // r_user_id.
            if (string.IsNullOrEmpty(userName))
            {
                userName = _extension.GetVariable<string>("r_user_name");
            }
            if (string.IsNullOrEmpty(userId))
            {
                userId = _extension.GetVariable<string>("r_user_id");
            }

            int? intUserId = int.TryParse(userId, out int outUserId) ? outUserId : (int?)null;

            // One client, created with the resolved user, serves both branches.
            IJobManagementServicesClient client = _extension.GetJobManagementServicesClient(intUserId, userName);

            if (jobIsScheduled)
            {
                // A schedule must be named explicitly. This branch has no fallback to r_job_id.
                if (string.IsNullOrEmpty(jobId))
                {
                    _extension.HandleError(activity, menuitemIndex, successTo, errorTo, reportFinding, "A job_id has to be specified to delete a scheduled job");
                    return;
                }

                try
                {
                    client.RemoveScheduledJob(jobId);

                    if (!string.IsNullOrEmpty(successTo))
                    {
                        // Success is written as a boolean here but as the string "true" in the
                        // regular-job branch.
                        _extension.SetVariable(successTo, true);
                    }
                }
                catch (Exception e)
                {
                    _extension.HandleError(activity, menuitemIndex, successTo, errorTo, reportFinding, "Could not remove scheduled job " + jobId, e);
                }
            }
            else
            {
                try
                {
                    //if no job is is given, use current job
                    if (string.IsNullOrEmpty(jobId))
                    {
                        // Only regular jobs fall back to the current job's id.
                        jobId = jobIdInProfile;
                    }
                    client.RemoveJob(jobId);

                    if (!string.IsNullOrEmpty(successTo))
                    {
                        _extension.SetVariable(successTo, "true");
                    }
                }
                catch (Exception e)
                {
                    _extension.HandleError(activity, menuitemIndex, successTo, errorTo, reportFinding, "Could not remove job " + jobId, e);
                }
            }
        }

        /// <summary>
        /// Removes a job with the same RemoveJob call as the regular branch of RemoveJob. The
        /// client here is created without user details.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{614D677D-DF76-42EE-ACDA-F25984618ED4}", Category = Category,
            Subject = JobControl, Check = "Delete removed Job", Parameters = "job_id,user_id,user_name,report_finding,save_success_to", LicKey = "General")]
        public void DeleteRemovedJob(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int menuitemIndex = _extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[menuitemIndex].ActionParameters;

            string jobId = _extension.GetParamResolved("job_id", actionParams, modParams);
            string userId = _extension.GetParamResolved(P_USER_ID, actionParams, modParams, fallback: _extension.GetVariable<string>("r_user_name"));
            string userName = _extension.GetParamResolved(P_USER_NAME, actionParams, modParams, fallback: _extension.GetVariable<string>("r_user_name"));
            var reportFinding = Misc.BoolFromString(_extension.GetParamResolved("report_finding", actionParams, modParams, false, "false"));
            string successTo = _extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();

            var jobIdInProfile = _extension.GetVariable<string>("r_job_id");
            if (string.IsNullOrEmpty(userName))
            {
                userName = _extension.GetVariable<string>("r_user_name");
            }
            if (string.IsNullOrEmpty(userId))
            {
                userId = _extension.GetVariable<string>("r_user_id");
            }

            int? intUserId = int.TryParse(userId, out int outUserId) ? outUserId : (int?)null;

            try
            {
                IJobManagementServicesClient client = _extension.GetJobManagementServicesClient();
                //if no job is is given, use current job
                if (string.IsNullOrEmpty(jobId))
                {
                    jobId = jobIdInProfile;
                }
                client.RemoveJob(jobId);

                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "true");
                }
            }
            catch (Exception e)
            {
                Logger.Error(handler => handler("Could not delete job {0}", jobId), e);
                if (reportFinding)
                {
                    _extension.Finding(activity, menuitemIndex,  "Could not delete job " + jobId, false, e.Message);
                }
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "false");
                }
            }
        }

        /// <summary>
        /// Searches jobs by filter, date range, status, type, service instance and limit, with
        /// optional sorting. It can store the job ids, the count, and an XML document of job
        /// settings (optionally with log entries) in variables or a file.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{2FEB1855-44A6-4A41-B98A-E00E8C1BF26E}", Category = Category,
            Subject = JobControl, Check = "Search Job", Parameters = "save_job_count_to_var,job_owner,job_profile,job_results,job_status,job_description_comment,date_from,date_to,sort_by,sort_mode,format,culture,report_error,save_success_to,save_jobids_to_var,save_details_to_var,save_details_to_file,save_error_to,use_max_jobs_limit,log_included,log_skip_count,log_take_count,job_type,service_instance", LicKey = "General")]
        public void SearchJob(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int menuitemIndex = _extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[menuitemIndex].ActionParameters;

            var comment = _extension.GetParamResolved("job_description_comment", actionParams, modParams);
            var user = _extension.GetParamResolved("job_owner", actionParams, modParams);
            var profile = _extension.GetParamResolved("job_profile", actionParams, modParams);
            var status = _extension.GetParamResolved("job_status", actionParams, modParams);
            var results = _extension.GetParamResolved("job_results", actionParams, modParams);
            var reportFinding = Misc.BoolFromString(_extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));
            // Kept as text and interpreted later as either a number or a boolean.
            var useMaxLimit = _extension.GetParamResolved("use_max_jobs_limit", actionParams, modParams);
            string errorTo = _extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            string successTo = _extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            var jobIdsSaveTo = _extension.GetParamResolved("save_jobids_to_var", actionParams, modParams).Trim();
            var jobsCountSaveTo = _extension.GetParamResolved("save_job_count_to_var", actionParams, modParams).Trim();
            var jobDetailsSaveTo = _extension.GetParamResolved("save_details_to_var", actionParams, modParams).Trim();
            var jobDetailsSaveToFile = _extension.GetParamResolved("save_details_to_file", actionParams, modParams).Trim();
            var dateFrom = _extension.GetParamResolved("date_from", actionParams, modParams).Trim(); // AUTO-795: Whitespaces are used later to determine the format.
            var dateTo = _extension.GetParamResolved("date_to", actionParams, modParams).Trim(); // AUTO-795
            string sortBy = _extension.GetParamResolved("sort_by", actionParams, modParams).Trim();
            string sortMode = _extension.GetParamResolved("sort_mode", actionParams, modParams).Trim();
            var dateFormat = _extension.GetParamResolved("format", actionParams, modParams).Trim();
            var culture = _extension.GetParamResolved("culture", actionParams, modParams).Trim();

            var getLog = Misc.BoolFromString(_extension.GetParamResolved("log_included", actionParams, modParams, false, "false"));
            string logSkipCountStr = _extension.GetParamResolved("log_skip_count", actionParams, modParams);
            string logTakeCountStr = _extension.GetParamResolved("log_take_count", actionParams, modParams);
            var jobTypes = _extension.GetParamResolved("job_type", actionParams, modParams, false, String.Empty).Trim();
            var serviceInstanceId = _extension.GetParamResolved("service_instance", actionParams, modParams, false, string.Empty).Trim();
            // log_skip_count and log_take_count fall back to 0 and 100 when missing or not an
            // integer, so a bad value never stops the search.
            int logSkipCount;
            try
            {
                logSkipCount = int.Parse(logSkipCountStr);
            }
            catch
            {
                logSkipCount = 0;
            }
            int logTakeCount;
            try
            {
                logTakeCount = int.Parse(logTakeCountStr);
            }
            catch
            {
                logTakeCount = 100;
            }
            // job_type holds several types separated by '|', with empty entries dropped: "a||b"
            // becomes [a, b], and an empty value gives an empty filter array.
            var jobTypeFilter = jobTypes.Split(new [] {"|"}, StringSplitOptions.RemoveEmptyEntries);

            // Pre-set to false. The catch below never writes successTo, so this value stands after
            // any failure.
            if (!string.IsNullOrEmpty(successTo))
            {
                _extension.SetVariable(successTo, "false");
            }

            try
            {
                IJobManagementServicesClient client = _extension.GetJobManagementServicesClient();
                // Only non-empty criteria enter the filter dictionary. With none, the search is
                // narrowed only by dates, status, limit, type and service instance.
                Dictionary<string, string> filter = new Dictionary<string, string>();
                var statusList= new List<String>();
                if (!string.IsNullOrEmpty(comment))
                {
                    filter.Add("description", comment);
                }
                if (!string.IsNullOrEmpty(user))
                {
                    filter.Add("user", user);
                }
                if (!string.IsNullOrEmpty(profile))
                {
                    filter.Add("profile", profile);
                }
                if (!string.IsNullOrEmpty(results))
                {
                    filter.Add("results", results);
                }
                if(!string.IsNullOrEmpty(status) && !status.Equals("*"))
                {
					// Status is lowercased and split on commas without trimming, and each entry
					// must be one of seven known states. "Completed,FAULTED" yields [completed,
					// faulted], while "completed, faulted" fails on " faulted". An empty status or
					// "*" means no status filter.
					var s = status.ToLower();
					var statusFilters = s.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var sf in statusFilters)
                    {
                        switch (sf)
                        {
                            case "pending":
                            case "executing":
                            case "suspended":
                            case "completed":
                            case "aborted":
                            case "faulted":
                            case "infeasible":
                                statusList.Add(sf);
                                break;
                            default:
								// An unknown status stops the search before the service is called,
								// through HandleError with a localised message naming the entry.
								_extension.HandleError(activity, menuitemIndex, successTo, errorTo, reportFinding, I18N.AddWrapperWithDefault("i18n_txt_rpt_job_management_error_invalid_job_status", "Filter uses unknown status '{0}'.", sf));
                                return;
                        }
                    }
                }
                
                // Both date bounds share one format and one culture. When empty, they default to
                // the extension's default format and en-US.
                if (string.IsNullOrEmpty(dateFormat))
                {
                    dateFormat = _extension.GetDefaultDateTimeFormat();
                }

                if (string.IsNullOrEmpty(culture))
                {
                    culture = "en-US";
                }

                // An empty bound is open-ended: MinValue or MaxValue. A non-empty bound that does
                // not match the format exactly throws FormatException, which the catch reports as
                // the search error.
                var fromDate = DateTimeOffset.MinValue;
                var toDate = DateTimeOffset.MaxValue;
                if (!string.IsNullOrEmpty(dateFrom))
                {
                    fromDate = DateTimeOffset.ParseExact(dateFrom, dateFormat, new CultureInfo(culture));
                }
                if (!string.IsNullOrEmpty(dateTo))
                {
                    toDate = DateTimeOffset.ParseExact(dateTo, dateFormat, new CultureInfo(culture));
                }

                // Limit resolution: "50" gives 50, and "true" gives the
                // jobhandler_svc_max_jobs_returned app setting read with 101 as its default.
                // "false", an empty value or other text gives null.
                int? maxLimit = default(int?);
                if (int.TryParse(useMaxLimit, out int numVal))
                {
                    maxLimit = numVal;
                }
                else if (bool.TryParse(useMaxLimit, out bool b) && b)
                {
                    maxLimit = Config.GetAppSetting("jobhandler_svc_max_jobs_returned", 101);
                }

                Dictionary<string, Dictionary<string, string>> jobs;
                // Without sort_by, the service's order is kept. Otherwise jobs are ordered by the
                // text of that setting, descending only for sort_mode "desc" in any letter case.
                // Values compare as strings, so "10" sorts before "9". A job lacking the sort_by
                // setting throws KeyNotFoundException into the catch.
                if (string.IsNullOrEmpty(sortBy))
                {
                    jobs = client.GetJobs(fromDate, toDate, filter, statusList, maxLimit, jobTypeFilter, serviceInstanceId);
                }
                else
                {
                    if (sortMode.ToLower() == "desc")
                    {
                        jobs = client.GetJobs(fromDate, toDate, filter, statusList, maxLimit, jobTypeFilter, serviceInstanceId)
                            .OrderByDescending(key => key.Value[sortBy])
                            .ToDictionary(x => x.Key, x => x.Value);
                    }
                    else
                    {
                        jobs = client.GetJobs(fromDate, toDate, filter, statusList, maxLimit, jobTypeFilter, serviceInstanceId)
                            .OrderBy(key => key.Value[sortBy])
                            .ToDictionary(x => x.Key, x => x.Value);
                    }
                }

                // Obtained on every search, but used only when log_included is true for jobs whose
                // details are being written.
                var foundationClient = FoundationClientHelper.GetServiceConnection();
                var jobIds = @"";
                XmlDocument jobSettings = new XmlDocument();
                // The details document has a jobs root with one job element per result, carrying
                // an id attribute. Inside it there is one setting element per job setting, with a
                // name attribute and the value as text.
                jobSettings.AppendChild(XmlHelper.Child(jobSettings, @"jobs"));
                int jobCount = 0;
                foreach (var job in jobs)
                {
                    // Every returned job is counted, whether or not any output is requested.
                    jobCount++;
                    if (!string.IsNullOrEmpty(jobIdsSaveTo))
                    {
                        jobIds = jobIds + job.Key + @",";
                    }

                    if (!string.IsNullOrEmpty(jobDetailsSaveToFile) || !string.IsNullOrEmpty(jobDetailsSaveTo)) //AUTO-1221: Here, the value was not checked for null and string.Empty
                    {
                        // Job elements are built only when the details go somewhere, either to a
                        // variable or to a file.
                        XmlNode jobXml = jobSettings.DocumentElement.AppendChild(XmlHelper.Child(jobSettings, @"job", "", XmlHelper.Attr(jobSettings, "id", job.Key)));
                        foreach (var setting in job.Value)
                        {
                            jobXml.AppendChild(XmlHelper.Child(jobSettings, @"setting", setting.Value, XmlHelper.Attr(jobSettings, "name", setting.Key)));
                        }

                        if (getLog)
                        {
                            // Log entries are requested in English, with logSkipCount and
                            // logTakeCount passed as the skip and take values for each job.
                            foreach (var entry in foundationClient.GetJobLog(job.Key, "en", logSkipCount, logTakeCount))
                            {
                                try
                                {
                                    // Each entry adds a LogError element and then a LogMessage
                                    // element. A failure building either one is logged at info
                                    // level and skipped, so a single bad entry does not stop the
                                    // search.
                                    jobXml.AppendChild(XmlHelper.Child(jobSettings, @"LogError", entry.Error));
                                }
                                catch
                                {
                                    Logger.Info("Could not get LogError from activity engine Job");
                                }

                                try
                                {
                                    jobXml.AppendChild(XmlHelper.Child(jobSettings, @"LogMessage", entry.Message));
                                }
                                catch
                                {
                                    Logger.Info("Could not get LogMessage from activity engine Job");
                                }
                            }
                        }
                    }
                }

                // Every id was followed by a comma, and the last one is removed here: jobs 7 and 9
                // give "7,9". No jobs give an empty string.
                if (jobIds.EndsWith(@","))
                {
                    jobIds = jobIds.Substring(0, jobIds.Length - 1);
                }
                if (!string.IsNullOrEmpty(jobDetailsSaveTo))
                {
                    // Details are stored by indirection. The named variable receives the name of a
                    // second variable, its own name plus "_", and that second variable holds the
                    // XML. With save_details_to_var "d", d holds "d_" and d_ holds the document.
                    _extension.SetVariable(jobDetailsSaveTo, jobDetailsSaveTo + "_");
                    _extension.SetVariable(jobDetailsSaveTo + "_", jobSettings.OuterXml);
                }
                if(!string.IsNullOrEmpty(jobDetailsSaveToFile))
                {
                   // Saved to the given path. The empty jobs root is written even when no job
                   // matched.
                   jobSettings.Save(jobDetailsSaveToFile);
                }
                if (!string.IsNullOrEmpty(jobIdsSaveTo))
                {
                    _extension.SetVariable(jobIdsSaveTo, jobIds);
                }
                if (!string.IsNullOrEmpty(jobsCountSaveTo))
                {
                    // The count is stored as an int, not as a string.
                    _extension.SetVariable(jobsCountSaveTo, jobCount);
                }
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "true");
                }
            }
            catch (Exception e)
            {
                // The failure message is written to errorTo and optionally reported as a finding.
                Logger.Error(e.Message, e);
                if(reportFinding)
                {
                    _extension.Finding(activity, menuitemIndex, "Could not seach for jobs", false, e.Message);
                }
                if (!string.IsNullOrEmpty(errorTo))
                {
                    _extension.SetVariable(errorTo, e.Message);
                }
            }
        }

        /// <summary>
        /// Queries audit trail records by event, job, user and date range. The service's answer is
        /// stored as a string in a variable and optionally saved as an XML file.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{6B80341A-B244-4D3A-A965-32A6CAE49430}", Category = Category,
            Subject = JobControl, Check = "Get Audit Trail Records", Parameters = "event_code,event_text,job_id,user_id,user,date_from,date_to,report_error,save_success_to,save_details_to_var,save_details_to_file,save_error_to,date_format,date_culture", LicKey = "General")]
        public void GetAuditTrailRecords(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int menuitemIndex = _extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[menuitemIndex].ActionParameters;
            var reportFinding = Misc.BoolFromString(_extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));
            string errorTo = _extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            string successTo = _extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            var jobDetailsSaveTo = _extension.GetParamResolved("save_details_to_var", actionParams, modParams).Trim();
            var jobDetailsSaveToFile = _extension.GetParamResolved("save_details_to_file", actionParams, modParams).Trim();

            // building the method call arguments from here
            var eventCode = _extension.GetParamResolved("event_code", actionParams, modParams).Trim();
            var eventText = _extension.GetParamResolved("event_text", actionParams, modParams).Trim();
            var jobIdStr = _extension.GetParamResolved("job_id", actionParams, modParams).Trim();
            var userIdStr = _extension.GetParamResolved("user_id", actionParams, modParams).Trim();
            var user = _extension.GetParamResolved("user", actionParams, modParams).Trim();
            var dateFrom = _extension.GetParamResolved("date_from", actionParams, modParams).Trim();
            var dateTo = _extension.GetParamResolved("date_to", actionParams, modParams).Trim();
            var dateFormat = _extension.GetParamResolved("date_format", actionParams, modParams).Trim();
            var dateCulture = _extension.GetParamResolved("date_culture", actionParams, modParams).Trim();

            // A user_id that is not an integer becomes null. The other criteria are passed as
            // trimmed strings, empty when not given.
            int? userId = int.TryParse(userIdStr, out int outUserId) ? outUserId : (int?)null;
            
            if (!string.IsNullOrEmpty(successTo))
            {
                _extension.SetVariable(successTo, "false");
            }

            try
            {
                IJobManagementServicesClient client = _extension.GetJobManagementServicesClient();

                if (string.IsNullOrEmpty(dateFormat))
                {
                    dateFormat = _extension.GetDefaultDateTimeFormat();
                }

                if (string.IsNullOrEmpty(dateCulture))
                {
                    dateCulture = "en-US";
                }

                // Same open-ended bound handling as SearchJob, with date_format and date_culture
                // supplying the format and culture.
                var fromDate = DateTimeOffset.MinValue;
                var toDate = DateTimeOffset.MaxValue;
                if (!string.IsNullOrEmpty(dateFrom))
                {
                    fromDate = DateTimeOffset.ParseExact(dateFrom, dateFormat, new CultureInfo(dateCulture));
                }
                if (!string.IsNullOrEmpty(dateTo))
                {
                    toDate = DateTimeOffset.ParseExact(dateTo, dateFormat, new CultureInfo(dateCulture));
                }

                // The service returns all matching records as one string, which is stored
                // unchanged in the variable.
                string result = client.GetAuditTrailRecords(eventCode, eventText, jobIdStr, userId, user, fromDate, toDate);

                if (!string.IsNullOrEmpty(jobDetailsSaveTo))
                {
                    _extension.SetVariable(jobDetailsSaveTo, result);
                }

                if (!string.IsNullOrEmpty(jobDetailsSaveToFile))
                {
                    // The file output parses the text as XML first. The variable above is
                    // therefore already set even if parsing fails and the catch then reports an
                    // error.
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(result);
                    xmlDoc.Save(jobDetailsSaveToFile);
                }

                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "true");
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                if (reportFinding)
                {
                    _extension.Finding(activity, menuitemIndex, "Could not search for audit trail records", false, e.Message);
                }
                if (!string.IsNullOrEmpty(errorTo))
                {
                    _extension.SetVariable(errorTo, e.Message);
                }
            }
        }

        /// <summary>
        /// Lists scheduled jobs as an XML document in a variable or a file. Each schedule's own
        /// settings are included on request.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{F9D1B273-2D03-4769-A4D4-6C6D991A5D5F}", Category = Category,
            Subject = JobControl, Check = "Get Scheduled Jobs", Parameters = "report_error,save_success_to,save_details_to_var,save_details_to_file,save_error_to,include_job_settings", LicKey = "General")]
        public void GetScheduledJobs(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int menuItemIndex = _extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[menuItemIndex].ActionParameters;
            var reportFinding = Misc.BoolFromString(_extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));
            string errorTo = _extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            string successTo = _extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            string jobDetailsSaveTo = _extension.GetParamResolved("save_details_to_var", actionParams, modParams).Trim();
            string jobDetailsSaveToFile = _extension.GetParamResolved("save_details_to_file", actionParams, modParams).Trim();
            // Passed to the service call, and also decides whether each schedule's Details are
            // written into the output.
            bool includeJobSetttings = Misc.BoolFromString(_extension.GetParamResolved("include_job_settings", actionParams, modParams, fallback: "false"));
            
            if (!string.IsNullOrEmpty(successTo))
            {
                _extension.SetVariable(successTo, "false");
            }

            try
            {
                IJobManagementServicesClient client = _extension.GetJobManagementServicesClient();
                var results = client.GetScheduledJobs(includeJobSetttings);

                XmlDocument scheduleDetails = new XmlDocument();
                // The document has a schedules root with one schedule element per result, carrying
                // its Id. Each holds setting elements for CronString, StartTime,
                // NextExecutionTime, LastExecutionTime and IsLastExecution, plus one per detail
                // entry when requested.
                scheduleDetails.AppendChild(XmlHelper.Child(scheduleDetails, @"schedules"));

                foreach (ScheduledJobDto scheduledJobDto in results)
                {
                    if (!string.IsNullOrEmpty(jobDetailsSaveToFile) || !string.IsNullOrEmpty(jobDetailsSaveTo))
                    {
                        XmlNode jobXml = scheduleDetails.DocumentElement.AppendChild(XmlHelper.Child(scheduleDetails, @"schedule", "", XmlHelper.Attr(scheduleDetails, "id", scheduledJobDto.Id)));
                        jobXml.AppendChild(XmlHelper.Child(scheduleDetails, @"setting", scheduledJobDto.CronString, XmlHelper.Attr(scheduleDetails, "name", "CronString")));
                        // Times are converted with ToString and so follow the current culture's
                        // format.
                        jobXml.AppendChild(XmlHelper.Child(scheduleDetails, @"setting", scheduledJobDto.StartTime.ToString(), XmlHelper.Attr(scheduleDetails, "name", "StartTime")));
                        jobXml.AppendChild(XmlHelper.Child(scheduleDetails, @"setting", scheduledJobDto.NextExecutionTime.ToString(), XmlHelper.Attr(scheduleDetails, "name", "NextExecutionTime")));
                        jobXml.AppendChild(XmlHelper.Child(scheduleDetails, @"setting", scheduledJobDto.LastExecutionTime.ToString(), XmlHelper.Attr(scheduleDetails, "name", "LastExecutionTime")));
                        jobXml.AppendChild(XmlHelper.Child(scheduleDetails, @"setting", scheduledJobDto.IsLastExecution.ToString(), XmlHelper.Attr(scheduleDetails, "name", "IsLastExecution")));

                        if (includeJobSetttings)
                        {
                            foreach (var setting in scheduledJobDto.Details)
                            {
                                jobXml.AppendChild(XmlHelper.Child(scheduleDetails, @"setting", setting.Value, XmlHelper.Attr(scheduleDetails, "name", setting.Key)));
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(jobDetailsSaveTo))
                {
                    // Unlike SearchJob, the XML is stored directly in the named variable, with no
                    // second variable.
                    _extension.SetVariable(jobDetailsSaveTo, scheduleDetails.OuterXml);
                }

                if (!string.IsNullOrEmpty(jobDetailsSaveToFile))
                {
                    scheduleDetails.Save(jobDetailsSaveToFile);
                }

                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "true");
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                if (reportFinding)
                {
                    _extension.Finding(activity, menuItemIndex, "Could not search for schedule records", false, e.Message);
                }
                if (!string.IsNullOrEmpty(errorTo))
                {
                    _extension.SetVariable(errorTo, e.Message);
                }
            }
        }

        /// <summary>
        /// Sets a variable in another running job through that job's workflow engine listener.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{24929783-9CE0-4784-AB80-7C3636FFCF0B}", Category = Category,
            Subject = JobControl, Check = "Set Variable in another Job", Parameters = "job_id,variable_name,value,report_error,save_success_to,save_error_to", LicKey = "General")]
        public void UpdateVariableInAnotherJob(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int menuitemIndex = _extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[menuitemIndex].ActionParameters;

            string jobId = _extension.GetParamResolved("job_id", actionParams, modParams);
            string variableName = _extension.GetParamResolved("variable_name", actionParams, modParams).Trim();
            string value = _extension.GetParamResolved("value", actionParams, modParams);
            var reportFinding = Misc.BoolFromString(_extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));
            string errorTo = _extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            string successTo = _extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();

            // Both job_id and variable_name are required. Unlike most actions here, there is no
            // fallback to the current job.
            if (string.IsNullOrEmpty(jobId) || string.IsNullOrEmpty(variableName))
            {
                Logger.Error("Job id and/or variable name not given.");
                if (reportFinding)
                {
                    _extension.Finding(activity, menuitemIndex, "Could not update setting", false, "Job Id and/or variable name not provided.");
                }
                if (!string.IsNullOrEmpty(errorTo))
                {
                    _extension.SetVariable(errorTo, "Job Id and/or variable name not provided.");
                }
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "false");
                }
                return;
            }
            try
            {
                // A null listener means the target engine could not be reached. That case is
                // reported as an error without an exception.
                IWorkflowEngineListener engineListener = _extension.GetEngineListener(jobId);
                if (engineListener != null)
                {
                    // The value is set exactly as resolved, untrimmed and possibly empty.
                    engineListener.Set(variableName, value);
                    if (!string.IsNullOrEmpty(successTo))
                    {
                        _extension.SetVariable(successTo, "true");
                    }
                }
                else
                {
                    Logger.Error(handler => handler("Could not access Workflow Engine. Could not update variable for job {0}", jobId));
                    if (reportFinding)
                    {
                        _extension.Finding(activity, menuitemIndex, "Could not update variable for job " + jobId, false, "Accessing remote Workflow Engine failed!");
                    }
                    if (!string.IsNullOrEmpty(errorTo))
                    {
                        _extension.SetVariable(errorTo, "Accessing remote Workflow Engine failed!");
                    }
                    if (!string.IsNullOrEmpty(successTo))
                    {
                        _extension.SetVariable(successTo, "false");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(handler => handler("Could not update variable for job {0}", jobId), e);
                if (reportFinding)
                {
                    _extension.Finding(activity, menuitemIndex, "Could not update variable for job " + jobId, false, e.Message);
                }
                if (!string.IsNullOrEmpty(errorTo))
                {
                    _extension.SetVariable(errorTo, e.Message);
                }
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "false");
                }
            }
        }

        /// <summary>
        /// Reads a variable from another running job through that job's workflow engine listener
        /// and stores its text.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{6810F3DE-E18E-42E1-90EB-104ED4CD0F45}", Category = Category,
            Subject = JobControl, Check = "Get Variable from another Job", Parameters = "job_id,variable_name,save_value_to,report_error,save_success_to,save_error_to", LicKey = "General")]
        public void GetVariableFromAnotherJob(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int menuitemIndex = _extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[menuitemIndex].ActionParameters;
            string jobId = _extension.GetParamResolved("job_id", actionParams, modParams);
            string variableName = _extension.GetParamResolved("variable_name", actionParams, modParams);
            var saveValueTo = _extension.GetParamResolved("save_value_to", actionParams, modParams).Trim();

            var reportFinding = Misc.BoolFromString(_extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));
            string successTo = _extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            string errorTo = _extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();

            // Both job_id and variable_name are required, with no fallback to the current job. The
            // variable name is not trimmed here, unlike in UpdateVariableInAnotherJob.
            if (string.IsNullOrEmpty(jobId) || string.IsNullOrEmpty(variableName))
            {
                Logger.Error("Job id and/or variable name not given.");
                if (!string.IsNullOrEmpty(errorTo))
                {
                    _extension.SetVariable(errorTo, "Job Id and/or variable name not provided.");
                }
                if (reportFinding)
                {
                    _extension.Finding(activity, menuitemIndex, "Could not update setting", false, "Job Id and/or variable name not provided.");
                }
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "false");
                }
                return;
            }
            try
            {
                IWorkflowEngineListener engineListener = _extension.GetEngineListener(jobId);
                if (engineListener != null)
                {
                    // The value is read with a null default and turned into text with ToString. If
                    // Get yields null, ToString throws and the catch handles it.
                    var variableValue = engineListener.Get(variableName, null).ToString();
                    if (!string.IsNullOrEmpty(saveValueTo))
                    {
                        _extension.SetVariable(saveValueTo, variableValue);
                    }
                    if (!string.IsNullOrEmpty(successTo))
                    {
                        _extension.SetVariable(successTo, "true");
                    }
                }
                else
                {
                    Logger.Error(handler => handler("Could not access Workflow Engine. Could not get variable from job {0}", jobId));
                    if (reportFinding)
                    {
                        _extension.Finding(activity, menuitemIndex, "Could not get variable from job " + jobId, false, "Accessing Workflow Engine failed!");
                    }
                    if (!string.IsNullOrEmpty(errorTo))
                    {
                        _extension.SetVariable(errorTo, "Accessing remote Workflow Engine failed!");
                    }
                    if (!string.IsNullOrEmpty(successTo))
                    {
                        _extension.SetVariable(successTo, "false");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(handler => handler("Could not get variable from job {0}", jobId), e);
                if (reportFinding)
                {
                    _extension.Finding(activity, menuitemIndex, "Could not get variable from job " + jobId, false, e.Message);
                }
                if (!string.IsNullOrEmpty(errorTo))
                {
                    _extension.SetVariable(errorTo, e.Message);
                }
                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, "false");
                }
            }
        }

        /// <summary>
        /// Returns the job templates allowed for a user as serialised XML, stored through a second
        /// variable in the same way as SearchJob's details.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{60DE0FE1-B63D-448D-967C-460908FB4286}", Category = Category,
		Subject = JobControl, Check = "Get allowed job templates for User", Parameters = "user_id,user_name,report_error,save_error_to,save_success_to,save_result_to", LicKey = "General")]
        public void GetAllowedJobTemplates(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int menuItemIndex = _extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[menuItemIndex].ActionParameters;

            string userId = _extension.GetParamResolved(P_USER_ID, actionParams, modParams);
            string userName = _extension.GetParamResolved(P_USER_NAME, actionParams, modParams);
            var reportFinding = Misc.BoolFromString(_extension.GetParamResolved(P_REPORT_ERROR, actionParams, modParams, false, "false"));
            string errorTo = _extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            string successTo = _extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            var resultTo = _extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams).Trim();

            // errorTo is cleared and successTo set to "False" (bool.FalseString, capitalised)
            // before any work, so both reflect only this run.
            if (!string.IsNullOrEmpty(errorTo))
            {
                _extension.SetVariable(errorTo, string.Empty);
            }

            if (!string.IsNullOrEmpty(successTo))
            {
                _extension.SetVariable(successTo, bool.FalseString);
            }

            // Empty or non-numeric text becomes a null id, so the client can be created from the
            // name alone.
            int? intUserId = int.TryParse(userId, out int outValueUserId) ? outValueUserId : (int?)null;

            try
            {
                IJobManagementServicesClient client = _extension.GetJobManagementServicesClient(intUserId, userName);
                // The service's templates are wrapped in JobTemplateList and serialised with the
                // shared serializer into an XDocument through its writer.
                var jobTemplateList = new JobTemplateList(client.GetAllowedTemplates());
                var xml = new XDocument();
                // The using block closes the writer before the document is read below.
                using (XmlWriter xw = xml.CreateWriter())
                {
                    JobTemplateListSerializer.Serialize(xw, jobTemplateList);
                }

                if (!string.IsNullOrEmpty(resultTo))
                {
                    // The variable resultTo receives the name resultTo plus "_", and that second
                    // variable holds the XML text.
                    _extension.SetVariable(resultTo, resultTo + "_");
                    _extension.SetVariable(resultTo + "_", xml.ToString());
                }

                if (!string.IsNullOrEmpty(successTo))
                {
                    _extension.SetVariable(successTo, bool.TrueString);
                }
            }
            catch (Exception e)
            {
                // Any failure goes to HandleError with a localised message, successTo and errorTo.
                _extension.HandleError(activity, menuItemIndex, successTo, errorTo, reportFinding, I18N.AddWrapper("i18n_txt_rpt_job_management_error_getting_allowed_job_templates"), e);
            }
        }

        /// <summary>
        /// Updates snapshot data
        /// </summary>
        private bool UpdateSnapshotData(string reportLocation, Dictionary<string, string> jobSettingsNew)
        {
            // Both files must load. If either is missing or malformed, the method logs and returns
            // false without saving anything.
            XmlDocument profileXml = new XmlDocument();
            XmlDocument runtimeXml = new XmlDocument();
            try
            {
                // profileXml is loaded from RuntimeVariables.xml and receives r_ keys. runtimeXml
                // is loaded from ProfileVariables.xml and receives every other key; from ResumeJob
                // these are the p_ keys.
                string profilefile = Path.Combine(reportLocation, @"RuntimeVariables.xml");
                string runtimefile = Path.Combine(reportLocation, @"ProfileVariables.xml");
                profileXml.Load(profilefile);
                runtimeXml.Load(runtimefile);

                foreach (KeyValuePair<string, string> kvp in jobSettingsNew)
                {
                    if (kvp.Key.StartsWith("r_"))
                    {
                        // Replace rather than update. The first variable element with this name is
                        // removed, and a new one is appended at the end of the root, holding a
                        // single string element with the value. A name not present before is
                        // simply added.
                        XmlNode node = profileXml.SelectSingleNode("//variable[@name='" + kvp.Key + "']");
                        if (node != null)
                        {
                            node.ParentNode.RemoveChild(node);
                        }
                        node = profileXml.DocumentElement.AppendChild(XmlHelper.Child(profileXml, @"variable", "", XmlHelper.Attr(profileXml, "name", kvp.Key)));
                        node.AppendChild(XmlHelper.Child(profileXml, @"string", kvp.Value));
                    }
                    else
                    {
                        XmlNode node = runtimeXml.SelectSingleNode("//variable[@name='" + kvp.Key + "']");
                        if (node != null)
                        {
                            node.ParentNode.RemoveChild(node);
                        }
                        node = runtimeXml.DocumentElement.AppendChild(XmlHelper.Child(runtimeXml, @"variable", "", XmlHelper.Attr(runtimeXml, "name", kvp.Key)));
                        node.AppendChild(XmlHelper.Child(runtimeXml, @"string", kvp.Value));
                    }
                }
                // The files are written only after all keys are applied. RuntimeVariables.xml is
                // saved first, so a failure saving ProfileVariables.xml leaves the first file
                // already changed.
                profileXml.Save(profilefile);
                runtimeXml.Save(runtimefile);
            }
            catch (Exception e)
            {
                // Any load, XPath or save error ends here. ResumeJob turns the false result into
                // an exception and does not resume the job.
                Logger.Error(handler => handler("Error updating snapshot data. "), e);
                return false;
            }
            return true;
        }

		#endregion
    }
}

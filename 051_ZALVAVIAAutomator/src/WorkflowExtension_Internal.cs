/*
 * Implements the built-in workflow actions that the engine discovers through MEF exports named
 * "MethodExport": flow control, report building and progress, database report queries,
 * localization, NTFS alternate data streams, calls to another job's engine listener, and checks on
 * profile XML files. Initialize must run first, because it builds the shared Extension helper from
 * the imported profile and runtime data that the actions rely on. Most actions follow one path:
 * resolve parameters from the chosen implementation merged with modParams, return early for test
 * activities, write results and success flags into workflow variables, and pass failures to
 * Extension.HandleError. Report-tree helpers at the end add XML nodes when a disabled item is
 * enabled again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel.Composition;
using System.Text.RegularExpressions;
using System.Xml;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using System.Reflection;
using Common.Logging;
using System.Xml.Serialization;
using ZALVAVIA.Automator.Models;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Keeps no per-call state beyond the imported services and the Extension helper; the static
    /// serializer and size table are shared by every instance in the AppDomain.
    /// </summary>
    public class WorkflowExtension_Internal
    {
        /// <summary>
        /// The logger is created on first use rather than when the class is loaded.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowExtension_Internal>);
        private static ILog Logger => LoggerLazy.Value;

        // Needed for lazy loading
        [Import]
        System.ComponentModel.Composition.Hosting.CompositionContainer _myCC = null;

        /// <summary>
        /// When set, CheckMetaId searches this static container instead of the imported one, so a
        /// caller can supply the container to inspect.
        /// </summary>
        public static System.ComponentModel.Composition.Hosting.CompositionContainer _debugCC = null;

        // Interfaces lazy loaded from Automator or this assembly
        [Import] IProfileData _profileData = null;
        /// <summary>
        /// Holds run variables (r_*) and the Reporting object; set by MEF import and passed to the
        /// Extension helper in Initialize.
        /// </summary>
        [Import] IWorkflowRuntimeData _runtimeData = null;
        [System.ComponentModel.Composition.Import] ILicenseData _licenseData = null;

        /// <summary>
        /// Built in Initialize from the imported profile and runtime data. Parameter resolution,
        /// variable access, findings and error handling all go through it, so an action called
        /// before Initialize has no helper to use.
        /// </summary>
        Automator.Globals.Extension Extension;

        /// <summary>
        /// Static, so one table serves every instance in the AppDomain; Initialize either creates
        /// it or empties it.
        /// </summary>
        private static Dictionary<string, int> _maxFileSize;
        /// <summary>
        /// Built once in Initialize and reused by GetReportContextsFromDatabase to write
        /// ReportContextWrapper objects as XML.
        /// </summary>
        private static XmlSerializer _reportContextSerializer;

        /// <summary>
        /// Parameter names as they appear in an activity's ActionParameters; the actions pass them
        /// to GetParamResolved.
        /// </summary>
        private const string P_PATH = "path";
        private const string P_FILE = "file";
        private const string P_FILTER = "filter";
        private const string P_CHECK_MODE = "check_mode";
        private const string P_CHECK_TYPE = "check_type";
        private const string P_SYNTAX = "syntax";
        private const string P_REPORT_ERROR = "report_error";
        private const string P_SAVE_SUCCESS_TO = "save_success_to";
        private const string P_SAVE_ERROR_TO = "save_error_to";
        private const string P_SAVE_TO_FILE = "save_to_file";
        private const string P_SAVE_TO_VARIABLE = "save_to_variable";
        private const string P_JOB_ID = "job_id";
        private const string P_SIGNAL = "signal";
        private const string P_ACTIVITY_ID = "activity_id";
        private const string P_ACTION_INDEX = "action_index";
        private const string P_PARAM_NAME = "param_name";
        private const string P_VALUE = "value";
        private const string P_IS_ADVANCED = "is_advanced_mode";
        private const string P_ITEM_GUID = "item_guid";
        private const string P_REDIRECT_OUTPUT = "redirect_output";
        private const string P_IS_ABORT = "is_abort";
        private const string P_RETURN_SUMMARY_REPORT = "return_summary_report";
        private const string P_GROUP_ID = "group_id";
        private const string P_REPORT_NAME = "report_name";
        private const string P_RESOURCE_NAME = "resource_name";
        private const string P_TEXT = "text";
        private const string P_IS_ERROR = "is_error";
        private const string P_CULTURE = "culture";
        private const string P_SCOPE = "scope";
        private const string P_RESX_PATH = "resx_path";
        private const string P_LOG_ERRORS = "log_errors";
        private const string P_KEEP_REPORTS = "keep_reports";
        private const string P_SEPARATOR = "separator";
        private const string P_ATTRIBUTE_1 = "attribute_1";
        private const string CATEGORY = "Internal";
        private const string FLOW_CONTROL = "Flow Control";
        private const string REPORTING = "Reporting";
        private const string JOB_CONTROL = "Job Control";
        private const string PROFILE_VERIFY = "Profile Verification";
        private const string WORKFLOW_ENGINE = "Workflow Engine";

        /// <summary>
        /// Prepares the instance for the exported actions: it resets the shared size table,
        /// rebuilds Extension from the current imports, and makes sure the shared serializer
        /// exists.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "", Category = "Internal", Subject = "", Check = "", Parameters = "", LicKey = "General")]
        public void Initialize(string context = null)
        {
            // Null here means no earlier Initialize in this AppDomain has created the table.
            if (_maxFileSize == null)
            {
                // this happens, if no app runs in the current AppDomain, but an Automator profile is executed, e.g. IIS
                _maxFileSize = new Dictionary<string, int>();
            }
            else
            {
                // Clearing keeps the same dictionary object, so anything already holding a
                // reference to it sees the emptied table.
                _maxFileSize.Clear();
            }

            // Built after MEF has filled the imports, so the helper receives the profile and
            // runtime data of the current run.
            Extension = new Automator.Globals.Extension(_profileData, _runtimeData);

            // Only the first Initialize in the AppDomain builds the serializer; later calls reuse
            // it.
            if (_reportContextSerializer == null) _reportContextSerializer = new XmlSerializer(typeof(ReportContextWrapper));
        }

        /// <summary>
        /// Makes the engine continue at another rule by writing that rule's GUID into the profile
        /// setting p_profile_resume_at. With ignore_conditions true, it also switches the run into
        /// resuming mode.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{1C009F4C-5F55-4B4F-A7F6-3F8999DE0345}", Category = "Internal", Subject = "Flow Control", Check = "Set Next Rule",
            Parameters = "rule_guid,ignore_conditions", LicKey = "General")]
        public void SetNextRule(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {

            // Picks the implementation of the activity that applies. Its ActionParameters supply
            // the raw values that GetParamResolved merges with modParams; every action below
            // begins with this same pair of lines.
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string nextRule = Extension.GetParamResolved("rule_guid", par, modParams);
            // Resolved with default "false", so when ignore_conditions is missing the execution
            // mode is left untouched.
            bool ignoreconditions = Misc.BoolFromString(Extension.GetParamResolved("ignore_conditions", par, modParams, false, "false"));

            // Test activities stop here, after parameter resolution, and change no settings.
            if (activity.IsTest) return;

            // An empty rule_guid leaves the resume setting as it was.
            if (string.IsNullOrEmpty(nextRule)) return;

            // A GUID that is not in the profile is only logged; the setting below is still written
            // with it.
            if (_profileData.GetActivity(nextRule) == null)
            {
                Logger.Error(handler => handler("Possible error in SetNextRule? Rule does not exist: {0}", nextRule));
            }

            // The engine reads "p_profile_resume_at" to pick the next rule. After an earlier jump
            // the key is still there (emptied when its rule was reached), so it is set again.
            if (_profileData.Settings.ContainsKey("p_profile_resume_at")) _profileData.Settings["p_profile_resume_at"].Value = nextRule;
            else _profileData.Settings.Add("p_profile_resume_at", new ProfileSetting(LicenseLevel.Premium, nextRule));

            // set execution mode to resuming when ignoring the conditions
            if (ignoreconditions) _runtimeData.Set<string>("r_execution_mode", "resuming");
        }

        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{23F23A7E-6E81-48B8-AF93-68E3AE510391}", Category = "Internal", Subject = "Reporting", Check = "Add Report Context",
            Parameters = "i18n,value", LicKey = "General")]
        public void AddReportContext(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // The i18n key and value are resolved like any other parameter, so both may contain
            // variables.
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string i18n = Extension.GetParamResolved("i18n", par, modParams);
            string value = Extension.GetParamResolved(P_VALUE, par, modParams);

            if (activity.IsTest) return;

            // Reached only for non-test activities; empty strings are passed on unchanged.
            _runtimeData.Reporting.AddContext(i18n, value);
        }

        /// <summary>
        /// Collects every parameter whose name starts with attribute_ as a key=value list and hands
        /// all of them to the reporting object in a single AddAttributes call.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{E630CD7C-0A15-4CCD-8F2D-30A49FDD1BC7}", Category = "Internal", Subject = "Reporting", Check = "Add Context Attributes",
            Parameters = "attribute_1,separator,save_success_to,save_error_to,report_error", LicKey = "General")]
        public void AddContextAttributes(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            var separator = Extension.GetParamResolved(P_SEPARATOR, par, modParams, false);
            var saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false);
            var saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false);
            var isReportingError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, "false"));

            // An empty or missing separator falls back to the three-character default, so
            // "k=a#|#b" yields the values a and b.
            if (string.IsNullOrEmpty(separator)) separator = "#|#"; //hash pipe hash

            // Be optimistic
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);
            // Together with the line above, this leaves success False and the error variable empty
            // until the attributes have been handed over at the end of the try block.
            if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, "");

            // Any exception while parsing or adding goes to HandleError with the localized error
            // text.
            try
            {
                // Maps each attribute key to all of the values collected for it across the
                // parameters.
                Dictionary<string, string[]> attributesToAdd = new Dictionary<string, string[]>(); ;
                foreach (var keyValuePair in par)
                {
                    // The prefix test keeps only attribute_ parameters, so separator, save_* and
                    // report_error are not treated as attributes.
                    if (!keyValuePair.Key.StartsWith("attribute_")) continue;

                    var attributeName = Extension.GetParamResolved(keyValuePair.Key, par, modParams, false);
                    // A value without '=' is logged and skipped; the remaining attributes are
                    // still processed.
                    if (!attributeName.Contains('='))
                    {
                        Logger.Error($"No '=' found in value '{attributeName}' for parameter '{keyValuePair.Key}'.");
                        continue;
                    }
                    // Splitting into at most two parts keeps any later '=' inside the value:
                    // "a=b=c" gives key a and value b=c.
                    var attributeNameSplit = attributeName.Split(new char[] { '=' }, 2);
                    if (attributeNameSplit.Length != 2)
                    {
                        continue;
                    }
                    var key = attributeNameSplit[0];
                    // Empty pieces are dropped, so "k=x#|##|#y" gives x and y, and "k=" gives an
                    // empty array.
                    var vals = attributeNameSplit[1].Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
                    // Repeated keys accumulate in order: attribute_1 "k=x#|#y" and attribute_2
                    // "k=z" give k -> [x, y, z].
                    if (attributesToAdd.ContainsKey(key))
                    {
                        attributesToAdd[key] = attributesToAdd[key].Concat(vals).ToArray();
                    }
                    else
                    {
                        attributesToAdd.Add(key, vals);
                    }
                }

                // Only a reporting object that implements IReportingExtensionWithDetails receives
                // the attributes. With any other reporting object they go nowhere, and success is
                // still set to True below.
                IReportingExtensionWithDetails reportingWithDetails = _runtimeData.Reporting as IReportingExtensionWithDetails;
                if (reportingWithDetails != null)
                {
                    reportingWithDetails.AddAttributes(attributesToAdd);
                }

                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);

            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, isReportingError, I18N.AddWrapper("i18n_txt_rpt_internal_error_adding_context_attributes"), e);
            }

        }

        /// <summary>
        /// Adds a finding, or with as_info an info entry, under a rule's results, and records
        /// through save_success_to whether that rule exists in the profile.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{D37DD038-E6F1-4B98-8C36-C092F7F6A15E}", Category = "Internal", Subject = "Reporting", Check = "Update Report Finding",
            Parameters = "rule_guid,subject,findings_counter_update,finding,save_success_to", LicKey = "General")]
        public void UpdateReportFinding(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {

            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string ruleGuid = Extension.GetParamResolved("rule_guid", par, modParams);
            string subject = Extension.GetParamResolved("subject", par, modParams);
            string finding = Extension.GetParamResolved("finding", par, modParams);
            string good = Extension.GetParamResolved("findings_counter_update", par, modParams);
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            // as_info is read even though it is not listed in the export's Parameters string; it
            // defaults to false.
            bool isInfo = Misc.BoolFromString(Extension.GetParamResolved("as_info", par, modParams, false, "false"));

            if (activity.IsTest) return;

            int iGood;
            // A counter text that is not an integer, including an empty one, counts as 0: "2"
            // passes 2, "x" passes 0.
            if (!int.TryParse(good, out iGood)) iGood = 0;

            // has no rule (legacy)
            if (string.IsNullOrEmpty(ruleGuid)) ruleGuid = ((IWorkflowItem)activity).GUID;

            // Without rule_guid the current activity's GUID is used, so the finding goes to the
            // calling rule.
            IWorkflowActivity baseRule = _profileData.GetActivity(ruleGuid);
            // A rule that is not in the profile is only logged and reported as "false"; nothing is
            // written to the report.
            if (baseRule != null)
            {
                // Just add simple info if as_info parameter is set
                if (!isInfo)
                {
                    _runtimeData.Reporting.UpdateFinding(ruleGuid, subject, iGood, new string[] { finding });
                }
                else
                {
                    _runtimeData.Reporting.UpdateInfo(ruleGuid, subject, new string[] { finding });
                }

                // Lower-case "true"/"false" here, unlike the bool.TrueString used by
                // AddContextAttributes.
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");

            }
            else
            {
                Logger.Info(handler => handler("Could not find rule results to update finding for: {0}", ruleGuid));

                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "false");

            }
        }

        /// <summary>
        /// Blocks the current thread for the whole number of seconds given in seconds_to_wait.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{515DAADF-B92E-4D5F-B530-B9FAB26EE4FB}", Category = "Internal", Subject = "Flow Control", Check = "Wait (sleep)",
            Parameters = "seconds_to_wait", LicKey = "General")]
        public void Wait(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string waitSeconds = Extension.GetParamResolved("seconds_to_wait", par, modParams);

            if (activity.IsTest) return;

            // An empty value means no wait and no log entry.
            if (string.IsNullOrEmpty(waitSeconds)) return;

            int iWaitSeconds;
            // Only whole numbers parse: "1.5" or "abc" is logged and the action returns without
            // sleeping.
            if (!int.TryParse(waitSeconds, out iWaitSeconds))
            {
                Logger.Error(handler => handler("Error in Wait(). Value is not decimal: {0}", waitSeconds));
                return;
            }

            try
            {
                // Seconds become milliseconds, so 5 gives 5000. A negative count gives a negative
                // delay other than -1, which Thread.Sleep rejects; that exception is logged below.
                // Counts above 2147483 seconds make the int product wrap.
                System.Threading.Thread.Sleep(iWaitSeconds * 1000);
            }
            catch (Exception e)
            {
                Logger.Error("Error in Wait()", e);
            }
        }

        /// <summary>
        /// Verifies that extension ids are known to the composition container. It checks either a
        /// single meta_id or every implementation/meta entry of a profile file, and each unknown id
        /// becomes a finding.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{90524B61-613C-4329-AE58-F8D3E56E8534}", Category = "Internal", Subject = "Profile Verification", Check = "Check Extension MetaId",
            Parameters = "meta_id,profile", LicKey = "General")]
        public void CheckMetaId(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string id = Extension.GetParamResolved("meta_id", par, modParams);
            string profile = Extension.GetParamResolved("profile", par, modParams);

            if (activity.IsTest) return;

            // meta_id takes precedence; the profile is read only when meta_id is empty, and when
            // both are empty nothing is checked.
            if (!string.IsNullOrEmpty(id))
            {
                if (!CheckMetaId(id)) Extension.Finding(activity, index, "Unknown Extension Id", false, id);
            }
            else if (!string.IsNullOrEmpty(profile))
            {
                XmlDocument xDoc = new XmlDocument();
                // Load failures, such as a missing or malformed file, are not caught here and
                // leave the action.
                xDoc.Load(profile);

                // Every rule element at any depth is visited. Each meta child under its
                // implementation elements is checked on its own, and the finding carries the
                // rule's guid attribute.
                foreach (XmlNode rule in xDoc.SelectNodes("//rule"))
                {
                    foreach (XmlNode meta in rule.SelectNodes("implementation/meta"))
                    {
                        if (!CheckMetaId(meta.InnerText))
                        {
                            Extension.Finding(activity, index, "Unknown Extension Id: " + meta.InnerText, false, rule.Attributes["guid"].Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Validates the severities section of a profile file: levels must be numeric, unique, and
        /// run 1, 2, 3 with no gaps, and each rule's severity attribute must be one of those
        /// levels.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{35C50DAA-C1FB-4085-89C6-F776DE566D85}", Category = "Internal", Subject = "Profile Verification", Check = "Check Severities",
            Parameters = "profile", LicKey = "General")]
        public void CheckSeverities(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string profile = Extension.GetParamResolved("profile", par, modParams);

            if (activity.IsTest) return;

            if (string.IsNullOrEmpty(profile)) return;

            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(profile);

            // The same XPath is evaluated twice, once here to detect an empty list and again for
            // the loop below.
            int severityNodes = xDoc.SelectNodes("//severities/severity/@level").Count;

            // With no levels at all, one finding is raised and the check ends; the rules are not
            // examined.
            if (severityNodes == 0)
            {
                Extension.Finding(activity, index, "Severity Definition",
                false, "There are no severities defined");
                return;
            }

            List<int> allSeverities = new List<int>();

            foreach (XmlNode severity in xDoc.SelectNodes("//severities/severity/@level"))
            {
                // Non-numeric levels are reported and kept out of the list, so they take no part
                // in the gap check or the rule check.
                if (!Misc.IsNumeric(severity.Value))
                {
                    Extension.Finding(activity, index, "Severity Definition",
                        false, "Severities must be numeric. Found value: " + severity.Value);
                    continue;
                }

                int value = Convert.ToInt32(severity.Value);
                // Each repeat is reported separately: levels 1, 2, 2 give one duplicate finding,
                // and 1, 2, 2, 2 give two.
                if (allSeverities.Contains(value))
                {
                    Extension.Finding(activity, index, "Severity Definition",
                        false, "Severities must be unique. Found duplicate value: " + severity.Value);
                    continue;
                }

                allSeverities.Add(value);
            }

            // Sorting lets the gap check walk the levels in order, whatever their order in the
            // file.
            allSeverities.Sort();

            // The walk expects 1, then 2, then 3. With {1, 2, 4}, 1 and 2 pass and 4 differs from
            // 3, so one finding is raised. With {2, 3} it fails at once, because the first level
            // must be 1.
            int last = 0;
            foreach (int i in allSeverities)
            {
                if (i != last + 1)
                {
                    Extension.Finding(activity, index, "Severity Definition",
                        false, "Severities must be consecutive (no gaps) and start with 1.");
                    // One gap finding is enough; later gaps are not reported.
                    break;
                }

                last = i;
            }

            // Rule levels are compared against the collected list even when a gap was found, so a
            // rule that uses a defined level passes this part regardless of the gap.
            foreach (XmlNode rule in xDoc.SelectNodes("//rule"))
            {
                string severity = rule.Attributes["severity"].Value;
                if (!Misc.IsNumeric(severity))
                {
                    Extension.Finding(activity, index, "Rule Severity is not numeric: " + severity,
                        false, rule.Attributes["guid"].Value);
                    continue;
                }

                int value = Convert.ToInt32(severity);
                if (!allSeverities.Contains(value))
                {
                    Extension.Finding(activity, index, "Rule Severity is not defined: " + severity,
                        false, rule.Attributes["guid"].Value);
                }

            }
        }

        /// <summary>
        /// Checks that each rule's depends_on attribute names the guid of a rule in the same
        /// profile file.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{4F2105A2-A9F6-402F-92BC-165EAAF00ADF}", Category = "Internal", Subject = "Profile Verification", Check = "Check DependsOn",
            Parameters = "profile", LicKey = "General")]
        public void CheckDependsOn(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string profile = Extension.GetParamResolved("profile", par, modParams);

            if (activity.IsTest) return;

            if (string.IsNullOrEmpty(profile)) return;

            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(profile);

            // All rule guids are gathered first, so a rule may depend on a rule defined later in
            // the file.
            List<string> allRules = new List<string>();
            foreach (XmlNode rule in xDoc.SelectNodes("//rule/@guid"))
            {
                allRules.Add(rule.Value);
            }
            foreach (XmlNode rule in xDoc.SelectNodes("//rule"))
            {
                string depends = rule.Attributes["depends_on"].Value;
                if (!string.IsNullOrEmpty(depends))
                {
                    string checkGuid;
                    // There are two forms. "[*]<guid>[text..." takes the part between the prefix
                    // and "[text", and a "[*]" value without "[text" is skipped unchecked.
                    // Otherwise the guid is everything before the first comma, so "g1,x" gives g1;
                    // with no comma it is the whole value.
                    if (depends.StartsWith("[*]"))
                    {
                        checkGuid = depends.Substring("[*]".Length);
                        if (depends.Contains("[text")) checkGuid = checkGuid.Substring(0, checkGuid.IndexOf("[text"));
                        else continue;
                    }
                    else
                    {
                        checkGuid = depends;
                        if (depends.Contains(",")) checkGuid = depends.Substring(0, depends.IndexOf(","));
                    }

                    // The list lookup is exact and case-sensitive, so a guid that differs only in
                    // letter case is reported.
                    if (!allRules.Contains(checkGuid))
                    {
                        Extension.Finding(activity, index, "Invalid rule guid in depends_on: " + checkGuid,
                        false, rule.Attributes["guid"].Value);
                    }

                }

            }
        }


        /// <summary>
        /// Reports stylesheet references in a profile file that exist neither as given nor under
        /// the Styles folder of the configuration path. It covers each rule's report style and the
        /// main and summary report stylesheet settings.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{9C3364A5-423E-49FD-8486-A6A649730A8C}", Category = "Internal", Subject = "Profile Verification", Check = "Check Stylesheets",
            Parameters = "profile", LicKey = "General")]
        public void CheckStylesheets(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string profile = Extension.GetParamResolved("profile", par, modParams);

            if (activity.IsTest) return;

            if (string.IsNullOrEmpty(profile)) return;

            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(profile);

            foreach (XmlNode rule in xDoc.SelectNodes("//rule"))
            {
                string style = rule.SelectSingleNode("report/@style").Value;
                if (!string.IsNullOrEmpty(style))
                {
                    // A name counts as found if File.Exists accepts it as given (absolute, or
                    // relative to the working directory), or if it exists under
                    // Config.ConfigPath\Styles; "x.xsl" is also tried as
                    // <ConfigPath>\Styles\x.xsl.
                    if (!File.Exists(style) && !File.Exists(Path.Combine(Automator.Globals.Config.ConfigPath,
                                    "Styles\\" + style)))
                    {
                        Extension.Finding(activity, index, "Stylesheet not found: " + style, false, rule.Attributes["guid"].Value);
                    }
                }
            }

            // Findings for the main stylesheet carry the path itself, because settings have no
            // rule guid.
            foreach (XmlNode style in xDoc.SelectNodes("//settings/setting[@name='p_report_stylesheet_main']"))
            {
                string path = style.InnerText;
                if (!string.IsNullOrEmpty(path))
                {
                    if (!File.Exists(path) && !File.Exists(Path.Combine(Automator.Globals.Config.ConfigPath,
                                    "Styles\\" + path)))
                    {
                        Extension.Finding(activity, index, "Stylesheet not found: " + path, false, path);
                    }
                }
            }

            foreach (XmlNode style in xDoc.SelectNodes("//settings/setting[@name='p_report_stylesheet_summary']"))
            {
                string path = style.InnerText;
                if (!string.IsNullOrEmpty(path))
                {
                    // The literal "n/a" marks a summary stylesheet that is not used, and it is not
                    // checked.
                    if (!path.Equals("n/a") && !File.Exists(path) && !File.Exists(Path.Combine(Automator.Globals.Config.ConfigPath,
                                    "Styles\\" + path)))
                    {
                        Extension.Finding(activity, index, "Stylesheet not found: " + path, false, path);
                    }
                }
            }
        }

        /// <summary>
        /// Validates linked_to references in a profile. A value is either a direct profile path, or
        /// "path|guid" pointing at an item in another profile whose element name must match the
        /// element that holds the reference.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{7C885552-94FF-49A3-AEA2-3A809251BDAA}", Category = "Internal", Subject = "Profile Verification", Check = "Check LinkedTo",
            Parameters = "profile", LicKey = "General")]
        public void CheckLinkedTo(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string profile = Extension.GetParamResolved("profile", par, modParams);

            if (activity.IsTest) return;

            if (string.IsNullOrEmpty(profile)) return;

            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(profile);

            foreach (XmlNode linked in xDoc.SelectNodes("//linked_to"))
            {
                // Empty linked_to elements are ignored.
                if (string.IsNullOrEmpty(linked.InnerText)) continue;

                // A value without '|' is a direct reference to a whole profile file.
                if (!linked.InnerText.Contains("|"))
                {
                    // direct reference to profile requires version 22.1 or higher

                    string am_version = Extension.GetVariable<string>("p_compatibility_version_am", "  ").Substring(0, 2);
                    // Each version variable contributes only its first two characters, so "21.4"
                    // gives 21, which is below 22 and raises a finding, while "22.1" gives 22 and
                    // passes. The two-space default keeps Substring from failing when the variable
                    // is unset.
                    string ev_version = Extension.GetVariable<string>("p_compatibility_version_ev", "  ").Substring(0, 2);

                    if (Misc.IsNumeric(am_version) && Convert.ToInt32(am_version) < 22) Extension.Finding(activity, index, "Direct link to external profile is supported in aM 22.1 or higher.", false, linked.ParentNode.Attributes["guid"].Value);
                    if (Misc.IsNumeric(ev_version) && Convert.ToInt32(ev_version) < 22) Extension.Finding(activity, index, "Direct link to external profile is supported in eV 22.1 or higher.", false, linked.ParentNode.Attributes["guid"].Value);

                    // This is checked after the version findings, so an old version and a missing
                    // file can both be reported for one element.
                    if (!File.Exists(linked.InnerText))
                    {
                        Extension.Finding(activity, index, "Invalid LinkedTo reference: Referenced profile not found.",
                            false, linked.ParentNode.Attributes["guid"].Value);
                    }

                    continue;
                }

                // Only the first two '|' fields are used: "p.xml|g1|x" gives path p.xml and guid
                // g1.
                string profilePath = linked.InnerText.Split('|')[0];
                string guid = linked.InnerText.Split('|')[1];

                // The path has its variables expanded and, when relative, is resolved against the
                // folder of the profile path stored in r_profile_path_orgxxx.
                profilePath = GetProfilePath(profilePath, _runtimeData.Get<string>("r_profile_path_orgxxx", ""));

                if (!File.Exists(profilePath))
                {
                    Extension.Finding(activity, index, "Invalid LinkedTo reference: External profile does not exist",
                        false, linked.ParentNode.Attributes["guid"].Value);

                    continue;
                }

                // Loading and lookup share one try, so any load failure, such as a file that is
                // not XML, becomes the "not valid or encrypted" finding.
                XmlDocument xmlDoc = new XmlDocument();
                try
                {
                    xmlDoc.Load(profilePath);

                    // Any element in the other file with a matching guid attribute counts; the
                    // guid is placed into the XPath string literal exactly as written.
                    XmlNode referenced = xmlDoc.SelectSingleNode("//*[@guid='" + guid + "']");
                    if (referenced == null)
                    {
                        Extension.Finding(activity, index, "Invalid LinkedTo reference: Referenced item not found in external profile",
                            false, linked.ParentNode.Attributes["guid"].Value);
                        continue;
                    }

                    // Element names must match, so a rule may only link to a rule and a group only
                    // to a group.
                    if (!referenced.Name.Equals(linked.ParentNode.Name))
                    {
                        Extension.Finding(activity, index, "Invalid LinkedTo reference: Referenced item type does not match referencing item type.",
                            false, linked.ParentNode.Attributes["guid"].Value);
                        continue;
                    }
                }
                catch
                {
                    Extension.Finding(activity, index, "Invalid LinkedTo reference: External profile not valid or encrypted",
                        false, linked.ParentNode.Attributes["guid"].Value);
                }
            }
        }

        /// <summary>
        /// Saves a copy of the current report into a folder, optionally renders a PDF from it, and
        /// can delete the report folder that was in use before the snapshot.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{20E39614-1B0B-4DE3-B80D-729E6F1D59B5}", Category = "Internal", Subject = "Reporting", Check = "Save Report Snapshot",
            Parameters = "path,keep_xml,zip_content,save_full_path_to,keep_new_location,create_subfolder,delete_org_location,save_success_to,generate_pdf_report,report_error,save_error_to", LicKey = "General")]
        public void GetReportSnapshot(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string path = Extension.GetParamResolved(P_PATH, par, modParams, false, "");
            string saveFullPathTo = Extension.GetParamResolved("save_full_path_to", par, modParams, false, "").Trim();
            bool keepFilesCopy = Misc.BoolFromString(Extension.GetParamResolved("keep_xml", par, modParams, false, "false"));
            bool compress = Misc.BoolFromString(Extension.GetParamResolved("zip_content", par, modParams, false, "false"));
            bool keepNewLoc = Misc.BoolFromString(Extension.GetParamResolved("keep_new_location", par, modParams, false, "false"));
            // Kept as text so that an empty value can be told apart from an explicit false below.
            string createSubFolder = Extension.GetParamResolved("create_subfolder", par, modParams, false, "true");
            bool deleteOrgLoc = Misc.BoolFromString(Extension.GetParamResolved("delete_org_location", par, modParams, false, "false"));
            bool pdfReport = Misc.BoolFromString(Extension.GetParamResolved("generate_pdf_report", par, modParams, false, "false"));
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            var isReportingError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, "false"));
            var saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false, "").Trim();

            if (activity.IsTest) return;

            // empty parameter is true
            bool makeSubFolder = true;
            // create_subfolder "false" writes straight into path; "" or "true" adds a new
            // GUID-named folder under it.
            if (!string.IsNullOrEmpty(createSubFolder)) makeSubFolder = Misc.BoolFromString(createSubFolder);

            try
            {
                // With no path, the reporting object receives an empty path, and save_full_path_to
                // is not written.
                if (!string.IsNullOrEmpty(path))
                {
                    // A fresh GUID on each call keeps repeated snapshots into the same base path
                    // apart.
                    if (makeSubFolder) path = Path.Combine(path, Guid.NewGuid().ToString());

                    if (!Directory.Exists(path)) Directory.CreateDirectory(path);

                    if (!string.IsNullOrEmpty(saveFullPathTo)) Extension.SetVariable(saveFullPathTo, path);
                }

                // Read before the snapshot, so delete_org_location removes the folder the report
                // lived in before SaveReportSnapshot ran.
                string originalLocation = _runtimeData.Reporting.GetReportPath();
                _runtimeData.Reporting.SaveReportSnapshot(path, keepFilesCopy, compress, keepNewLoc);

                // A PDF is made only when requested and when ProfileHelper allows rendering for
                // this profile, judged against the r_profile_blacklist_pdf_rendition variable.
                if (pdfReport && Automator.Globals.ProfileHelper.IsPdfRenderingAllowed(Extension.GetVariable<string>("p_profile_fullpathname"), Extension.GetVariable<string>("r_profile_blacklist_pdf_rendition")))
                {
                    var helper = Extension.GetVariable<IPDFHelper>("r_pdf_helper");
                    // With a target path the PDF is built from the copied main XML report; without
                    // one, from the main XML report in the current report path.
                    if (!string.IsNullOrEmpty(path))
                    {
                        helper.GeneratePDFReport(Extension.GetVariable<string>("p_report_stylesheet_main"), Path.Combine(path, _runtimeData.Reporting.GetMainXmlReportFileName()), true);
                    }
                    else
                    {
                        helper.GeneratePDFReport(Extension.GetVariable<string>("p_report_stylesheet_main"), Path.Combine(_runtimeData.Reporting.GetReportPath(), _runtimeData.Reporting.GetMainXmlReportFileName()), true);
                    }
                }

                // Success is set before the optional delete, and a failed delete is then passed to
                // HandleError.
                if(!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");

                if (deleteOrgLoc) {
                    try
                    {
                        // A recursive delete that removes the whole folder and everything in it.
                        Directory.Delete(originalLocation, true);
                    }
                    catch (Exception e)
                    {
                        Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, isReportingError, "Could not delete original report folder", e);
                    }
                };
            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, isReportingError, "Error saving report snapshot", e);
            }
        }

        /// <summary>
        /// Copies text from another rule's activity report into findings of this activity, one
        /// finding for each node matched by the xpath parameter.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{ADFE9E40-B27B-4274-B61B-46037C997035}", Category = "Internal", Subject = "Flow Control", Check = "Get result from other rule",
            Parameters = "rule_guid,xpath", LicKey = "General")]
        public void GetResultFromOtherRule(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string otherRuleGuid = Extension.GetParamResolved("rule_guid", par, modParams, false);
            string xpath = Extension.GetParamResolved("xpath", par, modParams, false);

            ActivityResults results;
            // Lookup failures and missing reports are only logged; the action then adds no
            // findings.
            try
            {
                results = _runtimeData.Reporting.GetActivityResults(otherRuleGuid);
            }
            catch (Exception e)
            {
                Logger.Error(handler => handler("Could not resolve other rule's results: {0}", otherRuleGuid), e);
                return;
            }

            if (results == null || results.ActivityReport == null)
            {
                Logger.Error(handler => handler("Could not resolve other rule's results: {0}", otherRuleGuid));
                return;
            }

            // Each match's InnerText becomes the detail of a finding with the same localized
            // title; when nothing matches, no finding is added.
            foreach (XmlNode result in results.ActivityReport.SelectNodes(xpath))
            {
                Extension.Finding(activity, index, I18N.AddWrapper("i18n_txt_rpt_general_result_from_other_rule"), false, result.InnerText);
            }

        }

        // Placeholder for component
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{C7166E7E-F3E4-4DB9-B38D-BC8BFED8D91E}", Category = "Internal", Subject = "Flow Control", Check = "Do nothing",
            Parameters = "", LicKey = "General")]
        public void Dummy(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
        }

        // Retrieve the caller process
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{C6F7170D-C20C-4FCA-A4E4-DE3CAF720B0B}", Category = "Internal", Subject = "Flow Control", Check = "Get Caller Process",
            Parameters = "save_process_name_to,save_process_id_to,save_process_path_to", LicKey = "General")]
        public void WhoCalledMe(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Writes the name, id and executable path of this process's parent into whichever of
            // the three variables are named; an empty variable name is skipped.
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string processName = Extension.GetParamResolved("save_process_name_to", par, modParams, false, "").Trim();
            string processId = Extension.GetParamResolved("save_process_id_to", par, modParams, false, "").Trim();
            string processPath = Extension.GetParamResolved("save_process_path_to", par, modParams, false, "").Trim();

            if (activity.IsTest) return;

            // Prepare for a failure
            if (!string.IsNullOrEmpty(processName)) Extension.SetVariable(processName, "");
            if (!string.IsNullOrEmpty(processId)) Extension.SetVariable(processId, "");
            if (!string.IsNullOrEmpty(processPath)) Extension.SetVariable(processPath, "");

            // All three variables were emptied just above, so any failure below leaves empty
            // strings rather than values from an earlier run.
            System.Diagnostics.Process p = null;
            try
            {
                // ParentProcess is given the current process; a failure here is logged and leaves
                // all of the variables empty.
                p = ProcessExtensions.ParentProcess(System.Diagnostics.Process.GetCurrentProcess());
            }
            catch (Exception e)
            {
                Logger.Error("Error getting process information", e);
                return;
            }
            try
            {
                // A null parent writes nothing more.
                if (p != null)
                {
                    if (!string.IsNullOrEmpty(processName)) Extension.SetVariable(processName, p.ProcessName);
                    if (!string.IsNullOrEmpty(processId)) Extension.SetVariable(processId, p.Id.ToString());
                    // MainModule is read last, so if reading it throws, the name and id already
                    // set are kept and the exception is logged below.
                    if (!string.IsNullOrEmpty(processPath)) Extension.SetVariable(processPath, p.MainModule.FileName);

                }
            }
            catch (Exception e)
            {
                Logger.Error("Error getting process name, id or path", e);
            }

        }

        /// <summary>
        /// Asks the reporting object to add a panel with the given id, optional parent panel,
        /// title, expanded state and optional XML source, then stores the returned value as text.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{B74ABD44-69B3-411F-B602-163AA2756BB5}", Category = "Internal", Subject = "Reporting", Check = "Add Report Panel", Parameters = "panel_id,title,save_success_to,parent_panel_id,is_expanded,from_xml", LicKey = "General")]
        public void AddReportPanel(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            var panelId = Extension.GetParamResolved("panel_id", par, modParams, false);
            var parentId = Extension.GetParamResolved("parent_panel_id", par, modParams, false);
            var title = Extension.GetParamResolved("title", par, modParams, false);
            var isExpanded = Misc.BoolFromString(Extension.GetParamResolved("is_expanded", par, modParams, false, "false"));
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            var fromXmlFile = Extension.GetParamResolved("from_xml", par, modParams, false, "").Trim();

            if (activity.IsTest) return;

            List<string> attributeOverwrites = new List<string>();
            foreach (var keyValuePair in par)
            {
                //Dont add these as there are more explicit parameters for these
                if (keyValuePair.Key.Equals("panel_id")) continue;
                else if (keyValuePair.Key.Equals("save_success_to")) continue;
                else if (keyValuePair.Key.Equals("title")) continue;
                else if (keyValuePair.Key.Equals("from_xml")) continue;

                var attributeNameAndValue = Extension.GetParamResolved(keyValuePair.Key, par, modParams, false);
                attributeOverwrites.Add(attributeNameAndValue);
            }
            // An empty parent_panel_id and from_xml are passed on as they are.
            var result = _runtimeData.Reporting.AddPanel(panelId, parentId, title, isExpanded, fromXmlFile);

            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                // ToString stores the text form of the returned value, for example "True" or
                // "False" for a bool.
                Extension.SetVariable(saveSuccessTo, result.ToString());
            }
        }

        /// <summary>
        /// Adds a section to a report panel. Every parameter other than panel_id, section_id,
        /// save_success_to, title and from_xml is passed on as a resolved attribute overwrite.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{B4461562-7609-41B9-A400-1272893AB82B}", Category = "Internal", Subject = "Reporting", Check = "Add Report Section", Parameters = "panel_id,section_id,title,header,save_success_to,from_xml", LicKey = "General")]
        public void AddReportSection(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            var panelId = Extension.GetParamResolved("panel_id", par, modParams, false);
            var sectionId = Extension.GetParamResolved("section_id", par, modParams, false);
            var title = Extension.GetParamResolved("title", par, modParams, false);
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            var fromXmlFile = Extension.GetParamResolved("from_xml", par, modParams, false, "").Trim();

            if (activity.IsTest) return;

            // Any other parameter, such as header, contributes its resolved value, in the order
            // the parameter dictionary enumerates.
            List<string> attributeOverwrites = new List<string>();
            foreach (var keyValuePair in par)
            {
                //Dont add these as there are more explicit parameters for these
                if (keyValuePair.Key.Equals("panel_id")) continue;
                else if (keyValuePair.Key.Equals("section_id")) continue;
                else if (keyValuePair.Key.Equals("save_success_to")) continue;
                else if (keyValuePair.Key.Equals("title")) continue;
                else if (keyValuePair.Key.Equals("from_xml")) continue;

                var attributeNameAndValue = Extension.GetParamResolved(keyValuePair.Key, par, modParams, false);
                attributeOverwrites.Add(attributeNameAndValue);
            }

            // The overwrites go to AddSection as an array in the order they were collected.
            var result = _runtimeData.Reporting.AddSection(panelId, sectionId, title, fromXmlFile, attributeOverwrites.ToArray());

            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                Extension.SetVariable(saveSuccessTo, result.ToString());
            }
        }


        /// <summary>
        /// Adds items to a report section. Each parameter other than section_id, save_success_to
        /// and border_top becomes one item text, which may pull a value out of an XML file by
        /// XPath.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{7AC12821-8BCA-4C06-8B21-F630DBC1BBDB}", Category = "Internal", Subject = "Reporting", Check = "Add Report Section Items", Parameters = "section_id,save_success_to,item,border_top", LicKey = "General")]
        public void AddReportSectionItems(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            var sectionId = Extension.GetParamResolved("section_id", par, modParams, false);
            bool borderTop = Misc.BoolFromString(Extension.GetParamResolved("border_top", par, modParams, false, "false"));
            var saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();

            if (activity.IsTest) return;

            List<string> attributeOverwrites = new List<string>();
            // Stays true unless some item's source file cannot be resolved, and is then combined
            // with AddSectionItems' own result at the end.
            var result = true;
            foreach (var keyValuePair in par)
            {

                //Dont add these as there are more explicit parameters for these

                if (keyValuePair.Key.Equals("section_id")) continue;
                else if (keyValuePair.Key.Equals("save_success_to")) continue;
                else if (keyValuePair.Key.Equals("border_top")) continue;

                var attributeNameAndValue = Extension.GetParamResolved(keyValuePair.Key, par, modParams, false);

                // Item syntax is an optional "[text]header", then "[xpath]expr[file]source", then
                // an optional "[text]footer". Items without both markers are added as plain text.
                if (attributeNameAndValue.Contains("[xpath]") && attributeNameAndValue.Contains("[file]"))
                {
                    //get data from other XML file via XPath

                    string header = "";
                    string footer = "";

                    // Take "[text]Total: [xpath]//count[file]C:\data\x.xml[text] items" as an
                    // example: the leading marker is removed, and header becomes "Total: ", the
                    // text before "[xpath]".
                    if (attributeNameAndValue.StartsWith("[text]"))
                    {
                        attributeNameAndValue = attributeNameAndValue.Substring(attributeNameAndValue.IndexOf("[text]") + 6);
                        header = attributeNameAndValue.Substring(0, attributeNameAndValue.IndexOf("[xpath]"));
                    }
                    // Any "[text]" still present is the footer marker: footer becomes " items",
                    // and "[text] items" is removed, leaving the xpath and file parts.
                    if (attributeNameAndValue.Contains("[text]"))
                    {
                        footer = attributeNameAndValue.Substring(attributeNameAndValue.IndexOf("[text]") + 6);
                        attributeNameAndValue = attributeNameAndValue.Replace("[text]" + footer, "");
                    }

                    // The XPath runs from after "[xpath]" up to the last "[file]", giving
                    // "//count" in the example; the source is everything after that,
                    // "C:\data\x.xml".
                    string strXpath = attributeNameAndValue.Substring(attributeNameAndValue.IndexOf("[xpath]") + 7);
                    strXpath = strXpath.Substring(0, strXpath.LastIndexOf("[file]"));
                    string sourcePath = attributeNameAndValue.Substring(attributeNameAndValue.LastIndexOf("[file]") + 6);
                    // Sources shorter than 10 characters are looked up as a key through
                    // GetIndexFileFromBackboneKeyOrFile; longer ones are used as file paths. The
                    // 13-character example is used directly.
                    if (sourcePath.Length < 10) sourcePath = Extension.GetIndexFileFromBackboneKeyOrFile(activity, index, sourcePath);

                    // An unresolved source marks the call unsuccessful. Because of the && below,
                    // this means AddSectionItems is never called, so no items at all are added.
                    if (string.IsNullOrEmpty(sourcePath))
                    {
                        result = false;
                        continue;
                    }
                    try
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc = Extension.GetXmlDocument(sourcePath, false, activity, null);
                        XmlNamespaceManager xmlNSManager = Extension.GetXmlNameSpaceManager(sourcePath, false);

                        try
                        {
                            // When nothing matches, SelectSingleNode returns null and reading
                            // InnerText throws into the inner catch, which empties the item text
                            // and logs the XPath.
                            attributeNameAndValue = xmlDoc.SelectSingleNode(strXpath, xmlNSManager).InnerText;
                        }
                        catch (Exception innerException)
                        {
                            attributeNameAndValue = "";
                            Logger.Error(strXpath, innerException);
                        }
                    }
                    catch
                    {
                        // Failures while loading the document give an empty value without logging;
                        // the header and footer are still kept.
                        attributeNameAndValue = "";
                    }
                    // In the example, a node text of 42 gives "Total: 42 items".
                    attributeNameAndValue = header + attributeNameAndValue + footer;
                }

                attributeOverwrites.Add(attributeNameAndValue);
            }
            // This short-circuits: once any item has failed, AddSectionItems is skipped and the
            // stored result is False.
            result = result && _runtimeData.Reporting.AddSectionItems(sectionId, borderTop, attributeOverwrites.ToArray());

            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                Extension.SetVariable(saveSuccessTo, result.ToString());
            }

        }

        /// <summary>
        /// Updates the run's progress variables: the engine progress switch, the main and step
        /// texts, the step percent, and the main percent, which is either fixed or computed between
        /// two anchors.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{03944344-FE1B-4BF1-A77D-B42CD0FC420A}", Category = "Internal", Subject = "Reporting", Check = "Set Progress", Parameters = "anchor_lower,anchor_upper,progress_percent,progress_text,progress_step_text,progress_step_percent,enable_engine_progress,save_success_to,save_error_to,report_error", LicKey = "General")]
        public void SetProgress(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            var progressStepText = Extension.GetParamResolved("progress_step_text", par, modParams, false);
            var progressStepPercent = Extension.GetParamResolved("progress_step_percent", par, modParams, false);
            var progressText = Extension.GetParamResolved("progress_text", par, modParams, false);
            var progressPercent = Extension.GetParamResolved("progress_percent", par, modParams, false);
            var enableEngineProgress = Misc.BoolFromString(Extension.GetParamResolved("enable_engine_progress", par, modParams, false, "false"));
            var anchorLower = Extension.GetParamResolved("anchor_lower", par, modParams, false);
            var anchorUpper = Extension.GetParamResolved("anchor_upper", par, modParams, false);
            var saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            var saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false, "").Trim();
            var isReportingError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, "false"));

            if (activity.IsTest) return;

            // Success is set first; later failures are passed to HandleError.
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                Extension.SetVariable(saveSuccessTo, "true");
            }
            try
            {

                // Engine progress reporting is stopped unless enable_engine_progress is true, and
                // this is written on every call.
                Extension.SetVariable("r_stop_progress_reporting", !enableEngineProgress);
                if (!string.IsNullOrEmpty(progressText))
                {
                    Extension.SetVariable("r_progress_info_text", progressText);
                }
                if (!string.IsNullOrEmpty(progressStepText)) Extension.SetVariable("r_progress_info_step_text", progressStepText);

                // Starts from the step percent already stored, so an omitted or unparsable
                // progress_step_percent reuses the previous value.
                double stepPercent = Extension.GetVariable<double>("r_progress_info_step_percent");
                if (!string.IsNullOrEmpty(progressStepPercent))
                {
                    try
                    {
                        // Parsed with en-US rules, so "12.5" gives 12.5 whatever the machine
                        // culture.
                        stepPercent = Convert.ToDouble(progressStepPercent, new CultureInfo("en-US"));
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                    }
                    // Written back even when parsing failed, in which case it still holds the
                    // previous value.
                    Extension.SetVariable("r_progress_info_step_percent", stepPercent);
                }

                if (!string.IsNullOrEmpty(progressPercent))
                {
                    // "auto" takes its anchors from the profile's anchor counters, while "custom"
                    // and "use_anchor_params" use anchor_lower and anchor_upper. The match ignores
                    // letter case.
                    if (progressPercent.Equals("auto", StringComparison.InvariantCultureIgnoreCase) ||
                             progressPercent.Equals("custom", StringComparison.InvariantCultureIgnoreCase) ||
                             progressPercent.Equals("use_anchor_params", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // These modes need a step percent text in this call; a stored value alone
                        // is not enough, and the thrown exception goes to HandleError.
                        if (string.IsNullOrEmpty(progressStepPercent))
                        {
                            throw new Exception("Missing step percent value for main progress 'auto' or 'custom'.");
                        }

                        if (progressPercent.Equals("auto", StringComparison.InvariantCultureIgnoreCase))
                        {
                            double anchorLowerAutoCalc;
                            double anchorUpperAutoCalc;

                            // Both counters come from profile data with default 0. A count of 0
                            // throws DivideByZeroException in the integer division below, which
                            // reaches HandleError.
                            int progressAnchorCount = _profileData.Get<int>("p_progress_anchor_count", 0);
                            int progressAnchorsCompleted = _profileData.Get<int>("p_progress_anchors_completed", 0);

                            // Division is integer before the value is assigned to a double. With 4
                            // anchors and 1 completed, lower is 25 and upper 50, and step 50 gives
                            // 25 + 25 * 50 / 100 = 37.5. With 3 anchors and 1 completed, lower is
                            // 33 and upper 66.
                            anchorLowerAutoCalc = (progressAnchorsCompleted * 100) / progressAnchorCount;
                            anchorUpperAutoCalc = ((progressAnchorsCompleted + 1) * 100) / progressAnchorCount;

                            // The auto result is stored without rounding.
                            double progressCalc = anchorLowerAutoCalc + ((anchorUpperAutoCalc - anchorLowerAutoCalc) * stepPercent / 100);
                            Extension.SetVariable("r_progress_info_percent", progressCalc);
                        }
                        else
                        {
                            double anchorLowerV, anchorUpperV;
                            // Non-numeric anchors are reported through HandleError, then the auto
                            // anchor formula is used, so progress is still set.
                            if (!Misc.IsNumeric(anchorLower) || !Misc.IsNumeric(anchorUpper))
                            {
                                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, isReportingError,
                                    "Missing lower or upper anchor for main progress 'custom'. Defaulting to 'auto'.", null);

                                int progressAnchorCount = _profileData.Get<int>("p_progress_anchor_count", 0);
                                int progressAnchorsCompleted = _profileData.Get<int>("p_progress_anchors_completed", 0);

                                anchorLowerV = (progressAnchorsCompleted * 100) / progressAnchorCount;
                                anchorUpperV = ((progressAnchorsCompleted + 1) * 100) / progressAnchorCount;
                            }
                            else
                            {
                                // double.Parse here uses the current culture, unlike the en-US and
                                // invariant parses used for the percents.
                                anchorLowerV = double.Parse(anchorLower);
                                anchorUpperV = double.Parse(anchorUpper);
                            }

                            // Anchors 10 and 30 with step 33 give 10 + 20 * 33 / 100 = 16.6, which
                            // is then rounded to one decimal.
                            double progressCalc = anchorLowerV + ((anchorUpperV - anchorLowerV) * stepPercent / 100);
                            progressCalc = Math.Round(progressCalc, 1);
                            Extension.SetVariable("r_progress_info_percent", progressCalc);
                        }

                    }
                    else
                    {
                        // Any other value is a fixed percent parsed with the invariant culture:
                        // "45.5" gives 45.5, while text such as "half" throws into HandleError.
                        Extension.SetVariable("r_progress_info_percent", double.Parse(progressPercent, CultureInfo.InvariantCulture));
                    }
                }
            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, isReportingError, "Error setting progress", e);
            }
        }

        /// <summary>
        /// Fetches a named report for a job id or an application (with optional sequence) from the
        /// database through the detailed reporting interface, and saves it to a variable, a file,
        /// or both.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{473B850A-8D91-474E-955A-3A37C9510DD3}", Category = "Internal", Subject = "Reporting", Check = "Get Report from Database", Parameters = "job_id,application_name,application_sequence,report_name,save_report_to_file,save_report_to_var,save_success_to,save_errors_to,report_errors", LicKey = "General")]
        public void GetReportFromDatabase(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            var jobId = Extension.GetParamResolved(P_JOB_ID, par, modParams, false, "");
            var application = Extension.GetParamResolved("application_name", par, modParams, false, "");
            var sequence = Extension.GetParamResolved("application_sequence", par, modParams, false, "");
            var reportName = Extension.GetParamResolved(P_REPORT_NAME, par, modParams, false, "");
            var saveReportToFile = Extension.GetParamResolved("save_report_to_file", par, modParams, false, "").Trim();
            var saveReportToVar = Extension.GetParamResolved("save_report_to_var", par, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            // This action reads save_errors_to and report_errors in the plural, unlike the
            // singular names used by most other actions.
            string saveErrorTo = Extension.GetParamResolved("save_errors_to", par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved("report_errors", par, modParams, false, "false"));

            if (activity.IsTest) return;

            // Success starts as true; each check below reports its own failure through
            // HandleError.
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                Extension.SetVariable(saveSuccessTo, "true");
            }

            // A report name is required even when the other fields are given; whitespace alone
            // counts as missing.
            if (string.IsNullOrEmpty(reportName.Trim()))
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_missing_report_name", "Report name must be specfied."), null);
                return;
            }

            // At least one of job id or application is required, and whitespace alone counts as
            // missing.
            if (string.IsNullOrEmpty(jobId.Trim()) &&
                string.IsNullOrEmpty(application.Trim()))
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_missing_app_or_jobid", "Job Id, or application must be specified."), null);
                return;
            }
            else if (!string.IsNullOrEmpty(jobId.Trim()) &&
                    !string.IsNullOrEmpty(application.Trim()))
            {
                // Both values are passed on; the log line records that the job id takes
                // precedence.
                Logger.Info("Get result form database: Both JobId and application have been specified. JobId will be used.");
            }

            try
            {
                // The cast throws InvalidCastException when the reporting object lacks the
                // detailed interface, and the outer catch reports it.
                var result = ((IReportingExtensionWithDetails)_runtimeData.Reporting).GetReportFromDatabase(jobId, application, sequence, reportName);

                // A null or empty result is turned into a localized "No report found" exception.
                if (string.IsNullOrEmpty(result))
                {
                    throw new Exception(I18N.L10NEx("i18n_txt_rpt_error_no_report_found", "No report found"));
                }

                if (!string.IsNullOrEmpty(saveReportToVar))
                {
                    // Indirection: the named variable receives the name of a second variable with
                    // a trailing underscore, and that second variable holds the report.
                    // save_report_to_var "rep" gives rep = "rep_" and rep_ = the report text.
                    Extension.SetVariable(saveReportToVar, saveReportToVar + "_");
                    Extension.SetVariable(saveReportToVar + "_", result);
                }

                if (!string.IsNullOrEmpty(saveReportToFile))
                {
                    try
                    {
                        // An existing file is overwritten. A write failure is reported with the
                        // file name and ends the action.
                        File.WriteAllText(saveReportToFile, result);
                    }
                    catch (Exception e)
                    {
                        Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_writing_to_file", "Could not write results to file ") + saveReportToFile, e);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                // Other failures are passed on with an empty message, so the exception supplies
                // the text.
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors, "", e);
            }

        }

        /// <summary>
        /// Works like GetReportFromDatabase, but asks the job management service client for the
        /// results of one activity, named or given by path, and saves them in the same two ways.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{D2A9506F-04D9-4B46-875B-08BF1FBF73D4}", Category = "Internal", Subject = "Reporting", Check = "Get Results from Database", Parameters = "job_id,application_name,application_sequence,activity_name,activity_path,save_results_to_var,save_results_to_file,save_success_to,save_errors_to,report_errors", LicKey = "General")]
        public void GetResultsFromDatabase(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            var jobId = Extension.GetParamResolved(P_JOB_ID, par, modParams, false, "");
            var application = Extension.GetParamResolved("application_name", par, modParams, false, "");
            var sequence = Extension.GetParamResolved("application_sequence", par, modParams, false, "");
            var activityName = Extension.GetParamResolved("activity_name", par, modParams, false, "");
            var activityPath = Extension.GetParamResolved("activity_path", par, modParams, false, "");
            var saveResultsToFile = Extension.GetParamResolved("save_results_to_file", par, modParams, false, "").Trim();
            var saveResultsToVar = Extension.GetParamResolved("save_results_to_var", par, modParams, false, "").Trim();
            string sucessVar = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            string errorVar = Extension.GetParamResolved("save_errors_to", par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved("report_errors", par, modParams, false, "false"));


            if (activity.IsTest) return;

            // Be optimistic
            if (!string.IsNullOrEmpty(sucessVar))
            {
                Extension.SetVariable(sucessVar, "true");
            }

            if( string.IsNullOrEmpty(jobId.Trim()) &&
                string.IsNullOrEmpty(application.Trim()))
            {
                Extension.HandleError(activity, index, sucessVar, errorVar, reportErrors, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_missing_app_or_jobid", "Job Id, or application must be specified."), null);
                return;
            }
            else if(    !string.IsNullOrEmpty(jobId.Trim()) &&
                        !string.IsNullOrEmpty(application.Trim()))
            {
                Logger.Info("Get report form database: Both JobId and application have been specified. JobId will be used.");
            }

            try
            {
                // The client is obtained on each call with null and empty arguments; its failures
                // reach the outer catch.
                var jobManagement = Extension.GetJobManagementServicesClient(null, "");

                // The result is saved even when empty, unlike the report lookup, which rejects an
                // empty result.
                string result = jobManagement.GetResultFromDatabase(jobId, application, sequence, activityName, activityPath);

                if (!string.IsNullOrEmpty(saveResultsToVar))
                {
                    // Same variable indirection: the named variable points to its "_" twin, which
                    // holds the text.
                    Extension.SetVariable(saveResultsToVar, saveResultsToVar + "_");
                    Extension.SetVariable(saveResultsToVar + "_", result);

                }

                if (!string.IsNullOrEmpty(saveResultsToFile))
                {
                    try
                    {
                        File.WriteAllText(saveResultsToFile, result);
                    }
                    catch (Exception e)
                    {
                        Extension.HandleError(activity, index, sucessVar, errorVar, reportErrors, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_writing_to_file", "Could not write results to file ") + saveResultsToFile, e);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, sucessVar, errorVar, reportErrors, "", e);
            }

        }

        /// <summary>
        /// Reads report contexts filtered by application, sequence, job description and context
        /// identifier. It can drop the newest report of each application and sequence, or any
        /// report after a given date, and stores the rest as XML.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{430E7638-AC7E-479E-A2CE-BE707575ED2F}", Category = "Internal", Subject = "Reporting", Check = "Get Report Contexts from Database", Parameters = "application_name,application_sequence,job_description,context_identifier,exclude_latest_report,include_reports_before,save_result_to,save_success_to,save_error_to,report_error", LicKey = "General")]
        public void GetReportContextsFromDatabase(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            var application = Extension.GetParamResolved("application_name", par, modParams, false, string.Empty);
            var sequence = Extension.GetParamResolved("application_sequence", par, modParams, false, string.Empty);
            var jobDescription = Extension.GetParamResolved("job_description", par, modParams, false, string.Empty);
            var contextIdentifier = Extension.GetParamResolved("context_identifier", par, modParams, false, string.Empty);
            var excludeLatest = Misc.BoolFromString(Extension.GetParamResolved("exclude_latest_report", par, modParams, false, bool.FalseString));
            var includeReportsBefore = Extension.GetParamResolved("include_reports_before", par, modParams, false, string.Empty);
            var saveResultsTo = Extension.GetParamResolved("save_result_to", par, modParams, false, string.Empty);
            var saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, string.Empty);
            var saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false, string.Empty);
            var isReportingError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, bool.FalseString));

            // Be optimistic
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);


            try
            {
                var jobManagement = Extension.GetJobManagementServicesClient(null, "");
                var results = jobManagement.GetReportContextsFromDatabase(application, sequence, jobDescription, contextIdentifier);

                // Groups by the (Application, Sequence) pair, sorts each group newest first by
                // Created, and skips one, so only the latest report of each pair is removed; a
                // group with one report ends up empty.
                if (excludeLatest)
                {
                    results = results
                        .GroupBy(context => (context.Application, context.Sequence))
                        .Select(group => new { group.Key, Reports = group.OrderByDescending(r => r.Created).Skip(1) })
                        .SelectMany(group => group.Reports);
                }

                if (!string.IsNullOrEmpty(includeReportsBefore))
                {
                    // The text is parsed by DateTimeOffset.TryParse using the current culture; an
                    // unparsable date throws into HandleError.
                    if(!DateTimeOffset.TryParse(includeReportsBefore, out DateTimeOffset selectedDateTimeOffset))
                    {
                        throw new ArgumentException($"Could not parse the given date '{includeReportsBefore}'");
                    }

                    // The filter is inclusive, so a report created exactly at the given time is
                    // kept.
                    results = results
                        .Where(r => r.Created <= selectedDateTimeOffset);
                }

                // The LINQ filters above run lazily; the query is actually enumerated by ToArray
                // inside the Serialize call.
                var savedResults = new XDocument();
                using (var writer = savedResults.CreateWriter())
                {
                    // Mapping an empty prefix to an empty namespace keeps xmlns declarations out
                    // of the output.
                    XmlSerializerNamespaces noNamespaces = new XmlSerializerNamespaces();
                    noNamespaces.Add("", "");
                    _reportContextSerializer.Serialize(writer, new ReportContextWrapper { ReportContexts = results.ToArray() }, noNamespaces);
                }

                if (!string.IsNullOrEmpty(saveResultsTo))
                {
                    // Same indirection as elsewhere, with the XML text stored in the "_" twin.
                    // Without save_result_to nothing is saved, although the query still runs.
                    Extension.SetVariable(saveResultsTo, saveResultsTo + "_");
                    Extension.SetVariable(saveResultsTo + "_", savedResults.ToString());
                }
            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, isReportingError, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_getting_report_contexts", "Could not get report contexts."), e);
            }
        }


        /// <summary>
        /// Deletes the stored report context of one job through the job management service.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{F8C928E5-1942-49E5-875F-2F1CEEEB468C}", Category = "Internal", Subject = "Reporting", Check = "Delete Report Context from Database", Parameters = "job_id,save_success_to,save_error_to,report_error", LicKey = "General")]
        public void DeleteReportContextFromDatabase(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            var jobId = Extension.GetParamResolved(P_JOB_ID, par, modParams, false, string.Empty);
            var saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, string.Empty);
            var saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false, string.Empty);
            var isReportingError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, bool.FalseString));

            if (activity.IsTest) return;

            // Be optimistic
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);

            try
            {
                var jobManagement = Extension.GetJobManagementServicesClient(null, "");
                // job_id is passed on without any check, even when empty.
                jobManagement.DeleteReportContextFromDatabase(jobId);
            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, isReportingError, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_deleting_report_context", "Could not delete report context for job with ID '{0}'.", jobId), e);
            }
        }

        /// <summary>
        /// Lists the sequences known for an application from the database and saves the XML to a
        /// variable, a file, or both; success becomes false when the list is empty.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{80D5EC04-52DD-4A21-BC26-FAD020544860}", Category = "Internal", Subject = "Reporting", Check = "Get Application Sequences from Database", Parameters = "application_name,save_results_to_var,save_results_to_file,save_success_to,save_errors_to,report_errors", LicKey = "General")]
        public void GetAppSeqsFromDatabase(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            var application = Extension.GetParamResolved("application_name", par, modParams, false, "");
            var saveResultsToFile = Extension.GetParamResolved("save_results_to_file", par, modParams, false, "").Trim();
            var saveResultsToVar = Extension.GetParamResolved("save_results_to_var", par, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            string saveErrorTo = Extension.GetParamResolved("save_errors_to", par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved("report_errors", par, modParams, false, "false"));

            if (activity.IsTest) return;

            // Be optimistic
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                Extension.SetVariable(saveSuccessTo, "true");
            }

            if (string.IsNullOrEmpty(application.Trim()))
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_missing_app", "No application specified"), null);
                return;
            }


            try
            {
                // The cast throws when the detailed reporting interface is missing, and the catch
                // below reports it.
                string result = ((IReportingExtensionWithDetails)_runtimeData.Reporting).GetAppSequencesFromDatabase(application);

                XmlDocument sequences = new XmlDocument();
                // The result must be well-formed XML; otherwise LoadXml throws into the outer
                // catch before anything is saved.
                sequences.LoadXml(result);

                // Check if the result is empty i.e. , that only the "application" node is in the XML 
                if (sequences.SelectNodes("//*")?.Count == 1)
                {
                    // A single element in the whole document, the root, means there are no
                    // sequences. Success is then switched to "false", but the XML is still saved
                    // below.
                    if (!string.IsNullOrEmpty(saveSuccessTo))
                    {
                        Extension.SetVariable(saveSuccessTo, "false");
                    }
                }

                if (!string.IsNullOrEmpty(saveResultsToVar))
                {
                    Extension.SetVariable(saveResultsToVar, saveResultsToVar + "_");
                    Extension.SetVariable(saveResultsToVar + "_", result);
                }

                if (!string.IsNullOrEmpty(saveResultsToFile))
                {
                    try
                    {
                        File.WriteAllText(saveResultsToFile, result);
                    }
                    catch (Exception e)
                    {
                        Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_writing_to_file", "Could not write results to file ") + saveResultsToFile, e);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors, "", e); 
            }
        }

        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{D59C8E0D-7547-4206-9A7C-C5E5923D4662}", Category = "Internal", Subject = "Reporting", Check = "Make URL", Parameters = "file,save_result_to,save_success_to,save_errors_to,report_errors", LicKey = "General")]
        public void MakeUrl(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string file = Extension.GetParamResolved(P_FILE, par, modParams, false, "");
            var saveResultsTo = Extension.GetParamResolved("save_result_to", par, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            string saveErrorTo = Extension.GetParamResolved("save_errors_to", par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved("report_errors", par, modParams, false, "false"));

            if (activity.IsTest) return;

            // Be optimistic
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                Extension.SetVariable(saveSuccessTo, "true");
            }

            // Remove the long path prefix from file
            file = IO.RemoveLongPathPrefix(file);

            // A whitespace-only path counts as missing.
            if (string.IsNullOrEmpty(file.Trim()))
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors, "No file specified", null);
                return;
            }

            if (string.IsNullOrEmpty(saveResultsTo.Trim()))
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors, "No result variable specified", null);
                return;
            }

            var rootDir = Extension.GetVariable<string>("r_app_pool_url", "");
            var startPath = Extension.GetVariable<string>("r_app_pool_path", "");
            // App pool mode requires both r_app_pool_url and r_app_pool_path to be set.
            bool isAppPool = !string.IsNullOrEmpty(rootDir) && !string.IsNullOrEmpty(startPath);

            string appPoolBasedUrl = "";

            if (isAppPool)
            {
                // A case-insensitive prefix test on the lowered file path and start path.
                if (!file.ToLower().StartsWith(startPath.ToLower()))
                {
                    // file is not in appPool application path => absolute path (which must include the protocoll)
                    appPoolBasedUrl = file;

                    if (Path.IsPathRooted(file)) appPoolBasedUrl = "file:///" + file.Replace("\\", "/");
                }
                else
                {
                    if (startPath.EndsWith("\\") && !rootDir.EndsWith("/"))
                        appPoolBasedUrl = file.ToLower().Replace(startPath.ToLower(), rootDir + "/").Replace("\\", "/");
                    else if (!startPath.EndsWith("\\") && rootDir.EndsWith("/"))
                        appPoolBasedUrl = file.ToLower().Replace(startPath.ToLower() + "\\", rootDir).Replace("\\", "/");
                    else
                        appPoolBasedUrl = file.ToLower().Replace(startPath.ToLower(), rootDir).Replace("\\", "/");
                }
              
                Extension.SetVariable(saveResultsTo, appPoolBasedUrl);
            }
            else
            {
                if (Path.IsPathRooted(file)) file = "file:///" + file.Replace("\\", "/");
                Extension.SetVariable(saveResultsTo, file);
            }
        }

        /// <summary>
        /// Reads an application configuration setting into a variable, with a fallback default.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{8D47B975-5721-4028-983E-3A9BB96A52B1}", Category = "Internal", Subject = "Job Control", Check = "Get Config Setting", Parameters = "setting_key,save_result_to,save_success_to,save_errors_to,report_errors,default_value", LicKey = "General")]
        public void GetConfigSetting(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            var settingKey = Extension.GetParamResolved("setting_key", par, modParams, false, "");
            var defaultValue = Extension.GetParamResolved("default_value", par, modParams, false, "").Trim();
            var saveResultsTo = Extension.GetParamResolved("save_result_to", par, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            string saveErrorTo = Extension.GetParamResolved("save_errors_to", par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved("report_errors", par, modParams, false, "false"));

            if (activity.IsTest) return;


            if (string.IsNullOrEmpty(settingKey.Trim()))
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors, "No setting key specified", null);
                return;
            }


            if (string.IsNullOrEmpty(saveResultsTo.Trim()))
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors, "No result variable specified", null);
                return;
            }

            // The trimmed default_value is handed to GetAppSetting as the fallback.
            var result = Automator.Globals.Config.GetAppSetting<string>(settingKey, defaultValue);

            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                // Success means a non-empty value, so a missing key with no default gives false.
                // The flag is passed as a bool, not as the string used elsewhere.
                Extension.SetVariable(saveSuccessTo, !string.IsNullOrEmpty(result));
            }

            // An empty result leaves the target variable's previous value in place.
            if (!string.IsNullOrEmpty(result))
            {
                Extension.SetVariable(saveResultsTo, result);
            }
        }

        /// <summary>
        /// Looks up an i18n code and stores the localized text; an unknown code stores the code
        /// itself and reports an error.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{E069B30F-ADA1-4DF7-AED1-506B60942058}", Category = "Internal", Subject = "Reporting", Check = "Localize", Parameters = "i18n,save_result_to,save_success_to,save_errors_to,report_errors", LicKey = "General")]
        public void Localize(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            var localizableCode = Extension.GetParamResolved("i18n", par, modParams, false, "");
            var saveResultsTo = Extension.GetParamResolved("save_result_to", par, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            string saveErrorTo = Extension.GetParamResolved("save_errors_to", par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved("report_errors", par, modParams, false, "false"));

            if (activity.IsTest) return;


            // Be optimistic
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                Extension.SetVariable(saveSuccessTo, "true");
            }

            if (string.IsNullOrEmpty(localizableCode))
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors, "No i18n code specified", null);
                return;
            }


            if (string.IsNullOrEmpty(saveResultsTo.Trim()))
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors, "No result variable specified", null);
                return;
            }

            // Six question marks act as a sentinel default: getting them back means the code has
            // no entry.
            var result = I18N.L10NEx(localizableCode, "??????");

            if (result.Equals("??????"))
            {
                result = localizableCode;
                // The code itself becomes the stored result after the error has been reported.
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors, "The i18n code was not found", null);
            }

            Extension.SetVariable(saveResultsTo, result);
        }

        /// <summary>
        /// Works like Localize, but the i18n parameter may carry format arguments after '|'.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{6E107324-7403-441B-9197-BDE59FB5C6DC}", Category = "Internal", Subject = "Reporting", Check = "Localize, formatted", Parameters = "i18n,save_result_to,save_success_to,save_errors_to,report_errors", LicKey = "General")]
        public void LocalizeFormatted(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            var localizableCode = Extension.GetParamResolved("i18n", par, modParams, false, "");
            var saveResultsTo = Extension.GetParamResolved("save_result_to", par, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            string saveErrorTo = Extension.GetParamResolved("save_errors_to", par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved("report_errors", par, modParams, false, "false"));

            if (activity.IsTest) return;

            // Be optimistic
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                Extension.SetVariable(saveSuccessTo, "true");
            }

            if (string.IsNullOrEmpty(localizableCode))
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors, "No i18n code specified", null);
                return;
            }


            if (string.IsNullOrEmpty(saveResultsTo.Trim()))
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors, "No result variable specified", null);
                return;
            }

            // "code|5|x" looks up code and formats its text with {0} = 5 and {1} = x. Extra
            // arguments are ignored by string.Format; too few make it throw, and that exception is
            // not caught here.
            string[] localizableCodeParts = localizableCode.Split('|');

            var result = string.Format(I18N.L10NEx(localizableCodeParts[0], "??????"), localizableCodeParts.Skip(1).ToArray());

            // The sentinel has no placeholders, so formatting leaves it unchanged and the
            // comparison still detects a missing code.
            if (result.Equals("??????"))
            {
                result = localizableCodeParts[0];
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors, "The i18n code was not found", null);
            }

            Extension.SetVariable(saveResultsTo, result);
        }

        /// <summary>
        /// Sets the severity level of an activity, the current one by default, after checking that
        /// the level is defined in the profile, then asks reporting to update that activity.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{19C62709-25BD-4B8C-83F2-31F87A7F4356}", Category = "Internal", Subject = "Reporting", Check = "Change Severity",
            Parameters = "activity_guid,severity,save_success_to,save_error_to,report_error", LicKey = "General")]
        public void ChangeSeverity(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string activityGuid = Extension.GetParamResolved("activity_guid", par, modParams);
            string severity = Extension.GetParamResolved("severity", par, modParams);
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, "false"));

            if (activity.IsTest) return;

            // Be optimistic
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                Extension.SetVariable(saveSuccessTo, "true");
            }

            IWorkflowActivity baseRule = activity;

            try
            {
                if (!string.IsNullOrEmpty(activityGuid))
                {
                    // otherwise change the current activity
                    baseRule = _profileData.GetActivity(activityGuid);
                }

                // An unknown activity_guid yields null here and becomes a reported error.
                if (baseRule == null) throw new Exception("Activity not found.");

                if (!Misc.IsNumeric(severity)) throw new Exception("Value for severity must be numeric.");

                int newSeverity = int.Parse(severity);

                // Only levels the profile defines are accepted; GetSeverity returns null for any
                // other level.
                if (_profileData.GetSeverity(newSeverity) == null) throw new Exception("Value for severity not defined in the profile.");

                baseRule.Severity = newSeverity;

                // When the current activity was changed, its own GUID is the one passed to
                // reporting.
                if (string.IsNullOrEmpty(activityGuid)) activityGuid = ((IWorkflowItem)baseRule).GUID;

                _runtimeData.Reporting.UpdateSeverity(activityGuid);

            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors, "Error changing severity", e);
                return;
            }
        }

        /// <summary>
        /// Enables, disables, shows or hides a workflow item, by default the current activity, and
        /// keeps the XML report in line: newly enabled items get report nodes, and visibility
        /// changes update the node's visible attribute.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{061BFC9A-6200-4EDB-9E08-4EB40A5B4C52}", Category = "Internal", Subject = "Reporting", Check = "Change Workflow Item Status",
            Parameters = "item_guid,is_enabled,is_visible,save_success_to,save_error_to,report_error", LicKey = "General")]
        public void ChangeWorkflowItemStatus(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string itemGuid = Extension.GetParamResolved(P_ITEM_GUID, par, modParams);
            string isEnabled = Extension.GetParamResolved("is_enabled", par, modParams);
            string isVisible = Extension.GetParamResolved("is_visible", par, modParams);
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, "false"));

            if (activity.IsTest) return;

            // Be optimistic
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                Extension.SetVariable(saveSuccessTo, "true");
            }

            try
            {
                IWorkflowItem item = activity;
                // Set only from a looked-up item. With no item_guid it stays false, so enabling
                // the current activity always takes the insert path below.
                bool wasEnabled = false;

                if (!string.IsNullOrEmpty(itemGuid))
                {
                    // Searched depth-first from the root groups by GetItem.
                    item = GetItem(itemGuid, _profileData);
                    if (item != null) wasEnabled = item.IsEnabled;
                }

                if (item != null)
                {
                    if (string.IsNullOrEmpty(itemGuid)) itemGuid = item.GUID;

                    // An empty is_enabled or is_visible leaves that property as it is.
                    if (!string.IsNullOrEmpty(isEnabled)) item.IsEnabled = Misc.BoolFromString(isEnabled);

                    if (!string.IsNullOrEmpty(isVisible)) item.IsVisible = Misc.BoolFromString(isVisible);
                }
                else
                {
                    throw new Exception(I18N.L10NEx("i18n_txt_rpt_internal_item_not_found", "Specified workflow item not found"));
                }

                // if item is enabled that was previously disabled, must explicity insert the tree item
                XmlDocument Report = (XmlDocument)_runtimeData.Reporting.GetReport("");

                // Only an enabling value leads to node insertion; false or empty skip straight to
                // the visibility update.
                if (Misc.BoolFromString(isEnabled))
                {
                    if (!wasEnabled)
                    {
                        // Insertion needs the parent to be in the report already; a false result
                        // is turned into an exception and reported.
                        if (!Report_InsertTreeItem(Report, item))
                        {
                            throw new Exception(I18N.L10NEx("i18n_txt_rpt_internal_report_not_updated", "Could not update report to add newly enabled item."));
                        }
                    }
                    else if (string.IsNullOrEmpty(isVisible))
                    {
                        // An item that was already enabled, with no visibility given, leaves the
                        // report as it is.
                        return;
                    }
                }

                // Looks for a check element, then a group, then a loop, whose id child holds the
                // GUID.
                XmlNode Node = Report.SelectSingleNode("//check[id='" + itemGuid + "']");

                if (Node == null)
                {
                    // it may be a group or a loop
                    Node = Report.SelectSingleNode("//group[id='" + itemGuid + "']");
                }

                if (Node == null)
                {
                    Node = Report.SelectSingleNode("//loop[id='" + itemGuid + "']");
                }

                if (Node != null)
                {
                    // Only the visible attribute changes; the nodes built by the helpers below
                    // always carry one.
                    if (!string.IsNullOrEmpty(isVisible)) Node.Attributes["visible"].Value = Misc.BoolFromString(isVisible) ? "true" : "false";
                }

            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors, I18N.AddWrapperWithDefault("i18n_txt_rpt_internal_error_changing_item", "Error changing workflow item"), e);
                return;
            }
        }

        /// <summary>
        /// Writes text, or the content of another file, into a named NTFS alternate data stream of
        /// a file, optionally replacing an existing stream.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{00C62851-8870-4C0F-AFCD-DEFE7C88D2B2}", Category = "Internal", Subject = "Alternate NTFS Data Streams", Check = "Add Alternate Data Stream",
            Parameters = "file,stream_name,stream_value,stream_value_file,encoding,save_success_to,save_error_to,report_error,overwrite_existing_stream", LicKey = "General")]
        public void AddADS(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string file = Extension.GetParamResolved(P_FILE, par, modParams, false, "");
            string streamName = Extension.GetParamResolved("stream_name", par, modParams, false, "");
            string streamValue = Extension.GetParamResolved("stream_value", par, modParams, false, "");
            string streamValueFromFile = Extension.GetParamResolved("stream_value_file", par, modParams, false, "");
            string encoding = Extension.GetParamResolved("encoding", par, modParams, false, "").Trim();
            string sucessVar = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            string errorVar = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, "false"));
            bool overwriteExistingStream = Misc.BoolFromString(Extension.GetParamResolved("overwrite_existing_stream", par, modParams, false, "false"));

            if (activity.IsTest) return;

            // Be optimistic
            if (!string.IsNullOrEmpty(sucessVar))
            {
                Extension.SetVariable(sucessVar, "true");
            }

            try
            {
                // Add the ADS
                FileInfo fileInfo = new FileInfo(file);
                // An existing stream is deleted first when overwrite_existing_stream is true;
                // otherwise the action fails with "Stream already exists".
                if (Trinet.Core.IO.Ntfs.FileSystem.AlternateDataStreamExists(fileInfo, streamName))
                {
                    if (overwriteExistingStream)
                    {
                        Trinet.Core.IO.Ntfs.AlternateDataStreamInfo adsCurr = Trinet.Core.IO.Ntfs.FileSystem.GetAlternateDataStream(fileInfo, streamName, FileMode.Open);
                        adsCurr.Delete();
                    }
                    else
                    {
                        throw new Exception("Stream already exists");
                    }
                }
                // Opened by path string here, unlike the FileInfo used for the existence check
                // above.
                Trinet.Core.IO.Ntfs.AlternateDataStreamInfo ads = Trinet.Core.IO.Ntfs.FileSystem.GetAlternateDataStream(file, streamName, FileMode.OpenOrCreate);

                using (FileStream writer = ads.OpenWrite())
                {
                    // stream_value_file, when given, takes precedence over stream_value and is
                    // copied byte for byte.
                    if (string.IsNullOrEmpty(streamValueFromFile))
                    {
                        byte[] streamValueBytes;

                        // Encoding names match exactly and case-sensitively. "UTF16" and "Unicode"
                        // both give UTF-16 little endian, and any other value, including empty,
                        // gives ASCII, which turns characters above 127 into '?'. GetBytes writes
                        // no byte order mark.
                        switch (encoding)
                        {
                            case "ASCII":
                                streamValueBytes = Encoding.ASCII.GetBytes(streamValue);
                                break;
                            case "UTF7":
                                streamValueBytes = Encoding.UTF7.GetBytes(streamValue);
                                break;
                            case "UTF8":
                                streamValueBytes = Encoding.UTF8.GetBytes(streamValue);
                                break;
                            case "UTF16":
                                streamValueBytes = Encoding.Unicode.GetBytes(streamValue);
                                break;
                            case "UTF32":
                                streamValueBytes = Encoding.UTF32.GetBytes(streamValue);
                                break;
                            case "Unicode":
                                streamValueBytes = Encoding.Unicode.GetBytes(streamValue);
                                break;
                            case "BigEndianUnicode":
                                streamValueBytes = Encoding.BigEndianUnicode.GetBytes(streamValue);
                                break;
                            default:
                                streamValueBytes = Encoding.ASCII.GetBytes(streamValue);
                                break;
                        }

                        MemoryStream b = new MemoryStream(streamValueBytes);
                        b.Seek(0, SeekOrigin.Begin);
                        b.CopyTo(writer);
                        b.Close();
                    }
                    else
                    {
                        // The source file is opened with FileMode.Open, so a missing file throws
                        // and the error is reported.
                        FileStream b = new FileStream(streamValueFromFile, FileMode.Open);
                        b.Seek(0, SeekOrigin.Begin);
                        b.CopyTo(writer);
                        b.Close();
                    }
                }

            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, sucessVar, errorVar, reportErrors, "Error adding data stream " + streamName + " to " + file, e);
                return;
            }
        }

        /// <summary>
        /// Reads a named alternate data stream into a variable, decoded with the given encoding,
        /// and/or copies its raw bytes into a file.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{D4144E82-51B5-4A04-910C-5A5ADBA4C28E}", Category = "Internal", Subject = "Alternate NTFS Data Streams", Check = "Get Alternate Data Stream",
            Parameters = "file,stream_name,save_to_file,save_to_var,save_success_to,save_error_to,report_error,encoding,use_indirection", LicKey = "General")]
        public void GetADS(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string file = Extension.GetParamResolved(P_FILE, par, modParams, false, "");
            string streamName = Extension.GetParamResolved("stream_name", par, modParams, false, "");
            string encoding = Extension.GetParamResolved("encoding", par, modParams, false, "").Trim();
            string saveToVar = Extension.GetParamResolved("save_to_var", par, modParams, false, "");
            bool useIndirection = Misc.BoolFromString(Extension.GetParamResolved("use_indirection", par, modParams, false, "false"));
            string saveToFile = Extension.GetParamResolved(P_SAVE_TO_FILE, par, modParams, false, "");
            string sucessVar = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            string errorVar = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, "false"));

            if (activity.IsTest) return;

            // Be optimistic
            if (!string.IsNullOrEmpty(sucessVar))
            {
                Extension.SetVariable(sucessVar, "true");
            }

            try
            {
                FileInfo fileInfo = new FileInfo(file);
                // A missing stream throws "Stream not found", which is reported with the stream
                // and file names.
                if (Trinet.Core.IO.Ntfs.FileSystem.AlternateDataStreamExists(fileInfo, streamName))
                {
                    Trinet.Core.IO.Ntfs.AlternateDataStreamInfo ads = Trinet.Core.IO.Ntfs.FileSystem.GetAlternateDataStream(fileInfo, streamName, FileMode.Open);

                    if (!string.IsNullOrEmpty(saveToVar))
                    {
                        using (FileStream reader = ads.OpenRead())
                        {
                            // The buffer is sized to the whole stream and filled by a single Read
                            // call.
                            byte[] streamValueBytes = new byte[reader.Length];
                            reader.Read(streamValueBytes, 0, streamValueBytes.Length);
                            string streamContent = "";

                            // Uses the same encoding names as AddADS, with ASCII as the fallback;
                            // a byte order mark in the stream is decoded as a character rather
                            // than skipped.
                            switch (encoding)
                            {
                                case "ASCII":
                                    streamContent = Encoding.ASCII.GetString(streamValueBytes, 0, streamValueBytes.Length);
                                    break;
                                case "UTF7":
                                    streamContent = Encoding.UTF7.GetString(streamValueBytes, 0, streamValueBytes.Length);
                                    break;
                                case "UTF8":
                                    streamContent = Encoding.UTF8.GetString(streamValueBytes, 0, streamValueBytes.Length);
                                    break;
                                case "UTF16":
                                    streamContent = Encoding.Unicode.GetString(streamValueBytes, 0, streamValueBytes.Length);
                                    break;
                                case "UTF32":
                                    streamContent = Encoding.UTF32.GetString(streamValueBytes, 0, streamValueBytes.Length);
                                    break;
                                case "Unicode":
                                    streamContent = Encoding.Unicode.GetString(streamValueBytes, 0, streamValueBytes.Length);
                                    break;
                                case "BigEndianUnicode":
                                    streamContent = Encoding.BigEndianUnicode.GetString(streamValueBytes, 0, streamValueBytes.Length);
                                    break;
                                default:
                                    streamContent = Encoding.ASCII.GetString(streamValueBytes, 0, streamValueBytes.Length);
                                    break;
                            }

                            // With use_indirection the variable receives the name of its "_" twin,
                            // which holds the text; otherwise the text is stored directly.
                            if (useIndirection)
                            {
                                Extension.SetVariable(saveToVar, saveToVar + "_");
                                Extension.SetVariable(saveToVar + "_", streamContent);
                            }
                            else
                            {
                                Extension.SetVariable(saveToVar, streamContent);
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(saveToFile))
                    {
                        // The stream is opened a second time for the file copy, so the bytes
                        // written to the file do not depend on the read above.
                        using (FileStream reader = ads.OpenRead())
                        {
                            // Create truncates an existing file, so no old trailing bytes remain
                            // after the copied data.
                            using (FileStream writer = new FileStream(saveToFile, FileMode.Create, FileAccess.ReadWrite))
                            {
                                reader.Seek(0, SeekOrigin.Begin);
                                reader.CopyTo(writer);
                            }
                        }
                    }
                }
                else
                {
                    throw new Exception("Stream not found");
                }
            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, sucessVar, errorVar, reportErrors, "Error getting ADS " + streamName + " from " + file, e);
                return;
            }
        }

        /// <summary>
        /// Lists the names of a file's alternate data streams into a variable, joined with concat,
        /// and optionally adds them to the report as an info entry.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{3E2F514F-718F-450D-ADA6-F8CD13C7764E}", Category = "Internal", Subject = "Alternate NTFS Data Streams", Check = "List Alternate Data Streams",
            Parameters = "file,save_to_var,concat,show_in_report,save_success_to,save_error_to,report_error", LicKey = "General")]
        public void ListADS(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string file = Extension.GetParamResolved(P_FILE, par, modParams, false, "");
            string saveToVar = Extension.GetParamResolved("save_to_var", par, modParams, false, "");
            string concat = Extension.GetParamResolved("concat", par, modParams, false, "");
            string sucessVar = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            string errorVar = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, "false"));
            bool showInReport = Misc.BoolFromString(Extension.GetParamResolved("show_in_report", par, modParams, false, "false"));

            if (activity.IsTest) return;

            // Be optimistic
            if (!string.IsNullOrEmpty(sucessVar))
            {
                Extension.SetVariable(sucessVar, "true");
            }

            try
            {
                FileInfo fileInfo = new FileInfo(file);
                List<String> adsList = new List<String>();

                foreach (Trinet.Core.IO.Ntfs.AlternateDataStreamInfo ads in Trinet.Core.IO.Ntfs.FileSystem.ListAlternateDataStreams(fileInfo))
                {
                    adsList.Add(ads.Name);
                }
                if (!string.IsNullOrEmpty(saveToVar))
                {
                    // An empty concat joins the names with nothing between them; a file with no
                    // streams gives an empty string.
                    Extension.SetVariable(saveToVar, string.Join(concat, adsList));
                }
                // The names are passed as the info's detail lines, with a null finding argument.
                if (showInReport) Extension.Info(activity, index, (FindingDto)null, "", false, adsList.ToArray());
            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, sucessVar, errorVar, reportErrors, "Error getting ADS from " + file, e);
                return;
            }
        }

        /// <summary>
        /// Tests whether a file's volume supports alternate data streams by trying to delete a
        /// stream that is not expected to exist, and stores "true" or "false".
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{7131788E-39E4-4A48-A8EE-DEF458A11A35}", Category = "Internal", Subject = "Alternate NTFS Data Streams", Check = "Check ADS Compatibility",
            Parameters = "file,save_result_to,save_success_to,save_error_to,report_error", LicKey = "General")]
        public void CheckADSCompatibility(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string file = Extension.GetParamResolved(P_FILE, par, modParams, false, "");
            string saveResultsTo = Extension.GetParamResolved("save_result_to", par, modParams, false, "").Trim();
            string sucessVar = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            string errorVar = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, "false"));

            if (activity.IsTest) return;

            // Be optimistic
            if (!string.IsNullOrEmpty(sucessVar))
            {
                Extension.SetVariable(sucessVar, "true");
            }
            // The result starts as false; only a probe that returns normally sets it to true.
            if (!string.IsNullOrEmpty(saveResultsTo))
            {
                Extension.SetVariable(saveResultsTo, "false");
            }

            try
            {
                // A missing file is treated as an error, not as a false result.
                if (!File.Exists(file))
                {
                    throw new Exception("File not found");
                }

                try
                {
                    // Test if ADS operations are supported in this file
                    FileInfo fileInfo = new FileInfo(file);
                    // A new GUID is used as the stream name so that no real stream is expected to
                    // match; the probe passes when the call returns without throwing.
                    Trinet.Core.IO.Ntfs.FileSystem.DeleteAlternateDataStream(fileInfo, Guid.NewGuid().ToString());
                }
                catch
                {
                    // Any failure of the probe leaves the result false and success true, without
                    // reporting an error.
                    return;
                }
                if (!string.IsNullOrEmpty(saveResultsTo))
                {
                    Extension.SetVariable(saveResultsTo, "true");
                }
            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, sucessVar, errorVar, reportErrors, "Error checking for ADS compatbility", e);
                return;
            }
        }

        /// <summary>
        /// Deletes a named alternate data stream; a missing stream is reported as an error.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{27D38464-2E3D-482D-BF0A-1AB791E3519D}", Category = "Internal", Subject = "Alternate NTFS Data Streams", Check = "Delete Alternate Data Stream",
            Parameters = "file,stream_name,save_success_to,save_error_to,report_error", LicKey = "General")]
        public void DeleteADS(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string file = Extension.GetParamResolved(P_FILE, par, modParams, false, "");
            string streamName = Extension.GetParamResolved("stream_name", par, modParams, false, "");
            string sucessVar = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            string errorVar = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, "false"));

            if (activity.IsTest) return;

            // Be optimistic
            if (!string.IsNullOrEmpty(sucessVar))
            {
                Extension.SetVariable(sucessVar, "true");
            }

            try
            {
                FileInfo fileInfo = new FileInfo(file);
                if (Trinet.Core.IO.Ntfs.FileSystem.AlternateDataStreamExists(fileInfo, streamName))
                {
                    Trinet.Core.IO.Ntfs.AlternateDataStreamInfo ads = Trinet.Core.IO.Ntfs.FileSystem.GetAlternateDataStream(fileInfo, streamName, FileMode.Open);
                    ads.Delete();
                }
                else
                {
                    throw new Exception("Stream not found");
                }

            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, sucessVar, errorVar, reportErrors, "Error deleting ADS " + streamName + " from " + file, e);
                return;
            }
        }

        /// <summary>
        /// Sends a signal string to the engine of the given job through its listener.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{5C16883E-517C-40EB-98F2-1219BAB7A3EA}", Category = "Internal", Subject = "Workflow Engine", Check = "Send a Signal",
            Parameters = "job_id,signal,save_success_to,report_error,save_error_to", LicKey = "General")]
        public void SendSignal(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string jobId = Extension.GetParamResolved(P_JOB_ID, par, modParams);
            string signal = Extension.GetParamResolved(P_SIGNAL, par, modParams);
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false, "").Trim();

            if (activity.IsTest) return;

            IWorkflowEngineListener remote = null;

            // Success is written only after the remote call returns. Any failure, including
            // getting the listener, is reported with the same localized message; the remaining
            // engine actions follow this pattern.
            try
            {
                remote = Extension.GetEngineListener(jobId);
                remote.SendSignal(signal);
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");
            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_workflow_engine", "Accessing remote Workflow Engine failed."),
                    e);
            }
        }

        /// <summary>
        /// Queries IsReadyForAdam on the job's engine listener and stores the returned value in
        /// save_to_variable.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{B0E67545-5326-4961-9C70-17309318AF0B}", Category = "Internal", Subject = "Workflow Engine", Check = "Is ready for Adam",
            Parameters = "job_id,save_to_variable,save_success_to,report_error,save_error_to", LicKey = "General")]
        public void IsReadyForAdam(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string jobId = Extension.GetParamResolved(P_JOB_ID, par, modParams);
            string saveResultsTo = Extension.GetParamResolved(P_SAVE_TO_VARIABLE, par, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false, "").Trim();

            if (activity.IsTest) return;

            IWorkflowEngineListener remote = null;

            try
            {
                remote = Extension.GetEngineListener(jobId);
                var result = remote.IsReadyForAdam();
                // The result is passed to SetVariable as returned, with no conversion to text
                // here.
                if (!string.IsNullOrEmpty(saveResultsTo)) Extension.SetVariable(saveResultsTo, result);
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");
            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_workflow_engine", "Accessing remote Workflow Engine failed."),
                    e);
            }
        }

        /// <summary>
        /// Changes one parameter of an action in another job's workflow through that job's engine
        /// listener.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{3BE178DB-D4D7-456A-A7B2-1DF6FB2A765F}", Category = "Internal", Subject = "Workflow Engine", Check = "Set action parameter",
            Parameters = "job_id,activity_id,action_index,param_name,value,is_advanced_mode,save_success_to,report_error,save_error_to", LicKey = "General")]
        public void SetActionParam(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string jobId = Extension.GetParamResolved(P_JOB_ID, par, modParams);
            string activityId = Extension.GetParamResolved(P_ACTIVITY_ID, par, modParams);
            string actionIndex = Extension.GetParamResolved(P_ACTION_INDEX, par, modParams);
            string paramName = Extension.GetParamResolved(P_PARAM_NAME, par, modParams);
            string value = Extension.GetParamResolved(P_VALUE, par, modParams);
            bool isAdvancedMode = Misc.BoolFromString(Extension.GetParamResolved(P_IS_ADVANCED, par, modParams, false, "false"));
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false, "").Trim();

            if (activity.IsTest) return;

            bool success = false;
            int i;

            // action_index must be an integer: "2" selects the action at index 2, while "two" is
            // reported and nothing is sent.
            success = int.TryParse(actionIndex, out i);
            if (!success)
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors, "action_index of value " + actionIndex + " is not valid.", null);
                return;
            }

            IWorkflowEngineListener remote = null;

            try
            {
                remote = Extension.GetEngineListener(jobId);

                remote.SetActionParam(activityId, i, paramName, value, isAdvancedMode);
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");
            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_workflow_engine", "Accessing remote Workflow Engine failed."),
                    e);
            }
        }

        /// <summary>
        /// Runs a workflow item by GUID in the given job's engine, optionally redirecting its
        /// output to this activity.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{9D35A972-650D-47D3-ADDA-77A2B38D4E57}", Category = "Internal", Subject = "Workflow Engine", Check = "Run Item",
            Parameters = "job_id,item_guid,redirect_output,save_success_to,report_error,save_error_to", LicKey = "General")]
        public void RunItem(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string jobId = Extension.GetParamResolved(P_JOB_ID, par, modParams);
            string itemGuid = Extension.GetParamResolved(P_ITEM_GUID, par, modParams);
            bool isRedirectionOfOutput = Misc.BoolFromString(Extension.GetParamResolved(P_REDIRECT_OUTPUT, par, modParams, false, "false"));
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false, "").Trim();


            if (activity.IsTest) return;

            // item_guid is required; without it nothing is sent.
            if (string.IsNullOrEmpty(itemGuid))
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors, "Value for item_guid must be provided.", null);

                return;
            }

            IWorkflowEngineListener remote = null;

            try
            {
                // r_invoke_item_context_activity holds this activity's GUID while the item runs
                // and is emptied once RunItem returns.
                if (isRedirectionOfOutput)
                {
                    _runtimeData.Set("r_invoke_item_context_activity", activity.GUID);
                }

                remote = Extension.GetEngineListener(jobId);
                remote.RunItem(itemGuid);

                if (isRedirectionOfOutput)
                {
                    _runtimeData.Set("r_invoke_item_context_activity", "");
                }

                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");
            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_workflow_engine", "Accessing remote Workflow Engine failed."),
                    e);
            }
        }

        /// <summary>
        /// Asks the job's engine to create a report snapshot, passing is_abort on to it.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{F9C16644-64DF-4B69-A1E8-E71A6DC926CD}", Category = "Internal", Subject = "Workflow Engine", Check = "Create report snapshot",
            Parameters = "job_id,is_abort,save_success_to,report_error,save_error_to", LicKey = "General")]
        public void CreateReportSnapshot(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string jobId = Extension.GetParamResolved(P_JOB_ID, par, modParams);
            bool isAbort = Misc.BoolFromString(Extension.GetParamResolved(P_IS_ABORT, par, modParams));
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false, "").Trim();

            if (activity.IsTest) return;

            IWorkflowEngineListener remote = null;

            try
            {
                remote = Extension.GetEngineListener(jobId);
                remote.CreateReportSnapshot(isAbort);
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");
            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_workflow_engine", "Accessing remote Workflow Engine failed."),
                    e);
            }
        }

        /// <summary>
        /// Fetches the results of the given job, full or summary only, and stores them through a
        /// "_" twin variable.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{6DFC1107-6E00-48C7-A937-F09A7696B645}", Category = "Internal", Subject = "Job Control", Check = "Get results",
            Parameters = "job_id,return_summary_report,save_to_variable,save_success_to,report_error,save_error_to", LicKey = "General")]
        public void GetResults(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string jobId = Extension.GetParamResolved(P_JOB_ID, par, modParams);
            bool summaryOnly = Misc.BoolFromString(Extension.GetParamResolved(P_RETURN_SUMMARY_REPORT, par, modParams));
            string saveResultTo = Extension.GetParamResolved(P_SAVE_TO_VARIABLE, par, modParams);
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false, "").Trim();

            if (activity.IsTest) return;

            IWorkflowEngineListener remote = null;

            try
            {
                remote = Extension.GetEngineListener(jobId);
                string result = remote.GetResults(summaryOnly);

                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    // Here the twin is written before the pointer variable; the end state matches
                    // the database actions.
                    Extension.SetVariable(saveResultTo + "_", result);
                    Extension.SetVariable(saveResultTo, saveResultTo + "_");
                }

                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");
            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_workflow_engine", "Accessing remote Workflow Engine failed."),
                    e);
            }
        }

        /// <summary>
        /// Fetches the per-severity counters of one group from the job's engine and stores them as
        /// severities XML.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{C832E3E9-7AF6-480C-BD83-DF3D43F512A7}", Category = "Internal", Subject = "Workflow Engine", Check = "Get group results",
            Parameters = "job_id,group_id,save_to_variable,save_success_to,report_error,save_error_to", LicKey = "General")]
        public void GetGroupResults(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string jobId = Extension.GetParamResolved(P_JOB_ID, par, modParams);
            string groupId = Extension.GetParamResolved(P_GROUP_ID, par, modParams);
            string saveResultTo = Extension.GetParamResolved(P_SAVE_TO_VARIABLE, par, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false, "").Trim();


            if (activity.IsTest) return;

            if (string.IsNullOrEmpty(groupId))
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors, "group_id can't be empty.", null);

                return;
            }

            IWorkflowEngineListener remote = null;

            try
            {
                remote = Extension.GetEngineListener(jobId);

                // GenerateResultsAndSaveToVariable throws on an empty list, so an unknown or not
                // yet executed group is reported and success is not set; a null list returns
                // quietly and success is set.
                GenerateResultsAndSaveToVariable(remote.GetGroupResults(groupId), saveResultTo);
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");
            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_workflow_engine", "Accessing remote Workflow Engine failed."),
                    e);
            }
        }

        /// <summary>
        /// Fetches one activity's result details, in full when full_details is true, and stores
        /// them through the twin variable.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{A3D61E5B-7666-4252-A9B6-30147B54F68A}", Category = "Internal", Subject = "Workflow Engine", Check = "Get activity results",
            Parameters = "job_id,activity_id,save_to_variable,save_success_to,report_error,save_error_to,full_details", LicKey = "General")]
        public void GetActivityResults(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string jobId = Extension.GetParamResolved(P_JOB_ID, par, modParams);
            string activityId = Extension.GetParamResolved(P_ACTIVITY_ID, par, modParams);
            string saveResultTo = Extension.GetParamResolved(P_SAVE_TO_VARIABLE, par, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false, "").Trim();
            bool fullDetails = Misc.BoolFromString(Extension.GetParamResolved("full_details", par, modParams, false, "false"));

            if (activity.IsTest) return;

            IWorkflowEngineListener remote = null;

            try
            {
                remote = Extension.GetEngineListener(jobId);
                string result = remote.GetActivityResultDetails(activityId, fullDetails);

                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    Extension.SetVariable(saveResultTo + "_", result);
                    Extension.SetVariable(saveResultTo, saveResultTo + "_");
                }

                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");
            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_workflow_engine", "Accessing remote Workflow Engine failed."),
                    e);
            }
        }

        /// <summary>
        /// Fetches a named XML report from the job's engine into the twin variable.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{20D1CBF0-E0FE-4CF4-B1DA-09ED6323BFF1}", Category = "Internal", Subject = "Workflow Engine", Check = "Get XML report",
            Parameters = "job_id,report_name,save_to_variable,save_success_to,report_error,save_error_to", LicKey = "General")]
        public void GetXmlReport(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string jobId = Extension.GetParamResolved(P_JOB_ID, par, modParams);
            string reportName = Extension.GetParamResolved(P_REPORT_NAME, par, modParams);
            string saveResultTo = Extension.GetParamResolved(P_SAVE_TO_VARIABLE, par, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false, "").Trim();

            if (activity.IsTest) return;


            IWorkflowEngineListener remote = null;

            try
            {
                remote = Extension.GetEngineListener(jobId);
                string report = remote.GetXmlReport(reportName);

                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    Extension.SetVariable(saveResultTo + "_", report);
                    Extension.SetVariable(saveResultTo, saveResultTo + "_");
                }

                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");
            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_workflow_engine", "Accessing remote Workflow Engine failed."),
                    e);
            }
        }

        /// <summary>
        /// Writes a line of text to the job's engine log, as an error when is_error is true.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{269D39CA-CC63-426B-A851-A9D21D81470C}", Category = "Internal", Subject = "Workflow Engine", Check = "Log",
            Parameters = "job_id,text,is_error,save_success_to,report_error,save_error_to", LicKey = "General")]
        public void Log(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string jobId = Extension.GetParamResolved(P_JOB_ID, par, modParams);
            string text = Extension.GetParamResolved(P_TEXT, par, modParams);
            bool isError = Misc.BoolFromString(Extension.GetParamResolved(P_IS_ERROR, par, modParams));
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false, "").Trim();

            if (activity.IsTest) return;

            IWorkflowEngineListener remote = null;

            try
            {
                remote = Extension.GetEngineListener(jobId);
                remote.Log(text, isError);
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");
            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_workflow_engine", "Accessing remote Workflow Engine failed."),
                    e);
            }
        }

        /// <summary>
        /// Asks the job's engine to load a custom resource set for a culture and scope; the
        /// returned bool becomes the success value.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{377646C9-3B75-4813-BD7B-804D6DBD36D0}", Category = "Internal", Subject = "Workflow Engine", Check = "Load custom resources",
            Parameters = "job_id,resource_name,culture,resx_path,log_errors,scope,save_success_to,report_error,save_error_to", LicKey = "General")]
        public void LoadCustomResources(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string jobId = Extension.GetParamResolved(P_JOB_ID, par, modParams);
            string resourceName = Extension.GetParamResolved(P_RESOURCE_NAME, par, modParams);
            string culture = Extension.GetParamResolved(P_CULTURE, par, modParams);
            string resxPath = Extension.GetParamResolved(P_RESX_PATH, par, modParams);
            bool logErrors = Misc.BoolFromString(Extension.GetParamResolved(P_LOG_ERRORS, par, modParams));
            string scope = Extension.GetParamResolved(P_SCOPE, par, modParams);
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false, "").Trim();


            if (activity.IsTest) return;

            IWorkflowEngineListener remote = null;

            try
            {
                remote = Extension.GetEngineListener(jobId);
                bool result = remote.LoadCustomResourcesBool(resourceName, culture, resxPath, logErrors, scope);
                // Stored in lower case, "true" or "false".
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, result.ToString().ToLower());
            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_workflow_engine", "Accessing remote Workflow Engine failed."),
                    e);
            }
        }

        /// <summary>
        /// Asks the job's engine to purge resources by culture, name and scope.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{089F4721-9549-4951-90BF-52D9C21CAAE3}", Category = "Internal", Subject = "Workflow Engine", Check = "Purge resources",
            Parameters = "job_id,culture,resource_name,scope,save_success_to,report_error,save_error_to", LicKey = "General")]
        public void PurgeResources(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string jobId = Extension.GetParamResolved(P_JOB_ID, par, modParams);
            string culture = Extension.GetParamResolved(P_CULTURE, par, modParams);
            string resourceName = Extension.GetParamResolved(P_RESOURCE_NAME, par, modParams);
            string scope = Extension.GetParamResolved(P_SCOPE, par, modParams);
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false, "").Trim();

            if (activity.IsTest) return;

            IWorkflowEngineListener remote = null;

            try
            {
                remote = Extension.GetEngineListener(jobId);
                bool result = remote.PurgeResourcesBool(culture, resourceName, scope);
                // Stored through bool.ToString as "True" or "False", unlike the lower case used by
                // LoadCustomResources.
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, result.ToString());
            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_workflow_engine", "Accessing remote Workflow Engine failed."),
                    e);
            }
        }

        /// <summary>
        /// Aborts the job's engine, keeping its reports when keep_reports is true.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{A2254F8C-43AD-484A-A019-0F01C9580A64}", Category = "Internal", Subject = "Workflow Engine", Check = "Abort",
            Parameters = "job_id,keep_reports,save_success_to,report_error,save_error_to", LicKey = "General")]
        public void Abort(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> par = activity.Implementations[index].ActionParameters;

            string jobId = Extension.GetParamResolved(P_JOB_ID, par, modParams);
            bool keepReports = Misc.BoolFromString(Extension.GetParamResolved(P_KEEP_REPORTS, par, modParams, false, "false"));
            string saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, par, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, par, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, par, modParams, false, "").Trim();

            if (activity.IsTest) return;

            IWorkflowEngineListener remote = null;

            try
            {
                remote = Extension.GetEngineListener(jobId);
                remote.Abort(keepReports);
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");
            }
            catch (Exception e)
            {
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportErrors,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_workflow_engine", "Accessing remote Workflow Engine failed."),
                    e);
            }
        }

        /// <summary>
        /// Returns whether any export in the container, either an IWorkflowExtension or a method
        /// exported as "MethodExport", lists metaId among its metadata ids.
        /// </summary>
        private bool CheckMetaId(string metaId)
        {
            // check for the extension itself

            bool found = false;

            // The static debug container, when set, replaces the imported one for this call and
            // all later ones.
            if (_debugCC != null) _myCC = _debugCC;

            // Ids are compared with exact, case-sensitive string equality. break leaves only the
            // inner loop, so the outer loop keeps running with found already true.
            foreach (System.Lazy<Automator.IWorkflowExtension, Automator.IWorkflowExtensionMetadata> extension in _myCC.GetExports<Automator.IWorkflowExtension, Automator.IWorkflowExtensionMetadata>())
            {
                for (int i = 0; i < extension.Metadata.Id.Length; i++)
                {
                    if (extension.Metadata.Id[i].Equals(metaId))
                    {
                        found = true;
                        break;
                    }
                }
            }

            // check for a method extension
            if (!found)
            {
                // Method exports are searched only when no extension type matched.
                foreach (System.Lazy<Action<IWorkflowActivity, Dictionary<string, ActionParam>>,
                        IWorkflowExtensionMetadata> extension in _myCC.GetExports<Action<IWorkflowActivity, Dictionary<string, ActionParam>>,
                            IWorkflowExtensionMetadata>("MethodExport"))
                {
                    for (int i = 0; i < extension.Metadata.Id.Length; i++)
                    {
                        if (extension.Metadata.Id[i].Equals(metaId))
                        {
                            found = true;
                            break;
                        }
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Expands variables in p and, when p is relative, makes it absolute against the folder of
        /// profile: "sub\x.xml" with profile "C:\p\main.xml" gives "C:\p\sub\x.xml".
        /// </summary>
        private string GetProfilePath(string p, string profile)
        {
            p = _runtimeData.ResolveVariables(p, false);

            if (!Path.IsPathRooted(p))
            {
                p = Path.Combine(Path.GetDirectoryName(profile), p);
            }

            return p;
        }

        /// <summary>
        /// Finds a workflow item by GUID. Each root group is compared and then searched depth-first
        /// before the next root group is tried; returns null when nothing matches.
        /// </summary>
        public IWorkflowItem GetItem(string guid, IProfileData profileData)
        {
            foreach (IWorkflowCompositeItem compositeItem in profileData.GetRootGroups())
            {
                if (compositeItem.GUID.Equals(guid)) return compositeItem;
                IWorkflowItem found = GetItem(guid, compositeItem, profileData);
                if (found != null) return found;
            }

            return null;
        }

        /// <summary>
        /// The recursive step: compares each child, and descends into children that are not
        /// activities, treating them as composite items.
        /// </summary>
        internal IWorkflowItem GetItem(string guid, IWorkflowCompositeItem composite, IProfileData profileData)
        {
            foreach (IWorkflowItem item in profileData.GetCompositeChildren((IWorkflowCompositeItem)composite))
            {
                if (item.GUID.Equals(guid)) return item;

                // Activities have no children, so only other items are searched further.
                if (!(item is IWorkflowActivity))
                {
                    IWorkflowItem found = GetItem(guid, item as IWorkflowCompositeItem, profileData);
                    if (found != null) return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a group element with its id, names, a per-severity results block and one check
        /// element per enabled activity, recursing into enabled subgroups. A disabled group returns
        /// false without touching the document. With a reference node the group goes after it, or
        /// before it when insertAfter is false; otherwise it is appended.
        /// </summary>
        private bool Report_CreateGroupTree(XmlDocument Report, IWorkflowCompositeItem group, XmlNode node, XmlNode nReference = null, bool insertAfter = true)
        {
            if (!group.IsEnabled) return false;

            XmlNode nGroupNode;
            if (nReference == null)
            {
                nGroupNode = node.AppendChild(Report.CreateElement("group"));
            }
            else
            {
                if (insertAfter)
                {
                    nGroupNode = node.InsertAfter(Report.CreateElement("group"), nReference);
                }
                else
                {
                    nGroupNode = node.InsertBefore(Report.CreateElement("group"), nReference);
                }
            }

            // Build group node
            nGroupNode.Attributes.Append(XmlHelper.Attr(Report, "visible", group.IsVisible ? "true" : "false"));
            nGroupNode.Attributes.Append(XmlHelper.Attr(Report, "completed", "false"));
            nGroupNode.Attributes.Append(XmlHelper.Attr(Report, "show_in_summary", group.ShowInSummary ? "true" : "false"));
            nGroupNode.AppendChild(Report.CreateElement("local_name")).InnerText = group.Name;
            // name holds the full path built by GetFullGroupName, while local_name holds only the
            // group's own name.
            nGroupNode.AppendChild(Report.CreateElement("name")).InnerText = GetFullGroupName(group);
            nGroupNode.AppendChild(Report.CreateElement("id")).InnerText = group.GUID;

            XmlNode nCheckNode;
            XmlNode nResultTreeRoot = nGroupNode.AppendChild(Report.CreateElement("results"));
            nResultTreeRoot.Attributes.Append(XmlHelper.Attr(Report, "reportcolor", "#CCCCCC"));

            int i = 1;
            Severity severity;
            // Severities are read from level 1 upward until the first undefined level, so only
            // consecutive levels starting at 1 appear; a gap at 3 stops the list after 1 and 2.
            // CheckSeverities enforces the same rule.
            while ((severity = _profileData.GetSeverity(i++)) != null)
            {
                XmlNode nSeverity = nResultTreeRoot.AppendChild(Report.CreateElement("severity"));
                nSeverity.Attributes.Append(XmlHelper.Attr(Report, "level", severity.Level.ToString()));
                nSeverity.Attributes.Append(XmlHelper.Attr(Report, "i18n", severity.Name));
                nSeverity.Attributes.Append(XmlHelper.Attr(Report, "name", I18N.L10N(severity.Name)));
                nSeverity.Attributes.Append(XmlHelper.Attr(Report, "reportcolor", severity.Color));
                nSeverity.Attributes.Append(XmlHelper.Attr(Report, "count", "0"));
            }

            foreach (IWorkflowItem item in _profileData.GetCompositeChildren((IWorkflowCompositeItem)group))
            {
                // Disabled children get no nodes.
                if (!item.IsEnabled) continue;

                // if the child is a group call the method recursively
                if (item is IWorkflowCompositeItem)
                {
                    // Subgroups are always appended to this group's node, after any earlier
                    // children.
                    Report_CreateGroupTree(Report, (IWorkflowCompositeItem)item, nGroupNode);
                    continue;
                }

                // Children that are not groups are taken as activities.
                IWorkflowActivity check = item as IWorkflowActivity;

                // otherwise build check node
                nCheckNode = nGroupNode.AppendChild(Report.CreateElement("check"));
                // Check nodes start uncompleted, with an empty grey result and empty findings, the
                // same layout Report_InsertActivityNode builds.
                nCheckNode.Attributes.Append(XmlHelper.Attr(Report, "visible", item.IsVisible ? "true" : "false"));
                nCheckNode.Attributes.Append(XmlHelper.Attr(Report, "completed", "false"));
                nCheckNode.AppendChild(Report.CreateElement("description")).InnerText = check.Name;
                nCheckNode.AppendChild(Report.CreateElement("id")).InnerText = check.GUID;

                string shortText = I18N.L10N(check.ShortText);
                string help = I18N.L10N(check.Help);

                nCheckNode.AppendChild(Report.CreateElement("help")).InnerText = shortText;
                nCheckNode.AppendChild(Report.CreateElement("help_more")).InnerText = help;
                nCheckNode.AppendChild(Report.CreateElement("help_references"));

                // Build result node

                XmlNode nResultNode = nCheckNode.AppendChild(Report.CreateElement("result"));

                nResultNode.Attributes.Append(XmlHelper.Attr(Report, "name", ""));
                nResultNode.Attributes.Append(XmlHelper.Attr(Report, "i18n", ""));
                nResultNode.Attributes.Append(XmlHelper.Attr(Report, "reportcolor", "#CCCCCC"));
                nResultNode.Attributes.Append(XmlHelper.Attr(Report, "level", ""));

                // Build findings node

                nCheckNode.AppendChild(Report.CreateElement("findings"));
            }

            return true;
        }

        /// <summary>
        /// Inserts report nodes for one item at the position that matches its place among its
        /// siblings in the profile, so the report order follows the profile. Returns false when the
        /// parent is not yet in the report or the item is not among the parent's children.
        /// </summary>
        public bool Report_InsertTreeItem(XmlDocument Report, IWorkflowItem item)
        {
            IWorkflowItem parent = item.Parent;

            // The XPath matches any element with an id child equal to the GUID, which is how group
            // and check nodes are built.
            if (parent != null)
            {
                // to find the correct parent to insert into, but ensure it has already been inserted into the document
                if (Report.SelectSingleNode("//*[id='" + parent.GUID + "']") == null) return false;
            }

            // For root groups, the first goes before the document element's first child, and any
            // later one goes right after the node of the root group listed before it.
            if (parent == null)
            {
                // item is in a root group
                string previous = "";

                foreach (IWorkflowCompositeItem rootGroup in _profileData.GetRootGroups())
                {
                    if (item.GUID == rootGroup.GUID)
                    {
                        if (string.IsNullOrEmpty(previous))
                        {
                            return Report_CreateGroupTree(Report, item as IWorkflowCompositeItem, Report.DocumentElement, Report.DocumentElement.ChildNodes[0], false);
                        }
                        else
                        {
                            return Report_CreateGroupTree(Report, item as IWorkflowCompositeItem, Report.DocumentElement, Report.SelectSingleNode("//*[id='" + previous + "']"), true);
                        }

                    }

                    // previous trails one step behind and holds the sibling just before the
                    // current one.
                    previous = rootGroup.GUID;
                }
            }
            else
            {
                // it is a nested item
                string previous = "";

                // Nested items follow the same rule within the parent's children: the first child
                // goes before the parent node's first child node, and later ones go after the
                // previous sibling's node.
                foreach (IWorkflowItem child in _profileData.GetCompositeChildren(parent as IWorkflowCompositeItem))
                {
                    if (item.GUID == child.GUID)
                    {
                        if (string.IsNullOrEmpty(previous))
                        {
                            // we are the first item in the group
                            if (item is IWorkflowActivity)
                            {
                                XmlNode parentNode = Report.SelectSingleNode("//*[id='" + (parent.GUID) + "']");
                                // The reference is the parent node's first child node; for a group
                                // built by Report_CreateGroupTree that is its local_name element.
                                XmlNode previousNode = Report.SelectSingleNode("//*[id='" + (parent.GUID) + "']").ChildNodes[0];
                                return Report_InsertActivityNode(Report, item as IWorkflowActivity, parentNode, previousNode, false);
                            }
                            else
                            {
                                XmlNode parentNode = Report.SelectSingleNode("//*[id='" + (parent.GUID) + "']");
                                XmlNode previousNode = Report.SelectSingleNode("//*[id='" + (parent.GUID) + "']").ChildNodes[0];
                                return Report_CreateGroupTree(Report, item as IWorkflowCompositeItem, parentNode, previousNode, false);
                            }
                        }
                        else
                        {
                            // use the previous child to insert after
                            if (item is IWorkflowActivity)
                            {
                                XmlNode parentNode = Report.SelectSingleNode("//*[id='" + (parent.GUID) + "']");
                                XmlNode previousNode = Report.SelectSingleNode("//*[id='" + (previous) + "']");
                                // The sibling listed just before must already have a node, and the
                                // new one goes right after it.
                                return Report_InsertActivityNode(Report, item as IWorkflowActivity, parentNode, previousNode, true);
                            }
                            else
                            {
                                XmlNode parentNode = Report.SelectSingleNode("//*[id='" + (parent.GUID) + "']");
                                XmlNode previousNode = Report.SelectSingleNode("//*[id='" + (previous) + "']");
                                return Report_CreateGroupTree(Report, item as IWorkflowCompositeItem, parentNode, previousNode, true);
                            }
                        }
                    }

                    previous = child.GUID;
                }
            }

            // Reached when the item is not found among the expected siblings.
            return false;
        }

        /// <summary>
        /// Creates one check element for an activity next to nReference inside node, after it or
        /// before it, with the same children and attributes as the check nodes built in
        /// Report_CreateGroupTree; always returns true.
        /// </summary>
        internal bool Report_InsertActivityNode(XmlDocument Report, IWorkflowActivity item, XmlNode node, XmlNode nReference, bool insertAfter)
        {
            XmlNode nCheckNode;
            IWorkflowActivity check = item;
            if (insertAfter)
            {
                nCheckNode = node.InsertAfter(Report.CreateElement("check"), nReference);
            }
            else
            {
                nCheckNode = node.InsertBefore(Report.CreateElement("check"), nReference);
            }

            // Build check node
            nCheckNode.Attributes.Append(XmlHelper.Attr(Report, "visible", item.IsVisible ? "true" : "false"));
            nCheckNode.Attributes.Append(XmlHelper.Attr(Report, "completed", "false"));
            nCheckNode.AppendChild(Report.CreateElement("description")).InnerText = check.Name;
            nCheckNode.AppendChild(Report.CreateElement("id")).InnerText = check.GUID;
            // Short text and help are localized at the time the node is built.
            string shortText = I18N.L10N(check.ShortText);
            string help = I18N.L10N(check.Help);

            nCheckNode.AppendChild(Report.CreateElement("help")).InnerText = shortText;
            nCheckNode.AppendChild(Report.CreateElement("help_more")).InnerText = help;
            nCheckNode.AppendChild(Report.CreateElement("help_references"));

            // Build result node

            XmlNode nResultNode = nCheckNode.AppendChild(Report.CreateElement("result"));

            nResultNode.Attributes.Append(XmlHelper.Attr(Report, "name", ""));
            nResultNode.Attributes.Append(XmlHelper.Attr(Report, "i18n", ""));
            nResultNode.Attributes.Append(XmlHelper.Attr(Report, "reportcolor", "#CCCCCC"));
            nResultNode.Attributes.Append(XmlHelper.Attr(Report, "level", ""));

            // Build findings node

            nCheckNode.AppendChild(Report.CreateElement("findings"));

            return true;
        }

        /// <summary>
        /// Joins the names from the top ancestor down to the group with " / ", so a group B inside
        /// A inside R gives "R / A / B".
        /// </summary>
        private string GetFullGroupName(IWorkflowCompositeItem group)
        {
            IWorkflowItem parent = group;
            string name = parent.Name;
            parent = parent.Parent;

            while (parent != null)
            {
                name = parent.Name + " / " + name;
                parent = parent.Parent;
            }

            return name;
        }
        
        /// <summary>
        /// Writes severity counters as severities XML, one severity element each, into a variable
        /// through its "_" twin, then throws if there were no entries.
        /// </summary>
        public void GenerateResultsAndSaveToVariable(List<Severity> results, string saveToVariable)
        {
            // A null list writes nothing and does not throw.
            if (results == null) return;
            var result = new XDocument();
            var severitiesNode = new XElement("severities");
            result.Add(severitiesNode);
            foreach (var severity in results)
            {
                // A null I18N value is left out because XElement ignores null content, so that
                // child appears only when it is set.
                severitiesNode.Add(new XElement("severity",
                    new XElement("name", severity.Name),
                    new XElement("color", severity.Color),
                    new XElement("counter", severity.Counter),
                    new XElement("level", severity.Level),
                    severity.I18N != null ? new XElement("I18N", severity.I18N) : null));
            }
            // Saved before the empty check below, so the variable still receives "<severities />"
            // for an empty list.
            if (!string.IsNullOrEmpty(saveToVariable))
            {
                Extension.SetVariable(saveToVariable + "_", result.ToString());
                Extension.SetVariable(saveToVariable, saveToVariable + "_");
            }

            // The root always exists here, so the exception fires only for an empty list, after
            // the save.
            if (result.Root != null && !result.Root.HasElements) throw new Exception("Group not found or not executed.");
        }
    }
}

/*
 * Extension is the per-run helper that workflow actions use to read and write profile and runtime
 * variables, read action parameters with module-parameter substitution, report findings and infos,
 * load and cache XML, find files across the application path and alternative root paths, evaluate
 * condition expressions, and write results to files or variables. Names starting with "p_" go to
 * profile data and all other names go to runtime data; GetVariable and SetVariable do this
 * routing, and the XML caches and the baseline optimization cache live as runtime variables under
 * composed keys. A data-taking constructor must run first, because Initialize stores both data
 * objects, hands the localization to static helpers and reads the system config once. The
 * sequence-folder map, XPathHelper and _myLock are static, so every instance in the process shares
 * them. Every finding passes through ResolveSubjectText to the reporting object and can also set a
 * save_rule_failed_to flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using Common.Logging;
using ICSharpCode.SharpZipLib.Zip;
using ZALVAVIA.Automator.LocalizationContract;
using ZALVAVIA.Automator.Models;
using Microsoft.Extensions.DependencyInjection;

namespace ZALVAVIA.Automator.Globals
{
    /// <summary>
    /// An instance is bound to one profile data object and one runtime data object. Every lookup,
    /// cache and report goes through those two objects.
    /// </summary>
    public class Extension
    {
        /// <summary>
        /// The logger is created on first use rather than when the type loads, and all instances
        /// share it.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<Extension>);
        private static ILog Logger => LoggerLazy.Value;

        /// <summary>
        /// Both fields are set only in Initialize. An instance made with the parameterless
        /// constructor has them null, so almost every member fails until it is replaced by a fully
        /// constructed one.
        /// </summary>
        private IProfileData _profileData;
        private IWorkflowRuntimeData _runtimeData;

        /// <summary>
        /// The pool path and pool URL pair is used only by MakeURL, which maps local files under
        /// the pool path to web addresses.
        /// </summary>
        internal string _poolURL;
        internal string _poolPath;
        /// <summary>
        /// True only when both the pool URL and the pool path are non-empty. When false, MakeURL
        /// returns its input unchanged.
        /// </summary>
        internal bool _useAppPoolURL;

        /// <summary>
        /// The composition container is assigned from outside. InvokeExtensionMethod returns false
        /// while it is null, and InitializeForeignExtension assumes it is set.
        /// </summary>
        public CompositionContainer Container;

        /// <summary>
        /// The lock is static, so it serialises work across every instance in the process: the
        /// sequence-folder scan, baseline cache updates, and the read-modify-write steps of OutFile
        /// and OutVar.
        /// </summary>
        private static object _myLock = new object();
        /// <summary>
        /// Maps a sequence folder name such as "0004" to the full directory path where that
        /// sequence is found. GetListOfAllSequenceFolders fills it on first use. This class never
        /// clears it, so later changes to r_app_path or the alternative roots in the same process
        /// are not picked up.
        /// </summary>
        public static SortedDictionary<string, string> ApplicationSequenceFoldersCombined = new SortedDictionary<string, string>(); // stores alternative root paths +  profile r_app_path all combined
        /// <summary>
        /// Maps a helper id to a template string. ResolveXPathHelper replaces {0} in the template
        /// with a value, and may also run an embedded "[xpath]...[file]..." lookup.
        /// </summary>
        public static Dictionary<string, string> XPathHelper = new Dictionary<string, string>();

        /// <summary>
        /// Never null after Initialize; a missing localization is replaced by
        /// StaticClassBasedLocalization.
        /// </summary>
        private ILocalization _localization;

        /// <summary>
        ///     Placeholder instance for a field initializer; the extension's Initialize replaces it
        ///     with one created from the profile and runtime data.
        /// </summary>
        public Extension()
        {
        }

        /// <summary>
        /// Without a localization argument, Initialize falls back to StaticClassBasedLocalization.
        /// </summary>
        public Extension(IProfileData pd, IWorkflowRuntimeData rd)
        {
            Initialize(pd, rd, null);
        }

        /// <summary>
        /// The localization given here becomes the shared localization of Misc, Config and
        /// ExceptionHandling too, not only of this instance.
        /// </summary>
        public Extension(IProfileData pd, IWorkflowRuntimeData rd, ILocalization localization)
        {
            Initialize(pd, rd, localization);
        }

        /// <summary>
        /// The two data fields must be stored first, because the GetVariable calls that follow read
        /// through them.
        /// </summary>
        private void Initialize(IProfileData pd, IWorkflowRuntimeData rd, ILocalization localization)
        {
            _profileData = pd;
            _runtimeData = rd;

            // The pool variables are read with an empty default, so a profile without them simply
            // turns off URL mapping.
            _poolURL = GetVariable("r_app_pool_url", "");
            _poolPath = GetVariable("r_app_pool_path", "");
            _localization = localization ?? new StaticClassBasedLocalization();

            // Both parts are needed: MakeURL replaces the pool path prefix with the pool URL, so
            // one without the other has no meaning.
            _useAppPoolURL = !string.IsNullOrEmpty(_poolURL) && !string.IsNullOrEmpty(_poolPath);

            // The culture comes from runtime variable r_culture, and is "en" when that variable is
            // missing.
            I18N.ChangeResourceCulture(_runtimeData.Get("r_culture", "en"));
            // These are static assignments, so the most recently constructed Extension decides the
            // localization for all users of these helpers.
            Misc.Localization = _localization;
            Config.Localization = _localization;
            ExceptionHandling.Localization = _localization;

            // The system config is read once per process, from "system.config" inside
            // r_config_path. That variable is read without a default, so it must be set the first
            // time an instance is built.
            if (!Config.IsPopulated)
                Config.ReadConfig(Path.Combine(GetVariable<string>("r_config_path"), "system.config"));
        }

        /// <summary>
        /// Reports the finding as usual, then records the file in the baseline optimization cache.
        /// This happens only when the action has a "pdf" parameter and cache writing is not
        /// switched off.
        /// </summary>
        public void FindingPDF(IWorkflowActivity activity, int implementationIndex, string file, string subjectDetailsText, bool overrideActivitySubject, params string[] findingItems)
        {
            Finding(activity, implementationIndex, subjectDetailsText, overrideActivitySubject, findingItems);
            // The suppression flag is also checked inside OutBaselinOptimizationCache. Testing it
            // here as well skips the key building.
            if (!_runtimeData.Get("r_baseline_optimization_do_not_write_cache", false) &&
                activity.Implementations[implementationIndex].ActionParameters.ContainsKey("pdf"))
            {
                // In "overwrite" mode an existing item with the same key gets a new value. So the
                // key file + "/PDF?" holds one entry per file, and that entry keeps the name of
                // the last activity that reported it.
                OutBaselinOptimizationCache("overwrite", file + "/PDF?", activity.Name);
            }
        }

        /// <summary>
        /// Convenience form: no subject text and no subject override; the params_repl strings
        /// become the finding items.
        /// </summary>
        public void FindingPDF(IWorkflowActivity activity, int implementationIndex, string file, string[] params_repl)
        {
            FindingPDF(activity, implementationIndex, file, null, false, params_repl);
        }

        /// <summary>
        ///     FindingPDF as written by callers that name the fifth argument actionFailed: it is
        ///     the overrideActivitySubject flag.
        /// </summary>
        public void FindingPDF(IWorkflowActivity activity, int implementationIndex, string file, string subjectDetailsText, bool? actionFailed, params string[] findingItems)
        {
            // A null flag counts as false, that is, the activity's own report subject is kept.
            FindingPDF(activity, implementationIndex, file, subjectDetailsText, actionFailed ?? false, findingItems);
        }

        /// <summary>
        /// Wrapped actions give their wrapped subject text; all others give the internationalised
        /// subject. In both cases the text may still contain variables, which ResolveSubjectText
        /// resolves.
        /// </summary>
        public static string GetReportSubject(WorkflowAction action)
        {
            if (action is WorkflowActionWithWrapper)
            {
                return ((WorkflowActionWithWrapper)action).ReportSubjectWrapped;
            }

            return action.ReportSubjectI18N;
        }

        /// <summary>
        /// Resolves the subject, picks the reporting call that fits the reporter and raw-text mode,
        /// and then sets the rule-failed flag. The detail object reaches only reporters that
        /// implement IReportingExtensionWithDetails; plain reporters never see it.
        /// </summary>
        public void FindingEx(IWorkflowActivity activity, int implementationIndex, FindingDto detail, Dictionary<string, ActionParam> modParams, string subjectDetailsText, bool overrideActivitySubject, bool useRawText, params string[] findingItems)
        {
            // modParams may be null, in which case no [mod_param:...] substitution happens in the
            // subject.
            var subject = ResolveSubjectText(GetReportSubject(activity.Implementations[implementationIndex]), modParams, subjectDetailsText, overrideActivitySubject);

            // The optional save_rule_failed_to action parameter names a variable that receives
            // true once a finding has been reported. Its value is cast to string, so the parameter
            // must hold a string.
            var saveRuleFailedTo = "";
            if (activity.Implementations[implementationIndex].ActionParameters.ContainsKey("save_rule_failed_to"))
            {
                var tmp = (string)activity.Implementations[implementationIndex].ActionParameters["save_rule_failed_to"].Value;
                if (!string.IsNullOrEmpty(tmp))
                {
                    saveRuleFailedTo = tmp;
                }
            }

            // The pattern match both tests for the richer interface and gives a typed reference,
            // so the detail DTO can be passed on. With a plain reporter the same subject and items
            // are sent without it.
            if (_runtimeData.Reporting is IReportingExtensionWithDetails reporting)
            {
                if (useRawText)
                    reporting.AddFindingRawText(GetActivityGUID(activity), detail, subject, findingItems);
                else
                    reporting.AddFinding(GetActivityGUID(activity), detail, subject, findingItems);
            }
            else if (useRawText)
                _runtimeData.Reporting.AddFindingRawText(GetActivityGUID(activity), subject, findingItems);
            else
                _runtimeData.Reporting.AddFinding(GetActivityGUID(activity), subject, findingItems);

            // The flag is stored as a bool through SetBoolResult, after the report call. If
            // reporting throws, the flag is left unset.
            if (!string.IsNullOrEmpty(saveRuleFailedTo))
            {
                SetBoolResult(saveRuleFailedTo, true);
            }
        }

        /// <summary>
        /// saveSuccessTo always receives the string "false", even when reportError is false and
        /// nothing is reported. An empty name is ignored by SetVariable.
        /// </summary>
        public void Finding(IWorkflowActivity activity, int implementationIndex, string saveSuccessTo, bool reportError, string subjectDetailsText, bool overrideActivitySubject, params string[] findingItems)
        {
            SetVariable(saveSuccessTo, "false");
            if (reportError)
                Finding(activity, implementationIndex, subjectDetailsText, overrideActivitySubject, findingItems);
        }

        public void Finding(IWorkflowActivity activity, int implementationIndex, string subjectDetailsText, bool overrideActivitySubject, params string[] findingItems)
        {
            // The cast gives the null a type, so the call goes to the overload taking a FindingDto
            // and then on to FindingEx without detail.
            Finding(activity, implementationIndex, (FindingDto)null, subjectDetailsText, overrideActivitySubject, findingItems);
        }

        /// <summary>
        /// Array form without a subject override, for callers passing the replacement items as a
        /// plain array.
        /// </summary>
        public void Finding(IWorkflowActivity activity, int implementationIndex, string subjectDetailsText, string[] params_repl)
        {
            Finding(activity, implementationIndex, subjectDetailsText, false, params_repl);
        }

        /// <summary>
        ///     Finding as written by callers that name the arguments subject, warn (the
        ///     overrideActivitySubject flag) and text.
        /// </summary>
        public void Finding(IWorkflowActivity activity, int implementationIndex, string subject, bool? warn, string[] text)
        {
            // A null flag counts as false, so the activity's report subject is used whenever it
            // resolves to non-empty text.
            Finding(activity, implementationIndex, subject, warn ?? false, text);
        }

        public void Finding(IWorkflowActivity activity, int implementationIndex, FindingDto detail, string subjectDetailsText, bool overrideActivitySubject, params string[] findingItems)
        {
            // No module parameters and no raw-text mode; a detail DTO, if given, still reaches
            // detailed reporters.
            FindingEx(activity, implementationIndex, detail, null, subjectDetailsText, overrideActivitySubject, false, findingItems);
        }

        /// <summary>
        /// Same subject resolution and rule-failed flag as FindingEx, but reports through the
        /// AddFindingWithDuplicates methods and has no raw-text mode.
        /// </summary>
        public void FindingWithDuplicatesEx(IWorkflowActivity activity, int implementationIndex, FindingDto detail, Dictionary<string, ActionParam> modParams, string subjectDetailsText, bool overrideActivitySubject, params string[] findingItems)
        {
            var subject = ResolveSubjectText(GetReportSubject(activity.Implementations[implementationIndex]), modParams, subjectDetailsText, overrideActivitySubject);

            var saveRuleFailedTo = "";
            if (activity.Implementations[implementationIndex].ActionParameters.ContainsKey("save_rule_failed_to"))
            {
                var tmp = (string)activity.Implementations[implementationIndex].ActionParameters["save_rule_failed_to"].Value;
                if (!string.IsNullOrEmpty(tmp))
                {
                    saveRuleFailedTo = tmp;
                }
            }

            // As in FindingEx, only a reporter with the details interface receives the FindingDto.
            if (_runtimeData.Reporting is IReportingExtensionWithDetails reporting)
                reporting.AddFindingWithDuplicates(GetActivityGUID(activity), detail, subject, findingItems);
            else
                _runtimeData.Reporting.AddFindingWithDuplicates(GetActivityGUID(activity), subject, findingItems);

            if (!string.IsNullOrEmpty(saveRuleFailedTo))
            {
                SetBoolResult(saveRuleFailedTo, true);
            }
        }

        public void FindingWithDuplicates(IWorkflowActivity activity, int implementationIndex, FindingDto detail, string subjectDetailsText, bool overrideActivitySubject, params string[] findingItems)
        {
            FindingWithDuplicatesEx(activity, implementationIndex, detail, null, subjectDetailsText, overrideActivitySubject, findingItems);
        }

        /// <summary>
        /// When suppressPastFindings is set, the finding is reported only if some item contains the
        /// current sequence followed by "#". With r_app_sequence "0003", an item containing
        /// "0003#n5" lets it through, but items that only mention "0002#n5" are dropped. Without
        /// suppression every call reports.
        /// </summary>
        public void FindingDeepLC(IWorkflowActivity activity, bool suppressPastFindings, int implementationIndex, string subjectDetailsText, bool overrideActivitySubject, params string[] findingItems)
        {
            if (suppressPastFindings)
            {
                var containsCrossReferences = false;
                // The "#" is appended so that a bare sequence number inside other text does not
                // count; only sequence#id references match.
                var appSequence = GetVariable<string>("r_app_sequence") + "#";
                foreach (var finding in findingItems)
                {
                    if (finding.Contains(appSequence))
                    {
                        containsCrossReferences = true;
                        break;
                    }
                }
                if (containsCrossReferences)
                    Finding(activity, implementationIndex, subjectDetailsText, overrideActivitySubject, findingItems);
            }

            else
                Finding(activity, implementationIndex, subjectDetailsText, overrideActivitySubject, findingItems);
        }

        /// <summary>
        /// With suppressPastFindings set, the finding is reported only when the subject text
        /// contains the current sequence path. The check ignores case, and backslashes are first
        /// turned into the platform separator. Without suppression it always reports.
        /// subjectDetailsText must not be null here, because it is lower-cased directly.
        /// </summary>
        public void FindingCumulativeJP(IWorkflowActivity activity, bool suppressPastFindings, int implementationIndex, string subjectDetailsText, bool overrideActivitySubject, params string[] findingItems)
        {
            if (suppressPastFindings)
            {
                // On Windows the separator is already a backslash, so only the case folding
                // matters there. If r_sequence_path is missing, the "??" default matches only
                // texts that contain "??".
                if (subjectDetailsText.ToLower().Replace('\\', Path.DirectorySeparatorChar).Contains(GetVariable<string>("r_sequence_path", "??").ToLower()))
                    Finding(activity, implementationIndex, subjectDetailsText, overrideActivitySubject, findingItems);
            }
            else
                Finding(activity, implementationIndex, subjectDetailsText, overrideActivitySubject, findingItems);
        }

        /// <summary>
        /// Info counterpart of Finding: no module parameters, no raw text, and no
        /// save_rule_failed_to handling.
        /// </summary>
        public void Info(IWorkflowActivity activity, int implementationIndex, FindingDto detail, string subjectDetailsText, bool overrideActivitySubject, params string[] findingItems)
        {
            InfoEx(activity, implementationIndex, detail, null, subjectDetailsText, overrideActivitySubject, false, findingItems);
        }

        /// <summary>
        /// Same subject resolution and reporter choice as FindingEx, but sends info entries and
        /// never sets a rule-failed flag.
        /// </summary>
        public void InfoEx(IWorkflowActivity activity, int implementationIndex, FindingDto detail, Dictionary<string, ActionParam> modParams, string subjectDetailsText, bool overrideActivitySubject, bool useRawText, params string[] findingItems)
        {
            var subject = ResolveSubjectText(GetReportSubject(activity.Implementations[implementationIndex]), modParams, subjectDetailsText, overrideActivitySubject);

            // Detailed reporters receive the FindingDto; plain reporters get the same call without
            // it.
            if (_runtimeData.Reporting is IReportingExtensionWithDetails reporting)
            {
                if (useRawText)
                    reporting.AddInfoRawText(GetActivityGUID(activity), detail, subject, findingItems);
                else
                    reporting.AddInfo(GetActivityGUID(activity), detail, subject, findingItems);
            }
            else
            {
                if (useRawText)
                    _runtimeData.Reporting.AddInfoRawText(GetActivityGUID(activity), subject, findingItems);
                else
                    _runtimeData.Reporting.AddInfo(GetActivityGUID(activity), subject, findingItems);
            }
        }

        /// <summary>
        /// Forwards to InfoWithDuplicatesEx without module parameters.
        /// </summary>
        public void InfoWithDuplicates(IWorkflowActivity activity, int implementationIndex, FindingDto detail, string subjectDetailsText, bool overrideActivitySubject, params string[] findingItems)
        {
            InfoWithDuplicatesEx(activity, implementationIndex, detail, null, subjectDetailsText, overrideActivitySubject, findingItems);
        }

        /// <summary>
        /// Info entries through the WithDuplicates reporter methods; the subject is resolved
        /// exactly as for findings.
        /// </summary>
        public void InfoWithDuplicatesEx(IWorkflowActivity activity, int implementationIndex, FindingDto detail, Dictionary<string, ActionParam> modParams, string subjectDetailsText, bool overrideActivitySubject, params string[] findingItems)
        {
            var subject = ResolveSubjectText(GetReportSubject(activity.Implementations[implementationIndex]), modParams, subjectDetailsText, overrideActivitySubject);

            if (_runtimeData.Reporting is IReportingExtensionWithDetails reporting)
            {
                reporting.AddInfoWithDuplicates(GetActivityGUID(activity), detail, subject, findingItems);
            }
            else
            {
                _runtimeData.Reporting.AddInfoWithDuplicates(GetActivityGUID(activity), subject, findingItems);
            }
        }

        /// <summary>
        /// Order: resolve variables in the activity subject, then substitute module parameters and
        /// resolve variables again, because module parameter values may hold variable references.
        /// Example: subject "" with details "file.xml" gives "file.xml"; subject "Check
        /// [mod_param:x]" with x = "A" gives "Check A" unless the override is set.
        /// </summary>
        private string ResolveSubjectText(string reportSubjectWrapped, Dictionary<string, ActionParam> modParams, string subjectDetailsText, bool overrideActivitySubject)
        {
            // The false argument resolves outside regex scope; the same flag is used for the
            // second pass.
            var subject = _profileData.ResolveVariables(reportSubjectWrapped, false);

            if (modParams != null)
            {
                subject = GetModParamsResolved(subject, modParams);
                subject = _profileData.ResolveVariables(subject, false);
            }

            // The details text replaces the subject either on request or when the subject came out
            // empty. The result is never null, so reporters always receive a string.
            if (string.IsNullOrEmpty(subject) || overrideActivitySubject)
                subject = subjectDetailsText;

            return subject ?? string.Empty;
        }

        /// <summary>
        /// Gets a parameter's text: the name is lower-cased, a module parameter with the same name
        /// overrides the action parameter, [mod_param:name] and [mod_param_lc:name] tokens are
        /// replaced, and profile variables are resolved last. isRegExScope is passed straight on to
        /// ResolveVariables.
        /// </summary>
        public string GetParamResolved(string paramName, Dictionary<string, ActionParam> actionParams, Dictionary<string, ActionParam> modParams, bool isRegExScope)
        {
            paramName = paramName.ToLower();

            // A missing name is only logged here. The dictionary indexer below then throws
            // KeyNotFoundException, so callers that want a fallback must use the forms taking a
            // default.
            if (!actionParams.ContainsKey(paramName))
            {
                Logger.Error(handler =>
                    handler("Parameter not found:{0}", paramName));
            }

            var result = (actionParams[paramName].Value).ToString();
            if (modParams != null)
            {
                // The override only applies when the module parameter key is in lower case, since
                // paramName has been lower-cased.
                if (modParams.ContainsKey(paramName)) result = (modParams[paramName].Value).ToString();

                // Each pass replaces every known token once. count++ < 10 caps this at ten passes,
                // so values that refer to each other in a cycle stop, and unknown names are left
                // as literal tokens. Example: a = "x[mod_param:b]", b = "y", text "[mod_param:a]"
                // gives "xy" within two passes, depending on enumeration order.
                var count = 0;
                while (result.Contains("[mod_param:") && count++ < 10)
                    foreach (var key in modParams)
                        result = result.Replace(string.Format("[mod_param:{0}]", key.Key), (key.Value.Value).ToString());

                // Lower-case tokens are handled after the plain ones. A plain value that brings in
                // a [mod_param_lc:...] token is therefore still resolved, but not the other way
                // round.
                count = 0;
                while (result.Contains("[mod_param_lc:") && count++ < 10)
                    foreach (var key in modParams)
                        result = result.Replace(string.Format("[mod_param_lc:{0}]", key.Key), (key.Value.Value).ToString().ToLower());
            }

            // Profile variables are resolved only after all module parameters, so a module
            // parameter value may itself contain variable references.
            return _profileData.ResolveVariables(result, isRegExScope);
        }

        /// <summary>
        /// Applies only the two module-parameter token loops to arbitrary text, with the same
        /// ten-pass cap. There is no override lookup and no variable resolution; with null
        /// modParams the text comes back unchanged.
        /// </summary>
        public string GetModParamsResolved(string text, Dictionary<string, ActionParam> modParams)
        {
            if (modParams != null)
            {
                var count = 0;
                while (text.Contains("[mod_param:") && count++ < 10)
                    foreach (var key in modParams)
                        text = text.Replace(string.Format("[mod_param:{0}]", key.Key), (key.Value.Value).ToString());

                count = 0;
                while (text.Contains("[mod_param_lc:") && count++ < 10)
                    foreach (var key in modParams)
                        text = text.Replace(string.Format("[mod_param_lc:{0}]", key.Key), (key.Value.Value).ToString().ToLower());
            }
            return text;
        }

        /// <summary>
        /// Unlike the 4-argument form, a missing parameter gives defaultValue quietly, without
        /// logging and without an exception. A present parameter goes through the full resolution.
        /// </summary>
        public string GetParamResolved(string paramName, Dictionary<string, ActionParam> actionParams, Dictionary<string, ActionParam> modParams, bool isRegExScope, string defaultValue)
        {
            paramName = paramName.ToLower();
            if (!actionParams.ContainsKey(paramName))
            {
                return defaultValue;
            }
            return GetParamResolved(paramName, actionParams, modParams, isRegExScope);
        }

        /// <summary>
        ///     Form with optional arguments. Older callers name the regex-scope flag onDemandPullOnly,
        ///     showStrParamNotes, modify, replaceVars or checkIfDefaultValue and the default value
        ///     defaultValueString; all mean isRegExScope and defaultValue of the 5-argument form.
        ///     Without a default (or with required true) a missing parameter is an error as in the
        ///     4-argument form; with required false it gives "". A fallbackValue (or fallback) is
        ///     used both for a missing parameter and for one that resolves to "".
        /// </summary>
        public string GetParamResolved(string paramName, Dictionary<string, ActionParam> actionParams, Dictionary<string, ActionParam> modParams,
            bool? onDemandPullOnly = null, string defaultValue = null, bool? required = null, bool? _required = null, string fallbackValue = null, string fallback = null,
            bool? showStrParamNotes = null, string defaultValueString = null, bool? modify = null, bool? replaceVars = null, bool? checkIfDefaultValue = null)
        {
            // Aliases are read left to right and the first one that is not null wins. Example:
            // (required: false) gives isRegExScope false, no default, not required, so a missing
            // parameter returns "". With fallback "n/a", a parameter that exists but resolves to
            // "" also returns "n/a".
            var isRegExScope = onDemandPullOnly ?? showStrParamNotes ?? modify ?? replaceVars ?? checkIfDefaultValue ?? false;
            var fallbackText = fallbackValue ?? fallback;
            var defaultText = defaultValue ?? defaultValueString ?? fallbackText;
            var isRequired = required ?? _required ?? true;

            // Only when no default or fallback is given and required is not false does a missing
            // parameter throw, as in the strict form.
            if (defaultText == null && isRequired)
                return GetParamResolved(paramName, actionParams, modParams, isRegExScope);

            // A null default text becomes "", so the optional form never returns null for a
            // missing parameter.
            var result = GetParamResolved(paramName, actionParams, modParams, isRegExScope, defaultText ?? "");
            return fallbackText != null && string.IsNullOrEmpty(result) ? fallbackText : result;
        }

        /// <summary>
        ///     5-argument form as written by callers that name the fourth argument _required.
        /// </summary>
        public string GetParamResolved(string paramName, Dictionary<string, ActionParam> actionParams, Dictionary<string, ActionParam> modParams, bool? _required, string defaultValue)
        {
            // Named arguments send _required to the required flag of the optional form, leaving
            // the regex-scope flag false.
            return GetParamResolved(paramName, actionParams, modParams, required: _required, defaultValue: defaultValue);
        }

        /// <summary>
        ///     5-argument form as written by callers that name the fourth argument replaceVars (the
        ///     regex-scope flag). The default is typed object so that plain 5-argument calls keep
        ///     the form taking a string.
        /// </summary>
        public string GetParamResolved(string paramName, Dictionary<string, ActionParam> actionParams, Dictionary<string, ActionParam> modParams, bool replaceVars, object defaultValue)
        {
            // Convert.ToString turns a null default into an empty string, so a null passed through
            // this overload behaves like "".
            return GetParamResolved(paramName, actionParams, modParams, replaceVars, Convert.ToString(defaultValue));
        }

        /// <summary>
        ///     GetParam converted to T (invariant culture).
        /// </summary>
        public T GetParam<T>(string paramName, Dictionary<string, ActionParam> actionParams, Dictionary<string, ActionParam> modParams)
        {
            // The conversion uses the invariant culture, so "1.5" becomes 1.5 whatever the thread
            // culture is. A value that cannot be converted, such as "" to int, throws.
            return (T)Convert.ChangeType(GetParam(paramName, actionParams, modParams), typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        ///     GetParam converted to T, or defaultValue when the parameter is missing.
        /// </summary>
        public T GetParam<T>(string paramName, Dictionary<string, ActionParam> actionParams, Dictionary<string, ActionParam> modParams, T defaultValue)
        {
            // The name is lower-cased for the existence test because GetParam lower-cases it
            // before the lookup too.
            if (!actionParams.ContainsKey(paramName.ToLower()))
                return defaultValue;
            return GetParam<T>(paramName, actionParams, modParams);
        }

        /// <summary>
        /// Gives the raw value text: a module parameter override but no token substitution and no
        /// variable resolution. A missing action parameter makes the indexer throw.
        /// </summary>
        public string GetParam(string paramName, Dictionary<string, ActionParam> actionParams, Dictionary<string, ActionParam> modParams)
        {
            paramName = paramName.ToLower();
            var result = (actionParams[paramName].Value).ToString();
            if (modParams != null)
            {
                if (modParams.ContainsKey(paramName))
                    result = (modParams[paramName].Value).ToString();
            }
            return result;
        }
        /// <summary>
        /// Returns defaultValue when the action parameter is missing. A module parameter alone
        /// cannot supply the value.
        /// </summary>
        public string GetParam(string paramName, Dictionary<string, ActionParam> actionParams, Dictionary<string, ActionParam> modParams, string defaultValue)
        {
            paramName = paramName.ToLower();
            if (!actionParams.ContainsKey(paramName))
            {
                return defaultValue;
            }

            return GetParam(paramName, actionParams, modParams);
        }

        /// <summary>
        ///     Helper function for findings: Resolves and prepares all required elements for finding
        /// </summary>
        /// <param name="node"></param>
        /// <param name="nsmgr"></param>
        /// <param name="findingsHelper"></param>
        /// <param name="databaseSubjectCode"></param>
        /// <param name="databaseItemId"></param>
        /// <param name="databaseItemType"></param>
        /// <returns></returns>
        public string GetFindingsHelpInfo(XPathNavigator node, XmlNamespaceManager nsmgr, string findingsHelper, string databaseSubjectCode, string databaseItemId, string databaseItemType, out FindingDto detail, bool localizeText = false, string findingText = "")
        {
            // outText starts as findingText and is returned as-is when no helper is given or its
            // message id part is empty.
            var outText = findingText;
            detail = new FindingDto();
            // Each database field may be "{text}literal", "{def}value", "{xph:id}xpath",
            // "{context}" or a plain XPath evaluated at node. The isDefault output is not used for
            // these three fields.
            detail.SubjectCode = ResolveTextOrXPath(node, nsmgr, databaseSubjectCode, findingText, out var itemCodeIsDefault);
            detail.ItemId = ResolveTextOrXPath(node, nsmgr, databaseItemId, findingText, out itemCodeIsDefault);
            detail.ItemType = ResolveTextOrXPath(node, nsmgr, databaseItemType, findingText, out itemCodeIsDefault);
            if (!string.IsNullOrEmpty(findingsHelper))
            {
                // The helper has the form "messageId|arg1|arg2...". Example:
                // "i18n_x|{text}A|{def}B|@ID" gives args ["A", value of @ID] with override default
                // "B". Arguments that resolve to null are dropped, so later ones move forward in
                // position.
                var parts = findingsHelper.Split('|');
                if (string.IsNullOrEmpty(parts[0]))
                    return outText; // invalid; the string ID is required

                if (parts.Length > 1)
                {
                    string overrideCode = null;
                    var list = new List<string>();
                    // When several {def} arguments are present, the last one becomes the override
                    // code.
                    for (var iIndex = 1; iIndex < parts.Length; iIndex++) // ignore first element (it is the message ID)
                    {
                        var result = ResolveTextOrXPath(node, nsmgr, parts[iIndex], findingText, out var isDefault);
                        if (result != null)
                        {
                            if (isDefault)
                                overrideCode = result;
                            else
                                list.Add(result);
                        }
                    }

                    // With a {def} argument the wrapper carries a default text that can be shown
                    // when the message id has no translation.
                    if (overrideCode == null)
                    {
                        outText = _localization.AddWrapper(parts[0], list.ToArray());
                    }
                    else
                    {
                        outText = _localization.AddWrapperWithDefault(parts[0], overrideCode, list.ToArray());
                    }

                    // If localization gives back the wrapper unchanged, both the wrapped and
                    // localized texts fall back to the original findingText.
                    var result2 = _localization.L10NWrapper(outText);

                    if (outText == result2)
                        outText = result2 = findingText;

                    // With localizeText the localized text is returned; otherwise the wrapped form
                    // is returned, to be localized later.
                    if (localizeText)
                        outText = result2;
                }
                else
                {
                    // A helper without "|" is taken as literal finding text rather than a message
                    // id.
                    outText = findingsHelper;
                }
            }

            if (outText == null)
                outText = "";

            return outText;
        }

        /// <summary>
        ///     Helper function for resolving an XPath or a {text} directive
        /// </summary>
        /// <param name="node"></param>
        /// <param name="nsmgr"></param>
        /// <param name="itemToResolve"></param>
        /// <param name="findingText"></param>
        /// <param name="isDefault">If {def} prefix is used this value gets true</param>
        /// <returns></returns>
        private string ResolveTextOrXPath(XPathNavigator node, XmlNamespaceManager nsmgr, string itemToResolve, string findingText, out bool isDefault)
        {
            // Returns null for empty input or an XPath that matches nothing. Callers such as
            // GetFindingsHelpInfo drop null arguments.
            isDefault = false;

            if (string.IsNullOrEmpty(itemToResolve))
                return null;

            var finding = itemToResolve.Trim();

            string id = "";
            // Example: "{xph:code}@ID" gives helper id "code" and XPath "@ID"; the selected value
            // is then passed through ResolveXPathHelper with that id.
            if (finding.StartsWith("{xph:"))
            {
                id = finding.Substring(5, finding.IndexOf("}") - 5);
                finding = finding.Substring(finding.IndexOf("}") + 1);
            }
            else if (finding.StartsWith("{text}"))
            {
                // {text} returns the rest literally; no helper template is applied.
                return finding.Substring(6);
            }
            else if (finding.StartsWith("{def}"))
            {
                // {def} also returns the rest literally, but marks it as the override default for
                // GetFindingsHelpInfo.
                isDefault = true;
                return finding.Substring(5);
            }


            // {context} stands for the finding text itself; it can still go through a helper
            // template when an {xph:...} prefix came before it.
            if (finding.Equals("{context}"))
            {
                return ResolveXPathHelper(id, findingText);
            }


            // The XPath is evaluated relative to node with the given namespace manager. Only the
            // first match's Value is used.
            var n = node.SelectSingleNode(finding, nsmgr);
            if (n != null)
                return ResolveXPathHelper(id, n.Value);
            return null;
        }

        /// <summary>
        ///     Debug information for xpath
        /// </summary>
        /// <param name="leaf"></param>
        /// <param name="nsmgr"></param>
        /// <returns></returns>
        public string GetLeafDescriptionFromNav(XPathNavigator leaf, XmlNamespaceManager nsmgr)
        {
            // Builds a one-line description for logs, such as "ID=[n1] operation=[new] ". Parts
            // that are empty are left out, and every part except Title ends with a space.
            var value = "";
            leaf.LookupNamespace("");
            leaf.LookupNamespace("xlink");
            var strID = leaf.GetAttribute("ID", "");
            var strHREF = leaf.GetAttribute("xlink:href", "");
            var strOperation = leaf.GetAttribute("operation", "");
            // The title is looked up with the xxx prefix, so nsmgr must define that prefix.
            var strTitle = leaf.SelectSingleNode("xxx:title", nsmgr) != null
                ? leaf.SelectSingleNode("xxx:title", nsmgr).Value
                : null;
            if (!string.IsNullOrEmpty(strID)) value += "ID=[" + strID + "] ";
            if (!string.IsNullOrEmpty(strHREF)) value += "xlink:href=[" + strHREF + "] ";
            if (!string.IsNullOrEmpty(strOperation)) value += "operation=[" + strOperation + "] ";
            if (!string.IsNullOrEmpty(strTitle)) value += "Title=[" + strTitle + "]";

            return value;
        }

        /// <summary>
        ///     Debug information for xpath
        /// </summary>
        /// <param name="leaf"></param>
        /// <param name="nsmgr"></param>
        /// <returns></returns>
        public string GetLeafDescription(XmlNode leaf, XmlNamespaceManager nsmgr)
        {
            // Same output format as the navigator form, reading attributes and the title through
            // XmlHelper.ValueFromNode, which gives null when a node is missing.
            var value = "";
            var strID = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode("@ID", nsmgr), null);
            var strHREF = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode("@xlink:href", nsmgr), null);
            var strOperation = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode("@operation", nsmgr), null);
            var strTitle = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode("xxx:title", nsmgr), null);
            if (!string.IsNullOrEmpty(strID)) value += "ID=[" + strID + "] ";
            if (!string.IsNullOrEmpty(strHREF)) value += "xlink:href=[" + strHREF + "] ";
            if (!string.IsNullOrEmpty(strOperation)) value += "operation=[" + strOperation + "] ";
            if (!string.IsNullOrEmpty(strTitle)) value += "Title=[" + strTitle + "]";

            return value;
        }

        /// <summary>
        ///     Debug information for xpath
        /// </summary>
        /// <param name="leaf"></param>
        /// <param name="nsmgr"></param>
        /// <returns></returns>
        public string GetLeafDescription_ModifiedFile(XmlNode leaf, XmlNamespaceManager nsmgr)
        {
            // Same as GetLeafDescription but reads the modified-file attribute in place of
            // xlink:href, and labels it that way.
            var value = "";
            var strID = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode("@ID", nsmgr), null);
            var strHREF = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode("@modified-file", nsmgr), null);
            var strOperation = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode("@operation", nsmgr), null);
            var strTitle = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode("xxx:title", nsmgr), null);

            if (!string.IsNullOrEmpty(strID)) value += "ID=[" + strID + "] ";
            if (!string.IsNullOrEmpty(strHREF)) value += "modified-file=[" + strHREF + "] ";
            if (!string.IsNullOrEmpty(strOperation)) value += "operation=[" + strOperation + "] ";
            if (!string.IsNullOrEmpty(strTitle)) value += "Title=[" + strTitle + "]";

            return value;
        }

        /// <summary>
        /// Returns null for empty names and for inline XML text (starting with "&lt;"). A cached
        /// manager is stored under a key such as "[nsmgr][ParseDTD=False]" + file. A manager built
        /// here is returned but not put into the cache; only GetXmlDocument and GetXPathNavigator
        /// store managers.
        /// </summary>
        public XmlNamespaceManager GetXmlNameSpaceManager(string file, bool parseDTD = false, string namespaces = null)
        {
            if (string.IsNullOrEmpty(file)) return null;
            if (file.StartsWith("<")) return null;

            XmlNamespaceManager nsmgr;

            // p_disable_xml_cache forces a fresh load even when a cached manager exists.
            if (GetVariable("p_disable_xml_cache", false) || GetVariable(string.Format("[nsmgr][ParseDTD={0}]{1}", parseDTD, file), (XmlNamespaceManager)null) == null)
            {
                var xmlAsString = "";
                // A name starting with "p_" or "r_" is read as a variable that holds XML text. If
                // that variable is empty, the name is loaded as a file path instead.
                if (file.StartsWith("p_") || file.StartsWith("r_"))
                {
                    xmlAsString = GetVariable<string>(file, "");
                }

                try
                {
                    XmlDocument doc;
                    if (string.IsNullOrEmpty(xmlAsString))
                    {
                        doc = XmlHelper.LoadXmlFile(file, parseDTD ? DtdProcessing.Parse : DtdProcessing.Ignore);
                    }
                    else
                    {
                        doc = new XmlDocument();
                        doc.LoadXml(xmlAsString);
                    }

                    nsmgr = new XmlNamespaceManager(doc.NameTable);
                    XmlHelper.SetNamespaces(nsmgr, doc);
                    // Extra namespaces come as "prefix=uri|prefix2=uri2". Entries without "="
                    // throw inside the inner try and are skipped.
                    if (!string.IsNullOrEmpty(namespaces))
                    {
                        foreach (var rt in namespaces.Split('|'))
                        {
                            try
                            {
                                var name = rt.Split('=')[0];
                                var nsuri = rt.Split('=')[1];
                                nsmgr.AddNamespace(name, nsuri);
                            }
                            catch { }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Load failures are logged and give null, so callers must check the result.
                    Logger.Error(handler =>
                        handler("Could not load xml file: {0}", file), exc);
                    nsmgr = null;
                }
            }
            else
                return (XmlNamespaceManager)GetVariable(string.Format("[nsmgr][ParseDTD={0}]{1}", parseDTD, file), (XmlNamespaceManager)null);

            return nsmgr;
        }

        // load and return xml document object for a path
        public XmlDocument GetXmlDocument(string file, bool parseDTD = false, IWorkflowActivity activity = null, string namespaces = null)
        {
            if (string.IsNullOrEmpty(file)) return null;
            if (file.StartsWith("<")) return null;

            // The document and its manager are cached under parallel keys that include the DTD
            // flag. The same file loaded with and without DTD parsing gives two separate entries.
            var doc = GetVariable<XmlDocument>(string.Format("[xdoc][ParseDTD={0}]{1}", parseDTD, file), (XmlDocument)null);
            var nsmgr = GetVariable<XmlNamespaceManager>(string.Format("[nsmgr][ParseDTD={0}]{1}", parseDTD, file), (XmlNamespaceManager)null);

            var xmlAsString = "";
            if (file.StartsWith("p_") || file.StartsWith("r_"))
            {
                xmlAsString = GetVariable<string>(file, "");
            }

            // With the cache disabled, the cached document is ignored and the file is parsed
            // again.
            if (GetVariable("p_disable_xml_cache", false))
            {
                doc = null;
            }

            // A reload also happens when extra namespaces are given, so the manager is rebuilt
            // with them.
            if (doc == null || nsmgr == null || !string.IsNullOrEmpty(namespaces))
            {
                try
                {
                    if (string.IsNullOrEmpty(xmlAsString))
                    {
                        doc = XmlHelper.LoadXmlFile(file, parseDTD ? DtdProcessing.Parse : DtdProcessing.Ignore);
                    }
                    else
                    {
                        doc = new XmlDocument();
                        doc.LoadXml(xmlAsString);
                    }

                    // Only documents loaded from real files are cached, and not when the file name
                    // starts with "stf-" or the cache is disabled. In the other cases nsmgr is
                    // cleared, so a fresh manager is built for this document instead of an older
                    // cached one being reused.
                    if (string.IsNullOrEmpty(xmlAsString) && !string.IsNullOrEmpty(file) && !new FileInfo(file).Name.StartsWith("stf-", StringComparison.InvariantCulture) && !GetVariable("p_disable_xml_cache", false))
                        SetVariable<XmlDocument>(string.Format("[xdoc][ParseDTD={0}]{1}", parseDTD, file), doc);
                    else
                        nsmgr = null;

                    // Managers are built and cached only while caching is enabled. With the cache
                    // disabled, GetXmlNameSpaceManager must build one itself.
                    if (!GetVariable("p_disable_xml_cache", false))
                    {
                        if (nsmgr == null || !string.IsNullOrEmpty(namespaces))
                        {
                            nsmgr = new XmlNamespaceManager(doc.NameTable);
                            XmlHelper.SetNamespaces(nsmgr, doc);
                            if (!string.IsNullOrEmpty(namespaces))
                            {
                                foreach (var rt in namespaces.Split('|'))
                                {
                                    try
                                    {
                                        var name = rt.Split('=')[0];
                                        var nsuri = rt.Split('=')[1];
                                        nsmgr.AddNamespace(name, nsuri);
                                    }
                                    catch { }
                                }
                            }

                            SetVariable(string.Format("[nsmgr][ParseDTD={0}]{1}", parseDTD, file), nsmgr);
                        }
                    }
                }
                catch (Exception exc)
                {
                    // On any load or parse error the document is null and the error is logged;
                    // nothing is cached.
                    doc = null;
                    Logger.Error(handler =>
                        handler("Could not load xml file: {0}", file), exc);
                }
            }
            return doc;
        }

        /// <summary>
        /// Same load, cache and namespace scheme as GetXmlDocument, but caches an XPathNavigator
        /// over the document under "[xpathnavigator][ParseDTD=...]" + file. The manager cache key
        /// is shared with GetXmlDocument.
        /// </summary>
        public XPathNavigator GetXPathNavigator(string file, bool parseDTD, IWorkflowActivity activity, string namespaces = null)
        {
            // check and reload
            if (string.IsNullOrEmpty(file)) return null;
            if (file.StartsWith("<")) return null;

            // Navigator and manager are looked up separately, and a miss on either forces a
            // reload.
            var nav = GetVariable<XPathNavigator>(string.Format("[xpathnavigator][ParseDTD={0}]{1}", parseDTD, file), (XPathNavigator)null);
            var nsmgr = GetVariable<XmlNamespaceManager>(string.Format("[nsmgr][ParseDTD={0}]{1}", parseDTD, file), (XmlNamespaceManager)null);
            var xmlAsString = "";
            if (file.StartsWith("p_") || file.StartsWith("r_"))
            {
                xmlAsString = GetVariable<string>(file, "");
            }

            if (GetVariable("p_disable_xml_cache", false))
                nav = null;

            if (nav == null || nsmgr == null || !string.IsNullOrEmpty(namespaces))
            {
                try
                {
                    XmlDocument doc;

                    if (string.IsNullOrEmpty(xmlAsString))
                    {
                        doc = XmlHelper.LoadXmlFile(file, parseDTD ? DtdProcessing.Parse : DtdProcessing.Ignore);
                    }
                    else
                    {
                        doc = new XmlDocument();
                        doc.LoadXml(xmlAsString);
                    }

                    nav = doc.CreateNavigator();


                    // The same exclusions as for documents apply: variable-held XML, "stf-" files
                    // and a disabled cache never store a navigator.
                    if (string.IsNullOrEmpty(xmlAsString) && !string.IsNullOrEmpty(file) && !new FileInfo(file).Name.StartsWith("stf-", StringComparison.InvariantCulture) && !GetVariable("p_disable_xml_cache", false))
                        SetVariable<XPathNavigator>(string.Format("[xpathnavigator][ParseDTD={0}]{1}", parseDTD, file), nav);
                    else
                        nsmgr = null;

                    if (!GetVariable("p_disable_xml_cache", false))
                    {
                        if (nsmgr == null || !string.IsNullOrEmpty(namespaces))
                        {
                            nsmgr = new XmlNamespaceManager(doc.NameTable);
                            XmlHelper.SetNamespaces(nsmgr, doc);
                            if (!string.IsNullOrEmpty(namespaces))
                            {
                                foreach (var rt in namespaces.Split('|'))
                                {
                                    try
                                    {
                                        var name = rt.Split('=')[0];
                                        var nsuri = rt.Split('=')[1];
                                        nsmgr.AddNamespace(name, nsuri);
                                    }
                                    catch { }
                                }
                            }

                            SetVariable(string.Format("[nsmgr][ParseDTD={0}]{1}", parseDTD, file), nsmgr);
                        }
                    }
                }
                catch (Exception exc)
                {
                    nav = null;
                    Logger.Error(handler =>
                        handler("Could not load xml file: {0}", file), exc);
                }
            }
            return nav;
        }

        // retrieves the previous index file from the db beginning at sequence - 1
        public string GetPreviousIndexFile(string currentIndexFile, string format = null)
        {
            // Walks back from the sequence before the current one down to r_app_sequence_initial,
            // formatting each number with the format string ("0000" when none is given). It
            // returns the first mapped index file that exists and differs from the current one.
            // Example: current "0005", initial "0002" tries "0004", "0003", "0002".
            var currentSequence = GetVariable<string>("r_app_sequence");
            var initialSequence = GetVariable<string>("r_app_sequence_initial");

            // A current sequence that is not numeric gives "", since no previous number can be
            // worked out.
            if (!Misc.IsNumeric(currentSequence)) return "";

            var seqNum = Convert.ToInt32(currentSequence);
            var initialSeqNum = 0;
            // If r_app_sequence_initial does not parse, TryParse leaves 0, so the search runs down
            // to sequence 0.
            int.TryParse(initialSequence, out initialSeqNum);

            for (var i = seqNum - 1; i >= initialSeqNum; i--)
            {
                var backbone = GetSpecifiedIndexFile((i).ToString(format ?? "0000"), currentIndexFile);
                if (!string.IsNullOrEmpty(backbone))
                {
                    if (!backbone.Equals(currentIndexFile, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return backbone;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Maps a file from its own sequence folder to the requested sequence and returns the first
        /// candidate that exists and differs from the input, or "". Example: app path "C:\\s\\",
        /// r_app_sequence "0005", file "C:\\s\\0005\\index.xml", sequence "0004" gives
        /// "C:\\s\\0004\\index.xml" when that file exists.
        /// </summary>
        public string GetSpecifiedIndexFile(string sequence, string currentIndexFile)
        {
            var backboneName = "";

            // Paths are compared in backslash form, so the app path and the file are both
            // normalised to backslashes.
            var appPath = GetVariable<string>("r_app_path").Replace('/', '\\');
            GetVariable<string>("r_sequence_path_backslash").ToLower();
            var appSequence = GetVariable<string>("r_app_sequence");

            // backslash at the end!!
            var altRootPaths = GetVariable<string>("r_alternative_root_paths", "");
            string[] altRootPathsArray = null;
            if (!string.IsNullOrEmpty(altRootPaths))
                altRootPathsArray = altRootPaths.ToLower().Split('|');

            // The file's own sequence is taken from its path. If it already equals the requested
            // one, the file is returned unchanged.
            var fileSequence = eCTD.GetSequenceFromFilePath(currentIndexFile, appPath, altRootPaths);

            if (!appPath.EndsWith("\\")) appPath = appPath + "\\";

            currentIndexFile = currentIndexFile.Replace('/', '\\');
            // no backtranslation necessary, if the original file path contains the requested sequence:
            if (fileSequence.Equals(sequence)) return currentIndexFile;

            // For files under the app path, the text replaced is app path plus the current run's
            // sequence (r_app_sequence), not the file's own sequence.
            if (currentIndexFile.StartsWith(appPath, StringComparison.InvariantCultureIgnoreCase))
            {
                // The same sequence swap is tried under the app path first and then under each
                // alternative root.
                backboneName = currentIndexFile.Replace(appPath + appSequence, appPath + sequence);
                if (File.Exists(backboneName) && !backboneName.Equals(currentIndexFile)) return backboneName;

                if (altRootPathsArray != null && altRootPathsArray.Length > 0)
                    foreach (var altRootPath in altRootPathsArray)
                    {
                        if (!string.IsNullOrEmpty(altRootPath))
                        {
                            backboneName = currentIndexFile.Replace(appPath + appSequence,
                                (altRootPath.EndsWith("\\") ? altRootPath : altRootPath + "\\") + sequence);
                            if (File.Exists(backboneName) && !backboneName.Equals(currentIndexFile)) return backboneName;
                        }
                    }
            }

            // For files under an alternative root, the order is: the same root with the new
            // sequence, then the app path with the new sequence, then every alternative root.
            if (altRootPathsArray != null && altRootPathsArray.Length > 0)
                foreach (var altRootPath in altRootPathsArray)
                {
                    if (!string.IsNullOrEmpty(altRootPath))
                        if (currentIndexFile.StartsWith(altRootPath, StringComparison.InvariantCultureIgnoreCase))
                            if (!string.IsNullOrEmpty(altRootPath))
                            {
                                backboneName = currentIndexFile.Replace(Path.Combine(altRootPath, fileSequence),
                                    Path.Combine(altRootPath, sequence));
                                if (File.Exists(backboneName) && !backboneName.Equals(currentIndexFile))
                                    return backboneName;
                                backboneName = currentIndexFile.Replace(Path.Combine(altRootPath, fileSequence),
                                    Path.Combine(appPath, sequence));
                                if (File.Exists(backboneName) && !backboneName.Equals(currentIndexFile))
                                    return backboneName;
                                foreach (var anotherAltRootPath in altRootPathsArray)
                                {
                                    backboneName = currentIndexFile.Replace(Path.Combine(appPath, fileSequence),
                                        Path.Combine(anotherAltRootPath, sequence));
                                    if (File.Exists(backboneName) && !backboneName.Equals(currentIndexFile))
                                        return backboneName;
                                }
                            }
                }

            return "";
        }

        /// <summary>
        /// Resolves an "indexfile#id" href relative to the backbone file's folder. It loads that
        /// index, finds the leaf with that ID and returns the leaf's xlink:href joined to the index
        /// folder, or null. Example: backbone "C:\\s\\0003\\m1\\m1.xml", href "../index.xml#n5",
        /// leaf href "m2/a.pdf" gives "C:\\s\\0003\\m2\\a.pdf".
        /// </summary>
        public string ResolveIndexReference(IWorkflowActivity activity, string href, string backboneFileName, bool parseDTD = true)
        {
            var indexFile = "";
            var id = "";
            // pos must be greater than 0, so an href without "#" or starting with "#" gives null.
            var pos = href.IndexOf("#");
            if (pos > 0)
            {
                indexFile = href.Substring(0, pos);
                id = href.Substring(pos + 1);
                // BuildFullPath with checkExistence also searches the alternative roots, so the
                // index can be found outside the app path.
                indexFile = BuildFullPath(new FileInfo(backboneFileName).DirectoryName, indexFile, true);
                if (FileExists(indexFile))
                {
                    var doc = GetXmlDocument(indexFile, parseDTD, activity);
                    var nsmgr = GetXmlNameSpaceManager(indexFile, parseDTD);
                    if (nsmgr == null || doc == null)
                    {
                        Logger.Error(handler =>
                            handler("Could not load xml file {0}", indexFile));
                        return null;
                    }
                    // Leaves are matched by the ID attribute under the xxx prefix, which the
                    // manager must define.
                    var node = doc.SelectSingleNode(string.Format("//xxx:leaf[@ID='{0}']", id), nsmgr);
                    if (node != null)
                    {
                        // Forward slashes in the leaf href are turned into backslashes before
                        // joining.
                        var leafHref = XmlHelper.GetXmlValue(node, "@xlink:href", nsmgr, "");
                        if (!string.IsNullOrEmpty(leafHref))
                            return Path.Combine(new FileInfo(indexFile).DirectoryName, leafHref.Replace("/", "\\"));
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same as the other overload, but takes leaf hrefs from a prepared id-to-href map instead
        /// of loading the index. The index file must still exist, and an ID missing from the map
        /// gives null.
        /// </summary>
        public string ResolveIndexReference(IWorkflowActivity activity, string href, Dictionary<string, string> id2Href, string backboneFileName, bool parseDTD = true)
        {
            var indexFile = "";
            var id = "";
            var pos = href.IndexOf("#");
            if (pos > 0)
            {
                indexFile = href.Substring(0, pos);
                id = href.Substring(pos + 1);
                indexFile = BuildFullPath(new FileInfo(backboneFileName).DirectoryName, indexFile, true);
                if (FileExists(indexFile))
                {
                    var leafHref = "";
                    if (!id2Href.ContainsKey(id))
                        return null;

                    leafHref = id2Href[id];
                    var pathName = Path.Combine(new FileInfo(indexFile).DirectoryName, leafHref.Replace("/", "\\"));
                    return pathName;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves the href against the index file's folder and checks whether it lies in the
        /// folder of sequence iSequence, formatted with format (3 becomes "0004"-style "0003"). The
        /// check is made directly and again with the app path swapped for each alternative root. An
        /// unknown sequence gives false.
        /// </summary>
        public bool IsFileInSequenceFolder(string strHREF, int iSequence, string strIndexFile, bool returnTrueForInvalidPath = false, string format = "0000")
        {
            var appPath = GetVariable<string>("r_app_path");
            var altRootPaths = GetVariable<string>("r_alternative_root_paths", "");

            FileInfo dFIIndex;

            try
            {
                // A path that FileInfo rejects returns the caller's chosen value instead of
                // throwing.
                dFIIndex = new FileInfo(strIndexFile);
            }
            catch (Exception)
            {
                return returnTrueForInvalidPath;
            }

            var pos = strHREF.IndexOf("#");
            // A fragment after "#" is removed so only the file part is resolved.
            if (pos > 0) strHREF = strHREF.Substring(0, pos);

            // The call only makes sure the shared sequence-folder map is filled; the map is then
            // read from the static field.
            GetListOfAllSequenceFolders(appPath);

            if (ApplicationSequenceFoldersCombined.ContainsKey(iSequence.ToString(format)))
            {
                // Built without an existence check and then converted to the platform separator,
                // to match the DirectoryInfo paths stored in the map.
                var resolvedPath = BuildFullPath(dFIIndex.DirectoryName, strHREF, false).Replace('\\', Path.DirectorySeparatorChar);

                // Without alternative roots the candidate list is just the resolved path, so the
                // Any test repeats the first check.
                var altResolvedPaths = !string.IsNullOrEmpty(altRootPaths) ? altRootPaths.Split('|').Where(p => !string.IsNullOrEmpty(p)).Select(p => resolvedPath.Replace(appPath, p)) : new[] { resolvedPath };

                return resolvedPath.StartsWith(ApplicationSequenceFoldersCombined[iSequence.ToString(format)], StringComparison.InvariantCultureIgnoreCase) ||
                    altResolvedPaths.Any(p => p.StartsWith(ApplicationSequenceFoldersCombined[iSequence.ToString(format)], StringComparison.InvariantCultureIgnoreCase));
            }

            return false;
        }

        /// <summary>
        /// True when the file's folder lies under context, or under context with the app path
        /// replaced by an alternative root. Invalid file paths return returnTrueForInvalidPath.
        /// </summary>
        public bool IsFileInContextFolder(string file, string context, bool returnTrueForInvalidPath = false)
        {
            var appPath = GetVariable<string>("r_app_path");
            var altRootPaths = GetVariable<string>("r_alternative_root_paths", "");

            FileInfo fileInfo;
            try
            {
                fileInfo = new FileInfo(file);
            }
            catch (Exception)
            {
                return returnTrueForInvalidPath;
            }
            var path = fileInfo.DirectoryName;

            if (path != null)
            {
                // Both sides end with a backslash before the prefix test, so "C:\\s\\00031\\" does
                // not count as inside context "C:\\s\\0003".
                if (!path.EndsWith("\\")) path += "\\";

                try
                {
                    if (!context.EndsWith("\\")) context += "\\";
                    // Slashes are unified and case is ignored, so mixed separator styles still
                    // match.
                    if (path.Replace('/', '\\').StartsWith(context.Replace('/', '\\'), StringComparison.OrdinalIgnoreCase))
                        return true;
                }
                catch { }

                // The alternative root test replaces the app path inside context. Replace is
                // case-sensitive, so context must contain r_app_path with the same case.
                if (altRootPaths != null)
                    foreach (var altRootPath in altRootPaths.Split('|'))
                    {
                        if (!string.IsNullOrEmpty(altRootPath))
                        {
                            var adaptedAppPath = context.Replace(appPath, altRootPath);
                            if (path.StartsWith(adaptedAppPath, StringComparison.InvariantCultureIgnoreCase))
                                return true;
                        }
                    }
            }

            return false;
        }

        // checks if a file is in app_path or alternative root paths
        public bool FileExists(string file)
        {
            // An empty name never exists.
            if (string.IsNullOrEmpty(file)) return false;

            var appPath = GetVariable<string>("r_app_path");
            var altRootPaths = GetVariable<string>("r_alternative_root_paths", "");

            try
            {
                if (File.Exists(file))
                {
                    // With r_enforce_altroot, a file under the app path counts only if it is also
                    // in the current sequence path. Other sequences must then be found under an
                    // alternative root. Files outside the app path count as soon as they exist.
                    if (GetVariable<bool>("r_enforce_altroot", false) && IsFileInContextFolder(file, appPath))
                    {
                        if (IsFileInContextFolder(file, GetVariable<string>("r_sequence_path", "")))
                            return true;
                    }
                    else
                        return true;
                }

                try
                {
                    // If the file's sequence folder exists under the app path and enforcement is
                    // off, a missing file is final and the alternative roots are not searched. For
                    // paths under no root the sequence is "????".
                    if (Directory.Exists(Path.Combine(appPath, GetSequenceFromFilePath(Path.GetFullPath(file)))) &&
                        !GetVariable<bool>("r_enforce_altroot", false)) return false;
                }
                catch { return false; } // invalid file path means that file does not exist anyway

                // Each alternative root is tried by replacing the app path in the file name. The
                // file name must contain r_app_path with the same case for the swap to happen.
                if (altRootPaths != null)
                    foreach (var altRootPath in altRootPaths.Split('|'))
                    {
                        if (!string.IsNullOrEmpty(altRootPath))
                            if (File.Exists(file.Replace(appPath, altRootPath))) return true;
                    }
            }
            catch { }
            return false;
        }

        // build path from two path elements
        public string BuildFullPath(string strPath1, string strPath2, bool checkExistence = false)
        {
            // An empty base path always gives "", whatever the second part is.
            if (string.IsNullOrEmpty(strPath1)) return "";
            // With an empty second part, the base is returned unchanged; under checkExistence the
            // result is "", since a folder is not a file.
            if (string.IsNullOrEmpty(strPath2))
                if (!checkExistence) return strPath1;
                else return "";

            try
            {
                // A rooted second part ignores the base. Under checkExistence it still goes
                // through LocateFile, so alternative roots are searched and null can come back.
                if (Path.IsPathRooted(strPath2))
                {
                    if (checkExistence) return LocateFile(strPath2);
                    return strPath2;
                }

                // A trailing backslash is removed so the join below does not produce a double
                // separator.
                if (strPath1.Substring(strPath1.Length - 1, 1).Equals("\\"))
                    strPath1 = strPath1.Substring(0, strPath1.Length - 1);

                // slashes in windows are not always consistent (because html files have reserved names)
                strPath1 = strPath1.Replace("/", "\\");
                strPath2 = strPath2.Replace("/", "\\");

                // Each leading "..\\" removes one trailing segment from the base. Example:
                // "C:\\a\\b" with "..\\..\\c.xml" goes to "C:\\a", then "C:", and gives
                // "C:\\c.xml".
                while (strPath2.Substring(0, 3).Equals("..\\"))
                {
                    var pos = strPath1.LastIndexOf("\\");
                    if (pos >= 0)
                    {
                        // A backslash at position 0 means only a leading separator is left; the
                        // base becomes empty rather than keeping "\\".
                        if (pos == 0) strPath1 = "";
                        if (pos > 0) strPath1 = strPath1.Substring(0, pos);
                    }
                    strPath2 = strPath2.Substring(3);
                }

                // LocateFile gives null when the file is found nowhere, so callers of the checking
                // form must allow for null as well as "".
                if (checkExistence) return LocateFile(strPath1 + "\\" + strPath2);
                return strPath1 + "\\" + strPath2;
            }
            catch (Exception exc)
            {
                Logger.Error(handler =>
                    handler("Error building path from {0} -and- {1}", strPath1, strPath2), exc);
                return "";
            }
        }

        // locate a file respecting alternate root paths
        public string LocateFile(string file)
        {
            // Returns the path where the file actually exists: the given path, or the same path
            // under an alternative root. null means not found.
            if (string.IsNullOrEmpty(file)) return null;

            var appPath = GetVariable<string>("r_app_path");
            var altRootPaths = GetVariable<string>("r_alternative_root_paths", "");

            // Paths with the "\\?\" prefix are not normalised by the file APIs, so ".." is
            // collapsed here first. Example: "\\?\C:\\a\\b\\..\\c.pdf" splits at the first ".."
            // and becomes "\\?\C:\\a\\c.pdf".
            var parts = file.Split(new[] { ".." }, 2, StringSplitOptions.None);
            if (file.StartsWith(@"\\?\") && parts.Length == 2)
            {
                file = BuildFullPath(parts[0], ".." + parts[1], false);
            }

            try
            {
                // Same enforcement rule as FileExists, but the found path is returned.
                if (File.Exists(file))
                {
                    if (GetVariable<bool>("r_enforce_altroot", false) && IsFileInContextFolder(file, appPath))
                    {
                        if (IsFileInContextFolder(file, GetVariable<string>("r_sequence_path", "")))
                            return file;
                    }
                    else
                        return file;
                }

                try
                {
                    // Same early stop as FileExists: an existing sequence folder under the app
                    // path without enforcement means the file is missing.
                    if (Directory.Exists(Path.Combine(appPath, GetSequenceFromFilePath(Path.GetFullPath(file)))) &&
                        !GetVariable<bool>("r_enforce_altroot", false)) return null;
                }
                catch { return null; } // invalid file path means that file does not exist anyway

                // A path that does not contain the app path is first rewritten to app-path form,
                // so the loop below can swap in each alternative root in turn.
                if (!file.Contains(appPath) && altRootPaths != null && altRootPaths.Length > 1)
                {
                    foreach (var altRootPath in altRootPaths.Split('|'))
                    {
                        file = file.Replace(altRootPath, appPath);
                    }
                }

                // Every candidate starts from this app-path form; the copy is restored after each
                // failed root.
                var copyOfFile = file;

                if (altRootPaths != null)
                    foreach (var altRootPath in altRootPaths.Split('|'))
                    {
                        if (!string.IsNullOrEmpty(altRootPath))
                        {
                            file = file.Replace(appPath, altRootPath);

                            // Finding file in other folder, e.g. opsrc directory on public loc by member
                            if (File.Exists(file)) return file;

                            file = copyOfFile; // restore original file name                            
                        }
                    }
            }
            catch (Exception exc)
            {
                Logger.Error(handler =>
                    handler("Error locating file {0}", file), exc);
            }
            // Reached when no candidate exists or an error was logged; callers treat null as not
            // found.
            return null;
        }

        /// <summary>
        /// Fills the shared map on its first call only, under the static lock. After that it
        /// returns the map unchanged, so later appPath arguments are ignored. Errors from listing
        /// appPath propagate; errors from an alternative root are logged and that root is skipped.
        /// </summary>
        public SortedDictionary<string, string> GetListOfAllSequenceFolders(string appPath)
        {
            lock (_myLock)
            {
                // Any non-empty map counts as filled, even if it was built from another app path.
                if (ApplicationSequenceFoldersCombined != null && ApplicationSequenceFoldersCombined.Count > 0)
                {
                    return ApplicationSequenceFoldersCombined;
                }


                var altRootPaths = GetVariable<string>("r_alternative_root_paths", "");
                string[] altRootPathsArray = null;

                if (!string.IsNullOrEmpty(altRootPaths))
                    altRootPathsArray = altRootPaths.Split('|');

                // With r_enforce_altroot only the current sequence folder is taken from the app
                // path; other folders must come from alternative roots.
                var di = new DirectoryInfo(appPath);
                var dirs = di.GetDirectories("*.*", SearchOption.TopDirectoryOnly);
                foreach (var dir in dirs)
                {
                    // Without enforcement every top-level folder of the app path is added, named
                    // by its folder name.
                    if (!GetVariable<bool>("r_enforce_altroot", false) ||
                        dir.Name.Equals(GetVariable<string>("r_app_sequence", "")))
                    {
                        ApplicationSequenceFoldersCombined.Add(dir.Name, dir.FullName);
                    }
                }

                if (altRootPathsArray != null)
                    for (var iAltRootPath = 0; iAltRootPath < altRootPathsArray.Length; iAltRootPath++)
                        if (!string.IsNullOrEmpty(altRootPathsArray[iAltRootPath]))
                        {
                            try
                            {
                                di = new DirectoryInfo(altRootPathsArray[iAltRootPath]);
                                dirs = di.GetDirectories("*.*", SearchOption.TopDirectoryOnly);
                                foreach (var dir in dirs)
                                {
                                    // A folder name first seen under an alternative root is added.
                                    // Folders the app path already supplied are kept unless
                                    // enforcement says otherwise.
                                    if (!ApplicationSequenceFoldersCombined.ContainsKey(dir.Name))
                                    {
                                        ApplicationSequenceFoldersCombined.Add(dir.Name, dir.FullName);
                                    }
                                    else
                                    {
                                        // Under enforcement, an alternative root replaces an
                                        // existing entry unless it is the current sequence. So the
                                        // current sequence stays at the app path, and each other
                                        // sequence points to the last root that has it.
                                        if (GetVariable<bool>("r_enforce_altroot", false))
                                        {
                                            if (!dir.Name.Equals(GetVariable<string>("r_app_sequence", "")))
                                            {
                                                ApplicationSequenceFoldersCombined[dir.Name] = dir.FullName;
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("Error checking alternative seq folder", ex);
                            }
                        }

                return ApplicationSequenceFoldersCombined;
            }
        }

        /// <summary>
        /// Turns a backbone key or a file name into an index file path. Order: previously
        /// identified backbones, then variable names, then file location. On failure it can report
        /// a finding, and it always logs and returns null.
        /// </summary>
        public string GetIndexFileFromBackboneKeyOrFile(IWorkflowActivity activity, int implementationIndex, string backboneKeyOrFile, bool reportFinding = true)
        {
            if (string.IsNullOrEmpty(backboneKeyOrFile)) return null;

            // r_backbones_found holds backbones identified earlier in the run; it may be missing,
            // which skips this step.
            var backboneFound = GetVariable<List<IdentifiedBackbone>>("r_backbones_found", (List<IdentifiedBackbone>)null);
            var file = backboneKeyOrFile;

            // try to match key on backbones that have been resolved previously
            // if shortcut backbones have been found use them
            if (backboneFound != null && !file.Contains(">"))
            {
                foreach (var arrayItem in backboneFound)
                {
                    // ignore sequence index file
                    if (string.IsNullOrEmpty(arrayItem.Sequence))
                        if (arrayItem.Id.ToLower().StartsWith(backboneKeyOrFile))
                        {
                            return arrayItem.FileName;
                        }
                }
            }

            // ignore variables
            if (file.StartsWith("p_") || file.StartsWith("r_"))
                return file;

            // test param is a part of an xml document: no file to locate
            if (!file.Contains("<"))
            {
                var backBone = LocateFile(file);
                if (backBone != null) return backBone;
            }

            if (reportFinding)
            {
                if (file.Contains("<"))
                {
                    // The finding shows at most 50 characters of the XML text followed by "...".
                    Finding(activity, implementationIndex, "You cannot load an XML string directly. Please use indirection!", true, new[] { file.Substring(0, Math.Min(file.Length, 50)) + "..." });
                }
                else
                {
                    file = backboneKeyOrFile;

                    // The first backbone definition whose key equals the given key, or starts with
                    // it, decides the index file pattern shown in the finding. Dictionary order
                    // decides between several prefix matches.
                    foreach (var kv in (_profileData.BackboneDefinitions as IDictionary<string, BackboneDefinition>))
                    {
                        if (kv.Key.Equals(backboneKeyOrFile))
                        {
                            file = _profileData.ResolveVariables(kv.Value.IndexFiles, false);
                            break;
                        }
                        
                        if (kv.Key.StartsWith(backboneKeyOrFile))
                        {
                            file = _profileData.ResolveVariables(kv.Value.IndexFiles, false);
                            break;
                        }
                    }

                    // If no definition matched, the file itself is reported as not found;
                    // otherwise the report names the missing backbone through its index-file
                    // pattern.
                    if (file.Equals(backboneKeyOrFile))
                    {
                        Finding(activity, implementationIndex, I18N.AddWrapper("i18n_rpt_cannot_find_file"),
                                true, new[] { file });
                    }
                    else
                    {
                        Finding(activity, implementationIndex,
                            I18N.AddWrapper("i18n_rpt_cannot_find_required_backbone"), true,
                            new[] { Misc.GetReportStringFromRegex(file) });
                    }
                }
            }

            // Reached on every failure path, whether or not a finding was reported.
            Logger.Error(handler =>
                handler("File not found: {0}", file));
            return null;
        }

        /// <summary>
        /// InvokeExtensionMethod puts r_implementationindex into modParams for loop contexts. That
        /// value wins over the activity's ActualParamIndex and must be a boxed int.
        /// </summary>
        public int GetActionParamsIndex(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            if (modParams != null)
            {
                if (modParams.ContainsKey("r_implementationindex"))
                {
                    return (int)modParams["r_implementationindex"].Value;
                }
            }
            return activity.ActualParamIndex;
        }

        /// <summary>
        /// Search order: embedded naming document by key; embedded document named by the backbone
        /// definition's NamingFile; then the file under ConfigPath/Naming, found through the
        /// backbone definition or by the key itself. A missing file is logged and gives null. File
        /// documents are parsed again on every call.
        /// </summary>
        public XmlDocument LoadValidatorNamingFile(string key)
        {
            // Embedded naming files come first, so an embedded copy hides a file of the same name
            // in the config folder.
            if (_profileData.NamingFilesEmbedded.ContainsKey(key))
                return _profileData.NamingFilesEmbedded[key];

            // A backbone key can reach an embedded naming file through its definition's NamingFile
            // name.
            if (_profileData.BackboneDefinitions.ContainsKey(key) && _profileData.NamingFilesEmbedded.ContainsKey(_profileData.BackboneDefinitions[key].NamingFile))
                return _profileData.NamingFilesEmbedded[_profileData.BackboneDefinitions[key].NamingFile];

            var strFile = "";

            // A backbone key points to its configured naming file; any other key is taken as a
            // file name inside the Naming folder.
            if (_profileData.BackboneDefinitions.ContainsKey(key))
            {
                strFile = Path.Combine(Path.Combine(Config.ConfigPath, "Naming"),
                    _profileData.BackboneDefinitions[key].NamingFile);
            }
            else
            {
                strFile = Path.Combine(Path.Combine(Config.ConfigPath, "Naming"), key);
            }

            if (!File.Exists(strFile))
            {
                Logger.Error(handler =>
                    handler("File not found:{0}", strFile));
                return null;
            }

            var doc = new XmlDocument();
            using (var xmlReader = new XmlTextReader(strFile))
            {
                doc.Load(strFile);
                xmlReader.Close();
            }
            return doc;
        }

        /// <summary>
        /// Replaces every "is_match[regex=R,value=V]" with " True " or " False ". Example:
        /// "is_match[regex=^0\\d+$,value=0003] and x" gives " True  and x". On any error the whole
        /// original expression comes back, including tokens already replaced.
        /// </summary>
        public string ResolveRegexMatches(string expression)
        {
            var orgExpression = expression;

            try
            {
                // The search restarts from the start each time; replaced tokens no longer contain
                // the marker, so the loop ends.
                for (var start = expression.IndexOf("is_match[regex="); start >= 0; start = expression.IndexOf("is_match[regex="))
                {
                    var separator = expression.IndexOf(",value=", start);
                    // The regex runs up to ",value=", so it may itself contain "]". Its variables
                    // are resolved in regex scope, while the value is resolved normally.
                    var re = new Regex(_profileData.ResolveVariables(expression.Substring(start + "is_match[regex=".Length, separator - start - "is_match[regex=".Length), true));
                    // The value ends at the first "]" after ",value=", so values containing "]"
                    // are cut short.
                    var end = expression.IndexOf("]", separator + ",value=".Length);
                    var valStr = expression.Substring(separator + ",value=".Length, end - separator - ",value=".Length);
                    valStr = _profileData.ResolveVariables(valStr, false);

                    if (re.IsMatch(valStr))
                        expression = expression.Substring(0, start) + " True " + expression.Substring(end + "]".Length);
                    else
                        expression = expression.Substring(0, start) + " False " + expression.Substring(end + "]".Length);
                }
                // Pattern failures and malformed tokens throw into the catch below, which logs the
                // error and returns the unchanged input.
                return expression;
            }
            catch (Exception exc)
            {
                Logger.Error(handler =>
                        handler("Error resolving regular expression in condition expression: {0}", orgExpression),
                    exc);
                return orgExpression;
            }
        }

        /// <summary>
        /// Replaces compare tokens such as "gt_num[10,9.5]" with " True " or " False ". Each
        /// operator is processed in turn, all of its occurrences before the next operator. Both
        /// arguments have their variables resolved first. Any error returns the original
        /// expression.
        /// </summary>
        public string ResolveCompare(string expression)
        {
            var orgExpression = expression;

            try
            {
                // "contains[" does not match inside "contains_nocase[", because the bracket must
                // follow directly, so the two operators cannot clash.
                foreach (var op in
                        "eq_num[|le_num[|lt_num[|ne_num[|gt_num[|ge_num[|eq_str[|le_str[|lt_str[|ne_str[|gt_str[|ge_str[|contains[|contains_nocase[|exists["
                            .Split('|'))
                {
                    for (var start = expression.IndexOf(op); start >= 0; start = expression.IndexOf(op))
                    {
                        // The first argument ends at the first comma and the second at the next
                        // "]", so neither argument may contain those characters.
                        var separator = expression.IndexOf(",", start);
                        var end = expression.IndexOf("]", separator + ",".Length);

                        var arg1 = "";
                        var arg2 = "";

                        // exists[ takes one argument, ending at the first "]".
                        if (op.Equals("exists["))
                        {
                            separator = expression.IndexOf("]", start);
                            arg1 = _profileData.ResolveVariables(expression.Substring(start + op.Length, separator - start - op.Length), false);
                        }
                        else
                        {
                            arg1 = _profileData.ResolveVariables(expression.Substring(start + op.Length, separator - start - op.Length), false);
                            arg2 = _profileData.ResolveVariables(expression.Substring(separator + ",".Length, end - separator - ",".Length), false);
                        }
                        var isTrue = false;

                        switch (op)
                        {
                            // Numeric operators parse with en-US number format, so "9.5" works and
                            // "9,5" does not. If either argument fails to parse, the result is
                            // False.
                            case "eq_num[":
                                {
                                    double num1, num2;
                                    try
                                    {
                                        num1 = Convert.ToDouble(arg1, new CultureInfo("en-US"));
                                    }
                                    catch
                                    {
                                        isTrue = false;
                                        break;
                                    }

                                    try
                                    {
                                        num2 = Convert.ToDouble(arg2, new CultureInfo("en-US"));
                                    }
                                    catch
                                    {
                                        isTrue = false;
                                        break;
                                    }
                                    isTrue = num1 == num2;
                                    break;
                                }
                            case "ne_num[":
                            {
                                double num1, num2;
                                try
                                {
                                    num1 = Convert.ToDouble(arg1, new CultureInfo("en-US"));
                                }
                                catch
                                {
                                    isTrue = false;
                                    break;
                                }

                                try
                                {
                                    num2 = Convert.ToDouble(arg2, new CultureInfo("en-US"));
                                }
                                catch
                                {
                                    isTrue = false;
                                    break;
                                }
                                isTrue = num1 != num2;
                                break;
                            }
                            case "le_num[":
                            {
                                double num1, num2;
                                try
                                {
                                    num1 = Convert.ToDouble(arg1, new CultureInfo("en-US"));
                                }
                                catch
                                {
                                    isTrue = false;
                                    break;
                                }

                                try
                                {
                                    num2 = Convert.ToDouble(arg2, new CultureInfo("en-US"));
                                }
                                catch
                                {
                                    isTrue = false;
                                    break;
                                }
                                isTrue = num1 <= num2;
                                break;
                            }
                            case "lt_num[":
                            {
                                double num1, num2;
                                try
                                {
                                    num1 = Convert.ToDouble(arg1, new CultureInfo("en-US"));
                                }
                                catch
                                {
                                    isTrue = false;
                                    break;
                                }

                                try
                                {
                                    num2 = Convert.ToDouble(arg2, new CultureInfo("en-US"));
                                }
                                catch
                                {
                                    isTrue = false;
                                    break;
                                }
                                isTrue = num1 < num2;
                                break;
                            }
                            case "ge_num[":
                            {
                                double num1, num2;
                                try
                                {
                                    num1 = Convert.ToDouble(arg1, new CultureInfo("en-US"));
                                }
                                catch
                                {
                                    isTrue = false;
                                    break;
                                }

                                try
                                {
                                    num2 = Convert.ToDouble(arg2, new CultureInfo("en-US"));
                                }
                                catch
                                {
                                    isTrue = false;
                                    break;
                                }
                                isTrue = num1 >= num2;
                                break;
                            }
                            case "gt_num[":
                            {
                                double num1, num2;
                                try
                                {
                                    num1 = Convert.ToDouble(arg1, new CultureInfo("en-US"));
                                }
                                catch
                                {
                                    isTrue = false;
                                    break;
                                }

                                try
                                {
                                    num2 = Convert.ToDouble(arg2, new CultureInfo("en-US"));
                                }
                                catch
                                {
                                    isTrue = false;
                                    break;
                                }
                                isTrue = num1 > num2;
                                break;
                            }
                            // string.Equals is ordinal, so eq_str and ne_str are case- and
                            // culture-exact.
                            case "eq_str[":
                                isTrue = arg1.Equals(arg2);
                                break;
                            case "ne_str[":
                                isTrue = !arg1.Equals(arg2);
                                break;
                            // CompareTo uses the current culture's ordering for the le, lt, ge and
                            // gt string operators.
                            case "le_str[":
                                isTrue = arg1.CompareTo(arg2) <= 0;
                                break;
                            case "lt_str[":
                                isTrue = arg1.CompareTo(arg2) < 0;
                                break;
                            case "ge_str[":
                                isTrue = arg1.CompareTo(arg2) >= 0;
                                break;
                            case "gt_str[":
                                isTrue = arg1.CompareTo(arg2) > 0;
                                break;
                            case "contains[":
                                isTrue = arg1.Contains(arg2);
                                break;
                            case "contains_nocase[":
                                isTrue = arg1.ToLower().Contains(arg2.ToLower());
                                break;
                            case "exists[":
                                // True when the name is a runtime variable or a profile setting.
                                // Only existence is checked, not the value.
                                isTrue = ((Dictionary<string, object>)_runtimeData.GetVariables()).ContainsKey(arg1) || _profileData.Settings.ContainsKey(arg1);
                                break;
                            default:
                                isTrue = false;
                                break;
                        }

                        // Spaces around True and False keep the words apart from neighbouring
                        // operators when BooleanEvaluator reads the expression.
                        if (isTrue)
                            expression = expression.Substring(0, start) + " True " +
                                expression.Substring(end + "]".Length);
                        else
                          expression = expression.Substring(0, start) + " False " +
                                expression.Substring(end + "]".Length);

                        start = expression.IndexOf(op);
                    }
                }
                // All operators have been replaced at this point; variables outside the tokens are
                // still unresolved.
                return expression;
            }
            catch (Exception exc)
            {
                Logger.Error(handler =>
                        handler("Error resolving compare operations in condition expression: {0}", orgExpression),
                    exc);
                return orgExpression;
            }
        }

        /// <summary>
        /// Replaces each "{{...}}" span with " False "; an unclosed "{{" stops the loop and is left
        /// in place. Example: "{{p_x}} or True" gives " False  or True".
        /// </summary>
        private string ReplaceNonBoolElements(string expression, string replaceWith)
        {
            for (var start = expression.IndexOf("{{"); start >= 0; start = expression.IndexOf("{{"))
            {
                var end = expression.IndexOf("}}", start);
                if (end < 0)
                    break;

                expression = expression.Substring(0, start) + " False " +
                    expression.Substring(end + 2);
            }

            return expression;
        }

        /// <summary>
        /// An empty or null condition is true. Otherwise the order is regex tokens, compare tokens,
        /// variable resolution, leftover {{...}} set to False, then BooleanEvaluator.
        /// </summary>
        public bool EvaluateCondition(string conditionExpression)
        {
            // empty rule means that the result is true
            if (!string.IsNullOrEmpty(conditionExpression))
            {
                // Regex tokens come first, so variables inside a regex are resolved in regex scope
                // before the general pass resolves the rest of the expression.
                var expression = ResolveRegexMatches(conditionExpression);

                expression = ResolveCompare(expression);

                //variable substitution
                expression = _profileData.ResolveVariables(expression, false);

                // remove any unrecognized variables
                expression = ReplaceNonBoolElements(expression, "False");

                // After the replacements the expression should contain only True, False and
                // boolean operators; BooleanEvaluator decides the result.
                return BooleanEvaluator.Evaluate(expression);
            }
            return true;
        }

        /// <summary>
        /// Parses "condition=C|file=F|format=X|mode=M|key=K|value=V" (condition and key are
        /// optional) and forwards it. Example: "file=out.xml|format=xml|mode=append|value=abc"
        /// gives file "out.xml", XML format, append mode, no key, value "abc".
        /// </summary>
        public void OutFile(string parameterString)
        {
            var file = "";
            var format = "append"; // valid = 'append', 'overwrite'
            var mode = "xml"; // valid = 'text', 'xml', 'xmlraw'
            var key = "";
            var value = "";
            var condition = "";

            var fileParam = "file=";

            try
            {
                // A false condition stops the call before the rest is parsed. Without a condition
                // part, the condition is "", which EvaluateCondition treats as true.
                if (parameterString.Contains("condition="))
                {
                    condition = parameterString.Substring(parameterString.IndexOf("condition=") + "condition=".Length, parameterString.IndexOf("|") - "condition=".Length);
                    if (!EvaluateCondition(condition))
                        return;
                    parameterString = parameterString.Substring(parameterString.IndexOf("|") + 1);
                }
                // Each field must be at the start of the remaining text: its length is taken as
                // the first "|" position minus the field name's length. Fields out of order
                // therefore give wrong values or a parse error.
                file = parameterString.Substring(parameterString.IndexOf(fileParam) + fileParam.Length, parameterString.IndexOf("|") - fileParam.Length);
                parameterString = parameterString.Substring(parameterString.IndexOf("|") + 1);
                format = parameterString.Substring(parameterString.IndexOf("format=") + "format=".Length, parameterString.IndexOf("|") - "format=".Length);
                parameterString = parameterString.Substring(parameterString.IndexOf("|") + 1);
                mode = parameterString.Substring(parameterString.IndexOf("mode=") + "mode=".Length, parameterString.IndexOf("|") - "mode=".Length);
                parameterString = parameterString.Substring(parameterString.IndexOf("|") + 1);
                // The key part is optional; without it the key stays "" and text output writes the
                // bare value.
                if (parameterString.Contains("key="))
                {
                    key = parameterString.Contains("key=")
                        ? parameterString.Substring(parameterString.IndexOf("key=") + "key=".Length,
                            parameterString.IndexOf("|") - "key=".Length)
                        : "";
                    parameterString = parameterString.Substring(parameterString.IndexOf("|") + 1);
                }
                // Everything after "value=" is the value, so values may contain "|".
                value = parameterString.Substring(parameterString.IndexOf("value=") + "value=".Length);
            }
            catch
            {
                Logger.Error(handler =>
                    handler("Invalid format for out-file: {0}", parameterString));
                return;
            }

            // In the call, the format value decides XML or text output and the mode value decides
            // append or overwrite.
            OutFile(condition, file, format, mode, key, value);
        }

        /// <summary>
        /// Same field format and parsing rules as the string form of OutFile, with "var=" naming
        /// the target variable instead of a file.
        /// </summary>
        public void OutVar(string parameterString)
        {
            var var = "";
            var format = "append"; // valid = 'append', 'overwrite'
            var mode = "xml"; // valid = 'text', 'xml', 'xmlraw'
            var key = "";
            var value = "";
            var condition = "";

            var fileParam = "var=";

            try
            {
                if (parameterString.Contains("condition="))
                {
                    condition = parameterString.Substring(parameterString.IndexOf("condition=") + "condition=".Length, parameterString.IndexOf("|") - "condition=".Length);
                    if (!EvaluateCondition(condition))
                        return;
                    parameterString = parameterString.Substring(parameterString.IndexOf("|") + 1);
                }
                // The variable name must be the first field left after an optional condition, like
                // file= in OutFile.
                var = parameterString.Substring(parameterString.IndexOf(fileParam) + fileParam.Length, parameterString.IndexOf("|") - fileParam.Length);
                parameterString = parameterString.Substring(parameterString.IndexOf("|") + 1);
                format = parameterString.Substring(parameterString.IndexOf("format=") + "format=".Length, parameterString.IndexOf("|") - "format=".Length);
                parameterString = parameterString.Substring(parameterString.IndexOf("|") + 1);
                mode = parameterString.Substring(parameterString.IndexOf("mode=") + "mode=".Length, parameterString.IndexOf("|") - "mode=".Length);
                parameterString = parameterString.Substring(parameterString.IndexOf("|") + 1);
                if (parameterString.Contains("key="))
                {
                    key = parameterString.Contains("key=") ? parameterString.Substring(parameterString.IndexOf("key=") + "key=".Length, parameterString.IndexOf("|") - "key=".Length) : "";
                    parameterString = parameterString.Substring(parameterString.IndexOf("|") + 1);
                }
                value = parameterString.Substring(parameterString.IndexOf("value=") + "value=".Length);
            }
            catch
            {
                Logger.Error(handler =>
                    handler("Invalid format for out-file: {0}", parameterString));
                return;
            }

            // OutVar errors are logged and swallowed, unlike the convenience forms of OutFile.
            OutVar(condition, var, format, mode, key, value);
        }

        /// <summary>
        /// Always written (condition "true"), and errors are thrown back to the caller because
        /// rethrowException is true.
        /// </summary>
        public void OutFile(string file, string format, string mode, string key, string value)
        {
            OutFile("true", file, format, mode, key, value, true, false);
        }

        public void OutFile(string file, string format, string mode, string key, string value, bool noNewline)
        {
            OutFile("true", file, format, mode, key, value, true, noNewline);
        }

        /// <summary>
        /// Keeps an in-memory XML document in runtime variable r_baseline_optimization_cache, with
        /// items of the form &lt;item key="K"&gt;V&lt;/item&gt; under &lt;root&gt;. "append" always
        /// adds an item; any other mode updates the first item with that key or adds one.
        /// </summary>
        public void OutBaselinOptimizationCache(string mode, string key, string value)
        {
            // When cache writing is switched off, nothing is created or changed.
            if (_runtimeData.Get("r_baseline_optimization_do_not_write_cache", false))
                return;

            lock (_myLock)
            {
                var append = mode.Equals("append", StringComparison.InvariantCultureIgnoreCase);

                // The document is created lazily with an XML declaration and an empty root the
                // first time a value is written.
                var xmlDoc = _runtimeData.Get<XmlDocument>("r_baseline_optimization_cache", null);
                if (xmlDoc == null)
                {
                    xmlDoc = new XmlDocument();
                    xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", Encoding.UTF8.HeaderName, "yes"));
                    xmlDoc.AppendChild(xmlDoc.CreateElement("root"));
                }

                try
                {
                    // The key is made XML-compliant before it is used as an attribute and in the
                    // lookup XPath.
                    key = XmlHelper.MakeStringXmlCompliant(key);
                    key = XmlHelper.ReplaceNonXmlCharsEx(key);

                    XmlNode newNode;

                    // Append can create several items with the same key; overwrite keeps a single
                    // one.
                    if (append)
                    {
                        newNode = XmlHelper.Child(xmlDoc, "item", value, XmlHelper.Attr(xmlDoc, "key", key));
                        xmlDoc.DocumentElement.AppendChild(newNode);
                    }
                    else if (!append)
                    {
                        // see if a key node already exists ...
                        newNode = xmlDoc.SelectSingleNode("//item[@key='" + key + "']");
                        if (newNode != null)
                        {
                            // update value
                            newNode.InnerText = value;
                        }
                        else
                        {
                            newNode = XmlHelper.Child(xmlDoc, "item", value, XmlHelper.Attr(xmlDoc, "key", key));
                            xmlDoc.DocumentElement.AppendChild(newNode);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(handler =>
                        handler("Error writing BOV cache! Possibly due to an invalid file name: {0}", key));
                    Logger.Error(handler =>
                        handler("Value was: {0}", value), ex);
                }

                // The document is stored back even after an error, so entries written before the
                // error are kept.
                _runtimeData.Set("r_baseline_optimization_cache", xmlDoc);
            }
        }

        /// <summary>
        /// Writes one value after the condition passes. XML formats keep &lt;item key=...&gt;
        /// entries under &lt;root&gt; and reload and save the whole file on every call. Text
        /// formats write "key|value", or just the value when there is no key. Errors are logged and
        /// thrown again only when rethrowException is true.
        /// </summary>
        public void OutFile(string condition, string file, string format, string mode, string key, string value, bool rethrowException = false, bool noNewline = false)
        {
            if (!EvaluateCondition(condition))
                return;

            // Any format starting with "xml" (case ignored) selects XML output, so both "xml" and
            // "xmlraw" take this branch.
            var isXML = format.StartsWith("xml", StringComparison.InvariantCultureIgnoreCase);
            var append = mode.Equals("append", StringComparison.InvariantCultureIgnoreCase);

            try
            {
                // The load, change and save happen inside the static lock, so writers in the same
                // process do not lose each other's items.
                if (isXML)
                {
                    // is key already existing ... 
                    lock (_myLock)
                    {
                        var xmlDoc = new XmlDocument();
                        // A missing file starts as a new document with a declaration and an empty
                        // root.
                        if (File.Exists(file))
                            xmlDoc.Load(file);
                        else
                        {
                            xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", Encoding.UTF8.HeaderName, "yes"));
                            xmlDoc.AppendChild(xmlDoc.CreateElement("root"));
                        }
                        XmlNode newNode;

                        if (append)
                        {
                            newNode = XmlHelper.Child(xmlDoc, "item", value, XmlHelper.Attr(xmlDoc, "key", key));

                            // With "xmlraw" the value is parsed as markup and becomes child nodes
                            // of the item; badly formed markup throws and reaches the catch.
                            if (format.Equals("xmlraw"))
                            {
                                // Will parse value until the next well defined xml node or text node
                                newNode.InnerXml = value;
                            }

                            xmlDoc.DocumentElement.AppendChild(newNode);
                        }
                        else if (!append)
                        {
                            // see if a key node already exists ...
                            newNode = xmlDoc.SelectSingleNode("//item[@key='" + key + "']");
                            // In overwrite mode only the first item with the key is updated; a
                            // missing key adds a new item at the end.
                            if (newNode != null)
                            {
                                // update value
                                if (format.Equals("xmlraw"))
                                {
                                    newNode.InnerXml = value;
                                }
                                else
                                {
                                    newNode.InnerText = value;
                                }
                            }
                            else
                            {
                                newNode = XmlHelper.Child(xmlDoc, "item", value, XmlHelper.Attr(xmlDoc, "key", key));
                                xmlDoc.DocumentElement.AppendChild(newNode);
                            }
                        }
                        xmlDoc.Save(file);
                    }
                }
                else
                {
                    // Text output is also serialised on the static lock.
                    lock (_myLock)
                    {
                        // In text mode, overwrite replaces the whole file with this one entry, not
                        // just the line with the same key. Append adds a line, or raw text when
                        // noNewline is set.
                        if (append)
                        {
                            if (noNewline)
                            {
                                using (var w = File.AppendText(file))
                                {
                                    w.Write(!string.IsNullOrEmpty(key) ? key + "|" + value : value);
                                }
                            }
                            else
                                File.AppendAllLines(file, new[] { !string.IsNullOrEmpty(key) ? key + "|" + value : value });
                        }
                        else if (noNewline)
                            File.WriteAllText(file, !string.IsNullOrEmpty(key) ? key + "|" + value : value);
                        else
                            File.WriteAllLines(file, new[] { !string.IsNullOrEmpty(key) ? key + "|" + value : value });
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error in OutFile", ex);
                // Errors are passed to the caller only in the rethrow forms; otherwise the failure
                // shows only in the log.
                if (rethrowException)
                    throw ex;
            }
        }

        /// <summary>
        /// Errors are logged and not thrown, and text output ends with a line break.
        /// </summary>
        public void OutFile(string condition, string file, string format, string mode, string key, string value)
        {
            OutFile(condition, file, format, mode, key, value, false, false);
        }

        /// <summary>
        /// Writes to a variable instead of a file. XML output keeps the document text in variable
        /// var + "_" and sets var to that name. Example: var "r_list" stores XML in "r_list_", and
        /// "r_list" holds "r_list_", which GetXmlDocument can load because the name starts with
        /// "r_".
        /// </summary>
        public void OutVar(string condition, string var, string format, string mode, string key, string value)
        {
            if (!EvaluateCondition(condition))
                return;

            // Only the exact format "xml" (case ignored) selects XML output here; "xmlraw" is
            // handled as text.
            var isXML = format.Equals("xml", StringComparison.InvariantCultureIgnoreCase);
            var append = mode.Equals("append", StringComparison.InvariantCultureIgnoreCase);

            try
            {
                if (isXML)
                {
                    // is key already existing ... 
                    lock (_myLock)
                    {
                        var xmlDoc = new XmlDocument();
                        // The existing XML is read from the "_" variable, so repeated appends add
                        // to one growing document.
                        var xml = GetVariable<string>(var + "_", "");

                        if (!string.IsNullOrEmpty(xml))
                            xmlDoc.LoadXml(xml);
                        else
                        {
                            xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", Encoding.UTF8.HeaderName, "yes"));
                            xmlDoc.AppendChild(xmlDoc.CreateElement("root"));
                        }

                        XmlNode newNode;

                        if (append)
                        {
                            newNode = XmlHelper.Child(xmlDoc, "item", value, XmlHelper.Attr(xmlDoc, "key", key));
                            xmlDoc.DocumentElement.AppendChild(newNode);
                        }
                        else if (!append)
                        {
                            // see if a key node already exists ...
                            newNode = xmlDoc.SelectSingleNode("//item[@key='" + key + "']");
                            if (newNode != null)
                            {
                                // update value
                                newNode.InnerText = value;
                            }
                            else
                            {
                                newNode = XmlHelper.Child(xmlDoc, "item", value, XmlHelper.Attr(xmlDoc, "key", key));
                                xmlDoc.DocumentElement.AppendChild(newNode);
                            }
                        }
                        // The XML is serialised with OuterXml, so the declaration is kept in the
                        // stored text.
                        SetVariable(var + "_", xmlDoc.OuterXml);
                        SetVariable(var, var + "_");
                    }
                }
                else
                {
                    lock (_myLock)
                    {
                        // Text append joins entries with Environment.NewLine, and only when the
                        // variable already has content, so there is no leading blank line.
                        if (append)
                        {
                            var v = GetVariable<string>(var, "");
                            SetVariable(var, v + ((!string.IsNullOrEmpty(v) ? Environment.NewLine : "")) +
                                (!string.IsNullOrEmpty(key) ? key + "|" + value : value));
                        }
                        else
                        {
                            SetVariable(var, !string.IsNullOrEmpty(key) ? key + "|" + value : value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error in OutVar", ex);
            }
        }

        /// <summary>
        /// Returns the first path segment after whichever root (app path, then alternative roots)
        /// the file starts with, in lower case. Example: app path "C:\\Apps\\X" and file
        /// "c:/apps/x/0004/m1/a.pdf" give "0004". A file under no root gives "????".
        /// </summary>
        public string GetSequenceFromFilePath(string file)
        {
            var appPath = GetVariable<string>("r_app_path");
            var altRootPath = GetVariable<string>("r_alternative_root_paths", "");

            // Roots and file are lower-cased and put in backslash form, so the prefix test ignores
            // case and separator style.
            var dirs = (appPath + "|" + altRootPath).ToLower().Replace('/', '\\').Split('|');

            file = file.ToLower().Replace('/', '\\');

            foreach (var dir in dirs)
            {
                if (!string.IsNullOrEmpty(dir))
                {
                    // The root is removed together with its trailing backslash, so the next
                    // segment starts at position 0.
                    if (file.StartsWith(dir))
                    {
                        if (dir.EndsWith("\\"))
                            file = file.Replace(dir, "");
                        else
                            file = file.Replace(dir + "\\", "");

                        var pos = file.IndexOf("\\");
                        if (pos < 0)
                            return file;

                        return file.Substring(0, pos);
                    }
                }
            }

            // "????" is the "no sequence" result; callers such as FileExists combine it into a
            // folder path that is then tested.
            return "????";
        }

        /// <summary>
        /// Stores a real bool, unlike the success flags of Finding and HandleError, which store the
        /// string "false". An empty name stores nothing.
        /// </summary>
        private void SetBoolResult(string saveBoolTo, bool result)
        {
            if (!string.IsNullOrEmpty(saveBoolTo))
                SetVariable(saveBoolTo, result);
        }

        // new basic definition: SetVariable (...)
        public void SetVariable<T>(string name, T value)
        {
            // Empty names are ignored, so optional "save to" parameters can be passed without
            // checks.
            if (string.IsNullOrEmpty(name)) return;
            // Names starting with "p_" become profile settings at LicenseLevel.UsedForReport,
            // replacing any earlier setting. All other names go to runtime data.
            if (name.StartsWith("p_"))
            {
                // updated or new ...
                if (_profileData.Settings.ContainsKey(name))
                    _profileData.Settings[name] = new ProfileSetting(LicenseLevel.UsedForReport, value);
                else
                    _profileData.Settings.Add(name, new ProfileSetting(LicenseLevel.UsedForReport, value));
            }
            else
            {
                _runtimeData.Set(name, value);
            }
        }

        // new basic definition:
        // obj = GetVariable (varname,defaultname)
        public T GetVariable<T>(string name, T defaultValue)
        {
            // Same "p_" routing as SetVariable, so a value written with one name prefix is read
            // back from the same store.
            if (name.StartsWith("p_"))
            {
                return _profileData.Get(name, defaultValue);
            }

            return _runtimeData.Get<T>(name, defaultValue);
        }

        /// <summary>
        /// Without a default, what happens for a missing name is up to the profile or runtime data
        /// object.
        /// </summary>
        public T GetVariable<T>(string name)
        {
            if (name.StartsWith("p_"))
            {
                return _profileData.Get<T>(name);
            }

            return _runtimeData.Get<T>(name);
        }

        /// <summary>
        /// "G" is the general .NET date/time pattern, used when the profile sets no format.
        /// </summary>
        public string GetDefaultDateTimeFormat()
        {
            return GetVariable<string>("p_profile_default_datetime_format", "G");
        }

        /// <summary>
        /// Maps a local file under the pool path to the pool URL: the match ignores case, the
        /// result is lower-cased, and backslashes become "/". Inputs outside the pool path, or with
        /// mapping off, are returned unchanged.
        /// </summary>
        public string MakeURL(string s)
        {
            // Mapping is off unless both pool variables were set at Initialize.
            if (!_useAppPoolURL) return s;
            if (!s.ToLower().StartsWith(_poolPath.ToLower())) return s;

            // When only the path ends with a separator, a "/" is added after the URL so exactly
            // one separator remains.
            if (_poolPath.EndsWith("\\") && !_poolURL.EndsWith("/"))
            {
                return s.ToLower().Replace(_poolPath.ToLower(), _poolURL + "/").Replace("\\", "/");
            }
            // When only the URL ends with "/", the path's following backslash is removed with it.
            // Example: path "D:\\pool", URL "U/", file "D:\\pool\\a\\b.pdf" gives "U/a/b.pdf".
            if (!_poolPath.EndsWith("\\") && _poolURL.EndsWith("/"))
            {
                return s.ToLower().Replace(_poolPath.ToLower() + "\\", _poolURL).Replace("\\", "/");
            }
            // When both or neither end with a separator, a plain replacement already gives one
            // separator. The URL keeps its own case, while the rest of the path is lower-cased.
            return s.ToLower().Replace(_poolPath.ToLower(), _poolURL).Replace("\\", "/");
        }

        /// <summary>
        /// Decrypts a base64 CMS enveloped value with the certificate whose thumbprint is in
        /// p_password_certificate_thumb, taken from the local machine's personal store. The
        /// plaintext is read as UTF-8. In every other case, including errors, the input is returned
        /// unchanged, so a plain password passes through.
        /// </summary>
        public string DecryptPassword(string encrypted)
        {
            var result = encrypted;

            try
            {
                // Empty input, or no configured thumbprint, gives back the input without opening
                // the store.
                if (string.IsNullOrEmpty(encrypted)) return result;

                var thumb = GetVariable<string>("p_password_certificate_thumb", "");

                if (string.IsNullOrEmpty(thumb)) return result;

                // OpenExistingOnly opens the store without creating it.
                var store = new X509Store("MY", StoreLocation.LocalMachine);
                store.Open(OpenFlags.OpenExistingOnly);

                var certCollection = store.Certificates.Find(X509FindType.FindByThumbprint, thumb, false);

                if (certCollection.Count > 0)
                {
                    var env = new EnvelopedCms();
                    // Decode and Decrypt throw on text that is not base64 CMS data; the catch
                    // below then returns the input as given.
                    env.Decode(Convert.FromBase64String(encrypted));
                    env.Decrypt(certCollection);

                    result = Encoding.UTF8.GetString(env.ContentInfo.Content);
                }
                else
                {
                    Logger.Error(handler =>
                        handler("Certificate not found:{0}", thumb));
                }

                store.Close();
            }
            catch (Exception exc)
            {
                // Failure is logged at info level, with the exception message only, and the
                // original text is used as the password.
                Logger.Info("Password decryption failed. Possible reason: A clear text password has been provided?");
                Logger.Info(exc.Message);
            }

            return result;
        }
        /// <summary>
        /// Runs the extension whose metadata Id list contains metaId, first among
        /// IWorkflowExtension exports and then among Action delegates exported under
        /// "MethodExport". Metadata arrays Id, Category and Subject are parallel: index i of each
        /// describes one entry. The result tells whether an extension ran.
        /// </summary>
        public bool InvokeExtensionMethod(IWorkflowActivity activity, string metaId, int implementationIndex, bool isLoopContext, bool initExtension, Dictionary<string, ActionParam> modParams)
        {
            // Without a container, no extension can be found and the caller sees false.
            if (Container == null) return false;

            var isAssigned = false;

            foreach (var lazyFunc in Container.GetExports<IWorkflowExtension, IWorkflowExtensionMetadata>())
            {
                // One export can register several ids; the category and subject at the same index
                // are used to initialise it.
                for (var i = 0; i < lazyFunc.Metadata.Id.Length; i++)
                    if (lazyFunc.Metadata.Id[i].Equals(metaId))
                    {
                        // When requested, all extensions of the same category are initialised
                        // before the matched one runs.
                        if (initExtension)
                            InitializeForeignExtension(lazyFunc.Metadata.Category[i] + "/" + lazyFunc.Metadata.Subject[i]);
                        lazyFunc.Value.Run(activity, modParams);
                        isAssigned = true;
                        break;
                    }
                if (isAssigned) break;
            }

            // Delegate exports receive the activity and module parameters directly; they are
            // looked up by the "MethodExport" contract name.
            foreach (var lazyFunc in Container.GetExports<Action<IWorkflowActivity, Dictionary<string, ActionParam>>, IWorkflowExtensionMetadata>("MethodExport"))
            {
                for (var i = 0; i < lazyFunc.Metadata.Id.Length; i++)
                    if (lazyFunc.Metadata.Id[i].Equals(metaId))
                    {
                        // In a loop, the current implementation index is written into the caller's
                        // modParams, so GetActionParamsIndex inside the extension sees it. Only
                        // the delegate path does this.
                        if (isLoopContext && modParams != null)
                        {
                            var ap = new ActionParam { Name = "r_implementationindex", Value = implementationIndex };

                            if (modParams.ContainsKey("r_implementationindex"))
                            {
                                modParams["r_implementationindex"].Value = implementationIndex;
                            }
                            else
                            {
                                modParams.Add("r_implementationindex", ap);
                            }
                        }
                        if (initExtension)
                            InitializeForeignExtension(lazyFunc.Metadata.Category[i] + "/" + lazyFunc.Metadata.Subject[i]);
                        lazyFunc.Value(activity, modParams);
                        isAssigned = true;
                        break;
                    }
                if (isAssigned) break;
            }
            // False means no export carried metaId, so the caller can fall back to other handling.
            return isAssigned;
        }

        /// <summary>
        ///     Updates maybe already loaded extensions with new assemblies
        /// </summary>
        /// <param name="categoryAndSubject"></param>
        private void InitializeForeignExtension(string categoryAndSubject)
        {
            // Calls Initialize with the full category/subject on every extension whose own
            // category/subject is equal, or whose category is the argument's leading segment.
            // Example: "Checks/PDF" initialises entries "Checks/PDF" and "Checks/XML". An export
            // with several matching entries is initialised once per entry.
            foreach (var lazyFunc in Container.GetExports<IWorkflowExtension, IWorkflowExtensionMetadata>())
            {
                for (var i = 0; i < lazyFunc.Metadata.Id.Length; i++)
                    if ((lazyFunc.Metadata.Category[i] + "/" + lazyFunc.Metadata.Subject[i]).Equals(categoryAndSubject)
                        || categoryAndSubject.StartsWith(lazyFunc.Metadata.Category[i] + "/"))
                        ((IWorkflowExtension)lazyFunc.Value).Initialize(categoryAndSubject);
            }
            // Delegate exports taking a string under the "MethodExport" contract are called with
            // the same matching rule.
            foreach (
                var lazyFunc in
                    Container.GetExports<Action<string>, IWorkflowExtensionMetadata>("MethodExport"))
            {
                for (var i = 0; i < lazyFunc.Metadata.Id.Length; i++)
                    if ((lazyFunc.Metadata.Category[i] + "/" + lazyFunc.Metadata.Subject[i]).Equals(categoryAndSubject) ||
                        categoryAndSubject.StartsWith(lazyFunc.Metadata.Category[i] + "/"))
                        ((Action<string>)lazyFunc.Value)(categoryAndSubject);
            }
        }

        /// <summary>
        /// Without a job id, progress goes to the activity with -1 for both numeric values. With a
        /// job id, it is sent through the job management client as a semicolon-separated progress
        /// string containing the text.
        /// </summary>
        public void SetProgressText(IWorkflowActivity activity, string text, string jobId = null)
        {
            // The activity path returns at once, so no service client is created for local runs.
            if (string.IsNullOrEmpty(jobId))
            {
                activity.ReportProgress(text, -1, -1);
                return;
            }

            try
            {
                // Client creation and sending errors are only logged, so progress reporting never
                // stops the action.
                var client = GetJobManagementServicesClient();

                client.SetProgress(jobId, "-1.00 %;" + text + ";100;111");
            }
            catch (Exception ex)
            {
                Logger.Error("Could not create or close proxy for Workflow REST Service", ex);
            }
        }

        /// <summary>
        /// Forwards with an empty subject and no exception.
        /// </summary>
        public void HandleError(IWorkflowActivity activity, int implementationIndex, string saveSuccessTo, string saveErrorTo, bool reportError, string wrappedErrorText)
        {
            HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, "", wrappedErrorText, null);
        }

        /// <summary>
        ///     Subject and error text without an exception. The text is typed object so that a
        ///     literal null in that place still selects the form taking an Exception.
        /// </summary>
        public void HandleError(IWorkflowActivity activity, int implementationIndex, string saveSuccessTo, string saveErrorTo, bool reportError, string subject, object wrappedErrorText)
        {
            // Convert.ToString turns a null text into "", so such a call stores and logs empty
            // text without reporting a finding.
            HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, subject, Convert.ToString(wrappedErrorText), null);
        }

        public void HandleError(IWorkflowActivity activity, int implementationIndex, string saveSuccessTo, string saveErrorTo, bool reportError, string wrappedErrorText, Exception exc)
        {
            HandleError(activity, implementationIndex, saveSuccessTo, saveErrorTo, reportError, "", wrappedErrorText, exc);
        }

        /// <summary>
        /// Localizes the error text, stores it (with the exception message) in saveErrorTo, marks
        /// saveSuccessTo with "false", reports a finding when asked, and always logs. Example:
        /// wrapper W localizing to "File missing", exception "Access denied": the variable gets
        /// "File missing Access denied", the finding item is "W / Access denied", and the log says
        /// "File missing / Access denied".
        /// </summary>
        public void HandleError(IWorkflowActivity activity, int implementationIndex, string saveSuccessTo, string saveErrorTo, bool reportError, string subject, string wrappedErrorText, Exception exc)
        {
            // The wrapped text is kept for the finding item and the localized text is used for the
            // variable and the log.
            var errorText = _localization.L10NWrapper(wrappedErrorText);
            // The stored error joins text and exception message with a space, unlike the " / "
            // used for reports and logs.
            if (!string.IsNullOrEmpty(saveErrorTo))
            {
                var value = errorText;
                if (exc != null)
                {
                    value += " " + exc.Message;
                }

                SetVariable(saveErrorTo, value);
            }

            // The success flag is the string "false", matching the Finding overload with
            // saveSuccessTo.
            if (!string.IsNullOrEmpty(saveSuccessTo)) SetVariable(saveSuccessTo, "false");

            // With reportError set, the wrapped text is reported, or the bare exception message
            // when there is no text; with neither, nothing is reported.
            if (reportError)
            {
                if (!string.IsNullOrEmpty(wrappedErrorText))
                {
                    if (exc != null)
                        wrappedErrorText = wrappedErrorText + " / " + exc.Message;

                    if (exc != null)
                        errorText = errorText + " / " + exc.Message;

                    // The subject is passed without the override flag, so it shows only when the
                    // activity's own report subject resolves to empty. The default subject is a
                    // localizable "Error".
                    Finding(activity, implementationIndex, string.IsNullOrEmpty(subject) ? _localization.AddWrapperWithDefault("i18n_txt_rpt_error", "Error") : subject, false, new[] { wrappedErrorText });
                }
                else if (exc != null)
                    Finding(activity, implementationIndex, string.IsNullOrEmpty(subject) ? _localization.AddWrapperWithDefault("i18n_txt_rpt_error", "Error") : subject, false, new[] { exc.Message });
            }

            // Logging happens even when nothing was stored or reported, so every handled error
            // reaches the log.
            Logger.Error(errorText, exc);
        }

        /// <summary>
        /// Applies the XPathHelper template for id: {0} becomes parameter. A template of the form
        /// "...[xpath]X[file]F" also evaluates X in file F and returns the node's text. Unknown
        /// ids, a file that cannot be resolved and lookup errors all give back the parameter
        /// unchanged.
        /// </summary>
        private string ResolveXPathHelper(string id, string parameter, IWorkflowActivity activity = null)
        {
            // Without an id or a registered template, the value passes through untouched.
            if (string.IsNullOrEmpty(id))
                return parameter;
            if (!XPathHelper.ContainsKey(id))
                return parameter;

            var result = XPathHelper[id];
            var helpParam = parameter;
            // Example: template "Code {0}" with parameter "A1" gives "Code A1"; without the xpath
            // and file markers that is the result.
            result = result.Replace("{0}", helpParam);
            // The XPath is the text between "[xpath]" and the last "[file]"; the file is
            // everything after that last "[file]", and {0} has already been replaced in both.
            if (result.Contains("[xpath]") && result.Contains("[file]"))
            {
                var xpath = result.Substring(result.IndexOf("[xpath]") + 7);
                xpath = xpath.Substring(0, xpath.LastIndexOf("[file]"));
                var file = result.Substring(result.LastIndexOf("[file]") + 6);
                // File values shorter than ten characters are taken as backbone keys and resolved
                // without reporting a finding. That call is what makes the -1 index safe here.
                if (file.Length < 10)
                {
                    file = GetIndexFileFromBackboneKeyOrFile(activity, -1, file, false);
                }

                if (string.IsNullOrEmpty(file))
                {
                    return parameter;
                }
                try
                {
                    var xmlDoc = new XmlDocument();
                    xmlDoc = GetXmlDocument(file, false, activity);
                    var nsmgr = GetXmlNameSpaceManager(file, false);
                    try
                    {
                        // InnerText of the first matching node becomes the result; no match throws
                        // and falls back to the parameter.
                        result = xmlDoc.SelectSingleNode(xpath, nsmgr).InnerText;
                    }
                    catch (Exception exc)
                    {
                        result = parameter;
                        Logger.Error(xpath, exc);
                    }
                }
                catch
                {
                    result = parameter;
                }
            }
            return result;
        }

        /// <summary>
        /// Lets callers write info messages to this class's logger.
        /// </summary>
        public void LoggInfo(string text)
        {
            Logger.Info(text);
        }

        /// <summary>
        ///     Gets active Guid (from loop, if loop in loop, actual loop...)
        /// </summary>
        /// <param name="activity"></param>
        /// <returns></returns>
        public string GetActivityGUID(IWorkflowActivity activity)
        {
            // A module context activity takes priority, then an invoke-item context activity, then
            // the activity's own GUID. Findings raised inside nested module or item runs are
            // therefore filed under the context activity.
            if (!string.IsNullOrEmpty(_runtimeData.Get("r_module_context_activity", "")))
            {
                return _runtimeData.Get("r_module_context_activity", "");
            }

            // The invoke-item context is used only when no module context is set.
            if (!string.IsNullOrEmpty(_runtimeData.Get("r_invoke_item_context_activity", "")))
            {
                return _runtimeData.Get("r_invoke_item_context_activity", "");
            }

            return activity.GUID;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="listenerId">When null or empty a local reference will be used, otherwise a REST-Proxy will be created</param>
        /// <returns></returns>
        public IWorkflowEngineListener GetEngineListener(string listenerId)
        {
            // r_engine_listener_id names this engine's own listener; any other non-empty id gets a
            // REST proxy.
            var id = GetVariable<string>("r_engine_listener_id");
            if (!string.IsNullOrEmpty(listenerId) && id != listenerId)
            {
                Logger.Trace("A proxy engine listener was created with the listenerId: " + listenerId);
                return CreateListenerProxy(listenerId);
            }

            // An empty id, or this engine's own id, uses the local listener object, and a missing
            // one throws ArgumentException. A proxy from CreateListenerProxy can be null when
            // creation failed.
            var localObj = GetVariable<IWorkflowEngineListener>("r_local_engine_listener");

            if (localObj == null)
            {
                throw new ArgumentException("Local EngineListener was not found.");
            }

            Logger.Trace("A local engine listener was used with the listenerId: " + listenerId);
            return localObj;
        }

        /// <summary>
        /// Builds the endpoint by putting the listener id into the "engine_listener_endpoint" app
        /// setting template, or into the built-in default template when the setting is missing.
        /// Failures are logged and give null.
        /// </summary>
        public static WorkflowEngineListenerRestClient CreateListenerProxy(string listenerId)
        {
            try
            {
                // The template must contain {0}, which string.Format replaces with the listener
                // id.
                var baseuri = Config.GetAppSetting<string>("engine_listener_endpoint", "http://localhost:9300/{0}");
                baseuri = string.Format(baseuri, listenerId);

                return new WorkflowEngineListenerRestClient(InternalHttpClientFactory.CreateClient(), baseuri);
            }
            catch (Exception ex)
            {
                Logger.Error("Could not create proxy for WorkflowEngine (Listener)", ex);
            }

            return null;
        }

        /// <summary>
        /// A client stored in r_unit_test_job_management_client takes priority. Otherwise a client
        /// is created for the given user, or, when neither id nor name is given, for r_user_id (0
        /// when unset).
        /// </summary>
        public IJobManagementServicesClient GetJobManagementServicesClient(int? userId = null, string userName = "")
        {
            // The test hook is checked first, so nothing is resolved or created when it is set.
            var testInstance = GetVariable<IJobManagementServicesClient>("r_unit_test_job_management_client", null);
            if (testInstance != null)
                return testInstance;

            // An explicit user name without an id is passed on as it is; only the case with no
            // identity at all falls back to r_user_id.
            if (userId == null && string.IsNullOrEmpty(userName))
                userId = GetVariable<int>("r_user_id", 0);

            return FoundationClientHelper.Get<IJobManagementServicesClient>(_profileData, userId, userName);
        }
    }
}

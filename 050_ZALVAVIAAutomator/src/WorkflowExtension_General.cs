/*
 * Implements the workflow actions in the "General" category that work on variables: reading the
 * current date, measuring the gap between two dates, testing a value against a regular expression,
 * removing a variable, setting string, integer, double and XML values, listing variables, and
 * escaping text for use in a regex. Each action is exported to MEF under the "MethodExport"
 * contract, with metadata naming its category, subject, check and parameter list. Every action
 * first asks the Extension helper for an implementation index, reads that implementation's
 * ActionParameters, and resolves each named parameter against modParams. Results are then written
 * through Extension.SetVariable and reported through Extension.Finding or Extension.HandleError.
 * Variables live in two injected stores, runtime data and profile data, which RemoveVariable and
 * GetVariables both consult.
 */
using Common.Logging;
using ZALVAVIA.Automator.Globals;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using TimeZoneConverter;

namespace ZALVAVIA.Automator
{  
    public partial class WorkflowExtension_General
    {
        #region A-injections
        /// <summary>
        /// MEF fills [Import] fields when the part is composed, and they stay null until then, so
        /// the actions that read _profileData or _runtimeData depend on composition having run
        /// first.
        /// </summary>
        [Import]
        private System.ComponentModel.Composition.Hosting.CompositionContainer _myCC;

        /// <summary>
        /// Profile-level store. RemoveVariable checks its Settings dictionary before the runtime
        /// store, and GetVariables lists its variables after the runtime ones.
        /// </summary>
        [Import]
        private IProfileData _profileData;

        /// <summary>
        /// Runtime variable store. Removal from GetVariables() is done while holding its ThisLock
        /// object, and it is the first store that GetVariables reports.
        /// </summary>
        [Import]
        private IWorkflowRuntimeData _runtimeData;

        [Import]
        private ILicenseData _licenseData;

        /// <summary>
        /// Windows P/Invoke into shlwapi; the native function reports whether a path string denotes
        /// a network resource, and its BOOL result is marshalled to bool.
        /// </summary>
        [DllImport("shlwapi.dll", EntryPoint = "PathIsNetworkPath")]
        private static extern bool PathIsNetworkPath(string pszPath);

        /// <summary>
        /// Single helper per instance through which every action resolves parameters, writes
        /// variables, raises findings and handles errors.
        /// </summary>
        private ZALVAVIA.Automator.Globals.Extension Extension = new ZALVAVIA.Automator.Globals.Extension();

        /// <summary>
        /// Static, so one dictionary is shared by every instance of this class.
        /// </summary>
        private static Dictionary<string, int> _maxFileSize = new Dictionary<string, int>();

        //general
        private const string P_PATH = "path";
        /// <summary>
        /// Parameter keys as they appear in ActionParameters. The actions below use some of them
        /// and write other keys as string literals, so a renamed key must be changed both here and
        /// in the matching attribute Parameters list.
        /// </summary>
        private const string P_FILE = "file";
        private const string P_FILTER = "filter";
        private const string P_CHECK_MODE = "check_mode";
        private const string P_CHECK_TYPE = "check_type";
        private const string P_SYNTAX = "syntax";
        private const string P_SAVE_RESULT_TO = "save_result_to";
        private const string P_SAVE_SUCCESS_TO = "save_success_to";
        private const string P_SAVE_ERROR_TO = "save_error_to";
        private const string P_REPORT_ERROR = "report_error";
        private const string P_REPORT_FINDING = "report_finding";
        private const string P_FINDING_TEXT = "finding_text";

        private const string P_HIDE_FINDINGS = "hide_findings";
        private const string P_SAVE_TO_FILE = "save_to_file";
        private const string P_SAVE_TO_VARIABLE = "save_to_variable";
        private const string P_TEXT = "text";
        private const string P_ENCODING = "encoding";
        private const string P_OVERWRITE_EXISTING_FOLDER = "overwrite_existing_folder";
        private const string P_DATABASE_SUBJECT_CODE = "database_subject_code";
        private const string P_DATABASE_ITEM_ID = "database_item_id";
        private const string P_DATABASE_ITEM_TYPE = "database_item_type";

        /// <summary>
        /// Used as both Category and LicKey on every export in this file.
        /// </summary>
        private const string CATEGORY = "General";
        private const string SUBJECT_FILES_AND_FOLDERS = "Files and folders";
        #endregion


        /// <summary>
        /// Computes the current local time, optionally converted to time_zone and shifted by whole
        /// add_days, add_hours, add_minutes and add_seconds, and stores it formatted in variable.
        /// The shifts are applied in that order to the converted time. For example, at 23:30 with
        /// add_hours "2", the result falls on the following day, so with the format yyyy-MM-dd the
        /// stored day advances by one.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{9751DF14-96D8-4FD6-8B45-CCAA442D0867}",
            Category = CATEGORY,
            Subject = "Variable",
            Check = "Get Date",
            Parameters = "variable,add_days,add_hours,add_minutes,add_seconds,format,time_zone,save_error_to,save_success_to,report_error",
            LicKey = CATEGORY

        )]
        public void GetDate(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // n selects which implementation's ActionParameters are read. The same n is passed to
            // HandleError and Finding so that reports refer to that implementation; every action
            // below follows this pattern.
            int n = Extension.GetActionParamsIndex(activity, modParams);
            var ActionParameters = activity.Implementations[n].ActionParameters;

            // Trimmed, because this is the name the result is written under.
            var variable = Extension.GetParamResolved("variable", ActionParameters, modParams).Trim();
            var addDaysStr = Extension.GetParamResolved("add_days", ActionParameters, modParams, false, "0");
            var addHoursStr = Extension.GetParamResolved("add_hours", ActionParameters, modParams, false, "0");
            var addMinutesStr = Extension.GetParamResolved("add_minutes", ActionParameters, modParams, false, "0");
            var addSecondsStr = Extension.GetParamResolved("add_seconds", ActionParameters, modParams, false, "0");
            var format = Extension.GetParamResolved("format", ActionParameters, modParams, false, "yyyy-MM-dd");
            var timeZone = Extension.GetParamResolved("time_zone", ActionParameters, modParams, false, "");
            var saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, ActionParameters, modParams, true);
            var saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, ActionParameters, modParams, true);
            var reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, ActionParameters, modParams, true, "false"));

            // The success flag is preset to "true" and the error text cleared before any work; if
            // nothing throws they stay that way, and on an exception HandleError receives both
            // names so the failure can be recorded.
            if (!String.IsNullOrEmpty(saveSuccessTo))
                Extension.SetVariable(saveSuccessTo, "true");
            if (!String.IsNullOrEmpty(saveErrorTo))
                Extension.SetVariable(saveErrorTo, "");

            try
            {
                // An empty format falls back to the extension's default pattern. Note that the
                // format is used as a .NET custom format string.
                if (string.IsNullOrEmpty(format))
                {
                    format = Extension.GetDefaultDateTimeFormat();
                }

                // DateTime.Now has Kind Local, so ConvertTime converts from the machine's zone
                // into the requested one. A zone name that cannot be resolved throws here and is
                // handled by the catch below.
                DateTime dt = DateTime.Now;
                if (!string.IsNullOrEmpty(timeZone))
                {
                    dt = TimeZoneInfo.ConvertTime(dt, GetTimeZoneInfo(timeZone));
                }

                // A value that is not an integer, including one that overflows Int32 or uses a
                // decimal point like "1.5", becomes 0; negative values move the time backwards.
                if (!Int32.TryParse(addDaysStr, out int addDays)) addDays = 0;
                if (!Int32.TryParse(addHoursStr, out int addHours)) addHours = 0;
                if (!Int32.TryParse(addMinutesStr, out int addMinutes)) addMinutes = 0;
                if (!Int32.TryParse(addSecondsStr, out int addSeconds)) addSeconds = 0;
                // The format is spliced into a composite item "{0:...}", so it is applied as a
                // .NET custom pattern under the current culture; for example "HH:mm" yields text
                // such as 14:05.
                Extension.SetVariable(variable, string.Format("{0:" + format + "}", dt.AddDays(addDays).AddHours(addHours).AddMinutes(addMinutes).AddSeconds(addSeconds)));

            }
            catch (Exception ex)
            {
                // Clears the target so later steps do not see a value left from an earlier run.
                Extension.HandleError(activity, n, saveSuccessTo, saveErrorTo, reportError, "", ex);
                Extension.SetVariable(variable, "");
            }
        }

        /// <summary>
        /// Parses date1 and date2 with the same exact format and stores date2 minus date1 in the
        /// unit chosen by result_time_unit. Empty or "s", "m", "h" and "d" give totals with
        /// fractions, while "sp", "mp", "hp" and "dp" give only that component of the span. Example
        /// with format "HH:mm", date1 "10:00" and date2 "11:30": "m" gives 90, "h" gives 1.5, "mp"
        /// gives 30 and "hp" gives 1. The result is negative when date2 is earlier.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{87612D83-B255-4D32-B39E-F910EF1E1D30}",
            Category = CATEGORY,
            Subject = "Variable",
            Check = "Get Date/Time Difference",
            Parameters = "date1,date2,save_result_to,format,save_error_to,save_success_to,report_error,result_time_unit,culture",
            LicKey = CATEGORY

        )]
        public void DateDiff(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int n = Extension.GetActionParamsIndex(activity, modParams);
            var ActionParameters = activity.Implementations[n].ActionParameters;

            var date1 = Extension.GetParamResolved("date1", ActionParameters, modParams).Trim();
            var date2 = Extension.GetParamResolved("date2", ActionParameters, modParams).Trim();
            // When this is empty, the dates are still parsed, so parse errors are still reported,
            // but nothing is stored.
            var saveTo = Extension.GetParamResolved(P_SAVE_RESULT_TO, ActionParameters, modParams, false);
            var format = Extension.GetParamResolved("format", ActionParameters, modParams, false, "yyyy-MM-dd");
            string resultTimeUnit = Extension.GetParamResolved("result_time_unit", ActionParameters, modParams, false, "");
            var saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, ActionParameters, modParams, true);
            var saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, ActionParameters, modParams, true);
            var reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, ActionParameters, modParams, true, "false"));
            var culture = Extension.GetParamResolved("culture", ActionParameters, modParams, false, "en-US");

            if (!String.IsNullOrEmpty(saveSuccessTo))
                Extension.SetVariable(saveSuccessTo, "true");
            if (!String.IsNullOrEmpty(saveErrorTo))
                Extension.SetVariable(saveErrorTo, "");

            try
            {
                if (string.IsNullOrEmpty(format))
                {
                    format = Extension.GetDefaultDateTimeFormat();
                }
                // An empty culture falls back to en-US; an unknown culture name throws inside the
                // try and goes to HandleError.
                if (string.IsNullOrEmpty(culture)) culture = "en-US";
                CultureInfo ci = new CultureInfo(culture);

                // ParseExact requires the whole string to match the format. Parsing uses the
                // invariant culture; the culture parameter only shapes how the number is written
                // below.
                DateTime start = DateTime.ParseExact(date1, format, System.Globalization.CultureInfo.InvariantCulture);
                DateTime end = DateTime.ParseExact(date2, format, System.Globalization.CultureInfo.InvariantCulture);

                // The TimeSpan is negative when date2 is earlier than date1, and the values stored
                // below carry that sign.
                var ts = end - start;

                if (!string.IsNullOrEmpty(saveTo))
                {
                    // A unit outside both chains, for example "x", matches no branch, so saveTo is
                    // left untouched. The two chains test disjoint strings, so at most one branch
                    // writes.
                    if (string.IsNullOrEmpty(resultTimeUnit) || resultTimeUnit.Equals("s"))
                    {
                        // Formatting with ci makes the decimal separator follow culture; for
                        // example 1.5 hours is written as "1,5" under de-DE.
                        Extension.SetVariable(saveTo, ts.TotalSeconds.ToString(ci));
                    }
                    else if (resultTimeUnit.Equals("m"))
                    {
                        Extension.SetVariable(saveTo, ts.TotalMinutes.ToString(ci));
                    }
                    else if (resultTimeUnit.Equals("h"))
                    {
                        Extension.SetVariable(saveTo, ts.TotalHours.ToString(ci));
                    }
                    else if (resultTimeUnit.Equals("d"))
                    {
                        Extension.SetVariable(saveTo, ts.TotalDays.ToString(ci));
                    }


                    // These are TimeSpan components rather than totals: for 90 seconds, "sp" gives
                    // 30 and "mp" gives 1, and "dp" gives whole days only.
                    if (resultTimeUnit.Equals("sp"))
                    {
                        Extension.SetVariable(saveTo, ts.Seconds.ToString(ci));
                    }
                    else if (resultTimeUnit.Equals("mp"))
                    {
                        Extension.SetVariable(saveTo, ts.Minutes.ToString(ci));
                    }
                    else if (resultTimeUnit.Equals("hp"))
                    {
                        Extension.SetVariable(saveTo, ts.Hours.ToString(ci));
                    }
                    else if (resultTimeUnit.Equals("dp"))
                    {
                        Extension.SetVariable(saveTo, ts.Days.ToString(ci));
                    }



                }
            }
            catch (Exception ex)
            {
                Extension.HandleError(activity, n, saveSuccessTo, saveErrorTo, reportError, "", ex);
            }
        }

        /// <summary>
        /// Tests a variable's value against value_regex, writes True or False to save_success_to
        /// using bool.TrueString and bool.FalseString, optionally raises a finding, and stores the
        /// first match in save_match_to. report_match decides whether a match is reported and how
        /// detailed a mismatch report is; neither is reported unless report_finding is true.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{21587436-B58E-44DE-86C9-9C92C3012655}",
            Category = CATEGORY,
            Subject = "Variable",
            Check = "Check Value",
            Parameters = "variable,value_regex,save_match_to,save_success_to,report_finding,report_match",
            LicKey = CATEGORY

        )]
        public void CheckVariable(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int n = Extension.GetActionParamsIndex(activity, modParams);
            var ActionParameters = activity.Implementations[n].ActionParameters;

            // This is the value being tested, as resolved from the parameter, not a variable name.
            var variable = Extension.GetParamResolved("variable", ActionParameters, modParams);
            var regex = Extension.GetParamResolved("value_regex", ActionParameters, modParams, true);
            var saveMatchTo = Extension.GetParamResolved("save_match_to", ActionParameters, modParams, false).Trim();
            var saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, ActionParameters, modParams, false).Trim();
            var reportFinding = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_FINDING, ActionParameters, modParams, true, "false"));
            var reportMatch = Extension.GetParamResolved("report_match", ActionParameters, modParams, true, "true");
            // An empty report_match counts as true.
            if (string.IsNullOrEmpty(reportMatch)) reportMatch = "true";
            var reportMatchMode = Misc.BoolFromString(reportMatch);

            // In test mode the method returns before building the regex, so no variables are
            // written and no findings are raised.
            if (activity.IsTest) return;

            // Built with default options, so matching is case-sensitive here, unlike the actions
            // below. An invalid pattern throws, and this method does not catch it.
            Regex re = new Regex(regex);
            if (!re.IsMatch(variable))
            {
                if (reportFinding)
                {
                    // With report_match on, the mismatch finding shows the expected pattern and
                    // the actual value; with it off, a different message shows only the pattern.
                    if (reportMatchMode)
                        Extension.Finding(activity, n, I18N.AddWrapper("i18n_txt_rpt_general_variable_mismatch1"), false,
                            I18N.AddWrapper("i18n_txt_rpt_general_expected") + Misc.GetReportStringFromRegex(regex) + " / " + I18N.AddWrapper("i18n_txt_rpt_general_actual") + variable);
                    else
                        Extension.Finding(activity, n, I18N.AddWrapper("i18n_txt_rpt_general_variable_mismatch2"), false, Misc.GetReportStringFromRegex(regex));
                }
                if (!String.IsNullOrEmpty(saveSuccessTo))
                    Extension.SetVariable(saveSuccessTo, bool.FalseString);

            }
            else
            {
                if (!String.IsNullOrEmpty(saveSuccessTo))
                    Extension.SetVariable(saveSuccessTo, bool.TrueString);
                // A successful match is reported only when both report_match and report_finding
                // are true; the finding shows the matched text.
                if (reportMatchMode && reportFinding) Extension.Finding(activity, n, I18N.AddWrapper("i18n_txt_rpt_general_variable_match"), false, re.Match(variable).ToString());
            }

            // Written whether or not the test passed; Match.ToString returns "" for a failed
            // match, so a mismatch clears the target.
            if (!String.IsNullOrEmpty(saveMatchTo))
            {
                Extension.SetVariable(saveMatchTo, re.Match(variable).ToString());
            }

        }

        /// <summary>
        /// Deletes a variable by name. A name found in the profile settings is removed there and
        /// the method returns, so a copy of the same name in the runtime store is kept. Otherwise
        /// the name is removed from the runtime variables, and any exception is only written to the
        /// console.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{A97E81E4-4571-426C-9024-0CBAF48483A8}",
            Category = CATEGORY,
            Subject = "Variable",
            Check = "Remove Variable",
            Parameters = "variable",
            LicKey = CATEGORY

        )]
        public void RemoveVariable(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int n = Extension.GetActionParamsIndex(activity, modParams);
            var ActionParameters = activity.Implementations[n].ActionParameters;

            var variable = Extension.GetParamResolved("variable", ActionParameters, modParams);

            if (_profileData.Settings.ContainsKey(variable))
            {
                _profileData.Settings.Remove(variable);
                return;
            }
            else
            {
                try
                {
                    // Taking ThisLock serialises this removal with other code that locks the same
                    // object around the runtime variables.
                    lock (_runtimeData.ThisLock) _runtimeData.GetVariables().Remove(variable);
                }
                catch (Exception ex)
                {
                    Console.Write(ex.Message);
                }
            }
        }

        /// <summary>
        /// Builds a string through fixed steps and writes it to one or more variables: trim, regex
        /// extraction of the first match or all matches joined, replace, prefix and suffix, then
        /// case change. Because case change comes last, the prefix is re-cased too. Example: value
        /// " ab12cd34 " with trim, regex "\d+", match_all true, match_all_concat "-", prefix "N:"
        /// and case_mode "to_lower" gives "n:12-34".
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{F17195AD-44F0-4B71-B1F9-4ED579C79877}",
            Category = CATEGORY,
            Subject = "Variable",
            Check = "Set Value",
            Parameters = "variable,value,regex,replace_this,replace_with,prefix,suffix,report_result,match_all,match_all_concat,regex_case_sensitive_mode,case_mode,replace_ignore_case,trim",
            LicKey = CATEGORY

        )]
        public void SetVariable(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int n = Extension.GetActionParamsIndex(activity, modParams);
            var ActionParameters = activity.Implementations[n].ActionParameters;

            // May hold several target names separated by variable_separator, which defaults to
            // ",".
            string valueName = Extension.GetParamResolved("variable", ActionParameters, modParams);
            string variableSeparator = Extension.GetParamResolved("variable_separator", ActionParameters, modParams, false, ",");
            string valueValue = Extension.GetParamResolved("value", ActionParameters, modParams);
            string valueRegEx = Extension.GetParamResolved("regex", ActionParameters, modParams);
            string replaceThis = Extension.GetParamResolved("replace_this", ActionParameters, modParams, false, "");
            string replaceWith = Extension.GetParamResolved("replace_with", ActionParameters, modParams, false, "");
            string suffix = Extension.GetParamResolved("suffix", ActionParameters, modParams, false, "");
            string prefix = Extension.GetParamResolved("prefix", ActionParameters, modParams, false, "");
            var reportResultMode = Misc.BoolFromString(Extension.GetParamResolved("report_result", ActionParameters, modParams, true, "false"));
            var matchAll = Misc.BoolFromString(Extension.GetParamResolved("match_all", ActionParameters, modParams, true, "false"));
            string matchAllConcat = Extension.GetParamResolved("match_all_concat", ActionParameters, modParams, false, "");
            var regexCaseSensitiveMode = Misc.BoolFromString(Extension.GetParamResolved("regex_case_sensitive_mode", ActionParameters, modParams, true, "false"));
            var replaceIgnoreCase = Misc.BoolFromString(Extension.GetParamResolved("replace_ignore_case", ActionParameters, modParams, true, "false"));
            string caseMode = Extension.GetParamResolved("case_mode", ActionParameters, modParams, true, "");
            var trim = Misc.BoolFromString(Extension.GetParamResolved("trim", ActionParameters, modParams, true, "false"));

            // A blank or whitespace name only logs an error; nothing is written.
            if (string.IsNullOrEmpty(valueName.Trim()))
            {
                Logger.Error("Missing variable to assign the value");
                return;
            }

            foreach (var kvp in ActionParameters)
            {
                var k = kvp.Key;
                if (k.StartsWith("*"))
                {

                    var patternName = Extension.GetParamResolved(k, ActionParameters, modParams, false, "");
                }
            }

            // An empty join string falls back to ",".
            if (string.IsNullOrEmpty(matchAllConcat)) matchAllConcat = ",";

            if (trim) valueValue = valueValue.Trim();

            // run regular expression check
            if (!String.IsNullOrEmpty(valueRegEx))
            {
                // Matching ignores case unless regex_case_sensitive_mode is true. A pattern that
                // does not match yields "", so only prefix and suffix remain in the stored value.
                if (!matchAll)
                {
                    valueValue = Regex.Match(valueValue, valueRegEx, regexCaseSensitiveMode ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase).ToString();
                }
                else
                {
                    var tempValueHolder = "";
                    foreach (Match match in Regex.Matches(valueValue, valueRegEx, regexCaseSensitiveMode ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    {
                        // The test is on the text built so far, so zero-length matches at the
                        // start add nothing and the next real match is still added without a
                        // separator.
                        tempValueHolder += string.IsNullOrEmpty(tempValueHolder) ? match.ToString() : matchAllConcat + match.ToString();
                    }
                    valueValue = tempValueHolder;
                }
            }

            if (!string.IsNullOrEmpty(replaceThis))
            {
                if (replaceIgnoreCase)
                {
                    // Replaces every occurrence, comparing under the current culture while
                    // ignoring case; an empty replace_with deletes the occurrences.
                    valueValue = valueValue.Replace(replaceThis, replaceWith, StringComparison.CurrentCultureIgnoreCase);
                }
                else
                {
                    valueValue = valueValue.Replace(replaceThis, replaceWith);
                }
            }

            if (!string.IsNullOrEmpty(prefix)) valueValue = prefix + valueValue;
            if (!string.IsNullOrEmpty(suffix)) valueValue += suffix;

            // case_mode is compared ignoring case; any other value leaves the case unchanged.
            // ToUpper and ToLower use the current culture.
            if (caseMode.Equals("to_upper", StringComparison.InvariantCultureIgnoreCase)) valueValue = valueValue.ToUpper();
            if (caseMode.Equals("to_lower", StringComparison.InvariantCultureIgnoreCase)) valueValue = valueValue.ToLower();

            if (string.IsNullOrEmpty(variableSeparator)) variableSeparator = ",";
            // RemoveEmptyEntries drops blank entries, so "a,,b" writes to a and b; each name is
            // trimmed and every name receives the same value.
            foreach (string valueNameValue in valueName.Split(new[] { variableSeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                Extension.SetVariable(valueNameValue.Trim(), valueValue);
            }

            // check if generating a report
            if (reportResultMode) Extension.Finding(activity, n, "", false, valueValue);
        }

        /// <summary>
        /// Takes the first regex match of value, converts it to Int32, optionally applies a
        /// modificator of the form TYPE:number, and stores the integer under each listed name.
        /// Example: value "10" with "ADD:5" gives 15, and with "DIV:3" gives 3 because integer
        /// division truncates. Any failure, such as non-numeric input, is only logged, and nothing
        /// is stored.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{C7364E2E-0B84-4C2D-A303-FDD135A9CA17}",
            Category = CATEGORY,
            Subject = "Variable",
            Check = "Set Value, Integer",
            Parameters = "variable,value,regex,modificator,report_result,regex_case_sensitive_mode",
            LicKey = CATEGORY

        )]
        public void SetVariableInteger(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int n = Extension.GetActionParamsIndex(activity, modParams);
            var ActionParameters = activity.Implementations[n].ActionParameters;

            string variableName = Extension.GetParamResolved("variable", ActionParameters, modParams);
            string variableSeparator = Extension.GetParamResolved("variable_separator", ActionParameters, modParams, false, ",");
            string variableValue = Extension.GetParamResolved("value", ActionParameters, modParams);
            string valueRegEx = Extension.GetParamResolved("regex", ActionParameters, modParams);
            string modificator = Extension.GetParamResolved("modificator", ActionParameters, modParams, false, "");
            var reportResultMode = Misc.BoolFromString(Extension.GetParamResolved("report_result", ActionParameters, modParams, true, "false"));

            var regexCaseSensitiveMode = Misc.BoolFromString(Extension.GetParamResolved("regex_case_sensitive_mode", ActionParameters, modParams, true, "false"));

            // run regular expression check
            if (!String.IsNullOrEmpty(valueRegEx))
            {
                variableValue = Regex.Match(variableValue, valueRegEx, regexCaseSensitiveMode ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase).ToString();
            }
            try
            {
                var retVal = Convert.ToInt32(variableValue);

                if (!String.IsNullOrEmpty(modificator))
                {
                    int valueToHandle = 0;
                    try
                    {
                        // With no ":", IndexOf returns -1, so the whole modificator is parsed;
                        // "ADD5" then fails to parse and the amount stays 0.
                        valueToHandle = Convert.ToInt32(modificator.Substring(modificator.IndexOf(":") + 1));
                    }
                    catch
                    {
                        // ignored
                    }

                    // The type is the first three characters, compared case-sensitively: "add:5"
                    // matches no case and leaves the value unchanged. A modificator shorter than
                    // three characters throws here, which the outer catch logs.
                    var modificatorType = modificator.Substring(0, 3);
                    switch (modificatorType)
                    {
                        case "ADD":
                            retVal = retVal + valueToHandle;
                            break;
                        case "SUB":
                            retVal = retVal - valueToHandle;
                            break;
                        case "MUL":
                            retVal = retVal * valueToHandle;
                            break;
                        case "DIV":
                            // When the amount is 0, for example from an unparseable "DIV:x", this
                            // throws DivideByZeroException, which is caught and logged below.
                            retVal = retVal / valueToHandle;
                            break;
                    }
                }

                if (string.IsNullOrEmpty(variableSeparator)) variableSeparator = ",";
                foreach (string valueNameValue in variableName.Split(new[] { variableSeparator }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Written as an int, once to each trimmed, non-empty name.
                    Extension.SetVariable(valueNameValue.Trim(), retVal);
                }

                // check if generating a report
                if (reportResultMode) Extension.Finding(activity, n, "", false, retVal.ToString());
            }
            catch (Exception ex)
            {
                // Errors are only logged; unlike GetDate, no success or error variables are set
                // and the targets keep their previous values.
                Logger.Error(ex.Message, ex);
                // Common.Logging calls the callback only when Info logging is enabled, so the
                // message is formatted only then.
                Logger.Info(handler => handler("Error setting integer variable {0} from {1} or  applying {2}", variableName, variableValue, modificator));
            }
        }

        /// <summary>
        /// Works like the integer version, but value and the modificator amount are both parsed as
        /// doubles using culture, which defaults to en-US. Culture matters: "1,5" is 1.5 under
        /// de-DE, but under en-US the comma is read as a group separator and the value becomes 15.
        /// The finding text uses retVal.ToString() with the current culture rather than this
        /// parameter.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{D32A3089-0FEB-4607-99EF-79BC4CAF8D47}",
            Category = CATEGORY,
            Subject = "Variable",
            Check = "Set Value, Double",
            Parameters = "variable,value,regex,modificator,report_result,culture,regex_case_sensitive_mode",
            LicKey = CATEGORY

        )]
        public void SetVariableDouble(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int n = Extension.GetActionParamsIndex(activity, modParams);
            var ActionParameters = activity.Implementations[n].ActionParameters;

            string variableName = Extension.GetParamResolved("variable", ActionParameters, modParams);
            string variableSeparator = Extension.GetParamResolved("variable_separator", ActionParameters, modParams, false, ",");
            string variableValue = Extension.GetParamResolved("value", ActionParameters, modParams);
            string valueRegEx = Extension.GetParamResolved("regex", ActionParameters, modParams);
            string modificator = Extension.GetParamResolved("modificator", ActionParameters, modParams, false, "");
            string culture = Extension.GetParamResolved("culture", ActionParameters, modParams, false, "en-US");
            var reportResultMode = Misc.BoolFromString(Extension.GetParamResolved("report_result", ActionParameters, modParams, true, "false"));

            var regexCaseSensitiveMode = Misc.BoolFromString(Extension.GetParamResolved("regex_case_sensitive_mode", ActionParameters, modParams, true, "false"));

            // run regular expression check
            if (!String.IsNullOrEmpty(valueRegEx))
            {
                variableValue = Regex.Match(variableValue, valueRegEx, regexCaseSensitiveMode ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase).ToString();
            }

            // An empty culture falls back to en-US; an unknown name throws inside the try and is
            // logged.
            if (string.IsNullOrEmpty(culture)) culture = "en-US";

            try
            {
                var retVal = Convert.ToDouble(variableValue, new CultureInfo(culture));

                if (!String.IsNullOrEmpty(modificator))
                {
                    double valueToHandle = 0;
                    try
                    {
                        // The same ":" rule as in the integer version; a number that cannot be
                        // parsed in this culture leaves the amount at 0.
                        valueToHandle = Convert.ToDouble(modificator.Substring(modificator.IndexOf(":") + 1), new CultureInfo(culture));
                    }
                    catch
                    {
                        // ignored
                    }
                    var modificatorType = modificator.Substring(0, 3);
                    switch (modificatorType)
                    {
                        case "ADD":
                            retVal = retVal + valueToHandle;
                            break;
                        case "SUB":
                            retVal = retVal - valueToHandle;
                            break;
                        case "MUL":
                            retVal = retVal * valueToHandle;
                            break;
                        case "DIV":
                            // Double division does not throw: a zero amount gives positive or
                            // negative infinity, or NaN for 0/0, and that value is stored.
                            retVal = retVal / valueToHandle;
                            break;
                    }
                }

                if (string.IsNullOrEmpty(variableSeparator)) variableSeparator = ",";
                foreach (string valueNameValue in variableName.Split(new[] { variableSeparator }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Stored as a double under each trimmed, non-empty name.
                    Extension.SetVariable(valueNameValue.Trim(), retVal);
                }

                // check if generating a report
                if (reportResultMode) Extension.Finding(activity, n, "", false, retVal.ToString());
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                Logger.Info(handler => handler("Error setting integer variable {0} from {1} or  applying {2}", variableName, variableValue, modificator));
            }
        }

        /// <summary>
        /// For each listed name, stores value under the name with "_" appended, then sets the name
        /// itself to the string of that suffixed name. For example, variable "cfg" ends with "cfg_"
        /// holding the value and "cfg" holding the text "cfg_". The value is written before the
        /// reference to it.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{79855043-4752-4E6C-A6FB-26436F37122C}",
            Category = CATEGORY,
            Subject = "Variable",
            Check = "Set Value, XML",
            Parameters = "variable,value",
            LicKey = CATEGORY

        )]
        public void SetVariableXML(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int n = Extension.GetActionParamsIndex(activity, modParams);
            var ActionParameters = activity.Implementations[n].ActionParameters;


            var valueName = Extension.GetParamResolved("variable", ActionParameters, modParams);
            string variableSeparator = Extension.GetParamResolved("variable_separator", ActionParameters, modParams, false, ",");
            string valueValue = Extension.GetParamResolved("value", ActionParameters, modParams);

            if (string.IsNullOrEmpty(variableSeparator)) variableSeparator = ",";
            foreach (string valueNameValue in valueName.Split(new[] { variableSeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                Extension.SetVariable(valueNameValue.Trim() + "_", valueValue);
                Extension.SetVariable(valueNameValue.Trim(), valueNameValue.Trim() + "_");
            }
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{3F4821DD-89F4-458F-8687-0D406F838C72}",
            Category = CATEGORY,
            Subject = "Variable",
            Check = "List Variables",
            Parameters = "filter,save_to_file,save_to_var,hide_findings",
            LicKey = CATEGORY

        )]
        public void GetVariables(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int n = Extension.GetActionParamsIndex(activity, modParams);
            var ActionParameters = activity.Implementations[n].ActionParameters;

            // These four keys are resolved with their defaults; save_to_var is read under its
            // literal name.
            var filter = Extension.GetParamResolved(P_FILTER, ActionParameters, modParams, false, string.Empty);
            var saveToVar = Extension.GetParamResolved("save_to_var", ActionParameters, modParams, false, string.Empty);
            var saveToFile = Extension.GetParamResolved(P_SAVE_TO_FILE, ActionParameters, modParams, false, string.Empty);
            var hideFindings = Misc.BoolFromString(Extension.GetParamResolved(P_HIDE_FINDINGS, ActionParameters, modParams, false, "false"));

            // Secret masking is switched off only by the include_secrets_in_log setting.
            bool includeSecret = Misc.BoolFromString(Config.GetAppSetting<string>("include_secrets_in_log", "false"));

            string[] secretVariablePrefixes = includeSecret ? new string[0] : Config.GetAppSetting("secret_variable_prefixes", string.Empty)
                                                            .Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            // Comma-separated names from jobhandler_svc_persistence_exclude_list, with empty
            // entries dropped, passed to both the findings and the save step.
            string[] persistenceExc = Config.GetAppSetting("jobhandler_svc_persistence_exclude_list","")
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToArray();

            // Runtime variables are reported before profile variables; hide_findings skips both.
            // Exceptions from these calls are outside the try below.
            if (!hideFindings)
            {
                CreateFindingsForVariables(activity, n, _runtimeData.GetVariables(), filter, includeSecret, secretVariablePrefixes, persistenceExc);
                CreateFindingsForVariables(activity, n, _profileData.GetVariables(), filter, includeSecret, secretVariablePrefixes, persistenceExc);
            }

            try
            {
                // Saving runs only when a file path or a target variable is given. Failures go to
                // HandleError with no success or error variable names, and are reported only when
                // findings are not hidden.
                if (!String.IsNullOrEmpty(saveToFile) || !string.IsNullOrEmpty(saveToVar))
                {
                    SaveVariables(saveToFile, saveToVar, filter, includeSecret, secretVariablePrefixes, persistenceExc);
                }
            }
            catch (Exception ex)
            {
                Extension.HandleError(activity, n, "", "", !hideFindings, "", ex);
            }
        }

        /// <summary>
        /// Escapes each character of value that appears in the escape set by putting a backslash
        /// before it, then stores the result in variable. With the default set, "(1+2)" becomes
        /// "\(1\+2\)". The replace parameter substitutes its own set for the default set.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{82318FDB-0F10-4511-8539-7FFD1DBC0655}",
            Category = CATEGORY,
            Subject = "Variable",
            Check = "Convert String to Regex",
            Parameters = "variable,value,replace",
            LicKey = CATEGORY

        )]
        public void ConvertStringToRegex(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int n = Extension.GetActionParamsIndex(activity, modParams);
            var ActionParameters = activity.Implementations[n].ActionParameters;

            var variable = Extension.GetParamResolved("variable", ActionParameters, modParams);
            var value = Extension.GetParamResolved("value", ActionParameters, modParams);
            var replace = Extension.GetParamResolved("replace", ActionParameters, modParams, false, "");

            // A blank or whitespace name only logs an error; nothing is written.
            if (string.IsNullOrEmpty(variable.Trim()))
            {
                Logger.Error("Missing variable to assign the value");
                return;
            }
            
            // Backslash comes first so that backslashes inserted for later characters are not
            // escaped again; a custom set that lists "\" after other characters doubles those
            // inserted backslashes.
            var escapeChars = @"\/|+*^$()[]{}?";
            if (!string.IsNullOrEmpty(replace)) escapeChars = replace;


            // escape characters for regex
            for (int i = 0; i < escapeChars.Length; i++)
            {
                value = value.Replace(escapeChars[i].ToString(), @"\" +  escapeChars[i].ToString());
            }

            // Written under a single trimmed name; unlike the setters above, the name is not split
            // on a separator.
            Extension.SetVariable(variable.Trim(), value);

        }


    }
}

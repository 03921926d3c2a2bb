/*
 * Runs an external PowerShell script file as a workflow rule and turns the XML it prints into
 * report findings, info entries and hyperlinks. Initialize("Powershell") must come before Run,
 * because it creates the Extension helper that Run uses for every parameter lookup, variable write
 * and finding. Run resolves the rule's parameters and builds a powershell.exe command line. It
 * then starts the process and reads standard output, plus standard error when an error variable is
 * named, on thread-pool threads. If the process exits within the timeout, the collected output is
 * parsed as XML; bad output or a timeout becomes an error finding and an error-variable value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Common.Logging;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.Automator.Models;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Bundles the inputs for running one script: the activity, its implementation index, script
    /// text, named parameters, where to store result XML, success and error text, and the reporting
    /// and inline flags. The constructor copies each argument into the matching field with no
    /// checks.
    /// </summary>
    public class MyThreadParams
    {
        public string Script;
        public Dictionary<string, Object> CommandLineParamsPS;
        public string SaveErrorTo;
        public string SaveSuccessTo;
        public XmlDocument SaveResultTo;
        public bool IsReportError;
        public IWorkflowActivity Rule;
        public int ImplementationIndex;
        public bool IsInline;

        public MyThreadParams(IWorkflowActivity activity, int implemenationIndex, string script, Dictionary<string, Object> commandLineParamsPS /*param -> value*/, XmlDocument saveResultTo, string saveSuccessTo, string saveErrorTo, bool reportError, bool isInline)
        {
            Rule = activity;
            ImplementationIndex = implemenationIndex;
            Script = script;
            CommandLineParamsPS = commandLineParamsPS;

            SaveResultTo = saveResultTo;
            SaveErrorTo = saveErrorTo;
            SaveSuccessTo = saveSuccessTo;
            IsReportError = reportError;
            IsInline = isInline;
        }
    }

    /// <summary>
    /// MEF export discovered as an IWorkflowExtension. The Parameters list names the control
    /// parameters Run resolves; other action parameters, apart from the keys filtered out in Run,
    /// are forwarded to the script as named arguments.
    /// </summary>
    [Export(typeof(IWorkflowExtension))]
    [WorkflowExtensionExport(Id = "PS-1", Category = "Custom Rules", Subject = "Scripting", Check = "Powershell", Parameters = "ev_script_file,ev_use_profile,ev_interactive_mode,ev_progress_text,timeout_milliseconds,save_error_to,hide_error_from_report,kill_after_timeout", LicKey = "PowerShell")]
    public class WorkflowExtension_PowerShell : IWorkflowExtension
    {
        /// <summary>
        /// Filled in by MEF composition; _profileData and _runtimeData go into the Extension
        /// helper, and _runtimeData.Reporting receives the hyperlinks parsed from script output.
        /// </summary>
        [Import]
        private CompositionContainer _cc;
        [Import]
        private IProfileData _profileData;
        [Import]
        private IWorkflowRuntimeData _runtimeData;
        [Import]
        private ILicenseData _licenseData;
        
        /// <summary>
        /// Null until Initialize is called with context "Powershell"; Run dereferences it on its
        /// first line.
        /// </summary>
        private ZALVAVIA.Automator.Globals.Extension Extension;


        private static readonly System.Lazy<ILog> LoggerLazy = new System.Lazy<ILog>(LogManager.GetLogger<WorkflowExtension_PowerShell>);
        private static ILog Logger => LoggerLazy.Value;

        public ActivityResults[] RuleResults { get; set; }
        private static int _count = 0;
        private object _thisLock = new object();

        /// <summary>
        /// Creates the Extension helper only for the exact, case-sensitive context "Powershell";
        /// any other value, null or empty, leaves the field unchanged.
        /// </summary>
        public void Initialize(string context = null)
        {
            var ctx = context;
            if (!string.IsNullOrEmpty(ctx) && ctx.Equals("Powershell"))
            {
                Extension = new ZALVAVIA.Automator.Globals.Extension(_profileData, _runtimeData);
            }
        }


        /// <summary>
        /// Only writes a log line for the "Powershell" context; it releases nothing.
        /// </summary>
        public void AutomaticCleanup(string context = null)
        {

            var ctx = context;
            if (!string.IsNullOrEmpty(ctx) && ctx.Equals("Powershell"))
            {
                Logger.Info("Powershell AutomaticCleanup");
            }


        }

        /// <summary>
        /// Escapes a value for a Windows command line so it stays one argument inside double
        /// quotes. Backslashes right before a quote are doubled and the quote gets a backslash, so
        /// a\"b becomes a\\\"b. Trailing backslashes are doubled so the closing quote the caller
        /// adds is not escaped, so C:\dir\ becomes C:\dir\\. Null or empty is returned unchanged.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            value = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            return Regex.Replace(value, @"(\\+)$", "$1$1");
        }


        public void Run(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // The chosen implementation decides which parameter set is read; test activities
            // return right after this, before any script starts.
            var implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            var parameters = activity.Implementations[implementationIndex].ActionParameters;
            if (activity.IsTest)
            {
                return;
            }

            var ev_script_file = Extension.GetParamResolved("ev_script_file", parameters, modParams, false);

            // A relative script path is taken as relative to the Profiles folder under the
            // configured path.
            if (!Path.IsPathRooted(ev_script_file))
            {
                ev_script_file = Path.Combine(ZALVAVIA.Automator.Globals.Config.ConfigPath, "Profiles", ev_script_file);
            }

            ev_script_file = ev_script_file.Trim();

            var useProfile = ZALVAVIA.Automator.Globals.Misc.BoolFromString(Extension.GetParamResolved("ev_use_profile", parameters, modParams, false, "false"));
            var interactiveMode = ZALVAVIA.Automator.Globals.Misc.BoolFromString(Extension.GetParamResolved("ev_interactive_mode", parameters, modParams, false, "false"));

            var console_style = Extension.GetParamResolved("ev_console_style", parameters, modParams, false, "Hidden");
            var killTimeout = ZALVAVIA.Automator.Globals.Misc.BoolFromString(Extension.GetParamResolved("kill_after_timeout", parameters, modParams, false, "false"));


            var progress_text = Extension.GetParamResolved("ev_progress_text", parameters, modParams, false, "");

            var hideError = ZALVAVIA.Automator.Globals.Misc.BoolFromString(Extension.GetParamResolved("hide_error_from_report", parameters, modParams, false, "false"));
            var saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "").Trim();



            // An empty or non-numeric timeout leaves Int32.MaxValue, which WaitForExit treats as
            // about 24.8 days rather than as infinite.
            var timeOutString = Extension.GetParamResolved("timeout_milliseconds", parameters, modParams, false, "");

            var timeOut = System.Int32.MaxValue;
            if (ZALVAVIA.Automator.Globals.Misc.IsNumeric(timeOutString))
            {
                timeOut = Convert.ToInt32(timeOutString);
            }



            var cmdLine = "";
           



            // Every parameter not starting with "ev_" and not one of the control keys is forwarded
            // as a quoted switch and a quoted value, in dictionary order. For example, key Server
            // with value srv1 adds "-Server" "srv1". Keys containing "password" or "pwd" in any
            // case are decrypted first, so the script receives plain text.
            foreach (var param in parameters)
            {
                if (!param.Key.StartsWith("ev_") && !param.Key.Equals("save_rule_failed_to", StringComparison.InvariantCultureIgnoreCase) && !param.Key.Equals("hide_error_from_report") && !param.Key.Equals("save_error_to") && !param.Key.Equals("timeout_milliseconds") && !param.Key.Equals("kill_after_timeout") && !param.Key.Equals("ev_console_style") && !param.Key.Equals("kill_after_timeout"))
                {
                    if (cmdLine.Length > 0)
                        cmdLine += " ";

                    var paramValue = Extension.GetParamResolved(param.Key, parameters, modParams, false);

                    if (param.Key.ToLower().Contains("password") || param.Key.ToLower().Contains("pwd"))
                        paramValue = Extension.DecryptPassword(paramValue);

                    cmdLine += "\"-" + EscapeArgument(param.Key) + "\" \"" + EscapeArgument(paramValue) + '"';
                }
            }

            // Progress text prefixed "[OOB!]" goes to the main progress channel. Otherwise that
            // text, or the script path when no text is set, is reported with -1 for both numeric
            // arguments.
            if (!string.IsNullOrEmpty(progress_text))
            {
                if (progress_text.StartsWith("[OOB!]"))
                {
                    activity.ReportProgressMain(progress_text);
                }
                else
                {
                    activity.ReportProgress(progress_text, -1, -1);
                }
            }
            else
            {
                activity.ReportProgress(ev_script_file, -1, -1);
            }

            var process = new Process();
            process.StartInfo.RedirectStandardOutput = true;

            // Standard error is redirected only when an error variable is named, and the stderr
            // reader below starts under the same condition, because reading a stream that is not
            // redirected throws.
            process.StartInfo.RedirectStandardError = !string.IsNullOrEmpty(saveErrorTo);

            // TryParse ignores case and also accepts numbers, so "7" parses but fails IsDefined;
            // both that case and unknown names fall back to Hidden.
            if (!Enum.TryParse<ProcessWindowStyle>(console_style, true, out var enumValue) || !Enum.IsDefined(typeof(ProcessWindowStyle), enumValue))
                enumValue = ProcessWindowStyle.Hidden;

            // With defaults this gives -NoProfile -NonInteractive -WindowStyle Hidden -File "path"
            // followed by the forwarded arguments. Setting ev_use_profile or ev_interactive_mode
            // to true drops the matching switch.
            process.StartInfo.Arguments = (useProfile ? " " : "-NoProfile ") + (interactiveMode ? " " : "-NonInteractive ") + "-WindowStyle " + enumValue.ToString() + " -File \"" + EscapeArgument(ev_script_file) + "\" " + cmdLine;
            process.StartInfo.FileName = "powershell.exe";
            process.StartInfo.UseShellExecute = false;

            process.StartInfo.WindowStyle = enumValue;


            // A console window is created for every style except Hidden.
            process.StartInfo.CreateNoWindow = process.StartInfo.WindowStyle.Equals(ProcessWindowStyle.Hidden);

            var isStarted = false;
            var output = "";
            var outputDone = new ManualResetEvent(false);
            var error = "";

            process.Start();

            if (!string.IsNullOrEmpty(saveErrorTo))
            {
                // Each stderr line is appended to the error text without a separator, and the
                // whole text is rewritten to the variable after each line. Unless errors are
                // hidden, each line also becomes its own finding.
                ThreadPool.QueueUserWorkItem(new WaitCallback(delegate (object o1)
                {
                    var read = process.StandardError.ReadLine();
                    while (read != null)
                    {
                        error += read;
                        Extension.SetVariable(saveErrorTo, error);

                        if (!hideError)
                        {
                            var message = I18N.AddWrapper("i18n_rule_error_processing");
                            Extension.Finding(activity, implementationIndex, message, false, read);
                        }


                        Logger.Error(read);
                        read = process.StandardError.ReadLine();
                    }
                }), null);
            }

            // Standard output is drained on a pool thread so the script cannot stall on a full
            // pipe while this thread waits for exit. outputDone is set in finally, so it fires on
            // success and on failure alike.
            ThreadPool.QueueUserWorkItem(new WaitCallback(delegate (object o)
            {
                try
                {
                    isStarted = true;
                    output = process.StandardOutput.ReadToEnd();

                }
                catch (Exception ex)
                {
                    isStarted = true;
                    Logger.Error($"Error executing script!", ex);

                    if (!string.IsNullOrEmpty(saveErrorTo))
                    {
                        Extension.SetVariable(saveErrorTo, error + " Error executing script:" + ex.Message);
                    }

                    if (!hideError)
                    {
                        var message = I18N.AddWrapper("i18n_rule_error_processing");
                        Extension.Finding(activity, implementationIndex, message, false, "Error executing script:" + ex.Message);
                    }
                }
                finally
                {
                    outputDone.Set();
                }
            }), null);

            // Polls every 100 ms until the reader thread has begun, so the wait below starts only
            // once stdout is being read.
            while (!isStarted)
            {
                Thread.Sleep(100);
            }

            if (process.WaitForExit(timeOut))
            {
                // Exit alone does not mean the output has been read in full; waiting on outputDone
                // makes sure the whole text is in output before parsing.
                outputDone.WaitOne();
                // All line breaks are stripped before parsing, so text spread over several lines
                // inside an element is joined without spaces.
                output = output.Replace("\r\n", "").Replace("\n", "").Replace("\r", "");

                var outputXml = new XmlDocument();
                try
                {
                    outputXml.LoadXml(output);
                }
                catch (Exception exc)
                {
                    if (!hideError)
                    {
                        var message = I18N.AddWrapper("i18n_rule_error_processing");
                        Extension.Finding(activity, implementationIndex, message, false, output);
                    }

                    Logger.Error(handler => handler("Script did not return a valid Xml result: {0}", exc.Message));
                    Logger.Error($"{output}");
                    error += (string.IsNullOrEmpty(error) ? "" : " ") + "Script did not return a valid Xml result: " + exc.Message;
                    if (!string.IsNullOrEmpty(saveErrorTo))
                    {
                        Extension.SetVariable(saveErrorTo, error);
                    }

                    return;
                }

                // Each subject element at any depth is expected to have a details child, whose
                // text labels its findings and links. A subject with an infoonly child is reported
                // as info; any other subject is reported as findings.
                foreach (XmlNode subject in outputXml.SelectNodes("//subject"))
                {
                    if (subject.SelectSingleNode("infoonly") != null)
                    {
                        foreach (XmlNode finding in subject.SelectNodes("finding"))
                        {
                            Extension.Info(activity, implementationIndex, null, subject.SelectSingleNode("details").InnerText, true, finding.InnerText);
                        }

                        // A link with both url and text children uses them; otherwise its whole
                        // inner text serves as both the URL and the display text.
                        foreach (XmlNode link in subject.SelectNodes("link"))
                        {
                            if (link.SelectSingleNode("url") != null && link.SelectSingleNode("text") != null)
                            {
                                _runtimeData.Reporting.AddInfoHyperlink(activity.GUID, subject.SelectSingleNode("details").InnerText, link.SelectSingleNode("url").InnerText, link.SelectSingleNode("text").InnerText, "");
                            }
                            else
                            {
                                _runtimeData.Reporting.AddInfoHyperlink(activity.GUID, subject.SelectSingleNode("details").InnerText, link.InnerText, link.InnerText, "");
                            }
                        }

                    }
                    else
                    {
                        foreach (XmlNode finding in subject.SelectNodes("finding"))
                        {
                            Extension.Finding(activity, implementationIndex, subject.SelectSingleNode("details").InnerText, true, finding.InnerText);
                        }

                        foreach (XmlNode link in subject.SelectNodes("link"))
                        {
                            if (link.SelectSingleNode("url") != null && link.SelectSingleNode("text") != null)
                            {
                                _runtimeData.Reporting.AddFindingHyperlink(activity.GUID, subject.SelectSingleNode("details").InnerText, link.SelectSingleNode("url").InnerText, link.SelectSingleNode("text").InnerText, "");
                            }
                            else
                            {
                                _runtimeData.Reporting.AddFindingHyperlink(activity.GUID, subject.SelectSingleNode("details").InnerText, link.InnerText, link.InnerText, "");
                            }
                        }
                    }
                }
            }
            else
            {
                // Kill exceptions are swallowed, for instance when the process ends between the
                // timeout and the call. Without kill_after_timeout the script keeps running after
                // Run returns.
                if (killTimeout)
                {
                    try
                    {
                        process.Kill();
                    }
                    catch
                    {
                    }
                }

                // The timeout message is logged, appended to the error text, reported as a finding
                // unless errors are hidden, and saved to the error variable when one is named.
                var message = "The script did not exit in time. Timeout was " + timeOutString + " ms";
                Logger.Error(message);
                error += (string.IsNullOrEmpty(error) ? "" : " ") + message;
                if (!hideError)
                {
                    var message1 = I18N.AddWrapper("i18n_rule_error_processing");
                    Extension.Finding(activity, implementationIndex, message1, true, message);
                }

                if (!string.IsNullOrEmpty(saveErrorTo))
                {
                    Extension.SetVariable(saveErrorTo, error);
                }
            }
        }
    }

    /// <summary>
    /// Parameter-name constants. P_POWERSHELL_PARAMS joins nine of them with commas, the same
    /// comma-separated form as the export's Parameters list; use_profile, console_style and
    /// kill_after_timeout are not part of it.
    /// </summary>
    public static class LocalDef
    {
        public const string P_REPORT_ERROR = "report_error";
        public const string P_SAVE_ERROR_TO = "save_error_to";
        public const string P_SAVE_SUCCESS_TO = "save_success_to";
        public const string P_PROGRESS_TEXT = "progress_text";

        public const string P_SCRIPT_FILE = "script_file";
        public const string P_SCRIPT = "script";
        public const string P_USE_PROFILE = "use_profile";
        public const string P_INTERACTIVE_MODE = "interactive_mode";


        public const string P_TIMEOUT_MILLISECONDS = "timeout_milliseconds";
        public const string P_SAVE_RESULT_TO = "save_result_to";
        public const string P_CONSOLE_STYLE = "console_style";
        public const string P_KILL_AFTER_TIMEOUT = "kill_after_timeout";
        public const string P_POWERSHELL_PARAMS = P_SCRIPT_FILE + "," + P_SCRIPT + "," + P_INTERACTIVE_MODE + "," + P_TIMEOUT_MILLISECONDS + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR + "," + P_SAVE_ERROR_TO + "," + P_SAVE_SUCCESS_TO + "," + P_PROGRESS_TEXT;

        public const string P_POWERSHELL_CHECK_NAME = "Powershell";

        public const string P_POWERSHELL_CHECK_NAME_HOSTED = "Powershell, hosted";
        public const string P_POWERSHELL_CHECK_NAME_HOSTED_SIMPLIFIED = "Powershell, simplified, hosted";
        public const string P_POWERSHELL_CHECK_NAME_SIMPLIFIED = "Powershell, simplified";
    }
}

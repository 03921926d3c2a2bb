/*
 * Three MEF-exported workflow extensions run a PowerShell script for a workflow activity. Each Run
 * resolves the activity's action parameters through the Extension helper, returns early for test
 * activities, turns the non-reserved parameters into script arguments (decrypting password-like
 * ones), reports progress, runs the script and enforces a millisecond timeout. The "simplified,
 * hosted" variant runs the script in an in-process runspace on its own thread and stores result,
 * success and error text in workflow variables. The "simplified" variant starts powershell.exe
 * with a quoted command line and reads its output streams on thread-pool work items. The "hosted"
 * variant expects XML from the script and turns its subject elements into findings, info entries
 * and hyperlinks. Initialize must run with the matching context before Run, because Run
 * dereferences Extension, which only Initialize creates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Linq;

using Common.Logging;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace ZALVAVIA.Automator
{
    #region SimplifiedHosted

    /// <summary>
    /// Exported as an IWorkflowExtension; the Check text is the exact string Initialize and
    /// AutomaticCleanup compare the context against, and the Parameters list matches the reserved
    /// names Run keeps out of the script arguments.
    /// </summary>
    [Export(typeof(IWorkflowExtension))]
    [WorkflowExtensionExport(
            Id = "{48ED6090-9C45-4F09-A832-76BD383DFB3F}",
            Category = "Custom Rules",
            Subject = "Scripting",
            Check = "Powershell, simplified, hosted",
            Parameters = "script_file,script,interactive_mode,timeout_milliseconds,save_result_to,report_error," +
                        "save_error_to,save_success_to,progress_text",
            LicKey = "PowerShell"
        )]
    public class WorkflowExtension_PowerShellHosted_Simplified : IWorkflowExtension
    {
        /// <summary>
        /// These fields are filled by MEF when the part is composed; _profileData and _runtimeData
        /// are handed to the Extension helper in Initialize.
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
        /// Set only by Initialize for a matching context; Run and RunScript call through it, so Run
        /// fails with a null reference if Initialize was not called with "Powershell, simplified,
        /// hosted".
        /// </summary>
        private ZALVAVIA.Automator.Globals.Extension Extension;

        /// <summary>
        /// The logger is created on first use and shared by all instances of this class.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowExtension_PowerShellHosted_Simplified>);
        private static ILog Logger => LoggerLazy.Value;
        private object _thisLock = new object();

        public ActivityResults[] RuleResults { get; set; }

        /// <summary>
        /// The context comparison is exact and case-sensitive; any other, null or empty context
        /// leaves Extension unset.
        /// </summary>
        public void Initialize(string context = null)
        {
            //context expected value -> "Powershell, simplified, hosted"
            if (!string.IsNullOrEmpty(context) && context.Equals("Powershell, simplified, hosted"))
            {
                Extension = new ZALVAVIA.Automator.Globals.Extension(_profileData, _runtimeData);
            }
        }

        public void AutomaticCleanup(string context = null)
        {
            //context expected value -> "Powershell, simplified, hosted"
            if (!string.IsNullOrEmpty(context) && context.Equals("Powershell, simplified, hosted"))
            {
                Logger.Info("Powershell, simplified - AutomaticCleanup");
            }
        }

        /// <summary>
        /// Resolves the parameters, starts RunScript on a dedicated thread and blocks the caller
        /// until that thread ends or the timeout passes. Results of a finished script are written
        /// by RunScript; this method itself only writes variables for the initial reset and the
        /// timeout case.
        /// </summary>
        public void Run(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Picks which implementation of the activity supplies the action parameters; p is that
            // implementation's set, and modParams is passed alongside to every lookup.
            int Implementation = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> p = activity.Implementations[Implementation].ActionParameters;

            // Test activities return after the implementation lookup but before any variable is
            // written or any script runs.
            if (activity.IsTest)
                return;

            // report_error defaults to "false", so errors become findings only when the parameter
            // is set to a value BoolFromString reads as true.
            bool reportError = Automator.Globals.Misc.BoolFromString(Extension.GetParamResolved("report_error", p, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved("save_error_to", p, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", p, modParams, false, "").Trim();
            string saveResultTo = Extension.GetParamResolved("save_result_to", p, modParams, false, "").Trim();
            // An empty or non-numeric timeout leaves nTimeout at Int32.MaxValue, an effectively
            // unlimited wait; "30000" gives 30000 ms.
            string timeout = Extension.GetParamResolved("timeout_milliseconds", p, modParams, false, "");
            Int32 nTimeout = Int32.MaxValue;
            if (Globals.Misc.IsNumeric(timeout))
                nTimeout = Convert.ToInt32(timeout);


            // The success variable is reset to False before anything runs, so an early return, a
            // failure before any output, or a timeout all leave it False; only RunScript sets it
            // True.
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                Extension.SetVariable(saveSuccessTo, bool.FalseString);
            }

            bool inLineCommand = false;
            // script_file takes precedence over script; a relative path is resolved under the
            // Profiles folder of the configuration path, e.g. "checks\a.ps1" becomes
            // ConfigPath\Profiles\checks\a.ps1.
            string scriptFile = Extension.GetParamResolved("script_file", p, modParams, false, "");
            if (!string.IsNullOrEmpty(scriptFile))
            {
                if (!Path.IsPathRooted(scriptFile))
                    scriptFile = Path.Combine(Path.Combine(Automator.Globals.Config.ConfigPath, "Profiles"), scriptFile);
                scriptFile = scriptFile.Trim();
            }
            else
            {
                // Without a script file the inline script text is used; if that is empty too, Run
                // returns without reporting progress or any error.
                scriptFile = Extension.GetParamResolved("script", p, modParams, false, "");
                if (string.IsNullOrEmpty(scriptFile))
                    return;

                scriptFile = scriptFile.Trim();
                inLineCommand = true;
            }

            bool interactiveMode = Automator.Globals.Misc.BoolFromString(Extension.GetParamResolved("interactive_mode", p, modParams, false, "false"));
            string progressText = Extension.GetParamResolved("progress_text", p, modParams, false, "");

            // Reserved names are matched against the lowercased key, so "Report_Error" is excluded
            // as well; every other key becomes a named PowerShell parameter.
            List<string> excludeParams = new List<string>();
            excludeParams.AddRange(("script_file,script,interactive_mode,timeout_milliseconds,save_result_to,report_error," +
                        "save_error_to,save_success_to,progress_text").Split(','));
            excludeParams.Add("console_style");
            excludeParams.Add("save_rule_failed_to");

            Dictionary<string, object> commandLineParamsPS = new Dictionary<string, object>();

            foreach (KeyValuePair<string, ActionParam> param in p)
            {
                if (!excludeParams.Contains(param.Key.ToLower()))
                {
                    // Every argument value goes through the same resolution as the reserved
                    // parameters, only without a default value.
                    string value = Extension.GetParamResolved(param.Key, p, modParams, false);

                    // #1 - Decrypt password (
                    if (param.Key.Contains("password") || param.Key.Contains("pwd"))
                    {
                        value = Extension.DecryptPassword(value);
                    }


                    // Keys come from one dictionary, so each is distinct and Add does not meet a
                    // duplicate here.
                    commandLineParamsPS.Add(param.Key, value);
                }
            }
            // Progress text starting with the [OOB!] marker goes to the main progress channel,
            // other text to the activity's progress; with none set, the script path or inline
            // script text is shown.
            if (!string.IsNullOrEmpty(progressText))
            {
                if (progressText.StartsWith("[OOB!]"))
                {
                    activity.ReportProgressMain(progressText);
                }
                else
                {
                    activity.ReportProgress(progressText);
                }
            }
            else
            {
                activity.ReportProgress(scriptFile);
            }


            // The script runs on its own thread so this method can poll it and stop waiting at the
            // timeout; all settings travel in one MyThreadParams1 object because
            // ParameterizedThreadStart takes a single argument.
            var thread1 = new Thread(new ParameterizedThreadStart(RunScript));
            var threadParams = new MyThreadParams1(activity, Implementation, scriptFile, commandLineParamsPS, saveResultTo, saveSuccessTo, saveErrorTo, reportError, inLineCommand);
            thread1.Start(threadParams);

            // Polling in 500 ms steps rounds the effective timeout up to the next multiple of 500:
            // a timeout of 1200 checks at 0, 500 and 1000 and gives up at 1500, while a timeout of
            // 0 does not wait at all.
            Int32 time = 0;

            while (thread1.IsAlive && time < nTimeout)
            {
                Thread.Sleep(500);
                time += 500;
            }

            // A thread still alive after the wait counts as a timeout; Thread.Abort is attempted,
            // and on runtimes that do not support it the exception is caught and a note is
            // prefixed to the error text.
            if (thread1.IsAlive)
            {
                string abortInfo = "";
                try
                {
                    thread1.Abort();
                }
                catch (Exception ex)
                {
                    abortInfo = "Could not abort PS thread. ";
                    Logger.Error(abortInfo, ex);
                }
                // The timeout message goes to the log, to a finding when report_error is set, and
                // to the error variable when one is named; the success variable is written False
                // again.
                string stopInfo = "The script did not exit in time. Timeout was " + timeout + " ms";
                Logger.Error(stopInfo);
                if (!string.IsNullOrEmpty(saveSuccessTo))
                {
                    Extension.SetVariable(saveSuccessTo, bool.FalseString);
                }
                if (reportError)
                {
                    Extension.Finding(activity, Implementation, Automator.Globals.I18N.AddWrapper("i18n_rule_error_processing"), false, abortInfo + stopInfo);
                }

                if (!string.IsNullOrEmpty(saveErrorTo))
                {
                    Extension.SetVariable(saveErrorTo, abortInfo + stopInfo);
                }
            }

        }

        /// <summary>
        /// Thread body: opens a runspace on the custom host, imports this assembly's cmdlets, runs
        /// the script with the named arguments and stores each output object in the result and
        /// success variables. Exceptions from the import or the script invocation fall to the outer
        /// catch, which writes the error variable and an optional finding but leaves the success
        /// variable at the False that Run set.
        /// </summary>
        private void RunScript(object p)
        {
            MyThreadParams1 par = (MyThreadParams1)p;


            ZALVAVIA.Automator.PowerShell.Host.MyHost myHost = new ZALVAVIA.Automator.PowerShell.Host.MyHost();
            XmlDocument OutputXmlDoc = new XmlDocument();

            // The using block disposes the runspace even when a later step throws; Close is still
            // called explicitly after the catch.
            using (Runspace rs = RunspaceFactory.CreateRunspace(myHost))
            {
                rs.Open();
                try
                {
                    using (System.Management.Automation.PowerShell ps = System.Management.Automation.PowerShell.Create())
                    {
                        ps.Runspace = rs;
                        // create and invoke a pipeline to load our new module with cmdlets..
                        ps.AddCommand("Import-Module").AddParameter("Assembly", System.Reflection.Assembly.GetExecutingAssembly());
                        // Invoking Import-Module first makes the cmdlets compiled into the
                        // executing assembly available to the script; clearing Commands afterwards
                        // lets the same PowerShell object start the script as a new pipeline
                        // instead of appending it to the import.
                        ps.Invoke();
                        ps.Commands.Clear();

                        // Inline text is added as a script, whereas a file path is added as a
                        // command that PowerShell resolves by path; in both cases the collected
                        // values bind as named parameters by key.
                        if (par.IsInline)
                            ps.AddScript(par.Script).AddParameters(par.CommandLineParamsPS);
                        else
                            ps.AddCommand(par.Script).AddParameters(par.CommandLineParamsPS);

                        // isSuccess stays true unless storing a result throws; with no output
                        // objects the loop body never runs and the script still counts as
                        // successful.
                        bool isSuccess = true;
                        // Each output object overwrites the result variable, so a script emitting
                        // "a" and then "b" leaves "b".
                        foreach (PSObject res in ps.Invoke())
                        {
                            try
                            {
                                if (!String.IsNullOrEmpty(par.SaveResultTo))
                                {
                                    Extension.SetVariable(par.SaveResultTo, res.ToString());
                                }

                                if (!String.IsNullOrEmpty(par.SaveSuccessTo))
                                {
                                    Extension.SetVariable(par.SaveSuccessTo, bool.TrueString);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure to store one object marks the run failed and the loop
                                // continues; a later object that stores fine sets the success
                                // variable True again while isSuccess stays false.
                                if (par.IsReportError)
                                {
                                    Extension.Finding(par.Rule, par.ImplementationIndex, Automator.Globals.I18N.AddWrapper("i18n_rule_error_processing"), false, ex.Message);
                                }
                                Logger.Error(handler => handler("Script did not return a valid result: {0}", ex.Message));

                                // res.ToString can throw too, so logging it is guarded on its own
                                // and any failure is ignored.
                                try
                                {
                                    Logger.Error(res.ToString());
                                }
                                catch { }

                                if (!String.IsNullOrEmpty(par.SaveErrorTo))
                                {
                                    Extension.SetVariable(par.SaveErrorTo, ex.Message);
                                }

                                if (!string.IsNullOrEmpty(par.SaveSuccessTo))
                                {
                                    Extension.SetVariable(par.SaveSuccessTo, bool.FalseString);
                                }

                                isSuccess = false;
                            }
                        }



                        // Writing success again after the loop covers scripts that produce no
                        // output, where the loop body never ran.
                        if (isSuccess && !string.IsNullOrEmpty(par.SaveSuccessTo))
                        {
                            Extension.SetVariable(par.SaveSuccessTo, bool.TrueString);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Terminating errors from the import or the script land here; non-terminating
                    // errors written to the error stream do not make Invoke throw and so do not
                    // reach this handler.
                    if (par.IsReportError)
                    {
                        Extension.Finding(par.Rule, par.ImplementationIndex, Automator.Globals.I18N.AddWrapper("i18n_rule_error_processing"), false, ex.Message);
                    }
                    Logger.Error(ex.Message);

                    if (!String.IsNullOrEmpty(par.SaveErrorTo))
                    {
                        Extension.SetVariable(par.SaveErrorTo, ex.Message);
                    }
                }
                // Only the code after rs.Open is covered by the catch above; Close runs after both
                // a normal run and a handled failure.
                rs.Close();
            }
        }

    }

    /// <summary>
    /// Carries Run's resolved settings to RunScript across the thread start; the fields are set
    /// once in the constructor and only read by RunScript.
    /// </summary>
    public class MyThreadParams1
    {
        /// <summary>
        /// The three Save fields hold workflow variable names and are empty when that output is not
        /// stored; Script is a file path or inline script text depending on IsInline.
        /// </summary>
        public string Script, SaveErrorTo, SaveResultTo, SaveSuccessTo;
        public Dictionary<string, object> CommandLineParamsPS;
        public bool IsReportError;
        public IWorkflowActivity Rule;
        public Int32 ImplementationIndex;
        public bool IsInline;

        /// <summary>
        /// The argument order is saveResultTo, saveSuccessTo, saveErrorTo, which differs from the
        /// field order above; Run passes its values in this order.
        /// </summary>
        public MyThreadParams1(IWorkflowActivity activity, Int32 implemenationIndex, string script, Dictionary<string, object> commandLineParamsPS,
                                    string saveResultTo, string saveSuccessTo, string saveErrorTo,
                                    bool reportError, bool isInline)
        {
            this.Rule = activity;
            this.ImplementationIndex = implemenationIndex;
            this.Script = script;
            this.CommandLineParamsPS = commandLineParamsPS;
            this.SaveResultTo = saveResultTo;
            this.SaveErrorTo = saveErrorTo;
            this.SaveSuccessTo = saveSuccessTo;
            this.IsReportError = reportError;
            this.IsInline = isInline;
        }
    }

    #endregion

    #region Simplified

    /// <summary>
    /// Process-based variant: exported with the "Powershell, simplified" check and adds
    /// kill_after_timeout and use_profile to the accepted parameters.
    /// </summary>
    [Export(typeof(IWorkflowExtension))]
    [WorkflowExtensionExport(
            Id = "{4880BC64-4D8F-4923-B8BB-2C332C0207E7}",
            Category = "Custom Rules",
            Subject = "Scripting",
            Check = "Powershell, simplified",
            Parameters = "script_file,script,interactive_mode,timeout_milliseconds,save_result_to,report_error," +
                        "save_error_to,save_success_to,progress_text,kill_after_timeout,use_profile",
            LicKey = "PowerShell"
        )]
    public class WorkflowExtension_PowerShell_Simplified : IWorkflowExtension
    {
        [Import]
        private CompositionContainer _cc;
        [Import]
        private IProfileData _profileData;
        [Import]
        private IWorkflowRuntimeData _runtimeData;
        [Import]
        private ILicenseData _licenseData;
        /// <summary>
        /// Created only when Initialize receives "Powershell, simplified"; Run depends on it.
        /// </summary>
        private ZALVAVIA.Automator.Globals.Extension Extension;

        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowExtension_PowerShell_Simplified>);
        private static ILog Logger => LoggerLazy.Value;

        private object _thisLock = new object();
        private static int _count = 0;
        public ActivityResults[] RuleResults { get; set; }

        public void Initialize(string context = null)
        {
            //context expected value -> "Powershell, simplified"
            if (!string.IsNullOrEmpty(context) && context.Equals("Powershell, simplified"))
            {
                Extension = new ZALVAVIA.Automator.Globals.Extension(_profileData, _runtimeData);
            }
        }

        public void AutomaticCleanup(string context = null)
        {
            //context expected value -> "Powershell, simplified"
            if (!string.IsNullOrEmpty(context) && context.Equals("Powershell, simplified"))
            {
                Logger.Info("Powershell, simplified - AutomaticCleanup");
            }
        }

        /// <summary>
        /// Builds a powershell.exe command line, starts the process, reads standard output (and
        /// standard error when an error variable is named) on thread-pool work items, and waits on
        /// the process itself for the timeout. Unlike the hosted variants, argument values reach
        /// the script as quoted command-line text rather than as objects.
        /// </summary>
        public void Run(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> o = activity.Implementations[implementationIndex].ActionParameters;

            // Test activities return before any variable is reset or any process starts.
            if (activity.IsTest)
                return;

            bool reportError = Automator.Globals.Misc.BoolFromString(Extension.GetParamResolved("report_error", o, modParams, false, "false"));
            string saveErrorTo = Extension.GetParamResolved("save_error_to", o, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", o, modParams, false, "").Trim();
            string saveResultTo = Extension.GetParamResolved("save_result_to", o, modParams, false, "").Trim();
            string timeout = Extension.GetParamResolved("timeout_milliseconds", o, modParams, false, "");
            Int32 nTimeout = Int32.MaxValue;
            if (Globals.Misc.IsNumeric(timeout))
                nTimeout = Convert.ToInt32(timeout);


            // The success variable starts False and is set True only when the process exits within
            // the timeout.
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                Extension.SetVariable(saveSuccessTo, bool.FalseString);
            }

            bool inLineCommand = false;
            // Relative script files resolve under ConfigPath\Profiles as in the hosted variant; an
            // empty script_file falls back to inline script text, and an empty inline script
            // returns quietly.
            string scriptFile = Extension.GetParamResolved("script_file", o, modParams, false, "");
            if (!string.IsNullOrEmpty(scriptFile))
            {
                if (!Path.IsPathRooted(scriptFile))
                    scriptFile = Path.Combine(Path.Combine(Automator.Globals.Config.ConfigPath, "Profiles"), scriptFile);
                scriptFile = scriptFile.Trim();
            }
            else
            {
                scriptFile = Extension.GetParamResolved("script", o, modParams, false, "");
                if (string.IsNullOrEmpty(scriptFile))
                    return;

                scriptFile = scriptFile.Trim();
                inLineCommand = true;
            }

            // use_profile and interactive_mode default to false, which adds -NoProfile and
            // -NonInteractive to the command line.
            bool useProfile = Automator.Globals.Misc.BoolFromString(Extension.GetParamResolved("use_profile", o, modParams, false, "false"));
            bool interactiveMode = Automator.Globals.Misc.BoolFromString(Extension.GetParamResolved("interactive_mode", o, modParams, false, "false"));
            // console_style feeds both the -WindowStyle switch and the ProcessWindowStyle of the
            // start info; an empty value falls back to "Hidden".
            string consoleStyle = Extension.GetParamResolved("console_style", o, modParams, false, "Hidden");
            string progressText = Extension.GetParamResolved("progress_text", o, modParams, false, "");
            bool killAfterTimeout = Automator.Globals.Misc.BoolFromString(Extension.GetParamResolved("kill_after_timeout", o, modParams, false, "false"));

            if (string.IsNullOrEmpty(consoleStyle))
                consoleStyle = "Hidden";

            // Besides the exported parameters, console_style, save_rule_failed_to,
            // kill_after_timeout, use_profile and error_separator are kept out of the script
            // arguments, compared against the lowercased key.
            List<string> excludeParams = new List<string>();
            excludeParams.AddRange(("script_file,script,interactive_mode,timeout_milliseconds,save_result_to,report_error," +
                        "save_error_to,save_success_to,progress_text").Split(','));
            excludeParams.Add("console_style");
            excludeParams.Add("save_rule_failed_to");
            excludeParams.Add("kill_after_timeout");
            excludeParams.Add("use_profile");
            excludeParams.Add("error_separator");

            // Arguments are joined into one string as -Key "value" pairs separated by single
            // spaces, e.g. Server=srv1 and Port=80 give -Server "srv1" -Port "80", in the
            // dictionary's enumeration order.
            string commandLineParamsPS = "";

            foreach (KeyValuePair<string, ActionParam> param in o)
            {
                if (!excludeParams.Contains(param.Key.ToLower()))
                {
                    if (commandLineParamsPS.Length > 0)
                        commandLineParamsPS += " ";


                    string value = Extension.GetParamResolved(param.Key, o, modParams, false);

                    // #1 - Decrypt password (
                    if (param.Key.ToLower().Contains("password") || param.Key.ToLower().Contains("pwd"))
                    {
                        // Here the key is lowercased first, so "Password" and "DbPwd" are both
                        // decrypted.
                        value = Extension.DecryptPassword(value);
                    }


                    // Quoting depends on the mode because text after -Command is parsed again by
                    // PowerShell, while arguments after -File are bound to the script's parameters
                    // as given.
                    commandLineParamsPS = commandLineParamsPS + "-" + param.Key + " " + QuoteArgument(value, inLineCommand);
                }
            }
            if (!string.IsNullOrEmpty(progressText))
            {
                if (progressText.StartsWith("[OOB!]"))
                {
                    activity.ReportProgressMain(progressText);
                }
                else
                {
                    activity.ReportProgress(progressText);
                }
            }
            else
            {
                activity.ReportProgress(scriptFile);
            }



            // Standard output is always redirected so it can be captured; standard error only when
            // an error variable is named, otherwise the child writes it to the inherited error
            // stream.
            Process p = new Process();
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = !string.IsNullOrEmpty(saveErrorTo);


            // With both options off, an inline run gets "-NoProfile -NonInteractive -WindowStyle
            // Hidden -Command <script> <args>", and a file run the same with -File "<path>" in
            // place of -Command; the inline text is passed without quoting.
            if (inLineCommand)
                p.StartInfo.Arguments = (!useProfile ? "-NoProfile " : " ") + (!interactiveMode ? "-NonInteractive " : " ") + "-WindowStyle " + consoleStyle + " -Command " + scriptFile + " " + commandLineParamsPS;
            else
                p.StartInfo.Arguments = (!useProfile ? "-NoProfile " : " ") + (!interactiveMode ? "-NonInteractive " : " ") + "-WindowStyle " + consoleStyle + " -File \"" + scriptFile + "\" " + commandLineParamsPS;

            p.StartInfo.FileName = "powershell.exe";
            // Redirecting standard streams requires UseShellExecute to be false.
            p.StartInfo.UseShellExecute = false;

            // Enum.TryParse is case-sensitive here, so "Minimized" parses but "hidden" fails and
            // falls back to Hidden; CreateNoWindow is set only when the resulting style is Hidden.
            if (!Enum.TryParse(consoleStyle, out ProcessWindowStyle procStyle))
            {
                procStyle = ProcessWindowStyle.Hidden;
            }
            p.StartInfo.WindowStyle = procStyle;
            p.StartInfo.CreateNoWindow = p.StartInfo.WindowStyle.Equals(ProcessWindowStyle.Hidden);

            // Set by the output reader as soon as it runs, so Run does not start waiting on the
            // process before that reader has begun.
            bool isThreadStarted = false;
            // error collects standard error lines plus failure and timeout messages from both
            // readers and the timeout branch, and is written to the error variable whenever it
            // grows.
            string error = "";
            // Reading begins right after Start; a child that writes more than the pipe buffer
            // holds blocks until the readers drain it.
            p.Start();

            bool isErrorOutputComplete = false; //waiting for async reading of error output (if error output is not saved, this is set to true right away)
            // Standard error is read line by line on a pool thread: each line is appended without
            // a separator, the error variable is rewritten with the text so far, and the line is
            // logged, so lines "A" and "B" leave "AB".
            if (!string.IsNullOrEmpty(saveErrorTo))
            {
                WaitCallback tcb = new WaitCallback((o1) =>
                {
                    try
                    {
                        string _errorLine = p.StandardError.ReadLine();
                        while (_errorLine != null)
                        {
                            error += _errorLine;
                            Extension.SetVariable(saveErrorTo, error);
                            Logger.Error(_errorLine);
                            isErrorOutputComplete = true;

                            _errorLine = p.StandardError.ReadLine();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error binding to error output", ex);
                    }
                    finally
                    {
                        // finally marks the error reader finished on end of stream or on a read
                        // failure, so the wait after exit does not spin forever.
                        isErrorOutputComplete = true;
                    }
                });
                ThreadPool.QueueUserWorkItem(tcb);
            }
            else
                isErrorOutputComplete = true;


            bool isOutputComplete = false; //waiting for async reading of output
            // ReadToEnd returns only once the process closes its output stream, normally at exit;
            // the whole text then goes to the result variable in one write.
            WaitCallback cb = new WaitCallback((o2) =>
            {
                try
                {
                    isThreadStarted = true;
                    string output = p.StandardOutput.ReadToEnd();
                    if (!string.IsNullOrEmpty(saveResultTo))
                    {
                        Extension.SetVariable(saveResultTo, output);
                    }
                }
                catch (Exception ex)
                {
                    // The flag is set here too so the start wait ends even when reading fails.
                    isThreadStarted = true;
                    Logger.Error("Error executing script!", ex);
                    // Messages are appended with a space separator: existing error "X" becomes "X
                    // Error executing script:" followed by the exception message.
                    error += (string.IsNullOrEmpty(error) ? "" : " ") + "Error executing script:" + ex.Message;
                    if (!string.IsNullOrEmpty(saveErrorTo))
                    {
                        Extension.SetVariable(saveErrorTo, error);
                    }

                    if (reportError)
                    {
                        Extension.Finding(activity, implementationIndex, Automator.Globals.I18N.AddWrapper("i18n_rule_error_processing"), false, "Error executing script:" + ex.Message);
                    }
                }
                finally
                {
                    isOutputComplete = true;
                }
            });
            ThreadPool.QueueUserWorkItem(cb);

            // Waits in 100 ms steps until the output callback has started on a pool thread.
            while(!isThreadStarted)
            {
                Thread.Sleep(100);
            }


            // Without a numeric timeout, WaitForExit receives Int32.MaxValue milliseconds, about
            // 24.8 days.
            if (p.WaitForExit(nTimeout))
            {
                // Exit within the timeout counts as success; the exit code and any standard error
                // text are not examined for this.
                if (!string.IsNullOrEmpty(saveSuccessTo))
                {
                    Extension.SetVariable(saveSuccessTo, true.ToString());
                }

                // Waits in 100 ms steps until both reader flags are set before Run returns.
                while(!isOutputComplete || !isErrorOutputComplete)
                {
                    Thread.Sleep(100); //still collecting error and/or output asynchronously...
                }
            }
            else
            {
                // Without kill_after_timeout the process keeps running after Run returns; a
                // failing Kill, e.g. because the process has just exited, is ignored.
                if (killAfterTimeout)
                {
                    try
                    {
                        p.Kill();
                    }
                    catch { }
                }
                Logger.Error(handler => handler("The script did not exit in time. Timeout was {0} ms", timeout));

                // The timeout message is appended to any standard error text already collected and
                // stored in the error variable, while the finding carries only the timeout
                // message; the success variable stays False.
                error += (string.IsNullOrEmpty(error) ? "" : " ") + "The script did not exit in time. Timeout was " + timeout + " ms";
                if (!string.IsNullOrEmpty(saveErrorTo))
                {
                    Extension.SetVariable(saveErrorTo, error);
                }

                if (reportError)
                {
                    Extension.Finding(activity, implementationIndex, Automator.Globals.I18N.AddWrapper("i18n_rule_error_processing"), false, "The script did not exit in time. Timeout was " + timeout + " ms");
                }
            }
        }

        /// <summary>
        /// Wraps a value in double quotes so the Windows command-line parser passes it through
        /// intact. For -Command mode it first escapes backtick, dollar and double quote with
        /// PowerShell backticks, backtick first so added backticks are not doubled. The first regex
        /// doubles backslashes before a quote and escapes the quote as \"; the second doubles
        /// trailing backslashes so the closing quote is not escaped. With forCommand false, a"b
        /// becomes "a\"b" and C:\dir\ becomes "C:\dir\\"; with forCommand true, a$b becomes "a`$b";
        /// null becomes "".
        /// </summary>
        private static string QuoteArgument(string value, bool forCommand)
        {
            value = value ?? "";
            if (forCommand)
                value = value.Replace("`", "``").Replace("$", "`$").Replace("\"", "`\"");
            value = Regex.Replace(value, @"(\\*)""", "$1$1\\\"");
            value = Regex.Replace(value, @"(\\+)$", "$1$1");
            return "\"" + value + "\"";
        }
    }
    #endregion

    #region HostedComplex

    /// <summary>
    /// Hosted variant whose script must print XML; every key not starting with ev_ and not reserved
    /// becomes a script argument, and the parsed XML is turned into report entries after the run.
    /// </summary>
    [Export(typeof(IWorkflowExtension))]
    [WorkflowExtensionExport(
            Id = "PS-2",
            Category = "Custom Rules",
            Subject = "Scripting",
            Check = "Powershell, hosted",
            Parameters = "ev_script_file,ev_progress_text,timeout_milliseconds,hide_error_from_report,save_error_to",
            LicKey = "PowerShell"
        )]
    public class WorkflowExtension_PowerShellHosted : IWorkflowExtension
    {

        private static int _count = 0;

        [Import]
        private CompositionContainer _cc;
        [Import]
        private IProfileData _profileData;
        [Import]
        private IWorkflowRuntimeData _runtimeData;
        [Import]
        private ILicenseData _licenseData;
        /// <summary>
        /// Created only when Initialize receives "Powershell, hosted"; Run and RunScript depend on
        /// it.
        /// </summary>
        private ZALVAVIA.Automator.Globals.Extension Extension;

        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowExtension_PowerShellHosted>);
        private static ILog Logger => LoggerLazy.Value;
        private object _thisLock = new object();

        public ActivityResults[] RuleResults { get; set; }

        public void Initialize(string context = null)
        {
            //context expected value -> "Powershell, hosted"
            if (!string.IsNullOrEmpty(context) && context.Equals("Powershell, hosted"))
            {
                Extension = new ZALVAVIA.Automator.Globals.Extension(_profileData, _runtimeData);
            }
        }

        public void AutomaticCleanup(string context = null)
        {
            //context expected value -> "Powershell, hosted"
            if (!string.IsNullOrEmpty(context) && context.Equals("Powershell, hosted"))
            {
                Logger.Info("Powershell, simplified - AutomaticCleanup");
            }
        }

        /// <summary>
        /// Runs the script on a thread with the same polling timeout as the simplified hosted
        /// variant, then walks the XmlDocument that RunScript filled and adds findings, info
        /// entries and hyperlinks for each subject element.
        /// </summary>
        public void Run(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int Implementation = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> p = activity.Implementations[Implementation].ActionParameters;

            if (activity.IsTest)
                return;

            string saveErrorTo = Extension.GetParamResolved("save_error_to", p, modParams, false, "").Trim();
            // hide_error_from_report is inverted into the report-error flag, so errors become
            // findings unless it is true.
            bool hideErrors = Automator.Globals.Misc.BoolFromString(Extension.GetParamResolved("hide_error_from_report", p, modParams, false, "false"));

            // ev_script_file is resolved without a default and there is no inline fallback; a
            // relative path resolves under ConfigPath\Profiles.
            string scriptFile = Extension.GetParamResolved("ev_script_file", p, modParams, false);

            if (!Path.IsPathRooted(scriptFile))
                scriptFile = Path.Combine(Path.Combine(Automator.Globals.Config.ConfigPath, "Profiles"), scriptFile);
            scriptFile = scriptFile.Trim();

            string progressText = Extension.GetParamResolved("ev_progress_text", p, modParams, false, "");

            string timeout = Extension.GetParamResolved("timeout_milliseconds", p, modParams, false, "");
            Int32 nTimeout = Int32.MaxValue;
            if (Globals.Misc.IsNumeric(timeout))
                nTimeout = Convert.ToInt32(timeout);

            Dictionary<string, object> commandLineParamsPS = new Dictionary<string, object>();

            foreach (KeyValuePair<string, ActionParam> param in p)
            {
                // Excluded are keys starting with "ev_" (case-sensitive) and the reserved names;
                // only save_rule_failed_to is compared ignoring case.
                if (!param.Key.StartsWith("ev_") && !param.Key.Equals("save_rule_failed_to", StringComparison.InvariantCultureIgnoreCase)
                    && !param.Key.Equals("hide_error_from_report") && !param.Key.Equals("timeout_milliseconds") && !param.Key.Equals("save_error_to"))
                {
                    string value = Extension.GetParamResolved(param.Key, p, modParams, false);

                    // #1 - Decrypt password (
                    if (param.Key.Contains("password") || param.Key.Contains("pwd"))
                    {
                        value = Extension.DecryptPassword(value);
                    }

                    commandLineParamsPS.Add(param.Key, value);
                }
            }
            if (!string.IsNullOrEmpty(progressText))
            {
                if (progressText.StartsWith("[OOB!]"))
                {
                    activity.ReportProgressMain(progressText);
                }
                else
                {
                    activity.ReportProgress(progressText);
                }
            }
            else
            {
                activity.ReportProgress(scriptFile);
            }

            // The document goes to the thread through the params object; RunScript loads the
            // script output into it via SaveResultTo, and Run reads it after the wait.
            XmlDocument OutputXmlDoc = new XmlDocument();


            var thread1 = new Thread(new ParameterizedThreadStart(RunScript));
            var threadParams = new MyThreadParams(activity, Implementation, scriptFile, commandLineParamsPS, OutputXmlDoc, "", saveErrorTo, !hideErrors, false);
            thread1.Start(threadParams);

            Int32 time = 0;

            // Same 500 ms polling as the simplified hosted variant, so the wait is rounded up to
            // the next multiple of 500.
            while (thread1.IsAlive && time < nTimeout)
            {
                Thread.Sleep(500);
                time += 500;
            }

            if (thread1.IsAlive)
            {
                string abortInfo = "";
                try
                {
                    thread1.Abort();
                }
                catch (Exception ex)
                {
                    abortInfo = "Could not abort PS thread. ";
                    Logger.Error(abortInfo, ex);
                }
                string stopInfo = "The script did not exit in time. Timeout was " + timeout + " ms";

                Logger.Error(stopInfo);

                if (!string.IsNullOrEmpty(saveErrorTo))
                {
                    Extension.SetVariable(saveErrorTo, abortInfo + stopInfo);
                }

                if (!hideErrors)
                {
                    Extension.Finding(activity, Implementation, Automator.Globals.I18N.AddWrapper("i18n_rule_error_processing"), true, abortInfo + stopInfo);
                }
            }


            // Runs after the wait whether or not the thread finished; every subject element
            // anywhere in the document is processed, and an empty document adds nothing. A subject
            // with an infoonly child yields info entries, otherwise findings, one per finding
            // child, titled with the subject's details text.
            foreach (XmlNode sub in OutputXmlDoc.SelectNodes("//subject"))
            {
                if (sub.SelectSingleNode("infoonly") != null)
                {
                    foreach (XmlNode finding in sub.SelectNodes("finding"))
                    {
                        // Each subject needs a details child; SelectSingleNode returns null when
                        // it is missing, and reading InnerText would then throw.
                        Extension.Info(activity, Implementation, null, sub.SelectSingleNode("details").InnerText, true, finding.InnerText);
                    }
                    foreach (XmlNode hl in sub.SelectNodes("link"))
                    {
                        // A link with url and text children uses them; otherwise the link
                        // element's own text serves as both URL and label, so a bare link with
                        // text T gives URL T and label T.
                        if (hl.SelectSingleNode("url") != null && hl.SelectSingleNode("text") != null)
                        {
                            _runtimeData.Reporting.AddInfoHyperlink(activity.GUID, sub.SelectSingleNode("details").InnerText,
                                    hl.SelectSingleNode("url").InnerText, hl.SelectSingleNode("text").InnerText, "");
                        }
                        else
                        {
                            _runtimeData.Reporting.AddInfoHyperlink(activity.GUID, sub.SelectSingleNode("details").InnerText,
                                    hl.InnerText, hl.InnerText, "");
                        }
                    }
                }
                else
                {
                    foreach (XmlNode finding in sub.SelectNodes("finding"))
                    {
                        // Each finding child becomes its own finding under the subject's details
                        // title.
                        Extension.Finding(activity, Implementation, sub.SelectSingleNode("details").InnerText, true, finding.InnerText);
                    }

                    // Hyperlinks follow the same url/text rule as in the infoonly branch but are
                    // attached as finding hyperlinks.
                    foreach (XmlNode hl in sub.SelectNodes("link"))
                    {
                        if (hl.SelectSingleNode("url") != null && hl.SelectSingleNode("text") != null)
                        {
                            _runtimeData.Reporting.AddFindingHyperlink(activity.GUID, sub.SelectSingleNode("details").InnerText,
                                    hl.SelectSingleNode("url").InnerText, hl.SelectSingleNode("text").InnerText, "");
                        }
                        else
                        {
                            _runtimeData.Reporting.AddFindingHyperlink(activity.GUID, sub.SelectSingleNode("details").InnerText,
                                    hl.InnerText, hl.InnerText, "");
                        }
                    }

                }
            }
        }


        /// <summary>
        /// Same runspace setup as the simplified hosted RunScript, but each output object is parsed
        /// as XML into the shared document, and no result or success variables are written. A later
        /// output object replaces the content loaded from an earlier one.
        /// </summary>
        private void RunScript(object p)
        {
            MyThreadParams par = (MyThreadParams)p;


            ZALVAVIA.Automator.PowerShell.Host.MyHost myHost = new ZALVAVIA.Automator.PowerShell.Host.MyHost();
            

            using (Runspace rs = RunspaceFactory.CreateRunspace(myHost))
            {
                rs.Open();
                try
                {
                    using (System.Management.Automation.PowerShell ps = System.Management.Automation.PowerShell.Create())
                    {
                        ps.Runspace = rs;

                        // create and invoke a pipeline to load our new module with cmdlets..
                        ps.AddCommand("Import-Module").AddParameter("Assembly", System.Reflection.Assembly.GetExecutingAssembly());
                        // Importing this assembly first makes its cmdlets available; clearing
                        // Commands lets the script start as a new pipeline.
                        ps.Invoke();
                        ps.Commands.Clear();
                        

                        // The script path is always added as a command, never as inline text, with
                        // the collected values bound as named parameters.
                        ps.AddCommand(par.Script).AddParameters(par.CommandLineParamsPS);
                        foreach (PSObject res in ps.Invoke())
                        {
                            try
                            {
                                // Output that is not XML makes LoadXml throw; the error is
                                // reported, logged and stored with a prefix in the error variable,
                                // and the loop goes on with the next object.
                                par.SaveResultTo.LoadXml(res.ToString());
                            }
                            catch (Exception ex)
                            {
                                if (par.IsReportError)
                                {
                                    Extension.Finding(par.Rule, par.ImplementationIndex, Automator.Globals.I18N.AddWrapper("i18n_rule_error_processing"), false, ex.Message);
                                }

                                Logger.Error(handler => handler("Script did not return a valid Xml result: {0}", ex.Message));
                                try
                                {
                                    Logger.Error(res.ToString());
                                }
                                catch{ }
                                if (!string.IsNullOrEmpty(par.SaveErrorTo))
                                {
                                    Extension.SetVariable(par.SaveErrorTo, "Script did not return a valid Xml result: " + ex.Message);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Terminating errors from the import or the script land here; the finding is
                    // raised unless errors are hidden, and the raw message goes to the error
                    // variable.
                    if (par.IsReportError)
                    {
                        Extension.Finding(par.Rule, par.ImplementationIndex, Automator.Globals.I18N.AddWrapper("i18n_rule_error_processing"), false, ex.Message);
                    }
                    Logger.Error(ex.Message);

                    if (!string.IsNullOrEmpty(par.SaveErrorTo))
                    {
                        Extension.SetVariable(par.SaveErrorTo, ex.Message);
                    }
                }
                // Close runs after both a normal run and a handled failure; the using block then
                // disposes the runspace.
                rs.Close();
             
            }
        }
    }

    #endregion
}

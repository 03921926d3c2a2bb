/*
 * Provides two workflow actions, exported through MEF, that manage operating-system processes.
 * StartProcess launches a program with optional credentials, window style, output or error
 * capture, and waiting; CheckProcess finds running processes by id or name and kills them, waits
 * on them, or reports whether they are running. Initialize has to run before either action,
 * because it builds the Extension helper from the imported profile and runtime data, and both
 * actions use that helper to resolve parameters and write workflow variables. StartProcess reads
 * stdout and stderr on thread-pool work items and coordinates with the calling thread through two
 * ManualResetEvents and a shared flag.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Common.Logging;


namespace ZALVAVIA.Automator
{
    public class WorkflowExtension_Processes
    {
        /// <summary>
        /// MEF fills these fields during composition; Initialize passes the profile and runtime
        /// data on to Extension.
        /// </summary>
        [System.ComponentModel.Composition.Import]
        private System.ComponentModel.Composition.Hosting.CompositionContainer _myCC;
        [System.ComponentModel.Composition.Import]
        private IProfileData _profileData;
        [System.ComponentModel.Composition.Import]
        private IWorkflowRuntimeData _runtimeData;
        [System.ComponentModel.Composition.Import]
        private ILicenseData _licenseData;
        /// <summary>
        /// Null until Initialize runs; every action dereferences it first thing.
        /// </summary>
        private Globals.Extension Extension;

        /// <summary>
        /// The logger is created on first use, not when the type loads.
        /// </summary>
        static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(() => LogManager.GetLogger<WorkflowExtension_Processes>());
        private static ILog Logger => LoggerLazy.Value;

        /// <summary>
        /// Static, so every instance shares it; Initialize creates it once and clears it on each
        /// later call.
        /// </summary>
        static Dictionary<string, int> _maxFileSize = null;

        const string CATEGORY = "Tools and Utilities";

        public static System.ComponentModel.Composition.Hosting.CompositionContainer _debugCC = null;

        /// <summary>
        /// Calling Initialize again rebuilds Extension from the current imports and empties the
        /// shared dictionary without replacing it.
        /// </summary>
        [System.ComponentModel.Composition.Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "", Category = CATEGORY, Subject = "", Check = "", Parameters = "", LicKey = "General")]
        public void Initialize(string context = null)
        {
            if (_maxFileSize == null)
                _maxFileSize = new Dictionary<string, int>();
            else
                _maxFileSize.Clear();

            Extension = new Globals.Extension(_profileData, _runtimeData);
        }

        const string P_PATH = "path";
        const string P_FILE = "file";
        const string P_FILTER = "filter";
        const string P_CHECK_MODE = "check_mode";
        const string P_CHECK_TYPE = "check_type";
        const string P_SYNTAX = "syntax";
        const string P_SAVE_RESULT_TO = "save_result_to";

        [System.ComponentModel.Composition.Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{61E097BC-68D7-4A1B-AF8D-9FB355D38DB6}", Category = CATEGORY, Subject = "Windows Processes", Check = "Start Windows Process", Parameters = "file_path,working_directory,use_shell_execute,arguments,wait_for_completion,wait_for_completion_timeout,window_style,user_name,user_password,user_domain,verb,redirect_output_to_file,save_process_id_to,save_error_to,save_output_to_var,kill_process_after_timeout,save_output_to_var_line_separator", LicKey = "General")]
        public void StartProcess(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Selects which implementation of the activity supplies the stored parameter values;
            // modParams is passed with them to every later lookup.
            int actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[actionParamsIndex].ActionParameters;

            // Get parameters
            string filePath = Extension.GetParamResolved("file_path", actionParams, modParams);
            string workingDir = Extension.GetParamResolved("working_directory", actionParams, modParams);
            bool useShellExecute = Globals.Misc.BoolFromString(Extension.GetParamResolved("use_shell_execute", actionParams, modParams, defaultValue: "false"));
            string args = Extension.GetParam("arguments", actionParams, modParams);

            // Placeholders are replaced with the decrypted value of the matching workflow variable
            // before the text is resolved.
            if (args.Contains("{{p_password}}"))
            {
                args = args.Replace("{{p_password}}", Extension.DecryptPassword(Extension.GetVariable<string>("p_password")));
            }

            if (args.Contains("{{r_password}}"))
            {
                args = args.Replace("{{r_password}}", Extension.DecryptPassword(Extension.GetVariable<string>("r_password")));
            }


            // The substituted text is put into the shared ActionParam just long enough to resolve
            // it, then the stored value is put back. The activity therefore keeps the placeholder
            // form, not the decrypted password.
            string origargs = actionParams["arguments"].Value.ToString();
            actionParams["arguments"].Value = args;
            args = Extension.GetParamResolved("arguments", actionParams, modParams);
            actionParams["arguments"].Value = origargs;


            bool waitForCompletion = Globals.Misc.BoolFromString(Extension.GetParamResolved("wait_for_completion", actionParams, modParams, defaultValue: "false"));
            string waitForCompletionTimeout = Extension.GetParamResolved("wait_for_completion_timeout", actionParams, modParams, defaultValue: "-1");
            bool killProcessAfterTimeout = Globals.Misc.BoolFromString(Extension.GetParamResolved("kill_process_after_timeout", actionParams, modParams, defaultValue: "false"));
            string windowStyle = Extension.GetParamResolved("window_style", actionParams, modParams, defaultValue: "hidden");
            string username = Extension.GetParamResolved("user_name", actionParams, modParams, defaultValue: "");
            string password = Extension.GetParamResolved("user_password", actionParams, modParams, defaultValue: "");
            string domain = Extension.GetParamResolved("user_domain", actionParams, modParams, defaultValue: "");
            string verb = Extension.GetParamResolved("verb", actionParams, modParams, defaultValue: "");
            string redirectOutput = Extension.GetParamResolved("redirect_output_to_file", actionParams, modParams, defaultValue: "");
            string saveProcessIdTo = Extension.GetParamResolved("save_process_id_to", actionParams, modParams, defaultValue: "").Trim();
            bool showDecryptedPasswordInLog = Globals.Misc.BoolFromString(Extension.GetParamResolved("show_decrypted_password_in_log", actionParams, modParams, defaultValue: "false"));
            string saveErrorTo = Extension.GetParamResolved("save_error_to", actionParams, modParams, defaultValue: "").Trim();
            string saveResultTo = Extension.GetParamResolved("save_output_to_var", actionParams, modParams, defaultValue: "").Trim();
            string saveResultToSeparator = Extension.GetParamResolved("save_output_to_var_line_separator", actionParams, modParams, defaultValue: "");

            // A value of "5000" gives 5000 ms. Empty or non-numeric text gives -1, which both
            // Process.WaitForExit and WaitHandle.WaitOne treat as an infinite wait.
            int timeout;
            if (!int.TryParse(waitForCompletionTimeout, out timeout))
                timeout = -1;  // infinite, default value of the timeout parameter in Process.WaitForExit

            // In test mode every parameter has been read and resolved, but no process is started
            // and no variable is written.
            if (activity.IsTest)
                return;


            // Start process
            var proc = new System.Diagnostics.Process();
            // Because && binds tighter than ||, stdout is redirected when an output variable is
            // named, or when a file path is given and its directory exists. For example,
            // "C:\logs\out.txt" with C:\logs missing and no variable gives false, so no file is
            // written. Redirection requires UseShellExecute to be false; otherwise Start throws
            // and the outer catch records the message.
            proc.StartInfo.RedirectStandardOutput = !string.IsNullOrEmpty(saveResultTo) || !String.IsNullOrEmpty(redirectOutput) && System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(redirectOutput));
            proc.StartInfo.RedirectStandardError = !string.IsNullOrEmpty(saveErrorTo);
            proc.StartInfo.Arguments = args;
            proc.StartInfo.FileName = filePath;
            proc.StartInfo.UseShellExecute = useShellExecute;
            proc.StartInfo.WorkingDirectory = workingDir;
            System.Diagnostics.ProcessWindowStyle windowStyleEnum;
            // The parse is case-sensitive, so the default "hidden" does not parse and falls back
            // to Hidden anyway, while "Minimized" or "Maximized" parse as given.
            if (!System.Enum.TryParse(windowStyle, out windowStyleEnum))
                windowStyleEnum = System.Diagnostics.ProcessWindowStyle.Hidden;
            proc.StartInfo.WindowStyle = windowStyleEnum;
            // A console window is suppressed only for the Hidden style.
            proc.StartInfo.CreateNoWindow = proc.StartInfo.WindowStyle.Equals(System.Diagnostics.ProcessWindowStyle.Hidden);
            if (!String.IsNullOrEmpty(verb))
                proc.StartInfo.Verb = verb;
            // Credentials are applied only when a user name is given. The password parameter is
            // decrypted and copied into a SecureString, and the domain is set only when it is
            // non-empty.
            if (!string.IsNullOrEmpty(username))
            {
                proc.StartInfo.UserName = username;
                proc.StartInfo.Password = StringToSecureString(Extension.DecryptPassword(password));
                // Even with the flag set, only a fixed mask is written to the log, never the
                // decrypted text.
                if (showDecryptedPasswordInLog)
                {
                    Logger.Info(handler => handler("Decrypted:{0}", "********"));
                }
                if (!string.IsNullOrEmpty(domain))
                    proc.StartInfo.Domain = domain;
            }

            try
            {
                string output = "";
                bool isThreadStarted = true;
                string error = "";
                // Each event starts signaled when its stream is not read. The later WaitOne calls
                // then return at once for streams that have no reader.
                var outputRead = new System.Threading.ManualResetEvent(!proc.StartInfo.RedirectStandardOutput);
                var errorRead = new System.Threading.ManualResetEvent(string.IsNullOrEmpty(saveErrorTo));
                proc.Start();

                if (!string.IsNullOrEmpty(saveErrorTo))
                {
                    // Stderr lines are joined with no separator. The variable is rewritten after
                    // every line, so the workflow can see partial error text while the process
                    // runs. Each line is also logged, and errorRead is signaled at end of stream.
                    System.Threading.WaitCallback writeErrorToVariable = new System.Threading.WaitCallback(
                        delegate (object o1)
                        {
                            String errLine = proc.StandardError.ReadLine();

                            while (errLine != null)
                            {
                                error += errLine;
                                Extension.SetVariable(saveErrorTo, error);
                                Logger.Error(errLine);
                                errLine = proc.StandardError.ReadLine();
                            }
                            errorRead.Set();
                        }
                    );
                    System.Threading.ThreadPool.QueueUserWorkItem(writeErrorToVariable);
                }
                if (proc.StartInfo.RedirectStandardOutput)
                {
                    // Cleared before the output reader is queued, so the spin loop below blocks
                    // until the pool thread has actually begun.
                    isThreadStarted = false;

                    System.Threading.WaitCallback writeResultToVariableOrFile = new System.Threading.WaitCallback(
                        delegate (object o)
                        {
                            try
                            {
                                isThreadStarted = true;
                                // The file branch runs when no output variable is named or when a
                                // file path is given. With both set, lines go to the file and are
                                // joined with no separator into the variable at the end. With only
                                // a variable, the else branch below joins lines with the separator
                                // and updates the variable after each line.
                                if (string.IsNullOrEmpty(saveResultTo) || !string.IsNullOrEmpty(redirectOutput))
                                {
                                    // AppendText adds to an existing file or creates a new one.
                                    // The CreateText branch is reached only when the directory
                                    // check fails, and an exception it throws is handled by the
                                    // catch below.
                                    if (System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(redirectOutput)))
                                    {
                                        using (System.IO.StreamWriter w = System.IO.File.AppendText(redirectOutput))
                                        {
                                            var line = proc.StandardOutput.ReadLine();
                                            while (line != null)
                                            {
                                                if (!string.IsNullOrEmpty(saveResultTo))
                                                    output += line;
                                                w.WriteLine(line);
                                                w.Flush();
                                                line = proc.StandardOutput.ReadLine();  // do this here to prevent an empty line at the end of the file
                                            }
                                            w.Close();
                                        }
                                    }
                                    else
                                    {
                                        using (System.IO.StreamWriter w = System.IO.File.CreateText(redirectOutput))
                                        {
                                            var line = proc.StandardOutput.ReadLine();
                                            while (line != null)
                                            {
                                                if (!string.IsNullOrEmpty(saveResultTo))
                                                    output += line;
                                                w.WriteLine(line);
                                                w.Flush();
                                                line = proc.StandardOutput.ReadLine();  // do this here to prevent an empty line at the end of the file
                                            }
                                            w.Close();
                                        }
                                    }
                                    // In this branch the variable is set once, after end of
                                    // stream, with lines concatenated and no separator.
                                    if (!string.IsNullOrEmpty(saveResultTo))
                                        Extension.SetVariable(saveResultTo, output);
                                }
                                else //save results to variables
                                {
                                    var line = proc.StandardOutput.ReadLine();
                                    while (line != null)
                                    {
                                        // With separator ";" and lines "a" and "b", output becomes
                                        // "a" and then "a;b". An empty first line leaves output
                                        // empty, so the lines "" and "b" give "b". The name with
                                        // "#" appended always holds only the most recent line.
                                        output += string.IsNullOrEmpty(output) ? line : saveResultToSeparator + line;

                                        if (!string.IsNullOrEmpty(saveResultTo))
                                        {
                                            Extension.SetVariable(saveResultTo, output);
                                            Extension.SetVariable(saveResultTo + "#", line);
                                        }
                                        line = proc.StandardOutput.ReadLine();
                                    }
                                }

                            }
                            catch (Exception exc)
                            {
                                // The message is appended to any stderr text already gathered,
                                // separated by a space. The finally block signals outputRead even
                                // after a failure, so a caller waiting on it is released.
                                isThreadStarted = true;
                                Logger.Error("Error reading process output)!", exc);
                                error = error + (String.IsNullOrEmpty(error) ? "" : " ") + "Error starting process (or reading its output)!" + exc.Message;
                                if (!string.IsNullOrEmpty(saveErrorTo))
                                {
                                    Extension.SetVariable(saveErrorTo, error);
                                }
                            }
                            finally
                            {
                                outputRead.Set();
                            }
                        });
                    System.Threading.ThreadPool.QueueUserWorkItem(writeResultToVariableOrFile);
                }
                // Polls every 100 ms until the output worker starts. When stdout is not redirected
                // the flag is already true and the loop is skipped.
                while (!isThreadStarted)
                    System.Threading.Thread.Sleep(100);
                // Without waiting, the method goes on right after Start, and the readers keep
                // filling variables in the background.
                if (waitForCompletion)
                {
                    // The readers are waited on only after the process exits, and each wait can
                    // take the full timeout again. A timeout of 5000 can therefore take up to
                    // 15000 ms in total, and with -1 this call returns only on exit.
                    proc.WaitForExit(timeout);
                    if (proc.HasExited)
                    {
                        outputRead.WaitOne(timeout);
                        errorRead.WaitOne(timeout);
                    }
                    // The timeout message is recorded whether or not the kill is requested or
                    // succeeds. A failed kill is only logged.
                    if (!proc.HasExited)
                    {
                        if (killProcessAfterTimeout)
                        {
                            try
                            {
                                proc.Kill();
                            }
                            catch (Exception exc)
                            {
                                Logger.Error("Could not kill process.", exc);
                            }
                        }
                        error = error + (String.IsNullOrEmpty(error) ? "" : " ") + "Process did not exit in time. Timeout was " + timeout.ToString() + " ms";
                        if (!string.IsNullOrEmpty(saveErrorTo))
                        {
                            Extension.SetVariable(saveErrorTo, error);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Failures outside the readers, such as Start throwing, overwrite the error
                // variable with just this exception's message.
                Logger.Error("Error starting process", exc);
                if (!string.IsNullOrEmpty(saveErrorTo))
                {
                    Extension.SetVariable(saveErrorTo, exc.Message);
                }
            }

            // Save PID
            try
            {
                // proc.Id throws when the process never started or its id is unavailable. The
                // empty catch then leaves the variable unset.
                if (!string.IsNullOrEmpty(saveProcessIdTo))
                {
                    Extension.SetVariable(saveProcessIdTo, proc.Id.ToString());
                }
            }
            catch { }
        }

        [System.ComponentModel.Composition.Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{151C370C-C277-4AB3-A6B7-4849DC05B740}", Category = CATEGORY, Subject = "Windows Processes", Check = "Check Windows Process", Parameters = "process_id,process_name,save_status_to,process_action,save_error_to", LicKey = "General")]
        public void CheckProcess(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[actionParamsIndex].ActionParameters;

            // Get parameters
            string proccessId = Extension.GetParamResolved("process_id", actionParams, modParams);
            string proccessName = Extension.GetParamResolved("process_name", actionParams, modParams);
            string saveStatusTo = Extension.GetParamResolved("save_status_to", actionParams, modParams).Trim();
            string proccessAction = Extension.GetParamResolved("process_action", actionParams, modParams);
            string saveErrorTo = Extension.GetParamResolved("save_error_to", actionParams, modParams).Trim();

            if (activity.IsTest)
                return;

            // Cleared first, so a lookup that finds nothing leaves the status empty rather than
            // "running" or "exited".
            if (!string.IsNullOrEmpty(saveStatusTo))
                Extension.SetVariable(saveStatusTo, "");

            // An empty id falls through to the name lookup, as do parsed values of zero or below;
            // for example, "0" leaves pid at 0 and the name is used. Only text that is not an
            // integer counts as an error.
            int pid = -1;
            if (!String.IsNullOrEmpty(proccessId) && !int.TryParse(proccessId, out pid))
            {
                Logger.Error("The process_id must be an integer!");
                if (!string.IsNullOrEmpty(saveErrorTo))
                {
                    Extension.SetVariable(saveErrorTo, "The process_id must be an integer!");
                }
                return;
            }

            List<System.Diagnostics.Process> procs = new List<System.Diagnostics.Process>();
            // Lookup failures are swallowed: GetProcessById throws for an unknown id, and the
            // empty list then ends the method silently. GetProcessesByName expects the name
            // without an extension, such as "notepad".
            if (pid > 0)
            {
                try
                {
                    procs.Add(System.Diagnostics.Process.GetProcessById(pid));
                }
                catch { }
            }
            else
            {
                try
                {
                    procs.AddRange(System.Diagnostics.Process.GetProcessesByName(proccessName));
                }
                catch { }
            }
            if (procs.Count == 0)
                return;

            foreach (var process in procs)
            {
                // When an action is given, the status variable is not written. Actions match
                // case-sensitively on "kill" and "wait", and any other text does nothing. If
                // several processes share the name, the status variable ends up with the state of
                // the last one.
                if (!string.IsNullOrEmpty(proccessAction))
                {
                    if (proccessAction.Equals("kill"))
                    {
                        try
                        {
                            process.Kill();
                        }
                        catch (Exception exc)
                        {
                            Logger.Error(handler => handler("Could not kill {0} ({1})", process.ProcessName, process.Id), exc);
                            if (!string.IsNullOrEmpty(saveErrorTo))
                            {
                                Extension.SetVariable(saveErrorTo, exc.Message);
                            }
                        }
                    }
                    else if (proccessAction.Equals("wait"))
                    {
                        try
                        {
                            // Blocks with no timeout until this process exits, one process after
                            // another.
                            process.WaitForExit();
                        }
                        catch (Exception exc)
                        {
                            Logger.Error(handler => handler("Could not wait for termination of {0} ({1})", process.ProcessName, process.Id), exc);
                            if (!string.IsNullOrEmpty(saveErrorTo))
                            {
                                Extension.SetVariable(saveErrorTo, exc.Message);
                            }
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(saveStatusTo))
                {
                    if (!process.HasExited)
                    {
                        Extension.SetVariable(saveStatusTo, "running");
                    }
                    else
                    {
                        Extension.SetVariable(saveStatusTo, "exited");
                    }
                }
            }
        }


        /// <summary>
        /// Copies the characters one at a time into a new SecureString. An empty input gives an
        /// empty SecureString, and a null input throws at input.Length.
        /// </summary>
        public System.Security.SecureString StringToSecureString(String input)
        {
            System.Security.SecureString secureString = new System.Security.SecureString();
            int length = input.Length;
            char[] chars = input.ToCharArray(0, length);
            foreach (char c in chars)
            {
                secureString.AppendChar(c);
            }

            return secureString;
        }
    }
}

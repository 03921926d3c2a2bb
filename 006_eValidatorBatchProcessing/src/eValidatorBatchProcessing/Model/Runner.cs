/*
 * Runs one validation job by starting the console validator as a child process and turning its
 * standard output into job updates. RunJob builds the command line with BuildArguments and starts
 * the process on a thread-pool thread. It passes each output line to SetJobStatus, which forwards
 * results, progress and report paths to JobController under that class's lock. AbortJob sets a
 * flag that the reading loop checks before each line and arms a force-kill timer. At the end,
 * JobController.JobCompleted receives the abort state, the licence flag and the last error text.
 */
using Common.Logging;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace eValidatorBatchProcessing.Model
{
    // Run external process (Console batch)
    public class Runner : IWorkerBee
    {

        //
        //  logging
        //

        #region logging
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<Runner>);
        /// <summary>
        /// The logger is created on first use, not when the class loads.
        /// </summary>
        static ILog Logger => LoggerLazy.Value;
        #endregion

        //
        //  public properties
        //

        #region public properties
        public string AbortValidationUser { get; set; }
        public int? AbortValidationUserId { get; set; }
        /// <summary>
        /// Ids of the console processes started by every Runner instance; the list is static, so
        /// adds and removes go through the static _myLock.
        /// </summary>
        public static List<int> SpawnedProcesses = new List<int>();
        static object _myLock = new object();
        public static bool IsShutdown = false;
        /// <summary>
        /// Refers to the console process from the moment it is created until the reading loop kills
        /// it on abort; it is null while the job is being prepared.
        /// </summary>
        public Process TheProcess { get; set; }
        #endregion

        /// <summary>
        /// Set by AbortJob on the caller's thread and read by the reading loop once per output
        /// line, so an abort is only noticed when the console writes its next line.
        /// </summary>
        private bool _abortValidation = false;

        private Process _validatorConsole;

        private const string MSGTYPE_SUSPEND = "[*]";

	/// <summary>
	/// Output prefixes are matched with StartsWith, and none of them is a prefix of another, so,
	/// for example, a ReportZip: line never falls into the Report: branch.
	/// </summary>
	private const string MSGTYPE_ERROR = "Error:";
	private const string MSGTYPE_PROGRESS = "Progress:";
	private const string MSGTYPE_REPORT = "Report:";
	private const string MSGTYPE_REPORT_ZIP = "ReportZip:";
	private const string MSGTYPE_RESULT = "L10NResults:";
	private const string MSGTYPE_RESULT_STEP = "L10NStepResults:";
	private const string MSGTYPE_SEVERITY = "Severity:";
	private const string MSGTYPE_TRIGGERED_PROFILE_DESC = "TriggeredProfileDesc:";
	private const string MSGTYPE_TRIGGERED_PROFILE = "TriggeredProfile:";
	private const string MSGTYPE_SNAPSHOT = "Snapshot:";

        /// <summary>
        /// Set once the process has been killed, either by the reading loop or by the force-kill
        /// timer; it decides what JobCompleted reports and whether post-processing runs.
        /// </summary>
        private bool _isAborted = false;

        /// <summary>
        /// One-shot timer armed by AbortJob that kills the console if it is still running six
        /// seconds after the abort request.
        /// </summary>
        private Timer _timerForceKilling;

        private string _consolePath;

        //
        //  ctors
        //
        #region ctors
        public Runner(string consolePath = null)
        {
            _consolePath = consolePath;
            // When no path is given, the console is expected as eValidatorConsole.exe in the
            // directory of the executing assembly.
            if (string.IsNullOrEmpty(_consolePath)) _consolePath = Path.Combine(new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName, "eValidatorConsole.exe");
        }
        #endregion


        public void RunJob(string jobId, Dictionary<string, string> jobSettings)
        {
            // The whole job runs on a thread-pool thread, so RunJob returns as soon as the work
            // item is queued.
            var runnerTask = new WaitCallback((o) =>
            {
                var bIsLicenseIssue = false;
                var sNonLicenseBatchProcessingError = "";
                int spawnedProcessId = -1;
                try
                {
                    TheProcess = null;
                    // Standard output is redirected and decoded as UTF-8 because every line is
                    // parsed below; no window or shell is used.
                    _validatorConsole = new Process()
                    {
                        StartInfo =
                    {
                        FileName = _consolePath,
                        RedirectStandardOutput = true,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        ErrorDialog = false,
                        StandardOutputEncoding = Encoding.UTF8,
                        Arguments = BuildArguments(jobId, jobSettings)
                    }
                    };
                    TheProcess = _validatorConsole;
                    _abortValidation = false;
                }
                catch (Exception ex)
                {
                    // If the process object cannot be prepared, the job ends here and JobCompleted
                    // is not called.
                    Logger.Error(handler => handler("Error preparing job {0}", jobId), ex);
                    return;
                }

                try
                {
                    _validatorConsole.Start();
                    // spawnedProcessId stays -1 when Start throws, so the later removal from
                    // SpawnedProcesses finds nothing and changes nothing.
                    spawnedProcessId = _validatorConsole.Id;
                    try
                    {
                        lock (_myLock)
                        {
                            SpawnedProcesses.Add(spawnedProcessId);
                        }
                    }
                    catch (Exception _exc)
                    {
                        Logger.Error(_exc.Message, _exc);
                    }

                }
                catch (Exception ex)
                {
                    Logger.Error(handler => handler("Error starting eValidatorConsole. {0}", _consolePath), ex);
                }

                // Reads until the end of the stream, until an abort is seen, or until the ***
                // line.
                for (string line = _validatorConsole.StandardOutput.ReadLine(); line != null; line = _validatorConsole.StandardOutput.ReadLine())
                {
                    if (_abortValidation)
                    {
                        _isAborted = false;
                        break;
                    }
                    SetJobStatus(jobId, line);

                // The text after the six-character Error: prefix is compared with the localized
                // not-licensed message, which sets the licence flag. Any other text becomes the
                // reported error with one leading ! removed, and a later error line replaces an
                // earlier one. For example, Error:!Disk full gives Disk full.
                if (line.StartsWith(MSGTYPE_ERROR))
                  {
                      line = line.Substring(6);
                      if (line.Equals(I18N.L10N("i18n_profile_not_licensed")))
                      {
                    bIsLicenseIssue = true;
                      }
                      else
                      {
                          sNonLicenseBatchProcessingError = line;
                          if (sNonLicenseBatchProcessingError.StartsWith("!"))
                              sNonLicenseBatchProcessingError = sNonLicenseBatchProcessingError.Substring(1);
                      }
                  }

                    // A *** line ends reading even while the stream is still open.
                    if(line.Equals("***"))
                    {
                        break;
                    }
                }

                // An abort was requested and the timer has not killed the process yet, so it is
                // killed here and the timer is disposed so that it cannot fire later.
                if (_abortValidation && !_isAborted)
                {
                    try
                    {
                        try
                        {
                            //kill the process ...
                            _validatorConsole.Kill();
                        }
                        catch
                        {

                        }
                        TheProcess = null;
                        _isAborted = true;
                        _timerForceKilling.Dispose();
                    }
                    catch
                    {

                    }
                }
                else
                {
                    // On a normal end the loop waits for the exit; a non-zero exit code is logged,
                    // and the abort user is set to [SYSTEM].
                    _validatorConsole.WaitForExit();
                    if (_validatorConsole.ExitCode != 0)
                    {
                        Logger.Error(handler => handler($"eValidatorConsole.exe has exited with code: {_validatorConsole.ExitCode}"));
                AbortValidationUser = "[SYSTEM]";
                    }
                    else
                    {
                        Logger.Info("eValidatorConsole has exited");
                    }
                }


                JobController.JobCompleted(jobId, _isAborted, bIsLicenseIssue, sNonLicenseBatchProcessingError);
                if (!_isAborted)
                {
                    PostProcessing(jobId);
                }
                try
                {
                    lock (_myLock)
                    {
                        SpawnedProcesses.Remove(spawnedProcessId);
                    }
                }
                catch
                {
                }
            });
            ThreadPool.QueueUserWorkItem(runnerTask, null);
        }

        /// <summary>
        /// Blocks the caller until the console exits. The timer has a 6000 ms due time and a period
        /// of -1, so it fires once, and it kills the process if the reading loop has not done so by
        /// then, for example when the console prints nothing more after the flag is set.
        /// </summary>
        public void AbortJob(int? userId, string user)
        {

            this.AbortValidationUserId = userId;
            this.AbortValidationUser = user;
            _timerForceKilling = new Timer((o) =>
            {
                try
                {
                    if (!_isAborted)
                        _validatorConsole.Kill();

                    _isAborted = true;
                }
                catch
                {
                }

            }, Guid.NewGuid(), 6000, -1);

            _abortValidation = true;
            _validatorConsole.WaitForExit();
        }

        /// <summary>
        /// The IWorkerBee status, stop, connection and farewell members have no work here; the
        /// string-returning ones return an empty string.
        /// </summary>
        public string GetBeeStatus()
        {
            return "";
        }

        public void StopBee()
        {
        }

        public string CheckConnection()
        {
            return "";
        }

        public void GoodBye(int beeId)
        {
        }

        //
        //  private methods
        //
        private void PostProcessing(string jobId)
        {

        }


        #region SetJobStatus
        /// <summary>
        /// Called from the reading loop for every line; lines that match no prefix here, Error:
        /// lines included, are ignored.
        /// </summary>
        internal void SetJobStatus(string jobId, string line)
        {
            lock (JobController.MyLock)
            {
                if (line.StartsWith(MSGTYPE_RESULT))
                {
                    JobController.UpdateResults(jobId, line);
                }
                else if(line.StartsWith(MSGTYPE_RESULT_STEP))
                {
                }
                else if (line.StartsWith(MSGTYPE_PROGRESS))
                {
                    // Replace removes every occurrence of the prefix, not only the leading one;
                    // for example, Progress:42 passes 42.
                    line = line.Replace(MSGTYPE_PROGRESS, "");
                    JobController.UpdateProgress(jobId, line);
                }
                else if (line.StartsWith(MSGTYPE_SNAPSHOT))
                {
                }
                else if (line.StartsWith(MSGTYPE_REPORT))
                {
                    line = line.Replace(MSGTYPE_REPORT, "");
                    JobController.SetReport(jobId, line);

                }
                else if (line.StartsWith(MSGTYPE_REPORT_ZIP))
                {
                }

}
        }

      #endregion

      #region "Arguments"

      /// <summary>
      /// Builds the console command line, starting with batch mode and progress output so that the
      /// console prints the prefixed lines that SetJobStatus parses.
      /// </summary>
      internal string BuildArguments(string jobId, Dictionary<string, string> jobSettings)
      {
        var sb = new StringBuilder();
        sb.Append("/batch_mode /show_progress_info");

        string configPath = JobController.ConfigFileOrFolder;
            // The user name and the old-stylesheet flag are always sent, with the defaults ? and
            // false, while the job id and grouped values are only sent when they are non-empty.
            string user = "?";
            string jobid = "";

            string report_use_old_stylesheet = "false";
            string gapp = "";
            string gseq = "";
            string gsid = "";
            foreach (var kvp in jobSettings)
            {
                if (kvp.Key.Equals("_user")) user = kvp.Value;
                if (kvp.Key.Equals("_jobid")) jobid = kvp.Value;
                if (kvp.Key.Equals("report_use_old_stylesheet")) report_use_old_stylesheet = kvp.Value;
                if (kvp.Key.Equals("grouped_app")) gapp = kvp.Value;
                if (kvp.Key.Equals("grouped_seq")) gseq = kvp.Value;
                if (kvp.Key.Equals("grouped_sid")) gsid = kvp.Value;
                // Keys beginning with _ only supply the named values above. Every other non-null
                // setting is passed straight through as /key:value, so report_use_old_stylesheet
                // and the grouped_ keys appear both in raw form and in their r_ forms. For
                // example, {_user: u1, grouped_app: 7} yields /grouped_app:7, /r_user_name:u1 and
                // /r_grouped_child_application_number:7.
                if (kvp.Key.StartsWith("_")) continue;
                if (kvp.Value == null) continue;
                Misc.AppendArgument(sb, $"/{kvp.Key}:{kvp.Value}");
            }

            Misc.AppendArgument(sb, $"/config:{configPath}");
            Misc.AppendArgument(sb, $"/r_user_name:{user}");
            Misc.AppendArgument(sb, $"/r_report_use_old_stylesheet:{report_use_old_stylesheet}");
            if (!string.IsNullOrEmpty(jobid)) Misc.AppendArgument(sb, $"/r_job_id:{jobid}");
            if (!string.IsNullOrEmpty(gapp)) Misc.AppendArgument(sb, $"/r_grouped_child_application_number:{gapp}");
            if (!string.IsNullOrEmpty(gseq)) Misc.AppendArgument(sb, $"/r_grouped_child_sequence_number:{gseq}");
            if (!string.IsNullOrEmpty(gsid)) Misc.AppendArgument(sb, $"/r_grouped_child_submission_id:{gsid}");

            Misc.AppendArgument(sb, string.Format("/log_enabled:{0}", Logg.IsLogFileEnabled));
            if (Logg.IsLogFileEnabled)
            {
                Misc.AppendArgument(sb, $"/log:{Logg.LogFile}");
            }

            // Extra console parameters from the jobhandler_svc_console_params app setting are
            // appended as they are, padded with spaces, and default to empty.
            sb.AppendFormat(" {0} ", Config.GetAppSetting<string>("jobhandler_svc_console_params", string.Empty));

            Logger.Info(sb.ToString());
            return sb.ToString();
        }

        #endregion

        /// <summary>
        /// Returns the value for key, or defaultValue when the key is absent.
        /// </summary>
        string GetDictValue(Dictionary<string, string> dict, string key, string defaultValue = null)
        {
            if (dict.ContainsKey(key)) return dict[key];
            return defaultValue;
        }





    }
}

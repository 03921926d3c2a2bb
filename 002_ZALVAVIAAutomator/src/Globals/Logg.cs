/*
 * Keeps process-wide logging settings in static properties and passes them to
 * Log4NetConfigurationHelper. ConfigureLogging reads app settings and lets command-line values
 * override them. It may append a specific name to the file, then calls Initialize, which stores
 * the values, may add a job id to the file name and configures log4net once. Later changes to
 * IsLogFileEnabled or IsLogDebug reconfigure only when the value actually changes. The remaining
 * methods read the debug event buffer or clean up log files using the stored LogFile and
 * separation flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ZALVAVIA.Automator.Globals.Extensions;
using ZALVAVIA.Automator.Globals.Logging.log4net;


namespace ZALVAVIA.Automator.Globals
{
    public static class Logg
    {
        /// <summary>
        /// Set only by Initialize, after any job id suffix has been added.
        /// </summary>
        public static string LogFile { get; private set; }

        public static string ActualLogFile
        {
            get { return Log4NetConfigurationHelper.ActualLogFile; }
        }

        private static bool _isLogFileEnabled;
        public static bool IsLogFileEnabled
        {
            get
            {
                return _isLogFileEnabled;
            }
            set
            {
                // Assigning the current value does nothing; otherwise log4net is reconfigured with
                // the other values stored by Initialize.
                if (_isLogFileEnabled == value)
                    return;

                _isLogFileEnabled = value;
                Log4NetConfigurationHelper.Configure(LogFile, LogSplitSize, IsLogSeparationEnabled, value, LogLevel);
            }
        }

        /// <summary>
        /// Keeps its previous value when Initialize receives null, and forceSingleLogFile forces it
        /// to false.
        /// </summary>
        public static bool IsLogSeparationEnabled { get; private set; }

        private static bool _isLogDebug;
        public static bool IsLogDebug
        {
            get
            {
                return _isLogDebug;
            }
            set
            {
                if (_isLogDebug != value)
                {
                    _isLogDebug = value;
                    Log4NetConfigurationHelper.SetDebugLogEnabled(value);
                }
            }
        }

        /// <summary>
        /// Stays "Info" until Initialize replaces it.
        /// </summary>
        public static string LogLevel { get; private set; } = "Info";

        /// <summary>
        /// Zero until Initialize sets it; ConfigureLogging passes Int32.MaxValue unless config or
        /// the command line give another value.
        /// </summary>
        public static int LogSplitSize { get; private set; }

        public static void Initialize(string logFile, bool isEnabled, bool isDebug, string jobId, string logLevel, int logSplitSize, bool? isLogSeparationEnabled = null, bool forceSingleLogFile = false)
        {
            LogLevel = logLevel;
            LogFile = logFile;
            // The backing field is written directly so the property setter does not trigger an
            // early Configure; configuration happens once at the end.
            _isLogFileEnabled = isEnabled;
            if (isLogSeparationEnabled != null)
                IsLogSeparationEnabled = isLogSeparationEnabled.Value;
            // One log file for all processes: no per-process separation.
            if (forceSingleLogFile)
                IsLogSeparationEnabled = false;
            LogSplitSize = logSplitSize;

            //Only use jobid for automator log
            if (IsLogSeparationEnabled && !string.IsNullOrEmpty(LogFile) && !string.IsNullOrEmpty(jobId) && !LogFile.Contains("_jobid") && !LogFile.Contains("WorkflowService") && !LogFile.Contains("_message_"))
                LogFile = Path.Combine(Path.GetDirectoryName(LogFile), Path.GetFileNameWithoutExtension(LogFile) + "_jobid_" + jobId + Path.GetExtension(LogFile));
            // By this point LogFile may carry the job id. With separation on, "C:\logs\auto.log"
            // and job "42" become "C:\logs\auto_jobid_42.log". This is skipped when the name
            // already contains "_jobid", "WorkflowService" or "_message_". The IsLogDebug setter
            // then toggles the debug buffer only if the flag changed.
            IsLogDebug = isDebug;
            Log4NetConfigurationHelper.Configure(LogFile, LogSplitSize, IsLogSeparationEnabled, IsLogFileEnabled, LogLevel);
        }

        /// <summary>
        /// When both file logging and separation are on, deletes zero-length files in the log
        /// folder whose names contain the current process id in brackets. Every failure, for a
        /// single file or for the whole search, is swallowed.
        /// </summary>
        public static void DeleteUnsolicitedEmptyLogs()
        {
            try
            {
                if (IsLogFileEnabled && IsLogSeparationEnabled)
                {
                    //delete empty logfiles from this pid
                    var directory = Path.GetDirectoryName(LogFile);
                    // Windows file wildcards give brackets no special meaning, so "*[1234]*"
                    // matches "[1234]" anywhere in the name.
                    var search = "*[" + Process.GetCurrentProcess().Id + "]*";
                    var myLogs = Directory.GetFiles(directory, search);
                    if (myLogs != null)
                    {
                        foreach (var file in myLogs)
                        {
                            var fileInfo = new FileInfo(file);
                            if (fileInfo.Length == 0)
                            {
                                try
                                {
                                    File.Delete(file);
                                }
                                catch
                                {
                                    ;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                ;
            }
        }

        public static void ClearLogDebug()
        {
            // Does nothing when no debug buffer exists.
            Log4NetConfigurationHelper.LogDebug?.Clear();
        }


        /// <summary>
        /// Formats each buffered event as "local time;marker;;message", where the marker is "!" for
        /// Error level or above and a space below it. startIndex skips that many earlier events so
        /// a caller can fetch only the new ones; null means no debug buffer exists.
        /// </summary>
        public static List<string> GetLogDebug(int startIndex = 0)
        {
            var logEvent = Log4NetConfigurationHelper.LogDebug;
            if (logEvent == null)
                return null;
            // The "G" format uses the current culture's short date and long time pattern.
            return logEvent.GetEvents().Skip(startIndex).Select(loggingEvent => loggingEvent.TimeStamp.ToLocalTime().ToString("G") + ";" + (loggingEvent.Level < log4net.Core.Level.Error ? " " : "!") + ";;" + loggingEvent.RenderedMessage).ToList();
        }

        /// <summary>
        /// Hands the stored file name and separation flag to the helper, which decides what to
        /// delete.
        /// </summary>
        public static void DeleteLogFile()
        {
            Log4NetConfigurationHelper.DeleteLogFile(LogFile, IsLogSeparationEnabled);
        }

        /// <summary>
        /// Configures the logging for a console application based on process commandline args and application config setting.
        /// </summary>
        /// <param name="commandLineArgs">Commandline args of process</param>
        /// <param name="specificLogName">Specific log name (e.g. WorkflowService... results in LogFileName_specificLogName.log) (only used if LogSeparation is enabled) (or if Automator is logging)</param>
        /// <param name="useJobIdInPath">Use r_job_id from config or commandline to modify log path.</param>
        /// <param name="allowSingleProcessLocking"></param>
        public static void ConfigureLogging(Dictionary<string, string> commandLineArgs = null, string specificLogName = null, bool useJobIdInPath = true, bool allowSingleProcessLocking = true)
        {
            //Set standard log file
            string jobId = null;
            // Settings are read first, and the command-line entries "r_job_id", "log",
            // "log_enabled", "log_separation", "log_split_bytes" and "log_level" replace them.
            var path = Config.GetAppSetting("log", string.Empty);
            var logEnabled = Config.GetAppSetting("log_enabled", false);
            var logSeparation = Config.GetAppSetting("log_separation", false);
            var logSplitSize = Config.GetAppSetting("log_split_bytes", Int32.MaxValue);
            var logLevel = Config.GetAppSetting("log_level", "Info");
            bool isLogFileSolicited = false;

            //Overwrite config or add log config from process commandline via dictionary
            if (commandLineArgs != null)
            {
                if (commandLineArgs.ContainsKey("r_job_id"))
                    jobId = commandLineArgs["r_job_id"];
                if (commandLineArgs.ContainsKey("log"))
                {
                    path = commandLineArgs["log"];
                    // A log path given on the command line counts as solicited, and that keeps
                    // specificLogName out of the file name below.
                    isLogFileSolicited = true;
                }
                commandLineArgs.SetValueIfFlagIsInDictionary("log_enabled", enabled => logEnabled = enabled);
                commandLineArgs.SetValueIfFlagIsInDictionary("log_separation", separation => logSeparation = separation);
                if (commandLineArgs.ContainsKey("log_split_bytes"))
                {
                    try
                    {
                        // A value that does not convert to int is ignored, and the configured size
                        // stays.
                        logSplitSize = Convert.ToInt32(commandLineArgs["log_split_bytes"]);
                    }
                    catch { }
                }
                if (commandLineArgs.ContainsKey("log_level"))
                {
                    logLevel = commandLineArgs["log_level"];
                }
            }
            if (!isLogFileSolicited && logSeparation && !string.IsNullOrEmpty(specificLogName) && !String.IsNullOrEmpty(path)) //Only use specific log name if log file not solicited
            {
                var logFileName = Path.GetFileNameWithoutExtension(path);
                // The name is appended with no separator, so "C:\logs\auto.log" with
                // "_WorkflowService" becomes "C:\logs\auto_WorkflowService.log". C:\temp is used
                // when GetDirectoryName returns null.
                path = Path.Combine(Path.GetDirectoryName(path) ?? @"C:\temp", logFileName + specificLogName + Path.GetExtension(path));
            }

            // Debug buffering always starts off here. Because a non-null bool is passed,
            // Initialize always overwrites the separation flag, and the flag is on only when both
            // the setting and allowSingleProcessLocking are true. With useJobIdInPath false an
            // empty job id is sent, so no suffix is added.
            Globals.Logg.Initialize(path, logEnabled, false, useJobIdInPath ? jobId : string.Empty, logLevel, logSplitSize, allowSingleProcessLocking && logSeparation);
        }
    }
}

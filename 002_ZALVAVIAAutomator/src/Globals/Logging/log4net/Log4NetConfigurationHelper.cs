/*
 * Sets up log4net as the backend behind Common.Logging and keeps one rolling file appender in step
 * with the settings passed in. Configure sets the root level and builds a pattern layout. It then
 * creates, retargets or removes the file appender, and it also drops the first console appender on
 * the root. The FileAppender property queries the repository on every use, so each method sees
 * whatever appender Configure last left in place. DeleteLogFile and the private name helper share
 * the same per-process naming rule. SetDebugLogEnabled attaches an in-memory appender once and
 * afterwards only changes its threshold.
 */
namespace ZALVAVIA.Automator.Globals.Logging.log4net
{
    using Common.Logging.Configuration;
    using Common.Logging.Log4Net;
    using Common.Logging.Simple;
    using global::log4net;
    using global::log4net.Appender;
    using global::log4net.Core;
    using global::log4net.Filter;
    using global::log4net.Layout;
    using global::log4net.Repository.Hierarchy;
    using global::log4net.Util;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    /// <summary>
    ///     Helper class for log4net logger configuration
    /// </summary>
    internal static class Log4NetConfigurationHelper
    {
        /// <summary>
        ///     Gets the debug memory appender, or null if never enabled
        /// </summary>
        public static MemoryAppender LogDebug { get; private set; }

        /// <summary>
        /// Not cached: each read takes the first RollingFileAppender in the default repository, so
        /// a later read reflects appenders that Configure added or removed, and gives null when
        /// none exists.
        /// </summary>
        private static RollingFileAppender FileAppender => LogManager.GetRepository().GetAppenders().FirstOrDefault(appender => appender is RollingFileAppender) as RollingFileAppender;

        #region Public Methods and Operators

        /// <summary>
        ///     Gets the actual log file used.
        /// </summary>
        /// <returns>The file if logging to file is enabled (<see cref="Configure"/> last called with true), otherwise null.</returns>
        public static string ActualLogFile => FileAppender?.File;

        /// <summary>
        ///     Configures the Common.Logging.LogManager.
        /// </summary>
        /// <param name="logFilePath">
        /// File path of the log file. No log file is set up when left null or empty.
        /// </param>
        /// <param name="logSplitSize">
        /// Maximum size of a logging file.
        /// </param>
        /// <param name="isLogSeparationEnabled">Enable log files to be separated</param>
        /// <param name="isLogFileEnabled">Enables output to log file</param>
        /// <param name="logLevel">CombinedLogLevel of logged messages.</param>
        public static void Configure(
            string logFilePath, 
            int logSplitSize, 
            bool isLogSeparationEnabled, 
            bool isLogFileEnabled, 
            string logLevel)
        {
            // Only a no-op adapter is replaced, so an adapter installed elsewhere is kept and
            // repeated calls don't create a new one each time.
            if (Common.Logging.LogManager.Adapter is NoOpLoggerFactoryAdapter)
            {
                Common.Logging.LogManager.Adapter =
                    new Log4NetLoggerFactoryAdapter(new NameValueCollection());
            }

            // make the following field available for use throughout the application: %property{pid}
            GlobalContext.Properties["pid"] = Process.GetCurrentProcess().Id;

            // The cast relies on the default repository being a Hierarchy, log4net's standard
            // repository type; the root logger is then changed directly.
            var h = (Hierarchy)LogManager.GetRepository();
            // The level is found by name in the hierarchy's level map, so logLevel has to match a
            // registered level name such as "DEBUG" or "INFO".
            h.Root.Level = h.LevelMap[logLevel];

            // The layout is built even when no path is given, so an already attached file appender
            // still receives it at the end of this branch.
            if (isLogFileEnabled)
            {
                var messageFormat = Config.GetAppSetting("log_message_format", string.Empty);
                // An empty result, whether from the setting or from the empty default passed in,
                // selects the built-in pattern.
                if (string.IsNullOrEmpty(messageFormat))
                {
                    var dtFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
                    // The timestamp follows the current culture; with en-US it becomes "M/d/yyyy
                    // h:mm:ss tt", so log dates look different on machines with other culture
                    // settings.
                    var dateTimeFormat = dtFormat.ShortDatePattern + " " + dtFormat.LongTimePattern;
                    // Fields are separated by semicolons; customLogLevel and customStackTrace are
                    // resolved by the converters added below, and %property{pid} by the process id
                    // stored above.
                    messageFormat = "%date{" + dateTimeFormat + "};%customLogLevel;%appdomain:%property{pid};%message;%customStackTrace;[Thread %thread];%newline";
                }

                var layout = new PatternLayout
                                 {
                                     ConversionPattern = messageFormat
                                 };
                // Converters are added before ActivateOptions because that call parses the
                // pattern; tokens added later would not be recognised.
                layout.AddConverter("customLogLevel", typeof(CustomLogLevelPatternConverter));
                layout.AddConverter("customStackTrace", typeof(StackTraceOnErrorPatternConverter));
                layout.ActivateOptions();

                // With no path, no appender is created or retargeted, but an existing one still
                // gets the new layout below.
                if (!string.IsNullOrEmpty(logFilePath))
                {
                    var actualLogFilePath = logFilePath;
                    if (isLogSeparationEnabled)
                    {
                        // Separation gives each process its own file: C:\logs\app.log becomes
                        // C:\logs\app.[1234].log for process 1234.
                        actualLogFilePath = GetExclusiveLockFileName(actualLogFilePath);
                    }

                    // Only one file appender is managed: when none exists it is created and
                    // attached to the root, otherwise the existing one is retargeted in place.
                    if (FileAppender == null)
                    {
                        // MaxSizeRollBackups of -1 keeps every rolled file, and StaticLogFileName
                        // keeps writing under the same name. A size with no KB/MB/GB suffix is
                        // read as bytes, so 10485760 means 10 MB. MinimalLock lets several
                        // processes share one file, while per-process files hold an ExclusiveLock.
                        var newFileAppender = new RollingFileAppender
                                                  {
                                                      AppendToFile = true,
                                                      File = actualLogFilePath,
                                                      MaxSizeRollBackups = -1,
                                                      MaximumFileSize = logSplitSize.ToString(),
                                                      RollingStyle = RollingFileAppender.RollingMode.Size,
                                                      StaticLogFileName = true,
                                                      LockingModel = !isLogSeparationEnabled ? (global::log4net.Appender.FileAppender.LockingModelBase)new global::log4net.Appender.FileAppender.MinimalLock() : new global::log4net.Appender.FileAppender.ExclusiveLock(),
                                                      Layout = layout
                                                  };

                        // Activated before it is attached, so the appender is ready when the first
                        // event arrives.
                        newFileAppender.ActivateOptions();
                        h.Root.AddAppender(newFileAppender);
                    }
                    else
                    {
                        // The new file, size and lock only take effect once ActivateOptions runs
                        // after them and reopens the file.
                        FileAppender.File = actualLogFilePath;
                        FileAppender.MaximumFileSize = logSplitSize.ToString();
                        FileAppender.LockingModel = !isLogSeparationEnabled ? (global::log4net.Appender.FileAppender.LockingModelBase)new global::log4net.Appender.FileAppender.MinimalLock() : new global::log4net.Appender.FileAppender.ExclusiveLock();
                        FileAppender.ActivateOptions();
                    }
                }

                // Runs for a new appender and for an existing one alike; when logFilePath was
                // empty, setting this layout is the only change made to an existing appender.
                if (FileAppender != null)
                {
                    FileAppender.Layout = layout;
                    FileAppender.ActivateOptions();
                }
            }
            else
            {
                // Disabling file output detaches the appender from the root and closes it,
                // releasing the file; a later Configure with file output creates a new one.
                var remove = FileAppender;
                if (remove != null)
                {
                    h.Root.RemoveAppender(remove);
                    remove.Close();
                }
            }

            // Only the first console appender found is recorded and removed, and the removal runs
            // after the loop rather than while the collection is being enumerated.
            IAppender console = null;
            foreach (var appender in h.Root.Appenders)
            {
                if (appender is ConsoleAppender)
                {
                    console = appender;
                    break;
                }
            }

            if (console != null)
            {
                h.Root.RemoveAppender(console);
            }

            // Marks the hierarchy as configured, so log4net no longer treats the repository as
            // unconfigured after this programmatic setup.
            h.Configured = true;
        }

        /// <summary>
        /// Sets the debug logger to enabled or disabled.
        /// </summary>
        public static void SetDebugLogEnabled(bool enabled)
        {
            // The memory appender is created and attached on the first call only; later calls
            // reuse the same instance.
            if (LogDebug == null)
            {
                LogDebug = new MemoryAppender();
                // The filter accepts every level from All to Off, so the Threshold set below alone
                // decides what the appender keeps.
                LogDebug.AddFilter(
                    new LevelRangeFilter
                    {
                        AcceptOnMatch = true,
                        LevelMin = Level.All,
                        LevelMax = Level.Off
                    });
                LogDebug.ActivateOptions();
                ((Hierarchy)LogManager.GetRepository()).Root.AddAppender(LogDebug);
            }

            // Disabling raises the threshold to Off so new events are dropped, but the appender
            // stays attached and the events it already holds remain in memory.
            LogDebug.Threshold = enabled ? Level.All : Level.Off;
        }
        
        /// <summary>
        /// A null or empty basePath does nothing. If an appender exists, its actual File is deleted
        /// and basePath is not used for the name. Otherwise the name is built from basePath with
        /// the same per-process rule as Configure.
        /// </summary>
        public static void DeleteLogFile(string basePath, bool isLogSeparationEnabled)
        {
            if (string.IsNullOrEmpty(basePath))
            {
                return;
            }

            var appender = FileAppender;
            var file = basePath;
            if (appender == null)
            {
                if (isLogSeparationEnabled)
                {
                    file = GetExclusiveLockFileName(basePath);
                }
            }
            else
            {
                file = appender.File;
            }

            // An exclusive lock keeps the file open, so the appender is switched to MinimalLock
            // for the delete and the exclusive lock is restored afterwards.
            var isExclusiveLock = appender?.LockingModel is global::log4net.Appender.FileAppender.ExclusiveLock;

            if (isExclusiveLock)
            {
                appender.LockingModel = new global::log4net.Appender.FileAppender.MinimalLock();
                appender.ActivateOptions();
            }

            try
            {
                // Any failure, such as the file being in use or its directory not existing, is
                // swallowed, so the caller cannot tell whether the file was removed.
                File.Delete(file);
            }
            catch (Exception)
            {
                // do not do anything
            }

            if (isExclusiveLock)
            {
                // Reactivating reopens the file under the exclusive lock, which can create it
                // again right after a successful delete.
                appender.LockingModel = new global::log4net.Appender.FileAppender.ExclusiveLock();
                appender.ActivateOptions();
            }
        }

        /// <summary>
        /// Inserts ".[%processid]" before the extension and expands it with log4net's
        /// PatternString, so D:\log\run.txt for process 42 gives D:\log\run.[42].txt. If FileInfo
        /// reports no directory name, an ArgumentException is thrown instead.
        /// </summary>
        private static string GetExclusiveLockFileName(string basePath)
        {
            var fileInfo = new FileInfo(basePath);
            if (fileInfo == null || string.IsNullOrEmpty(fileInfo.DirectoryName))
            {
                throw new ArgumentException($@"Unable to determine exclusive lock file name for base path '{basePath}'.", "basePath");
            }

            // A file with no extension just ends in the bracketed id, so log becomes log.[42].
            var patternString = new PatternString(System.IO.Path.Combine(fileInfo.DirectoryName, System.IO.Path.GetFileNameWithoutExtension(fileInfo.Name) + ".[%processid]" + fileInfo.Extension));
            return patternString.Format();
        }

        #endregion
    }
}

/*
 * Runs validation jobs through a runner per job, capped at a configurable number of parallel jobs,
 * and keeps an optional queue of pending jobs (the multi-run) that a thread-pool loop feeds into
 * free slots. StartJob registers each started runner in _threads. JobCompleted and AbortJob drop
 * it, which frees the slot the loop is waiting for. Progress, result and report updates are
 * forwarded to the presenter under the same lock as the job tables. Initialize must run first,
 * because every presenter call goes through the static _presenter it sets.
 */
using Common.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;

namespace eValidatorBatchProcessing.Model
{
    class JobController {
        
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<JobController>);
        private static ILog Logger { get { return LoggerLazy.Value; } }

        /// <summary>
        /// Refreshed from Util.MaxParallel on every StartJob call, so a changed setting applies to
        /// the next start.
        /// </summary>
        private static int _maxJobs;
        /// <summary>
        /// Kept equal to the number of entries in _threads; StartJob recomputes it from
        /// _threads.Count before comparing.
        /// </summary>
        private static int _runningJobs = 0;

        /// <summary>
        /// Runners of started jobs, keyed by job id; an entry holds a slot until JobCompleted or
        /// AbortJob removes it.
        /// </summary>
        private static Dictionary<string, IWorkerBee> _threads = new Dictionary<string, IWorkerBee>();
        internal static object MyLock = new object();
        
        // Multi-Run
        private static Dictionary<string, Dictionary<string, string>> _multiRun = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Guards _threads, _multiRun and the presenter calls made from this class.
        /// </summary>
        private static object _myLock = new object();

        /// <summary>
        /// Checked by the multi-run loop between attempts; StopAll sets it to end the loop.
        /// </summary>
        internal bool IsAbort = false;

        public static string RunnerExecutablePath { get; set; }

        internal static string ConfigFileOrFolder;

        private static PMainForm _presenter;
        
        public void Initialize(String configFileOrFolder, PMainForm presenter) {
            var configFolder = configFileOrFolder;
            if (File.Exists(configFileOrFolder))
                configFolder = Path.GetDirectoryName(configFileOrFolder);
            // The raw argument is stored, not the folder derived above; only one trailing
            // backslash is trimmed, e.g. "C:\cfg\" becomes "C:\cfg".
            ConfigFileOrFolder = configFileOrFolder;

            // Workaround
            if (ConfigFileOrFolder.EndsWith("\\"))
                ConfigFileOrFolder = ConfigFileOrFolder.Substring(0, ConfigFileOrFolder.Length - 1);

            _presenter = presenter;
        }

        public static void Shutdown() { }

        #region Multi-Run
        /// <summary>
        /// Adding a setting key already present for the same job id throws ArgumentException from
        /// Dictionary.Add, leaving earlier keys of this call in place.
        /// </summary>
        public void AddToMultiRun(String jobId, Dictionary<string, string> jobSettings) {
            lock (_myLock) {
                if (!_multiRun.ContainsKey(jobId)) {
                    _multiRun.Add(jobId, new Dictionary<string, string>());
                }
                foreach (var kvPair in jobSettings) {
                    _multiRun[jobId].Add(kvPair.Key, kvPair.Value);
                }
            }
        }

        public void StartMultiRun() {
            IsAbort = false;
            // Each pass snapshots the queued ids under the lock and tries to start the first one
            // the dictionary enumerates. It retries once per second while StartJob returns false
            // because no slot is free. The loop ends when the queue is empty or IsAbort is set.
            WaitCallback multiRunCallback = new WaitCallback((o) => {
                var jobList = new List<string>();

                bool loopEnd = false;
                while (!loopEnd && !IsAbort) {
                    jobList.Clear();
                    lock (_myLock) {
                        foreach (string jobId in _multiRun.Keys) {
                            jobList.Add(jobId);
                        }
                    }
                    if (jobList.Count > 0) {
                        bool started = false;
                        while (!started && !IsAbort) {
                            try {
                                started = StartJob(jobList[0], _multiRun[jobList[0]]);
                            }
                            catch {
                                // An exception counts as started, so a failing job is removed from
                                // the queue instead of being retried forever.
                                started = true;
                            }
                            if (!started)
                                Thread.Sleep(1000);
                            if (started) lock (_myLock) _multiRun.Remove(jobList[0]);
                        }
                    }
                    else {
                        loopEnd = true;
                        lock (_myLock) _multiRun.Clear();
                    }
                }
            });
            ThreadPool.QueueUserWorkItem(multiRunCallback, null);
        }

        public void StopAll() {
            // Clearing the queue first keeps the loop from starting new jobs while running ones
            // are aborted.
            lock (_myLock) _multiRun.Clear();
            IsAbort = true;
            // Stop all!
            foreach (KeyValuePair<string,IWorkerBee> xThread in _threads.ToList()) {
                AbortJob(xThread.Key);
            }
            _runningJobs = 0;
        }

        public bool IsMultiRun() {
            return _multiRun.Count > 0;
        }
        #endregion

        /// <summary>
        /// Returns false only when all slots are taken or jobId is null or empty, which makes the
        /// multi-run loop wait and retry. It returns true when the runner starts, when the id is
        /// already running and nothing is started, and when starting throws. Example: MaxParallel 2
        /// with two entries in _threads gives false.
        /// </summary>
        public bool StartJob(string jobId, Dictionary<string, string> jobSettings) {
            lock (_myLock) {
                // Get max parallel from settings
                _maxJobs = Util.MaxParallel;
                _runningJobs = _threads.Count;
                // Check if a thread is available otherwise return false
                if (_runningJobs < _maxJobs) {    // Double check if theire is a free thread
                    try {
                        if (String.IsNullOrEmpty(jobId))
                            return false;
                        try {
                            // Start Job
                            IWorkerBee job = new Runner(JobController.RunnerExecutablePath);
                            if (job != null) {
                                if (!_threads.ContainsKey(jobId)) {     // Security
                                    // The entry is added before RunJob so the slot is already
                                    // counted if the runner reports completion right away.
                                    _threads.Add(jobId, job);
                                    job.RunJob(jobId, jobSettings);
                                    _runningJobs++;
                                }
                            }
                            else {
                                Logger.Info("Error creating Runner");
                            }
                        }
                        catch (Exception ex) {
                            // A failed start gives its slot back so it does not stay counted as
                            // running.
                            if (_threads.ContainsKey(jobId))
                                _threads.Remove(jobId);
                            Logger.Error(ex.Message, ex);
                        }

                    }
                    catch (Exception ex) {
                        if (_threads.ContainsKey(jobId))
                            _threads.Remove(jobId);
                        Logger.Error(ex.Message, ex);
                    }
                }
                else {
                    return false;
                }
                return true;
            }
        }
        
        /// <summary>
        /// Frees the job's slot if it is still tracked and writes the final status. With a license
        /// problem and no error text, the license message is then overwritten by Aborted or
        /// Completed. Non-empty error text always wins.
        /// </summary>
        public static void JobCompleted(string jobId, bool isAborted, bool isLicenseProblem, string error) {
            lock (_myLock) {
                if (_threads.ContainsKey(jobId)) {
                    _threads.Remove(jobId);
                    _runningJobs--;
                }
                if (isLicenseProblem) {
                    _presenter.UpdateJobRow(jobId, "Progress", I18N.L10NEx("i18n_batch_license_problem", "Not licensed"), true);
                }
                if (!String.IsNullOrEmpty(error)) {
                    _presenter.UpdateJobRow(jobId, "Progress", error, true);
                }
                else {
                    _presenter.UpdateJobRow(jobId, "Progress", isAborted ? I18N.L10NEx("i18n_batch_aborted", "Aborted") : I18N.L10NEx("i18n_batch_completed", "Completed"), true);
                }
                _presenter.JobCompleted(jobId);
            }
        }

        public static void AbortJob(string jobId) {
            lock (_myLock) {
                if (_threads.ContainsKey(jobId)) {
                    try {
                        // The current Windows user name is passed to the runner's abort; a failure
                        // is only logged, and the job is still removed below.
                        _threads[jobId].AbortJob(null, Environment.UserName);
                    }
                    catch (Exception ex) {
                        Logger.Error((formatMessageHandler) => formatMessageHandler("Error aborting job {0}", jobId), ex);
                    }

                    _runningJobs--;
                    _threads.Remove(jobId);

                    if (_multiRun.ContainsKey(jobId)) {
                        _multiRun.Remove(jobId);
                    }
                } // Remove it from the Multi-Run too if neccessary
                else if (_multiRun.ContainsKey(jobId)) {
                    _multiRun.Remove(jobId);
                    _presenter.UpdateJobRow(jobId, "Progress", I18N.L10NEx("i18n_batch_aborted", "Aborted"), true);
                    _presenter.JobCompleted(jobId);
                }
            }
        }

        public static void UpdateProgress(string jobId, string value) {
            lock (_myLock) {
                _presenter.UpdateJobRow(jobId, "Progress", value, true);
            }
        }

        public static void UpdateResults(string jobId, string value) {
            lock (_myLock) {
                // Expected format after the prefix is "key:count;...|message;...|color", with the
                // color part optional. Counts and messages are both reversed, so they still pair
                // by index.
                value = value.Replace("L10NResults:", "");
                var valueArray = value.Split('|');
                var numberrs = valueArray[0].Split(';').Reverse().ToArray();
                var messages = valueArray[1].Split(';').Reverse().ToArray();
                String messageColor = "#00AA00";    // Set default color
                if (valueArray.Length > 2)
                    messageColor = valueArray[2];
                var absColor = messageColor;

                var messageDict = new Dictionary<string, Tuple<string,string>>();

                int i = 0;
                foreach (var number in numberrs) {
                    // Example: "E:2;W:0|red;blue" gives W→("0","blue") and E→("2","red"). The
                    // cells show "W:0" and "E:2", and the color becomes red, the message of the
                    // first non-zero count in enumeration order.
                    messageDict.Add(number.Split(':')[0], new Tuple<string, string>(number.Split(':')[1], messages[i]));
                    i++;
                }
                foreach (var keyValuePair in messageDict) {
                    _presenter.UpdateJobRow(jobId, keyValuePair.Key, keyValuePair.Key + ":" + keyValuePair.Value.Item1, false);
                    // Store Error Message color - PDF+ only
                    if (!(keyValuePair.Value.Item1).Equals("0")) {
                        // Only the first non-zero count sets the color; later ones are skipped
                        // while it differs from the default or the given color.
                        if (messageColor == absColor) // If First Error -> Set Color
                            messageColor = keyValuePair.Value.Item2;
                    }
                }

                _presenter.SetResultColor(jobId, messageColor);
            }
        }

        #region Public Methods
        /// <summary>
        /// Determines if there a running jobs
        /// </summary>
        /// <param name="jobId">Optional - If a jobId is passed, it checks if this job is running</param>
        /// <returns>True if there is at least one job runing</returns>
        public bool IsJobRunning(String jobId = null) {
            lock (_myLock) {
                if (String.IsNullOrEmpty(jobId)) {
                    // Queued multi-run jobs also count as running, so this stays true until the
                    // queue is empty and all slots are free.
                    return _runningJobs > 0 || _threads.Count > 0 || _multiRun.Count > 0;
                }
                else {
                    return _threads.ContainsKey(jobId) || _multiRun.ContainsKey(jobId);
                }
            }
        } 

        public static void SetReport(string jobId, string report) {
            lock (_myLock) {
                _presenter.SetReport(jobId, report);
            }
        } 
        #endregion
    }
}

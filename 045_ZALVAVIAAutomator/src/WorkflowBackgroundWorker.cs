/*
 * Runs either a full validation workflow or a chosen subset of it on a background thread, and
 * turns the engine's progress callbacks into stored profile values. OnDoWork picks the path from
 * its argument: a dictionary leads to RunSubset and null leads to RunValidation. Both paths
 * subscribe ProgressMain and ProgressStep to the container's runtime-data events for the length of
 * the run and unsubscribe in finally. The two progress methods pack their values into an object
 * array tagged "main" or "step" and pass it to ReportProgress, and OnProgressChanged reads the
 * array back by the same positions. Abort and the progress methods share the container's lock and
 * its IsAborted flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Common.Logging;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator
{
    public class WorkflowBackgroundWorker : BackgroundWorker
    {
        /// <summary>
        /// Shared engine container that supplies the lock, runtime data, profile data and thread
        /// manager used by every method here.
        /// </summary>
        EngineContainer _container;

        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowBackgroundWorker>);
        private static ILog Logger => LoggerLazy.Value;


        /// <summary>
        /// Set at the start of OnDoWork to the thread that runs the work.
        /// </summary>
        public Thread WorkerThread { get; set; }

        public WorkflowBackgroundWorker(EngineContainer c)
            : base()
        {
            _container = c;

            // Every ReportProgress call from ProgressMain or ProgressStep is routed to
            // OnProgressChanged through this subscription.
            ProgressChanged += new ProgressChangedEventHandler(OnProgressChanged);
        }

        /// <summary>
        /// Reports overall progress for one item. Nothing is sent while the runtime flag
        /// r_stop_progress_reporting is true (it counts as false when unset) or after an abort. The
        /// array layout ["main", guid, percent, text, note] must match the indices read in
        /// OnProgressChanged.
        /// </summary>
        internal void ProgressMain(string itemGUID, double iOverallProgress, string text, string additionalNote)
        {
            lock (_container.ThisLock)
            {
                if (_container.RuntimeData.Get("r_stop_progress_reporting", false))
                    return;

                if (_container.ThreadManager.IsAborted)
                    return;
                ReportProgress(0, new object[] { "main", itemGUID, iOverallProgress, text, additionalNote });
            }
        }


        /// <summary>
        /// Reports progress of the current step as ["step", percent, text, note, max]. With
        /// ShowThreadInfo on, the text gets a thread-count prefix, so 3 threads and the text "Copy"
        /// give "[Threads: 3] Copy".
        /// </summary>
        internal void ProgressStep(double iStepProgress, string text, string additionalNote, double iProgressStepMax)
        {
            lock (_container.ThisLock)
            {
                if (_container.RuntimeData.Get("r_stop_progress_reporting", false))
                    return;

                if (_container.ThreadManager.IsAborted)
                    return;

                if (_container.ThreadManager.ShowThreadInfo)
                    ReportProgress(0, new object[] { "step", iStepProgress, "[Threads: " + _container.ThreadManager.Threads.Count.ToString() + "] " + text, additionalNote, iProgressStepMax });
                else
                    ReportProgress(0, new object[] { "step", iStepProgress, text, additionalNote, iProgressStepMax });
            }
        }





        /// <summary>
        /// Anything not tagged "main" is read as a step. A non-empty note is appended after a
        /// semicolon, so "Scanning" with the note "x" is stored as "Scanning;x". Any cast or index
        /// failure is swallowed, so a malformed state never escapes the handler.
        /// </summary>
        void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                if (e.UserState == null)
                    return;

                var values = (object[])e.UserState;

                if (((string)values[0]).Equals("main"))
                {
                    double iCount = (double)values[2];
                    string sText = (string)values[3];
                    string sIA = (string)values[4];

                    if (!string.IsNullOrEmpty(sIA))
                        sText += ";" + sIA;

                    _container.ProfileData.Set("p_progress_main_percentage", iCount);
                    _container.ProfileData.Set("p_progress_main_text", sText);
                }
                else
                {
                    double iCount = (double)values[1];
                    string sText = (string)values[2];
                    string sIA = (string)values[3];

                    if (!string.IsNullOrEmpty(sIA))
                        sText += ";" + sIA;

                    _container.ProfileData.Set("p_progress_step_percentage", iCount);
                    _container.ProfileData.Set("p_progress_step_text", sText);
                }
            }
            catch { }
        }


        /// <summary>
        /// IsAborted is set before the lock is taken, so progress calls that are waiting on the
        /// lock return without reporting. Each registered thread is then aborted under the lock,
        /// with failures ignored, and the thread list is cleared after the lock is released.
        /// </summary>
        internal void Abort()
        {
            _container.ThreadManager.IsAborted = true;
            lock (_container.ThisLock)
            {
                foreach (KeyValuePair<int, Thread> th in _container.ThreadManager.Threads)
                {
                    try { th.Value.Abort(); }
                    catch { }
                }
            }
            _container.ThreadManager.Threads.Clear();
            Logger.Info("Aborted");
        }


        /// <summary>
        /// Cancels a pending ThreadAbortException on the current thread so it is not rethrown at
        /// the end of the catch block. An exception from the call, for example when no abort is
        /// pending, is ignored.
        /// </summary>
        internal void ResetAbort()
        {
            try { Thread.ResetAbort(); }
            catch { }
        }


        protected override void OnDoWork(DoWorkEventArgs e)
        {
            try
            {
                WorkerThread = Thread.CurrentThread;

                if (e.Argument != null)
                {
                    // A non-null argument must be a dictionary with a bool under
                    // "runSelectedOnly". Otherwise the cast throws, and the exception ends up in
                    // the worker's completion error.
                    if ((bool)((Dictionary<string, object>)e.Argument)["runSelectedOnly"])
                        RunSubset(true, e);
                    else
                        RunSubset(false, e);
                }
                else
                    RunValidation(null);


                // The final 100% values are reported only when the run was neither aborted nor
                // suspended, so a suspended run keeps its last progress.
                if (!_container.ThreadManager.IsAborted && !_container.ProfileData.IsSuspended)
                {
                    ProgressStep(100, "", "", 100);
                    ProgressMain("", 100, "", "");
                }
            }
            catch (ThreadAbortException)
            {
                // This ends the abort raised by Abort() here instead of letting it continue past
                // the handler.
                ResetAbort();
            }
        }


        /// <summary>
        /// Clears the abort flag, runs the container's full validation and, unless the run is
        /// suspended, copies the profile into the report folder and saves the report.
        /// </summary>
        internal void RunValidation(DoWorkEventArgs eva)
        {
            _container.ThreadManager.IsAborted = false;

            _container.RuntimeData.ProgressMain += new Action<string, double, string, string>(ProgressMain);
            _container.RuntimeData.ProgressAnchor += new Action<double, string, string, double>(ProgressStep);

            // The thread-count prefix setting is read once per run from r_show_threads.
            _container.ThreadManager.ShowThreadInfo = _container.RuntimeData.Get("r_show_threads", false);

            try
            {
                _container.RunValidation(false);

                if (!_container.ProfileData.IsSuspended)
                {
                    try
                    {
                        // The profile is copied only when both p_create_report and
                        // p_copy_profile_to_report are true, and each counts as true when unset.
                        // The target is the report path joined with "files\\profile.xml".
                        if (_container.ProfileData.Get("p_create_report", true) && _container.ProfileData.Get("p_copy_profile_to_report", true))
                            _container.ProfileData.SaveProfile(
                                Path.Combine(_container.RuntimeData.Reporting.GetReportPath(), "files\\profile.xml")
                                , true // Save Reporting Variables
                                , true, false);
                    }
                    catch (Exception ex)
                    {
                        // Save errors are logged only for unencrypted profiles. In both cases the
                        // run goes on to save the report.
                        if (!_container.ProfileData.IsEncrypted)
                            Logger.Error(handler => handler("Error saving profile as {0}", "files\\profile.xml"), ex);
                    }
                    // A step value of -1 is passed unchanged into p_progress_step_percentage. Main
                    // progress is held at 99 while the report is saved, and OnDoWork reports 100
                    // afterwards.
                    ProgressStep(-1, "", "", -1);
                    ProgressMain("", 99, ZALVAVIA.Automator.Globals.I18N.L10N("i18n_progress_compiling_report_files"), ""); //compiling report files...
                    _container.RuntimeData.Reporting.Save();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error in RunValidation (BackgroundWorker)", ex);
            }
            finally
            {
                // Removing a new delegate instance works because delegate equality compares target
                // and method.
                _container.RuntimeData.ProgressMain -= new Action<string, double, string, string>(ProgressMain);
                _container.RuntimeData.ProgressAnchor -= new Action<double, string, string, double>(ProgressStep);
            }


        }



        /// <summary>
        /// Runs part of the workflow using the argument keys "item", "modParams" and "impl". If the
        /// argument is not a dictionary, dic is null and the first lookup throws. Unlike
        /// RunValidation, exceptions are not caught here.
        /// </summary>
        internal void RunSubset(bool runSelectedOnly, DoWorkEventArgs eva)
        {
            var dic = eva.Argument as Dictionary<string, object>;

            _container.ThreadManager.IsAborted = false;

            _container.RuntimeData.ProgressMain += new Action<string, double, string, string>(ProgressMain);
            _container.RuntimeData.ProgressAnchor += new Action<double, string, string, double>(ProgressStep);

            try
            {
                string item = (string)dic["item"];
                _container.RunSubset(runSelectedOnly, item, (Dictionary<string, ActionParam>)dic["modParams"], (string)dic["impl"]);
            }
            finally
            {
                _container.RuntimeData.ProgressMain -= new Action<string, double, string, string>(ProgressMain);
                _container.RuntimeData.ProgressAnchor -= new Action<double, string, string, double>(ProgressStep);
            }

        }
    }
}

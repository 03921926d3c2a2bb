/*
 * Exposes a running workflow engine to an outside caller by turning each interface call into calls
 * on the held EngineContainer, its profile and runtime data, and its reporting. Runs start either
 * in the background through RunAll, which tracks progress in the EngineStatus string and finishes
 * in ValidationCompleted, or directly through RunItem, RunModule and RunFromItem. When a run ends
 * suspended, profile and runtime variables are written to the snapshot folder, and Resume later
 * reads the same files back before calling RunAll again. Result queries evaluate the reporting
 * data first and then serialize it as XML or a delimited string.
 */
using Common.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace ZALVAVIA.Automator
{
    public class LocalWorkflowEngineListener : IWorkflowEngineListener
    {
        /// <summary>
        /// Holds null before any run, "Executing" while a background run is active, "Completed" or
        /// "?" when it ends, and "Aborted" after a successful Abort; only "Executing" blocks a new
        /// RunAll.
        /// </summary>
        private string EngineStatus;
        private EngineContainer _engine;
        /// <summary>
        /// The logger is created on first use rather than when the type loads.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<LocalWorkflowEngineListener>);

        public LocalWorkflowEngineListener(EngineContainer engine)
        {
            this.Engine = engine;
        }

        #region Properties

        private static ILog Logger => LoggerLazy.Value;

        protected EngineContainer Engine
        {
            get
            {
                return _engine;
            }

            set
            {
                _engine = value;
            }
        }

        #endregion Properties

        #region IWorkflowEngineListener Operations

        public string SendSignal(string signal)
        {
            // Only logs the signal and echoes it back unchanged; no engine state is touched.
            Logger.Info(handler => handler("WorkflowEngineListener Signal received: {0}", signal));
            return signal;
        }


        public bool IsReadyForAdam()
        {
            // Reads a runtime flag and falls back to false when it has not been set.
            return Engine.RuntimeData.Get("r_ready_for_adam", false);
        }

        public void LoadCustomResources(string resName, string culture, string resxPath, bool logErrors = true, string scope = null)
        {
            // The four resource methods forward their arguments unchanged to the global I18N
            // helper; the Bool variants return its result.
            Globals.I18N.LoadCustomResources(resName, culture, resxPath, logErrors, scope);
        }

        public bool LoadCustomResourcesBool(string resName, string culture, string resxPath, bool logErrors = true, string scope = null)
        {
            return Globals.I18N.LoadCustomResourcesBool(resName, culture, resxPath, logErrors, scope);
        }

        public void PurgeResources(string culture, string resToPurge, string scope = null)
        {
            Globals.I18N.PurgeResources(culture, resToPurge, scope);
        }

        public bool PurgeResourcesBool(string culture, string resToPurge, string scope = null)
        {
            return Globals.I18N.PurgeResourcesBool(culture, resToPurge, scope);
        }

        public void Abort(bool keepReports)
        {
            try
            {
                // The worker is stopped before anything is saved, so the report reflects only the
                // parts that ran up to this point.
                Engine.AbortWorker();

                if (keepReports)
                {
                    try
                    {
                        //this will make sure reports can be generated with results from the completed proile parts.
                        if (Engine.ProfileData.Get("p_create_report", true) && Engine.ProfileData.Get("p_copy_profile_to_report", true))
                        {
                            Engine.ProfileData.SaveProfile(System.IO.Path.Combine(Engine.RuntimeData.Reporting.GetReportPath(), "files\\profile.xml"), true, true, false); //do not save attachments, persist disabled child status, sort chronologically
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed save is logged only for an unencrypted profile; either way the
                        // failure does not stop the incomplete-results note and the report save
                        // below.
                        if (!Engine.ProfileData.IsEncrypted)
                        {
                            Logger.Error(handler => handler("Error saving profile as {0}", "files\\profile.xml"), ex);
                        }
                    }
                    Engine.RuntimeData.Reporting.AddContext("__I18N_RPT_NOTE", Globals.I18N.L10N("i18n_results_are_incomplete"));
                    Engine.RuntimeData.Reporting.Save();
                }

                // Reached only when every step above succeeds; any exception instead leaves the
                // status unchanged and is rethrown as a fault with the original message.
                EngineStatus = "Aborted";
            }
            catch (Exception ex)
            {
                throw Globals.ExceptionHandling.CreateFaultException(ex.Message);
            }
        }

        public object Get(string key, object defaultValue = null)
        {
            try
            {
                // Runtime settings win: the runtime store is read only if it already holds the
                // key, otherwise the profile store is asked.
                return Engine.RuntimeData.Settings.ContainsKey(key) ? Engine.RuntimeData.Get(key) : Engine.ProfileData.Get(key);
            }
            catch (Exception ex)
            {
                // The default is used only when the lookup throws, not when it returns a value.
                // With a null default the miss is logged and surfaced as a fault, so callers pass
                // a non-null default such as string.Empty to get a soft fallback.
                if (defaultValue == null)
                {
                    Logger.Error(handler => handler("Not found: {0}", key), ex);
                    throw Globals.ExceptionHandling.CreateFaultException(ex.Message);
                }
                else
                {
                    return defaultValue;
                }
            }
        }

        public void Set(string key, object value)
        {
            // The key prefix alone picks the store: "r_log_file" goes to runtime data, while a key
            // such as "p_create_report" goes to profile data. The check is case-sensitive.
            if (key.StartsWith("r_")) // runtime variables:
            {
                Engine.RuntimeData.Set(key, value);
            }
            else// Profile variables:
            {
                Engine.ProfileData.Set(key, value);
            }
        }

        public void SetActionParam(string ruleGUID, int paramIndex, string paramName, object value, bool isAdvancedMode)
        {
            // Each check below throws a plain Exception with the offending value appended, so
            // nothing is changed unless the activity, the implementation index and the parameter
            // all exist and editing is allowed.
            IWorkflowActivity activity = Engine.ProfileDataExport.GetActivity(ruleGUID);
            // If the activity is not found throw a FaultException
            if(activity == null){ 
                throw new Exception("Activity not found:" + ruleGUID);        
            }
            // If the param index is not found throw a FaultException
            if(activity.Implementations.Count <= paramIndex){
                throw new Exception("Action with specified index not found:" + paramIndex);        
            }
            // If the param is not found for the activity throw a FaultException
            if(!activity.Implementations[paramIndex].ActionParameters.ContainsKey(paramName)) {
                throw new Exception("Action parameter not found:" + paramName);        
            }
            // If the param is not editable and it is not in advanced mode throw a FaultException
            if(!activity.Implementations[paramIndex].ActionParameters[paramName].IsUserEditEnabled && !isAdvancedMode) { 
                throw new Exception("Action parameter not enabled for editing:" + paramName);        
            }
            Engine.ProfileDataExport.SetActionParam(ruleGUID, paramIndex, paramName, value, isAdvancedMode);
        }

        public void Reset(bool isResetExtensions, bool isResetProfileVariables, bool isResetRuntimeVariables, bool isInitEngine = false)
        {
            // The reset runs first so that an optional re-initialization starts from the cleared
            // state, using the globally configured path.
            this.Engine.Reset(isResetExtensions, isResetProfileVariables, isResetRuntimeVariables);
            if (isInitEngine)
            {
                Engine.Initialize(Globals.Config.ConfigPath);
            }
        }

        public void RunAll()
        {
            // A status of "Aborted", "Completed", "?" or null lets a new run start.
            if (EngineStatus != null && EngineStatus.Equals("Executing"))
            {
                throw Globals.ExceptionHandling.CreateFaultException("Already executing.");
            }
            try
            {
                _engine = this.Engine;

                try
                {
                    // Detaches the completion handler from the previous worker before it is
                    // replaced. Any failure here is ignored so that a new worker can still be
                    // created.
                    Engine.WorkflowWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(ValidationCompleted);
                }
                catch
                {
                }

                    // The status is set before the worker starts, so a second RunAll arriving
                    // during startup is already rejected.
                    this.EngineStatus = "Executing";

                    // A fresh worker is built for every run, with cancellation enabled for Abort
                    // and progress reporting enabled, and the completion handler is attached
                    // before RunWorkerAsync starts the work.
                    Engine.WorkflowWorker = new WorkflowBackgroundWorker(Engine);
                    Engine.WorkflowWorker.WorkerSupportsCancellation = true;
                    Engine.WorkflowWorker.WorkerReportsProgress = true;
                    Engine.WorkflowWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ValidationCompleted);
                    Engine.WorkflowWorker.RunWorkerAsync();
                }
            catch (Exception ex)
            {
                // A failure during setup marks the status as unknown instead of leaving it at
                // "Executing", so a later RunAll is not blocked.
                this.EngineStatus = "?";
                throw Globals.ExceptionHandling.CreateFaultException(ex.Message);
            }
        }

        /// <summary>
        /// Called when the background worker finishes. A suspended profile has its variables and
        /// report snapshot saved for a later Resume; otherwise only the report is saved.
        /// </summary>
        private void ValidationCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            if (_engine.ProfileData.IsSuspended)
            {
                SaveStatusAndSnapshot(_engine);
            }
            else
            {
            _engine.RuntimeData.Reporting.Save();
            }
            // The status becomes "?" when the run ended with an error, which is logged. Otherwise,
            // including a suspended or cancelled run, it is "Completed".
            if (e.Error != null)
            {
                Logger.Error("Workflow run failed.", e.Error);
                this.EngineStatus = "?";
            }
            else
            {
                this.EngineStatus = "Completed";
            }
        }

        public void RunItem(string itemGUID)
        {
            // A missing item is logged and turned into a fault, while a disabled item throws a
            // plain Exception; in both cases nothing runs.
            WorkflowItem item = Engine.ProfileData.GetItem(itemGUID);
            if (item != null)
            {
                if(!item.IsEnabled)
                {
                    throw new Exception("Destination item is disabled");
                }
                // The execution mode is marked as running before the synchronous run. After the
                // run, a suspended profile gets the same snapshot that a background run produces.
                this.Engine.RuntimeData.Set("r_execution_mode", "running");
                Engine.RunWorkflow(item, false);
            }
            else
            {
                Logger.Error("Could not find " + itemGUID);
                throw Globals.ExceptionHandling.CreateFaultException("Could not find " + itemGUID);
            }
            if (Engine.ProfileData.IsSuspended)
            {
                SaveStatusAndSnapshot(Engine);
            }
        }

        public void RunModule(string moduleFile, bool isLoopContext)
        {
            // A path that does not exist is ignored silently with no error.
            if (File.Exists(moduleFile))
            {
                var groupModule = new WorkflowGroup();
                var xmlDocModule = new XmlDocument();
                xmlDocModule.Load(moduleFile);
                // XPath positions start at 1, so this selects the second group element directly
                // under the profile root.
                var xGroup = xmlDocModule.SelectSingleNode("/profile/group[2]");

                groupModule.LoadFromXml(xGroup, 0);
                // The module group shares the engine's profile and runtime data and is added to
                // the profile's group list only for the length of the run.
                groupModule.ProfileData = this.Engine.ProfileData;
                groupModule.RuntimeData = this.Engine.RuntimeData;
                groupModule.ProfileData.Groups.Add(groupModule);

                //load group children
                Collection<WorkflowActivity> activities = new Collection<WorkflowActivity>(new List<WorkflowActivity>(this.Engine.ProfileData.LoadCompositeChildren(xGroup, groupModule)));
                foreach (var item in activities)
                {
                    groupModule.Children.Add(item);
                }

                this.Engine.RuntimeData.Set("r_execution_mode", "running");
                this.Engine.RunWorkflow(groupModule, false);

                groupModule.ProfileData.Groups.Remove(groupModule);
            }
        }

        public void RunFromItem(string itemGUID)
        {
            // Runs the profile subset that starts at the given item. Afterwards it saves a
            // variable snapshot if the run left the profile suspended, and otherwise saves the
            // report.
            this.Engine.RunSubset(false, itemGUID);

            if (this.Engine.ProfileData.IsSuspended)
            {
                SaveStatusAndSnapshot(Engine);
            }
            else
            {
                this.Engine.RuntimeData.Reporting.Save();
            }
        }

        private void SaveStatusAndSnapshot(EngineContainer engine)
        {
            // The folder comes from a runtime variable and defaults to an empty string. Resume
            // reads the two file names written here from that same folder.
            string outputPath = engine.RuntimeData.Get("r_adam_snapshot_path", string.Empty);
            Directory.CreateDirectory(outputPath);
            engine.PersistProfileVariables(Path.Combine(outputPath, "ProfileVariables.xml"));
            engine.PersistRuntimeVariables(Path.Combine(outputPath, "RuntimeVariables.xml"));

            // Called without the abort flag, so no incomplete-results note is added to the report.
            CreateReportSnapshot();
        }

        public void Resume(string itemGUID, Dictionary<string, object> valuesToSet)
        {
            var engine = this.Engine;
            string outputPath = engine.RuntimeData.Get("r_adam_snapshot_path", string.Empty);

            // Variables are restored before the caller's overrides are applied, so the overrides
            // win over the snapshot values.
            engine.RestoreProfileVariables(Path.Combine(outputPath, "ProfileVariables.xml"));
            engine.RestoreRuntimeVariables(Path.Combine(outputPath, "RuntimeVariables.xml"));
            foreach (var kvp in valuesToSet)
            {
                // Set routes each override by its key prefix, so "r_" keys land in runtime data
                // and all other keys land in profile data.
                this.Set(kvp.Key, kvp.Value);
            }
            if (!string.IsNullOrEmpty(itemGUID))
            {
                // An empty or null GUID leaves any stored resume point unchanged.
                engine.ProfileData.Set("p_profile_resume_at", itemGUID);
            }
            // Resuming goes through RunAll, so it is refused with a fault while a run is still
            // executing.
            this.RunAll();
        }

        public string GetEngineStatus()
        {
            return this.EngineStatus;
        }

        public void LoadProfile(string profile, string culture)
        {
            this.Engine.SetupWorkflowProfile(profile, culture);
        }

        public void SetupApplication(string pathOrDescription, string sequence, string reportPath, string reportFormat)
        {
            this.Engine.SetupApplication(pathOrDescription, sequence, reportPath, reportFormat);
        }

        public void ConfigureLogging(string logFile = null, bool? isEnabled = null, bool? isDebug = null, string logLevel = null)
        {
            // Only the arguments that are given are stored. Initialize then reads every setting
            // back through Get, so values saved by earlier calls still apply to the ones left out.
            if (isEnabled != null)
            {
                this.Set("r_log_enabled", isEnabled);
            }

            if (logFile != null)
            {
                this.Set("r_log_file", logFile);
            }

            if (isDebug != null)
            {
                this.Set("r_log_debug_wfe", isDebug);
            }

            if (!string.IsNullOrEmpty(logLevel))
            {
                this.Set("r_log_level", logLevel);
            }

            // Missing values fall back to string.Empty, which is passed to BoolFromString, while
            // the log level falls back to "Info".
            ZALVAVIA.Automator.Globals.Logg.Initialize(this.Get("r_log_file", string.Empty).ToString(),
                                                     Globals.Misc.BoolFromString(this.Get("r_log_enabled", string.Empty)),
                                                     Globals.Misc.BoolFromString(this.Get("r_log_debug_wfe", string.Empty)),
                                                     this.Get("r_job_id", string.Empty).ToString(),
                                                     this.Get("r_log_level", "Info").ToString(),
                                                     Globals.Logg.LogSplitSize);

            // The resolved log file name is recorded only when the caller supplied a new file.
            if (logFile != null)
            {
                this.Set("r_log_file_actual", Globals.Logg.ActualLogFile);
            }
        }

        public void Log(string text, bool isError = false)
        {
            if (isError)
            {
                Logger.Error(text);
            }
            else
            {
                Logger.Info(text);
            }
        }

        public string GetXmlReport(string reportName)
        {
            try
            {
                // The report object is cast to XmlNode; a failed lookup or a failed cast is logged
                // and yields null instead of a fault.
                return ((XmlNode)this.Engine.RuntimeData.Reporting.GetReport(reportName)).OuterXml;
            }
            catch (Exception ex)
            {
                Logger.Error(handler => handler("Error getting report {0}", reportName), ex);
                return null;
            }
        }

        /// <summary>
        /// Generates the profile and reports snapshot. If run during an execution, reports may be incomplete.
        /// </summary>
        /// <param name="isAbort">Is this snapshot being created as part of an abort?</param>
        /// <returns><see cref="string"/> path to summary report</returns>
        public string CreateReportSnapshot(bool isAbort = false)
        {
            try
            {
                // A failed profile copy is ignored so that the report itself can still be saved.
                try
                {
                    //this will make sure reports can be generated with results from the completed proile parts.
                    this.Engine.ProfileData.SaveProfile(System.IO.Path.Combine(this.Engine.RuntimeData.Reporting.GetReportPath(), @"files\profile.xml"), true, true, false); //do not save attachments, persist disabled child status, sort chronologically
                }
                catch
                {
                }

                if (isAbort)
                {
                    // if the execution has not completed, add note to the result view that information is incomplete
                    this.Engine.RuntimeData.Reporting.AddContext("__I18N_RPT_NOTE", ZALVAVIA.Automator.Globals.I18N.L10N("i18n_results_are_incomplete"));
                }

                this.Engine.RuntimeData.Reporting.Save();

                return this.Engine.RuntimeData.Reporting.GetMainReportFilePath();
            }
            catch
            {
                // Any failure while adding the note or saving the report yields an empty path
                // instead of an exception.
                return "";
            }
        }

        public string GetResults(bool returnSummaryReport = true)
        {
            try
            {
                // If result evaluation fails, an empty string is returned immediately and nothing
                // is logged.
                try
                {
                    // Refresh data before returning results.
                    this.Engine.RuntimeData.Reporting.EvaluateResults();
                }
                catch
                {
                    return "";
                }

                if (returnSummaryReport)
                {
                    return ((XmlNode)this.Engine.RuntimeData.Reporting.GetReport("__I18N_REPORTNAME_SUMMARY")).OuterXml;
                }
                else
                {
                    //localized results, legacy:
                    Dictionary<int, int> globalResults = new Dictionary<int, int>();

                    // Finding counters are summed per severity level across the results of every
                    // root group.
                    foreach (var root in this.Engine.ProfileData.GetRootGroups())
                    {

                        foreach (var result in this.Engine.RuntimeData.Reporting.GetGroupResults(root.GUID))
                        {
                            if (!globalResults.ContainsKey(result.Level))
                            {
                                globalResults.Add(result.Level, 0);
                            }
                            globalResults[result.Level] += result.Counter;
                        }
                    }

                    string localizedResults = "";

                    // Both loops go over the same unmodified dictionary, so names and colors come
                    // out in matching order.
                    foreach (var groupResult in globalResults)
                    {
                        localizedResults += this.Engine.ProfileData.GetSeverity(groupResult.Key).Name + ":" + groupResult.Value + ";";
                    }

                    localizedResults += "|";

                    foreach (var groupResult in globalResults)
                    {
                        localizedResults += this.Engine.ProfileData.GetSeverity(groupResult.Key).Color + ";";
                    }

                    // Removes the separator left in front of the bar and the one at the end. For
                    // example, "A:3;B:5;|c1;c2;" becomes "A:3;B:5|c1;c2". With no results at all
                    // the method returns just "|".
                    localizedResults = localizedResults.Replace(";|", "|");

                    if (localizedResults.EndsWith(";"))
                    {
                        localizedResults = localizedResults.Substring(0, localizedResults.Length - 1);
                    }

                    Logger.Info(handler => handler("Localized results: {0}", localizedResults));
                    return localizedResults;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error getting progress info.", ex);
                return "";
            }
        }

        public List<Severity> GetGroupResults(string guid)
        {
            // Results are evaluated before the item is looked up. A missing, unfinished or
            // disabled item gives an empty list rather than stale counters.
            this.Engine.RuntimeData.Reporting.EvaluateResults();

            WorkflowItem item = this.Engine.ProfileData.GetItem(guid);

            if (item == null || !item.IsCompleted || !item.IsEnabled) { return new List<Severity>(); }

            return this.Engine.RuntimeData.Reporting.GetGroupResults(guid);
        }

        public ActivityResults GetActivityResults(string guid)
        {
            return this.Engine.RuntimeData.Reporting.GetActivityResults(guid);
        }

        public string GetActivityResultDetails(string guid, bool returnFullDetails)
        {
            try
            {
                // Starts from an empty result so that an activity that never ran still produces an
                // XML answer.
                ActivityResults activityResults = new ActivityResults();

                try
                {
                    //maybe activity was not executed
                    activityResults = this.Engine.RuntimeData.Reporting.GetActivityResults(guid);
                }
                catch (Exception ex)
                {
                    Logger.Error("Activity not found or not executed. ", ex);
                }

                // Create the XmlDocument
                XmlDocument doc = new XmlDocument();
                // Create the root node
                XmlNode root = doc.CreateElement("results");
                var rule = this.Engine.ProfileData.GetActivity(guid);

                // A count of -1 marks an activity that is not both completed and enabled;
                // otherwise the finding counter is used.
                if (rule.IsCompleted && rule.IsEnabled)
                {
                    root.Attributes.Append(Globals.XmlHelper.Attr(doc, "count", activityResults.FindingsCounter.ToString()));
                }
                else
                {
                    root.Attributes.Append(Globals.XmlHelper.Attr(doc, "count", "-1"));
                }
                
                root.Attributes.Append(Globals.XmlHelper.Attr(doc, "severity", rule.Severity.ToString()));
                root.Attributes.Append(Globals.XmlHelper.Attr(doc, "color", this.Engine.ProfileData.GetSeverity(rule.Severity).Color.ToString()));

                doc.AppendChild(root);
                if (returnFullDetails)
                {
                    // With full details, the activity's own report XML becomes the content of the
                    // results element. Any failure in this method is rethrown as a plain Exception
                    // carrying the original message.
                    doc.DocumentElement.InnerXml = activityResults.ActivityReport.OuterXml;
                }

                return doc.OuterXml;
            }
            catch (Exception ex)
            {
                throw new Exception("Activity results not available. " + ex.Message);
            }
        }

        public string GetResultDetails()
        {
            XElement xResults = new XElement("results");

            try
            {
                this.Engine.RuntimeData.Reporting.EvaluateResults();

                // A null default makes Get throw a fault when the key is missing. The catch below
                // then returns whatever XML has been built so far, which is only the empty root
                // element.
                string currentGuid = this.Get("r_progress_current_group_guid", null).ToString();
                xResults.Add(new XElement("currentItemGuid", currentGuid));

                Collection<IWorkflowCompositeItem> rootGroups = new Collection<IWorkflowCompositeItem>(new List<IWorkflowCompositeItem>(this.Engine.ProfileData.GetRootGroups()));

                foreach (IWorkflowCompositeItem r in rootGroups)
                {
                    // Each root group is walked recursively, so the results element becomes a flat
                    // list of rule and group entries.
                    this.GetResultFromItem(r, ref xResults);
                }
                return xResults.ToString(SaveOptions.DisableFormatting);
            }
            catch (Exception ex)
            {
                Logger.Error("Could not get result details. ", ex);
                return xResults.ToString(SaveOptions.DisableFormatting);
            }
        }

        private void GetResultFromItem(IWorkflowItem item, ref XElement xResults)
        {
            // A disabled or hidden item is skipped together with everything beneath it.
            if (!item.IsEnabled || !item.IsVisible) return;

            WorkflowActivity activity = item as WorkflowActivity;

            if (activity != null)
            {
                //Progress while a rule is executing: rule counters must go to negative (for partial results)
                //            -1 : rule is disabled or aborted (not executed) 
                //-2147000000 : rule executed but not completed
                //            0 : rule executed, completed but did not produce positive results
                //       other : rule executed and completed and created X number of results/records/findings
                // Ex: <rule><guid>zWvgLR9FSUOErJf8bB604w</guid><results count="-2147000001" /></rule>

                try
                {
                    // In this code the counter is either -1 or the finding counter read for a
                    // completed and enabled activity.
                    int counter = -1;

                    if (activity.IsCompleted && activity.IsEnabled)
                    {
                        counter = this.Engine.RuntimeData.Reporting.GetActivityResults(activity.GUID).FindingsCounter;
                    }
                    // When the count is 0 or less, the severity attribute repeats the count
                    // instead of the rule's level. For example, a rule that did not run reports
                    // count="-1" severity="-1".
                    xResults.Add(new XElement("rule",
                        new XElement("guid", activity.GUID),
                        new XElement("results", new XAttribute("count", counter.ToString()),
                        new XAttribute("severity", (counter <= 0) ? counter.ToString() : activity.Severity.ToString()),
                        new XAttribute("color", this.Engine.ProfileData.GetSeverity(activity.Severity).Color))));
                }
                catch (Exception ex)
                {
                    // A failure for one rule is logged at debug level and only that rule is left
                    // out, so the remaining items are still reported.
                    Logger.Debug("Activity not found or not executed. ", ex);
                }
            }
            else
            {
                WorkflowCompositeItem composite = item as WorkflowCompositeItem;
                if (composite != null)
                {

                    // Children are processed first, so each group's rule entries appear before the
                    // group's own entry. Children are always visited, even when the group itself
                    // is not yet completed.
                    foreach (IWorkflowItem subItem in composite.Children)
                    {
                        GetResultFromItem(subItem, ref xResults);
                    }

                    // An unfinished group adds no group element; only the entries of its children
                    // are emitted.
                    if (!composite.IsCompleted)
                    {
                        return;
                    }

                    XElement group = new XElement("group", new XElement("guid", composite.GUID));

                    foreach (Severity severity in this.Engine.RuntimeData.Reporting.GetGroupResults(composite.GUID))
                    {
                        // One severity element is written for each level, carrying the level,
                        // name, color and counter.
                        group.Add(new XElement("severity", new XElement("level", severity.Level), new XElement("name", severity.Name), new XElement("color", severity.Color), new XElement("counter", severity.Counter)));
                    }

                    xResults.Add(group);
                }
            }
        }
        #endregion IWorkflowEngineListener Operations
    }
}

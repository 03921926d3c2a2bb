using Common.Logging;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.Automator.LocalizationContract;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;

namespace ZALVAVIA.Automator
{
  [Serializable]
  public class WorkflowActivity : WorkflowItem, IWorkflowActivity, IWorkflowItem
  {
    private string _debugRunSelectedImpl { get; set; }
    private bool _debugStopAfterImpl { get; set; }
    private static Lazy<ILog> LoggerLazy = new Lazy<ILog>(() => LogManager.GetLogger<WorkflowActivity>());
    private static object _lock = new object();
    private static ILog Logger
    {
      get
      {
        return LoggerLazy.Value;
      }
    }

    /// <summary>
    /// Severity of the finding: 
    /// 0=Not fulfilled/failed; 1=Success ok; 2=All ok; 3=Error;
    /// </summary>
    public int Severity { get; set; }
    /// <summary>
    /// Indicates that this is the INITIALISATION item for the loop
    /// </summary>
    public bool IsLoopInit { get; set; }
    /// <summary>
    /// Help text
    /// </summary>
    public string Help { get; set; }
    /// <summary>
    /// Display name (shown in tree view)
    /// </summary>
    public string ShortText { get; set; }
    /// <summary>
    /// Name of report
    /// </summary>
    public string ReportName { get; set; }
    /// <summary>
    /// Title (for report)
    /// </summary>
    public string ReportTitle { get; set; }
    /// <summary>
    /// Style (for report)
    /// </summary>
    public string ReportStyle { get; set; }
    /// <summary>
    /// Column headers (e.g. for a grid)
    /// </summary>
    public string[] ReportColumns { get; set; }
    /// <summary>
    /// TRUE: If this rule cannot be resumed at a certain implementation block, the resuming second time tries
    /// to recover the complete rule; otherwise the last known state (number of findings etc.) is loaded from
    /// the result database and only the implementation blocks after the resuming point will be executed.
    /// </summary>
    public bool IsAccumulativeCounting { get; set; }
    /// <summary>
    /// Key of the implementation currently executed
    /// </summary>
    public int ActualParamIndex { get; set; }
    /// <summary>
    /// Engine checks whether this rule is supposed to activate other rules when's it's triggered
    /// </summary>
    public string OtherActivitiesAffected { get; set; }
    public bool IsLoopExit { get; set; }

    /// <summary>
    /// All logical implementation blocks
    /// </summary>
    public Dictionary<int, WorkflowAction> Implementations { get; set; }

    /// <summary>
    /// Default constructor
    /// </summary>
    public WorkflowActivity()
    {
      this.ActualParamIndex = -1;
      this.Help = "";
      this.ReportName = "";
      this.ReportStyle = "";
      this.ReportTitle = "";
      this.OtherActivitiesAffected = "";
      this.ShortText = "";
      this.Severity = 1;
      this.IsAccumulativeCounting = true;
      this.Implementations = new Dictionary<int, WorkflowAction>();
    }

    /// <summary>
    /// Constructor with copying settings
    /// </summary>
    /// <param name="rule"></param>
    public WorkflowActivity(IWorkflowActivity rule)
      : base(rule as WorkflowItem)
    {
      this.Help = rule.Help;
      this.ReportName = rule.ReportName;
      this.ReportStyle = rule.ReportStyle;
      this.ReportTitle = rule.ReportTitle;
      this.Severity = rule.Severity;
      this.ActualParamIndex = rule.ActualParamIndex;
      this.OtherActivitiesAffected = rule.OtherActivitiesAffected;
      this.IsAccumulativeCounting = rule.IsAccumulativeCounting;
      this.IsLoopInit = rule.IsLoopInit;

      if (rule.ReportColumns != null)
      {
        this.ReportColumns = rule.ReportColumns.Clone() as string[];
      }
      this.ShortText = rule.ShortText;
      this.Implementations = new Dictionary<int, WorkflowAction>();
      foreach (KeyValuePair<int, WorkflowAction> entry in rule.Implementations)
      {
        this.Implementations.Add(entry.Key, new WorkflowAction(entry.Value));
      }
    }

    public void Run()
    {
      Run(null);
    }

    /// <summary>
    /// Runs this rule without its parent composite.
    /// </summary>
    public void Run(Dictionary<string, ActionParam> modParams)
    {
      Run(modParams, null);
    }

    /// <summary>
    /// Run this rule and its implementations
    /// </summary>
    public void Run(Dictionary<string, ActionParam> modParams, IWorkflowCompositeItem parent) // "parent" may be a loop or a workflow
    {
      // set ProfileData
      if (this.ProfileData == null)
        this.ProfileData = (parent as WorkflowCompositeItem).ProfileData;

      // set RuntimeData
      if (this.RuntimeData == null)
        this.RuntimeData = (parent as WorkflowCompositeItem).RuntimeData;

      // Suspend if BreakPoint
      if (this.IsBreakPoint == true)
        this.ProfileData.IsSuspended = true;

      // check if we have a resume point context
      if (this.IsEnabled == false)
        this.CheckResumeStatus();

      // Only execute this rule if it has not been turned off
      if (this.IsEnabled == false || this.ProfileData.IsSuspended) 
        return;

      // Skip rules with 'dead' or disabled references 
      if (this.References != null && this.References.Contains("RESUME") && parent != null) // References != null to keep backwards comp.
        return;      

      // show error if rule is not in cache (decryption problem!)
      if (!String.IsNullOrEmpty(LinkedTo) && this.Implementations.Count == 0)
      {
        this.AddFinding(I18N.AddWrapper("i18n_rule_error_processing"),
                          "Workflow definition error: Linked external item not found!");
      }

      // run rule in thread (if enabled) - with LOCK!! 
      // (but NOT, if this is an init rule in a loop!)
      bool startedInThread = false;
      if (this.RuntimeData.Container.ThreadManager.MaxThreads > 0 && this.RunParallel && parent != null &&
          (parent as IWorkflowItem).RunParallel)
      {
        // is parent an initialising loop?
        if (parent is WorkflowLoop && this.IsLoopInit) // only the init rule of a loop waits for a free thread
          while (this.RuntimeData.Container.ThreadManager.IsThreadLimitReached())
            Thread.Sleep(100);
        else if (!(parent is WorkflowLoop))
          while (this.RuntimeData.Container.ThreadManager.IsThreadLimitReached())
            Thread.Sleep(100);

        // The parallel conditions are checked a second time after waiting; between the wait loop
        // and here another thread may have taken the last free slot, in which case
        // IsThreadLimitReached below is true and the rule falls back to running inline.
        if (this.RuntimeData.Container.ThreadManager.MaxThreads > 0 && this.RunParallel && parent != null &&
            ((IWorkflowItem)parent).RunParallel)
        {
          // Only loop init rules or rules outside a loop may start their own thread; non-init
          // rules inside a loop always run inline within the loop body.
          if (!(parent is WorkflowLoop) || this.IsLoopInit)
          {
            if (!this.RuntimeData.Container.ThreadManager.IsThreadLimitReached())
            {
              // The lock only serialises thread creation and registration across rules; the
              // implementations themselves run outside it.
              lock (_lock)
              {
                // run asynchronously in separate thread
                Thread thread = new Thread(new ParameterizedThreadStart(this.ParallelWorker));
                // The thread id is registered before Start so the thread manager counts the slot
                // as taken before the worker can finish and remove it.
                this.RuntimeData.Container.ThreadManager.AddThreadId(thread.ManagedThreadId, thread); // fire & forget!
                ThreadParams thr_parms = new ThreadParams(thread.ManagedThreadId, modParams, parent);
                thread.Start(thr_parms);
              }
              startedInThread = true;
            }
          }
        }
      }

      // When a parallel run was not started (no threads configured, parent not parallel, loop body
      // item, or limit reached again after waiting), the rule runs inline on the caller's thread.
      if (!startedInThread)
      {
        // no parallel processing:
        this.InvokeRuleImplementations(modParams); // NOT in LOCK!!

        // increase loop counter now (if not parallel)
        if (parent != null && parent is WorkflowLoop && IsLoopInit == true && !_debugStopAfterImpl)
        {
          // RunLoopBody may set wasBreaked; a break marks this init rule as the loop exit so the
          // loop can stop iterating.
          bool wasBreaked = false;
          (parent as WorkflowLoop).RunLoopBody(modParams, ref wasBreaked);
          if (wasBreaked)
            IsLoopExit = true;

          (parent as WorkflowLoop).IncrementCompletions();
          // Counter is shared with parallel workers of the same loop, so it is incremented under
          // the container lock.
          lock (this.RuntimeData.Container.ThisLock)
            (parent as WorkflowLoop).Counter++;
        }
      }

      // find rules which are supposed to be turned off or on after the execution of this rule 
      // (conditional workflows)

      if (String.IsNullOrEmpty(this.OtherActivitiesAffected))
      {
        // The debug selection is reset on every normal exit so a later run executes all
        // implementations again.
        this.SetDebugImplementation("", false);
        return;
      }

      // OtherActivitiesAffected is a comma separated list; blank entries (for example from "a,,b")
      // are skipped.
      string[] affectedActivities = this.OtherActivitiesAffected.Split(',');
      for (int i = 0; i < affectedActivities.Length; i++)
      {
        var affectedRule = affectedActivities[i];
        ActivityResults actResults = null;

        if (!String.IsNullOrEmpty(affectedRule.Trim()))
        {
          try
          {
            // The results looked up are those of this rule, not of the affected rule; a hyperlink
            // is added to each affected rule only when this rule produced at least one finding.
            actResults = this.RuntimeData.Reporting.GetActivityResults(this.GUID);
          }
          catch (Exception ex)
          {
            Logger.Error(handler => handler("Rule {0}: Error setting result for affected rule:{1}", Name, affectedRule), ex);
            // A failed lookup skips only this entry, so the remaining affected rules are still
            // processed.
            continue;
          }

          if (actResults.FindingsCounter > 0)
          {
            try
            {
              this.RuntimeData.Reporting.AddFindingHyperlink(
                affectedRule,
                I18N.AddWrapper("i18n_rule_triggered_affected_rules"),
                Path.GetFileName(this.RuntimeData.Reporting.GetMainReportFilePath()) + "#" + GUID,
                I18N.AddWrapper((this.ProfileData.GetActivity(this.GUID)).Name),
                ""); // as this is fix - no translation possible
            }
            catch (Exception ex)
            {
              Logger.Error(handler => handler("Error adding hyperlink to affected rule(s) {0}", Name), ex);
            }
          }
        }
      }

      this.SetDebugImplementation("", false);
    } // Run

    /// <summary>
    /// Thread entry point; the argument is always the ThreadParams created in Run.
    /// </summary>
    private void ParallelWorker(object o)
    {
      ThreadParams thr_parms = (ThreadParams)o;
      try
      {
        this.InvokeRuleImplementations(thr_parms.ModParams); // NOT in LOCK!!

        // increment loop counter if loop is in use
        if (thr_parms.Parent is WorkflowLoop && IsLoopInit == true)
        {
          (thr_parms.Parent as WorkflowLoop).RunLoopBody(thr_parms.ModParams);
          (thr_parms.Parent as WorkflowLoop).IncrementCompletions();
          // A progress step is reported only when the loop init did not signal an abort through
          // the INIT_ABORT parameter.
          if (!thr_parms.ModParams.ContainsKey("INIT_ABORT"))
            this.ReportProgressStep(this, -1, -1, "<");
          lock (this.RuntimeData.Container.ThisLock)
            (thr_parms.Parent as WorkflowLoop).Counter++;
        }

        // raise thread counter
        this.RuntimeData.Container.ThreadManager.RemoveThreadId(thr_parms.ThreadId);
      }
      catch (Exception ex)
      {
        // On an exception the thread id is not removed from the thread manager, while the loop
        // counter is still advanced so the loop does not wait forever for this iteration.
        this.IsAborted = true;

        // increment loop counter if loop is in use
        if (thr_parms.Parent is WorkflowLoop && IsLoopInit == true)
        {
          Logger.Error(ex.Message); // log exc of loop body
          lock (this.RuntimeData.Container.ThisLock)
            (thr_parms.Parent as WorkflowLoop).Counter++;
        }
      }
    }

    /// <summary>
    /// Execute Rule (all selected implementations)
    /// </summary>
    /// <param name="modParams"></param>
    private void InvokeRuleImplementations(Dictionary<string, ActionParam> modParams)
    {
      // Stored so progress reporting and other components know which rule is currently running.
      this.RuntimeData.Set("r_progress_current_activity_guid", this.GUID);
      this.IsCompleted = false;
      this.Skipped = false;

      // Skip it if PT can't be configured (regarding WBS)
      if (!CheckDependenciesOnWBS(this, modParams))
      {
        this.Skipped = true;
        return;
      }

      // as this is a save routine exec it always, even with skip_execution set to TRUE!!!!

      // save resume point at this level too for WILD RUNS (or toggle at a sequence)!
      if (this.ProfileData.Get<string>("p_profile_resume_at", "").Equals("[End Workflow]") == false && IsResumePoint)
      {
        // set this GUID as new resume point
        if (this.ProfileData.Settings.ContainsKey("p_profile_resume_at"))
          this.ProfileData.Settings["p_profile_resume_at"].Value = this.GUID;
        else
          this.ProfileData.Settings.Add("p_profile_resume_at", new ProfileSetting(LicenseLevel.Expert, this.GUID));
        // Order matters: the resume point GUID is stored before the variables and snapshot are
        // saved, so the snapshot records this rule as the resume point; the setting is cleared
        // afterwards so a later run does not skip anything.
        this.RuntimeData.Set("r_is_configured_resumepoint", true);

        // save current state
        this.RuntimeData.SaveVariables(Path.Combine(this.RuntimeData.Reporting.GetReportPath(), "RuntimeVariables.xml"));
        this.ProfileData.SaveVariables(Path.Combine(this.RuntimeData.Reporting.GetReportPath(), "ProfileVariables.xml"));

        // update results
        this.RuntimeData.Reporting.SaveReportSnapshot("", true, false, false);

        // update report with current state                   
        Logger.Info("Rule says: Snapshot taken (for resuming right here)");
        this.ReportProgressMain("SnapshotInfo:" + this.GUID);

        // reset resume point to NOT UNDEF mode
        this.ProfileData.Settings["p_profile_resume_at"].Value = ""; // UNDEF means don't skip anything
      }

      // as implementations might have been configured in different(!) order,
      // they're explicitly sorted List of implementations by their internal Key 
      string current_impl = "";
      // Implementations are sorted by key because they may have been configured in a different
      // order; ToList takes a copy so the dictionary can be changed while iterating.
      foreach (var kvp in Implementations.OrderBy(entry => entry.Key).ToList())
      {
        kvp.Value.IsCompleted = false;

        // In designer "Run Impl" mode every step before the selected one is skipped; once it is
        // found the selection is cleared so the following steps run normally.
        if (!String.IsNullOrEmpty(_debugRunSelectedImpl))
        {
          if (!kvp.Value.InternalId.Equals(_debugRunSelectedImpl))
            continue; // skip impl step if it is not the selected impl step ("Run Impl") in the designer
          else
            _debugRunSelectedImpl = "";
        }
        // Suspend if BreakPoint at implementation step
        if (Implementations[kvp.Key].IsBreakPoint == true)
          this.ProfileData.IsSuspended = true;

        // A step whose condition fails is skipped; if it was the expected next step, the chain is
        // released so any later step may run.
        if (!EvaluateConditionEx(kvp.Value.Condition,
                               kvp.Value.ConditionHelp,
                               modParams,
                               true))
        {
          if (!String.IsNullOrEmpty(current_impl) && current_impl.Equals(kvp.Value.InternalId))
            current_impl = "";
          continue;
        }

        if (kvp.Value.IsEnabled == false || this.ProfileData.IsSuspended)
        {
          if (!String.IsNullOrEmpty(current_impl) && current_impl.Equals(kvp.Value.InternalId))
            current_impl = "";
          continue; // skip disabled steps
        }

        // A step with a predecessor runs only after that predecessor completed in this run,
        // because IsCompleted is reset at the start of each loop pass.
        if (!(String.IsNullOrEmpty(kvp.Value.PreviousImpl) || this.GetImpl(kvp.Value.PreviousImpl).IsCompleted))
          continue; // only execute if predecessor is completed

        // find extension method and invoke
        bool executed = false;
        WorkflowExtensionMethod runMethod =
          this.ProfileData.MyContainer.GetExtensionMethod(kvp.Value.MetaId, false);

        if (runMethod != null) // no further execution if not found
        {
          // license checks: also possible during the engine's run
          if (!String.IsNullOrEmpty(runMethod.LicKey) && EngineContainer.LicenseData.IsMockup == false &&
              EngineContainer.LicenseData.GetLicenseValue("lickey_extensions").Equals("*") == false &&
              EngineContainer.LicenseData.GetLicenseValue("lickey_extensions").Contains(runMethod.LicKey) == false &&
              EngineContainer.LicenseData.GetLicenseValue("lickey_feature_oem_mode").BoolFromString() == false)
          {
            this.RuntimeData.Reporting.AddFinding(this.GUID,
              I18N.AddWrapper("i18n_rule_not_licensed_subject"),
              I18N.AddWrapper("i18n_rule_not_licensed_text"));
            // no "return"! Otherwise this rule and all implementations are skipped!!
          }

          // tell implementation which index it is...
          this.ActualParamIndex = kvp.Key;

          // save params from impl in modParams as well but only for in loop context!
          if (this.IsLoopContext && modParams != null)
          {
            ActionParam ap = new ActionParam();
            ap.Name = "r_implementationindex";
            ap.Value = kvp.Key;
            if (modParams.ContainsKey("r_implementationindex"))
              modParams["r_implementationindex"].Value = kvp.Key;
            else
              modParams.Add("r_implementationindex", ap);
          }

          try
          {
            // CanExecute enforces the NextImpl chain: once a step names a successor, only that
            // successor can run until the chain is released.
            if (this.CanExecute(this.Implementations[kvp.Key], current_impl)) // always true if current_impl is empty
            {
              executed = true;
              string humanReadableDescription = string.IsNullOrEmpty(kvp.Value.ImplHelp) ? runMethod.ToString() : kvp.Value.ImplHelp;
              Logger.Trace(handler => handler("Executing action \"{0}\"(\"{1}\")", kvp.Value.InternalId, humanReadableDescription));

              // initialise the extension(s) in execution context (-> Engine\Extensions.cs) per category/subject!
              this.CheckInitialization(runMethod.Category + "/" + runMethod.Subject);

              // Run Extension:
              runMethod.Run(this, modParams);

              // check for OutFile or OutVar parameter and write out append buffer or set variable respectively
              if (this.Implementations[kvp.Key].ActionParameters.ContainsKey("out_file"))
              {
                ZALVAVIA.Automator.Globals.Extension ext = new ZALVAVIA.Automator.Globals.Extension(this.ProfileData, this.RuntimeData);
                string outputToFile = ext.GetParamResolved("out_file",
                  this.Implementations[kvp.Key].ActionParameters,
                  modParams, false);
                ext.OutFile(outputToFile);
              }

              if (this.Implementations[kvp.Key].ActionParameters.ContainsKey("out_var"))
              {
                ZALVAVIA.Automator.Globals.Extension ext = new ZALVAVIA.Automator.Globals.Extension(this.ProfileData, this.RuntimeData);
                string outputToVar = ext.GetParamResolved("out_var",
                  this.Implementations[kvp.Key].ActionParameters,
                  modParams, false);
                ext.OutVar(outputToVar);
              }

              // Marked complete only after the run and output handling succeed; an exception
              // leaves it incomplete, which blocks steps that name it as predecessor.
              Implementations[kvp.Key].IsCompleted = true;

              // find next implementation to execute
              current_impl = Implementations[kvp.Key].NextImpl;

              // "[End Workflow]" as successor is stored as the resume point, which makes later
              // resume point handling in this method skip saving snapshots.
              if (current_impl.Equals("[End Workflow]"))
              {
                this.ProfileData.Set("p_profile_resume_at", current_impl);
              }

              if (this.RuntimeData.Get<bool>("r_editor_debug", false))
                this.ReportProgress("#DEBUG#" + Implementations[kvp.Key].InternalId);

              Logger.Trace(handler => handler("Executed action \"{0}\"(\"{1}\")", kvp.Value.InternalId, humanReadableDescription));
            }
          }
          catch (Exception ex)
          {
            var internalId = "";
            try { internalId = this.Implementations[kvp.Key].InternalId; }
            catch (Exception) { /* do nothing*/ }
            // runMethod is not null here because this branch is only reached when the extension
            // was found.
            Logger.Error(handler => handler("Error in rule {0}/{1}/{2}", this.GUID, internalId, runMethod.Id), ex);
            this.AddFinding(I18N.AddWrapper("i18n_rule_error_processing"), ex.Message);
          }

          if (_debugStopAfterImpl == true)
            break;

          // An exit point stops the remaining steps only when it actually ran, not when it was
          // skipped.
          if (kvp.Value.IsExitPoint && executed)
            break;
        }
        else
        {
          // A missing extension aborts the rule but the loop continues, so one finding is added
          // for each step without an extension.
          this.IsAborted = true;
          Logger.Error(handler => handler("Error in implementation call for {0}. The extension module was not found.", this.GUID));
          this.AddFinding(I18N.AddWrapper("i18n_rule_error_processing"), "Could not load the required extension module for " + this.GUID);
        }
      }

      lock (this.RuntimeData.Container.ThisLock)
      {
        // Outside loops the rule is marked complete after each run; inside a loop this happens
        // only if always_mark_loop_items_as_complete is true, otherwise it is only flagged as
        // executed at least once.
        if ((this.IsLoopContext == false || (this.IsLoopContext == true && modParams == null)) || 
          (modParams.ContainsKey("always_mark_loop_items_as_complete") && modParams["always_mark_loop_items_as_complete"].Value.BoolFromString()))
        {
          this.RuntimeData.Reporting.MarkAsCompleted(this.GUID);
          Logger.Info(handler => handler(" %%% Completed rule:{0}", this.Name));

          try
          {
            this.ReportProgressMain();
          }
          catch
          { /* ignore */ }
        }
        else
          this.IsExecutedAtLeastOnceWhenInLoop = true;

        // DEBUG CODE:
        try
        {
          if (this.RuntimeData.Get<bool>("r_editor_debug", false))
            this.ReportProgress("#DEBUG#" + this.GUID, -1, -1);
        }
        catch { }

        this.IsCompleted = true;
        this.IncrementCompletions();
      }
    } // InvokeRuleImplementations

    /// <summary>
    /// Returns false while suspended; with no expected successor any step may run; otherwise only
    /// the expected step may run, and only if its predecessor, when one is set, has completed.
    /// </summary>
    public bool CanExecute(WorkflowAction impl, string nextImpl)
    {
      if (this.ProfileData.IsSuspended)
        return false;
      if (String.IsNullOrEmpty(nextImpl))
        return true;
      if (!(impl.InternalId.Equals(nextImpl) == true))
        return false;
      if (!String.IsNullOrEmpty(impl.PreviousImpl))
      {
        var previousImpl = this.GetImpl(impl.PreviousImpl);
        if ((previousImpl is WorkflowAction) && !(previousImpl.IsCompleted == true))
          return false;
      }
      return true;
    }

    /// <summary>
    /// Get Implementation by Id
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public WorkflowAction GetImpl(string id)
    {
      // Linear search on InternalId; with duplicate ids the first match in dictionary order wins,
      // and an unknown id gives null.
      foreach (var impl in this.Implementations.Values)
      {
        if (impl.InternalId.Equals(id))
          return impl;
      }
      return null;
    }

    /// <summary>
    /// Call Init method for custom extension
    /// </summary>
    /// <param name="categoryAndSubject"></param>
    private void CheckInitialization(string categoryAndSubject)
    {
      //// check if extensions need to be initialised (only once per PT):
      lock (this.RuntimeData.Container.ThisLock)
      {
        if (this.RuntimeData.Container.InitializedExtensions.Contains(categoryAndSubject))
          return;

        bool initCalled = false;
        var exports = this.ProfileData.MyContainer.CC.GetExports<IWorkflowExtension, IWorkflowExtensionMetadata>();
        foreach (var exp in exports)
        {
          // Metadata holds parallel arrays: index i of Id, Category, Subject and Check describes
          // one exported method.
          for (int i = 0; i < exp.Metadata.Id.Length; i++)
          {
            // Matches either on the exact "category/subject" or on any export of the same
            // category, so one initialiser can cover a whole category.
            if ((exp.Metadata.Category[i] + "/" + exp.Metadata.Subject[i]).Equals(categoryAndSubject) ||
                (categoryAndSubject.StartsWith(exp.Metadata.Category[i] + "/")))
            {
              exp.Value.Initialize(exp.Metadata.Check[i]);
              initCalled = true;
            }
          }
        }

        // Method exports are tried only if no class export matched, first the full signature and
        // then the one that takes only the string.
        if (!initCalled)
        {
          var exports2 = this.ProfileData.MyContainer.CC.GetExports<Action<IProfileData, IWorkflowRuntimeData, ILocalization, string>, IWorkflowExtensionMetadata>("MethodExport");
          foreach (var exp in exports2)
          {
            for (int i = 0; i < exp.Metadata.Id.Length; i++)
            {
              if ((exp.Metadata.Category[i] + "/" + exp.Metadata.Subject[i]).Equals(categoryAndSubject) ||
                  (categoryAndSubject.StartsWith(exp.Metadata.Category[i] + "/")))
              {
                exp.Value(this.ProfileData, this.RuntimeData, this.RuntimeData.Localization, categoryAndSubject);
                initCalled = true;
              }
            }
          }
        }

        if (!initCalled)
        {
          var exports3 = this.ProfileData.MyContainer.CC.GetExports<Action<string>, IWorkflowExtensionMetadata>("MethodExport");
          foreach (var exp in exports3)
          {
            for (int i = 0; i < exp.Metadata.Id.Length; i++)
            {
              if ((exp.Metadata.Category[i] + "/" + exp.Metadata.Subject[i]).Equals(categoryAndSubject) ||
                  (categoryAndSubject.StartsWith(exp.Metadata.Category[i] + "/")))
              {
                exp.Value(categoryAndSubject);
                initCalled = true;
              }
            }
          }
        }

        if (!initCalled)
          Logger.WarnFormat("No initialization method found for \"{0}\".", categoryAndSubject);

        // The key is recorded even when no initialiser was found, so the warning is logged only
        // once.
        this.RuntimeData.Container.InitializedExtensions.Add(categoryAndSubject);
      }
    }

    /// <summary>
    /// Save rule and its implementations
    /// </summary>
    /// <param name="nParent"></param>
    internal void SaveToXml(XmlNode nParent, bool resolveLinkedTo, bool updateResX)
    {
      AssertProfileData();

      XmlNode nRule = XmlHelper.Append(this.ProfileData.XProfile, nParent, "rule");
      // The base attributes are written first, then the rule specific ones on the same node.
      this.SaveToXml(nRule, resolveLinkedTo);

      if (updateResX)
      {
        // Resource data is keyed by the profile file name without extension, for example
        // "Audit.ar8" gives "Audit".
        string fileName = new FileInfo(this.ProfileData.FullName).Name; // could be .ar8!
        fileName = (fileName.Contains(".") ? fileName.Substring(0, fileName.LastIndexOf(".")) : fileName);
        this.ProfileData.UpdateResxData(fileName, I18N.GetI18N(this, true), this.ShortText);
        this.ProfileData.UpdateResxData(fileName, I18N.GetI18N(this, false), this.Name);
      }

      XmlHelper.Append(this.ProfileData.XProfile, nRule, "@severity", this.Severity.ToString());
      XmlHelper.Append(this.ProfileData.XProfile, nRule, "@accumulativecounting", this.IsAccumulativeCounting ? "true" : "false");
      XmlHelper.Append(this.ProfileData.XProfile, nRule, "@loopinit", this.IsLoopInit ? "true" : "false");

      string _linkedTo = this.LinkedTo;
      // For export LinkedTo is cleared for a moment so the linked steps are written inline; it is
      // restored after the steps are written.
      if (resolveLinkedTo)
        this.LinkedTo = "";

      if (String.IsNullOrEmpty(LinkedTo))
      {
        // save all steps
        foreach (KeyValuePair<int, WorkflowAction> entry in this.Implementations.OrderBy(entry => entry.Key))
        {
          XmlNode nImpl = XmlHelper.Append(this.ProfileData.XProfile, nRule, "implementation");

          XmlHelper.Append(this.ProfileData.XProfile, nImpl, "@report_subject", entry.Value.ReportSubjectI18N);

          if (!String.IsNullOrEmpty(entry.Value.Condition))
            XmlHelper.Append(this.ProfileData.XProfile, nImpl, "@condition", entry.Value.Condition);

          if (!String.IsNullOrEmpty(entry.Value.ConditionHelp))
            XmlHelper.Append(this.ProfileData.XProfile, nImpl, "@condition_help", entry.Value.ConditionHelp);

          if (!String.IsNullOrEmpty(entry.Value.ImplHelp))
            XmlHelper.Append(this.ProfileData.XProfile, nImpl, "@impl_help", entry.Value.ImplHelp);

          if (entry.Value.IsExitPoint == true)
            XmlHelper.Append(this.ProfileData.XProfile, nImpl, "@is_exit_point", "true");

          if (!String.IsNullOrEmpty(entry.Value.InternalId))
            XmlHelper.Append(this.ProfileData.XProfile, nImpl, "@internal_id", entry.Value.InternalId);

          if (!String.IsNullOrEmpty(entry.Value.PreviousImpl))
            XmlHelper.Append(this.ProfileData.XProfile, nImpl, "@previous_impl", entry.Value.PreviousImpl);

          if (!String.IsNullOrEmpty(entry.Value.NextImpl))
            XmlHelper.Append(this.ProfileData.XProfile, nImpl, "@next_impl", entry.Value.NextImpl);

          if (entry.Value.IsEnabled == false)
            XmlHelper.Append(this.ProfileData.XProfile, nImpl, "@enabled", "false");

          RectangleConverter conv = new RectangleConverter();
          // A width of -1 means no designer size was stored, so the attribute is left out.
          if (entry.Value.Size.Width != -1)
            XmlHelper.Append(this.ProfileData.XProfile, nImpl, "@size", conv.ConvertToString(null, System.Globalization.CultureInfo.InvariantCulture, Rectangle.Round(entry.Value.Size)));
          if (entry.Value.SizeCondition.Width != -1)
            XmlHelper.Append(this.ProfileData.XProfile, nImpl, "@condition_size", conv.ConvertToString(null, System.Globalization.CultureInfo.InvariantCulture, Rectangle.Round(entry.Value.SizeCondition)));

          // save method info
          XmlNode nMethod = XmlHelper.Append(this.ProfileData.XProfile, nImpl, "meta", entry.Value.MetaId);
          // The result is the literal "id"; LoadFromXml reads the method id through
          // meta[@name='id'].
          XmlHelper.Append(this.ProfileData.XProfile, nMethod, "@name", "@id".Replace("@", "")); // _lang

          // ... and its parameters
          foreach (KeyValuePair<string, ActionParam> kvp in entry.Value.ActionParameters)
          {
            string paramValue = Automator.Globals.XmlHelper.ReplaceNonXmlChars(kvp.Value.Value.ToString());

            // while exporting -> convert relative paths into absolute!
            if (resolveLinkedTo && kvp.Key.Equals("#automator_module"))
              if (!Path.IsPathRooted(paramValue)) // ensure not to change anything if there's an absolute path
                paramValue = Path.Combine(Path.GetDirectoryName(this.ProfileData.FullName), "AutomatorModules", paramValue);

            XmlNode nParam = XmlHelper.Append(this.ProfileData.XProfile, nImpl, "param", paramValue);
            XmlHelper.Append(this.ProfileData.XProfile, nParam, "@name", kvp.Key);
            XmlHelper.Append(this.ProfileData.XProfile, nParam, "@enable_user_edit", kvp.Value.IsUserEditEnabled ? "true" : "false");
            XmlHelper.Append(this.ProfileData.XProfile, nParam, "@regex", kvp.Value.RegEx);
            XmlHelper.Append(this.ProfileData.XProfile, nParam, "@type", kvp.Value.ParamType);
          }
        }
      }

      this.LinkedTo = _linkedTo;
      // save all rule references
      foreach (string id in this.References)
        XmlHelper.Append(this.ProfileData.XProfile, nRule, "reference", Automator.Globals.XmlHelper.ReplaceNonXmlChars(id));

      // save affected rules
      XmlHelper.Append(this.ProfileData.XProfile, nRule, "affected_rules", this.OtherActivitiesAffected);

      // store report settings...
      XmlNode nReport = XmlHelper.Append(this.ProfileData.XProfile, nRule, "report");

      XmlHelper.Append(this.ProfileData.XProfile, nReport, "@name", Automator.Globals.XmlHelper.ReplaceNonXmlChars(this.ReportName));
      XmlHelper.Append(this.ProfileData.XProfile, nReport, "@style", this.ReportStyle);
      XmlHelper.Append(this.ProfileData.XProfile, nReport, "@title", this.ReportTitle);
      XmlHelper.Append(this.ProfileData.XProfile, nReport, "@columns",
        this.ReportColumns != null ? Automator.Globals.XmlHelper.ReplaceNonXmlChars(String.Join("|", this.ReportColumns)) : "");

      if (updateResX)
      {
        string fileName = new FileInfo(this.ProfileData.FullName).Name; // could be .ar8!
        fileName = (fileName.Contains(".") ? fileName.Substring(0, fileName.LastIndexOf(".")) : fileName);
        this.ProfileData.UpdateResxData(fileName, String.Format("i18n_rule_{0}_help", this.GUID),
          Automator.Globals.XmlHelper.ReplaceNonXmlChars(this.Help), this.Name + " help [Id]" + this.Id);
        this.ProfileData.UpdateResxData(fileName, String.Format("i18n_rule_{0}_shorttext", this.GUID),
          Automator.Globals.XmlHelper.ReplaceNonXmlChars(this.ShortText), this.Name + " short [Id]" + this.Id);
        this.ProfileData.UpdateResxData(fileName, String.Format("i18n_rule_{0}_report", this.GUID),
          Automator.Globals.XmlHelper.ReplaceNonXmlChars(this.ReportTitle).Trim(), this.Name + " report [Id]" + this.Id); // #1169
        if (this.ReportColumns != null)
        {
          int colIdx = 1;
          foreach (string colTitle in this.ReportColumns)
          {
            string colTitleUpper = colTitle;
            if (!String.IsNullOrEmpty(colTitleUpper))
              colTitleUpper = colTitle.Substring(0, 1).ToUpper() + colTitle.Substring(1);

            // Column keys are numbered from 1, matching the numbering LoadFromXml uses when it
            // reads them back.
            this.ProfileData.UpdateResxData(fileName, String.Format("i18n_rule_{0}_report_column__{1}", this.GUID, colIdx.ToString()),
              Automator.Globals.XmlHelper.ReplaceNonXmlChars(colTitleUpper), this.Name + " column" + colIdx.ToString() + " [Id]" + this.Id);
            colIdx++;
          }
        }

        foreach (var impl in this.Implementations)
        {
          if (!String.IsNullOrEmpty(impl.Value.ReportSubjectI18N))
          {
            this.ProfileData.UpdateResxData(
              fileName, String.Format("i18n_rule_{0}_impl_{1}_subject", this.GUID, impl.Key.ToString()),
              Automator.Globals.XmlHelper.ReplaceNonXmlChars(impl.Value.ReportSubjectI18N).Trim(),
              this.Name + " subject" + impl.Key.ToString() + " [Id]" + this.Id);
          }
        }
      }
    } // SaveToXml

    /// <summary>
    /// Load rule from XML node
    /// </summary>
    /// <param name="nRuleNode"></param>
    public void LoadFromXml(XmlNode nRuleNode, int loopContextCounter)
    {
      var nRuleLinked = nRuleNode.SelectSingleNode("linked_to");
      string linkedTo = "";
      if (nRuleLinked != null)
        linkedTo = nRuleLinked.InnerText;
      if (!String.IsNullOrEmpty(linkedTo))
      {
        var xd = new XmlDocument();
        // A null resolver stops the loaded document from fetching external resources.
        xd.XmlResolver = null;
        try
        {
          // load external linked profile containing the rule to link
          var profile = this.GetProfilePath(linkedTo.Split('|')[0]); // GET PROFILE PATH FROM IMPORT FILEPATH
          xd.Load(profile);
          // The GUID is put straight into the XPath, so a quote in it makes the query fail, and
          // that failure is only logged.
          nRuleLinked = xd.SelectSingleNode("//rule[@guid='" + linkedTo.Split('|')[1] + "']");
          if (nRuleLinked == null)
            throw new Exception("External Rule not found.");
          this.LoadResourcesFromLinkedProfile(profile, false);
        }
        catch (Exception ex)
        {
          Logger.Error(handler => handler("Could not load item referenced in {0}", linkedTo), ex);
        }
      }

      // Base attributes, including GUID, come from the local node even for linked rules; only the
      // implementations are read from the linked rule.
      this.LoadFromXml(nRuleNode);

      string temp = I18N.L10N(string.Format("i18n_item_{0}_name", this.GUID));
      // L10N returns the key itself when nothing is translated, so the name is overridden only
      // when a real translation exists.
      if (!temp.Equals(string.Format("i18n_item_{0}_name", this.GUID)))
        this.Name = temp;

      // load rule parameters...      
      this.Severity = XmlHelper.ValueFromNode<int>(nRuleNode.SelectSingleNode("@severity"), 1);
      this.IsAccumulativeCounting = XmlHelper.ValueFromNode<bool>(nRuleNode.SelectSingleNode("@accumulativecounting"), true);
      this.IsAborted = false; // reset flag
      this.IsLoopInit = XmlHelper.ValueFromNode<bool>(nRuleNode.SelectSingleNode("@loopinit"), false);
      this.OtherActivitiesAffected = XmlHelper.ValueFromNode<string>(nRuleNode.SelectSingleNode("affected_rules"), "");
      this.IsLoopContext = (loopContextCounter > 0); // set if part of loop
      this.Help = I18N.L10N("i18n_rule_" + this.GUID + "_help");
      this.ShortText = I18N.L10N("i18n_rule_" + this.GUID + "_shorttext");

      // load all steps
      this.Implementations = new Dictionary<int, WorkflowAction>();
      int i = 0;
      var origNode = nRuleNode;
      // nRuleLinked is the linked_to element when loading failed; only an actual rule element
      // replaces the source of implementations.
      if (nRuleLinked != null && nRuleLinked.Name.Equals("rule"))
        nRuleNode = nRuleLinked;
      foreach (XmlNode nImpl in nRuleNode.SelectNodes("implementation"))
      {
        Dictionary<String, ActionParam> actionParameters = new Dictionary<String, ActionParam>();
        var methodId = nImpl.SelectSingleNode("meta[@name='id']").InnerText;
        foreach (XmlNode nParam in nImpl.SelectNodes("param"))
        {
          ActionParam p = new ActionParam();
          // Parameter names are lower-cased on load, so names that differ only in case collide and
          // Add throws.
          p.Name = nParam.SelectSingleNode("@name").InnerText.ToLower();
          p.Value = XmlHelper.ValueFromNode<string>(nParam, ""); // not trimmed (potential paths!)
          p.MethodMetaId = methodId;
          p.IsUserEditEnabled = XmlHelper.ValueFromNode<bool>(nParam.SelectSingleNode("@enable_user_edit"), false);
          p.RegEx = XmlHelper.ValueFromNode<string>(nParam.SelectSingleNode("@regex"), ".*");
          p.Help = I18N.L10N<ActionParam>(p);
          p.ParamType = XmlHelper.ValueFromNode<string>(nParam.SelectSingleNode("@type"), "string");
          if (!String.IsNullOrEmpty(p.Name))
            actionParameters.Add(p.Name, p);
        }

        // --> report subject start 
        string i18n_subject = "";
        // Keys are numbered by load position i, matching SaveToXml only when the saved keys were
        // 0..n-1 in order.
        string i18n_step_string = string.Format("i18n_rule_{0}_impl_{1}_subject", this.GUID, i.ToString());
        i18n_subject = I18N.L10N(i18n_step_string);
        string _colSubject; // containing WRAPPER
        // Without a translation the stored report_subject text is used and wrapped with the key as
        // default.
        if (i18n_subject.Equals(i18n_step_string) || String.IsNullOrEmpty(i18n_subject))
        {
          // hard-cuts old definitions (only helpful for non-translated binary profiles)
          string _colSubjectHardcut = XmlHelper.ValueFromNode<string>(nImpl.SelectSingleNode("@report_subject"), "");
          i18n_subject = _colSubjectHardcut;
          if (!String.IsNullOrEmpty(_colSubjectHardcut))
            _colSubject = I18N.AddWrapperWithDefault(i18n_step_string, _colSubjectHardcut);
          else
            _colSubject = "";
        }
        else
        {
          _colSubject = Automator.Globals.I18N.AddWrapper(i18n_step_string); // i18n_subject contains no wrapper at this time
        }
        i18n_subject = i18n_subject.Replace("\n", "").Trim();
        // <-- report subject end

        string condition = XmlHelper.ValueFromNode<string>(nImpl.SelectSingleNode("@condition"), "");
        string condition_help = XmlHelper.ValueFromNode<string>(nImpl.SelectSingleNode("@condition_help"), "");
        string impl_help = XmlHelper.ValueFromNode<string>(nImpl.SelectSingleNode("@impl_help"), "");
        bool is_exit = XmlHelper.ValueFromNode<bool>(nImpl.SelectSingleNode("@is_exit_point"), false);
        // A missing internal_id gets a fresh GUID, which is different every time the file is
        // loaded.
        string _internalId = XmlHelper.ValueFromNode<string>(nImpl.SelectSingleNode("@internal_id"), Guid.NewGuid().ToString());
        string _previousImpl = XmlHelper.ValueFromNode<string>(nImpl.SelectSingleNode("@previous_impl"), "");
        string _nextImpl = XmlHelper.ValueFromNode<string>(nImpl.SelectSingleNode("@next_impl"), "");
        var implHelpI18N = I18N.L10N(string.Format("i18n_extension_{0}", methodId));
        bool _enabled = XmlHelper.ValueFromNode<bool>(nImpl.SelectSingleNode("@enabled"), true);

        ZALVAVIA.Automator.Globals.WorkflowActionWithWrapper workflowImpl = new ZALVAVIA.Automator.Globals.WorkflowActionWithWrapper
          (this.GUID, methodId, i18n_subject, actionParameters, implHelpI18N, condition, impl_help, condition_help, false, _colSubject); // no usage here!
        workflowImpl.IsExitPoint = is_exit;
        workflowImpl.InternalId = _internalId;
        workflowImpl.PreviousImpl = _previousImpl;
        workflowImpl.NextImpl = _nextImpl;
        workflowImpl.IsEnabled = _enabled;

        // MindFusion-specific: extract size and position directly from mdpt/ar8
        RectangleConverter conv = new RectangleConverter();
        string _size = XmlHelper.ValueFromNode<string>(nImpl.SelectSingleNode("@size"), "");
        if (!String.IsNullOrEmpty(_size))
          workflowImpl.Size = (Rectangle)conv.ConvertFromString(null, System.Globalization.CultureInfo.InvariantCulture, _size);
        _size = XmlHelper.ValueFromNode<string>(nImpl.SelectSingleNode("@condition_size"), "");
        if (!String.IsNullOrEmpty(_size))
          workflowImpl.SizeCondition = (Rectangle)conv.ConvertFromString(null, System.Globalization.CultureInfo.InvariantCulture, _size);

        this.Implementations.Add(i++, workflowImpl); // _implSteps
      }
      nRuleNode = origNode;

      this.References = new List<string>();
      foreach(XmlNode nReference in nRuleNode.SelectNodes("reference"))
        this.References.Add(XmlHelper.ValueFromNode<string>(nReference, ""));

      // report parameters
      this.ReportName = XmlHelper.ValueFromNode<string>(nRuleNode.SelectSingleNode("report/@name"), "");

      // The translated title is preferred; the report/@title attribute is used only when that
      // translation is empty.
      string orig_ReportTitle = I18N.L10N(XmlHelper.ValueFromNode<string>(nRuleNode.SelectSingleNode("report/@title"), ""));
      string orig_ReportTitle_i18n = I18N.L10N(string.Format("i18n_rule_{0}_report", this.GUID));
      orig_ReportTitle_i18n = orig_ReportTitle_i18n.Replace("\n", "").Trim();

      string _reportTitle = string.IsNullOrEmpty(orig_ReportTitle_i18n.Trim()) ? orig_ReportTitle : orig_ReportTitle_i18n;
      this.ReportTitle = _reportTitle.Replace("\n", "").Trim();

      this.ReportStyle = "";// #1169 - report style has been removed
      List<string> reportColumns = new List<string>();
      // Columns default to an empty array, never null; the stored values only give the count, and
      // each title comes from its numbered resource key.
      this.ReportColumns = new string[0]; // default
      try
      {
        this.ReportStyle = XmlHelper.ValueFromNode<string>(nRuleNode.SelectSingleNode("report/@style"), "");
        string _reportColumns = XmlHelper.ValueFromNode<string>(nRuleNode.SelectSingleNode("report/@columns"), "");
        int i18n_col = 1;
        if (_reportColumns.Length > 0)
        {
          foreach (var _col in _reportColumns.Split('|'))
          {
            reportColumns.Add(I18N.L10N(string.Format("i18n_rule_{0}_report_column__{1}", this.GUID, i18n_col.ToString())));
            i18n_col++;
          }
          this.ReportColumns = reportColumns.ToArray();
        }
      }
      catch { } //ignore

      // if linked: assign new GUIDs for IMPLs
      if (!String.IsNullOrEmpty(linkedTo))
      {
        // Linked rules get new internal ids so repeated links to the same rule do not clash; the
        // old to new map is used to rewire the chain links below.
        var impls_internalIdDictionary = new Dictionary<string, string>();

        foreach (WorkflowAction workflowImpl in this.Implementations.Values.ToList())
        {
          string newInternalId = Guid.NewGuid().ToString();
          try
          {
            if (!String.IsNullOrEmpty(workflowImpl.InternalId))
              impls_internalIdDictionary.Add(workflowImpl.InternalId, newInternalId);
          }
          catch { } // ignore duplicates and keep previously assigned new GUIDS!
          workflowImpl.InternalId = newInternalId;
          workflowImpl.RuleGUID = this.GUID;
        }

        // also: assign new IDs for predecessor and successor
        foreach (WorkflowAction workflowImpl in this.Implementations.Values.ToList())
        {
          // Links to ids outside this rule are left unchanged.
          if (!String.IsNullOrEmpty(workflowImpl.NextImpl) && impls_internalIdDictionary.ContainsKey(workflowImpl.NextImpl))
            workflowImpl.NextImpl = impls_internalIdDictionary[workflowImpl.NextImpl];
          if (!String.IsNullOrEmpty(workflowImpl.PreviousImpl) && impls_internalIdDictionary.ContainsKey(workflowImpl.PreviousImpl))
            workflowImpl.PreviousImpl = impls_internalIdDictionary[workflowImpl.PreviousImpl];
        }
      }
    } // LoadFromXml

    /// <summary>
    /// Add finding to report
    /// </summary>
    /// <param name="title"></param>
    /// <param name="msg"></param>
    private void AddFinding(string title, params string[] msg)
    {
      try
      {
        // Errors while reporting are logged and swallowed so a failing report never stops the
        // workflow.
        this.RuntimeData.Reporting.AddFinding(this.GUID, title, msg);
      }
      catch (Exception ex)
      {
        //engine's UI must not be disrupted and work should continue!
        Logger.Error("Error in AddFinding", ex);
      }
    }

    public void ReportProgress(string note, double progress = -1, double progressMax = -1)
    {
      // Inside loops the given progress values are ignored and -1 is passed, so only the note is
      // reported.
      if (this.IsLoopContext)
        this.ReportProgressStep(this, -1, -1, note);
      else
        this.ReportProgressStep(this, progress, progressMax, note);
    }

    public new void ReportProgressMain(string note)
    {
      base.ReportProgressMain(note);
    }

    /// <summary>
    /// COPY of code from WorkflowProject - to load pe_ FIRST and the load profile specific file
    /// </summary>
    /// <param name="profile"></param>
    internal void LoadResourcesFromLinkedProfile(string profile, bool forceReload = true)
    {
      #region Read custom translation resource from profile

      var load_implicit_static_resx = false;

      // load linkedin profile resources
      var xd = new XmlDocument();
      xd.XmlResolver = null;
      xd.Load(profile);

      // An embedded resx block is streamed into the localisation store with its culture,
      // defaulting to en-US; once it is loaded, disk resources are read without loading the
      // implicit static resx.
      if (xd.SelectSingleNode("//resx/root") != null)
      {
        var nResx = xd.SelectSingleNode("//resx");

        var memStrm = new MemoryStream();
        var sw = new StreamWriter(memStrm, System.Text.Encoding.UTF8);
        sw.Write(nResx.OuterXml);
        sw.Flush();

        var culture = "";
        if (nResx.Attributes["culture"] != null)
          culture = nResx.Attributes["culture"].Value;

        if (String.IsNullOrEmpty(culture))
          culture = "en-US";

        I18N.LoadCustomResourceFromStream(new FileInfo(profile).Name, memStrm, culture, forceReload, this.ProfileData.LocalizationScope);
        load_implicit_static_resx = true;
      }

      // read external profile resources from disk
      var origFileName = new FileInfo(profile).Name;
      origFileName = (origFileName.Contains(".") ? origFileName.Substring(0, origFileName.LastIndexOf(".")) : origFileName);
      I18N.LoadCustomResources(origFileName, (!load_implicit_static_resx), this.ProfileData.LocalizationScope);

      #endregion
    }

    /// <summary>
    /// Full profile path (if relative path is given)
    /// </summary>
    /// <param name="p"></param>
    /// <returns></returns>
    private string GetProfilePath(string p)
    {
      // Variables are resolved first, then a relative path is taken against the folder of the
      // current profile.
      p = this.RuntimeData.ResolveVariables(this.ProfileData, p, false);
      if (!Path.IsPathRooted(p))
        p = Path.Combine(Path.GetDirectoryName(this.ProfileData.FullName), p);
      return p;
    }

    /// <summary>
    /// An empty id with stopHere false resets debugging; a non-empty id runs only from that step,
    /// and stopHere stops after the first step that reaches execution.
    /// </summary>
    public void SetDebugImplementation(string internalId, bool stopHere = true)
    {
      this._debugRunSelectedImpl = internalId;
      this._debugStopAfterImpl = stopHere;
    }
  } // WorkflowActivity
}

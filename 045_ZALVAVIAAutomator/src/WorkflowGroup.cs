using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Common.Logging;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator
{
    [System.Serializable()]
    public class WorkflowGroup : WorkflowCompositeItem
    {
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowGroup>);
        private static ILog Logger => LoggerLazy.Value;

        public WorkflowGroup()
            : base()
        {
        }

        /// <summary>
        /// Deep copy of groups, loops and activities. Children of any other type are dropped. With
        /// resetParent, each clone points to this copy as its parent instead of the original.
        /// </summary>
        public WorkflowGroup(WorkflowGroup group, bool resetParent = false)
            : base(group)
        {
            CloneChildren(group, resetParent);
        }



        public void Run()
        {
            Run(null);
        }

        /// <summary>
        /// Runs the children in order. Order matters: a breakpoint suspends before the enabled and
        /// suspended checks, so a breakpoint group itself does not run.
        /// </summary>
        public void Run(Dictionary<string, ActionParam> modParams)
        {
            IsCompleted = false;

            // Profile and runtime data are inherited from the parent when missing, because
            // ProfileData is dereferenced unconditionally below.
            if (ProfileData == null && Parent != null)
                ProfileData = (Parent as WorkflowItem).ProfileData;

            if (RuntimeData == null && Parent != null)
                RuntimeData = (Parent as WorkflowItem).RuntimeData;



            if (IsBreakPoint == true)
                ProfileData.IsSuspended = true;

            if (!IsEnabled)
                CheckResumeStatus();

            if (!IsEnabled || ProfileData.IsSuspended)
                return;

            if (Children == null || Children.Count == 0)
                return;

            IsAborted = false;
            Skipped = false;

            // If dependencies fail, the whole subtree is marked skipped so later steps and reports
            // see it as skipped rather than pending.
            if (!CheckDependenciesOnWBS(this, modParams))
            {
                SetSkippedStatus(this);
                return;
            }


            // While resuming toward "[End Workflow]", no new resume snapshot is taken.
            if (!ProfileData.Get("p_profile_resume_at", "").Equals("[End Workflow]"))
                if (IsResumePoint)
                {
                    //Store the next AI GUID in the options - the next to start from - and also save reporting variables (environment variables configured above)
                    if (ProfileData.Settings.ContainsKey("p_profile_resume_at"))
                        ProfileData.Settings["p_profile_resume_at"].Value = GUID;
                    else
                        ProfileData.Settings.Add("p_profile_resume_at", new ProfileSetting(LicenseLevel.Professional, GUID));

                    RuntimeData.Set("r_is_configured_resumepoint", true);
                    RuntimeData.SaveVariables(Path.Combine(RuntimeData.Reporting.GetReportPath(), "RuntimeVariables.xml"));

                    ProfileData.SaveVariables(Path.Combine(RuntimeData.Reporting.GetReportPath(), "ProfileVariables.xml"));

                    RuntimeData.Reporting.SaveReportSnapshot("", true, false, false);

                    Logger.Info("Rule says: Snapshot taken (for resuming right here)");

                    //Show message in the workflow progress window, and also in the summary window:
                    ReportProgressMain("SnapshotInfo:" + GUID);

                    //Clear this value - no longer need it (also, we don't want it to be saved)
                    ProfileData.Settings["p_profile_resume_at"].Value = "";
                }

            // Progress is reported after any snapshot so the snapshot message is shown first.
            ReportProgressMain();

            RuntimeData.Set("r_progress_current_group_guid", GUID);


            List<IWorkflowItem> ol = new List<IWorkflowItem>();
            // A copy is iterated so that changes to the child list during the run do not break
            // enumeration.
            ol.AddRange(ProfileData.GetCompositeChildren(this));


            int iredux = 0;

            bool bExitRemainingSteps = false;
            foreach (WorkflowItem item in ol)
            {
                item.IsCompleted = false;
                item.IsAborted = false;

                if (RuntimeData.Container.ThreadManager.IsAborted)
                    return;


                // Once an exit point has completed, every remaining sibling is marked skipped
                // rather than run.
                if (bExitRemainingSteps)
                {
                    item.Skipped = true;
                    SetSkippedStatus(item);
                    continue;
                }


                // Inside a loop the position is not meaningful, so -1/-1 is reported in place of
                // index and count.
                if (!(Parent is WorkflowLoop))
                    ReportProgressStep(item, iredux, ol.Count, " >>");
                else
                    ReportProgressStep(item, -1, -1, " >>");


                if (item is WorkflowActivity)
                    (item as WorkflowActivity).Run(modParams, this);

                // WorkflowLoop is tested before WorkflowGroup so that a loop runs through its own
                // Run method.
                if (item is WorkflowLoop)
                    (item as WorkflowLoop).Run(modParams);
                else if (item is WorkflowGroup)
                    (item as WorkflowGroup).Run(modParams);


                iredux++;


                if (Parent != null && Parent.RunParallel)
                {
                    if (!(Parent is WorkflowLoop))
                    {
                        ReportProgressStep(item, iredux, ol.Count, "");
                        try
                        {
                            if (RuntimeData.Get("r_editor_debug", false))
                                ReportProgressStep(item, iredux, ol.Count, "#DEBUG#" + GUID);
                        }
                        catch { }
                    }
                    else
                    {
                        ReportProgressStep(item, -1, -1, "");
                        try
                        {
                            if (RuntimeData.Get("r_editor_debug", false))
                                ReportProgressStep(item, -1, -1, "#DEBUG#" + GUID);
                        }
                        catch { }
                    }
                }



                // The NextItem of a completed exit point is cleared so the resume position below
                // is not advanced past it.
                if (((IWorkflowItem)item).IsExitPoint && item.IsCompleted)
                {
                    bExitRemainingSteps = true;
                    ((IWorkflowItem)item).NextItem = "";
                }



                //Store the last completed item:
                if (ItemExists(((IWorkflowItem)item).NextItem) && ((IWorkflowItem)item).IsCompleted)
                    if (!ProfileData.Get("p_profile_resume_at", "").Equals("[End Workflow]"))
                        ProfileData.Set("p_profile_resume_at", ((IWorkflowItem)item).NextItem);
                
                //and also the case where the resumepoint item is disabled
                if (!((IWorkflowItem)item).IsEnabled && ItemExists(((IWorkflowItem)item).NextItem) && !string.IsNullOrEmpty(((IWorkflowItem)item).PreviousItem) && !ProfileData.Get("p_profile_resume_at", "").Equals("[End Workflow]"))
                    ProfileData.Set("p_profile_resume_at", ((IWorkflowItem)item).NextItem);
            }



            // When running in parallel, this waits by polling every 50 ms until no child is still
            // pending. The wait applies only when modParams is null and MaxThreads is positive.
            if (RunParallel)
                if (RuntimeData.Container.ThreadManager.MaxThreads > 0)
                {
                    bool someone = true;
                    while (someone)
                    {
                        someone = false;

                        foreach (WorkflowItem item in ProfileData.GetCompositeChildren(this))
                            if (!item.IsAborted && !item.IsCompleted && !item.Skipped && modParams == null)
                                someone = true;

                        if (someone)
                            System.Threading.Thread.Sleep(50);
                    }
                }


            IsCompleted = true;
            IncrementCompletions();


            //When we run a Loop, we create subset params for one AI at a time.
            //BUT since each Loop re-traverses its own children, the Completions count for the last AI in the Loop will always be wrong.

            if (!IsLoopContext || (IsLoopContext && modParams == null /* We explicitly pass in 'always_mark_loop_items_as_complete' on resume-runs only */ || (modParams.ContainsKey("always_mark_loop_items_as_complete") && Misc.BoolFromString(modParams["always_mark_loop_items_as_complete"].Value))))
            {
                RuntimeData.Reporting.MarkAsCompleted(GUID);
                Logger.Info(handler => handler(" %%% Completed group:{0}", Name));                
            }
            else
            {
                IsExecutedAtLeastOnceWhenInLoop = true;
            }

            // Only groups with a non-negative progress anchor count toward the completed-anchor
            // total.
            if (ProgressAnchor >= 0)
            {
                int cntAnchors = ProfileData.Get("p_progress_anchors_completed", 0);
                ProfileData.Set("p_progress_anchors_completed", cntAnchors + 1);
            }

            try
            {
                if (RuntimeData.Get("r_editor_debug", false))
                    ReportProgressStep(this, -1, -1, "#DEBUG#" + GUID);
            }
            catch { }
        }


        /// <summary>
        /// Marks the item and, recursively, all of its descendants as skipped.
        /// </summary>
        void SetSkippedStatus(IWorkflowItem item)
        {
            (item as WorkflowItem).Skipped = true;

            if (item is IWorkflowCompositeItem)
            {
                List<IWorkflowItem> ol = new List<IWorkflowItem>();
                ol.AddRange(ProfileData.GetCompositeChildren(item as IWorkflowCompositeItem));

                foreach (IWorkflowItem item2 in ol)
                    SetSkippedStatus(item2);
            }
        }

        internal void SaveToXml(XmlNode nParent, bool resolveLinkedTo, bool updateResX)
        {
            AssertProfileData();

            XmlNode item = nParent.AppendChild(XmlHelper.Child(ProfileData.XProfile, "group", ""));
            SaveToXml(item, resolveLinkedTo);

            if (updateResX)
            {
                string fileName = new FileInfo(ProfileData.FullName).Name;
                fileName = fileName.Contains(".") ? fileName.Substring(0, fileName.LastIndexOf(".")) : fileName;
                ProfileData.UpdateResxData(fileName, I18N.GetI18N<WorkflowGroup>(this, true), Name, null);
            }


            SaveChildrenToXml(item, resolveLinkedTo, updateResX);
        }


        /// <summary>
        /// Children are reset, so the loader must add them back after this call. A positive
        /// loopContextCounter marks the group as nested in a loop.
        /// </summary>
        internal void LoadFromXml(XmlNode nGroupNode, int loopContextCounter)
        {
            LoadFromXml(nGroupNode);

            IsLoopContext = loopContextCounter > 0;
            Children = new List<IWorkflowItem>();

            Name = I18N.L10N(this, Name);

            //Make sure this value is false for old Automator runtimes:
            IsLoop = false;
        }


        /// <summary>
        /// Returns whether guid names a direct child. "[End Workflow]" always counts as existing,
        /// and null or empty never does.
        /// </summary>
        internal bool ItemExists(string guid)
        {
            if (string.IsNullOrEmpty(guid))
                return false;

            if (guid.Equals("[End Workflow]"))
                return true;

            foreach (IWorkflowItem item in Children)
            {
                if (((WorkflowItem)item).GUID.Equals(guid))
                    return true;
            }
            return false;
        }
    }
}

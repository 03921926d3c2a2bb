/*
 * Holds the modelling and runtime state of one workflow item and decides whether that item may
 * run. CheckDependenciesOnWBS applies resume handling, the item's condition, its previous item and
 * any DependsOn waits, in that order. Conditions are resolved as text in stages: mod params, regex
 * matches, compare operators, profile variables, then "{{...}}" spans. The result is handed to
 * BooleanEvaluator. SaveToXml and LoadFromXml move the settings to and from an XML node. The
 * progress methods write text and percentages into RuntimeData and its callbacks. ProfileData and
 * RuntimeData must be set before most methods run, and step reporting and completion counting hold
 * RuntimeData.Container.ThisLock.
 */
using Common.Logging;
using ZALVAVIA.Automator.Globals;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace ZALVAVIA.Automator
{
    //the WorkflowItem contains all information required for workflow modelling
    //the workflow item relates to a WorkflowItem from the base profile
    //all settings of a base element can be overriden in a workflow element
    //the profiledata is passed via Parent reference
    [Serializable]
    public class WorkflowItem : IWorkflowItem
    {
        #region Private member variables

        /// <summary>
        /// Static and shared by all items; the logger is created on first use of the Logger
        /// property.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowItem>);
        /// <summary>
        /// Not serialized, so it is null after deserialization until assigned.
        /// CheckDependenciesOnWBS, the progress methods and IncrementCompletions use it directly.
        /// </summary>
        [NonSerialized] public WorkflowRuntimeData RuntimeData = null;
        /// <summary>
        /// Not serialized. AssertProfileData can fill it from the nearest WorkflowItem ancestor
        /// that has one.
        /// </summary>
        [NonSerialized] public ProfileData ProfileData = null;

        private static ILog Logger
        {
            get
            {
                return LoggerLazy.Value;
            }
        }
        #endregion

        #region Public properties
        public string Name { get; set; } //workflow element name
        /// <summary>
        /// GetWBSNumber rewrites a plain Id into dotted form on the first save, so the value can
        /// change after SaveToXml.
        /// </summary>
        public string Id { get; set; } //unique within the workflow
        /// <summary>
        /// Comma-separated item keys that CheckDependenciesOnWBS waits on. A leading "[*]" marks a
        /// point where execution is suspended.
        /// </summary>
        public string DependsOn { get; set; }
        public bool IsVisible { get; set; } //allows to show or hide a specific workflow item
        public bool IsEnabled { get; set; } //allows ignoring (disabling) a single workflow item
        public bool IsCompleted { get; set; }
        /// <summary>
        /// Incremented only through IncrementCompletions, under the shared runtime lock.
        /// </summary>
        public int Completions { get; set; }
        public bool IsAborted { get; set; }
        public bool RunParallel { get; set; } //specifies whether the workflow element should be executed in a new thread
        public List<string> References { get; set; } //references external sources like commands or action sequences
        public bool IsTest { get; set; } //allows marking this workflow item as a test
        public string GUID { get; set; }
        public string LinkedTo { get; set; }
        /// <summary>
        /// -1 (the default) means ReportProgressMain reports nothing. 0 means the percentage is
        /// derived from the profile's anchor counters. A positive value is reported directly as the
        /// percentage.
        /// </summary>
        public int ProgressAnchor { get; set; }
        public IWorkflowItem Parent { get; set; }
        public bool ShowInSummary { get; set; }
        public bool IsLoopContext { get; set; }
        public string Condition { get; set; }
        public string ConditionHelp { get; set; }
        public bool Skipped { get; set; }
        public bool IsExitPoint { get; set; }
        /// <summary>
        /// GUID of the sibling that precedes this item. It is checked by IsPartOfYesBranch and by
        /// CheckDependenciesOnWBS.
        /// </summary>
        public string PreviousItem { get; set; }
        public string NextItem { get; set; }
        /// <summary>
        /// A width of -1 marks a size that was never set; SaveToXml then writes no size attribute.
        /// </summary>
        public RectangleF Size { get; set; }
        public RectangleF SizeCondition { get; set; }
        public string Comment { get; set; }
        public RectangleF SizeComment { get; set; }
        public bool IsCommentVisible { get; set; }
        public bool IsExecutedAtLeastOnceWhenInLoop { get; set; }
        public bool IsBreakPoint { get; set; }
        public bool IsResumePoint { get; set; }

        /// <summary>
        /// True when this item has its own condition. Otherwise the flag is inherited backwards
        /// through PreviousItem among the Parent's children, but only while the link is two-way.
        /// Example: A has a condition, A.NextItem = B.GUID and B.PreviousItem = A.GUID, so B is
        /// true. Parent must be an IWorkflowCompositeItem whenever PreviousItem is set.
        /// </summary>
        public bool IsPartOfYesBranch
        {
            get
            {
                if (!string.IsNullOrEmpty(Condition))
                {
                    return true;
                }

                if (!string.IsNullOrEmpty(PreviousItem))
                {
                    IWorkflowItem prevItem = ((IWorkflowCompositeItem)Parent).Children.FirstOrDefault(item =>
                        PreviousItem.Equals(item.GUID, System.StringComparison.InvariantCultureIgnoreCase));
                    // The back-link test keeps an item whose predecessor points elsewhere from
                    // inheriting that predecessor's branch. The GUID comparison ignores case.
                    if (prevItem != null && prevItem.NextItem.Equals(GUID, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Recurses, so a chain of linked items walks back until it reaches one
                        // with a condition or a broken link.
                        return prevItem.IsPartOfYesBranch;
                    }
                }
                return false;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Gives each new item a fresh GUID, enables and shows it, and marks all three rectangles
        /// as unset with width and height -1.
        /// </summary>
        public WorkflowItem()
        {
            DependsOn = string.Empty;
            Name = "";
            Id = "";
            References = new List<string>();
            GUID = System.Guid.NewGuid().ToString();
            ProgressAnchor = -1;
            IsEnabled = true;
            IsVisible = true;
            RunParallel = false;
            Condition = "";
            ConditionHelp = "";
            PreviousItem = "";
            NextItem = "";
            Size = new RectangleF(0, 0, -1, -1);
            SizeCondition = new RectangleF(0, 0, -1, -1);
            Comment = "";
            IsCommentVisible = false;
            SizeComment = new RectangleF(0, 0, -1, -1);
            LinkedTo = "";
            IsBreakPoint = false;
            IsResumePoint = false;
        }

        //copying constructor for clipboard operations
        public WorkflowItem(WorkflowItem item)
        {
            // Copies identity and settings, including the same GUID and the same Parent reference.
            // RuntimeData, ProfileData, Skipped and IsExecutedAtLeastOnceWhenInLoop are left at
            // their defaults.
            Name = item.Name;
            Id = item.Id;
            DependsOn = item.DependsOn;
            IsVisible = item.IsVisible;
            IsEnabled = item.IsEnabled;
            IsCompleted = item.IsCompleted;
            Completions = item.Completions;
            IsAborted = item.IsAborted;
            RunParallel = item.RunParallel;
            // A new list, so later edits to the copy's references do not change the source's list.
            References = new List<string>();
            if (item.References != null)
            {
                References.AddRange(item.References.ToArray());
            }
            IsTest = item.IsTest;
            // The copy keeps the source's GUID, so both carry the same identity string until a
            // caller assigns a new one.
            GUID = item.GUID;
            ProgressAnchor = item.ProgressAnchor;
            Parent = item.Parent;
            IsLoopContext = item.IsLoopContext;
            Condition = item.Condition;
            ConditionHelp = item.ConditionHelp;
            ShowInSummary = item.ShowInSummary;
            PreviousItem = item.PreviousItem;
            NextItem = item.NextItem;
            Comment = item.Comment;
            LinkedTo = item.LinkedTo;
            IsCommentVisible = item.IsCommentVisible;
            IsExitPoint = item.IsExitPoint;
            // Only width and height are kept; each rectangle's position is reset to 0,0.
            Size = new RectangleF(0, 0, item.Size.Width, item.Size.Height);
            SizeCondition = new RectangleF(0, 0, item.SizeCondition.Width, item.SizeCondition.Height);
            SizeComment = new RectangleF(0, 0, item.SizeComment.Width, item.SizeComment.Height);
            IsBreakPoint = item.IsBreakPoint;
            IsResumePoint = item.IsResumePoint;
        }

        #endregion

        #region Protected helper methods

        /// <summary>
        /// Returns whether the item may run. It blocks the calling thread until every DependsOn
        /// item has completed or aborted. When a resume is pending, items off the path to the
        /// resume point get false. The condition and previous-item checks apply only when no resume
        /// is pending or the execution mode is already "running".
        /// </summary>
        protected bool CheckDependenciesOnWBS(WorkflowItem item, Dictionary<string, ActionParam> modParams = null)
        {
            // Both values are read before CheckResumeStatus, which may clear the resume setting.
            // On the item where resuming happens, the locals therefore still hold the pre-resume
            // values, and its condition and previous-item checks are skipped.
            string resumeAtGuid = ProfileData.Get<string>("p_profile_resume_at", "");
            string execMode = RuntimeData.Get<string>("r_execution_mode");

            // False for an activity that is not the resume target and for a group or while-loop
            // that does not contain it; such items are passed over.
            if (!CheckResumeStatus())
            {
                return false;
            }

            if (string.IsNullOrEmpty(resumeAtGuid) || execMode.Equals("running"))
            {
                //evaluate conditions of dependencies defined directly within the element
                if (!EvaluateCondition(Condition, modParams))
                {
                    return false;
                }

                //if there is a previous item, check if required
                string previousItemGuid = PreviousItem;
                if (!string.IsNullOrEmpty(previousItemGuid))
                {
                    // A predecessor that is disabled does not hold this item back; only an enabled
                    // predecessor that has not completed does.
                    if (!ProfileData.GetItem(previousItemGuid).IsCompleted && ProfileData.GetItem(previousItemGuid).IsEnabled)
                    {
                        return false;
                    }
                }
            }

            //evaluate build task dependencies
            if (string.IsNullOrEmpty(DependsOn))
            {
                // No dependency list means the item is runnable now.
                return true;
            }

            //special logic to interrupt execution at configured resume-point...
            if (item.DependsOn.StartsWith("[*]"))
            {
                // Runs when no resume is pending or a different item is the resume target. If this
                // item is the target, execution goes on to the dependency list instead.
                if (!item.GUID.Equals(resumeAtGuid) || string.IsNullOrEmpty(resumeAtGuid))
                {
                    RuntimeData.Set("r_is_configured_resumepoint", false);

                    // Variables are written next to the report before the snapshot so that a later
                    // resume can restore them.
                    RuntimeData.SaveVariables(System.IO.Path.Combine(RuntimeData.Reporting.GetReportPath(), "RuntimeVariables.xml"));
                    ProfileData.SaveVariables(System.IO.Path.Combine(RuntimeData.Reporting.GetReportPath(), "ProfileVariables.xml"));

                    RuntimeData.Reporting.AddContext("__I18N_RPT_NOTE", I18N.L10N("i18n_results_are_incomplete2"));
                    RuntimeData.Reporting.SaveReportSnapshot("", true, false, false);
                    // Example: DependsOn "[*]" on an item with GUID g1 becomes
                    // "[*][resume_at]g1[text]i18n_execution_suspended". The "[*]" makes
                    // ReportProgressMain take its first branch and report 100.
                    string note = item.DependsOn + "[resume_at]" + GUID;
                    // The default text marker is added only when the DependsOn value carries no
                    // "[text]" part of its own.
                    if (note.IndexOf("[text]") < 0)
                    {
                        note += "[text]i18n_execution_suspended";
                    }
                    ReportProgressMain(ProfileData.ResolveVariables(note, false));
                    // Set after the note is sent. From then on ReportProgressStep and the ordinary
                    // branch of ReportProgressMain report nothing. The method still returns true;
                    // the suspension is signalled only through this flag.
                    ProfileData.IsSuspended = true;
                    return true;
                }
            }

            // Empty entries, such as the middle of "a,,b", are skipped.
            string[] dependencies = item.DependsOn.Split(',');
            foreach (string dependency in dependencies)
            {
                if (!String.IsNullOrEmpty(dependency))
                {
                    WorkflowItem depItem = ProfileData.GetItem(dependency);
                    if (depItem == null)
                    {
                        // An unknown key ends the check at once with true, and later entries in
                        // the list are not waited on.
                        return true;
                    }

                    // Polls every 100 ms with no timeout. If no other thread ever sets either flag
                    // on the dependency, this loop does not end.
                    while (!depItem.IsCompleted && !depItem.IsAborted)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Walks up the Parent chain and copies the first ProfileData found. The walk stops at a
        /// parent that is not a WorkflowItem, and ProfileData stays null if nothing is found.
        /// </summary>
        protected void AssertProfileData()
        {
            if (ProfileData == null)
            {
                bool found = false;
                WorkflowItem prnt = Parent as WorkflowItem;
                while (prnt != null && !found)
                {
                    if (prnt.ProfileData != null)
                    {
                        ProfileData = prnt.ProfileData;
                        found = true;
                    }
                    prnt = prnt.Parent as WorkflowItem;
                }
            }
        }

        protected void SaveToXml(XmlNode nItem, bool resolveLinkedTo)
        {
            // ProfileData.XProfile is needed for every Append below, so it is resolved first.
            AssertProfileData();
            XmlHelper.Append(ProfileData.XProfile, nItem, "@name", XmlHelper.ReplaceNonXmlChars(Name));
            XmlHelper.Append(ProfileData.XProfile, nItem, "@depends_on", DependsOn);
            XmlHelper.Append(ProfileData.XProfile, nItem, "@parallel", RunParallel ? "true" : "false");
            // GetWBSNumber also stores the dotted number back into Id as a side effect.
            XmlHelper.Append(ProfileData.XProfile, nItem, "@id", GetWBSNumber());
            XmlHelper.Append(ProfileData.XProfile, nItem, "@visible", IsVisible ? "true" : "false");
            XmlHelper.Append(ProfileData.XProfile, nItem, "@enabled", IsEnabled ? "true" : "false");
            XmlHelper.Append(ProfileData.XProfile, nItem, "@progress_anchor", ProgressAnchor.ToString());
            XmlHelper.Append(ProfileData.XProfile, nItem, "@show_in_summary", ShowInSummary ? "true" : "false");
            XmlHelper.Append(ProfileData.XProfile, nItem, "@enabled", IsEnabled ? "true" : "false");
            // Written only when true; LoadFromXml defaults a missing attribute to false, so a
            // missing attribute loads back as false.
            if (IsExitPoint)
            {
                XmlHelper.Append(ProfileData.XProfile, nItem, "@is_exit_point", "true");
            }
            // Guarantees that every saved node carries a GUID, even one that was cleared in
            // memory.
            if (string.IsNullOrEmpty(GUID))
            {
                GUID = System.Guid.NewGuid().ToString();
            }
            XmlHelper.Append(ProfileData.XProfile, nItem, "@guid", GUID);
            XmlHelper.Append(ProfileData.XProfile, nItem, "@condition", Condition);
            if (!string.IsNullOrEmpty(ConditionHelp))
            {
                XmlHelper.Append(ProfileData.XProfile, nItem, "@condition_help", ConditionHelp);
            }
            if (!string.IsNullOrEmpty(PreviousItem))
            {
                XmlHelper.Append(ProfileData.XProfile, nItem, "@previous_item", PreviousItem);
            }
            if (!string.IsNullOrEmpty(NextItem))
            {
                XmlHelper.Append(ProfileData.XProfile, nItem, "@next_item", NextItem);
            }
            // Written as a child element, which LoadFromXml reads back by element name, and only
            // when resolveLinkedTo is false.
            if (!string.IsNullOrEmpty(LinkedTo) && !resolveLinkedTo)
            {
                XmlHelper.Append(ProfileData.XProfile, nItem, "linked_to", LinkedTo);
            }
            if (IsResumePoint)
            {
                XmlHelper.Append(ProfileData.XProfile, nItem, "@is_resume_point", "true");
            }
            // Rectangles are written with the invariant culture after Rectangle.Round, so
            // fractional values are lost. A width of 120.6 is saved as 121.
            RectangleConverter rc = new RectangleConverter();
            // The -1 width sentinel from the constructor skips the attribute. On load, a missing
            // attribute leaves the current value in place.
            if (Size.Width != -1)
            {
                XmlHelper.Append(ProfileData.XProfile, nItem, "@size", rc.ConvertToString(null, CultureInfo.InvariantCulture, Rectangle.Round(Size)));
            }
            if (SizeCondition.Width != -1)
            {
                XmlHelper.Append(ProfileData.XProfile, nItem, "@condition_size", rc.ConvertToString(null, CultureInfo.InvariantCulture, Rectangle.Round(SizeCondition)));
            }

            // The comment element is written when it is visible or has text. Its @visible comes
            // from bool.ToString, so it is "True" or "False".
            if (IsCommentVisible || !string.IsNullOrEmpty(Comment))
            {
                XmlNode nComment = XmlHelper.Append(ProfileData.XProfile, nItem, "comment", Comment);
                XmlHelper.Append(ProfileData.XProfile, nComment, "@visible", IsCommentVisible.ToString());
                if (SizeComment.Width != -1)
                {
                    XmlHelper.Append(ProfileData.XProfile, nComment, "@size", rc.ConvertToString(null, CultureInfo.InvariantCulture, Rectangle.Round(SizeComment)));
                }
            }

        }

        /// <summary>
        /// Each field falls back to a default when its node is missing. Id defaults to "0", visible
        /// and enabled to true, and progress_anchor to -1. IsTest, References and IsBreakPoint are
        /// not read and keep their current values.
        /// </summary>
        protected void LoadFromXml(XmlNode nItem)
        {
            //read xml node attributes and optional child node 'comment'
            Id = XmlHelper.ValueFromNode<string>(nItem.SelectSingleNode("@id"), "0");

            RunParallel = XmlHelper.ValueFromNode(nItem.SelectSingleNode("@parallel"), false);
            // A node without @guid gets a fresh random GUID, so its identity differs on every
            // load.
            GUID = XmlHelper.ValueFromNode(nItem.SelectSingleNode("@guid"), System.Guid.NewGuid().ToString());
            Name = XmlHelper.ValueFromNode(nItem.SelectSingleNode("@name"), "");
            Condition = XmlHelper.ValueFromNode(nItem.SelectSingleNode("@condition"), "");
            ConditionHelp = XmlHelper.ValueFromNode(nItem.SelectSingleNode("@condition_help"), "");
            DependsOn = XmlHelper.ValueFromNode(nItem.SelectSingleNode("@depends_on"), "");
            IsVisible = XmlHelper.ValueFromNode(nItem.SelectSingleNode("@visible"), true);
            IsEnabled = XmlHelper.ValueFromNode(nItem.SelectSingleNode("@enabled"), true);
            ProgressAnchor = XmlHelper.ValueFromNode(nItem.SelectSingleNode("@progress_anchor"), -1);
            ShowInSummary = XmlHelper.ValueFromNode(nItem.SelectSingleNode("@show_in_summary"), false);
            IsExitPoint = XmlHelper.ValueFromNode(nItem.SelectSingleNode("@is_exit_point"), false);

            PreviousItem = XmlHelper.ValueFromNode(nItem.SelectSingleNode("@previous_item"), "");
            NextItem = XmlHelper.ValueFromNode(nItem.SelectSingleNode("@next_item"), "");
            Comment = XmlHelper.ValueFromNode(nItem.SelectSingleNode("comment"), "");
            IsCommentVisible = XmlHelper.ValueFromNode(nItem.SelectSingleNode("comment/@visible"), false);
            LinkedTo = XmlHelper.ValueFromNode<string>(nItem.SelectSingleNode("linked_to"), "");
            IsResumePoint = XmlHelper.ValueFromNode<bool>(nItem.SelectSingleNode("@is_resume_point"), false);

            RectangleConverter rc = new RectangleConverter();
            string sSize = XmlHelper.ValueFromNode(nItem.SelectSingleNode("@size"), "");
            if (!string.IsNullOrEmpty(sSize))
            {
                // RectangleConverter returns a Rectangle, which converts implicitly to the
                // RectangleF property.
                Size = (Rectangle)rc.ConvertFromString(null, CultureInfo.InvariantCulture, sSize);
            }

            sSize = XmlHelper.ValueFromNode(nItem.SelectSingleNode("@condition_size"), "");
            if (!string.IsNullOrEmpty(sSize))
            {
                SizeCondition = (Rectangle)rc.ConvertFromString(null, CultureInfo.InvariantCulture, sSize);
            }

            sSize = XmlHelper.ValueFromNode(nItem.SelectSingleNode("comment/@size"), "");
            if (!string.IsNullOrEmpty(sSize))
            {
                SizeComment = (Rectangle)rc.ConvertFromString(null, CultureInfo.InvariantCulture, sSize);
            }

            // A freshly loaded item never counts as already completed.
            IsCompleted = false;
        }

        /// <summary>
        /// Swallows every exception from the four-argument overload, including one raised when
        /// RuntimeData is null.
        /// </summary>
        protected virtual void ReportProgressStep(WorkflowItem item, double progressValue, double progressMax)
        {
            try
            {
                ReportProgressStep(item, progressValue, progressMax, "");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reports one step to the ProgressAnchor callback and mirrors the text and percentage into
        /// runtime variables. It returns without reporting when the stop flag is set, when
        /// ProfileData is null or when the profile is suspended.
        /// </summary>
        protected virtual void ReportProgressStep(WorkflowItem item, double progressValue, double progressMax, string additionalNote)
        {
            lock (RuntimeData.Container.ThisLock) //avoid parallel execution of this like described at http://msdn.microsoft.com/en-us/library/ms173179.aspx
            {
                if (RuntimeData.Get<bool>("r_stop_progress_reporting", false))
                {
                    return;
                }

                if (ProfileData == null || ProfileData.IsSuspended)
                {
                    return;
                }
                if (string.IsNullOrEmpty(additionalNote))
                {
                    try
                    {
                        // The activity's ShortText is shown only when no note is given. An
                        // exception from the callback is swallowed, and the runtime variable below
                        // is still updated.
                        RuntimeData.ProgressAnchor?.Invoke(progressValue, "[" + DateTime.Now.ToLocalTime().ToString() + "] ", " [" + item.Name + "]" + (item is WorkflowActivity ? "[" + (item as WorkflowActivity).ShortText + "] " : " ") + additionalNote, progressMax);
                    }
                    catch
                    {
                    }
                    RuntimeData.Set<string>("r_progress_info_step_text", " [" + item.Name + "]" + (item is WorkflowActivity ? "[" + (item as WorkflowActivity).ShortText + "] " : " ") + additionalNote);
                }
                else
                {
                    try
                    {
                        RuntimeData.ProgressAnchor?.Invoke(progressValue, "[" + DateTime.Now.ToLocalTime().ToString() + "] ", " [" + item.Name + "] " + additionalNote, progressMax);
                    }
                    catch
                    {
                    }
                    RuntimeData.Set<string>("r_progress_info_step_text", " [" + item.Name + "] " + additionalNote);
                }
                // Percentage is value * 100 / max, so 3 of 12 gives 25. IncrementCompletions
                // passes -1 and -1, which gives 100. A max of 0 gives infinity or NaN, not an
                // exception.
                RuntimeData.Set<double>("r_progress_info_step_percent", (progressValue * 100) / progressMax);
            }
        }


        /// <summary>
        /// Notes containing "[*]" or "SnapshotInfo:" skip the suspension and stop checks and go
        /// straight to ProgressMain, with 100 and -1 as the value. Other calls build a bracketed
        /// ancestor path and report a percentage chosen by ProgressAnchor.
        /// </summary>
        protected void ReportProgressMain(string additionalNote)
        {
            // If ProgressMain is null, a "[*]" note falls through to the ordinary path below.
            if (additionalNote.Contains("[*]") && RuntimeData.ProgressMain != null)
            {
                RuntimeData.ProgressMain.Invoke(GUID, 100.0, additionalNote, "");
                Logger.Info(handler => handler("{0} {1}", GUID, additionalNote));
                return;
            }

            if (additionalNote.Contains("SnapshotInfo:") && RuntimeData.ProgressMain != null)
            {
                RuntimeData.ProgressMain.Invoke(GUID, -1.0, additionalNote, "");
                Logger.Info(handler => handler("{0} {1}", GUID, additionalNote));
                return;
            }

            // ProfileData is used directly here, so it must be set before an ordinary report.
            if (ProfileData.IsSuspended)
            {
                return;
            }

            if (RuntimeData.Get<bool>("r_stop_progress_reporting", false))
            {
                return;
            }

            // Each ancestor wraps the text built so far. Item "Copy" under "Build" under "Root"
            // becomes "[Build] [Copy] " and then "[Root] [[Build] [Copy] ] ".
            string name = Name;
            for (IWorkflowItem prnt = Parent; prnt != null; prnt = prnt.Parent)
            {
                name = "[" + prnt.Name + "] [" + name + "] ";
            }
            // The info text gets either the note alone or the path alone. The callback below gets
            // the path followed by the note.
            if (!string.IsNullOrEmpty(additionalNote))
            {
                RuntimeData.Set<string>("r_progress_info_text", additionalNote);
            }
            else
            {
                RuntimeData.Set<string>("r_progress_info_text", name);
            }
            name += additionalNote;
            int progressAnchorsCompleted = ProfileData.Get<int>("p_progress_anchors_completed", 0);
            // Integer division truncates, so 2 anchors of 3 gives 200 / 3 = 66. A zero anchor
            // count sends nothing. A negative ProgressAnchor sends nothing at all.
            if (ProgressAnchor == 0)
            {
                int progressAnchorCount = ProfileData.Get<int>("p_progress_anchor_count", 0);
                if (progressAnchorCount > 0)
                {
                    RuntimeData.ProgressMain?.Invoke(GUID, (double)(100 * progressAnchorsCompleted / progressAnchorCount), name, "");
                    RuntimeData.Set<double>("r_progress_info_percent", (double)(100 * progressAnchorsCompleted / progressAnchorCount));
                }
            }
            else if (ProgressAnchor > 0)
            {
                RuntimeData.ProgressMain?.Invoke(GUID, ProgressAnchor, name, "");
                RuntimeData.Set<double>("r_progress_info_percent", ProgressAnchor);
            }
        }

        protected void ReportProgressMain()
        {
            ReportProgressMain("");
        }

        #endregion

        #region Public helper methods
        /// <summary>
        /// Uses the item's own ConditionHelp, which only appears in the log line.
        /// </summary>
        public bool EvaluateCondition(string conditionExpression, Dictionary<string, ActionParam> modParams = null)
        {
            return EvaluateConditionEx(conditionExpression, ConditionHelp, modParams);
        }

        /// <summary>
        /// An empty expression counts as true. Otherwise placeholders and operators are replaced
        /// with text in a fixed order, the result is logged at debug or info level, and remaining
        /// "{{...}}" spans become False before BooleanEvaluator decides.
        /// </summary>
        public bool EvaluateConditionEx(string conditionExpression, string conditionHelp, Dictionary<string, ActionParam> modParams = null, bool isDebugLogOnly = false)
        {
            if (!string.IsNullOrEmpty(conditionExpression))
            {
                string conditionResolved = conditionExpression;

                int loopCount = 0;
                // Up to 10 passes, so a value that itself contains a placeholder can resolve too.
                // A placeholder whose key is missing stays in the text and uses all 10 passes.
                // With null modParams nothing is replaced.
                while (conditionResolved.Contains("[mod_param:") && (modParams != null) && (loopCount++ < 10))
                {
                    foreach (var item in modParams)
                    {
                        // Parameters with a null entry or a null value are skipped, and their
                        // placeholders stay in the text.
                        if ((item.Value != null) && (item.Value.Value != null))
                        {
                            conditionResolved = conditionResolved.Replace(string.Format("[mod_param:{0}]", item.Key), item.Value.Value.ToString());
                        }
                    }
                }

                loopCount = 0;
                while (conditionResolved.Contains("[mod_param_lc:") && (modParams != null) && (loopCount++ < 10))
                {
                    foreach (var item in modParams)
                    {
                        if ((item.Value != null) && (item.Value.Value != null))
                        {
                            // Same as the pass above, but the value is lowercased with the current
                            // culture.
                            conditionResolved = conditionResolved.Replace(string.Format("[mod_param_lc:{0}]", item.Key), item.Value.Value.ToString().ToLower());
                        }
                    }
                }

                // Regex and compare operators run before the whole string goes through
                // ResolveVariables, but each operator resolves its own arguments. Example:
                // "eq_str[[mod_param:m],debug]" with m = debug becomes " True ".
                conditionResolved = ResolveRegexMatches(conditionResolved);
                conditionResolved = ResolveCompare(conditionResolved);
                conditionResolved = ProfileData.ResolveVariables(conditionResolved, false);

                if (isDebugLogOnly)
                {
                    Logger.Debug(handler => handler("{0} ==> {1} ({2})", conditionExpression, conditionResolved, conditionHelp));
                }
                else
                {
                    Logger.Info(handler => handler("{0} ==> {1} ({2})", conditionExpression, conditionResolved, conditionHelp));
                }

                return BooleanEvaluator.Evaluate(ReplaceNonBoolElements(conditionResolved, "False"));
            }
            return true;
        }

        /// <summary>
        /// For each operator in list order, the first occurrence is repeatedly replaced until none
        /// is left. The whole "op[a,b]" span becomes " True " or " False ". The first argument ends
        /// at the first comma and the second at the next "]", so neither can contain those
        /// characters.
        /// </summary>
        public string ResolveCompare(string expression)
        {
            var orgExpression = expression;

            try
            {
                // Each token ends with "[", so "contains[" does not match inside
                // "contains_nocase[".
                var opList = "eq_num[|le_num[|lt_num[|ne_num[|gt_num[|ge_num[|eq_str[|le_str[|lt_str[|ne_str[|gt_str[|ge_str[|contains[|contains_nocase[|exists[".Split('|');
                foreach (string op in opList)
                {
                    int opIndex = expression.IndexOf(op);
                    while (opIndex >= 0)
                    {
                        int commaIndex = expression.IndexOf(",", opIndex);
                        // Example: "gt_num[5,3]" gives opIndex 0, a comma at 8 and a bracket at
                        // 10, so the arguments are "5" and "3" and the span becomes " True ".
                        int bracketIndex = expression.IndexOf("]", commaIndex + ",".Length);

                        string strArg1 = "";
                        string strArg2 = "";

                        if (op.Equals("exists["))
                        {
                            commaIndex = expression.IndexOf("]", opIndex);
                            // exists[ takes a single argument up to the first "]". After
                            // resolving, it is looked up as a key in the runtime and profile
                            // settings.
                            strArg1 = ProfileData.ResolveVariables(expression.Substring(opIndex + op.Length, commaIndex - opIndex - op.Length), false);
                        }
                        else
                        {
                            strArg1 = ProfileData.ResolveVariables(expression.Substring(opIndex + op.Length, commaIndex - opIndex - op.Length), false);
                            strArg2 = ProfileData.ResolveVariables(expression.Substring(commaIndex + ",".Length, bracketIndex - commaIndex - ",".Length), false);
                        }

                        bool opResult = false;
                        switch (op)
                        {
                            case "eq_num[":
                                double numArg1;
                                try
                                {
                                    // en-US parsing means "1.5" reads as one and a half on any
                                    // machine. A parse failure breaks out of the switch with the
                                    // result False.
                                    numArg1 = Convert.ToDouble(strArg1, new CultureInfo("en-US"));
                                }
                                catch
                                {
                                    opResult = false;
                                    break;
                                }
                                double numArg2;
                                try
                                {
                                    numArg2 = Convert.ToDouble(strArg2, new CultureInfo("en-US"));
                                }
                                catch
                                {
                                    opResult = false;
                                    break;
                                }
                                // Exact double equality, so a value such as 0.1+0.2 computed
                                // elsewhere may not equal "0.3".
                                opResult = numArg1 == numArg2;
                                break;
                            case "ne_num[":
                                try
                                {
                                    numArg1 = Convert.ToDouble(strArg1, new CultureInfo("en-US"));
                                }
                                catch
                                {
                                    opResult = false;
                                    break;
                                }
                                try
                                {
                                    numArg2 = Convert.ToDouble(strArg2, new CultureInfo("en-US"));
                                }
                                catch
                                {
                                    opResult = false;
                                    break;
                                }
                                opResult = numArg1 != numArg2;
                                break;
                            case "le_num[":
                                try
                                {
                                    numArg1 = Convert.ToDouble(strArg1, new CultureInfo("en-US"));
                                }
                                catch
                                {
                                    opResult = false;
                                    break;
                                }
                                try
                                {
                                    numArg2 = Convert.ToDouble(strArg2, new CultureInfo("en-US"));
                                }
                                catch
                                {
                                    opResult = false;
                                    break;
                                }
                                opResult = numArg1 <= numArg2;
                                break;
                            case "lt_num[":
                                try
                                {
                                    numArg1 = Convert.ToDouble(strArg1, new CultureInfo("en-US"));
                                }
                                catch
                                {
                                    opResult = false;
                                    break;
                                }
                                try
                                {
                                    numArg2 = Convert.ToDouble(strArg2, new CultureInfo("en-US"));
                                }
                                catch
                                {
                                    opResult = false;
                                    break;
                                }
                                opResult = numArg1 < numArg2;
                                break;
                            case "ge_num[":
                                try
                                {
                                    numArg1 = Convert.ToDouble(strArg1, new CultureInfo("en-US"));
                                }
                                catch
                                {
                                    opResult = false;
                                    break;
                                }
                                try
                                {
                                    numArg2 = Convert.ToDouble(strArg2, new CultureInfo("en-US"));
                                }
                                catch
                                {
                                    opResult = false;
                                    break;
                                }
                                opResult = numArg1 >= numArg2;
                                break;
                            case "gt_num[":
                                try
                                {
                                    numArg1 = Convert.ToDouble(strArg1, new CultureInfo("en-US"));
                                }
                                catch
                                {
                                    opResult = false;
                                    break;
                                }
                                try
                                {
                                    numArg2 = Convert.ToDouble(strArg2, new CultureInfo("en-US"));
                                }
                                catch
                                {
                                    opResult = false;
                                    break;
                                }
                                opResult = numArg1 > numArg2;
                                break;
                            case "eq_str[":
                                // Ordinal and case-sensitive; use contains_nocase for a
                                // case-insensitive containment test.
                                opResult = strArg1.Equals(strArg2);
                                break;
                            case "ne_str[":
                                opResult = !strArg1.Equals(strArg2);
                                break;
                            case "le_str[":
                                // string.CompareTo compares with the current culture, so ordering
                                // can differ between machines.
                                opResult = (strArg1.CompareTo(strArg2) <= 0);
                                break;
                            case "lt_str[":
                                opResult = (strArg1.CompareTo(strArg2) < 0);
                                break;
                            case "ge_str[":
                                opResult = (strArg1.CompareTo(strArg2) >= 0);
                                break;
                            case "gt_str[":
                                opResult = (strArg1.CompareTo(strArg2) > 0);
                                break;
                            case "contains[":
                                opResult = strArg1.Contains(strArg2);
                                break;
                            case "contains_nocase[":
                                // Both sides are lowercased with the current culture before the
                                // containment test.
                                opResult = (strArg1.ToLower().Contains((strArg2.ToLower())));
                                break;
                            case "exists[":
                                opResult = RuntimeData.Settings.ContainsKey(strArg1) || ProfileData.Settings.ContainsKey(strArg1);
                                break;
                            default:
                                opResult = false;
                                break;
                        }
                        if (opResult)
                        {
                            // The surrounding spaces keep the token apart from neighbouring text
                            // for the boolean evaluator.
                            expression = expression.Substring(0, opIndex) + " True " + expression.Substring(bracketIndex + "]".Length);
                        }
                        else
                        {
                            expression = expression.Substring(0, opIndex) + " False " + expression.Substring(bracketIndex + "]".Length);
                        }
                        // Searches again from the start because the replacement shifted every
                        // later index.
                        opIndex = expression.IndexOf(op);
                    }
                }
                return expression;
            }
            catch (Exception ex)
            {
                // Any failure, for example a missing comma or bracket, discards all replacements
                // made so far. The original text then goes on to ResolveVariables and the
                // evaluator.
                Logger.Error(handler => handler("Error resolving compare operations in condition expression: {0}", orgExpression), ex);
                return orgExpression;
            }
        }
        #endregion

        #region Private helper methods
        /// <summary>
        /// An Id that already contains a dot is returned unchanged. Otherwise each ancestor
        /// prefixes the last segment of its own Id. Example: Id "3" under parent "1.2" under root
        /// "1" becomes "2.3" and then "1.2.3". The result is stored in Id, so later calls return at
        /// once.
        /// </summary>
        private string GetWBSNumber()
        {
            if (Id.Contains("."))
            {
                return Id;
            }

            IWorkflowItem prnt = Parent;
            string WBSNumber = Id;
            while (prnt != null)
            {
                if (prnt.Id.Contains("."))
                {
                    WBSNumber = prnt.Id.Substring(prnt.Id.LastIndexOf(".") + 1) + "." + WBSNumber;
                }
                else
                {
                    WBSNumber = prnt.Id + "." + WBSNumber;
                }
                prnt = prnt.Parent;
            }
            Id = WBSNumber;
            return Id;
        }

        /// <summary>
        /// Clears the in-loop flag on this item and, for composites, recursively on every
        /// descendant, so the next loop pass starts fresh.
        /// </summary>
        internal void ResetLoopCompletionStatus()
        {
            IsExecutedAtLeastOnceWhenInLoop = false;
            if (this is WorkflowCompositeItem)
            {
                foreach (IWorkflowItem child in (this as WorkflowCompositeItem).Children)
                {
                    (child as WorkflowItem).ResetLoopCompletionStatus();
                }
            }
        }

        /// <summary>
        /// Joins the ancestors' names root-first with "/", without this item's own name. An item
        /// with no parent gives "", and one under "Build" under "Main" gives "Main/Build".
        /// </summary>
        public string GetItemPath()
        {
            string path = "";
            IWorkflowItem wf = Parent;
            while (wf != null)
            {
                path = wf.Name + ((path.Length > 0) ? "/" : "") + path;
                wf = wf.Parent;
            }
            return path;
        }

        /// <summary>
        /// True when no resume is pending. When this item is the resume target, it switches
        /// execution to "running", clears the pending resume and returns true. Elsewhere an
        /// activity or an ordinary loop is skipped, a group or "[while]" loop is entered only if it
        /// contains the target, and any other type returns true.
        /// </summary>
        public bool CheckResumeStatus()
        {
            string resumeAtGuid = ProfileData.Get<string>("p_profile_resume_at", "");
            if (!string.IsNullOrEmpty(resumeAtGuid))
            {
                if (this.GUID.Equals(resumeAtGuid))
                {
                    RuntimeData.Set("r_execution_mode", "running");
                    // Clearing the setting lets every later item run its normal checks.
                    ProfileData.Set("p_profile_resume_at", "");
                    return true;
                }
                else if (this is WorkflowActivity)
                {
                    return false;
                }
                else if (this is WorkflowGroup)
                {
                    return ProfileData.ContainsChild(this as WorkflowGroup, resumeAtGuid);
                }
                else if (this is WorkflowLoop && (this as WorkflowLoop).ForEach.Contains("[while]"))
                {
                    return ProfileData.ContainsChild(this as WorkflowLoop, resumeAtGuid);
                }
                else if (this is WorkflowLoop)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Each "{{...}}" span is replaced with " False " no matter what replaceWith says. A "{{"
        /// without a closing "}}" is left as it is.
        /// </summary>
        private string ReplaceNonBoolElements(string expression, string replaceWith)
        {
            int opIndex = expression.IndexOf("{{");
            while (opIndex >= 0)
            {
                int closingArgIndex = expression.IndexOf("}}", opIndex);
                if (closingArgIndex < 0)
                {
                    break;
                }
                // The match is cut out through the two closing braces, and the search then starts
                // again from the beginning of the shortened text.
                expression = expression.Substring(0, opIndex) + " False " + expression.Substring(closingArgIndex + 2);
                opIndex = expression.IndexOf("{{");
            }
            return expression;
        }

        /// <summary>
        /// Replaces each "is_match[regex=P,value=V]" with " True " or " False ". P runs up to the
        /// first ",value=", so it may contain commas and "]". V runs up to the next "]". Example:
        /// "is_match[regex=^a.*,value=abc]" becomes " True ".
        /// </summary>
        private string ResolveRegexMatches(string expression)
        {
            var orgExpression = expression;

            try
            {
                int regexIndex = expression.IndexOf("is_match[regex=");
                while (regexIndex >= 0)
                {
                    int valueIndex = expression.IndexOf(",value=", regexIndex);
                    // The pattern is resolved with ResolveVariables' flag set to true, while the
                    // value below uses false.
                    Regex regEx = new Regex(ProfileData.ResolveVariables(expression.Substring(regexIndex + "is_match[regex=".Length, valueIndex - regexIndex - "is_match[regex=".Length), true));
                    int comparisonIndex = expression.IndexOf("]", valueIndex + ",value=".Length);
                    string valueToCompare = expression.Substring(valueIndex + ",value=".Length, comparisonIndex - valueIndex - ",value=".Length);
                    valueToCompare = ProfileData.ResolveVariables(valueToCompare, false);

                    if (regEx.IsMatch(valueToCompare))
                    {
                        expression = expression.Substring(0, regexIndex) + " True " + expression.Substring(comparisonIndex + "]".Length);
                    }
                    else
                    {
                        expression = expression.Substring(0, regexIndex) + " False " + expression.Substring(comparisonIndex + "]".Length);
                    }
                    regexIndex = expression.IndexOf("is_match[regex=");
                }
                return expression;
            }
            catch (Exception ex)
            {
                // An invalid pattern or a missing marker returns the original text, discarding
                // earlier replacements.
                Logger.Error(handler => handler("Error resolving regular expression in condition expression: {0}", orgExpression), ex);
                return orgExpression;
            }
        }

        /// <summary>
        /// Adds one completion under the shared lock. In editor debug mode it sends a
        /// "#DEBUG#&lt;guid&gt;#LoopCompletions#&lt;n&gt;" step. That step locks the same object
        /// again, which works because C# locks are re-entrant on the same thread.
        /// </summary>
        internal void IncrementCompletions()
        {
            lock (RuntimeData.Container.ThisLock) //avoid parallel execution of this like described at http://msdn.microsoft.com/en-us/library/ms173179.aspx
            {
                //increase completions
                Completions++;

                if (RuntimeData.Get<bool>("r_editor_debug", false))
                {
                    ReportProgressStep(this, -1, -1, "#DEBUG#" + GUID + "#LoopCompletions#" + Completions.ToString());
                }
            }
        }
        #endregion

    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Common.Logging;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// A composite item that runs its children once per value. The init rule (InitActivity) runs
    /// first in each pass and then runs the loop body (RunLoopBody), in a thread of its own when
    /// the loop runs in parallel.
    /// ForEach is either "[while]", which repeats until a rule of the pass is an exit point that
    /// completed, or a list of values, optionally preceded by a parameter name ("pdf={{r_files}}").
    /// The list is a "{{variable}}" holding a collection, whose items are taken as they are, or
    /// text whose "|"-separated parts are the values after variables are resolved, or
    /// "[xpath]<XPath>[file]<XML file>", whose values are the XmlNodes selected. Each pass gets
    /// the value in the mod params under "loop_variable" and under the name, with "#index".
    /// </summary>
    [System.Serializable()]
    public class WorkflowLoop : WorkflowCompositeItem
    {
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowLoop>);
        private static ILog Logger => LoggerLazy.Value;

        public const string WHILE_MARKER = "[while]";

        public string ForEach { get; set; }

        /// <summary>
        /// GUID of the init rule.
        /// </summary>
        public string InitActivity { get; set; }

        /// <summary>
        /// Passes completed in the current run.
        /// </summary>
        public int Counter { get; set; }

        public WorkflowLoop()
            : base()
        {
            IsLoop = true;
            ForEach = "";
            InitActivity = "";
        }

        /// <summary>
        /// Deep copy, as WorkflowGroup's copy constructor.
        /// </summary>
        public WorkflowLoop(WorkflowLoop loop, bool resetParent = false)
            : base(loop)
        {
            ForEach = loop.ForEach;
            InitActivity = loop.InitActivity;
            CloneChildren(loop, resetParent);
        }

        public void Run()
        {
            Run(null);
        }

        public void Run(Dictionary<string, ActionParam> modParams)
        {
            IsCompleted = false;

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

            IsAborted = false;
            Skipped = false;

            if (!CheckDependenciesOnWBS(this, modParams))
            {
                Skipped = true;
                return;
            }

            var initActivity = ProfileData.GetCompositeChildren(this).OfType<WorkflowActivity>()
                .FirstOrDefault(a => a.GUID.Equals(InitActivity) || (string.IsNullOrEmpty(InitActivity) && a.IsLoopInit));
            if (initActivity == null)
            {
                Logger.Error(handler => handler("Loop {0} has no init rule {1}", Name, InitActivity));
                IsAborted = true;
                return;
            }

            ReportProgressMain();

            Counter = 0;
            int passes = 0;
            bool isWhile = (ForEach ?? "").Contains(WHILE_MARKER);
            IEnumerator values = isWhile ? null : GetValues(modParams).GetEnumerator();
            string name = isWhile ? null : GetValueName();

            while (!RuntimeData.Container.ThreadManager.IsAborted)
            {
                object value = null;
                if (!isWhile)
                {
                    if (!values.MoveNext())
                        break;
                    value = values.Current;
                }

                var passParams = modParams == null ? new Dictionary<string, ActionParam>() : new Dictionary<string, ActionParam>(modParams);
                passParams[Def.PROFILE_MOD_PARAM_INDEX] = new ActionParam { Name = Def.PROFILE_MOD_PARAM_INDEX, Value = passes };
                if (!isWhile)
                {
                    passParams[Def.MODPARAM_LOOP_VAR] = new ActionParam { Name = Def.MODPARAM_LOOP_VAR, Value = value };
                    if (!string.IsNullOrEmpty(name))
                        passParams[name] = new ActionParam { Name = name, Value = value };
                }

                initActivity.IsLoopExit = false;
                initActivity.Run(passParams, this);
                passes++;

                if (initActivity.IsLoopExit || initActivity.IsAborted || ProfileData.IsSuspended)
                    break;
            }

            // Passes that run in threads count themselves when done; this waits while any runs.
            while (Counter < passes && RuntimeData.Container.ThreadManager.Threads.Count > 0 && !RuntimeData.Container.ThreadManager.IsAborted)
                System.Threading.Thread.Sleep(50);

            IsCompleted = true;
            IncrementCompletions();

            if (!IsLoopContext || modParams == null)
                RuntimeData.Reporting.MarkAsCompleted(GUID);
            else
                IsExecutedAtLeastOnceWhenInLoop = true;

            if (ProgressAnchor >= 0)
            {
                int cntAnchors = ProfileData.Get("p_progress_anchors_completed", 0);
                ProfileData.Set("p_progress_anchors_completed", cntAnchors + 1);
            }
        }

        public void RunLoopBody(Dictionary<string, ActionParam> modParams)
        {
            bool wasBreaked = false;
            RunLoopBody(modParams, ref wasBreaked);
        }

        /// <summary>
        /// Runs every child but the init rule with the pass's mod params. An "INIT_ABORT" set by the
        /// init rule skips the body; a completed exit point ends the pass and sets wasBreaked.
        /// </summary>
        public void RunLoopBody(Dictionary<string, ActionParam> modParams, ref bool wasBreaked)
        {
            if (modParams != null && modParams.ContainsKey("INIT_ABORT"))
                return;

            foreach (WorkflowItem item in ProfileData.GetCompositeChildren(this).ToList())
            {
                if (item.GUID.Equals(InitActivity) || RuntimeData.Container.ThreadManager.IsAborted)
                    continue;

                item.IsCompleted = false;
                item.IsAborted = false;

                if (item is WorkflowActivity)
                    (item as WorkflowActivity).Run(modParams, this);
                else if (item is WorkflowLoop)
                    (item as WorkflowLoop).Run(modParams);
                else if (item is WorkflowGroup)
                    (item as WorkflowGroup).Run(modParams);

                if (((IWorkflowItem)item).IsExitPoint && item.IsCompleted)
                {
                    wasBreaked = true;
                    break;
                }
            }
        }

        private string GetValueName()
        {
            var match = Regex.Match(ForEach ?? "", @"^\s*(\w+)\s*=");
            return match.Success ? match.Groups[1].Value : null;
        }

        private IEnumerable GetValues(Dictionary<string, ActionParam> modParams)
        {
            var source = ForEach ?? "";
            var name = GetValueName();
            if (name != null)
                source = source.Substring(source.IndexOf('=') + 1);
            source = source.Trim();

            // A single variable reference that holds a collection gives its items.
            var reference = Regex.Match(source, "^" + Def.REGEX_VARIABLE_REFERENCE + "$");
            if (reference.Success)
            {
                var value = RuntimeData.Get<object>(reference.Groups[1].Value, null);
                if (value is IEnumerable && !(value is string))
                    return value as IEnumerable;
            }

            if (modParams != null)
                foreach (var kvp in modParams)
                    source = source.Replace(string.Format(Def.PROFILE_MOD_PARAM_EXPRESSION, kvp.Key), kvp.Value.Value?.ToString());

            source = ProfileData.ResolveVariables(source, false);

            // "[xpath]<XPath>[file]<XML file>", as an XPath helper is written, gives the nodes that
            // the XPath selects in the file (its DTD is not read); a file or XPath that fails gives none.
            var file = source.LastIndexOf("[file]");
            if (source.StartsWith("[xpath]") && file > 0)
            {
                try
                {
                    return XmlHelper.LoadXmlFile(source.Substring(file + 6).Trim(), DtdProcessing.Ignore).SelectNodes(source.Substring(7, file - 7));
                }
                catch (Exception ex)
                {
                    Logger.Error(handler => handler("Loop {0}: {1}", Name, source), ex);
                    return new object[0];
                }
            }

            return source.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        }

        internal void SaveToXml(XmlNode nParent, bool resolveLinkedTo, bool updateResX)
        {
            AssertProfileData();

            XmlNode item = nParent.AppendChild(XmlHelper.Child(ProfileData.XProfile, "loop", ""));
            SaveToXml(item, resolveLinkedTo);
            XmlHelper.Append(ProfileData.XProfile, item, "@foreach", ForEach);
            XmlHelper.Append(ProfileData.XProfile, item, "@initrule", InitActivity);

            if (updateResX)
            {
                string fileName = new FileInfo(ProfileData.FullName).Name;
                fileName = fileName.Contains(".") ? fileName.Substring(0, fileName.LastIndexOf(".")) : fileName;
                ProfileData.UpdateResxData(fileName, I18N.GetI18N<WorkflowLoop>(this, true), Name, null);
            }

            SaveChildrenToXml(item, resolveLinkedTo, updateResX);
        }

        /// <summary>
        /// Children are reset; the loader adds them and sets ForEach and InitActivity afterwards.
        /// </summary>
        internal void LoadFromXml(XmlNode nLoopNode, int loopContextCounter)
        {
            LoadFromXml(nLoopNode);

            IsLoopContext = loopContextCounter > 0;
            Children = new List<IWorkflowItem>();

            Name = I18N.L10N(this, Name);
            IsLoop = true;
        }
    }
}

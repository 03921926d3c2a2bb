using System;
using System.Collections.Generic;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Main public interface of a matchup activity.
    /// </summary>
    public interface IWorkflowActivity : IWorkflowItem
    {
        /// <summary>
        /// Numeric severity level, as taken by IProfileData.GetSeverity.
        /// </summary>
        int Severity { get; set; }
        /// <summary>
        /// Marks the activity that initializes a loop.
        /// </summary>
        bool IsLoopInit { get; set; }

        /// <summary>
        /// User help for the matchup activity.
        /// </summary>
        String Help { get; set; }

        /// <summary>
        /// Report shortened info about activity with details, shown in output html if enabled.
        /// </summary>
        String ShortText { get; set; }
        String ReportName { get; set; }
        String ReportTitle { get; set; }
        String ReportStyle { get; set; }
        String[] ReportColumns { get; set; }
        /// <summary>
        /// When true, result counts add up across runs instead of being replaced.
        /// </summary>
        bool IsAccumulativeCounting { get; set; }
        /// <summary>
        /// Index into Implementations of the action currently selected.
        /// </summary>
        int ActualParamIndex { get; set; }
        bool IsTest { get; set; }
        string OtherActivitiesAffected { get; set; }
        /// <summary>
        /// Keyed by action index, the same index used as paramIndex by SetActionParam.
        /// </summary>
        Dictionary<int, WorkflowAction> Implementations { get; set; }
        /// <summary>
        /// A value of -1 for progress or progressMax means no numeric progress is sent, only the
        /// note.
        /// </summary>
        void ReportProgress(string note, double progress = -1, double progressMax = -1);
        void ReportProgressMain(string note);
        /// <summary>
        /// Looks up one implementation by its id.
        /// </summary>
        WorkflowAction GetImpl(string id);
    }
}

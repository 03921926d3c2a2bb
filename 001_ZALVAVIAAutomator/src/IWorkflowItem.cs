/*
 * Shared contract for every node in a workflow: its identity, enabled, completed and aborted
 * state, condition text, links to a parent and to neighbouring items, break and resume markers,
 * and layout rectangles and comment text used for drawing.
 */
using System.Collections.Generic;
using System.Drawing;

namespace ZALVAVIA.Automator {
    /// <summary>
    /// Main public interface of a Matchup Workflow Item.
    /// </summary>
    public interface IWorkflowItem
    {
        string Name { get; set; }
        string Id { get; set; }
        string DependsOn { get; set; }
        bool IsVisible { get; set; }
        bool IsEnabled { get; set; }
        bool IsCompleted { get; set; }
        int Completions { get; set; }
        bool IsAborted { get; set; }
        bool RunParallel { get; set; }
        int ProgressAnchor { get; set; }
        bool ShowInSummary { get; set; }
        string GUID { get; set; }
        string Condition { get; set; }
        string ConditionHelp { get; set; }
        bool IsExitPoint { get; set; }
        List<string> References { get; set; }
        string LinkedTo { get; set; }
        /// <summary>
        /// Parent holds the item object itself, whereas PreviousItem and NextItem below are plain
        /// strings.
        /// </summary>
        IWorkflowItem Parent { get; set; }
        string PreviousItem { get; set; }
        string NextItem { get; set; }
        bool IsBreakPoint { get; set; }
        bool IsResumePoint { get; set; }
        string GetItemPath();
        /// <summary>
        /// Layout uses System.Drawing float rectangles, with separate ones for the item, its
        /// condition and its comment.
        /// </summary>
        RectangleF Size { get; set; }
        RectangleF SizeCondition { get; set; }
        string Comment { get; set; }
        RectangleF SizeComment { get; set; }
        bool IsCommentVisible { get; set; }
        /// <summary>
        /// Read-only, unlike the other state members here.
        /// </summary>
        bool IsPartOfYesBranch { get; }
    }
}

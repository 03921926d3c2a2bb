using System;
using System.Collections.Generic;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Collects findings and info per rule, then finalizes, saves and snapshots the report.
    /// </summary>
    public interface IReportingExtension
    {
        /// <summary>
        /// Reporting Extension doesn't have to exist after the runtime, so this is an opportunity what to do at the beginning.
        /// </summary>
        /// <param name="context">Default nulls.</param>
        void Initialize(string context = null);

        /// <summary>
        /// Adds context for a target used across domains.
        /// </summary>
        void AddContext(string item, string value);

        /// <summary>
        /// Adds a finding / result of a specific matchup command (re), extension or action.
        /// </summary>
        /// <param name="ruleId">Id (not GUID) of a matchup activity, extension or action.</param>
        /// <param name="subjectTitle">Title of a subject.</param>
        /// <param name="data">Any data to be added.</param>
        void AddFinding(string ruleId, string subjectTitle, params string[] data);

        /// <summary>
        /// Adds a finding / raw result of a specific matchup command (re), extension or action.
        /// </summary>
        /// <param name="ruleId">Id (not GUID) of a matchup activity, extension or action.</param>
        /// <param name="subjectTitle">Title of a subject.</param>
        /// <param name="data">Any data to be added.</param>
        void AddFindingRawText(string ruleId, string subjectTitle, params string[] data);

        /// <summary>
        /// Adds a unique finding / result of a specific matchup command (re), extension or action.
        /// </summary>
        /// <param name="ruleId">Id (not GUID) of a matchup activity, extension or action.</param>
        /// <param name="subjectTitle">Title of a subject.</param>
        /// <param name="data">Any data to be added.</param>
        void AddFindingWithDuplicates(string ruleId, string subjectTitle, params string[] data);
        /// <summary>
        /// findingsCounterUpdate changes the stored finding count for this rule and subject.
        /// </summary>
        void UpdateFinding(string ruleId, string subjectTitle, int findingsCounterUpdate, params string[] data);

        /// <summary>
        /// Adds an info / result of a specific matchup command (re), extension or action.
        /// </summary>
        /// <param name="ruleId">Id (not GUID) of a matchup activity, extension or action.</param>
        /// <param name="subjectTitle">Title of a subject.</param>
        /// <param name="data">Any data to be added.</param>
        void AddInfo(string ruleId, string subjectTitle, params string[] data);

        /// <summary>
        /// Adds an info / raw result of a specific matchup command (re), extension or action.
        /// </summary>
        /// <param name="ruleId">Id (not GUID) of a matchup activity, extension or action.</param>
        /// <param name="subjectTitle">Title of a subject.</param>
        /// <param name="data">Any data to be added.</param>
        void AddInfoRawText(string ruleId, string subjectTitle, params string[] data);

        /// <summary>
        /// Adds a unique info / raw result of a specific matchup command (re), extension or action.
        /// </summary>
        /// <param name="ruleId">Id (not GUID) of a matchup activity, extension or action.</param>
        /// <param name="subjectTitle">Title of a subject.</param>
        /// <param name="data">Any data to be added.</param>
        void AddInfoWithDuplicates(string ruleId, string subjectTitle, params string[] data);
        /// <summary>
        /// Updates the info already recorded for this rule and subject.
        /// </summary>
        void UpdateInfo(string ruleId, string subjectTitle, params string[] data);

        /// <summary>
        /// Hyperlink variant of AddInfo; target is the link target attribute.
        /// </summary>
        void AddInfoHyperlink(string ruleId, string subjectTitle, string href, string data, string target);

        void AddFindingHyperlink(string ruleId, string subjectTitle, string href, string data, string target);

        /// <summary>
        /// Finalize Report
        /// </summary>
        void FinalizeReport(string[] options);

        /// <summary>
        /// Saves Report. If findings are enabled, it finalizes it first.
        /// </summary>
        void Save();

        /// <summary>
        /// Returns the named sub-report; the caller must cast the object to its type.
        /// </summary>
        object GetReport(string subReportName);

        string GetReportPath();

        string GetMainReportFilePath();
        string GetMainXmlReportFileName();
        /// <summary>
        /// Marks the item with this GUID as completed in the report.
        /// </summary>
        void MarkAsCompleted(string guid);

        /// <summary>
        /// Save report to zip output file.
        /// </summary>
        /// <param name="keepXml">keep XML</param>
        /// <param name="zipContent">zip content</param>
        /// <param name="keepNewLocation">allows creating report content at the new location and keeping this new location of the STorage/Report during the next work. Needs true on REMOTE ADAM ! Otherwise Report is left in original location.</param>
        void SaveReportSnapshot(string path, bool keepXml, bool zipContent, bool keepNewLocation = false);
        /// <summary>
        /// Loads a report back from a snapshot path such as one written by SaveReportSnapshot.
        /// </summary>
        void RestoreReport(String path);

        /// <summary>
        /// fromXml lets panel content be supplied as XML instead of being built item by item.
        /// </summary>
        bool AddPanel(string panelId, string parentPanelId, string title, bool isExpanded, string fromXml = null);
        bool AddSection(string panelId, string sectionId, string title, string fromXml, string[] headers);
        /// <summary>
        /// Returns false when the items are not added.
        /// </summary>
        bool AddSectionItems(string sectionId, bool borderTop, string[] items);

        /// <summary>
        /// Recomputes severity for the item with this GUID.
        /// </summary>
        void UpdateSeverity(string guid);

        /// <summary>
        /// Severity results of a whole group; the engine exposes the same data as GetGroupResults.
        /// </summary>
        List<Severity> GetGroupResults(string groupId);

        /// <summary>
        /// ruleId is the rule Id, not the GUID.
        /// </summary>
        ActivityResults GetActivityResults(string ruleId);

        // Should not be called more than once.
        void EvaluateResults();
    }
}

/*
 * Implements IReportingExtension so that reporting calls can be made without producing any report.
 * Every void method returns at once and keeps no state. Every query returns an empty string, a new
 * empty list, null or false, so nothing a caller adds is ever read back.
 */
using System.Collections.Generic;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Mocking for the Reporting_Mockup internal reporting
    /// </summary>
    /// <seealso cref="ZALVAVIA.Automator.IReportingExtension" />
    /// <remarks>Purpose: Supporting internal report calls, although the client has reporting feature disabled</remarks>
    public class Reporting_Mockup : IReportingExtension
    {
        /// <summary>
        /// A call with no argument binds to this overload rather than the optional-parameter one
        /// below, because C# prefers the method without optional parameters.
        /// </summary>
        public void Initialize()
        {

        }

        public void AddContext(string item, string value)
        {

        }

        /// <summary>
        /// The data array is discarded, so findings added here never appear in GetGroupResults or
        /// GetActivityResults.
        /// </summary>
        public void AddFinding(string ruleId, string subjectTitle, params string[] data)
        {

        }

        public void AddFindingRawText(string ruleId, string subjectTitle, params string[] data)
        {

        }

        public void UpdateFinding(string ruleId, string subjectTitle, int findingsCounterUpdate, params string[] data)
        {

        }

        public void AddInfo(string ruleId, string subjectTitle, params string[] data)
        {

        }

        public void AddInfoRawText(string ruleId, string subjectTitle, params string[] data)
        {

        }

        public void AddFindingWithDuplicates(string ruleId, string subjectTitle, params string[] data)
        {

        }

        public void AddInfoWithDuplicates(string ruleId, string subjectTitle, params string[] data)
        {

        }

        public void UpdateInfo(string ruleId, string subjectTitle, params string[] data)
        {

        }

        public void AddInfoHyperlink(string ruleId, string subjectTitle, string href, string data, string target)
        {

        }

        public void AddFindingHyperlink(string ruleId, string subjectTitle, string href, string data, string target)
        {

        }

        public void SetColumnsForSubReport(string ruleId, params string[] i18nColumnHeaders)
        {

        }

        /// <summary>
        /// Writes nothing, so GetReportPath and the other path getters stay empty.
        /// </summary>
        public void Save()
        {

        }

        public object GetReport(string subReportName)
        {
            // Returns an empty string typed as object rather than null: a cast to string gives "",
            // while a cast to any other type throws.
            return string.Empty;
        }
        public string GetReportPath()
        {
            return string.Empty;
        }

        public string GetMainReportFilePath()
        {
            return string.Empty;
        }

        public string GetMainXmlReportFileName()
        {
            return string.Empty;
        }

        public List<Severity> GetGroupResults(string groupId)
        {
            // A new list on each call, so a caller may add to it without affecting later calls.
            return new List<Severity>();
        }

        public void FinalizeReport(string[] options)
        {

        }

        public void Initialize(string context = null)
        {

        }

        public void MarkAsCompleted(string guid)
        {

        }

        /// <summary>
        /// No file is written or zipped, whatever the flags are.
        /// </summary>
        public void SaveReportSnapshot(string path, bool keepXml, bool zipContent, bool keepNewLocation = false)
        {

        }
        public void RestoreReport(string path)
        {

        }


        public void EvaluateResults()
        {

        }

        public ActivityResults GetActivityResults(string ruleId)
        {
            // Callers must check for null before reading activity results.
            return null;
        }

        public bool AddPanel(string panelId, string parentPanelId, string title, bool isExpanded, string fromXml = null)
        {
            // False tells the caller that no panel was added.
            return false;
        }
        public bool AddSection(string panelId, string sectionId, string title, string fromXml, string[] headers)
        {
            return false;
        }
        public bool AddSectionItems(string sectionId, bool borderTop, string[] items)
        {
            return false;
        }

        /// <summary>
        /// Severity is never recalculated.
        /// </summary>
        public void UpdateSeverity(string guid)
        {

        }
    }
}

/*
 * Stands in for the engine's reporting during tests by keeping everything the rules report in
 * memory. Each Add, Update and Hyperlink method funnels into Add, with a flag that marks the entry
 * as a finding or an info. A test then reads the entries back through Findings and Infos, filtered
 * by rule Id when one is given. The methods for saving, restoring, panels, sections and severity
 * do nothing and return fixed values, so no report file is written. Completed and Context record
 * the other calls a test may want to check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZALVAVIA.Automator;

namespace Enterprise.Tests
{
    /// <summary>
    /// The tests' own reporting: records what the rules report (findings and infos, with their
    /// rule, subject and text) so a test can check it without the HTML report.
    /// Use: engine.RuntimeData.Reporting = new FindingsReport(reportPath).
    /// </summary>
    public class FindingsReport : IReportingExtension
    {
        /// <summary>
        /// One reported item: the rule that reported it, its subject, the data strings it passed,
        /// and whether it was a finding or an info.
        /// </summary>
        public class Entry
        {
            public string RuleId;
            public string Subject;
            public string[] Data;
            public bool IsFinding;
            /// <summary>
            /// Subject "S" with Data {"a", "b"} gives "S | a | b"; with null Data the join is
            /// empty, giving "S | ".
            /// </summary>
            public string Text => Subject + " | " + string.Join(" | ", Data ?? new string[0]);
            /// <summary>
            /// For example "finding R1: S | a | b", which makes a failed assertion on the list
            /// readable.
            /// </summary>
            public override string ToString() => (IsFinding ? "finding " : "info ") + RuleId + ": " + Text;
        }

        private readonly string _reportPath;

        public FindingsReport(string reportPath)
        {
            _reportPath = reportPath;
        }

        public List<Entry> Entries { get; } = new List<Entry>();
        /// <summary>
        /// AddContext overwrites an existing item, so each key holds only the last value it was
        /// given.
        /// </summary>
        public Dictionary<string, string> Context { get; } = new Dictionary<string, string>();
        /// <summary>
        /// Guids passed to MarkAsCompleted, in call order, duplicates included.
        /// </summary>
        public List<string> Completed { get; } = new List<string>();

        /// <summary>
        /// A null rule Id matches entries from all rules; otherwise only that rule's entries are
        /// returned, in the order they were added.
        /// </summary>
        public IEnumerable<Entry> Findings(string ruleId = null) => Entries.Where(e => e.IsFinding && (ruleId == null || e.RuleId == ruleId));
        public IEnumerable<Entry> Infos(string ruleId = null) => Entries.Where(e => !e.IsFinding && (ruleId == null || e.RuleId == ruleId));

        private void Add(bool finding, string ruleId, string subject, string[] data)
        {
            // Locks on the list itself so calls from more than one thread cannot interleave inside
            // List.Add.
            lock (Entries)
                Entries.Add(new Entry { RuleId = ruleId, Subject = subject, Data = data, IsFinding = finding });
        }

        public void Initialize(string context = null) { }
        public void AddContext(string item, string value) => Context[item] = value;
        public void AddFinding(string ruleId, string subjectTitle, params string[] data) => Add(true, ruleId, subjectTitle, data);
        public void AddFindingRawText(string ruleId, string subjectTitle, params string[] data) => Add(true, ruleId, subjectTitle, data);
        public void AddFindingWithDuplicates(string ruleId, string subjectTitle, params string[] data) => Add(true, ruleId, subjectTitle, data);
        /// <summary>
        /// Appends a new entry rather than changing an earlier one, so findingsCounterUpdate has no
        /// effect on what is recorded.
        /// </summary>
        public void UpdateFinding(string ruleId, string subjectTitle, int findingsCounterUpdate, params string[] data) => Add(true, ruleId, subjectTitle, data);
        public void AddInfo(string ruleId, string subjectTitle, params string[] data) => Add(false, ruleId, subjectTitle, data);
        public void AddInfoRawText(string ruleId, string subjectTitle, params string[] data) => Add(false, ruleId, subjectTitle, data);
        public void AddInfoWithDuplicates(string ruleId, string subjectTitle, params string[] data) => Add(false, ruleId, subjectTitle, data);
        public void UpdateInfo(string ruleId, string subjectTitle, params string[] data) => Add(false, ruleId, subjectTitle, data);
        /// <summary>
        /// The href and the link text become the entry's two data strings; the target is not
        /// stored.
        /// </summary>
        public void AddInfoHyperlink(string ruleId, string subjectTitle, string href, string data, string target) => Add(false, ruleId, subjectTitle, new[] { href, data });
        public void AddFindingHyperlink(string ruleId, string subjectTitle, string href, string data, string target) => Add(true, ruleId, subjectTitle, new[] { href, data });
        public void FinalizeReport(string[] options) { }
        public void Save() { }
        public object GetReport(string subReportName) => null;
        public string GetReportPath() => _reportPath;
        /// <summary>
        /// Points at report.html inside the folder given to the constructor, although nothing is
        /// written there.
        /// </summary>
        public string GetMainReportFilePath() => Path.Combine(_reportPath, "report.html");
        public string GetMainXmlReportFileName() => "report.xml";
        public void MarkAsCompleted(string guid) { lock (Completed) Completed.Add(guid); }
        public void SaveReportSnapshot(string path, bool keepXml, bool zipContent, bool keepNewLocation = false) { }
        public void RestoreReport(string path) { }
        public bool AddPanel(string panelId, string parentPanelId, string title, bool isExpanded, string fromXml = null) => true;
        public bool AddSection(string panelId, string sectionId, string title, string fromXml, string[] headers) => true;
        public bool AddSectionItems(string sectionId, bool borderTop, string[] items) => true;
        public void UpdateSeverity(string guid) { }
        public List<Severity> GetGroupResults(string groupId) => new List<Severity>();
        /// <summary>
        /// The counter is the number of findings recorded for this rule; infos are not counted.
        /// </summary>
        public ActivityResults GetActivityResults(string ruleId) => new ActivityResults { FindingsCounter = Findings(ruleId).Count() };
        public void EvaluateResults() { }
    }
}

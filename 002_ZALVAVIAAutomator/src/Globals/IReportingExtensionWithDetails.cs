/*
 * Declares a reporting contract that extends IReportingExtension with finding and info entries,
 * attributes and two string lookups.
 */
namespace ZALVAVIA.Automator.Globals
{
    using System.Collections.Generic;
    using ZALVAVIA.Automator.Models;
    using Newtonsoft.Json;

    /// <summary>
    /// Implementers must supply every member of IReportingExtension as well as the members declared
    /// here.
    /// </summary>
    public interface IReportingExtensionWithDetails : IReportingExtension
    {
        void AddAttributes(Dictionary<string, string[]> attributes);
        /// <summary>
        /// Findings and infos each come in plain, RawText and WithDuplicates forms with one shared
        /// signature; params lets callers pass any number of data strings, including none.
        /// </summary>
        void AddFinding(string ruleId, FindingDto details, string subjectTitle, params string[] data);
        void AddFindingRawText(string ruleId, FindingDto details, string subjectTitle, params string[] data);
        void AddFindingWithDuplicates(string ruleId, FindingDto details, string subjectTitle, params string[] data);
        void AddInfo(string ruleId, FindingDto details, string subjectTitle, params string[] data);
        void AddInfoRawText(string ruleId, FindingDto details, string subjectTitle, params string[] data);
        void AddInfoWithDuplicates(string ruleId, FindingDto details, string subjectTitle, params string[] data);
        /// <summary>
        /// Both lookups return a plain string.
        /// </summary>
        string GetAppSequencesFromDatabase(string application);
        string GetReportFromDatabase(string jobId, string application, string sequence, string reportName);
    }
}

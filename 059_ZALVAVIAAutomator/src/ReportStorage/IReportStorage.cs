using Zalvavia.JobManagementServices.Report.Contracts.v1;

namespace ZALVAVIA.Automator.ReportStorage
{
    /// <summary>
    /// Provides methods to persist report entities
    /// </summary>
    public interface IReportStorage
    {
        /// <summary>
        /// Create the ReportContext entity and its aggregates (Findings and FindingGroups) in the database
        /// </summary>
        ReportContext Create(ReportContext reportContext);

        /// <summary>
        /// Persists the ReportContext aggregate in the database. If no ReportContext exists, it will be created.
        /// </summary>
        /// <param name="removePrevious">A possible previous ReportContext will be removed from DB if this flag is set to <code>true</code></param>
        void Persist(ReportContext updatedContext, bool removePrevious);

        /// <summary>
        /// Retrieves all findings from a finding group
        /// </summary>
        FindingGroup GetFindingGroup(string findingGroupId);

        /// <summary>
        /// Mark a report as completed
        /// </summary>
        void Complete(string guid);

        /// <summary>
        /// Retrieves the ReportContext entity from db with all its aggregates based on the current SO_TempGuid
        /// </summary>
        ReportContext GetCurrentReportContext();

        /// <summary>
        /// Retrieves the ReportContext entity from db with all its aggregates based on the jobId
        /// </summary>
        ReportContext GetReportContext(string jobId);

        /// <summary>
        /// Retrieves the ReportContext entity from db with all its aggregates based on the jobId, report name and optionally application name and sequence
        /// </summary>
        ReportContext GetReportContext(string jobId, string reportName, string application = null, string sequence = null);

        /// <summary>
        /// Updates the Severity of a finding group
        /// </summary>
        void UpdateFindingGroupSeverity(string guid, int updatedSeverity);
        /// <summary>
        /// Removes the finding groups whose identifiers are listed in idsToRemove, scoped to the
        /// report of the given jobId.
        /// </summary>
        void RemoveFindingGroups(string jobId, string[] idsToRemove);
        /// <summary>
        /// Returns the application's sequences as one string read from the database; the caller
        /// splits or parses it as needed.
        /// </summary>
        string GetAppSequencesFromDatabase(string application);
        /// <summary>
        /// Deletes the given ReportContext from the database; Persist with removePrevious set to
        /// true covers the replace-on-save case.
        /// </summary>
        void Delete(ReportContext reportContext);
        /// <summary>
        /// Looks up a text by context, revision, i18N key and language, so the same key can read
        /// differently across revisions.
        /// </summary>
        string GetTranslation(string context, int revision, string i18N, string language);
        /// <summary>
        /// Yields the revision that GetTranslation expects for the given context identifier.
        /// </summary>
        int GetCurrentRevision(string contextIdentifier);
    }
}

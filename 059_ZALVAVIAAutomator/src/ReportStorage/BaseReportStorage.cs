/*
 * Keeps one report context in memory for its subclasses and edits its finding groups in place.
 * Complete, UpdateFindingGroupSeverity and GetFindingGroup all look a group up by its FindingId.
 * The edits touch only the in-memory object, and storing them is left to the subclass's Persist.
 */
using System.Linq;
using Zalvavia.JobManagementServices.Report.Contracts.v1;

namespace ZALVAVIA.Automator.ReportStorage
{
    /// <summary>
    /// Holds the report being written (the current report context) in memory: findings are added
    /// to its finding groups, and completion, severity and removal change it there. Subclasses say
    /// where a report context is created, persisted and read from.
    /// </summary>
    public abstract class BaseReportStorage : IReportStorage
    {
        /// <summary>
        /// Null until a subclass sets it. Every method below returns null or does nothing while it
        /// is null.
        /// </summary>
        protected ReportContext CurrentContext { get; set; }

        public abstract ReportContext Create(ReportContext reportContext);

        public abstract void Persist(ReportContext updatedContext, bool removePrevious);

        public abstract ReportContext GetReportContext(string jobId);

        public abstract ReportContext GetReportContext(string jobId, string reportName, string application = null, string sequence = null);

        public abstract string GetAppSequencesFromDatabase(string application);

        public abstract void Delete(ReportContext reportContext);

        public abstract string GetTranslation(string context, int revision, string i18N, string language);

        public abstract int GetCurrentRevision(string contextIdentifier);

        public ReportContext GetCurrentReportContext()
        {
            return CurrentContext;
        }

        public FindingGroup GetFindingGroup(string findingGroupId)
        {
            // The match is ordinal string equality, and the first match wins if FindingId values
            // repeat. With no current context the result is null.
            return CurrentContext?.FindingGroups.FirstOrDefault(group => group.FindingId == findingGroupId);
        }

        public void Complete(string guid)
        {
            var group = GetFindingGroup(guid);
            // An unknown guid is ignored silently, so there is no error for a group that was
            // removed or never added.
            if (group != null) group.Completed = true;
        }

        public void UpdateFindingGroupSeverity(string guid, int updatedSeverity)
        {
            var group = GetFindingGroup(guid);
            if (group != null) group.Severity = updatedSeverity;
        }

        public void RemoveFindingGroups(string jobId, string[] idsToRemove)
        {
            // Null and empty job ids count as equal here, so jobId "" matches a context whose
            // JobId is null. With no current context, or a context for another job, nothing is
            // removed.
            if (CurrentContext == null || (CurrentContext.JobId ?? "") != (jobId ?? "")) return;

            // Every group whose FindingId is in idsToRemove is removed, including duplicates. Ids
            // that match no group are ignored.
            CurrentContext.FindingGroups.RemoveAll(group => idsToRemove.Contains(group.FindingId));
        }
    }
}

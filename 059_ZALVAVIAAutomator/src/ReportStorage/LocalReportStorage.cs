/*
 * Keeps the report context only in the inherited CurrentContext. Create and Persist replace it,
 * and Delete clears it only for the same object. Lookups return it only when the job id matches,
 * or, without a job id, when profile, application and sequence match. Texts come from I18N.L10N,
 * the revision is always 0, and the database-only sequence query throws.
 */
using System;
using ZALVAVIA.Automator.Globals;
using Zalvavia.JobManagementServices.Report.Contracts.v1;

namespace ZALVAVIA.Automator.ReportStorage
{
    /// <summary>
    /// Report storage inside the running process: the report context lives only in memory, is
    /// rebuilt from the XML report when a report is restored, and texts come from the local
    /// resources.
    /// </summary>
    public class LocalReportStorage : BaseReportStorage
    {
        public override ReportContext Create(ReportContext reportContext)
        {
            CurrentContext = reportContext;
            return reportContext;
        }

        public override void Persist(ReportContext updatedContext, bool removePrevious)
        {
            // removePrevious has no effect here, because replacing the reference already drops the
            // previous context.
            CurrentContext = updatedContext;
        }

        public override ReportContext GetReportContext(string jobId)
        {
            // Null and empty job ids count as equal, the same rule RemoveFindingGroups uses.
            return CurrentContext != null && (CurrentContext.JobId ?? "") == (jobId ?? "") ? CurrentContext : null;
        }

        public override ReportContext GetReportContext(string jobId, string reportName, string application = null, string sequence = null)
        {
            // With a job id, only the job and the profile must match. Without one, the current
            // context is checked against application and, if given, sequence. Example: jobId "",
            // reportName "P", application "A", sequence null returns a current context with
            // Profile "P" and Application "A", whatever its Sequence.
            var reportContext = string.IsNullOrEmpty(jobId) ? CurrentContext : GetReportContext(jobId);
            if (reportContext == null || reportContext.Profile != reportName) return null;
            // A null application matches only a context whose Application is also null, because
            // the comparison is plain string equality.
            if (string.IsNullOrEmpty(jobId) && (reportContext.Application != application || (!string.IsNullOrEmpty(sequence) && reportContext.Sequence != sequence))) return null;
            return reportContext;
        }

        public override string GetAppSequencesFromDatabase(string application)
        {
            throw new NotSupportedException("The local report storage has no database.");
        }

        public override void Delete(ReportContext reportContext)
        {
            // This is a reference check, so an equal-looking copy of the current context leaves it
            // in place.
            if (ReferenceEquals(CurrentContext, reportContext)) CurrentContext = null;
        }

        public override string GetTranslation(string context, int revision, string i18N, string language)
        {
            // context and revision are not used; the text depends only on the key and the
            // language.
            return I18N.L10N(i18N, language);
        }

        public override int GetCurrentRevision(string contextIdentifier)
        {
            return 0;
        }
    }
}

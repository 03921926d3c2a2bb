namespace Zalvavia.JobManagementServices.API.v2
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NSwag", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public interface IJobManagementServicesClient
    {
        /// <param name="scheme">The scheme to be used for authorization.</param>
        /// <param name="parameter">The parameter to be used for authorization.</param>
        void SetAuthorizationHeader(string scheme, string parameter);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ReportArtifactTypeDto>> Reports_GetAvailableArtifactsAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FileResponse> Reports_GetArtifactAsync(string jobId, ReportArtifactTypeDto artifactType, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FileResponse> Reports_GetFileAsync(string jobId, string path, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ReportContextDto>> ReportContexts_GetContextsAsync(string application = null, string sequence = null, string jobDescription = null, string context = null, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task ReportContexts_DeleteReportContextAsync(string reportContextId, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<JobTemplateDto>> JobTemplates_GetTemplatesAsync(bool? forcePermissionCheck = default, bool? includeNonUserSelectable = default, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<JobTemplateDto> JobTemplates_GetTemplateAsync(string templateId, bool? forcePermissionCheck = default, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<JobDto> JobTemplates_CreateJobFromTemplateAsync(string templateId, object configurationData, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<JobConfigurationFormDto> JobTemplates_ConfigureTemplateAsync(string templateId, object configurationData, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task JobTemplates_ReloadTemplatesAsync(string context, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<JobTemplateAclInfoDto>> JobTemplateAccessControlLists_GetAclsAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<JobTemplateAclDto> JobTemplateAccessControlLists_CreateAsync(JobTemplateAclUpdateDto acl, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<JobTemplateAclDto> JobTemplateAccessControlLists_GetAsync(string id, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<JobTemplateAclDto> JobTemplateAccessControlLists_PutAsync(JobTemplateAclUpdateDto acl, string id, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task JobTemplateAccessControlLists_DeleteAsync(string id, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<JobTemplateDto>> JobTemplateAccessControlLists_GetMatchingTemplatesAsync(string aclId, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<JobListPageDto> Jobs_GetJobsAsync(System.DateTimeOffset? dateFrom = default, System.DateTimeOffset? dateTo = default, System.Collections.Generic.IEnumerable<string> results = default, System.Collections.Generic.IEnumerable<string> owners = default, System.Collections.Generic.IEnumerable<string> types = default, System.Collections.Generic.IEnumerable<string> jobIds = default, System.Collections.Generic.IEnumerable<Ordering> orderings = default, System.Collections.Generic.IEnumerable<JobStatus> status = default, int? pageSize = default, int? pageIndex = default, string text = null, string templateName = null, bool? includeAttributes = default, bool? isArchived = default, string runnerId = null, bool? hasParent = default, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<JobDto> Jobs_GetJobAsync(string jobId, bool? includeAttributes = default, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<JobDto> Jobs_PatchJobAsync(string jobId, JobUpdateDto updateDto, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task Jobs_DeleteJobAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task Jobs_AbortJobAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task Jobs_AbortJobsAsync(System.Collections.Generic.IEnumerable<string> jobIds, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task Jobs_DeleteJobsAsync(System.Collections.Generic.IEnumerable<string> jobIds, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<JobPermissionDto>> Jobs_GetJobPermissionsAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<JobPermissionDto>> Jobs_SetJobPermissionsAsync(string jobId, System.Collections.Generic.IEnumerable<JobPermissionUpdateDto> permissions, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, System.Collections.Generic.ICollection<string>>> Jobs_GetJobAttributesAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, System.Collections.Generic.ICollection<string>>> Jobs_PatchJobAttributesAsync(string jobId, System.Collections.Generic.IDictionary<string, System.Collections.Generic.IEnumerable<string>> attributes, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task Jobs_ResumeJobAsync(string jobId, object configurationData, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task Jobs_ArchiveJobAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task Jobs_UnarchiveJobAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ActivityLogEntryDto>> Jobs_GetActivityLogAsync(string jobId, int? skip = default, int? take = default, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, System.Collections.Generic.ICollection<string>>> Jobs_GetActivityResultsAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, System.Collections.Generic.ICollection<ScheduledJobDto>>> ScheduledJobs_GetAllJobsAsync(System.DateTimeOffset? from = default, System.DateTimeOffset? to = default, System.Collections.Generic.IEnumerable<string> categories = default, string searchText = null, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Created scheduled job</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<string> ScheduledJobs_CreateScheduledJobAsync(ScheduledJobCreationDto req, System.Threading.CancellationToken cancellationToken = default);

        /// <returns></returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<JobDetailsDto> ScheduledJobs_GetJobDetailsAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <returns></returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task ScheduledJobs_DeleteScheduledJobAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <returns></returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task ScheduledJobs_UpdateJobAsync(string jobId, ScheduledJobUpdateDto req, System.Threading.CancellationToken cancellationToken = default);

        /// <returns></returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<JobDuplicationInformationDto> ScheduledJobs_GetDuplicationInformationAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <returns></returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task ScheduledJobs_AssignUserToJobAsync(string jobId, int userId, System.Threading.CancellationToken cancellationToken = default);

        /// <returns></returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task ScheduledJobs_TriggerJobAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <returns></returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task ScheduledJobs_DeactivateJobAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <returns></returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task ScheduledJobs_ReactivateJobAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ScheduledJobSearchResultDto>> ScheduledJobs_SearchScheduledJobsAsync(System.DateTimeOffset? from = default, System.DateTimeOffset? to = default, System.Collections.Generic.IEnumerable<string> categories = default, string searchText = null, bool? includeDetails = default, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<string>> ScheduledJobs_GetScheduledJobsCategoriesAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <returns></returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<ResourceSnapshotDetailsDto> Findings_GetResourceSnapshotDetailsAsync(string context, System.Threading.CancellationToken cancellationToken = default);

        /// <returns></returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<ResourceSnapshotDetailsDto> Findings_CreateResourceSnapshotAsync(string context, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<JobResultsDto> Findings_GetJobResultsAsync(string jobId, string language = null, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ReportActivityResultDto>> Findings_GetFindingsAsync(string jobId = null, string application = null, string sequence = null, string activityName = null, string activityPath = null, string language = null, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<JobHistoryEntryDto>> AuditTrail_GetAuditTrailAsync(System.DateTimeOffset? dateFrom = default, System.DateTimeOffset? dateTo = default, string jobId = null, string action = null, string eventCode = null, string text = null, int? userId = default, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FileResponse> Images_GetPreviewImageForTemplateAsync(string context, string pictureName, System.Threading.CancellationToken cancellationToken = default);
    }

}

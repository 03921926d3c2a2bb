/*
 * Maps each job management call onto a route and a list of named query values, then passes them to
 * one of two senders. SendAsync buffers the answer, deserializes it into the result type and
 * disposes the response. SendFileAsync instead hands the open response to a FileResponse, and
 * whoever receives that must dispose it. Both go through SendRequestAsync, which appends the query
 * from QueryString, writes any body with JsonSettings and checks the status. Route segments and
 * query values share Escape, so dates, flags and enums look the same in both places.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Zalvavia.JobManagementServices.API.v2
{
    /// <summary>
    /// REST client of the job management services (reports, templates, jobs, scheduled jobs, findings,
    /// audit trail). No API description is in the tree: the routes are chosen here, relative to the
    /// JobManagementServices base address, and the stand-in server in stubs/ZalvaviaServices answers the
    /// same. Bodies and results are JSON with camel-case names and enums as strings; a 204 answer gives
    /// null, another failure throws HttpRequestException.
    /// </summary>
    public class JobManagementServicesClient : IJobManagementServicesClient
    {
        /// <summary>
        /// Injected and never disposed by this class. Routes are relative, so it needs a
        /// BaseAddress, and its DefaultRequestHeaders apply to every request it sends.
        /// </summary>
        private readonly HttpClient _httpClient;

        /// <summary>
        /// There is no null check here: a null client is stored and fails only when the first
        /// request is sent.
        /// </summary>
        public JobManagementServicesClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// One static object shared by all instances and used for bodies, answers and Escape, so a
        /// change to it alters every later call. The camel-case strategy renames members but, with
        /// its default options, not dictionary keys, so attribute names go as given.
        /// StringEnumConverter honours EnumMember, so JobStatus.Aborted goes as "aborted".
        /// </summary>
        public static JsonSerializerSettings JsonSettings { get; } = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
            Converters = { new StringEnumConverter() }
        };

        /// <summary>
        /// This changes the HttpClient's default headers, so the header goes with every later
        /// request of that HttpClient, including those of other clients sharing it, until it is set
        /// again. A null parameter gives a header with the scheme alone.
        /// </summary>
        public void SetAuthorizationHeader(string scheme, string parameter)
        {
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(scheme, parameter);
        }

        // GET api/v2/reports/{jobId}/artifacts
        public Task<ICollection<ReportArtifactTypeDto>> Reports_GetAvailableArtifactsAsync(string jobId, CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<ReportArtifactTypeDto>>(HttpMethod.Get, $"api/v2/reports/{Escape(jobId)}/artifacts", null, cancellationToken);

        // GET api/v2/reports/{jobId}/artifacts/{artifactType}
        public Task<FileResponse> Reports_GetArtifactAsync(string jobId, ReportArtifactTypeDto artifactType, CancellationToken cancellationToken = default) =>
            SendFileAsync(HttpMethod.Get, $"api/v2/reports/{Escape(jobId)}/artifacts/{Escape(artifactType)}", cancellationToken);

        // GET api/v2/reports/{jobId}/files
        public Task<FileResponse> Reports_GetFileAsync(string jobId, string path, CancellationToken cancellationToken = default) =>
            SendFileAsync(HttpMethod.Get, $"api/v2/reports/{Escape(jobId)}/files", cancellationToken, ("path", path));

        // GET api/v2/reportcontexts
        public Task<ICollection<ReportContextDto>> ReportContexts_GetContextsAsync(string application = null, string sequence = null, string jobDescription = null, string context = null, CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<ReportContextDto>>(HttpMethod.Get, "api/v2/reportcontexts", null, cancellationToken, ("application", application), ("sequence", sequence), ("jobDescription", jobDescription), ("context", context));

        // DELETE api/v2/reportcontexts/{reportContextId}
        public Task ReportContexts_DeleteReportContextAsync(string reportContextId, CancellationToken cancellationToken = default) =>
            SendAsync<object>(HttpMethod.Delete, $"api/v2/reportcontexts/{Escape(reportContextId)}", null, cancellationToken);

        // GET api/v2/jobtemplates
        public Task<ICollection<JobTemplateDto>> JobTemplates_GetTemplatesAsync(bool? forcePermissionCheck = default, bool? includeNonUserSelectable = default, CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<JobTemplateDto>>(HttpMethod.Get, "api/v2/jobtemplates", null, cancellationToken, ("forcePermissionCheck", forcePermissionCheck), ("includeNonUserSelectable", includeNonUserSelectable));

        // GET api/v2/jobtemplates/{templateId}
        public Task<JobTemplateDto> JobTemplates_GetTemplateAsync(string templateId, bool? forcePermissionCheck = default, CancellationToken cancellationToken = default) =>
            SendAsync<JobTemplateDto>(HttpMethod.Get, $"api/v2/jobtemplates/{Escape(templateId)}", null, cancellationToken, ("forcePermissionCheck", forcePermissionCheck));

        // POST api/v2/jobtemplates/{templateId}/jobs
        public Task<JobDto> JobTemplates_CreateJobFromTemplateAsync(string templateId, object configurationData, CancellationToken cancellationToken = default) =>
            SendAsync<JobDto>(HttpMethod.Post, $"api/v2/jobtemplates/{Escape(templateId)}/jobs", configurationData, cancellationToken);

        // POST api/v2/jobtemplates/{templateId}/configure
        public Task<JobConfigurationFormDto> JobTemplates_ConfigureTemplateAsync(string templateId, object configurationData, CancellationToken cancellationToken = default) =>
            SendAsync<JobConfigurationFormDto>(HttpMethod.Post, $"api/v2/jobtemplates/{Escape(templateId)}/configure", configurationData, cancellationToken);

        // POST api/v2/jobtemplates/reload
        public Task JobTemplates_ReloadTemplatesAsync(string context, CancellationToken cancellationToken = default) =>
            SendAsync<object>(HttpMethod.Post, "api/v2/jobtemplates/reload", null, cancellationToken, ("context", context));

        // GET api/v2/jobtemplateacls
        public Task<ICollection<JobTemplateAclInfoDto>> JobTemplateAccessControlLists_GetAclsAsync(CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<JobTemplateAclInfoDto>>(HttpMethod.Get, "api/v2/jobtemplateacls", null, cancellationToken);

        // POST api/v2/jobtemplateacls
        public Task<JobTemplateAclDto> JobTemplateAccessControlLists_CreateAsync(JobTemplateAclUpdateDto acl, CancellationToken cancellationToken = default) =>
            SendAsync<JobTemplateAclDto>(HttpMethod.Post, "api/v2/jobtemplateacls", acl, cancellationToken);

        // GET api/v2/jobtemplateacls/{id}
        public Task<JobTemplateAclDto> JobTemplateAccessControlLists_GetAsync(string id, CancellationToken cancellationToken = default) =>
            SendAsync<JobTemplateAclDto>(HttpMethod.Get, $"api/v2/jobtemplateacls/{Escape(id)}", null, cancellationToken);

        // PUT api/v2/jobtemplateacls/{id}
        public Task<JobTemplateAclDto> JobTemplateAccessControlLists_PutAsync(JobTemplateAclUpdateDto acl, string id, CancellationToken cancellationToken = default) =>
            SendAsync<JobTemplateAclDto>(HttpMethod.Put, $"api/v2/jobtemplateacls/{Escape(id)}", acl, cancellationToken);

        // DELETE api/v2/jobtemplateacls/{id}
        public Task JobTemplateAccessControlLists_DeleteAsync(string id, CancellationToken cancellationToken = default) =>
            SendAsync<object>(HttpMethod.Delete, $"api/v2/jobtemplateacls/{Escape(id)}", null, cancellationToken);

        // GET api/v2/jobtemplateacls/{aclId}/templates
        public Task<ICollection<JobTemplateDto>> JobTemplateAccessControlLists_GetMatchingTemplatesAsync(string aclId, CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<JobTemplateDto>>(HttpMethod.Get, $"api/v2/jobtemplateacls/{Escape(aclId)}/templates", null, cancellationToken);

        // GET api/v2/jobs
        public Task<JobListPageDto> Jobs_GetJobsAsync(DateTimeOffset? dateFrom = default, DateTimeOffset? dateTo = default, IEnumerable<string> results = default, IEnumerable<string> owners = default, IEnumerable<string> types = default, IEnumerable<string> jobIds = default, IEnumerable<Ordering> orderings = default, IEnumerable<JobStatus> status = default, int? pageSize = default, int? pageIndex = default, string text = null, string templateName = null, bool? includeAttributes = default, bool? isArchived = default, string runnerId = null, bool? hasParent = default, CancellationToken cancellationToken = default) =>
            SendAsync<JobListPageDto>(HttpMethod.Get, "api/v2/jobs", null, cancellationToken, ("dateFrom", dateFrom), ("dateTo", dateTo), ("results", results), ("owners", owners), ("types", types), ("jobIds", jobIds), ("orderings", orderings), ("status", status), ("pageSize", pageSize), ("pageIndex", pageIndex), ("text", text), ("templateName", templateName), ("includeAttributes", includeAttributes), ("isArchived", isArchived), ("runnerId", runnerId), ("hasParent", hasParent));

        // GET api/v2/jobs/{jobId}
        public Task<JobDto> Jobs_GetJobAsync(string jobId, bool? includeAttributes = default, CancellationToken cancellationToken = default) =>
            SendAsync<JobDto>(HttpMethod.Get, $"api/v2/jobs/{Escape(jobId)}", null, cancellationToken, ("includeAttributes", includeAttributes));

        // PATCH api/v2/jobs/{jobId}
        public Task<JobDto> Jobs_PatchJobAsync(string jobId, JobUpdateDto updateDto, CancellationToken cancellationToken = default) =>
            SendAsync<JobDto>(new HttpMethod("PATCH"), $"api/v2/jobs/{Escape(jobId)}", updateDto, cancellationToken);

        // DELETE api/v2/jobs/{jobId}
        public Task Jobs_DeleteJobAsync(string jobId, CancellationToken cancellationToken = default) =>
            SendAsync<object>(HttpMethod.Delete, $"api/v2/jobs/{Escape(jobId)}", null, cancellationToken);

        // POST api/v2/jobs/{jobId}/abort
        public Task Jobs_AbortJobAsync(string jobId, CancellationToken cancellationToken = default) =>
            SendAsync<object>(HttpMethod.Post, $"api/v2/jobs/{Escape(jobId)}/abort", null, cancellationToken);

        // POST api/v2/jobs/abort
        public Task Jobs_AbortJobsAsync(IEnumerable<string> jobIds, CancellationToken cancellationToken = default) =>
            SendAsync<object>(HttpMethod.Post, "api/v2/jobs/abort", jobIds, cancellationToken);

        // POST api/v2/jobs/delete
        public Task Jobs_DeleteJobsAsync(IEnumerable<string> jobIds, CancellationToken cancellationToken = default) =>
            SendAsync<object>(HttpMethod.Post, "api/v2/jobs/delete", jobIds, cancellationToken);

        // GET api/v2/jobs/{jobId}/permissions
        public Task<ICollection<JobPermissionDto>> Jobs_GetJobPermissionsAsync(string jobId, CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<JobPermissionDto>>(HttpMethod.Get, $"api/v2/jobs/{Escape(jobId)}/permissions", null, cancellationToken);

        // PUT api/v2/jobs/{jobId}/permissions
        public Task<ICollection<JobPermissionDto>> Jobs_SetJobPermissionsAsync(string jobId, IEnumerable<JobPermissionUpdateDto> permissions, CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<JobPermissionDto>>(HttpMethod.Put, $"api/v2/jobs/{Escape(jobId)}/permissions", permissions, cancellationToken);

        // GET api/v2/jobs/{jobId}/attributes
        public Task<IDictionary<string, ICollection<string>>> Jobs_GetJobAttributesAsync(string jobId, CancellationToken cancellationToken = default) =>
            SendAsync<IDictionary<string, ICollection<string>>>(HttpMethod.Get, $"api/v2/jobs/{Escape(jobId)}/attributes", null, cancellationToken);

        // PATCH api/v2/jobs/{jobId}/attributes
        public Task<IDictionary<string, ICollection<string>>> Jobs_PatchJobAttributesAsync(string jobId, IDictionary<string, IEnumerable<string>> attributes, CancellationToken cancellationToken = default) =>
            SendAsync<IDictionary<string, ICollection<string>>>(new HttpMethod("PATCH"), $"api/v2/jobs/{Escape(jobId)}/attributes", attributes, cancellationToken);

        // POST api/v2/jobs/{jobId}/resume
        public Task Jobs_ResumeJobAsync(string jobId, object configurationData, CancellationToken cancellationToken = default) =>
            SendAsync<object>(HttpMethod.Post, $"api/v2/jobs/{Escape(jobId)}/resume", configurationData, cancellationToken);

        // POST api/v2/jobs/{jobId}/archive
        public Task Jobs_ArchiveJobAsync(string jobId, CancellationToken cancellationToken = default) =>
            SendAsync<object>(HttpMethod.Post, $"api/v2/jobs/{Escape(jobId)}/archive", null, cancellationToken);

        // POST api/v2/jobs/{jobId}/unarchive
        public Task Jobs_UnarchiveJobAsync(string jobId, CancellationToken cancellationToken = default) =>
            SendAsync<object>(HttpMethod.Post, $"api/v2/jobs/{Escape(jobId)}/unarchive", null, cancellationToken);

        // GET api/v2/jobs/{jobId}/activitylog
        public Task<ICollection<ActivityLogEntryDto>> Jobs_GetActivityLogAsync(string jobId, int? skip = default, int? take = default, CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<ActivityLogEntryDto>>(HttpMethod.Get, $"api/v2/jobs/{Escape(jobId)}/activitylog", null, cancellationToken, ("skip", skip), ("take", take));

        // GET api/v2/jobs/{jobId}/activityresults
        public Task<IDictionary<string, ICollection<string>>> Jobs_GetActivityResultsAsync(string jobId, CancellationToken cancellationToken = default) =>
            SendAsync<IDictionary<string, ICollection<string>>>(HttpMethod.Get, $"api/v2/jobs/{Escape(jobId)}/activityresults", null, cancellationToken);

        // GET api/v2/scheduledjobs
        public Task<IDictionary<string, ICollection<ScheduledJobDto>>> ScheduledJobs_GetAllJobsAsync(DateTimeOffset? from = default, DateTimeOffset? to = default, IEnumerable<string> categories = default, string searchText = null, CancellationToken cancellationToken = default) =>
            SendAsync<IDictionary<string, ICollection<ScheduledJobDto>>>(HttpMethod.Get, "api/v2/scheduledjobs", null, cancellationToken, ("from", from), ("to", to), ("categories", categories), ("searchText", searchText));

        // POST api/v2/scheduledjobs
        public Task<string> ScheduledJobs_CreateScheduledJobAsync(ScheduledJobCreationDto req, CancellationToken cancellationToken = default) =>
            SendAsync<string>(HttpMethod.Post, "api/v2/scheduledjobs", req, cancellationToken);

        // GET api/v2/scheduledjobs/{jobId}
        public Task<JobDetailsDto> ScheduledJobs_GetJobDetailsAsync(string jobId, CancellationToken cancellationToken = default) =>
            SendAsync<JobDetailsDto>(HttpMethod.Get, $"api/v2/scheduledjobs/{Escape(jobId)}", null, cancellationToken);

        // DELETE api/v2/scheduledjobs/{jobId}
        public Task ScheduledJobs_DeleteScheduledJobAsync(string jobId, CancellationToken cancellationToken = default) =>
            SendAsync<object>(HttpMethod.Delete, $"api/v2/scheduledjobs/{Escape(jobId)}", null, cancellationToken);

        // PUT api/v2/scheduledjobs/{jobId}
        public Task ScheduledJobs_UpdateJobAsync(string jobId, ScheduledJobUpdateDto req, CancellationToken cancellationToken = default) =>
            SendAsync<object>(HttpMethod.Put, $"api/v2/scheduledjobs/{Escape(jobId)}", req, cancellationToken);

        // GET api/v2/scheduledjobs/{jobId}/duplication
        public Task<JobDuplicationInformationDto> ScheduledJobs_GetDuplicationInformationAsync(string jobId, CancellationToken cancellationToken = default) =>
            SendAsync<JobDuplicationInformationDto>(HttpMethod.Get, $"api/v2/scheduledjobs/{Escape(jobId)}/duplication", null, cancellationToken);

        // POST api/v2/scheduledjobs/{jobId}/assign
        public Task ScheduledJobs_AssignUserToJobAsync(string jobId, int userId, CancellationToken cancellationToken = default) =>
            SendAsync<object>(HttpMethod.Post, $"api/v2/scheduledjobs/{Escape(jobId)}/assign", null, cancellationToken, ("userId", userId));

        // POST api/v2/scheduledjobs/{jobId}/trigger
        public Task ScheduledJobs_TriggerJobAsync(string jobId, CancellationToken cancellationToken = default) =>
            SendAsync<object>(HttpMethod.Post, $"api/v2/scheduledjobs/{Escape(jobId)}/trigger", null, cancellationToken);

        // POST api/v2/scheduledjobs/{jobId}/deactivate
        public Task ScheduledJobs_DeactivateJobAsync(string jobId, CancellationToken cancellationToken = default) =>
            SendAsync<object>(HttpMethod.Post, $"api/v2/scheduledjobs/{Escape(jobId)}/deactivate", null, cancellationToken);

        // POST api/v2/scheduledjobs/{jobId}/reactivate
        public Task ScheduledJobs_ReactivateJobAsync(string jobId, CancellationToken cancellationToken = default) =>
            SendAsync<object>(HttpMethod.Post, $"api/v2/scheduledjobs/{Escape(jobId)}/reactivate", null, cancellationToken);

        // GET api/v2/scheduledjobs/search
        public Task<ICollection<ScheduledJobSearchResultDto>> ScheduledJobs_SearchScheduledJobsAsync(DateTimeOffset? from = default, DateTimeOffset? to = default, IEnumerable<string> categories = default, string searchText = null, bool? includeDetails = default, CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<ScheduledJobSearchResultDto>>(HttpMethod.Get, "api/v2/scheduledjobs/search", null, cancellationToken, ("from", from), ("to", to), ("categories", categories), ("searchText", searchText), ("includeDetails", includeDetails));

        // GET api/v2/scheduledjobs/categories
        public Task<ICollection<string>> ScheduledJobs_GetScheduledJobsCategoriesAsync(CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<string>>(HttpMethod.Get, "api/v2/scheduledjobs/categories", null, cancellationToken);

        // GET api/v2/findings/snapshots/{context}
        public Task<ResourceSnapshotDetailsDto> Findings_GetResourceSnapshotDetailsAsync(string context, CancellationToken cancellationToken = default) =>
            SendAsync<ResourceSnapshotDetailsDto>(HttpMethod.Get, $"api/v2/findings/snapshots/{Escape(context)}", null, cancellationToken);

        // POST api/v2/findings/snapshots/{context}
        public Task<ResourceSnapshotDetailsDto> Findings_CreateResourceSnapshotAsync(string context, CancellationToken cancellationToken = default) =>
            SendAsync<ResourceSnapshotDetailsDto>(HttpMethod.Post, $"api/v2/findings/snapshots/{Escape(context)}", null, cancellationToken);

        // GET api/v2/findings/jobs/{jobId}
        public Task<JobResultsDto> Findings_GetJobResultsAsync(string jobId, string language = null, CancellationToken cancellationToken = default) =>
            SendAsync<JobResultsDto>(HttpMethod.Get, $"api/v2/findings/jobs/{Escape(jobId)}", null, cancellationToken, ("language", language));

        // GET api/v2/findings
        public Task<ICollection<ReportActivityResultDto>> Findings_GetFindingsAsync(string jobId = null, string application = null, string sequence = null, string activityName = null, string activityPath = null, string language = null, CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<ReportActivityResultDto>>(HttpMethod.Get, "api/v2/findings", null, cancellationToken, ("jobId", jobId), ("application", application), ("sequence", sequence), ("activityName", activityName), ("activityPath", activityPath), ("language", language));

        // GET api/v2/audittrail
        public Task<ICollection<JobHistoryEntryDto>> AuditTrail_GetAuditTrailAsync(DateTimeOffset? dateFrom = default, DateTimeOffset? dateTo = default, string jobId = null, string action = null, string eventCode = null, string text = null, int? userId = default, CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<JobHistoryEntryDto>>(HttpMethod.Get, "api/v2/audittrail", null, cancellationToken, ("dateFrom", dateFrom), ("dateTo", dateTo), ("jobId", jobId), ("action", action), ("eventCode", eventCode), ("text", text), ("userId", userId));

        // GET api/v2/images/{context}/{pictureName}
        public Task<FileResponse> Images_GetPreviewImageForTemplateAsync(string context, string pictureName, CancellationToken cancellationToken = default) =>
            SendFileAsync(HttpMethod.Get, $"api/v2/images/{Escape(context)}/{Escape(pictureName)}", cancellationToken);

        /// <summary>
        /// Every method that returns data or just a Task comes through here. For the Task-only
        /// methods T is object, so any JSON body is parsed and then dropped, and a body that is not
        /// JSON still makes the call throw.
        /// </summary>
        private async Task<T> SendAsync<T>(HttpMethod method, string route, object body, CancellationToken cancellationToken, params (string Name, object Value)[] query)
        {
            // The using disposes the response once the text is read. Failed answers never reach
            // this point, because SendRequestAsync has already thrown.
            using (var response = await SendRequestAsync(method, route, body, cancellationToken, query).ConfigureAwait(false))
            {
                // Reading as a string buffers the whole body, even though the request was sent in
                // headers-read mode.
                var text = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // A 204 or an empty body gives default, which is null for collections and DTOs, so
                // callers must expect null. Otherwise the text ["a","b"] becomes a two-item
                // ICollection<string>, and the string result of
                // ScheduledJobs_CreateScheduledJobAsync must arrive as a quoted JSON string.
                return response.StatusCode == HttpStatusCode.NoContent || string.IsNullOrEmpty(text) ? default : JsonConvert.DeserializeObject<T>(text, JsonSettings);
            }
        }

        /// <summary>
        /// Unlike SendAsync, nothing here disposes the response. The FileResponse takes both the
        /// response and the stream, and disposing it releases both; until then the response stays
        /// open.
        /// </summary>
        private async Task<FileResponse> SendFileAsync(HttpMethod method, string route, CancellationToken cancellationToken, params (string Name, object Value)[] query)
        {
            // No body is sent on this path, and every caller uses GET.
            var response = await SendRequestAsync(method, route, null, cancellationToken, query).ConfigureAwait(false);
            // Response and content headers are merged into one map keyed with the default
            // case-sensitive string comparer. A name found in both collections would make
            // ToDictionary throw ArgumentException. The status here is always a success code,
            // since failures have already thrown.
            var headers = response.Headers.Concat(response.Content.Headers).ToDictionary(h => h.Key, h => h.Value);
            // Because the request was sent in headers-read mode, this stream reads the body off
            // the connection as the caller consumes it, not from a buffer.
            return new FileResponse((int)response.StatusCode, headers, await response.Content.ReadAsStreamAsync().ConfigureAwait(false), response);
        }

        /// <summary>
        /// Sends the request; a failed answer is disposed and thrown as HttpRequestException.
        /// </summary>
        private async Task<HttpResponseMessage> SendRequestAsync(HttpMethod method, string route, object body, CancellationToken cancellationToken, (string Name, object Value)[] query)
        {
            // The request is disposed when this method leaves, including when a failure or
            // cancellation throws.
            using (var request = new HttpRequestMessage(method, route + QueryString(query)))
            {
                // With a null body, no content and no Content-Type header are sent, as happens for
                // the abort, archive and trigger POSTs.
                if (body != null)
                {
                    // These settings keep nulls, so a JobUpdateDto with only Comment set goes as
                    // {"description":null,"comment":"x","owner":null,"priority":null,"progress":null}.
                    // A sequence such as jobIds ["a","b"] goes as a JSON array.
                    request.Content = new StringContent(JsonConvert.SerializeObject(body, JsonSettings), Encoding.UTF8, "application/json");
                }

                // Headers-read mode returns as soon as the headers arrive. That lets SendFileAsync
                // stream the body, while SendAsync buffers it itself.
                var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                // IsSuccessStatusCode is true only for codes 200 to 299, so a 304 answer would
                // also throw here.
                if (!response.IsSuccessStatusCode)
                {
                    // The body is read before Dispose releases the content. StatusCode and
                    // ReasonPhrase stay readable after Dispose.
                    var text = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    response.Dispose();
                    // For example, a 404 gives "GET <uri> answered 404 Not Found: " followed by
                    // the body text. The status travels only inside this message.
                    throw new HttpRequestException($"{method} {request.RequestUri} answered {(int)response.StatusCode} {response.ReasonPhrase}: {text}");
                }

                // From here on the caller owns the response and must dispose it.
                return response;
            }
        }

        /// <summary>
        /// Null values are left out; a collection gives the name once per item; dates go in round-trip
        /// form, enums by their JSON names.
        /// </summary>
        private static string QueryString((string Name, object Value)[] query)
        {
            // Parts are built in argument order, and duplicates are kept, so a name passed twice
            // appears twice.
            var parts = new List<string>();
            // A null Nullable argument boxes to null, so the filter below drops it. A plain value
            // such as userId 7 boxes to 7 and is always written.
            foreach (var (name, value) in query)
            {
                // A string is itself IEnumerable of char, so it is excluded to keep it whole.
                // Other sequences are flattened, and a null sequence becomes a one-item array
                // holding null, which then vanishes.
                var values = value is IEnumerable list && !(value is string) ? list.Cast<object>() : new[] { value };
                // For example, status [Open, Executing] with pageSize 20 gives status=open,
                // status=executing and pageSize=20. A null item inside a collection is skipped as
                // well.
                parts.AddRange(values.Where(v => v != null).Select(v => name + "=" + Escape(v)));
            }

            // No route carries its own query, so prefixing "?" is enough. With no arguments, or
            // only null ones, the result is an empty string and the route goes bare.
            return parts.Count == 0 ? string.Empty : "?" + string.Join("&", parts);
        }

        /// <summary>
        /// Escape serves both query values and route segments, so an id containing / becomes %2F
        /// and stays one segment. Dates use the round-trip "o" format, whose colons and + offset
        /// are escaped as %3A and %2B. Bools are lowered by hand because Convert.ToString gives
        /// True. Enums reuse their JSON names, and an undefined enum value falls back to its
        /// number. Anything else, Ordering included, goes through ToString with invariant culture,
        /// so an Ordering gives "column desc".
        /// </summary>
        private static string Escape(object value) => Uri.EscapeDataString(
            value is DateTimeOffset date ? date.ToString("o", CultureInfo.InvariantCulture)
            : value is bool flag ? (flag ? "true" : "false")
            : value is Enum ? JsonConvert.SerializeObject(value, JsonSettings).Trim('"')
            : Convert.ToString(value, CultureInfo.InvariantCulture));
    }
}

/*
 * Adapts the Automator's synchronous, string-and-dictionary job interface to the async v2 job
 * management client by blocking on each call through Wait and reshaping the returned DTOs into
 * flat settings dictionaries, compact XML strings or Automator model arrays. ToSettings and
 * ToPayload are the two directions of the settings mapping: jobs read back become attribute
 * dictionaries overlaid with reserved Def keys, while settings written pass through ToStoragePath
 * and then become both single-valued attributes and a JSON payload. User names and ids are
 * translated through IUserInformation, and Empty turns empty filter strings into null before they
 * reach a query.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZALVAVIA.Automator.Globals;
using Zalvavia.JobManagementServices.API.Client.v2;
using Zalvavia.JobManagementServices.API.v2;
using Zalvavia.UserInformation;
using Models = ZALVAVIA.Automator.Models;

namespace ZALVAVIA.Automator.DocuBridge222
{
    /// <summary>
    /// The Automator's job management client, plus the activity log and results of the job management
    /// services API the connection reads directly.
    /// </summary>
    public interface IJobManagementServicesClient : ZALVAVIA.Automator.IJobManagementServicesClient
    {
        /// <summary>
        /// Returns the service DTOs directly, without conversion, for callers that need more than
        /// the flattened strings of the base interface.
        /// </summary>
        Task<ICollection<ActivityLogEntryDto>> Jobs_GetActivityLogAsync(string jobId, int? skip = default, int? take = default, CancellationToken cancellationToken = default);

        Task<IDictionary<string, ICollection<string>>> Jobs_GetActivityResultsAsync(string jobId, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Serves the Automator's job calls through the job management services API (v2). A job appears as
    /// its settings: the job's attributes (values joined with ",") and its own fields under the reserved
    /// keys of <see cref="Def"/> (_jobid, _status, _comment, _user_id, _user, ...). New jobs are activity
    /// jobs of the template <see cref="CreateActivityJobPayloadDto.TemplateId"/>, carrying the settings as
    /// attributes and as payload; setting values that are local paths inside a storage location are
    /// passed as storage paths, so that any runner can resolve them.
    /// </summary>
    public class JobManagementServicesClient : IJobManagementServicesClient
    {
        /// <summary>
        /// Every job, template, audit, finding and report-context call goes through this client;
        /// _storageServices is used only by ToStoragePath.
        /// </summary>
        private readonly Zalvavia.JobManagementServices.API.v2.IJobManagementServicesClient _client;
        private readonly IUserInformation _userInformation;
        private readonly IStorageServices _storageServices;

        public JobManagementServicesClient(Zalvavia.JobManagementServices.API.v2.IJobManagementServicesClient client, IUserInformation userInformation, IStorageServices storageServices)
        {
            _client = client;
            _userInformation = userInformation;
            _storageServices = storageServices;
        }

        /// <summary>
        /// Both members are plain pass-throughs, so their results and exceptions come straight from
        /// the underlying client.
        /// </summary>
        public Task<ICollection<ActivityLogEntryDto>> Jobs_GetActivityLogAsync(string jobId, int? skip = default, int? take = default, CancellationToken cancellationToken = default) =>
            _client.Jobs_GetActivityLogAsync(jobId, skip, take, cancellationToken);

        public Task<IDictionary<string, ICollection<string>>> Jobs_GetActivityResultsAsync(string jobId, CancellationToken cancellationToken = default) =>
            _client.Jobs_GetActivityResultsAsync(jobId, cancellationToken);

        /// <summary>
        /// The findings of the job (and application, sequence, activity) as
        /// &lt;findings&gt;&lt;finding name path severity level count/&gt;...&lt;/findings&gt;.
        /// </summary>
        public string GetResultFromDatabase(string jobId, string application, string sequence, string activityName, string activityPath)
        {
            // Empty arguments become null, so an empty application or sequence is passed as null
            // rather than as empty text.
            var findings = Wait(_client.Findings_GetFindingsAsync(Empty(jobId), Empty(application), Empty(sequence), Empty(activityName), Empty(activityPath)));
            // Null DTO fields become empty attributes and numbers use the invariant culture; with
            // no findings the result is just an empty findings element.
            return new XElement("findings", findings.Select(f => new XElement("finding",
                new XAttribute("name", f.FindingName ?? string.Empty),
                new XAttribute("path", f.FindingPath ?? string.Empty),
                new XAttribute("severity", f.SeverityName ?? string.Empty),
                new XAttribute("level", f.SeverityLevel?.ToString(CultureInfo.InvariantCulture) ?? string.Empty),
                new XAttribute("count", f.Count?.ToString(CultureInfo.InvariantCulture) ?? string.Empty)))).ToString(SaveOptions.DisableFormatting);
        }

        public void SetProgress(string jobId, string progress)
        {
            // Only Progress is filled in the update DTO; SetComment and SetUser follow the same
            // one-field patch pattern.
            Wait(_client.Jobs_PatchJobAsync(jobId, new JobUpdateDto { Progress = progress }));
        }

        public string GetJobProgress(string jobId)
        {
            return Wait(_client.Jobs_GetJobAsync(jobId, false)).Progress;
        }

        /// <summary>
        /// The activity results as "key=value,value|" per result.
        /// </summary>
        public string GetJobResults(string jobId)
        {
            // Example: results {out: [a, b], n: [1]} give "out=a,b|n=1|"; a result with null
            // values gives "key=|".
            var results = Wait(_client.Jobs_GetActivityResultsAsync(jobId));
            return string.Concat(results.Select(r => r.Key + "=" + string.Join(",", r.Value ?? new string[0]) + "|"));
        }

        public void SetComment(string jobId, string comment)
        {
            Wait(_client.Jobs_PatchJobAsync(jobId, new JobUpdateDto { Comment = comment }));
        }

        public Dictionary<string, string> GetJob(string jobId)
        {
            // ToSettings adds the reserved keys, so the dictionary always holds _jobid, _status
            // and the other Def entries even for a job without attributes.
            return ToSettings(Wait(_client.Jobs_GetJobAsync(jobId, true)));
        }

        /// <summary>
        /// Jobs created in the range, by job id. Statuses are the Automator's names (pending, executing,
        /// suspended, completed, aborted); faulted and infeasible are outcomes, asked for as results.
        /// The text filters description and user go to the service (text, owner), results too; any
        /// other filter (e.g. profile) keeps the jobs whose setting of that name contains the text.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetJobs(DateTimeOffset fromDate, DateTimeOffset toDate, Dictionary<string, string> dicTextFilters, IEnumerable<string> statusFilters, int? limit, IEnumerable<string> jobTypes, string runnerId)
        {
            // Copied with a case-insensitive comparer so that "Results", "USER" or "Description"
            // are found; removing those keys below leaves only the filters applied locally.
            var filters = new Dictionary<string, string>(dicTextFilters ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
            var statuses = new List<JobStatus>();
            var results = new List<string>();
            // Example: "pending" maps to JobStatus.Open, "Completed" to JobStatus.Completed if it
            // parses case-insensitively, and a name that does not parse, such as "faulted", is
            // sent as a result filter instead. Enum.TryParse also accepts numeric text.
            foreach (var status in statusFilters ?? Enumerable.Empty<string>())
            {
                if (string.Equals(status, "pending", StringComparison.OrdinalIgnoreCase))
                    statuses.Add(JobStatus.Open);
                else if (Enum.TryParse(status, true, out JobStatus jobStatus))
                    statuses.Add(jobStatus);
                else
                    results.Add(status);
            }

            // A "results" text filter is sent to the service and must not also be matched against
            // job settings, hence its removal.
            if (filters.TryGetValue("results", out var resultFilter))
            {
                results.Add(resultFilter);
                filters.Remove("results");
            }

            string[] owners = null;
            if (filters.TryGetValue("user", out var userName))
            {
                // An unknown user name becomes owner -1 instead of dropping the filter, so the
                // query stays restricted rather than returning every owner's jobs.
                owners = new[] { (_userInformation.Users[userName]?.Id ?? -1).ToString(CultureInfo.InvariantCulture) };
                filters.Remove("user");
            }

            // When there is no description filter, text stays null and the Remove call does
            // nothing.
            filters.TryGetValue("description", out var text);
            filters.Remove("description");

            // MinValue and MaxValue stand for open bounds and are sent as null; empty status,
            // result and job-type lists are also sent as null, and jobs come back newest-created
            // first.
            var page = Wait(_client.Jobs_GetJobsAsync(
                fromDate == DateTimeOffset.MinValue ? (DateTimeOffset?)null : fromDate,
                toDate == DateTimeOffset.MaxValue ? (DateTimeOffset?)null : toDate,
                results.Count == 0 ? null : results,
                owners,
                jobTypes?.Any() == true ? jobTypes : null,
                null,
                new[] { new Ordering { Column = OrderingColumn.Created, Descending = true } },
                statuses.Count == 0 ? null : statuses,
                limit,
                null,
                Empty(text),
                null,
                true,
                null,
                Empty(runnerId)));

            var jobs = new Dictionary<string, Dictionary<string, string>>();
            // The limit is applied by the service before this local filtering, so fewer jobs than
            // the limit can come back.
            foreach (var job in page.Jobs ?? new List<JobDto>())
            {
                var settings = ToSettings(job);
                // Every remaining filter must match: the setting is looked up by the filter key as
                // given and must contain the text, ignoring case. For example, profile=ocr keeps a
                // job whose profile is "OCR-Basic", and a job without a profile setting is
                // dropped.
                if (filters.All(f => settings.TryGetValue(f.Key, out var value) && value.IndexOf(f.Value, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    // A repeated job id overwrites the earlier entry.
                    jobs[job.Id] = settings;
                }
            }

            return jobs;
        }

        /// <summary>
        /// The user id wins over the name; an unknown name throws.
        /// </summary>
        public void SetUser(string jobId, int? userId, string userName)
        {
            // Example: userId 7 is used as is even if userName names someone else; only when
            // userId is null is the name looked up.
            var owner = userId ?? _userInformation.Users[userName]?.Id ?? throw new ArgumentException($"No user with user name '{userName}' found.", nameof(userName));
            Wait(_client.Jobs_PatchJobAsync(jobId, new JobUpdateDto { Owner = owner }));
        }

        public string AddJob(Dictionary<string, string> settings)
        {
            var payload = ToPayload(settings);
            // The returned id is the one the service assigns to the created job.
            return Wait(_client.JobTemplates_CreateJobFromTemplateAsync(CreateActivityJobPayloadDto.TemplateId, payload)).Id;
        }

        public void UpdateJobSetting(string jobId, string key, string value)
        {
            // The value is stored as a single attribute value, not split on commas, although
            // ToSettings joins multiple values with commas when reading; null clears the attribute
            // to no values.
            Wait(_client.Jobs_PatchJobAttributesAsync(jobId, new Dictionary<string, IEnumerable<string>> { [key] = value == null ? new string[0] : new[] { value } }));
        }

        public string AddScheduledJob(string schedule, Dictionary<string, string> settings, DateTimeOffset? startAt = null)
        {
            // The scheduled job carries the same converted payload as an immediate job, so its
            // title is the application setting, or the profile when there is none.
            var payload = ToPayload(settings);
            return Wait(_client.ScheduledJobs_CreateScheduledJobAsync(new ScheduledJobCreationDto
            {
                TemplateId = CreateActivityJobPayloadDto.TemplateId,
                Title = payload.Parameters.Description,
                Comment = payload.Parameters.Comment,
                Schedule = schedule,
                StartTime = startAt,
                ConfigurationData = payload
            }));
        }

        /// <summary>
        /// JSON data (a dialog's answer) is passed as it is, any other text as a string.
        /// </summary>
        public void ResumeJob(string jobId, string data)
        {
            // Starts as the raw text so that, if parsing throws, the unparsed string is what gets
            // sent.
            object configuration = data;
            try
            {
                // Null or whitespace-only data resumes with null configuration; valid JSON is sent
                // as a JToken so that it is serialized as structured data rather than as a quoted
                // string.
                configuration = string.IsNullOrWhiteSpace(data) ? null : JToken.Parse(data);
            }
            catch (JsonReaderException)
            {
            }

            // A JsonReaderException skips the assignment above, so text that is not valid JSON
            // reaches the service unchanged.
            Wait(_client.Jobs_ResumeJobAsync(jobId, configuration));
        }

        public void AbortJob(string jobId)
        {
            Wait(_client.Jobs_AbortJobAsync(jobId));
        }

        public void ArchiveJob(string jobId)
        {
            Wait(_client.Jobs_ArchiveJobAsync(jobId));
        }

        public void RemoveScheduledJob(string jobId)
        {
            Wait(_client.ScheduledJobs_DeleteScheduledJobAsync(jobId));
        }

        public void RemoveJob(string jobId)
        {
            Wait(_client.Jobs_DeleteJobAsync(jobId));
        }

        /// <summary>
        /// The records as &lt;auditTrail&gt;&lt;record id date jobId eventCode action userId user&gt;details&lt;/record&gt;...;
        /// a user name is used when no user id is given.
        /// </summary>
        public string GetAuditTrailRecords(string eventCode, string eventText, string jobId, int? userId, string user, DateTimeOffset from, DateTimeOffset to)
        {
            // An explicit userId is never overridden; an unknown user name becomes -1, which keeps
            // the query restricted to that id.
            if (userId == null && !string.IsNullOrEmpty(user))
            {
                userId = _userInformation.Users[user]?.Id ?? -1;
            }

            // As in GetJobs, MinValue and MaxValue mean no date bound.
            var records = Wait(_client.AuditTrail_GetAuditTrailAsync(
                from == DateTimeOffset.MinValue ? (DateTimeOffset?)null : from,
                to == DateTimeOffset.MaxValue ? (DateTimeOffset?)null : to,
                Empty(jobId), null, Empty(eventCode), Empty(eventText), userId));
            // Dates use the round-trip "o" format; details are the text content of each record
            // element, and XElement escapes any markup characters in them.
            return new XElement("auditTrail", records.Select(r => new XElement("record",
                new XAttribute("id", r.Id ?? string.Empty),
                new XAttribute("date", r.DateTime.ToString("o", CultureInfo.InvariantCulture)),
                new XAttribute("jobId", r.JobId ?? string.Empty),
                new XAttribute("eventCode", r.EventCode ?? string.Empty),
                new XAttribute("action", r.Action ?? string.Empty),
                new XAttribute("userId", r.UserId),
                new XAttribute("user", r.User ?? string.Empty),
                r.Details ?? string.Empty))).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Details are the settings the scheduled job was created with.
        /// </summary>
        public IEnumerable<Models.ScheduledJobDto> GetScheduledJobs(bool includeDetails)
        {
            // The ToArray call makes every conversion happen once, here, instead of on each
            // enumeration by the caller.
            return Wait(_client.ScheduledJobs_SearchScheduledJobsAsync(includeDetails: includeDetails)).Select(j => new Models.ScheduledJobDto
            {
                Id = j.Id,
                CronString = j.Schedule,
                StartTime = j.StartTime,
                NextExecutionTime = j.TriggerTime,
                LastExecutionTime = j.LastExecutionTime,
                IsLastExecution = j.IsLastExecution,
                Details = includeDetails ? SettingsOf(j.ConfigurationData) : new Dictionary<string, string>()
            }).ToArray();
        }

        public IEnumerable<Models.JobTemplateDto> GetAllowedTemplates()
        {
            // Categories are copied into an array, and a null category list stays null.
            return Wait(_client.JobTemplates_GetTemplatesAsync()).Select(t => new Models.JobTemplateDto
            {
                Id = t.Id,
                Name = t.Name,
                TechnicalName = t.TechnicalName,
                Description = t.Description,
                Categories = t.Categories?.ToArray(),
                PreviewImage = t.PreviewImage,
                Configurable = t.Configurable,
                IsUserSelectable = t.IsUserSelectable
            }).ToArray();
        }

        public IEnumerable<Models.ReportContextDto> GetReportContextsFromDatabase(string application, string sequence, string jobDescription, string contextIdentifier)
        {
            return Wait(_client.ReportContexts_GetContextsAsync(Empty(application), Empty(sequence), Empty(jobDescription), Empty(contextIdentifier))).Select(c => new Models.ReportContextDto
            {
                JobId = c.JobId,
                TranslationContext = c.TranslationContext,
                TranslationRevision = c.TranslationRevision,
                Application = c.Application,
                Sequence = c.Sequence,
                JobDescription = c.JobDescription,
                ReportDescription = c.ReportDescription,
                BasePath = c.BasePath,
                ReportPath = c.ReportPath,
                Created = c.Created,
                Runtime = c.Runtime,
                Profile = c.Profile,
                UserId = c.UserId,
                ResultOkColor = c.ResultOkColor,
                Severities = c.Severities?.Select(s => new Models.ReportSeverityDto { Level = s.Level, Name = s.Name, Color = s.Color, Count = s.Count }).ToList(),
                Attributes = (c.Attributes ?? new Dictionary<string, ICollection<string>>()).ToDictionary(a => a.Key, a => a.Value?.ToArray() ?? new string[0])
            }).ToArray();
        }

        public void DeleteReportContextFromDatabase(string jobId)
        {
            Wait(_client.ReportContexts_DeleteReportContextAsync(jobId));
        }

        private Dictionary<string, string> ToSettings(JobDto job)
        {
            // Multiple attribute values are joined with ",": an attribute files=[a, b] becomes
            // "a,b".
            var settings = (job.Attributes ?? new Dictionary<string, ICollection<string>>())
                .ToDictionary(a => a.Key, a => string.Join(",", a.Value ?? new string[0]));
            // The reserved keys are assigned after the attributes, so an attribute with a reserved
            // name is overwritten by the job's own field.
            settings[Def.JOB_SETTING_JOBID] = job.Id;
            settings[Def.JOB_SETTING_PARENT_JOBID] = job.ParentId ?? string.Empty;
            settings[Def.JOB_SETTING_TYPE] = job.JobType ?? string.Empty;
            settings[Def.JOB_SETTING_COMMENT] = job.Comment ?? string.Empty;
            // This yields the enum member name, e.g. Open for a pending job, not the Automator's
            // "pending".
            settings[Def.JOB_SETTING_STATUS] = job.Status.ToString();
            settings[Def.JOB_SETTING_USER_ID] = job.Owner.ToString(CultureInfo.InvariantCulture);
            // An owner id with no known user gives an empty name, while _user_id still holds the
            // number.
            settings[Def.JOB_SETTING_USER] = _userInformation.Users[job.Owner]?.Name ?? string.Empty;
            settings[Def.JOB_SETTING_PRIORITY] = job.Priority?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            settings[Def.JOB_SETTING_CREATED] = job.Created.ToString("o", CultureInfo.InvariantCulture);
            settings[Def.JOB_SETTING_STARTED] = job.Started?.ToString("o", CultureInfo.InvariantCulture) ?? string.Empty;
            settings[Def.JOB_SETTING_COMPLETED] = job.Completed?.ToString("o", CultureInfo.InvariantCulture) ?? string.Empty;
            settings[Def.JOB_SETTING_ERROR_COUNT] = job.ErrorCount.ToString(CultureInfo.InvariantCulture);
            settings[Def.JOB_SETTING_WARNINGS_COUNT] = job.WarningCount.ToString(CultureInfo.InvariantCulture);
            settings[Def.JOB_SETTING_PROGRESS] = job.Progress ?? string.Empty;
            // Archived jobs read "True"; others get an empty string rather than "False".
            settings[Def.JOB_SETTING_ARCHIVED] = job.IsArchived ? bool.TrueString : string.Empty;
            settings[Def.JOB_SETTING_SERVICE_INSTANCE] = job.RunnerId ?? string.Empty;
            return settings;
        }

        private CreateActivityJobPayloadDto ToPayload(Dictionary<string, string> settings)
        {
            // Every value is converted first, so both the attributes and the JSON payload carry
            // storage paths instead of local paths.
            var converted = settings.ToDictionary(s => s.Key, s => ToStoragePath(s.Value));
            converted.TryGetValue(Def.JOB_SETTING_JOBID, out var jobId);
            converted.TryGetValue(Def.JOB_SETTING_PRIORITY, out var priority);
            converted.TryGetValue(Def.JOB_SETTING_COMMENT, out var comment);
            // A jobId that is not a GUID gives a null Id, and a priority that is not an invariant
            // integer gives a null Priority.
            converted.TryGetValue("r_parent_job_id", out var parentId);
            converted.TryGetValue(Def.JOB_SETTING_PROFILE, out var profile);
            converted.TryGetValue("application", out var application);
            return new CreateActivityJobPayloadDto
            {
                Parameters = new CreateJobDto
                {
                    Id = Guid.TryParse(jobId, out var id) ? id : (Guid?)null,
                    ParentId = Empty(parentId),
                    JobType = Empty(profile),
                    Description = application ?? profile,
                    Comment = comment,
                    Priority = int.TryParse(priority, NumberStyles.Integer, CultureInfo.InvariantCulture, out var p) ? p : (int?)null,
                    Attributes = converted.Select(s => new JobAttributeDto { Key = s.Key, Values = s.Value == null ? new string[0] : new[] { s.Value } }).ToArray()
                },
                Payload = JsonConvert.SerializeObject(converted)
            };
        }

        /// <summary>
        /// Only non-empty, rooted values without invalid path characters go to the storage service.
        /// For example, a rooted local path to a data file is resolved, while "report.pdf" or "42"
        /// is returned unchanged. Each value that is resolved costs one blocking service call.
        /// </summary>
        private string ToStoragePath(string value)
        {
            if (string.IsNullOrEmpty(value) || value.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || !Path.IsPathRooted(value))
            {
                return value;
            }

            return Wait(_storageServices.GetStorageLocationPathAsync(value)).Path;
        }

        private static Dictionary<string, string> SettingsOf(object configurationData)
        {
            // SelectToken matches property names case-sensitively, so both spellings are tried.
            // When the payload holds the JSON text written by ToPayload, ToString returns that
            // text, which is then read back as a string dictionary.
            var payload = configurationData == null ? null : JToken.FromObject(configurationData).SelectToken("payload") ?? JToken.FromObject(configurationData).SelectToken("Payload");
            return payload == null ? new Dictionary<string, string>() : JsonConvert.DeserializeObject<Dictionary<string, string>>(payload.ToString());
        }

        /// <summary>
        /// Both null and "" become null.
        /// </summary>
        private static string Empty(string value) => string.IsNullOrEmpty(value) ? null : value;

        /// <summary>
        /// Blocks the calling thread; GetResult rethrows the task's own exception instead of
        /// wrapping it in an AggregateException.
        /// </summary>
        private static T Wait<T>(Task<T> task) => task.GetAwaiter().GetResult();

        private static void Wait(Task task) => task.GetAwaiter().GetResult();
    }
}

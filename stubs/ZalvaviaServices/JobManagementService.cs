// Stand-in for the remote job management services.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zalvavia.Api.Security;
using Zalvavia.JobManagementServices.API.Client.v2;
using Zalvavia.JobManagementServices.API.v2;

namespace ZalvaviaServices
{
    /// <summary>
    /// Jobs with their attributes, activity logs and results, job templates, scheduled jobs, findings,
    /// report contexts and the audit trail, seeded from JobManagementServices.json in the data folder.
    /// Changes to jobs are written to the audit trail.
    /// </summary>
    public class JobManagementService : ServiceModule
    {
        public class Data
        {
            public List<JobDto> Jobs { get; set; } = new List<JobDto>();

            public List<JobTemplateDto> Templates { get; set; } = new List<JobTemplateDto>();

            public List<ScheduledJobSearchResultDto> ScheduledJobs { get; set; } = new List<ScheduledJobSearchResultDto>();

            public Dictionary<string, List<ActivityLogEntryDto>> ActivityLogs { get; set; } = new Dictionary<string, List<ActivityLogEntryDto>>();

            public Dictionary<string, Dictionary<string, List<string>>> ActivityResults { get; set; } = new Dictionary<string, Dictionary<string, List<string>>>();

            public List<ReportActivityResultDto> Findings { get; set; } = new List<ReportActivityResultDto>();

            public List<ReportContextDto> ReportContexts { get; set; } = new List<ReportContextDto>();

            public List<JobHistoryEntryDto> AuditTrail { get; set; } = new List<JobHistoryEntryDto>();

            /// <summary>
            /// The configuration data a job was created or resumed with, by job id.
            /// </summary>
            public Dictionary<string, List<JToken>> Configurations { get; set; } = new Dictionary<string, List<JToken>>();
        }

        public JobManagementService(string dataFolder = null) : base("JobManagementServices", JobManagementServicesClient.JsonSettings)
        {
            Store = LoadData<Data>(dataFolder);

            Route("GET", "api/v2/jobs", GetJobs);
            Route("GET", "api/v2/jobs/{jobId}", r => Locked(() => Copy(Job(r), r.QueryBool("includeAttributes") == true)));
            Route("PATCH", "api/v2/jobs/{jobId}", PatchJob);
            Route("DELETE", "api/v2/jobs/{jobId}", r => Locked(() => Delete(r, r["jobId"])));
            Route("POST", "api/v2/jobs/delete", r => Locked(() => Body<string[]>(r).Select(id => Delete(r, id)).ToList()).FirstOrDefault());
            Route("POST", "api/v2/jobs/{jobId}/abort", r => Locked(() => Abort(r, r["jobId"])));
            Route("POST", "api/v2/jobs/abort", r => Locked(() => Body<string[]>(r).Select(id => Abort(r, id)).ToList()).FirstOrDefault());
            Route("GET", "api/v2/jobs/{jobId}/attributes", r => Locked(() => Job(r).Attributes ?? new Dictionary<string, ICollection<string>>()));
            Route("PATCH", "api/v2/jobs/{jobId}/attributes", PatchAttributes);
            Route("POST", "api/v2/jobs/{jobId}/resume", Resume);
            Route("POST", "api/v2/jobs/{jobId}/archive", r => Locked(() => SetArchived(r, true)));
            Route("POST", "api/v2/jobs/{jobId}/unarchive", r => Locked(() => SetArchived(r, false)));
            Route("GET", "api/v2/jobs/{jobId}/activitylog", GetActivityLog);
            Route("GET", "api/v2/jobs/{jobId}/activityresults", r => Locked(() => Store.ActivityResults.TryGetValue(Job(r).Id, out var results) ? results : new Dictionary<string, List<string>>()));

            Route("GET", "api/v2/jobtemplates", r => Locked(() => Store.Templates.Where(t => t.IsUserSelectable || r.QueryBool("includeNonUserSelectable") == true).ToArray()));
            Route("GET", "api/v2/jobtemplates/{templateId}", r => Locked(() => Template(r["templateId"])));
            Route("POST", "api/v2/jobtemplates/{templateId}/jobs", CreateJobFromTemplate);

            Route("GET", "api/v2/scheduledjobs", GetAllScheduledJobs);
            Route("GET", "api/v2/scheduledjobs/search", SearchScheduledJobs);
            Route("GET", "api/v2/scheduledjobs/categories", r => Locked(() => Store.ScheduledJobs.SelectMany(j => j.Categories ?? new string[0]).Distinct().ToArray()));
            Route("POST", "api/v2/scheduledjobs", CreateScheduledJob);
            Route("DELETE", "api/v2/scheduledjobs/{jobId}", r => Locked(() => Store.ScheduledJobs.RemoveAll(j => j.Id == r["jobId"]) == 0 ? throw ServiceException.NotFound("Scheduled job " + r["jobId"]) : (object)null));

            Route("GET", "api/v2/reportcontexts", GetReportContexts);
            Route("DELETE", "api/v2/reportcontexts/{reportContextId}", r => Locked(() => Store.ReportContexts.RemoveAll(c => c.JobId == r["reportContextId"]) == 0 ? throw ServiceException.NotFound("Report context " + r["reportContextId"]) : (object)null));
            Route("GET", "api/v2/findings", GetFindings);
            Route("GET", "api/v2/audittrail", GetAuditTrail);
        }

        public Data Store { get; }

        private T Locked<T>(Func<T> action)
        {
            lock (Store)
            {
                return action();
            }
        }

        private JobDto Job(ServiceRequest r) => Job(r["jobId"]);

        private JobDto Job(string id) => Store.Jobs.FirstOrDefault(j => j.Id == id) ?? throw ServiceException.NotFound("Job " + id);

        private JobTemplateDto Template(string id) => Store.Templates.FirstOrDefault(t => t.Id == id) ?? throw ServiceException.NotFound("Job template " + id);

        private JobDto Copy(JobDto job, bool includeAttributes)
        {
            var copy = JsonConvert.DeserializeObject<JobDto>(JsonConvert.SerializeObject(job, JsonSettings), JsonSettings);
            copy.Attributes = includeAttributes ? copy.Attributes ?? new Dictionary<string, ICollection<string>>() : null;
            return copy;
        }

        private void Audit(ServiceRequest r, string jobId, string action, string details)
        {
            Store.AuditTrail.Add(new JobHistoryEntryDto
            {
                Id = Guid.NewGuid().ToString("N"),
                DateTime = DateTimeOffset.Now,
                JobId = jobId,
                EventCode = "JOB_" + action.ToUpperInvariant(),
                Action = action,
                Details = details,
                UserId = r.UserId,
                User = r.User.Name()
            });
        }

        private object GetJobs(ServiceRequest r)
        {
            if (r.QueryValues("results").Length > 0)
            {
                throw new ServiceException(400, "The results filter is not kept by this service.");
            }

            var statuses = r.QueryValues("status");
            var types = r.QueryValues("types");
            var owners = r.QueryValues("owners");
            var jobIds = r.QueryValues("jobIds");
            var text = r.QueryString("text");
            var templateName = r.QueryString("templateName");
            return Locked(() =>
            {
                IEnumerable<JobDto> jobs = Store.Jobs.Where(j =>
                    (r.QueryDate("dateFrom") == null || j.Created >= r.QueryDate("dateFrom"))
                    && (r.QueryDate("dateTo") == null || j.Created <= r.QueryDate("dateTo"))
                    && (statuses.Length == 0 || statuses.Contains(JsonConvert.SerializeObject(j.Status, JsonSettings).Trim('"')))
                    && (types.Length == 0 || types.Contains(j.JobType))
                    && (owners.Length == 0 || owners.Contains(j.Owner.ToString(CultureInfo.InvariantCulture)))
                    && (jobIds.Length == 0 || jobIds.Contains(j.Id))
                    && (string.IsNullOrEmpty(text) || (j.Description ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 || (j.Comment ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    && (string.IsNullOrEmpty(templateName) || Store.Templates.Any(t => t.Id == j.TemplateId && t.Name == templateName))
                    && (r.QueryBool("isArchived") == null || j.IsArchived == r.QueryBool("isArchived"))
                    && (r.QueryString("runnerId") == null || j.RunnerId == r.QueryString("runnerId"))
                    && (r.QueryBool("hasParent") == null || (j.ParentId != null) == r.QueryBool("hasParent")));
                foreach (var ordering in r.QueryValues("orderings").Reverse())
                {
                    var parts = ordering.Split(' ');
                    Func<JobDto, object> key = j => parts[0] == "description" ? j.Description : parts[0] == "comment" ? j.Comment : parts[0] == "started" ? j.Started
                        : parts[0] == "completed" ? j.Completed : parts[0] == "status" ? (object)j.Status : parts[0] == "jobType" ? j.JobType : parts[0] == "priority" ? j.Priority : (object)j.Created;
                    jobs = parts.Length > 1 && parts[1] == "desc" ? jobs.OrderByDescending(key) : jobs.OrderBy(key);
                }

                var all = jobs.ToList();
                var pageSize = r.QueryInt("pageSize") ?? int.MaxValue;
                var page = all.Skip((r.QueryInt("pageIndex") ?? 0) * Math.Min(pageSize, all.Count)).Take(pageSize);
                return new JobListPageDto { Jobs = page.Select(j => Copy(j, r.QueryBool("includeAttributes") == true)).ToList(), TotalCount = all.Count };
            });
        }

        private object PatchJob(ServiceRequest r)
        {
            var update = Body<JobUpdateDto>(r);
            return Locked(() =>
            {
                var job = Job(r);
                job.Description = update.Description ?? job.Description;
                job.Comment = update.Comment ?? job.Comment;
                job.Owner = update.Owner ?? job.Owner;
                job.Priority = update.Priority ?? job.Priority;
                job.Progress = update.Progress ?? job.Progress;
                Audit(r, job.Id, "update", r.Body);
                return Copy(job, false);
            });
        }

        private object Delete(ServiceRequest r, string id)
        {
            Store.Jobs.Remove(Job(id));
            Audit(r, id, "delete", null);
            return null;
        }

        private object Abort(ServiceRequest r, string id)
        {
            var job = Job(id);
            job.Status = JobStatus.Aborted;
            job.Completed = DateTimeOffset.Now;
            Audit(r, id, "abort", null);
            return null;
        }

        private object SetArchived(ServiceRequest r, bool archived)
        {
            var job = Job(r);
            job.IsArchived = archived;
            job.Status = archived ? JobStatus.Archived : JobStatus.Completed;
            Audit(r, job.Id, archived ? "archive" : "unarchive", null);
            return null;
        }

        /// <summary>
        /// Each key is set to its values; a key given without values is removed.
        /// </summary>
        private object PatchAttributes(ServiceRequest r)
        {
            var attributes = Body<Dictionary<string, List<string>>>(r);
            return Locked(() =>
            {
                var job = Job(r);
                job.Attributes = job.Attributes ?? new Dictionary<string, ICollection<string>>();
                foreach (var attribute in attributes)
                {
                    if (attribute.Value == null || attribute.Value.Count == 0)
                    {
                        job.Attributes.Remove(attribute.Key);
                    }
                    else
                    {
                        job.Attributes[attribute.Key] = attribute.Value;
                    }
                }

                Audit(r, job.Id, "update", r.Body);
                return job.Attributes;
            });
        }

        private object Resume(ServiceRequest r)
        {
            var data = string.IsNullOrEmpty(r.Body) ? JValue.CreateNull() : JToken.Parse(r.Body);
            return Locked<object>(() =>
            {
                var job = Job(r);
                if (job.Status != JobStatus.Suspended)
                {
                    throw new ServiceException(409, $"Job {job.Id} is {job.Status}, not suspended.");
                }

                job.Status = JobStatus.Open;
                Configurations(job.Id).Add(data);
                Audit(r, job.Id, "resume", r.Body);
                return null;
            });
        }

        private List<JToken> Configurations(string jobId)
        {
            if (!Store.Configurations.TryGetValue(jobId, out var list))
            {
                Store.Configurations[jobId] = list = new List<JToken>();
            }

            return list;
        }

        private object GetActivityLog(ServiceRequest r)
        {
            return Locked(() =>
            {
                var log = Store.ActivityLogs.TryGetValue(Job(r).Id, out var entries) ? entries : new List<ActivityLogEntryDto>();
                return log.Skip(r.QueryInt("skip") ?? 0).Take(r.QueryInt("take") ?? int.MaxValue).ToArray();
            });
        }

        /// <summary>
        /// A new job from the template. Configuration data with "parameters" (an activity job request)
        /// gives the job's description, comment, type, owner, priority, parent, attributes and whether it
        /// starts suspended; the job belongs to the calling user unless an owner is given.
        /// </summary>
        private object CreateJobFromTemplate(ServiceRequest r)
        {
            var configuration = string.IsNullOrEmpty(r.Body) ? new JObject() : JToken.Parse(r.Body);
            var request = (configuration as JObject)?["parameters"] != null
                ? configuration.ToObject<CreateActivityJobPayloadDto>(JsonSerializer.Create(JsonSettings)).Parameters
                : new CreateJobDto();
            return Locked(() =>
            {
                var template = Template(r["templateId"]);
                var job = new JobDto
                {
                    Id = (request.Id ?? Guid.NewGuid()).ToString("N"),
                    TemplateId = template.Id,
                    ParentId = request.ParentId,
                    JobType = request.JobType ?? template.TechnicalName,
                    Description = request.Description ?? template.Name,
                    Comment = request.Comment,
                    Owner = request.Owner != 0 ? request.Owner : r.UserId,
                    Priority = request.Priority,
                    Status = request.CreateSuspended ? JobStatus.Suspended : JobStatus.Open,
                    Created = DateTimeOffset.Now,
                    Attributes = (request.Attributes ?? new JobAttributeDto[0]).ToDictionary(a => a.Key, a => (ICollection<string>)(a.Values ?? new string[0]).ToList())
                };
                Store.Jobs.Add(job);
                Configurations(job.Id).Add(configuration);
                Audit(r, job.Id, "create", template.Name);
                return Copy(job, true);
            });
        }

        private IEnumerable<ScheduledJobSearchResultDto> ScheduledJobs(ServiceRequest r)
        {
            var categories = r.QueryValues("categories");
            var text = r.QueryString("searchText");
            return Store.ScheduledJobs.Where(j =>
                (r.QueryDate("from") == null || j.TriggerTime >= r.QueryDate("from"))
                && (r.QueryDate("to") == null || j.TriggerTime <= r.QueryDate("to"))
                && (categories.Length == 0 || (j.Categories ?? new string[0]).Any(categories.Contains))
                && (string.IsNullOrEmpty(text) || (j.Title ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 || (j.Comment ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        private object SearchScheduledJobs(ServiceRequest r) => Locked(() => ScheduledJobs(r).Select(j =>
        {
            var copy = JsonConvert.DeserializeObject<ScheduledJobSearchResultDto>(JsonConvert.SerializeObject(j, JsonSettings), JsonSettings);
            copy.ConfigurationData = r.QueryBool("includeDetails") == true ? copy.ConfigurationData : null;
            return copy;
        }).ToArray());

        /// <summary>
        /// The scheduled jobs by category (a job without category under "").
        /// </summary>
        private object GetAllScheduledJobs(ServiceRequest r) => Locked(() => ScheduledJobs(r)
            .SelectMany(j => (j.Categories == null || j.Categories.Count == 0 ? new[] { string.Empty } : j.Categories.ToArray()).Select(c => (Category: c, Job: j)))
            .GroupBy(x => x.Category)
            .ToDictionary(g => g.Key, g => g.Select(x => new ScheduledJobDto
            {
                Id = x.Job.Id,
                CronString = x.Job.Schedule,
                StartTime = x.Job.StartTime,
                NextExecutionTime = x.Job.TriggerTime,
                LastExecutionTime = x.Job.LastExecutionTime,
                IsLastExecution = x.Job.IsLastExecution,
                Details = new Dictionary<string, string> { ["title"] = x.Job.Title, ["comment"] = x.Job.Comment, ["user"] = x.Job.AssignedUser }
            }).ToList()));

        private object CreateScheduledJob(ServiceRequest r)
        {
            var request = Body<ScheduledJobCreationDto>(r);
            return Locked(() =>
            {
                if (request.TemplateId != null)
                {
                    Template(request.TemplateId);
                }

                var start = request.StartTime ?? DateTimeOffset.Now;
                var job = new ScheduledJobSearchResultDto
                {
                    Id = Guid.NewGuid().ToString("N"),
                    Title = request.Title,
                    Categories = request.Categories?.ToList() ?? new List<string>(),
                    Schedule = request.Schedule,
                    ScheduleDescription = request.Schedule,
                    IsRecurring = !string.Equals(request.Schedule, "Once", StringComparison.OrdinalIgnoreCase),
                    IsEditable = true,
                    IsActive = true,
                    StartTime = start,
                    TriggerTime = start,
                    Comment = request.Comment,
                    ConfigurationData = request.ConfigurationData,
                    User = r.User.Name(),
                    AssignedUser = r.User.Name()
                };
                Store.ScheduledJobs.Add(job);
                return job.Id;
            });
        }

        private object GetReportContexts(ServiceRequest r) => Locked(() => Store.ReportContexts.Where(c =>
            Matches(c.Application, r.QueryString("application"), true)
            && Matches(c.Sequence, r.QueryString("sequence"), true)
            && Matches(c.JobDescription, r.QueryString("jobDescription"), true)
            && Matches(c.TranslationContext, r.QueryString("context"), true)).ToArray());

        /// <summary>
        /// Findings of a job, or of the jobs whose report context is for the application/sequence; the
        /// activity name and path match the start of the finding's name and path.
        /// </summary>
        private object GetFindings(ServiceRequest r) => Locked(() =>
        {
            var application = r.QueryString("application");
            var sequence = r.QueryString("sequence");
            var jobIds = application == null && sequence == null
                ? null
                : new HashSet<string>(Store.ReportContexts.Where(c => Matches(c.Application, application, true) && Matches(c.Sequence, sequence, true)).Select(c => c.JobId));
            return Store.Findings.Where(f =>
                (r.QueryString("jobId") == null || f.JobId == r.QueryString("jobId"))
                && (jobIds == null || jobIds.Contains(f.JobId))
                && (r.QueryString("activityName") == null || (f.FindingName ?? string.Empty).StartsWith(r.QueryString("activityName"), StringComparison.OrdinalIgnoreCase))
                && (r.QueryString("activityPath") == null || (f.FindingPath ?? string.Empty).StartsWith(r.QueryString("activityPath"), StringComparison.OrdinalIgnoreCase))).ToArray();
        });

        private object GetAuditTrail(ServiceRequest r) => Locked(() => Store.AuditTrail.Where(e =>
            (r.QueryDate("dateFrom") == null || e.DateTime >= r.QueryDate("dateFrom"))
            && (r.QueryDate("dateTo") == null || e.DateTime <= r.QueryDate("dateTo"))
            && (r.QueryString("jobId") == null || e.JobId == r.QueryString("jobId"))
            && (r.QueryString("action") == null || e.Action == r.QueryString("action"))
            && (r.QueryString("eventCode") == null || e.EventCode == r.QueryString("eventCode"))
            && (r.QueryString("text") == null || (e.Details ?? string.Empty).IndexOf(r.QueryString("text"), StringComparison.OrdinalIgnoreCase) >= 0)
            && (r.QueryInt("userId") == null || e.UserId == r.QueryInt("userId"))).ToArray());
    }
}

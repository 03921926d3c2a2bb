using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Connector.Tests;
using Xunit;
using ZALVAVIA.Automator;
using Zalvavia.JobManagementServices.API.Client.v2;
using Zalvavia.JobManagementServices.API.v2;
using ZalvaviaServices;
using static Enterprise.Tests.EngineTestHost;

// The engine keeps static state (configuration, the connector of FoundationClientHelper): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Enterprise.Tests
{
    /// <summary>
    /// 052's job control actions, run from profiles through the engine against the stand-in services of
    /// ConnectorFixture, reached as the program reaches them: FoundationClientHelper, 003's Connector, the 22.2
    /// connector (004) and its job management client.
    /// </summary>
    [Collection("connector")]
    public class JobActionsTests
    {
        /// <summary>
        /// Action ids as their exports declare them; Act looks up each one to get its parameter
        /// list.
        /// </summary>
        private const string StartJob = "{420E82EF-382F-4CAB-A1ED-CCF10F18C033}";
        private const string GetSetting = "{2192E9BB-07BD-4277-AA94-77B1165AE5A7}";
        private const string UpdateSetting = "{7AB8727E-FDB2-427F-BA37-14B2DD5301A5}";
        private const string SetComment = "{3C4C600C-2C95-4879-A404-D88CFAB129B5}";
        private const string SetUser = "{044141F3-1A8D-426E-8313-D7C658F42C8D}";
        private const string UpdateProgress = "{46EEA4EC-81F9-4D46-961F-F1FD81436F17}";
        private const string GetProgress = "{EF2B33D5-61AA-4448-A65E-61F506DF9D3C}";
        private const string Results = "{C49B28E8-1382-478A-A22E-6BF579E5B28E}";
        private const string Resume = "{A1808278-E1FC-4453-8A2E-3FC9812E0D61}";
        private const string Abort = "{31BD87D4-2A04-4784-98A8-C8BF746CC690}";
        private const string Archive = "{EE1CAAF8-AE05-45EE-82E8-460BDC8BDE3D}";
        private const string Remove = "{D826A926-63A1-4BA3-87CE-95299EC6E6D3}";
        private const string DeleteRemoved = "{614D677D-DF76-42EE-ACDA-F25984618ED4}";
        private const string Search = "{2FEB1855-44A6-4A41-B98A-E00E8C1BF26E}";
        private const string AuditTrail = "{6B80341A-B244-4D3A-A965-32A6CAE49430}";
        private const string Schedules = "{F9D1B273-2D03-4769-A4D4-6C6D991A5D5F}";
        private const string Templates = "{60DE0FE1-B63D-448D-967C-460908FB4286}";
        private const string SetOtherVariable = "{24929783-9CE0-4784-AB80-7C3636FFCF0B}";
        private const string GetOtherVariable = "{6810F3DE-E18E-42E1-90EB-104ED4CD0F45}";

        private readonly ConnectorFixture _f;

        public JobActionsTests(ConnectorFixture fixture)
        {
            _f = fixture;
            // Runs for each test, but only files not yet present are copied, so later
            // constructions copy nothing.
            CopyConnectorBesideGlobals();
        }

        /// <summary>
        /// FoundationClientHelper (002) loads the connector from WorkflowExtensions\docuBridge beside its own
        /// assembly, as in out/; here 002 is a shadow copy (without shadow copies Mono would give the test
        /// domain the test host's older Newtonsoft.Json), so the built connector folder is copied beside it.
        /// </summary>
        internal static void CopyConnectorBesideGlobals()
        {
            var from = Path.Combine(OutDir, "WorkflowExtensions", "docuBridge");
            var to = Path.Combine(Path.GetDirectoryName(typeof(ZALVAVIA.Automator.Globals.FoundationClientHelper).Assembly.Location), "WorkflowExtensions", "docuBridge");
            // Walks all subfolders. Each target keeps its path relative to the source, e.g.
            // docuBridge/lib/x.dll goes to lib/x.dll under the destination folder.
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                // Cutting from.Length keeps the leading separator of the rest, so plain
                // concatenation gives a full path.
                var target = to + file.Substring(from.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // A file already at the target is never overwritten.
                if (!File.Exists(target))
                    File.Copy(file, target);
            }
        }

        /// <summary>
        /// Single throws unless the host has exactly one JobManagementService module.
        /// </summary>
        private JobManagementService.Data Jobs => _f.Host.Modules.OfType<JobManagementService>().Single().Store;

        /// <summary>
        /// Jobs added to the stand-in (with the activity job template new jobs are made from); the profile
        /// runs as a job of bob's, not started through REST (r_job_id, r_user_id, r_user_name, r_rest_request_url,
        /// as the job runner sets them).
        /// </summary>
        private EngineContainer Run(string rules, string jobId, params JobDto[] jobs)
        {
            lock (Jobs)
            {
                // The store outlives one test, so the two templates are added only on the first
                // Run. The Validate template goes in with the activity template.
                if (Jobs.Templates.All(t => t.Id != CreateActivityJobPayloadDto.TemplateId))
                {
                    Jobs.Templates.Add(new JobTemplateDto { Id = CreateActivityJobPayloadDto.TemplateId, Name = "Activity job", TechnicalName = "activity" });
                    Jobs.Templates.Add(new JobTemplateDto { Id = "validate", Name = "Validate", TechnicalName = "validate", IsUserSelectable = true });
                }

                // The test's jobs are in the store before the engine starts, so the first rule
                // already finds them.
                Jobs.Jobs.AddRange(jobs);
            }

            var engine = StartWithProfile(Profile(rules));
            // These are set between StartWithProfile and RunProfile, so every rule sees the job
            // runner's values. User id 6 matches the Owner that Job gives.
            engine.RuntimeData.Set("r_job_id", jobId);
            engine.RuntimeData.Set("r_user_id", "6");
            engine.RuntimeData.Set("r_user_name", "bob");
            // Left empty, as for a profile that was not started through REST.
            engine.RuntimeData.Set("r_rest_request_url", "");
            engine.RunProfile();
            return engine;
        }

        /// <summary>
        /// Every test job belongs to user 6, the running user, and is made from the Validate
        /// template.
        /// </summary>
        private static JobDto Job(string id, JobStatus status) => new JobDto { Id = id, TemplateId = "validate", Status = status, Owner = 6, Created = DateTimeOffset.Now };

        /// <summary>
        /// Loads the extension assembly once, on first use. It collects the export attribute data
        /// of all public methods without creating the attribute objects.
        /// </summary>
        private static readonly Lazy<CustomAttributeData[]> Exports = new Lazy<CustomAttributeData[]>(() =>
            Assembly.LoadFrom(Path.Combine(OutDir, "WorkflowExtensions", "WorkflowExtension_JobHandling.dll")).GetTypes().SelectMany(t => t.GetMethods())
                .SelectMany(CustomAttributeData.GetCustomAttributes).Where(a => a.AttributeType.Name == "WorkflowExtensionExportAttribute").ToArray());

        /// <summary>
        /// A rule calling the action with each parameter its export declares, empty unless given (name, value
        /// pairs), as the profile editor lists them.
        /// </summary>
        private static string Act(string guid, string actionId, params string[] given)
        {
            // Reads one named argument of an export attribute, such as its Id or its
            // comma-separated Parameters.
            string Named(CustomAttributeData a, string name) => (string)a.NamedArguments.Single(n => n.MemberName == name).TypedValue.Value;
            // Single throws when no export, or more than one, has this id. Every declared
            // parameter starts out empty.
            var values = Named(Exports.Value.Single(a => Named(a, "Id") == actionId), "Parameters").Split(',').ToDictionary(n => n, n => "");
            // The given items are name, value pairs. A trailing name without a value is skipped,
            // and a name the export does not declare is still added.
            for (var i = 0; i + 1 < given.Length; i += 2)
                values[given[i]] = given[i + 1];
            // Flattened back to name, value, name, value, as Rule takes them.
            return Rule(guid, actionId, values.SelectMany(v => new[] { v.Key, v.Value }).ToArray());
        }

        /// <summary>
        /// A variable that is not set reads as null and so becomes an empty string.
        /// </summary>
        private static string Var(EngineContainer engine, string name) => Convert.ToString(engine.RuntimeData.Get<object>(name, null));

        [Fact]
        public void StartJob_ThenItsSettingsCommentUserAndProgress_AndAnotherJobsResults()
        {
            var current = Job("run-1", JobStatus.Executing);
            // The running job's _report_pool attribute, which the test expects the started job to
            // inherit.
            current.Attributes = new Dictionary<string, ICollection<string>> { ["_report_pool"] = new[] { "reports" } };
            var done = Job("done-1", JobStatus.Completed);
            Jobs.ActivityResults["done-1"] = new Dictionary<string, List<string>> { ["verdict"] = new List<string> { "failed", "late" }, ["pages"] = new List<string> { "12" } };

            // Later rules give {{r_new}}, which is replaced by the id S1 saved, so S2 to S5 act on
            // the new job.
            var engine = Run(
                Act("S1", StartJob, "job__profile", "Validate", "job__name_or_application_path", " app-9 ", "job_comment", "first", "job_application_folder_relative", "", "p_report_title", "Weekly",
                    "var_save_jobid_to", "r_new", "var_save_success_to", "r_started") +
                Act("S2", GetSetting, "job_id", "{{r_new}}", "key", "application", "save_to", "r_app") +
                Act("S3", UpdateSetting, "job_id", "{{r_new}}", "key", "stage", "value", "review", "save_success_to", "r_updated") +
                Act("S4", SetComment, "job_id", "{{r_new}}", "text", ", second", "is_append", "true", "save_success_to", "r_commented") +
                Act("S5", SetUser, "job_id", "{{r_new}}", "user_name", "alice", "save_success_to", "r_user_set") +
                Act("S6", UpdateProgress, "progress_message", "step 2", "save_success_to", "r_progressed") +
                Act("S7", GetProgress, "job_id", "", "save_to", "r_progress") +
                Act("S8", Results, "job_id", "done-1", "save_result_to", "r_results", "save_success_to", "r_got_results"),
                "run-1", current, done);

            var id = Var(engine, "r_new");
            // Single also proves that exactly one job has the new id.
            var created = Jobs.Jobs.Single(j => j.Id == id);
            // S2 reads back app-9, without the spaces given to S1.
            Assert.Equal(("true", "app-9", "true", "true", "true"), (Var(engine, "r_started"), Var(engine, "r_app"), Var(engine, "r_updated"), Var(engine, "r_commented"), Var(engine, "r_user_set")));
            // The parent is the running job. The comment is "first" with S4's text appended, and
            // the owner is 5 once S5 has set the user.
            Assert.Equal(("run-1", "first, second", 5, "reports", "review"), (created.ParentId, created.Comment, created.Owner, created.Attributes["_report_pool"].Single(), created.Attributes["stage"].Single()));
            // p_report_title is passed into the new job's attributes, while r_keep_raw_xml_reports
            // must not be added.
            Assert.Equal(("Weekly", false), (created.Attributes["p_report_title"].Single(), created.Attributes.ContainsKey("r_keep_raw_xml_reports")));
            // The progress text as S7 reads it, with S6's message in the second field.
            Assert.Equal(("true", "-1.00 %;step 2;100;111"), (Var(engine, "r_progressed"), Var(engine, "r_progress")));
            // Only the verdict entry of done-1's results is expected, its values joined by commas.
            Assert.Equal(("true", "verdict=failed,late"), (Var(engine, "r_got_results"), Var(engine, "r_results")));
        }
    
        [Fact]
        public void ResumeAbortArchiveRemove_AndAnUnknownJobGivesItsFinding()
        {
            // Each job starts in the status its action works on: wait-1 suspended, open-1 open,
            // done-2 completed.
            var engine = Run(
                Act("C1", Resume, "job_id", "wait-1", "data", "{\"answer\": \"yes\"}", "save_success_to", "r_resumed") +
                Act("C2", Abort, "job_id", "open-1", "save_success_to", "r_aborted") +
                Act("C3", Archive, "job_id", "done-2", "save_success_to", "r_archived") +
                Act("C4", Remove, "job_id", "old-1", "save_success_to", "r_removed") +
                Act("C5", DeleteRemoved, "job_id", "old-2", "save_success_to", "r_deleted") +
                Act("C6", Abort, "job_id", "no-such-job", "report_finding", "true", "save_success_to", "r_unknown"),
                "run-2", Job("run-2", JobStatus.Executing), Job("wait-1", JobStatus.Suspended), Job("open-1", JobStatus.Open), Job("done-2", JobStatus.Completed),
                Job("old-1", JobStatus.Completed), Job("old-2", JobStatus.Aborted));

            // Single also fails here if a job is in the store twice.
            JobStatus Status(string id) => Jobs.Jobs.Single(j => j.Id == id).Status;
            Assert.Equal(("true", "true", "true", "true", "true"), (Var(engine, "r_resumed"), Var(engine, "r_aborted"), Var(engine, "r_archived"), Var(engine, "r_removed"), Var(engine, "r_deleted")));
            // Resume reopens wait-1 and stores its data as the last configuration entry, where
            // answer reads yes.
            Assert.Equal((JobStatus.Open, "yes", JobStatus.Aborted, JobStatus.Archived), (Status("wait-1"), (string)Jobs.Configurations["wait-1"].Last()["answer"], Status("open-1"), Status("done-2")));
            // Both Remove and DeleteRemoved take their job out of the store.
            Assert.DoesNotContain(Jobs.Jobs, j => j.Id == "old-1" || j.Id == "old-2");

            // The run's reporting is a FindingsReport, so C6's findings can be read directly.
            var finding = ((FindingsReport)engine.RuntimeData.Reporting).Findings("C6").Single();
            Assert.Equal("false", Var(engine, "r_unknown"));
            Assert.Contains("Could not abort job no-such-job", finding.Text);
            Assert.Contains("404", finding.Text);
        }

        [Fact]
        public void SearchJob_ByTextAndStatus_SortedWithDetailsAndLog()
        {
            var first = Job("s-1", JobStatus.Completed);
            var second = Job("s-2", JobStatus.Suspended);
            var third = Job("s-3", JobStatus.Aborted);
            foreach (var job in new[] { first, second, third })
                job.Description = "weekly " + job.Id;
            Jobs.ActivityLogs["s-1"] = new List<ActivityLogEntryDto> { new ActivityLogEntryDto { ActivityId = "a1", Level = ActivityLogLevelDto.Info, Message = "started" } };

            // Completed,Suspended keeps s-1 and s-2, and sorting by _jobid descending puts s-2
            // first.
            var engine = Run(
                Act("Q1", Search, "job_description_comment", "weekly", "job_status", "Completed,Suspended", "sort_by", "_jobid", "sort_mode", "desc", "log_included", "true",
                    "save_jobids_to_var", "r_ids", "save_job_count_to_var", "r_count", "save_details_to_var", "r_details", "save_success_to", "r_found"),
                "run-3", Job("run-3", JobStatus.Executing), first, second, third);

            // r_details holds the name of the variable with the XML, r_details_.
            Assert.Equal(("true", "s-2,s-1", "2", "r_details_"), (Var(engine, "r_found"), Var(engine, "r_ids"), Var(engine, "r_count"), Var(engine, "r_details")));
            var details = new System.Xml.XmlDocument();
            details.LoadXml(Var(engine, "r_details_"));
            Assert.Equal("Suspended", details.SelectSingleNode("/jobs/job[@id='s-2']/setting[@name='_status']").InnerText);
            // The log entry of s-1 is included because log_included is true.
            Assert.Equal("started", details.SelectSingleNode("/jobs/job[@id='s-1']/LogMessage").InnerText);
        }

        [Fact]
        public void ScheduledJob_ListedAndRemoved_TemplatesOfAUser_AndTheAuditTrailOfAJob()
        {
            // With job_schedule and job_start_at, T1 is expected to create a scheduled job, not a
            // started one. T3 then removes it through {{r_scheduled}}.
            var engine = Run(
                Act("T1", StartJob, "job__profile", "Nightly", "job__name_or_application_path", "app-7", "job_application_folder_relative", "", "job_schedule", "Daily", "job_start_at", "2030-01-02T03:04:05",
                    "var_save_jobid_to", "r_scheduled", "var_save_success_to", "r_planned") +
                Act("T2", Schedules, "include_job_settings", "true", "save_details_to_var", "r_schedules") +
                Act("T3", Remove, "job_id", "{{r_scheduled}}", "job_is_scheduled", "true", "save_success_to", "r_unscheduled") +
                Act("T4", Templates, "user_name", "alice", "save_result_to", "r_templates") +
                Act("T5", SetComment, "job_id", "audit-1", "text", "checked") +
                Act("T6", AuditTrail, "job_id", "audit-1", "save_details_to_var", "r_audit"),
                "run-4", Job("run-4", JobStatus.Executing), Job("audit-1", JobStatus.Completed));

            var id = Var(engine, "r_scheduled");
            var schedule = new System.Xml.XmlDocument();
            schedule.LoadXml(Var(engine, "r_schedules"));
            Assert.Equal("true", Var(engine, "r_planned"));
            // The schedule keeps the schedule text, the profile and the running user's name as
            // creator.
            Assert.Equal(("Daily", "Nightly", "bob"), (schedule.SelectSingleNode("/schedules/schedule[@id='" + id + "']/setting[@name='CronString']").InnerText,
                schedule.SelectSingleNode("/schedules/schedule[@id='" + id + "']/setting[@name='profile']").InnerText, schedule.SelectSingleNode("/schedules/schedule[@id='" + id + "']/setting[@name='r_ticket_created_by']").InnerText));
            Assert.Equal("True", Var(engine, "r_unscheduled"));
            // After T3 the scheduled job is gone from the store.
            Assert.DoesNotContain(Jobs.ScheduledJobs, j => j.Id == id);

            var templates = new System.Xml.XmlDocument();
            // r_templates holds a variable name, and the second lookup reads the XML from it.
            templates.LoadXml(Var(engine, Var(engine, "r_templates")));
            // Only Validate is user selectable, and it is the only template expected for the user;
            // the activity template is not listed.
            Assert.Equal(new[] { "Validate" }, templates.SelectNodes("/jobTemplates/jobTemplate/name").Cast<System.Xml.XmlNode>().Select(n => n.InnerText));

            var audit = new System.Xml.XmlDocument();
            audit.LoadXml(Var(engine, "r_audit"));
            var record = audit.SelectSingleNode("/auditTrail/record[@jobId='audit-1']");
            // T5's comment change is recorded as a job update that carries the comment text.
            Assert.Equal(("JOB_UPDATE", "update"), (record.Attributes["eventCode"].Value, record.Attributes["action"].Value));
            Assert.Contains("checked", record.InnerText);
        }

        [Fact]
        public void ScheduledJob_OfAWorkflowThatIsNoJob_RunsAsTheGivenUserId()
        {
            // An empty job id and no jobs, so the profile runs outside any job and
            // job_run_as_user_id supplies the user.
            var engine = Run(
                Act("T1", StartJob, "job__profile", "Nightly", "job__name_or_application_path", "app-8", "job_application_folder_relative", "", "job_run_as_user_id", "6", "job_start_at", "2030-01-02T03:04:05",
                    "var_save_jobid_to", "r_scheduled", "var_save_success_to", "r_planned", "var_save_error_to", "r_plan_error") +
                Act("T2", Remove, "job_id", "{{r_scheduled}}", "job_is_scheduled", "true", "save_success_to", "r_unscheduled"),
                "");

            Assert.Equal("", Var(engine, "r_plan_error"));
            Assert.Equal("true", Var(engine, "r_planned"));
            Assert.NotEmpty(Var(engine, "r_scheduled"));
            Assert.Equal("True", Var(engine, "r_unscheduled"));
        }

        [Fact]
        public void VariablesOfAnotherJob_SetAndReadThroughItsEngineListener()
        {
            // A second engine, not run, whose listener id is passed as job_id to both actions.
            var other = Start();
            other.RuntimeData.Set("r_stage", "review");
            var otherId = other.RuntimeData.Get<string>("r_engine_listener_id");

            var engine = Run(
                Act("V1", SetOtherVariable, "job_id", otherId, "variable_name", "r_answer", "value", "42", "save_success_to", "r_set") +
                Act("V2", GetOtherVariable, "job_id", otherId, "variable_name", "r_stage", "save_value_to", "r_other_stage", "save_success_to", "r_got"),
                "run-5", Job("run-5", JobStatus.Executing));

            // V1's value is read back from the other engine itself.
            Assert.Equal(("true", "42"), (Var(engine, "r_set"), Var(other, "r_answer")));
            Assert.Equal(("true", "review"), (Var(engine, "r_got"), Var(engine, "r_other_stage")));
        }
    }
}

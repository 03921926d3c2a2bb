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
        private const string StartJob = "{420E82EF-382F-4CAB-A1ED-CCF10F18C033}";
        private const string GetSetting = "{2192E9BB-07BD-4277-AA94-77B1165AE5A7}";
        private const string UpdateSetting = "{7AB8727E-FDB2-427F-BA37-14B2DD5301A5}";
        private const string SetComment = "{3C4C600C-2C95-4879-A404-D88CFAB129B5}";
        private const string SetUser = "{044141F3-1A8D-426E-8313-D7C658F42C8D}";
        private const string UpdateProgress = "{46EEA4EC-81F9-4D46-961F-F1FD81436F17}";
        private const string GetProgress = "{EF2B33D5-61AA-4448-A65E-61F506DF9D3C}";
        private const string Results = "{C49B28E8-1382-478A-A22E-6BF579E5B28E}";

        private readonly ConnectorFixture _f;

        public JobActionsTests(ConnectorFixture fixture)
        {
            _f = fixture;
        }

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
                if (Jobs.Templates.All(t => t.Id != CreateActivityJobPayloadDto.TemplateId))
                {
                    Jobs.Templates.Add(new JobTemplateDto { Id = CreateActivityJobPayloadDto.TemplateId, Name = "Activity job", TechnicalName = "activity" });
                    Jobs.Templates.Add(new JobTemplateDto { Id = "validate", Name = "Validate", TechnicalName = "validate", IsUserSelectable = true });
                }

                Jobs.Jobs.AddRange(jobs);
            }

            var engine = StartWithProfile(Profile(rules));
            engine.RuntimeData.Set("r_job_id", jobId);
            engine.RuntimeData.Set("r_user_id", "6");
            engine.RuntimeData.Set("r_user_name", "bob");
            engine.RuntimeData.Set("r_rest_request_url", "");
            engine.RunProfile();
            return engine;
        }

        private static JobDto Job(string id, JobStatus status) => new JobDto { Id = id, TemplateId = "validate", Status = status, Owner = 6, Created = DateTimeOffset.Now };

        private static readonly Lazy<CustomAttributeData[]> Exports = new Lazy<CustomAttributeData[]>(() =>
            Assembly.LoadFrom(Path.Combine(OutDir, "WorkflowExtensions", "WorkflowExtension_JobHandling.dll")).GetTypes().SelectMany(t => t.GetMethods())
                .SelectMany(CustomAttributeData.GetCustomAttributes).Where(a => a.AttributeType.Name == "WorkflowExtensionExportAttribute").ToArray());

        /// <summary>
        /// A rule calling the action with each parameter its export declares, empty unless given (name, value
        /// pairs), as the profile editor lists them.
        /// </summary>
        private static string Act(string guid, string actionId, params string[] given)
        {
            string Named(CustomAttributeData a, string name) => (string)a.NamedArguments.Single(n => n.MemberName == name).TypedValue.Value;
            var values = Named(Exports.Value.Single(a => Named(a, "Id") == actionId), "Parameters").Split(',').ToDictionary(n => n, n => "");
            for (var i = 0; i + 1 < given.Length; i += 2)
                values[given[i]] = given[i + 1];
            return Rule(guid, actionId, values.SelectMany(v => new[] { v.Key, v.Value }).ToArray());
        }

        private static string Var(EngineContainer engine, string name) => Convert.ToString(engine.RuntimeData.Get<object>(name, null));

        [Fact]
        public void StartJob_ThenItsSettingsCommentUserAndProgress_AndAnotherJobsResults()
        {
            var current = Job("run-1", JobStatus.Executing);
            current.Attributes = new Dictionary<string, ICollection<string>> { ["_report_pool"] = new[] { "reports" } };
            var done = Job("done-1", JobStatus.Completed);
            Jobs.ActivityResults["done-1"] = new Dictionary<string, List<string>> { ["verdict"] = new List<string> { "failed", "late" }, ["pages"] = new List<string> { "12" } };

            var engine = Run(
                Act("S1", StartJob, "job__profile", "Validate", "job__name_or_application_path", " app-9 ", "job_comment", "first", "job_application_folder_relative", "", "var_save_jobid_to", "r_new", "var_save_success_to", "r_started") +
                Act("S2", GetSetting, "job_id", "{{r_new}}", "key", "application", "save_to", "r_app") +
                Act("S3", UpdateSetting, "job_id", "{{r_new}}", "key", "stage", "value", "review", "save_success_to", "r_updated") +
                Act("S4", SetComment, "job_id", "{{r_new}}", "text", ", second", "is_append", "true", "save_success_to", "r_commented") +
                Act("S5", SetUser, "job_id", "{{r_new}}", "user_name", "alice", "save_success_to", "r_user_set") +
                Act("S6", UpdateProgress, "progress_message", "step 2", "save_success_to", "r_progressed") +
                Act("S7", GetProgress, "job_id", "", "save_to", "r_progress") +
                Act("S8", Results, "job_id", "done-1", "save_result_to", "r_results", "save_success_to", "r_got_results"),
                "run-1", current, done);

            var id = Var(engine, "r_new");
            var created = Jobs.Jobs.Single(j => j.Id == id);
            Assert.Equal(("true", "app-9", "true", "true", "true"), (Var(engine, "r_started"), Var(engine, "r_app"), Var(engine, "r_updated"), Var(engine, "r_commented"), Var(engine, "r_user_set")));
            Assert.Equal(("run-1", "first, second", 5, "reports", "review"), (created.ParentId, created.Comment, created.Owner, created.Attributes["_report_pool"].Single(), created.Attributes["stage"].Single()));
            Assert.Equal(("true", "-1.00 %;step 2;100;111"), (Var(engine, "r_progressed"), Var(engine, "r_progress")));
            Assert.Equal(("true", "verdict=failed,late"), (Var(engine, "r_got_results"), Var(engine, "r_results")));
        }
    }
}

/*
 * Calls the generated clients of three services against the shared ServicesFixture. The core calls
 * cover users, groups, modules, licence and settings. The submission repository test reads an
 * application and its sequences. The job management test takes a job from template creation
 * through patch, resume, abort, archive and delete, then checks the audit trail, scheduled jobs,
 * report contexts and findings. A client built with a user id acts as that user, and
 * Users_GetAsync(5) shows that user 5 is alice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;
using Zalvavia.CoreServices.API.v5;
using Zalvavia.JobManagementServices.API.Client.v2;
using Zalvavia.JobManagementServices.API.v2;
using Zalvavia.SubmissionRepository.API.Client.v3;

namespace Api.Tests
{
    /// <summary>
    /// The calls the docuBridge connector (004) and the job handling actions (052, through 004's wrapper)
    /// make, against the stand-in services, with clients from the system client factory.
    /// </summary>
    [Collection("services")]
    public class ClientTests
    {
        /// <summary>
        /// The fixture belongs to the "services" collection, so every test here works on the same
        /// services and the same data.
        /// </summary>
        private readonly ServicesFixture _services;

        public ClientTests(ServicesFixture services)
        {
            _services = services;
        }

        [Fact]
        public async Task CoreServices_UsersGroupsModulesLicenceTranslationsAndSettings()
        {
            var system = new CoreServicesClient(_services.Client("CoreServices"));
            // Calls through alice's client read her own settings without an id, while the system
            // client passes the user id explicitly.
            var alice = new CoreServicesClient(_services.Client("CoreServices", 5));

            Assert.Equal(new[] { "Automator" }, await system.Translations_GetResourceNamesAsync());
            Assert.Equal("de", (await alice.UserUiSettings_GetAsync()).UiLanguage);
            Assert.Equal("en", (await system.UserUiSettings_GetAsync(6)).UiLanguage);

            var user = await system.Users_GetAsync(5);
            Assert.Equal(("alice", "RA", "Reviewers", "Publisher", "RUN", "Basel"),
                (user.Name, user.Department, user.Groups.Single().Name, user.Roles.Single().Name, user.FunctionKeys.Single().FunctionCode, user.Attributes.Single().Value));
            // An unknown user id makes the client throw HttpRequestException instead of returning
            // null.
            await Assert.ThrowsAsync<HttpRequestException>(() => system.Users_GetAsync(99));
            // Only the Wildcard search mode treats "al*" as a pattern. The call below uses the
            // default mode and finds nothing for the same text.
            Assert.Equal(new[] { "albert", "alice" }, (await system.Users_GetAllAsync("al*", null, null, null, null, null, null, null, UsmSearchModeDto.Wildcard)).Select(u => u.Name).OrderBy(n => n));
            Assert.Empty(await system.Users_GetAllAsync("al*"));

            Assert.Equal("review", (await system.Groups_GetAsync(10, false)).Attributes.Single().Value);
            Assert.Equal("22.2", (await system.ModuleInfo_GetModulesAsync()).Single().Version);
            await Assert.ThrowsAsync<HttpRequestException>(() => system.LicenseInfo_GetAsync());

            // Put stores two keys and Delete removes Zoom, which leaves only Layout. The system
            // client can read these settings by passing 5, but without a user id it gets an empty
            // result.
            await alice.UserSettings_PutAsync("Automator", new Dictionary<string, string> { ["Layout"] = "wide", ["Zoom"] = "2" });
            await alice.UserSettings_DeleteAsync("Automator", "Zoom");
            Assert.Equal("wide", (await system.UserSettings_GetAsync("Automator", null, 5))["Layout"]);
            Assert.Equal(new[] { "Layout" }, (await alice.UserSettings_GetAsync("Automator")).Keys);
            Assert.Empty(await system.UserSettings_GetAsync("Automator"));
        }

        [Fact]
        public async Task SubmissionRepository_ApplicationAndItsSequences()
        {
            var client = new SubmissionRepositoryClient(_services.Client("SubmissionRepositoryService"));

            // The applicationNs filter APP-1 matches exactly one application, and its id, a1, is
            // then used to list the sequences.
            var application = (await client.Application_GetAsync(applicationNs: "APP-1")).Applications.Single();
            var sequences = (await client.Application_GetSequencesAsync(application.Id)).Sequences.OrderBy(s => s.Folder).ToArray();

            Assert.Equal("a1", application.Id);
            // Sorting by folder fixes the indexes. Folder 0000 is the master and has a succeeded
            // IMPORT action, while 0001 has no IMPORT entry.
            Assert.Equal(new[] { "0000", "0001" }, sequences.Select(s => s.Folder));
            Assert.True(sequences[0].IsMaster);
            Assert.Equal("grouped", sequences[1].ParentLocation);
            Assert.Equal(ActionStateDto.Succeeded, sequences[0].ActionsSummary.ActionStates["IMPORT"]);
            Assert.False(sequences[1].ActionsSummary.ActionStates.ContainsKey("IMPORT"));
            // An unknown application id does not throw; instead, the result sets InvalidApp.
            Assert.True((await client.Application_GetSequencesAsync("nope")).InvalidApp);
        }

        [Fact]
        public async Task JobManagement_JobLifeCycleTemplatesSchedulesFindingsAndAuditTrail()
        {
            var client = new JobManagementServicesClient(_services.Client("JobManagementServices", 5));

            Assert.Equal(new[] { "started", "check failed" }, (await client.Jobs_GetActivityLogAsync("j1", 0, 2)).Select(e => e.Message));
            // The same log read with the arguments 1 and 1 returns a single entry, at Error level.
            Assert.Equal(ActivityLogLevelDto.Error, (await client.Jobs_GetActivityLogAsync("j1", 1, 1)).Single().Level);
            Assert.Equal("failed", (await client.Jobs_GetActivityResultsAsync("j1"))["verdict"].Single());
            Assert.Equal(new[] { "t1" }, (await client.JobTemplates_GetTemplatesAsync()).Select(t => t.Id));

            var payload = new CreateActivityJobPayloadDto
            {
                Parameters = new CreateJobDto { Description = "Import app-1", JobType = "import", CreateSuspended = true, Attributes = new[] { new JobAttributeDto { Key = "application", Values = new[] { "app-1" } } } },
                Payload = "{}"
            };
            var created = await client.JobTemplates_CreateJobFromTemplateAsync("t1", payload);
            // CreateSuspended makes the new job start as Suspended, and its owner is the calling
            // user, 5.
            Assert.Equal((JobStatus.Suspended, 5), (created.Status, created.Owner));

            await client.Jobs_PatchJobAsync(created.Id, new JobUpdateDto { Comment = "waiting", Progress = "10%" });
            // An empty value list removes that attribute, so application disappears while
            // SequenceNo is set to 0001, as checked below.
            await client.Jobs_PatchJobAttributesAsync(created.Id, new Dictionary<string, IEnumerable<string>> { ["SequenceNo"] = new[] { "0001" }, ["application"] = new string[0] });
            await client.Jobs_ResumeJobAsync(created.Id, new { answer = "yes" });
            // A second resume of the same job, with a null payload, is rejected with
            // HttpRequestException.
            await Assert.ThrowsAsync<HttpRequestException>(() => client.Jobs_ResumeJobAsync(created.Id, null));
            var job = await client.Jobs_GetJobAsync(created.Id, true);
            Assert.Equal((JobStatus.Open, "waiting", "10%", "0001"), (job.Status, job.Comment, job.Progress, job.Attributes["SequenceNo"].Single()));
            Assert.False(job.Attributes.ContainsKey("application"));

            // The owner filter takes the user id as text, and only the new job is both Open and
            // owned by 5.
            var open = await client.Jobs_GetJobsAsync(status: new[] { JobStatus.Open }, owners: new[] { "5" }, orderings: new[] { new Ordering { Column = OrderingColumn.Created, Descending = true } });
            Assert.Equal(new[] { created.Id }, open.Jobs.Select(j => j.Id));
            await client.Jobs_AbortJobAsync(created.Id);
            await client.Jobs_ArchiveJobAsync("j1");
            Assert.Equal(JobStatus.Aborted, (await client.Jobs_GetJobAsync(created.Id)).Status);
            Assert.True((await client.Jobs_GetJobAsync("j1")).IsArchived);
            await client.Jobs_DeleteJobAsync(created.Id);
            // The deleted job can no longer be read, but its audit trail remains. It lists each
            // accepted call in order, with the two patches as two updates, and the rejected second
            // resume leaves no entry.
            await Assert.ThrowsAsync<HttpRequestException>(() => client.Jobs_GetJobAsync(created.Id));
            var audit = await client.AuditTrail_GetAuditTrailAsync(jobId: created.Id);
            Assert.Equal(new[] { "create", "update", "update", "resume", "abort", "delete" }, audit.Select(e => e.Action));
            Assert.All(audit, e => Assert.Equal("alice", e.User));

            var scheduledId = await client.ScheduledJobs_CreateScheduledJobAsync(new ScheduledJobCreationDto { TemplateId = "t1", Title = "Weekly", Schedule = "EveryDayAt:Mo 08:00", Categories = new[] { "validation" }, ConfigurationData = new { profile = "eu" } });
            // The search matches "week" against the title Weekly, and includeDetails is what makes
            // ConfigurationData come back.
            var found = (await client.ScheduledJobs_SearchScheduledJobsAsync(searchText: "week", includeDetails: true)).Single();
            Assert.Equal((scheduledId, "alice", true), (found.Id, found.AssignedUser, found.ConfigurationData != null));
            // GetAllJobs groups scheduled jobs by category, so the new job appears under
            // "validation".
            Assert.Equal(scheduledId, (await client.ScheduledJobs_GetAllJobsAsync())["validation"].Single().Id);
            await client.ScheduledJobs_DeleteScheduledJobAsync(scheduledId);
            // With no filter the search returns every scheduled job, so an empty result shows that
            // deleting the only one worked.
            Assert.Empty(await client.ScheduledJobs_SearchScheduledJobsAsync());

            Assert.Equal("j1", (await client.ReportContexts_GetContextsAsync(application: "app-1")).Single().JobId);
            // Findings are filtered by both application and activity path, and only Check 1.1
            // matches the two together.
            Assert.Equal(new[] { "Check 1.1" }, (await client.Findings_GetFindingsAsync(application: "app-1", activityPath: "Validation/Check 1")).Select(f => f.FindingName));
        }
    }
}

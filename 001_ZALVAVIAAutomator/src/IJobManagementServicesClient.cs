using ZALVAVIA.Automator.Models;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Client-side job management API: querying, scheduling, resuming, aborting, archiving and
    /// removing jobs.
    /// </summary>
    public interface IJobManagementServicesClient
    {
        /// <summary>
        /// Returns job results as text from internal database for hosted job (usually "Get Job Outputs" in Python)
        /// </summary>
        /// <param name="jobId">Unique ID of job, usually assigned on job creation.</param>
        /// <param name="application">Matchup patterns for application to return jobs for. Leave emty to omit.</param>
        /// <param name="sequence">Matchup patterns for sequence to return jobs for. Leave emty to omit.</param>
        /// <param name="activityName">Extracts result as substring only if activityPath is not null or empty string, e.g. returns true or false only.</param>
        /// <param name="activityPath">Activity Name wit others preceded and comma separated; Extracts result as substring only if path is not null or empty string; Root contains semicolon (;), e.g. Title/Choose User Client/</param>
        /// <returns>Job Results as Text, Structured or just Summary</returns>
        string GetResultFromDatabase(string jobId, string application, string sequence, string activityName, string activityPath);

        /// <summary>
        /// Sending progress to the Database - if job is hosted, it is used for on demand progress; otherwise the progress is send to the file - it's not used by Automator Bees, as Local Stations are not allowing managed jobs (Automator Bees).
        /// </summary>
        /// <param name="jobId">Unique ID of job, usually assigned on job creation.</param>
        /// <param name="progress">Progress report; In UI is generally informing about 'percentage of progress' and general comment.</param>
        void SetProgress(string jobId, string progress);

        /// <summary>
        /// Returns job progress as text from internal database for hosted job.
        /// </summary>
        /// <param name="jobId">Unique ID of job, usually assigned on job creation.</param>
        /// <returns>Progress as text</returns>
        string GetJobProgress(string jobId);

        /// <summary>
        /// Returns job results as text from internal database for hosted job.
        /// </summary>
        /// <param name="jobId">Unique ID of job, usually assigned on job creation.</param>
        /// <returns>Job Results as Text, Structured or just Summary</returns>
        string GetJobResults(string jobId);

        /// <summary>
        /// Sets a comment of a job.
        /// </summary>
        /// <param name="jobId">Unique ID of job, usually assigned on job creation.</param>
        void SetComment(string jobId, string comment);

        /// <summary>
        /// Get the exact JOB from database by its ID.
        /// </summary>
        /// <param name="jobId">Unique ID of job, usually assigned on job creation.</param>
        /// <returns>ASSOCIATIVE ARRAY, {KEY=RESULT or VALUE ARRAY}</returns>
        Dictionary<String, String> GetJob(string jobId);

        /// <summary>
        /// Reading jobs from Jobs Database, extracted with input arguments. 
        /// </summary>
        /// <returns>ASSOCIATIVE ARRAY OF ASSOCIATIVE ARRAYS, {JOBID=({KEY=VALUE}), ...}</returns>
        Dictionary<string, Dictionary<string, string>> GetJobs(DateTimeOffset fromDate, DateTimeOffset toDate, Dictionary<string, string> dicTextFilters, IEnumerable<string> statusFilters, int? limit, IEnumerable<string> jobTypes, string runnerId);

        /// <summary>
        /// Sets the user's ID & Name of job.
        /// </summary>
        /// <param name="jobId">Unique ID of job, usually assigned on job creation.</param>
        /// <param name="userId">Id of a user added to a job.</param>
        /// <param name="userName">Login name of a user added to a job.</param>
        void SetUser(string jobId, int? userId, string userName);

        /// <summary>
        /// Adds a Job to schedule - for later hosting and processing.
        /// </summary>
        /// <param name="settings">Important settings and their values for how to prepare, how to execute and how to store results of a job.</param>
        /// <returns>Unique ID of job, usually assigned on job creation.</returns>
        string AddJob(Dictionary<string, string> settings);

        /// <summary>
        /// Changes a single setting of an existing job; ResumeJob reaches the database through this
        /// same setting update.
        /// </summary>
        void UpdateJobSetting(string jobId, string key, string value);

        /// <summary>
        /// Adds a SCHEDULED Job to schedule - for later execution. Expects identifying string with the execution schedule in the following format:
        /// [EveryMinute|Hourly|Daily|Once|[x(minutes / hours / days)]| EveryDayAt:[Weekdays|Weekend|Su|Mo|Tu|We|Th|Fr|Sa] HH:mm]
        /// </summary>
        /// <param name="schedule">schedule in the following format: [EveryMinute|Hourly|Daily|Once|[x(minutes / hours / days)]| EveryDayAt:[Weekdays|Weekend|Su|Mo|Tu|We|Th|Fr|Sa] HH:mm]</param>
        /// <param name="settings">Important settings and their values for how to prepare, how to execute and how to store results of a job.</param>
        /// <param name="startAt">Start at which time, default for example for 'EveryDayAt' scheduling is 'NOW'. For 'EveryMinute' is ±'NOW's Seconds'+trigger => at the next minute.</param>
        /// <returns>Unique ID of job, usually assigned on job creation.</returns>
        string AddScheduledJob(string schedule, Dictionary<string, string> settings, DateTimeOffset? startAt = null);

        /// <summary>
        /// Resumes a previously paused job.
        /// 
        /// ###
        /// 1) Activity has specific action with flag OnResume enabeled
        /// 2) Domain React code - this one:     data.Resume(itemGUID, obj);
        /// 3) This method
        /// 4) This in Controller   public void ResumeJob(int jobId, string data) {
        /// 5) This in DbHelper     public void UpdateJobSetting(int jobId, string key, string value)
        /// 6) db.spAutomatorUpdateJobSetting
        /// ###
        /// </summary>
        /// <param name="jobId">Unique ID of job, usually assigned on job creation.</param>
        /// <param name="data">Serialized data in case of dialog /json/ or later another job id in case of monitors, profiles /text/</param>
        void ResumeJob(string jobId, string data);

        /// <summary>
        /// Sets a job to Aborted state, usually set only from UI. 
        /// </summary>
        /// <param name="jobId">Unique ID of job, usually assigned on job creation.</param>
        void AbortJob(string jobId);

        /// <summary>
        /// Sets a job to Archived state, the job is not deleted.
        /// </summary>
        /// <param name="jobId">(Unique ID of job, usually assigned on job creation.)</param>
        void ArchiveJob(string jobId);

        /// <summary>
        /// Removes a job from the schedule without physical DELETE.
        /// </summary>
        /// <param name="jobId">Unique ID of job, usually assigned on job creation.</param>
        void RemoveScheduledJob(string jobId);


        /// <summary>
        /// Completely removes a job based on current security settings.
        /// </summary>
        /// <param name="jobId">Unique ID of job, usually assigned on job creation.</param>
        void RemoveJob(string jobId);

        /// <summary>
        /// Text and user filters narrow the audit trail records to the from/to time range.
        /// </summary>
        string GetAuditTrailRecords(
           string eventCode, string eventText, string jobId, int? userId, string user, DateTimeOffset from, DateTimeOffset to
       );

        /// <summary>
        /// Returns a list of all scheduled jobs from the database. It's scheduler script.
        /// </summary>
        IEnumerable<ScheduledJobDto> GetScheduledJobs(bool includeDetails);

        /// <summary>
        /// Returns result of ‘FN_AutomatorGetAllowedTemplates’ from database. Gets job templates for user ‘s ^ groups.
        /// </summary>
        IEnumerable<JobTemplateDto> GetAllowedTemplates();

        /// <summary>
        /// Gets report contexts from database.
        /// </summary>
        IEnumerable<ReportContextDto> GetReportContextsFromDatabase(string application, string sequence, string jobDescription, string contextIdentifier);

        /// <summary>
        /// Deletes a report context from database.
        /// </summary>
        /// <param name="jobId">Unique ID of job, usually assigned on job creation.</param>
        void DeleteReportContextFromDatabase(string jobId);
    }
}

/*
 * Data shapes that the job management client sends and receives as JSON, plus two enums whose wire
 * names come from EnumMember attributes. The client's settings camel-case member names and write
 * enums under those wire names. Its query builder reuses the same enum names and calls
 * Ordering.ToString for sort keys. Apart from Ordering.ToString, every member is a plain settable
 * auto-property with no checks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zalvavia.JobManagementServices.API.v2
{
    /// <summary>
    /// StringEnumConverter honours EnumMember, so Completed goes as "completed". Open is 0, the
    /// default, so a JobDto whose answer lacks a status reads as Open.
    /// </summary>
    public enum JobStatus
    {
        [EnumMember(Value = "open")]
        Open = 0,
        [EnumMember(Value = "executing")]
        Executing = 1,
        [EnumMember(Value = "completed")]
        Completed = 2,
        [EnumMember(Value = "aborted")]
        Aborted = 3,
        [EnumMember(Value = "suspended")]
        Suspended = 4,
        [EnumMember(Value = "archived")]
        Archived = 5,
        [EnumMember(Value = "removed")]
        Removed = 6,
    }

    /// <summary>
    /// One sort key of a job list; in a query it is written as "column" or "column desc".
    /// </summary>
    public class Ordering
    {
        public OrderingColumn Column { get; set; }

        /// <summary>
        /// False by default, which gives an ascending key.
        /// </summary>
        public bool Descending { get; set; }

        /// <summary>
        /// Serializing the enum alone yields a quoted JSON string, and Trim strips the quotes. For
        /// a column whose JSON name is c, Descending true gives "c desc". An undefined column value
        /// serializes as its number instead.
        /// </summary>
        public override string ToString() =>
            Newtonsoft.Json.JsonConvert.SerializeObject(Column, new Newtonsoft.Json.Converters.StringEnumConverter()).Trim('"') + (Descending ? " desc" : string.Empty);
    }

    /// <summary>
    /// Each property goes camel-cased on the wire, e.g. ParentId as parentId, through the client's
    /// contract resolver.
    /// </summary>
    public class JobDto
    {
        public string Id { get; set; }

        public string ParentId { get; set; }

        public string TemplateId { get; set; }

        public string JobType { get; set; }

        public string Description { get; set; }

        public string Comment { get; set; }

        public JobStatus Status { get; set; }

        /// <summary>
        /// Id of the user the job runs for.
        /// </summary>
        public int Owner { get; set; }

        public int? Priority { get; set; }

        /// <summary>
        /// Not nullable, so an answer without it leaves default(DateTimeOffset), which equals
        /// DateTimeOffset.MinValue.
        /// </summary>
        public DateTimeOffset Created { get; set; }

        /// <summary>
        /// Nullable, so a missing or null value stays null.
        /// </summary>
        public DateTimeOffset? Started { get; set; }

        public DateTimeOffset? Completed { get; set; }

        public int ErrorCount { get; set; }

        public int WarningCount { get; set; }

        public string Progress { get; set; }

        public bool IsArchived { get; set; }

        public string RunnerId { get; set; }

        /// <summary>
        /// Only filled when asked for with includeAttributes.
        /// </summary>
        public IDictionary<string, ICollection<string>> Attributes { get; set; }
    }

    /// <summary>
    /// Changes to a job; members left null stay as they are.
    /// </summary>
    public class JobUpdateDto
    {
        public string Description { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// Nullable, unlike JobDto.Owner. The client still sends a null Owner as "owner":null,
        /// since its settings keep null members.
        /// </summary>
        public int? Owner { get; set; }

        public int? Priority { get; set; }

        public string Progress { get; set; }
    }

    /// <summary>
    /// The answer of Jobs_GetJobsAsync, whose pageSize and pageIndex query values pick the page.
    /// </summary>
    public class JobListPageDto
    {
        public ICollection<JobDto> Jobs { get; set; }

        public int TotalCount { get; set; }
    }

    public class JobTemplateDto
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string TechnicalName { get; set; }

        public string Description { get; set; }

        public ICollection<string> Categories { get; set; }

        public string PreviewImage { get; set; }

        public bool Configurable { get; set; }

        public bool IsUserSelectable { get; set; }
    }

    public class ReportContextDto
    {
        public string JobId { get; set; }

        public string TranslationContext { get; set; }

        public int TranslationRevision { get; set; }

        public string Application { get; set; }

        public string Sequence { get; set; }

        public string JobDescription { get; set; }

        public string ReportDescription { get; set; }

        public string BasePath { get; set; }

        public string ReportPath { get; set; }

        public DateTimeOffset? Created { get; set; }

        public int Runtime { get; set; }

        public string Profile { get; set; }

        public int? UserId { get; set; }

        public string ResultOkColor { get; set; }

        public ICollection<ReportSeverityDto> Severities { get; set; }

        /// <summary>
        /// Keys are not camel-cased: the naming strategy renames members only, so dictionary keys
        /// go exactly as given.
        /// </summary>
        public IDictionary<string, ICollection<string>> Attributes { get; set; }
    }

    public class ReportSeverityDto
    {
        public int Level { get; set; }

        public string Name { get; set; }

        public string Color { get; set; }

        public int Count { get; set; }
    }

    /// <summary>
    /// Wire names work as in JobStatus; Debug, at 0, is the default value.
    /// </summary>
    public enum ActivityLogLevelDto
    {
        [EnumMember(Value = "debug")]
        Debug = 0,
        [EnumMember(Value = "info")]
        Info = 1,
        [EnumMember(Value = "warning")]
        Warning = 2,
        [EnumMember(Value = "error")]
        Error = 3,
    }

    public class ActivityLogEntryDto
    {
        public DateTimeOffset TimeStamp { get; set; }

        public ActivityLogLevelDto Level { get; set; }

        public string ActivityId { get; set; }

        public string ActivityCatalog { get; set; }

        public string ActivityType { get; set; }

        public string Message { get; set; }

        public string Link { get; set; }

        public string Error { get; set; }
    }

    public class ScheduledJobDto
    {
        public string Id { get; set; }

        public string CronString { get; set; }

        public DateTimeOffset StartTime { get; set; }

        public DateTimeOffset NextExecutionTime { get; set; }

        public DateTimeOffset? LastExecutionTime { get; set; }

        public bool IsLastExecution { get; set; }

        public IDictionary<string, string> Details { get; set; }
    }

    public class ScheduledJobCreationDto
    {
        public string TemplateId { get; set; }

        public string Title { get; set; }

        public ICollection<string> Categories { get; set; }

        /// <summary>
        /// The schedule text, e.g. "Daily" or "EveryDayAt:Weekdays 08:00".
        /// </summary>
        public string Schedule { get; set; }

        public DateTimeOffset? StartTime { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// This can be any object. It is serialized with the client's settings, so its own property
        /// names are camel-cased too; for example, an anonymous { MaxItems = 5 } goes as
        /// {"maxItems":5}.
        /// </summary>
        public object ConfigurationData { get; set; }
    }

    public class ScheduledJobUpdateDto { }

    public class JobDetailsDto { }

    public class JobDuplicationInformationDto { }

    public class JobResultsDto { }

    public class JobConfigurationFormDto { }

    public class JobTemplateAclInfoDto { }

    public class JobTemplateAclDto { }

    public class JobTemplateAclUpdateDto { }

    public class JobPermissionDto { }

    public class JobPermissionUpdateDto { }
}

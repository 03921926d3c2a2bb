/*
 * Carries a scheduled job's cron expression, its start, next and optional last execution times, a
 * last-execution flag and string details, with no XML mapping attributes.
 */
using System;
using System.Collections.Generic;

namespace ZALVAVIA.Automator.Models
{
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
}

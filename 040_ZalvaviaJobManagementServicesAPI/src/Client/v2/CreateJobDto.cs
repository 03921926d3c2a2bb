using System;
using System.Linq;

namespace Zalvavia.JobManagementServices.API.Client.v2
{
    /// <summary>
    /// Request body for creating a job. Only Id, Priority and the reference-typed members can be
    /// left null; Owner and CreateSuspended always carry a value, defaulting to 0 and false.
    /// </summary>
    public class CreateJobDto
    {
        /// <summary>
        /// Internal id of the Job, It should be Unique.
        /// </summary>
        public Guid? Id { get; set; }
        /// <summary>
        /// When the job is being converted from one type to another this is used to specify the original parent job id
        /// </summary>
        public string ParentId { get; set; }
        /// <summary>
        /// Numeric owner of the job; 0 is sent when it is not set.
        /// </summary>
        public int Owner { get; set; }

        /// <summary>
        /// Free-text job type name.
        /// </summary>
        public string JobType { get; set; }

        /// <summary>
        /// A short lines description of the job, suitable for being displayed in a GUI as the title of the job e.g.
        /// Backfill 2 - 010M from 01-01-2007 to 01-01-2008 Time 00:18:24
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// A short version description of the job. It will be used by the web interface for the user to enter a
        /// reason, for example, for the return status
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Options for the job - specifying any details necessary for the batch type to handle (such as who to notify if there are errors),
        /// the priority of the job and the values of any fields which cannot be derived from the batch type
        /// </summary>
        public JobOptionsDto Options { get; set; }

        /// <summary>
        /// A list of key // value pairs which can be used for roleups etc inside the Main batch message
        /// </summary>
        public JobAttributeDto[] Attributes { get; set; }

        /// <summary>
        /// A numerical indication of the priority of this job when resources are limited. The higher the number the more important
        /// the job.
        /// </summary>
        public int? Priority { get; set; }

        /// <summary>
        /// When false, the default, the request does not ask for the job to start suspended.
        /// </summary>
        public bool CreateSuspended { get; set; }
        /// <summary>
        /// Dependencies are given as string ids, unlike the Guid-typed Id of this job.
        /// </summary>
        public string[] DependsOn { get; set; }
    }
}

using System;

namespace Zalvavia.JobManagementServices.API.Client.v2
{
    /// <summary>
    /// Represents options that can be added to jobs.
    /// </summary>
    [Flags]
    public enum JobOptionsDto
    {
        /// <summary>
        /// Represents no extra options.
        /// </summary>
        None = 0,

        /// <summary>
        /// Write trace log messages.
        /// </summary>
        EnableTraceLog = 1 << 0,

        /// <summary>
        /// Job cannot be deleted.
        /// </summary>
        DeleteProtected = 1 << 16
    }
}

using System;

namespace ZALVAVIA.eValidator.SubmissionCache.Models
{
    /// <summary>
    /// Exception that is thrown if the system is switched to staging mode during a submission/validation operation.
    /// </summary>
    /// <seealso cref="System.Exception" />
    public class StagingModeViolationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StagingModeViolationException"/> class.
        /// </summary>
        public StagingModeViolationException() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="StagingModeViolationException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public StagingModeViolationException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="StagingModeViolationException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The inner.</param>
        public StagingModeViolationException(string message, Exception inner) : base(message, inner) { }
    }
}

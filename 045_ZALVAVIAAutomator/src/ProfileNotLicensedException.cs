using System;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Represents errors that occur during when trying to open a profile that is not licensed
    /// </summary>
    public class ProfileNotLicensedException : Exception
    {
        /// <summary>
        /// Gets the reason
        /// </summary>
        public ProfileNotLicensedReason Reason { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfileNotLicensedException"/> class.
        /// </summary>
        /// <param name="reason">reason why the profile is not allowed to be opend</param>
        public ProfileNotLicensedException(ProfileNotLicensedReason reason):base()
        {
            // Reason is the only state this type adds; the base constructor leaves the message at
            // the framework default.
            Reason = reason;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfileNotLicensedException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error</param>
        /// <param name="reason">reason why the profile is not allowed to be opend</param>
        public ProfileNotLicensedException(string message, ProfileNotLicensedReason reason) : base(message)
        {
            // Every overload sets Reason, so a caught instance always carries why the profile was
            // refused, even when the message is empty.
            Reason = reason;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfileNotLicensedException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error</param>
        /// <param name="reason">reason why the profile is not allowed to be opend</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference if no inner exception is specified</param>
        public ProfileNotLicensedException(string message, ProfileNotLicensedReason reason, Exception innerException) : base(message, innerException)
        {
            // The cause is kept as InnerException, while Reason still states the licence outcome.
            Reason = reason;
        }
    }
}

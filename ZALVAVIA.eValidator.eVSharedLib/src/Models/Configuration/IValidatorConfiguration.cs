namespace ZALVAVIA.eValidator.eVSharedLib.Models.Configuration
{
    /// <summary>
    /// Settings of the validator programs read from their system.config.
    /// </summary>
    public interface IValidatorConfiguration
    {
        /// <summary>
        /// True when the path lies in one of the allowed application paths, or when none are set.
        /// </summary>
        bool IsApplicationPathAllowed(string applicationPath);
    }
}

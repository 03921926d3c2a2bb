namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Harmonization of Job Store handling across environments, incl. LocalStation and Foundation-Hosted
    /// </summary>
    public interface IJobStorageConfiguration
    {
        /// <summary>
        /// Tells whether jobs are stored in the Automator context rather than in another
        /// environment.
        /// </summary>
        bool IsAutomatorContext { get; }

        /// <summary>
        /// Temp Hack to deal with non-updated signals.
        /// </summary>
        bool IgnoreTextAndDateFilterForExecutingJobs { get; }
    }
}

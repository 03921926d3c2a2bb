namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Additional metadata for reporting extension - now just to specify the report's output format(s).
    /// </summary>
    public interface IReportingExtensionMetadata
    {
        /// <summary>
        /// list of format(s) which can be returned, e.g. XML, HTML; Or not specify or write ALL or ANY.
        /// </summary>
        string[] Format { get; }
    }
}

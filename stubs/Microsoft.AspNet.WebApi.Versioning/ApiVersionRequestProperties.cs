// Stand-in for Microsoft.Web.Http.Versioning.ApiVersionRequestProperties (package not served).
namespace Microsoft.Web.Http.Versioning
{
    /// <summary>
    /// Kept in the request properties under "MS_ApiVersionRequestProperties" by the versioning dispatcher.
    /// </summary>
    public class ApiVersionRequestProperties
    {
        /// <summary>
        /// The API version as the client asked for it, before parsing.
        /// </summary>
        public string RawRequestedApiVersion { get; set; }
    }
}

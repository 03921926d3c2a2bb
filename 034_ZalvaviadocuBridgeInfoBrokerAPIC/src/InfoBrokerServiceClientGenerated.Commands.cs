/*
 * Adds two more operations to the generated client, built the same way as the rest. Each blocking
 * method runs its async twin on the thread pool with no cancellation and waits for the bool
 * answer. Each async method hands the HTTP method, the route, query name/value pairs, a body flag
 * and the body to InfoBrokerApiRequest.SendAsync over the shared _httpClient.
 */
namespace Zalvavia.docuBridge.InfoBroker.API.Client.Legacy.v3
{
    using System = global::System;
    using Zalvavia.docuBridge.InfoBroker.API.Legacy.v3;

    /// <summary>
    /// Two operations IAccess has that the generated interface lacks, on the same route scheme:
    /// <code>
    /// POST api/infobroker/Document/BulkExportObjectToCMS  query: cmsId, attributeKey, searchValue, failedValue  body: IEnumerable{string} objectIds  answer: bool
    /// POST api/infobroker/Configuration/DirectCommand  query: command  body: -  answer: bool
    /// </code>
    /// </summary>
    public partial class InfoBrokerServiceClientGenerated
    {
        public bool Document_BulkExportObjectToCMS(System.Collections.Generic.IEnumerable<string> objectIds, string attributeKey, string searchValue, string failedValue, string cmsId = default)
        {
            // GetAwaiter().GetResult() rethrows the request's own exception rather than wrapping
            // it in an AggregateException.
            return System.Threading.Tasks.Task.Run(async () => await Document_BulkExportObjectToCMSAsync(objectIds, attributeKey, searchValue, failedValue, cmsId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<bool> Document_BulkExportObjectToCMSAsync(System.Collections.Generic.IEnumerable<string> objectIds, string attributeKey, string searchValue, string failedValue, string cmsId = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // The object ids form the JSON body, so the flag is true. The query array puts cmsId
            // first, although the signature lists it last as an optional argument.
            return InfoBrokerApiRequest.SendAsync<bool>(_httpClient, "POST", "api/infobroker/Document/BulkExportObjectToCMS", new object[] { "cmsId", cmsId, "attributeKey", attributeKey, "searchValue", searchValue, "failedValue", failedValue }, true, objectIds, cancellationToken);
        }

        public bool Configuration_DirectCommand(InfoBrokerDirectCommandEnumDTO command)
        {
            return System.Threading.Tasks.Task.Run(async () => await Configuration_DirectCommandAsync(command, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<bool> Configuration_DirectCommandAsync(InfoBrokerDirectCommandEnumDTO command, System.Threading.CancellationToken cancellationToken = default)
        {
            // The enum value is the single query pair. The false flag and null body mean nothing
            // is sent in the request body.
            return InfoBrokerApiRequest.SendAsync<bool>(_httpClient, "POST", "api/infobroker/Configuration/DirectCommand", new object[] { "command", command }, false, null, cancellationToken);
        }
    }
}

/*
 * Extends IAccess with task-returning variants of three operations, so callers can await attribute
 * updates, content-property updates and content retrieval.
 */
using System.Threading.Tasks;

namespace Zalvavia.docuBridge.InfoBroker.API.Client.Legacy.v3
{
    public interface IAccessAsync : IAccess
    {
        Task<bool> UpdateAttributesAsync(string objectID);
        Task<bool> UpdateContentPropertiesAsync(string objectId);
        Task<string> GetDocumentContentAsync(string objectID, bool directAccess, bool processXml = false, bool automaticCMSLogin = false);
    }
}

/*
 * Passes the two extra InfoBroker commands on to the matching Document_ and Configuration_ methods
 * of _base, with CMSId going to cmsId, and returns their bool answers unchanged.
 */
using System.Collections.Generic;
using Zalvavia.docuBridge.InfoBroker.API.Legacy.v3;

namespace Zalvavia.docuBridge.InfoBroker.API.Client.Legacy.v3
{
    public partial class InfoBrokerClientREST
    {
        public bool BulkExportObjectToCMS(IEnumerable<string> objectIds, string attributeKey, string searchValue, string failedValue, string CMSId = null)
        {
            return _base.Document_BulkExportObjectToCMS(objectIds, attributeKey, searchValue, failedValue, CMSId);
        }

        public bool DirectCommand(InfoBrokerDirectCommandEnumDTO command)
        {
            return _base.Configuration_DirectCommand(command);
        }
    }
}

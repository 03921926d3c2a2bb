/*
 * Lists the kinds of audited action: viewing a document, viewing a submission and downloading a
 * document.
 */
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract(Name = "AuditTrailEventType")]
    public enum AuditTrailEventTypeEnumDTO
    {
        [EnumMember]
        ViewDocument,

        [EnumMember]
        ViewSubmission,

        [EnumMember]
        DownloadDocument
    }
}

/*
 * Carries one audit trail event: its type and three free-form strings whose meaning this class
 * leaves to callers. It has no data contract attributes.
 */
namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    public class AuditTrailInfoRequestDTO
    {
        public AuditTrailInfoRequestDTO()
        {

        }
        /// <summary>
        /// Sets all four members in one call; the parameterless constructor leaves the strings
        /// null.
        /// </summary>
        public AuditTrailInfoRequestDTO(AuditTrailEventTypeEnumDTO eventType, string data1, string data2, string data3)
        {
            EventType = eventType;
            Data1 = data1;
            Data2 = data2;
            Data3 = data3;
        }

        public AuditTrailEventTypeEnumDTO EventType { get; set; }

        public string Data1 { get; set; }

        public string Data2 { get; set; }

        public string Data3 { get; set; }
    }
}

/*
 * Pairs a context attribute value with a flag that tells whether it is inherited; the constructor
 * sets both, and their setters are private.
 */
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract]
    public class APIRegistrationInfoContextAttributeDTO
    {
        public APIRegistrationInfoContextAttributeDTO(object value, bool inherit)
        {
            Value = value;
            Inherit = inherit;
        }

        [DataMember]
        public object Value { get; private set; }

        [DataMember]
        public bool Inherit { get; private set; }
    }
}

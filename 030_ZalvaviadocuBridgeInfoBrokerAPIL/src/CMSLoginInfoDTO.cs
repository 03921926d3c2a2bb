/*
 * Holds the login credentials for one configured system, keyed by credential kind.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract]
    public class CMSLoginInfoDTO
    {
        public CMSLoginInfoDTO()
        {
            Credentials = new Dictionary<CMSCredentialsEnumDTO, string>();
        }

        /// <summary>
        /// Returns "ID -&gt; username"; if Credentials has no Username entry, the dictionary
        /// indexer throws KeyNotFoundException.
        /// </summary>
        public override string ToString()
        {
            return ID + " -> " + Credentials[CMSCredentialsEnumDTO.Username];
        }

        [DataMember]
        public Dictionary<CMSCredentialsEnumDTO, string> Credentials { get; set; }

        [DataMember]
        public string ID { get; set; }
    }
}

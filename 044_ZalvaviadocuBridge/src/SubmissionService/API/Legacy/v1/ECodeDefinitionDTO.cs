/*
 * Defines a code: the ECodeDTO itself, its core attribute types and attribute set types, and a
 * default description and structure number. Equality and hashing delegate to Code alone, so Code
 * must be set before either is called.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;

    public class ECodeDefinitionDTO
    {
        public ECodeDTO Code { get; set; }
        public AttributeTypeDTO[] CoreAttributes { get; set; }

        public AttributeSetTypeDTO[] AttributeSets { get; set; }

        public string DefaultDescription { get; set; }

        public string DefaultStructureNo { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;
            var other = (ECodeDefinitionDTO)obj;
            return Code.Equals(other.Code);
        }

        public override int GetHashCode()
        {
            return Code.GetHashCode();
        }
    }
}

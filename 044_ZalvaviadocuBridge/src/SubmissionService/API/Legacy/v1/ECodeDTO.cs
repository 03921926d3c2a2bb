/*
 * Identifies a code by Namespace and Name, with descriptive extras that take no part in identity.
 * Equality, hashing, IsEmpty and ToString use only these two parts, and the implicit string
 * conversion goes through ToString.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class ECodeDTO
    {
        public ECodeDTO()
        {
        }

        /// <summary>
        /// Copies only Namespace and Name, and the argument must not be null.
        /// </summary>
        public ECodeDTO(ECodeDTO eCode)
        {
            Namespace = eCode.Namespace;
            Name = eCode.Name;
        }

        public string Namespace { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }

        public string RequiredRegional { get; set; }

        public bool ForceLanguage { get; set; }

        public bool IsEmpty
        {
            get
            {
                return string.IsNullOrEmpty(Namespace) || string.IsNullOrEmpty(Name);
            }
        }

        public override string ToString()
        {
            // Namespace "ectd:x" with name "m1" gives "ectd:x/m1". With no namespace, only the
            // name, or an empty string, is returned.
            if (string.IsNullOrEmpty(Namespace)) return Name ?? string.Empty;
            return Namespace + "/" + Name;
        }

        public override bool Equals(object obj)
        {
            // Needs an exact type match, so an instance of a derived class never equals a base
            // instance.
            if (obj == null || GetType() != obj.GetType()) return false;
            var eCode = (ECodeDTO)obj;

            return Name == eCode.Name && Namespace == eCode.Namespace;
        }

        public override int GetHashCode()
        {
            // A null name or namespace counts as zero, as equality accepts nulls.
            return (Name == null ? 0 : Name.GetHashCode()) ^ (Namespace == null ? 0 : Namespace.GetHashCode());
        }

        public static implicit operator string(ECodeDTO code)
        {
            return code.ToString();
        }
    }
}

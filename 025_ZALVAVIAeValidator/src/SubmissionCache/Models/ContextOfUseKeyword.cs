using System;

namespace ZALVAVIA.eValidator.SubmissionCache.Models
{
    public class ContextOfUseKeyword : IEquatable<ContextOfUseKeyword>
    {

        public long ContextOfUseId { get; set; }

        public long Id { get; set; }

        /// <summary>
        /// Gets/sets the Value of the keyword
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Gets or sets the code system.
        /// </summary>
        /// <value>
        /// The code system.
        /// </value>
        public string CodeSystem { get; set; }

        public bool IsPreDefined { get; private set; }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
        /// </returns>
        public bool Equals(ContextOfUseKeyword other)
        {
            if (other == null)
            {
                return false;
            }
            // Id and ContextOfUseId play no part in equality. Code is compared exactly and
            // case-sensitively.
            return Code == other.Code && this.CodeSystemEquals(other);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as ContextOfUseKeyword);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        public override int GetHashCode()
        {

            // Predefined keywords hash without the version, so keywords that differ only in the
            // part after the last dot hash alike. IsPreDefined changes the hash, so call
            // CheckIfSenderDefined before adding keywords to a hashed collection.
            return (Code, IsPreDefined ? CodeSystemWithoutVersion() : CodeSystem).GetHashCode();
        }

        /// <summary>
        /// Compares the code system with that of another keyword, ignoring the version if both are predefined
        /// </summary>
        /// <param name="otherContextOfUseKeyword">The keyword to compare with.</param>
        public bool CodeSystemEquals(ContextOfUseKeyword otherContextOfUseKeyword)
        {
            // The version is ignored only when both keywords are predefined. Otherwise the full
            // code systems must match.
            if (otherContextOfUseKeyword.IsPreDefined && this.IsPreDefined)
            {
                return otherContextOfUseKeyword.CodeSystemWithoutVersion() == this.CodeSystemWithoutVersion();
            }
            else
            {
                return otherContextOfUseKeyword.CodeSystem == this.CodeSystem;
            }
        }

        /// <summary>
        /// Returns the code system without the part after its last dot
        /// </summary>
        public string CodeSystemWithoutVersion()
        {
            if (String.IsNullOrEmpty(CodeSystem))
            {
                return CodeSystem;
            }
            // For example, "1.2.3" gives "1.2". A value with no dot is returned unchanged.
            int lastDotIndex = CodeSystem.LastIndexOf(".", StringComparison.InvariantCulture);
            if (lastDotIndex != -1)
            {
                return CodeSystem.Substring(0, lastDotIndex);
            }
            return CodeSystem;
        }

        public void CheckIfSenderDefined(CvFileList cvLookup)
        {
            // A keyword counts as predefined only when the lookup finds an entry with a ShortName.
            this.IsPreDefined = cvLookup.GetByOid(this.CodeSystem)?.ShortName != null;
        }
    }
}

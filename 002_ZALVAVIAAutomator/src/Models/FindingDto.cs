using System.Diagnostics.CodeAnalysis;
namespace ZALVAVIA.Automator.Models
{
    /// <summary>
    /// Represents a finding or error for validation reports
    /// </summary>
    [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
    public class FindingDto
    {
        /// <summary>
        /// Subject code of the source from which the violation originates (e.g., m1/us)
        /// </summary>
        private string _subjectCode;
        public string SubjectCode
        {
            get => _subjectCode;
            // Empty strings are stored as null, so readers only need a null check. ItemType and
            // ItemId follow the same rule, so an unset value and an empty one look the same.
            set => _subjectCode = string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// The type of the object to which the issue should be reported (like "application", "document" or "regional")
        /// </summary>
        private string _itemType;
        public string ItemType
        {
            get => _itemType;
            set => _itemType = string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// The ID of the object as defined in the ZALVAVIA ecosystem
        /// </summary>
        private string _itemId;
        public string ItemId
        {
            get => _itemId;
            set => _itemId = string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
